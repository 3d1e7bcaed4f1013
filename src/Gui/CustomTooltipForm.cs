using Geom2d;

namespace Gui
{
    /// <summary>
    /// Tool form of a CustomTooltip: setContent fills a vertical sizer with the owner's widgets
    /// and sizes the form to it, inside the border of the optional "frame" widget of its layout.
    /// Origin is the top-left corner of the form on the screen.
    /// </summary>
    public class CustomTooltipForm : Form
    {
        public new const string TypeName = "CustomTooltipForm";

        protected SizerWidget mSizer;

        [Widget.BindWidget("frame")]
        protected FrameWidget mFrame;

        public CustomTooltipForm()
        {
            if (GetType() == typeof(CustomTooltipForm))
                Reset();
        }

        public override Vector Origin
        {
            get { return Position; }
            set { Position = value; }
        }

        /// <summary>
        /// Replaces the content by what theFill adds to a new vertical sizer.
        /// </summary>
        public void setContent(SizerWidget._rowItemsFunc theFill)
        {
            if (mSizer != null)
            {
                mSizer.DetachSelf();
                mSizer = null;
            }

            mSizer = new SizerWidget(SizerWidget.Type.Vertical, this);
            if (theFill != null)
                theFill(mSizer);

            RectIndent aBorder = mFrame != null ? mFrame.Border : RectIndent.Empty;
            mSizer.Position = new Vector(aBorder.Left, aBorder.Top);
            AddChild(mSizer);
            mSizer.UpdateSize();

            Size = new Size(mSizer.Width + aBorder.Left + aBorder.Right, mSizer.Height + aBorder.Top + aBorder.Bottom);
            if (mFrame != null)
                mFrame.Size = Size;
        }

        public override string GetTypeName() { return TypeName; }

        public override Widget Clone() { return new CustomTooltipForm().Copy(this); }

        public override void Reset()
        {
            base.Reset();
            mSizer = null;
            // A tooltip never takes the mouse or the focus from the widget it describes.
            mMouseVisible = false;
            mWantFocus = false;
        }
    }
}
