/*
 * Tutorial callout that shows a title and text in a panel. It is either centered on a target
 * rectangle or placed beside one of the target's corners with an arrow, and it is kept inside the
 * screen. Show sets the content and placement options and calls UpdateState. OnUpdateState
 * refreshes the tutorial manager and calls ResizeAndPlace, which fits the panel to the text and
 * shifts every child widget into place. OK or Escape deactivates the form and asks the tutorial
 * manager for the next step, unless skip-all is enabled and checked, which disables tutorials
 * globally instead. HitCheck gives up points over the arena or adventure settings buttons, or
 * every point when MouseTransparent is set.
 */
using UnityEngine;
using System.Collections.Generic;
using Logic;
using Gui.Customs;

namespace Gui
{
    public class TutorialDescriptionForm : Form
    {
        public const string TypeName = "TutorialDescriptionForm";

        [Widget.BindWidget("title")]
        protected RichTextWidget mTitleWidget = null;
		
        [Widget.BindWidget("text")]
        protected RichTextWidget mTextWidget = null;
		
        [Widget.BindWidget("arrow")]
        protected ArrowWidget mArrowWidget = null;
		
        [Widget.BindWidget("text_panel")]
        protected Widget mPanel = null;
		
        [Widget.BindWidget("scrollbar")]
        protected Widget mScroll = null;
		
        [Widget.BindWidget("ok_button")]
        protected ButtonExWidget mButton = null;
		
        [Widget.BindWidget("bottom_line")]
        protected Widget mBottomLine = null;

        [Widget.BindWidget("skip_all")]
        protected CheckboxWidget mSkipAll = null;

        [Widget.BindWidget("back")]
        protected Widget mBack = null;

        protected bool mShowArrow = false;
        protected bool mEnableSkipAll = false;
		
        protected Widget mMusicMenuButton = null;
        protected Widget mSoundMenuButton = null;
        protected Widget mFullscreenMenuButton = null;
        protected Widget mQualityButton = null;
		
        protected Widget mSettingsButton = null;
        protected SettingsWidget mSettingsPanel = null;

        protected bool mMouseTransparent = false;

        /// <summary>
        /// Target rectangle in the same coordinates as the manager's ScaledRect; the callout
        /// centers on it or points at it.
        /// </summary>
        protected Geom2d.Rect mOwnerRect = Geom2d.Rect.Empty;
        /// <summary>
        /// In arrow mode this shifts the callout by half the owner's width toward the owner's
        /// middle.
        /// </summary>
        protected bool mCenterAlign = true;

        public TutorialDescriptionForm()
        {
            if (GetType() == typeof(TutorialDescriptionForm))
            {
                Reset();
            }

            // Same lookup as the blocker form: the buttons are captured once at construction and
            // stay null if neither screen is visible.
            Form mArenaForm = Manager.Singleton.FindForm("ArenaForm");
			
            if (mArenaForm == null || !mArenaForm.Visible)
            {
                mArenaForm = Manager.Singleton.FindForm("AdventurePanel");
            }
			
            if (mArenaForm != null && mArenaForm.Visible)
            {
                mMusicMenuButton = mArenaForm.FindWidget("music_menu_item");
                mSoundMenuButton = mArenaForm.FindWidget("sound_menu_item");
                mFullscreenMenuButton = mArenaForm.FindWidget("fullscreen_menu_item");
                mQualityButton = mArenaForm.FindWidget("hd_menu_item");
                mQualityButton = mArenaForm.FindWidget("hd_menu_item");
				
                mSettingsButton = mArenaForm.FindWidget("setting");
                mSettingsPanel = mArenaForm.FindWidget("settingPanel") as SettingsWidget;
            }
        }
		
        public Geom2d.Rect OwnerRect { get { return mOwnerRect; } set { mOwnerRect = value; } }
		
        public bool CenterAlign { get { return mCenterAlign; } set { mCenterAlign = value; } }
		
        public string Title
        {
            get
            {
                return (mTitleWidget != null) ? mTitleWidget.Text : string.Empty;
            }
			
            set
            {
                if (mTitleWidget != null) mTitleWidget.Text = value;
            }
        }
		
        public string Text
        {
            get
            {
                return (mTextWidget != null) ? mTextWidget.Text : string.Empty;
            }

            set
            {
                if (mTextWidget != null) mTextWidget.Text = value;
            }
        }
		
        public bool ShowArrow 
        { 
            get { return mShowArrow; } 
            set { mShowArrow = value; } 
        }

        public bool MouseTransparent 
        { 
            get { return mMouseTransparent; } 
            set { mMouseTransparent = value; } 
        }

        public override string GetTypeName() { return TypeName; }

        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);

            TutorialDescriptionForm from = theWidget as TutorialDescriptionForm;

            if (from != null)
            {

            }

            return this;
        }

        public override void Reset()
        {
            mOwnerRect = Geom2d.Rect.Empty;
            mTextWidget = null;
            mTitleWidget = null;
            mArrowWidget = null;
            mPanel = null;
            mScroll = null;
            mButton = null;
            mSkipAll = null;
            mBottomLine = null;
            mBack = null;
            mShowArrow = false;
            mCenterAlign = false;

            base.Reset();
        }

        public override Widget Clone()
        {
            return new TutorialDescriptionForm().Copy(this);
        }

        public override void OnUpdateState()
        {
            TutorialManager.Singleton.OnUpdateState();
            ResizeAndPlace();
            base.OnUpdateState();
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            // Only a click on ok_button closes the form; base handling still runs afterwards for
            // every event.
            if (theEvent == ButtonEvent.Click && theButton.Name == "ok_button")
            {
                // The skip-all path deactivates directly rather than through Close, so ShowNext is
                // not called once tutorials are globally disabled.
                if (mEnableSkipAll && mSkipAll.Checked)
                {
                    TutorialManager.Singleton.SetGlobalDisabled(true);
                    Manager.Singleton.DeactivateForm(TypeName);
                }
                else
                {
                    Close();				
                }
            }

            base.OnButtonEvent(theButton, theEvent, theParam);
        }

        private bool _hitCheckHelper(Widget theButton, Geom2d.Vector thePos)
        {
            return (((theButton != null) && theButton.WorldVisible) && theButton.WorldRect.Contains10(thePos));
        }

        public override bool HitCheck(Geom2d.Vector thePos)
        {
            // MouseTransparent makes every point report no hit, ahead of the per-button checks.
            if (MouseTransparent || _hitCheckHelper(mSettingsButton, thePos) ||
                _hitCheckHelper(mMusicMenuButton, thePos) ||
                _hitCheckHelper(mSoundMenuButton, thePos) ||
                _hitCheckHelper(mFullscreenMenuButton, thePos) ||
                _hitCheckHelper(mQualityButton, thePos))
            {
                return false;
            }

            return true;
        }

        public override void KeyDown(KeyCode key)
        {
            if (key == KeyCode.Escape)
            {
                // Escape closes the same way OK does, but without the skip-all check.
                Close();
            }
            else
            {
                base.KeyDown(key);

                if (mSettingsPanel != null)
                    mSettingsPanel.onFormKeyDown(key);
            }
        }

        protected void ResizeAndPlace()
        {
            // mRect is set to the scaled screen rectangle at the end of the layout, so later calls
            // return here until that rectangle changes.
            if (mRect == Manager.Singleton.ScaledRect) return;
			
            Geom2d.Size textSize;

            // Measures the text wrapped to the panel width. vertDelta is the spare height in the
            // scroll area, e.g. a 200-high scroll area and 120-high text leave 80 to remove.
            textSize = mTextWidget.GetActualSize(mPanel.Width);

            int vertDelta = mScroll.Height - textSize.Height;
			
            // When the text fills or overflows the scroll area, it is measured again with the
            // parameterless call and nothing is shrunk.
            if (vertDelta <= 0)
            {
                textSize = mTextWidget.GetActualSize();
                vertDelta = 0;
            }

            // Removes any existing gap between the scroll and text heights from the delta, e.g.
            // scroll 200 and text 180 cut a delta of 80 down to 60.
            if (mScroll.Height != mTextWidget.Height)
            {
                vertDelta -= (mScroll.Height - mTextWidget.Height);
            }

            mTextWidget.Size = textSize;
            // The panel, background, button and bottom line all shrink or move by the same delta,
            // so the stack stays contiguous.
            mPanel.Height -= vertDelta;
			
            if (mEnableSkipAll)
            {
                // The checkbox moves only on the pass that first shows it, so it is not shifted
                // twice; hiding it adds its height to the delta so the widgets below close the
                // gap.
                if (!mSkipAll.Visible) 
                {
                    mSkipAll.Visible = true;
                    mSkipAll.Y -= vertDelta;
                }
            }
            else if (mSkipAll.Visible)
            {
                mSkipAll.Visible = false;
                vertDelta += mSkipAll.Height;
            }

            mBack.Height -= vertDelta;
            mButton.Y -= vertDelta;
            mBottomLine.Y -= vertDelta;
			
            Geom2d.Rect newRect = Geom2d.Rect.Empty;
			
            // From here textSize holds the background's size, which is the whole callout.
            textSize = mBack.Size;

            if (mShowArrow)
            {
                Geom2d.Rect ownerRect = Manager.Singleton.ScaledRect;
                ArrowWidgetDirections direction = ArrowWidgetDirections.top_right;
                // Distances from the owner to each screen edge decide placement: the callout goes
                // toward the roomier side. E.g. an owner spanning x 100 to 200 on an 800-wide
                // screen has left 100 and right 600, so it is placed to the owner's right.
                int left = mOwnerRect.Pt00.X;
                int up = mOwnerRect.Pt00.Y;
                int right = ownerRect.Pt11.X - mOwnerRect.Pt11.X;
                int down = ownerRect.Pt11.Y - mOwnerRect.Pt11.Y;

                // The size is enlarged by the arrow so the corner placement leaves room for it;
                // the arrow size is taken back off after the direction is chosen.
                textSize.Width += mArrowWidget.Size.Width;
                textSize.Height += mArrowWidget.Size.Height;

                if (left < right)
                {
                    if (up < down)
                    {
                        // Top-left
                        direction = ArrowWidgetDirections.top_left;
                        newRect = new Geom2d.Rect(mOwnerRect.Pt11, textSize);
                    }
                    else
                    {
                        // Bottom-left
                        direction = ArrowWidgetDirections.bottom_left;
                        newRect = new Geom2d.Rect(mOwnerRect.Pt01, textSize);
                        newRect.Y -= newRect.Height;
                    }

                    // Centering pulls the callout back by half the owner's width, e.g. a width of
                    // 60 moves it 30 to the left.
                    if (CenterAlign) newRect.X -= (mOwnerRect.Width / 2);
                }
                else
                {
                    if (up < down)
                    {
                        // Top-right
                        direction = ArrowWidgetDirections.top_right;
                        newRect = new Geom2d.Rect(mOwnerRect.Pt10, textSize);
                        newRect.X -= newRect.Width;
                    }
                    else
                    {
                        // Bottom-right
                        direction = ArrowWidgetDirections.bottom_right;
                        newRect = new Geom2d.Rect(mOwnerRect.Pt00, textSize);
                        newRect.X -= newRect.Width;
                        newRect.Y -= newRect.Height;
                    }

                    if (CenterAlign) newRect.X += (mOwnerRect.Width / 2);
                }

                mArrowWidget.Direction = direction;
                mArrowWidget.Visible = true;

                // The rectangle returns to the background size. The switch then places the arrow
                // relative to the background's current position and pushes the box past the arrow
                // on the sides where the arrow sits.
                newRect.Width -= mArrowWidget.Width;
                newRect.Height -= mArrowWidget.Height;
				
                mArrowWidget.Position = mBack.Position;

                switch (direction)
                {
                    case ArrowWidgetDirections.top_left:
                        mArrowWidget.X -= mArrowWidget.Width; mArrowWidget.Y -= mArrowWidget.Height;
                        newRect.X += mArrowWidget.Width; newRect.Y += mArrowWidget.Height;
                        break;
                    case ArrowWidgetDirections.top_right:
                        mArrowWidget.X += newRect.Width; mArrowWidget.Y -= mArrowWidget.Height;
                        newRect.Y += mArrowWidget.Height;
                        break;
                    case ArrowWidgetDirections.bottom_right:
                        mArrowWidget.X += newRect.Width; mArrowWidget.Y += newRect.Height;
                        break;
                    case ArrowWidgetDirections.bottom_left:
                        mArrowWidget.X -= mArrowWidget.Width; mArrowWidget.Y += newRect.Height;
                        newRect.X += mArrowWidget.Width;
                        break;
                    default:
                        break;
                }
				
                // Each side is clamped to the screen, and the arrow is moved the opposite way. The
                // final shift of all children then cancels that move, so the arrow keeps its place
                // while the box slides inside the screen.
                if (newRect.X < ownerRect.X)
                {
                    mArrowWidget.X -= (ownerRect.X - newRect.X);
                    newRect.X = ownerRect.X;
                }
			
                if (newRect.Y < ownerRect.Y)
                {
                    mArrowWidget.Y -= (ownerRect.Y - newRect.Y);
                    newRect.Y = ownerRect.Y;
                }
			
                if (newRect.Pt11.X > ownerRect.Pt11.X)
                {
                    mArrowWidget.X -= (ownerRect.Pt11.X - newRect.Pt11.X);
                    newRect.X = ownerRect.Pt11.X - newRect.Width;
                }
			
                if (newRect.Pt11.Y > ownerRect.Pt11.Y)
                {
                    mArrowWidget.Y -= (ownerRect.Pt11.Y - newRect.Pt11.Y);
                    newRect.Y = ownerRect.Pt11.Y - newRect.Height;
                }
            }
            else
            {
                mArrowWidget.Visible = false;
                // Without an arrow the callout is centered on the owner using integer halves, e.g.
                // an owner at x 100, width 200 and a callout 120 wide give x 140.
                newRect.X = mOwnerRect.X + (mOwnerRect.Width / 2) - (textSize.Width / 2);
                newRect.Y = mOwnerRect.Y + (mOwnerRect.Height / 2) - (textSize.Height / 2);
                newRect.Size = textSize;
            }

            mRect = Manager.Singleton.ScaledRect;
			
            // Every child, the arrow included, is moved by the background's offset, which carries
            // the whole callout to newRect.
            Geom2d.Vector delta = newRect.Position - mBack.Position;
			
            for (LinkedListNode<Widget> node = mChilds.First; node != null; node = node.Next)
            {
                node.Value.Position += delta;
            }
        }
		
        /// <summary>
        /// theButton replaces the OK caption and clears its icon only when it is non-empty;
        /// otherwise the button keeps its bound caption and icon.
        /// </summary>
        public static TutorialDescriptionForm Show(string theTitle, string theText, string theButton, Geom2d.Rect ownerRect, bool theShowArrow, bool theCenterAlign)
        {
            TutorialDescriptionForm form;

            form = Manager.Singleton.ActivateForm(TypeName) as TutorialDescriptionForm;

            if (form == null) return form;
			
            form.Title = theTitle;
            form.Text = theText;
            form.OwnerRect = ownerRect;
            form.ShowArrow = theShowArrow;
            form.CenterAlign = theCenterAlign;
            if (!string.IsNullOrEmpty(theButton))
            {
                form.mButton.Text = theButton;
                form.mButton.Icon = null;
            }
            form.UpdateState();
            Manager.Singleton.InvalidateLayout();
            return form;
        }
  
        internal static void Close()
        {
            Manager.Singleton.DeactivateForm(TypeName);
            // Every call through Close, including Escape and a plain OK, moves the tutorial on to
            // its next step.
            TutorialManager.Singleton.ShowNext();
        }
    }
}
