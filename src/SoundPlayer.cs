/*
 * Registers its AudioSource with SoundManager on Start, taking the current mute and volume, and
 * unregisters it on destroy; each Play stops the current sound first.
 */
using UnityEngine;

using Audio;
public class SoundPlayer : MonoBehaviour
{
	void Start()
	{
		if (audio)
		{
			SoundManager.Singleton.AddSource(this.audio);
			audio.mute = SoundManager.Singleton.Mute;
			audio.volume = SoundManager.Singleton.Volume;
		}
	}
	void OnDestroy()
	{
		if (audio)
		{
			SoundManager.Singleton.RemoveSource(this.audio);
		}
	}

    public void Play(AudioClip clip)
    {
        Play(clip, false);
    }

    public void Play(AudioClip clip, bool loop)
    {
        // float.Epsilon as startTime fails the "> float.Epsilon" test, so playback starts from the
        // beginning.
        Play(clip, loop, float.Epsilon);
    }

    public void Play(AudioClip clip, bool loop, float startTime)
    {
		if (audio)
		{
			audio.Stop();	

			if (null != clip)
			{
				audio.clip = clip;
		        audio.loop = loop;
		        audio.Play();
				if (startTime > float.Epsilon)
				{
					// The position is set after Play has started, which moves playback to
					// startTime.
					audio.time = startTime;
				}
			}
		}
    }

    public void setMute(bool flag)
    {
		if (audio)
			audio.mute = flag;
    }

    public void stop()
    {
		if (audio)
			audio.Stop();
    }
}
