/*
 * Clickable text widget that draws an optional per-state image beneath its text and turns mouse
 * input into button events. Its state is recomputed from enabled status, mouse-over, mouse-down, a
 * forced press flag and a blink highlight. Entering or leaving Pressed moves the text indent, and
 * the children unless ignoreChilds is set, by the press offset. Each event goes first to the
 * owning form and then to the Listener delegate. DownTick is raised on every update while pressed.
 */
using System;
using Geom2d;

namespace Gui
{
    /// <summary>
    /// Основной класс кнопки. Текст размещается посередине кнопки.
    /// </summary>
    public class ButtonWidget : RichTextWidget, IToolTipOwner, IBlinker
    {
        public new const string TypeName = "button";

        #region properties

        /// <summary>
        /// If set, this is called after the form's handler for every event raised through
        /// raiseButtonEvent.
        /// </summary>
        public ButtonListener Listener { get; set; }

        /// <summary>
        /// The image is copied into the existing mImage, so references obtained from Image stay
        /// valid after the id changes.
        /// </summary>
        [Bind("image")]
        public String ImageId 
        {
            get { return mImageId; }
            set 
            {
                mImageId = value;
                mImage.Copy(ResourceManager.Singleton.GetImage(mImageId));
                Invalidate();
            }
        }

        [Bind("image_cols")]
        public uint ImageCols
        {
            get { return mImage != null ? mImage.Cols : 0; }
            set 
            {
                if (mImage != null)
                {
                    mImage.Cols = value;
                    Invalidate();
                }
            }
        }

        [Bind("image_rows")]
        public uint ImageRows
        {
            get { return mImage != null ? mImage.Rows : 0; }
            set
            {
                if (mImage != null)
                {
                    mImage.Rows = value;
                    Invalidate();
                }
            }
        }

        public Graphics.Image Image
        {
            get { return mImage; }
            set
            {
                mImage.Copy(value);
                Invalidate();
            }
        }
        
        /// <summary>
        /// While set, the button shows as Pressed regardless of the mouse, unless it is disabled.
        /// </summary>
        public bool Pressed
        {
            get { return mPressed; }
            set
            {
                if (mPressed != value)
                {
                    mPressed = value;
                    Invalidate();
                }
            }
        }

        public ButtonState state { get { return GetState(); } }

        /// <summary>
        /// Reset makes this (1,1). A change re-invalidates only the text.
        /// </summary>
        [Bind("press_offset")]
        public Geom2d.Vector PressOffset
        {
            get { return mPressOffset; }
            set 
            {
                if (mPressOffset != value)
                {
                    mPressOffset = value;
                    InvalidateText();
                }                
            }
        }

        /// <summary>
        /// This reads and writes the TextId of the tooltip data, which is created with the field,
        /// so the null branches only apply if it is cleared.
        /// </summary>
        [Bind("tooltip")]
        public String TooltipText
        {
            get { return mToolTip != null ? mToolTip.TextId : String.Empty; }
            set { if (mToolTip != null) mToolTip.TextId = value; }
        }

        public ToolTipData ToolTip { get { return mToolTip; } }

        #endregion

        /// <summary>
        /// The blinker is created before the Reset check so it already exists when Reset runs.
        /// Reset itself runs here only for the exact type; subclass constructors run it instead.
        /// </summary>
        public ButtonWidget()
        {
            // A blinking button shows its mouse-over look on every highlight.
            mBlinker = new HighlightBlinker(on => { mBlinkHighlighted = on; Invalidate(); });
            if (this.GetType() == typeof(ButtonWidget))
                Reset();
        }

        [Bind("sound")]
        public string sound;
        #region IWidget implementation
        public override string GetTypeName() { return TypeName; }
        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);

            ButtonWidget btn = theWidget as ButtonWidget;
            
            if (btn != null)
            {
                mImageId = btn.ImageId;
                mImage.Copy(btn.Image);
                mPressOffset = btn.PressOffset;
            }

            return this;
        }

        public override void Reset()
        {
            base.Reset();

            mImageId = String.Empty;
            mImage.Reset();
            TextHorzAlign = Graphics.HorzAlign.center;
            TextVertAlign = Graphics.VertAlign.center;
            mState = ButtonState.Normal;
            mPressOffset.Set(1, 1);
            Listener = null;
        }

        /// <summary>
        /// With a valid image, the size is that of the image's first frame; otherwise the base size
        /// is used.
        /// </summary>
        public override Size GetActualSize()
        {
            if (!mImage.IsValid)
                return base.GetActualSize();

            return mImage.GetFrameRect(0).Size;
        }

        public override Widget Clone()
        {
            return new ButtonWidget().Copy(this);
        }
        #endregion IWidget implementation

        #region IWidgetEventHandler implementation
        /// <summary>
        /// The base runs first, then UpdateButtonState writes mState. A subclass that compares
        /// against the old mState must therefore run its step before calling this.
        /// </summary>
        public override void OnUpdateState() { base.OnUpdateState(); UpdateButtonState(); }
        /// <summary>
        /// The state image is pushed before the base content, so the text is added to the sequence
        /// after it.
        /// </summary>
        public override void OnUpdateSequence()
        {
            if (mImage != null && mImage.IsValid)
            {
                Graphics.Sequencer.PushImage(mSequence, WorldRect, mImage, GetStateRect(mState));
            }

            base.OnUpdateSequence();
        }

        /// <summary>
        /// DownTick is raised once per update while pressed, with the frame delta as its parameter.
        /// For example, 30 updates of held press give 30 DownTick events.
        /// </summary>
        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);
            mBlinker.update(theDelta);

            if (mState == ButtonState.Pressed)
            {
                raiseButtonEvent(ButtonEvent.DownTick, theDelta);
            }
        }

        public override void MouseMove(Vector thePos) 
        { 
            base.MouseMove(thePos); 
            raiseButtonEvent(ButtonEvent.MouseMove, thePos); 
        }
        public override void MouseDrag(Vector thePos) 
        { 
            base.MouseDrag(thePos); 
            raiseButtonEvent(ButtonEvent.MouseDrag, thePos); 
        }
        public override void MouseEnter() 
        { 
            base.MouseEnter(); 
            Invalidate(); 
            raiseButtonEvent(ButtonEvent.MouseEnter, null); 
        }
        public override void MouseLeave() 
        { 
            base.MouseLeave(); 
            Invalidate(); 
            raiseButtonEvent(ButtonEvent.MouseLeave, null); 
        }
        public override void MouseButtonDown(UnityEngine.KeyCode theKey, Vector thePos) 
        { 
            base.MouseButtonDown(theKey, thePos); 
            Invalidate(); 
            if (mWorldEnabled && mIsMouseOver)
                raiseButtonEvent(ButtonEvent.MouseDown, thePos);
        }
        /// <summary>
        /// MouseUp is raised whenever the button is enabled, even if the pointer has left it. Click
        /// needs the pointer still over the button, and MouseDown above likewise requires it to be
        /// over.
        /// </summary>
        public override void MouseButtonUp(UnityEngine.KeyCode theKey, Vector thePos) 
        { 
            base.MouseButtonUp(theKey, thePos); 
            Invalidate(); 
            if (mWorldEnabled)
            {
                raiseButtonEvent(ButtonEvent.MouseUp, thePos);
                if (mIsMouseOver)
                {
                    raiseButtonEvent(ButtonEvent.Click, thePos);
                }
            }
        }
        public override void MouseWheel(float theValue) 
        { 
            base.MouseWheel(theValue); 
            raiseButtonEvent(ButtonEvent.MouseWheel, theValue); 
        }
        #endregion IWidgetEventHandler implementation

        /// <summary>
        /// Checks run in priority order. Disabled beats everything, so a disabled forced-press
        /// button shows Disable. A mouse held down after leaving the button gives Active only if
        /// blinking, otherwise Normal. A blink highlight shows Active without the mouse.
        /// </summary>
        protected virtual ButtonState GetState()
        {
            if (!mWorldEnabled)
                return ButtonState.Disable;

            if (mIsMouseDown && mIsMouseOver || mPressed)
                return ButtonState.Pressed;

            if (mIsMouseOver || mBlinkHighlighted)
                return ButtonState.Active;

            return ButtonState.Normal;
        }

        /// <summary>
        /// The frame is chosen by the state's number. A frame with zero width or height falls back
        /// to frame 0.
        /// </summary>
        protected virtual Geom2d.Rect GetStateRect(ButtonState theState)
        {
            if (mImage == null && !mImage.IsValid)
                return Geom2d.Rect.Empty;

            Geom2d.Rect stateRect = mImage.GetFrameRect((uint)theState);
            if (stateRect.Width == 0 || stateRect.Height == 0)
                return mImage.GetFrameRect(0);

            return stateRect;
        }

        /// <summary>
        /// The indent is read, changed and assigned back through TextIndent so that property's
        /// setter applies it. Example: offset (1,1) turns an empty indent into Left 1, Top 1, Right
        /// -1, Bottom -1, and release restores it. Children move by the same offset only when
        /// ignoreChilds is false, and it is true by default.
        /// </summary>
        protected void UpdateButtonState()
        {
            ButtonState newState = GetState();
            if (newState != mState)
            {
                if (newState == ButtonState.Pressed && mState != ButtonState.Pressed)
                {
                    if (!ignoreChilds)
                        _shiftChilds(mPressOffset);
                    Geom2d.RectIndent indent = TextIndent;
                    indent.Left += mPressOffset.x;
                    indent.Top += mPressOffset.y;
                    indent.Right -= mPressOffset.x;
                    indent.Bottom -= mPressOffset.y;
                    TextIndent = indent;
                }
                if (newState != ButtonState.Pressed && mState == ButtonState.Pressed)
                {
                    if (!ignoreChilds)
                        _shiftChilds(-mPressOffset);
                    Geom2d.RectIndent indent = TextIndent;
                    indent.Left -= mPressOffset.x;
                    indent.Top -= mPressOffset.y;
                    indent.Right += mPressOffset.x;
                    indent.Bottom += mPressOffset.y;
                    TextIndent = indent;
                }

                mState = newState;
            }
        }

        [Bind("ignore_childs")]
        public bool ignoreChilds = true;
        /// <summary>
        /// This adds the offset to each child's Position. Pressing and then releasing applies equal
        /// and opposite shifts.
        /// </summary>
        void _shiftChilds(Geom2d.Vector offset)
        {
            ForEachChild(false, delegate(Widget child)
            {
                child.Position += offset;
            });
        }

        #region protected members

        protected string mImageId = String.Empty;
        protected Graphics.Image mImage = new Graphics.Image();
        protected ToolTipData mToolTip = new ToolTipData();
        protected Geom2d.Vector mPressOffset = Geom2d.Vector.Empty;
        protected bool mPressed = false;
        protected ButtonState mState;

        #endregion //protected members

        #region IBlinker
        private HighlightBlinker mBlinker;
        private bool mBlinkHighlighted = false;

        public bool blinking
        {
            get { return mBlinker.blinking; }
            set { mBlinker.blinking = value; }
        }

        public BlinkStrategy blinkStrategy
        {
            get { return mBlinker.blinkStrategy; }
            set { mBlinker.blinkStrategy = value; }
        }

        public BlinkStrategy makeDefaultBlinkStrategy()
        {
            return mBlinker.makeDefaultBlinkStrategy();
        }
        #endregion IBlinker

        /// <summary>
        /// The form is notified first, then the listener; either may be absent.
        /// </summary>
        public void raiseButtonEvent(ButtonEvent buttonEvent, object eventParam)
        {
            if (form != null)
                form.OnButtonEvent(this, buttonEvent, eventParam);

            if (Listener != null)
                Listener(this, buttonEvent, eventParam);
        }

        /// <summary>
        /// This forwards the tooltip owner's query to the widget's own IsMouseOver.
        /// </summary>
        bool IToolTipOwner.IsMouseOver { get { return IsMouseOver; } }
    }
}
