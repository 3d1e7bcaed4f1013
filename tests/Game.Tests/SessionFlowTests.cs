using System;
using Gui;
using Gui.Customs;
using Logic;
using Network.Core;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The session's jobs from the map, with the hero of stubs/Server/hero.xml (its tutorial finished): the settings,
    // the patrol's licence check, the server's kick and the restart, the Facebook sign-in, the test panel. A test that
    // restarts logs in again, so each leaves the map up for the next.
    public class SessionFlowTests : IClassFixture<LoggedIn>
    {
        static Form Panel
        {
            get { return Manager.Singleton.FindForm("AdventurePanel"); }
        }

        // The login form's Start, with the EULA read: the guest sign-in and frames until the map is up.
        internal static void StartGame()
        {
            Play.Click(Manager.Singleton.FindForm(LoginForm.TypeName).FindWidget("btnStartGame"));
            Assert.True(Play.Until(() => Play.IsActive("AdventurePanel") && GameCore.getSession() != null
                && GameCore.getSession().sceneState == SceneState.Normal, 60), "the map did not come up again");
            Play.Frames(10);
        }

        [Fact]
        public void MusicOffAndQualityChangedStaySoAfterARestart()
        {
            // As on a new install: music on, HD quality.
            GameSettings.SetBoolOption(GameSettings.Options.MUSIC_MUTE, false);
            GameSettings.SetBoolOption(GameSettings.Options.HD_MODE, true);
            try
            {
                Play.Click(Panel.FindWidget("setting"));
                var settings = (SettingsWidget)Panel.FindWidget("settingPanel");
                Assert.True(settings.Visible);
                Play.Click(settings.checkMusicMenu);
                Play.Click(settings.checkHDMenu);
                Assert.True(GameSettings.GetBoolOption(GameSettings.Options.MUSIC_MUTE));
                Assert.True(Audio.MusicManager.Singleton.Mute);
                Assert.Equal(GameSettings.RenderQualityPreset.FAST, GameSettings.GetRenderQuality());
                // What the next start reads.
                Assert.Equal(1, PlayerPrefs.GetInt("MUSIC_MUTE"));
                Assert.Equal(0, PlayerPrefs.GetInt("HD_MODE"));
                Assert.Equal((int)GameSettings.RenderQualityPreset.FAST, PlayerPrefs.GetInt("GameSettings_RenderQualityPreset"));

                // A new start of the game and the server: the startup mutes the music, the panel shows the settings.
                Play.LogIn();
                Assert.True(Audio.MusicManager.Singleton.Mute);
                Play.Click(Panel.FindWidget("setting"));
                settings = (SettingsWidget)Panel.FindWidget("settingPanel");
                Assert.True(settings.checkMusicMenu.Checked);
                Assert.False(settings.checkHDMenu.Checked);
                Assert.Equal(GameSettings.RenderQualityPreset.FAST, GameSettings.GetRenderQuality());
                Play.Click(Panel.FindWidget("setting"));
                Assert.False(settings.Visible);
                // The full screen switch takes the screen, and the panel closes.
                Play.Click(Panel.FindWidget("setting"));
                Play.Click(settings.checkFullScreenMenu);
                Assert.True(Screen.fullScreen);
                Assert.False(settings.Visible);
            }
            finally
            {
                GameSettings.SetBoolOption(GameSettings.Options.FULL_SCREEN, false);
                Screen.fullScreen = false;
                GameSettings.SetBoolOption(GameSettings.Options.MUSIC_MUTE, false);
                GameSettings.SetBoolOption(GameSettings.Options.HD_MODE, true);
                GameSettings.SetRenderQuality(GameSettings.RenderQualityPreset.GOOD);
                Audio.MusicManager.Singleton.Mute = false;
            }
        }

        [Fact]
        public void PatrolIsRefusedWithoutARunningLicence()
        {
            Play.Click(Panel.FindWidget("patrolBtn"));
            var form = Manager.Singleton.FindForm(PatrolModeStartForm.TypeName) as PatrolModeStartForm;
            Assert.NotNull(form);
            Play.Frames(1);

            // A length can be picked, but the start stays disabled: pressing it asks nothing and sends nothing.
            Play.Click(form.FindWidget("time3Btn"));
            Assert.Equal(SharedTypes.PatrolModeLength.ThreeHours, form.length);
            Assert.False(form.FindWidget("startBtn").Enabled);
            Assert.True(form.FindWidget("licenseBtn").Visible);
            Assert.False(form.FindWidget("videoBtn").Visible);
            Play.Click(form.FindWidget("startBtn"));
            Play.Frames(5);
            Assert.Null(Manager.Singleton.FindForm(InfoMessageForm.TypeName));
            Assert.Null(Manager.Singleton.FindForm(PatrolModeProcessForm.TypeName));
            Assert.Null(GameCore.getSession().playerData.description.patrolModeData);

            Play.Click(form.FindWidget("cancelBtn"));
            Assert.Null(Manager.Singleton.FindForm(PatrolModeStartForm.TypeName));
        }

        [Fact]
        public void AKickShowsTheDisconnectDialogWhoseRestartLogsInAgain()
        {
            LogicSession before = GameCore.getSession();
            Play.Server.Kick(ServerKick.SERVER_CONNECTED_FROM_OTHER_PLACE, string.Empty);
            Assert.True(Play.Until(() => Play.IsActive(DisconnectDialogForm.TypeName)));
            var dialog = Manager.Singleton.FindForm(DisconnectDialogForm.TypeName);
            Assert.Equal(Common.TextManager.Singleton.GetText("MT_DisconnectedFromServer_Tablet"), ((RichTextWidget)dialog.FindWidget("txtMessage")).Text);

            // Escape does not close it; its button restarts the game to the login form, with no session.
            PlayerLoop.KeyDown(KeyCode.Escape);
            Play.Frames(1);
            PlayerLoop.KeyUp(KeyCode.Escape);
            Play.Frames(1);
            Assert.True(Play.IsActive(DisconnectDialogForm.TypeName));
            Play.Click(dialog.FindWidget("btnClose"));
            Assert.Null(GameCore.getSession());
            Assert.True(Play.IsActive(LoginForm.TypeName));

            StartGame();
            Assert.NotSame(before, GameCore.getSession());
            Assert.Equal("Aldric", GameCore.getSession().playerData.description.name);
        }

        // A ban's kick carries its type and end ("type:unix time"): the dialog names the reason and the date.
        [Fact]
        public void ABanKickNamesItsReasonAndEndInTheDialog()
        {
            Play.Server.Kick(ServerKick.SERVER_PLAYER_BANNED, "1:1900000000");
            Assert.True(Play.Until(() => Play.IsActive(DisconnectDialogForm.TypeName)));
            Play.Frames(1); // laid out on its first frame
            Form dialog = Manager.Singleton.FindForm(DisconnectDialogForm.TypeName);
            string text = ((RichTextWidget)dialog.FindWidget("txtMessage")).Text;
            Assert.StartsWith("You are banned until ", text);
            Assert.Contains(ZENRAVIA.Server.Times.TimeManager.getDateTimeString(ZENRAVIA.Server.Times.TimeManager.getLocalDateTimeFromUnixTime(1900000000)), text);
            Assert.EndsWith("Reason: cheating", text);
            Play.Click(dialog.FindWidget("btnClose"));
            StartGame();
        }

        // The link drops (the server goes away): the same dialog, and its restart reaches the login.
        [Fact]
        public void ADroppedLinkEndsInTheDisconnectDialog()
        {
            Play.Server.Stop();
            Assert.True(Play.Until(() => Play.IsActive(DisconnectDialogForm.TypeName)));
            Play.Frames(1); // laid out on its first frame
            Form dialog = Manager.Singleton.FindForm(DisconnectDialogForm.TypeName);
            Assert.Equal(Common.TextManager.Singleton.GetText("MT_DisconnectedFromServer_Tablet"), ((RichTextWidget)dialog.FindWidget("txtMessage")).Text);
            Play.Click(dialog.FindWidget("btnClose"));
            Assert.True(Play.IsActive(LoginForm.TypeName));
            Play.LogIn();
        }

        [Fact]
        public void AGuestIsAskedToConnectAndTheFacebookSignInAnswersNotSignedIn()
        {
            // The friends bar's invite: a guest has no friends to invite, and is asked to connect an account.
            Widget invite = null;
            for (var item = Panel.FindWidget("FriendsPanel").FindWidget("items").FirstChild; item != null; item = item.Next)
                if (invite == null && item.Value.FindWidget("invite").WorldVisible)
                    invite = item.Value.FindWidget("invite");
            Play.Click(invite);
            Assert.True(Play.Until(() => Play.IsActive(FBActivateForm.TypeName)));

            // Yes: the login form to connect it, whose Facebook sign-in starts at once and is refused; the form says so.
            Play.Click(Manager.Singleton.FindForm(FBActivateForm.TypeName).FindWidget("btnYes"));
            Play.Frames(5);
            Form login = Manager.Singleton.FindForm(LoginForm.TypeName);
            Assert.True(login != null && login.isActive);
            Assert.Null(GameCore.getSession());
            Assert.Equal(SocialNetworkApi.SocialNetworkId.SocialNetworkFacebook, GameCore.socialNetworkID);
            Assert.Equal("LF_Message_NeedConnect_JM", ((RichTextWidget)login.FindWidget("txtMessage")).TextId);
            Assert.Equal("NONE", PlayerPrefs.GetString("login_sn"));
            Assert.Equal(string.Empty, PlayerPrefs.GetString("fb_token"));

            // Leaving the connection, the Facebook button signs in again, refused again; the guest plays on.
            Play.Click(login.FindWidget("btnLoginFB"));
            Assert.Equal("LF_Message_NeedConnect_GA", ((RichTextWidget)login.FindWidget("txtMessage")).TextId);
            PlayerPrefs.DeleteKey("login_sn");
            Play.Click(login.FindWidget("btnLoginFB"));
            Play.Frames(5);
            Assert.Equal("NONE", PlayerPrefs.GetString("login_sn"));
            Assert.Equal("LF_Message_NeedConnect_GA", ((RichTextWidget)login.FindWidget("txtMessage")).TextId);
            Assert.Null(GameCore.getSession());
            StartGame();
        }

        [Fact]
        public void TestComponentOpensTheTestPanelWhoseButtonsOpenTheTestForms()
        {
            // As the editor places it in a test scene.
            Levels.BuildObject("TestComponent", new[] { "TestComponent" });
            GameObject scene = GameObject.Find("TestComponent");
            try
            {
                Play.Frames(2);
                Form panel = Manager.Singleton.FindForm(TestPanel.TypeName);
                Assert.True(panel != null && panel.isActive);

                Play.Click(panel.FindWidget("test14"));
                Form audio = Manager.Singleton.FindForm(TestAudioForm.TypeName);
                Assert.True(audio.isActive);
                Assert.Equal(!Audio.MusicManager.Singleton.Mute, ((CheckboxWidget)audio.FindWidget("music_mute")).Checked);
                Play.Click(audio.FindWidget("close_button"));
                Assert.Null(Manager.Singleton.FindForm(TestAudioForm.TypeName));

                Play.Click(panel.FindWidget("test10"));
                var list = (TestListViewForm)Manager.Singleton.FindForm(TestListViewForm.TypeName);
                Play.Click(list.FindWidget("add"));
                Play.Click(list.FindWidget("add"));
                Assert.Equal(2, ((ListViewWidget)list.FindWidget("list")).GetItemCount());
                Play.Click(list.FindWidget("close_button"));
                Assert.Null(Manager.Singleton.FindForm(TestListViewForm.TypeName));

                // The sample form's combo box: its drop-down (ListForm) lists the combo's items; the pick is the combo's
                // text and the form's.
                Play.Click(panel.FindWidget("test6"));
                Form sample = Manager.Singleton.FindForm(TestScrollForm.TypeName);
                var combo = (ComboBoxWidget)sample.FindWidget("combo");
                Play.Click(combo);
                Assert.True(Play.IsActive(ListForm.TypeName));
                Play.Click(Manager.Singleton.FindForm(ListForm.TypeName).FindWidget("list").FindWidget("1"));
                Assert.False(Play.IsActive(ListForm.TypeName));
                Assert.Equal("Green", combo.Text);
                Assert.Equal("Green", ((RichTextWidget)sample.FindWidget("text")).Text);
                Play.Click(sample.FindWidget("close_button"));

                // The message box with its OK, which closes it.
                Play.Click(panel.FindWidget("test4"));
                Form box = Manager.Singleton.FindForm(SimpleMessageBox.TypeName);
                Assert.True(box.isActive && box.FindWidget("OkBtn").Visible && !box.FindWidget("YesNoBtn").Visible);
                Play.Click(box.FindWidget("ok_button"));
                Assert.False(Play.IsActive(SimpleMessageBox.TypeName));

                // The full-screen sample: its text's "{param0}" is the form's value (Form.OnContextParam).
                Play.Click(panel.FindWidget("test13"));
                Form full = Manager.Singleton.FindForm("TestFullScreenForm");
                Assert.Equal("Parameter: 1000", ((RichTextWidget)full.FindWidget("text0")).Text);
                Play.Click(full.FindWidget("close_button"));
            }
            finally
            {
                Manager.Singleton.DeactivateForm(TestPanel.TypeName);
                UnityEngine.Object.Destroy(scene);
                Play.Frames(1);
            }
        }
    }

    // A new hero (stubs/Server/hero_new.xml: no settings flags, so no tutorial part is finished) on its first visit to
    // the map: the tutorial asks first, then shows its steps (Resources/config/tutorial.xml); the parts it finishes or
    // skips are the hero's settings flags on the server.
    public class NewHeroTutorialTests : IDisposable
    {
        const int TutorialFlags = 10;   // Logic.PlayerCustomSettings: flag type 10, bit = the tutorial part

        public NewHeroTutorialTests()
        {
            Environment.SetEnvironmentVariable("SERVER_HERO", "hero_new.xml");
            try
            {
                Play.LogIn();
            }
            finally
            {
                Environment.SetEnvironmentVariable("SERVER_HERO", null);
            }
            Assert.Equal("Newcomer", GameCore.getSession().playerData.description.name);
        }

        public void Dispose()
        {
            Play.Stop();
        }

        static Form Question()
        {
            Assert.True(Play.Until(() => Play.IsActive(TutorialBigForm.TypeName)), "the tutorial did not ask");
            Form form = Manager.Singleton.FindForm(TutorialBigForm.TypeName);
            Assert.Equal(Common.TextManager.Singleton.GetText("TUT_AskText"), ((RichTextWidget)form.FindWidget("bigText")).Text);
            Assert.True(form.FindWidget("YesNoBtn").Visible);
            return form;
        }

        static bool Finished(TutorialPart part)
        {
            uint flags;
            return Play.Server.hero.clientFlags.TryGetValue(TutorialFlags, out flags) && (flags & (1u << (int)part)) != 0;
        }

        // Clicks the widget under the step's form and waits for the next form.
        static Form Next(Widget widget, string form)
        {
            Play.Click(widget);
            Assert.True(Play.Until(() => Play.IsActive(form)), form + " did not show");
            return Manager.Singleton.FindForm(form);
        }

        [Fact]
        public void TheTutorialAsksThenShowsItsFirstStepsUntilItsPartsAreFinished()
        {
            Form panel = Manager.Singleton.FindForm("AdventurePanel");
            Form welcome = Next(Question().FindWidget("yesButton"), TutorialBigForm.TypeName);
            Assert.Equal(Common.TextManager.Singleton.GetText("TUT_WelcomeText"), ((RichTextWidget)welcome.FindWidget("bigText")).Text);
            Assert.True(TutorialManager.Singleton.Started);

            // The hero's bar, described beside it with an arrow; then a hint at the settings button, closed by a click on
            // the button; then an arrow at it, the same.
            Form description = Next(welcome.FindWidget("btnOk"), TutorialDescriptionForm.TypeName);
            Assert.True(description.FindWidget("arrow").Visible);
            Form hint = Next(description.FindWidget("ok_button"), TutorialToolTipForm.TypeName);
            Assert.Equal(Common.TextManager.Singleton.GetText("TUT_SettingsTitle"), ((RichTextWidget)hint.FindWidget("title")).Text);
            Next(panel.FindWidget("setting"), TutorialArrowForm.TypeName);
            Assert.True(panel.FindWidget("settingPanel").Visible);
            Assert.False(Finished(TutorialPart.Quest));

            // The map's part ends, and the closing part follows.
            Form last = Next(panel.FindWidget("setting"), TutorialDescriptionForm.TypeName);
            // Its box, a step without a target widget, stands on the screen.
            Assert.True(Manager.Singleton.ScaledRect.Contains(last.FindWidget("back").WorldRect));
            Assert.True(Play.Until(() => Finished(TutorialPart.Quest)));
            Assert.Equal(Common.TextManager.Singleton.GetText("TUT_FinalText"), ((RichTextWidget)last.FindWidget("text")).Text);
            Play.Click(last.FindWidget("ok_button"));
            Assert.True(Play.Until(() => Finished(TutorialPart.FinalPart)));
            Assert.False(TutorialManager.Singleton.Started);
            Assert.True(TutorialManager.Singleton.Finished);
            Assert.False(Finished(TutorialPart.AllParts));
        }

        [Fact]
        public void SkippingAsksFirstAndTheServerKeepsTheTutorialOff()
        {
            Play.Click(Question().FindWidget("noButton"));
            Assert.True(Play.Until(() => Finished(TutorialPart.AllParts)));
            Assert.False(TutorialManager.Singleton.Started);
            Assert.False(TutorialManager.Singleton.Enabled(TutorialPart.Quest));
            Assert.Null(Manager.Singleton.FindForm(TutorialBigForm.TypeName));

            // A restart and a new login with the same server: nothing is asked again.
            GameCore.instance.RestartApplication(false);
            Play.Frames(5);
            SessionFlowTests.StartGame();
            Assert.Null(Manager.Singleton.FindForm(TutorialBigForm.TypeName));
            Assert.True(TutorialManager.Singleton.Finished);
        }
    }
}
