/*
 * Carries a hero's battle state as a flat packet that can be sent in binary form, together with
 * the impact modifiers that go with it. A BattleHeroDescription starts in one of two ways. It can
 * be built empty, with its nested objects allocated and sentinel ids, or it can be filled from a
 * HeroDescription. In the second case the hero's impacts are recomputed and the resulting
 * modifiers are copied into an ImpactsBonus. serialize writes the fields in a fixed order through
 * the ISaver and nests ImpactsBonus and the other IDataStruct members, so every peer must agree on
 * that order.
 */
using System;
using System.Collections.Generic;
using Network.Core;
using Network.Core.BinSaver;
using UnityEngine;
using MyHashTable = System.Collections.Generic.Dictionary<int, int>;
using SharedTypes;
using static SharedTypes.GlobalImpacts;

namespace SharedTypes
{
	public class BattleHeroDescription : IDataStruct
	{
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(BattleHeroDescription));
		
		public uint level;
		public uint leadership;
		public long stamina;
		public string name;
        public string avatar;
        public byte sex;
        /// <summary>
        /// When built from a HeroDescription, this list and licenses are the same List instances as
        /// the hero's, so changing them here changes the source hero too.
        /// </summary>
        public List<GlobalImpactDescription> global_buffs; //READONLY!!!!
        public List<GlobalImpactDescription> licenses; //READONLY!!!!
        public HeroEquipment equipment; //READONLY!!!!
        public ImpactsBonus impactBonus; //READONLY!!!!
        public ulong heroId;
        public int clientId;
        public PvpHeroInfo pvpHeroInfo;
        public int recentPvFBattleRewardTime; //Last time that pvf battle was finished
        public int doubledRewardCount; //Free double reward count.
        public HotSpells hotSpells;
        public SpellbookDescription spellbook;
        public UpgradeUnitDataList listUpgradeCreatures;
        public ArmyDescription activeArmyDescription;
        public UpgradeSpellDataList listUpgradeSpells;
        public TutorialFriendData tutorialFriendData;
        public RunesData runesData;
        public RubyInfo rubyInfo;
        public long payLastTime;
        public uint countOfCteaturesLootGeneration;
        public double rareCreaturesLootChanceRelModifier; //READONLY!!!
        public ArmyDescription garrisonArmyDescription;
        public bool restrictionLeadership; //READONLY!!!
        /// <summary>
        /// Device type, device subtype and platform are kept as plain ints, and serialize writes
        /// these ints directly. The properties below only cast to and from the enums, so a stored
        /// number with no matching enum member still round-trips unchanged.
        /// </summary>
        int _lastDeviceType;
        int _lastDeviceSubType;
        /// <summary>
        /// READONLY!!!
        /// </summary>
        public DEVICE_TYPE lastDeviceType { 
            get { 
                return (DEVICE_TYPE)_lastDeviceType;
            }
            set {
                _lastDeviceType = (int)value;
            }
        } //DEVICE_TYPE
        /// <summary>
        /// device info READONLY!!!
        /// </summary>
        public int lastDeviceSubType { 
            get { 
                return _lastDeviceSubType;
            }
            set {
                _lastDeviceSubType = value;
            }
        }
        int _platformId;
        /// <summary>
        /// Deprecated, use lastDeviceType instead READONLY!!!!
        /// </summary>
        public eSocialNetworkNameId platformId {
            get { 
                return (eSocialNetworkNameId)_platformId;
            }
            set {
                _platformId = (int)value;
            }
        }

        /// <summary>
        /// READONLY!!!
        /// </summary>
        public long money;

        public string applePushToken;
        public string androidPushToken;
        public string parsePushToken;
        public string macOsPushToken;
        public List<ClientFlag> clientFlags;

        /// <summary>
        /// Allocates each nested object. On a fresh instance, only the four push tokens and
        /// clientFlags stay null until they are assigned.
        /// </summary>
        public BattleHeroDescription()
        {
            name = string.Empty;
            avatar = string.Empty;
            global_buffs = new List<GlobalImpactDescription>();
            licenses = new List<GlobalImpactDescription>();
            equipment = new HeroEquipment();
            impactBonus = new ImpactsBonus();
            // uint.MaxValue is the same value that ClanDescription's lookups and permission checks
            // treat as matching no hero.
            heroId = uint.MaxValue;
            clientId = -1;
            pvpHeroInfo = new PvpHeroInfo();
            hotSpells = new HotSpells();
            spellbook = new SpellbookDescription();
            listUpgradeCreatures = new UpgradeUnitDataList();
            activeArmyDescription = new ArmyDescription();
            listUpgradeSpells = new UpgradeSpellDataList();
            tutorialFriendData = new TutorialFriendData();
            runesData = new RunesData();
            rubyInfo = new RubyInfo();
            // ToBinary of DateTime.MinValue, so DateTime.FromBinary on this field yields the
            // earliest possible time.
            payLastTime = DateTime.MinValue.ToBinary();
            // The default of one loot generation holds only until the HeroDescription constructor
            // overwrites it, together with the rare-creature chance modifier.
            countOfCteaturesLootGeneration = 1;
            garrisonArmyDescription = new ArmyDescription();
        }

        /// <summary>
        /// Applies the same defaults as the parameterless constructor before copying. This matters
        /// because _initByHeroDescription assigns into impactBonus field by field rather than
        /// replacing it, so impactBonus must already exist.
        /// </summary>
        public BattleHeroDescription(HeroDescription hd)
        {
            name = string.Empty;
            avatar = string.Empty;
            global_buffs = new List<GlobalImpactDescription>();
            licenses = new List<GlobalImpactDescription>();
            equipment = new HeroEquipment();
            impactBonus = new ImpactsBonus();
            heroId = uint.MaxValue;
            clientId = -1;
            pvpHeroInfo = new PvpHeroInfo();
            hotSpells = new HotSpells();
            spellbook = new SpellbookDescription();
            listUpgradeCreatures = new UpgradeUnitDataList();
            activeArmyDescription = new ArmyDescription();
            listUpgradeSpells = new UpgradeSpellDataList();
            tutorialFriendData = new TutorialFriendData();
            runesData = new RunesData();            
            rubyInfo = new RubyInfo();
            payLastTime = DateTime.MinValue.ToBinary();
            countOfCteaturesLootGeneration = 1;
            garrisonArmyDescription = new ArmyDescription();

            _initByHeroDescription(hd);
        }

		/// <summary>
		/// The sequence of Add calls is the binary layout, so inserting, removing or reordering a
		/// line changes the format for every peer. The private int backing fields are written here,
		/// not the enum properties.
		/// </summary>
		public void serialize(ISaver saver)
		{
			saver.Add (ref level);
			saver.Add (ref leadership);
			saver.Add (ref stamina);
			saver.Add (ref name);
            saver.Add (ref avatar);
            saver.Add (ref sex);
            saver.Add (ref global_buffs);
            saver.Add (ref licenses);
            saver.Add (ref equipment);
            saver.Add (ref impactBonus);
            saver.Add (ref heroId);
            saver.Add (ref clientId);
            saver.Add (ref pvpHeroInfo);
            saver.Add (ref recentPvFBattleRewardTime);
            saver.Add (ref doubledRewardCount);
            saver.Add (ref hotSpells);
            saver.Add (ref spellbook);
            saver.Add (ref listUpgradeCreatures);
            saver.Add (ref activeArmyDescription);
            saver.Add (ref listUpgradeSpells);
            saver.Add (ref tutorialFriendData);
            saver.Add (ref runesData);
            saver.Add (ref rubyInfo);
            saver.Add (ref payLastTime);
            saver.Add (ref countOfCteaturesLootGeneration);
            saver.Add (ref rareCreaturesLootChanceRelModifier);
            saver.Add (ref garrisonArmyDescription);
            saver.Add (ref restrictionLeadership);
            saver.Add (ref _lastDeviceType);
            saver.Add (ref _lastDeviceSubType);
            saver.Add (ref _platformId);
            saver.Add (ref money);
            saver.Add (ref applePushToken);
            saver.Add (ref androidPushToken);
            saver.Add (ref parsePushToken);
            saver.Add (ref macOsPushToken);
            saver.Add (ref clientFlags);
		}

        /// <summary>
        /// Copies hd member by member without cloning. global_buffs, licenses and clientFlags end
        /// up shared with hd, as do the other nested members wherever their types are classes.
        /// </summary>
        void _initByHeroDescription(HeroDescription hd)
        {
            level = hd.level;
            leadership = hd.leadership;
            stamina = hd.stamina;
            name = hd.name;
            avatar = hd.avatar;
            sex = hd.sex;
            global_buffs = hd.global_buffs;
            licenses = hd.licenses;
            equipment = hd.equipment;
            // Side effect on the source: hd.impacts is replaced by a fresh HeroGlobalImpactParams
            // and recomputed from hd at this moment, before its eight modifiers are copied into
            // impactBonus.
            hd.impacts = new HeroGlobalImpactParams();
            hd.impacts.calcImpacts(hd);
            impactBonus.leadershipAbsModifer = hd.impacts.leadershipAbsModifer;
            impactBonus.leadershipRelModifer = hd.impacts.leadershipRelModifer;
            impactBonus.expBattleBonusAbsModifer = hd.impacts.expBattleBonusAbsModifer;
            impactBonus.expBattleBonusRelModifer = hd.impacts.expBattleBonusRelModifer;
            impactBonus.moneyBattleBonusAbsModifer = hd.impacts.moneyBattleBonusAbsModifer;
            impactBonus.moneyBattleBonusRelModifer = hd.impacts.moneyBattleBonusRelModifer;
            impactBonus.warPointsAbsModifier = hd.impacts.warPointsAbsModifier;
            impactBonus.warPointsRelModifier = hd.impacts.warPointsRelModifier;
            heroId = hd.heroId;
            clientId = hd.clientId;
            pvpHeroInfo = hd.pvpHeroInfo;
            recentPvFBattleRewardTime = hd.recentPvFBattleRewardTime;
            doubledRewardCount = hd.doubledRewardCount;
            hotSpells = hd.hotSpells;
            spellbook = hd.spellbook;
            listUpgradeCreatures = hd.listUpgradeCreatures;
            activeArmyDescription = hd.activeArmyDescription;
            listUpgradeSpells = hd.listUpgradeSpells;                  
            tutorialFriendData = hd.tutorialFriendData;
            runesData = hd.runesData;
            rubyInfo = hd.rubyInfo;
            payLastTime = hd.payLastTime;
            garrisonArmyDescription = hd.garrisonArmyDescription;
            // Fills both loot fields in one call, replacing the constructor defaults.
            hd.getBattleCreaturesLootParams(out countOfCteaturesLootGeneration, out rareCreaturesLootChanceRelModifier);
            restrictionLeadership = false;
            lastDeviceType = hd.lastDeviceType;
            lastDeviceSubType = hd.lastDeviceSubType;
            // Stores hd's social network id in the int-backed platform field through the enum
            // property.
            platformId = hd.socNetworkNameId;
            // Only the balance for MoneyType.Money is carried in the packet.
            money = hd.GetMoney(MoneyType.Money);

            applePushToken = hd.applePushToken;
            androidPushToken = hd.androidPushToken;
            parsePushToken = hd.parsePushToken;
            macOsPushToken = hd.macOsPushToken;
            
		    clientFlags = hd.clientFlags;
        }
    }
    
    /// <summary>
    /// Four pairs of modifiers, for leadership, battle experience, battle money and war points.
    /// Each pair has an absolute int and a relative double.
    /// </summary>
    public class ImpactsBonus : IDataStruct
    {
        public int leadershipAbsModifer;
        public double leadershipRelModifer;
        public int expBattleBonusAbsModifer;
        public double expBattleBonusRelModifer;
        public int moneyBattleBonusAbsModifer;
        public double moneyBattleBonusRelModifer;
        public int warPointsAbsModifier;
        public double warPointsRelModifier;

        /// <summary>
        /// Writes the pairs in declaration order. This order is part of BattleHeroDescription's
        /// binary form, because that class nests this object in its own serialize.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref leadershipAbsModifer);
            saver.Add(ref leadershipRelModifer);
            saver.Add(ref expBattleBonusAbsModifer);
            saver.Add(ref expBattleBonusRelModifer);
            saver.Add(ref moneyBattleBonusAbsModifer);
            saver.Add(ref moneyBattleBonusRelModifer);
            saver.Add(ref warPointsAbsModifier);
            saver.Add(ref warPointsRelModifier);
        }
    }
	
}
