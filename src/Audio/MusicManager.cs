/*
 * Audio/MusicManager.cs
 * Description : background music
 */

using System;
using UnityEngine;

namespace Audio
{
	/// <summary>
	/// Plays one looping music track at a time, by its sound resource id.
	/// </summary>
	public class MusicManager
	{
		#region Data
		private static MusicManager mSingleton;

		/// <summary>
		/// The one music source, made on the first Play by _getSource. The Mute and Volume setters
		/// only reach it once it exists; before that, _getSource copies their stored values onto it
		/// when it is created.
		/// </summary>
		protected AudioSource mSource = null;
		/// <summary>
		/// Stop resets this to empty, so a later Play of the same id starts the track again instead
		/// of returning early.
		/// </summary>
		protected string mCurrent = string.Empty;
		protected bool mMute = false;
		protected float mVolume = 1f;
		#endregion

		#region Properties
		public static MusicManager Singleton
		{
			get
			{
				if (mSingleton == null)
					mSingleton = new MusicManager();
				return mSingleton;
			}
		}

		public bool Mute
		{
			get { return mMute; }
			set
			{
				mMute = value;
				if (mSource != null)
					mSource.mute = mMute;
			}
		}

		public float Volume
		{
			get { return mVolume; }
			set
			{
				// The value is clamped to 0..1: 1.5 gives 1 and -0.2 gives 0.
				mVolume = Math.Max(Math.Min(1f, value), 0f);
				if (mSource != null)
					mSource.volume = mVolume;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// The track already playing goes on; another one replaces it.
		/// </summary>
		public void Play(string theId)
		{
			AudioSource aSource = _getSource();
			// The same id returns early only while the source is still playing. A track that has
			// stopped is loaded and started again.
			if (theId == mCurrent && aSource.isPlaying)
				return;

			Sound aSound = Gui.ResourceManager.Singleton.GetSound(theId);
			// A missing or invalid sound leaves the current track playing, and mCurrent keeps its
			// old id.
			if (aSound == null || !aSound.IsValid)
				return;

			mCurrent = theId;
			aSource.Stop();
			aSource.clip = aSound.AudioClip;
			aSource.loop = true;
			// The manager volume is scaled by the sound's own volume: 0.5 × 0.8 plays at 0.4.
			aSource.volume = mVolume * aSound.Volume;
			aSource.mute = mMute;
			aSource.Play();
		}

		public void Stop()
		{
			mCurrent = string.Empty;
			if (mSource != null)
				mSource.Stop();
		}

		private AudioSource _getSource()
		{
			if (mSource == null)
			{
				GameObject aObject = new GameObject("MusicManager");
				// The object is kept across scene loads, so the music goes on and mSource stays
				// valid.
				UnityEngine.Object.DontDestroyOnLoad(aObject);
				mSource = aObject.AddComponent<AudioSource>();
				mSource.mute = mMute;
				mSource.volume = mVolume;
			}
			return mSource;
		}
		#endregion
	}
}
