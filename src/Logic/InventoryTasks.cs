/*
 * Trade tasks that buy an item-mall feature for one game object. Each subclass stores its target
 * id and sets isSilent. In _execute it asks the server location for a trade context and passes the
 * reply to the base _sendBuyRequest along with the caller's callback. RepickOpponentTradeTask
 * instead fetches its context during _prepare, after the base preparation agrees to proceed. If
 * the returned legion differs from the current featureKey, it asks the player to accept the new
 * price and checks money again. Its _execute then sends the stored context id with status 0, so
 * _prepare must have succeeded first.
 */
using System;

namespace Logic
{
    public sealed class DungeonFriendTradeTask : ItemMallTradeTask
    {
        public DungeonFriendTradeTask()
        {
            isSilent = true;
        }

        /// <summary>
        /// Id sent to the server when fetching the dungeon trade context, together with the base
        /// count converted to int.
        /// </summary>
        public uint armyId { get; set; }

        protected override void _execute(Action<bool> callback)
        {
            // _sendBuyRequest is called from inside the server's reply, so nothing is bought
            // before the context arrives, and the caller's callback is handed on from there.
            GameCore.getSession().serverLocation.getDungeonTradeContext(armyId, (int) count,
                (context, status) => _sendBuyRequest(context, status, callback));
        }
    }

    public sealed class ArmyCooldownTradeTask : ItemMallTradeTask
    {
        public ArmyCooldownTradeTask()
        {
            isSilent = true;
        }

        public uint globalNodeId { get; set; }
        public uint armyTemplateId { get; set; }

        protected override void _execute(Action<bool> callback)
        {
            GameCore.getSession().serverLocation
                .getResetNodeArmyCooldownTradeContext(globalNodeId, armyTemplateId,
                    (context, status) => _sendBuyRequest(context, status, callback));
        }
    }

    public sealed class RessurectionTradeTask : ItemMallTradeTask
    {
        public RessurectionTradeTask()
        {
            isSilent = true;
        }

        public uint creatureId { get; set; }

        protected override void _execute(Action<bool> callback)
        {
            GameCore.getSession().serverLocation.getUnitResurrectionTradeContext(creatureId,
                (context, status) => _sendBuyRequest(context, status, callback));
        }
    }

    public sealed class RepickOpponentTradeTask : ItemMallTradeTask
    {
        /// <summary>
        /// Context fetched in _prepare and read by _execute; it stays null until _prepare gets a
        /// reply with status 0 and non-null data.
        /// </summary>
        private SharedTypes.RePickApvpOpponentContext _contextData;

        public RepickOpponentTradeTask()
        {
            isSilent = true;
        }

        /// <summary>
        /// Runs the base preparation first and fetches the repick context only if that says to
        /// proceed. A nonzero status or null data ends with false. If the reply's legion matches
        /// featureKey, the price is unchanged and preparation succeeds at once. Otherwise
        /// featureKey switches to the new legion, the player must confirm the new price, and money
        /// is checked again before the result goes to callback.
        /// </summary>
        protected override void _prepare(Action<bool> callback)
        {
            base._prepare(doProceed =>
                          {
                              if (doProceed)
                              {
                                  GameCore.getSession().serverLocation.getRePickApvpOpponentTradeContext(
                                      (data, status) =>
                                      {
                                          if (status == 0 && data != null)
                                          {
                                              _contextData = data;

                                              if (featureKey == _contextData.legion)
                                                  callback(true);
                                              else
                                              {
                                                  // featureKey is changed before the dialog so that
                                                  // _confirmChangedPrice and _checkMoney both read the
                                                  // price for the new legion.
                                                  featureKey = data.legion;
                                                  _confirmChangedPrice(priceConfirmResult =>
                                                                       {
                                                                           if (priceConfirmResult)
                                                                               _checkMoney(checkMoneyResult =>
                                                                                                callback(
                                                                                                    checkMoneyResult));
                                                                           else
                                                                               callback(false);
                                                                       });
                                              }
                                          }
                                          else
                                              callback(false);
                                      });
                              }
                              else
                                  callback(false);
                          });
        }

        protected override void _execute(Action<bool> callback)
        {
            // Uses the context id saved by _prepare, with status 0, instead of fetching a new one.
            _sendBuyRequest(_contextData.tradeContextId, 0, callback);
        }

        /// <summary>
        /// Shows a Yes/No dialog; callback gets true only when YES is pressed, and any other button
        /// counts as a refusal.
        /// </summary>
        private void _confirmChangedPrice(Action<bool> callback)
        {
            Gui.InfoMessageForm mf = Gui.InfoMessageForm.show();

            var onButtonClick = new Gui.InfoMessageForm.OnButtonClicked(
                button => callback(button == Gui.InfoMessageForm.InfoButton.YES));

            mf.init(Gui.InfoMessageForm.DialogMode.YesNo, Gui.InfoMessageForm.BackType.Princess, onButtonClick);
            // The shown price is actualPrice for the current featureKey, cast to uint, times
            // count: an actualPrice of 25 with count 2 shows 50.
            mf.setText("raid.changed_price_dialog.text", ShopHelper.getPriceIconId(shopItem.credits, true),
                       (uint) shopItem.getFeaturePriceItem(featureKey).actualPrice*count);
            mf.setTitle("raid.changed_price_dialog.title");
        }
    }
}
