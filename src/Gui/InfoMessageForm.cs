using Graphics;

namespace Gui
{
	/// <summary>
	/// The modal message box: a title, a text, a picture chosen by BackType and the buttons of a
	/// DialogMode. The button that closes it goes to the OnButtonClicked callback. Its layout is
	/// forms/InfoMessageForm, with the widgets infoImage, title, text, globalCloseBtn, closeButton
	/// (OK), yesButton, noButton and custom_buttons (the parent of a custom buttons panel); any of
	/// them may be left out.
	/// </summary>
	public class InfoMessageForm : Form
	{
		public new const string TypeName = "InfoMessageForm";

		public enum DialogMode
		{
			Unknown,
			OkOnly,
			YesNo,
			OkCancel,
			NoAllButtons,
			CustomButtons,
		}

		/// <summary>
		/// The picture of the box. The values index the pictures in
		/// textures/interface/InfoMessageForm/ (the same order EvolveForm uses); Unknown shows none.
		/// </summary>
		public enum BackType
		{
			Unknown = -1,
			Princess,
			Experience,
			Money,
			MetalAnvil,
		}

		/// <summary>
		/// The answer. Callers name the positive answer Yes, YES, OK, Btn1, Button0 or Button1 by
		/// the dialog they built, so these are one value; NO is the negative answer (No, Cancel, the
		/// close button of a question).
		/// </summary>
		public enum InfoButton
		{
			NO = 0,
			Yes = 1,
			YES = Yes,
			OK = Yes,
			Btn1 = Yes,
			Button0 = Yes,
			Button1 = Yes,
		}

		public delegate void OnButtonClicked(InfoButton button);

		public delegate InfoMessageCustomButtons onCreateCustomButtonsPanel(Widget parentWidget);

		private static readonly string[] _images = new string[]
		{
			"princess",
			"experience",
			"treasures",
			"metal_anvil",
		};

		private const string _resFolder = "textures/interface/InfoMessageForm/";

		[BindWidget("infoImage")]
		ImageWidget _infoImage;

		[BindWidget("title")]
		RichTextWidget _titleText;

		[BindWidget("text")]
		RichTextWidget _infoText;

		[BindWidget("globalCloseBtn")]
		ButtonWidget _closeFormBtn;

		[BindWidget("closeButton")]
		ButtonWidget _closeButton;

		[BindWidget("yesButton")]
		ButtonWidget _yesButton;

		[BindWidget("noButton")]
		ButtonWidget _noButton;

		[BindWidget("custom_buttons")]
		Widget _customButtonsArea;

		private DialogMode _dialogMode = DialogMode.Unknown;
		private OnButtonClicked _onButtonClicked;
		private InfoMessageCustomButtons _customButtons;
		private bool _closed;

		public InfoMessageForm()
		{
			if (GetType() == typeof(InfoMessageForm))
			{
				Reset();
			}
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public static InfoMessageForm show()
		{
			return show(TypeName);
		}

		/// <summary>
		/// Opens the box with another layout: formName is a form alias of config/gui whose type is
		/// InfoMessageForm.
		/// </summary>
		public static InfoMessageForm show(string formName)
		{
			InfoMessageForm form = Manager.Singleton.ActivateForm(formName, true) as InfoMessageForm;
			if (form != null)
			{
				form._closed = false;
			}
			return form;
		}

		public void init(DialogMode dialogMode, BackType type, OnButtonClicked onButtonClicked)
		{
			init(dialogMode, type, onButtonClicked, null);
		}

		public void init(DialogMode dialogMode, BackType type, OnButtonClicked onButtonClicked, onCreateCustomButtonsPanel onCreateCustomButtons)
		{
			_dialogMode = dialogMode;
			_onButtonClicked = onButtonClicked;

			if (_customButtons != null)
			{
				_customButtons.Parent.RemoveChild(_customButtons);
				_customButtons = null;
			}
			if (_dialogMode == DialogMode.CustomButtons && onCreateCustomButtons != null)
			{
				_customButtons = onCreateCustomButtons(_customButtonsArea != null ? _customButtonsArea : this);
				if (_customButtons != null)
				{
					_customButtons.bindCustom(this);
				}
			}

			_initButtons();
			_setMessageImage(type);

			Goto.GotoManager.instance.onShowMessageBox(this);
		}

		public void setTitle(params object[] list)
		{
			if (_titleText == null || list == null || list.Length == 0)
				return;

			_titleText.Format(list);
		}

		public void setText(params object[] list)
		{
			if (_infoText == null || list == null || list.Length == 0)
				return;

			_infoText.Format(list);
		}

		/// <summary>
		/// Shows the text as it is, without looking it up as a text id.
		/// </summary>
		public void setSimpleText(string text)
		{
			if (_infoText == null)
				return;

			_infoText.Text = text;
		}

		public void close()
		{
			_closed = true;
			Manager.Singleton.DeactivateForm(this);
		}

		/// <summary>
		/// Closed by its custom buttons panel: reported to the callback as NO.
		/// </summary>
		public void customClose()
		{
			_answer(InfoButton.NO);
		}

		/// <summary>
		/// The button that gives the positive answer in the current mode.
		/// </summary>
		public ButtonWidget getOkButton()
		{
			if (_dialogMode == DialogMode.OkOnly)
				return _closeButton;
			if (_dialogMode == DialogMode.YesNo || _dialogMode == DialogMode.OkCancel)
				return _yesButton;
			return null;
		}

		public override void OnUpdateData()
		{
			base.OnUpdateData();
			if (_customButtons != null)
			{
				_customButtons.updateGUIState();
			}
		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);

			if (theEvent != ButtonEvent.Click)
				return;

			if (theButton == _yesButton || theButton == _closeButton)
			{
				_answer(InfoButton.Yes);
			}
			else if (theButton == _noButton)
			{
				_answer(InfoButton.NO);
			}
			else if (theButton == _closeFormBtn)
			{
				_answer(_isQuestion() ? InfoButton.NO : InfoButton.OK);
			}
		}

		/// <summary>
		/// Escape answers like the close button; a box without buttons stays open.
		/// </summary>
		public override void KeyDown(UnityEngine.KeyCode key)
		{
			if (key != UnityEngine.KeyCode.Escape)
				return;

			if (_dialogMode == DialogMode.NoAllButtons)
				return;

			_answer(_isQuestion() || _dialogMode == DialogMode.CustomButtons ? InfoButton.NO : InfoButton.OK);
		}

		private bool _isQuestion()
		{
			return _dialogMode == DialogMode.YesNo || _dialogMode == DialogMode.OkCancel;
		}

		/// <summary>
		/// Closes the box first, so the callback may open the next one.
		/// </summary>
		private void _answer(InfoButton button)
		{
			if (_closed)
				return;

			close();
			Goto.GotoManager.instance.onCloseMessageBox(this, button);
			if (_onButtonClicked != null)
			{
				OnButtonClicked callback = _onButtonClicked;
				_onButtonClicked = null;
				callback(button);
			}
		}

		private void _initButtons()
		{
			if (_closeFormBtn != null)
				_closeFormBtn.Visible = _dialogMode != DialogMode.NoAllButtons;

			if (_closeButton != null)
				_closeButton.Visible = _dialogMode == DialogMode.OkOnly || _dialogMode == DialogMode.Unknown;

			if (_yesButton != null)
				_yesButton.Visible = _isQuestion();

			if (_noButton != null)
				_noButton.Visible = _isQuestion();

			if (_customButtonsArea != null)
				_customButtonsArea.Visible = _dialogMode == DialogMode.CustomButtons;
		}

		private void _setMessageImage(BackType type)
		{
			if (_infoImage == null)
				return;

			if (type == BackType.Unknown || (int)type >= _images.Length)
			{
				_infoImage.ImageId = string.Empty;
				return;
			}

			_infoImage.ImageId = _resFolder + _images[(int)type];
		}
	}
}
