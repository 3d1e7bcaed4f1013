namespace Gui
{
	/// <summary>
	/// Single-instance award or notice dialog. On close it reports true or false to
	/// onCloseCallback.
	/// </summary>
	public class AwardDialog : Form
	{
		#region Variables

		public const string TypeName = "AwardDialog";

		/// <summary>
		/// Ссылка на форму
		/// </summary>
		private static AwardDialog mForm;

		/// <summary>
		/// Ссылка на заголовок
		/// </summary>
		[Widget.BindWidget("title")]
		protected RichTextWidget mTitleWidget;

		/// <summary>
		/// Ссылка на текст
		/// </summary>
		[Widget.BindWidget("text")]
		protected RichTextWidget mTextWidget;

		/// <summary>
		/// Ссылка на виджет с большой картинкой
		/// </summary>
		[Widget.BindWidget("BigImage")]
		protected Widget _big;

		/// <summary>
		/// Ссылка на виджет с маленькой картинкой
		/// </summary>
		[Widget.BindWidget("SmallImage")]
		protected Widget _small;

		/// <summary>
		/// Ссылка на маленькую картинку
		/// </summary>
		[Widget.BindWidget("smallImage")]
		protected ImageWidget _smallImage;

		/// <summary>
		/// Ссылка на большую картинку
		/// </summary>
		[Widget.BindWidget("bigImage")]
		protected ImageWidget _bigImage;

		/// <summary>
		/// Ссылка на кнопку Принять
		/// </summary>
		[Widget.BindWidget("btnApply")]
		protected ButtonWidget _btnApply;

		[Widget.BindWidget("btnYes")]
		protected ButtonWidget _btnYes;

		[Widget.BindWidget("btnNo")]
		protected ButtonWidget _btnNo;

		/// <summary>
		/// Ссылка на кнопку Ok
		/// </summary>
		[Widget.BindWidget("btnOk")]
		protected ButtonWidget _btnOk;

		/// <summary>
		/// Ссылка на кнопку Сообщить
		/// </summary>
		[Widget.BindWidget("btnTell")]
		protected ButtonWidget _btnTell;

		/// <summary>
		/// Ссылка на кнопку "Поделиться"
		/// </summary>
		[Widget.BindWidget("btnShare")]
		protected ButtonWidget _btnShare;

		/// <summary>
		/// Ссылка на кнопку форму закрытия формы
		/// </summary>
		[Widget.BindWidget("globalCloseBtn")]
		protected ButtonWidget _btnCloseForm;

		/// <summary>
		/// Ссылка на виджет с дополнительными кнопками Ok
		/// </summary>
		[Widget.BindWidget("OkBtn")]
		protected Widget _okBtn;

		/// <summary>
		/// Ссылка на виджет с дополнительными кнопками Принять и Закрыть
		/// </summary>
		[Widget.BindWidget("ApplyCloseBtn")]
		protected Widget _applyCloseBtn;

		[Widget.BindWidget("YesNoBtn")]
		protected Widget _yesNoBtn;

		/// <summary>
		/// Ссылка на картинку
		/// </summary>
		protected ImageWidget mImageWidget;

		/// <summary>
		/// Функция с которой будет запущена форма
		/// </summary>
		public OnClose onCloseCallback;

		/// <summary>
		/// Результат вызова формы, который будет отправлен в callback
		/// </summary>
		private bool _resultForCallback = false;

		private SocialNetworkApi _snApi;
		/// <summary>
		/// ID Достижения. Используется для статистики кликов
		/// </summary>
		private SharedTypes.GlobalImpacts.AchievementIds _achievementID;

		/// <summary>
		/// Заголовок
		/// </summary>
		public string Title
		{
			get
			{
				return mTitleWidget == null ? string.Empty : mTitleWidget.Text;
			}
			set
			{
				if (mTitleWidget == null)
				{
					return;
				}
				mTitleWidget.Format(value);
			}
		}

		/// <summary>
		/// Текст
		/// </summary>
		public string Text
		{
			get
			{
				return mTextWidget == null ? string.Empty : mTextWidget.Text;
			}
			set
			{
				if (mTextWidget == null)
				{
					return;
				}
				mTextWidget.Format(value);
			}
		}

		/// <summary>
		/// Картинка
		/// </summary>
		public string Image
		{
			set
			{
				if (mImageWidget == null)
				{
					return;
				}
				mImageWidget.ImageId = value;
			}
		}

		/// <summary>
		/// Размер картинки
		/// </summary>
		public bool SmallImage
		{
			set
			{
				if (value)
				{
					_big.Visible = false;
					_small.Visible = true;
					// The Image setter writes to the widget chosen here, so SmallImage must be set
					// before Image.
					mImageWidget = _smallImage;
				}
				else
				{
					_big.Visible = true;
					_small.Visible = false;
					mImageWidget = _bigImage;
				}
			}
		}

		/// <summary>
		/// Типы кнопок
		/// </summary>
		public bool ApplyCloseButtons
		{
			set
			{
				if (value)
				{
					_okBtn.Visible = false;
					_applyCloseBtn.Visible = true;
					_yesNoBtn.Visible = false;
				}
				else
				{
					_okBtn.Visible = true;
					_applyCloseBtn.Visible = false;
					_yesNoBtn.Visible = false;
				}
			}
		}

		/// <summary>
		/// Setting false shows the OK group and hides the others, which undoes ApplyCloseButtons.
		/// </summary>
		public bool YesNoButtons
		{
			set
			{
				if (value)
				{
					_okBtn.Visible = false;
					_applyCloseBtn.Visible = false;
					_yesNoBtn.Visible = true;
				}
				else
				{
					_okBtn.Visible = true;
					_applyCloseBtn.Visible = false;
					_yesNoBtn.Visible = false;
				}
			}
		}

		/// <summary>
		/// Показывать ли кнопку "Сообщить"
		/// </summary>
		public bool TellButton
		{
			set
			{
				if (value)
				{
					_btnApply.Visible = false;
					_btnTell.Visible = true;
					_btnShare.Visible = false;
				}
				else
				{
					_btnApply.Visible = true;
					_btnTell.Visible = false;
					_btnShare.Visible = false;
				}
			}
		}

		/// <summary>
		/// Показывать ли кнопку Share
		/// </summary>
		public bool ShareButton
		{
			set
			{
				if (value)
				{
					_btnApply.Visible = false;
					_btnTell.Visible = false;
					_btnShare.Visible = true;
				}
				else
				{
					_btnApply.Visible = true;
					_btnTell.Visible = false;
					_btnShare.Visible = false;
				}
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Создаем форму и присваиваем каждой переменной свое значение
		/// </summary>
		public AwardDialog()
		{
			if (GetType() == typeof(AwardDialog))
			{
				Reset();
			}
			// Null when no social network is present; OnActivate then leaves the button icons as
			// they are.
			_snApi = GameCore.getSocialNetworkApi();
		}

		/// <summary>
		/// Получение типа формы
		/// </summary>
		public override string GetTypeName()
		{
			return TypeName;
		}

		/// <summary>
		/// Widget копирование
		/// </summary>
		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);

			AwardDialog fForm = theWidget as AwardDialog;
			if (fForm != null)
			{
			}

			return this;
		}

		/// <summary>
		/// Ссылке присваиваем значение null
		/// </summary>
		public override void Reset()
		{
			mTextWidget = null;
			mTitleWidget = null;
			mImageWidget = null;

			base.Reset();
		}

		/// <summary>
		/// Создание своей копии формы
		/// </summary>
		public override Widget Clone()
		{
			return new AwardDialog().Copy(this);
		}

		/// <summary>
		/// Видимость
		/// </summary>
		public static bool Active()
		{
			return mForm != null && mForm.Visible;
		}

		/// <summary>
		/// Присваиваем всем переменным значение по умолчанию
		/// </summary>
		private static void _Clear()
		{
			mForm = null;
		}

		/// <summary>
		/// Действия при закрытии формы
		/// </summary>
		public override void OnDeactivate()
		{
			base.OnDeactivate();

			// The static reference is cleared before the callback runs, so the callback can open a
			// new dialog.
			_Clear();

			// Without a button click this reports false, the default, or the value of the last
			// click.
			if (this.onCloseCallback != null)
				this.onCloseCallback(this._resultForCallback);
		}

		public override void OnActivate()
		{
			base.OnActivate();

			if(_snApi != null)
			{
				_btnApply.Format(_snApi.GetIcon());
				_btnTell.Format(_snApi.GetIcon());
				_btnShare.Format(_snApi.GetIcon());
			}
		}

		/// <summary>
		/// Обработка событий
		/// </summary>
		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			if (theEvent == ButtonEvent.Click)
			{
				// The click is recorded for statistics with the achievement id before the dialog
				// closes.
				Common.Statistics.Statistics.OnDialogEvent(TypeName, _achievementID.ToString(), theButton.Name);

				// Apply, Tell, Share, Yes and OK all count as acceptance.
				if (theButton == _btnApply || theButton == _btnTell || theButton == _btnShare || theButton == _btnYes || theButton == _btnOk)
				{
					this._resultForCallback = true;
					Close();
				}
				else if (theButton == _btnCloseForm || theButton == _btnNo)
				{
					this._resultForCallback = false;
					Close();
				}
			}
			base.OnButtonEvent(theButton, theEvent, theParam);
		}

		/// <summary>
		/// Показать форму уведомлений
		/// </summary>
		public static AwardDialog Show(AwardDialogReason theReason, string theTitle, string theText, string theImage, bool theSmallImage, bool theApplyCloseButtons, bool theTellButton, bool theShareButton, bool theYesNoBtn, SharedTypes.GlobalImpacts.AchievementIds achievementID, OnClose callback)
		{
			// Replaces any previous mForm reference.
			mForm = Manager.Singleton.ActivateForm(TypeName, true) as AwardDialog;
			if (mForm == null)
				return mForm;

			// Order matters: SmallImage picks the image widget before Image is assigned below.
			mForm.SmallImage = theSmallImage;
			mForm.ApplyCloseButtons = theApplyCloseButtons;

			// Applied only when true, because false would reset the button layout chosen by
			// ApplyCloseButtons.
			if (theYesNoBtn)
				mForm.YesNoButtons = theYesNoBtn;

			// Share overrides Tell; Tell is applied only when Share is off.
			mForm.ShareButton = theShareButton;
			if (theShareButton == false)
				mForm.TellButton = theTellButton;

			mForm.Title = theTitle;
			mForm.Text = theText;
			mForm.Image = theImage;

			mForm._achievementID = achievementID;

			mForm.UpdateState();

			// Set after the content is filled, so closing the dialog runs the callback passed
			// here.
			mForm.onCloseCallback = callback;


			// сразу апдичу layout так как собственные формы не используются в менеджере
			Manager.Singleton.InvalidateLayout();

			if (theReason == AwardDialogReason.Achievement)
				Audio.SoundManager.Singleton.PlaySound("achievement");

			return mForm;
		}

		/// <summary>
		/// Показываем форму
		/// </summary>
		/// <param name="callback">Function that will be called on form closing. Form result in parameter</param>
		public static AwardDialog Show(string theTitle, string theText, string theImage, bool theSmallImage, bool theApplyCloseButtons, bool theTellButton, bool theYesNoBtn, OnClose callback)
		{
			// Takes no share option, no reason and no achievement id, so no sound plays and the
			// statistics show Unknown.
			return Show(AwardDialogReason.None, theTitle, theText, theImage, theSmallImage, theApplyCloseButtons, theTellButton, false, theYesNoBtn, SharedTypes.GlobalImpacts.AchievementIds.Unknown, callback);
		}


		/// <summary>
		/// Функция закрытия формы
		/// </summary>
		internal static void Close()
		{
			Manager.Singleton.DeactivateForm(TypeName);
		}
		#endregion
		#region Callbacks

		public delegate void OnClose(bool pApply);

		#endregion
	}
}//namespace Gui
