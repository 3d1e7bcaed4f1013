using System;
using System.IO;
using System.Linq;
using System.Xml;
using Gui;
using Logic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The map as a person plays it, with the server stand-in: clicks on the nodes' icons (the engine's mouse events through
    // the map's camera, NodeBehaviour, the walk's question), the server's moves along island_1's graph and its refusals,
    // the market's node shop.
    public class MapTests : IClassFixture<LoggedIn>
    {
        const uint Castle = 1, Village = 2, Market = 3, Tower = 8, TowerKey = 1002, Shield = 3401;

        static GameServer.Hero Hero { get { return Play.Server.hero; } }

        [Fact]
        public void TheHeroWalksToANodeTwoLinksAwayAlongTheGraphForTheWaysStamina()
        {
            Location map = Location.instance;
            uint from = map.currentNode.uid;
            uint dest = new uint[] { Castle, Village, Market, 4, 5 }.First(n => n != from && map.graph.makePath(from, n, map)?.linksChain.Count == 2);
            long need = NodeBehaviour.getStaminaNeed(map.graph.makePath(from, dest, map));
            long stamina = Hero.stamina;

            Assert.True(Map.Walk(dest));
            Assert.Equal(dest, Hero.nodeId);
            Assert.Equal(stamina - need, Hero.stamina);
            Assert.Equal(Hero.stamina, GameCore.getSession().playerData.description.stamina);
        }

        [Fact]
        public void WithoutItsKeyTheServerRefusesTheTowerAndTheMapShowsItShut()
        {
            Map.GoTo(Market);
            Hero.inventory.RemoveAll(i => i.item == TowerKey);

            // The client knows no lock, finds the way and asks; the server's rule refuses it and tells of the lock.
            Map.AnswerWalk(Tower, true);
            Assert.True(Play.Until(() => Map.Node(Tower).isLocked, 5));
            Play.Frames(5);
            Assert.Equal(Market, Hero.nodeId);
            Assert.Equal(Market, Location.instance.currentNode.uid);
            Assert.False(Location.instance.isMoving);
        }

        [Fact]
        public void BuyingTheKeyInTheMarketsShopPaysItsPriceAndOpensTheTower()
        {
            Map.GoTo(Market);
            Hero.inventory.RemoveAll(i => i.item == TowerKey);
            long money = Hero.money;

            NodeShopForm shop = Map.OpenShop();
            // The key's tooltip takes its name and price from the item that the shop's offer names.
            Loot.ItemDesc key = GameCore.getSession().itemsCollection.getItemDefaults(TowerKey);
            Hover(shop.getItemButton(TowerKey).WorldRect);
            string tip = TooltipText("ToolTipForm");
            Assert.Contains(Common.TextManager.Singleton.GetText(key.name), tip);
            Assert.Contains(key.itemPrice.ToString(), tip);
            Play.Click(shop.getItemButton(TowerKey));
            Assert.True(Play.Until(() => Hero.itemCount(TowerKey) == 1, 5));
            Play.Frames(10);
            Assert.Equal(money - 200, Hero.money);
            Assert.Equal(Hero.money, GameCore.getSession().playerData.description.money);
            Assert.False(Map.Node(Tower).isLocked);
            Play.Click(shop.FindWidget("globalCloseBtn"));
        }

        [Fact]
        public void WithTooLittleMoneyTheShopAsksToBuyGoldAndSellsNothing()
        {
            Map.GoTo(Market);
            long money = Hero.money;
            Hero.money = 50;
            Play.Server.lobby.players.First().heroChanged();
            Play.Frames(10);

            NodeShopForm shop = Map.OpenShop();
            Play.Click(shop.getItemButton(1001));
            Assert.True(Play.Until(() => Play.IsActive(InfoMessageForm.TypeName), 5));
            Play.Frames(3);
            Form message = Manager.Singleton.FindForm(InfoMessageForm.TypeName);
            string helmet = GameCore.getSession().itemsCollection.getItemDefaults(1001).name;
            Assert.Equal(Common.TextManager.Singleton.ParseAndFormat("MT_NotEnoughMoney", helmet), ((RichTextWidget)message.FindWidget("text")).Text);
            Play.Click(message.FindWidget("noButton"));
            Play.Frames(10);
            Assert.Equal(50, Hero.money);
            Assert.Equal(1u, Hero.itemCount(1001));

            Play.Click(shop.FindWidget("globalCloseBtn"));
            Hero.money = money;
            Play.Server.lobby.players.First().heroChanged();
        }

        // The server's current event (stubs/Server/events.xml: a sale ending 3 hours after the server read it) in the actors
        // row; its click opens its form with its time left and its button.
        [Fact]
        public void TheCurrentEventsIconInTheActorsRowOpensItsFormWithItsTimeLeft()
        {
            Form panel = Manager.Singleton.FindForm("AdventurePanel");
            TextEventActorWidget sale = null;
            Assert.True(Play.Until(() => (sale = (TextEventActorWidget)panel.FindWidget(w => w is TextEventActorWidget)) != null, 5));
            Play.Frames(10);
            Play.Click(sale.FindWidget("actorButton"));
            Assert.True(Play.Until(() => Play.IsActive(TextEventForm.TypeName) && Manager.Singleton.FindForm(TextEventForm.TypeName).Visible, 5));
            Play.Frames(3);
            Form form = Manager.Singleton.FindForm(TextEventForm.TypeName);
            string left = ((RichTextWidget)form.FindWidget("timeLeft")).Text, button = ((ButtonWidget)form.FindWidget("actionBtn")).Text;
            Play.Click(form.FindWidget("globalCloseBtn"));
            Assert.True(Play.Until(() => !Play.IsActive(TextEventForm.TypeName), 5));
            Assert.Matches(@"^(2 h \d+|3 h 0) min left$", left);
            Assert.Equal("OK", button);
        }

        // The tooltips: over a panel button its text ("ToolTipForm"), over a map node its name and the walk's stamina
        // (FlexToolTipForm, through the node's ToolTipOwner); each goes when the pointer leaves.
        [Fact]
        public void HoveringAPanelButtonAndANodeShowsTheirTooltips()
        {
            Hover(Manager.Singleton.FindForm("AdventurePanel").FindWidget("bagBtn").WorldRect);
            Assert.Equal("Your bag: the items you carry (I)", TooltipText("ToolTipForm"));
            Hover(5, 5);
            Assert.False(Play.IsActive("ToolTipForm"));

            Map.GoTo(Castle);
            Vector3 p = Camera.main.WorldToScreenPoint(Map.Node(Village).GetComponent<MeshCollider>().bounds.center);
            Hover(p.x, p.y);
            long need = NodeBehaviour.getStaminaNeed(Location.instance.graph.makePath(Castle, Village, Location.instance));
            Assert.Equal("Village\nWalk there: " + need + " stamina", TooltipText("FlexToolTipForm"));
            Hover(5, 5);
            Assert.False(Play.IsActive("FlexToolTipForm"));
        }

        // A route too long to follow ("Path broken") ends the walk, even right after a walk that was still on its way:
        // the map's update then asks no position of it.
        [Fact]
        public void ABrokenRouteAfterAnotherRouteLeavesTheWalkFinished()
        {
            var walk = new AI.MoveProcessor();
            walk.reset(null, new System.Collections.Generic.List<Vec3> { new Vec3(0, 0, 0), new Vec3(10, 0, 0) }, 0, 10);
            walk.reset(null, new System.Collections.Generic.List<Vec3> { new Vec3(0, 0, 0), new Vec3(2000000, 0, 0) }, 0, 10);
            Assert.True(walk.isFinished());
        }

        // A node under the pointer shows its "_sel" icon, and its own icon again once the pointer leaves.
        [Fact]
        public void AHoveredNodeShowsItsSelectedIconUntilThePointerLeaves()
        {
            Map.GoTo(Castle);
            NodeBehaviour village = Map.Node(Village);
            Map.PointAt(Village);
            Assert.Same(village._textures[1], village.GetComponent<MeshRenderer>().material.mainTexture);
            Hover(5, 5);
            Assert.Same(village._textures[0], village.GetComponent<MeshRenderer>().material.mainTexture);
        }

        // While the hero walks the node's army lists are cleared: an army looked up then (a cooldown reset that comes
        // meanwhile) is none, not a crash.
        [Fact]
        public void WhileTheHeroWalksANodesArmyIsLookedUpAsNone()
        {
            Map.GoTo(Castle);
            Map.AnswerWalk(Village, true);
            Assert.True(Play.Until(() => Location.instance.isMoving, 5));
            Assert.Null(GameCore.getSession().playerData.getNodeArmy(PlayerPersistentData.getGlobalNodeId(Location.instance.uid, Village), 1));
            Assert.True(Play.Until(() => !Location.instance.isMoving, 15));
        }

        // The workshop's notice of a made item shows the item's tooltip (CustomTooltipForm) while the pointer is on its icon.
        [Fact]
        public void TheWorkshopsNoticeOfTheMadeShieldShowsItsTooltip()
        {
            Play.Click(Manager.Singleton.FindForm("AdventurePanel").FindWidget("workshopBtn"));
            Play.Frames(10);
            WorkshopForm form = WorkshopForm.Form;
            Play.Click(form.FindWidget("tabs").FindWidget("smith").FindWidget("button"));
            Play.Frames(5);
            Play.Click(form.FindWidget(Shield.ToString()).FindWidget("make_button"));
            Assert.True(Play.Until(() => Hero.itemCount(Shield) == 1, 5));
            Play.Frames(10);
            Hover(form.FindWidget("collection_notifier").FindWidget("result_tooltip_area").WorldRect);
            Assert.Equal("Shield", TooltipText("CustomTooltipForm"));
            Hover(5, 5);
            Assert.False(Play.IsActive("CustomTooltipForm"));
            form.close();
        }

        // The raid button asks the server for a rival; the waiting form covers the map until his castle's garrison comes.
        [Fact]
        public void TheRaidButtonWaitsUnderTheWaitingFormForTheServersRival()
        {
            Form panel = Manager.Singleton.FindForm("AdventurePanel");
            Hover(panel.FindWidget("raidBtn").WorldRect);
            PlayerLoop.MouseButton(0, true);
            Play.Frames(1);
            PlayerLoop.MouseButton(0, false);
            Play.Frames(1);
            Assert.True(Play.IsActive(WaitingForm.TypeName));
            Assert.Equal("Looking for a castle to raid...", WaitingForm.instance.textWidget.Text);
            Assert.True(Play.Until(() => Play.IsActive(GarrisonArmyInfoForm.TypeName), 5));
            Assert.False(Play.IsActive(WaitingForm.TypeName));
            GarrisonArmyInfoForm.Form.close();
        }

        // The waiting form asked for with a delay, closed and asked for again: the second one stays hidden for its own
        // delay, not the first one's.
        [Fact]
        public void AWaitingFormAskedForAgainKeepsItsOwnDelay()
        {
            WaitingForm.Activate("first", 1f);
            Play.Frames(15);
            WaitingForm.Deactivate();
            WaitingForm.Activate("second", 1f);
            Play.Frames(20);
            Assert.False(WaitingForm.instance.Visible);
            Play.Frames(20);
            Assert.True(WaitingForm.instance.Visible);
            WaitingForm.Deactivate();
        }

        // The pointer to the widget's centre, or to a point of the screen.
        static void Hover(Geom2d.Rect r)
        {
            Hover(r.X + r.Width / 2, Screen.height - (r.Y + r.Height / 2));
        }

        static void Hover(float x, float y)
        {
            PlayerLoop.SetMousePosition(x, y);
            Play.Frames(3);
        }

        static string TooltipText(string form)
        {
            Form f = null;
            Assert.True(Play.Until(() => (f = Manager.Singleton.FindForm(form)) != null && f.isActive && f.Visible, 5), form + " is not shown");
            return ((RichTextWidget)f.FindWidget(w => w is RichTextWidget && w.Visible)).Text;
        }
    }

    // An actor's talk and the quest journal: the elder of the village offers his quest, the hero takes it and finds it in
    // the journal with its goal.
    public class ActorQuestTests : IDisposable
    {
        public void Dispose() { Play.Stop(); }

        [Fact]
        public void TheElderOffersAQuestTheHeroTakesItAndTheJournalShowsItsGoal()
        {
            Map.LogIn(2, 0, 0);
            ActorDialogForm dialog = Map.TalkToElder();
            Play.Click(dialog.FindWidget("applyBtn"));
            Assert.True(Play.Until(() => Play.Server.hero.quests.Count == 1 && GameCore.getSession().playerData.hasActiveQuests(), 5));
            Assert.Equal(1u, Play.Server.hero.quests[0].UID);

            Form panel = Manager.Singleton.FindForm("AdventurePanel");
            Play.Click(panel.FindWidget("questJournalBtn"));
            Play.Frames(3);
            Form journal = Manager.Singleton.FindForm(QuestJournalForm.TypeName);
            Widget row = ((ListViewWidget)journal.FindWidget("questsList")).FindItem("qstItmAct_1");
            Play.Click(row);
            Assert.Equal("Wolves in the forest", ((RichTextWidget)journal.FindWidget("questTitle")).Text);
            Assert.Contains(Texts(journal.FindWidget("questInfoPanel")), t => t == "Drive the wolves out of the forest.");

            // Its goto: the quest's guide waits for the wolves' army on the forest's node, makes its button blink, then, on its
            // click, the army's start.
            Play.Click(journal.FindWidget("gotoBtn"));
            Map.GoTo(4);
            ArmyNodeWidget wolves = null;
            Assert.True(Play.Until(() => (wolves = (ArmyNodeWidget)panel.FindWidget(w => w is ArmyNodeWidget && ((ArmyNodeWidget)w).data.armyDesc.nodeId == 4)) != null
                && wolves.getArmyButton().blinking, 10), "the wolves' army button does not blink");
            Play.Click(wolves.getArmyButton());
            Assert.True(Play.Until(() => Play.IsActive("ArmyInfoForm"), 5));
            Assert.True(((ArmyInfoForm)Manager.Singleton.FindForm("ArmyInfoForm")).getStartBattleButton().blinking);
        }

        static System.Collections.Generic.IEnumerable<string> Texts(Widget widget)
        {
            for (var it = widget.FirstChild; it != null; it = it.Next)
            {
                var text = it.Value as RichTextWidget;
                if (text != null)
                    yield return text.Text;
                foreach (string t in Texts(it.Value))
                    yield return t;
            }
        }
    }

    // The quest handed in: its experience passes the level table's threshold, the hero's level rises and the client shows
    // the new level.
    public class LevelUpTests : IDisposable
    {
        public void Dispose() { Play.Stop(); }

        [Fact]
        public void HandingInTheKeyQuestGivesItsExperienceAndTheNewLevel()
        {
            Map.LogIn(2, 0, 0);
            GameServer.Hero hero = Play.Server.hero;
            while (!hero.quests.Exists(q => q.UID == 3))
            {
                Play.Click(Map.TalkToElder().FindWidget("applyBtn"));
                Play.Frames(10);
            }
            // The quest's counter: the key got in the market.
            Map.GoTo(3);
            Play.Click(Map.OpenShop().getItemButton(1002));
            Assert.True(Play.Until(() => GameServer.Player.isDone(hero.quests.Find(q => q.UID == 2)), 5));
            Play.Click(Manager.Singleton.FindForm(NodeShopForm.TypeName).FindWidget("globalCloseBtn"));

            // The hire quest's goto: the guide makes the market's shop button blink, then the wolves' buy button in the
            // shop, then the count's OK; the wolves bought fill its counter.
            Form panel = Manager.Singleton.FindForm("AdventurePanel");
            Play.Click(panel.FindWidget("questJournalBtn"));
            Play.Frames(3);
            Form journal = Manager.Singleton.FindForm(QuestJournalForm.TypeName);
            Play.Click(((ListViewWidget)journal.FindWidget("questsList")).FindItem("qstItmAct_3"));
            Play.Click(journal.FindWidget("gotoBtn"));
            ButtonWidget shopButton = Map.Node(3).infoWiget.getNodeShopButton();
            Assert.True(Play.Until(() => shopButton.blinking, 5), "the market's shop button does not blink");
            NodeShopForm shop = Map.OpenShop();
            Assert.True(shop.getItemButton(2010644088).blinking, "the wolves' buy button does not blink");
            Play.Click(shop.getItemButton(2010644088));
            Assert.True(Play.Until(() => Play.IsActive(UnitCountForm.TypeName), 5));
            Play.Frames(3);
            // The count form takes the creature item's uid for its unit: its title names the wolves the item holds.
            UnitCountForm count = (UnitCountForm)Manager.Singleton.FindForm(UnitCountForm.TypeName);
            uint wolf = GameCore.getSession().itemsCollection.getItemDefaults(2010644088).itemContents[0].uid;
            Assert.Equal(Common.TextManager.Singleton.ParseAndFormat("UCF_TitleBuy", DataStructs.ArmyUnit.getDescByCreatureId(wolf).name), ((RichTextWidget)count.FindWidget("title")).Text);
            ButtonWidget ok = count.getOkButton();
            Assert.True(ok.blinking, "the count's OK does not blink");
            Play.Click(ok);
            Assert.True(Play.Until(() => GameServer.Player.isDone(hero.quests.Find(q => q.UID == 3)), 5));
            Assert.False(ok.blinking);
            Play.Click(shop.FindWidget("globalCloseBtn"));
            Map.GoTo(2);

            Play.Click(Map.TalkToElder().FindWidget("applyBtn"));
            Assert.True(Play.Until(() => Play.IsActive("LevelUpForm"), 5));
            Assert.Equal(4u, hero.level);
            Assert.Equal(450u + 220 - 600, hero.exp);
            Assert.Equal("Level 4!", ((RichTextWidget)Manager.Singleton.FindForm("LevelUpForm").FindWidget("levelTitle")).Text);
            Assert.Equal(4u, GameCore.getSession().playerData.description.level);
            // The panel's bar, full at level 3, starts again at level 4: 70 of the 1000 that level 4 takes.
            var bar = (AnimatedProgressWidget)panel.FindWidget("experience_bar").FindWidget("showExperienceProgress");
            Assert.True(Play.Until(() => !bar.isAnimated() && System.Math.Abs(bar.Value - 0.07f) < 0.001f, 10), "the bar shows " + bar.Value);
        }
    }

    // The daily reward: a hero last in yesterday, on his second day in a row, gets the third day's gold on his login.
    public class DailyRewardTests : IDisposable
    {
        public void Dispose() { Play.Stop(); }

        [Fact]
        public void TheDaysFirstLoginShowsTheDailyRewardOfTheNextDayInARow()
        {
            Map.LogIn(1, 1, 2);
            Assert.True(Play.Until(() => Play.IsActive("DailyRewardForm"), 5));
            // (moneyBaseValue 10 + moneyBaseCoeff 50 x level 3) x moneyBaseCoeffA of day 3 (2).
            Assert.Equal(1500 + 320, Play.Server.hero.money);
            Form form = Manager.Singleton.FindForm("DailyRewardForm");
            Assert.Equal("Gold: 320", ((RichTextWidget)form.FindWidget("money_reward_text")).Text);
            Assert.True(form.FindWidget("reward_select_3").Visible);
            Assert.Equal(3u, GameCore.getSession().playerData.description.kingRewardLevel);
        }
    }

    static class Map
    {
        // A login with the hero of stubs/Server/hero.xml standing on the node, last in the given days ago, with that many
        // daily rewards in a row, and the hero's items of heroXml (the server reads the file SERVER_HERO names).
        public static void LogIn(uint node, int lastLoginDaysAgo, uint dailyRewards, string heroXml = "")
        {
            var hero = new XmlDocument();
            hero.Load(GameServer.Hero.DefaultPath);
            hero.SelectSingleNode("/folder/uint[@name='node']").InnerText = node.ToString();
            XmlElement map = hero.CreateElement("folder");
            map.SetAttribute("name", "map");
            map.InnerXml = "<int name=\"last_login_days_ago\">" + lastLoginDaysAgo + "</int><uint name=\"daily_reward_level\">" + dailyRewards + "</uint>";
            hero.DocumentElement.AppendChild(map);
            XmlDocumentFragment items = hero.CreateDocumentFragment();
            items.InnerXml = heroXml;
            hero.DocumentElement.AppendChild(items);
            string file = Path.Combine(Path.GetTempPath(), "map_tests_hero.xml");
            hero.Save(file);
            Environment.SetEnvironmentVariable("SERVER_HERO", file);
            try { Play.LogIn(); }
            finally { Environment.SetEnvironmentVariable("SERVER_HERO", null); }
        }

        public static NodeBehaviour Node(uint node)
        {
            return UnityEngine.Object.FindObjectsOfType(typeof(NodeBehaviour)).Cast<NodeBehaviour>().First(n => n.nodeUid == node && !n.intermediate);
        }

        // The pointer on the node's icon.
        public static void PointAt(uint node)
        {
            Vector3 p = Camera.main.WorldToScreenPoint(Node(node).GetComponent<MeshCollider>().bounds.center);
            PlayerLoop.SetMousePosition(p.x, p.y);
            Play.Frames(3);
        }

        // The node's icon clicked as a person does, and the walk's question answered.
        public static void AnswerWalk(uint node, bool yes)
        {
            PointAt(node);
            PlayerLoop.MouseButton(0, true);
            Play.Frames(1);
            PlayerLoop.MouseButton(0, false);
            Assert.True(Play.Until(() => Play.IsActive(InfoMessageForm.TypeName), 5), "no walk question for node " + node);
            Play.Frames(3);
            Play.Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget(yes ? "yesButton" : "noButton"));
        }

        // The walk answered, until the hero stands on the node and the camera that follows him has stopped.
        public static bool Walk(uint node)
        {
            AnswerWalk(node, true);
            Vector3 last = Vector3.zero;
            return Play.Until(() => Location.instance.currentNode != null && Location.instance.currentNode.uid == node && !Location.instance.isMoving, 15)
                && Play.Until(() => { Vector3 p = Camera.main.transform.position; bool still = (p - last).sqrMagnitude < 1e-6f; last = p; return still; }, 10);
        }

        public static void GoTo(uint node)
        {
            if (Location.instance.currentNode.uid != node)
                Assert.True(Walk(node));
        }

        // The shop button of the node the hero stands on.
        public static NodeShopForm OpenShop()
        {
            Play.Click(Node(Location.instance.currentNode.uid).infoWiget.getNodeShopButton());
            Assert.True(Play.Until(() => Play.IsActive(NodeShopForm.TypeName), 5));
            Play.Frames(3);
            return (NodeShopForm)Manager.Singleton.FindForm(NodeShopForm.TypeName);
        }

        // The elder's portrait in the panel's actors row, clicked where he stands.
        public static ActorDialogForm TalkToElder()
        {
            Form panel = Manager.Singleton.FindForm("AdventurePanel");
            Widget row = panel.FindWidget("actors_panel");
            ActorWidget elder = null;
            // His slot slides in after the slots above it (the server's current events first): found where it stands.
            Assert.True(Play.Until(() => (elder = Actors(row).FirstOrDefault(a => a.data.actorUid == 1)) != null && elder.Parent.WorldRect.X == row.WorldRect.X, 5));
            Play.Frames(10);
            Play.Click(elder.actorButton);
            Assert.True(Play.Until(() => Play.IsActive(ActorDialogForm.TypeName), 5));
            Play.Frames(3);
            return (ActorDialogForm)Manager.Singleton.FindForm(ActorDialogForm.TypeName);
        }

        static System.Collections.Generic.IEnumerable<ActorWidget> Actors(Widget widget)
        {
            for (var it = widget.FirstChild; it != null; it = it.Next)
            {
                if (it.Value is ActorWidget && it.Value.Visible)
                    yield return (ActorWidget)it.Value;
                foreach (ActorWidget a in Actors(it.Value))
                    yield return a;
            }
        }
    }
}
