/*
 * Shows one tutorial dialog with a title and one of two layouts: a short text above a stacked list
 * of gift items, or a single large text. It also shows one of three button sets: OK, apply, or
 * yes/no. The static Show activates the form through the manager, keeps it in the static mForm,
 * fills the content and buttons, and then stores the close callback; Active and Close both act on
 * that stored instance. Escape or any button click logs a dialog statistic, deactivates the stored
 * form and calls the callback, passing true only for the apply or yes buttons.
 */
using UnityEngine;

using Logic;
using Common.Statistics;

namespace Gui
{
    public class TutorialBigForm : Form
    {
        public const string TypeName = "TutorialBigForm";
        /// <summary>
        /// One shared instance, set by Show and cleared in OnDeactivate, so only the most recently
        /// shown dialog is tracked by Active and Close.
        /// </summary>
        private static TutorialBigForm mForm = null;

        [Widget.BindWidget("title")]
        protected RichTextWidget mTitleWidget = null;

        [Widget.BindWidget("text")]
        protected RichTextWidget mTextWidget = null;

        [Widget.BindWidget("bigText")]
        protected RichTextWidget mBigTextWidget = null;

        [Widget.BindWidget("btnOk")]
        protected ButtonWidget mOkButtton = null;

        [Widget.BindWidget("btnApply")]
        protected ButtonWidget mApplyButtton = null;
		
        [Widget.BindWidget("YesNoBtn")]
        protected Widget mYesNoButttons = null;

        [Widget.BindWidget("items")]
        protected Widget mItems = null;

        /// <summary>
        /// pApply is true only when the dialog closed through btnApply or yesButton; Escape and
        /// every other button pass false.
        /// </summary>
        public delegate void OnClose(bool pApply);
        /// <summary>
        /// Show assigns this with =, which replaces any earlier handler on a reused instance;
        /// AddCallback appends instead.
        /// </summary>
        public OnClose onCloseCallback;

        public TutorialBigForm()
        {			
            // The exact-type guard makes Reset run here only for this class itself, leaving
            // subclasses to call it from their own constructors.
            if (GetType() == typeof(TutorialBigForm)) Reset();
        }

        public override string GetTypeName() { return TypeName; }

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
                // All three widgets must be bound, otherwise the whole assignment is dropped,
                // including the text itself.
                if (mTextWidget != null && mItems != null && mBigTextWidget != null)
                {
                    mTextWidget.Text = value;
                    // A null or empty text hides only the caption; the item list stays visible, so
                    // gifts can be shown with no caption.
                    mTextWidget.Visible = !string.IsNullOrEmpty(value);

                    mItems.Visible = true;
                    mBigTextWidget.Visible = false;
                }
            }
        }
		
        public string BigText
        {
            get
            {
                return (mBigTextWidget != null) ? mBigTextWidget.Text : string.Empty;
            }
			
            set
            {
                // Mutually exclusive with Text: only the big text widget is shown, and the short
                // text and item list are hidden.
                if (mTextWidget != null && mItems != null && mBigTextWidget != null)
                {
                    mBigTextWidget.Text = value;
                    mTextWidget.Visible = false;

                    mItems.Visible = false;
                    mBigTextWidget.Visible = !string.IsNullOrEmpty(value);
                }
            }
        }

        /// <summary>
        /// Write-only. True swaps OK for the apply button, and either way the yes/no pair is
        /// hidden; all three button widgets must be bound.
        /// </summary>
        public bool Share
        {
            set
            {
                mOkButtton.Visible = !value;
                mApplyButtton.Visible = value;
                mYesNoButttons.Visible = false;
            }
        }
		
        /// <summary>
        /// Show calls this instead of setting Share when a yes/no choice is requested, so theYesNo
        /// takes priority over theShare.
        /// </summary>
        public void SetYesNo()
        {
            mOkButtton.Visible = false;
            mApplyButtton.Visible = false;
            mYesNoButttons.Visible = true;
        }

        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);

            TutorialBigForm from = theWidget as TutorialBigForm;

            if (from != null)
            {
                // Empty
            }

            return this;
        }

        public override void Reset()
        {
            base.Reset();

            mTitleWidget = null;
            mTextWidget = null;
            mItems = null;
        }

        public override Widget Clone()
        {
            return new TutorialBigForm().Copy(this);
        }

        public static bool Active()
        {
            // True only while a form from Show is stored and still visible.
            return mForm != null && mForm.Visible;
        }

        private static void _Clear()
        {
            mForm = null;
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            _Clear();
        }
		
        public override void OnActivate()
        {
            base.OnActivate();

            SocialNetworkApi api = GameCore.getSocialNetworkApi();

            if (api != null)
            {
                // Feeds the social network icon into the apply button as a format argument; this
                // is skipped when no API is available.
                mApplyButtton.Format(new object[] { api.GetIcon() });
            }
        }

        public override void KeyDown(KeyCode key)
        {
            if (key == KeyCode.Escape)
            {
                // Escape is logged under the key's name in place of a button name and is then
                // treated as a decline.
                Statistics.OnDialogEvent(TypeName, null, KeyCode.Escape.ToString());
                Close();

                if (this.onCloseCallback != null)
                    this.onCloseCallback(false);
            }
            else
            {
                base.KeyDown(key);
            }
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            // Base handling runs first, then a click on any button closes the dialog.
            base.OnButtonEvent(theButton, theEvent, theParam);

            if (theEvent == ButtonEvent.Click)
            {
                Statistics.OnDialogEvent(TypeName, null, theButton.Name);
                Close();

                if (this.onCloseCallback != null)
                {
                    // Acceptance is decided by button name alone, e.g. a click on btnOk or on the
                    // no button yields false.
                    this.onCloseCallback((theButton.Name == "btnApply" || theButton.Name == "yesButton"));
                }
            }
        }

        /// <summary>
        /// theGiftsIDs picks the layout: null gives BigText mode, while any list, even an empty
        /// one, gives Text mode plus the gift list.
        /// </summary>
        public static TutorialBigForm Show(string theTitle, string theText, System.Collections.Generic.List<StartupItemDescription> theGiftsIDs, bool theShare, bool theYesNo, OnClose callback)
        {
            mForm = Manager.Singleton.ActivateForm(TypeName, true) as TutorialBigForm;

            // Null is returned when activation fails or yields another form type; mForm is then
            // null as well.
            if (mForm == null) return mForm;

            mForm.Title = theTitle;

            if (theGiftsIDs == null)
            {
                mForm.BigText = theText;
            }
            else
            {
                mForm.Text = theText;

                LogicSession session = GameCore.getSession();

                // Gifts are added only when the list widget is bound and a session exists;
                // otherwise the text still shows, just without items.
                if (mForm.mItems != null && session != null)
                {
                    // Running vertical offset stacks gifts top to bottom, e.g. heights 40 and 50
                    // put three gifts at y 0, 40 and 90.
                    int y = 0;

                    foreach (StartupItemDescription item in theGiftsIDs)
                    {
						Loot.ItemDesc itemDesc = session.itemsCollection.getItemDefaults(item.itemId);

                        TutorialGiftWidget giftWidget = new TutorialGiftWidget();
                        giftWidget.Y = y;
						
                        mForm.mItems.AddChild(giftWidget);
						
                        giftWidget.SetItem(itemDesc);
                        // Height is read after SetItem, and the next gift's Y starts from it.
                        y += giftWidget.Height;
                    }
                }
            }

            if (theYesNo)
            {
                mForm.SetYesNo();
            }
            else
            {
                mForm.Share = theShare;
            }

            mForm.UpdateState();

            // The callback is stored only after the content is set, and KeyDown and OnButtonEvent
            // read it from this instance rather than from mForm.
            mForm.onCloseCallback = callback;

            Manager.Singleton.InvalidateLayout();

            return mForm;
        }

        /// <summary>
        /// Acts on the stored mForm, not on the instance it is called through.
        /// </summary>
        internal static void Close()
        {
            Manager.Singleton.DeactivateForm(mForm);
        }

        public void AddCallback(OnClose callback)
        {
            // Multicast append: every added handler receives the same pApply value.
            this.onCloseCallback += callback;
        }
    }
}
