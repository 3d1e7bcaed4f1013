/*
 * Base class for GUI resources. It holds the id, group, path and an opaque tag, and defines the
 * Reset, Load, Upload and IsLoaded cycle that subclasses override. It serves attribute indices 0
 * up to ResourceAttribute.end for id, group and path; subclasses number their own attributes from
 * their own begin value and pass other indices back here. Name-based sets that the IAttributes
 * base rejects are kept in mAttrs and can be read back by name.
 */
namespace Gui
{
	using System;
	using System.Collections.Generic;
	using Debug = UnityEngine.Debug;
	using Strings = System.String;
	using Common	;

	//////////////////////////////////////////////////////////////////////////
	
	public class Resource : IAttributes
	{
		protected ResourceType					mType;
		protected object						mTag;
		protected Strings						mId				= Strings.Empty;
		protected Strings						mGroup			= Strings.Empty;
		protected Strings						mPath			= Strings.Empty;
		/// <summary>
		/// Holds name/value pairs that the IAttributes base did not accept. SetAttribute(string,
		/// string) fills it and GetAttribute(string, ref string) reads it.
		/// </summary>
		protected Dictionary<Strings, Strings>	mAttrs			= new Dictionary<Strings, Strings>();
		protected Strings[]						mBaseAttrNames	= new Strings[] {
			"id",
			"group",
			"path",
		};
		
		public Resource()
		{
			mType = ResourceType.Unknown;
			
			if(GetType() == typeof(Resource))
			{
				// make sure we are fully initialized.
				Reset();
			}
		}
		
		public ResourceType Type
		{
			get { return mType; }
		}

		public Strings Id
		{
			get { return mId; }
			set	{ mId = value; }
		}

		public Strings Group
		{
			get { return mGroup; }
			set	{ mGroup = value; }
		}

		public Strings Path
		{
			get { return mPath; }
			set	{ mPath = value; }
		}
		
		public object Tag
		{
			get { return mTag; }
			set	{ mTag = value; }
		}
		
		public virtual void Reset()
		{
			// Upload runs first, so any loaded asset is released before the fields are cleared.
			// mType is not touched, so the resource keeps its kind.
			Upload();
			
			mId							= Strings.Empty;
			mGroup						= Strings.Empty;
			mPath						= Strings.Empty;
			mTag						= null;
		}

		public virtual bool Load()
		{
			// The plain base type has nothing to load and reports false from Load, Upload and
			// IsLoaded.
			return false;
		}
		
		public virtual bool Upload()
		{
			return false;
		}
		
		public virtual bool IsLoaded()
		{
			return false;
		}

		/*IAttributes.override */public override bool SetAttribute(Strings theName, Strings theValue)
		{
			bool bResult = base.SetAttribute (theName, theValue);
			
			if(!bResult)
			{
				// This setter returns true for every name: either the base accepted it or it is
				// stored here. A repeated name replaces the earlier value.
				mAttrs[theName]	= theValue;
				return true;
			}
			
			return bResult;
		}
		
		/*IAttributes.override */public override bool GetAttribute(Strings theName, ref Strings theValue)
		{
			bool bResult = base.GetAttribute (theName, ref theValue);
			
			Strings sValue;
			
			// The base result takes precedence; mAttrs is consulted only when the base finds
			// nothing.
			if(!bResult && mAttrs.TryGetValue(theName, out sValue))
			{
				theValue = sValue;
				bResult = true;
			}
			
			return bResult;
		}
		
		/*IAttributes.override */public override int GetAttributeIndex(Strings theName)
		{
			for(int i = 0; i < mBaseAttrNames.Length; ++i)
			{
				if(mBaseAttrNames[i] == theName)
					return i;
			}
			
			return base.GetAttributeIndex(theName);
		}
		
		/*IAttributes.override */public override Strings GetAttributeName(int theIndex)
		{
			if(theIndex >= 0
			&& theIndex < (int) ResourceAttribute.end)
				return mBaseAttrNames[theIndex];
			
			return base.GetAttributeName(theIndex);
		}
		
		/*IAttributes.override */public override int GetAttrubuteCount()
		{
			return (int) ResourceAttribute.end;
		}

		/*IAttributes.override */public override bool SetAttribute(int theIndex, Strings theValue)
		{
			switch((ResourceAttribute) theIndex)
			{
			case ResourceAttribute.begin:	mId = theValue;		return true;
			case ResourceAttribute.group:	mGroup = theValue;	return true;
			case ResourceAttribute.path:	mPath = theValue;	return true;
			}
			
			return base.SetAttribute(theIndex, theValue);
		}
		
		/*IAttributes.override */public override bool GetAttribute(int theIndex, ref Strings theValue)
		{
			switch((ResourceAttribute) theIndex)
			{
			case ResourceAttribute.begin:	theValue = mId;		return true;
			case ResourceAttribute.group:	theValue = mGroup;	return true;
			case ResourceAttribute.path:	theValue = mPath;	return true;
			}
			
			return base.GetAttribute(theIndex, ref theValue);
		}
		
		/*IAttributes.override */public override bool IsDefaultAttribute(int theIndex)
		{
			switch((ResourceAttribute) theIndex)
			{
			// Id, group and path are never reported as default, even when they are empty.
			case ResourceAttribute.begin:	return false;
			case ResourceAttribute.group:	return false;
			case ResourceAttribute.path:	return false;
			}
			
			return base.IsDefaultAttribute(theIndex);
		}
	}
}
