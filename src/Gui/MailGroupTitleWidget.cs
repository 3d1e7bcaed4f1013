/*
 * Title row for a mail group with an optional accept button. Title and button text can be set at
 * any time, but updateData applies them only once OnAddedToParent has run. That call also hides
 * the button, so callers show it through acceptButonVisible after attaching.
 */
namespace Gui
{
	using Common;
	using Protocol;
	
	public class MailGroupTitleWidget : CustomWidget 
	{
		public const string TypeName = "MailGroupTitleWidget";

		[Widget.BindWidget("title")]
		protected RichTextWidget _titleTextWidget;
		[Widget.BindWidget("acceptButton")]
		protected ButtonExWidget _acceptButton;

		/// <summary>
		/// Each assignment adds another handler with +=, so setting it twice subscribes both.
		/// Nothing happens when the button is not bound.
		/// </summary>
		public ButtonListener acceptButonListener
		{
			set
			{
				if (_acceptButton != null)
					_acceptButton.Listener += value;
			}
		}

		/// <summary>
		/// Reports false when the button is not bound.
		/// </summary>
		public bool acceptButonVisible
		{
			get
			{
				return _acceptButton != null ? _acceptButton.Visible : false;
			}
			set
			{
				if (_acceptButton != null)
					_acceptButton.Visible = value;
			}
		}

		public bool acceptButonEnabled
		{
			get
			{
				return _acceptButton != null ? _acceptButton.Enabled : false;
			}
			set
			{
				if (_acceptButton != null)
					_acceptButton.Enabled = value;
			}
		}

		private bool bInited = false;
		private string _titleText = string.Empty;
		private string _acceptButtonText = string.Empty;

		protected Logic.LogicSession _session = GameCore.getSession();

		public MailGroupTitleWidget()
		{
			if (GetType() == typeof(MailGroupTitleWidget))
				Reset();
		}

		public string Title
		{
			set
			{
				_titleText = value;
				updateData();
			}
		}

		public string acceptButtonText
		{
			set
			{
				_acceptButtonText = value;
				updateData();
			}
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
			bInited = true;
			_acceptButton.Visible = false;
			updateData();
		}

		public void updateData()
		{
			if (!bInited)
				return;
			_titleTextWidget.Format(_titleText);
			_acceptButton.Format(_acceptButtonText);
		}
	}
}
