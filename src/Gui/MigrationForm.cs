/*
 * Shows a dialog with two account buttons, each labelled with a user name and level, plus an
 * avatar image and a cancel button. The static show picks one of two layouts from the ControlType,
 * activates it through Manager, and stores the layout name and control type on the instance.
 * Callers set the three public callback fields, then fill the buttons through SetLeftUserData and
 * SetRightUserData. A click on the left or right button opens a confirmation form, and only an Ok
 * result runs the matching callback and closes the dialog. Any other click runs the exit callback
 * and closes the dialog.
 */
using System;
using UnityEngine;

namespace Gui
{
    public class MigrationForm : Form
    {
        // Классы
        public enum ControlType
        {
            /// <summary>
            /// In Select mode each button confirms its own account; in Free mode the left button
            /// confirms the right-hand account data and the right button asks about a new game.
            /// </summary>
            Select, 
            Free
        }

        /// <summary>
        /// GetTypeName reports this name, but show activates one of the two layout names below
        /// instead.
        /// </summary>
        public const string TypeName = "MigrationForm";
        public const string tMigrationFree = "MigrationFormFree";
        public const string tMigrationSelect = "MigrationFormSelect";
        /// <summary>
        /// Set only by show; an instance made any other way keeps the default, Select.
        /// </summary>
        private MigrationForm.ControlType _controlType;

        [BindWidget("btnCancel")] 
        public ButtonWidget btnCancel { 
            get; 
            private set; 
        }

        [BindWidget("txtTitle")] 
        public RichTextWidget txtTitle { 
            get; 
            private set; 
        }

        [BindWidget("btnLeft")] 
        public ButtonWidget btnLeft { 
            get; 
            private set; 
        }

        [BindWidget("btnRight")] 
        public ButtonWidget btnRight { 
            get; 
            private set; 
        }

        [BindWidget("imgUserIcon")] 
        protected ImageWidget _imgUserIcon;

        /// <summary>
        /// Kept so OnButtonEvent can pass the same name and level to the confirmation form.
        /// </summary>
        private string _leftUserName;
        private string _leftUserLevel;
        private string _rightUserName;
        private string _rightUserLevel;

        /// <summary>
        /// Stays empty until show fills it in, and close deactivates by this name.
        /// </summary>
        private string _currentTypeName = String.Empty;
        /// <summary>
        /// Callers assign these after show; a left or right click whose callback is null falls
        /// through to the exit branch and just closes the form.
        /// </summary>
        public Action btnLeftCallback = null;
        public Action btnRightCallback = null;
        public Action btnExitCallback = null;

        public MigrationForm()
        {
            // Reset runs only when the runtime type is exactly MigrationForm.
            if (GetType() == typeof(MigrationForm))
                Reset();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public void close()
        {
            Manager.Singleton.DeactivateForm(_currentTypeName);
        }


        /// <summary>
        /// A null image is logged but still assigned, so the icon is cleared rather than kept.
        /// </summary>
        public void SetAvatar(Graphics.Image avatarImage)
        {
            if (avatarImage == null)
            {               
                OSXNative.LogStrW("GameCenter user avatar == NULL");
            }
            _imgUserIcon.Image = avatarImage;
        }

        public void SetLeftUserData(string userName, string userLevel)
        {
            _leftUserName = userName;
            _leftUserLevel = userLevel;

            // The left name is shown as given, while SetRightUserData shortens its name through
            // the helper first.
            btnLeft.Format(new object[] { _leftUserName, _leftUserLevel });
        }

        public void SetRightUserData(string userName, string userLevel)
        {
            _rightUserName = userName;
            _rightUserLevel = userLevel;
            string shortUserName = Helper.getEllipsisWidgetText(8, _rightUserName, false, 0);
            btnRight.Format(new object[] { shortUserName, _rightUserLevel });
        }


        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {

            if (theEvent == ButtonEvent.Click)
            {
                if (theButton == btnLeft && btnLeftCallback != null)
                {
                    string userName;
                    string userLevel;
                    // The Select branch prefixes the left name with "Player_" and shortens it; the
                    // Free branch passes the right-hand user's raw name and level.
                    if (this._controlType == MigrationForm.ControlType.Select)
                    {
                        userName = Helper.getEllipsisWidgetText(30, "Player_" + _leftUserName, false, 0); 
                        userLevel = _leftUserLevel;
                    }
                    else
                    {
                        userName = _rightUserName;
                        userLevel = _rightUserLevel;
                    }


                    // The callback and close run only on an Ok result; any other result leaves
                    // this dialog open.
                    FBSureAccountForm.show(userName, userLevel, (result) =>
                    {
                        if (result.FormResult == FBSureAccountForm.FormResults.Ok)
                        {
                            btnLeftCallback();
                            this.close();
                        }
                    });
                }
                else if (theButton == btnRight && btnRightCallback != null)
                {
                    OSXNative.LogStrW(string.Concat("ControlTYPE == " , this._controlType));
                    if (this._controlType == MigrationForm.ControlType.Select)
                    {
                        String userName = Helper.getEllipsisWidgetText(30, "Player_" + _rightUserName, false, 0);

                        FBSureAccountForm.show(userName, _rightUserLevel, (result) =>
                        {
                            if (result.FormResult == FBSureAccountForm.FormResults.Ok)
                            {
                                btnRightCallback();
                                this.close();
                            }
                        });
                    }
                    else
                    {
                        // In Free mode the right button does not show an account at all, only the
                        // new-game question.
                        FBSureAccountForm.showAskNewGame((result) =>
                        {
                            if (result.FormResult == FBSureAccountForm.FormResults.Ok)
                            {
                                btnRightCallback();
                                this.close();
                            }
                        });
                    }
                }
                else
                {
                    // Reached by the cancel button, any other button, or a left or right click
                    // with no callback set.
                    if (btnExitCallback != null)
                        btnExitCallback();

                    close();
                }
            }

        }


        /// <summary>
        /// A control type outside the switch leaves the name empty, and show then returns null
        /// without activating anything.
        /// </summary>
        public static MigrationForm show(MigrationForm.ControlType controlType)
        {
            string formTypeName = string.Empty;

            switch (controlType)
            {
                case MigrationForm.ControlType.Select:
                    formTypeName = tMigrationSelect;
                    break;
                case MigrationForm.ControlType.Free:
                    formTypeName = tMigrationFree;
                    break;
            }
            OSXNative.LogStr("Show MigrationForm dialog: controlType=" + controlType);

            MigrationForm instance = null;
            if (formTypeName != String.Empty)
            {
                instance = Manager.Singleton.ActivateForm(formTypeName, true) as MigrationForm;
                // Recording the layout name lets close deactivate the same form that was
                // activated.
                instance._currentTypeName = formTypeName;
                instance._controlType = controlType;
            }

            return instance;
        }
    }
}
