using System.Collections.Generic;
using Battle1;
using BattleClientProtocol;
using BattleLogic1;
using Protocol;
using SharedTypes;
using Units;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Battle data ships under Resources/data: the grid test_arena (5x3 hexes; heroes spawn in column 0, enemies in
    // column 4), the army units 101 Footman and 102 Wolf, the abilities 1001 (moved melee strike), 1002 (DefaultDefence), 1003 (wolf counterattack).
    // The tests share one login (the session's BaseCoefficients give the battle rules; the last test plays a battle in it).
    public class BattleTests : System.IDisposable, IClassFixture<LoggedIn>
    {
        // The battle leaves no arena behind for the next test.
        public void Dispose()
        {
            Gui.Manager.Singleton.DeactivateAllForms();
            foreach (var arena in Object.FindObjectsOfType(typeof(Arena)))
                Object.DestroyImmediate(((Arena)arena).gameObject);
            Object.DestroyImmediate(GameObject.Find(CameraFreeMove.MainCameraName));
        }

        static readonly ObjectId MobId = ObjectId.getObjectIdByMobUid(8);

        static ObjectId HeroId
        {
            get { return GameCore.getSession().playerId; }
        }

        // The arena level as the player builds it (the Arena's Awake loads the grid), and the battle logic as
        // Arena.initArena builds it: new BattleLogic(mode) then initByData.
        static BattleLogic StartBattle(List<DynamicObstacles> obstacles, params StackDescription[] mobArmy)
        {
            Arena.loadingArenaGrid = "test_arena";
            Levels.Build("city");
            var arena = (Arena)Object.FindObjectOfType(typeof(Arena));
            Assert.True(arena.loader.isOk);
            PlayerLoop.Step(1f / 30f);   // Arena.Start loads the army units, abilities and runes

            var hero = new BattleHeroDescription();
            hero.activeArmyDescription.stacks[0] = new StackDescription(101, 10);
            hero.activeArmyDescription.stacks[2] = new StackDescription(101, 3);
            var data = new InitBattleData
            {
                battleId = 1, arenaGridName = "test_arena", obstacles = obstacles,
                players = { new BattleClientProtocol.Player { objectId = HeroId, side = SideType.AGGRESSOR, battleHeroDesc = hero } },
                mobs = { new Mob { objectId = MobId, side = SideType.DEFENDER, army = mobArmy.Length > 0 ? new List<StackDescription>(mobArmy) : new List<StackDescription> { new StackDescription(102, 5) } } },
            };
            data.battleMode = BattleMode.Pve;
            var bl = new BattleLogic(data.battleMode);
            Assert.True(bl.initByData(data, arena));
            return bl;
        }

        static UnitStackBase StackOn(BattleLogic bl, int cellId)
        {
            return bl.stackContainer.getStackById(bl.arenaBoardBase.getCellById(cellId).stackId);
        }

        [Fact]
        public void InitByDataBuildsTheBoardAndPlacesStacksAndObstacles()
        {
            var bl = StartBattle(new List<DynamicObstacles> { new DynamicObstacles { cellId = 7, neghborCellId = 8 } });

            Assert.Equal(15, CountCells(bl));
            // Player slots 0 and 2 take hero spawn cells 0 and 10; mob slot 0 is remapped to spawn index 2 (cell 14).
            Assert.Equal(10, StackOn(bl, 0).currCount);
            Assert.Equal(3, StackOn(bl, 10).currCount);
            Assert.Null(StackOn(bl, 5));
            UnitStackBase wolf = StackOn(bl, 14);
            Assert.Equal(5, wolf.currCount);
            Assert.Equal(SideType.DEFENDER, wolf.startSide);
            Assert.Equal(8u, wolf.currHealth);
            Assert.Equal(Neighbors.LEFT, wolf.direction);
            Assert.Equal(Passability.PASS_FOR_NOBODY, bl.arenaBoardBase.getCellById(7).passability);
            Assert.Equal(Passability.PASS_FOR_NOBODY, bl.arenaBoardBase.getCellById(8).passability);
            Assert.True(bl.arenaBoardBase.getCellById(6).isPassabilityAll);
        }

        [Fact]
        public void RoundOrderFollowsInitiativeAndAlternatesSidesOnTies()
        {
            // Hero: footmen (initiative 20) on cells 0 and 10; mob: wolves (30) on cell 14 and footmen (20) on cell 9.
            var bl = StartBattle(null, new StackDescription(102, 5), new StackDescription(101, 4));
            uint a = StackOn(bl, 0).id, b = StackOn(bl, 10).id, wolf = StackOn(bl, 14).id, m = StackOn(bl, 9).id;

            Assert.True(bl.roundSystem.startNewRound(bl));
            Assert.Equal(1, bl.roundSystem.number);
            var order = new List<uint> { bl.roundSystem.currMover.stack.id };
            while (bl.roundSystem.nextStep(true))
                order.Add(bl.roundSystem.currMover.stack.id);
            // The fastest goes first; at equal initiative the sides take turns.
            Assert.Equal(new[] { wolf, a, m, b }, order);
            Assert.Equal(2u, bl.roundSystem.playerTurnNum);

            Assert.True(bl.roundSystem.startNewRound(bl));
            Assert.Equal(2, bl.roundSystem.number);
            Assert.Equal(wolf, bl.roundSystem.currMover.stack.id);
        }

        [Fact]
        public void BattleEndsWhenOneSideHasNoLivingStacks()
        {
            var bl = StartBattle(null);
            UnitStackBase bigFootmen = StackOn(bl, 0), wolves = StackOn(bl, 14);
            var checker = new PawnBattleEndChecker(bl);
            ObjectId winner;
            bool byPawn;
            int delta;

            Assert.False(checker.isBattleNeedFinish(null, null, out winner, out byPawn));
            // One of the hero's two stacks dies: the hero still has a living stack.
            bigFootmen.changeHeal(-1000, wolves, wolves.unitBase.defaultAbility, out delta);
            Assert.True(bigFootmen.isDead);
            Assert.False(bl.needFinish);
            Assert.False(checker.isBattleNeedFinish(wolves, bigFootmen, out winner, out byPawn));

            // The mob's only stack dies: the mob side has none left, the hero wins, and the death itself marks the end.
            wolves.changeHeal(-1000, StackOn(bl, 10), StackOn(bl, 10).unitBase.defaultAbility, out delta);
            Assert.True(bl.needFinish);
            Assert.True(checker.isBattleNeedFinish(StackOn(bl, 10), wolves, out winner, out byPawn));
            Assert.Equal(HeroId, winner);
            Assert.False(byPawn);
        }

        // A battle as the game runs it, after the login: the server's initBattle reaches BattleClient (called here as the
        // server would), LoadSceneTask loads the arena level once its bundles are in (served by the web part; the player's
        // Levels builds the level and fills the creatures bundle with unit models), InitArenaTask runs Arena.initArena (cells
        // from the level's prefabs, unit models from the creatures bundle). The server's moved attack then goes through the
        // command queue: the footmen walk 10 -> 13, the hit moment of "attack" calls AbilityUsingProcessor.tryUsing_srv,
        // which queues the wolves' counterattack, resolved at its own hit moment.
        [Fact]
        public void MovedAttackAndCounterattackAreResolvedByTheProcessorOnTheSynchronisedRandom()
        {
            Logic.LogicSession session = GameCore.getSession();
            var hero = new BattleHeroDescription();
            hero.activeArmyDescription.stacks[2] = new StackDescription(101, 3);
            var data = new InitBattleData
            {
                battleId = 1, arenaSceneName = "city", arenaGridName = "test_arena",
                players = { new BattleClientProtocol.Player { objectId = HeroId, side = SideType.AGGRESSOR, battleHeroDesc = hero } },
                mobs = { new Mob { objectId = MobId, side = SideType.DEFENDER, army = new List<StackDescription> { new StackDescription(102, 5) } } },
            };
            data.battleMode = BattleMode.Pve;
            GameCore.getNetworkClient().battleClient.initBattle(data, false);
            Assert.True(Play.Until(() => session.arena != null && session.arena.bl != null));
            Play.Frames(1);
            BattleLogic bl = session.arena.bl;
            UnitStackBase footmen = StackOn(bl, 10), wolves = StackOn(bl, 14);
            Assert.Same(bl.arenaBoardBase.getCellById(10).cellClient, footmen.unitModel.cell);

            // The server's turn order: the wolves (initiative 30) first, then the footmen.
            Assert.True(bl.roundSystem.startNewRound(bl));
            Assert.True(bl.roundSystem.nextStep(true));
            Assert.Same(footmen, bl.roundSystem.currMover.stack);
            GameCore.getNetworkClient().battleClient.actionMovedAttack(new ActionMovedAttack(wolves.id, footmen.id, 1001, new List<int> { 10, 11, 12, 13 }, true));
            Assert.True(Play.Until(() => session.arena.commandManager.isNotCmd && !AnimationPlayer.isPlayedAnims()));

            // The random as the battle starts it (4179159) draws 63894, 2281, 8512, 43083, 2554 (x -> (25214903917x + 11) & 0xFFFF).
            // The strike: crit roll 94 against chance 0; 3 x [2..4]: 6 + 2281 % 7 = 12; battle mod 1 + (15 - 10) x 0.05; resist
            // floored at 1%: 14.85, applied as 15 of the wolves' 40 health: 4 wolves, the last with 1.
            Assert.Equal(13, footmen.cell.id);
            Assert.Equal(4, wolves.currCount);
            Assert.Equal(1u, wolves.currHealth);
            // The counterattack (ability 1003, chance 100: 12 passes), the wolves' strike: 4 x [2..4]: 8 + 2554 % 9 = 15 at
            // battle mod 1, x 0.99, applied as 15 of 30: 2 footmen, the last with 5; it is spent for the round.
            Assert.Equal(2, footmen.currCount);
            Assert.Equal(5u, footmen.currHealth);
            Assert.False(wolves.unitBase.counterAttackChecker.canUseCounterattack);
        }

        static int CountCells(BattleLogic bl)
        {
            int n = 0;
            bl.arenaBoardBase.enumCells(c => n++);
            return n;
        }
    }
}
