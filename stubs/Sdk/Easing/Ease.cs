// Stand-in for the ease curves of the easing plug-in (AdventureCameraMove's glide after a drag): each
// maps progress t in [0, 1] to eased progress, 0 at t = 0 and 1 at t = 1.
using System;

public static class Ease
{
    /// <summary>
    /// Exponential curve (e^(param t) - 1) / (e^param - 1): a negative param rises fast and settles
    /// slowly, a positive one starts slowly; a param of 0 is linear.
    /// </summary>
    public static float Exponential(float param, float t)
    {
        if (param == 0)
        {
            return t;
        }
        return (float)((Math.Exp(param * t) - 1) / (Math.Exp(param) - 1));
    }
}
