/*
 * Marks a rectangular area that reports mouse activity and carries tooltip data. Each mouse
 * override first runs the AnchorWidget handling and then calls raiseHintAreaEvent. That method
 * passes the event, with its key, position and click count, to the owning form and then to an
 * optional listener. The tooltip text id is the area's only attribute of its own, named "tooltip";
 * other names and indices fall back to the base.
 */
using System;
using UnityEngine;

namespace Gui
{
	public class HintAreaWidget : AnchorWidget, IToolTipOwner
	{
		public const string TypeName = "hint_area";
		protected static readonly string[] mAttrNames = new string[] { "tooltip" };

		public HintAreaWidget()
		{
			// Reset runs here only for an exact HintAreaWidget, so constructors of derived types
			// skip this call.
			if (this.GetType() == typeof(HintAreaWidget))
			{
				Reset();
			}
		}

		protected HintAreaListener mListener = null;

		protected ToolTipData mToolTip = new ToolTipData();

		public ToolTipData ToolTip
		{
			get { return mToolTip; }
		}

		public HintAreaListener Listener
		{
			get { return mListener; }
			set { mListener = value; }
		}

		public bool IsMouseOver
		{
			// Hover is reported only while the widget is enabled, so a disabled area counts as not
			// hovered even with the pointer inside it.
			get { return Enabled && base.IsMouseOver; }
		}

		public override string GetTypeName() { return TypeName; }

		public override Widget Copy(Widget theWidget)
		{
			// Only base state is copied, so a clone gets neither the tooltip text nor the
			// listener.
			base.Copy(theWidget);
			return this;
		}

		public override void Reset()
		{
			base.Reset();
			// Reset clears the listener but leaves the tooltip data unchanged.
			mListener = null;
		}

		public override Widget Clone()
		{
			Widget aResult = new HintAreaWidget();
			aResult.Copy(this);
			return aResult;
		}

		public override void MouseEnter()
		{
			base.MouseEnter();
			raiseHintAreaEvent(HintAreaEvent.MouseEnter);
		}

		public override void MouseLeave()
		{
			base.MouseLeave();
			raiseHintAreaEvent(HintAreaEvent.MouseLeave);
		}

		public override void MouseButtonDown(KeyCode theKey, Geom2d.Vector thePos)
		{
			base.MouseButtonDown(theKey, thePos);
			raiseHintAreaEvent(HintAreaEvent.MouseDown, theKey, thePos);
		}

		public override void MouseButtonUp(KeyCode theKey, Geom2d.Vector thePos)
		{
			// The base call here is MouseButtonUp, matching the MouseUp event raised.
			base.MouseButtonUp(theKey, thePos);
			raiseHintAreaEvent(HintAreaEvent.MouseUp, theKey, thePos);
		}

		public override void MouseButtonClick(KeyCode theKey, Geom2d.Vector thePos, int theClickCount)
		{
			base.MouseButtonClick(theKey, thePos, theClickCount);
			raiseHintAreaEvent(HintAreaEvent.MouseClick, theKey, thePos, theClickCount);
		}

		public override int GetAttributeIndex(string theName)
		{
			for (int i = 0; i < mAttrNames.Length; ++i)
			{
				if (mAttrNames[i] == theName)
					return i;
			}
			return base.GetAttributeIndex(theName);
		}

		public override string GetAttributeName(int theIndex)
		{
			// Indices from zero up to the attribute count map to this class's own names, and any
			// other index is passed to the base.
			if (theIndex >= 0 && theIndex < (int)HintAreaWidgetAttributes.Count)
				return mAttrNames[theIndex];
			return base.GetAttributeName(theIndex);
		}

		public override int GetAttrubuteCount() { return (int)HintAreaWidgetAttributes.Count; }

		public override bool SetAttribute(int theIndex, string theValue)
		{
			switch ((HintAreaWidgetAttributes)theIndex)
			{
			case HintAreaWidgetAttributes.TooltipText:
				mToolTip.TextId = theValue;
				return true;
			}
			return base.SetAttribute(theIndex, theValue);
		}

		public override bool GetAttribute(int theIndex, ref string theValue)
		{
			switch ((HintAreaWidgetAttributes)theIndex)
			{
			case HintAreaWidgetAttributes.TooltipText:
				theValue = mToolTip.TextId;
				return true;
			}
			return base.GetAttribute(theIndex, ref theValue);
		}

		public override bool IsDefaultAttribute(int _index)
		{
			switch ((HintAreaWidgetAttributes)_index)
			{
			case HintAreaWidgetAttributes.TooltipText:
				// Only an empty text id counts as default, so a null TextId does not.
				return mToolTip.TextId == string.Empty;
			}
			return base.IsDefaultAttribute(_index);
		}

		public void raiseHintAreaEvent(HintAreaEvent hintAreaEvent, object eventParam0 = null, object eventParam1 = null, object eventParam2 = null)
		{
			// The form is notified before the listener, and either call is skipped when its target
			// is null. Unused parameter slots stay null, so MouseEnter carries three nulls while a
			// click carries key, position and click count.
			if (form != null)
				form.OnHintAreaEvent(this, hintAreaEvent, eventParam0, eventParam1, eventParam2);
			if (Listener != null)
				Listener.Invoke(this, hintAreaEvent, eventParam0, eventParam1, eventParam2);
		}
	}
}
