/*
 * A test window for a list view: buttons add and remove items, selection changes are mirrored into
 * a text widget, and a few context parameters get fixed sample values. Both widgets are found by
 * name when bound and stay null if no child with that name is bound.
 */
using Geom2d;
using Gui;

namespace Gui
{
	public class TestListViewForm : MoveForm
	{
		public const string TypeName = "TestListViewForm";
		
		protected ListViewWidget mListWidget;
		
		protected RichTextWidget mTextWidget;
		
		public TestListViewForm()
		{
			if (GetType() == typeof(TestListViewForm))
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
			
			TestListViewForm aWidget = theWidget as TestListViewForm;
			if (aWidget != null)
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
			return new TestListViewForm().Copy(this);
		}

		/// <summary>
		/// Empty and without a base call, so the base per-frame update does not run.
		/// </summary>
		public override void OnUpdate(float theDelta)
		{
		}
		
		public override void OnUpdateState()
		{
			base.OnUpdateState();
		}
		
		public override void OnBindWidget(Widget theChild)
		{
			base.OnBindWidget(theChild);
			
			if (theChild.Name == "list")
			{
				mListWidget = theChild as ListViewWidget;
				mListWidget.Listener += OnListViewEvent;
			}
			else if (theChild.Name == "text")
			{
				mTextWidget = theChild as RichTextWidget;
			}
		}
		
		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);
			
			// Only clicks are handled; all other button events stop after the base handler.
			if (theEvent != ButtonEvent.Click)
				return;
			
			if (theButton.Name == "close_button")
			{
				Manager.Singleton.DeactivateForm(this.Name);
			}
			else if (theButton.Name == "remove")
			{
				// Remove does nothing when no list is bound or no item is selected.
				if (mListWidget != null && mListWidget.SelectedItem != null)
				{
					mListWidget.RemoveItem(mListWidget.SelectedItem);
				}
			}
			else if (theButton.Name == "add")
			{
				if (mListWidget != null)
				{
					// The item text uses the count before adding: an empty list gets Text0 and the
					// next item Text1. After removing one item from a list of three, the next one
					// added is Text2 again, so texts can repeat.
					mListWidget.AddItem("test_item", string.Format("Text{0}", mListWidget.GetItemCount()), false);
				}
			}
		}
		
		public override void OnCheckboxEvent(CheckboxWidget theCheckBox, CheckboxEvent theEvent)
		{
			base.OnCheckboxEvent(theCheckBox, theEvent);
		}
		
		public override void MouseEnter()
		{
			base.MouseEnter();
		}
		
		public override void MouseLeave()
		{
			base.MouseLeave();
		}
		
		public override void OnContextParam(string theName, ref string theValue, ref bool theResult)
		{
			base.OnContextParam(theName, ref theValue, ref theResult);
			
			// Names resolved by the base class keep their value; the four sample names below apply
			// only otherwise.
			if (theResult)
			{
				return;
			}
			
			if (theName == "leadership")
			{
				theValue = "40";
				theResult = true;
				return;
			}
			else if (theName == "health")
			{
				theValue = "150";
				theResult = true;
				return;
			}
			else if (theName == "damage")
			{
				theValue = "15";
				theResult = true;
				return;
			}
			else if (theName == "range")
			{
				theValue = "4+";
				theResult = true;
				return;
			}
		}
		
		public void OnListViewEvent(ListViewWidget theWidget, ListViewEvent theEvent, ListViewItemWidget theItem, object param)
		{
			switch (theEvent)
			{
			case ListViewEvent.Selchanged:
				if (mTextWidget != null)
				{
					// A null item, meaning nothing is selected, shows the literal text "null".
					mTextWidget.Text = (theItem != null) ? theItem.Name : "null";
				}
				
				break;
			}
		}
	}
}
