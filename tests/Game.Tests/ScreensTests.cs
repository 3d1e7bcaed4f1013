using Gui;
using Shared.GlobalImpacts;
using SharedTypes;
using Xunit;

namespace Game.Tests
{
    // The patrol start screen over the session of a login through the stand-ins (Play.LogIn): its licence check. The
    // inventory and spellbook are played in ArmyItemsTests.
    public class ScreensTests : IClassFixture<LoggedIn>
    {
        [Fact]
        public void PatrolStartIsRefusedWithoutARunningPremiumLicence()
        {
            PatrolModeStartForm form = PatrolModeStartForm.Show();
            Assert.Same(form, Gui.Manager.Singleton.FindForm(PatrolModeStartForm.TypeName));
            Play.Frames(1);
            Widget start = form.FindWidget("startBtn");

            // No licence: a length can be picked, but start stays disabled and pressing it asks nothing.
            Play.Click(form.FindWidget("time3Btn"));
            Assert.Equal(PatrolModeLength.ThreeHours, form.length);
            Assert.False(start.Enabled);
            Assert.True(form.FindWidget("licenseBtn").Visible);
            Assert.True(form.FindWidget("licenseText").Visible);
            Play.Click(start);
            Assert.Null(Gui.Manager.Singleton.FindForm(InfoMessageForm.TypeName));

            // A running premium licence lets the start through; an expired one or another licence does not.
            HeroDescription hero = GameCore.getSession().playerData.description;
            var licence = new GlobalImpacts.GlobalImpactDescription
            {
                impactId = (uint)(ushort)GlobalImpactsIds.GlobalLicensePremiumAccount << 16,
                expDateTime = ZENRAVIA.Server.Times.TimeManager.getUnixTime() + 3600,
            };
            hero.licenses.Add(licence);
            form.updateStateByLicense(hero);
            Assert.True(start.Enabled);
            Assert.False(form.FindWidget("licenseBtn").Visible);

            licence.expDateTime = ZENRAVIA.Server.Times.TimeManager.getUnixTime() - 1;
            form.updateStateByLicense(hero);
            Assert.False(start.Enabled);
            licence.expDateTime = -1;
            licence.impactId = (uint)(ushort)GlobalImpactsIds.GlobalLicenseTesterWanderer << 16;
            form.updateStateByLicense(hero);
            Assert.False(start.Enabled);
            form.updateStateByLicense(null);
            Assert.False(start.Enabled);
            hero.licenses.Remove(licence);
            PatrolModeStartForm.Close();
        }
    }
}
