/*
 * Shows a popup for a text event actor widget. show activates the form through the manager, stores
 * the source widget, and runs _init. _init keeps the form hidden while the plank image loads
 * asynchronously, and fills in the time-left text and the action button text straight away. Every
 * update reformats the time-left text from the event data. The action button runs the event's
 * optional callback and then closes the form.
 */
using Common.Logger;
using Geom2d;
using UnityEngine;

namespace Gui
{
	public class TextEventForm : Form
	{
		private static readonly Logger _log = Logger.get(typeof(TextEventForm));
	
		public new const string TypeName = "TextEventForm";
	
		[Widget.BindWidget("plank")]
		protected ImageWidget _mPlank;
	
		[Widget.BindWidget("globalCloseBtn")]
		protected ButtonWidget _mCloseBtn;
	
		[Widget.BindWidget("actionBtn")]
		protected ButtonWidget _mActionBtn;
	
		[Widget.BindWidget("timeLeft")]
		protected RichTextWidget _mTimeLeft;
	
		[Widget.BindWidget("timer")]
		protected Widget _mTimer;
	
		/// <summary>
		/// Set only by show, before _init. OnUpdate and the action button read it, so the form
		/// depends on being opened through show.
		/// </summary>
		protected TextEventActorWidget _srcWidget;
	
		public TextEventForm()
		{
			if (GetType() == typeof(TextEventForm))
			{
				Reset();
			}
		}

	
		public override string GetTypeName()
		{
			return TypeName;
		}
		
		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);
			if (theEvent == ButtonEvent.Click)
			{
				if (theButton == _mCloseBtn)
				{
					close();
				}
				if (theButton == _mActionBtn)
				{
					// The callback is optional and is skipped when it is null.
					if (_srcWidget.EventData.formButtonAction != null)
					{
						_srcWidget.EventData.formButtonAction();
					}
					// Closes the form whether or not a callback ran.
					close();
				}
			}
		}
		
		public void close()
		{
			Manager.Singleton.DeactivateForm(GetTypeName());
		}
		
		public static TextEventForm show(TextEventActorWidget widget)
		{
			// If the activated form is not a TextEventForm, the cast gives null, no source is set,
			// and null is returned.
			TextEventForm aTextForm = Manager.Singleton.ActivateForm(TypeName, true) as TextEventForm;
			if (aTextForm != null)
			{
				aTextForm._srcWidget = widget;
				aTextForm._init();
			}
			return aTextForm;
		}

		
		protected void _init()
		{
			// Hidden until the load callback runs. Both branches of the callback make the form
			// visible again.
			Visible = false;
			TextEventActorWidget.TextEventActorData.imageLoader.load(_srcWidget.EventData.formPlankId, delegate(Graphics.Image image) {
				if (image == null)
				{
					// On a failed load, the plank's image id is cleared and a 300 by 300 size is
					// used instead.
					TextEventForm._log.Error( "Error on load image - {0}", _srcWidget.EventData.formPlankId);
					_mPlank.ImageId = string.Empty;
					_mPlank.Size = new Geom2d.Size(300, 300);
					Visible = true;
				}
				else
				{
					_mPlank.Image = image;
					// Sizes the plank to the loaded image's rectangle.
					_mPlank.Size = _mPlank.Image.Rect.Size;
					Visible = true;
				}
			});
			// These run immediately after the load request, without waiting for the image
			// callback.
			_mTimeLeft.Format(_srcWidget.EventData.timeLeft);
			_mTimer.Visible = _srcWidget.EventData.showTimer;
			_mActionBtn.Format(_srcWidget.EventData.formButtonText);
		}
		
		protected void _updateText()
		{
			_mTimeLeft.Format(_srcWidget.EventData.timeLeft);
		}

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);
            // The time-left text is refreshed every frame from the event data.
            _updateText();
        }
	}
}
