/*
 * Shows a tooltip whose size follows its rich-text child. The first RichTextWidget bound becomes
 * the text widget, and each state update refills it from the owner's tooltip text. Its measured
 * size, capped at the width the form had when activated, drives the inherited placement, and then
 * every child is stretched over the form.
 */
using Geom2d;
using Graphics;
using System.Collections.Generic;
using UnityEngine;
namespace Gui
{
	public class FlexToolTipForm : ToolTipForm
	{
	public new const string TypeName = "FlexToolTipForm";
	protected RichTextWidget mTextWidget;
	protected string mText = string.Empty;
	protected int mMaxWidth = 1000;

	public string Text
	{
		get { return mText; }
		set { mText = value; }
	}
	
	public FlexToolTipForm() 
	{
		if (GetType() == typeof(FlexToolTipForm)) Reset();
	}

	public override string GetTypeName() { return TypeName; }

	public override Widget Copy(Widget theWidget) 
	{
		base.Copy(theWidget);

		FlexToolTipForm a = theWidget as FlexToolTipForm;
		if(a != null)
		{
		}
		
		return this;
	}

	public override void Reset() 
	{
		mTextWidget= null;
		mText = string.Empty;
		
		base.Reset();
	}
	
	public override Widget Clone()
	{
		return new FlexToolTipForm().Copy(this);
	}
	
	public override void OnBindWidget(Widget theChild)
	{
		base.OnBindWidget(theChild);
		
		if(mTextWidget == null && theChild is RichTextWidget)
			mTextWidget = theChild as RichTextWidget;
	}
	
	public override void OnActivate()
	{
		base.OnActivate();
		
		mMaxWidth = Width;
	}
	
	public override void OnUpdateState()
	{
		if (mTextWidget != null)
		{
			// The owner's text is copied and measured before the base update, so the size that
			// GetActualSize returns during placement reflects the new text.
			mTextWidget.Text = mOwner.ToolTip.Text;
			mTextWidget.UpdateState();
		}
		
		base.OnUpdateState();
		
		UpdateChildPlacement();
	}
	
	public override Size GetActualSize() { 
		if(mTextWidget != null)
			return mTextWidget.GetActualSize( mMaxWidth);
			
		return base.GetActualSize(); 
	}
	
	public virtual void UpdateChildPlacement()
	{
		Geom2d.Rect r = LocalRect;
		
		for (LinkedListNode<Widget> iter = mChilds.First; iter != null; iter = iter.Next)
			iter.Value.Rect = r;
	}
}
}
