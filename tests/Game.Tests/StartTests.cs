using Gui;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The start as the player runs it: the startup scene's one GameObject with PermissionsChecker, GuiInit, GuiSystem and
    // GameCore, frames through PlayerLoop.Step, input fed through PlayerLoop. GameCore's start (permission check, bundle
    // queue, LoadingForm, LoginForm.tryShow) ends at the login screen; its start button leads to the EULA, no further.
    public class StartTests
    {
        const float Frame = 1f / 30f;

        [Fact]
        public void StartupSceneReachesTheLoginScreenAndStopsAtTheEula()
        {
            // A new process and a new install: no core left by an earlier test, no sign-in or EULA answer stored.
            PlayerPrefs.DeleteKey("login_sn");
            PlayerPrefs.DeleteKey("eula_read");

            StartupScene.Build();
            for (int i = 0; i < 5; i++)
                PlayerLoop.Step(Frame);

            // The loading form from its layout, under the login form; the login form's init ran on its layout's widgets.
            Assert.True(GameCore.loadingForm != null && GameCore.loadingForm.isActive);
            Assert.Same(GameCore.loadingForm, Manager.Singleton.FindForm(LoadingForm.TypeName));
            var login = Manager.Singleton.FindForm(LoginForm.TypeName) as LoginForm;
            Assert.True(login != null && login.isActive && LoginForm.isActiveForm);
            var start = (ButtonExWidget)login.FindWidget("btnStartGame");
            Assert.True(start.Visible);
            Assert.Equal("LF_Button_StartGame_GA", start.TextId);

            // The start button, clicked as a person does: the unread EULA opens on its accept checkbox (the accept button
            // waits for the tick), and the login screen stays.
            Geom2d.Rect r = start.WorldRect;
            PlayerLoop.SetMousePosition(r.X + r.Width / 2, Screen.height - (r.Y + r.Height / 2));
            PlayerLoop.Step(Frame);
            PlayerLoop.MouseButton(0, true);
            PlayerLoop.Step(Frame);
            PlayerLoop.MouseButton(0, false);
            PlayerLoop.Step(Frame);

            var eula = Manager.Singleton.FindForm(EulaForm.TypeName);
            Assert.True(eula != null && eula.isActive);
            Assert.True(eula.FindWidget("cbxAccept").Visible);
            Assert.False(eula.FindWidget("btnClose").Visible);
            Assert.True(login.isActive && LoginForm.isActiveForm);
        }
    }
}
