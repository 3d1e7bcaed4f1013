/*
 * Generic message box. Show activates the form and sets its text, optionally formatted as a
 * TextManager template with parameters. It then stores the callback and sets btnMode, which makes
 * one of three button groups visible, or none. Any button click deactivates the box and, when a
 * callback is set, reports which button was pressed, decided by the button's name.
 */
using UnityEngine;


namespace Gui
{
    public class SimpleMessageBox : Form
    {
        public enum Button
        {
            Unknown,
            Ok,
            Yes,
            No,
            Cancel
        }

        /// <summary>
        /// Receives Unknown when the clicked button's name matches none of the four known names.
        /// </summary>
        public delegate void msgBoxClosed(Button btn);

		public new const string TypeName = "SimpleMessageBox";

		[BindWidget("text")]
        protected RichTextWidget mTextWidget = null;

        /// <summary>
        /// Stays Unknown until set; Unknown hides all three button groups.
        /// </summary>
        private ButtonsMode _btnMode = ButtonsMode.Unknown;

        /// <summary>
        /// Replaced by every Show call; when it is null, clicks only close the box.
        /// </summary>
        public msgBoxClosed closeCallback;

        public enum ButtonsMode
        {
            Unknown,
            Ok,     // just ok
            YesNo,  // Yes & No
            YesNoCancel
        }

		public SimpleMessageBox()
		{
			if (this.GetType() == typeof(SimpleMessageBox))
			{
				this.Reset();
			}
		}

        public ButtonsMode btnMode
        {
            get
            {
                return _btnMode;
            }
            set
            {
                _btnMode = value;
                // The groups are looked up by name on every set, and any group that is missing is
                // skipped.
                Widget btnOk = this.FindWidget("OkBtn");
                Widget btnYesNo = this.FindWidget("YesNoBtn");
                Widget btnYesNoCancel = this.FindWidget("YesNoCancelBtn");

                switch (_btnMode)
                {
                    case ButtonsMode.Ok:
                        if (btnOk != null)
                        {
                            btnOk.Visible = true;
                        }
                        if (btnYesNo != null)
                        {
                            btnYesNo.Visible = false;
                        }
                        if (btnYesNoCancel != null)
                        {
                            btnYesNoCancel.Visible = false;
                        }
                        break;
                    case ButtonsMode.YesNo:
                        if (btnOk != null)
                        {
                            btnOk.Visible = false;
                        }
                        if (btnYesNo != null)
                        {
                            btnYesNo.Visible = true;
                        }
                        if (btnYesNoCancel != null)
                        {
                            btnYesNoCancel.Visible = false;
                        }
                        break;
                    
                    case ButtonsMode.YesNoCancel:
                        if (btnOk != null)
                        {
                            btnOk.Visible = false;
                        }
                        if (btnYesNo != null)
                        {
                            btnYesNo.Visible = false;
                        }
                        if (btnYesNoCancel != null)
                        {
                            btnYesNoCancel.Visible = true;
                        }
                        break;

                    default:
                        if (btnOk != null)
                        {
                            btnOk.Visible = false;
                        }
                        if (btnYesNo != null)
                        {
                            btnYesNo.Visible = false;
                        }
                        if (btnYesNoCancel != null)
                        {
                            btnYesNoCancel.Visible = false;
                        }
                        break;
                }

            }

        }

        public string Text
        {
            get
            {
                // Reads as an empty string, and writes are ignored, when no text widget is bound.
                return mTextWidget != null ? mTextWidget.Text : string.Empty;
            }
            set
            {
                if (mTextWidget != null)
                {
                    mTextWidget.Text = value;
                }
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override Widget Copy(Widget theWidget)
        {
            // Adds nothing beyond base.Copy and returns the target itself. Clone relies on this to
            // return a new box filled from this one.
            base.Copy(theWidget);
            SimpleMessageBox newEdit = theWidget as SimpleMessageBox;
            if (newEdit != null)
            {
            }
            return this;
        }


        public override Widget Clone()
        {
            return (new SimpleMessageBox()).Copy(this);
        }

        public override void OnButtonEvent( ButtonWidget theButton, ButtonEvent theEvent, System.Object theParam)
		{
			
			if ( theEvent == ButtonEvent.Click )
			{
                // The box is deactivated by its widget Name before the callback runs.
                Manager.Singleton.DeactivateForm(Name);

                if (closeCallback != null)
                {
                    Button button = Button.Unknown;

                    // The pressed button is identified only by name: "ok_button" maps to Ok,
                    // "yes_button" to Yes, and so on.
                    if (theButton.Name == "ok_button")
                    {
                        button = Button.Ok;
                    }
                    else if (theButton.Name == "yes_button")
                    {
                        button = Button.Yes;
                    }
                    else if (theButton.Name == "no_button")
                    {
                        button = Button.No;
                    }
                    else if (theButton.Name == "cancel_button")
                    {
                        button = Button.Cancel;
                    }

                    closeCallback(button);
                }
			}
		}

        static public SimpleMessageBox Show(string theText, bool isTemplate)
        {
            // Uses Ok mode with no callback and null template parameters.
            return Show(theText, isTemplate, ButtonsMode.Ok, null, null);
        }

        static public SimpleMessageBox Show(string theText, bool isTemplate, ButtonsMode btnMode, msgBoxClosed callback, params object[] templateParams)
        {
            SimpleMessageBox popup = Manager.Singleton.ActivateForm(TypeName, true) as SimpleMessageBox;

            if (popup != null)
            {
                // With isTemplate the text goes through ParseAndFormat with templateParams;
                // otherwise it is shown as given.
                popup.mTextWidget.Format(isTemplate ? Common.TextManager.Singleton.ParseAndFormat(theText, templateParams) : theText);
                popup.closeCallback = callback;
                // Setting btnMode toggles the button groups. UpdateState and InvalidateLayout then
                // apply those visibility changes.
                popup.btnMode = btnMode;

                popup.UpdateState();
                Manager.Singleton.InvalidateLayout();
            }

            return popup;
        }
    }
}
