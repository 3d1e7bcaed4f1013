/*
 * Provides a movable test form that binds a particle emitter widget and a controller widget by
 * child name, and drives the controller from start and stop buttons. The bindings are made in
 * OnBindWidget, so the start and stop buttons rely on the "controller" child having been bound
 * before they are clicked.
 */
using Geom2d;
using UnityEngine;

namespace Gui
{
	public class TestParticleEmitterForm : MoveForm
	{
	    	public new const string TypeName = "TestParticleEmitterForm";

		protected ParticleEmitterWidget mEmitterWidget;
		/// <summary>
		/// Set when the child named "controller" is bound. The start and stop buttons call into it.
		/// </summary>
		protected ControllerWidget mControllerWidget;

		public TestParticleEmitterForm()
		{
			if( GetType() == typeof(TestParticleEmitterForm) )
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

			TestParticleEmitterForm aWidget = theWidget as TestParticleEmitterForm;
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
			return new TestParticleEmitterForm().Copy(this);
		}
		
		public override void OnActivate()
		{
			base.OnActivate();
		}

		public override void OnDeactivate()
		{
			base.OnDeactivate();
		}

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
			
			if( theChild.Name == "effect" )
			{
				// The as cast leaves the field null if the child named "effect" is not a
				// ParticleEmitterWidget.
				mEmitterWidget = theChild as ParticleEmitterWidget;
			}
			else if( theChild.Name == "controller" )
			{
				mControllerWidget = theChild as ControllerWidget;
			}
		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			// Close, start and stop are handled here before the base handler sees the click.
			if( theEvent == ButtonEvent.Click )
			{
				switch( theButton.Name )
				{
				case "close_button":
					// Deactivates this instance directly rather than looking it up by name.
					Manager.Singleton.DeactivateForm(this);
					break;
				case "start":
					mControllerWidget.StartController();
					break;
				case "stop":
					mControllerWidget.StopController();
					break;
				}

			}

			base.OnButtonEvent(theButton, theEvent, theParam);
		}

		public override void OnCheckboxEvent(CheckboxWidget theCheckBox, CheckboxEvent theEvent)
		{
			if( theEvent == CheckboxEvent.Changed )
			{
			}

			base.OnCheckboxEvent(theCheckBox, theEvent);
		}

		public override void OnSliderEvent(SliderWidget theSlider, SliderEvent theEvent, object theParam)
		{
			base.OnSliderEvent(theSlider, theEvent, theParam);

			if( theEvent != SliderEvent.Change ) return ;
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
