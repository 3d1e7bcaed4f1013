using UnityEngine;

using Common.Logger;

/// <summary>
/// A camera animation.
/// </summary>
[ExecuteInEditMode]
public class CameraAnimation : MonoBehaviour
{
	#region Class Variables
	/// <summary>
	/// The logger.
	/// </summary>
	private static readonly Logger _log = Logger.get(typeof(CameraAnimation));
	#endregion
	#region Instance Variables
	/// <summary>
	/// The _free camera.
	/// </summary>
	private CameraFreeMove _freeCamera;
	/// <summary>
	/// The _is started.
	/// </summary>
	private bool _isStarted;

	/// <summary>
	/// The _is completed.
	/// </summary>
	private bool _isCompleted;

	/// <summary>
	/// The s animation name.
	/// </summary>
	public string sAnimationName = string.Empty;

	#endregion

	#region Properties

	/// <summary>
	/// Gets the is started.
	/// </summary>
	/// <value> The is started. </value>
	public bool isStarted
	{
		get
		{
			// The flag alone is not enough: playback counts as started only while the attached
			// Animation is actually playing.
			return null != gameObject.animation && gameObject.animation.isPlaying && _isStarted;
		}
	}

	/// <summary>
	/// Gets a value indicating whether is completed.
	/// </summary>
	/// <value> The is completed. </value>
	public bool IsCompleted
	{
		get
		{
			return _isCompleted;
		}
		private set
		{
		}
	}
	#endregion
	#region Messages
	public void Start()
	{
		_freeCamera = gameObject.GetComponent<CameraFreeMove>();
		if (null == gameObject.animation)
		{
			_log.Warn("No Animation attached to Camera");
		}
	}

	public void LateUpdate()
	{
		// Completion is detected by polling: once a started animation stops playing, control
		// returns to the free camera.
		if (Application.isPlaying && _isStarted && null != gameObject.animation && !gameObject.animation.isPlaying)
		{
			complete();
		}
	}
	#endregion
	#region Functions
	/// <summary>
	/// Start this instance.
	/// </summary>
	public void start()
	{
		if (Application.isPlaying)
		{
			if (null != _freeCamera)
			{
				_freeCamera.enabled = false;
			}
			if (null != gameObject.animation)
			{
				// Free movement is disabled first so it cannot fight the animation for the
				// transform.
				gameObject.animation.Play();
				_isStarted = true;
			}
		}
	}
	/// <summary>
	/// Skip this instance.
	/// </summary>
	public void skip()
	{
		if (Application.isPlaying)
		{
			if (null != _freeCamera)
			{
				_freeCamera.enabled = false;
			}
			// Skipping seeks the named clip to its end and plays it, so the next LateUpdate sees
			// it finished and calls complete().
			if (null != gameObject.animation && null != gameObject.animation[sAnimationName])
			{
				gameObject.animation[sAnimationName].time = gameObject.animation[sAnimationName].length;
				gameObject.animation.Play();
				_isStarted = true;
			}
		}
	}
	/// <summary>
	/// Complete this instance.
	/// </summary>
	public void complete()
	{
		// Re-enable free-look camera movement.
		if (Application.isPlaying)
		{
			if (null != _freeCamera)
			{
				_freeCamera.enabled = true;
				// The started flag is cleared only when a free camera exists; without one,
				// LateUpdate keeps calling complete() each frame after playback ends.
				_isStarted = false;
			}
			GameObject cameraTarget = GameObject.Find(CameraFreeMove.CameraTargetName);
			CameraCinematics cameraCinematics = gameObject.GetComponent<CameraCinematics>();
			if (null != cameraTarget && null != cameraCinematics)
			{
				// Snaps the target to the last node of the cinematic path so the free camera
				// resumes where the flight ended; the path must have at least one node.
				cameraTarget.transform.position = cameraCinematics.targetMovement.path.nodes[cameraCinematics.targetMovement.path.nodes.Count - 1];
				gameObject.transform.LookAt(cameraTarget.transform.position);
			}
			_isCompleted = true;
		}
	}
	#endregion
}
