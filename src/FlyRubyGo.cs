/*
 * Flies a ruby along the same three-point Bezier curve, with a ground shadow that tracks beneath
 * it and grows as it descends. Its phases are kept in its own fly/freez state rather than in the
 * widget. init links this object and the widget both ways and records the target's height as
 * ground level. During flight each frame moves the ruby and its shadow. When flight ends the
 * widget's mouse check is turned on. After the freeze the mouse check is turned off,
 * enableLinearMove is called, and the ruby and shadow are destroyed. remove performs the same
 * teardown early.
 */
using UnityEngine;
using Battle;
using Battle1;

public class FlyRubyGo : MonoBehaviour {

    public GameObject shadowPrefab;

    public float lifeTimeParabolic = 4;
    public float heightJump = 6;
    public float topDistCoeff = 0.8f;

    public float lifeTimeFreeze = 4;

    public float lifeTimeLinear = 4;

    public float shadowScaleCoeffInTopPoint = 0.35f;

    private GameObject _shadow = null;
    private Vector3 _start = Vector3.zero;
    private Vector3 _middle = Vector3.zero;
    private Vector3 _end = Vector3.zero;
    private float _time = float.Epsilon;
    private Vector3 _shadowBaseScale = Vector3.one;
    private Vector3 _shadowMinScale = Vector3.one;
    private Gui.ArenaFlyRubyWidget _widget = null;

    private float _groundCoordY = float.Epsilon;

    enum State {
        fly,
        freez,
    }
    /// <summary>
    /// Starts as fly, the enum's first member, so Update begins with the flight.
    /// </summary>
    private State _state;

    public void init(Vector3 endParabolicPos, Gui.ArenaFlyRubyWidget widget) {
        _widget = widget;
        // The landing point's height is used as ground level for the shadow.
        _groundCoordY = endParabolicPos.y;
        widget.flyRubyGo = this;

        _start = transform.position;
        _end = endParabolicPos;

        Vector3 dir = _end - _start;
        Vector3 dirNorm = dir.normalized;
        dirNorm *= (this.topDistCoeff * dir.magnitude);
        _middle = dirNorm + _start;
        _middle.y += heightJump;

        // Places and scales the shadow at the start position at once. This relies on Awake having
        // already created _shadow.
        _updateShadowState();
    }

    public void remove() {
        _time = float.Epsilon;
        _widget = null;
        GameObject.Destroy(this.gameObject);
        GameObject.Destroy(_shadow);
    }

    /// <summary>
    /// //Unity's events
    /// </summary>
    void Awake() {
        // The shadow is spawned at the origin and only gets its real position from init or the
        // flight updates.
        _shadow = Instantiate(this.shadowPrefab, Vector3.zero, transform.rotation) as GameObject;
        // 3) calc shadow scale state
        _shadowBaseScale = _shadow.transform.localScale;
        // Example: a base scale of 1 with coefficient 0.35 gives 0.35 at the top of the jump.
        _shadowMinScale = _shadowBaseScale * shadowScaleCoeffInTopPoint;
        // 4) destroy stuff
        float lifeTime = (this.lifeTimeParabolic + this.lifeTimeFreeze + this.lifeTimeLinear) * 1.3f;
        Destroy(this.gameObject, lifeTime);
        // With the defaults both objects are destroyed after (4 + 4 + 4) × 1.3 = 15.6 s as a
        // backstop.
        Destroy(_shadow, lifeTime);
    }

    void _updateShadowState() {
        // 1) shadow pos
        Vector3 pos = transform.position;
        // The height is clamped to at least float.Epsilon, so the scale factor below never exceeds
        // 1.
        float distance = Mathf.Max(pos.y - _groundCoordY, float.Epsilon);
        pos.y = this._groundCoordY;
        _shadow.transform.position = pos;
        // 2) shadow scale
        _shadow.transform.localScale = Vector3.Lerp(_shadowMinScale, _shadowBaseScale, 1f - distance/ heightJump);
    }

    void Update() {
        if (null != this._widget) {
            _time += Time.deltaTime;
            {
                if (this._state == State.fly) {
                    _updateParabolic();
                }
                else if (this._state == State.freez) {
                    _updateFreeze();
                }
            }
        }
    }

    private void _updateParabolic() {
        if (_time > lifeTimeParabolic) {
            _time = float.Epsilon;
            this._state = State.freez;
            _widget.enableMouseCheck = true;
        }
        else {
            float t = _time / lifeTimeParabolic;
            Vector3 newPos = Battle.Geometry.getBezierPoint(ref _start, ref _middle, ref _end, t);
            transform.position = newPos;
            // 2) shadow pos and scale
            _updateShadowState();
        }
    }

    private void _updateFreeze() {
        if (_time > lifeTimeFreeze) {
            _time = float.Epsilon;
            _widget.enableMouseCheck = false;
            _widget.enableLinearMove();
			// Clearing the widget stops Update from running again before the queued Destroy takes
			// effect.
			_widget = null;
            GameObject.Destroy(this.gameObject);
            GameObject.Destroy(_shadow);
        }
    }
}
