using Gui;
using Xunit;

namespace Game.Tests
{
    // Helper's text work as the forms use it, logged in with the server stand-in: a quest's "{key}" insets in the actor's
    // talk, and names cut to a widget's width.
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

        // A name whose first word, two characters, is wider than the widget (8 units a glyph) or the character count is cut
        // to nothing, not thrown on.
        [Fact]
        public void ANameWhoseShortFirstWordDoesNotFitIsCutWithoutThrowing()
        {
            FBSureAccountForm form = FBSureAccountForm.showAskNewGame(f => { });
            var title = (RichTextWidget)form.FindWidget("txtTitle");
            Assert.Equal(string.Empty, Helper.getEllipsisWidgetText(title, "ab cd", false, 0, title.Width - 10));
            Assert.Equal(string.Empty, Helper.getEllipsisWidgetText(1, "ab cd", false, 0));
            // A one-line label as narrow: the first word stays when even it does not fit.
            title.WordWrap = false;
            title.Width = 10;
            Helper.setEllipsisWidgetText(title, "ab cd", false, 1);
            Assert.Equal("ab", title.Text);
            Manager.Singleton.DeactivateForm(form);
        }
    }
}
