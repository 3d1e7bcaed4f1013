/*
 * Provides a movable test form for lists, scroll bars and combo boxes. Activation adds eleven
 * items to "list0". Buttons add items to "list1" or remove its selected item. Scroll bars mirror
 * their position into a pair of numbered text widgets. Each combo box child is wired during
 * binding so that its changes reach OnComboBoxEvent, which copies the chosen text into the widget
 * named "text".
 */
using System;
using Geom2d;
using UnityEngine;

namespace Gui
{
	public class TestScrollForm : MoveForm
	{
		public static string TypeName = "TestScrollForm";

		public TestScrollForm()
		{
			if( GetType() == typeof(TestScrollForm) )
			{
				Reset();
			}
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);

			TestScrollForm aWidget = theWidget as TestScrollForm;
			if( aWidget != null )
			{
			}

			return this;
		}

		public override void Reset()
		{
			base.Reset();
		}

		public override Widget Clone()
		{
			return new TestScrollForm().Copy(this);
		}

		public override void OnUpdateState()
		{
			base.OnUpdateState();
		}

		public override void OnBindWidget(Widget theChild)
		{
			if( theChild is ComboBoxWidget )
			{
				ComboBoxWidget aWidget = theChild as ComboBoxWidget;
				// Hooks the listener before the base binding, so every ComboBoxWidget child
				// reports to OnComboBoxEvent.
				aWidget.ComboBoxListener = new ComboBoxListener(OnComboBoxEvent);
			}

			base.OnBindWidget(theChild);
		}

		public override void OnActivate()
		{
			base.OnActivate();

			ListWidget aListWidget;
			aListWidget = FindWidget("list0") as ListWidget;
			aListWidget.AddItem("text1");
			aListWidget.AddItem("text2");
			aListWidget.AddItem("text3");
			aListWidget.AddItem("text4");
			aListWidget.AddItem("text5");
			aListWidget.AddItem("text6");
			aListWidget.AddItem("text7");
			aListWidget.AddItem("text8");
			aListWidget.AddItem("text9");
			aListWidget.AddItem("text10");
			aListWidget.AddItem("text11", true);
		}

		public override void OnDeactivate()
		{
			base.OnDeactivate();
		}

		protected void OnSecialCommand(object theSender, object theData)
		{
			// Reactivates this form by its type name.
			Manager.Singleton.ActivateForm(TypeName);
		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			if( theEvent != ButtonEvent.Click ) return ;

			if( theButton.Name == "close_button" || theButton.Name == "ok_button" )
			{
				// Deactivates the form named by the button's direct parent.
				Manager.Singleton.DeactivateForm(theButton.Parent.Name);
			}
			else if( theButton.Name == "max_button" )
			{
				ListWidget aListWidget;
				aListWidget = FindWidget("list1") as ListWidget;
				// The new item's text uses the current count, so a list holding 3 items gains
				// "text3", shown in green.
				ListItemWidget aItem = aListWidget.AddItem( string.Format("text{0}", aListWidget.GetItemCount()), true );
				aItem.TextColor = new Color(0.0f, 1.0f, 0.0f);
			}
			else if( theButton.Name == "cancel_button" )
			{
				ListWidget aListWidget;
				aListWidget = FindWidget("list1") as ListWidget;
				// Removes whichever item is currently selected in "list1".
				aListWidget.RemoveItem( aListWidget.SelectedItem );
			}

		}

		public override void OnScrollEvent(ScrollBarWidget theSlider, ScrollBarEvent theEvent, object theParam)
		{
			base.OnScrollEvent(theSlider, theEvent, theParam);

			if( theSlider.Name.StartsWith("scroll") )
			{
				// For "scroll2", Substring(6) gives 2. With MaxScrollPos 100 and ScrollPos 30,
				// "text2" shows 70 and "text3" shows 30.
				int aIndex = Convert.ToInt32( theSlider.Name.Substring(6) );
		
				Widget aWidget = FindWidget(string.Format("text{0}", aIndex));
				if( aWidget != null )
				{
					RichTextWidget aTextWidget = aWidget as RichTextWidget;
					aTextWidget.Text = string.Format("{0}", theSlider.MaxScrollPos - theSlider.ScrollPos);
				}

				aWidget = FindWidget(string.Format("text{0}", aIndex+1));
				if( aWidget != null )
				{
					RichTextWidget aTextWidget = aWidget as RichTextWidget;
					aTextWidget.Text = string.Format("{0}", theSlider.ScrollPos);
				}
			}
		}

		public override void OnComboBoxEvent(ComboBoxWidget theComboBox, ComboBoxEvent theEvent, object theParam)
		{
			switch( theEvent )
			{
			case ComboBoxEvent.Changed:
				{
					(FindWidget("text") as RichTextWidget).Text = theComboBox.Text;
				}
				break;
			}
		}
	}
}
