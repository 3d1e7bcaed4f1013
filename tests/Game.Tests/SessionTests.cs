using System;
using System.Collections.Generic;
using System.Reflection;
using Common;
using Geom2d;
using Gui;
using Logic;
using Shared.GlobalImpacts;
using SharedTypes;
using UnityEngine;
using Xunit;
using ZENRAVIA.Server.Times;

namespace Game.Tests
{
    // The session as the game runs it: logged in through the server stand-in to the map (Play.LogIn), stepped frame by
    // frame, so GameCore.Update ticks the session's task queue each frame.
    public class SessionTests : IDisposable
    {
        readonly LogicSession mSession;

        public SessionTests()
        {
            Play.LogIn();
            mSession = GameCore.getSession();
        }

        public void Dispose()
        {
            // Running tasks leave the queue, so their shared executing flags are clear for the next test.
            if (GameCore.getSession() != null)
                mSession.removeTasks(t => t.isExecuting);
            Play.Stop();
        }

        static void Frames(int n)
        {
            Play.Frames(n);
        }

        // Clicked as a person does: the pointer comes to the widget (a form opened under a still pointer is not hovered until it
        // moves), presses and releases.
        static void Click(Widget theWidget)
        {
            Geom2d.Rect r = theWidget.WorldRect;
            PlayerLoop.SetMousePosition(0, 0);
            Frames(1);
            PlayerLoop.SetMousePosition(r.X + r.Width / 2, Screen.height - (r.Y + r.Height / 2));
            Frames(1);
            PlayerLoop.MouseButton(0, true);
            Frames(1);
            PlayerLoop.MouseButton(0, false);
            Frames(1);
        }

        // The game's message box task, answered through its form's OK button.
        static InfoMessageTask MessageBox(List<InfoMessageForm.InfoButton> answers)
        {
            var box = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess, b => answers.Add(b));
            box.setSimpleText("hello");
            return box;
        }

        static void AnswerOk()
        {
            var form = Gui.Manager.Singleton.FindForm(InfoMessageForm.TypeName);
            Assert.NotNull(form);
            Frames(1); // laid out on its first frame
            Click(form.FindWidget("closeButton"));
        }

        [Fact]
        public void ATaskWaitsUntilItCanHandleThenRunsOnceAndLeavesTheQueue()
        {
            var ran = new List<string>();
            bool ready = false;
            mSession.addTask(new UpdateCallbackTask(() => ready, () => ran.Add("first")));
            mSession.addTask(new UpdateCallbackTask(() => ran.Add("second")));
            Frames(3);
            // The waiting task holds no one up; it stays queued.
            Assert.Equal(new[] { "second" }, ran);
            Assert.True(mSession.hasTaskOfType<UpdateCallbackTask>());

            ready = true;
            Frames(3);
            Assert.Equal(new[] { "second", "first" }, ran);
            Assert.False(mSession.hasTaskOfType<UpdateCallbackTask>());
        }

        [Fact]
        public void OnlyARunningTaskCountsAsExecutingAndByItsFlags()
        {
            var answers = new List<InfoMessageForm.InfoButton>();
            // A message box waits while a battle start is pending.
            mSession.setWaitingForStartBattle(LogicSession.WaitBattleState.WAIT_PVE, false);
            mSession.addTask(MessageBox(answers));
            Frames(2);
            Assert.True(mSession.hasTaskOfType<InfoMessageTask>());
            Assert.True(mSession.hasTaskOfType<UpdateCallbackTask, InfoMessageTask>());
            Assert.False(mSession.hasTaskOfType<InfoMessageTask>(true));
            Assert.False(mSession.hasExecutingTask(LogicTask.BLOCK_LOAD_SCENE));
            Assert.Null(Gui.Manager.Singleton.FindForm(InfoMessageForm.TypeName));

            mSession.setWaitingForStartBattle(LogicSession.WaitBattleState.NO_WAITING);
            Frames(1);
            Assert.True(mSession.hasTaskOfType<InfoMessageTask>(true));
            Assert.True(mSession.hasExecutingTask(LogicTask.BLOCK_LOAD_SCENE));
            Assert.False(mSession.hasExecutingTask(LogicTask.BLOCK_LOAD_SCENE | CFlags.sSetBit(5)));

            AnswerOk();
            Assert.Equal(new[] { InfoMessageForm.InfoButton.Yes }, answers);
            Assert.False(mSession.hasTaskOfType<InfoMessageTask>());
            Assert.False(mSession.hasExecutingTask(LogicTask.BLOCK_LOAD_SCENE));
        }

        [Fact]
        public void LoadSceneTaskWaitsForABlockingTaskAndALockedScene()
        {
            var answers = new List<InfoMessageForm.InfoButton>();
            mSession.addTask(MessageBox(answers));
            Frames(1);
            Assert.True(mSession.hasExecutingTask(LogicTask.BLOCK_LOAD_SCENE));

            // Queued as LocationClient.enterToLocation queues it (the type is internal to the game).
            Type loadType = typeof(LogicTask).Assembly.GetType("Logic.LoadSceneTask");
            var load = (LogicTask)Activator.CreateInstance(loadType, "island_1", SceneMode.Adventure, 1u, false, string.Empty);
            mSession.addTask(load);
            Frames(3);
            Assert.False(load.isExecuting);
            Assert.Equal(SceneState.Normal, mSession.sceneState);

            // A battle scene is locked: the load still waits after the box is gone.
            mSession.setSceneState(SceneState.Locked);
            AnswerOk();
            Frames(2);
            Assert.False(load.isExecuting);

            mSession.setSceneState(SceneState.Normal);
            Frames(1);
            Assert.True(load.isExecuting);
            Assert.Equal(SceneState.Loading, mSession.sceneState);
            Assert.Equal(SceneMode.Undefined, mSession.sceneMode);
        }

        [Fact]
        public void PremiumLicenceCountsOnlyUntilItExpiresByServerTime()
        {
            // The server's clock runs a day ahead of this machine's.
            int localNow = TimeManager.getUnixTime();
            mSession.serverTimeSync(localNow + 86400);
            var hero = new BattleHeroDescription();
            uint premium = (uint)GlobalImpactsIds.GlobalLicensePremiumAccount << 16 | 1;
            var other = new GlobalImpacts.GlobalImpactDescription { impactId = (uint)GlobalImpactsIds.GlobalLicenseNullExperience << 16 | 1 };
            hero.licenses.Add(other);
            Assert.False(PremiumLicenseHelper.HavePremium(hero));

            var licence = new GlobalImpacts.GlobalImpactDescription { impactId = premium, expDateTime = localNow + 3600 };
            hero.licenses.Add(licence);
            Assert.False(PremiumLicenseHelper.HavePremium(hero));

            licence.expDateTime = localNow + 2 * 86400;
            Assert.True(PremiumLicenseHelper.HavePremium(hero));
            licence.expDateTime = -1;
            Assert.True(PremiumLicenseHelper.HavePremium(hero));
        }
    }
}
