/*
 * Three floats of a map position, which the binary saver can write through IDataStruct. Initialize
 * resets them to zero, and serialize passes each one by reference to the ISaver. length and the
 * two operators give distances and scaled vectors.
 */
using Network.Core.BinSaver;
using System;
using System.Runtime.InteropServices;

//******************************************************************************
// 3D vector of the map (the game's own, apart from the engine's Vector3)
//******************************************************************************
[StructLayout(LayoutKind.Sequential)]
public struct Vec3 : IDataStruct
{
	public float x, y, z;

	//******************************************************************************
	// Vec3::Vec3
	//******************************************************************************
	public Vec3(float x, float y, float z)
	{
		this.x = x;
		this.y = y;
		this.z = z;
	}

	//******************************************************************************
	// Vec3::Initialize
	//******************************************************************************
	public void Initialize()
	{
		x = 0.0f;
		y = 0.0f;
		z = 0.0f;
	}

	//******************************************************************************
	// Vec3::length
	//******************************************************************************
	public float length
	{
		// This is the Euclidean length, worked in double and cast back to float: for example, (3,
		// 4, 0) gives sqrt(9 + 16 + 0) = 5.
		get { return (float)Math.Sqrt(x * x + y * y + z * z); }
	}

	/// <summary>
	/// Subtracts component by component, so (a - b).length is the distance between points a and b.
	/// </summary>
	public static Vec3 operator -(Vec3 a, Vec3 b)
	{
		return new Vec3(a.x - b.x, a.y - b.y, a.z - b.z);
	}

	/// <summary>
	/// Only the scalar-on-the-left form is declared, so 2 * v compiles but v * 2 does not.
	/// </summary>
	public static Vec3 operator *(float k, Vec3 v)
	{
		return new Vec3(k * v.x, k * v.y, k * v.z);
	}

	//******************************************************************************
	// Vec3::serialize
	//******************************************************************************
	public void serialize(ISaver saver)
	{
		// The order x, y, z is the wire format, as in CVec3.
		saver.Add(ref x);
		saver.Add(ref y);
		saver.Add(ref z);
	}
}
