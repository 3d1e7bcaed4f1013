/*
 * A modal box that shows another player's hero (portrait, name, level and optionally strength) and
 * reports the button the user pressed. Show activates the form and calls _init, which stores the
 * close callback, sets the button layout and fills the widgets. A click records the matching
 * Button value and deactivates the form. OnDeactivate then hands that value to the callback, so
 * the callback fires only on deactivation, and closeAndAbortRequest lets code close the box with
 * AbortRequest instead of a user choice.
 */
using Common;
using Graphics;
using Logic;
using Protocol;

namespace Gui
{
    public class InviteRequestForm : Form
    {
        /// <summary>
        /// Receives the button recorded when the form is deactivated; Unknown if it closed without
        /// one of the four buttons or the abort call.
        /// </summary>
        public delegate void msgBoxClosed(Button btn);

        public enum Button
        {
            Unknown = 0,
            Ok,
            Yes,
            No,
            Cancel,
            AbortRequest
        };

        public enum ButtonsMode
        {
            Unknown = 0,
            Ok,
            YesNo,
            YesNoCancel
        };

        private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(InviteRequestForm));

        private const int nMaxNameLength = 20;

        public static string faceWidgetName = "FaceWidget";
        public static string faceName = "Face";

        public const string TypeName = "InviteRequestForm";

        /// <summary>
        /// Only index 0 is read, in _init.
        /// </summary>
        private static string[] _faceImgPrefix = { "square", "rectangle" };

        private const bool _isSquareFace = true;

        public ObjectId heroId { get; private set; }

        /// <summary>
        /// Set by clicks or closeAndAbortRequest and read only in OnDeactivate.
        /// </summary>
        private Button _userSelectedButton = Button.Unknown;

        [Widget.BindWidget("text")]
        protected RichTextWidget _textWidget;

        [Widget.BindWidget("OkBtn")]
        protected Widget _OkBtn;

        [Widget.BindWidget("YesNoBtn")]
        protected Widget _YesNoBtn;

        [Widget.BindWidget("YesNoCancelBtn")]
        protected Widget _YesNoCancelBtn;

        [Widget.BindWidget("ok_button")]
        protected ButtonWidget _ok_button;

        [Widget.BindWidget("yes_button")]
        protected ButtonWidget _yes_button;

        [Widget.BindWidget("no_button")]
        protected ButtonWidget _no_button;

        [Widget.BindWidget("cancel_button")]
        protected ButtonWidget _cancel_button;

        private ImageWidget _face;

        private ButtonsMode _btnMode = ButtonsMode.Unknown;
        /// <summary>
        /// Each valid mode shows exactly one of the three button groups and hides the other two; a
        /// group whose widget was not bound is skipped.
        /// </summary>
        public ButtonsMode btnMode
        {
            get { return _btnMode; }
            set
            {
                if (ButtonsMode.Unknown == value)
                {
                    // Unknown is rejected and the previous mode stays in effect.
                    _log.Error("Unknown button mode");
                    return;
                }

                _btnMode = value;
                switch (_btnMode)
                {
                    case ButtonsMode.Ok:
                        if (null != _OkBtn)
                            _OkBtn.Visible = true;
                        if (null != _YesNoBtn)
                            _YesNoBtn.Visible = false;
                        if (null != _YesNoCancelBtn)
                            _YesNoCancelBtn.Visible = false;
                        break;

                    case ButtonsMode.YesNo:
                        if (null != _OkBtn)
                            _OkBtn.Visible = false;
                        if (null != _YesNoBtn)
                            _YesNoBtn.Visible = true;
                        if (null != _YesNoCancelBtn)
                            _YesNoCancelBtn.Visible = false;
                        break;

                    case ButtonsMode.YesNoCancel:
                        if (null != _OkBtn)
                            _OkBtn.Visible = false;
                        if (null != _YesNoBtn)
                            _YesNoBtn.Visible = false;
                        if (null != _YesNoCancelBtn)
                            _YesNoCancelBtn.Visible = true;
                        break;
                }
            }
        }

        public msgBoxClosed closeCallback;

        public InviteRequestForm()
        {
            // Reset runs only when the object is exactly this class, not a subclass.
            if (GetType() == typeof(InviteRequestForm))
            {
                this.Reset();
            }
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            // Fires on every deactivation, whether it came from a click, from closeAndAbortRequest
            // or from elsewhere.
            if (null != closeCallback)
            {
                closeCallback(_userSelectedButton);
            }
        }

        public void closeAndAbortRequest()
        {
            // Set before deactivating so that OnDeactivate passes AbortRequest to the callback.
            _userSelectedButton = Button.AbortRequest;
            Manager.Singleton.DeactivateForm(Name);
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            if (theEvent == ButtonEvent.Click)
            {
                // A click on a button other than these four still closes the form, with the
                // previously recorded value or Unknown.
                if (theButton == _ok_button)
                {
                    _userSelectedButton = Button.Ok;
                }
                else if (theButton == _yes_button)
                {
                    _userSelectedButton = Button.Yes;
                }
                else if (theButton == _no_button)
                {
                    _userSelectedButton = Button.No;
                }
                else if (theButton == _cancel_button)
                {
                    _userSelectedButton = Button.Cancel;
                }

                Manager.Singleton.DeactivateForm(Name);
            }
        }

        public static InviteRequestForm Show(SimpleHeroDescription shd,
            string titleTmpl,
            ButtonsMode btnMode,
            bool fullInfo,
            msgBoxClosed callback,
            Graphics.Image texture)
        {
            InviteRequestForm form = Manager.Singleton.ActivateForm(TypeName, true) as InviteRequestForm;
            // Returns null when the manager did not produce a form of this type; _init is then
            // skipped and the callback is never stored.
            if (null == form)
            {
                return form;
            }

            form._init(shd, titleTmpl, btnMode, fullInfo, callback, texture);
            return form;
        }

        private void _init(SimpleHeroDescription shd,
            string titleTmpl,
            ButtonsMode btnMode,
            bool fullInfo,
            msgBoxClosed callback,
            Graphics.Image texture)
        {
            // The callback and button mode are set before the null check, so even a null
            // description still yields working buttons and a callback on close.
            closeCallback = callback;
            this.btnMode = btnMode;

            if (null == shd)
            {
                // With no description the text stays unformatted, heroId keeps its old value, and
                // UpdateState and layout invalidation are skipped.
                return;
            }

            heroId = shd.heroId;

            string prefix = _faceImgPrefix[0];

            // Names are the prefix plus a suffix, e.g. "square" + "FaceWidget" gives
            // "squareFaceWidget".
            Widget faceWgt = _getWidget(prefix + faceWidgetName);
            faceWgt.Visible = true;
            _face = _getWidget(prefix + faceName) as ImageWidget;

            _face.Image = texture;

            // Built as a leading newline, then the level line, then with fullInfo a second line.
            string tmplText = "\n";
            tmplText += TextManager.Singleton.ParseAndFormat("MT_Level", "IRF_LevelTmpl", shd.level);
            if (fullInfo)
            {
                // The label compares this hero's army weight with the weight of the local player's
                // active army.
                ulong lvl = Helper.getArmyWeight(GameCore.getSession().playerData.description.activeArmyDescription);
                string power = Helper.getArmyWeightTextLabel(Helper.getArmyWeight(shd), lvl);
                tmplText += "\n";
                tmplText += TextManager.Singleton.ParseAndFormat("MT_Strenth", power);
            }
            // The name is limited with nMaxNameLength before it goes into the title template,
            // together with the level and strength lines.
            _textWidget.Format(titleTmpl,
                "IRF_PlayerNameTmpl", Helper.getEllipsisWidgetText(nMaxNameLength, shd.name, false, 0),
                tmplText);

            UpdateState();
            Manager.Singleton.InvalidateLayout();
        }

        private Widget _getWidget(string name)
        {
            // Logs a missing widget and returns null rather than throwing.
            Widget wgt = FindWidget(name);
            if (null == wgt)
            {
                _log.ErrorA("Widget {0} not found in {1}", name, TypeName);
            }
            return wgt;
        }
    }
}
