/*
 * Turns layer numbers into Unity render queue values; for example, GetUnsortedAlphaLayer(0) is
 * 2500-25 = 2475 and GetFinalSolidLayer(0) is 2001.
 */
using UnityEngine;


class RenderQueuue
{
	public enum RenderPriorities
	{
		Background=1000,
		Geometry=2000,
		AlphaTest=2450,
		Transparent=3000,
		Overlay=4000
	};
	public const int AlphaSortStartsFrom=2500;
	public static int GetUnsortedAlphaLayer(uint nLayerId)
	{
		return AlphaSortStartsFrom-25+(int)nLayerId;
	}
	public static int GetSortedAlphaLayer(uint nLayerId)
	{
		return 2501+(int)nLayerId;
	}
	public static int GetFinalSolidLayer(uint nLayerId)
	{
		return 2001+(int)nLayerId;
	}
};
