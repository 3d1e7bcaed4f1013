/*
 * A mail message for a collection-item request from another player. updateAccept stores the
 * request, sets the sender's id, refreshes the button, message text, sender gift image and item
 * details, and updates the player information. _setInfo resolves the requested item into its name,
 * a small icon path and a tooltip. When the send button is clicked, the gift is sent through the
 * inventory helper only if GiftsManager still allows a gift to that client.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
using Protocol;
using SharedTypes;
using Logic;
using Common;

using ZalsaRio.UnityClient;

namespace Gui
{
    public sealed class CollectionMessageWidget : MailMessageWidget
    {
        #region init

        /// <summary>
        /// Set by updateAccept; both the click handler and _updateWidgets read its client id.
        /// </summary>
        AskCollectionItemData _acceptInfo = null;
        
        string _itemName = string.Empty;
        string _collectionName = string.Empty;

        public CollectionMessageWidget()
        {
            if ( GetType() == typeof(CollectionMessageWidget) )
            {
                Reset();
            }
        }
        #endregion

        #region overrides
        static private Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(CollectionMessageWidget));

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();

            if (_sendButton != null)
            {
                // The click handler is attached only after the widget joins a parent and only if a
                // send button is bound.
                _sendButton.Listener += onButtonEvent;
            }
        }

        #endregion

        #region events

        public void onButtonEvent(ButtonWidget theWidget, ButtonEvent theEvent, object theParam)
        {
            LogicSession session = GameCore.getSession();

            switch (theEvent)
            {
                case ButtonEvent.Click:
                    {
                        // Permission is checked again at click time, because it may have changed
                        // since the button was last shown.
                        if (theWidget == _sendButton
                            && session.playerData.giftsManager.canSendGift(_acceptInfo.clientId))
                        {
                            session.playerData.inventoryHelper.trySendGift(_acceptInfo);
                        }

                        break;
                    }
            }
        }

        #endregion

        #region methods

        internal void updateAccept(InventoryHelper.AcceptedHeroCollectionRequest ahcr)
        {
            // When a request comes from a different client, the previous sender's data is cleared
            // first so the old player's details are not shown with the new request.
            if (_acceptInfo != null && _acceptInfo.clientId != ahcr.info.clientId)
            {
                _clearPlayerData();
            }

            _acceptInfo = ahcr.info;
            _senderHeroId = new ObjectId((UInt32)_acceptInfo.clientId);
        
            _updateWidgets();
            _updatePlayerInfo();
        }

        private void _updateWidgets()
        {
            GiftsManager giftsManager = _session.playerData.giftsManager;

            _sendButton.Visible = giftsManager.canSendGift(_acceptInfo.clientId);
            // The button is disabled while GiftsManager waits for a server operation, which
            // prevents a second send.
            _sendButton.Enabled = !giftsManager.waitForServerOperation;
            _sendButton.TextId = "RMF_SendGiftBtn";

            _messageText.TextId = "RMF_CollectionAcceptMessageText";

            GiftMessageWidget.setPlayerGiftImage(_extraMessageImage, _acceptInfo.clientId);

            _setInfo(_acceptInfo.itemId, _acceptInfo.collectionTemplateId);
        }

        private void _setInfo(UInt32 itemId, int collectionTemplateId)
        {
            Loot.ItemDesc itemDesc = _session.itemsCollection.getItemDefaults(itemId);

            if (itemDesc == null)
            {
                // If the item is unknown, the error is logged and the name, image and tooltip keep
                // their previous values.
                _log.ErrorA("Item description {0} not found", itemId);

                return;
            }

            _itemName = itemDesc.name;
            
            string smallImageUrl = string.Empty;
            if (itemDesc != null && !string.IsNullOrEmpty(itemDesc.icon))
            {
                int dotIndex = itemDesc.icon.IndexOf(".");
                // The extension is removed at the first dot and "textures/" is prefixed; for
                // example, "units/archer.png" becomes "textures/units/archer", and the rule below
                // turns it into "textures/units_avatars/archer".
                smallImageUrl = "textures/" + (dotIndex >= 0 ? itemDesc.icon.Substring(0, dotIndex) : itemDesc.icon);

                // A unit icon is taken from units_avatars instead.
                if (itemDesc.icon.StartsWith("units") && !itemDesc.icon.StartsWith("units_avatars"))
                    smallImageUrl = smallImageUrl.Replace("units", "units_avatars");
            }
            
            // The accepted checkbox is hidden and the tooltip is enabled before the tooltip
            // content is filled from the item description.
            _itemImage.ImageId = smallImageUrl;
            _messageAcceptedCheckbox.Visible = false;

            _itemTooltip.Enabled = true;

            InventoryHelper.setComponentTooltip(_itemTooltip.ToolTip, itemDesc);
        }

        protected override void updateMessage()
        {
            // The placeholders are filled in order with the player name, the item name and the
            // collection name.
            _messageText.Format(_playerName, _itemName, _collectionName);
        }

        #endregion
    }
}
