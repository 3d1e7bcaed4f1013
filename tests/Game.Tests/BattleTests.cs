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
    public class BattleTests : System.IDisposable
    {
        // The battle leaves no session or arena behind for the next test.
        public void Dispose()
        {
            typeof(GameCore).GetField("_session", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            foreach (var arena in Object.FindObjectsOfType(typeof(Arena)))
                Object.DestroyImmediate(((Arena)arena).gameObject);
        }

        static readonly ObjectId HeroId = new ObjectId(7), MobId = ObjectId.getObjectIdByMobUid(8);

        // The Arena as the arena level holds it (its Awake loads the grid), and the battle logic as Arena.initArena
        // builds it: new BattleLogic(mode) then initByData. (Start stops at SelectedUnit.init, after loading the battle
        // data: the scene's prefabs such as cellSelectPrefab are GameObjects the engine stand-in can't load, so initArena can't run.)
        static BattleLogic StartBattle(List<DynamicObstacles> obstacles, params StackDescription[] mobArmy)
        {
            // The session the game creates after login (GameCore._onAuth); the battle rules read its BaseCoefficients.
            if (GameCore.getSession() == null)
                typeof(GameCore).GetField("_session", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                    .SetValue(null, new Logic.LogicSession());
            Arena.loadingArenaGrid = "test_arena";
            var arena = new GameObject("Arena").AddComponent<Arena>();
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

        // A move, then a strike and its counterattack as the hit frame resolves them (AbilityUsingProcessor.tryUsing_srv:
        // canCast, InteractionCalc.calcDamage on bl.synchroRandom, then the struck stack's chance roll and its default
        // ability). tryUsing_srv itself plays the hit on the unit models, which the arena can't build here (no prefabs).
        [Fact]
        public void MovedStrikeAndCounterattackFollowTheSeededFormulas()
        {
            var bl = StartBattle(null);
            UnitStackBase footmen = StackOn(bl, 10), wolves = StackOn(bl, 14);
            var strike = (RPG.DamageAbility)footmen.unitBase.defaultAbility;
            var targets = new LinkedList<TargetData>();
            Assert.False(strike.canCast(footmen, wolves, bl, targets, true));
            footmen.moveToCellForLife(bl.arenaBoardBase.getCellById(13));
            targets.Clear();
            Assert.True(strike.canCast(footmen, wolves, bl, targets, true));
            TargetData td = targets.First.Value;
            Assert.Same(wolves, td.stack);

            // Seed 3 draws 45906, 1525, 42844, 59959, 9078 (x -> (25214903917x + 11) & 0xFFFF).
            bl.synchroRandom.setSeed(3);
            var res = new InteractionCalc.Result();
            int delta;
            // Crit roll 45906 % 100 = 6 against chance 0; damage 3 x [2..4]: 6 + 1525 % 7 = 12; battle mod 1 + (15 - 10) x 0.05;
            // resist: UnitBase floors the physical resist at 1%, so x 0.99. Applied rounded: 15.
            InteractionCalc.calcDamage(footmen, wolves, strike, td.distanceToCaster, td.distanceToCastTarget, td.coneAttenuate, res, bl.synchroRandom);
            Assert.Equal(-14.85, res.value, 3);
            wolves.changeHeal(res.value, footmen, strike, out delta);
            Assert.Equal(4, wolves.currCount);   // 40 - 15 = 25 health: 4 wolves, the last with 1
            Assert.Equal(1u, wolves.currHealth);

            // The wolves' counterattack (ability 1003, chance 100): 42844 % 100 = 44 passes; then their strike,
            // 4 x [2..4]: 8 + 9078 % 9 = 14 at battle mod 1 (attack 10 = defence 10), x 0.99: applied rounded, 14.
            Assert.True(wolves.unitBase.counterAttackChecker.canUseCounterattack);
            Assert.True(bl.synchroRandom.checkChance(wolves.unitBase.counterAttackChecker.counterAttack.chanceActivate));
            var counter = (RPG.DamageAbility)wolves.unitBase.defaultAbility;
            InteractionCalc.calcDamage(wolves, footmen, counter, 1, 0, td.coneAttenuate, res, bl.synchroRandom);
            Assert.Equal(-13.86, res.value, 3);
            footmen.changeHeal(res.value, wolves, counter, out delta);
            Assert.Equal(2, footmen.currCount);  // 30 - 14 = 16 health: 2 footmen, the last with 6
            Assert.Equal(6u, footmen.currHealth);
        }

        static int CountCells(BattleLogic bl)
        {
            int n = 0;
            bl.arenaBoardBase.enumCells(c => n++);
            return n;
        }
    }
}
