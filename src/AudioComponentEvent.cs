/*
 * Declares the create and destroy events passed to audio component listeners.
 */
using Common;

public enum AudioComponentEvent
{
	Create,
	Destroy,
}

public delegate void AudioComponentListener(AudioComponent theComponent,AudioComponentEvent theEvent);
