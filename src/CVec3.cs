/*
 * Holds three floats in a class that the binary saver can stream. It is built from raw values or a
 * Vec3 and turned back into a Vec3 by toVec3. serialize writes _x, _y, _z in that order, and any
 * matching reader must follow it.
 */
using System;
using System.Runtime.InteropServices;
using Network.Core.BinSaver;

[StructLayout(LayoutKind.Sequential)]
public class CVec3 : ICloneable, IDataStruct
{
	private float _x = 0;
	private float _y = 0;
	private float _z = 0;

	//	Needed for serializer
	public CVec3()
	{
	}

	private CVec3(float x, float y, float z)
	{
		_x = x;
		_y = y;
		_z = z;
	}

	/// <summary>
	/// Gives the same result as create(Vec3), as a public constructor.
	/// </summary>
	public CVec3(Vec3 p)
	{
		_x = p.x;
		_y = p.y;
		_z = p.z;
	}

	//	Factory function
	public static CVec3 create(float x, float y, float z)
	{
		return new CVec3(x, y, z);
	}

	public static CVec3 create(Vec3 v)
	{
		return new CVec3(v.x, v.y, v.z);
	}

	//	Convert back to target Vec3
	public Vec3 toVec3()
	{
		return new Vec3(_x, _y, _z);
	}

	#region ICloneable Members

	public object Clone()
	{
		return new CVec3(_x, _y, _z);
	}

	#endregion

	#region IDataStruct Members

	public void serialize(ISaver saver)
	{
		saver.Add(ref _x);
		saver.Add(ref _y);
		saver.Add(ref _z);
	}

	#endregion
}
