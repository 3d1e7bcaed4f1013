/*
 * Moves a spawned projectile from a start point to a target and reports arrival once through a
 * callback. init captures the start, resolves the target, and precomputes per-trajectory data;
 * Update then calls the delegate chosen by the trajectory field each frame until the move ends.
 * The linear path advances along a fixed direction at constant speed, while the parabolic one
 * follows a Bezier curve bent upward by parabolicAngle. After the hit, destroyWithDelay hides the
 * object and destroys it after effectLifeTime.
 */
using System;

using UnityEngine;

public class Throwable : MonoBehaviour {

    public struct InitData {
        public BattleLogic1.InteractionData interactionData;
        public Vector3                   startPos;
        public Vector3                   targetPoint;
        public Action<Throwable>         hitCallback;
        public Vector3                   direction;
        public UnityEngine.Object        prefab;
        public GameObject                parent;
        public Transform                 targetTransform;
    }

    public enum TrajectoryType {
        Linear = 0,
        Parabolic = 1,
    }
    /// <summary>
    /// Sizes the delegate table; it must grow with any new TrajectoryType value.
    /// </summary>
    public const int TrajectoryTypeCount = (int)TrajectoryType.Parabolic + 1;

    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(Throwable));

    public TrajectoryType trajectory;
    
    // telegraph for time update
    private float _time;

    // tmp data for projectile
    private BattleLogic1.InteractionData _interactionData;

    private Vector3 _targetPoint;  // абсолютные точки
    private Vector3 _startPoint;   // нужны для правильного расчета позиции в парабалле
    private Action<Throwable> _hitCallback;
    private Transform _targetTransform;

    public float velocity = 1f;
    public Vector3 targetPoint = Vector3.up;
    public bool overrideDestination = true; // перезаписать точку прицеливания на targetTransform.pos + targetPoint
    public int parabolicAngle = 45;
    public float effectLifeTime = 1f;

    // вижки управления
    private Action<float>[] _trajectoryUpdates = new Action<float>[TrajectoryTypeCount];

    public float timeMove {
        get { return _time; }
    }

    public BattleLogic1.InteractionData interactionData {
        get { return _interactionData; }
    }

    // ---------------------------------------
    // for linear trajectory
    private float _elapsedTime = float.Epsilon;
    /// <summary>
    /// Linear flight ends once the squared travelled distance reaches this squared start-to-target
    /// length, which avoids square roots each frame.
    /// </summary>
    private float _maxLenLineSqr = float.Epsilon;
    private Vector3 _dir;

    // ---------------------------------------
    // for parabolic
    private Vector3 _dirPoint;
    private bool _needMove = true;

    // ---------------------------------------
    // ---------------------------------------
    public Throwable() {
        // Filling the table by enum value lets Update pick the mover with one array index instead
        // of a branch.
        this._trajectoryUpdates[(int)TrajectoryType.Linear] = this._moveLinear;
        this._trajectoryUpdates[(int)TrajectoryType.Parabolic] = this._moveParabolic;
    }

    public void init(ref InitData data) {
        this._interactionData = data.interactionData;

        this._startPoint = data.startPos;
        this.transform.position = this._startPoint;

        this._targetTransform = data.targetTransform;
        // With overrideDestination set, the Inspector targetPoint is a local offset on
        // targetTransform and data.targetPoint is ignored, so targetTransform must be non-null.
        this._targetPoint = this.overrideDestination ? this._targetTransform.TransformPoint(this.targetPoint) : data.targetPoint;

        this._hitCallback = data.hitCallback;

        Vector3 deltaVec = this._targetPoint - this._startPoint;
        this.transform.forward = deltaVec;
        // hack : or make math direction by pivot
        this._dir = deltaVec.normalized;

        if(this.trajectory == TrajectoryType.Linear) {
            _maxLenLineSqr = deltaVec.sqrMagnitude;
            // Flight time is distance over velocity; timeMove exposes it, and the parabolic mover
            // also uses it to measure progress.
            this._time = deltaVec.magnitude / this.velocity ;
        }
        else if(this.trajectory == TrajectoryType.Parabolic) {
            float lenthTraj = deltaVec.magnitude;
            this._time = lenthTraj / this.velocity;

            this._dirPoint = this._dir;
            // The control point lifts the direction by the sine of parabolicAngle and sits half
            // the distance out: start at origin, target (10,0,0) and 30 degrees give (1,0.5,0)*5,
            // that is (5,2.5,0).
            this._dirPoint.y += Mathf.Sin(parabolicAngle * Mathf.Deg2Rad);
            this._dirPoint *= lenthTraj / 2.0f;
            this._dirPoint += this._startPoint;
        }
        else {
            _log.ErrorA("Unknown value={0} in Enum 'Throwable.TrajectoryType'", trajectory);
        }
    }

    public void destroyWithDelay() {
        // Hides the projectile at once while the Destroy call waits effectLifeTime seconds.
        gameObject.active = false;

        UnityEngine.Object.Destroy(gameObject, effectLifeTime);
    }

    // Runtime

    void Update() {
        if(this._needMove) {
            // Once _needMove is false, neither mover runs again, which is what keeps the hit
            // callback to a single call.
            this._trajectoryUpdates[(int)this.trajectory](Time.deltaTime);
        }
    }

    private void _moveLinear(float dTime) {
        this._elapsedTime += dTime;

        Vector3 deltaVec = this._dir * (this._elapsedTime * this.velocity);
        this.transform.position = this._startPoint + deltaVec;

        // Position is set before this test, so the final frame can place the projectile slightly
        // past the target before it stops.
        if(deltaVec.sqrMagnitude >= this._maxLenLineSqr) {
            this._needMove = false;
            if(null != this._hitCallback) {
                this._hitCallback(this);
            }
        }
    }

    private void _moveParabolic(float dTime) {
        if(_needMove) {
            this._elapsedTime += dTime;

            // Progress p is elapsed time over flight time, so the curve is traced at uniform
            // parameter speed and the move ends on the first frame where p exceeds 1.
            float p = this._elapsedTime / this._time;
            this.transform.position = Battle.Geometry.getBezierPoint(ref this._startPoint, ref this._dirPoint, ref this._targetPoint, p);

            if(p > 1) {
                this._needMove = false;
                if(null != this._hitCallback) {
                    this._hitCallback(this);
                }
            }
        }
    }
}
