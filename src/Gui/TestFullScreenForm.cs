/*
 * A test form that closes on its close button's click and supplies a fixed value for the context
 * parameter param0. Its other overrides only forward to the base class or do nothing.
 */
using System;

namespace Gui
{	
	public class TestFullScreenForm : Form
	{
		public const string TypeName = "TestFullScreenForm";
		
		public TestFullScreenForm()
		{
			if (GetType() == typeof(TestFullScreenForm))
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
			
			var widget = theWidget as TestFullScreenForm;
			if (widget != null)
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
			return new TestFullScreenForm().Copy(this);
		}

		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);
		}
		
		public override void OnUpdateState()
		{
			base.OnUpdateState();
		}
		
		public override void OnBindWidget(Widget theChild)
		{
			base.OnBindWidget(theChild);			
		}
		
		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			// The base handler is not called, so non-click events and other buttons have no effect
			// here.
			if (theEvent != ButtonEvent.Click)
				return;
			
			if (theButton.Name == "close_button")
			{
				Manager.Singleton.DeactivateForm(this.Name);
			}
		}
		
		public override void OnCheckboxEvent(CheckboxWidget theButton, CheckboxEvent theEvent)
		{
			// Base handling is skipped and the matched branch is empty, so checkbox changes have
			// no effect.
			if (theButton.Name.StartsWith("checkbox"))
			{
				if (theEvent == CheckboxEvent.Changed)
				{
				}
			}
		}
		
		public override void OnSliderEvent(SliderWidget theSlider, SliderEvent theEvent, object theParam)
		{
			base.OnSliderEvent(theSlider, theEvent, theParam);
		}
		
		public override void OnScrollEvent(ScrollBarWidget theSlider, ScrollBarEvent theEvent, object theParam)
		{
			base.OnScrollEvent(theSlider, theEvent, theParam);
		}
		
		public override void OnContextParam(string theName, ref string theValue, ref bool theResult)
		{
			base.OnContextParam(theName, ref theValue, ref theResult);
			
			// A value already resolved by the base class wins; only unresolved names fall through.
			if (theResult)
			{
				return;
			}
			
			if (theName == "param0")
			{
				// A text referencing param0 receives "1000" unless the base class already resolved
				// it.
				theValue = "1000";
				theResult = true;
			}
		}
		
		public override void MouseEnter()
		{
			base.MouseEnter();
		}
		
		public override void MouseLeave()
		{
			base.MouseLeave();
		}
	}
}
