/*
 * Lays out widgets in a row or a column. Each child added to a SizerWidget is wrapped in a
 * SizerItem, which is kept both in _items and in the widget tree. When the sizer's bounds are
 * invalidated, OnUpdateBound calls PlaceChilds. PlaceChilds puts items end to end along the main
 * axis, sizes the sizer to their sum capped by the optional maxima, and stretches every non-spacer
 * item across the cross axis. A SizerItem either follows its inner widget's size (flexible) or
 * keeps its own size and aligns the inner widget inside it. addAlignedRow nests three sizers into
 * a parent widget and fills the innermost one through a callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Geom2d;

namespace Gui
{
    /// <summary>
    /// Holder that gives a sizer one slot; a null inner widget makes it a spacer, whose size is set
    /// only through SetWidth and SetHeight.
    /// </summary>
    public class SizerItem : Widget
    {
        protected Widget _internalWidget;

        protected Graphics.HorzAlign _horzAlign;
        protected Graphics.VertAlign _vertAlign;

        /// <summary>
        /// Flexible by default: the item copies its size from the inner widget and pushes width and
        /// height changes back to it. When false, the item keeps its own size and _alignInternal
        /// positions the inner widget inside it.
        /// </summary>
        protected bool _isFlex = true;

        public SizerItem(Widget widget)
        {
            // Reset runs here only when the object is exactly a SizerItem, not a subclass.
            if (GetType() == typeof(SizerItem))
                Reset();

            _internalWidget = widget;
            // The holder itself takes neither focus nor mouse input; the inner widget keeps its
            // own settings.
            WantFocus = false;
            MouseVisible = false;

            if (_internalWidget != null)
            {
                AddChild(widget);
                // Takes the inner widget's current size at once, since _isFlex is still true at
                // this point.
                updateSize();
            }
        }

        /// <summary>
        /// Follows the chain of nested SizerItems down to the first inner widget that is not one
        /// and sets MouseVisible only on that widget; the items along the way stay as they are. A
        /// spacer does nothing.
        /// </summary>
        public virtual void setMouseVisibleRecursive(bool flag)
        {   //recursive
            if (_internalWidget != null)
            {
                SizerItem si = _internalWidget as SizerItem;
                if (si != null)
                {
                    si.setMouseVisibleRecursive(flag);
                }
                else
                {
                    _internalWidget.MouseVisible = flag;
                }
            }
        }

        /// <summary>
        /// Unlike the mouse version, sets Clip on every SizerItem in the chain but not on the final
        /// inner widget.
        /// </summary>
        public virtual void setClipRecursive(bool flag)
        {   //recursive
            Clip = flag;
            SizerItem si = _internalWidget as SizerItem;
            if (si != null)
            {
                si.setClipRecursive(flag);
            }
        }

        public bool isSpacer()
        {
            return _internalWidget == null;
        }

        public void updateSize()
        {
            if (_internalWidget == null)
                return;

            if (_isFlex)
            {
                Size = _internalWidget.Size;
            }
        }

        /// <summary>
        /// The size the sizer lays out with: the item's own size for spacers and fixed items, the
        /// inner widget's size for flexible ones.
        /// </summary>
        public Size getInternalSize()
        {
            if (_internalWidget == null || _isFlex == false)
                return Size;

            return _internalWidget.Size;
        }

        /// <summary>
        /// Only fixed items with an inner widget are aligned; flexible ones fill the item. Left and
        /// top leave the offset at zero. Example: item Width 100 and inner Width 40 give X = 30 for
        /// center and X = 60 for right. The offset goes negative when the inner widget is larger
        /// than the item.
        /// </summary>
        protected void _alignInternal()
        {
            if (_isFlex == true ||
                _internalWidget == null)
                return;

            Vector v = new Vector();

            switch (_horzAlign)
            {
                case Graphics.HorzAlign.left:
                    break;
                case Graphics.HorzAlign.center:
                    v.X = (Width - _internalWidget.Width) / 2;
                    break;
                case Graphics.HorzAlign.right:
                    v.X = Width - _internalWidget.Width;
                    break;
            }

            switch (_vertAlign)
            {
                case Graphics.VertAlign.top:
                    break;
                case Graphics.VertAlign.center:
                    v.Y = (Height - _internalWidget.Height) / 2;
                    break;
                case Graphics.VertAlign.bottom:
                    v.Y = Height - _internalWidget.Height;
                    break;
            }

            _internalWidget.Position = v;

        }

        /// <summary>
        /// Setters return this so calls can be chained, as AddSpacer does.
        /// </summary>
        public SizerItem SetHorzAlign(Graphics.HorzAlign align)
        {
            _horzAlign = align;
            _alignInternal();
            return this;
        }

        public SizerItem SetVertAlign(Graphics.VertAlign align)
        {
            _vertAlign = align;
            _alignInternal();
            return this;
        }

        /// <summary>
        /// A flexible item stretches its inner widget to the new width; a fixed one keeps the inner
        /// width and is realigned instead.
        /// </summary>
        public SizerItem SetWidth(int width)
        {
            Width = width;
            if (_internalWidget == null)
                return this;

            if (_isFlex)
            {
                _internalWidget.Width = Width;
            }

            _alignInternal();
            return this;
        }

        public SizerItem SetHeight(int height)
        {
            Height = height;
            if (_internalWidget == null)
                return this;

            if (_isFlex)
            {
                _internalWidget.Height = Height;
            }

            _alignInternal();
            return this;
        }

        /// <summary>
        /// Neither resizes nor realigns; the new mode takes effect on later SetWidth, SetHeight or
        /// layout passes.
        /// </summary>
        public SizerItem SetFlexible(bool bFlex)
        {
            _isFlex = bFlex;
            return this;
        }
    }

    public class SizerWidget : PanelWidget
    {
        new public const string TypeName = "sizer";

        /// <summary>
        /// Only Horizontal lays items along X; AddSpacer also tests just this value.
        /// </summary>
        protected Type _sizerType;

        /// <summary>
        /// Holds the same items as the SizerItem children. PlaceChilds walks this list, so the
        /// order of adds is the order on screen.
        /// </summary>
        protected List<SizerItem> _items = new List<SizerItem>();

        /// <summary>
        /// A negative value means no cap. PlaceChilds clamps the size whenever the value is zero or
        /// more.
        /// </summary>
        protected int _maxWidth = -1;
        protected int _maxHeight = -1;

        public SizerWidget(Type sizerType, Form form) : this(sizerType)
        {
            _form = form;
        }

        private Form _form;

        public SizerWidget(Type sizerType)
            : base()
        {
            // Reset, which empties Size, runs here only for an exact SizerWidget.
            if (GetType() == typeof(SizerWidget))
            {
                Reset();
            }

            _sizerType = sizerType;
            WantFocus = false;
            MouseVisible = false;
        }

        public override void Reset()
        {
            base.Reset();
            this.Size = Size.Empty;
        }

        /// <summary>
        /// Clears _items along with the children so PlaceChilds does not lay out removed items. It
        /// hides the base method rather than overriding it, so only calls made through a
        /// SizerWidget reference reach it.
        /// </summary>
        public new void RemoveAllChilds()
        {
            base.RemoveAllChilds();
            _items.Clear();
            this.InvalidateBound();
            this.UpdateState();
        }

        public SizerItem AddChild(Widget theWidget)
        {
            return AddChild(theWidget, true);
        }

        /// <summary>
        /// Wraps the widget in a new flexible SizerItem and appends it. With bInvalidate false the
        /// layout is not refreshed, so the caller must invalidate afterwards, as AddSpacer does.
        /// </summary>
        public SizerItem AddChild(Widget theWidget, bool bInvalidate)
        {
            SizerItem si = new SizerItem(theWidget);
            _items.Add(si);
            base.AddChild<SizerItem>(si);
            if (bInvalidate)
            {
                this.InvalidateBound();
                this.UpdateState();
                SetActualSize();
            }
            return si;
        }

        /// <summary>
        /// Spacer length runs along the main axis and its cross size is zero. PlaceChilds never
        /// stretches spacers, so a spacer only adds a gap. Example: AddSpacer(8) on a horizontal
        /// sizer makes an 8 x 0 item.
        /// </summary>
        public SizerItem AddSpacer(int space)
        {
            SizerItem si = AddChild(null, false);
            if (_sizerType == Type.Horizontal)
            {
                si.SetWidth(space).SetHeight(0);
            }
            else
            {
                si.SetHeight(space).SetWidth(0);
            }
            this.InvalidateBound();
            this.UpdateState();
            return si;
        }

        /// <summary>
        /// AddText with flexible size.
        /// </summary>
        /// <param name="textId"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public RichTextWidget AddText(string textId, params object[] list)
        {
            return AddText(false, textId, list);
        }
        public RichTextWidget AddText(string text)
        {
            return AddText(false, text);
        }

        /// <summary>
        /// Text width is the room left under the max width, otherwise the sizer's current width.
        /// Example: max 300 and Width 120 give 180; no max (-1), or a max not above Width, gives
        /// Width.
        /// </summary>
        public RichTextWidget AddText(bool actualSize, string text)
        {
            int maxWidth = getMaxWidth();
            if (maxWidth > 0)
            {
                maxWidth = maxWidth - Width;
            }
            if (maxWidth <= 0)
            {
                maxWidth = Width;
            }

            return AddText(maxWidth, actualSize, text);
        }

        public RichTextWidget AddText(bool actualSize, string textId, params object[] list)
        {
            int maxWidth = getMaxWidth();
            if (maxWidth > 0)
            {
                maxWidth = maxWidth - Width;
            }
            if (maxWidth <= 0)
            {
                maxWidth = Width;
            }

            return AddText(maxWidth, actualSize, textId, list);
        }

        /// <summary>
        /// Builds a rich text widget of the given width with an empty font id and text id. With
        /// actualSize the widget shrinks to its measured size; otherwise it keeps maxWidth as its
        /// width and takes only the measured height.
        /// </summary>
        public RichTextWidget AddText(int maxWidth, bool actualSize,
            string text)
        {
            RichTextWidget rtw = new RichTextWidget();
            rtw.Width = maxWidth;
            rtw.FontId = String.Empty;
            rtw.TextId = String.Empty;
            rtw.Text = text;

            if (actualSize)
            {
                rtw.Size = rtw.GetActualSize();
            }
            else
            {
                rtw.Height = rtw.GetActualSize().height;
            }

            AddChild(rtw);

            return rtw;
        }

        /// <summary>
        /// Same as the plain-text version, but formats the text id with the given arguments instead
        /// of setting literal text.
        /// </summary>
        public RichTextWidget AddText(int maxWidth, bool actualSize,
            string textId, params object[] list)
        {
            RichTextWidget rtw = new RichTextWidget();
            rtw.Width = maxWidth;
            rtw.FontId = String.Empty;
            rtw.TextId = textId;
            rtw.Format(list);

            if (actualSize)
            {
                rtw.Size = rtw.GetActualSize();
            }
            else
            {
                rtw.Height = rtw.GetActualSize().height;
            }

            AddChild(rtw);

            return rtw;
        }

        /// <summary>
        /// Invalidates bounds so the next layout pass applies the cap.
        /// </summary>
        public SizerWidget SetMaxWidth(int width)
        {
            _maxWidth = width;
            this.InvalidateBound();
            this.UpdateState();
            return this;
        }

        public int getMaxWidth()
        {
            return _maxWidth;
        }

        public SizerWidget SetMaxHeight(int height)
        {
            _maxHeight = height;
            this.InvalidateBound();
            this.UpdateState();
            return this;
        }

        public int getMaxHeight()
        {
            return _maxHeight;
        }

        /// <summary>
        /// Forces a state update after invalidating, then sets the actual size. addAlignedRow calls
        /// this on the innermost sizer first, so each outer sizer lays out final inner sizes.
        /// </summary>
        public void UpdateSize()
        {
            this.InvalidateBound();
            this.UpdateState(Gui.Widget.UpdateOptions.Force);
            SetActualSize();
        }

        public override void OnUpdateBound()
        {
            PlaceChilds();
        }

        /// <summary>
        /// Pass one resets Size and walks the items in order: each takes its position at the
        /// running offset cp, then its size grows the main-axis sum and the cross-axis maximum.
        /// Example, horizontal with items 30x10 and 50x20: positions X 0 and 30, total 80x20. The
        /// total is then clamped by any non-negative maxima and becomes the sizer's size.
        /// </summary>
        protected void PlaceChilds()
        {
            this.Size = Geom2d.Size.Empty;
            Geom2d.Size cs = new Geom2d.Size();
            Geom2d.Vector cp = new Geom2d.Vector();
            foreach (SizerItem si in _items)
            {
                si.updateSize();
                si.Position = cp;
                Geom2d.Size msi = si.getInternalSize();
                if (_sizerType == Type.Horizontal)
                {
                    cs.Width += msi.Width;
                    cs.Height = Math.Max(cs.Height, msi.Height);
                    cp.X = cs.Width;
                }
                else
                {
                    cs.Width = Math.Max(cs.Width, msi.Width);
                    cs.Height += msi.Height;
                    cp.Y = cs.Height;
                }
            }

            cs.Width = _maxWidth < 0 ? cs.Width : Math.Min(cs.Width, _maxWidth);
            cs.Height = _maxHeight < 0 ? cs.Height : Math.Min(cs.Height, _maxHeight);
            this.Size = new Size(cs.Width, cs.Height);

            // Pass two stretches every non-spacer to the sizer's cross size, so a column's items
            // all get its width and a row's items its height. Flexible items pass that size on to
            // their inner widgets.
            foreach (SizerItem si in _items)
            {
                if (si.isSpacer())
                    continue;

                if (_sizerType == Type.Horizontal)
                {
                    si.SetHeight(cs.Height);
                }
                else
                {
                    si.SetWidth(cs.Width);
                }
                si.UpdateState();
            }
        }

        /// <summary>
        /// Acts on the items only; the sizer's own MouseVisible is left unchanged.
        /// </summary>
        public void setMouseVisibleRecursive(bool flag)
        {
            foreach (SizerItem si in _items)
            {
                si.setMouseVisibleRecursive(flag);
            }
        }

        /// <summary>
        /// Sets Clip on the sizer and down every item chain.
        /// </summary>
        public void setClipRecursive(bool flag)
        {
            Clip = flag;

            foreach (SizerItem si in _items)
            {
                si.setClipRecursive(flag);
            }
        }

        /// <summary>
        /// TopLeft and BottomRight stack their items like Vertical.
        /// </summary>
        public enum Type { Horizontal, Vertical, TopLeft, BottomRight }

        public delegate void _rowItemsFunc(SizerWidget sizer);

        static public SizerWidget addAlignedRow(Widget parentWidget, _rowItemsFunc _rowFunc)
        {
            return addAlignedRow(parentWidget, widget => true, _rowFunc);
        }
        /// <summary>
        /// Clears the parent's children that match removeChilds (every child in the one-callback
        /// overload). It then builds an outer vertical sizer holding one fixed item sized to the
        /// parent. That item holds a vertical sizer capped at the parent's size, which in turn
        /// holds a horizontal row that the callback fills.
        /// </summary>
        static public SizerWidget addAlignedRow(Widget parentWidget, System.Predicate<Widget> removeChilds, _rowItemsFunc _rowFunc)
        {
            parentWidget.RemoveChilds(removeChilds, true);

            var _rowSizer = new SizerWidget(Type.Vertical);
            var _rowAlignedSizer = new SizerWidget(Type.Vertical);

            _rowAlignedSizer.SetMaxWidth(parentWidget.Width);
            _rowAlignedSizer.SetMaxHeight(parentWidget.Height);

            var _rowSizerItem = _rowSizer.AddChild(_rowAlignedSizer);
            // Fixed, so the slot keeps the parent's dimensions whatever the content measures.
            _rowSizerItem.SetFlexible(false);
            _rowSizerItem.SetWidth(_rowAlignedSizer.getMaxWidth());
            _rowSizerItem.SetHeight(_rowAlignedSizer.getMaxHeight());

            _addRowItems(_rowAlignedSizer, _rowFunc);

            // Sizes are refreshed innermost first; _addRowItems has already updated the row.
            _rowAlignedSizer.UpdateSize();
            _rowSizer.UpdateSize();

            parentWidget.AddChild<SizerWidget>(_rowSizer);

            return _rowSizer;
        }

        /// <summary>
        /// Caps the row at the column's max width and lets the callback add items. It then sets the
        /// row's slot height to the row's height at that point, which a flexible slot also pushes
        /// back onto the row.
        /// </summary>
        static private void _addRowItems(SizerWidget sizer, _rowItemsFunc _func)
        {
            var _itemsSizer = new SizerWidget(Type.Horizontal);

            _itemsSizer.SetMaxWidth(sizer.getMaxWidth());

            var _itemSizerItem = sizer.AddChild(_itemsSizer);

            _func(_itemsSizer);

            _itemSizerItem.SetHeight(_itemsSizer.Height);

            _itemsSizer.UpdateSize();
        }
    }
}
