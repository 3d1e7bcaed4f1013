/*
 * Wraps a cursor texture as a GUI resource. The id and path from Resource pick the texture, Load
 * builds a Graphics.Cursor from it, and Upload unloads the texture and drops the cursor. The
 * hotspot lives in mHotSpot, which the HotSpot property or the "hotspot" attribute sets, and it is
 * copied into the cursor only when Load runs. That attribute is numbered from
 * CursorResourceAttribute.begin, and every other index or name is passed on to Resource.
 */
namespace Gui
{
  using System;
  using Stream = System.IO.Stream;
  using Graphics = Graphics;
  using Strings = System.String;
  using Common;
  using Geom2d;
  using UnityEngine;
  
  //////////////////////////////////////////////////////////////////////////
  
  public class CursorResource : Resource
  {
    protected Vector	mHotSpot;
    /// <summary>
    /// Null until Load succeeds; IsLoaded reports whether it is non-null.
    /// </summary>
    protected Graphics.Cursor	mCursor;
    
    /*override IAttributes.*/
    protected string[]	mAttrNames = new string[] {
      "hotspot",
    };
    
    //////////////////////////////////////////////////////////////////////////
    
    public CursorResource()
    {
      mType = ResourceType.Cursor;
      
      // Only the most derived constructor calls Reset, so it runs once. For new CursorResource(),
      // the Resource constructor skips it, then this constructor runs CursorResource.Reset, which
      // clears the base fields and the hotspot.
      if(GetType() == typeof(CursorResource))
      {
        // make sure we are fully initialized.
        Reset();
      }
    }
    
    public CursorResource(Strings sId, Strings sPath)
    : this()
    {
      // Reset has already emptied Id and Path by now, so these assignments are kept.
      Id = sId;
      Path = sPath;
    }
    
    //////////////////////////////////////////////////////////////////////////
    
    public Graphics.Cursor Cursor
    {
      get { return mCursor;  }
      set { mCursor = value; }
    }
    
    /// <summary>
    /// Setting this after Load leaves the loaded cursor's hotspot unchanged; only the next Load
    /// copies it.
    /// </summary>
    public Vector HotSpot
    {
      get { return mHotSpot;  }
      set { mHotSpot = value; }
    }
    
    //////////////////////////////////////////////////////////////////////////
    
    /*override Resource*/public override void Reset()
    {
      base.Reset();
      
      mHotSpot		= Vector.Empty;
      mCursor		= null;
    }
    
    /*override Resource*/public override bool Load()
    {
      // Calling Load again on a loaded resource returns true without reloading. A missing texture
      // returns false and leaves the resource unloaded.
      if(IsLoaded())
        return true;
      
      UnityEngine.Texture source = ResourcesEx.LoadResources<UnityEngine.Texture>(mPath);
      
      if(source == null)
        return false;
      
      mCursor		= new Graphics.Cursor(source);
      mCursor.Name	= Id;
      mCursor.HotSpot = mHotSpot;
      
      return true;
    }
    
    /*override Resource*/public override bool Upload()
    {
      if(mCursor != null)
      {
        // The texture asset is unloaded before the cursor is reset. mCursor is nulled in every
        // case, so IsLoaded turns false.
        UnityEngine.Resources.UnloadAsset(mCursor.Texture);
        mCursor.Reset();
      }
      
      mCursor	= null;
      
      return true;
    }
    
    /*override Resource*/public override bool IsLoaded()
    {
      return (mCursor != null);
    }
    
    /*IAttributes.override */public override int GetAttributeIndex(string theName)
    {
      for(int i = 0; i < mAttrNames.Length; ++i)
      {
        // "hotspot" sits at array position 0, so it maps to CursorResourceAttribute.begin.
        if(mAttrNames[i] == theName)
          return i + (int) CursorResourceAttribute.begin;
      }
      
      return base.GetAttributeIndex(theName);
    }
    
    /*IAttributes.override */public override string GetAttributeName(int theIndex)
    {
      if(theIndex >= (int) CursorResourceAttribute.begin
      && theIndex < (int) CursorResourceAttribute.end)
        return mAttrNames[theIndex - (int) CursorResourceAttribute.begin];
      
      return base.GetAttributeName(theIndex);
    }
    
    /*IAttributes.override */public override int GetAttrubuteCount()
    {
      return (int) CursorResourceAttribute.end;
    }
    
    /*IAttributes.override */public override bool SetAttribute(int theIndex, string theValue)
    {
      switch((CursorResourceAttribute) theIndex)
      {
      case CursorResourceAttribute.begin:
        // The text is turned into a Vector by Common.Convert.ToVector, and the call still goes on
        // to Resource.SetAttribute, whose result is returned.
        mHotSpot = Common.Convert.ToVector(theValue);
        break;
      }
      
      return base.SetAttribute(theIndex, theValue);
    }
    
    /*IAttributes.override */public override bool GetAttribute(int theIndex, ref string theValue)
    {
      switch((CursorResourceAttribute) theIndex)
      {
      case CursorResourceAttribute.begin:
        theValue = Common.Convert.ToString(mHotSpot);
        break;
      }
      
      return base.GetAttribute(theIndex, ref theValue);
    }
    
    /*IAttributes.override */public override bool IsDefaultAttribute(int theIndex)
    {
      switch((CursorResourceAttribute) theIndex)
      {
      case CursorResourceAttribute.begin:
        // Vector.Empty is the value Reset assigns, so a hotspot that was never set counts as
        // default.
        return mHotSpot == Vector.Empty;
        
      default:
        return base.IsDefaultAttribute(theIndex);
      }
    }
  }
}
