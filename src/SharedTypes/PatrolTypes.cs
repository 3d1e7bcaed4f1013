/*
 * Defines records for the binary ISaver protocol: patrol results, booster and lottery box
 * openings, quest endings, creature upgrades, hero PvP statistics and king rewards. It also
 * defines two configuration readers built on CStorageFolder. Each IDataStruct class passes its
 * fields to saver.Add inside serialize in a fixed order, and that order is the binary layout for
 * both writing and reading. KingRewardDescription.Load reads a storage file and passes the
 * resulting folder to Deserialize. AchievementInfo and its deck subclass fill themselves from a
 * node the caller supplies. Matrix5x5 and Pair are plain generic holders with no serialization.
 */
using System;
using System.Collections.Generic;


using Loot;
using Storage;
using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>
    /// A single patrol reward entry. serialize writes type, param and addParam in declaration
    /// order, and reordering them changes the layout the other side reads.
    /// </summary>
    public class PatrolResultItem : IDataStruct
    {
        public int type;
        public uint param;
        public uint addParam;

        public PatrolResultItem() { }

        public void serialize(ISaver saver)
        {
            saver.Add(ref type);
            saver.Add(ref param);
            saver.Add(ref addParam);
        }
    };

    public class PatrolResult : IDataStruct
    {
        public long eventTime;

        public int patrolResultType;
        public PatrolResultItem item;

        public uint armyId;
        public uint armyLevel;

        public PatrolResult()
        {
            // DateTime.MinValue.ToBinary() is 0, so a fresh result carries a zero timestamp. The
            // value is in DateTime binary form and is decoded with DateTime.FromBinary, not read
            // as Unix time.
            eventTime = DateTime.MinValue.ToBinary();
            // The nested item is allocated up front, so a freshly built result passes a non-null
            // PatrolResultItem to saver.Add.
            item = new PatrolResultItem();
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref eventTime);
            saver.Add(ref patrolResultType);
            // The nested PatrolResultItem is written inline, between patrolResultType and armyId.
            saver.Add(ref item);
            saver.Add(ref armyId);
            saver.Add(ref armyLevel);
        }
    };

    /// <summary>
    /// Holds one patrol run: start and close times in DateTime binary form, a length, a list of
    /// PatrolResult entries, and cooldown, double-reward and finish-money values.
    /// </summary>
    public class PatrolModeData : IDataStruct
    {
        public long startTime;
        public uint length;
        public long timeClosePatrol;
        public List<PatrolResult> listRewards;

        public bool cooldownComplete;
        public bool doubleReward;
        public uint finishMoney;

        public PatrolModeData()
        {
            startTime = DateTime.MinValue.ToBinary();
            timeClosePatrol = DateTime.MinValue.ToBinary();
            listRewards = new List<PatrolResult>();
        }

        public void serialize(ISaver saver)
        {
            // The reward list goes first on the wire even though it is declared after the time
            // fields. A reader must follow this order, not the declaration order.
            saver.Add(ref listRewards);
            saver.Add(ref startTime);
            saver.Add(ref timeClosePatrol);
            saver.Add(ref length);
            saver.Add(ref cooldownComplete);
            saver.Add(ref doubleReward);
            saver.Add(ref finishMoney);
        }
    };

    /// <summary>
    /// Wraps a single string. The parameterless constructor leaves message null.
    /// </summary>
    public class StartupNotification : IDataStruct
    {
        public string message;

        public StartupNotification() { }

        public void serialize(ISaver saver)
        {
            saver.Add(ref message);
        }
    };

    /// <summary>
    /// A fixed 5x5 grid with one named property per cell: mRC reads and writes matrix[R-1, C-1], so
    /// m34 maps to matrix[2, 3]. The properties and the public array share storage, so a write
    /// through either is seen by the other. The class is not an IDataStruct and has no serialize
    /// method.
    /// </summary>
    public class Matrix5x5<T>
    {
        /// <summary>
        /// Allocated per instance. If this public field is replaced by a smaller array, the named
        /// properties for cells outside it throw IndexOutOfRangeException.
        /// </summary>
        public T[,] matrix = new T[5,5];

        public T m11
        {
            get { return matrix[0, 0]; }
            set { matrix[0, 0] = value; }
        }
        public T m12
        {
            get { return matrix[0, 1]; }
            set { matrix[0, 1] = value; }
        }
        public T m13
        {
            get { return matrix[0, 2]; }
            set { matrix[0, 2] = value; }
        }
        public T m14
        {
            get { return matrix[0, 3]; }
            set { matrix[0, 3] = value; }
        }
        public T m15
        {
            get { return matrix[0, 4]; }
            set { matrix[0, 4] = value; }
        }

        public T m21
        {
            get { return matrix[1, 0]; }
            set { matrix[1, 0] = value; }
        }
        public T m22
        {
            get { return matrix[1, 1]; }
            set { matrix[1, 1] = value; }
        }
        public T m23
        {
            get { return matrix[1, 2]; }
            set { matrix[1, 2] = value; }
        }
        public T m24
        {
            get { return matrix[1, 3]; }
            set { matrix[1, 3] = value; }
        }
        public T m25
        {
            get { return matrix[1, 4]; }
            set { matrix[1, 4] = value; }
        }

        public T m31
        {
            get { return matrix[2, 0]; }
            set { matrix[2, 0] = value; }
        }
        public T m32
        {
            get { return matrix[2, 1]; }
            set { matrix[2, 1] = value; }
        }
        public T m33
        {
            get { return matrix[2, 2]; }
            set { matrix[2, 2] = value; }
        }
        public T m34
        {
            get { return matrix[2, 3]; }
            set { matrix[2, 3] = value; }
        }
        public T m35
        {
            get { return matrix[2, 4]; }
            set { matrix[2, 4] = value; }
        }

        public T m41
        {
            get { return matrix[3, 0]; }
            set { matrix[3, 0] = value; }
        }
        public T m42
        {
            get { return matrix[3, 1]; }
            set { matrix[3, 1] = value; }
        }
        public T m43
        {
            get { return matrix[3, 2]; }
            set { matrix[3, 2] = value; }
        }
        public T m44
        {
            get { return matrix[3, 3]; }
            set { matrix[3, 3] = value; }
        }
        public T m45
        {
            get { return matrix[3, 4]; }
            set { matrix[3, 4] = value; }
        }

        public T m51
        {
            get { return matrix[4, 0]; }
            set { matrix[4, 0] = value; }
        }
        public T m52
        {
            get { return matrix[4, 1]; }
            set { matrix[4, 1] = value; }
        }
        public T m53
        {
            get { return matrix[4, 2]; }
            set { matrix[4, 2] = value; }
        }
        public T m54
        {
            get { return matrix[4, 3]; }
            set { matrix[4, 3] = value; }
        }
        public T m55
        {
            get { return matrix[4, 4]; }
            set { matrix[4, 4] = value; }
        }

    }

    /// <summary>
    /// A value-type pair, so assignment copies both members. default(Pair&lt;T1,T2&gt;) holds
    /// default(T1) and default(T2).
    /// </summary>
    public struct Pair<T1, T2>
    {
        public T1 first;
        public T2 second;

        public Pair(T1 first, T2 second)
        {
            this.first = first;
            this.second = second;
        }

    }

    public class BoosterOpenedResult : IDataStruct
    {
        /// <summary>
        /// Ids start at uint.MaxValue, the same value tryGetCreatureUid results are checked against
        /// in the shop code, and counts start at 0. A slot that is never filled is therefore
        /// serialized as MaxValue with count 0.
        /// </summary>
        public uint boosterItemId = uint.MaxValue;
        public uint creature1 = uint.MaxValue;
        public int count1;
        public uint creature2 = uint.MaxValue;
        public int count2;
        public uint creature3 = uint.MaxValue;
        public int count3;
        public bool activatedFromInventary;

        public bool isSilent;

        public ulong fullBoosterRest;

        public BoosterOpenedResult() { }

        public void serialize(ISaver saver)
        {
            saver.Add(ref boosterItemId);
            saver.Add(ref creature1);
            saver.Add(ref count1);
            saver.Add(ref creature2);
            saver.Add(ref count2);
            saver.Add(ref creature3);
            saver.Add(ref count3);
            saver.Add(ref activatedFromInventary);
            saver.Add(ref isSilent);
            // fullBoosterRest is written last and is the only 64-bit field in this record.
            saver.Add(ref fullBoosterRest);
        }
    }


    public class LotteryBoxOpenedResult : IDataStruct
    {
        /// <summary>
        /// As in BoosterOpenedResult, each of the three slots defaults to id uint.MaxValue and
        /// count 0. This layout adds isGift and has no rest counter.
        /// </summary>
        public uint usedItemId = uint.MaxValue;
        public uint item1 = uint.MaxValue;
        public int count1;
        public uint item2 = uint.MaxValue;
        public int count2;
        public uint item3 = uint.MaxValue;
        public int count3;
        public bool isGift;
        public bool isSilent;

        public LotteryBoxOpenedResult() { }

        public void serialize(ISaver saver)
        {
            saver.Add(ref usedItemId);
            saver.Add(ref item1);
            saver.Add(ref count1);
            saver.Add(ref item2);
            saver.Add(ref count2);
            saver.Add(ref item3);
            saver.Add(ref count3);
            saver.Add(ref isGift);
            saver.Add(ref isSilent);
        }
    }
    /// <summary>
    /// Pairs a quest uid with a state code and serializes them in that order.
    /// </summary>
    public class QuestEndMessage : IDataStruct
    {
        public uint questUid;
        public uint state;


        public QuestEndMessage() { }

        public QuestEndMessage(uint questUid, uint state)
        {
            this.questUid = questUid;
            this.state = state;
        }


        public void serialize(ISaver saver)
        {
            saver.Add(ref questUid);
            saver.Add(ref state);
        }
    }

    /// <summary>
    /// Presents user's upgrade data as list of levels for each creature
    /// </summary>
    public class UpgradeUnitDataList : IDataStruct
    {
        /// <summary>
        /// The list may also be set to null; getCopy and findData both accept that.
        /// </summary>
        public List<SharedTypes.UpgradeUnitData> listUpgrade = new List<SharedTypes.UpgradeUnitData>();

        public UpgradeUnitDataList()
        { }

        public void serialize(ISaver saver)
        {
            saver.Add(ref listUpgrade);
        }

        /// <summary>
        /// Deep copy: builds a new list with the same capacity and calls getCopy on each element,
        /// so changing a copied level leaves this list untouched. A null list stays null in the
        /// copy, and a null element throws NullReferenceException.
        /// </summary>
        public UpgradeUnitDataList getCopy()
        {
            UpgradeUnitDataList obj = new UpgradeUnitDataList();

            if (listUpgrade == null)
                obj.listUpgrade = null;
            else
            {
                int cnt = listUpgrade.Count;
                obj.listUpgrade = new List<UpgradeUnitData>(cnt);

                for (int i = 0; i < cnt; ++i)
                {
                    obj.listUpgrade.Add(listUpgrade[i].getCopy());
                }
            }

            return obj;
        }

        public UpgradeUnitData findData(uint creatureId)
        {
            if (listUpgrade != null)
            {
                int cnt = listUpgrade.Count;
                if (cnt > 0)
                {
                    // List.Find scans in order and returns the first match or null, so with
                    // duplicate creatureId entries the earliest one wins. The Count check only
                    // skips the scan for an empty list.
                    return listUpgrade.Find(u => creatureId == u.creatureId);
                }
            }

            return null;
        }

        public uint getCreatureUpgradeLevel(uint creatureId)
        {
            UpgradeUnitData data = findData(creatureId);
            if (data != null)
            {
                return data.upgradeLevel;
            }
            // An absent creature reports level 0, so callers cannot tell a missing entry from a
            // stored level of 0.
            return 0;
        }
    }


    public class UpgradeUnitData : IDataStruct
    {
        public uint creatureId;
        public uint upgradeLevel;

        public UpgradeUnitData()
        { }

        public void serialize(ISaver saver)
        {
            saver.Add(ref creatureId);
            saver.Add(ref upgradeLevel);
        }

        /// <summary>
        /// A field-by-field copy of two value-type fields, so the copy shares nothing with the
        /// source.
        /// </summary>
        public UpgradeUnitData getCopy()
        {
            return new UpgradeUnitData
            {
                creatureId = creatureId,
                upgradeLevel = upgradeLevel
            };
        }
    }


    public class UpgradeCreatureResult : IDataStruct
    {
        public uint creatureId;
        /// <summary>
        /// Stored as int even though the three-argument constructor takes a uint.
        /// </summary>
        public int newUpgradeLevel;
        public bool isOk;

        public UpgradeCreatureResult()
        { }

        public UpgradeCreatureResult(uint creatureId, uint newUpgradeLevel, bool isSuccess)
        {
            this.creatureId = creatureId;
            // This cast is unchecked in the default context, so a level above int.MaxValue wraps
            // negative; for example, 3000000000 becomes -1294967296.
            this.newUpgradeLevel = (int)newUpgradeLevel;
            this.isOk = isSuccess;
        }

        /// <summary>
        /// A failure shortcut for the given creature: level 0 and isOk false.
        /// </summary>
        public UpgradeCreatureResult(uint creatureId)
        {
            this.creatureId = creatureId;
            this.newUpgradeLevel = 0;
            this.isOk = false;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref creatureId);
            saver.Add(ref newUpgradeLevel);
            saver.Add(ref isOk);
        }
    }

    /// <summary>
    /// Presents user's hero pvp statistics with safe reading from shared
    /// </summary>
    [BsonIgnoreExtraElements]
    public class PvpHeroInfo : IDataStruct
    {
        /// <summary>
        /// Counters start at 0 and the rating at 1000, so a new instance serializes as rating 1000
        /// with no wins or losses.
        /// </summary>
        private UInt32 _winsRPvp = 0;
        private UInt32 _losesRPvp = 0;
        private UInt32 _winsAPvp = 0;
        private UInt32 _losesAPvp = 0;

        private double _eloRating = 1000;

        public PvpHeroInfo()
        {
        }

        /// <summary>
        /// Copies every stat through the private setters. inf must not be null, or the first read
        /// throws NullReferenceException.
        /// </summary>
        public PvpHeroInfo(PvpHeroInfo inf)
        {
            this.eloRating = inf.eloRating;
            this.losesAPvp = inf.losesAPvp;
            this.losesRPvp = inf.losesRPvp;
            this.winsAPvp = inf.winsAPvp;
            this.winsRPvp = inf.winsRPvp;
        }

        /// <summary>
        /// The setters are private, so outside code can only read these values. They change through
        /// the copy constructor or through serialize, which fills the backing fields directly.
        /// </summary>
        public double eloRating { get { return _eloRating; } private set { _eloRating = value; } }
        public UInt32 winsRPvp { get { return _winsRPvp; } private set { _winsRPvp = value; } }
        public UInt32 losesRPvp { get { return _losesRPvp; } private set { _losesRPvp = value; } }
        public UInt32 winsAPvp { get { return _winsAPvp; } private set { _winsAPvp = value; } }
        public UInt32 losesAPvp { get { return _losesAPvp; } private set { _losesAPvp = value; } }

        /// <summary>
        /// Math.Round uses banker's rounding by default, so 1000.5 becomes 1000 and 1001.5 becomes
        /// 1002.
        /// </summary>
        public UInt32 iEloRating { get { return (UInt32)Math.Round(eloRating); } }

        /// <summary>
        /// Uses the backing fields because saver.Add takes a ref to a field. The rating goes first,
        /// then the R win/loss pair, then the A pair.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref _eloRating);
            saver.Add(ref _winsRPvp);
            saver.Add(ref _losesRPvp);
            saver.Add(ref _winsAPvp);
            saver.Add(ref _losesAPvp);
        }

        public override string ToString()
        {
            // Placeholder {5} is iEloRating, the sixth argument, so the rounded value prints
            // beside the raw rating.
            return string.Format("eloRating={0}(round={5}) winsRPvp={1} losesRPvp={2} winsAPvp={3} losesAPvp={4}",
                eloRating, winsRPvp, losesRPvp, winsAPvp, losesAPvp, iEloRating);
        }

        public static string toString(PvpHeroInfo inf)
        {
            // Accepts null and returns the text "null" instead of throwing.
            return inf == null ? "null" : inf.ToString();
        }
    }

    public class KingReward : IDataStruct
    {
        public UInt32 rewardLevel;
        public Int64 moneyReward;
        /// <summary>
        /// Allocated up front so a new reward serializes with a non-null InventoryDescription.
        /// </summary>
        public InventoryDescription rewardItems = new InventoryDescription();

        public KingReward() { }

        public void serialize(ISaver saver)
        {
            saver.Add(ref rewardLevel);
            saver.Add(ref moneyReward);
            saver.Add(ref rewardItems);
        }
    }

    /// <summary>
    /// One entry from the levels folder: a level number and a loot table id.
    /// </summary>
    public class KingRewardLevelDescription
    {
        public UInt32 level;
        public UInt32 lootTable;

        public KingRewardLevelDescription() { }
    }

    public class KingRewardDescription : IDeserialisable
    {
        public UInt32 moneyBaseCoeff;
        public UInt32 moneyBaseValue;
        /// <summary>
        /// Filled by Deserialize with exactly five values. Stays null if that step returns early on
        /// a fresh instance.
        /// </summary>
        public Single[] moneyBaseCoeffA;
        public UInt32 dayDuration;
        public UInt32 rewardDelayMin;

        /// <summary>
        /// Deserialize appends to this list and never clears it, so calling Deserialize twice on
        /// one instance repeats every level.
        /// </summary>
        public List<KingRewardLevelDescription> levels = new List<KingRewardLevelDescription>();

        public KingRewardDescription() { }

        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(KingRewardDescription));

        /// <summary>
        /// Keys looked up in storage. The common folder holds the scalar settings; the levels
        /// folder holds one child folder per level.
        /// </summary>
        private static string KR_DAY_DURATION = "dayDuration";
        private static string KR_REWARD_DELAY_MIN = "rewardDelayMin";
        private static string KR_MONEYBASEVALUE = "moneyBaseValue";
        private static string KR_MONEYBASECOEFF = "moneyBaseCoeff";
        private static string KR_MONEYBASECOEFF_A = "moneyBaseCoeffA";

        private static string KR_LEVELS = "levels";
        private static string KR_LEVEL = "level";
        private static string KR_LOOT_TABLE = "lootTable";

        private static string KR_COMMON = "common";
        private static char[] KR_SPLITTER = new[] { ';' };

        /// <summary>
        /// Returns false, with a warning, when fileName is null, and false, with a fatal log, when
        /// the file fails to load. Otherwise it runs Deserialize and returns true, even if
        /// Deserialize logged an error and stopped early.
        /// </summary>
        public Boolean Load(String fileName)
        {
            CStorageFolder prms = new CStorageFolder();

            if (fileName != null)
            {
                if (!CStorageSerializer.loadFromFile(fileName, prms))
                {
                    _log.Fatal("Error loading file - '{0}'", fileName);
                    return false;
                }
                Deserialize(prms);
                return true;
            }

            _log.Warn("King reward config path is null.");
            return false;
        }

        public void Serialize(CStorageFolder to, params Object[] parameters)
        {
            // Only the read direction is implemented; writing back to storage throws.
            throw new NotSupportedException();
        }

        public void Deserialize(CStorageFolder prms, params Object[] parameters)
        {
            // Without the common folder, nothing is read and every field keeps its prior value.
            CStorageFolder commonFolder = prms.GetFolder(KR_COMMON);
            if (commonFolder == null)
            {
                _log.Error("Invalid description in king_reward.xml");
                return;
            }

            // These four scalars are set before the coefficient list is checked, so they remain
            // loaded even when a later step returns early.
            moneyBaseValue = commonFolder.GetItemAsUInt(KR_MONEYBASEVALUE, 10);
            moneyBaseCoeff = commonFolder.GetItemAsUInt(KR_MONEYBASECOEFF, 50);
            dayDuration = commonFolder.GetItemAsUInt(KR_DAY_DURATION, 36);
            rewardDelayMin = commonFolder.GetItemAsUInt(KR_REWARD_DELAY_MIN, 12);

            String moneyBaseCoeffAString = commonFolder.GetItemAsString(KR_MONEYBASECOEFF_A, String.Empty);

            if (String.IsNullOrEmpty(moneyBaseCoeffAString))
            {
                _log.Error("King reward param {0} should not be empty", KR_MONEYBASECOEFF_A);
                return;
            }

            // Split on ';' must give exactly five parts. "1;1.5;2;2.5;3" passes, while a trailing
            // separator, as in "1;2;3;4;5;", yields six parts and is rejected.
            String[] splitted = moneyBaseCoeffAString.Split(KR_SPLITTER);

            if (splitted == null || splitted.Length != 5)
            {
                _log.Error("King reward param {0} is invalid. Must have {1} splitted with {2} values.", KR_MONEYBASECOEFF_A, 5, KR_SPLITTER[0]);
                return;
            }

            List<Single> strList = new List<Single>();
            foreach (String str in splitted)
            {
                // XmlConvert.ToSingle uses invariant rules, so the decimal separator is '.'
                // whatever the server culture. A non-numeric part throws FormatException out of
                // Deserialize.
                strList.Add(System.Xml.XmlConvert.ToSingle(str));
            }

            // Assigned only after all five parts parse, so a parse failure leaves the previous
            // array in place.
            moneyBaseCoeffA = strList.ToArray();

            // Levels are read only after the coefficients succeed. An early return above leaves
            // the list unchanged.
            CStorageFolder levelsFolder = prms.GetFolder(KR_LEVELS);
            if (levelsFolder == null)
            {
                _log.Error("Invalid description in king_reward.xml");
                return;
            }

            // Each child folder becomes one level entry, appended in the folder's item order.
            foreach(CStorageFolder sf in levelsFolder.Items)
            {
                KingRewardLevelDescription rld = new KingRewardLevelDescription();
                rld.level = sf.GetItemAsUInt(KR_LEVEL);
                rld.lootTable = sf.GetItemAsUInt(KR_LOOT_TABLE);

                levels.Add(rld);
            }
        }
    }

    public class AchievementInfo
    {
        public UInt32 id;
        public UInt32 giftId;
        public String st2 = String.Empty;
        public String st3 = String.Empty;
        public String facebookId = String.Empty;

        /// <summary>
        /// These keys are protected so the deck subclass can reuse them; it reads AD_ID for each
        /// creature's id.
        /// </summary>
        protected static string AD_ID = "id";
        protected static string AD_GIFT_ID = "giftId";
        protected static string AD_ST_2 = "st2";
        protected static string AD_ST_3 = "st3";
        protected static string AD_FACEBOOK_ID = "facebookId";

        /// <summary>
        /// Virtual so subclasses can read extra data after these base fields. The string fields are
        /// replaced by whatever GetItemAsString returns.
        /// </summary>
        public virtual void Deserialize(CStorageFolder node)
        {
            id = node.GetItemAsUInt(AD_ID);
            giftId = node.GetItemAsUInt(AD_GIFT_ID);
            st2 = node.GetItemAsString(AD_ST_2);
            st3 = node.GetItemAsString(AD_ST_3);
            facebookId = node.GetItemAsString(AD_FACEBOOK_ID);
        }
    }

    public class AchievementDeckInfo : AchievementInfo
    {
        public List<UInt32> creaturesId = new List<UInt32>();

        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(AchievementInfo));

        private static String AD_CREATURES = "creatures";

        public override void Deserialize(CStorageFolder node)
        {
            // Base fields are read first, so they are set even when the creatures folder is
            // missing and the method returns early.
            base.Deserialize(node);

            CStorageFolder creaturesFolder = node.GetFolder(AD_CREATURES);
            if (creaturesFolder == null)
            {
                _log.Error("Invalid description in achievements.xml");
                return;
            }

            // Each child of the creatures folder contributes its id key. Ids are appended, so
            // repeated calls or duplicate children produce repeated entries.
            foreach (CStorageFolder creatureFolder in creaturesFolder.Items)
            {
                UInt32 cId = creatureFolder.GetItemAsUInt(AchievementInfo.AD_ID);
                creaturesId.Add(cId);
            }
        }
    }
}
