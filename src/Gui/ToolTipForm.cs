/*
 * Tooltip form that positions itself relative to an owner rectangle. Each state update computes a
 * rect above the owner, aligned per HorzAlign or flipped below when VertReflect is set, then moves
 * it when it would overflow the scaled screen. After Reset it neither takes focus nor shows the
 * mouse. It forwards context parameter requests to the owner, and activation or deactivation
 * detaches it from the owner's tooltip.
 */
using Geom2d;
using Graphics;
using System;

namespace Gui
{
	public class ToolTipForm : Form
	{	
	public new const string TypeName = "ToolTipForm";
	protected IToolTipOwner mOwner = null;
	protected Rect mOwnerRect = Rect.Empty;
	protected HorzAlign mHorzAlign = HorzAlign.right;
	
	public IToolTipOwner Owner
	{
		get { return mOwner; }
		set { mOwner = value; }
	}
	
	public Rect OwnerRect
	{
		get { return mOwnerRect; }
		set { if (mOwnerRect != value) { mOwnerRect = value; Invalidate(); } }
	}
	
	public HorzAlign HorzAlign
	{
		get { return mHorzAlign; }
		set { if (mHorzAlign != value) { mHorzAlign = value; Invalidate(); } }
	}
	private bool _bVertReflect = false;
	public bool VertReflect 
	{
		get { return _bVertReflect; }
		set { _bVertReflect = value; }
	}
	
	public ToolTipForm() 
	{
		if (GetType() == typeof(ToolTipForm)) Reset();
	}

	public override string GetTypeName() { return TypeName; }

	public override Widget Copy(Widget theWidget) 
	{
		base.Copy(theWidget);

		ToolTipForm a = theWidget as ToolTipForm;
		if(a != null)
		{
		}
		
		return this;
	}

	public override void Reset()
	{
		mOwner = null;
		mOwnerRect = Rect.Empty;
		
		base.Reset();
		
		mMouseVisible = false;
		mWantFocus = false;
	}
	
	public override Widget Clone()
	{
		return new ToolTipForm().Copy(this);
	}

	public override void OnActivate()
	{
		base.OnActivate();
		
		if(mOwner != null)
		{
			mOwner.ToolTip.Form = null;
			mOwner = null;
		}
	}
	
	public override void OnDeactivate()
	{
		base.OnDeactivate();
		
		if(mOwner != null)
		{
			mOwner.ToolTip.Form = null;
			mOwner = null;
		}
	}
	
	public override void OnUpdateState() 
	{
		ResizeAndPlace();
		
		base.OnUpdateState();
	}
	
	public override void OnContextParam(string theName, ref string theValue, ref bool theResult)
	{
		// Forwarding happens only while no earlier handler has set theResult.
		if(mOwner != null && mOwner.ToolTip.Context != null && !theResult)
			mOwner.ToolTip.Context(theName, ref theValue, ref theResult);
	}

	protected void ResizeAndPlace()
	{
		Rect r = new Rect(mOwnerRect.pt00, GetActualSize());
		// Shifting up by the height puts the tooltip just above the owner. The default right
		// alignment keeps the left edges together; left alignment lines up the right edges.
		r.Y -= r.Height;
		
		switch (mHorzAlign)
		{
		case HorzAlign.left: r.X = mOwnerRect.pt00.x - (r.Width - mOwnerRect.Width); break;
		// Center example: a 120-wide tooltip over a 40-wide owner at x 100 gets X = 100 - 40 = 60.
		case HorzAlign.center: r.X = mOwnerRect.pt00.x - ((r.Width - mOwnerRect.Width) >> 1); break;
		}
		if (_bVertReflect)
		{
			r.Y = mOwnerRect.pt11.y;
			r.X = mOwnerRect.pt00.x - ((r.Width - mOwnerRect.Width) >> 1);
		}
		
		Rect aScaledRect = Manager.Singleton.ScaledRect;
		
		if(!aScaledRect.Contains(r))
		{
			// When the height fits neither above nor below the owner, the tooltip goes to the
			// owner's right and is clamped vertically. It moves to the owner's left if it
			// overflows on the right and the owner is in the right half of the screen.
			if(r.Height > mOwnerRect.pt00.y - aScaledRect.pt00.y && 
					r.Height > aScaledRect.pt11.y - mOwnerRect.pt11.y)
			{
				r.X = mOwnerRect.pt11.x;
				if(r.pt11.y > aScaledRect.Pt11.y)
					r.Y = aScaledRect.Pt11.y - r.Height;

				if(r.pt00.y < aScaledRect.pt00.y)
					r.Y = 0;

				if(r.pt11.x > aScaledRect.pt11.x)
					if(mOwnerRect.Center.x > aScaledRect.Center.x)
						r.X = mOwnerRect.pt00.x - r.Width;
			}
			else
			{
				// Otherwise it stays above or below the owner and is clamped horizontally. If the
				// top overflows and the owner is in the upper half, it drops below the owner.
				if(r.pt11.x > aScaledRect.Pt11.x)
					r.X = aScaledRect.Pt11.x - r.Width;
				if(r.pt00.x < aScaledRect.pt00.x)
					r.X = 0;

				if(r.pt00.y < aScaledRect.pt00.y)
					if(mOwnerRect.Center.y < aScaledRect.Center.y)
						r.Y = mOwnerRect.pt11.y;
			}
		}
		
		// A rect still partly off screen is shifted inside edge by edge. Bottom and right are
		// checked last, so they win when the tooltip is larger than the screen.
		if(!aScaledRect.Contains(r) && aScaledRect.IsIntersect(r))
		{
			if(aScaledRect.pt00.x > r.pt00.x)
			{
				int aDelta = aScaledRect.pt00.x - r.pt00.x;
				r.pt00.x += aDelta;
				r.pt11.x += aDelta;
			}
			
			if(aScaledRect.pt00.y > r.pt00.y)
			{
				int aDelta = aScaledRect.pt00.y - r.pt00.y;
				r.pt00.y += aDelta;
				r.pt11.y += aDelta;
			}
			
			if(aScaledRect.pt11.y < r.pt11.y)
			{
				int aDelta = r.pt11.y - aScaledRect.pt11.y;
				r.pt11.y -= aDelta;
				r.pt00.y -= aDelta;
			}
			
			if(aScaledRect.pt11.x < r.pt11.x)
			{
				int aDelta = r.pt11.x - aScaledRect.pt11.x;
				r.pt11.x -= aDelta;
				r.pt00.x -= aDelta;
			}
		}
		
		mRect = r;
	}	
}
}
