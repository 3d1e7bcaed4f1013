/*
 * Dialog for creating or renaming a clan. show switches to Edit mode and prefills the fields when
 * both names are given, and uses New mode otherwise. _init prices the action button from the clan
 * create or rename shop lot, caps field lengths from the base coefficients, and keeps a preview
 * line of "[short name]" plus the player's name up to date as the short name changes. The action
 * button checks minimum lengths and passes the names to the ActionResult callback.
 */
using System;

using Logic;

using UnityEngine;

namespace Gui
{
    public class ClanEditForm : Form
    {
        public const string TypeName = "ClanEditForm";

        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ClanEditForm));

        /// <summary>
        /// A leader name longer than 25 characters is shown as 22 characters plus "...", which
        /// makes 25.
        /// </summary>
        private const int _nameLengthLimit = 25;

        [Widget.BindWidget("plank")]
        protected ImageWidget _plank;

        [Widget.BindWidget("globalCloseBtn")]
        protected ButtonWidget _closeBtn;

        [Widget.BindWidget("actionBtn")]
        protected ButtonWidget _actionBtn;

        [Widget.BindWidget("fullName")]
        protected EditWidget _fullName;

        [Widget.BindWidget("smallName")]
        protected EditWidget _smallName;

        [Widget.BindWidget("liderName")]
        protected RichTextWidget _liderName;

        /// <summary>
        /// The names given in Edit mode, kept so unchanged names can be detected on submit.
        /// </summary>
        private string _fullNameParam = String.Empty;
        private string _smallNameParam = String.Empty;

        private ActionResult _action;

        private EditMode _iEditMode = EditMode.New;

        public ClanEditForm()
        {
            if (this.GetType() == typeof(ClanEditForm))
                Reset();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public void close()
        {
            Manager.Singleton.DeactivateForm(GetTypeName());
        }

        public static ClanEditForm show(ActionResult action)
        {
            return ClanEditForm.show(String.Empty, String.Empty, action);
        }

        public static ClanEditForm show(string fullName, string smallName, ActionResult action)
        {
            ClanEditForm _form = Manager.Singleton.ActivateForm(TypeName, true) as ClanEditForm;
            if (_form != null)
            {
                _form._action = action;

                // Both names must be non-empty for Edit mode; if either is empty, the form opens
                // in New mode.
                if (fullName != String.Empty && smallName != String.Empty)
                {
                    _form._fullName.Text = fullName;
                    _form._smallName.Text = smallName;

                    _form._fullNameParam = fullName;
                    _form._smallNameParam = smallName;

                    _form._iEditMode = EditMode.Edit;
                }
                else
                {
                    _form._iEditMode = EditMode.New;
                }

                _form._init();
            }
            return _form;
        }

        protected void _init()
        {
            LogicSession session = GameCore.getSession();

            SharedTypes.ItemForCredits2 actionItem = null;

            // The mode picks the lot (rename or create) and the button text.
            switch (_iEditMode)
            {
                case EditMode.Edit:
                    {
                        actionItem = session.playerData.itemsForCredits.getLotDataByItemId(session.baseCoefficients.clan_renameItemId);
                        _actionBtn.TextId = "CEFT_BtnActionRename";
                    } break;

                case EditMode.New:
                    {
                        actionItem = session.playerData.itemsForCredits.getLotDataByItemId(session.baseCoefficients.clan_createItemId);
                        _actionBtn.TextId = "CEFT_BtnActionBuy";
                        
                    } break;
            }

            // With no lot found, the button shows the gold icon and a price of 0.
            if (actionItem != null)
            {
                _actionBtn.Format(new object[] { 
                        Logic.ShopHelper.getPriceIconId(actionItem.credits),
                        actionItem.actualPrice});
            }
            else
            {
                _actionBtn.Format(new object[] { 
                        Logic.ShopHelper.getPriceIconId(false),
                        0});
            }

            // The preview is blank until the handler below fills it.
            _liderName.Format(new object[] { String.Empty, String.Empty });

            EditListener _eventHandler = new EditListener(
                delegate(EditWidget theEdit,  EditEvent  theEvent,  object theParam)
                {
                    if (theEvent == EditEvent.Changed)
                    {
                        string name = session.playerData.description.name;
                        
                        if(name.Length>_nameLengthLimit)
                        {
                            // For example, a 30-character name becomes its first 22 characters
                            // plus "...".
                            name = name.Substring(0, _nameLengthLimit-3);
                            name += "...";
                        }
                        
                        _liderName.Format(new object[] { 
                            String.Format("[{0}]", _smallName.Text),
                            name});
                    }
                    return true;
                });
            // The handler is subscribed to the short-name field only, so editing the full name
            // does not refresh the preview.
            _smallName.Listener += _eventHandler;

            _fullName.LengthLimit = session.baseCoefficients.clan_fullNameSymbolsMaxCount;
            _smallName.LengthLimit = session.baseCoefficients.clan_shortNameSymbolsMaxCount;

            // Called once at once so the preview shows any prefilled short name.
            _eventHandler(_smallName, EditEvent.Changed, null);
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);

            LogicSession session = GameCore.getSession();

            // The session is fetched before this check, but only clicks go further.
            if (theEvent != ButtonEvent.Click)
                return;

            if (theButton == _closeBtn)
            {
                close();
            }
            else if (theButton == _actionBtn && _action != null)
            {
                string fullName = _fullName.Text.Trim();
                string smallName = _smallName.Text.Trim();

                // Lengths are checked after trimming. With a minimum of 3, for example, "  ab "
                // becomes "ab" (2 characters) and shows the error.
                if (fullName.Length >= session.baseCoefficients.clan_fullNameSymbolsMinCount &&
                    smallName.Length >= session.baseCoefficients.clan_shortNameSymbolsMinCount)
                {
                    if (_iEditMode == EditMode.Edit)
                    {
                        // In Edit mode an unchanged name becomes empty, so the callback gets only
                        // what changed; renaming only the short name passes an empty fullName.
                        fullName = fullName == _fullNameParam ? String.Empty : fullName;
                        smallName = smallName == _smallNameParam ? String.Empty : smallName;
                    }

                    // If nothing changed, the callback is skipped, but the form still closes.
                    if (fullName != String.Empty || smallName != String.Empty)
                    {
                        _action(fullName, smallName);
                    }
                    close();
                }
                else
                {
                    // The error is shown in a separate message form, and this one stays open.
                    showError("CEFT_ErrorMessageL");
                }
            }
        }

        protected void showError(string msg)
        {
            InfoMessageForm _frm = InfoMessageForm.show();
            _frm.setTitle("CEFT_ErrorMessageTitle");
            _frm.setText(msg);

            _frm.init(
                InfoMessageForm.DialogMode.OkOnly,
                InfoMessageForm.BackType.Princess,
                delegate(InfoMessageForm.InfoButton button)
                {
                    // The OK handler only writes a log line.
                    Debug.LogError("ok");
                },
                null);

            return;
        }

        public delegate void ActionResult(string fullName, string smallName);

        enum EditMode
        {
            New,
            Edit
        }
    }
}
