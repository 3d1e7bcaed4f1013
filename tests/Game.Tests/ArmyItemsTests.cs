using System.Linq;
using Gui;
using Logic;
using SharedTypes;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The army, items and spells as a person plays them, with the server stand-in: the army manager's army, store and
    // garrison, a creature's upgrade, wearing equipment, the workshop, a spell's upgrade and the runebook. Drags are a
    // finger's, as the code reads them (Input.touches).
    public class ArmyItemsTests : IClassFixture<LoggedIn>
    {
        internal const uint Footman = 101, Wolf = 2010644088, Archer = 103;     // Resources/data/army_units; hero.xml: footmen in the army, archers in the garrison
        const uint Helmet = 1001, TacticBook = 3001, Iron = 3301, Leather = 3302, Shield = 3401, Lightning = 2001, StrengthRune = 3101;
        const uint Frost = 1156955815, FrostScroll = 1999024094;   // the spell upgrade quest's guide's spell (Goto.Consts)

        static GameServer.Hero Hero
        {
            get { return Play.Server.hero; }
        }

        static HeroDescription Described
        {
            get { return GameCore.getSession().playerData.description; }
        }

        static Widget Panel(string name)
        {
            return Manager.Singleton.FindForm("AdventurePanel").FindWidget(name);
        }

        static Vector2 Centre(Widget theWidget)
        {
            Geom2d.Rect r = theWidget.WorldRect;
            return new Vector2(r.X + r.Width / 2, Screen.height - (r.Y + r.Height / 2));
        }

        // A finger goes down on from, moves a third of its size within it (the code's drag threshold), moves over to and
        // lifts there; over runs while it is over to.
        internal static void Drag(Widget from, Widget to, System.Action over = null)
        {
            Vector2 a = Centre(from), b = Centre(to);
            Input.QueueTouch(TouchPhase.Began, a.x, a.y);
            Play.Frames(2);
            Input.QueueTouch(TouchPhase.Moved, a.x + from.Width / 3, a.y - from.Height / 3);
            Play.Frames(1);
            Input.QueueTouch(TouchPhase.Moved, b.x, b.y);
            Play.Frames(2);
            if (over != null)
                over();
            Input.QueueTouch(TouchPhase.Ended, b.x, b.y);
            Play.Frames(3);
        }

        static StoreUnitWidget Stack(int slot)
        {
            return (StoreUnitWidget)ArmyManagerForm.Form.FindWidget("armyPanel").FindWidget(slot.ToString());
        }

        // The army manager on the footmen's race tab (Kingdom; the form keeps the tab last chosen).
        static void OpenArmyManager()
        {
            Play.Click(Panel("armyManagerBtn"));
            Play.Frames(5);
            Play.Click(ArmyManagerForm.Form.FindWidget("store_tab_0"));
        }

        static StoreUnitWidget Store(uint creature)
        {
            return ArmyManagerForm.Form.unitWidgets.First(w => w.creatureUid == creature);
        }

        static GameServer.Hero.Stack Of(System.Collections.Generic.List<GameServer.Hero.Stack> stacks, uint creature)
        {
            return stacks.FirstOrDefault(s => s.creature == creature && s.count > 0);
        }

        // A finger held on the army's footmen opens their full info, its texts the form's values of data/army_units.
        [Fact]
        public void AFingerHeldOnAStackOpensItsFullInfo()
        {
            OpenArmyManager();
            Vector2 at = Centre(Stack(0));
            Input.QueueTouch(TouchPhase.Began, at.x, at.y);
            Play.Frames(30);
            Input.QueueTouch(TouchPhase.Ended, at.x, at.y);
            Play.Frames(3);
            UnitFullInfoForm info = UnitFullInfoForm.form;
            Assert.NotNull(info);
            Assert.Equal("Footman", ((RichTextWidget)info.FindWidget("descText")).Text);
            Assert.Equal("Health: 10", ((RichTextWidget)info.FindWidget("health")).Text);
            UnitFullInfoForm.Close();
            ArmyManagerForm.Form.Close();
        }

        [Fact]
        public void AUnitMovesFromTheArmyToTheGarrisonAndBack()
        {
            OpenArmyManager();
            uint footmen = Of(Hero.army, Footman).count + Of(Hero.store, Footman).count;

            // The army's footmen to the store, the garrison's tab, the store's footmen to the garrison's second slot.
            Drag(Stack(0), Store(Footman));
            Assert.True(Play.Until(() => Of(Hero.army, Footman) == null && Of(Hero.store, Footman).count == footmen));
            Play.Click(ArmyManagerForm.Form.FindWidget("garrison_tab"));
            Drag(Store(Footman), Stack(1));
            Assert.True(Play.Until(() => Of(Hero.garrison, Footman) != null));
            Assert.Equal(footmen, Of(Hero.garrison, Footman).count);
            Assert.Null(Of(Hero.store, Footman));
            Play.Frames(5);
            Assert.Equal(footmen, Described.garrisonArmyDescription.stacks[1].count);
            Assert.Equal(Footman, Described.garrisonArmyDescription.stacks[1].creature_id);

            // And back: the garrison's footmen to the store, the army's tab, the store's footmen to the army's first slot.
            Drag(Stack(1), Store(Footman));
            Assert.True(Play.Until(() => Of(Hero.garrison, Footman) == null));
            Play.Click(ArmyManagerForm.Form.FindWidget("army_tab"));
            Drag(Store(Footman), Stack(0));
            Assert.True(Play.Until(() => Of(Hero.army, Footman) != null));
            Assert.Equal(footmen, Hero.army[0].count);
            Assert.Equal(Archer, Of(Hero.garrison, Archer).creature);

            // The game's leadership rule holds each stack on its own: with the footmen's count as his leadership, the
            // reserve's wolves go to the second slot beside them, and the server takes the army.
            uint leadership = Hero.leadership, wolves = Of(Hero.store, Wolf).count;
            Hero.leadership = footmen;
            Play.Server.lobby.players.First().heroChanged();
            Play.Frames(5);
            Play.Click(ArmyManagerForm.Form.FindWidget("store_tab_3"));
            Drag(Store(Wolf), Stack(1));
            Assert.True(Play.Until(() => Of(Hero.army, Wolf) != null), "the server refused the army");
            Assert.Equal(wolves, Of(Hero.army, Wolf).count);
            Assert.Equal(footmen, Of(Hero.army, Footman).count);
            Hero.leadership = leadership;
            Play.Server.lobby.players.First().heroChanged();
            ArmyManagerForm.Form.Close();
        }

        [Fact]
        public void TheFallenAreResurrectedFromTheGraveyardForGoldAndStamina()
        {
            Play.Click(Panel("armyManagerBtn"));
            Play.Frames(5);
            Play.Click(ArmyManagerForm.Form.FindWidget("store_tab_100"));
            Play.Click(Store(Footman));
            Play.Click(ArmyManagerForm.Form.unitInfoWidget.FindWidget("btnResurrect"));
            Form count = Manager.Singleton.FindForm(UnitCountForm.TypeName);
            Assert.NotNull(count);
            long money = Hero.money, stamina = Hero.stamina;
            uint reserve = Of(Hero.store, Footman) != null ? Of(Hero.store, Footman).count : 0;

            // All two fallen footmen (the dialog's count): 20 gold each (army_units), 1 stamina for tier 1 (base_coefficients).
            Play.Click(count.FindWidget("okBtn"));
            Assert.True(Play.Until(() => Hero.graveyard.Count == 0));
            Assert.Equal(reserve + 2, Of(Hero.store, Footman).count);
            Assert.Equal(money - 40, Hero.money);
            Assert.Equal(stamina - 1, Hero.stamina);
            ArmyManagerForm.Form.Close();
        }

        [Fact]
        public void TheGarrisonKeepsItsLastStackWithTheGamesMessage()
        {
            OpenArmyManager();
            Play.Click(ArmyManagerForm.Form.FindWidget("garrison_tab"));
            Drag(Stack(0), Store(Archer));

            InfoMessageForm message = (InfoMessageForm)Manager.Singleton.FindForm(InfoMessageForm.TypeName);
            Assert.NotNull(message);
            Assert.Equal("The garrison must keep at least one stack.", ((RichTextWidget)message.FindWidget("text")).Text);
            Play.Frames(5);
            Assert.Equal(Archer, Of(Hero.garrison, Archer).creature);
            Manager.Singleton.DeactivateForm(message);
            ArmyManagerForm.Form.Close();
        }

        [Fact]
        public void ACreatureIsUpgradedForItsTacticBookAndGoldWithoutBooksTheShopOpensAndCrystalsBuyIt()
        {
            OpenArmyManager();
            Play.Click(Stack(0));
            Play.Click(ArmyManagerForm.Form.unitInfoWidget.FindWidget("btnUpdrade"));
            UpgradeCreatureForm form = UpgradeCreatureForm.theForm;
            Assert.NotNull(form);
            long money = Hero.money;
            // A parameter row's tooltip shows its text (UU_ParamTooltip_Attack), not the key.
            var row = form.FindWidget<UpgradeCreatureDescriptionItemWidget>(w => true);
            Assert.Equal("Attack: the more of it, the harder the stack strikes.", ((HintAreaWidget)row.FindWidget("hint")).ToolTip.Text);

            // The captain's upgrade: level 1 costs a tactic book (base_coefficients) and 300 gold (army_units).
            Play.Click(form.instructorLeftWidget.button);
            Assert.True(Play.Until(() => Hero.creatureUpgrades.ContainsKey(Footman) && !UpgradeCreatureForm.waitCompleteUpgradeOperation));
            Assert.Equal(1u, Hero.creatureUpgrades[Footman]);
            Assert.Equal(money - 300, Hero.money);
            Assert.Equal(0u, Hero.countItem(TacticBook));
            Assert.Equal(1u, Described.listUpgradeCreatures.getCreatureUpgradeLevel(Footman));

            // Level 2 takes two books the hero hasn't: no request, the tactic book shop instead.
            Play.Click(form.instructorLeftWidget.button);
            Assert.True(Play.Until(() => Play.IsActive("TacticBookMinishopForm")));
            Play.Frames(5);
            Assert.Equal(1u, Hero.creatureUpgrades[Footman]);
            Assert.Equal(money - 300, Hero.money);
            Manager.Singleton.DeactivateForm("TacticBookMinishopForm");

            // The general's level 2 for crystals: the item mall's upgrade of tier 1 (base_coefficients), 15 crystals for
            // level 2 (shop.xml), bought through the mall once the purchase is confirmed.
            long crystals = Hero.crystal;
            Play.Click(((UpgradeCreatureInstructorWidget)form.FindWidget("instructor_right")).button);
            Assert.True(Play.Until(() => Play.IsActive(InfoMessageForm.TypeName)));
            Play.Frames(2);
            Play.Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("yesButton"));
            Assert.True(Play.Until(() => Hero.creatureUpgrades[Footman] == 2 && !UpgradeCreatureForm.waitCompleteUpgradeOperation));
            Assert.Equal(crystals - 15, Hero.crystal);
            Assert.Equal(money - 300, Hero.money);
            Assert.Equal(2u, Described.listUpgradeCreatures.getCreatureUpgradeLevel(Footman));
            UpgradeCreatureForm.hide();
            ArmyManagerForm.Form.Close();
        }

        // The session's item constructor makes an item of the helmet as a base item, one that may take affixes (no item of
        // data/items is one): the item carries the prefix and suffix asked for.
        [Fact]
        public void AnItemMadeOfABaseItemCarriesItsPrefixAndSuffix()
        {
            Loot.ItemConstuctor constructor = GameCore.getSession().itemsConstructor;
            Loot.ItemDesc helmet = constructor.getBaseItemDesc(Helmet), desc;
            helmet.isBaseItem = true;
#pragma warning disable 618
            Protocol.ItemDef item = constructor.makeItem(Helmet, 5, 7, out desc);
#pragma warning restore 618
            helmet.isBaseItem = false;
            Assert.Equal(5u, item.prefix);
            Assert.Equal(7u, item.suffix);
        }

        [Fact]
        public void AnItemIsWornByADragAndTakenOff()
        {
            Play.Click(Panel("bagBtn"));
            Play.Frames(5);
            Widget grid = InventoryForm.Form.FindWidget("inventoryPanel"), hero = InventoryForm.Form.FindWidget("equipmentPanel");

            Drag(grid.FindWidget(Helmet.ToString()), hero.FirstChild.Value);
            Assert.True(Play.Until(() => Hero.equipment.ContainsKey(0) && Hero.equipment[0] == Helmet));
            Assert.Equal(0u, Hero.countItem(Helmet));
            Play.Frames(5);
            Assert.Equal(Helmet, Described.equipment.items.First(e => e.slotId == 0).itemId);
            Assert.Null(grid.FindWidget(Helmet.ToString()));
            Assert.Equal(Helmet, ((InventorySlotWidget)hero.FirstChild.Value).baseItemId);

            Drag(hero.FirstChild.Value, grid.FirstChild.Value);
            Assert.True(Play.Until(() => Hero.equipment[0] == uint.MaxValue));
            Assert.Equal(1u, Hero.countItem(Helmet));
            Play.Frames(5);
            Assert.NotNull(grid.FindWidget(Helmet.ToString()));
            InventoryForm.Close();
        }

        [Fact]
        public void AHelmetDroppedOnTheShieldSlotStaysInTheBag()
        {
            Play.Click(Panel("bagBtn"));
            Play.Frames(5);
            Widget grid = InventoryForm.Form.FindWidget("inventoryPanel"), hero = InventoryForm.Form.FindWidget("equipmentPanel");
            var handSlot = (InventorySlotWidget)hero.FirstChild.Next.Value;

            Drag(grid.FindWidget(Helmet.ToString()), handSlot, () =>
            {
                Assert.True(InventoryForm.Form.isDragging());
                Assert.False(handSlot.AllowDrop);
            });
            Play.Frames(10);
            Assert.False(handSlot.isHasItem);
            Assert.Equal(1u, Hero.countItem(Helmet));
            Assert.False(Hero.equipment.ContainsValue(Helmet));

            // A tactic book is no item to use (its data isn't is_usable): the bag sells it and doesn't offer to use it.
            Hero.addItem(TacticBook, 1);
            Play.Server.lobby.players.First().heroChanged();
            Play.Frames(5);
            Play.Click(grid.FindWidget(TacticBook.ToString()));
            Assert.True(InventoryForm.Form.FindWidget("sellBtn").Enabled);
            Assert.False(InventoryForm.Form.FindWidget("useBtn").Enabled);
            Hero.addItem(TacticBook, -1);
            Play.Server.lobby.players.First().heroChanged();
            Play.Frames(5);
            InventoryForm.Close();
        }

        [Fact]
        public void TheWorkshopMakesTheShieldOfItsParts()
        {
            Play.Click(Panel("workshopBtn"));
            Play.Frames(10);
            WorkshopForm form = WorkshopForm.Form;
            Play.Click(form.FindWidget("tabs").FindWidget("smith").FindWidget("button"));
            Play.Frames(5);
            Widget make = form.FindWidget(Shield.ToString()).FindWidget("make_button");
            Assert.True(make.Enabled);

            Play.Click(make);
            Assert.True(Play.Until(() => Hero.countItem(Shield) == 1));
            Assert.Equal(0u, Hero.countItem(Iron));
            Assert.Equal(0u, Hero.countItem(Leather));
            Play.Frames(10);
            Assert.Equal("Made: Shield", ((RichTextWidget)form.FindWidget("collection_notifier").FindWidget("collection_name")).Text);
            // The parts are gone: the shield can't be made again.
            Assert.False(form.FindWidget(Shield.ToString()).FindWidget("make_button").Enabled);
            form.close();
        }

        [Fact]
        public void ASpellIsUpgradedForItsGold()
        {
            Play.Click(Panel("spellbookBtn"));
            Play.Frames(5);
            // The Order page holds none of his scrolls: its first slot is empty, no upgrade of the scroll shown before.
            Play.Click(SpellbookForm.Form.FindWidget("orderScrollsBtn"));
            Play.Click(SpellbookForm.Form.FindWidget("scrollSlot0").FindWidget("scrollUpgradeButton"));
            Assert.Null(UpgradeSpellForm.form);
            Play.Click(SpellbookForm.Form.FindWidget("allScrollsBtn"));
            Play.Click(SpellbookForm.Form.FindWidget("scrollSlot0").FindWidget("scrollUpgradeButton"));
            UpgradeSpellForm form = UpgradeSpellForm.form;
            Assert.NotNull(form);
            Assert.Equal("Level 1", ((RichTextWidget)form.FindWidget("upgrade_level")).Text);
            long money = Hero.money;

            Play.Click(form.FindWidget("upgrade_btn"));
            Assert.True(Play.Until(() => Hero.spellUpgrades.ContainsKey(Lightning) && !UpgradeSpellForm.isLock));
            Assert.Equal(1u, Hero.spellUpgrades[Lightning]);
            Assert.Equal(money - 400, Hero.money);
            Play.Frames(5);
            Assert.Equal(1u, Described.listUpgradeSpells.getCurrUpgradeLevel(Lightning));
            // The next level needs hero level 5: the form shows it and won't upgrade.
            Assert.Equal("Level 2", ((RichTextWidget)form.FindWidget("upgrade_level")).Text);
            Assert.Equal("Hero level 5", ((RichTextWidget)form.FindWidget("access_level")).Text);
            Assert.False(form.FindWidget("upgrade_btn").Enabled);
            UpgradeSpellForm.Close();
            SpellbookForm.Close();
        }

        // The spell upgrade quest (6, the village elder's): its goto makes the spellbook's button blink, then the Frost scroll's
        // upgrade button in the book, then the upgrade form's button; the upgrade fills the quest's counter.
        [Fact]
        public void TheSpellUpgradeQuestsGuideLeadsThroughTheSpellbookToTheUpgrade()
        {
            Map.GoTo(2);
            for (int talk = 0; talk < 8 && !Hero.quests.Exists(q => q.UID == 6); talk++)
            {
                Play.Click(Map.TalkToElder().FindWidget("applyBtn"));
                Play.Frames(10);
            }
            Assert.True(Hero.quests.Exists(q => q.UID == 6));
            Play.Frames(5);
            Play.Click(Panel("questJournalBtn"));
            Play.Frames(3);
            Form journal = Manager.Singleton.FindForm(QuestJournalForm.TypeName);
            Play.Click(((ListViewWidget)journal.FindWidget("questsList")).FindItem("qstItmAct_6"));
            Play.Click(journal.FindWidget("gotoBtn"));
            Assert.True(((ButtonWidget)Panel("spellbookBtn")).blinking, "the spellbook's button does not blink");

            Play.Click(Panel("spellbookBtn"));
            Play.Frames(5);
            SpellbookScrollWidget frost = SpellbookForm.Form.spellbookWidget.spellbookItems.First(w => w != null && w.scrollItemId == FrostScroll);
            Assert.True(frost.scrollUpgradeBlinker.blinking, "the Frost scroll's upgrade button does not blink");
            Play.Click(frost.FindWidget("scrollUpgradeButton"));
            UpgradeSpellForm form = UpgradeSpellForm.form;
            Assert.True(form.upgradeBlinker.blinking, "the upgrade button does not blink");
            long money = Hero.money;

            Play.Click(form.FindWidget("upgrade_btn"));
            Assert.True(Play.Until(() => GameServer.Player.isDone(Hero.quests.Find(q => q.UID == 6)) && !UpgradeSpellForm.isLock));
            Assert.Equal(1u, Hero.spellUpgrades[Frost]);
            Assert.Equal(money - 200, Hero.money);
            Assert.False(form.upgradeBlinker.blinking);
            UpgradeSpellForm.Close();
            SpellbookForm.Close();
        }

        [Fact]
        public void RunesMoveFromTheBookToTheAttackPanel()
        {
            Play.Click(Panel("spellbookBtn"));
            Play.Frames(5);
            Play.Click(SpellbookForm.Form.FindWidget("runebookTabBtn"));
            Widget book = SpellbookForm.Form.FindWidget("runebookWidget");
            Play.Click(book.FindWidget("rune0"));
            Play.Click(book.FindWidget("attackRune0"));
            Form moving = Manager.Singleton.FindForm(MovingRunesForm.TypeName);
            Assert.NotNull(moving);
            Assert.Equal("2", ((RichTextWidget)moving.FindWidget("right")).Text);

            // The drum dragged right by a step (its image_speed): one rune more to the slot.
            Vector2 drum = Centre(moving.FindWidget("movingScroll"));
            PlayerLoop.SetMousePosition(drum.x, drum.y);
            PlayerLoop.MouseButton(0, true);
            Play.Frames(1);
            PlayerLoop.SetMousePosition(drum.x + 20, drum.y);
            Play.Frames(1);
            PlayerLoop.MouseButton(0, false);
            Play.Frames(1);
            Assert.Equal("3", ((RichTextWidget)moving.FindWidget("right")).Text);
            Assert.Equal("1", ((RichTextWidget)moving.FindWidget("left")).Text);

            Play.Click(moving.FindWidget("okBuy"));
            Assert.True(Play.Until(() => Hero.runes.activePanels.attackPanel[0].id == StrengthRune));
            Assert.Equal(3, Hero.runes.activePanels.attackPanel[0].count);
            Assert.Equal(1, Hero.runes.findRuneInStore(StrengthRune).count);
            Play.Frames(5);
            Assert.Equal("3", ((RichTextWidget)book.FindWidget("attackRune0").FindWidget("countText")).Text);
            Assert.Equal("1", ((RichTextWidget)book.FindWidget("rune0").FindWidget("countText")).Text);
            SpellbookForm.Close();
        }
    }
}
