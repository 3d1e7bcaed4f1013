/*
 * Shows one frame of a resource image that is split into rows and columns. The image id is
 * resolved through ResourceManager into the widget's own Image, OnUpdateState turns the chosen
 * frame into mImageRect, and OnUpdateSequence pushes that rect to the sequencer before the base
 * items. Four serialized attributes (image, rows, cols, frame) take indices 0 to 3, and a subclass
 * such as IconWidget numbers its own after them.
 */
using System;
using Geom2d;

namespace Gui
{
public class ImageWidget : AnchorWidget
{
	// Constants public
	public const string TypeName = "image";
	
	// Members protected
	protected string mImageId = string.Empty;
	protected Graphics.Image mImage = new Graphics.Image();
	protected Rect mImageRect = Rect.Empty;
	protected uint mFrame = 0;
	
	// Properties
	public string ImageId
	{
		get { return mImageId; }
		set
		{
			mImageId = value;
			// The looked-up image is passed to mImage.Copy, so mImage stays the same object and
			// Invalidate marks the widget for update.
			mImage.Copy( ResourceManager.Singleton.GetImage( mImageId ) );
			Invalidate();
		}	
	}
	public Graphics.Image Image
	{
		get { return mImage; }
		set
		{
			// Sets the image without touching mImageId, so ImageId and the shown image can differ
			// after this.
			mImage.Copy( value );
	        Invalidate();
		}	
	}
	public Rect ImageRect
	{
		get { return mImageRect; }
		set
		{
			// Invalidates only on a real change; OnUpdateState overwrites this rect from the frame
			// unless ImageFrame is uint.MaxValue.
			if( mImageRect != value )
			{
				mImageRect = value;
				Invalidate();
			}
		}	
	}
	public uint ImageFrame
	{
		get { return mFrame; }
		set
		{
			if( mFrame != value )
			{
				mFrame = value;
				Invalidate();
			}
		}	
	}
	
	//------------------------------------------------------------------------
	
	public ImageWidget() : base()
	{
		// Reset runs only for the exact type, once, after every field initializer.
		if (GetType() == typeof(ImageWidget))
			Reset();
	}
	
	public ImageWidget(string imageId) : this()
	{
		ImageId = imageId;
		// Called after ImageId so the image is already loaded.
		SetActualSize();
	}
	
	//------------------------------------------------------------------------

	public override string GetTypeName()
	{
		return TypeName;
	}
	
	//------------------------------------------------------------------------
	
	public override Widget Copy( Widget theWidget )
	{
		base.Copy(theWidget);
		ImageWidget imageWidget = theWidget as ImageWidget;
		if (imageWidget != null)
		{
			// mImageRect is not copied because OnUpdateState rebuilds it from mFrame.
			mImageId = imageWidget.ImageId;
			mImage.Copy( imageWidget.Image );
			mFrame = imageWidget.mFrame;
		}
		return this;
	}
	
	//------------------------------------------------------------------------
	
	public override void Reset()
	{
		base.Reset();
		mImageId = string.Empty;
		mImage.Reset();
		mImageRect = Rect.Empty;
		mFrame = 0;
	}
	
	//------------------------------------------------------------------------
	
	public override Size GetActualSize()
	{
		if ( mImage.IsValid == false ) return base.GetActualSize();
		// Frame 0 is used whatever mFrame is, so the size does not follow the current frame; an
		// invalid image falls back to the base size.
		return mImage.GetFrameRect(0).Size;
	}
	
	//------------------------------------------------------------------------
	
	public override Widget Clone()
	{
		return new ImageWidget().Copy(this);
	}
	
	//------------------------------------------------------------------------

	public override void OnUpdateState()
	{
		base.OnUpdateState();
		// A frame of uint.MaxValue leaves mImageRect as set through ImageRect; any other frame
		// replaces it on each state update with that frame's rect.
		if ( mImage.IsValid == true && mFrame != uint.MaxValue )
			mImageRect = mImage.GetFrameRect(mFrame);
	}
	
	//------------------------------------------------------------------------

	public override void OnUpdateSequence()
	{
		if ( mImage.IsValid == true )
			Graphics.Sequencer.PushImage( mSequence, WorldRect, mImage, mImageRect );
		// Base items are pushed after the image.
		base.OnUpdateSequence();
	}
	
	//------------------------------------------------------------------------

	protected static readonly string[] mAttrNames = { "image", "image_rows", "image_cols", "image_frame" };

	// Get attr index by name
	public override int GetAttributeIndex(string theName)
	{
		// Own names are checked first, so they hide a same name in the base class; a match returns
		// its array position, 0 to 3.
		for (int i = 0; i < mAttrNames.Length; ++i) 
			if (mAttrNames[i] == theName) return i;
		return base.GetAttributeIndex(theName);
	}

	// Get attr name by index
	public override string GetAttributeName(int theIndex)
	{
		if (theIndex >= 0 && theIndex < 4)
			return mAttrNames[theIndex];

		return base.GetAttributeName(theIndex);
	}

	// Get attr count
	public override int GetAttrubuteCount()
	{
		return 4;
	}

	// Set attr by index
	public override bool SetAttribute(int theIndex, string theValue)
	{
		ImageWidgetAttributes attrIndex = (ImageWidgetAttributes)theIndex;
		switch (attrIndex)
		{
		case ImageWidgetAttributes.begin: 
			ImageId = theValue;
			return true;
			
		case ImageWidgetAttributes.image_rows: 
			// Rows, cols and frame are written straight to fields with no Invalidate;
			// System.Convert.ToUInt32 throws on non-numeric or negative text.
			mImage.Rows = System.Convert.ToUInt32(theValue); 
			return true;
			
		case ImageWidgetAttributes.image_cols: 
			mImage.Cols = System.Convert.ToUInt32(theValue); 
			return true;

        case ImageWidgetAttributes.image_frame: 
			mFrame = System.Convert.ToUInt32(theValue); 
			return true;

		default: return base.SetAttribute(theIndex, theValue);
		}
	}

	// Get attr by index
	public override bool GetAttribute(int theIndex, ref string theValue)
	{
		ImageWidgetAttributes attrIndex = (ImageWidgetAttributes)theIndex;
		switch (attrIndex)
		{
		case ImageWidgetAttributes.begin: 
			theValue = mImageId;
			return true;

		case ImageWidgetAttributes.image_rows: 
			theValue = mImage.Rows.ToString();
			return true;

		case ImageWidgetAttributes.image_cols: 
			theValue = mImage.Cols.ToString();
			return true;

        case ImageWidgetAttributes.image_frame: 
			theValue = mFrame.ToString();
			return true;

		default: return base.GetAttribute(theIndex, ref theValue);
		}
	}
	
	public override bool IsDefaultAttribute(int _index)
	{
		ImageWidgetAttributes attrIndex = (ImageWidgetAttributes)_index;
		switch (attrIndex)
		{
		case ImageWidgetAttributes.begin: 
			// Defaults are an empty id, one row, one column and frame 0.
			return mImageId == string.Empty;
			
		case ImageWidgetAttributes.image_rows: 
			return mImage.Rows == 1;
			
		case ImageWidgetAttributes.image_cols: 
			return mImage.Cols == 1;

		case ImageWidgetAttributes.image_frame: 
			return mFrame == 0;

		default: return base.IsDefaultAttribute(_index);
		}
	}
	//------------------------------------------------------------------------
}
}
