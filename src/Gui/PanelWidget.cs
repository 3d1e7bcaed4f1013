using System;
using UnityEngine;
using Geom2d;
using Gui.Interfaces;
using Rect = Geom2d.Rect;

namespace Gui
{
    /// <summary>
    /// Clipping container whose content is scrolled through Widget.mOrigin: children keep their
    /// positions in content space and the origin, between minus the overflow and zero, shifts them
    /// in the view. mBound is the content extent from (0,0); OnUpdateBound recomputes it on the
    /// next state update after InvalidateBound. Optional scroll bars (named by vert_scroll_bar and
    /// horz_scroll_bar in the layout, or set in code) follow the origin and move it. The wheel and
    /// touch drags scroll too. Scrolls, key presses and mouse entry go to panelListener.
    /// </summary>
    public class PanelWidget : AnchorWidget, ITouchScrollWidget
    {
        public new const string TypeName = "panel";

        public event PanelListener panelListener;

        protected Rect mBound = Rect.Empty;
        protected bool mInvalidBound = true;
        protected ScrollBarWidget mVertScrollBar;
        protected ScrollBarWidget mHorzScrollBar;
        private bool _syncingScrollBars;

        [Widget.Bind("vert_scroll_bar")]
        protected string mVertScrollBarName = string.Empty;
        [Widget.Bind("horz_scroll_bar")]
        protected string mHorzScrollBarName = string.Empty;
        /// <summary>
        /// Pixels scrolled by one unit of MouseWheel.
        /// </summary>
        [Widget.Bind("wheel_scroll_speed")]
        protected int mWheelScrollSpeed = 20;

        public PanelWidget()
        {
            if (GetType() == typeof(PanelWidget))
                Reset();
        }

        #region Properties

        public Rect Bound
        {
            get { return mBound; }
        }

        public ScrollBarWidget VertScrollBar
        {
            get
            {
                if (mVertScrollBar == null && !string.IsNullOrEmpty(mVertScrollBarName))
                    VertScrollBar = FindScrollBar(mVertScrollBarName);
                return mVertScrollBar;
            }
            set { SetScrollBar(ref mVertScrollBar, value); }
        }

        public ScrollBarWidget HorzScrollBar
        {
            get
            {
                if (mHorzScrollBar == null && !string.IsNullOrEmpty(mHorzScrollBarName))
                    HorzScrollBar = FindScrollBar(mHorzScrollBarName);
                return mHorzScrollBar;
            }
            set { SetScrollBar(ref mHorzScrollBar, value); }
        }

        #endregion

        #region Methods

        public void InvalidateBound()
        {
            mInvalidBound = true;
            Invalidate();
        }

        /// <summary>
        /// Computes mBound; the default takes the extent of the visible children.
        /// </summary>
        public virtual void OnUpdateBound()
        {
            int aRight = 0;
            int aBottom = 0;
            foreach (Widget aChild in mChilds)
            {
                if (aChild == null || !aChild.Visible)
                    continue;
                Rect aRect = aChild.Rect;
                aRight = Math.Max(aRight, aRect.pt11.x);
                aBottom = Math.Max(aBottom, aRect.pt11.y);
            }
            mBound = new Rect(0, 0, aRight, aBottom);
        }

        /// <summary>
        /// Moves the content by theOffset (negative values reveal later content), kept inside the
        /// bound.
        /// </summary>
        public void Scroll(Vector theOffset)
        {
            UpdateBound();
            SetOrigin(mOrigin + theOffset);
        }

        /// <summary>
        /// Scrolls the least needed to show theWidget, a child or deeper descendant; false when it
        /// is not inside this panel.
        /// </summary>
        public virtual bool EnsureVisible(Widget theWidget)
        {
            if (theWidget == null)
                return false;
            Rect aRect = theWidget.Rect;
            Widget aParent = theWidget.Parent;
            while (aParent != null && aParent != this)
            {
                aRect.Offset(aParent.Position + aParent.Origin);
                aParent = aParent.Parent;
            }
            if (aParent == null)
                return false;

            UpdateBound();
            Vector aOrigin = mOrigin;
            if (aRect.pt11.y + aOrigin.y > Height)
                aOrigin.y = Height - aRect.pt11.y;
            if (aRect.pt00.y + aOrigin.y < 0)
                aOrigin.y = -aRect.pt00.y;
            if (aRect.pt11.x + aOrigin.x > Width)
                aOrigin.x = Width - aRect.pt11.x;
            if (aRect.pt00.x + aOrigin.x < 0)
                aOrigin.x = -aRect.pt00.x;
            SetOrigin(aOrigin);
            return true;
        }

        protected void UpdateBound()
        {
            if (mInvalidBound)
            {
                mInvalidBound = false;
                OnUpdateBound();
            }
        }

        protected void SetOrigin(Vector theOrigin)
        {
            theOrigin = ClampOrigin(theOrigin);
            if (theOrigin == mOrigin)
                return;
            mOrigin = theOrigin;
            Invalidate();
            SyncScrollBars();
            RaisePanelEvent(PanelEvent.Scroll, mOrigin);
        }

        protected Vector ClampOrigin(Vector theOrigin)
        {
            theOrigin.x = Math.Min(0, Math.Max(theOrigin.x, Math.Min(0, Width - mBound.Width)));
            theOrigin.y = Math.Min(0, Math.Max(theOrigin.y, Math.Min(0, Height - mBound.Height)));
            return theOrigin;
        }

        protected void RaisePanelEvent(PanelEvent theEvent, object theParam)
        {
            if (panelListener != null)
                panelListener(this, theEvent, theParam);
        }

        protected ScrollBarWidget FindScrollBar(string theName)
        {
            Widget aRoot = form != null ? (Widget)form : Root;
            return aRoot.FindWidget<ScrollBarWidget>(w => w.Name == theName);
        }

        private void SetScrollBar(ref ScrollBarWidget theField, ScrollBarWidget theScrollBar)
        {
            if (theField == theScrollBar)
                return;
            if (theField != null)
                theField.Listener -= OnScrollBarEvent;
            theField = theScrollBar;
            if (theField != null)
            {
                theField.Listener += OnScrollBarEvent;
                SyncScrollBars();
            }
        }

        /// <summary>
        /// The scroll bars show the overflow of the bound as their range and minus the origin as
        /// their position.
        /// </summary>
        protected void SyncScrollBars()
        {
            _syncingScrollBars = true;
            try
            {
                if (mVertScrollBar != null)
                {
                    mVertScrollBar.SetRange(0, Math.Max(0, mBound.Height - Height));
                    mVertScrollBar.SetPos(-mOrigin.y);
                }
                if (mHorzScrollBar != null)
                {
                    mHorzScrollBar.SetRange(0, Math.Max(0, mBound.Width - Width));
                    mHorzScrollBar.SetPos(-mOrigin.x);
                }
            }
            finally
            {
                _syncingScrollBars = false;
            }
        }

        private void OnScrollBarEvent(ScrollBarWidget theScrollBar, ScrollBarEvent theEvent, object theParam)
        {
            if (theEvent != ScrollBarEvent.Change || _syncingScrollBars)
                return;
            Vector aOrigin = mOrigin;
            if (theScrollBar == mVertScrollBar)
                aOrigin.y = -theScrollBar.ScrollPos;
            else if (theScrollBar == mHorzScrollBar)
                aOrigin.x = -theScrollBar.ScrollPos;
            UpdateBound();
            SetOrigin(aOrigin);
        }

        #endregion

        #region IWidget implementation

        public override string GetTypeName() { return TypeName; }

        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);

            PanelWidget aPanel = theWidget as PanelWidget;
            if (aPanel != null)
            {
                mVertScrollBarName = aPanel.mVertScrollBarName;
                mHorzScrollBarName = aPanel.mHorzScrollBarName;
                mWheelScrollSpeed = aPanel.mWheelScrollSpeed;
            }
            InvalidateBound();
            return this;
        }

        public override void Reset()
        {
            base.Reset();

            mBound = Rect.Empty;
            mOrigin = Vector.Empty;
            mVertScrollBarName = string.Empty;
            mHorzScrollBarName = string.Empty;
            mWheelScrollSpeed = 20;
            VertScrollBar = null;
            HorzScrollBar = null;
            mInvalidBound = true;
        }

        public override Widget Clone()
        {
            return new PanelWidget().Copy(this);
        }

        #endregion

        #region IWidgetEventHandler implementation

        public override void OnAddedToForm()
        {
            base.OnAddedToForm();
            // Named scroll bars are looked up once the panel is in its form.
            if (VertScrollBar != null || HorzScrollBar != null)
                SyncScrollBars();
        }

        public override void OnChildAdded(Widget theWidget)
        {
            base.OnChildAdded(theWidget);
            InvalidateBound();
        }

        public override void OnChildRemoved(Widget theWidget)
        {
            base.OnChildRemoved(theWidget);
            InvalidateBound();
        }

        /// <summary>
        /// After the rect is settled: the bound when it is invalid, then the origin is kept inside
        /// it and the scroll bars follow. A bound pass that resizes the panel (a sizer) places it
        /// again.
        /// </summary>
        public override void OnUpdateState()
        {
            base.OnUpdateState();

            Rect aRect = mRect;
            UpdateBound();
            if (mRect != aRect)
                base.OnUpdateState();
            Vector aOrigin = ClampOrigin(mOrigin);
            if (aOrigin != mOrigin)
            {
                mOrigin = aOrigin;
                RaisePanelEvent(PanelEvent.Scroll, mOrigin);
            }
            if (VertScrollBar != null || HorzScrollBar != null)
                SyncScrollBars();
        }

        public override void MouseEnter()
        {
            base.MouseEnter();
            RaisePanelEvent(PanelEvent.MouseEnter, null);
        }

        public override void MouseWheel(float theValue)
        {
            base.MouseWheel(theValue);
            if (theValue == 0)
                return;
            // A positive wheel value scrolls back toward the start.
            int aStep = (int)Math.Round(theValue * mWheelScrollSpeed);
            if (aStep == 0)
                aStep = theValue > 0 ? 1 : -1;
            if (mBound.Height > Height || mBound.Width <= Width)
                Scroll(new Vector(0, aStep));
            else
                Scroll(new Vector(aStep, 0));
        }

        /// <summary>
        /// With a listener the key goes to it; without one it bubbles to the parent.
        /// </summary>
        public override void KeyPress(KeyCode key)
        {
            if (panelListener != null)
                RaisePanelEvent(PanelEvent.KeyPressed, (int)key);
            else
                base.KeyPress(key);
        }

        void ITouchScrollWidget.OnTouchScroll(Vector thePosDelta)
        {
            Scroll(thePosDelta);
        }

        #endregion
    }
}
