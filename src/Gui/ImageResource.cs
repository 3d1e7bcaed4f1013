/*
 * Wraps a texture as a Graphics.Image resource that can be split into a grid of mCols by mRows
 * cells; both are 1 after Reset. Load fetches the texture at mPath and copies the grid size and
 * the id into the new image, while Upload unloads the texture and drops the image. The Rows and
 * Cols properties also update an image that is already loaded. The attribute setters change only
 * the stored fields, which reach the image at the next Load.
 */
namespace Gui
{
	using System;
	using Stream	= System.IO.Stream;
	using Graphics	= Graphics;
	using Strings	= System.String;
	using Common;
	using Unity		= UnityEngine;
    
	//////////////////////////////////////////////////////////////////////////
	
	public class ImageResource : Resource
	{
		public	 Graphics.Image mImage		= null;
		public uint mRows	= 1;
		public uint mCols	= 1;
		
		/*override IAttributes.*/
		protected Strings[]	mAttrNames	= new Strings[] {
			"cols",
			"rows",
		};
		
		public ImageResource()
		{
			mType = ResourceType.Image;
			
			// Only the exact ImageResource type resets here, so Reset runs once per construction
			// and the grid returns to 1 by 1.
			if(GetType() == typeof(ImageResource))
			{
				// make sure we are fully initialized.
				Reset();
			}
		}
		
		public ImageResource(Strings sId, Strings sPath)
		: this()
		{
			Id = sId;
			Path = sPath;
		}
		
		public Graphics.Image Image
		{
			get { return mImage;  }
			set { mImage = value; }
		}
		
		public uint Rows
		{
			get { return mRows;  }
			set
			{
				mRows = value;
				
				// A loaded image is kept in step with the new count; before Load the value waits
				// in mRows.
				if(mImage != null)
				{
					mImage.Rows = value;
				}
			}
		}
		
		public uint Cols
		{
			get { return mCols;  }
			set
			{
				mCols = value;
				
				if(mImage != null)
				{
					mImage.Cols = value;
				}
			}
		}
		
		public int Width
		{
			get
			{
				// Width and Height report 0 while no image is loaded.
				if(mImage != null)
				{
					return mImage.Width;
				}
				
				return 0;
			}
		}
		
		public int Height
		{
			get
			{
				if(mImage != null)
				{
					return mImage.Height;
				}
				
				return 0;
			}
		}
		
		/*override Resource*/public override void Reset()
		{
			base.Reset();
			
			mCols			= 1;
			mRows			= 1;
			mImage			= null;
		}
		
		/*override Resource*/public override bool Load()
		{
			// If already loaded, this returns true without reloading. A missing texture returns
			// false and leaves mImage null.
			if(IsLoaded())
				return true;
			
			Unity.Texture source = ResourcesEx.LoadResources<Unity.Texture>(mPath);
			
			if(source == null)
				return false;
			
			mImage			= new Graphics.Image(source);
			mImage.Cols		= mCols;
			mImage.Rows		= mRows;
			
			// The image is tagged with the resource id; a resource with id "btn" yields an image
			// whose Tag is "btn".
			mImage.Tag		= mId;
			
			return true;
		}
	
		/*override Resource*/public override bool Upload()
		{
			// The texture is unloaded only for a valid image, but mImage is nulled in every case,
			// so IsLoaded turns false.
			if((mImage != null)
			&& mImage.IsValid)
			{
				Unity.Resources.UnloadAsset(mImage.Texture);
				mImage.Reset();
			}

			mImage			= null;
			return true;
		}
		
		/*override Resource*/public override bool IsLoaded()
		{
			return (mImage != null);
		}
		
		/*IAttributes.override */public override int GetAttributeIndex(Strings theName)
		{
			for(int i = 0; i < mAttrNames.Length; ++i)
			{
				if(mAttrNames[i] == theName)
					return i + (int) ImageResourceAttribute.begin;
			}
			
			return base.GetAttributeIndex(theName);
		}
		
		/*IAttributes.override */public override Strings GetAttributeName(int theIndex)
		{
			if(theIndex >= (int) ImageResourceAttribute.begin
			&& theIndex < (int) ImageResourceAttribute.end)
				return mAttrNames[theIndex - (int) ImageResourceAttribute.begin];
			
			return base.GetAttributeName(theIndex);
		}
		
		/*IAttributes.override */public override int GetAttrubuteCount()
		{
			return (int) ImageResourceAttribute.end;
		}
		
		/*IAttributes.override */public override bool SetAttribute(int theIndex, Strings theValue)
		{
			switch((ImageResourceAttribute) theIndex)
			{
			case ImageResourceAttribute.begin:
				// System.Convert.ToUInt32 throws on text that is not a number or falls outside the
				// uint range, "-1" included; "4" gives 4 columns. This returns true without
				// calling Resource.
				mCols = System.Convert.ToUInt32(theValue);
				return true;
				
			case ImageResourceAttribute.rows:
				mRows = System.Convert.ToUInt32(theValue);
				return true;
			}
			
			return base.SetAttribute(theIndex, theValue);
		}
		
		/*IAttributes.override */public override bool GetAttribute(int theIndex, ref Strings theValue)
		{
			switch((ImageResourceAttribute) theIndex)
			{
			case ImageResourceAttribute.begin:
				theValue = mCols.ToString();
				return true;
				
			case ImageResourceAttribute.rows:
				theValue = mRows.ToString();
				return true;
			}
			
			return base.GetAttribute(theIndex, ref theValue);
		}
		
		/*IAttributes.override */public override bool IsDefaultAttribute(int theIndex)
		{
			switch((ImageResourceAttribute) theIndex)
			{
			case ImageResourceAttribute.begin:
				// 1 is the value Reset assigns.
				return mCols == 1;
				
			case ImageResourceAttribute.rows:
				return mRows == 1;
				
			}
			
			return base.IsDefaultAttribute(theIndex);
		}
	}
}
