/*
 * Checks the timing rules of the shared CommandManager singleton: a post runs on the first Update
 * whose accumulated time reaches its delay, it runs only once, and a removed post never runs. All
 * three tests use that one instance, so each test checks only the list its own handlers fill.
 * xUnit runs the tests of one class one after another.
 */
using System.Collections.Generic;
using Common;
using Xunit;

namespace Game.Tests
{
    // Common.CommandManager: the delayed posts that forms use (e.g. ArenaForm); one singleton, so one test class.
    public class CommonCommandTests
    {
        [Fact]
        public void DelayedPostsRunOnceTheirTimeHasPassedAndCanBeCancelled()
        {
            var mgr = CommandManager.Singleton;
            var ran = new List<string>();
            CommandHandler h = (sender, data) => ran.Add((string)data);
            mgr.Post(h, this, "late", 0.5f);
            mgr.Post(h, this, "soon");
            var cancelled = mgr.Post(h, this, "cancelled", 0.1f);
            mgr.RemoveCommand(cancelled);

            // After 0.2 seconds the zero-delay post has run. The 0.1 post was removed before any
            // Update, and 0.5 is not yet reached.
            mgr.Update(0.2f);
            Assert.Equal(new[] { "soon" }, ran);
            mgr.Update(0.2f);
            Assert.Equal(new[] { "soon" }, ran);
            // After 0.6 seconds the 0.5 delay has passed, so "late" runs. The following one-second
            // Update shows that it does not run again.
            mgr.Update(0.2f);
            Assert.Equal(new[] { "soon", "late" }, ran);
            mgr.Update(1f);
            Assert.Equal(2, ran.Count);
        }

        [Fact]
        public void APostMadeByAHandlerWaitsForTheNextUpdate()
        {
            var mgr = CommandManager.Singleton;
            var ran = new List<string>();
            CommandHandler second = (sender, data) => ran.Add("second");
            mgr.Post((sender, data) => { ran.Add("first"); mgr.Post(second, this, null, 0f); }, this);
            // The zero-delay post made inside "first" does not run within this same Update.
            mgr.Update(0.1f);
            Assert.Equal(new[] { "first" }, ran);
            mgr.Update(0.1f);
            Assert.Equal(new[] { "first", "second" }, ran);
        }

        [Fact]
        public void AHandlerThatCancelsALaterCommandKeepsItFromRunningAndTheRestStillRun()
        {
            var mgr = CommandManager.Singleton;
            var ran = new List<string>();
            CommandHandler h = (sender, data) => ran.Add((string)data);
            LinkedListNode<Command> cancelled = null;
            mgr.Post((sender, data) => { ran.Add("first"); mgr.RemoveCommand(cancelled); }, this);
            cancelled = mgr.Post(h, this, "cancelled");
            mgr.Post(h, this, "third");
            // "first" runs before the removed node is reached, so that node is skipped and "third"
            // still runs in the same pass.
            mgr.Update(0.1f);
            Assert.Equal(new[] { "first", "third" }, ran);
        }
    }
}
