/*
 * Moves a spawned loot object along a Bezier curve, then holds it, with each phase driven by the
 * attached widget's stage. init takes the current position as the start and a raised control point
 * partway toward the target. Update runs only while a widget is attached. Parabolic moves the
 * object until lifeTimeParabolic passes and then sets the stage to Freeze. Freeze waits
 * lifeTimeFreeze and then sets Linear. Linear destroys the object. Awake also schedules
 * destruction as a backstop.
 */
using UnityEngine;
using Battle;
using Battle1;

public class FlyLootGo : MonoBehaviour {

    public float lifeTimeParabolic = 0.7f;
    public float heightJump = 6;
    public float topDistCoeff = 0.8f;

    public float lifeTimeFreeze = 2f;

    public float lifeTimeLinear = 0.4f;

    public Gui.ArenaFlyLootWidget widget { get; set; }

    private Vector3 _start = Vector3.zero;
    private Vector3 _middle = Vector3.zero;
    private Vector3 _end = Vector3.zero;

    /// <summary>
    /// The timer restarts from float.Epsilon at each stage change, so every phase measures its own
    /// duration.
    /// </summary>
    private float _time = float.Epsilon;

    public void init(Vector3 endParabolicPos) {
        _start = transform.position;

        _end = endParabolicPos;
        
        Vector3 dir = _end - _start;
        Vector3 dirNorm = dir.normalized;
        // Example: start (0,0,0), end (10,0,0) and coefficient 0.8 give a control point of (8,6,0)
        // once heightJump 6 is added.
        dirNorm *= (this.topDistCoeff * dir.magnitude);
        _middle = dirNorm + _start;
        _middle.y += heightJump;
    }

    /* unity's events */
    void Awake() {
        // With the defaults this is (0.7 + 2 + 0.4) × 1.3 = 4.03 s, so the object is removed even
        // if the widget never reaches Linear.
        Destroy(gameObject, (this.lifeTimeParabolic + this.lifeTimeFreeze + this.lifeTimeLinear) * 1.3f);
    }

    void Update() {
        if (null != this.widget) {
            _time += Time.deltaTime;

            {
                if (this.widget.stage == Gui.ArenaFlyLootWidget.Stage.Parabolic) {
                    _updateParabolic();
                }
                else if (this.widget.stage == Gui.ArenaFlyLootWidget.Stage.Freeze) {
                    _updateFreeze();
                }
                else if (this.widget.stage == Gui.ArenaFlyLootWidget.Stage.Linear) {
                    _updateLinear();
                }
            }
        }
    }

    void OnDestroy() {
        _safeClear();
    }

    /* private */

    private void _updateParabolic() {
        if (_time > lifeTimeParabolic) {
            _time = float.Epsilon;
            widget.stage = Gui.ArenaFlyLootWidget.Stage.Freeze;
        }
        else {
            // t runs from about 0 to 1 over lifeTimeParabolic and selects the point on the curve.
            float t = _time / lifeTimeParabolic;
            Vector3 newPos = Battle.Geometry.getBezierPoint(ref _start, ref _middle, ref _end, t);
            transform.position = newPos;
        }
    }

    private void _updateFreeze() {
        if (_time > lifeTimeFreeze) {
            _time = float.Epsilon;
            widget.stage = Gui.ArenaFlyLootWidget.Stage.Linear;
        }
    }

    /// <summary>
    /// The Linear stage does not move this object; it is destroyed the first frame that stage is
    /// seen.
    /// </summary>
    private void _updateLinear() {
        _time = float.Epsilon;
        Destroy(gameObject);
    }

    private void _safeClear() {
        if (null != widget) {
            widget = null;
        }
    }
}
