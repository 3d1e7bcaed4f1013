/*
 * Provides a movable test form that fills its bound list with 100 numbered rows, keeps the bound
 * panel so a button can be scrolled into view, and starts or stops animations from slot buttons.
 * The child references come from OnBindWidget. The button handler therefore relies on the "panel"
 * child having been bound before button1 can scroll.
 */
using System;
using Geom2d;
using UnityEngine;

namespace Gui
{
	public class TestPanelForm : MoveForm
	{
		public static string TypeName = "TestPanelForm";

		private PanelWidget mPanel = null;
		
		public TestPanelForm()
		{
			if( GetType() == typeof(TestPanelForm) )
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

			TestPanelForm aWidget = theWidget as TestPanelForm;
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
			return new TestPanelForm().Copy(this);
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

			if( theChild.Name == "list" )
			{
				ListWidget aWidget = theChild as ListWidget;
				// Adds the rows "0 : test" through "99 : test".
				for(int i=0;i<100;++i)
				{
					aWidget.AddItem(i.ToString() + " : test");
				}

				// Called once, after all 100 rows have been added.
				aWidget.SetActualSize();
			}
			else if( theChild.Name == "panel" )
			{
				mPanel = theChild as PanelWidget;
			}
		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);

			if( theEvent == ButtonEvent.Click )
			{
				if( theButton.Name == "close_button" )
				{
					// Closes the form by deactivating it under its own name.
					Manager.Singleton.DeactivateForm(Name);
				}
				// Does nothing unless a child named "panel" was bound as a PanelWidget.
				if( theButton.Name == "button1" && mPanel != null )
				{
					mPanel.EnsureVisible(theButton);
				}

				if( theButton.Name.StartsWith("slot") )
				{
					// For "slot3", Substring(4) gives "3", so "animation3" is looked up and its
					// playback is toggled. A suffix that is not a number makes Convert.ToInt32
					// throw.
					int aIndex = Convert.ToInt32(theButton.Name.Substring(4));
					Widget aWidget = FindWidget( string.Format("animation{0}", aIndex) );
					if( aWidget != null )
					{
						AnimationWidget aAni = aWidget as AnimationWidget;
						if( aAni.IsPlay )
						{
							aAni.Stop();
						}
						else
						{
							aAni.Start();
						}
					}
				}
			}
		}

		public override void OnCheckboxEvent(CheckboxWidget theButton, CheckboxEvent theEvent)
		{
			if( theButton.Name.StartsWith("checkbox") )
			{
				if( theEvent == CheckboxEvent.Changed )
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
