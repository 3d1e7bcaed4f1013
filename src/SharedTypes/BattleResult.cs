/*
 * Holds the outcome of one battle for one hero: experience, stamina, army, item and gold rewards,
 * per-army creature losses, a stolen creature, warpoints and Elo changes. The class can be mapped
 * by the MongoDB driver and also writes itself to the binary saver. Enum-typed values such as the
 * end type and battle mode are kept as raw ints, and the stamina reason as a raw byte, so
 * serialize can write them; properties cast them back to enums. The nested ArmyState,
 * CreatureDesc, StolenCreature and BattleScrollUsageInfo types serialize themselves when the outer
 * serialize reaches their fields.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using Battle1;
using static BattleReward.Gold;
using Network.Core.BinSaver;
using Protocol;
using Units;

namespace SharedTypes
{
    /// <summary>
    /// Elements in a stored document that have no matching member are skipped on load instead of
    /// failing deserialization.
    /// </summary>
    [ BsonIgnoreExtraElements ]
    public class BattleResult : IDataStruct
    {
        public BattleResult()
        {
        }

        /// <summary>
        /// Backed by the int _battleEndType so the binary saver can write it. The casts here and in
        /// the setter do no range check, so any int round-trips unchanged.
        /// </summary>
        public BattleEndType battleEndType
        {
            get
            {
                return (BattleEndType) _battleEndType;
            }
            set
            {
                _battleEndType = (int) value;
            }
        }

        /// <summary>
        /// How the battle ended for the hero of this result; battleEndType is already told from
        /// his side (WinHero, EscapeEnemy...).
        /// </summary>
        public BattleEndType heroBattleEndType
        {
            get
            {
                return battleEndType;
            }
        }

        /// <summary>
        /// isRatedPvp, isFriendPvp, isAsyncPvp and isPve each compare this single value, so at most
        /// one of them is true at a time.
        /// </summary>
        public BattleMode battleMode
        {
            get
            {
                return (BattleMode) _battleMode;
            }
            set
            {
                _battleMode = (int) value;
            }
        }

        public bool isRatedPvp
        {
            get
            {
                return BattleMode.MmPvp == battleMode;
            }
        }
        public bool isFriendPvp
        {
            get
            {
                return BattleMode.FriendPvp == battleMode;
            }
        }
        public bool isAsyncPvp
        {
            get
            {
                return BattleMode.AsyncPvp == battleMode;
            }
        }
        public bool isPve{
            get{
                return BattleMode.Pve == battleMode;
            }
        }

        /// <summary>
        /// An existing Reward is cleared in place, so every other holder of that reference sees the
        /// reset; only a null field gets a fresh Reward.
        /// </summary>
        public void resetGoldReward()
        {
            if(goldReward == null)
            {
                goldReward = new Reward();
            } else {
                goldReward.reset();
            }
        }

        /// <summary>
        /// The order of these Add calls is the binary layout, and reading and writing must run the
        /// same sequence. Adding, moving or removing a call changes the format both sides share.
        /// _id, tournamentName and clanTournamentName are not part of this stream.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref addExp);
            saver.Add(ref addStamina);
            saver.Add(ref rewardArmyes);
            saver.Add(ref goldReward);
            // The raw int behind battleEndType is written here, not the enum.
            saver.Add(ref _battleEndType);
            saver.Add(ref addItems);
            saver.Add(ref heroId);
            saver.Add(ref clanId);
            saver.Add(ref clanShortName);
            saver.Add(ref _battleMode);
            saver.Add(ref enemyId);
            saver.Add(ref armyCooldownTime);
            saver.Add(ref staminaForBattle);
            saver.Add(ref startTime);
            saver.Add(ref endTime);
            saver.Add(ref battleId);
            saver.Add(ref battleScrollsUsageInfo);
            saver.Add(ref fractionReps);
            saver.Add(ref isOnline);
            saver.Add(ref playerLvlBeforeBattle);
            saver.Add(ref addStaminaReason);
            saver.Add(ref rewardCooldown);
            saver.Add(ref dungeonInfo);
            saver.Add(ref armiesState);
            saver.Add(ref stolenCreature);
            saver.Add(ref showWallPostRequest);
            saver.Add(ref isTutorial1Battle);
            saver.Add(ref isTutorial2Battle);
            saver.Add(ref isTutorial3Battle);
            saver.Add(ref lootWarpoints);
            saver.Add(ref winWarpoints);
            saver.Add(ref usageRunes);
            saver.Add(ref isLootedRuby);
            saver.Add(ref logId);
            saver.Add(ref newEloRating);
            saver.Add(ref deltaEloRating);
        }

        /// <summary>
        /// A null rewardArmyes prints as 0 stacks instead of throwing.
        /// </summary>
        public override string ToString()
        {
            return GetType().Name + Environment.NewLine + "heroId=" + heroId + ", battleId=" + battleId + ", isRatedPvP=" + isRatedPvp + Environment.NewLine + "addExp=" + addExp + Environment.NewLine + "addStamina=" + addStamina + Environment.NewLine + "rewardArmyes (" + ((rewardArmyes == null) ? 0 : rewardArmyes.Count) + " stacks)";
        }

        /// <summary>
        /// Returns false with armyState null when the list is null or empty, or when no entry's
        /// ownerId equals objectId. If several entries share an owner, Find yields the first in
        /// list order.
        /// </summary>
        public bool getArmyState(ObjectId objectId, out ArmyState armyState)
        {
            armyState = null;
            if (armiesState != null && armiesState.Count > 0)
            {
                armyState = armiesState.Find(st => objectId == st.ownerId);
                return !(null == armyState);
            }
            return false;
        }

        [ BsonId ]
        public MongoDB.Bson.ObjectId _id { get; set; }

        public int addExp;

        public int addStamina;

        public List<ArmyStoreDescription> rewardArmyes;

        public Reward goldReward;

        public List<InventoryItemDescription> addItems;

        public bool isOnline;

        public UInt64 heroId;

        /// <summary>
        /// Defaults to UInt64.MaxValue rather than 0, and that value is serialized if it is never
        /// assigned.
        /// </summary>
        public UInt64 clanId = UInt64.MaxValue;

        public string clanShortName;

        private int _battleMode;
        public ulong enemyId;

        public long armyCooldownTime;

        public int staminaForBattle;

        public int startTime;
        public int endTime;

        public uint battleId;

        #region BattleScroll
        /// <summary>
        /// Scroll usage of one hero; heroId is written before the list.
        /// </summary>
        public class BattleScrollUsageInfo : IDataStruct
        {
            public UInt64 heroId;
            public List<SpellbookDescription.ScrollUsageInfo> scrollsUsageInfo;

            public BattleScrollUsageInfo()
            {
            }

            public void serialize( ISaver saver )
            {
                saver.Add( ref heroId );
                saver.Add( ref scrollsUsageInfo );
            }
        };
        public List<BattleScrollUsageInfo> battleScrollsUsageInfo;

        #endregion

        #region Fraction
        // рост репутации
        public List<FractionInfo> fractionReps;
        #endregion

        public string tournamentName = string.Empty;
        public string clanTournamentName = string.Empty;

		public uint playerLvlBeforeBattle;
		
		/// <summary>
		/// Members take the implicit values 0 for NotDefined through 8 for PvFRewardCooldown, in
		/// declaration order. addStaminaReason stores that number as a byte, so inserting or
		/// reordering members changes what stored values mean.
		/// </summary>
		public enum AddStaminaReason : byte
        {
        	NotDefined,
			
			PvPBattleWin,
			
			PvPBattleLoseGood,
			PvPBattleLoseAvr,
			PvPBattleLoseBad,
			
			PvPStaminaDailyLimitReached,
			
			PvFDuelWin,
			PvFDuelLose,
			PvFRewardCooldown,
        }
        
		/// <summary>
		/// Kept as a raw byte, not as AddStaminaReason; cast on read and write.
		/// </summary>
		public byte addStaminaReason;

		public int rewardCooldown;
		
		public HeroDungeonSimpleInfo dungeonInfo;
		
        /// <summary>
        /// Losses of one army, keyed by ownerId. Both constructors allocate creatures, so the list
        /// is non-null unless it is reassigned.
        /// </summary>
        public class ArmyState : IDataStruct
        {
            public class CreatureDesc : IDataStruct
            {
                public CreatureDesc()
                {
                }
                public CreatureDesc(uint creatureId, UnitTir tier)
                {
                    this.creatureId = creatureId;
                    this.tier = tier;
                }
                public uint creatureId = uint.MaxValue;
                public uint livingCount;
                public uint deadCountForServer;
                public uint deadCountForClient;
                public uint lostCount;
                /// <summary>
                /// Tier is a raw int starting at 3; the property casts it to UnitTir, and serialize
                /// writes the int.
                /// </summary>
                private int _tier = 3;
                public UnitTir tier { get { return (UnitTir)_tier; } set { _tier = (int)value; } }
                public void serialize(ISaver saver)
                {
                    saver.Add(ref creatureId);
                    saver.Add(ref livingCount);
                    saver.Add(ref deadCountForServer);
                    saver.Add(ref deadCountForClient);
                    saver.Add(ref lostCount);
                    saver.Add(ref _tier);
                }
            }
            public List<CreatureDesc> creatures;
            public ObjectId ownerId = ObjectId.invalidId;
            public uint level;
            public ArmyState()
            {
                ownerId = ObjectId.invalidId;
                creatures = new List<CreatureDesc>();
                level = 0;
            }
            public ArmyState(ObjectId ownerId, uint level)
            {
                this.ownerId = ownerId;
                creatures = new List<CreatureDesc>();
                this.level = level;
            }
            /// <summary>
            /// Follows the same rule as getArmyState: false with desk null on a null or empty list
            /// or no match, and the first match when ids repeat.
            /// </summary>
            public bool getCreatureDesk(uint creatureId, out CreatureDesc desk)
            {
                desk = null;
                if (creatures != null && creatures.Count > 0)
                {
                    desk = creatures.Find(sd => creatureId == sd.creatureId);
                    return !(null == desk);
                }
                return false;
            }
            public void serialize(ISaver saver)
            {
                // Only ownerId.value goes into the stream, followed by creatures and level.
                saver.Add(ref ownerId.value);
                saver.Add(ref creatures);
                saver.Add(ref level);
            }
        }
        /// <summary>
        /// Starts as an empty list, so entries can be added without a null check.
        /// </summary>
        public List<ArmyState> armiesState = new List<ArmyState>();

		#region Stolen creature
        public class StolenCreature : IDataStruct
        {
            public StolenCreature()
            {
            }
            /// <summary>
            /// Sets only the rogue and whether the creature came from the dead; creatureId and
            /// count are reset to uint.MaxValue and 0 until assigned.
            /// </summary>
            public StolenCreature(ObjectId rogue, bool fromDead)
            {
                this.rogue = rogue;
                this.fromDead = fromDead;
                count = 0;
                creatureId = uint.MaxValue;
            }
            public ObjectId rogue = ObjectId.invalidId;
            public uint creatureId = uint.MaxValue;
            public uint count;
            public bool fromDead;
            public void serialize(ISaver saver)
            {
                saver.Add(ref rogue.value);
                saver.Add(ref creatureId);
                saver.Add(ref count);
                saver.Add(ref fromDead);
            }
        }
		/// <summary>
		/// Null by default, and serialize passes the field as it stands.
		/// </summary>
		public StolenCreature stolenCreature = null;
		#endregion		
		
		public bool showWallPostRequest = false;

        public bool isTutorial1Battle = false;
        public bool isTutorial2Battle = false;
        public bool isTutorial3Battle = false;
        public int winWarpoints = 0;
        
        public int lootWarpoints = 0;

        public bool isLootedRuby = false;
        public List<uint> usageRunes = new List<uint>();
        public int logId = int.MinValue;
        
        public uint newEloRating;
        public int deltaEloRating;

        /// <summary>
        /// Raw backing value for battleEndType. It starts at 6, not 0, so a fresh result reports
        /// the BattleEndType with value 6 until it is set.
        /// </summary>
        private int _battleEndType = 6;
    }
}
