/*
 * Pans the island camera over the ground from one-finger drags, lets it coast after release, and
 * can snap or glide it to look at a point. Update does one thing per frame. A running glide comes
 * first and returns early. Otherwise the drag state is refreshed from touches, and either drag
 * offsets or fading inertia go to move. Every position change goes through onCameraMove, which
 * pulls the camera back toward the bounds collider before the base handler runs.
 */
using UnityEngine;

using _Log = Common.Logger.Logger;

/// <summary>
/// Adventure camera is the camera used for moving on the island, while
/// games and rounds are being selected.
/// </summary>
[ExecuteInEditMode]
public class AdventureCameraMove : MovableCamera
{
    /// <summary>
    /// Touch position from the previous drag frame, used as the second point of the ground offset.
    /// </summary>
    private Vector3 _lastMousePos;
    /// <summary>
    /// Last ground offset from a drag frame; coasting replays it scaled down, and zero means no
    /// coasting.
    /// </summary>
    private Vector3 _initialImpulse;
    /// <summary>
    /// Seconds of coasting so far; it is reset on every drag frame that moved.
    /// </summary>
    private float _timeAccumulator;

    private Collider _ground;
    private Collider _bounds;

    private Camera _camera;

    public bool alowDragging = true;
    public string boundsColliderName = "camera_yard";
    public string groundColliderName = "camera_ground";
    /// <summary>
    /// Shape value handed to Ease.Exponential for the coasting falloff; decelerationTime is how
    /// many seconds coasting lasts.
    /// </summary>
    public float decelerationParam = -1;
    public float decelerationTime = 1;
    /// <summary>
    /// Seconds an easingMoveTo glide takes.
    /// </summary>
    public float easingMoveTime = 1;

    private Easing.Easer _moveEaser;
    private Vector3 _moveFrom;
    private Vector3 _moveTo;
    private float _moveTime;
    private System.Action _moveCallback;

    private static new _Log _Log = _Log.get(typeof(AdventureCameraMove));

    public bool isDragging { get; private set; }
    public bool isInert { get { return _initialImpulse.magnitude != 0 && _timeAccumulator < decelerationTime; } }
    /// <summary>
    /// &amp;&amp; binds tighter than ||, so this is true while the finger moved during a drag, or
    /// while coasting.
    /// </summary>
    public bool isMoving { get { return isDragging && _lastMousePos != Input.mousePosition || isInert; } }

    void Awake()
    {
        base.Awake();

        _camera = GetComponent<Camera>();

        // Without the camera's own collider, _keepInBounds never corrects the position.
        if (collider == null)
        {
            _Log.Error("Camera collider is missing.");
        }

        // The colliders are looked up by object name, so those objects must exist when Awake runs.
        var boundsGO = GameObject.Find(boundsColliderName);
        if (boundsGO != null)
        {
            _bounds = boundsGO.collider;
        }
        else
        {
            _Log.Error(string.Format("Camera movement bounds collider \"{0}\" not found.", boundsColliderName));
        }

        var groundGO = GameObject.Find(groundColliderName);
        if (groundGO != null)
        {
            _ground = groundGO.collider;
        }
        else
        {
            _Log.Error(string.Format("Camera ground collider \"{0}\" not found.", groundColliderName));
        }
    }

    void Start()
    {
        base.Start();
    }

    void Update()
    {
        if (_moveEaser != null)
        {
            // An easingMoveTo glide owns the camera until it ends; then its callback runs.
            _moveTime += Time.deltaTime;
            float t = Mathf.Clamp01(_moveTime / easingMoveTime);
            // Only x and z are eased; the height stays as it is.
            transform.position = new Vector3(_moveEaser(_moveFrom.x, _moveTo.x, t), transform.position.y, _moveEaser(_moveFrom.z, _moveTo.z, t));
            onCameraMove();
            if (t >= 1)
            {
                _moveEaser = null;
                // The field is cleared before the call so the callback can start a new glide
                // without it being wiped.
                System.Action callback = _moveCallback;
                _moveCallback = null;
                if (callback != null)
                {
                    callback();
                }
            }
            // Touches are ignored for as long as a glide runs.
            return;
        }

        if (isDragging)
        {
            // A drag lasts only while exactly one touch exists and it has not ended; a second
            // finger ends it.
            isDragging = Input.touches.Length == 1
                && Input.touches[0].phase != TouchPhase.Ended
                && Input.touches[0].phase != TouchPhase.Canceled;
        }
        else
        {
            // A new drag starts only on the Began phase of a single touch, and only over the
            // location form when a Location exists.
            isDragging = alowDragging
                && (Location.instance == null || Gui.Manager.Singleton.OverWidget == Location.instance.form)
                && Input.touches.Length == 1
                && Input.touches[0].phase == TouchPhase.Began;
            if (isDragging)
            {
                // The GUI y axis runs downward, so the touch y is flipped against the screen
                // height.
                Gui.Manager.Singleton.UpdateMousePosition(new Geom2d.Vector(Input.touches[0].position.x, Screen.height - Input.touches[0].position.y));
                _lastMousePos = Input.touches[0].position;
            }
        }

        if (isDragging)
        {
            // Ground-plane offset between the current and previous touch points; because it is
            // measured on the ground, the map follows the finger. A miss on either ray gives no
            // offset for that step.
            Vector3 currentPoint, lastPoint;
            _initialImpulse = _raycastFromScreen(Input.mousePosition, out currentPoint) && _raycastFromScreen(_lastMousePos, out lastPoint)
                ? currentPoint - lastPoint : Vector3.zero;
            if (_initialImpulse.magnitude != 0)
            {
                _timeAccumulator = 0;
                // move subtracts the offset, so the camera shifts against the finger and the
                // touched ground stays under it.
                move(_initialImpulse);
            }
            _lastMousePos = Input.touches[0].position;
        }
        else if (isInert)
        {
            _timeAccumulator += Time.deltaTime;
            // Each frame applies the impulse times one minus the eased fraction; at
            // decelerationTime isInert turns false and coasting stops.
            move(_initialImpulse * (1 - Ease.Exponential(decelerationParam, _timeAccumulator / decelerationTime)));
        }
    }

    public void move(Vector3 distance)
    {
        transform.position = new Vector3(transform.position.x - distance.x, transform.position.y, transform.position.z - distance.z);
        onCameraMove();
    }

    public void moveTo(Vector3 position)
    {
        _initialImpulse = Vector3.zero;
        // The camera sits back in z by height over √3; at height 6 that is about 3.46 short of the
        // target z.
        transform.position = new Vector3(position.x, transform.position.y, position.z - transform.position.y / (float)System.Math.Sqrt(3));
        onCameraMove();
    }

    /// <summary>
    /// Glides the camera, as moveTo places it, to look at position over easingMoveTime seconds
    /// along the easeType curve, then calls callback.
    /// </summary>
    public void easingMoveTo(Easing.Type easeType, Vector3 position, System.Action callback)
    {
        _initialImpulse = Vector3.zero;
        _moveFrom = transform.position;
        _moveTo = new Vector3(position.x, transform.position.y, position.z - transform.position.y / (float)System.Math.Sqrt(3));
        _moveEaser = Easing.GetEaser(easeType);
        _moveTime = 0;
        _moveCallback = callback;
    }

    public void onCameraMove()
    {
        _keepInBounds();
        base.onCameraMove();
    }

    private void _keepInBounds()
    {
        // The bounds are checked by box intersection; the camera is clamped to the closest point
        // and then checked again through onCameraMove.
        if (_bounds != null && collider != null && !collider.bounds.Intersects(_bounds.bounds))
        {
            transform.position = _bounds.ClosestPointOnBounds(transform.position);
            onCameraMove();
        }
    }

    private bool _raycastFromScreen(Vector3 screenCoordinates, out Vector3 point)
    {
        RaycastHit hitInfo;
        if (_ground != null && _ground.Raycast(_camera.ScreenPointToRay(screenCoordinates), out hitInfo, System.Single.PositiveInfinity))
        {
            point = hitInfo.point;
            return true;
        }
        else
        {
            point = Vector3.zero;
            return false;
        }
    }
}
