// Stand-in for the easing plug-in the game's movers use (PathWalker, MovingWidget, CameraCinematics): an easer maps
// progress t in [0, 1] to a value between from and to.
using System;

public static class Easing
{
    public enum Type
    {
        Linear,
        InOutSine,
        InOutCubic
    }

    public delegate float Easer(float from, float to, float t);

    public static Easer GetEaser(Type type)
    {
        switch (type)
        {
            case Type.InOutSine:
                return (from, to, t) => from + (to - from) * (float)(0.5 - 0.5 * Math.Cos(Math.PI * t));
            case Type.InOutCubic:
                return (from, to, t) => from + (to - from) * (t < 0.5f ? 4f * t * t * t : 1f - (float)Math.Pow(-2f * t + 2f, 3) / 2f);
            default:
                return (from, to, t) => from + (to - from) * t;
        }
    }
}
