/*
 * Audio/SoundManager.cs
 * Description : one-shot sounds of the interface and the game
 */

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Audio
{
	/// <summary>
	/// Plays sounds by their resource id (Gui.ResourceManager's sounds) and keeps every registered
	/// source (SoundPlayer) in step with the sound mute and volume.
	/// </summary>
	public class SoundManager
	{
		#region Data
		private static SoundManager mSingleton;

		protected readonly List<AudioSource> mSources = new List<AudioSource>();
		protected AudioSource mOwnSource = null;
		protected bool mMute = false;
		protected float mVolume = 1f;
		#endregion

		#region Properties
		public static SoundManager Singleton
		{
			get
			{
				if (mSingleton == null)
					mSingleton = new SoundManager();
				return mSingleton;
			}
		}

		public bool Mute
		{
			get { return mMute; }
			set
			{
				mMute = value;
				foreach (AudioSource aSource in mSources)
					if (aSource != null)
						aSource.mute = mMute;
			}
		}

		public float Volume
		{
			get { return mVolume; }
			set
			{
				mVolume = Math.Max(Math.Min(1f, value), 0f);
				foreach (AudioSource aSource in mSources)
					if (aSource != null)
						aSource.volume = mVolume;
			}
		}
		#endregion

		#region Methods
		public void AddSource(AudioSource theSource)
		{
			if (theSource != null && !mSources.Contains(theSource))
				mSources.Add(theSource);
		}

		public void RemoveSource(AudioSource theSource)
		{
			mSources.Remove(theSource);
		}

		public bool PlaySound(string theId)
		{
			return PlaySound(theId, false, null);
		}

		public bool PlaySound(string theId, bool theLoop)
		{
			return PlaySound(theId, theLoop, null);
		}

		/// <summary>
		/// theOnEnd runs once the sound has played through; false (and no call) when the sound
		/// is muted or missing.
		/// </summary>
		public bool PlaySound(string theId, Action theOnEnd)
		{
			return PlaySound(theId, false, theOnEnd);
		}

		protected bool PlaySound(string theId, bool theLoop, Action theOnEnd)
		{
			if (mMute || string.IsNullOrEmpty(theId))
				return false;

			Sound aSound = Gui.ResourceManager.Singleton.GetSound(theId);
			if (aSound == null || !aSound.IsValid)
				return false;

			AudioSource aSource = _getOwnSource();
			if (aSource == null)
				return false;
			aSource.clip = aSound.AudioClip;
			aSource.loop = theLoop;
			aSource.volume = mVolume * aSound.Volume;
			aSource.Play();

			if (theOnEnd != null && GameCore.instance != null)
				GameCore.instance.StartCoroutine(_waitEnd(aSound.AudioClip.length, theOnEnd));
			return true;
		}

		private static IEnumerator _waitEnd(float theLength, Action theOnEnd)
		{
			yield return new WaitForSeconds(theLength);
			theOnEnd();
		}

		// The manager's own source lives on a hidden object that survives scene loads.
		private AudioSource _getOwnSource()
		{
			if (mOwnSource == null)
			{
				GameObject aObject = new GameObject("SoundManager");
				UnityEngine.Object.DontDestroyOnLoad(aObject);
				mOwnSource = aObject.AddComponent<AudioSource>();
				mOwnSource.mute = mMute;
				AddSource(mOwnSource);
			}
			return mOwnSource;
		}
		#endregion
	}
}
