/*
 * Draws an image widget's current frame aligned inside its world rect by the stored horizontal and
 * vertical alignment. It adds those two settings to ImageWidget, resets them, carries them through
 * Copy and Clone, and exposes them as two serialized attributes after the base class's four.
 */
using System;

namespace Gui
{
public class IconWidget : ImageWidget
{
	// Constants public
	public const string TypeName = "icon";

	// Members protected
	protected Graphics.HorzAlign mHorzAlign = Graphics.HorzAlign.left;
	protected Graphics.VertAlign mVertAlign = Graphics.VertAlign.top;
	
	// Properties
	public Graphics.HorzAlign HorzAlign
	{
		get	{ return mHorzAlign; }
		set	{ mHorzAlign = value; }
	}
	public Graphics.VertAlign VertAlign
	{
		get	{ return mVertAlign; }
		set	{ mVertAlign = value; }
	}
	
	//------------------------------------------------------------------------

	public IconWidget() : base()
	{
		// Reset runs only when the object is exactly an IconWidget, after all field initializers;
		// a subclass using the same check runs it from its own constructor instead, so it happens
		// once per object.
		if (GetType() == typeof(IconWidget))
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
		// A source of another widget type gets only the base fields copied and keeps the current
		// alignment; returning this lets Clone chain the call.
		IconWidget iconWidget = theWidget as IconWidget;
		if (iconWidget != null)
		{
			mHorzAlign = iconWidget.HorzAlign;
			mVertAlign = iconWidget.VertAlign;
		}
		return this;
	}
	
	//------------------------------------------------------------------------
	
	public override void Reset()
	{
		base.Reset();
		mHorzAlign = Graphics.HorzAlign.left;
		// Center is the value IsDefaultAttribute reports as default for vertical alignment, so the
		// two must change together.
		mVertAlign = Graphics.VertAlign.center;
	}
	
	//------------------------------------------------------------------------
	
	public override Widget Clone()
	{
		return new IconWidget().Copy(this);
	}
	
	//------------------------------------------------------------------------

	public override void OnUpdateSequence()
	{
		// Replaces the base push instead of calling it, and the frame rect is read from mFrame
		// here, so a rect set through ImageRect is not used.
		if (mImage != null && mImage.IsValid == true)
			Graphics.Sequencer.PushAlignImage(mSequence, WorldRect, mImage, mImage.GetFrameRect(mFrame), mHorzAlign, mVertAlign);
	}
	
	//------------------------------------------------------------------------

	protected static readonly string[] mAttrNames = { "horz_align", "vert_align" };

	// Get attr index by name
	public override int GetAttributeIndex(string theName)
	{
		// Own names map to 4 and 5, right after the four ImageWidget indices; for example
		// "vert_align" matches at i = 1 and returns 5, and unknown names fall through to the base
		// lookup.
		for (int i = 0; i < mAttrNames.Length; ++i) if (mAttrNames[i] == theName) return i + 4;
		return base.GetAttributeIndex(theName);
	}

	// Get attr name by index
	public override string GetAttributeName(int theIndex)
	{
		if (theIndex >= 4 && theIndex < 6)
			return mAttrNames[theIndex - 4];

		return base.GetAttributeName(theIndex);
	}

	// Get attr count
	public override int GetAttrubuteCount()
	{
		// The base class's four attributes plus the two added here.
		return 6;
	}

	// Set attr by index
	public override bool SetAttribute(int theIndex, string theValue)
	{
		IconWidgetAttributes attrIndex = (IconWidgetAttributes)theIndex;
		// The begin case is the horz_align slot; values are parsed with System.Convert, which
		// throws FormatException on non-numeric text, and are cast to the enum with no range
		// check.
		switch (attrIndex)
		{
		case IconWidgetAttributes.begin: 
			mHorzAlign = (Graphics.HorzAlign)System.Convert.ToInt32(theValue); 
			return true;
			
		case IconWidgetAttributes.vert_align: 
			mVertAlign = (Graphics.VertAlign)System.Convert.ToInt32(theValue); 
			return true;
			
		default: return base.SetAttribute(theIndex, theValue);
		}
	}

	// Get attr by index
	public override bool GetAttribute(int theIndex, ref string theValue)
	{
		IconWidgetAttributes attrIndex = (IconWidgetAttributes)theIndex;
		switch (attrIndex)
		{
		case IconWidgetAttributes.begin: 
			// Written as the enum's integer value, the same form SetAttribute parses.
			theValue = System.Convert.ToInt32(mHorzAlign).ToString();
			return true;

		case IconWidgetAttributes.vert_align: 
			theValue = System.Convert.ToInt32(mVertAlign).ToString();
			return true;

		default: return base.GetAttribute(theIndex, ref theValue);
		}
	}
	
	public override bool IsDefaultAttribute(int _index)
	{
		IconWidgetAttributes attrIndex = (IconWidgetAttributes)_index;
		switch (attrIndex)
		{
		case IconWidgetAttributes.begin: 
			return mHorzAlign == Graphics.HorzAlign.left;
			
		case IconWidgetAttributes.vert_align: 
			return mVertAlign == Graphics.VertAlign.center;

		default: return base.IsDefaultAttribute(_index);
		}
	}
}
}
