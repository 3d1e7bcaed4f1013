/*
 * Shows a form for gagging or ungagging one chat player, and keeps a static map from client id to
 * gag end time that isBanned reads. Show first deactivates any open copy, activates the form only
 * when the session's player description has isPrentice set, stores the target with _initData and
 * lays out the widgets with _update. _update picks gag or ungag mode from isBanned. In gag mode,
 * every edit to the duration box is parsed into seconds, which enables the apply button. Apply
 * opens a yes/no box whose Yes callback updates the local map, calls changeGag on the server
 * location and closes the form.
 */
using UnityEngine;
using System.Collections.Generic;
using Logic;
using SharedTypes;
using Common.Logger;
using ZENRAVIA.Server;

namespace Gui
{
    public class BanChatForm : Form
    {
        public const string TypeName = "ban_chat_form";

        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(BanChatForm));
        /// <summary>
        /// Maps client id to the gag end time as returned by TimeManager.getFutureTimeFromSeconds.
        /// It is created on the first gag set from this client, so null means no gags are recorded
        /// yet.
        /// </summary>
        private static Dictionary<int, int> _gagPlayers = null;
        private static Common.Logger.Logger _logger
        {
            get
            {
                return _log;
            }
        }

        /// <summary>
        /// A gag counts as active while the current time is at or before the stored end. An expired
        /// entry is removed during the check, so calls also prune the map. A clientId of -1, a null
        /// or empty map, or an unknown id all give false.
        /// </summary>
        public static bool isBanned(int clientId)
        {
            bool result = false;

            if (clientId != -1)
            {

                if (_gagPlayers != null && _gagPlayers.Count != 0)
                {
                    int end;
                    if (_gagPlayers.TryGetValue(clientId, out end))
                    {
                        if (ZENRAVIA.Server.Times.TimeManager.getUnixTime() <= end)
                        {
                            result = true;
                        }
                        else
                        {
                            _gagPlayers.Remove(clientId);
                        }
                    }
                }
            }
            return result;
        }

        private Logic.LogicSession _session;
        /// <summary>
        /// True when the form sets a gag, false when it lifts one. It is chosen in _update and read
        /// by the apply button state and the confirmation callback.
        /// </summary>
        private bool _formBanState;

        private string _nickName = string.Empty;

        /// <summary>
        /// Stays -1 until _initData runs; isBanned never reports -1 as gagged.
        /// </summary>
        private int _clientId = -1;

        /// <summary>
        /// Gag length in seconds. int.MinValue marks no valid duration, and only a successful
        /// _parseTime leaves a positive value here.
        /// </summary>
        private int _gagTime = int.MinValue;

        #region Widgets
        [BindWidget("form_header")]
        private RichTextWidget _header;

        [BindWidget("nick_name")]
        private RichTextWidget _nickNameWidget;

        [BindWidget("time_gag")]
        private RichTextWidget _gagTimeTxt;

        [BindWidget("applyButton")]
        private ButtonWidget _applyBtn;

        [BindWidget("globalCloseBtn")]
        private ButtonWidget _closeFormBtn;

        [BindWidget("edit_image")]
        protected ImageWidget _editImage;

        [BindWidget("edit_time")]
        protected EditWidget _editTime;
        #endregion Widgets

        /// <summary>
        /// Reset runs only when the exact type is BanChatForm, so constructing a derived type skips
        /// it here.
        /// </summary>
        public BanChatForm()
        {
            if (GetType() == typeof(BanChatForm))
            {
                Reset();
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void OnActivate()
        {
            base.OnActivate();

            // While the form is active, a hero description update closes it once the player no
            // longer has isPrentice.
            GameCore.getSession().heroDescUpdated += _onUpdateHeroDescription;
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            // Removes both handlers. The edit listener is only added by _update in gag mode.
            GameCore.getSession().heroDescUpdated -= _onUpdateHeroDescription;
            _editTime.Listener -= _onChangeTime;
        }

        void _onUpdateHeroDescription()
        {
            if (!_session.playerData.description.isPrentice)
            {
                Close();
            }
        }

        public static void Show(string nickName, int clientId)
        {
            // Close runs before the session check, so a refused Show still closes an earlier
            // instance.
            Close();

            Logic.LogicSession session = GameCore.getSession();

            if (session != null && session.playerData.description.isPrentice)
            {
                BanChatForm form = Manager.Singleton.ActivateForm(TypeName, true) as BanChatForm;
                if (form != null)
                {
                    // _initData must come before _update, which reads _nickName and _clientId.
                    form._initData(session, nickName, clientId);
                    form._update();
                }
            }
        }

        private void _initData(Logic.LogicSession session, string nickName, int clientId)
        {
            _session = session;
            _nickName = nickName;
            _clientId = clientId;
        }

        private void _update()
        {
            _nickNameWidget.Format(_nickName);

            // A gagged target gets the ungag layout with the duration editor hidden. Otherwise the
            // gag layout is shown, the editor is visible and its change listener is attached.
            if (isBanned(_clientId))
            {
                _header.TextId = "UNGAG_Header";

                _gagTimeTxt.Visible = false;

                _formBanState = false;

                _editImage.Visible = false;
                _editTime.Visible = false;
            }
            else
            {
                _header.TextId = "GAG_Header";

                _gagTimeTxt.Visible = true;

                _formBanState = true;

                _editImage.Visible = true;
                _editTime.Visible = true;

                _editTime.Listener += _onChangeTime;

            }

            _updateApplyBtnState();
        }

        /// <summary>
        /// Only Changed events re-evaluate the apply button; the listener always returns true.
        /// </summary>
        private bool _onChangeTime(EditWidget theEdit, EditEvent theEvent, object theParam)
        {
            if (theEvent == EditEvent.Changed)
            {
                _updateApplyBtnState();
            }

            return true;
        }

        private void _updateApplyBtnState()
        {
            // Cleared first, so in ungag mode _gagTime is still int.MinValue when the apply path
            // reads it.
            _gagTime = int.MinValue;

            _applyBtn.Enabled = !_formBanState;

            if (_formBanState)
            {
                _applyBtn.TextId = "GAG_Set";
                // In gag mode the button is enabled only when the edit text parses to a positive
                // number of seconds.
                _applyBtn.Enabled = _parseTime();
            }
            else
            {
                _applyBtn.TextId = "UNGAG_Set";
                _applyBtn.Enabled = true;
            }
        }

        /// <summary>
        /// Parses text such as "1d2h30m" without regard to case. Digits collect in strNum, and each
        /// d, h or m turns the pending digits into that unit. For example, 30*60 + 2*3600 + 1*86400
        /// = 95400 seconds. The parse returns false for a unit repeated after a positive value, for
        /// a letter with no digits before it, and for any other character, including spaces.
        /// Trailing digits with no letter are ignored, so "90" alone gives 0 and false.
        /// </summary>
        private bool _parseTime()
        {
            _gagTime = int.MinValue;

            string t = _editTime.Text;
            if (!string.IsNullOrEmpty(t))
            {
                t = t.ToLower();

                int day = 0;
                int hour = 0;
                int min = 0;
                string strNum = string.Empty;
                for (int i = 0; i < t.Length; ++i)
                {
                    char ch = t[i];
                    if (char.IsDigit(ch))
                    {
                        strNum += ch;
                    }
                    else
                    {
                        switch (ch)
                        {
                            case 'd':
                                {
                                    if (day > 0)
                                    {
                                        return false;
                                    }

                                    if (!int.TryParse(strNum, out day))
                                    {
                                        return false;
                                    }
                                    strNum = string.Empty;
                                }
                                break;

                            case 'h':
                                {
                                    if (hour > 0)
                                    {
                                        return false;
                                    }

                                    if (!int.TryParse(strNum, out hour))
                                    {
                                        return false;
                                    }
                                    strNum = string.Empty;
                                }
                                break;

                            case 'm':
                                {
                                    if (min > 0)
                                    {
                                        return false;
                                    }

                                    if (!int.TryParse(strNum, out min))
                                    {
                                        return false;
                                    }
                                    strNum = string.Empty;
                                }
                                break;

                            default:
                                {
                                    day = 0;
                                    hour = 0;
                                    min = 0;

                                    return false;
                                }
                        }
                    }
                }

                _gagTime = min * 60 + hour * 3600 + day * 60 * 60 * 24;
            }

            // Empty text leaves int.MinValue, so the result is false.
            return _gagTime > 0;
        }

        public static void Close()
        {
            Manager.Singleton.DeactivateForm(TypeName);
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);

            // Only clicks act; other button events only reach the base handler.
            if (theEvent != ButtonEvent.Click)
                return;

            if (theButton == _closeFormBtn)
            {
                Close();
            }
            else if (theButton == _applyBtn)
            {
                _onClickApplyButton();
            }
        }

        private void _onClickApplyButton()
        {
            InfoMessageTask messageBox = new InfoMessageTask(InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Princess);
            messageBox.setTitle("MT_Warning");

            // Splits the seconds for the confirmation text. For example, 95400 becomes 1 day, 2
            // hours and 30 minutes.
            System.TimeSpan ts = System.TimeSpan.FromSeconds(_gagTime);

            messageBox.setText(_formBanState ? "GAG_Confirm" : "UNGAG_Confirm", _nickName, ts.Days, ts.Hours, ts.Minutes);
            messageBox.setButtonsCallback(delegate(InfoMessageForm.InfoButton button)
            {
                // isPrentice is checked again when the answer arrives, because the player's
                // description can change while the dialog is open. No, or a lost flag, changes
                // nothing.
                if (_session.playerData.description.isPrentice && button == InfoMessageForm.InfoButton.Yes)
                {
                    if (_formBanState)
                    {
                        if (_gagPlayers == null)
                        {
                            _gagPlayers = new Dictionary<int, int>();
                        }

                        // The local map is updated before the server call, so isBanned reflects
                        // the new state right away on this client.
                        _gagPlayers[_clientId] = ZENRAVIA.Server.Times.TimeManager.getFutureTimeFromSeconds(_gagTime);
                    }
                    else
                    {
                        if (_gagPlayers != null)
                        {
                            _gagPlayers.Remove(_clientId);
                        }
                    }

                    _session.serverLocation.changeGag(_clientId, _nickName, _formBanState, _gagTime);

                    Close();
                }
            }
            );
            // The dialog is queued as a session task. The callback reads the form's fields when a
            // button is pressed, not when the dialog is built.
            _session.addTask(messageBox);
        }
    }
}
