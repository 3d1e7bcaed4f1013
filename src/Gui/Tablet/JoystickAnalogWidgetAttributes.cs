/*
 * Numbers the analog joystick's thumb image attributes 0 to 2, end 3, and declares its single
 * Changed event and listener.
 */
using UnityEngine;
using Geom2d;

namespace Gui.Tablet
{
	public enum JoystickAnalogWidgetAttributes
	{
		begin = 0,
		thumb_image = begin,
		thumb_image_cols, 
		thumb_image_rows,
		end,
	}
	
	public enum JoystickAnalogEvents
	{
		Changed
	}

	public delegate void JoystickAnalogListener(JoystickAnalogWidget theWidget, JoystickAnalogEvents theEvent, object theParam);
}
