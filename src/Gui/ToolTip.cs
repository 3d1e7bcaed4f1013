/*
 * Shows and hides tooltip forms for widgets and other tooltip owners. ToolTipData is each owner's
 * tooltip state: text, text id, context and the bound form, and its setters invalidate that form
 * so it redraws. The static ToolTip class activates a form through Manager, binds it to the owner
 * and an area, keeps it hidden, and posts a delayed command. When the command runs,
 * OnCommandHandler shows the form only if the mouse is still over the owner. The Show overloads
 * skip owners with neither text nor context, while ForceShow always shows.
 */
using Geom2d;
using Common;
using Gui;
using Graphics;

namespace Gui
{
	/// <summary>
	/// ToolTipData - class for working with tooltip forms.
	/// </summary>
	public class ToolTipData
	{
		protected ContextKeyResolver mContext;
		protected ToolTipForm mForm;
		protected string mTextId = string.Empty;
		protected string mText = string.Empty;
		private bool _bVertReflect;

		//-------------------------------------------------------------------
		// конструктор
		public ToolTipData() {}

		//-------------------------------------------------------------------
		/// <summary>
		/// Идентификатор ресурса с текстом подсказки
		/// </summary>
		public string TextId
		{
			set
			{
				if (value != null)
				{
					// Setting an id also replaces the current text with the id's text from
					// TextManager. A null value is ignored and changes neither field.
					mTextId = value;
					mText = TextManager.Singleton.GetText(mTextId);
					if (mForm != null)
						mForm.Invalidate();
				}
			}
			get { return mTextId; }
		}

		//-------------------------------------------------------------------
		/// <summary>
		/// Текст подсказки.
		/// </summary>
		public string Text
		{
			set
			{
				if (value != null)
				{
					// Sets the text directly without changing TextId. A later Format call rebuilds
					// the text from TextId and overwrites it.
					mText = value;
					if (mForm != null)
						mForm.Invalidate();
				}
			}
			get { return mText; }
		}

		//-------------------------------------------------------------------
		/// <summary>
		/// Контекст подсказки, текст будет вычисляться на основе этого контекста
		/// </summary>
		public ContextKeyResolver Context
		{
			set { mContext = value; }
			get { return mContext; }
		}

		//-------------------------------------------------------------------
		/// <summary>
		/// Сюда указить форму чья текст должен браться как подсказка
		/// </summary>
		public ToolTipForm Form
		{
			set
			{
				// VertReflect is copied to the form only at this point, so changing VertReflect
				// later does not reach a form that is already bound.
				mForm = value;
				if (mForm != null)
					mForm.VertReflect = _bVertReflect;
			}
			get { return mForm; }
		}

		//-------------------------------------------------------------------
		/// <summary>
		/// Флаг того, что нужно ли зеркально отразить горизонталь на уровне земли
		/// </summary>
		public bool VertReflect
		{
			get { return _bVertReflect; }
			set { _bVertReflect = value; }
		}

		//-------------------------------------------------------------------
		/// <summary>
		/// Форматирование текста со стандартными параметрами
		/// </summary>
		public void Format(params object[] theArgs)
		{
			// The text is rebuilt from TextId, the context and the given arguments, replacing any
			// text set directly.
			mText = TextManager.Singleton.ParseAndFormat(mTextId, mContext, theArgs);
			if (mForm != null)
				mForm.Invalidate();
		}
	}

	//---------------------------------------------------------------------------
	public static class ToolTip
	{
		// ---------------------------------------------------------------------------
		// virtual-widget's version
		public static ToolTipForm Show(Widget theWidget, string theFormName, float theDelay)
		{
			IToolTipOwner aOwner = theWidget as IToolTipOwner;
			// Because && binds more tightly than ||, this skips owners that are null or that have
			// both an empty text and no context.
			if (aOwner == null ||
				string.IsNullOrEmpty(aOwner.ToolTip.Text) && aOwner.ToolTip.Context == null)
				return null;
			return ForceShow(theWidget, theFormName, theDelay);
		}

		//-------------------------------------------------------------------
		public static ToolTipForm ForceShow(Widget theWidget, string theFormName, float theDelay)
		{
			var owner = theWidget as IToolTipOwner;
			if (owner == null)
				return null;

			// The widget version falls back to the form named "ToolTipForm", while the owner
			// versions below fall back to "FlexToolTipForm".
			ToolTipForm aTooltipForm = Manager.Singleton.ActivateToolForm(
				string.IsNullOrEmpty(theFormName) ? "ToolTipForm" : theFormName) as ToolTipForm;
			if (aTooltipForm == null)
				return null;
			// The form starts hidden and appears only when the delayed command runs. Binding it to
			// the owner first lets ToolTipData invalidate it when the text changes.
			aTooltipForm.Visible = false;
			owner.ToolTip.Form = aTooltipForm;
			aTooltipForm.Owner = owner;
			// The widget's world clipping rectangle becomes the area the tooltip is placed
			// against.
			aTooltipForm.OwnerRect = theWidget.WorldClippingRect;
			aTooltipForm.Invalidate();
			PostToolTipVisible(aTooltipForm, theDelay);
			return aTooltipForm;
		}

		// ---------------------------------------------------------------------------
		// position point's version
		public static ToolTipForm Show(IToolTipOwner theOwner, Vector thePos, string theFormName, float theDelay)
		{
			if (theOwner == null ||
				string.IsNullOrEmpty(theOwner.ToolTip.Text) && theOwner.ToolTip.Context == null)
				return null;
			// A point is turned into a zero-size rectangle at that position.
			return ForceShow(theOwner, new Rect(thePos, thePos), theFormName, theDelay);
		}

		// ---------------------------------------------------------------------------
		// position rectangle's version
		public static ToolTipForm Show(IToolTipOwner theOwner, Rect theRect, string theFormName, float theDelay)
		{
			if (theOwner == null ||
				string.IsNullOrEmpty(theOwner.ToolTip.Text) && theOwner.ToolTip.Context == null)
				return null;
			return ForceShow(theOwner, theRect, theFormName, theDelay);
		}

		//-------------------------------------------------------------------
		public static ToolTipForm ForceShow(IToolTipOwner theOwner, Vector thePos, string theFormName, float theDelay)
		{
			return ForceShow(theOwner, new Rect(thePos, thePos), theFormName, theDelay);
		}

		//-------------------------------------------------------------------
		public static ToolTipForm ForceShow(IToolTipOwner theOwner, Rect theRect, string theFormName, float theDelay)
		{
			if (theOwner == null)
				return null;
			ToolTipForm aTooltipForm = Manager.Singleton.ActivateToolForm(
				string.IsNullOrEmpty(theFormName) ? "FlexToolTipForm" : theFormName) as ToolTipForm;
			if (aTooltipForm == null)
				return null;
			aTooltipForm.Visible = false;
			theOwner.ToolTip.Form = aTooltipForm;
			aTooltipForm.Owner = theOwner;
			aTooltipForm.OwnerRect = theRect;
			aTooltipForm.Invalidate();
			PostToolTipVisible(aTooltipForm, theDelay);
			return aTooltipForm;
		}

		//-------------------------------------------------------------------
		public static void PostToolTipVisible(ToolTipForm theForm, float theDelay)
		{
			// The form is passed as the command's sender, and theDelay is the delay after which
			// OnCommandHandler decides whether to show it.
			CommandManager.Singleton.Post(new Command(new CommandHandler(OnCommandHandler), theForm, null, theDelay));
		}

		//-------------------------------------------------------------------
		public static void Hide(string theFormName)
		{
			// An empty name hides "FlexToolTipForm", so a form opened by the widget version under
			// its default name must be hidden by name or by instance.
			Manager.Singleton.DeactivateForm(string.IsNullOrEmpty(theFormName) ? "FlexToolTipForm" : theFormName);
		}

		//-------------------------------------------------------------------
		public static void Hide(ToolTipForm theForm)
		{
			Manager.Singleton.DeactivateForm(theForm);
		}

		//-------------------------------------------------------------------
		public static void OnCommandHandler(object theSender, object theData)
		{
			ToolTipForm aForm = theSender as ToolTipForm;
			if(aForm == null)
				return;
			// The tooltip becomes visible only if the mouse is still over its owner when the delay
			// ends. A form without an owner stays hidden.
			aForm.Visible = aForm.Owner != null ? aForm.Owner.IsMouseOver : false;
		}
	}
}
