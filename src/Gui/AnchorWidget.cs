/*
 * Sizes and places a widget inside its parent using anchor, margin, offset and auto-size settings.
 * Each state update resizes the rect to the parent minus margins before placing it. Resizing comes
 * first because centre, bottom and right placement read the rect's current height and width. Both
 * steps do nothing while the widget has no parent. An axis whose anchor or auto-size is None keeps
 * whatever value the rect already holds.
 */
using UnityEngine;

namespace Gui
{
    public class AnchorWidget : Widget
    {
        public new const string TypeName = "anchor";

        public override string GetTypeName() { return TypeName; }

        /// <summary>
        /// These setters invalidate only when the new value differs, so assigning the current value
        /// triggers no relayout.
        /// </summary>
        public WidgetHorzAnchor HorzAnchor { get { return _horzAnchor; } set { if (_horzAnchor != value) { _horzAnchor = value; this.Invalidate(); } } }
        public WidgetVertAnchor VertAnchor { get { return _vertAnchor; } set { if (_vertAnchor != value) { _vertAnchor = value; this.Invalidate(); } } }
        public Geom2d.Vector AnchorOffset { get { return _anchorOffset; } set { if (_anchorOffset != value) { _anchorOffset = value; this.Invalidate(); } } }
        public Geom2d.RectIndent AnchorMargin { get { return _anchorMargin; } set { if (_anchorMargin != value) { _anchorMargin = value; this.Invalidate(); } } }
        public WidgetAutoSize AutoSize { get { return _autoSize; } set { if (_autoSize != value) { _autoSize = value; this.Invalidate(); } } }

        /// <summary>
        /// Reset runs here only when this is the exact type. A subclass constructor does the same
        /// check, and its Reset chains down to this one, so the whole chain runs once.
        /// </summary>
        public AnchorWidget() 
        {
            if (this.GetType() == typeof(AnchorWidget))
                Reset(); 
        }

        /// <summary>
        /// The base state is copied first. The anchor fields are taken only when the source is also
        /// an AnchorWidget; any other widget contributes just its base state.
        /// </summary>
        public override Widget Copy(Widget source)
        {
            base.Copy(source);

            AnchorWidget anchor = source as AnchorWidget;
            if (anchor != null)
            {
                _horzAnchor = anchor.HorzAnchor;
                _vertAnchor = anchor.VertAnchor;
                _anchorOffset = anchor.AnchorOffset;
                _anchorMargin = anchor.AnchorMargin;
                _autoSize = anchor.AutoSize;
            }
            return this;
        }

        public override Widget Clone()
        {
            return new AnchorWidget().Copy(this);
        }

        public override void Reset()
        {
            _horzAnchor = WidgetHorzAnchor.None;
            _vertAnchor = WidgetVertAnchor.None;
            _anchorOffset = Geom2d.Vector.Empty;
            _anchorMargin = Geom2d.RectIndent.Empty;
            _autoSize = WidgetAutoSize.None;

            base.Reset();
        }

        [Widget.Bind("auto_size")]
        protected WidgetAutoSize _autoSize;
        [Widget.Bind("horz_anchor")]
        protected WidgetHorzAnchor _horzAnchor = WidgetHorzAnchor.None;
        [Widget.Bind("vert_anchor")]
        protected WidgetVertAnchor _vertAnchor = WidgetVertAnchor.None;
        [Widget.Bind("anchor_offset")]
        protected Geom2d.Vector _anchorOffset = Geom2d.Vector.Empty;
        [Widget.Bind("anchor_margin")]
        protected Geom2d.RectIndent _anchorMargin = Geom2d.RectIndent.Empty;

        // IWidgetEventHandler implementation

        public override void OnUpdateState() { UpdateAnchorState(); base.OnUpdateState(); }

        public virtual void UpdateAnchorState()
        {
            this.Resize();
            this.Place();
        }

        /// <summary>
        /// This sets the mode and resizes at once. It writes the field directly, so unlike the
        /// AutoSize property it does not call Invalidate.
        /// </summary>
        public void Resize(WidgetAutoSize autoSize) { _autoSize = autoSize; Resize(); }
        /// <summary>
        /// Example: parent height 100 with top margin 10 and bottom margin 30 gives height 60 under
        /// Height or Fill. Width mode touches only the width, and None leaves the size alone.
        /// </summary>
        public void Resize()
        {
            if (this.Parent == null)
                return;

            switch (_autoSize)
            {
                case WidgetAutoSize.Height:
                    mRect.Height = this.Parent.Height - _anchorMargin.Top - _anchorMargin.Bottom;
                    break;
                case WidgetAutoSize.Width:
                    mRect.Width = this.Parent.Width - _anchorMargin.Left - _anchorMargin.Right;
                    break;
                case WidgetAutoSize.Fill:
                    mRect.Height = this.Parent.Height - _anchorMargin.Top - _anchorMargin.Bottom;
                    mRect.Width = this.Parent.Width - _anchorMargin.Left - _anchorMargin.Right;
                    break;
            }
        }

        /// <summary>
        /// As with Resize(autoSize), the fields are written directly, so no Invalidate is called
        /// before placing.
        /// </summary>
        public void Place(WidgetHorzAnchor horzAnchor, WidgetVertAnchor vertAnchor)
        {
            _horzAnchor = horzAnchor;
            _vertAnchor = vertAnchor;

            Place();
        }

        public void Place()
        {
            if (this.Parent == null)
                return;

            // Example with parent height 100, rect height 20, margins top 10 and bottom 30, and
            // offset y 5: Top gives 10+5 = 15. Center gives (100-20-10-30)/2+10+5 = 35. Bottom
            // gives 100-20-30+5 = 55. The offset is added in every case.
            switch (_vertAnchor)
            {
                case WidgetVertAnchor.Top:
                    mRect.Y = 0;
                    mRect.Y += _anchorMargin.Top;
                    mRect.Y += _anchorOffset.y;
                    break;
                case WidgetVertAnchor.Center:
                    mRect.Y = (this.Parent.Height - mRect.Height - _anchorMargin.Top - _anchorMargin.Bottom) / 2 + _anchorMargin.Top + _anchorOffset.y;
                    break;
                case WidgetVertAnchor.Bottom:
                    mRect.Y = this.Parent.Height - mRect.Height;
                    mRect.Y -= _anchorMargin.Bottom;
                    mRect.Y += _anchorOffset.y;
                    break;
            }

            // The horizontal axis uses the same three formulas, with the left and right margins
            // and the offset's x.
            switch (_horzAnchor)
            {
                case WidgetHorzAnchor.Left:
                    mRect.X = 0;
                    mRect.X += _anchorMargin.Left;
                    mRect.X += _anchorOffset.x;
                    break;
                case WidgetHorzAnchor.Center:
                    mRect.X = (this.Parent.Width - mRect.Width - _anchorMargin.Left - _anchorMargin.Right) / 2 + _anchorMargin.Left + _anchorOffset.x;
                    break;
                case WidgetHorzAnchor.Right:
                    mRect.X = this.Parent.Width - mRect.Width;
                    mRect.X -= _anchorMargin.Right;
                    mRect.X += _anchorOffset.x;
                    break;
            }
        }
    }
}
