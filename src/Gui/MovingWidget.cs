/*
 * Widget that moves itself from one position to another over a given time along an easing curve.
 * The movement runs as a coroutine on GameCore's instance. isMoving is true while a move runs, and
 * the optional callback fires after the final position is set.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Gui
{
    public class MovingWidget : Widget
    {
        public new const string TypeName = "moving";

        [Widget.BindAttribute("ease_type")]
        private Easing.Type _easeType;

        public MovingWidget()
        {
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public Easing.Type easeType
        {
            get { return _easeType; }
            set { _easeType = value; }
        }

        public bool isMoving { get; private set; }

        public void move(Geom2d.Vector from, Geom2d.Vector to, float time)
        {
            move(from, to, time, null);
        }

        public void move(Geom2d.Vector from, Geom2d.Vector to, float time, Action<MovingWidget> onComplete)
        {
            GameCore.instance.StartCoroutine(_movementCoroutine(from, to, time, onComplete));
        }

        private IEnumerator _movementCoroutine(Geom2d.Vector from, Geom2d.Vector to, float time, Action<MovingWidget> onComplete)
        {
            // Each frame the position is interpolated by the eased fraction of elapsed time. For
            // example, 0.5 s into a 2 s move uses easer(0, 1, 0.25). The final assignment of `to`
            // removes any overshoot from the last frame. A time of zero or less sets `to` without
            // waiting a frame.
            Easing.Easer easer = Easing.GetEaser(easeType);
            Position = from;
            isMoving = true;
            float timeAcc = 0;
            while (timeAcc < time)
            {
                yield return null;
                timeAcc += Time.deltaTime;
                Position = Geom2d.Vector.Lerp(from, to, easer(0, 1, timeAcc / time));
            }
            Position = to;
            isMoving = false;
            if (onComplete != null)
                onComplete(this);
        }

    }
}
