/*
 * Exposes an object's tooltip data and whether the mouse is over it.
 */
namespace Gui
{
	public interface IToolTipOwner
	{
		ToolTipData ToolTip { get; }

		bool IsMouseOver { get; }
	}
}
