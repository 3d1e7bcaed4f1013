/*
 * Holds one player's hero state for two kinds of storage: MongoDB, through the Bson attributes
 * that fix each element name and order, and a binary stream, through serialize, which reads and
 * writes the same fields in one fixed sequence. Most members are plain properties over private
 * fields. The constructor fills nested objects and lists and sets id-like fields to
 * UInt32.MaxValue as "none". Currency is split into paid crystal and freeCrystal; AddMoney spends
 * free crystals before paid ones. Premium-license rules (resurrection stamina cost, free movement,
 * loot parameters) all go through _findActivePremiumLicense. impacts is rebuilt whenever serialize
 * reads, and buffedLeadership depends on it.
 */
using System;
using System.Collections.Generic;
using Network.Core;
using Network.Core.BinSaver;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Shared.GlobalImpacts.GlobalBuffs;

namespace SharedTypes
{
    /// <summary>
    /// Loading a MongoDB document that has elements no member maps to does not fail; the unknown
    /// elements are dropped. Members that are missing from a document keep the values the
    /// constructor set.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class HeroDescription : ChangeDataManagement, IDataStruct
    {
        //атомарные атрибуты, каждый из которых может однозначно связываться с определенным именем перменной
        public enum AtomicAttributes
        {
            /// <summary>
            /// Values start at 0 and follow declaration order, so ATTR_WARPOINTS is 20. Inserting
            /// or reordering a member shifts the number of every member after it.
            /// </summary>
            ATTR_LEVEL = 0,
            ATTR_EXP,
            ATTR_LEADERSHIP, 
            ATTR_STAMINA,
            ATTR_MONEY,
            ATTR_FRIENDS_COUNT,
            ATTR_START_TIME,
            ATTR_END_TIME,
            ATTR_CURR_NODE_ID,
            ATTR_DEST_NODE_ID,
            ATTR_LOC_ID,
            ATTR_ONLINE_STATUS,
            ATTR_BATTLE_ID,
            ATTR_LOGOFF_TIME,
            ATTR_AVATAR,
            ATTR_STAMINA_BOOSTED,
            ATTR_STAMINA_REGEN_STAMINA,
            ATTR_CHARISMA,
            ATTR_CRYSTAL,
            ATTR_FREE_CRYSTAL,
            ATTR_WARPOINTS
        }

        public enum OTOState
        {
            /// <summary>
            /// Disable is 0, so a hero whose stored value is 0 or absent gets Disable.
            /// </summary>
            Disable = 0,
            NeedToShow,
            ForceShow
        }

        private UInt32 _level;
        /// <summary>
        /// The document key is not written by serialize and exists only in the MongoDB form.
        /// </summary>
        [BsonId]
        public MongoDB.Bson.ObjectId _id { get; set; }
        [BsonElement("level", Order = 1)]
        public UInt32 level
        {
            get { return _level; }
            set
            {
                _level = value;
            }
        }

        private UInt32 _Exp;
        [BsonElement("Exp", Order = 2)]
        public UInt32 Exp
        {
            get { return _Exp; }
            set
            {
                _Exp = value;
            }
        }

        private long _totalExp;
        [BsonElement("totalExp", Order = 3)]
        public long totalExp
        {
            get { return _totalExp; }
            set { _totalExp = value; }
        }


        private UInt32 _leadership;
        [BsonElement("leadership", Order = 4)]
        public UInt32 leadership
        {
            get { return _leadership; }
            set
            {
                _leadership = value;
            }
        }

        /// <summary>
        /// Leadership after buffs: when impacts is set, it maps the raw value through
        /// getBuffedLeadership; when it is null, the raw leadership comes back unchanged. Nothing
        /// is cached, so each read reflects the impacts as they are at that moment.
        /// </summary>
        public UInt32 buffedLeadership
        {
            get
            {
                return impacts != null ? impacts.getBuffedLeadership(leadership) : leadership;
            }
        }

        private byte _sex;
        [BsonElement("sex", Order = 5)]
        public byte sex
        {
            get { return _sex; }
            set { _sex = value; }
        }

        private string _avatar;
        [BsonElement("avatar", Order = 6)]
        public string avatar
        {
            get { return _avatar; }
            set
            {
                _avatar = value;
            }
        }

        private string _name;
        [BsonElement("name", Order = 7)]
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        private string _title;
        [BsonElement("title", Order = 8)]
        public string title
        {
            get { return _title; }
            set { _title = value; }
        }

        private List<FractionInfo> _fractionInfo;
        [BsonElement("fractionInfo", Order = 9)]
        public List<FractionInfo> fractionInfo
        {
            get { return _fractionInfo; }
            set { _fractionInfo = value; }
        }

        private long _stamina;
        [BsonElement("stamina", Order = 10)]
        [RemoteField]
        public long stamina
        {
            get { return _stamina; }
            set
            {
                _stamina = value;
            }
        }

        private long _money;
        [BsonElement("money", Order = 11)]
        public long money
        {
            get { return _money; }
            set
            {
                _money = value;
            }
        }

        private long _crystal;
        [BsonElement("crystal", Order = 11)]
        public long crystal
        {
            get { return _crystal; }
            set
            {
                _crystal = value;
            }
        }

        private long _freeCrystal;
        [BsonElement("freecrystal", Order = 12)]
        public long freeCrystal
        {
            get { return _freeCrystal; }
            set
            {
                _freeCrystal = value;
            }
        }

        /// <summary>
        /// For Crystal, returns the paid and free balances added together, e.g. crystal 10 and
        /// freeCrystal 5 give 15. Any type other than Money or Crystal yields 0.
        /// </summary>
        public long GetMoney(MoneyType moneyType)
        {
            switch (moneyType)
            {
                case MoneyType.Money: return money;
                case MoneyType.Crystal: return (crystal + freeCrystal);
            }

            return 0;
        }

        public long GetFreeCrystall()
        {
            return freeCrystal;
        }

        public long GetCrystall()
        {
            return crystal;
        }

        /// <summary>
        /// Applies a signed delta and returns the new total balance, as GetMoney computes it. There
        /// is no lower bound check for Money. A Crystal debit comes out of freeCrystal first and
        /// any shortfall is taken from crystal. For example, crystal 10, freeCrystal 5 and value -8
        /// give freeCrystal -3, then crystal 7 and freeCrystal 0, and the method returns 7. A
        /// credit goes to crystal only when realCrystal is true; otherwise it goes to freeCrystal.
        /// Other money types change nothing and return 0.
        /// </summary>
        public long AddMoney(MoneyType moneyType, long value, bool realCrystal)
        {
            switch (moneyType)
            {
                case MoneyType.Money:
                    {
                        money += value;
                        return GetMoney(moneyType);
                    }
                case MoneyType.Crystal:
                    {
                        // Debits ignore realCrystal, because the free balance is always used up
                        // first.
                        if (value < 0)
                        {
                            freeCrystal += value;
                            if (freeCrystal < 0)
                            {
                                crystal += freeCrystal;
                                freeCrystal = 0;
                            }
                        }
                        else
                        {
                            if (realCrystal)
                                crystal += value;
                            else
                                freeCrystal += value;
                        }
                        return GetMoney(moneyType);
                    }
            }

            return 0;
        }

        /// <summary>
        /// For Crystal, this zeroes crystal only; freeCrystal keeps its value, so GetMoney(Crystal)
        /// can still be above zero afterwards.
        /// </summary>
        public void ResetMoney(MoneyType moneyType)
        {
            switch (moneyType)
            {
                case MoneyType.Money:
                    {
                        money = 0;
                        break;
                    }
                case MoneyType.Crystal:
                    {
                        crystal = 0;
                        break;
                    }
                default:
                    break;
            }
        }

        // форма юнитов для записи в Reserv
        private ArmySetDescription _unitsStore;

        [BsonElement("reserv", Order = 13)]
        public ArmySetDescription unitsStore
        {
            get { return _unitsStore; }
            set { _unitsStore = value; }
        }

        // glo_buff
        private List<GlobalImpacts.GlobalImpactDescription> _global_buffs;
        [BsonElement("global_buffs", Order = 14)]
        public List<GlobalImpacts.GlobalImpactDescription> global_buffs
        {
            get { return _global_buffs; }
            set { _global_buffs = value; }
        }

        // licenses
        private List<GlobalImpacts.GlobalImpactDescription> _licenses;
        [BsonElement("licenses", Order = 15)]
        public List<GlobalImpacts.GlobalImpactDescription> licenses
        {
            get { return _licenses; }
            set { _licenses = value; }
        }

        private UInt64 _heroId;
        [BsonElement("heroId", Order = 16)]
        public UInt64 heroId
        {
            get { return _heroId; }
            set { _heroId = value; }
        }

        private int _locationId;
        [BsonElement("locId", Order = 17)]
        public int locationId
        {
            get { return _locationId; }
            set { _locationId = value; }
        }


        private UInt32 _currentNodeId;
        [BsonElement("nodeId", Order = 18)]
        public UInt32 currentNodeId
        {
            get { return _currentNodeId; }
            set
            {
                _currentNodeId = value;
            }
        }

        private UInt32 _destNodeId;
        [BsonElement("dstNodeId", Order = 19)]
        public UInt32 destNodeId
        {
            get { return _destNodeId; }
            set
            {
                _destNodeId = value;
            }
        }

        private double _startTime;
        [BsonElement("startTime", Order = 20)]
        public double startTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;
            }
        }

        private double _endTime;
        [BsonElement("endTime", Order = 21)]
        public double endTime
        {
            get { return _endTime; }
            set
            {
                _endTime = value;
            }
        }

        private uint _battleId;
        [BsonElement("btlId", Order = 22)]
        public uint battleId
        {
            get { return _battleId; }
            set
            {
                _battleId = value;
            }
        }

        private int _clientId;
        [BsonElement("clientId", Order = 24)]
        public int clientId
        {
            get { return _clientId; }
            set { _clientId = value; }
        }

        private bool _isOnline;
        [BsonElement("online", Order = 25)]
        public bool isOnline
        {
            get { return _isOnline; }
            set
            {
                _isOnline = value;
            }
        }

        private int _logoffTime;
        [BsonElement("lgTime", Order = 26)]
        public int logoffTime
        {
            get { return _logoffTime; }
            set { _logoffTime = value; }
        }

        private ArmySetDescription _unitsSklep;
        [BsonElement("sklep", Order = 27)]
        public ArmySetDescription unitsSklep
        {
            get { return _unitsSklep; }
            set { _unitsSklep = value; }
        }

        private InventoryDescription _inventory;
        [BsonElement("inv", Order = 28)]
        public InventoryDescription inventory
        {
            get { return _inventory; }
            set { _inventory = value; }
        }

        private long _gold;
        [BsonElement("gold", Order = 29)]
        public long gold
        {
            get { return _gold; }
            set { _gold = value; }
        }
        private int _hotSpellsRows;
        [BsonElement("hotspellsrows", Order = 30)]
        public int hotSpellsRows
        {
            get { return _hotSpellsRows; }
            set { _hotSpellsRows = value; }
        }
        private HotSpells _hotSpells;
        [BsonElement("hotspells", Order = 31)]
        public HotSpells hotSpells
        {
            get { return _hotSpells; }
            set { _hotSpells = value; }
        }
        private SpellbookDescription _spellbook;
        [BsonElement("spellbook", Order = 32)]
        public SpellbookDescription spellbook
        {
            get { return _spellbook; }
            set { _spellbook = value; }
        }
        private int _hotSpellsSlots;
        [BsonElement("hotspellsslots", Order = 33)]
        public int hotSpellsSlots
        {
            get { return _hotSpellsSlots; }
            set { _hotSpellsSlots = value; }
        }
        private bool _isMovementStaminaBoosted;// это для бустанутого трактира
        [BsonElement("ismovementstaminaboosted", Order = 34)]
        public bool isMovementStaminaBoosted
        {
            get { return _isMovementStaminaBoosted; }
            set
            {
                _isMovementStaminaBoosted = value;
            }
        }

        private PatrolModeData _patrolModeData;
        [BsonElement("patrolModeData", Order = 35)]
        public PatrolModeData patrolModeData
        {
            get { return _patrolModeData; }
            set { _patrolModeData = value; }
        }

        /// <summary>
        /// The hero counts as patrolling when patrol data exists and its close time, stored as a
        /// DateTime binary value, decodes to DateTime.MinValue, meaning the patrol has no close
        /// time yet. With no patrol data, this is false.
        /// </summary>
        public bool isInPatrolMode()
        {
            return _patrolModeData != null && DateTime.MinValue == DateTime.FromBinary(_patrolModeData.timeClosePatrol);
        }

        /// <summary>
        /// With no patrol data there is no cooldown. Otherwise the hero is in cooldown until
        /// cooldownComplete becomes true.
        /// </summary>
        public bool isPatrolInCooldown()
        {
            return _patrolModeData != null && !_patrolModeData.cooldownComplete;
        }

        private List<ClientFlag> _clientFlags;

        [BsonElement("flags", Order = 36)]
        public List<ClientFlag> clientFlags
        {
            get { return _clientFlags; }
            set { _clientFlags = value; }
        }

        private GlobalImpacts.AchievementList _achievements;
        [BsonElement("achievements", Order = 37)]
        public GlobalImpacts.AchievementList achievements
        {
            get { return _achievements; }
            set { _achievements = value; }
        }

        [BsonElement("ban", Order = 38)]
        public Restrict ban;

        [BsonElement("gag", Order = 39)]
        public Restrict gag;

        [BsonElement("gm", Order = 40)]
        public int isGM;

        private uint _friendsCount;
        [BsonElement("friendsCount", Order = 41)]
        public uint friendsCount
        {
            get { return _friendsCount; }
            set { _friendsCount = value; }
        }

        [BsonElement("creaturesUpgrade", Order = 42)]
        public UpgradeUnitDataList listUpgradeCreatures;

        [BsonElement("kingRewLvl", Order = 43)]
        public uint kingRewardLevel;

        [BsonElement("kingRewTime", Order = 44)]
        public uint kingRewardLastGivenTime;

        [BsonElement("msrCount", Order = 45)]
        public uint matchmakerStaminaRewardsCount;

        [BsonElement("msrTime", Order = 46)]
        public uint matchmakerStaminaRewardsLastUpdateTime;

        /// <summary>
        /// This value is not stored in MongoDB and is not part of serialize, so it lives only in
        /// the current object.
        /// </summary>
        [BsonIgnore]
        public int checkKingRewardParam;

        /// <summary>
        /// These two army fields have no Bson attributes, so the MongoDB driver maps them under
        /// their member names. serialize writes both of them.
        /// </summary>
        public ArmyDescription activeArmyDescription;

        public ArmyDescription garrisonArmyDescription;

        [BsonElement("pvpHeroInfo", Order = 47)]
        public PvpHeroInfo pvpHeroInfo;

        [BsonElement("spellsUpgrade", Order = 48)]
        public UpgradeSpellDataList listUpgradeSpells;

        [BsonElement("freeGifts", Order = 49)]
        public uint freeGiftsLeft;

        [BsonElement("lastGiftsTime", Order = 50)]
        public uint lastGiftsTime;

        [BsonElement("giftedFriends", Order = 51)]
        public List<int> giftedFriends;

        private List<PlayerGiftInfo> _gifts;
        [BsonElement("gifts", Order = 52)]
        public List<PlayerGiftInfo> gifts
        {
            get { return _gifts; }
            set { _gifts = value; }
        }

        [BsonElement("subscriptionCompleted", Order = 53)]
        public bool subscriptionCompleted;

        [BsonElement("recentRegenStaminaTime", Order = 54)]
        public int recentRegenStaminaTime;

        [BsonElement("recentPvFBattleRewardTime", Order = 55)]
        public int recentPvFBattleRewardTime;

        [BsonElement("doubledRewardCount", Order = 56)]
        public int doubledRewardCount;

        private int _refererClientId;

        [BsonElement("refererСlientId", Order = 57)]
        public int refererClientId
        {
            get { return _refererClientId; }
            set { _refererClientId = value; }
        }

        private long _charisma;

        [BsonElement("charisma", Order = 58)]
        public long charisma
        {
            get { return _charisma; }
            set
            {
                _charisma = value;
            }
        }

        /// <summary>
        /// This property is backed by _lastChangeTime, which this class inherits from its
        /// ChangeDataManagement base, so writing it changes the base's change timestamp. It is not
        /// part of the binary stream.
        /// </summary>
        [BsonElement("chgTm", Order = 60)]
        public int changeTime
        {
            get { return _lastChangeTime; }
            set { _lastChangeTime = value; }
        }

        private long _timeLastShowFriendInvite;
        [BsonElement("timeLastShowFriendInvite", Order = 62)]
        public long timeLastShowFriendInvite
        {
            get { return _timeLastShowFriendInvite; }
            set { _timeLastShowFriendInvite = value; }
        }

        private string _installReferrer;
        [BsonElement("installReferer", Order = 63)]
        public string installReferrer
        {
            get { return _installReferrer; }
            set { _installReferrer = value; }
        }

        private long _timeEnableAskFriendStamina;
        [BsonElement("timeEnableAskFriendStamina", Order = 64)]
        public long timeEnableAskFriendStamina
        {
            get { return _timeEnableAskFriendStamina; }
            set { _timeEnableAskFriendStamina = value; }
        }

        private TutorialFriendData _tutorialFriendData;
        [BsonElement("tutorialFriendData", Order = 65)]
        public TutorialFriendData tutorialFriendData
        {
            get { return _tutorialFriendData; }
            set { _tutorialFriendData = value; }
        }

        [BsonElement("lng", Order = 66)]
        public string defaultLanguage;

        [BsonElement("aPushTkn", Order = 67)]
        public string applePushToken;

        [BsonElement("dPushTkn", Order = 68)]
        public string androidPushToken;

        [BsonElement("pPushTkn", Order = 69)]
        public string parsePushToken;

        [BsonElement("mPushTkn", Order = 70)]
        public string macOsPushToken;

        /// <summary>
        /// Not stored in MongoDB. The field initializer creates an empty instance, and serialize
        /// replaces it with a freshly calculated one every time it reads.
        /// </summary>
        [BsonIgnore]
        public HeroGlobalImpactParams impacts = new HeroGlobalImpactParams();
        [BsonIgnore]
        public bool cheat_allTiers;

        private ListAskCollectionItems _listAskCollectionItems;
        [BsonElement("listAskCollectionItems", Order = 71)]
        public ListAskCollectionItems listAskCollectionItems
        {
            get { return _listAskCollectionItems; }
            set { _listAskCollectionItems = value; }
        }

        private HeroEquipment _equipment;
        [BsonElement("equipment", Order = 72)]
        public HeroEquipment equipment
        {
            get { return _equipment; }
            set { _equipment = value; }
        }

        private long _timeAccessNextMMPvp;
        [BsonElement("timeAccessNextMMPvp", Order = 73)]
        public long timeAccessNextMMPvp
        {
            get { return _timeAccessNextMMPvp; }
            set { _timeAccessNextMMPvp = value; }
        }

        private List<DungeonRequestInfo> _dungeonRequests;
        [BsonElement("dungRequests", Order = 74)]
        public List<DungeonRequestInfo> dungeonRequests
        {
            get { return _dungeonRequests; }
            set { _dungeonRequests = value; }
        }

        /// <summary>
        /// Stored as a plain int so that both storage forms hold a number; the property casts to
        /// and from DEVICE_TYPE.
        /// </summary>
        private int _lastDevice;
        [BsonElement("lastDevice", Order = 75)]
        public DEVICE_TYPE lastDeviceType
        {
            get { return (DEVICE_TYPE)_lastDevice; }
            set { _lastDevice = (int)value; }
        }

        private int _lastDeviceSubType;
        [BsonElement("lastDeviceSubType", Order = 76)]
        public int lastDeviceSubType
        {
            get { return _lastDeviceSubType; }
            set { _lastDeviceSubType = value; }
        }

        [BsonElement("fname", Order = 77)]
        public string firstname;
        [BsonElement("lname", Order = 78)]
        public string lastname;
        [BsonElement("ad", Order = 79)]
        public int advertShowTime;

        private int _socNetworkNameId;
        [BsonElement("socNetNameId", Order = 79)]
        public eSocialNetworkNameId socNetworkNameId 
        {
            get { return (eSocialNetworkNameId)_socNetworkNameId; }
            set { _socNetworkNameId = (int)value; }
        }

        [BsonElement("kingReinforcementLastGivenTime", Order = 80)]
        public uint kingReinforcementLastGivenTime;

        [BsonElement("tutorialVersionNumber", Order = 81)]
        public uint tutorialVersionNumber;

        private long _warPoints;
        [BsonElement("warPoints", Order = 82)]
        public long warPoints
        {
            get { return _warPoints; }
            set { _warPoints = value; }
        }

        private RunesData _runesData;
        [BsonElement("runesData", Order = 83)]
        public RunesData runesData
        {
            get { return _runesData; }
            set { _runesData = value; }
        }

        private RubyInfo _rubyInfo;
        [BsonElement("rubyInfo", Order = 84)]
        public RubyInfo rubyInfo
        {
            get { return _rubyInfo; }
            set { _rubyInfo = value; }
        }

        /// <summary>
        /// Same pattern as the device type: the int backing field is what serialize writes, and the
        /// property casts it to OTOState.
        /// </summary>
        private int _otoState;
        [BsonElement("otoState", Order = 85)]
        public OTOState otoState
        {
            get { return (OTOState) _otoState; }
            set { _otoState = (int) value; }
        }

        /// <summary>
        /// When null, the element is left out of the MongoDB document. The constructor does not
        /// create this list, so it stays null until something assigns it.
        /// </summary>
        [BsonIgnoreIfNull]
        [BsonElement("inviteClanCounter", Order = 87)]
        public List<int> inviteClanCounter;

        [BsonElement("clanChevron", Order = 88)]
        [BsonIgnoreIfNull]
        public string clanChevron;

        [BsonElement("payLastTime", Order = 89)]
        public long payLastTime;

        [BsonIgnoreIfNull]
        [BsonElement("aPvpOpponentInfo", Order = 90)]
        public ApvpOpponentInfo aPvpOpponentInfo;

        private long _timeAccessNextAsyncPvp;

        [BsonElement("timeAccessNextAsyncPvp", Order = 91)]
        public long timeAccessNextAsyncPvp
        {
            get { return _timeAccessNextAsyncPvp; }
            set { _timeAccessNextAsyncPvp = value; }
        }

        /// <summary>
        /// Unix time of the last payment; BaseCoefficients.defaultLastPayUnixTime (0 by default)
        /// marks a hero who never paid.
        /// </summary>
        [BsonElement("payLastUnixTime", Order = 92)]
        public int payLastUnixTime;

        /// <summary>
        /// Unix time of the first login.
        /// </summary>
        [BsonElement("installTime", Order = 93)]
        public int installTime;

        [BsonElement("admin", Order = 94)]
        public bool isAdmin;

        /// <summary>
        /// Chat moderator's apprentice: may ban players in chat.
        /// </summary>
        [BsonElement("prentice", Order = 95)]
        public bool isPrentice;

        /// <summary>
        /// Incoming friendship requests that wait for an answer.
        /// </summary>
        [BsonIgnoreIfNull]
        [BsonElement("friendshipRequests", Order = 96)]
        public List<FriendshipRequestInfo> friendshipRequests;

        [BsonIgnoreIfNull]
        [BsonElement("mailRewardsInfo", Order = 97)]
        public AvailableMailRewards mailRewardsInfo;

        [BsonElement("offers", Order = 98)]
        public OffersDescription offers;

        [BsonElement("pvpCompetitionsStat", Order = 99)]
        public PvpCompetitionStatList listPvpCompetitionsStat;

        [BsonElement("pveChallengesStat", Order = 100)]
        public PveChallengeStatList listPveChallengesStat;

        [BsonElement("moralCreatures", Order = 101)]
        public MoralUnitDataList listMoralCreatures;

        /// <summary>
        /// A competition is actual while the current unix time lies in [startTime, endTime) and the
        /// hero's level fits its bounds (0 means no bound). Once the hero has a stat for this run
        /// of the competition, the level it started with counts, so levelling up during the run
        /// does not shut the hero out.
        /// </summary>
        public bool IsPvpCompetitionActual(PvpCompetition competition)
        {
            // A null competition is never actual.
            if (competition == null)
                return false;

            // The window is half-open: with startTime 1000 and endTime 2000, a now of 1999 passes
            // and a now of 2000 fails.
            int now = ZENRAVIA.Server.Times.TimeManager.getUnixTime();
            if (now < competition.startTime || now >= competition.endTime)
                return false;

            uint heroLevel = level;
            // A stat only counts when its startTime equals the competition's current startTime, so
            // a stat left over from an earlier run is ignored. Example: the hero is now level 12,
            // the matching stat recorded startPlayerLevel 9, and maxPlayerLevel is 10; the check
            // uses 9 and the hero stays eligible.
            var stat = listPvpCompetitionsStat != null ? listPvpCompetitionsStat.findData(competition._id) : null;
            if (stat != null && stat.startTime == competition.startTime)
                heroLevel = stat.startPlayerLevel;

            if (competition.minPlayerLevel > 0 && heroLevel < competition.minPlayerLevel)
                return false;
            if (competition.maxPlayerLevel > 0 && heroLevel > competition.maxPlayerLevel)
                return false;

            return true;
        }
	

        /// <summary>
        /// The defaults set here are what a hero gets when MongoDB lacks an element or a binary
        /// read starts from this object. Nested collections are created up front so that the
        /// methods below can use them without null checks. The exceptions are inviteClanCounter,
        /// friendshipRequests, mailRewardsInfo, patrolModeData, unitsSklep and aPvpOpponentInfo,
        /// which stay null.
        /// </summary>
        public HeroDescription()
        {
            _fractionInfo = new List<FractionInfo>();
            _unitsStore = new ArmySetDescription();
            _global_buffs = new List<GlobalImpacts.GlobalImpactDescription>();
            _licenses = new List<GlobalImpacts.GlobalImpactDescription>();

            // CurrentNodeId Must be da fak serialized from beginning.
            _currentNodeId = UInt32.MaxValue;
            // UInt32.MaxValue serves as "no node" for both the current and destination node, and
            // as "no battle" for battleId.
            _destNodeId = UInt32.MaxValue;
            battleId = UInt32.MaxValue;
            // heroId is a UInt64, but its "none" value is UInt32.MaxValue widened, not
            // UInt64.MaxValue.
            heroId = UInt32.MaxValue;
            _inventory = new InventoryDescription();
            // Starts with one hot-spell row. hotSpellsSlots is left at 0, so setHotSpell rejects
            // every slot until a slot count is assigned.
            _hotSpellsRows = 1;
            _hotSpells = new HotSpells();
            _spellbook = new SpellbookDescription();
            _clientFlags = new List<ClientFlag>();
            _achievements = new GlobalImpacts.AchievementList();
            listUpgradeCreatures = new UpgradeUnitDataList();
            activeArmyDescription = new ArmyDescription();
            garrisonArmyDescription = new ArmyDescription();
            pvpHeroInfo = new PvpHeroInfo();
            listUpgradeSpells = new UpgradeSpellDataList();
            giftedFriends = new List<int>();
            _gifts = new List<PlayerGiftInfo>();
            // A default DateTime and DateTime.MinValue have the same binary form, so these time
            // fields all begin at the earliest possible time.
            _timeLastShowFriendInvite = new DateTime().ToBinary();
            _timeEnableAskFriendStamina = new DateTime().ToBinary();
            _tutorialFriendData = new TutorialFriendData();
            _listAskCollectionItems = new ListAskCollectionItems();
            _equipment = new HeroEquipment();
            _timeAccessNextMMPvp = DateTime.MinValue.ToBinary();
            _dungeonRequests = new List<DungeonRequestInfo>();
            _lastDeviceSubType = -1;
            tutorialVersionNumber = 3; //LOCAL/TEST/PROD/LIVE CHANGE tutorialVersionNumber HERE!
            _runesData = new RunesData();
            _rubyInfo = new RubyInfo();
            clanChevron = String.Empty;
            payLastTime = DateTime.MinValue.ToBinary();
            _timeAccessNextAsyncPvp = DateTime.MinValue.ToBinary();
            offers = new OffersDescription();
            listPvpCompetitionsStat = new PvpCompetitionStatList();
            listPveChallengesStat = new PveChallengeStatList();
            listMoralCreatures = new MoralUnitDataList();
        }

        /// <summary>
        /// The same method writes and reads, depending on the saver, so both sides use exactly this
        /// sequence. Any change of order, removal or insertion makes a stream written under one
        /// order unreadable under the other, which is why new fields are added near the end. Fields
        /// not listed here, such as isOnline, gold, _id and changeTime, do not travel in the binary
        /// form.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref _level);
            saver.Add(ref _Exp);
            saver.Add(ref _totalExp);
            saver.Add(ref _leadership);
            saver.Add(ref _sex);
            saver.Add(ref _avatar);
            saver.Add(ref _name);
            saver.Add(ref _title);
            saver.Add(ref _fractionInfo);
            saver.Add(ref _stamina);
            saver.Add(ref _money);
            saver.Add(ref _crystal);
            saver.Add(ref _freeCrystal);
            saver.Add(ref _unitsStore);
            saver.Add(ref _global_buffs);
            saver.Add(ref _licenses);
            saver.Add(ref _heroId);
            saver.Add(ref _locationId);
            saver.Add(ref _currentNodeId);
            saver.Add(ref _destNodeId);
            saver.Add(ref _startTime);
            saver.Add(ref _endTime);
            saver.Add(ref _battleId);
            saver.Add(ref _clientId);
            saver.Add(ref _logoffTime);
            saver.Add(ref _unitsSklep);
            saver.Add(ref activeArmyDescription);
            saver.Add(ref garrisonArmyDescription);
            saver.Add(ref _inventory);
            saver.Add(ref _hotSpellsRows);
            saver.Add(ref _hotSpells);
            saver.Add(ref _spellbook);
            saver.Add(ref _hotSpellsSlots);
            saver.Add(ref _isMovementStaminaBoosted);
            saver.Add(ref _patrolModeData);
            saver.Add(ref _clientFlags);
            saver.Add(ref _achievements);
            saver.Add(ref ban);
            saver.Add(ref gag);
            saver.Add(ref isGM);
            saver.Add(ref pvpHeroInfo);
            saver.Add(ref kingRewardLevel);
            saver.Add(ref _friendsCount);
            saver.Add(ref listUpgradeCreatures);
            saver.Add(ref listUpgradeSpells);
            saver.Add(ref kingRewardLastGivenTime);
            saver.Add(ref matchmakerStaminaRewardsCount);
            saver.Add(ref matchmakerStaminaRewardsLastUpdateTime);
            saver.Add(ref _gifts);
            saver.Add(ref recentPvFBattleRewardTime);
            saver.Add(ref subscriptionCompleted);
            saver.Add(ref recentRegenStaminaTime);
            saver.Add(ref doubledRewardCount);
            saver.Add(ref _refererClientId);
            saver.Add(ref _charisma);
            saver.Add(ref _timeLastShowFriendInvite);
            saver.Add(ref _installReferrer);
            saver.Add(ref _timeEnableAskFriendStamina);
            saver.Add(ref _tutorialFriendData);
            saver.Add(ref defaultLanguage);
            saver.Add(ref applePushToken);
            saver.Add(ref androidPushToken);
            saver.Add(ref parsePushToken);
            saver.Add(ref macOsPushToken);
            saver.Add(ref _listAskCollectionItems);
            saver.Add(ref _equipment);
            saver.Add(ref _timeAccessNextMMPvp);
            saver.Add(ref _timeAccessNextAsyncPvp);
            saver.Add(ref _dungeonRequests);
            saver.Add(ref _lastDevice);
            saver.Add(ref _lastDeviceSubType);
            saver.Add(ref firstname);
            saver.Add(ref lastname);
            saver.Add(ref advertShowTime);
            saver.Add(ref _socNetworkNameId);
            saver.Add(ref kingReinforcementLastGivenTime);
            saver.Add(ref tutorialVersionNumber);
            saver.Add(ref _warPoints);
            saver.Add(ref _rubyInfo);
            saver.Add(ref _runesData);
            saver.Add(ref _otoState);
            // While reading, impacts is recalculated at this point, after licenses, global buffs
            // and the other fields above have been read. Any of the later fields that the
            // calculation reads still hold their values from before this read.
            if (saver.isReader())
            {
                impacts = new HeroGlobalImpactParams();
                impacts.calcImpacts(this);
            }
            saver.Add(ref inviteClanCounter);
            saver.Add(ref clanChevron);
            saver.Add(ref payLastTime);
            saver.Add(ref aPvpOpponentInfo);
            saver.Add(ref payLastUnixTime);
            saver.Add(ref installTime);
            saver.Add(ref isAdmin);
            saver.Add(ref isPrentice);
            saver.Add(ref friendshipRequests);
            saver.Add(ref mailRewardsInfo);
            saver.Add(ref offers);
            saver.Add(ref listPvpCompetitionsStat);
            saver.Add(ref listPveChallengesStat);
            saver.Add(ref listMoralCreatures);

        }

        /// <summary>
        /// Puts a scroll into a slot and returns false when slotNumber is not below hotSpellsSlots.
        /// First, any other slot holding the same scroll is cleared, so one scroll sits in at most
        /// one slot. Then the list is padded with UInt32.MaxValue (empty) up to the slot index.
        /// Passing UInt32.MaxValue as the scroll simply empties the slot. Example: scrolls [7, 9],
        /// four slots, setHotSpell(7, 3) gives [Max, 9, Max, 7].
        /// </summary>
        public bool setHotSpell(uint scrollItemId, uint slotNumber)
        {
            var result = false;

            if (slotNumber < hotSpellsSlots)
            {
                //заметание свитка для других слотов
                if (scrollItemId != UInt32.MaxValue)
                    for (int i = 0; i < hotSpells.scrolls.Count; i++)
                        if (hotSpells.scrolls[i] == scrollItemId)
                            hotSpells.scrolls[i] = UInt32.MaxValue;

                //добиваем заменителями до числа слотов
                while (slotNumber >= (uint) hotSpells.scrolls.Count)
                    hotSpells.scrolls.Add(UInt32.MaxValue);

                hotSpells.scrolls[(int) slotNumber] = scrollItemId;

                result = true;
            }

            return result;
        }

        /// <summary>
        /// A slot is usable and empty when it is below hotSpellsSlots and either lies past the end
        /// of the scrolls list, since padding will fill it with MaxValue, or already holds
        /// UInt32.MaxValue.
        /// </summary>
        public bool isHotSpellAvailableAndEmpty(uint slotNumber)
        {
            var result = false;

            if (slotNumber < hotSpellsSlots)
                if (slotNumber >= (uint) hotSpells.scrolls.Count || hotSpells.scrolls[(int) slotNumber] == UInt32.MaxValue)
                    result = true;

            return result;
        }

        /// <summary>
        /// Returns 0 for a missing army or an army with no stacks. Otherwise the weight comes from
        /// ArmyDescription.getArmyMonsterLeadership over the active army's stacks.
        /// </summary>
        public ulong getActiveArmyWeight()
        {
            if (activeArmyDescription == null || activeArmyDescription.stacks.Count == 0)
                return 0;
            return ArmyDescription.getArmyMonsterLeadership(activeArmyDescription.stacks);
        }

        /// <summary>
        /// Starts from the base resurrection cost for the tier, taken from the session's
        /// coefficients. With an active premium license, a T1 cost is replaced by the license's own
        /// T1 cost, while other tiers are reduced by the license's discount. The result is clamped
        /// at zero before it is cast to uint, e.g. a base of 10 with a discount of 15 gives -5,
        /// which is returned as 0.
        /// </summary>
        public uint getRessurectionStaminaCost(Units.UnitTir tier)
        {
            int staminaCost = 0;

            staminaCost = (int)GameCore.getSession().baseCoefficients.getStaminaResurrect(tier);

            {
                uint licSubId = UInt32.MaxValue;
                var premLic = _findActivePremiumLicense(out licSubId);
                if (premLic != null)
                {
                    if (tier == Units.UnitTir.T1)
                    {
                        staminaCost = (int)premLic.getTier1RessurectStaminaCost(licSubId);
                    }
                    else
                    {
                        staminaCost -= (int)premLic.getTier_2_3_RessurectStaminaLessCost(licSubId);
                    }
                }
            }

            return (UInt32)Math.Max(0, staminaCost);
        }

        /// <summary>
        /// False when no premium license is found; otherwise the license decides, using the sub id
        /// found for it.
        /// </summary>
        public bool hasFreeStaminaMovement()
        {
            var result = false;

            {
                uint licSubId = UInt32.MaxValue;
                var premLic = _findActivePremiumLicense(out licSubId);
                if (premLic != null)
                {
                    result = premLic.hasFreeStaminaMovement(licSubId);
                }
            }

            return result;
        }

        /// <summary>
        /// Without a license, loot is generated once with no rare-chance modifier. A premium
        /// license replaces the generation count and adds its relative modifier to the 0 starting
        /// value.
        /// </summary>
        public void getBattleCreaturesLootParams(out UInt32 countOfCteaturesLootGeneration, out double rareCreaturesLootChanceRelModifier)
        {
            countOfCteaturesLootGeneration = 1;
            rareCreaturesLootChanceRelModifier = 0;
            {
                uint licSubId = UInt32.MaxValue;
                var premLic = _findActivePremiumLicense(out licSubId);
                if (premLic != null)
                {
                    countOfCteaturesLootGeneration = premLic.getCountOfCreaturesLootGeneration(licSubId);
                    rareCreaturesLootChanceRelModifier = rareCreaturesLootChanceRelModifier + premLic.getRareCreaturesLootCnahceRelModifier(licSubId);
                }
            }
        }

        /// <summary>
        /// Returns the license behind the first entry in licenses whose impact type is the
        /// premium-account type, together with that entry's impactId as the sub id. The loop stops
        /// at that first entry even when the global collection has no matching impact; in that case
        /// the result is null and the sub id stays at UInt32.MaxValue. If the global collection
        /// itself is null, no license is found.
        /// </summary>
        private LicensePremiumAccount _findActivePremiumLicense(out UInt32 licSubId)
        {
            licSubId = UInt32.MaxValue;
            LicensePremiumAccount result = null;
            var globalImpacts = Shared.GlobalImpacts.GlobalImpactsCollection.the;
            if (globalImpacts != null)
            {
                foreach (var item in this.licenses)
                {
                    if (GlobalImpacts.GlobalImpactDescription.getImpactType(item.impactId) == Shared.GlobalImpacts.GlobalImpactsIds.GlobalLicensePremiumAccount)
                    {
                        var licImpact = globalImpacts.getGlobalImpact(item.impactId);
                        if (licImpact != null)
                        {
                            licSubId = item.impactId;
                            // If the found impact is not a LicensePremiumAccount, the as-cast
                            // gives null, yet licSubId has already been set to the entry's id.
                            result = licImpact as LicensePremiumAccount;
                        }
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a new battle view from this hero on every call; no instance is cached or shared
        /// between calls.
        /// </summary>
        public BattleHeroDescription getBattleHeroDescription()
        {
            return new BattleHeroDescription(this);
        }

        public uint getNextLvlExp()
        {
            // The experience needed for the next level is looked up in the session's experience
            // table, keyed by the current level cast to int.
            return GameCore.getSession().experienceTable.getNextExpByLvl((int)level);
        }
    }
}
