/*
 * Inventory panel that accepts touch-scroll notifications through ITouchScrollWidget and ignores
 * them.
 */
using Geom2d;
using Gui.Interfaces;

namespace Gui
{
	public class InventoryPanelWidget : PanelWidget, ITouchScrollWidget
	{
		public const string TypeName = "inventory_panel";
		
		public InventoryPanelWidget()
		{
			if (GetType() == typeof(InventoryPanelWidget))
			{
				Reset();
			}
		}
		
		void ITouchScrollWidget.OnTouchScroll(Vector thePosDelta)
		{
		}
	}
}
