/*
 * Inventory contract that extends IDragDropRuler with the selected slot widget and a slot-press
 * callback taking click and double-click flags.
 */
namespace Gui
{
    public interface IInventoryContainer : IDragDropRuler
    {
        InventorySlotWidget selectedWidget { get; }

        void onSlotDown(InventorySlotWidget slotWidget, bool isClick, bool doubleClick);
    }
}
