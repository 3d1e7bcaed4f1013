/*
 * Internal contract for widgets that take a touch-scroll position delta as a Vector.
 */
using Geom2d;
using UnityEngine;

namespace Gui.Interfaces
{
	internal interface ITouchScrollWidget
	{
		void OnTouchScroll(Vector thePosDelta);
	}
}
