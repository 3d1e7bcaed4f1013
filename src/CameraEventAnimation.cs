/*
 * Plays short camera flights for two events, a player switch and a unit death, by moving the
 * camera and its target object toward a point and then back, unless it is a switch-player flight
 * with CameraSwitchPlayerNewVersion set. A public Play call records start and end positions,
 * disables free movement and sets _isPlaying. Update then runs the current stage delegate each
 * frame, re-aims the camera at the target and notifies MovableCamera. Wait holds for a delay,
 * Drive eases positions and field of view over flyTime, and after the last leg free movement is
 * re-enabled and the stored callback fires once. Awake must run before any Play call, since it
 * finds the target and components and builds the stage table.
 */
using UnityEngine;

using Common;
using System;

public class CameraEventAnimation : MonoBehaviour
{
	#region Settings
	#region Switch Player
	/// <summary>
	/// Times are in seconds; ZOOM and NORMAL are the field-of-view values that Drive lerps between.
	/// </summary>
	private const float SP_DELAY_ON_ENABLE = 0.2f;
	private const float SP_DELAY_ON_POINT = 0.1f;
	private const int SP_ZOOM_STATE = 45;
	private const int SP_NORMAL_STATE = 45;
	private const float SP__FLY_TIME = 1.2f;
	#endregion //SP ENDS HERE

	#region Unit Death
	private const float UD_DELAY_ON_ENABLE = 0.15f;
	private const float UD_DELAY_ON_POINT = 0.4f;
	private const int UD_ZOOM_STATE = 15;
	private const int UD_NORMAL_STATE = 45;
	/// <summary>
	/// Only every third PlayDeathUnitAnimation call, starting with the first, may play.
	/// </summary>
	private const int UD_PLAY_ANIMATION_NUMBER = 3;
	private const float UD_FLY_TIME = 1.2f;
	#endregion //UD ENDS HERE

	#endregion //SETTINGS ENDS HERE
	// A class for setting settings:)
	private class CameraEventAnimationSettings
	{
		/// <summary>
		/// The constructor overwrites every field, so these initial values only last until then.
		/// </summary>
		public float delayOnEnable = float.Epsilon;
		public float delayOnPoint = float.Epsilon;
		public int zoom = int.MinValue;
		public int normal = int.MinValue;
		public float flyTime = float.Epsilon;
		/// <summary>
		/// true selects the switch-player constants and false the unit-death ones; switch player
		/// has zoom and normal both 45, so its flight keeps the field of view, while unit death
		/// narrows it from 45 to 15.
		/// </summary>
		public CameraEventAnimationSettings(bool switchPlayer)
		{
			if (switchPlayer == true)
			{
				delayOnEnable = SP_DELAY_ON_ENABLE;
				delayOnPoint = SP_DELAY_ON_POINT;
				zoom = SP_ZOOM_STATE;
				normal = SP_NORMAL_STATE;
				flyTime = SP__FLY_TIME;
			}
			else
			{
				delayOnEnable = UD_DELAY_ON_ENABLE;
				delayOnPoint = UD_DELAY_ON_POINT;
				zoom = UD_ZOOM_STATE;
				normal = UD_NORMAL_STATE;
				flyTime = UD_FLY_TIME;
			}
		}
	}
	#region Class Variables
	/// <summary>
	/// Decides how Drive ends the outgoing leg: switch-player flights may stop there, death flights
	/// always return.
	/// </summary>
	private bool _bPlaySwitchPlayerAnim;
	/// <summary>
	/// Target position at the first new-version switch call; later shifts are measured from it, so
	/// they do not add up.
	/// </summary>
	private Vector3 _etalonTargetPos;
	private int _playDeathAnimCount;
	#endregion
	#region Class Delegates
	public delegate void OnCompleteDelegate();
	#endregion
	#region Instance Variables
	private CameraEventAnimationSettings _unitDeathAnimation;
	private CameraEventAnimationSettings _switchPlayerAnimation;
	private CameraEventAnimationSettings _activeSettings; // our settings for player death or switch
	private Boolean _bFirstRun = true;
	private GameObject _cameraTarget;
	private Vector3 _pointTargetPos;
	private Vector3 _pointCameraPos;
	/// <summary>
	/// Target and camera positions when a flight begins; the return leg lerps back to them.
	/// </summary>
	private Vector3 _storedTargetPos;
	private Vector3 _storedCameraPos;
	private bool _isPlaying;
	private CameraFreeMove _cameraFreeMove;
	private CameraCinematics _cameraSinematics;
	private MovableCamera _movableCamera;
	/// <summary>
	/// True during the return leg: Wait then uses delayOnPoint and Drive inverts the easing.
	/// </summary>
	private bool _back;
	/// <summary>
	/// Held until the flight ends, then cleared before it is invoked so it fires only once.
	/// </summary>
	private OnCompleteDelegate _onComplete;
	#endregion
	#region My properties
	public Boolean CameraSwitchPlayerNewVersion = true;
	#endregion

	#region Messages
	private void Awake()
	{
		// _reset runs first so the stage table is filled before any Update.
		_reset();
		_cameraTarget = GameObject.Find(CameraFreeMove.CameraTargetName);
		if (null == _cameraTarget)
		{
			Debug.LogError("Camera Event Animation can't find " + CameraFreeMove.CameraTargetName);
		}
		_cameraFreeMove = gameObject.GetComponent<CameraFreeMove>();
		_movableCamera = gameObject.GetComponent<MovableCamera>();
		if (null == _cameraFreeMove)
		{
			Debug.LogError("Camera Event Animation can't find component CameraFreeMove");
		}
		_cameraSinematics = gameObject.GetComponent<CameraCinematics>();
		if (null == _cameraSinematics)
		{
			Debug.LogError("Camera Event Animation can't find component Camera Sinematics");
		}
		_switchPlayerAnimation = new CameraEventAnimationSettings(true);
		_unitDeathAnimation = new CameraEventAnimationSettings(false);
	}
	#endregion
	#region Functions
	public void PlaySwitchPlayerAnimation(Vector3 lookAtPosition, OnCompleteDelegate callback)
	{
		// If a flight is running, camera flying is off or cinematics are active, the callback runs
		// at once and nothing moves.
		if (_isPlaying || !GameSettings.GetBoolOption(GameSettings.Options.CAMERA_FLY) ||
			_cameraSinematics.enabled)
		{
			if (null != callback)
			{
				callback();
			}
			return;
		}
		_onComplete = callback;
		_bPlaySwitchPlayerAnim = true;
		_activeSettings = _switchPlayerAnimation;

		float deltaX = lookAtPosition.x - _cameraTarget.transform.position.x;
		float deltaZ = lookAtPosition.z - _cameraTarget.transform.position.z;
		// Example: with lookAtPosition 10 units from the target along X, the target moves 0.7
		// toward it and the camera 0.35 the other way.
		float targetShiftX = deltaX * 0.07f;
		float targetShiftZ = deltaZ * 0.07f;
		Vector3 vecTargetShifted = new Vector3(_cameraTarget.transform.position.x + targetShiftX, _cameraTarget.transform.position.y,
							   _cameraTarget.transform.position.z + targetShiftZ);
		// shift camera to direction oposite to target, to keep both in center of screen
		Vector3 cameraFinalPos = new Vector3(gameObject.transform.position.x - targetShiftX / 2.0f, gameObject.transform.position.y,
						   gameObject.transform.position.z - targetShiftZ / 2.0f);

		// Do Animation now
		_playAnimation(vecTargetShifted, cameraFinalPos);

	}

	#region NewVersion
	public void PlaySwitchPlayerAnimation(float targetShiftPos, OnCompleteDelegate callback)
	{
		if (_isPlaying || !GameSettings.GetBoolOption(GameSettings.Options.CAMERA_FLY) ||
			_cameraSinematics.enabled)
		{
			if (null != callback)
			{
				callback();
			}
			return;
		}
		_onComplete = callback;
		_bPlaySwitchPlayerAnim = true;
		if (_bFirstRun == true)
		{
			_etalonTargetPos = _cameraTarget.transform.position;
			_bFirstRun = false;
		}
		_activeSettings = _switchPlayerAnimation;

		// Example: targetShiftPos 8 puts the target 2 units along X from _etalonTargetPos; the
		// camera end position is its current one, so only the target travels.
		var delta_target_shift = targetShiftPos / 4.0f;

		Vector3 vecTargetShifted = new Vector3(_etalonTargetPos.x + delta_target_shift, _etalonTargetPos.y,
								   _etalonTargetPos.z);
		Vector3 cameraFinalPos = transform.position;
		// Do Animation now
		_playAnimationNewVer(vecTargetShifted, cameraFinalPos);

	}
	#endregion

	public bool PlayDeathUnitAnimation(Vector3 lookAtPosition, Vector3 cameraDeltaPosition, out float fTime)
	{
		fTime = float.Epsilon;
		// The counter increments on every call, including those refused below, so only calls 0, 3,
		// 6 and so on pass this test.
		if (_playDeathAnimCount++ % UD_PLAY_ANIMATION_NUMBER != 0)
		{
			return false;
		}

		if (_isPlaying || !GameSettings.GetBoolOption(GameSettings.Options.CAMERA_FLY) ||
			_cameraSinematics.enabled)
		{
			return false;
		}
		// Set correct animation settings.
		_bPlaySwitchPlayerAnim = false;
		// Reported duration covers both legs and both waits: 1.2 * 2 + 0.15 + 0.4 = 2.95 seconds.
		_activeSettings = _unitDeathAnimation;
		// Set animation play time.
		fTime = _activeSettings.flyTime * 2 + _activeSettings.delayOnEnable + _activeSettings.delayOnPoint;

		// Do animation now.
		_playAnimation(lookAtPosition, cameraDeltaPosition);

		return true;
	}

	/// <summary>
	/// Both arguments are used as absolute end points of the Drive lerp; the current positions
	/// become the start points.
	/// </summary>
	private void _playAnimation(Vector3 lookAtPosition, Vector3 cameraDeltaPosition)
	{
		_pointTargetPos = lookAtPosition;
		_pointCameraPos = cameraDeltaPosition;
		_storedTargetPos = _cameraTarget.transform.position;
		_storedCameraPos = gameObject.transform.position;

		// Free movement is disabled so it does not overwrite the transforms the flight drives.
		_cameraFreeMove.enabled = false;
		_currStage = Stage.Wait;
		_elapsedTimeCurrStage = float.Epsilon;
		_isPlaying = true;
	}
	/// <summary>
	/// Performs the same steps as _playAnimation.
	/// </summary>
	private void _playAnimationNewVer(Vector3 lookAtPosition, Vector3 cameraDeltaPosition)
	{
		_pointTargetPos = lookAtPosition;
		_pointCameraPos = cameraDeltaPosition;
		_storedTargetPos = _cameraTarget.transform.position;
		_storedCameraPos = gameObject.transform.position;

		_cameraFreeMove.enabled = false;
		_currStage = Stage.Wait;
		_elapsedTimeCurrStage = float.Epsilon;
		_isPlaying = true;
	}

	private void Update()
	{
		if (_isPlaying)
		{
			// _currStage indexes _stages; MaxVal maps to an empty stub, so the idle state does
			// nothing.
			_stages[(int)_currStage](Time.deltaTime);
			//камера постоянно смотрит на цель
			gameObject.transform.LookAt(_cameraTarget.transform);
			_movableCamera.onCameraMove();
		}
	}
	#endregion
	#region Animation State Machine
	private enum Stage
	{
		Wait,
		Drive,
		MaxVal
	}

	private delegate void StageDelegate(float dTime);

	private Stage _currStage = Stage.MaxVal;
	/// <summary>
	/// One slot per enum value including MaxVal, so every cast stage index is in range.
	/// </summary>
	private StageDelegate[] _stages = new StageDelegate[(int)Stage.MaxVal + 1];
	private float _elapsedTimeCurrStage = float.Epsilon;
	#endregion //ANIMATION STATE MACHINE ENDS HERE
	#region Delegates
	private void _reset()
	{
		// All stages are stubs.
		for (Stage stage = Stage.Wait; stage <= Stage.MaxVal; ++stage)
		{
			_stages[(int)stage] = _updateStageMaxVal;
		}
		_currStage = Stage.MaxVal;

		// Initialize our stages implementations.
		_stages[(int)Stage.Wait] = _updateStageWait;
		_stages[(int)Stage.Drive] = _updateStageDrive;

		// Zero callback delegate.
		_onComplete = null;
	}
	/// <summary>
	/// Waits delayOnEnable before the outgoing leg and delayOnPoint before the return leg, then
	/// switches to Drive with the timer restarted.
	/// </summary>
	private void _updateStageWait(float dTime)
	{
		var f_temp = _activeSettings.delayOnEnable;
		if (_back)
		{
			f_temp = _activeSettings.delayOnPoint;
		}

		_elapsedTimeCurrStage += dTime;
		if (_elapsedTimeCurrStage > f_temp)
		{
			_currStage = Stage.Drive;
			_elapsedTimeCurrStage = float.Epsilon;
		}
	}

	private void _updateStageDrive(float dTime)
	{
		_elapsedTimeCurrStage += dTime;
		if (_elapsedTimeCurrStage > _activeSettings.flyTime)
		{
			_elapsedTimeCurrStage = float.Epsilon;
			// Return leg finished: stop, restore free movement and fire the callback.
			if (_back)
			{
				_currStage = Stage.MaxVal;
				_isPlaying = false;
				_back = false;
				_cameraFreeMove.enabled = true;
				if (null != _onComplete)
				{
					OnCompleteDelegate onComplete = _onComplete;
					_onComplete = null;
					onComplete();
				}
				return;
			}
			// Switch-player flights with the new-version flag end after the outgoing leg and stay
			// at the point.
			if (_bPlaySwitchPlayerAnim && CameraSwitchPlayerNewVersion)
			{
				_currStage = Stage.MaxVal;
				_isPlaying = false;
				_back = false;
				_cameraFreeMove.enabled = true;
				if (null != _onComplete)
				{
					OnCompleteDelegate onComplete = _onComplete;
					_onComplete = null;
					onComplete();
				}
				return;
			}
			else
				if (_bPlaySwitchPlayerAnim && !CameraSwitchPlayerNewVersion)
				{
					_currStage = Stage.Wait;
					_back = true;
					return;
				}
				else
					if (!_bPlaySwitchPlayerAnim)
					{
						// Otherwise the flight waits at the point and then flies back.
						_currStage = Stage.Wait;
						_back = true;
						return;
					}
		}
		float param = _elapsedTimeCurrStage / _activeSettings.flyTime;
		// Example: param 0.5 gives -0.5 * (cos(pi/2) - 1) = 0.5, and param 0.25 gives about 0.146.
		float brakeKoef = -0.5f * (Mathf.Cos((float)(Math.PI * param)) - 1); // -0.5*(cos(3.14 * x) - 1)
		// Its our boundary conditions f(0) = 0, f(1) = 1, f'(0) = 0, f'(1) = 0.
		// Thigs will be fast at middle of animation, middle peck of function below.
		if (_back)
		{
			// On the return leg the factor runs from 1 to 0, so the same lerps carry target,
			// camera and field of view back to their start values.
			brakeKoef = 1.0f - brakeKoef;
		}
		camera.fieldOfView = Mathf.Lerp(_activeSettings.normal, _activeSettings.zoom, brakeKoef);
		_cameraTarget.transform.position = Vector3.Lerp(_storedTargetPos, _pointTargetPos, brakeKoef);
		gameObject.transform.position = Vector3.Lerp(_storedCameraPos, _pointCameraPos, brakeKoef);
		_movableCamera.onCameraMove();
	}
	private void _updateStageMaxVal(float dTime)
	{
	}
	#endregion //DELEGATES ENDS HERE
}
