/*
 * Provides a movable test form for progress bars, animations, fly text, checkboxes and sliders,
 * all found by name with numeric suffixes. Each click on button1 advances up to ten progress bars
 * and wraps them back to zero, then pushes one fly-text line. A slider whose name ends in a number
 * drives the text, animation and progress widgets with the same number, and "slider3" also resizes
 * the frame border. Any checkbox enables or disables button1. The context parameter "param0"
 * resolves to "1000".
 */
using System;
using Geom2d;
using UnityEngine;

namespace Gui
{
	public class TestWidgetForm : MoveForm
	{
	    	public new const string TypeName = "TestWidgetForm";

		public TestWidgetForm()
		{
			if( GetType() == typeof(TestWidgetForm) )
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

			TestWidgetForm aWidget = theWidget as TestWidgetForm;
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
			return new TestWidgetForm().Copy(this);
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

		public override void OnActivate()
		{
			base.OnActivate();
		}

		public override void OnDeactivate()
		{
			base.OnDeactivate();
		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);

			if( theEvent == ButtonEvent.Click )
			{
				if( theButton.Name == "close_button" )
				{
					Manager.Singleton.DeactivateForm(Name);
				}

				if( theButton.Name == "button1" )
				{
					// Visits "progress0" through "progress9" and skips any that are missing.
					for(int i=0;i<10;++i)
					{
						ProgressWidget aWidget = FindWidget(string.Format("progress{0}", i)) as ProgressWidget;
						if( aWidget != null )
						{
							// Starting from 0, about twenty clicks bring a bar to 1.0, and the
							// next click resets it to 0.
							if( aWidget.Value >= 1.0f )
								aWidget.Value = 0.0f;
							else 
								aWidget.Value += 0.05f;
						}
					}

					FlyTextEmitterWidget aEmitter = FindWidget("emitter") as FlyTextEmitterWidget;
					if( aEmitter != null )
					{
						// The text carries an inline image tag, which the emitter receives as part
						// of the string.
						aEmitter.PushText("+10<image=textures/interface/common/icons/coin_14x13>");
					}

				}

				if( theButton.Name.StartsWith("slot") )
				{
					// For "slot2", Substring(4) gives 2, so "animation2" is toggled.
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
			base.OnCheckboxEvent(theButton, theEvent);

			if( theButton.Name.StartsWith("checkbox") )
			{
				if( theEvent == CheckboxEvent.Changed )
				{
					// Any checkbox whose name starts with "checkbox" sets button1's Enabled flag
					// to match its Checked state.
					Widget aWidget = FindWidget("button1");
					aWidget.Enabled = theButton.Checked;
				}
			}
		}

		public override void OnSliderEvent(SliderWidget theSlider, SliderEvent theEvent, object theParam)
		{
			base.OnSliderEvent(theSlider, theEvent, theParam);

			if( theEvent != SliderEvent.Change ) return ;

			if( theSlider.Name == "slider3" )
			{
				FrameWidget aWidget = FindWidget("frame") as FrameWidget;
				// A slider value of 0.5 gives 26 for the first two indents and 9 for the last two,
				// because the cast truncates 9.5 down to 9.
				int aIndent1 = (int)( theSlider.Value * 52);
				int aIndent2 = (int)( theSlider.Value * 19);

				aWidget.Border = new RectIndent(aIndent1, aIndent1, aIndent2, aIndent2);
			}

			if( theSlider.Name.StartsWith("slider") )
			{
				// "slider3" also reaches this branch, with index 3, after its border update.
				int aIndex = Convert.ToInt32( theSlider.Name.Substring(6) );
		
				Widget aWidget = FindWidget(string.Format("text{0}", aIndex));
				if( aWidget != null )
				{
					RichTextWidget aTextWidget = aWidget as RichTextWidget;
					// A value of 0.456 becomes the text "46".
					aTextWidget.Text = string.Format("{0}", Math.Round(theSlider.Value * 100));
				}

				aWidget = FindWidget( string.Format("animation{0}", aIndex) );
				if( aWidget != null )
				{
					AnimationWidget aAni = aWidget as AnimationWidget;
					aAni.Stop();
					// The animation is stopped and then set by position, so a slider value of 0.5
					// gives 2.
					aAni.Value = theSlider.Value * 4;
				}

				aWidget = FindWidget(string.Format("progress{0}", aIndex));
				if( aWidget != null )
				{
					ProgressWidget aProg = aWidget as ProgressWidget;
					// The progress bar takes the slider value unchanged.
					aProg.Value = theSlider.Value;
				}
			}
		}

		public override void OnScrollEvent(ScrollBarWidget theSlider, ScrollBarEvent theEvent, object theParam)
		{
			base.OnScrollEvent(theSlider, theEvent, theParam);
		}

		public override void OnContextParam(string theName, ref string theValue, ref bool theResult)
		{
			base.OnContextParam(theName, ref theValue, ref theResult);

			// The base handler gets the first chance, and "param0" is answered only if the base
			// left it unresolved.
			if( theResult == true ) return ;

			if( theName == "param0" )
			{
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
