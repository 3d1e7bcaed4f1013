using System.Runtime.InteropServices;

//******************************************************************************
// 2D vector (the game's own, apart from the engine's Vector2); CVec2 wraps it for the serializer
//******************************************************************************
[StructLayout(LayoutKind.Sequential)]
public struct Vec2
{
	public float x, y;

	//******************************************************************************
	// Vec2::Vec2
	//******************************************************************************
	public Vec2(float x, float y)
	{
		this.x = x;
		this.y = y;
	}
}
