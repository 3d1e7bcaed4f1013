using System.Collections.Generic;
using System.Linq;
using Gui;
using Logic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The shops as a person plays them, with the server stand-in: the minishops, the premium shop, the real money packs,
    // the lottery box, the special offer; the hero's castle; and the map's raid on a rival's castle, its siege fought on
    // the castle's arena.
    public class CastleShopTests : IClassFixture<LoggedIn>
    {
        static LogicSession Session
        {
            get { return GameCore.getSession(); }
        }

        static GameServer.Hero Hero
        {
            get { return Play.Server.hero; }
        }

        static Form Panel
        {
            get { return Manager.Singleton.FindForm("AdventurePanel"); }
        }

        // The slot of the item in a minishop form.
        static MinishopForRealItemWidget Slot(Form minishop, uint itemId)
        {
            for (var node = minishop.FindWidget("minishopItemWidget").FirstChild; node != null; node = node.Next)
            {
                var slot = node.Value as MinishopForRealItemWidget;
                if (slot != null && slot.shopItemDesc != null && slot.shopItemDesc.itemDesc.uid == itemId)
                    return slot;
            }
            return null;
        }

        static uint Count(uint itemId)
        {
            return (uint)Session.playerData.description.inventory.items.Where(i => i.itemId == itemId).Sum(i => (long)i.count);
        }

        // Answers the open message box with the button, once it is laid out; returns the message's text.
        static string Answer(string button)
        {
            Assert.True(Play.Until(() => Play.IsActive(InfoMessageForm.TypeName)));
            Play.Frames(2);
            Form message = Manager.Singleton.FindForm(InfoMessageForm.TypeName);
            string text = ((RichTextWidget)message.FindWidget("text")).Text;
            Play.Click(message.FindWidget(button));
            Play.Frames(2);
            return text;
        }

        [Fact]
        public void TwoPotionsBoughtForGoldInTheStaminaMinishopThenTooLittleGoldForTheThird()
        {
            Play.Click(Panel.FindWidget("hero_info_bar").FindWidget("stamina_bar").FindWidget("btnStaminaProgressExAddStamina"));
            Assert.True(Play.Until(() => Play.IsActive(StaminaMinishopForm.TypeName)));
            Form shop = Manager.Singleton.FindForm(StaminaMinishopForm.TypeName);
            long money = Hero.money;

            // Each purchase: the item in the hero's inventory, and the game's notice of it (closed with its OK).
            foreach (uint potion in new uint[] { 2001, 2002 })
            {
                Play.Click(Slot(shop, potion).FindWidget("buyItemButton"));
                Assert.True(Play.Until(() => Count(potion) == 1 && Play.IsActive(AwardDialog.TypeName)));
                Play.Click(Manager.Singleton.FindForm(AwardDialog.TypeName).FindWidget("btnOk"));
            }
            Assert.Equal(money - 500 - 700, Hero.money);
            Assert.Equal(Hero.money, Session.playerData.description.money);

            // 900 for the large potion, 300 left: the game's own message, and no purchase.
            Play.Click(Slot(shop, 2003).FindWidget("buyItemButton"));
            Assert.Equal("You have too little gold for Large stamina potion. Buy gold?", Answer("noButton"));
            Assert.True(Play.Until(() => !Play.IsActive(InfoMessageForm.TypeName)));
            Assert.Equal(money - 1200, Hero.money);
            Assert.Equal(0u, Count(2003));

            Play.Click(shop.FindWidget("globalCloseBtn"));
            Assert.True(Play.Until(() => !Play.IsActive(StaminaMinishopForm.TypeName)));
        }

        [Fact]
        public void ALotteryBoxBoughtInThePremiumShopIsOpenedFromTheBag()
        {
            Play.Click(Panel.FindWidget("premiumShopBtn"));
            Assert.True(Play.Until(() => Play.IsActive(PremiumShopForm.TypeName)));
            Play.Frames(2);
            Form shop = Manager.Singleton.FindForm(PremiumShopForm.TypeName);
            // The tabs of the mall's categories by their order; the boosters' tab waits for level 5.
            string[] tabs = { "Featured", "Goods", "Licences", "Boosters" };
            Assert.All(Enumerable.Range(0, 4), i => Assert.EndsWith(tabs[i], ((ButtonWidget)shop.FindWidget("shop_tab_" + i)).Text));
            Assert.False(shop.FindWidget("shop_tab_3").Enabled);
            Assert.False(shop.FindWidget("w_shop_tab_4").Visible);

            // The box, 8 crystals, on the first tab: the code asks first, the server sells it for the hero's crystals.
            Play.Click(shop.FindWidget("shop_tab_0"));
            Play.Frames(2);
            long crystals = Hero.crystal;
            ShopItemPremiumWidget box = shop.FindWidget<ShopItemPremiumWidget>(w => w.premiumShopItem != null && w.premiumShopItem.itemId == 2201);
            Play.Click(box.FindWidget("buyButton"));
            Assert.Equal("Buy it for crystals?", Answer("yesButton"));
            Assert.True(Play.Until(() => Count(2201) == 1));
            Assert.Equal(crystals - 8, Hero.crystal);
            Assert.Equal(Hero.crystal, Session.playerData.description.crystal);
            Play.Click(shop.FindWidget("globalCloseBtn"));
            Assert.True(Play.Until(() => !Play.IsActive(PremiumShopForm.TypeName)));

            // Used from the bag: the box's three prizes come out and the hero has them.
            uint helmets = Count(1001), bags = Count(2101), hourglasses = Count(2401);
            Play.Click(Panel.FindWidget("bagBtn"));
            Assert.True(Play.Until(() => Play.IsActive(InventoryForm.TypeName)));
            Play.Frames(2);
            Form bag = Manager.Singleton.FindForm(InventoryForm.TypeName);
            Play.Click(bag.FindWidget<InventorySlotWidget>(w => w.baseItemId == 2201 && !w.isOnHero));
            Play.Click(bag.FindWidget("useBtn"));
            Answer("yesButton");
            Assert.True(Play.Until(() => Play.IsActive(LotteryBoxForm.TypeName)));
            Assert.True(Play.Until(() => Count(2201) == 0 && Count(1001) == helmets + 1 && Count(2101) == bags + 1 && Count(2401) == hourglasses + 2));
            Form lottery = Manager.Singleton.FindForm(LotteryBoxForm.TypeName);
            Assert.True(Play.Until(() => lottery.FindWidget("buyBtn").Visible, 10));
            var prizes = Enumerable.Range(0, 3).Select(i => ((RichTextWidget)lottery.FindWidget("itemSlot" + i).FindWidget("itemNameText")).Text).OrderBy(t => t);
            Assert.Equal(new uint[] { 1001, 2101, 2401 }.Select(id => Common.TextManager.Singleton.GetText(Session.itemsCollection.getItemDefaults(id).name)).OrderBy(t => t), prizes);
            Play.Click(lottery.FindWidget("globalCloseBtn"));
            Play.Click(bag.FindWidget("globalCloseBtn"));
        }

        [Fact]
        public void TooFewCrystalsForALicenceLeadToTheCrystalPacksWhichStayUnpaid()
        {
            Play.Click(Panel.FindWidget("premiumShopBtn"));
            Assert.True(Play.Until(() => Play.IsActive(PremiumShopForm.TypeName)));
            Play.Frames(2);
            Form shop = Manager.Singleton.FindForm(PremiumShopForm.TypeName);
            Play.Click(shop.FindWidget("shop_tab_2"));
            Play.Frames(2);
            long crystals = Hero.crystal;
            ShopItemPremiumWidget licence = shop.FindWidget<ShopItemPremiumWidget>(w => w.premiumShopItem != null && w.premiumShopItem.itemId == 2501);
            Play.Click(licence.FindWidget("buyButton"));
            Assert.Equal("Buy it for crystals?", Answer("yesButton"));
            // 30 crystals for the licence: the game's own message, and its way to the crystal packs.
            Assert.Equal("You have too few crystals for Premium licence. Buy crystals?", Answer("yesButton"));
            Assert.True(Play.Until(() => Play.IsActive(CrystalMinishopForm.TypeName)));
            Play.Frames(2);
            Form packs = Manager.Singleton.FindForm(CrystalMinishopForm.TypeName);
            CrystalMiniShopRowWidget pack = packs.FindWidget<CrystalMiniShopRowWidget>(w => true);
            Assert.StartsWith("199 ", ((RichTextWidget)pack.FindWidget("Price")).Text);

            // Real money: the store is asked and answers unpaid; the purchase ends cancelled, the crystals stay.
            int asked = Play.Server.web.marketRequests;
            Play.Click(pack.FindWidget("Buy"));
            Assert.True(Play.Until(() => Play.Server.web.marketRequests == asked + 1));
            Play.Frames(10);
            Assert.Equal(crystals, Hero.crystal);
            Play.Click(packs.FindWidget("globalCloseBtn"));
            Assert.True(Play.Until(() => !Play.IsActive(CrystalMinishopForm.TypeName)));
            Assert.Equal(0u, Count(2501));
            Assert.Equal(crystals, Session.playerData.description.crystal);
            Play.Click(shop.FindWidget("globalCloseBtn"));

            // The patrol's "Get a licence": the licence minishop offers the premium licence (the item's value names the
            // patrol's licence), and its buy is refused the same way.
            Play.Click(Panel.FindWidget("patrolBtn"));
            Form patrol = Manager.Singleton.FindForm(PatrolModeStartForm.TypeName);
            Play.Frames(1);
            Play.Click(patrol.FindWidget("licenseBtn"));
            Assert.True(Play.Until(() => Play.IsActive(LicenseMinishopForm.TypeName)));
            Play.Frames(2);
            Form minishop = Manager.Singleton.FindForm(LicenseMinishopForm.TypeName);
            Play.Click(Slot(minishop, 2501).FindWidget("buyItemButton"));
            Assert.Equal("Buy it for crystals?", Answer("yesButton"));
            Assert.Equal("You have too few crystals for Premium licence. Buy crystals?", Answer("noButton"));
            Assert.Equal(0u, Count(2501));
            Play.Click(minishop.FindWidget("globalCloseBtn"));
            Play.Click(patrol.FindWidget("cancelBtn"));
            Assert.True(Play.Until(() => !Play.IsActive(LicenseMinishopForm.TypeName) && !Play.IsActive(PatrolModeStartForm.TypeName)));
        }

        // The map's event of the mall's special offer (events.xml): its button opens the offer (shop.xml), whose buy is the
        // mall's trade: the bag of gold for its 5 crystals, and the game's notice of it (closed with its OK).
        [Fact]
        public void TheSpecialOfferEventOpensTheMallsOfferWhoseBuyIsTheMallsTrade()
        {
            TextEventActorWidget offer = null;
            Assert.True(Play.Until(() => (offer = Panel.FindWidget<TextEventActorWidget>(w => w.EventData.textEventInfoSimple.buttonType == SharedTypes.TextEventButtonType.SpecialOffer)) != null, 5));
            Play.Frames(10);
            Play.Click(offer.FindWidget("actorButton"));
            Assert.True(Play.Until(() => Play.IsActive(TextEventForm.TypeName) && Manager.Singleton.FindForm(TextEventForm.TypeName).Visible, 5));
            Play.Frames(3);
            Play.Click(Manager.Singleton.FindForm(TextEventForm.TypeName).FindWidget("actionBtn"));
            Assert.True(Play.Until(() => Play.IsActive(SpecialOfferForm.TypeName)));
            Play.Frames(2);
            long crystals = Hero.crystal;
            uint bags = Count(2101);
            Play.Click(Manager.Singleton.FindForm(SpecialOfferForm.TypeName).FindWidget("buyBtn"));
            Answer("yesButton");
            Assert.True(Play.Until(() => Count(2101) == bags + 1 && Play.IsActive(AwardDialog.TypeName) && !Play.IsActive(SpecialOfferForm.TypeName)));
            Assert.Equal(crystals - 5, Hero.crystal);
            Play.Click(Manager.Singleton.FindForm(AwardDialog.TypeName).FindWidget("btnOk"));
        }

        // The runebook's buy button for the Strength rune (a hidden lot of the mall): two of it, counted on the drum, for
        // their crystals; the runes go to the runebook, whose count shows them.
        [Fact]
        public void RunesBoughtForCrystalsFromTheRunebookGoToTheBook()
        {
            Play.Click(Panel.FindWidget("spellbookBtn"));
            Assert.True(Play.Until(() => SpellbookForm.Form != null));
            Play.Frames(2);
            Play.Click(SpellbookForm.Form.FindWidget("runebookTabBtn"));
            Widget book = SpellbookForm.Form.FindWidget("runebookWidget");
            Play.Click(book.FindWidget("rune0"));
            int runes = Hero.runes.findRuneInStore(3101).count;
            long crystals = Hero.crystal;
            Play.Click(book.FindWidget("btnBuy"));
            Assert.True(Play.Until(() => Play.IsActive(BuyingByCrystalForm.TypeName)));
            Play.Frames(2);
            Form buying = Manager.Singleton.FindForm(BuyingByCrystalForm.TypeName);
            Play.Click(buying.FindWidget("movingDrum").FirstChild.Value);
            Play.Click(buying.FindWidget("buyBtn"));
            Assert.Equal("Buy it for crystals?", Answer("yesButton"));
            Assert.True(Play.Until(() => Hero.runes.findRuneInStore(3101).count == runes + 2));
            Assert.Equal(crystals - 4, Hero.crystal);
            Play.Frames(5);
            Assert.Equal((runes + 2).ToString(), ((RichTextWidget)book.FindWidget("rune0").FindWidget("countText")).Text);
            SpellbookForm.Close();
        }

        // ---- the hero's castle, through CastleHelper's calls (the first commit holds no castle screen) ----

        // A name shorter than the castle description's least is refused and the castle keeps its name; the mine's upgrade
        // (no time in data/castle) raises its level at once for its next level's war points; a good name is taken.
        [Fact]
        public void TheMinesUpgradeSpendsItsWarPointsAndOnlyANameOfTheCastlesLengthIsTaken()
        {
            string name = Session.playerData.castle.castle.name;
            SharedTypes.CastleStructure mine = Castle.CastleHelper.getStructure(1);
            int level = mine.upgradeLevel;
            long warPoints = Session.playerData.description.warPoints;
            int cost = mine.getSructureDescription().getUpgradeDesc(level + 1).upgradeCost_WP;

            Castle.CastleHelper.renameCastle("ab");
            Castle.CastleHelper.upgradeStructure(1);
            Assert.True(Play.Until(() => Castle.CastleHelper.getStructure(1).upgradeLevel == level + 1
                && Session.playerData.description.warPoints == warPoints - cost, 5), "the mine was not upgraded for its war points");
            Assert.Equal(name, Session.playerData.castle.castle.name);

            Castle.CastleHelper.renameCastle("Aldric's hold");
            Assert.True(Play.Until(() => Session.playerData.castle.castle.name == "Aldric's hold", 5), "the castle was not renamed");
        }

        // War points spent where this client did not see it (the server's count is 0): the server refuses the castle's
        // upgrade and the sanctuary's building, and each is left as it was, not upgrading, so that it may be tried later.
        [Fact]
        public void AWorkTheServerRefusesLeavesTheCastleAsItWas()
        {
            long warPoints = Hero.warPoints;
            Hero.warPoints = 0;
            SharedTypes.CastleData castle = Session.playerData.castle.castle;
            int level = castle.upgradeLevel;

            Castle.CastleHelper.upgradeStructure(Castle.CastleDescription.FakeCastleStructureId);
            Assert.True(castle.isUpgrading);
            Assert.True(Play.Until(() => !Session.playerData.castle.castle.isUpgrading, 5), "the refused castle upgrade stayed under way");
            Assert.Equal(level, Session.playerData.castle.castle.upgradeLevel);

            Castle.CastleHelper.upgradeStructure(2);
            Assert.True(Castle.CastleHelper.getStructure(2).isUpgrading);
            Assert.True(Play.Until(() => !Castle.CastleHelper.getStructure(2).isUpgrading, 5), "the refused building stayed under way");
            Assert.False(Castle.CastleHelper.getStructure(2).isBuild);

            Hero.warPoints = warPoints;
        }

        // With 5 war points the mine's first slot (10 war points) is not started, and the mine is not shown producing.
        [Fact]
        public void TooFewWarPointsForTheMinesProductionStartNothing()
        {
            long warPoints = Hero.warPoints;
            Hero.warPoints = 5;
            Play.Server.lobby.players.First().heroChanged();
            Assert.True(Play.Until(() => Session.playerData.description.warPoints == 5, 5));

            Castle.CastleHelper.startProduction(1, 0);
            Assert.False(Castle.CastleHelper.getStructure(1).isProducing);

            Hero.warPoints = warPoints;
            Play.Server.lobby.players.First().heroChanged();
            Assert.True(Play.Until(() => Session.playerData.description.warPoints == warPoints, 5));
        }

        // A structure's description as data/castle gives it, checked by the game's own check.
        static bool Valid(string description)
        {
            var structure = new Castle.StructureDescription();
            structure.Deserialize(AbilityRulesTests.Entry("<folder>" + description + "</folder>"));
            return structure.checkData(null);
        }

        // A wall whose second level deals at least 20 and at most 10 is refused, though its first level is good.
        [Fact]
        public void AStructuresBadLaterLevelFailsItsCheck()
        {
            const string wall = "<int name='type'>3</int><int name='isBattlePawn'>1</int><int name='countBattlePawns'>1</int>";
            const string level1 = "<folder><int name='upgradeLevel'>1</int><folder name='battleParams'><int name='structDamage_Min'>5</int><int name='structDamage_Max'>10</int></folder></folder>";
            Assert.True(Valid(wall + "<folder name='upgrades'>" + level1 + "</folder>"));
            Assert.False(Valid(wall + "<folder name='upgrades'>" + level1
                + "<folder><int name='upgradeLevel'>2</int><folder name='battleParams'><int name='structDamage_Min'>20</int><int name='structDamage_Max'>10</int></folder></folder></folder>"));
        }

        // A mine whose level multiplies what it makes by 0 is refused.
        [Fact]
        public void AMineThatMakesNothingFailsItsCheck()
        {
            Assert.False(Valid("<int name='type'>0</int><folder name='upgrades'><folder><int name='upgradeLevel'>1</int><folder name='productionParams'>"
                + "<double name='productionTime_Coeff'>1</double><double name='startProductionCost_Coeff'>1</double><double name='productionValue_Coeff'>0</double></folder></folder></folder>"));
        }

        // ---- the raid on a rival's castle ----

        // The raid button offers the rival's castle with its garrison; the attack with an army of one stack gets the game's
        // message and, on its yes, the army manager, where the reserve's wolves join the army; the attack then besieges the
        // castle: the siege's scene and board, the garrison strengthened by the castle's wall, played by the server, fought
        // by taps until the result, which takes the rival's gold; the raid's stamina is spent.
        [Fact]
        public void TheRaidButtonLeadsToTheRivalsGarrisonWhoseAttackBesiegesHisCastleToTheResult()
        {
            Play.Click(Panel.FindWidget("raidBtn"));
            Assert.True(Play.Until(() => Play.IsActive(GarrisonArmyInfoForm.TypeName)));
            Play.Frames(2);
            Form garrison = Manager.Singleton.FindForm(GarrisonArmyInfoForm.TypeName);
            Assert.Equal("Halvard", ((RichTextWidget)garrison.FindWidget("txtEmenyName")).Text);
            Assert.Equal("Level 3", ((RichTextWidget)garrison.FindWidget("txtEmenyLevelValue")).Text);
            Assert.Equal("Attack (2 stamina)", ((ButtonWidget)garrison.FindWidget("btnStartBattle")).Text);
            // Its help, closed with its close button.
            Play.Click(garrison.FindWidget("info_button"));
            Assert.True(Play.IsActive(HelpRaidForm.TypeName));
            Play.Click(Manager.Singleton.FindForm(HelpRaidForm.TypeName).FindWidget("globalCloseBtn"));
            Assert.True(Play.Until(() => !Play.IsActive(HelpRaidForm.TypeName) && Play.IsActive(GarrisonArmyInfoForm.TypeName)));
            // "Another castle", bought for the gold of the hero's legion (shop.xml: 150 in legion 1), offers the other rival
            // with a castle (siege.xml); the next one Halvard again.
            long gold = Hero.money;
            Play.Click(garrison.FindWidget("repick_button"));
            Assert.True(Play.Until(() => ((RichTextWidget)garrison.FindWidget("txtEmenyName")).Text == "Osric", 10));
            Assert.Equal(gold - 150, Hero.money);
            Play.Click(garrison.FindWidget("repick_button"));
            Assert.True(Play.Until(() => ((RichTextWidget)garrison.FindWidget("txtEmenyName")).Text == "Halvard", 10));

            Play.Click(garrison.FindWidget("btnStartBattle"));
            Assert.Equal("This battle takes an army of at least 2 stacks. Open your army?", Answer("yesButton"));
            Assert.True(Play.Until(() => ArmyManagerForm.Form != null));
            Play.Frames(5);
            // The wolves' race tab (data/army_units), then a wolf of the reserve to the army's second slot.
            Play.Click(ArmyManagerForm.Form.FindWidget("store_tab_3"));
            ArmyItemsTests.Drag(ArmyManagerForm.Form.unitWidgets.First(w => w.creatureUid == ArmyItemsTests.Wolf), ArmyManagerForm.Form.FindWidget("armyPanel").FindWidget("1"));
            Assert.True(Play.Until(() => Session.playerData.description.activeArmyDescription.countNonEmptyStacks == 2));
            ArmyManagerForm.Form.Close();

            long stamina = Hero.stamina, money = Hero.money, rivalMoney = Hero.rivals.First(r => r.name == "Halvard").money;
            Play.Click(garrison.FindWidget("btnStartBattle"));
            Assert.True(Play.Until(BattleTests.HeroTurn, 30), "the siege did not come to the hero's turn");
            Assert.Equal("acastle_01_siege_01", PlayerLoop.loadedLevelName);
            Assert.Equal("acastle_01_siege_01", Session.arena.bl.arenaBoardBase.arenaGridName);
            Assert.Equal(Battle1.BattleMode.AsyncPvp, Session.arena.bl.battleMode);
            var enemies = new List<Units.UnitStackBase>();
            Session.arena.bl.stackContainer.enumStacks(us => us.startSide == Battle1.SideType.DEFENDER, enemies.Add, false);
            Assert.Equal(new uint[] { 103, ArmyItemsTests.Wolf }, enemies.Select(e => e.unitBase.creatureId).OrderBy(c => c));
            Assert.All(enemies, e => Assert.True(e.owner.isFakePlayer));
            // The wall (level 1) gives the defenders its 5 defence: the wolves' 10 become 15.
            Assert.Equal(15, enemies.First(e => e.unitBase.creatureId == ArmyItemsTests.Wolf).unitBase.defence);

            BattleTests.Fight(false);
            GameServer.Player player = Play.Server.lobby.players.First();
            Assert.Equal(Battle1.BattleMode.AsyncPvp, player.lastBattle.battleMode);
            Assert.Equal(SharedTypes.BattleEndType.WinHero, player.lastBattle.battleEndType);
            int stolen = player.lastBattle.goldReward.stolenGold;
            Assert.True(stolen > 0);
            Play.Frames(3);
            Form result = Manager.Singleton.FindForm("BattleResultForm");
            Assert.EndsWith("taken from the enemy +" + stolen, ((RichTextWidget)result.FindWidget("gold_text")).Text);
            Play.Click(result.FindWidget("BR_closeBtn"));
            Assert.True(Play.Until(() => Play.IsActive("AdventurePanel") && Session.sceneState == SceneState.Normal, 30));
            Assert.Equal(stamina - 2, Hero.stamina);
            Assert.Equal(money + player.lastBattle.goldReward.getSumm(), Hero.money);
            Assert.Equal(rivalMoney - stolen, Hero.rivals.First(r => r.name == "Halvard").money);
        }
    }

    // The ruby offer, for a hero who looted a ruby (a login of its own: the offer stands in the actors row from the start).
    public class RubyOfferTests : System.IDisposable
    {
        public void Dispose() { Play.Stop(); }

        // A ruby looted an hour ago (hero.xml ruby_looted_hours_ago) shows its offer in the actors row while it lasts; its
        // click opens the offer's crystal packs, whose buy is real money: the store answers unpaid and the crystals stay.
        [Fact]
        public void TheRubyOfferInTheActorsRowOpensItsCrystalPacksWhichStayUnpaid()
        {
            Map.LogIn(1, 0, 0, "<double name=\"ruby_looted_hours_ago\">1</double>");
            RedBrilliantActorWidget ruby = null;
            Form panel = Manager.Singleton.FindForm("AdventurePanel");
            Assert.True(Play.Until(() => (ruby = panel.FindWidget<RedBrilliantActorWidget>(w => true)) != null, 5));
            Play.Frames(10);
            Play.Click(ruby.FindWidget("actorButton"));
            Assert.True(Play.Until(() => Play.IsActive(RedBrilliantForm.TypeName)));
            Play.Frames(2);
            Form offer = Manager.Singleton.FindForm(RedBrilliantForm.TypeName);
            ButtonComplexWidget pack = offer.FindWidget("buttonPanel").FindWidget<ButtonComplexWidget>(w => true);
            Assert.StartsWith("199 ", ((RichTextWidget)pack.FindWidget("productPrice")).Text);
            long crystals = Play.Server.hero.crystal;
            int asked = Play.Server.web.marketRequests;
            Play.Click(pack);
            Assert.True(Play.Until(() => Play.Server.web.marketRequests == asked + 1));
            Play.Frames(10);
            Assert.Equal(crystals, Play.Server.hero.crystal);
            Play.Click(offer.FindWidget("globalCloseBtn"));
            Assert.True(Play.Until(() => !Play.IsActive(RedBrilliantForm.TypeName)));
        }
    }
}
