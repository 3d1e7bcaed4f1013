/*
 * Wraps a single Vec3 position in a class that can be cloned and written by the binary saver. The
 * default constructor runs Initialize, which delegates to location.Initialize. The copy and Vec3
 * constructors take the given position as is, and serialize writes only location.
 */
using System;
using System.Runtime.InteropServices;
using Network.Core.BinSaver;

[StructLayout(LayoutKind.Sequential)]
public class Placement : ICloneable, IDataStruct
{
	public Vec3 location;

	public Placement()
	{
		Initialize();
	}

	//------------------------------------------------------------------------------------------
	public Placement(Placement source)
	{
		location = source.location;
	}

	//------------------------------------------------------------------------------------------
	public Placement(Vec3 pos)
	{
		location = pos;
	}

	//------------------------------------------------------------------------------------------
	public void Initialize()
	{
		location.Initialize();
	}

	#region ICloneable Members
	//------------------------------------------------------------------------------------------
	public object Clone()
	{
		return new Placement(this);
	}

	#endregion

	#region IDataStruct Members
	//------------------------------------------------------------------------------------------
	public void serialize(ISaver saver)
	{
		saver.Add<Vec3>(ref location);
	}
	#endregion
}
