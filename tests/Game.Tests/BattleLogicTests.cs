using System.Collections.Generic;
using Battle;
using BattleLogic1;
using Xunit;

namespace Game.Tests
{
    public class SynchroRandomTests
    {
        [Fact]
        public void DrawsFollowTheSixteenBitGeneratorFromTheStartSeedAndASeedSetReplaysThem()
        {
            // The start seed fixes these draws, so any change to the generator or to how next maps
            // into its range changes the expected list.
            var rnd = new SynchroRandom();
            var draws = new List<int>();
            for (int i = 0; i < 8; i++)
                draws.Add(rnd.next(0, 9));
            // A 9 appears, so next(0, 9) can return its upper bound.
            Assert.Equal(new[] { 4, 1, 2, 3, 4, 9, 2, 1 }, draws);
            Assert.Equal(52991UL, rnd.getCurrSeed());
            // A seed set again (the server's, each turn) replays the draws from there.
            rnd.setSeed(4179159);
            Assert.Equal(4, rnd.next(0, 9));
        }

        [Fact]
        public void ChanceZeroNeverAndHundredAlwaysSucceeds()
        {
            var rnd = new SynchroRandom();
            // Fifty rounds, because one lucky draw could pass; 0 and 100 must hold for every draw.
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
            // The action's result marks the command as asynchronous: true holds the queue until
            // ended() is called.
            return new Command { action = d => { log.Add((string)d); return async; }, data = name };
        }

        [Fact]
        public void QueuedCommandsRunInOrderAndAfterCurrJumpsTheQueue()
        {
            var log = new List<string>();
            var mgr = new CommandManager();
            mgr.add(Cmd(log, "a", false), CmdExecType.InQueue);
            mgr.add(Cmd(log, "b", false), CmdExecType.InQueue);
            mgr.add(Cmd(log, "c", false), CmdExecType.AfterCurr);
            Assert.False(mgr.isNotCmd);
            // Five calls for three commands, so calls on an empty queue must do nothing.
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
            // "anim" is still running, so this call must not start "next".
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
            mgr.add(null, CmdExecType.InQueue);
            // Neither the null nor the Force command reaches the log or leaves anything queued.
            mgr.add(Cmd(log, "forced", false), CmdExecType.Force);
            mgr.tryExecuteNextCmd();
            Assert.Empty(log);
            Assert.True(mgr.isNotCmd);
        }
    }
}
