using System;
using System.Linq;
using UnityEngine;
using Common.Logger;

/// <summary>
/// Path movement on cinematic camera.
/// </summary>
[RequireComponent(typeof(MovableCamera))]
[ExecuteInEditMode]
public class CameraCinematics : MonoBehaviour
{
    private static readonly Logger _log = Logger.get(typeof(CameraCinematics));


    /// <summary>
    /// Camera movement description.
    /// </summary>
    [Serializable]
    public class Movement
    {
        // Enables/disables camera movement. Movement is not started if it is disabled.
        public bool enabled = true;

        // Name of path this camera object moves throuph.
        public string pathName = String.Empty;

        // Camera object to move.
        public GameObject movableObject;

        // Type of easing function to use.
        public Easing.Type easeType;

        // Delay (sec) before starting to move.
        public float delay;

        // Duration of move in seconds.
        public float time;

        // Starting flag. Establishes the state the movement. If set to true then movement is running.
        private bool _isStarted;

        // Cached reference to MovableCamera (if present) on object this movement object associated with.
        private MovableCamera _movableCamera;

        // Flag of completed movement. Set to true when movement is completed.
        private bool _isCompleted;

        // Object of type PathWalker that is responsible for moving camera in this object of type Movement.
        private PathWalker _mover;

        // Path this movement object moving main camera throuph.
        private iTweenPath _path;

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
        /// Mover object instance that performs movement of the object.
        /// </summary>
        public PathWalker walker
        {
            get { return _mover; }
            private set { _mover = value; }
        }

        /// <summary>
        /// Camera movement path.
        /// </summary>
        /// <value>
        /// Camera movement path.
        /// </value>
        /// <remarks>
        /// CameraCinematics automatically finds path when the game is started.
        /// You should call initialize() to re-initialize `path` parameter if you changing it anywhere else.
        /// </remarks>
        public iTweenPath path
        {
            get { return _path; }
            set { _path = value; }
        }

        /// <summary>
        /// Movement object owner instance.
        /// </summary>
        public MonoBehaviour owner
        {
            get;
            private set;
        }

        #region Initialization

        /// <summary>
        /// Finds needed components.
        /// </summary>
        /// <param name="owner">This camera monobehaviour instance.</param>
        public void initialize(MonoBehaviour owner)
        {
            try
            {
                // Paths are looked up only among iTweenPath components on the owner's own
                // GameObject. With duplicate names the first match wins. With no match, path stays
                // null and start() logs and does nothing.
                this.owner = owner;

                // get path
                path = owner.gameObject.GetComponents<iTweenPath>().FirstOrDefault(path => path.pathName == pathName);
            }
            catch (Exception e)
            {
                _log.Error("{0} initialization failed. {1}\\n", GetType(), e.ToString());
            }
        }

        #endregion

        #region Movement control

        /// <summary>
        /// Starts controls movement.
        /// </summary>
        public void start()
        {
            // A disabled movement, or one that fails any check below, never sets isStarted or
            // isCompleted, so the whole flyover can then only be finished through skip().
            if (!enabled) return;

            if (movableObject == null)
            {
                _log.Error("Movable Object parameter is empty. Can't start movement.");
                return;
            }

            if (String.IsNullOrEmpty(pathName))
            {
                _log.Error("'Path Name' parameter is empty. Can't start movement.");
                return;
            }

            if (path == null)
            {
                _log.Error("Path `{0}` not found. Can't start movement.", pathName);
                return;
            }

            // The object jumps to the first node at once. During the walker's delay the updated
            // handler keeps writing walker.position, which start() sets to the path's point at 0,
            // that same first node.
            movableObject.transform.position = path.nodes[0];

            // add controller
            walker = movableObject.AddComponent<PathWalker>();
            if (walker == null)
            {
                _log.Error("Failed to add {0} to the object. Can't start movement.", typeof(PathWalker).ToString());
                return;
            }

            // setup controller
            walker.path = path.getSpline();
            walker.easeType = easeType;
            walker.delay = delay;
            walker.time = time;

            // cache camera behaviour script
            _movableCamera = movableObject.GetComponent<MovableCamera>();
            // register event
            walker.updated += () =>
            {
                // always update postion
                movableObject.transform.position = walker.position;

                // update fov if script is present
                if (_movableCamera != null)
                {
                    _movableCamera.onCameraMove();
                }
            };
            // register event
            walker.completed += () =>
            {
                // Disabling the walker stops its Update, so neither handler runs again.
                // isCompleted is the flag CameraCinematics.LateUpdate polls.
                walker.enabled = false;
                isCompleted = true;
            };

            // start moving
            walker.start();
            isStarted = true;
        }

        /// <summary>
        /// Skips movement to the end.
        /// </summary>
        public void skip()
        {
            // Unlike start(), skip() ignores enabled, so a disabled movement is still placed at
            // its last node and marked completed.
            if (path == null)
            {
                _log.Error("Path `{0}` not found. Cannot move object to the end of path.", pathName);
                return;
            }

            if (movableObject == null)
            {
                _log.Error("Movable object not found. Cannot move object to the end of path.");
                return;
            }

            if (path.nodes.Count < 1)
            {
                _log.Error("Path is empty. Cannot move object to the end of path.");
                return;
            }

            if (walker != null)
            {
                walker.enabled = false;
            }

            movableObject.transform.position = path.nodes[path.nodes.Count - 1];
            isCompleted = true;
        }

        /// <summary>
        /// Sets object to the initial position.
        /// </summary>
        public void init()
        {
            if (path == null)
            {
                _log.Error("Path `{0}` not found. Cannot move object to the end of path.", pathName);
                return;
            }

            if (movableObject == null)
            {
                _log.Error("Movable object not found. Cannot move object to the end of path.");
                return;
            }

            if (path.nodes.Count < 1)
            {
                _log.Error("Path is empty. Cannot move object to the end of path.");
                return;
            }

            // Only the position is reset; isStarted and isCompleted keep their values.
            movableObject.transform.position = path.nodes[0];
        }

        #endregion
    }


    #region Editor parameters _________________________________________________

    private CameraFreeMove _freeCamera;

    public bool autoStart;
    public bool lookAtTarget = true;
    public Movement cameraMovement = new Movement();
    public Movement targetMovement = new Movement();
    
    #endregion


    #region Computed parameters _______________________________________________

    /// <summary>
    /// Main camera that renders scene.
    /// </summary>
    /// <value>
    /// Main camera that renders scene.
    /// </value>
    public GameObject cameraObject
    {
        get { return cameraMovement.movableObject; }
    }

    /// <summary>
    /// Target object main camera is always looking at.
    /// </summary>
    /// <value>
    /// Target object main camera is always looking at.
    /// </value>
    public GameObject targetObject
    {
        get { return targetMovement.movableObject; }
    }

    /// <summary>
    /// Check if cinematic camera movement has been started.
    /// </summary>
    /// <value>
    /// Flag of cinematic camera movement state.
    /// </value>
    public bool isStarted
    {
        get
        {
            // Both movements must be running; one disabled or failed movement keeps this false.
            return cameraMovement != null && cameraMovement.isStarted &&
                    targetMovement != null && targetMovement.isStarted;
        }
    }

    /// <summary>
    /// Check if cinematic camera movement has completed.
    /// </summary>
    /// <value>
    /// Flag of cinematic camera movement state.
    /// </value>
    public bool isCompleted
    {
        get
        {
            return cameraMovement != null && cameraMovement.isCompleted &&
                    targetMovement != null && targetMovement.isCompleted;
        }
    }

    #endregion


    #region Unity events ______________________________________________________

    /// <summary>
    /// Performs initializations.
    /// </summary>
    public void Awake()
    {
        // Optional component; every use below checks it for null.
        _freeCamera = gameObject.GetComponent<CameraFreeMove>();

        if (cameraMovement.movableObject == null)
        {
            // Missing objects fall back to scene lookups by the names CameraFreeMove exposes. Find
            // sees only active objects and returns null otherwise, and start() then logs and skips
            // that movement.
            cameraMovement.movableObject = GameObject.Find(CameraFreeMove.MainCameraName);
        }
        if (targetMovement.movableObject == null)
        {
            targetMovement.movableObject = GameObject.Find(CameraFreeMove.CameraTargetName);
        }

        // initialize resolves each path from this GameObject by pathName; changing pathName later
        // needs another call.
        cameraMovement.initialize(this);
        targetMovement.initialize(this);
    }

    /// <summary>
    /// Starts cinematic.
    /// </summary>
    public void Start()
    {
        if (Application.isPlaying && autoStart && !GameCore.Init)
        {
            _log.Warn("{0}: Path movement autostart enabled. Use this flag only for testing.", gameObject.name);
            // Cleared so that complete() unlocks the unit bars and input for this run.
            Arena.skipStartupCinematics = false;
            start();
        }
    }

    /// <summary>
    /// Moves camera's target to be always looking forward.
    /// </summary>
    public void LateUpdate()
    {
        // In play mode the camera always aims at the target; in the editor only while lookAtTarget
        // is set. In LateUpdate both objects have already been moved by their walkers' Update this
        // frame.
        if (Application.isPlaying || lookAtTarget)
        {
            if (cameraObject != null && targetObject != null)
            {
                cameraObject.transform.LookAt(targetObject.transform.position);
            }
        }

        // check if movement has ended and all objects are stopped
        if (Application.isPlaying && cameraMovement.isCompleted && targetMovement.isCompleted)
        {
            complete();
        }
    }

    #endregion


    #region Public methods ____________________________________________________

    /// <summary>
    /// Starts cinematic camera path movement.
    /// </summary>
    public void start()
    {
        if (Application.isPlaying)
        {
            if (_freeCamera != null)
            {
                // The free camera stays off for the whole flyover; complete() re-enables and
                // re-inits it.
                _freeCamera.enabled = false;
            }
            cameraMovement.start();
            targetMovement.start();
        }
    }

    /// <summary>
    /// Skips path movement to the end.
    /// </summary>
    /// <remarks>
    /// Moves all objects (without easing and animation) to the end of their path.
    /// </remarks>
    public void skip()
    {
        if (Application.isPlaying)
        {
            if (_freeCamera != null)
            {
                _freeCamera.enabled = false;
            }
            cameraMovement.skip();
            targetMovement.skip();

            // Completes at once instead of waiting for LateUpdate to see both completed flags.
            complete();
        }
    }

    /// <summary>
    /// Sets all objects to the initial position.
    /// </summary>
    /// <remarks>
    /// Put all objects (without easing and animation) to the start of their path.
    /// </remarks>
    public void init()
    {
        // The free camera is turned off even outside play mode, while the objects are moved only
        // while playing.
        if (_freeCamera != null)
        {
            _freeCamera.enabled = false;
        }
        if (Application.isPlaying)
        {
            cameraMovement.init();
            targetMovement.init();
        }
    }

    /// <summary>
    /// Cleans up.
    /// </summary>
    public void complete()
    {
        if (Application.isPlaying)
        {
            Gui.TutorialManager.Singleton.ShowNext();

            if (_freeCamera != null)
            {
                _freeCamera.enabled = true;
                _freeCamera.Init();
            }

            var arena = GameCore.getSession() != null ? GameCore.getSession().arena : null;
            // Tutorial battles skip this block: bars and input stay as they are and
            // onCompleteCinematicCamera is not called here.
            if (null != arena && !arena.bl.isTutorialBattle)
            {
                // When Arena.skipStartupCinematics is set, bars and input are left as they are;
                // the battle is still notified below.
                if (!Arena.skipStartupCinematics)
                {
                    arena.setLockUnitBars(false);
                    arena.setBlockInput(false);
                }
                if (arena.bl != null)
                {
                    arena.bl.onCompleteCinematicCamera();
                }
            }
            // Disabling stops LateUpdate, so complete() does not run again on later frames once
            // both movements are done or skip() has finished them.
            enabled = false;
        }
    }

    #endregion
}
