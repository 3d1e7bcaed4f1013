/*
 * Draws a solid color over the widget's clipped world rectangle and exposes that color as an
 * attribute named "color", stored as a string. The color defaults to white: Reset restores it and
 * IsDefaultAttribute compares against it. Copy and Clone carry the color to duplicates. Attribute
 * lookups fall back to AnchorWidget for any name or index this class does not handle.
 */
using UnityEngine;
using System;

namespace Gui
{
	public class FillWidget : AnchorWidget
	{
		public FillWidget()
		{
			// Reset runs here only for an exact FillWidget, so constructors of derived types skip
			// this call.
			if (this.GetType() == typeof(FillWidget))
			{
				this.Reset();
			}
		}

		public const string TypeName = "fill";

		protected static readonly string[] mAttrNames = new string[] { "color" };
		protected Color mColor = Color.white;

		public Color Color
		{
			get { return mColor; }
			set { mColor = value; }
		}

		public override string GetTypeName() { return TypeName; }

		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);
			FillWidget aWidget = theWidget as FillWidget;
			if (aWidget != null)
			{
				mColor = aWidget.Color;
			}
			return this;
		}

		public override void Reset()
		{
			base.Reset();
			mColor = Color.white;
		}

		public override Widget Clone()
		{
			Widget aResult = new FillWidget();
			aResult.Copy(this);
			return aResult;
		}

		public override void OnUpdateSequence()
		{
			// The fill is pushed before the base update, so it is queued on mSequence ahead of
			// anything the base call adds.
			Graphics.Sequencer.PushFill(mSequence, WorldClippingRect, mColor);
			base.OnUpdateSequence();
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
			if (theIndex >= 0 && theIndex < (int)FillWidgetAttributes.Count)
				return mAttrNames[theIndex];
			return base.GetAttributeName(theIndex);
		}

		public override int GetAttrubuteCount() { return (int)FillWidgetAttributes.Count; }

		public bool SetAttribute(FillWidgetAttributes attribute, string value) { return SetAttribute((int)attribute, value); }

		public override bool SetAttribute(int theIndex, string theValue)
		{
			switch ((FillWidgetAttributes)theIndex)
			{
			case FillWidgetAttributes.Color:
				// Common.Convert.ToColor parses the string, and GetAttribute writes the value back
				// with the matching Common.Convert.ToString.
				mColor = Common.Convert.ToColor(theValue);
				return true;
			}
			return base.SetAttribute(theIndex, theValue);
		}

		public override bool GetAttribute(int theIndex, ref string theValue)
		{
			switch ((FillWidgetAttributes)theIndex)
			{
			case FillWidgetAttributes.Color:
				theValue = Common.Convert.ToString(mColor);
				return true;
			}
			return base.GetAttribute(theIndex, ref theValue);
		}

		public override bool IsDefaultAttribute(int _index)
		{
			switch ((FillWidgetAttributes)_index)
			{
			case FillWidgetAttributes.Color:
				// White is the default because it is the value Reset assigns.
				return mColor == Color.white;
			}
			return base.IsDefaultAttribute(_index);
		}
	}
}
