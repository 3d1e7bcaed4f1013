/*
 * Tab strip for inventory tabs: each InventoryTabWidget child added is registered with addTab,
 * while other children only reach the base handler.
 */
namespace Gui
{
    public class InventoryTabsWidget : TabsWidget<InventoryTabWidget>
    {
        public const string TypeName = "inventory_tabs";

        public InventoryTabsWidget()
        {
        }

		public override string GetTypeName()
		{
            return TypeName;
		}

		public override void OnChildAdded(Widget child)
		{
			base.OnChildAdded(child);
			var tab = child as InventoryTabWidget;
			if (tab != null)
			{
				addTab(tab);
			}
		}
    }
}
