/*
 * Drives the main camera around a target object from player input in two modes. In the normal mode
 * each LateUpdate first rescales zoom and angle when the screen switches between windowed and
 * fullscreen. It then reads mouse, arrow keys and the arena form's rotation buttons into a move
 * and an angle, clamps them to the active settings and rebuilds the camera from its start pose,
 * optionally placing the target along a LinearPath, orbiting it and sliding along the view
 * direction. When bCameraLimitsOff is set, input instead moves camera and target freely without
 * clamping. Init, called from Start, records the start pose and finds the target.
 */
using System;
using System.Linq;

using UnityEngine;

using Common.Logger;

[ExecuteInEditMode]
[RequireComponent(typeof(CameraEventAnimation))]
[RequireComponent(typeof(MovableCamera))]
public class CameraFreeMove : MonoBehaviour
{
	#region Logger
	private static readonly Logger _log = Logger.get(typeof(CameraFreeMove));
	#endregion

	/// <summary>
	/// One set of tuning values per screen mode; move is clamped to [-zoomLimitOut, zoomLimitIn]
	/// and angle to [-angleLimitRight, angleLimitLeft].
	/// </summary>
	[Serializable]
	public class CameraSettings
	{
		public float moveSpeed       = 8f;     // Speed movement with button "Forward/Back"
		public float rotateSpeed     = 20f;    // Speed movement with button "Left/Right"
		public float mouseHorSpeed   = 2f;     // Speed of horizontal movement with mouse
		public float mouseVerSpeed   = 2f;     // Speed of vertical movement with mouse
		public float zoomLimitIn     = 5f;     // Limit of maximum zoom
		public float zoomLimitOut;             // Limit of minimum zoom
		public float angleLimitLeft  = 30f;    // Limit maximum angle
		public float angleLimitRight = 30f;    // Limit minimum angle
		public bool  cameraStartPosZoomLimitIn;
	}
	[Serializable]
	public class LineMovement
	{
		/// <summary>
		/// When true the target follows the path in both screen modes; when false only in
		/// fullscreen.
		/// </summary>
		public bool moveTargetFolAllScreenSettings = false;
		LinearPath _path = null;
		MonoBehaviour _owner = null;
		public string pathName = string.Empty;
	
		#region Properties
		public LinearPath path
		{
			get
			{
				return _path;
			}
			set
			{
				_path = value;
			}
		}

		public MonoBehaviour owner
		{
			get
			{
				return _owner;
			}
			private set
			{
				_owner = value;
			}
		}                                                
		#endregion

		#region Functions
		/// <summary>
		/// Picks the first LinearPath on the owner's object whose pathName matches, so path stays
		/// null when none matches; exceptions are logged rather than thrown, and start() still
		/// runs.
		/// </summary>
		public void initialize(MonoBehaviour owner)
		{
			try
			{
				this.owner = owner;
				this.path = owner.gameObject.GetComponents<LinearPath>().FirstOrDefault((LinearPath path) => { return path.pathName == pathName; });
			}
			catch (Exception ex)
			{
				CameraFreeMove._log.Error("{0} initialization failed. {1}\\n", this.GetType(), ex.ToString());
			}
			start();
		}

		/// <summary>
		/// Builds the line that _updateCameraPosition samples with getPoint.
		/// </summary>
		public void start()
		{
			if (null != path)
			{
				path.line = path.getLine();
			}
		}
		#endregion
	}

	#region PublicMembers
	public static readonly string MainCameraName   = "Main Camera";
	/// <summary>
	/// Looked up with GameObject.Find to locate the orbit target; CameraEventAnimation uses the
	/// same name.
	/// </summary>
	public static readonly string CameraTargetName = "CameraTarget";
	public static readonly string TutorialCam_1 = "TutorialCam_1";
	public static readonly string TutorialTar_1 = "TutorialTar_1";
	public static readonly string TutorialCam_2 = "TutorialCam_2";
	public static readonly string TutorialTar_2 = "TutorialTar_2";
	public static readonly string TutorialCam_3 = "TutorialCam_3";
	public static readonly string TutorialTar_3 = "TutorialTar_3";
	public static readonly string TutorialCam_4 = "TutorialCam_4";
	public static readonly string TutorialTar_4 = "TutorialTar_4";
	public static readonly string TutorialCam_5 = "TutorialCam_5";
	public static readonly string TutorialTar_5 = "TutorialTar_5";
	public static readonly string TutorialCam_6 = "TutorialCam_6";
	public static readonly string TutorialTar_6 = "TutorialTar_6";
	#endregion

	#region PublicMembersSettings
	public CameraSettings normalSettings = new CameraSettings();
	public CameraSettings fullscreenSettings = new CameraSettings();
	public LineMovement targetMovementFullScreen = new LineMovement();
	#endregion

	#region PrivateMembers
	private CameraSettings      _activeSettings;        // Current settings.
	private GameObject          _cameraTarget;          // Camera target.
	private MovableCamera       _movableCamera;         // Attached movable camera.
	/// <summary>
	/// Every normal-mode rebuild restarts from this pose, so _currentMove and _currentAngle are
	/// absolute offsets, not increments.
	/// </summary>
	private UnityEngine.Vector3 _startPos;              // Base camera position.
	private UnityEngine.Quaternion _startRot;           // Base camera orientation.
	private float               _currentMove;           // Current shift. [0..1]
	private float               _currentAngle;          // Current rotation.
	/// <summary>
	/// Captured on entering fullscreen and restored on leaving it or when bCameraLimitsOff is set.
	/// </summary>
	private UnityEngine.Vector3 _storedTargetPosition;  // Stored target position during zoom switching.
	private float               _storedMove;            // Stored shift during zoom switching.
	private float               _fInOutDistance = 0;

	private bool                    _wasFullscreen;     // Flag of our zoom state.
	private bool                    _needUpdate;        // Flag of moving state.
	private bool                    _bMoveCameraToInZoomLimit;
	private CameraCinematics		_cameraCinematics = null;
	private bool					_bCameraLimitsOff = false;
	private bool bMoveCameraToInZoomLimit
	{
		get
		{
			return _bMoveCameraToInZoomLimit;
		}
		set
		{
			_bMoveCameraToInZoomLimit = value;
		}
	}
	private CameraCinematics cameraCinematics
	{
		get
		{
			return _cameraCinematics;
		}
		set
		{
			_cameraCinematics = value;
		}
	}
	public bool bCameraLimitsOff
	{
		get
		{
			return _bCameraLimitsOff;
		}
		// Setting either value puts the target back at its stored position and forces a rebuild.
		set
		{
			_bCameraLimitsOff = value;
			_cameraTarget.transform.position = _storedTargetPosition;
			_needUpdate = true;
		}
	}
	#endregion

	/// <summary>
	/// The constructor sets this true; while it is true and GameCore.Init is set, normal-mode input
	/// is ignored, but the camera is still rebuilt.
	/// </summary>
	public bool lockUserMoved { get; set; }
	public CameraFreeMove()
	{
		lockUserMoved = true;
	}

	#region Messages
	internal void Awake()
	{
		_movableCamera = GetComponent<MovableCamera>();
	}

	internal void OnDestroy()
	{
	}

	internal void LateUpdate()
	{
		// Settings are chosen before input, so a screen-mode change is applied before clamping.
		_selectCameraSettings();
		_processUserInput();
	}

	internal void Start()
	{
		Init();
	}
	#endregion

	#region Functions
	public void Init()
	{
		_initializeCamera();
		targetMovementFullScreen.initialize(this);
	}
	#endregion
	#region InternalFuncations
	// Initialize camera parameters.
	private void _initializeCamera()
	{
		// This pose becomes the base for all later rebuilds.
		_startPos = gameObject.transform.position;
		_startRot = gameObject.transform.rotation;
		_currentMove = 0.0f;
		_storedMove = _currentMove;
		_currentAngle = 0.0f;
		_cameraTarget = GameObject.Find(CameraTargetName);
		if (null != _cameraTarget)
		{
			gameObject.transform.LookAt(_cameraTarget.transform);
			_storedTargetPosition = _cameraTarget.transform.position;
		}
		_wasFullscreen = Screen.fullScreen;
		if (_wasFullscreen == true)
		{
			_activeSettings = fullscreenSettings;
		} else
		{
			_activeSettings = normalSettings;
		}
		_cameraCinematics = this.gameObject.GetComponent<CameraCinematics>();
		if(_activeSettings.cameraStartPosZoomLimitIn)
		{
			if (enabled == true)
			{
				bMoveCameraToInZoomLimit = true;
			}
		}
		// Equals the width of the zoom clamp range, used to map the move value onto
		// the target path.
		_fInOutDistance = Vector3.Distance(_activeSettings.zoomLimitIn * this.transform.forward, -_activeSettings.zoomLimitOut * this.transform.forward);
		_needUpdate = true;
	}

	// Clamp movement.
	private void _applyMovementLimits()
	{
		if (_activeSettings != null)
		{// Setup zoom limit.
			// Move and angle are clamped only here, after input and before the rebuild.
			if (_currentMove > _activeSettings.zoomLimitIn)
			{
				_currentMove = _activeSettings.zoomLimitIn;
			}
			if (_currentMove < -_activeSettings.zoomLimitOut)
			{
				_currentMove = -_activeSettings.zoomLimitOut;
			}
			// Setup rotate horizontal limit.
			if (_currentAngle > _activeSettings.angleLimitLeft)
			{
				_currentAngle = _activeSettings.angleLimitLeft;
			}
			if (_currentAngle < -_activeSettings.angleLimitRight)
			{ _currentAngle = -_activeSettings.angleLimitRight; }
		}
	}

	// Apply movements.
	private void _updateCameraPosition()
	{
		if (_needUpdate)
		{ // Setup start position.
			// Reset to the base pose, then apply the target, angle and move from scratch.
			gameObject.transform.position = _startPos;
			gameObject.transform.rotation = _startRot;
			if (null != _cameraTarget)
			{
				if (targetMovementFullScreen.moveTargetFolAllScreenSettings == true)
				{
					if (targetMovementFullScreen.path != null)
					{
						// Path parameter is move divided by the range width: with zoomLimitIn 5
						// and zoomLimitOut 10 the width is 15, so clamped moves map to about -0.67
						// to 0.33.
						_cameraTarget.transform.position = targetMovementFullScreen.path.line.getPoint(this._currentMove / this._fInOutDistance);
					}
				}
				else if(Screen.fullScreen == true)
				{
					if (targetMovementFullScreen.path != null)
					{
						_cameraTarget.transform.position = targetMovementFullScreen.path.line.getPoint(this._currentMove / this._fInOutDistance);
					}
				}


				// Rotate relative to target.
				gameObject.transform.LookAt(_cameraTarget.transform);
				// Orbits about world up through the target by _currentAngle degrees, then slides
				// along the new view direction, so a positive move goes toward the target.
				gameObject.transform.RotateAround(_cameraTarget.transform.position, Vector3.up, _currentAngle);

				Vector3 newPos = gameObject.transform.position;
				newPos += transform.forward * _currentMove;
				gameObject.transform.position = newPos;
			}
		}
		// Notifies MovableCamera every frame, even when no rebuild happened.
		_movableCamera.onCameraMove();
		_needUpdate = false;
	}

	// Get players output and change camera.

	private void _processUserInputNoCheat()
	{ 
		// Check for battle.
		Gui.Form form = Gui.Manager.Singleton.GetFocusForm();
		// Input only counts while the arena form has focus and camera flying is enabled.
		if (!(form is Gui.ArenaForm))
		{
			return;
		}
		if (!GameSettings.GetBoolOption(GameSettings.Options.CAMERA_FLY))
		{
			return;
		}
		// Mouse pressed middle.
		// Mouse rotate along ground plane (parallel to XZ)
		if (Input.GetMouseButton(2))
		{
			// Middle-drag: horizontal mouse orbits and vertical mouse zooms.
			_currentAngle += Input.GetAxis("Mouse X") * _activeSettings.mouseHorSpeed;
			_currentMove += Input.GetAxis("Mouse Y") * _activeSettings.mouseVerSpeed;
			_needUpdate = true;
		}
		// Camera returned to etalon position.
		if (Input.GetKeyDown(KeyCode.Home))
		{
			gameObject.transform.position = _startPos;
			gameObject.transform.rotation = _startRot;
			// Home sets move to zoomLimitOut and angle to half of left minus right, which is 0
			// when both angle limits are equal.
			_currentMove = _activeSettings.zoomLimitOut;
			_currentAngle = (_activeSettings.angleLimitLeft - _activeSettings.angleLimitRight) / 2.0f;
			_needUpdate = true;
		}
		// Keyboard buttons pressed.
		// Forward.
		if (Input.GetKey(KeyCode.UpArrow) || OtherInputKey(KeyCode.UpArrow))
		{
			// Arrow input scales by frame time, so moveSpeed is units per second and rotateSpeed
			// degrees per second.
			_currentMove += _activeSettings.moveSpeed * Time.deltaTime;
			_needUpdate = true;
		}
		// Backward.
		if (Input.GetKey(KeyCode.DownArrow) || OtherInputKey(KeyCode.DownArrow))
		{
			_currentMove -= _activeSettings.moveSpeed * Time.deltaTime;
			_needUpdate = true;
		}
		// Left.
		if (Input.GetKey(KeyCode.LeftArrow) || OtherInputKey(KeyCode.LeftArrow))
		{
			_currentAngle += _activeSettings.rotateSpeed * Time.deltaTime;
			_needUpdate = true;
		}
		// Right.
		if (Input.GetKey(KeyCode.RightArrow) || OtherInputKey(KeyCode.RightArrow))
		{
			_currentAngle -= _activeSettings.rotateSpeed * Time.deltaTime;
			_needUpdate = true;
		}
	}

	private void _processUserInput()
	{
		// Limits-off mode skips clamping and _updateCameraPosition, and with it the MovableCamera
		// notification.
		if (_bCameraLimitsOff == true)
		{
			_processUserInputCheat();
		}
		else
		{
			if (!lockUserMoved || !GameCore.Init)
			{
				_processUserInputNoCheat();
			}
			// Apply params.
			_applyMovementLimits();
			_updateCameraPosition();
		}
	}

	private void _processUserInputCheat()
	{
		float fDeltaX = 0;
		float fDeltaY = 0;
		float fDeltaZ = 0;
		float fDeltaH = 0;
		// Mouse pressed right.
		// Rotate along ground plane (parallel to XZ) and move (forwar/backward, left/right).
		if (Input.GetMouseButton(1))
		{
			// Forward.
			if (Input.GetKey(KeyCode.UpArrow))
			{
				fDeltaZ += _activeSettings.moveSpeed * Time.deltaTime;
				_needUpdate = true;
			}
			// Backward.
			if (Input.GetKey(KeyCode.DownArrow))
			{
				fDeltaZ -= _activeSettings.moveSpeed * Time.deltaTime;
				_needUpdate = true;
			}
			// Right.
			if (Input.GetKey(KeyCode.RightArrow))
			{
				fDeltaH += _activeSettings.moveSpeed * Time.deltaTime;
				_needUpdate = true;
			}
			// Left.
			if (Input.GetKey(KeyCode.LeftArrow))
			{
				fDeltaH -= _activeSettings.moveSpeed * Time.deltaTime;
				_needUpdate = true;
			}
			fDeltaY += Input.GetAxis("Mouse X") * _activeSettings.mouseVerSpeed;
			fDeltaX -= Input.GetAxis("Mouse Y") * _activeSettings.mouseHorSpeed;
			// Holding the right button alone forces an update every frame.
			_needUpdate = true;
		}
		if (_needUpdate)
		{
			UnityEngine.Vector3 sCenter = gameObject.transform.position;
			
			// Rotate relative to target and Apply transform
			gameObject.transform.LookAt(_cameraTarget.transform);
		
			// Target rotates about the camera position: Mouse X turns it around camera up, Mouse Y
			// around camera right with the sign inverted.
			_cameraTarget.transform.RotateAround(sCenter, gameObject.transform.up, fDeltaY);
			_cameraTarget.transform.RotateAround(sCenter, gameObject.transform.right, fDeltaX);

			UnityEngine.Vector3 newPos = gameObject.transform.position;
			newPos += transform.forward * fDeltaZ; // forvard zoom
			newPos += transform.right * fDeltaH;
			gameObject.transform.position = newPos;
			
			// Apply parall transform
			UnityEngine.Vector3 targPos = _cameraTarget.transform.position;
			// Target gets the same offset as the camera, so their separation is kept.
			targPos += transform.forward * fDeltaZ; // forvard zoom
			targPos += transform.right * fDeltaH;
			_cameraTarget.transform.position = targPos;
		}
		_needUpdate = false;
	}

	private void _selectCameraSettings()
	{
		bool isFullscreen = Screen.fullScreen;
		// Runs only on the frame the screen mode changes.
		if (isFullscreen != _wasFullscreen)
		{ // Toggle arrays.
			CameraSettings pOldValue = null;
			CameraSettings pNewValue = null;
			if (isFullscreen == true)
			{
				_activeSettings = fullscreenSettings;
				pOldValue = normalSettings;
				pNewValue = fullscreenSettings;
				// Windowed move and target position are kept so leaving fullscreen can restore
				// them.
				_storedMove = _currentMove;
				_storedTargetPosition = _cameraTarget.transform.position;
			} else
			{
				_activeSettings = normalSettings;
				pOldValue = fullscreenSettings;
				pNewValue = normalSettings;
			}
			// Convert zoom to 0..1 with prev. settings.
			if (pOldValue.zoomLimitIn > -pOldValue.zoomLimitOut)
			{ // Normalize current value.
				float fTemp = pOldValue.zoomLimitIn - _currentMove;
				fTemp /= pOldValue.zoomLimitIn + pOldValue.zoomLimitOut;
				// Apply new values.
				fTemp *= pNewValue.zoomLimitIn + pNewValue.zoomLimitOut;
				_currentMove = pNewValue.zoomLimitIn - fTemp;
				// The rescaled move is then overridden: fullscreen with cameraStartPosZoomLimitIn
				// snaps it to zoomLimitIn, and leaving fullscreen restores the stored move and
				// target.
				if (isFullscreen == true)
				{
					if (_activeSettings.cameraStartPosZoomLimitIn == true)
					{
						_currentMove = _activeSettings.zoomLimitIn;
					}
				} else
				{
					_currentMove = _storedMove;
					_cameraTarget.transform.position = _storedTargetPosition;
				}
			}
			if (pOldValue.angleLimitLeft > -pOldValue.angleLimitRight)
			{ // Normalize current value.
				// Example: old limits 30/30 with angle 0 give 0.5; new left 20 and right 40 give
				// 0.5 * 60 = 30, so the angle becomes 40 - 30 = 10.
				float fTemp = pOldValue.angleLimitRight - _currentAngle;
				fTemp /= pOldValue.angleLimitLeft + pOldValue.angleLimitRight;
				fTemp *= pNewValue.angleLimitLeft + pNewValue.angleLimitRight;
			
				_currentAngle = pNewValue.angleLimitRight - fTemp;
			}
			// Path mapping width is recomputed from the new settings.
			_fInOutDistance = Vector3.Distance(_activeSettings.zoomLimitIn * this.transform.forward, -_activeSettings.zoomLimitOut * this.transform.forward);
			_wasFullscreen = isFullscreen;
			_needUpdate = true;
		}
	}

	private bool OtherInputKey(KeyCode iKeyCode)
	{
		bool bResult = false;
		// Without an arena form every key reads as not pressed.
		Gui.Form gui_frm = Gui.Manager.Singleton.FindForm("ArenaForm");
		Gui.ArenaForm gui_form = gui_frm as Gui.ArenaForm;
		if(gui_form!=null)
		{
			// Bits of RotationKeyState: 0 left, 1 right, 2 up, 4 down; a state of 5 means left and
			// up.
			short iRotationKeyState = gui_form.RotationKeyState;
			switch(iKeyCode)
			{
				case KeyCode.UpArrow:
				bResult = (iRotationKeyState & (1 << 2)) > 0;
				break;
				case KeyCode.DownArrow:
				bResult = (iRotationKeyState & (1 << 4)) > 0;
				break;
				case KeyCode.LeftArrow:
				bResult = (iRotationKeyState & (1 << 0)) > 0;
				break;
				case KeyCode.RightArrow:
				bResult = (iRotationKeyState & (1 << 1)) > 0;
				break;
			}
		}
		return bResult;
	}
	#endregion
}
