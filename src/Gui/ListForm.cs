/*
 * Drop-down list form that Show opens under an owner widget. It binds its list, frame and scroll
 * children by name and sizes itself from the list plus the frame border and scroll bar.
 * ResizeAndPlace then positions it at the owner and keeps it on screen, shrinking it and keeping
 * the scroll bar when it still doesn't fit. Pressing an item records that item's index and text
 * and closes the form.
 */
using Geom2d;
using Graphics;
using System;

namespace Gui
{
	public class ListForm : Form
	{
	public new const string TypeName = "ListForm";
	protected Widget mOwnerWidget = null;
	protected ListWidget mListWidget = null;
	protected FrameWidget mFrameWidget = null;
	protected ScrollBarWidget mScrollBarWidget = null;
		
	protected string mSelectedText = string.Empty;
	/// <summary>
	/// Stays -1 until an item is pressed. Deactivation doesn't clear it, so the caller can still
	/// read the choice afterwards.
	/// </summary>
	protected int mSelectedIndex = -1;

	public Widget OwnerWidget { get { return mOwnerWidget; } }
	public string SelectedText { get { return mSelectedText; } }
	public int SelectedIndex { get { return mSelectedIndex; } }

	public Size ItemSize
	{
		// Item settings pass through to the bound list. With no list bound, reads give empty
		// defaults and writes are dropped.
		get { return mListWidget != null ? mListWidget.ItemSize : Size.Empty; }
		set { if (mListWidget != null) mListWidget.ItemSize = value; }
	}
		
	public RectIndent ItemTextIndent
	{
		get { return mListWidget != null ? mListWidget.TextIndent : RectIndent.Empty; }
		set { if (mListWidget != null) mListWidget.TextIndent = value; }
	}
		
	public Font ItemFont
	{
		get { return mListWidget != null ? mListWidget.Font : null; }
		set { if (mListWidget != null) mListWidget.Font = value; }
	}

	public bool ItemWordWrap
	{
		get { return mListWidget != null ? mListWidget.WordWrap : false; }
		set { if (mListWidget != null) mListWidget.WordWrap = value; }
	}
	
	public ListForm() 
	{
		if (GetType() == typeof(ListForm)) Reset();
	}

	public override string GetTypeName() { return TypeName; }

	public override Widget Copy(Widget theWidget) 
	{
		base.Copy(theWidget);

		ListForm a = theWidget as ListForm;
		if(a != null)
		{
		}
		
		return this;
	}

	public override void Reset() 
	{
		mOwnerWidget = null;
		mListWidget = null;
		mFrameWidget = null;
		
		base.Reset();
		mWantFocus = true;
	}

	public override Widget Clone() { return new ListForm().Copy(this); }

	public override void OnActivate() 
	{
		base.OnActivate();
		
		if(mListWidget != null)
			Manager.Singleton.SetFocus(mListWidget);
		
		if(mListWidget != null && mScrollBarWidget != null)
		{
			mListWidget.VertScrollBar = mScrollBarWidget;
			mListWidget.VertScrollBar.AutoHide = true;
		}
	}
	
	public override void OnDeactivate()
	{
		base.OnDeactivate();
		
		// Dropping the owner makes ResizeAndPlace do nothing until Show sets a new one.
		mOwnerWidget = null;
	}

	public override void OnBindWidget(Widget theChild)
	{
		base.OnBindWidget(theChild);
		
		// Children are recognised by the names list, frame and scroll. A child with the right name
		// but the wrong type leaves the field null.
		if(theChild.Name == "list")
		{
			mListWidget = theChild as ListWidget;
			if(mListWidget != null)
				mListWidget.Listener = new ListListener(OnListEvent);
			return;
		}
		if(theChild.Name == "frame")
		{
			mFrameWidget = theChild as FrameWidget;
			return;
		}
		if(theChild.Name == "scroll")
		{
			mScrollBarWidget = theChild as ScrollBarWidget;
			return;
		}
	}

	public override Size GetActualSize()
	{
		Size aSize = Size.Empty;
		if(mListWidget != null)
			aSize = mListWidget.GetActualSize();
		else
			aSize = base.GetActualSize();
		
		if(mFrameWidget != null)
		{
			// Frame borders and scroll bar width are added to the list size. For example, a
			// 200x300 list with borders of 4 on each side and a 16-wide bar gives 224x308.
			aSize.width += mFrameWidget.Border.left + mFrameWidget.Border.right;
			aSize.height += mFrameWidget.Border.top + mFrameWidget.Border.bottom;
		}
		
		if(mScrollBarWidget != null)
		{
			aSize.width += mScrollBarWidget.Width;
		}
		
		return aSize;
	}

	protected void OnListEvent(ListWidget theWidget, ListEvent theEvent, object theParam)
	{
		switch (theEvent)
		{
		case ListEvent.ItemMouseDown: 
		{
			ListItemWidget aItemWidget = theParam as ListItemWidget;
			if (aItemWidget != null)
			{
				// The item name is parsed as the index, so AddItem must be given integer names;
				// Convert.ToInt32 throws otherwise.
				mSelectedIndex = Convert.ToInt32(aItemWidget.Name);
				mSelectedText = aItemWidget.Text;
			}

			Manager.Singleton.DeactivateForm(Name);
		}
		break;
		}
	}

	public void AddItem(string theName, string theText) 
	{ 
		if(mListWidget == null)
			return;
		
		ListItemWidget aItemWidget = mListWidget.AddItem(theText, false);
		aItemWidget.Name = theName;
	}
		
	public void ResizeAndPlace()
	{
		if(mOwnerWidget == null)
			return;
			
		// Starts at the owner's Pt10 corner with the content size. Overflow on the right is pulled
		// back to the screen's right edge, and overflow on the left snaps to 0. Overflow at the
		// bottom flips the list above the owner, but only when the owner lies in the lower half of
		// the screen.
		Rect r = new Rect(mOwnerWidget.WorldClippingRect.Pt10, GetActualSize());
		Rect aScaledRect = Manager.Singleton.ScaledRect;
		
		if(!aScaledRect.Contains(r))
		{
			if(r.pt11.x > aScaledRect.Pt11.x)
				r.X = aScaledRect.Pt11.x - r.Width;
			if(r.pt00.x < aScaledRect.pt00.x)
				r.X = 0;
			
			if(r.pt11.y > aScaledRect.pt11.y)
				if(mOwnerWidget.WorldClippingRect.Center.y > aScaledRect.Center.y)
					r.Y = mOwnerWidget.WorldClippingRect.pt00.y - r.Height;
		}
		
		bool aHasVertScrollBar = false;
		// If the form still doesn't fit, it is clipped to the screen and needs the scroll bar. If
		// it fits, the bar width that GetActualSize added is taken back.
		if(!aScaledRect.Contains(r))
		{
			r = aScaledRect.Intersect(r);
			aHasVertScrollBar = true;
		}
		else
		if(mScrollBarWidget != null)
		{
			r.Width -= mScrollBarWidget.Width;
		}
		
		Rect = r;
		
		RectIndent aBackgroundBorderIndent = RectIndent.Empty;
		if(mFrameWidget != null)
		{
			mFrameWidget.Size = Size;
			aBackgroundBorderIndent = mFrameWidget.Border;
		}
			
		if (mListWidget != null)
		{
			// The list fills the area inside the frame border, minus the bar width when the bar is
			// needed.
			mListWidget.Width = Width - aBackgroundBorderIndent.left - aBackgroundBorderIndent.right;
			mListWidget.Height = Height - aBackgroundBorderIndent.bottom - aBackgroundBorderIndent.top;
			
			if(mScrollBarWidget != null && aHasVertScrollBar)
				mListWidget.Width -= mScrollBarWidget.Width;
		}
		
		if(mScrollBarWidget != null)
		{
			mScrollBarWidget.X = Width - aBackgroundBorderIndent.left - mScrollBarWidget.Width;
			mScrollBarWidget.Height = Height - aBackgroundBorderIndent.bottom - aBackgroundBorderIndent.top;
		}
	}
		
	public static ListForm Show(Widget theWidget, string theFormName)
	{ 
		// A null or empty form name falls back to TypeName. A result that isn't a ListForm yields
		// null.
		ListForm aForm = Manager.Singleton.ActivateToolForm(string.IsNullOrEmpty(theFormName) ? TypeName : theFormName) as ListForm;
		if(aForm == null)
			return null;
		
		aForm.mOwnerWidget = theWidget;
		
		return aForm;
	}
}
}
