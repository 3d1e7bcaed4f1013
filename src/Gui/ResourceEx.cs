/*
 * Holds the font side of the resource system. FontAliasInfo extends the alias mapping with a
 * border flag that can also differ by locale and HD mode, because its Read creates
 * FontSpecialization entries. FontResource wraps a Graphics.Font that exists from construction.
 * Load with an XML reader fills in the font definition and takes the resource id from the font's
 * tag. Load without arguments then loads its texture, and IsLoaded follows the font's validity.
 */
namespace Gui
{
	using System;
	using System.Xml;
	using System.IO;
	using Common;
	using Graphics;
	using Debug = UnityEngine.Debug;
	using Strings = System.String;

	//////////////////////////////////////////////////////////////////////////
	
	using FontCollection	= System.Collections.Generic.Dictionary<System.String, FontResource>;
	using ImgCollection		= System.Collections.Generic.Dictionary<System.String, ImageResource>;
	using CursorCollection	= System.Collections.Generic.Dictionary<System.String, CursorResource>;
	
	////////////////////////////////////////////////////////////////////////////
	
	public class FontAliasInfo : ResourceAliasInfo
	{
		
		public FontAliasInfo()
		{
		}
		
		public bool DisableBorder
		{
			get
			{
				// Specializations read by this class are FontSpecialization instances, so a
				// matching one decides the flag outright. That holds even if it had no border
				// attribute and so holds false.
				FontSpecialization specialized = CurrentSpecialization as FontSpecialization;
				
				if(specialized != null)
				{
					return specialized.bDisableBorder;
				}
				
				return bDisableBorder;
			}
		}
		
		public override bool SetAttribute(Strings theName, Strings theValue)
		{
			if(theName == "border")
			{
				// int.Parse throws on text that is not a number; "0" disables the border and any
				// other number leaves it enabled.
				bDisableBorder = (0 == int.Parse(theValue));
				
				return true;
			}
			
			return base.SetAttribute(theName, theValue);
		}
		
		/// <summary>
		/// This overrides the factory that Read uses, so the per-locale entries also accept
		/// "border".
		/// </summary>
		protected override Specialization CreateLocaleReader()
		{
			return new FontSpecialization();
		}
		
		private class FontSpecialization : Specialization
		{
			public bool bDisableBorder;
			
			public FontSpecialization()
			{
			}
			
			public override bool SetAttribute(Strings theName, Strings theValue)
			{
				if(theName == "border")
				{
					bDisableBorder = (0 == int.Parse(theValue));
					
					return true;
				}
				
				return base.SetAttribute(theName, theValue);
			}
		}
		
		private bool bDisableBorder;
	}
	
	//////////////////////////////////////////////////////////////////////////
	
	public class FontResource : Resource
	{
		/// <summary>
		/// Created with the object; Reset and Upload reset it in place rather than replacing it.
		/// </summary>
		public Graphics.Font	mFont		= new Graphics.Font();
		public Strings			mTags		= Strings.Empty;
		
		/*override IAttributes.*/
		protected Strings[]	mAttrNames	= new Strings[] {
			"tags",
		};

		//////////////////////////////////////////////////////////////////////////
		
		public FontResource()
		{
			mType = ResourceType.Font;
			
			if(GetType() == typeof(FontResource))
			{
				// make sure we are fully initialized.
				Reset();
			}
		}
		
		/// <summary>
		/// Only the path is set here; the id is taken from the font's tag when Load(XmlTextReader)
		/// succeeds.
		/// </summary>
		public FontResource(Strings sPath)
		: this()
		{
			Path = sPath;
		}
		
		//////////////////////////////////////////////////////////////////////////
		
		public Graphics.Font Font
		{
			get { return mFont;  }
			set { mFont = value; }
		}
		
		public Strings Tags
		{
			get { return mTags;  }
			set { mTags = value; }
		}
		
		//////////////////////////////////////////////////////////////////////////
		
		/*override Resource*/public override void Reset()
		{
			base.Reset();
			
			// base.Reset has already called Upload, which resets the font, so the font is reset
			// twice on this path.
			mFont.Reset();
			// Tags return to empty after Reset, so IsDefaultAttribute reports true until a value is
			// assigned.
			mTags							= Strings.Empty;
		}
		
		public bool Load(XmlTextReader theReader)
		{
			if(IsLoaded())
				return true;
			
			// When ReadFont returns false, mId is left untouched.
			if(!mFont.ReadFont(theReader))
				return false;
			
			mId	= mFont.Tag;
			
			return true;
		}
		
		/*override Resource*/public override bool Load()
		{
			if(IsLoaded())
				return true;
			
			return mFont.LoadTexture();
		}
		
		/*override Resource*/public override bool Upload()
		{
			UnityEngine.Resources.UnloadAsset(mFont.Texture);
			// The font object is kept and only reset, so IsLoaded turns false through
			// mFont.IsValid.
			mFont.Reset();
			
			return true;
		}
		
		/*override Resource*/public override bool IsLoaded()
		{
			return mFont.IsValid;
		}
		
		/*IAttributes.override */public override int GetAttributeIndex(System.String theName)
		{
			for(int i = 0; i < mAttrNames.Length; ++i)
			{
				// "tags" maps to FontResourceAttribute.begin, and its value is stored as given,
				// with no parsing.
				if(mAttrNames[i] == theName)
					return i + (int) FontResourceAttribute.begin;
			}
			
			return base.GetAttributeIndex(theName);
		}
		
		/*IAttributes.override */public override System.String GetAttributeName(int theIndex)
		{
			if(theIndex >= (int) FontResourceAttribute.begin
			&& theIndex < (int) FontResourceAttribute.end)
				return mAttrNames[theIndex - (int) FontResourceAttribute.begin];
			
			return base.GetAttributeName(theIndex);
		}
		
		/*IAttributes.override */public override int GetAttrubuteCount()
		{
			return (int)FontResourceAttribute.end;
		}
		
		/*IAttributes.override */public override bool SetAttribute(int theIndex, System.String theValue)
		{
			switch((FontResourceAttribute) theIndex)
			{
			case FontResourceAttribute.begin:
				mTags = theValue;
				return true;
			}
			
			return base.SetAttribute(theIndex, theValue);
		}
		
		/*IAttributes.override */public override bool GetAttribute(int theIndex, ref System.String theValue)
		{
			switch((FontResourceAttribute) theIndex)
			{
			case FontResourceAttribute.begin:
				theValue = mTags;
				return true;
			}
			
			return base.GetAttribute(theIndex, ref theValue);
		}
		
		/*IAttributes.override */public override bool IsDefaultAttribute(int theIndex)
		{
			switch((FontResourceAttribute) theIndex)
			{
			case FontResourceAttribute.begin:
				return mTags == Strings.Empty;
			}
			
			return base.IsDefaultAttribute(theIndex);
		}
	}
}
