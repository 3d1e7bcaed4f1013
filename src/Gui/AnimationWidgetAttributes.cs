/*
 * Attribute indices start at 4: fps, is_play and loop, so end is 7.
 */
using UnityEngine;
using Common;
using Graphics;

namespace Gui
{
	public enum AnimationWidgetAttributes
	{
		begin = 4,
		fps = begin,
		is_play,
		loop,
		end
	}
}
