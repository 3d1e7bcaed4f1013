/*
 * Badge showing a unit's turn order. UpdateInfo writes the number and shows the text and
 * background only for positive ids. OnUpdate sets the whole widget's visibility from
 * ArenaShowTooltipCheker.CheckShowPopup on every frame.
 */
using Battle1;
using UnityEngine;

namespace Gui
{
	public class ArenaUnitOrderWidget : JointWidget
	{
		public new const string TypeName = "arena_unit_order";
		
		[Widget.BindWidget("order")]
		protected RichTextWidget mOrderText;
		[Widget.BindWidget("back")]
		protected ImageWidget mBackImage;

		public ArenaUnitOrderWidget()
		{
			if (GetType() == typeof(ArenaUnitOrderWidget))
				Reset();
		}
		
		public override string GetTypeName()
		{
			return TypeName;
		}
		
		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);
			
			ArenaUnitOrderWidget source = theWidget as ArenaUnitOrderWidget;
			if (source != null)
			{
			}

			return this;
		}

		public override Widget Clone()
		{
			return new ArenaUnitOrderWidget().Copy(this);
		}
		public void UpdateInfo(int theOrderId)
		{
            // Without the text widget nothing is changed, including the background's visibility.
            if( mOrderText == null )
                return;

            // An order of 0 or below clears the text and hides both text and background.
            if (theOrderId > 0)
            {
                mOrderText.Text = theOrderId.ToString();
            }
            else
            {
                mOrderText.Text = string.Empty;
            }
			mOrderText.Visible = theOrderId > 0;
			if(mBackImage != null)
			    mBackImage.Visible = mOrderText.Visible;
		}

		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);
			
			// This runs every frame, so any Visible value set elsewhere is overwritten on the next
			// update.
			Visible = ArenaShowTooltipCheker.CheckShowPopup();
		}
	}
} // namespace Gui
