/*
 * A test window for audio settings. On activation it unpauses the audio listener, sets full volume
 * and starts a music track, and on deactivation it stops the music. Its checkboxes and sliders are
 * filled from the music and sound managers when bound, and user changes are written back to the
 * same managers.
 */
using UnityEngine;
using Audio;

namespace Gui
{	
	public class TestAudioForm : MoveForm
	{
		public const string TypeName = "TestAudioForm";
		
		public TestAudioForm()
		{
			if (GetType() == typeof(TestAudioForm))
			{
				Reset();
			}
		}
		
		public override string GetTypeName()
		{
			return TypeName;
		}
		
		/// <summary>
		/// Nothing beyond the base state is copied; Clone relies on this to build a new form from
		/// this one.
		/// </summary>
		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);
			
			var widget = theWidget as TestAudioForm;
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
			return new TestAudioForm().Copy(this);
		}
		
		public override void OnActivate()
		{
			base.OnActivate();
			
			// The listener is unpaused and set to full volume so the track below is audible
			// whatever state earlier code left it in.
			AudioListener.pause = false;
			AudioListener.volume = 1.0f;
			
			MusicManager.Singleton.Play("music0");
		}
		
		public override void OnDeactivate()
		{
			base.OnDeactivate();
			
			MusicManager.Singleton.Stop();
		}
		
		/// <summary>
		/// Empty and without a base call, so the base per-frame update does not run for this form.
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
            
            // Checkboxes mean "on", so they are checked when the manager is not muted;
            // OnCheckboxEvent applies the inverse mapping.
            if (theChild.Name == "music_mute")
            {
                (theChild as CheckboxWidget).Checked = !MusicManager.Singleton.Mute;
            }
            else if (theChild.Name == "sound_mute")
            {
                (theChild as CheckboxWidget).Checked = !SoundManager.Singleton.Mute;
            }
            else if (theChild.Name == "music_volume")
            {
                (theChild as SliderWidget).Value = MusicManager.Singleton.Volume;
            }
            else if (theChild.Name == "sound_volume")
            {
                (theChild as SliderWidget).Value = SoundManager.Singleton.Volume;
            }
		}
		
		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			switch (theEvent)
			{
			case ButtonEvent.Click:
				switch (theButton.Name)
				{
				case "close_button":
					// The close button is handled before the base handler runs.
					Manager.Singleton.DeactivateForm(this);
					break;
				}
				
				break;
			}

			base.OnButtonEvent(theButton, theEvent, theParam);
		}
		
		public override void OnCheckboxEvent(CheckboxWidget theCheckBox, CheckboxEvent theEvent)
		{
			switch (theEvent)
			{
			case CheckboxEvent.Changed:
				if (theCheckBox.Name == "music_mute")
				{
					// A checked box unmutes; an unchecked one mutes.
					MusicManager.Singleton.Mute = !theCheckBox.Checked;
				}
				else if (theCheckBox.Name == "sound_mute")
				{
					SoundManager.Singleton.Mute = !theCheckBox.Checked;
				}
				
				break;
			}
			
			base.OnCheckboxEvent(theCheckBox, theEvent);
		}
		
		public override void OnSliderEvent(SliderWidget theSlider, SliderEvent theEvent, object theParam)
		{
			base.OnSliderEvent(theSlider, theEvent, theParam);
			
			switch (theEvent)
			{
            case SliderEvent.Change:
                if (theSlider.Name == "music_volume")
                {
                    // The slider value is written as is, with no rescaling, matching how
                    // OnBindWidget set it.
                    MusicManager.Singleton.Volume = theSlider.Value;
				}
                else if (theSlider.Name == "sound_volume")
                {
                    SoundManager.Singleton.Volume = theSlider.Value;
				}
				break;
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
