/*
 * Panel that slides by a configured shift vector between a shown and a hidden position over 0.4
 * seconds, using four states: Showed, Hiding, Hided and Showing. ActualTranslocate starts a move
 * from one of the two resting states. OnUpdate moves the widget from the anchored rect each frame
 * until the time runs out, then settles the state. UpdateAnchorState computes the anchored rect
 * through the base class and subtracts the shift when hidden. With a non-empty sys_key and a
 * non-empty Name, the resting state is read from PlayerPrefs when the widget is added to a parent
 * and written when a move ends.
 */
using System;
using Common;
using Gui;
using Graphics;
using Geom2d;

namespace Gui
{
    public class TranslocateWidget : AnchorWidget
    {
        public new const string TypeName = "translocate";

        public TranslocateWidget()
        {
            if (this.GetType() == typeof(TranslocateWidget))
                this.Reset();
        }

        /// <summary>
        /// Signed shift of the move in progress, +shift while showing and -shift while hiding; null
        /// while idle.
        /// </summary>
        private Nullable<Vector> _translocateProcess;
        /// <summary>
        /// Anchored shown rect from the last UpdateAnchorState; until it is set, OnUpdate does
        /// nothing.
        /// </summary>
        private Nullable<Rect> _defaultRect;
        /// <summary>
        /// Rect before anchoring and before any hidden offset, captured once and restored before
        /// each anchoring pass.
        /// </summary>
        private Nullable<Rect> _startRect;
        /// <summary>
        /// Seconds elapsed in the current move; null when no move is running.
        /// </summary>
        private Nullable<float> _fTimer;
        /// <summary>
        /// Pixels per second for the current move, truncated to whole pixels.
        /// </summary>
        private Vector _speed;
        private float _fDefaultTime = 0.4f;

        [BindAttribute("shift")]
        private Vector _translocate = Vector.Empty;
        public TranslocateStates State { get { return _state; } }
        [BindAttribute("state")]
        private TranslocateStates _state = TranslocateStates.Showed;
        public Vector Shift { get { return _translocate; } set { if (_translocate != value) { _translocate = value; Invalidate(); } } }

        //инфо для сохранения состояния
        [BindAttribute("sys_key")]
        private string _sysKey = string.Empty;

        //Метод обновляет состояние виджета
        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);

            //если нет блокировок, то двигаем трансформ относительно fTimer

            if (!(this._fTimer.HasValue && this._defaultRect.HasValue))
                return;

            //прибавляем
            this._fTimer += theDelta;
            // Each frame starts again from the anchored rect and adds the full elapsed offset, so
            // rounding does not build up across frames.
            this.Rect = this._defaultRect.Value;
            switch (this._state)
            {
                case TranslocateStates.Showed:
                case TranslocateStates.Hided:
                    return;
                case TranslocateStates.Showing:
                    //смещаем
                    this.Position -= this._translocate;
                    break;
                case TranslocateStates.Hiding:
                    break;
            }

            //если время используемое для анимации смещения истекло
            if (this._fTimer.HasValue && this._fTimer.Value > this._fDefaultTime)
            {
                //обнуляем таймер, переводим автомат в следующее состояние, сбрасываем смещения
                _fTimer = null;

                // A hiding move ends exactly at the hidden position: the rect was reset to the
                // anchored one this frame, and the stored -shift is added once.
                if (this._state == TranslocateStates.Hiding)
                {
                    this._state = TranslocateStates.Hided;//виджет попал в скрытое состояние
                    this._updateState(false);
                    Position += _translocateProcess.Value;
                }
                else
                {
                    this._state = TranslocateStates.Showed;//виджет попал в состояние отображения
                    this._updateState(false);
                }

                _translocateProcess = null;
            }
            else//иначе сдвигаем окно на временную велисину
            {
                //скорость смещения за cекунду
                var vStride = new UnityEngine.Vector2(this._speed.X, this._speed.Y);
                // The offset is speed times elapsed time. Example: with shift (0, 200), the speed
                // is (0, 500), so after 0.2 s the widget is 100 pixels along.
                vStride *= _fTimer.Value;
                var shift = new Vector((int)vStride.x, (int)vStride.y);//смещение
                Position += shift;
            }

        }

        //метод запускает процесс смещения
        public void ActualTranslocate()
        {
            // On the first call the start rect is captured; when hidden, the shift is added back
            // so it holds the unshifted rect.
            if (!_startRect.HasValue)
            {
                if (this._state == TranslocateStates.Hided)
                    this._startRect = new Rect(this.Rect.X + this._translocate.X, this.Rect.Y + this._translocate.Y, this.Rect.Width, this.Rect.Height);
                else
                    this._startRect = this.Rect;
            }

            // A request made while a move is running is ignored.
            switch (this._state)
            {
                case TranslocateStates.Showed:
                case TranslocateStates.Hided:
                    break;
                case TranslocateStates.Showing:
                case TranslocateStates.Hiding:
                default:
                    return;
            }

            //инициализируем состояния
            if (this._state == TranslocateStates.Hided)
            {
                this._state = TranslocateStates.Showing;//Скрытое состояние - состояние отображения
                this._translocateProcess = this._translocate;
                this._fTimer = 0;
            }
            else
            {
                this._state = TranslocateStates.Hiding; //состояние отображения - скрытое состояние
                this._translocateProcess = -this._translocate;
                this._fTimer = 0;
            }

            //скорость смещения за cекунду
            var vStride = new UnityEngine.Vector2(this._translocateProcess.Value.X, this._translocateProcess.Value.Y);
            // Speed is the shift divided by 0.4 s and truncated. Example: a shift of 101 gives
            // 252.5, stored as 252.
            vStride /= _fDefaultTime;
            this._speed = new Vector((int)vStride.x, (int)vStride.y);
        }

        public override void UpdateAnchorState()
        {
            switch (this._state)
            {
                case TranslocateStates.Hided:
                    // The unshifted rect is restored before anchoring, so repeated layout passes
                    // do not apply the hidden offset twice.
                    if (_startRect.HasValue)
                        this.mRect = _startRect.Value;
                    else
                        this._startRect = this.mRect;

                    base.UpdateAnchorState();
                    _defaultRect = this.mRect;
                    // The hidden position is the anchored position minus the shift, while
                    // _defaultRect keeps the shown one.
                    this.mRect.Position -= this._translocate;
                    break;
                case TranslocateStates.Showed:
                    if (_startRect.HasValue)
                        this.mRect = _startRect.Value;
                    else
                        this._startRect = this.mRect;

                    base.UpdateAnchorState();
                    _defaultRect = this.mRect;
                    break;
                // During a move, layout is left alone so the animation's position is not
                // overwritten.
                case TranslocateStates.Showing:
                case TranslocateStates.Hiding:
                default:
                    break;
            }
        }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();

            this._updateState(true);
        }

        private void _updateState(bool bRead)
        {
            // Reading and writing state only happen when both the key and the widget name are
            // non-empty.
            if (this._sysKey == string.Empty)
                return;

            if (this.Name != null && this.Name.Length > 0)
            {
                string sKey = this._sysKey;
                if (bRead)
                {
                    //прочитали состояние
                    int iValue = UnityEngine.PlayerPrefs.GetInt(sKey, 2);
                    if (iValue > 0)
                    {
                        TranslocateStates state = (TranslocateStates)iValue;
                        switch (state)
                        {
                            case TranslocateStates.Showed:
                            case TranslocateStates.Hided:
                                break;
                            default:
                                // A stored value other than the two resting states throws.
                                throw new Exception("not valide value");
                        }

                        if (this.State != state)
                            this._state = state;
                    }
                }
                else
                {
                    TranslocateStates state = this.State;
                    switch (state)
                    {
                        case TranslocateStates.Showed:
                        case TranslocateStates.Hided:
                            break;
                        // Only resting states are saved; a call made during a move writes nothing.
                        default:
                            return;
                    }

                    // The enum's numeric value is stored, and Save writes PlayerPrefs out at once.
                    int iValue = System.Convert.ToInt32(state);
                    UnityEngine.PlayerPrefs.SetInt(sKey, iValue);
                    UnityEngine.PlayerPrefs.Save();
                }
            }
        }

        public void forceHide()
        {
            // Changes the state with no animation and no save; the position follows on the next
            // UpdateAnchorState.
            this._state = TranslocateStates.Hided;
        }

        public void forceShow()
        {
            this._state = TranslocateStates.Showed;
        }

    } // class TranslocateWidget

} // namespace Gui
