/*
 * Wraps an Atlas as a resource of type Atlas and maps the resource lifecycle onto it: Load loads
 * the atlas texture, IsLoaded asks whether the atlas is valid, and Upload releases it. Attribute
 * lookups by name or index check the local name table first, offset by
 * AtlasResourceAttribute.begin, and otherwise fall back to the base class. Setting "path" by name
 * also loads the atlas from that value before the base class handles it.
 */
namespace Gui
{
	using System.IO;
	using Graphics;
	using UnityEngine;
	//////////////////////////////////////////////////////////////////////
	public class AtlasResource : Resource
	{

    #region Member

		public Atlas mAtlas = new Atlas();

		/// <summary>
		/// Names of the attributes this class adds; entry i has index begin + i, so "reserved" maps
		/// to begin.
		/// </summary>
		protected static readonly string[] mAttrNames = { "reserved" };
    #endregion

    #region Properties

		public Atlas Atlas
		{
			get
			{
				return this.mAtlas;
			}
			set
			{
				this.mAtlas = value;
			}
		}

    #endregion

    #region override

		public AtlasResource()
		{
			this.mType = ResourceType.Atlas;

			// Reset runs here only when the object is exactly an AtlasResource; for any derived
			// type this constructor skips it.
			if (this.GetType() == typeof(AtlasResource))
			{
				this.Reset();
			}
		}

		/// <summary>
		/// Chains to the parameterless constructor first, so the type is set and state is reset
		/// before Id and Path are assigned.
		/// </summary>
		public AtlasResource(string sId, string sPath) : this()
		{
			this.Id = sId;
			this.Path = sPath;
		}

		public override void Reset()
		{
			base.Reset();
			this.mAtlas.Reset();
		}

		/// <summary>
		/// An already valid atlas returns true without loading again; otherwise the result is
		/// whatever LoadTexture reports.
		/// </summary>
		public override bool Load()
		{

			if (this.IsLoaded())
			{
				return true;
			}

			return this.mAtlas.LoadTexture();

		}

		/// <summary>
		/// Calls Release on the atlas and reports success unconditionally.
		/// </summary>
		public override bool Upload()
		{
			this.mAtlas.Release();
			return true;
		}

		public override bool IsLoaded()
		{
			return this.mAtlas.IsValid;
		}

		public override int GetAttributeIndex(string theName)
		{
			// Linear scan; a match returns begin + i (for "reserved", exactly begin), and any
			// other name is resolved by the base class.
			for (int i = 0; i < mAttrNames.Length; ++i)
			{
				if (mAttrNames[i] == theName)
				{
					return i + (int)AtlasResourceAttribute.begin;
				}
			}

			return base.GetAttributeIndex(theName);
		}

		public override string GetAttributeName(int theIndex)
		{
			// Only indices in [begin, end) map back into mAttrNames; for example begin gives
			// "reserved", and anything else goes to the base class.
			if (theIndex >= (int)AtlasResourceAttribute.begin &&
				theIndex < (int)AtlasResourceAttribute.end)
			{
				return mAttrNames[theIndex - (int)AtlasResourceAttribute.begin];
			}
			return base.GetAttributeName(theIndex);
		}

		public override int GetAttrubuteCount()
		{
			// The count is the numeric value of end, treated as one past the highest attribute
			// index.
			return (int)AtlasResourceAttribute.end;
		}

		public override bool SetAttribute(string theName, string theValue)
		{
			// Setting "path" loads the atlas, passing the value as both arguments, and then falls
			// through so the base class also receives the attribute.
			if (theName == "path")
			{
				this.mAtlas.Load(theValue, theValue);
			}

			return base.SetAttribute(theName, theValue);
		}
		public override bool SetAttribute(int theIndex, string theValue)
		{
			AtlasResourceAttribute aAttr;
			aAttr = (AtlasResourceAttribute)theIndex;
			// The reserved attribute is accepted and ignored: nothing is stored and true is
			// returned.
			if (aAttr == AtlasResourceAttribute.begin)
			{
				return true;
			}

			return base.SetAttribute(theIndex, theValue);
		}
		public override bool GetAttribute(int theIndex, ref string theValue)
		{
			AtlasResourceAttribute aAttr;
			aAttr = (AtlasResourceAttribute)theIndex;
			// Reading the reserved attribute returns true and leaves theValue as the caller passed
			// it.
			if (aAttr == AtlasResourceAttribute.begin)
			{
				return true;
			}

			return base.GetAttribute(theIndex, ref theValue);
		}

		public override bool IsDefaultAttribute(int theIndex)
		{
			AtlasResourceAttribute aAttr;
			aAttr = (AtlasResourceAttribute)theIndex;
			// The reserved attribute always counts as a default.
			if (aAttr == AtlasResourceAttribute.begin)
			{
				return true;
			}

			return base.IsDefaultAttribute(theIndex);
		}

    #endregion
	};

}
