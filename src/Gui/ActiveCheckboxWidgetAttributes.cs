/*
 * Attribute indices start at 5; animation_interval is the only one, so end is 6.
 */
using UnityEngine;
using Graphics;

namespace Gui
{
    public enum ActiveCheckboxWidgetAttributes
    {
        begin = 5,
        animation_interval = begin,
        end
    }
}
