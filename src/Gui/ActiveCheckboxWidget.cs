/*
 * Checkbox whose Active flag switches it to a second set of frames stored 8 frames after the
 * normal ones.
 */
namespace Gui
{
  public class ActiveCheckboxWidget : CheckboxWidget
  {
    public const string TypeName = "active_checkbox";

    public ActiveCheckboxWidget()
    {
      if (GetType() == typeof(ActiveCheckboxWidget)) Reset();
    }

    public bool Active
    {
      get {return mActive;}
      set {mActive = value;}
    }

    public override string GetTypeName()
    {
      return TypeName;
    }

    public override Widget Copy(Widget theWidget)
    {
      base.Copy(theWidget);
      ActiveCheckboxWidget widget = theWidget as ActiveCheckboxWidget;
      if (widget != null)
      {
      }
      return this;
    }

    public override Widget Clone()
    {
      return new ActiveCheckboxWidget().Copy(this);
    }

    public override void OnUpdateState()
    {
      base.OnUpdateState();
      if (Active)
      {
        // After the base picks mFrame, an active box moves 8 frames on, so frame 2 becomes 10.
        // This happens only when the image has that frame; otherwise the base frame stays.
        uint frame = mFrame + 8;
        if (mImage.HasFrame(frame))
        {
          mFrame = frame;
        }
      }
    }

    protected bool mActive;
  }
}
