/*
 * Moves the camera within a box around its start position: the scroll wheel lowers or raises it
 * and middle-drag slides it in X and Z, each clamped to limits computed once in Start.
 */
using UnityEngine;

/// <summary>
/// Camera interaction.
/// </summary>
public class CameraMove : MonoBehaviour
{
	private Vector3 _startPos;
	// Limit params.
	private float _maxPosX;
	private float _maxPosY;
	private float _maxPosZ;
	private float _minPosX;
	private float _minPosY;
	private float _minPosZ;
	public float dX = 8.0f;        // Shift along X.
	public float dY = 6.0f;        // Shift along Y.
	public float dZ = 6.0f;        // Shift along Z.
	public float wheelSpeed = 1.5f;        // Speed of zoom.
	public float moveSpeed = 0.3f;         // Speed of camera move.

	/// <summary>
	/// Inits. Start (Init)
	/// </summary>
	private void Start()
	{
		// Example: start (0, 10, 0) with defaults gives X in [-4, 4], Y in [4, 10], Z in [0, 6],
		// so the camera can only go down from and forward of its start.
		_startPos = transform.position;
		_maxPosX = _startPos.x + dX / 2.0f;
		_minPosX = _startPos.x - dX / 2.0f;
		_maxPosY = _startPos.y;
		_minPosY = _startPos.y - dY;
		_maxPosZ = _startPos.z + dZ;
		_minPosZ = _startPos.z;
	}

	private void LateUpdate()
	{
		var wheel = Input.GetAxis("Mouse ScrollWheel");
		if (wheel != 0.0f)
		{
			var pos = transform.position;
			// Positive wheel input lowers the camera by wheel * wheelSpeed.
			pos.y -= wheel * wheelSpeed;
			pos.y = Mathf.Clamp(pos.y, _minPosY, _maxPosY);
			transform.position = pos;
		}
		if (Input.GetMouseButton(2))
		{
			var v = Input.GetAxis("Mouse X");
			// A zero range skips the axis, leaving it fixed.
			if (dX != 0.0f)
			{
				var pos = transform.position;
				pos.x -= v * moveSpeed;
				pos.x = Mathf.Clamp(pos.x, _minPosX, _maxPosX);
				transform.position = pos;
			}
			v = Input.GetAxis("Mouse Y");
			if (dZ != 0.0f)
			{
				var pos = transform.position;
				pos.z -= v * moveSpeed;
				pos.z = Mathf.Clamp(pos.z, _minPosZ, _maxPosZ);
				transform.position = pos;
			}
		}
	}
}
