/*
 * Draws a clickable ability slot: a background image and an icon, each framed by state, a text
 * label, and optional "pressed", "frozen" and "shot_count" child widgets. It also passes mouse
 * input on to an AbilityListener. The flags (Frozen, WeakFrozen, Pressed, enabled, mouse over and
 * down) feed GetState, and OnUpdateState stores its result in mState. That stored state then picks
 * the image frames in OnUpdateSequence, toggles the child animations and drives the per-frame
 * DownTick in OnUpdate. A release over an idle, unfrozen slot latches Pressed, which keeps the
 * state Pressed until something outside sets it back.
 */
using System;
using UnityEngine;
using Common;
using SharedTypes;

namespace Gui
{
  public class AbilityWidget : RichTextWidget, IToolTipOwner
  {
    public const string TypeName = "ability";

    public AbilityWidget()
    {
      // The type check keeps Reset from running here for subclasses, since the virtual call would
      // reach their override before their own constructor body had run.
      if (GetType() == typeof(AbilityWidget)) Reset(); 
    }

    public int slotIndex { get; set; }


    [Widget.BindAttribute("image")]
    public string ImageId
    {
      get { return mImageId; }
      // Loads the named image from ResourceManager into the existing mImage instance rather than
      // replacing the field, then invalidates so the next draw uses it.
      set { mImageId = value; mImage.Copy(ResourceManager.Singleton.GetImage(mImageId)); Invalidate(); }
    }

    [Widget.BindAttribute("image_rows")]
    public uint ImageRows
    {
      get { return mImage.Rows; }
      // Rows and columns split the image into the frame grid that GetStateRect indexes; changing
      // them does not call Invalidate.
      set { mImage.Rows = value; }
    }

    [Widget.BindAttribute("image_cols")]
    public uint ImageCols
    {
      get { return mImage.Cols; }
      set { mImage.Cols = value; }
    }

    public Graphics.Image Image
    {
      get { return mImage; }
      set { mImage.Copy(value); Invalidate(); }
    }

    [Widget.BindAttribute("icon")]
    public string IconId
    {
      get { return mIconId; }
      set { mIconId = value; mIcon.Copy(ResourceManager.Singleton.GetImage(mIconId)); Invalidate(); }
    }

    [Widget.BindAttribute("icon_rows")]
    public uint IconRows
    {
      get { return mIcon.Rows; }
      set { mIcon.Rows = value; }
    }

    [Widget.BindAttribute("icon_cols")]
    public uint IconCols
    {
      get { return mIcon.Cols; }
      set { mIcon.Cols = value; }
    }

    public Graphics.Image Icon
    {
      get { return mIcon; }
      set { mIcon.Copy(value); Invalidate(); }
    }

    [Widget.BindAttribute("tooltip")]
    public string TooltipId
    {
      get { return mTip.TextId; }
      set { mTip.TextId = value; }
    }

    public ToolTipData ToolTip
    {
      get { return mTip; }
    }

    public AbilityListener Listener
    {
      get { return mListener; }
      set { mListener = value; }
    }

    public bool WeakFrozen
    {
      get { return mWeakFrozen; }
      set
      {
        if (mWeakFrozen != value)
        {
          mWeakFrozen = value; Invalidate();
        }
      }
    }

    public bool Frozen
    {
      get { return mFrozen; }
      set
      {
        if (mFrozen != value)
        {
          mFrozen = value; Invalidate();
        }
      }
    }

    public bool Pressed
    {
      get { return mPressed; }
      set
      {
        if (mPressed != value)
        {
          mPressed = value; Invalidate();
        }
      }
    }

    public float FrozenValue
    {
      get { if (mFrozenAnimation != null) { return mFrozenAnimation.Value; } return 0; }
      // Values above 1 are cut to 1, so setting 1.4 stores 1. Without a bound "frozen" animation
      // the setter does nothing and the getter returns 0.
      set { if (mFrozenAnimation != null) { float v = value; if (v > 1) v = 1; mFrozenAnimation.Value = v; } }
    }

    /// <summary>
    /// OnUpdateState shows Int32.MaxValue as empty text, so that value hides the counter.
    /// </summary>
    public int ShotCount
    {
      get { return _shotCount; }
      set 
      {
        if (_shotCount != value)
        {
          _shotCount = value; Invalidate();
        }
      }
    }

    public override string GetTypeName()
    {
      return TypeName;
    }

    /// <summary>
    /// Copies the base widget, then the image and icon frames. The shot-count child is copied only
    /// when both widgets have already found theirs, which happens in OnUpdateState.
    /// </summary>
    public override Widget Copy(Widget theWidget)
    {
      base.Copy(theWidget);
      AbilityWidget widget = theWidget as AbilityWidget;
      if (widget != null)
      {
        mImage.Copy(widget.Image);
        mIcon.Copy(widget.Icon);
        if (_shotCountWidget != null && widget._shotCountWidget != null)
          _shotCountWidget.Copy(widget._shotCountWidget);
      }
      return this;
    }

    /// <summary>
    /// Returns the slot to an unpressed, unfrozen Normal state with no images, no listener and
    /// centred text, before the base reset runs.
    /// </summary>
    public override void Reset()
    {
      mImageId = string.Empty;
      mImage.Reset();
      mIconId = string.Empty;
      mIcon.Reset();
      TextHorzAlign = Graphics.HorzAlign.center;
      TextVertAlign = Graphics.VertAlign.center;
      mState = AbilityState.Normal;
      mListener = null;
      mFrozen = false;
      mPressed = false;

      base.Reset();
    }

    public override Widget Clone()
    {
      return new AbilityWidget().Copy(this);
    }

    public override void OnUpdateState()
    {
      base.OnUpdateState();
      AbilityState newState = GetState();
      // The text moves 2 px right and down on entering Pressed and back on leaving, so a Left
      // indent of 4 becomes 6 and then 4 again. Both checks need mState to still hold the previous
      // state, which is why it is assigned only after them.
      if (newState == AbilityState.Pressed && mState != AbilityState.Pressed)
      {
        Geom2d.RectIndent indent = TextIndent;
        indent.Left += 2;
        indent.Top += 2;
        TextIndent = indent;
      }
      if (newState != AbilityState.Pressed && mState == AbilityState.Pressed)
      {
        Geom2d.RectIndent indent = TextIndent;
        indent.Left -= 2;
        indent.Top -= 2;
        TextIndent = indent;
      }
      mState = newState;

      // Child animations are looked up by name and cached; while one is missing it is searched for
      // again on each update.
      if (mFrozenAnimation == null)
      {
        mFrozenAnimation = FindWidget("frozen") as AnimationWidget;
      }

      if (mPressedAnimation == null)
      {
        mPressedAnimation = FindWidget("pressed") as AnimationWidget;
      }

      // Pressed shows and starts the pressed animation and hides the frozen one. Frozen stops the
      // pressed animation and shows the frozen one. Every other state, WeakFrozen included, hides
      // both.
      switch (mState)
      {
        case AbilityState.Pressed:
          if (mPressedAnimation != null && !mPressedAnimation.Visible)
          {
            mPressedAnimation.Visible = true;
            mPressedAnimation.Start();
          }
          if (mFrozenAnimation != null && mFrozenAnimation.Visible)
          {
            mFrozenAnimation.Visible = false;
          }
          break;

        case AbilityState.Frozen:
          if (mPressedAnimation != null && mPressedAnimation.Visible)
          {
            mPressedAnimation.Visible = false;
            mPressedAnimation.Stop();
          }
          if (mFrozenAnimation != null && !mFrozenAnimation.Visible)
          {
            mFrozenAnimation.Visible = true;
          }
          break;

        default:
          if (mPressedAnimation != null && mPressedAnimation.Visible)
          {
            mPressedAnimation.Visible = false;
            mPressedAnimation.Stop();
          }
          if (mFrozenAnimation != null && mFrozenAnimation.Visible)
          {
            mFrozenAnimation.Visible = false;
          }
          break;
      }

      if (_shotCountWidget == null)
      {
        _shotCountWidget = FindWidget("shot_count") as RichTextWidget;
      }

      if (_shotCountWidget != null)
      {
        if (_shotCount == Int32.MaxValue)
        {
          _shotCountWidget.Format(string.Empty);
        }
        else
        {
          _shotCountWidget.Format(_shotCount);
        }
      }
    }

    public override void OnUpdate(float theDelta)
    {
      base.OnUpdate(theDelta);
      // While the state stored by the last OnUpdateState is Pressed, the listener gets DownTick
      // with the frame delta on every update.
      if (mState == AbilityState.Pressed && mListener != null)
      {
        mListener.Invoke(this, AbilityEvent.DownTick, theDelta);
      }
    }

    public override void OnUpdateSequence()
    {
      // The icon is pushed before the background image, and both before the base content, each
      // using the frame for the stored state.
      if (mIcon.IsValid)
      {
        Graphics.Sequencer.PushImage(mSequence, WorldRect, mIcon, GetIconStateRect(mState));
      }
      if (mImage.IsValid)
      {
        Graphics.Sequencer.PushImage(mSequence, WorldRect, mImage, GetStateRect(mState));
      }
      base.OnUpdateSequence();
    }

    public override void MouseMove(Geom2d.Vector thePos)
    {
      base.MouseMove(thePos);
      if (mListener != null)
      {
        mListener.Invoke(this, AbilityEvent.MouseMove, thePos);
      }
    }

    public override void MouseDrag(Geom2d.Vector thePos)
    {
      base.MouseDrag(thePos);
      if (mListener != null)
      {
        mListener.Invoke(this, AbilityEvent.MouseDrag, thePos);
      }
    }

    public override void MouseEnter()
    {
      base.MouseEnter();
      Invalidate();
      if (mListener != null)
      {
        mListener.Invoke(this, AbilityEvent.MouseEnter, null);
      }
    }

    public override void MouseLeave()
    {
      base.MouseLeave();
      Invalidate();
      if (mListener != null)
      {
        mListener.Invoke(this, AbilityEvent.MouseLeave, null);
      }
    }

    public override void MouseButtonDown(KeyCode theKey, Geom2d.Vector thePos)
    {
      base.MouseButtonDown(theKey, thePos);
      Invalidate();
      // Only an enabled widget sends MouseDown to the listener, but the base handling and
      // Invalidate run either way.
      if (mWorldEnabled && mListener != null)
      {
        mListener.Invoke(this, AbilityEvent.MouseDown, thePos);
      }
    }

    public override void MouseButtonUp(KeyCode theKey, Geom2d.Vector thePos)
    {
      base.MouseButtonUp(theKey, thePos);
      Invalidate();
      if (!mWorldEnabled)
      {
        return;
      }
      // A release over an idle slot latches Pressed and sends Press before MouseUp. A frozen,
      // weakly frozen or already pressed slot, or a release away from the slot, sends only
      // MouseUp.
      if (!mFrozen && !mWeakFrozen && mIsMouseOver && !mPressed)
      {
        Pressed = true;
        if (mListener != null)
        {
          mListener.Invoke(this, AbilityEvent.Press, thePos);
        }
      }
      if (mListener != null)
      {
        mListener.Invoke(this, AbilityEvent.MouseUp, thePos);
      }
    }

    public override void MouseWheel(float theValue)
    {
      base.MouseWheel(theValue);
      if (mListener != null)
      {
        mListener.Invoke(this, AbilityEvent.MouseWheel, theValue);
      }
    }

    /// <summary>
    /// States are checked in priority order: Disable, Frozen, WeakFrozen, Pressed (button held over
    /// the widget, or latched), Active (hover), then Normal. For example, a frozen slot under a
    /// held mouse still reports Frozen.
    /// </summary>
    protected AbilityState GetState()
    {
      if (!mWorldEnabled)
      {
        return AbilityState.Disable;
      }
      if (mFrozen)
      {
        return AbilityState.Frozen;
      }
      if (mWeakFrozen)
      {
        return AbilityState.WeakFrozen;
      }
      if ((mIsMouseDown && mIsMouseOver) || mPressed)
      {
        return AbilityState.Pressed;
      }
      if (mIsMouseOver)
      {
        return AbilityState.Active;
      }
      return AbilityState.Normal;
    }

    /// <summary>
    /// The state's numeric value is used as the frame index. A frame with zero width or height
    /// falls back to frame 0.
    /// </summary>
    private Geom2d.Rect GetStateRect(AbilityState theState)
    {
      Geom2d.Rect result = mImage.GetFrameRect((uint)theState);
      if (result.Width == 0 || result.Height == 0)
      {
        return mImage.GetFrameRect(0);
      }
      return result;
    }


    /// <summary>
    /// Same lookup as GetStateRect, but for the icon, with Rect.IsEmpty deciding when to fall back
    /// to frame 0.
    /// </summary>
    private Geom2d.Rect GetIconStateRect(AbilityState theState)
    {
      Geom2d.Rect result = mIcon.GetFrameRect((uint)theState);
      if (result.IsEmpty)
      {
        return mIcon.GetFrameRect(0);
      }
      return result;
    }

    bool IToolTipOwner.IsMouseOver
    {
      get
      {
        return IsMouseOver;
      }
    }

    /// <summary>
    /// Holds the state computed by the last OnUpdateState; OnUpdate and OnUpdateSequence read it
    /// between updates.
    /// </summary>
    protected AbilityState mState;

    protected string mImageId = string.Empty;

    protected string mIconId = string.Empty;

    protected Graphics.Image mImage = new Graphics.Image();

    protected Graphics.Image mIcon = new Graphics.Image();

    protected AbilityListener mListener;

    protected AnimationWidget mFrozenAnimation;

    protected AnimationWidget mPressedAnimation;

    protected bool mWeakFrozen;

    protected bool mFrozen;

    protected bool mPressed;

    protected ToolTipData mTip = new ToolTipData();

    /// <summary>
    /// Holds the child found by the name "shot_count", looked up in OnUpdateState until it is
    /// found.
    /// </summary>
    protected RichTextWidget _shotCountWidget;

    protected Int32 _shotCount;
  }
}
