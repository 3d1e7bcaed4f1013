/*
 * Describes a clan for both the binary protocol and MongoDB. Each value lives in a private field
 * that serialize writes in a fixed order, while a public property over the same field carries the
 * Bson element name and order. The leader is held in leaderHeroId, and the other ranks come from
 * the members list. checkPermission resolves a hero to leader, officer or soldier rank, then tests
 * the requested ClanAction bit against that rank's bitmask, taken from a table the nested static
 * class fills once. ChangeDataManagement separately records a last-change time whenever dirty is
 * called.
 */
using System.Collections.Generic;
using Network.Core.BinSaver;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;

namespace SharedTypes
{
    //*************************************************
    // ClanDescription
    //*************************************************
    [BsonIgnoreExtraElements]
	public partial class ClanDescription : IDataStruct
	{
        /// <summary>
        /// Maps _id to the Mongo document key. serialize does not write it, so it exists only in
        /// the database form.
        /// </summary>
        [BsonId]
        public MongoDB.Bson.ObjectId _id { get; set; }

        ulong _clanId;
        string _name;
        string _chevron;
        ulong _leaderHeroId;
        int _leaderClientId;
        List<ClanMember> _members;
        double _rating;
        int _matchesCount;
        bool _alive = true;
        string _msgOfTheDay = string.Empty;

        /// <summary>
        /// Leaves members null. Every member helper below checks for a null list before searching.
        /// </summary>
        public ClanDescription() { }

        /// <summary>
        /// Takes name and chevron from the SimpleClanDescription and the rating from eloRating.
        /// members stays null and matchesCount stays zero, so the leader is known only through
        /// leaderHeroId until members are added.
        /// </summary>
        public ClanDescription(ulong clanId, SimpleClanDescription clan, 
                               ulong leaderHeroId, int leaderClientId, double eloRating)
        {
            this.clanId = clanId;
            this.name = clan.name;
            this.chevron = clan.chevron;
            this.leaderHeroId = leaderHeroId;
            this.leaderClientId = leaderClientId;
            this.alive = true;
            this.msgOfTheDay = string.Empty;
            this.rating = eloRating;
        }

        /// <summary>
        /// Binary field order for clan data. _lastActivityTime, points and challengeProgress come
        /// last even though they are declared further down; new fields can only be appended.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref _clanId);
            saver.Add(ref _name);
            saver.Add(ref _chevron);
            saver.Add(ref _leaderHeroId);
            saver.Add(ref _leaderClientId);
            saver.Add(ref _members);
            saver.Add(ref _rating);
            saver.Add(ref _matchesCount);
            saver.Add(ref _alive);
            saver.Add(ref _msgOfTheDay);
            saver.Add(ref _lastActivityTime);
            saver.Add(ref points);
            saver.Add(ref challengeProgress);
        }

        /// <summary>
        /// Order and ElementName fix the stored element names and their sequence. Changing an
        /// ElementName stops documents that are already stored from mapping onto this property.
        /// </summary>
        [BsonElement(Order=1, ElementName = "clanId")]
        public ulong clanId { get { return _clanId; } set { _clanId = value; } }

        [BsonElement(Order=2, ElementName = "name")]
        public string name { get { return _name; } set { _name = value; } }

        [BsonElement(Order=3, ElementName = "chevron")]
        public string chevron { get { return _chevron; } set { _chevron = value; } }

        [BsonElement(Order=4, ElementName = "leaderHeroId")]
        public ulong leaderHeroId { get { return _leaderHeroId; } set { _leaderHeroId = value; } }

        [BsonElement(Order=5, ElementName = "leaderClientId")]
        public int leaderClientId { get { return _leaderClientId; } set { _leaderClientId = value; } }

        [BsonElement(Order=6, ElementName = "members")]
        public List<ClanMember> members { get { return _members; } set { _members = value; } }

        [BsonElement(Order=7, ElementName = "rating")]
        public double rating { get { return _rating; } set { _rating = value; } }

        [BsonElement(Order=8, ElementName = "matchesCount")]
        public int matchesCount { get { return _matchesCount; } set { _matchesCount = value; } }

        [BsonElement(Order=9, ElementName = "alive")]
        public bool alive { get { return _alive; } set { _alive = value; } }

        [BsonElement(Order = 10, ElementName = "msgOfTheDay")]
        public string msgOfTheDay { get { return _msgOfTheDay; } set { _msgOfTheDay = value; } }

        int _lastActivityTime;
        [BsonElement(Order = 11, ElementName = "lastActivityTime")]
        public int lastActivityTime { get { return _lastActivityTime; } set { _lastActivityTime = value; } }

        public bool isOfficer(ulong heroId)
        {
            return this.checkMemberType(heroId, ClanMember.MemberType.OFFICER);
        }

        public bool isLeader(ulong heroId)
        {
            // The leader is matched only against leaderHeroId, never against the members list, and
            // uint.MaxValue is rejected even if leaderHeroId holds it.
            return heroId != uint.MaxValue && heroId == _leaderHeroId;
        }

        public bool isSolder(ulong heroId)
        {
            return this.checkMemberType(heroId, ClanMember.MemberType.SOLDIER);
        }

        public bool isLeaderOrOfficer(ulong heroId)
        {
            return this.isLeader(heroId) || isOfficer(heroId);
        }

        /// <summary>
        /// Returns true only when a non-null member has this heroId and exactly this type. A null
        /// list or the uint.MaxValue id gives false, and a leader absent from members is neither
        /// officer nor soldier here.
        /// </summary>
        public bool checkMemberType(ulong heroId, ClanMember.MemberType type)
        {
            bool ret = false;
            if (this.members != null && heroId != uint.MaxValue)
            {
                ret = (null != this.members.Find(m => m != null && heroId == m.heroId && type == m.memberType));
            }
            return ret;
        }

        public bool checkMemberTypeOr(ulong heroId, ClanMember.MemberType type1, ClanMember.MemberType type2)
        {
            bool ret = false;
            if (this.members != null && heroId != uint.MaxValue)
            {
                ret = (null != this.members.Find(m => m != null && heroId == m.heroId && (type1 == m.memberType || type2 == m.memberType)));
            }
            return ret;
        }

        /// <summary>
        /// Unlike the type checks, this counts the leader as contained even when the leader is not
        /// in members. Any other hero must appear in a non-empty members list.
        /// </summary>
        public bool containsHero(ulong heroId)
        {
            bool ret = false;              
            if (heroId != uint.MaxValue)
            {
                if (heroId == this.leaderHeroId)
                {
                    ret = true;
                }
                else if (this.members != null && this.members.Count > 0)
                {
                    ret = (null != this.members.Find(m => (heroId == m.heroId)));
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the first member with this heroId. The sentinel id, a null list or an empty list
        /// all give null.
        /// </summary>
        public ClanMember findMember(ulong heroId)
        {
            ClanMember ret = null;
            if (heroId != uint.MaxValue && this.members != null && this.members.Count > 0)
            {
                ret = this.members.Find(m => heroId == m.heroId);
            }
            return ret;
        }

        public bool checkPermission(ClanAction actionType, ulong heroId)
        {
            return ClanPermission.checkPermission(heroId, this, actionType);
        }

        /// <summary>
        /// Each action is a distinct bit, so one int can hold a set of actions. Unknown is zero, so
        /// ANDing with it is zero and it is never permitted.
        /// </summary>
        public enum ClanAction
        {
            Unknown = 0,
            RenameClan = 1,
            InviteInClan = 2,
            GetTopClans = 4,
            ChangeMsgOfTheDay = 8,
            LeaveClan = 16,
            DissolveClan = 32,
            KickClanMember = 64,
            IncreaseToALeader = 128,
            IncreaseToAOfficer = 256,
            DecreaseToASolder = 512,
            GetClanInfo = 1024
        }

        /// <summary>
        /// Rank table holding one int bitmask per rank, indexed by the private ClanMamberType and
        /// built once in the static constructor.
        /// </summary>
        static class ClanPermission
        {
            static int[] _permissionData;

            static ClanPermission()
            {
                // Sized by MaxVal, giving one slot per real rank. MaxVal is never used as an
                // index, because _getClanMamberType returns it only together with false.
                _permissionData = new int[(int)ClanMamberType.MaxVal];
                // The leader's mask has every action bit set: 1+2+4+...+1024 = 2047.
                _permissionData[(int)ClanMamberType.Leader] = (int)(ClanAction.RenameClan | ClanAction.InviteInClan |
                                                                    ClanAction.GetTopClans | ClanAction.ChangeMsgOfTheDay |
                                                                    ClanAction.LeaveClan | ClanAction.DissolveClan |
                                                                    ClanAction.KickClanMember | ClanAction.IncreaseToALeader |
                                                                    ClanAction.IncreaseToAOfficer | ClanAction.DecreaseToASolder |
                                                                    ClanAction.GetClanInfo);

                // Officer mask 2|4|8|16|1024 = 1054. An officer can invite and change the message
                // of the day, but cannot rename, dissolve, kick or change ranks.
                _permissionData[(int)ClanMamberType.Officer] = (int)(ClanAction.InviteInClan | ClanAction.GetTopClans |
                                                                     ClanAction.ChangeMsgOfTheDay | ClanAction.LeaveClan |
                                                                     ClanAction.GetClanInfo);

                // Soldier mask 4|16|1024 = 1044. For example, a soldier asking for InviteInClan
                // (2) gets 1044 & 2 = 0, so the check fails.
                _permissionData[(int)ClanMamberType.Soldier] = (int)(ClanAction.GetTopClans | ClanAction.LeaveClan | ClanAction.GetClanInfo);
            }

            /// <summary>
            /// Returns false for the sentinel id, a null clan or a hero with no rank in the clan.
            /// Otherwise it tests the rank's bitmask against the requested action.
            /// </summary>
            public static bool checkPermission(ulong heroId, ClanDescription clanDesc, ClanAction actionType)
            {
                bool ret = false;
                if (heroId == uint.MaxValue || clanDesc == null)
                {
                    return ret;
                }

                ClanMamberType type;
                if (!_getClanMamberType(heroId, clanDesc, out type))
                {
                    return ret;
                }
                
                ret = _checkPermission(actionType, type);
                
                return ret;
            }

            enum ClanMamberType
            { 
                Leader,
                Officer,
                Soldier,
                MaxVal,
            }

            static bool _checkPermission(ClanAction actionType, ClanMamberType type)
            {
                // A nonzero AND means the action's bit is set. For an officer asking for
                // KickClanMember this is 1054 & 64 = 0, so the result is false.
                int data = _permissionData[(int)type];
                return (0 != (data & (int)actionType));
            }

            /// <summary>
            /// The leader check runs first, so a leader who also appears in members keeps leader
            /// rights whatever memberType says there. A member whose stored byte is neither OFFICER
            /// nor SOLDIER yields false with MaxVal.
            /// </summary>
            static bool _getClanMamberType(ulong heroId, ClanDescription clanDesc, out ClanMamberType type)
            {
                type = ClanMamberType.MaxVal;
                bool ret = false;
                if (clanDesc.isLeader(heroId))
                {
                    ret = true;
                    type = ClanMamberType.Leader;
                }
                else
                {
                    if (clanDesc.members == null || clanDesc.members.Count == 0)
                    {
                        return ret;
                    }
                    ClanMember member = clanDesc.findMember(heroId);
                    if (member == null)
                    {
                        return ret;
                    }
                    if (member.memberType == ClanMember.MemberType.OFFICER)
                    {
                        ret = true;
                        type = ClanMamberType.Officer;
                    }
                    else if (member.memberType == ClanMember.MemberType.SOLDIER)
                    {
                        ret = true;
                        type = ClanMamberType.Soldier;
                    }
                }
                return ret;
            }
        }

        [BsonIgnoreExtraElements]
        public class ClanMember : IDataStruct
        {
            ulong _heroId;
            int _clientId;
            /// <summary>
            /// The rank is stored as a byte and memberType casts it, so any byte value survives a
            /// round trip even if it names no enum member.
            /// </summary>
            byte _memberType;

            public ClanMember() { }

            [BsonElement(Order = 1, ElementName = "heroId")]
            public ulong heroId { get { return _heroId; } set { _heroId = value; } }

            [BsonElement(Order = 2, ElementName = "clientId")]
            public int clientId { get { return _clientId; } set { _clientId = value; } }

            [BsonElement(Order=3, ElementName = "memberType")]
            public MemberType memberType { get { return (MemberType)_memberType; } set { _memberType = (byte)value; } }

            /// <summary>
            /// Only heroId and memberType enter the binary form, so clientId is carried only
            /// through the Bson mapping.
            /// </summary>
            public void serialize(ISaver saver)
            {
                saver.Add(ref _heroId);
                saver.Add(ref _memberType);
            }

            public enum MemberType : byte
            {
                SOLDIER = 0,
                OFFICER = 1
            }
        }
    }

    //*************************************************
    // ChangeDataManagement
    //*************************************************
    public class ChangeDataManagement
    {
        /// <summary>
        /// Holds the value TimeManager.getUnixTime returned at the last dirty call. It stays zero
        /// until then unless it is set through lastChangeTime.
        /// </summary>
        protected int _lastChangeTime = 0;

        public ChangeDataManagement() { }

        internal void dirty()
        {
            this._lastChangeTime = ZENRAVIA.Server.Times.TimeManager.getUnixTime();
        }

        public int lastChangeTime { get { return _lastChangeTime; } set { _lastChangeTime = value; } }
    }
}
