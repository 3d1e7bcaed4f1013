/*
 * Animates a ruby effect that flies in a straight line to one side of the screen and then hands
 * off to its arena form. The flight starts either from an outside call to enableLinearMove or from
 * a HIDE event on the mouse checker while enableMouseCheck is set. The HIDE path also removes the
 * attached flyRubyGo. OnUpdate moves the widget each frame until lifeTimeLinear has passed. It
 * then asks the parent ArenaForm to show the ruby for the matching player and removes itself.
 */
using System;
using Battle1;
using BattleClientProtocol;
using UnityEngine;

namespace Gui
{
    public class ArenaFlyRubyWidget : JointWidget
    {
        public const string TypeName = "arena_fly_ruby";
        public bool enableMouseCheck { get; set; }
        public bool forRightPlayer { get; set; }
        public float lifeTimeLinear { get; set; }
        public FlyRubyGo flyRubyGo { get; set; }

        [Widget.BindWidget("hit_mouse")]
        protected HintAreaWidget _mouseChecker = null;

        [Widget.BindWidget("emitter")]
        protected ParticleEmitterWidget _emitter = null;

        public ArenaFlyRubyWidget()
        {
            _enableLinearMove = false;
            enableMouseCheck = false;
            // The default lifetime is float.Epsilon, so the flight ends at the first update unless
            // a longer lifetime is set.
            this.lifeTimeLinear = float.Epsilon;
            flyRubyGo = null;

            if (GetType() == typeof(ArenaFlyRubyWidget))
            {
                Reset();
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            this._mouseChecker.Listener += this._onMouseEnter;
        }

        public override void OnRemovedFromParent()
        {
            base.OnRemovedFromParent();
            if (null != this._mouseChecker)
            {
                this._mouseChecker.Listener -= this._onMouseEnter;
            }

            if (null != this._emitter)
            {
                // Removal also releases the emitter's effect, along with unsubscribing the mouse
                // handler.
                this._emitter.ReleaseEffect();
            }
        }

        public void enableLinearMove()
        {
            // Records the current position as the start and computes the length and unit direction
            // to the finish point, then turns on per-frame movement.
            _linearStartPos = new Vector2(this.Position.X, this.Position.Y);
            var finishPos = this._getLinearFinishPos();
            var dir = finishPos - _linearStartPos;
            _linearLen = dir.magnitude;
            _linearDir = dir.normalized;
            _elapsedLinearTime = float.Epsilon;
            _enableLinearMove = true;
        }

        private void _onMouseEnter(HintAreaWidget theWidget, HintAreaEvent theEvent, object theParam1, object theParam2, object theParam3)
        {
            if (enableMouseCheck && theWidget == this._mouseChecker && theEvent == HintAreaEvent.HIDE)
            {
                // Clearing enableMouseCheck first means a later HIDE event cannot restart the
                // flight or remove flyRubyGo twice.
                enableMouseCheck = false;
                enableLinearMove();

                if (null != this.flyRubyGo)
                {
                    this.flyRubyGo.remove();
                    this.flyRubyGo = null;
                }
            }
        }

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);

            if (_enableLinearMove)
            {
                _elapsedLinearTime += theDelta;
                // On expiry, the parent is expected to be an ArenaForm; showRuby runs before the
                // widget removes itself.
                if (_elapsedLinearTime > this.lifeTimeLinear)
                {
                    (this.Parent as ArenaForm).showRuby(this.forRightPlayer);
                    this.Parent.RemoveChild(this);
                    _enableLinearMove = false;
                }
                else
                {
                    // Position is start + direction * (elapsed / lifetime * length), rounded to
                    // whole units.
                    float dirOffset = _elapsedLinearTime / this.lifeTimeLinear * this._linearLen;
                    Vector2 pos = this._linearDir * dirOffset + this._linearStartPos;
                    this.Position = new Geom2d.Vector(Convert.ToInt32(pos.x), Convert.ToInt32(pos.y));
                }
            }
        }

        private Vector2 _getLinearFinishPos()
        {
            Vector2 result = new Vector2();
            // The right player's target is the top-right corner of the scaled screen (width, 0).
            // Otherwise the target stays at (0,0).
            if (forRightPlayer)
            {
                result.x = Gui.Manager.Singleton.ScaledSize.width;
                result.y = 0;
            }
            return result;
        }

        private bool _enableLinearMove = false;
        private float _elapsedLinearTime = float.Epsilon;
        private Vector2 _linearStartPos = Vector2.zero;
        private Vector2 _linearDir = Vector2.zero;
        private float _linearLen = float.Epsilon;
    }
}
