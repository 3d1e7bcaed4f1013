using Gui;
using Xunit;

namespace Game.Tests
{
    // Helper's text work as the forms use it, logged in with the server stand-in: a quest's "{key}" insets in the actor's
    // talk.
    public class HelperTests : IClassFixture<LoggedIn>
    {
        // The elder's talk shows his quest (the form's context is the quest's): a key that is no counter limit is not the
        // quest's, so its default stands.
        [Fact]
        public void AQuestTalksInsetThatIsNoCounterLimitKeepsItsDefault()
        {
            Map.GoTo(2);
            ActorDialogForm dialog = Map.TalkToElder();
            var text = (RichTextWidget)dialog.FindWidget(w => w is RichTextWidget);
            text.Text = "Bring {item_name:the horn}";
            Assert.Equal("Bring the horn", text.Text);
            Manager.Singleton.DeactivateForm(dialog);
        }
    }
}
