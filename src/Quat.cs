/*
 * Stores a rotation quaternion as four floats and derives Euler angles from it. getEuler computes
 * the same three angles as getRoll, getPitch and getYaw and returns them as x, y, z in that order.
 * serialize writes x, y, z, w in that order.
 */
using Network.Core.BinSaver;
using System;
using System.Runtime.InteropServices;

//******************************************************************************
// Quaternion
//******************************************************************************
[StructLayout(LayoutKind.Sequential)]
public struct Quat : IDataStruct
{
	public float x, y, z, w;

	//******************************************************************************
	// Quat::Quat (copy)
	//******************************************************************************
	public Quat(Quat source)
	{
		x = source.x;
		y = source.y;
		z = source.z;
		w = source.w;
	}

	//******************************************************************************
	// Quat::Initialize
	//******************************************************************************
	public void Initialize()
	{
		// Sets the identity rotation, for which every angle method returns 0.
		x = 0.0f;
		y = 0.0f;
		z = 0.0f;
		w = 1.0f;
	}

	//******************************************************************************
	// Quat::getEuler
	//******************************************************************************
	public Vec3 getEuler()
	{
		float sx = x * x;
		float sy = y * y;
		float sz = z * z;
		float sw = w * w;
		float heading, bank, attitude;

		// Worked case: a 90 degree turn about z, (0, 0, 0.7071, 0.7071), gives attitude = Atan2(1,
		// 0) = pi/2, bank = Atan2(0, 1) = 0 and heading = Asin(0) = 0.
		attitude = (float)Math.Atan2(2.0f*(x*y + z*w), sx - sy - sz + sw);
		bank = (float)Math.Atan2(2.0f*(y*z + x*w), -sx - sy + sz + sw);
		// The Asin argument stays within [-1, 1] only for a unit quaternion; Math.Asin returns NaN
		// outside that range.
		heading = (float)Math.Asin(-2.0f*(x*z - y*w));
		return new Vec3(bank, heading, attitude);
	}

	//******************************************************************************
	// Quat::getYaw
	//******************************************************************************
	public float getYaw()
	{
		float sx = x * x;
		float sy = y * y;
		float sz = z * z;
		float sw = w * w;
		return (float)Math.Atan2(2.0f * (x * y + z * w), sx - sy - sz + sw);
	}

	//******************************************************************************
	// Quat::getRoll
	//******************************************************************************
	public float getRoll()
	{
		float sx = x * x;
		float sy = y * y;
		float sz = z * z;
		float sw = w * w;
		return (float)Math.Atan2(2.0f * (y * z + x * w), -sx - sy + sz + sw);
	}

	//******************************************************************************
	// Quat::getPitch
	//******************************************************************************
	public float getPitch()
	{
		// Uses the same formula as heading in getEuler, with the same unit-length requirement.
		return (float)Math.Asin(-2.0f * (x * z - y * w));
	}

	#region IDataStruct Members

	public void serialize(ISaver saver)
	{
		saver.Add(ref x);
		saver.Add(ref y);
		saver.Add(ref z);
		saver.Add(ref w);
	}

	#endregion
}
