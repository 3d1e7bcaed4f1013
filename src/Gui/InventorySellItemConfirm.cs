/*
 * Asks the player to confirm selling one inventory item, with a flow chosen by the item's
 * category. Equipment gets a yes/no dialog that sells exactly one unit. Collection items open a
 * unit count form limited to the owned count, and that sale is sent only after the form closes.
 * Both flows show a unit price equal to the item price times the session's equipment sell
 * coefficient, truncated to uint.
 */
using Common;
using Common.Logger;
using Loot;
using SharedTypes;

namespace Gui
{
    public class InventorySellItemConfirm
    {
        private static readonly Logger _log = Logger.@get(typeof(InventoryUseItemConfirm));
        
        /// <summary>
        /// Items of any other category fall through both branches and show nothing.
        /// </summary>
        public InventorySellItemConfirm(uint baseItemId)
        {
            Logic.LogicSession session = GameCore.getSession();
            ItemDesc itemDesc = session.itemsCollection.getItemDefaults(baseItemId);

            if (itemDesc != null)
            {
                if (itemDesc.category == ItemDecl.ItemCategories.Equipment)
                {
                    Logic.InfoMessageTask infoMessage = new Logic.InfoMessageTask();
                    infoMessage.setButtonsCallback(delegate(InfoMessageForm.InfoButton button)
                    {
                        if (button == InfoMessageForm.InfoButton.YES)
                        {
                            // The callback captures the id, so the sale goes out only on YES; NO
                            // or closing the dialog sells nothing.
                            session.sendSellInventoryItem(baseItemId, 1);
                        }
                    });
                    infoMessage.setDialogMode(InfoMessageForm.DialogMode.YesNo);
                    infoMessage.setBackType(InfoMessageForm.BackType.Princess);
                    infoMessage.setTitle(new object[] { "InventoryForm_ConfirmSellItemFormName" });
                    // Price example: price 100 with coefficient 0.25 shows 25. The cast truncates,
                    // so price 99 gives 24.75 and shows 24.
                    infoMessage.setText(new object[] {
                        "InventoryForm_ConfirmSellItem",
                        TextManager.Singleton.ParseAndFormat(itemDesc.name),
                        Helper.GetFormattedMoneyString((uint)(itemDesc.itemPrice * GameCore.getSession().baseCoefficients.sellEquipmentCoeff)),
                        "UCF_MoneyImageName"});

                    session.addTask(infoMessage);
                }
                else if (itemDesc.category == ItemDecl.ItemCategories.Collection)
                {
                    // A sale needs a stack the player holds; with no match the constructor returns
                    // before any form opens.
                    InventoryItemDescription inventoryItem = GameCore.getSession().playerData.description.inventory.items.
                        Find(delegate(InventoryItemDescription item) { return item.itemId == baseItemId; });
                    if (inventoryItem == null)
                    {
                        return;
                    }

                    _unitCountForm = UnitCountForm.Show();
                    _unitCountForm.Listener = unitCountListener;

                    // The owned count is the upper bound of the chooser and 1 is its start value.
                    _unitCountForm.setSellResourcesData(itemDesc.uid, UnitCountForm.ObjectType.Item, (uint) inventoryItem.count, 1,
                        (uint)(itemDesc.itemPrice * GameCore.getSession().baseCoefficients.sellEquipmentCoeff));
                }
            }
            else
            {
                _log.Error("Item desription for id {0} is null.", baseItemId);
            }
        }

        private UnitCountForm _unitCountForm = null;
        /// <summary>
        /// Runs on every event of the count form, but only its deactivation matters. The listener
        /// is detached first so later events from the same form are ignored, and the sale uses the
        /// uid and count held by the form.
        /// </summary>
        private void unitCountListener(Form theForm, FormEvent theEvent, object theParam)
        {
            if (theForm == _unitCountForm && theEvent == FormEvent.Deactivate)
            {
                _unitCountForm.Listener = null;
                if (_unitCountForm.isOk && _unitCountForm.mode == UnitCountForm.Mode.Sell)
                {
                    GameCore.getSession().sendSellInventoryItem(_unitCountForm.Uid, _unitCountForm.count1);
                }
            }
        }
    }
}
