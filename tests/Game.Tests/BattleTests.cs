using System;
using System.Collections.Generic;
using System.Linq;
using Battle1;
using BattleClientProtocol;
using BattleLogic1;
using GameServer;
using Gui;
using Protocol;
using SharedTypes;
using Units;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Battles as the player fights them, after the login (one login for the class): from the map (the army's node button,
    // the travel, the army's form and its start; the hero's walk to the subnode asks the server for the battle), on the
    // arena the game loads (the player's level table and the creatures bundle), by taps on the cells and the buttons the
    // attack widget offers over them, the hot scroll panel and the arena's own buttons; the server stand-in answers with
    // its own copy of the battle (the shared rules) and plays the other side. Data: Resources/data (the forest's wolves,
    // template 1 on node 4, the crypt's guards, template 2 on node 5, whose battle asks for two friends, the grid test_arena,
    // the hired friend's item 3901 in base_coefficients' featureItems and stubs/Server/shop.xml; the forest's medal of valor),
    // stubs/Server/hero.xml (ten footmen, the Lightning scroll on the hot spells panel) and battle.xml (the rivals of the PvP pool).
    // The rules tests build the server's copy of a battle (BattleArena) from the same data the client gets.
    public class BattleTests : IClassFixture<LoggedIn>
    {
        static Logic.LogicSession Session { get { return GameCore.getSession(); } }
        static Arena A { get { return Session.arena; } }
        static Widget AttackWidget { get { return Manager.Singleton.FindForm("ArenaForm").FindWidget("attack_widget"); } }

        internal static bool HeroTurn()
        {
            Arena a = A;
            return a != null && a.bl != null && a.bl.started && a.commandManager.isNotCmd && !AnimationPlayer.isPlayedAnims()
                && a.selectedUnit.stack != null && a.selectedUnit.canInteraction;
        }

        // A finger's tap on the cell, as the device reports it: the touch and the mouse button go down together, then up.
        static void Tap(int cellId)
        {
            Vector3 p = Camera.main.WorldToScreenPoint(A.bl.arenaBoardBase.getCellById(cellId).cellClient.transform.position);
            Input.QueueTouch(TouchPhase.Began, p.x, p.y);
            PlayerLoop.MouseButton(0, true);
            Play.Frames(1);
            Input.QueueTouch(TouchPhase.Ended, p.x, p.y);
            PlayerLoop.MouseButton(0, false);
            Play.Frames(4);
        }

        // The attack widget's buttons of the names that show over the tapped cell (taps again while none does).
        static Widget Offered(int cellId, params string[] names)
        {
            for (int i = 0; i < 3; i++)
            {
                Widget shown = names.Select(n => AttackWidget.FindWidget(n)).FirstOrDefault(w => AttackWidget.Visible && w.Visible);
                if (shown != null)
                    return shown;
                Tap(cellId);
            }
            return null;
        }

        static List<UnitStackBase> Enemies(UnitStackBase me)
        {
            var list = new List<UnitStackBase>();
            A.bl.stackContainer.enumStacks(us => !us.isDead && us.realSide != me.realSide, list.Add, false);
            return list;
        }

        static uint Distance(CellBase a, CellBase b)
        {
            uint d;
            A.bl.arenaBoardBase.getDistanceBetweenCell(a, b, out d);
            return d;
        }

        [Fact]
        public void TheArmysFormKeepsOneEnemyPanelWhenTheArmiesChange()
        {
            OpenArmy(4, false);
            Session.raiseArmiesChangedEvent();
            Play.Frames(2);
            Assert.Single(Manager.Singleton.FindForm("ArmyInfoForm").FindWidget("wgtEnemyArmyInfo").FindWidgets<ArmyEnemyInfoWidget>());
            ArmyInfoForm.close();
        }

        // From wherever the hero stands on the map: the walk to the army's node (the map's node click and its question), the
        // army's button on its subnode, the army's form and its start (the hero walks to the subnode, then the battle begins).
        static void StartFromMap(uint node, bool dungeon)
        {
            Start(OpenArmy(node, dungeon));
        }

        // The army's form opened from its button on the node's subnode; its start button.
        static Widget OpenArmy(uint node, bool dungeon)
        {
            Map.GoTo(node);
            ArmyNodeWidget army = null;
            Assert.True(Play.Until(() => (army = (ArmyNodeWidget)Manager.Singleton.FindForm("AdventurePanel").FindWidget(w =>
                w is ArmyNodeWidget && ((ArmyNodeWidget)w).data.armyDesc.nodeId == node
                && (((ArmyNodeWidget)w).data.armyType == ArmyNodeWidget.ArmyData.ArmyType.Dungeon) == dungeon)) != null));
            Play.Click(army.getArmyButton());
            Assert.True(Play.IsActive("ArmyInfoForm"));
            Widget start = Manager.Singleton.FindForm("ArmyInfoForm").FindWidget("btnStartBattle");
            Assert.True(Play.Until(() => start.Visible && start.Enabled, 5));
            Play.Frames(3);
            CloseInvitation();
            return start;
        }

        // The game's invitation to bring friends (InviteFriendForm, offered on the army form's first opening in every few
        // sessions), closed when it has come over the army's form.
        static void CloseInvitation()
        {
            if (Play.IsActive("InviteFriendForm"))
                Play.Click(Manager.Singleton.FindForm("InviteFriendForm").FindWidget("globalCloseBtn"));
        }

        static void Start(Widget start)
        {
            // The start, clicked again while the army's form stays open.
            for (int i = 0; i < 3 && Play.IsActive("ArmyInfoForm"); i++)
            {
                Play.Frames(3);
                CloseInvitation();
                Play.Click(start);
                Play.Until(() => Location.isPlayerFakeMoving() || !Play.IsActive("ArmyInfoForm"), 2);
            }
            Assert.True(Location.isPlayerFakeMoving(), "the start did not send the hero to the army's subnode");
            Assert.True(Play.Until(HeroTurn, 30), "the battle did not come to the hero's turn");
        }

        // The hero's turns until the battle ends: the hot spell once on the nearest enemy, then the strongest thing a tap
        // offers: an attack from the side the widget offers, else a step towards the nearest enemy.
        internal static int Fight(bool spell)
        {
            int actions = 0;
            while (Play.Until(() => HeroTurn() || Play.IsActive("BattleResultForm"), 30) && !Play.IsActive("BattleResultForm"))
            {
                UnitStackBase me = A.selectedUnit.stack.unitStackBase;
                UnitStackBase enemy = Enemies(me).OrderBy(e => Distance(me.cell, e.cell)).First();
                if (spell)
                {
                    Play.Click(Manager.Singleton.FindForm("ArenaForm").FindWidget("hotScrollPanel1").FindWidget("quickScroll0"));
                    Assert.True(A.abilityProcessor.isActivateSpeel);
                    Play.Click(Offered(enemy.cell.id, "attack0"));
                    spell = false;
                }
                else
                {
                    Widget attack = Offered(enemy.cell.id, "attack1", "attack2", "attack3", "attack4", "attack5", "attack6");
                    if (attack != null)
                        Play.Click(attack);
                    else
                    {
                        CellBase step = me.cell.neighbors.Where(c => c != null && !c.isBusy && c.isPassabilityAll).OrderBy(c => Distance(c, enemy.cell)).First();
                        Play.Click(Offered(step.id, "move"));
                    }
                }
                actions++;
                Assert.True(Play.Until(() => !HeroTurn() || Play.IsActive("BattleResultForm"), 10), "the action was not taken");
            }
            return actions;
        }

        static string Text(Form form, string name)
        {
            return ((RichTextWidget)form.FindWidget(name)).Text;
        }

        // A button of a form that has just opened, clicked once the form has taken its place.
        static void Press(string form, string button)
        {
            Assert.True(Play.Until(() => Play.IsActive(form), 20), form + " did not open");
            Play.Frames(3);
            Play.Click(Manager.Singleton.FindForm(form).FindWidget(button));
        }

        // The result form closed: the hero is back on the map.
        static void BackToMap()
        {
            Press("BattleResultForm", "BR_closeBtn");
            Assert.True(Play.Until(() => Play.IsActive("AdventurePanel") && Session.sceneState == Logic.SceneState.Normal, 30));
        }

        [Fact]
        public void ABattleOnTheForestsArmyIsWonWithMovesAttacksAndAHotSpellAndItsRewardsReachTheHero()
        {
            HeroDescription before = Session.playerData.description;
            long money = before.money;
            uint exp = before.Exp, footmen = before.activeArmyDescription.stacks[0].count;
            ulong scrolls = before.spellbook.findScroll(3201).count;

            StartFromMap(4, false);
            Assert.Equal(BattleMode.Pve, A.bl.battleMode);

            // A finger held on the wolves' cell (the cell's TouchManager counts the long press) opens their tooltip: the
            // unit panel with their one shown ability, its hint named from their data (the strike; the counterattack that
            // always answers stays out). The pointer moved off the board closes it.
            UnitStackBase wolves = Enemies(A.selectedUnit.stack.unitStackBase)[0];
            Vector3 p = Camera.main.WorldToScreenPoint(wolves.cell.cellClient.transform.position);
            Input.QueueTouch(TouchPhase.Began, p.x, p.y);
            Assert.True(Play.Until(() => Play.IsActive("UnitInfoTooltipForm"), 3), "the long press opened no unit tooltip");
            Input.QueueTouch(TouchPhase.Ended, p.x, p.y);
            Play.Frames(3);
            Widget info = Manager.Singleton.FindForm("UnitInfoTooltipForm").FindWidget("unitInfo");
            HintAreaWidget strike = info.FindWidget("abilities_panel").FindWidgets<HintAreaWidget>(w => true).Single();
            Assert.Empty(info.FindWidget("features_panel").FindWidgets<HintAreaWidget>(w => true));
            string name = null;
            bool found = false;
            strike.ToolTip.Context("ability_name", ref name, ref found);
            Assert.Equal("Strike", name);
            PlayerLoop.SetMousePosition(5, 5);
            Assert.True(Play.Until(() => !Play.IsActive("UnitInfoTooltipForm"), 2), "the unit tooltip stayed open");
            Assert.True(Fight(true) >= 3);

            Form result = Manager.Singleton.FindForm("BattleResultForm");
            // The client's own copy of the battle ends it: no enemy stands.
            Assert.True(A.bl.needFinish);
            int standing = 0;
            A.bl.stackContainer.enumStacks(us => !us.isDead && us.startSide == SideType.DEFENDER, us => standing++, false);
            Assert.Equal(0, standing);
            BattleResult r = Play.Server.lobby.players.First().lastBattle;
            Assert.True(r.addExp > 0 && r.goldReward.getSumm() > 0);
            Assert.Equal("Victory!", Text(result, "BR_status"));
            Assert.Equal("Experience +" + r.addExp, Text(result, "exp_text"));
            Assert.StartsWith("Gold +" + r.goldReward.baseGold, Text(result, "gold_text"));
            BackToMap();

            // The forest's medal of valor (its node data: one win) comes with its gold; of the units its form offers, the
            // wolves picked join the army.
            Logic.NodeValorMedalInfo medal = Location.instance.getNodeDesc(4).valorMedalInfo;
            Assert.True(Play.Until(() => Play.IsActive("ValorMedalFormSmall"), 10), "the medal of valor's form did not open");
            Play.Frames(3);
            Form valor = Manager.Singleton.FindForm("ValorMedalFormSmall");
            Assert.Contains(medal.moneyRewardForValorMedal.ToString(), Text(valor, "addInfo"));
            Assert.False(valor.FindWidget("closeBtn").Enabled);
            Play.Click(valor.FindWidgets<ValorMedalRewardWidget>(w => w.index == 1).Single().FindWidget("rewardBtn"));
            Play.Click(valor.FindWidget("closeBtn"));
            Assert.True(Play.Until(() => Session.playerData.description.activeArmyDescription.stacks.Exists(s => s.creature_id == ArmyItemsTests.Wolf && s.count == 2), 5),
                "the wolves of the medal did not join the army");
            Assert.True(Session.playerData.isValorNode(Location.instance.uid, 4));
            money += medal.moneyRewardForValorMedal;

            HeroDescription after = Session.playerData.description;
            Assert.Equal(money + r.goldReward.getSumm(), after.money);
            Assert.Equal(exp + (uint)r.addExp, after.Exp);
            Assert.Equal(scrolls - 1, after.spellbook.findScroll(3201).count);
            uint lost = r.armiesState.First(s => s.ownerId == Session.playerId).creatures.Aggregate(0u, (n, c) => n + c.lostCount);
            Assert.Equal(footmen - lost, after.activeArmyDescription.stacks[0].count);
            // The beaten army rests for its cooldown.
            Assert.True(Play.Until(() => DateTime.FromBinary(Session.playerData.activeArmies.Find(a => a.nodeId == 4).cooldownTime) > DateTime.UtcNow, 5));
        }

        [Fact]
        public void TheCryptsFriendsAreHiredThenAMoveOutOfReachIsRefusedAndItsBattleEndsByEscape()
        {
            HeroDescription before = Session.playerData.description;
            long money = before.money, crystals = before.crystal;
            uint exp = before.Exp;

            // The crypt's battle asks for two friends: its start opens the crew's form, where the hero hires both in the
            // item mall (the hidden lot of the BuyDungeonFriend item, 3 crystals each, and the purchase's confirmation); then the
            // start goes.
            Widget start = OpenArmy(5, true);
            Play.Click(start);
            Press("DungeonFriendsForm", "buyBtn");
            Press("InfoMessageForm", "yesButton");
            Assert.True(Play.Until(() => Session.playerData.dungeonManager.getDungeonInfo(5, 2).canStartBattle(), 10), "the friends were not hired");
            Assert.True(Play.Until(() => Session.playerData.description.crystal == crystals - 6, 5), "the friends' crystals were not spent");
            Play.Click(Manager.Singleton.FindForm("DungeonFriendsForm").FindWidget("globalCloseBtn"));
            Start(start);

            // A cell beyond the stack's move range: the path finder finds no way to it, the widget offers no move, and
            // the stack stays where it is.
            UnitStackBase me = A.selectedUnit.stack.unitStackBase;
            CellBase far = null;
            A.bl.arenaBoardBase.enumCells(c => { if (far == null && !c.isBusy && c.isPassabilityAll && Distance(me.cell, c) > me.unitBase.distance) far = c; });
            Assert.Null(Offered(far.id, "move", "attack0", "attack1", "attack2", "attack3", "attack4", "attack5", "attack6"));
            Play.Frames(10);
            Assert.True(HeroTurn());
            Assert.NotEqual(far.id, me.cell.id);

            // The arena's run button and its confirmation end the battle as the hero's escape.
            Play.Click(Manager.Singleton.FindForm("ArenaForm").FindWidget("run"));
            Press("InfoMessageForm", "yesButton");
            Assert.True(Play.Until(() => Play.IsActive("BattleResultForm"), 20));
            Assert.Equal("You fled the battle", Text(Manager.Singleton.FindForm("BattleResultForm"), "BR_status"));
            BackToMap();
            Assert.Equal(money, Session.playerData.description.money);
            Assert.Equal(exp, Session.playerData.description.Exp);
        }

        [Fact]
        public void ARatedMatchFromTheArmySelectorPairsTheHeroWithAnAsynchronousRival()
        {
            HeroDescription before = Session.playerData.description;
            long stamina = before.stamina;
            double rating = before.pvpHeroInfo.eloRating;
            uint wins = before.pvpHeroInfo.winsRPvp;
            Play.Click(Manager.Singleton.FindForm("AdventurePanel").FindWidget("duelBtn"));
            Press("ArmySelectorForm", "startBtn");
            Assert.True(Play.Until(() => Play.IsActive("SeekingRatedMatchForm")));
            Assert.True(Play.Until(HeroTurn, 30), "the rated battle did not come to the hero's turn");

            // The rival's copy stands on the other side: a player's id with the fake player flag, played by the server.
            Assert.Equal(BattleMode.AsyncPvp, A.bl.battleMode);
            UnitStackBase me = A.selectedUnit.stack.unitStackBase;
            Assert.All(Enemies(me), e => Assert.True(e.owner.isFakePlayer));
            Assert.Equal("Halvard", A.bl.armyOwnerContainer.getArmyOwnerById(Enemies(me)[0].owner).getName());
            Fight(false);
            BattleResult r = Play.Server.lobby.players.First().lastBattle;
            Assert.Equal(BattleMode.AsyncPvp, r.battleMode);
            // The win moves the rating by the Elo rule: 1100 against Halvard's 1050, the silver legion's K of 24 (battle.xml).
            Assert.Equal(BattleEndType.WinHero, r.battleEndType);
            Assert.Equal(10, r.deltaEloRating);
            Assert.Equal((uint)rating + 10, r.newEloRating);
            BackToMap();

            // The rated battle took its stamina once and counts as the hero's rated win.
            HeroDescription after = Session.playerData.description;
            Assert.Equal(stamina - Session.baseCoefficients.staminaPerRatedPvPBattle, after.stamina);
            Assert.Equal(wins + 1, after.pvpHeroInfo.winsRPvp);
            Assert.Equal(r.newEloRating, after.pvpHeroInfo.iEloRating);
        }

        // ---- the rules, on the server's copy of a battle built from the data the client gets ----

        static readonly ObjectId MobId = ObjectId.getObjectIdByMobUid(8);

        static BattleArena Rules(List<DynamicObstacles> obstacles, params StackDescription[] mobArmy)
        {
            var hero = new BattleHeroDescription();
            hero.activeArmyDescription.stacks[0] = new StackDescription(101, 10);
            hero.activeArmyDescription.stacks[2] = new StackDescription(101, 3);
            var data = new InitBattleData
            {
                battleId = 1, arenaSceneName = "city", arenaGridName = "test_arena", obstacles = obstacles,
                players = { new BattleClientProtocol.Player { objectId = Session.playerId, side = SideType.AGGRESSOR, battleHeroDesc = hero } },
                mobs = { new Mob { objectId = MobId, side = SideType.DEFENDER, army = mobArmy.Length > 0 ? new List<StackDescription>(mobArmy) : new List<StackDescription> { new StackDescription(ArmyItemsTests.Wolf, 5) } } },
            };
            data.battleMode = BattleMode.Pve;
            return BattleArena.create(data);
        }

        static UnitStackBase StackOn(BattleArena arena, int cellId)
        {
            return arena.bl.stackContainer.getStackById(arena.bl.arenaBoardBase.getCellById(cellId).stackId);
        }

        [Fact]
        public void InitByDataBuildsTheBoardAndPlacesStacksAndObstacles()
        {
            BattleArena arena = Rules(new List<DynamicObstacles> { new DynamicObstacles { cellId = 7, neghborCellId = 8 } });
            BattleLogic bl = arena.bl;
            int cells = 0;
            bl.arenaBoardBase.enumCells(c => cells++);
            Assert.Equal(15, cells);
            // Player slots 0 and 2 take hero spawn cells 0 and 10; mob slot 0 is remapped to spawn index 2 (cell 14).
            Assert.Equal(10, StackOn(arena, 0).currCount);
            Assert.Equal(3, StackOn(arena, 10).currCount);
            Assert.Null(StackOn(arena, 5));
            UnitStackBase wolf = StackOn(arena, 14);
            Assert.Equal(5, wolf.currCount);
            Assert.Equal(SideType.DEFENDER, wolf.startSide);
            Assert.Equal(8u, wolf.currHealth);
            Assert.Equal(Neighbors.LEFT, wolf.direction);
            Assert.Equal(Passability.PASS_FOR_NOBODY, bl.arenaBoardBase.getCellById(7).passability);
            Assert.Equal(Passability.PASS_FOR_NOBODY, bl.arenaBoardBase.getCellById(8).passability);
            Assert.True(bl.arenaBoardBase.getCellById(6).isPassabilityAll);
            arena.dispose();
        }

        [Fact]
        public void RoundOrderFollowsInitiativeAndAlternatesSidesOnTies()
        {
            // Hero: footmen (initiative 20) on cells 0 and 10; mob: wolves (30) on cell 14 and footmen (20) on cell 9.
            BattleArena arena = Rules(null, new StackDescription(ArmyItemsTests.Wolf, 5), new StackDescription(101, 4));
            BattleLogic bl = arena.bl;
            uint a = StackOn(arena, 0).id, b = StackOn(arena, 10).id, wolf = StackOn(arena, 14).id, m = StackOn(arena, 9).id;

            arena.start();
            Assert.Equal(1, bl.roundSystem.number);
            var order = new List<uint> { arena.mover.id };
            while (bl.roundSystem.nextStep(true))
                order.Add(arena.mover.id);
            // The fastest goes first; at equal initiative the sides take turns.
            Assert.Equal(new[] { wolf, a, m, b }, order);
            Assert.Equal(2u, bl.roundSystem.playerTurnNum);

            Assert.True(bl.roundSystem.startNewRound(bl));
            Assert.Equal(2, bl.roundSystem.number);
            Assert.Equal(wolf, arena.mover.id);
            arena.dispose();
        }

        [Fact]
        public void BattleEndsWhenOneSideHasNoLivingStacks()
        {
            BattleArena arena = Rules(null);
            UnitStackBase bigFootmen = StackOn(arena, 0), wolves = StackOn(arena, 14), footmen = StackOn(arena, 10);
            int delta;

            // One of the hero's two stacks dies: the hero still has a living stack.
            bigFootmen.changeHeal(-1000, wolves, wolves.unitBase.defaultAbility, out delta);
            Assert.True(bigFootmen.isDead);
            Assert.False(arena.bl.needFinish);

            // The mob's only stack dies: the mob side has none left, the hero wins (the game's end check names him), and
            // the death itself marks the end.
            wolves.changeHeal(-1000, footmen, footmen.unitBase.defaultAbility, out delta);
            Assert.True(arena.bl.needFinish);
            ObjectId winner;
            bool byPawn;
            Assert.True(new PawnBattleEndChecker(arena.bl).isBattleNeedFinish(footmen, wolves, out winner, out byPawn));
            Assert.Equal(Session.playerId, winner);
            arena.dispose();
        }

        // The wolves walk up (round 1: 14 -> 13; round 2: 13 -> 12) while the footmen step 10 -> 11; the footmen's strike
        // from 11 then goes through AbilityUsingProcessor.tryUsing_srv, which queues the wolves' counterattack, resolved
        // after it.
        [Fact]
        public void MovedAttackAndCounterattackAreResolvedByTheProcessorOnTheSynchronisedRandom()
        {
            BattleArena arena = Rules(null);
            UnitStackBase footmen = StackOn(arena, 10), wolves = StackOn(arena, 14);
            arena.start();
            Assert.Same(wolves, arena.mover);
            Assert.True(arena.move(new ActionMove { unitId = wolves.id, path = new List<int> { 13 } }));
            arena.endAction();
            Assert.Same(StackOn(arena, 0), arena.mover);
            arena.skipTurn();
            Assert.Same(footmen, arena.mover);
            Assert.True(arena.move(new ActionMove { unitId = footmen.id, path = new List<int> { 11 } }));
            arena.endAction();
            Assert.Same(wolves, arena.mover);
            Assert.True(arena.move(new ActionMove { unitId = wolves.id, path = new List<int> { 12 } }));
            arena.endAction();
            arena.skipTurn();
            Assert.Same(footmen, arena.mover);
            Assert.True(arena.movedAttack(new ActionMovedAttack(wolves.id, footmen.id, 1001, new List<int>(), false)));

            // The random as the battle starts it (4179159) draws 63894, 2281, 8512, 43083, 2554 (x -> (25214903917x + 11) & 0xFFFF).
            // The strike: crit roll 94 against chance 0; 3 x [2..4]: 6 + 2281 % 7 = 12; battle mod 1 + (15 - 10) x 0.05; resist
            // floored at 1%: 14.85, applied as 15 of the wolves' 40 health: 4 wolves, the last with 1.
            Assert.Equal(4, wolves.currCount);
            Assert.Equal(1u, wolves.currHealth);
            // The counterattack (ability 1003, chance 100: 12 passes), the wolves' strike: 4 x [2..4]: 8 + 2554 % 9 = 15 at
            // battle mod 1, x 0.99, applied as 15 of 30: 2 footmen, the last with 5; it is spent for the round.
            Assert.Equal(2, footmen.currCount);
            Assert.Equal(5u, footmen.currHealth);
            Assert.False(wolves.unitBase.counterAttackChecker.canUseCounterattack);
            arena.dispose();
        }
    }
}
