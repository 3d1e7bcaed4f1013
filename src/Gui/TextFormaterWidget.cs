using System;
using System.Collections.Generic;
using Geom2d;

namespace Gui
{
    /// <summary>
    /// Lays out a line of content on a button, such as a price text and its currency icon: the
    /// visible children are put side by side in their order, each text child shrunk to the width
    /// its text needs (never wider than its layout width), and the row is centred in this widget.
    /// Children keep their vertical place. revertDefaults gives the children their layout rects
    /// back and lays the row out again, for after their texts changed.
    /// </summary>
    public class TextFormaterWidget : AnchorWidget
    {
        public new const string TypeName = "TextFormater";

        protected Dictionary<Widget, Rect> mDefaults = new Dictionary<Widget, Rect>();

        public TextFormaterWidget()
        {
            if (GetType() == typeof(TextFormaterWidget))
                Reset();
        }

        /// <summary>
        /// Restores the children's layout rects and lays the row out on the next update.
        /// </summary>
        public void revertDefaults()
        {
            foreach (KeyValuePair<Widget, Rect> aPair in mDefaults)
                aPair.Key.Rect = aPair.Value;
            Invalidate();
        }

        protected void Format()
        {
            int aWidth = 0;
            foreach (Widget aChild in mChilds)
            {
                if (aChild == null || !aChild.Visible)
                    continue;
                if (!mDefaults.ContainsKey(aChild))
                    mDefaults.Add(aChild, aChild.Rect);
                Rect aDefault = mDefaults[aChild];
                RichTextWidget aText = aChild as RichTextWidget;
                if (aText != null)
                    aText.Width = Math.Min(aDefault.Width, aText.GetActualSize(aDefault.Width).Width);
                aWidth += aChild.Width;
            }

            int aX = (Width - aWidth) / 2;
            foreach (Widget aChild in mChilds)
            {
                if (aChild == null || !aChild.Visible)
                    continue;
                aChild.X = aX;
                aX += aChild.Width;
            }
        }

        public override string GetTypeName() { return TypeName; }

        public override Widget Clone()
        {
            return new TextFormaterWidget().Copy(this);
        }

        public override void Reset()
        {
            base.Reset();
            mDefaults.Clear();
        }

        public override void OnChildRemoved(Widget theWidget)
        {
            base.OnChildRemoved(theWidget);
            mDefaults.Remove(theWidget);
        }

        public override void OnUpdateState()
        {
            base.OnUpdateState();
            Format();
        }
    }
}
