/*
 * Tests battle building blocks outside the UI: the synchronised random generator, the command
 * queue's order and its holding for asynchronous commands, and ability data read from storage
 * entries and applied to stacks of a server-side arena. The first two classes need no fixture.
 * AbilityRulesTests shares the login fixture because it reads the session's player id and the
 * game's loaded data. Entry turns an XML string into the CStorageFolder that loadAbilityData
 * reads.
 */
using System.Collections.Generic;
using System.Xml;
using Battle;
using Battle1;
using BattleClientProtocol;
using BattleLogic1;
using GameServer;
using RPG;
using SharedTypes;
using Storage;
using Units;
using Xunit;

namespace Game.Tests
{
    public class SynchroRandomTests
    {
        [Fact]
        public void DrawsFollowTheSixteenBitGeneratorFromTheStartSeedAndASeedSetReplaysThem()
        {
            // A fresh generator starts from the same seed on every run, so the eight draws in [0,
            // 9] are fixed and the expected list pins them.
            var rnd = new SynchroRandom();
            var draws = new List<int>();
            for (int i = 0; i < 8; i++)
                draws.Add(rnd.next(0, 9));
            Assert.Equal(new[] { 4, 1, 2, 3, 4, 9, 2, 1 }, draws);
            // The generator's state after exactly eight draws, so the check also fails if one call
            // to next ever advances it by more than one step.
            Assert.Equal(52991UL, rnd.getCurrSeed());
            // A seed set again (the server's, each turn) replays the draws from there.
            rnd.setSeed(4179159);
            // The seed set here gives the same first draw as the fresh generator's first draw (4),
            // so draws replay from a seed the server sends.
            Assert.Equal(4, rnd.next(0, 9));
        }

        [Fact]
        public void ChanceZeroNeverAndHundredAlwaysSucceeds()
        {
            var rnd = new SynchroRandom();
            // Fifty rounds check the bounds over many draws rather than only the first.
            for (int i = 0; i < 50; i++)
            {
                Assert.False(rnd.checkChance(0));
                Assert.True(rnd.checkChance(100));
            }
        }
    }

    public class CommandQueueTests
    {
        private static Command Cmd(List<string> log, string name, bool async)
        {
            // The action logs its data and returns async; a true return keeps the command running
            // until ended() is called.
            return new Command { action = d => { log.Add((string)d); return async; }, data = name };
        }

        [Fact]
        public void QueuedCommandsRunInOrderAndAfterCurrJumpsTheQueue()
        {
            var log = new List<string>();
            var mgr = new CommandManager();
            mgr.add(Cmd(log, "a", false), CmdExecType.InQueue);
            mgr.add(Cmd(log, "b", false), CmdExecType.InQueue);
            // AfterCurr puts c ahead of a and b even though it was added last, giving the order c,
            // a, b.
            mgr.add(Cmd(log, "c", false), CmdExecType.AfterCurr);
            Assert.False(mgr.isNotCmd);
            // Five calls for three commands: calls on an empty queue run nothing, and isNotCmd
            // then turns true.
            for (int i = 0; i < 5; i++)
                mgr.tryExecuteNextCmd();
            Assert.Equal(new[] { "c", "a", "b" }, log);
            Assert.True(mgr.isNotCmd);
        }

        [Fact]
        public void AnAsynchronousCommandHoldsTheQueueUntilEnded()
        {
            var log = new List<string>();
            var mgr = new CommandManager();
            mgr.add(Cmd(log, "anim", true), CmdExecType.InQueue);
            mgr.add(Cmd(log, "next", false), CmdExecType.InQueue);
            mgr.tryExecuteNextCmd();
            // This call runs nothing, because the asynchronous command has not ended.
            mgr.tryExecuteNextCmd();
            Assert.Equal(new[] { "anim" }, log);
            mgr.ended();
            mgr.tryExecuteNextCmd();
            Assert.Equal(new[] { "anim", "next" }, log);
        }

        [Fact]
        public void ForceAndNullCommandsAreNotQueued()
        {
            var log = new List<string>();
            var mgr = new CommandManager();
            // A null command is dropped, and a Force command leaves nothing for tryExecuteNextCmd
            // to run, so the log stays empty and the queue reports no command.
            mgr.add(null, CmdExecType.InQueue);
            mgr.add(Cmd(log, "forced", false), CmdExecType.Force);
            mgr.tryExecuteNextCmd();
            Assert.Empty(log);
            Assert.True(mgr.isNotCmd);
        }
    }

    // Abilities as the game reads them from their data entries (loadAbilityData) and their effects on the stacks of the
    // server's copy of a battle (BattleArena), built from Resources/data after the login (one login for the class).
    public class AbilityRulesTests : IClassFixture<LoggedIn>
    {
        // A data entry as the game's data files write it.
        internal static CStorageFolder Entry(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            var entry = new CStorageFolder();
            // Deserialize returns false on an entry it cannot read; the assert stops the test
            // there instead of passing an empty folder on.
            Assert.True(entry.Deserialize(doc.DocumentElement));
            return entry;
        }

        // A passive whose condition is the target's health at or below 50%: the wolves (8 health each) at full health
        // don't wake it, their top wolf at 3 of 8 does.
        [Fact]
        public void AHealthThresholdPassiveComparesTheTargetsShareOfItsHealth()
        {
            var passive = new PassiveAttackAbility();
            Assert.True(passive.loadAbilityData(Entry("<folder><folder name=\"passiveAttack\"><int name=\"attackHealth\">50</int>"
                + "<int name=\"attackDamage\">25</int></folder></folder>")));
            var hero = new BattleHeroDescription();
            hero.activeArmyDescription.stacks[0] = new StackDescription(ArmyItemsTests.Footman, 10);
            var data = new InitBattleData
            {
                battleId = 1, arenaSceneName = "city", arenaGridName = "test_arena",
                players = { new BattleClientProtocol.Player { objectId = GameCore.getSession().playerId, side = SideType.AGGRESSOR, battleHeroDesc = hero } },
                mobs = { new Mob { objectId = Protocol.ObjectId.getObjectIdByMobUid(8), side = SideType.DEFENDER, army = new List<StackDescription> { new StackDescription(ArmyItemsTests.Wolf, 5) } } },
            };
            data.battleMode = BattleMode.Pve;
            BattleArena arena = BattleArena.create(data);
            UnitStackBase footmen = null, wolves = null;
            // A null filter visits every stack; the mob's single stack is the defender, so the
            // other stack is the hero's footmen.
            arena.bl.stackContainer.enumStacks(null, us => { if (us.startSide == SideType.DEFENDER) wolves = us; else footmen = us; }, false);

            AttackPassiveEffect effect = PassiveEffectBase.createAttack(passive);
            effect.checkActivate(wolves);
            Assert.False(effect.isActivate);
            int delta;
            // Five damage to the top wolf's 8 health leaves 3, which is 37.5%, below the 50%
            // threshold, so the second check activates the effect.
            wolves.changeHeal(-5, footmen, footmen.unitBase.defaultAbility, out delta);
            Assert.Equal(3u, wolves.currHealth);
            effect.checkActivate(wolves);
            Assert.True(effect.isActivate);
            arena.dispose();
        }

        // A spell's damage entry with a PvP coefficient of 0.8 (the Lightning spell of the game's table) keeps it.
        [Fact]
        public void ASpellKeepsThePvpAttenuationItsDataGives()
        {
            var lightning = (DamageAbility)AbilityBase.listAllAbilities[2001].getCopy();
            // The Lightning entry must already count as a spell, or the PvP attenuation would say
            // nothing about spells.
            Assert.True(lightning.isSpell);
            Assert.True(lightning.loadAbilityData(Entry("<folder><folder name=\"damage\"><float name=\"damageValue\">6</float>"
                + "<float name=\"damageDelta\">2</float><float name=\"attenuateSpellForPvp\">0.8</float></folder></folder>")));
            Assert.Equal(0.8f, lightning.attenuateSpellForPvp);
        }
    }
}
