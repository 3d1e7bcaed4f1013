using UnityEngine;

static class ArenaShowTooltipCheker
{
	// Проверка на разрешение показа тултипа.
	public static bool CheckShowPopup()
	{
		return TouchManager.LongTap;
	}
}
