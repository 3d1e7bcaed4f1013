/*
 * Tab button that keeps a separately named close button moving with its pressed look. The close
 * button is looked up by name in the parent when the tab is added, and looked up again on a state
 * update whenever the stored name and the found widget disagree. On each state update, the close
 * button is shifted by the press offset when the tab enters the pressed state and shifted back
 * when it leaves it.
 */
using Common;
using Gui;
using Graphics;
using Geom2d;

namespace Gui
{
    public class TabWidget : AnimatedButtonWidget
    {
        public new const string TypeName = "tab";
        [BindAttribute("close_button")]
        protected string	mCloseButtonName = string.Empty;
        protected Widget mCloseButton = null;
            
        public TabWidget()
        {
            // Reset runs here only when the object is exactly a TabWidget, so a derived type's
            // constructor is left to make its own reset call.
            if (this.GetType() == typeof(TabWidget))
                this.Reset();
        }

        public Widget CloseButton { get { return mCloseButton; } set { mCloseButton = value; } }

        public override string GetTypeName() { return TypeName; }

        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);
            TabWidget tabWidget = theWidget as TabWidget;
            if (tabWidget != null)
            {
                // Only the name is copied, not the widget reference; a copy finds its own close
                // button when it is added to a parent.
                mCloseButtonName = tabWidget.mCloseButtonName;
            }
            return this;
        }

        public override void Reset()
        {
            base.Reset();

            mCloseButton = null;
            mCloseButtonName = string.Empty;
        }

        public override Widget Clone()
        {
            return new TabWidget().Copy(this);
        }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();

            // find a button inside our parent
            mCloseButton = Parent.FindWidget(mCloseButtonName);
        }

        public override void OnUpdateState()
        {
            if(mCloseButton != null)
            {
                // GetState gives the new state while mState still holds the old one until
                // base.OnUpdateState runs below, so these two tests catch the moves into and out
                // of Pressed. Each offset is then applied exactly once per press.
                ButtonState state = GetState();

                if(state == ButtonState.Pressed && mState != ButtonState.Pressed)
                    mCloseButton.Position += mPressOffset;

                if(state != ButtonState.Pressed && mState == ButtonState.Pressed)
                    mCloseButton.Position -= mPressOffset;
            }

            base.OnUpdateState();

            // search for the child again
            if (mCloseButton == null ? mCloseButtonName.Length != 0 : mCloseButtonName != mCloseButton.Name)
                mCloseButton = Parent.FindWidget(mCloseButtonName);
        }

    } // class TabWidget

} // namespace Gui
