using System;
using System.Collections.Generic;
using Geom2d;
using Gui;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The GUI as the startup scene carries it: GuiInit and GuiSystem on one GameObject, frames run by PlayerLoop.Step and
    // input fed through PlayerLoop, as the player does. Forms come from their layouts under Resources/forms.
    public class GuiTests : IDisposable
    {
        const float Frame = 1f / 30f;
        readonly GameObject mScene;

        public GuiTests()
        {
            mScene = new GameObject("GameCore");
            // GuiInit is internal to the game's assembly: added by type name, as the player builds the startup scene.
            mScene.AddComponent(typeof(GuiSystem).Assembly.GetType("GuiInit"));
            mScene.AddComponent(typeof(GuiSystem));
            PlayerLoop.Step(Frame);
        }

        public void Dispose()
        {
            Gui.Manager.Singleton.DeactivateAllForms();
            PlayerLoop.Step(Frame);
            UnityEngine.Object.DestroyImmediate(mScene);
        }

        // Screen point of a layout point (the engine's mouse origin is bottom left).
        static void MoveTo(Vector thePos)
        {
            PlayerLoop.SetMousePosition(thePos.x, Screen.height - thePos.y);
            PlayerLoop.Step(Frame);
        }

        static void Click(Vector thePos)
        {
            MoveTo(thePos);
            PlayerLoop.MouseButton(0, true);
            PlayerLoop.Step(Frame);
            PlayerLoop.MouseButton(0, false);
            PlayerLoop.Step(Frame);
        }

        static Vector CenterOf(Widget theWidget)
        {
            Geom2d.Rect r = theWidget.WorldRect;
            return new Vector(r.X + r.Width / 2, r.Y + r.Height / 2);
        }

        [Fact]
        public void FormOpensFromItsLayoutWithItsWidgetsBound()
        {
            FBSureAccountForm form = FBSureAccountForm.showAskNewGame(f => { });
            Assert.NotNull(form);
            PlayerLoop.Step(Frame);

            Assert.Same(form, Gui.Manager.Singleton.FindForm(FBSureAccountForm.TypeName));
            // The layout's size and the centre anchors against the 1024x768 screen.
            Assert.Equal(new Geom2d.Rect(312, 264, 400, 240), form.WorldRect);
            // showAskNewGame writes through the bound fields: they hold the layout's widgets.
            var title = (RichTextWidget)form.FindWidget("txtTitle");
            var content = (RichTextWidget)form.FindWidget("txtContent");
            Assert.Equal("FBSureAccountFormTitleNewGame", title.TextId);
            Assert.Equal("FBSureAccountFormTextDelAcc", content.TextId);
            Assert.True(content.WordWrap);
            Assert.IsType<ButtonWidget>(form.FindWidget("btnOk"));
        }

        [Fact]
        public void RichTextFormatsItsTextAndMeasuresIt()
        {
            var form = FBSureAccountForm.showAskNewGame(f => { });
            var content = (RichTextWidget)form.FindWidget("txtContent");

            content.Text = "Hi [?], level [?]{sep:!}";
            content.Format("Ann", 7);
            Assert.Equal("Hi Ann, level 7!", content.Text);
            // The default font: 8 units a glyph, 16 a line.
            Assert.Equal(new Size(16 * 8, 16), content.GetTextSize());

            // Word wrap at the 360-unit width: four words on the first line, two on the second.
            content.Text = "aaaaaaaaa aaaaaaaaa aaaaaaaaa aaaaaaaaa aaaaaaaaa aaaaaaaaa";
            Assert.Equal(new Size(39 * 8, 32), content.GetTextSize());
        }

        // A '<' at the very end opens no tag: the words before it are laid out as usual.
        [Fact]
        public void RichTextEndingInALoneAngleBracketStillMeasures()
        {
            var form = FBSureAccountForm.showAskNewGame(f => { });
            var content = (RichTextWidget)form.FindWidget("txtContent");

            content.Text = "ab <";
            Assert.Equal(new Size(2 * 8, 16), content.GetTextSize());
        }

        [Fact]
        public void ClickThroughGuiSystemReachesTheButtonsListener()
        {
            var results = new List<FBSureAccountForm.FormResults>();
            var form = FBSureAccountForm.showAskNewGame(f => results.Add(f.FormResult));
            PlayerLoop.Step(Frame);
            var ok = form.FindWidget("btnOk");
            var cancel = form.FindWidget("btnFacebook");

            // Pressed over one button and released over the other: no click.
            MoveTo(CenterOf(ok));
            PlayerLoop.MouseButton(0, true);
            PlayerLoop.Step(Frame);
            MoveTo(CenterOf(cancel));
            PlayerLoop.MouseButton(0, false);
            PlayerLoop.Step(Frame);
            Assert.Empty(results);
            Assert.NotNull(Gui.Manager.Singleton.FindForm(FBSureAccountForm.TypeName));

            Click(CenterOf(ok));
            Assert.Equal(new[] { FBSureAccountForm.FormResults.Ok }, results);
            Assert.Null(Gui.Manager.Singleton.FindForm(FBSureAccountForm.TypeName));
        }

        [Fact]
        public void PanelScrollsByItsScrollBar()
        {
            var form = Gui.Manager.Singleton.ActivateForm(TestPanelForm.TypeName);
            PlayerLoop.Step(Frame);
            var panel = (PanelWidget)form.FindWidget("panel");
            var scroll = (ScrollBarWidget)form.FindWidget("scroll");
            Assert.Same(scroll, panel.VertScrollBar);
            Assert.Equal(200, scroll.MaxScrollPos);

            // A press on the track's end jumps the thumb there; the panel shows its last 200 units.
            Geom2d.Rect bar = scroll.WorldRect;
            Click(new Vector(bar.X + 10, bar.Y + bar.Height - 1));
            Assert.Equal(200, scroll.ScrollPos);
            Assert.Equal(new Vector(0, -200), panel.Origin);
            // The mouse over the lower half of the panel is now over the last child.
            Geom2d.Rect view = panel.WorldRect;
            MoveTo(new Vector(view.X + 125, view.Y + 150));
            Assert.Same(form.FindWidget("button1"), Gui.Manager.Singleton.OverWidget);

            // Dragging the thumb back to the top shows the start again.
            MoveTo(new Vector(bar.X + 10, bar.Y + bar.Height - 5));
            PlayerLoop.MouseButton(0, true);
            PlayerLoop.Step(Frame);
            MoveTo(new Vector(bar.X + 10, bar.Y - 30));
            PlayerLoop.MouseButton(0, false);
            PlayerLoop.Step(Frame);
            Assert.Equal(0, scroll.ScrollPos);
            Assert.Equal(Vector.Empty, panel.Origin);
        }

        // A new margin narrows the chat's panel, as the chat's hide and show do: every message line takes the new width.
        [Fact]
        public void ChatPanelGivesEveryMessageItsNewWidth()
        {
            var form = Gui.Manager.Singleton.ActivateForm(TestChatForm.TypeName);
            var chat = (ChatWidget)form.FindWidget("Chat");
            // The form's last tab, the system channel's, is the open one.
            for (int i = 0; i < 3; i++)
                chat.AddItem(ChatChannel.SYSTEM_CHANNEL, "line " + i);
            PlayerLoop.Step(Frame);
            PlayerLoop.Step(Frame);
            var panel = (ChatPanelWidget)form.FindWidget("chat_panel");

            panel.Margin = new Geom2d.Rect(0, 0, 40, 0);
            PlayerLoop.Step(Frame);
            var widths = new List<int>();
            panel.ForEachChild(false, w => { if (w is ChatMessageWidget) widths.Add(w.Width); });
            Assert.Equal(new[] { panel.Width, panel.Width, panel.Width }, widths);
        }

        // The session as the guest sign-in starts it, before the server sends the hero (its relay is not served here): a
        // unit's store tile initialised then takes the unit's description, with no equipment to apply. The startup scene
        // brings its own GUI.
        [Fact]
        public void StoreUnitTileTakesItsUnitBeforeTheHeroArrives()
        {
            mScene.SetActive(false);
            Play.Settings();
            var server = new GameServer.ServerHost(GameConfig.Load());
            server.Start();
            try
            {
                Play.Start();
                Assert.True(Play.Until(() => GameCore.getSession() != null));
                Assert.Null(GameCore.getSession().playerData.description);

                var tile = new StoreUnitWidget(StoreUnitWidget.SizeType.Big);
                tile.initStoreItem(null, 101, 6, Units.UnitTir.MAX_VAL, null, null, false);
                Assert.Equal(101u, tile.unitDesc.uid);
            }
            finally
            {
                server.Stop();
                Play.Stop();
            }
        }

        // A hero with 17 scrolls the book shows (the game's data has two; the session's list gets 15 more of the first): the
        // 17th goes on a second page, and the book's reload after an inventory change keeps it there, once.
        [Fact]
        public void SpellbookPagesHoldTheScrollsPastSixteen()
        {
            mScene.SetActive(false);
            try
            {
                Play.LogIn();
                var scrolls = GameCore.getSession().scrollItems;
                for (int i = 0; i < 15; i++)
                    scrolls.Add(scrolls[0]);
                Play.Click(Gui.Manager.Singleton.FindForm("AdventurePanel").FindWidget("spellbookBtn"));
                Play.Frames(5);
                SpellbookForm book = SpellbookForm.Form;
                Assert.True(book.FindWidget("nextPageBtn").Visible);

                Play.Click(book.FindWidget("nextPageBtn"));
                var slots = book.spellbookWidget.spellbookItems;
                Assert.True(slots[0].isHasItem);
                Assert.False(slots[1].isHasItem);

                SpellbookForm.updateItems();
                Assert.True(slots[0].isHasItem);
                Assert.False(slots[1].isHasItem);
                Assert.False(book.FindWidget("nextPageBtn").Visible);
            }
            finally
            {
                Play.Stop();
            }
        }

        [Fact]
        public void InfoMessageYesNoReachItsCallback()
        {
            var answers = new List<InfoMessageForm.InfoButton>();
            InfoMessageForm box = InfoMessageForm.show();
            box.init(InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Unknown, b => answers.Add(b));
            box.setSimpleText("Leave?");
            PlayerLoop.Step(Frame);
            Assert.False(box.FindWidget("closeButton").Visible);

            Click(CenterOf(box.FindWidget("noButton")));
            Assert.Equal(new[] { InfoMessageForm.InfoButton.NO }, answers);
            Assert.Null(Gui.Manager.Singleton.FindForm(InfoMessageForm.TypeName));

            box = InfoMessageForm.show();
            box.init(InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Unknown, b => answers.Add(b));
            PlayerLoop.Step(Frame);
            Click(CenterOf(box.FindWidget("yesButton")));
            Assert.Equal(new[] { InfoMessageForm.InfoButton.NO, InfoMessageForm.InfoButton.Yes }, answers);

            // Escape answers a question with No.
            box = InfoMessageForm.show();
            box.init(InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Unknown, b => answers.Add(b));
            PlayerLoop.KeyDown(KeyCode.Escape);
            PlayerLoop.Step(Frame);
            PlayerLoop.KeyUp(KeyCode.Escape);
            PlayerLoop.Step(Frame);
            Assert.Equal(InfoMessageForm.InfoButton.NO, answers[2]);
            Assert.Null(Gui.Manager.Singleton.FindForm(InfoMessageForm.TypeName));
        }
    }
}
