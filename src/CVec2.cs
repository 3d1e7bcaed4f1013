/*
 * Wraps a 2D float pair in a class that the binary saver can write and read, and converts to and
 * from Vec2. serialize writes _x then _y, so any matching reader must use the same field order.
 */
using System;
using System.Runtime.InteropServices;
using Network.Core.BinSaver;

[StructLayout(LayoutKind.Sequential)]
public class CVec2 : ICloneable, IDataStruct
{
	private float _x = 0;
	private float _y = 0;

	//	Needed for serializer
	public CVec2()
	{
	}

	private CVec2(float x, float y)
	{
		_x = x;
		_y = y;
	}

	//	Factory function
	public static CVec2 create(float x, float y)
	{
		return new CVec2(x, y);
	}

	public static CVec2 create(Vec2 v)
	{
		return new CVec2(v.x, v.y);
	}

	//	Convert back to target Vec2
	public Vec2 toVec2()
	{
		return new Vec2(_x, _y);
	}

	#region ICloneable Members

	public object Clone()
	{
		return new CVec2(_x, _y);
	}

	#endregion

	#region IDataStruct Members

	public void serialize(ISaver saver)
	{
		saver.Add(ref _x);
		saver.Add(ref _y);
	}

	#endregion
}
