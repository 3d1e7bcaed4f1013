using Common;
using Common.Logger;
using Loot;

namespace Gui
{
    /// <summary>
    /// Starts a use flow as soon as it is constructed: a Yes/No confirmation naming the item, and
    /// the use request to the server on YES. textId replaces the standard question (for example
    /// the offer to activate a newly got licence); null keeps the standard one.
    /// </summary>
    public class InventoryUseItemConfirm
    {
        private static readonly Logger _log = Logger.@get(typeof(InventoryUseItemConfirm));

        public InventoryUseItemConfirm(uint baseItemId, string textId)
        {
            Logic.LogicSession session = GameCore.getSession();
            ItemDesc itemDesc = session.itemsCollection.getItemDefaults(baseItemId);

            if (itemDesc == null)
            {
                _log.Error("Item desription for id {0} is null.", baseItemId);
                return;
            }

            Logic.InfoMessageTask infoMessage = new Logic.InfoMessageTask();
            // The use request goes out only on YES; any other button just closes the dialog.
            infoMessage.setButtonsCallback(delegate(InfoMessageForm.InfoButton button)
            {
                if (button == InfoMessageForm.InfoButton.YES)
                {
                    session.sendUseInventoryItem(baseItemId);
                }
            });
            infoMessage.setDialogMode(InfoMessageForm.DialogMode.YesNo);
            infoMessage.setBackType(InfoMessageForm.BackType.Princess);
            infoMessage.setTitle(new object[] { "InventoryForm_ConfirmUseItemFormName" });
            infoMessage.setText(new object[] {
                textId ?? "InventoryForm_ConfirmUseItem",
                TextManager.Singleton.ParseAndFormat(itemDesc.name),
                itemDesc.textDescription});

            session.addTask(infoMessage);
        }
    }
}
