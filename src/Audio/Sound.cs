/*
 * Audio/Sound.cs
 * Description : audio with volume
 */

using System;
using UnityEngine;

namespace Audio
{
	/// <summary>
	/// Sound with volume tag
	/// </summary>
	public class Sound
	{
		#region Data
		/// <summary>
		/// May stay null; IsValid reports whether a clip is set.
		/// </summary>
		protected AudioClip	    mAudioClip = null;
        protected bool          mAutoUpload = false;
		protected float			mVolume = 1f;
		#endregion
		
        #region Constructors
		public Sound()
		{
			Reset();
			
		}

		/// <summary>
		/// Reset runs first, so volume starts at 1 and AutoUpload at false; a null clip is accepted
		/// and leaves IsValid false.
		/// </summary>
		public Sound(AudioClip theAudioClip)
		{
			Reset();
			mAudioClip	= theAudioClip;
		}
		#endregion
		
        #region Properties
        public AudioClip AudioClip      { get { return mAudioClip; } }
		public float Volume        { 
			get { return mVolume; } 
            // Clamps to the range 0 to 1, so 1.5 is stored as 1 and -0.2 as 0.
            set { mVolume = Math.Max(Math.Min(1f, value), 0f); } 
		}
        public bool AutoUpload     { get { return mAutoUpload; } set  { mAutoUpload = value; } }
        public bool IsValid        { get { return mAudioClip != null; } }
        #endregion

        #region Methods
        public void Reset()
        {
            mAudioClip = null;
            mVolume = 1f;
            mAutoUpload = false;
        }

        /// <summary>
        /// Overwrites all three fields from the source and returns this for chaining; a null source
        /// resets to defaults instead.
        /// </summary>
        public Sound Copy(Sound theSound)
        {
            if (theSound == null)
            {
                Reset();
                return this;
            }
            mAudioClip = theSound.mAudioClip;
            mVolume = theSound.mVolume;
            mAutoUpload = theSound.mAutoUpload;
            return this;
        }

        /// <summary>
        /// The new Sound holds the same AudioClip reference as this one.
        /// </summary>
        public Sound Clone()
        {
            return new Sound().Copy(this);
        }

        /// <summary>
        /// Lets a Sound be passed where an AudioClip is expected; a null Sound converts to null.
        /// </summary>
        public static implicit operator AudioClip(Sound theSound)
        {
            if (theSound == null)
                return null;
            return theSound.mAudioClip;
        }
		#endregion


	}
}
