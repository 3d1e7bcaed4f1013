/*
 * Arrow with optional text that swings from side to side through its bound mover child while it is
 * visible and attached to a parent.
 */
using System;

namespace Gui
{
  public class ActorAccentArrowWidget : CustomWidget
  {
    public const string TypeName = "actor_accent_arrow";

    [Widget.BindWidget("text")]
    private RichTextWidget _text;
    [Widget.BindWidget("mover")]
    private MovingWidget _mover;
    [Widget.BindAttribute("oscillation")]
    public Int32 oscillation = 10;

    public ActorAccentArrowWidget()
    {
      if (this.GetType() == typeof(ActorAccentArrowWidget))
        this.Reset();
    }

    public override string GetTypeName()
    {
      return "actor_accent_arrow";
    }

    public String text
    {
      get { return this._text != null ? this._text.Text : String.Empty; }
      set
      {
        if (this._text == null)
          return;
        this._text.Text = value;
      }
    }

    public override void OnUpdate(float theDelta)
    {
      base.OnUpdate(theDelta);

      var needToMove = this.Visible && this.Parent != null && this.oscillation > 0;
      // Each move from one end to the other takes 0.5 s, and its completion callback starts the
      // reverse move. With the default oscillation of 10, the mover runs X from -10 to 10 and back
      // while keeping its current Y. A new cycle starts only when the mover is idle.
      if (needToMove && !this._mover.isMoving)
      {
        Action<Geom2d.Vector, Geom2d.Vector, float> move = null;
        move = (from, to, time) =>
          {
            if (needToMove)
              this._mover.move(from, to, time, mover => move(to, from, time));
          };

        move(new Geom2d.Vector(-this.oscillation, this._mover.Y), new Geom2d.Vector(this.oscillation, this._mover.Y), 0.5f);
      }
    }
  }
}
