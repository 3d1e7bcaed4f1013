/*
 * Models each army owner in a battle. ArmyOwnerBase holds the object id, starting side, battle
 * logic and hot spell state, and three subclasses add what mobs, pawns and players need. Whether
 * an owner is a player comes from its ObjectId, while mob versus pawn comes from the _isPawn flag
 * that only ArmyOwnerPawn sets. The base constructor runs before each subclass's _init, and
 * subclass data arrives later through setInitData. Players also build hot spells, runes, friend
 * spells and accumulated battle loot from their hero description.
 */
using System.Collections.Generic;

using BattleClientProtocol;

using Battle1;

using Common.Logger;

using Copy;

using Loot;

using Logic;

using SharedTypes;

using Protocol;

namespace BattleLogic1
{
    public abstract class ArmyOwnerBase
    {
        public ArmyOwnerBase(ObjectId objectId, SideType startSide, BattleLogic bl)
        {
            _init(objectId, startSide, bl);
        }

        private ObjectId _objectId;
        public ObjectId objectId
        {
            get
            {
                return _objectId;
            }
        }

        private BattleLogic _bl;
        public BattleLogic bl
        {
            get
            {
                return _bl;
            }
        }

        public bool isPlayer
        {
            get
            {
                return objectId.isPlayer;
            }
        }

        public bool isFakePlayer
        {
            get
            {
                return objectId.isFakePlayer;
            }
        }

        /// <summary>
        /// isMob and isPawn exclude each other and are both false for players; an owner with a
        /// player ObjectId is never a pawn.
        /// </summary>
        public bool isMob
        {
            get
            {
                return !objectId.isPlayer && !_isPawn;
            }
        }

        public bool isPawn
        {
            get
            {
                return !objectId.isPlayer && _isPawn;
            }
        }

        public SideType startSide
        {
            get;
            private set;
        }

        public HotSpells hotSpells
        {
            get;
            private set;
        }

        /// <summary>
        /// Builds one SpellCooldown record for this owner and appends it; synchroSellCooldowns
        /// applies a record of the same shape back to hotSpells.
        /// </summary>
        public void addSpellCooldownData(List<SpellCooldown> list)
        {
            SpellCooldown data = new SpellCooldown();
            data.objectId = objectId;
            data.cooldowns = Copy.Copy.getListCopy(hotSpells.cooldowns);
            hotSpells.fillScrollData(data.scrollsData);
            data.countUsingSpellInCurrRound = hotSpells.countUsingSpellInCurrRound;
            list.Add(data);
        }

        public void synchroSellCooldowns(SpellCooldown data)
        {
            hotSpells.synchro(data.cooldowns, data.scrollsData, this, data.countUsingSpellInCurrRound);
        }

        public abstract uint getLevel();
        public abstract string getName();
        public abstract string getAvatar();
        
        /// <summary>
        /// Overrides must call this base to keep hot spell rounds advancing, as ArmyOwnerPlayer
        /// does.
        /// </summary>
        public virtual void onNewRound()
        {
            hotSpells.newRound();
        }

        public void activateStartSpellCooldowns(BattleMode battleMode)
        {
            hotSpells.activateStartCooldowns(battleMode);
            // The cast assumes every owner with a player ObjectId is an ArmyOwnerPlayer; any other
            // type there would throw InvalidCastException.
            if(isPlayer)
            {
                ((ArmyOwnerPlayer)this).friendSpells.activateStartCooldown(battleMode);
            }
        }

        private void _init(ObjectId objectId, SideType startSide, BattleLogic bl)
        {
            _objectId = objectId;
            this.startSide = startSide;
            hotSpells = new HotSpells();
            _bl = bl;
        }

        /// <summary>
        /// Not called by the base constructor: ArmyOwnerPlayer calls it from setInitData once the
        /// hero description is set, and mobs and pawns leave it empty.
        /// </summary>
        protected abstract void _createHotSpells();

        /// <summary>
        /// Only ArmyOwnerPawn sets this, in its _init.
        /// </summary>
        protected bool _isPawn;
    }

    public class ArmyOwnerMob : ArmyOwnerBase
    {
        public ArmyOwnerMob(ObjectId objectId, SideType startSide, BattleLogic bl) : base(objectId, startSide, bl)
        {
            _init();
        }

        private static readonly Logger _log = Logger.get(typeof(ArmyOwnerMob));

        public uint armyTemplateId
        {
            get;
            private set;
        }

        public string name
        {
            get;
            private set;
        }

        public string avatar
        {
            get;
            private set;
        }

        public uint level
        {
            get;
            private set;
        }

        public List<StackDescription> army
        {
            get;
            private set;
        }

        /// <summary>
        /// int.MinValue marks it as unset, which is the value _init gives it.
        /// </summary>
        public int sexFor2stTutorialBattle
        {
            get;
            private set;
        }

        public bool is2stTutorialFriend
        {
            get
            {
                return int.MinValue != sexFor2stTutorialBattle;
            }
        }

        /// <summary>
        /// The given name and avatar are stored first, so if the template id is set but not found
        /// they stay in place; a found template overrides both with its name and icon.
        /// uint.MaxValue means no template.
        /// </summary>
        public void setInitData(string mobName, string mobAvatar, uint armyTemplateId, uint mobLevel, List<StackDescription> army)
        {
            name = mobName;
            avatar = mobAvatar;
            this.armyTemplateId = armyTemplateId;
            level = mobLevel;
            this.army = army;

            if(armyTemplateId != uint.MaxValue)
            {
                var temp = CArmiesContainer.the.getArmy(armyTemplateId);
                if (temp == null)
                {
                    _log.Error("Not found army template {0}", armyTemplateId);
                    return;
                }
                name = temp.name;
                avatar = temp.icon;
            }
        }

        public override uint getLevel()
        {
            return level;
        }

        public override string getName()
        {
            return name;
        }

        public override string getAvatar()
        {
            return avatar;
        }

        public void setSexFor2stTutorialBattle(int val)
        {
            sexFor2stTutorialBattle = val;
        }

        /// <summary>
        /// Defaults applied at construction: empty strings, level 1, no template and the tutorial
        /// value unset.
        /// </summary>
        private void _init()
        {
            name = string.Empty;
            avatar = string.Empty;
            armyTemplateId = uint.MaxValue;
            level = 1;
            setSexFor2stTutorialBattle(int.MinValue);
        }

        protected override void _createHotSpells()
        {}
    }

    public class ArmyOwnerPawn : ArmyOwnerBase
    {
        public ArmyOwnerPawn(ObjectId objectId, SideType startSide, BattleLogic bl) : base(objectId, startSide, bl)
        {
            _init();
        }

        public string name
        {
            get;
            private set;
        }

        public string avatar
        {
            get;
            private set;
        }

        public uint level
        {
            get;
            private set;
        }

        public List<PawnInfo> army
        {
            get;
            private set;
        }

        public uint leadership
        {
            get;
            private set;
        }

        public void setInitData(string pawnName, string pawnAvatar, uint pawnLevel, List<PawnInfo> army, uint leadership)
        {
            name = pawnName;
            avatar = pawnAvatar;
            level = pawnLevel;
            this.army = army;
            this.leadership = leadership;
        }

        public override uint getLevel()
        {
            return level;
        }

        public override string getName()
        {
            return name;
        }

        public override string getAvatar()
        {
            return avatar;
        }

        /// <summary>
        /// Setting _isPawn here is what makes isPawn true and isMob false for this owner.
        /// </summary>
        private void _init()
        {
            _isPawn = true;
            name = string.Empty;
            avatar = string.Empty;
            level = 1;
            leadership = 1;
        }

        protected override void _createHotSpells()
        { }
    }

    public class ArmyOwnerPlayer : ArmyOwnerBase
    {
        /// <summary>
        /// Tracks one player's ruby loot and changes only through setLootedRubyState.
        /// </summary>
        public enum RubyLootState
        {
            NotLooted = 0,
            ShouldLooted,
            AlreadyLooted
        }

        public ArmyOwnerPlayer(ObjectId objectId, SideType startSide, BattleLogic bl) : base(objectId, startSide, bl)
        {
            _init();
        }

        public BattleHeroDescription battleHeroDesc
        {
            get;
            private set;
        }

        public ClanDescription clanDescription
        {
            get;
            private set;
        }

        public FriendSpells friendSpells
        {
            get;
            private set;
        }

        public List<InventoryItemDescription> commonLootOfBattleItems
        {
            get;
            private set;
        }

        public uint commonLootOfBattleMoney
        {
            get;
            private set;
        }

        public uint commonLootOfBattleWarpoints
        {
            get;
            private set;
        }

        public bool isLockedEscapeFromBattle
        {
            get;
            private set;
        }

        public RubyLootState rubyLootState
        {
            get;
            private set;
        }

        public void setLootedRubyState(RubyLootState state)
        {
            rubyLootState = state;
        }

        public RunesInBattle runesInBattle
        {
            get;
            private set;
        }

        /// <summary>
        /// Runes are prepared before hot spells. _createHotSpells appends to hotSpells.hotSpells,
        /// so calling this again adds the scrolls a second time.
        /// </summary>
        public void setInitData(BattleHeroDescription battleHeroDesc, ClanDescription clanDescription)
        {
            this.battleHeroDesc = battleHeroDesc;
            this.clanDescription = clanDescription;

            _createRunesData();
            _createHotSpells();
        }

        /// <summary>
        /// Level, name and avatar fall back to 0 or empty until setInitData supplies a hero
        /// description.
        /// </summary>
        public override uint getLevel()
        {
            if(battleHeroDesc == null)
            {
                return 0;
            }
            return battleHeroDesc.level;
        }

        public override string getName()
        {
            if(battleHeroDesc == null)
            {
                return string.Empty;
            }
            return battleHeroDesc.name;
        }

        public override string getAvatar()
        {
            if(battleHeroDesc == null)
            {
                return string.Empty;
            }
            return battleHeroDesc.avatar;
        }

        /// <summary>
        /// Advances base hot spells, then friend spells.
        /// </summary>
        public override void onNewRound()
        {
            base.onNewRound();
            friendSpells.onNewRound();
        }

        public void setLockedEscapeFromBattle(bool value)
        {
            isLockedEscapeFromBattle = value;
        }

        /// <summary>
        /// Merges a batch of loot into this player's totals. Items with no base description are
        /// skipped, and special money and warpoint items only add to their counters. Other special
        /// types are ignored, and ordinary items are summed per item id. Example: id 7 count 2
        /// followed by id 7 count 3 leaves one entry with count 5.
        /// </summary>
        public void addLootInfo(List<BattleLootInfo.Item> lootItems)
        {
            if (lootItems == null || lootItems.Count == 0)
                return;

            lootItems.ForEach(
                delegate(BattleLootInfo.Item item)
                {
                    ItemDesc baseItemDesc = null;
                    baseItemDesc = BattleLogic.getItemConstructor().getBaseItemDesc(item.id);
                    if (baseItemDesc == null)
                        return;
                    if (baseItemDesc.category == ItemDecl.ItemCategories.Special)
                    {
                        if (baseItemDesc.type == ItemDecl.ItemTypes.LootMoney)
                        {
                            commonLootOfBattleMoney += item.count;
                        }
                        else if (baseItemDesc.type == ItemDecl.ItemTypes.LootWarpoints)
                        {
                            commonLootOfBattleWarpoints += item.count;
                        }
                        return;
                    }

                    if (null == commonLootOfBattleItems)
                    {
                        // Created on the first ordinary item, so the list stays null for a player
                        // who only got money, warpoints or nothing.
                        commonLootOfBattleItems = new List<InventoryItemDescription>(16);
                    }
                    InventoryItemDescription commonLootItems = commonLootOfBattleItems.Find(
                        delegate(InventoryItemDescription i)
                    {
                        return item.id == i.itemId;
                    });

                    if (commonLootItems == null)
                    {
                        commonLootOfBattleItems.Add(new InventoryItemDescription(item.id, item.count));
                    }
                    else
                    {
                        commonLootItems.count += item.count;
                    }
                }
            );
        }

        /// <summary>
        /// Creates data.list on first use and appends this player's friend spell copy.
        /// </summary>
        public void addFriendSpellsData(FriendsSpellsAllData data)
        {
            if(data.list == null)
            {
                data.list = new List<FriendsSpellsAllData.Data>();
            }
            data.list.Add(friendSpells.getCopyForWorldSnapshot());
        }

        /// <summary>
        /// friendSpells and runesInBattle are bound to this owner before setInitData, so onNewRound
        /// and activateStartSpellCooldowns can use friendSpells right after construction.
        /// </summary>
        private void _init()
        {
            battleHeroDesc = null;
            clanDescription = null;
            friendSpells = new FriendSpells(this);
            setLockedEscapeFromBattle(false);
            rubyLootState = RubyLootState.NotLooted;
            runesInBattle = new RunesInBattle(this);
        }

        /// <summary>
        /// Builds one hot spell entry per scroll id, skipping uint.MaxValue ids and null results.
        /// The leadership cap passed in is bl.maxLevelForPvp when the battle adjusts leadership,
        /// otherwise uint.MaxValue. The last argument is true for rated or friend PvP.
        /// </summary>
        protected override void _createHotSpells()
        {
            if(null != battleHeroDesc
                && null != battleHeroDesc.hotSpells
                && null != battleHeroDesc.hotSpells.scrolls
                && 0 < battleHeroDesc.hotSpells.scrolls.Count)
            {
                int count = battleHeroDesc.hotSpells.scrolls.Count;
                for(int i = 0; i < count; ++i)
                {
                    uint ability = battleHeroDesc.hotSpells.scrolls[i];
                    if(ability != uint.MaxValue)
                    {
                        uint maxLeadership = uint.MaxValue;
                        if(bl.useAdjustLeadership)
                        {
                            maxLeadership = bl.maxLevelForPvp;
                        }

                        HotSpells.HotSpellData data = hotSpells._findInHeroDescrAndCreate(this, ability, 0, true, maxLeadership, 
                            bl.isRatedPvp || bl.isFriendPvp);

                        if(null != data)
                        {
                            hotSpells.hotSpells.Add(data);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When either the hero description or its runes data is missing, runesInBattle.init is not
        /// called.
        /// </summary>
        private void _createRunesData()
        {
            if(null != battleHeroDesc && null != battleHeroDesc.runesData)
            {
                runesInBattle.init(battleHeroDesc.runesData.activePanels);
            }
        }
    }
}
