using System;
using System.Collections.Generic;
using Common;
using UnityEngine;
namespace Gui
{
	#region FlyTextData
	/// <summary>
	/// Данные для FlyText
	/// </summary>
	public class FlyTextData
	{
		public string mText;
		public Vector2 mVelocity;
		public float mLifeTime;

		public FlyTextData(string theText, Vector2 theVelocity, float theLifeTime)
		{
			mText = theText;
			mVelocity = theVelocity;
			mLifeTime = theLifeTime;
		}

		/// <summary>
		/// Строка текста
		/// </summary>
		public string Text
		{
			get { return mText; }
		}

		/// <summary>
		/// Скорость полета
		/// </summary>
		public Vector2 Velocity
		{
			get { return mVelocity; }
		}

		/// <summary>
		/// Время жизни
		/// </summary>
		public float LifeTime
		{
			get { return mLifeTime; }
		}
	}
	#endregion

	#region FlyTextEmitterWidget

	/// <summary>
	/// Виджет эмитера FlyText
	/// </summary>
	public class FlyTextEmitterWidget : JointWidget
	{
		#region Constants

		/// <summary>
		/// Имя класса
		/// </summary>
		public const string TypeName = @"fly_text_emitter";

		#endregion

		#region Fields

		/// <summary>
		/// Флаг для определения занятости эмитера
		/// </summary>
		protected bool mInProcess;

		/// <summary>
		/// Шаблонная область вывода
		/// </summary>
		[BindWidget("pattern")]
		protected FlyTextWidget mPatternWidget;

		/// <summary>
		/// Период вывода текста
		/// </summary>
		[BindAttribute("period")]
		protected float mPeriod = 0.5f;

		/// <summary>
		/// Скорость полета
		/// </summary>
		[BindAttribute("velocity")]
		protected Vector2 mVelocity = Vector2.zero;

		/// <summary>
		/// Время жизни
		/// </summary>
		[BindAttribute("life_time")]
		protected float mLifeTime = 0.1f;

		/// <summary>
		/// Резерв виджетов эмитера
		/// </summary>
        protected LinkedList<FlyTextWidget> mReserve = new LinkedList<FlyTextWidget>();

		/// <summary>
		/// Все тексты, которые должны вывести эмитер
		/// </summary>
        protected Queue<FlyTextData> mTexts = new Queue<FlyTextData>();

		/// <summary>
		/// Внутренние отступы эмитера относительно области вывода 
		/// </summary>
		protected Geom2d.RectIndent mTextIndent = Geom2d.RectIndent.Empty;
		#endregion

		#region Constructor

		/// <summary>
		/// Создает экземпляр класса
		/// </summary>
		public FlyTextEmitterWidget()
		{
			if (GetType() == typeof(FlyTextEmitterWidget))
			{			
				Reset();
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Возвращает или устанавливает период вывода FlyText.
		/// (если интервал времени вывода текста в > Period, то FlyTextWidget затирается новым)
		/// </summary>
		public float Period
		{
			get { return mPeriod; }
			set { mPeriod = value; }
		}

		/// <summary>
		/// Возвращает или устанавливает скорость полета.
		/// </summary>
		public Vector2 Velocity
		{
			get { return mVelocity; }
			set { mVelocity = value; }
		}

		/// <summary>
		/// Возвращает или устанавливает время жизни FlyText.
		/// </summary>
		public float LifeTime
		{
			get { return mLifeTime; }
			set { mLifeTime = value; }
		}

		/// <summary>
		/// Возвращает объект виджета, который используется для копирования.
		/// </summary>
		public FlyTextWidget PatternWidget
		{
			get { return mPatternWidget; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Возвращает имя типа
		/// </summary>
		/// <returns>Имя типа</returns>
		public override string GetTypeName() { 
			return TypeName; 
		}

		/// <summary>
		/// Копирует свойства другого виджета
		/// </summary>
		/// <param name="theWidget">Виджет, который копируется</param>
		/// <returns>Виджет</returns>
		public override Widget Copy(Widget theWidget) {
			base.Copy(theWidget);
			FlyTextEmitterWidget aWidget = theWidget as FlyTextEmitterWidget;
			if(aWidget != null) {
				// Only the period, velocity and lifetime are copied; the queue, the reserve and
				// the busy flag are not.
				mPeriod = aWidget.Period;
				mVelocity = aWidget.Velocity;
				mLifeTime = aWidget.LifeTime;
			}

			return this;
		}

		/// <summary>
		/// Сбрасывает виджет.
		/// </summary>
		public override void Reset()
		{
			mPeriod = 0.5f;
			mVelocity = (Vector2)Geom2d.Vector.Empty;
			mLifeTime = 0.1f;
			
			base.Reset();

			// Clipping is off so flying texts are not cut at the emitter's bounds.
			Clip = false;
		}

		/// <summary>
		/// Создает копию виджета FlyTextEmitterWidget
		/// </summary>
		/// <returns>Копия FlyTextEmitterWidget</returns>
		public override Widget Clone() {
			return new FlyTextEmitterWidget().Copy(this);
		}

		/// <summary>
		/// Событие для FlyTextWidget
		/// </summary>
		/// <param name="theWidget">FlyText виджет</param>
		/// <param name="theEvent">Событие FlyText виджета</param>
		/// <param name="theRatio">Коэффициент</param>
		public void OnFlyTextEvent(FlyTextWidget theWidget, FlyTextEvent theEvent, float theRatio)
		{
				switch(theEvent)
				{
					case FlyTextEvent.Stop:
						// Finished widgets go back to the reserve for reuse instead of being
						// dropped.
						RemoveFlyTextWidget(theWidget);
						break;
				}
		}

		protected void OnCommandHandler(object theSender, object theData)
		{
			// Posts from any other sender are ignored.
			if(theSender != this)
			{
				return;
			}

			// Each pass shows one queued text and schedules the next pass after mPeriod.
			if(mTexts.Count > 0)
			{
				ShowText(mTexts.Dequeue());
				Common.CommandManager.Singleton.Post(OnCommandHandler, this, null, mPeriod);
			}
			else
			{
				// When the queue is empty the chain ends, so the next push shows at once.
				mInProcess = false;
			}
		}

		/// <summary>
		/// Кладет строку в стек для печати с временем жизни и скоростью по умолчанию.
		/// </summary>
		/// <param name="theTextId">Идентификатор выводимого текста</param>
		public void PushText(string theTextId, params object[] theArgs) {
			string result = TextManager.Singleton.ParseAndFormat(theTextId, theArgs);

			PushText(result);
		}

		/// <summary>
		/// Кладет строку в стек для печати со скоростью полета, задаваемой в параметре
		/// </summary>
		/// <param name="theVelocity">Скорость полета</param>
		/// <param name="theTextId">Идентификатор выводимого текста</param>
		public void PushText(Vector2 theVelocity, string theTextId, params object[] theArgs) {
			string result = TextManager.Singleton.ParseAndFormat(theTextId, theArgs);

			PushText(theVelocity, result);
		}

		/// <summary>
		/// Кладет строку в стек для печати со временем жизни и скоростью, задаваемой в параметре
		/// </summary>
		/// <param name="theVelocity">Скорость полета</param>
		/// <param name="theLifeTime">Время жизни</param>
		/// <param name="theTextId">Идентификатор выводимого текста</param>
		public void PushText(Vector2 theVelocity, float theLifeTime, string theTextId, params object[] theArgs) {
			string result = TextManager.Singleton.ParseAndFormat(theTextId, theArgs);

			PushText(theVelocity, theLifeTime, result);
		}

		/// <summary>
		/// Кладет строку в стек для печати с временем жизни и скоростью по умолчанию.
		/// </summary>
		/// <param name="theText">Выводимый текст</param>
		public void PushText(string theText)
		{
			PushText(new FlyTextData(theText, mVelocity, mLifeTime));
		}

		/// <summary>
		/// Кладет строку в стек для печати со скоростью полета, задаваемой в параметре
		/// </summary>
		/// <param name="theVelocity">Скорость полета</param>
		/// <param name="theText">Выводимый тект</param>
		public void PushText(Vector2 theVelocity, string theText)
		{
			PushText(new FlyTextData(theText, theVelocity, mLifeTime));
		}

		/// <summary>
		/// Кладет строку в стек для печати со временем жизни и скоростью, задаваемой в параметре
		/// </summary>
		/// <param name="theVelocity">Скорость полета</param>
		/// <param name="theLifeTime">Время жизни</param>
		/// <param name="theText">Выводимый текст</param>
		public void PushText(Vector2 theVelocity, float theLifeTime, string theText)
		{
			PushText(new FlyTextData(theText, theVelocity, theLifeTime));
		}

		/// <summary>
		/// Кладет данные в стек для печати
		/// </summary>
		/// <param name="theTextData">Текст и его параметры</param>
		public void PushText(FlyTextData theTextData)
		{
			// The first text shows immediately and starts the timer chain. While the chain runs,
			// texts queue up and one is shown every mPeriod seconds. For example, with a period of
			// 0.5, three pushes at once show at 0, 0.5 and 1.0 seconds.
			if(mInProcess) {
				mTexts.Enqueue(theTextData);
			}
			else {
				ShowText(theTextData);
				Common.CommandManager.Singleton.Post(OnCommandHandler, this, null, mPeriod);
				mInProcess = true;
			}
		}

		/// <summary>
		/// Находит/создет FlyText виджет, добавляет его из резерва в список дочерних виджетов и возвращает его
		/// </summary>
		/// <returns>FlyText виджет</returns>
		public FlyTextWidget AddFlyTextWidget()
		{
			FlyTextWidget aWidget = null;
			
			// The reserve is reused first and a new widget is made only when it is empty. The pool
			// therefore grows to the largest number of texts shown at once.
			if (mReserve.Count > 0)
			{
				aWidget = mReserve.First.Value;
				mReserve.RemoveFirst();
			}
			else
			{
				aWidget = new FlyTextWidget();
			}
			AddChild(aWidget);
			return aWidget;
		}

		/// <summary>
		/// Удаляет FlyText виджет из списка дочерних виджетов и добавляет в резерв для посследующего использования
		/// </summary>
		/// <param name="theWidget">Удаляемый FlyText виджет</param>
		public void RemoveFlyTextWidget(FlyTextWidget theWidget)
		{
            var aWidget = DetachChild(theWidget) as FlyTextWidget;
			if (aWidget != null)
			{
				mReserve.AddLast(aWidget);
			}
		}

		/// <summary>
		/// Показывает FlyText с заданными параметрами.
		/// </summary>
		/// <param name="theTextData">Параметры эмитера</param>
		/// <returns>Задействованный FlyText виджет</returns>
		protected FlyTextWidget ShowText(FlyTextData theTextData)
		{
			FlyTextWidget aFlyTextWidget = AddFlyTextWidget();

			//копируем текст со свойствами паттерна
			if (mPatternWidget != null) 
			{
				// Copying the pattern overwrites velocity and lifetime, so the per-text values are
				// set after it.
				aFlyTextWidget.Copy(mPatternWidget);
			}

			aFlyTextWidget.FlyTextListener = OnFlyTextEvent;
			aFlyTextWidget.LifeTime = theTextData.LifeTime;
			aFlyTextWidget.Velocity = theTextData.Velocity;

			aFlyTextWidget.Text = theTextData.Text;

			// Size is measured against the scaled screen width, then the text is centred in the
			// emitter.
			aFlyTextWidget.Size = aFlyTextWidget.GetActualSize(Manager.Singleton.ScaledSize.Width);
			aFlyTextWidget.Position = LocalRect.Center - aFlyTextWidget.LocalRect.Center;
			aFlyTextWidget.Start();

			return aFlyTextWidget;
		}

		#endregion Methods
	}

	#endregion

	#region FlyTextWidget

	/// <summary>
	/// Виджет для отображения всплывающего текста
	/// </summary>
	public class FlyTextWidget : RichTextWidget
	{		
		#region Constants

		/// <summary>
		/// Имя класса
		/// </summary>
		public const string TypeName = @"fly_text";

		#endregion

		#region Fields

		/// <summary>
		/// Флаг для определения состояния выполнения
		/// </summary>
		protected bool mRun;

		/// <summary>
		/// Время полета
		/// </summary>
		protected float mTime;

		/// <summary>
		/// Скорость полета
		/// </summary>
		[BindAttribute("velocity")]
		protected Vector2 mVelocity = Vector2.zero;

		/// <summary>
		/// Время жизни
		/// </summary>
		[BindAttribute("life_time")]
		protected float mLifeTime = 0.1f;

		/// <summary>
		/// Расстояние полета
		/// </summary>
		protected Vector2 mFlyPosition;

		/// <summary>
		/// Изначальная позиция
		/// </summary>
		protected Geom2d.Vector mBeginPosition;

		/// <summary>
		/// Слушатель для события
		/// </summary>
		protected FlyTextListener mFlyTextListener;

		#endregion

		#region Constructor

		/// <summary>
		/// Создает экземпляр класса
		/// </summary>
		public FlyTextWidget()
		{
			if (GetType() == typeof(FlyTextWidget))
			{			
				Reset();
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Возвращает или устанавливает скорость полета
		/// </summary>
		public Vector2 Velocity
		{
			get { return mVelocity; }
			set { mVelocity = value; }
		}

		/// <summary>
		/// Возвращает или устанавливает время жизни
		/// </summary>
		public float LifeTime
		{
			get { return mLifeTime; }
			set { mLifeTime = value; }
		}

		/// <summary>
		/// Проверка на выполнение полета
		/// </summary>
		public bool IsRun
		{
			get { return mRun; }
		}

		/// <summary>
		/// Слушатель события
		/// </summary>
		public FlyTextListener FlyTextListener 
		{
			get { return mFlyTextListener; }
			set { mFlyTextListener = value; }
		}

		#endregion

		#region Methods
		
		/// <summary>
		/// Возвращает имя тип
		/// </summary>
		/// <returns>Имя типа</returns>
		public override string GetTypeName() { 
			return TypeName; 
		}

		/// <summary>
		/// Копирует свойства другого виджета
		/// </summary>
		/// <param name="theWidget">Копируемый виджет</param>
		/// <returns>Виджет</returns>
		public override Widget Copy(Widget theWidget) 
		{
			base.Copy(theWidget);
			FlyTextWidget aWidget = theWidget as FlyTextWidget;
			if(aWidget != null) {
				mVelocity = aWidget.Velocity;
				// Only velocity and lifetime are added to the base copy; run state and time are
				// not copied.
				mLifeTime = aWidget.mLifeTime;
			}

			return this;
		}

		/// <summary>
		/// Сбрасывает виджет.
		/// </summary>
		public override void Reset()
		{
			mLifeTime = 0.1f;
			mVelocity = Vector2.zero;
			
			base.Reset();

			// Hidden until Start makes it visible.
			Visible = false;
		}

		/// <summary>
		/// Создает копию текущего виджета
		/// </summary>
		/// <returns>Копия FlyTextWidget</returns>
		public override Widget Clone() {
			return new FlyTextWidget().Copy(this);
		}

		/// <summary>
		/// Вызывается при выполнении очередного шага виджета.
		/// (используется для облсуживания полета FlyText)
		/// </summary>
		/// <param name="theDelta">Дельта</param>
		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);

			if(!mRun) 
			{
				return;
			}

			//обновление времени
			mTime += theDelta;

			//текущий процесс полета
			OnUpdateFly(Math.Min(mTime / mLifeTime, 1));

			// The ratio passed to OnUpdateFly is capped at 1. Once time reaches the lifetime, the
			// flight stops and the time is clamped, so the final offset is velocity times
			// lifetime. For example, velocity (0, 40) with a lifetime of 1.5 ends 60 units away.
			if(mTime >= mLifeTime)
			{
				mRun = false;
				mTime = mLifeTime;

				//остановка работы
				OnStopFly();
			}

			//высчитывание смещения
			mFlyPosition = mVelocity * mTime;

			//сдвиг
            Position = mBeginPosition + new Geom2d.Vector((int)mFlyPosition.x, (int)mFlyPosition.y);
		}

		/// <summary>
		/// Вызывается при старте полета
		/// </summary>
		public virtual void OnStartFly() {
			Visible = true;
			if(mFlyTextListener != null) {
				mFlyTextListener(this, FlyTextEvent.Start, 1);
			}
		}

		public virtual void OnUpdateFly(float theRatio) {

			Color color = Color.white;

			// Alpha fades in over the first 10% and out over the rest. 1.1111112 is 1/0.9, so
			// alpha is 1 at a ratio of 0.1 and 0 at 1. Example: a ratio of 0.05 gives 0.5, and
			// 0.55 gives 0.5.
			if(theRatio <= 0.1f)
			{
				color.a = Math.Min(theRatio * 10, 1.0f);
			}
			else
			{
				color.a = Math.Min(1.1111112f - 1.1111112f * theRatio, 1.0f);
			}

			TextOverlayColor = color;

			if(mFlyTextListener != null) 
			{
				mFlyTextListener(this, FlyTextEvent.Update, theRatio);
			}
		}

		/// <summary>
		/// Вызывается при завершении полета
		/// </summary>
		public virtual void OnStopFly() {
			Visible = false;
			if(mFlyTextListener != null) {
				mFlyTextListener(this, FlyTextEvent.Stop, 0);
			}
		}

		/// <summary>
		/// Запускает полет FlyText с текущими параметрами
		/// </summary>
		/// <returns>Старт был произведен или нет</returns>
		public bool Start()
		{
			// A second Start while flying is refused and returns false.
			if (mRun)
				return false;

			mRun = true;
			mTime = 0;
			// The start position is captured here so the offset in OnUpdate is relative to it.
			mBeginPosition = Position;
			mFlyPosition = Vector2.zero;
			OnStartFly();
			return true;
		}
		#endregion
	}

	#endregion
}
