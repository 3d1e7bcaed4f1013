/*
 * Describes one sound asset: a path plus a volume and an auto-upload flag, set either in code or
 * from XML attributes through the attribute index methods. Load turns the path into an Audio.Sound
 * on first use and copies both settings onto it. Upload unloads the clip and drops the sound, so
 * IsLoaded becomes false and the next Load reads it again. Attribute indices from
 * SoundResourceAttribute.begin up to end belong to this class, and any other index goes to the
 * base Resource.
 */
using System;
using UnityEngine;

namespace Gui
{
	/// <summary>
	/// Sound resource.
	/// </summary>
	public class SoundResource: Resource
	{
		/// <summary>
		/// The Sound.
		/// </summary>
		protected Audio.Sound mSound; /////< Звук

		/// <summary>
		/// The auto upload.
		/// </summary>
		protected bool mAutoUpload; // Выгружать автоматически

		/// <summary>
		/// The volume.
		/// </summary>
		protected float mVolume = 1.0f; /////< Громкость при воспроизведении

		/// <summary>
		/// The order must follow SoundResourceAttribute: the name at position i has index begin +
		/// i.
		/// </summary>
		protected string[] mAttrNames = new string[]
		{
			"volume",
			"auto_upload",
		};

		//-------------------------------------------------------------------
		public SoundResource()
		{
			mType = ResourceType.Sound;
			// Reset restores volume 1.0 and auto-upload off before any XML attributes are applied.
			if(this is SoundResource)
			{
				Reset();
			}
		}

		//-------------------------------------------------------------------
		public SoundResource(string sId, string sPath): this()
		{
			Id = sId;
			Path = sPath;
		}

		/// <summary>
		/// Gets or sets звук.
		/// </summary>
		/// <value>
		/// The sound.
		/// </value>
		public Audio.Sound Sound
		{
			get
			{
				return mSound;
			}
			set
			{
				mSound = value;
			}
		}
		/// <summary>
		/// Gets or sets the volume.
		/// </summary>
		/// <value>
		/// The volume.
		/// </value>
		public float Volume
		{
			get
			{
				return mVolume;
			}
			// A new volume is stored for future loads and also applied at once to a sound that is
			// already loaded.
			set
			{
				mVolume = value;
				if(mSound != null)
				{
					mSound.Volume = value;
				}
			}
		}
		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="Gui.SoundResource"/> auto upload.
		/// </summary>
		/// <value>
		/// <c>true</c> if auto upload; otherwise, <c>false</c>.
		/// </value>
		public bool AutoUpload
		{
			get
			{
				return mAutoUpload;
			}
			set
			{
				mAutoUpload = value;
			}
		}

		//-------------------------------------------------------------------
		public override void Reset()
		{
			mVolume = 1.0f;
			mAutoUpload = false;
			base.Reset();
		}

		//-------------------------------------------------------------------
		public override bool Load()
		{
			// Loading is idempotent: an existing sound is kept, and its clip is not loaded again.
			if(IsLoaded())
				return true;

	        AudioClip resource = ResourcesEx.LoadResources<AudioClip>(mPath);
			if (resource == null)
				return false;

			// The stored settings are copied onto the new sound, so attributes set before loading
			// take effect.
			mSound = new Audio.Sound(resource);
			mSound.Volume = mVolume;
			mSound.AutoUpload = mAutoUpload;
			return true;
		}

		//-------------------------------------------------------------------
		public override bool Upload()
		{
			// The clip is released through Resources.UnloadAsset before the sound is reset and
			// dropped. Calling this when nothing is loaded still returns true.
			if (mSound != null)
			{
				Resources.UnloadAsset(mSound.AudioClip);
				mSound.Reset();
			}
			mSound = null;
			return true;
		}

		//-------------------------------------------------------------------
		public override bool IsLoaded()
		{
			return mSound != null;
		}

		#region FormAttributes
		//-------------------------------------------------------------------
		public override int GetAttributeIndex(string theName)
		{
			// A matching name gives begin + i; an unknown name is passed to the base class.
			for(int i=0; i<mAttrNames.Length; ++i)
			{
				if(mAttrNames[i] == theName)
					return i + (int)SoundResourceAttribute.begin;
			}
			return base.GetAttributeIndex(theName);
		}

		//-------------------------------------------------------------------
		public override string GetAttributeName(int theIndex)
		{
			if(theIndex >= (int)SoundResourceAttribute.begin && theIndex < (int)SoundResourceAttribute.end)
				return mAttrNames[theIndex - (int)SoundResourceAttribute.begin];
			return base.GetAttributeName(theIndex);
		}

		//-------------------------------------------------------------------
		public override int GetAttrubuteCount()
		{
			// Returns the end of this class's range, which the base-class indices fall below.
			return (int)SoundResourceAttribute.end;
		}

		//-------------------------------------------------------------------
		public override bool SetAttribute(int theIndex, string theValue)
		{
			switch((SoundResourceAttribute)theIndex)
			{
				// "volume" comes first in mAttrNames, so its index equals begin. It is parsed with
				// the invariant culture, so "0.5" reads the same in every locale.
				case SoundResourceAttribute.begin:
					mVolume = Convert.ToSingle(theValue, System.Globalization.CultureInfo.InvariantCulture);
					return true;

				case SoundResourceAttribute.auto_upload:
					// Any nonzero integer turns auto-upload on. A value that is not an integer,
					// such as "true", makes Convert.ToInt32 throw.
					mAutoUpload = Convert.ToInt32(theValue) != 0;
					return true;
			}
			return base.SetAttribute(theIndex, theValue);
		}

		//-------------------------------------------------------------------
		public override bool GetAttribute(int theIndex, ref string theValue)
		{
			switch((SoundResourceAttribute)theIndex)
			{
				case SoundResourceAttribute.begin:
					theValue = mVolume.ToString(System.Globalization.CultureInfo.InvariantCulture); 
					return true;

				case SoundResourceAttribute.auto_upload:
					theValue = mAutoUpload ? "1" : "0";
					return true;
			}
			return base.GetAttribute(theIndex, ref theValue);
		}

		//-------------------------------------------------------------------
		public override bool IsDefaultAttribute(int theIndex)
		{
			switch((SoundResourceAttribute)theIndex)
			{
				case SoundResourceAttribute.begin:
					// An attribute counts as default when it still holds its Reset value: volume
					// exactly 1.0, or auto-upload off.
					return mVolume == 1.0f;
				case SoundResourceAttribute.auto_upload:
					return !mAutoUpload;
			}
			return base.IsDefaultAttribute(theIndex);
		}
		#endregion //FormAttributes
	}
}
