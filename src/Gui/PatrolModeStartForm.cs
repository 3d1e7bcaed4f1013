using System;
using System.Collections.Generic;

using Logic;
using SharedTypes;
using Shared.GlobalImpacts;

namespace Gui
{
    /// <summary>
    /// Starts a patrol: the player picks a length, then presses start and confirms. A patrol is
    /// started this way only under a running premium account licence (updateStateByLicense);
    /// without it the start button stays disabled and the form offers the licence, or a patrol
    /// paid by watching a video when one is available. Only one instance is open at a time.
    /// </summary>
    public class PatrolModeStartForm : Form
    {
        public new const string TypeName = "PatrolModeStartForm";

        private const GlobalImpactsIds PATROL_LICENSE = GlobalImpactsIds.GlobalLicensePremiumAccount;

        private static PatrolModeStartForm _form = null;

        [Widget.BindWidget("globalCloseBtn")]
        protected ButtonWidget _closeBtn;

        [Widget.BindWidget("cancelBtn")]
        protected ButtonWidget _cancelBtn;

        [Widget.BindWidget("startBtn")]
        protected ButtonWidget _startBtn;

        [Widget.BindWidget("videoBtn")]
        protected ButtonWidget _videoBtn;

        [Widget.BindWidget("licenseBtn")]
        protected ButtonWidget _licenseBtn;

        [Widget.BindWidget("licenseText")]
        protected RichTextWidget _licenseText;

        [Widget.BindWidget("timeSelectHighlight")]
        protected Widget _timeSelectHighlight;

        [Widget.BindWidget("startHighlight")]
        protected Widget _startHighlight;

        /// <summary>
        /// Length buttons by name, in the order of the layout.
        /// </summary>
        private static readonly KeyValuePair<string, PatrolModeLength>[] _lengthButtons = new KeyValuePair<string, PatrolModeLength>[]
        {
            new KeyValuePair<string, PatrolModeLength>("time1Btn", PatrolModeLength.OneHour),
            new KeyValuePair<string, PatrolModeLength>("time3Btn", PatrolModeLength.ThreeHours),
            new KeyValuePair<string, PatrolModeLength>("time6Btn", PatrolModeLength.SixHours),
            new KeyValuePair<string, PatrolModeLength>("time12Btn", PatrolModeLength.TwelveHours),
            new KeyValuePair<string, PatrolModeLength>("time24Btn", PatrolModeLength.Day),
        };

        private Dictionary<ButtonWidget, PatrolModeLength> _timeButtons = new Dictionary<ButtonWidget, PatrolModeLength>();

        private PatrolModeLength _length = PatrolModeLength.Unknown;

        private bool _hasLicense;

        private HighlightBlinker _timeSelectBlinker;
        private HighlightBlinker _startBlinker;

        public PatrolModeStartForm()
        {
            if (GetType() == typeof(PatrolModeStartForm))
                Reset();
        }

        public override void Reset()
        {
            base.Reset();
            _timeSelectBlinker = new HighlightBlinker(on => _setVisible(_timeSelectHighlight, on));
            _startBlinker = new HighlightBlinker(on => _setVisible(_startHighlight, on));
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        /// <summary>
        /// Blinks the row of length buttons for a guide script.
        /// </summary>
        public IBlinker timeSelectBlinker
        {
            get { return _timeSelectBlinker; }
        }

        /// <summary>
        /// Blinks the start button for a guide script.
        /// </summary>
        public IBlinker startBlinker
        {
            get { return _startBlinker; }
        }

        /// <summary>
        /// The chosen length; Unknown until the player picks one.
        /// </summary>
        public PatrolModeLength length
        {
            get { return _length; }
        }

        public static PatrolModeStartForm Show()
        {
            if (_form == null)
            {
                _form = Manager.Singleton.ActivateForm(TypeName, true) as PatrolModeStartForm;
                if (_form != null)
                {
                    LogicSession session = GameCore.getSession();
                    _form.updateStateByLicense(session != null && session.playerData != null ? session.playerData.description : null);
                    Goto.GotoManager.instance.onShowPatrolStartForm(_form);
                }
            }
            return _form;
        }

        public static void Close()
        {
            if (_form != null)
                Manager.Singleton.DeactivateForm(_form);
        }

        public override void OnBindWidget(Widget theChild)
        {
            base.OnBindWidget(theChild);
            foreach (KeyValuePair<string, PatrolModeLength> kvp in _lengthButtons)
            {
                ButtonWidget button = theChild as ButtonWidget;
                if (button != null && button.Name == kvp.Key)
                    _timeButtons[button] = kvp.Value;
            }
        }

        public override void OnDeactivate()
        {
            _timeSelectBlinker.blinking = false;
            _startBlinker.blinking = false;
            _form = null;
            base.OnDeactivate();
        }

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);
            _timeSelectBlinker.update(theDelta);
            _startBlinker.update(theDelta);
        }

        /// <summary>
        /// The licence check: the player may start a patrol from this form only while the hero
        /// holds a running premium account licence. Without one (or without a hero) the start
        /// button is disabled, and the licence offer and the video button are shown instead.
        /// </summary>
        public void updateStateByLicense(HeroDescription desc)
        {
            GlobalImpacts.GlobalImpactDescription license;
            _hasLicense = desc != null && GlobalImpacts.licenseIsPresent(desc.licenses, PATROL_LICENSE, out license);

            _setVisible(_licenseText, !_hasLicense);
            _setVisible(_licenseBtn, !_hasLicense);
            _setVisible(_videoBtn, !_hasLicense && global::Tablet.IronsourceManager.VideoIsAvailable);
            _updateButtons();
        }

        /// <summary>
        /// The server refused the start: the player may leave the form again.
        /// </summary>
        public void activateCancelBtn()
        {
            _cancelBtn.Enabled = true;
            _closeBtn.Enabled = true;
            _updateButtons();
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);
            if (theEvent != ButtonEvent.Click)
                return;

            PatrolModeLength length;
            if (theButton == _closeBtn || theButton == _cancelBtn)
            {
                Close();
            }
            else if (_timeButtons.TryGetValue(theButton, out length))
            {
                _length = length;
                _updateButtons();
                Goto.GotoManager.instance.onPatrolTimeSelected(this);
            }
            else if (theButton == _startBtn)
            {
                _onStart();
            }
            else if (theButton == _videoBtn)
            {
                if (_length != PatrolModeLength.Unknown)
                    GameCore.getSession().addTask(new GetPatrolVideoRewardTask(_length));
            }
            else if (theButton == _licenseBtn)
            {
                LicenseMinishopForm.show(PATROL_LICENSE);
            }
        }

        /// <summary>
        /// Asks for confirmation, then sends the start request; the server answers by opening the
        /// patrol process form (or, when it refuses, through activateCancelBtn). The form cannot
        /// be left while the request is on its way.
        /// </summary>
        private void _onStart()
        {
            if (!_hasLicense || _length == PatrolModeLength.Unknown)
                return;

            PatrolModeLength length = _length;
            InfoMessageForm confirm = InfoMessageForm.show();
            confirm.setTitle("PMS_Title");
            confirm.setText("PMS_StartConfirm");
            confirm.init(InfoMessageForm.DialogMode.OkCancel, InfoMessageForm.BackType.Princess, delegate(InfoMessageForm.InfoButton button)
            {
                LogicSession session = GameCore.getSession();
                if (button != InfoMessageForm.InfoButton.OK || _form != this || session.serverLocation == null)
                    return;
                _cancelBtn.Enabled = false;
                _closeBtn.Enabled = false;
                _startBtn.Enabled = false;
                session.serverLocation.patrolModeStartRequest((uint)length);
            });
        }

        private void _updateButtons()
        {
            foreach (KeyValuePair<ButtonWidget, PatrolModeLength> kvp in _timeButtons)
                kvp.Key.Pressed = kvp.Value == _length;
            _startBtn.Enabled = _hasLicense && _length != PatrolModeLength.Unknown;
            _videoBtn.Enabled = _length != PatrolModeLength.Unknown;
        }

        private static void _setVisible(Widget widget, bool value)
        {
            if (widget != null)
                widget.Visible = value;
        }
    }
}
