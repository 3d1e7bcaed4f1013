using System;
using UnityEngine;

/// <summary>
/// Path walker.
/// </summary>
/// <remarks>
/// WARNING: Scripts should not be added to a parent GameObject, but should rather be added to its Child GameObjects.
///          Actually, this script can be added to anything, but NGUI and other UI widgets won't reposition properly
///          if they are used with a script that can change the gameObject.transform.
/// </remarks>
public class PathWalker : MonoBehaviour
{
    #region Private fields and properties _____________________________________

    /// <summary>
    /// Path to walk through.
    /// </summary>
    private IPath _path;

    /// <summary>
    /// Easing type.
    /// </summary>
    private Easing.Type _easeType;

    /// <summary>
    /// The delay in time before the movement begins.
    /// </summary>
    private float _delay;

    /// <summary>
    /// Movement duration.
    /// </summary>
    private float _time;

    /// <summary>
    /// Starting flag. Establishes the state the movement.
    /// </summary>
    private bool _isStarted;

    /// <summary>
    /// Flag of completed movement. Set to true when movement is completed.
    /// </summary>
    private bool _isCompleted;

    /// <summary>
    /// Object that performs easing.
    /// </summary>
    private Easing.Easer _easer;

    /// <summary>
    /// Running path duration (pause does not count).
    /// </summary>
    private float _runningTime;

    /// <summary>
    /// Position that is on the path.
    /// </summary>
    private Vector3 _position = Vector3.zero;

    #endregion


    #region Events ____________________________________________________________

    public event Action started;
    public event Action updated;
    public event Action completed;

    #endregion


    #region Public properties _________________________________________________

    /// <summary>
    /// Path to walk through.
    /// </summary>
    /// <value>
    /// Path to walk through.
    /// </value>
    public IPath path
    {
        get { return _path; }
        set { _path = value; }
    }

    /// <summary>
    /// Easing type.
    /// </summary>
    /// <value>
    /// Easing type.
    /// </value>
    public Easing.Type easeType
    {
        get { return _easeType; }
        set {
            _easeType = value;
            // Changing easeType swaps the easer at once; Update reads only _easer.
            _easer = Easing.GetEaser(_easeType);
        }
    }

    /// <summary>
    /// The delay in time, before the movement begining.
    /// </summary>
    /// <value>
    /// The delay in seconds.
    /// </value>
    public float delay
    {
        get { return _delay; }
        set { _delay = value; }
    }

    /// <summary>
    /// Path travel duration.
    /// </summary>
    /// <value>
    /// The time on wich the movemrnet will end.
    /// </value>
    public float time
    {
        get { return _time; }
        set { _time = value; }
    }

    /// <summary>
    /// Flag of initiated movement. Set to true when movement is started.
    /// </summary>
    /// <value>
    /// Value of internal `_isStarted` variable.
    /// </value>
    /// <remarks>
    /// Can be set only inside this class.
    /// </remarks>
    public bool isStarted
    {
        get { return _isStarted; }
        private set { _isStarted = value; }
    }

    /// <summary>
    /// Flag of completed movement. Set to true when movement is completed.
    /// </summary>
    /// <value>
    /// Value of internal `_isCompleted` variable.
    /// </value>
    /// <remarks>
    /// Can be set only inside this class.
    /// </remarks>
    public bool isCompleted
    {
        get { return _isCompleted; }
        private set { _isCompleted = value; }
    }

    /// <summary>
    /// Position that is on the path.
    /// </summary>
    /// <value>
    /// Object position.
    /// </value>
    public Vector3 position
    {
        get { return _position; }
        private set { _position = value; }
    }

    #endregion


    #region Public methods ____________________________________________________

    /// <summary>
    /// Starts movement.
    /// </summary>
    public void start()
    {
        isStarted = true;
        _easer = Easing.GetEaser(_easeType);
        // Until the delay has passed, Update leaves position here, at the path start.
        position = path.getPoint(0);

        if (started != null)
        {
            started();
        }
    }

    #endregion


    #region Unity interface ___________________________________________________

    /// <summary>
    /// Moves transform through the path.
    /// </summary>
    public void Update()
    {
        // Once completed, Update does nothing and no event fires again.
        if (!isStarted || isCompleted) return;

        // Running time includes the delay. Example: delay 1, time 4; at 3 s the raw progress is (3
        // - 1) / 4 = 0.5 before easing, and completion fires on the first frame at or past 5 s.
        _runningTime += Time.deltaTime;
        // The division only runs once running time is past the delay, so with time 0 it gives
        // +Infinity, which Clamp01 turns into 1 and the walker jumps to the end.
        if (_runningTime > delay)
        {
            // calculate position of our object on the path
            var t = _easer(0f, 1f, Mathf.Clamp01((_runningTime - delay) / time));
            // getPointMod clamps t again and may write it back through ref; t is not used after
            // this.
            position = path.getPointMod(ref t);
        }

        // update position
        if (updated != null)
        {
            // updated fires every frame, also during the delay, so listeners can copy position
            // each frame.
            updated();
        }

        // check if we've reached the end of the path
        if (_runningTime >= time + delay)
        {
            // The flag is set before completed fires, so a handler already sees isCompleted true.
            isCompleted = true;

            if (completed != null)
            {
                completed();
            }
        }
    }

    #endregion
}
