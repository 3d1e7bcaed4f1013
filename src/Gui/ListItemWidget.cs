/*
 * A list entry that joins rich text with a state-dependent background image and reports mouse
 * activity to a listener delegate. OnUpdateState derives one of four states from the enabled,
 * selected and mouse-over flags, and OnUpdateSequence draws the image frame numbered by that
 * state, with the border indent, before the text. The reported size is the text size grown to fit
 * frame 0. Four serialized attributes add image id, rows, cols and border to the RichTextWidget
 * ones.
 */
using System;
using UnityEngine;
using Geom2d;
using Common;
using Rect = Geom2d.Rect;

namespace Gui
{
public class ListItemWidget : RichTextWidget
{
	// Constants public
	public const string TypeName = "list_item";

	// Members protected
	protected ListItemState mState = ListItemState.Normal;
	protected string mImageId = string.Empty;
	protected Graphics.Image mImage = new Graphics.Image();
	protected RectIndent mBorder = RectIndent.Empty;
	protected bool mSelected = false;
	/// <summary>
	/// Called by the mouse handlers; null means no notification.
	/// </summary>
	protected ListItemListener mListener = null;
	
	// Properties
	public string ImageId
	{
		get { return mImageId; }
		set
		{
			mImageId = value;
            // The looked-up image goes through mImage.Copy, so mImage stays the same object.
            mImage.Copy( ResourceManager.Singleton.GetImage( mImageId ) );
			Invalidate();
		}	
	}
	public Graphics.Image Image
	{
		get { return mImage; }
		set
		{
			mImage.Copy( value );
	        Invalidate();
		}	
	}
    public bool Selected
	{
		get { return mSelected; }
		set
		{
			// Invalidates only when selection flips, so the drawn state is recomputed.
			if( mSelected != value )
			{
				mSelected = value;
	        	Invalidate();
			}
		}		
	}
	public RectIndent Border
	{
		get { return mBorder; }
		set
		{
			if( mBorder != value )
			{
				mBorder = value;
	        	Invalidate();
			}
		}
	}
	public ListItemListener Listener
	{
		get { return mListener; }
		set { mListener = value; }
	}
	
	//------------------------------------------------------------------------

	public ListItemWidget() : base()
	{
		// Reset runs only for the exact type, once per object.
		if (GetType() == typeof(ListItemWidget))
			Reset();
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
		ListItemWidget listItemWidget = theWidget as ListItemWidget;
		if (listItemWidget != null)
		{
			// Selection, state and listener are not copied, so a clone starts unselected and
			// without a listener, as Reset leaves it.
			mImageId = listItemWidget.ImageId;
            mImage.Copy( listItemWidget.Image );
            TextHorzAlign = listItemWidget.TextHorzAlign;
            TextVertAlign = listItemWidget.TextVertAlign;
			mBorder = listItemWidget.Border;
		}
		return this;
	}
	
	//------------------------------------------------------------------------

	public override void Reset()
	{
		base.Reset();
		mImageId = string.Empty;
	    mImage.Reset(); 
		// Text is centered in both directions by default.
		TextHorzAlign = Graphics.HorzAlign.center;
		TextVertAlign = Graphics.VertAlign.center;
		mState = ListItemState.Normal;
		mBorder = RectIndent.Empty;
		mListener = null;
		mSelected = false;
	}
	
	//------------------------------------------------------------------------
	
	public override Size GetActualSize()
	{
		UpdateState(); // need for get actual state
		// Text is measured at the current Width, then each dimension is raised to frame 0's if
		// larger; for example, text of 120x20 with a 64x32 frame gives 120x32.
		Size size = base.GetActualSize(Width);
		if( mImage.IsValid == true )
		{
			Rect rect = mImage.GetFrameRect(0);
			if( rect.Width > size.width ) size.width = rect.Width;
			if( rect.Height > size.height ) size.height = rect.Height;
		}
		return size;
	}
	
	//------------------------------------------------------------------------

	public override Widget Clone()
	{
		return new ListItemWidget().Copy(this);
	}
	
	//------------------------------------------------------------------------

	public override void OnUpdateState()
	{
		base.OnUpdateState(); 
		// Runs after the base update, so GetState sees whatever the base has set.
		mState = GetState();
	}

	//------------------------------------------------------------------------
    
    public override void OnUpdateSequence()
    {
        // push image
		if ( mImage.IsValid == true )
        	Graphics.Sequencer.PushImageFrame( mSequence, WorldRect, mImage, GetStateRect(mState), mBorder );
		// Text and other base items are pushed after the background frame.
		base.OnUpdateSequence();
    }
	
	//------------------------------------------------------------------------

    public override void MouseMove(Vector thePos)
    {
		base.MouseMove(thePos);
        // Move and drag are reported even when disabled, while down, up and click below are
        // reported only when mWorldEnabled is true.
        if (mListener != null) 
            mListener(this, ListItemEvent.MouseMove, thePos);
    }
	
	//------------------------------------------------------------------------

    public override void MouseDrag(Vector thePos)
    {
		base.MouseDrag(thePos);
        if (mListener != null) 
            mListener(this, ListItemEvent.MouseDrag, thePos);
    }
	
	//------------------------------------------------------------------------

    public override void MouseEnter()
    {
        base.MouseEnter();
        // Invalidate so the Active state, which GetState takes from mIsMouseOver, is recomputed;
        // the listener gets null as its argument.
        Invalidate();
        if (mListener != null) 
            mListener(this, ListItemEvent.MouseEnter, null);
    }
	
	//------------------------------------------------------------------------
	
    public override void MouseLeave()
    {
        base.MouseLeave();
        Invalidate();
        if (mListener != null) 
            mListener(this, ListItemEvent.MouseLeave, null);
    }
	
	//------------------------------------------------------------------------
	
    public override void MouseButtonDown(KeyCode theKey, Vector thePos)
    {
		base.MouseButtonDown(theKey, thePos);
		// Base handling still runs when disabled, and only the listener call is skipped.
		if (mWorldEnabled == true)
		{
        	if (mListener != null) 
            	mListener(this, ListItemEvent.MouseDown, thePos);
		}
    }

	//------------------------------------------------------------------------

    public override void MouseButtonUp(KeyCode theKey, Vector thePos)
    {
		base.MouseButtonUp(theKey, thePos);
		if (mWorldEnabled == true)
		{
        	if (mListener != null) 
            	mListener(this, ListItemEvent.MouseUp, thePos);
		}
    }
	
	//------------------------------------------------------------------------

    public override void MouseButtonClick(KeyCode theKey, Vector thePos, int theClickCount)
    {
		base.MouseButtonClick(theKey, thePos, theClickCount);
		if (mWorldEnabled == true)
		{
        	if (mListener != null) 
            	mListener(this, ListItemEvent.MouseClick, theClickCount);
		}
    }
	
	//------------------------------------------------------------------------

	protected static readonly string[] mAttrNames = { "image", "image_rows", "image_cols", "border" };

	// Get attr index by name
	public override int GetAttributeIndex(string theName)
	{
		// Indices 0 to 3, like ImageWidget's own; names here are checked before the base's.
		for (int i = 0; i < mAttrNames.Length; ++i) if (mAttrNames[i] == theName) return i;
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
		ListItemWidgetAttributes attrIndex = (ListItemWidgetAttributes)theIndex;
		switch (attrIndex)
		{
		case ListItemWidgetAttributes.begin: 
			ImageId = theValue;
			return true;
			
		case ListItemWidgetAttributes.image_rows: 
			mImage.Rows = System.Convert.ToUInt32(theValue); 
			return true;
			
		case ListItemWidgetAttributes.image_cols: 
			mImage.Cols = System.Convert.ToUInt32(theValue); 
			return true;

        case ListItemWidgetAttributes.border: 
			// Parsed by Common.Convert.ToRectIndent; like rows and cols, it is written with no
			// Invalidate.
			mBorder = Common.Convert.ToRectIndent(theValue); 
			return true;

		default: return base.SetAttribute(theIndex, theValue);
		}
	}

	// Get attr by index
	public override bool GetAttribute(int theIndex, ref string theValue)
	{
		ListItemWidgetAttributes attrIndex = (ListItemWidgetAttributes)theIndex;
		switch (attrIndex)
		{
		case ListItemWidgetAttributes.begin: 
			theValue = mImageId;
			return true;

		case ListItemWidgetAttributes.image_rows: 
			theValue = mImage.Rows.ToString();
			return true;

		case ListItemWidgetAttributes.image_cols: 
			theValue = mImage.Cols.ToString();
			return true;

        case ListItemWidgetAttributes.border: 
			theValue = Common.Convert.ToString(mBorder);
			return true;

		default: return base.GetAttribute(theIndex, ref theValue);
		}
	}
	
	public override bool IsDefaultAttribute(int _index)
	{
		ListItemWidgetAttributes attrIndex = (ListItemWidgetAttributes)_index;
		switch (attrIndex)
		{
		case ListItemWidgetAttributes.begin: 
			return mImageId == string.Empty;
			
		case ListItemWidgetAttributes.image_rows: 
			return mImage.Rows == 1;
			
		case ListItemWidgetAttributes.image_cols: 
			return mImage.Cols == 1;

        case ListItemWidgetAttributes.border: 
			// Defaults match Reset: an empty id, a one by one grid and an empty border.
			return mBorder.IsEmpty;

		default: return base.IsDefaultAttribute(_index);
		}
	}
	
	//------------------------------------------------------------------------
    
    protected ListItemState GetState()
    {
        // The order sets priority: disabled beats selected, and selected beats mouse-over, so a
        // selected item under the mouse stays Selected.
        if (mWorldEnabled == false) return ListItemState.Disable;
		if (mSelected == true) return ListItemState.Selected;
        if (mIsMouseOver == true) return ListItemState.Active;
        return ListItemState.Normal;
    }
    
	//------------------------------------------------------------------------
	
    private Rect GetStateRect(ListItemState theState)
    {
        // The state's enum value is used as the frame number, so the image's frames follow the
        // enum order.
        Rect rect = mImage.GetFrameRect((uint)theState);
        // If that frame's rect has zero width or height, frame 0 is drawn instead.
        if (rect.Width == 0 || rect.Height == 0) return mImage.GetFrameRect(0);
        return rect;
    }
	
	//------------------------------------------------------------------------
}
}
