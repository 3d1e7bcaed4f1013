/*
 * Names four corner directions clockwise from top_left, with values 0 to 3.
 */
using UnityEngine;
using Gui;

namespace Gui
{
	public enum ArrowWidgetDirections
	{
		top_left,
		top_right,
		bottom_right,
		bottom_left,
	}	
}
