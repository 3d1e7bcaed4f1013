/*
 * Holds a three-axis scale as plain floats that the binary saver writes as x, y, z. The copy
 * constructor duplicates each field, and Initialize sets all three axes to 0.
 */
using Network.Core.BinSaver;

//******************************************************************************
// Scale
//******************************************************************************
public struct Scale : IDataStruct
{
	public float x, y, z;

	//******************************************************************************
	// Scale::Scale (copy)
	//******************************************************************************
	public Scale(Scale source)
	{
		x = source.x;
		y = source.y;
		z = source.z;
	}

	//******************************************************************************
	// Scale::Initialize
	//******************************************************************************
	public void Initialize()
	{
		// After this every component reads 0, whereas Quat.Initialize leaves w at 1.
		x = 0.0f;
		y = 0.0f;
		z = 0.0f;
	}

	#region IDataStruct Members
	//**********************************************************************************************
	public void serialize(ISaver saver)
	{
		saver.Add(ref x);
		saver.Add(ref y);
		saver.Add(ref z);
	}
	#endregion
}
