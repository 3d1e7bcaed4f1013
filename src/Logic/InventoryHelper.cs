using System;
using System.Collections.Generic;

using SharedTypes;

namespace Logic
{
    /// <summary>
    /// The player's inventory as the forms see it: item counts, the inventory-updated event (held
    /// back during a battle, see isHolded), the workshop's collection info and the friends' answers
    /// to the player's requests for collection components.
    /// </summary>
    public class InventoryHelper
    {
        public class AcceptedHeroCollectionRequest
        {
            public AskCollectionItemData info;

            public AcceptedHeroCollectionRequest(AskCollectionItemData info)
            {
                this.info = info;
            }
        }

        public delegate void onInventoryUpdatedFunc();

        private readonly LogicSession _session;
        private bool _isHolded;
        private bool _updatePending;

        private event onInventoryUpdatedFunc _onInventoryUpdated;
        private event onInventoryUpdatedFunc _onCollectionCooldownUpdated;
        private event onInventoryUpdatedFunc _onIncomingCollectionAccept;

        public List<AcceptedHeroCollectionRequest> acceptedCollectionRequests = new List<AcceptedHeroCollectionRequest>();

        public HeroCollection collectionInfo { get; set; }

        public InventoryHelper(LogicSession session)
        {
            _session = session;
            _session.heroDescUpdated += onUpdateHeroDescription;
        }

        /// <summary>
        /// The inventory of the hero description; null before the first description arrives.
        /// </summary>
        public InventoryDescription inventory
        {
            get
            {
                var playerData = _session.playerData;
                if (playerData == null || playerData.description == null)
                    return null;
                return playerData.description.inventory;
            }
        }

        /// <summary>
        /// While held (during a battle) inventory updates are kept back; releasing the hold sends
        /// one update if any came meanwhile.
        /// </summary>
        public bool isHolded
        {
            get { return _isHolded; }
            set
            {
                _isHolded = value;
                if (!_isHolded && _updatePending)
                    raiseInventoryUpdatedEvent();
            }
        }

        /// <summary>
        /// The tooltip of a collection component: the item's tooltip text, its keys resolved
        /// from the item.
        /// </summary>
        public static void setComponentTooltip(Gui.ToolTipData toolTip, Loot.ItemDesc itemDesc)
        {
            toolTip.TextId = "WS_ComponentTooltip";
            toolTip.Context = delegate(string theName, ref string theValue, ref bool theResult)
            {
                Common.ItemTooltipHelper.OnContextParam(itemDesc, null, null, null, theName, ref theValue, ref theResult);
            };
            toolTip.Format();
        }

        public ulong countItems(uint baseItemId)
        {
            InventoryDescription inv = inventory;
            return inv == null ? 0 : inv.countItems(baseItemId);
        }

        #region events

        public void subscribeOnInventoryUpdated(onInventoryUpdatedFunc callback)
        {
            _onInventoryUpdated += callback;
        }

        public void usubscribeFromInventoryUpdated(onInventoryUpdatedFunc callback)
        {
            _onInventoryUpdated -= callback;
        }

        public void subscribeOnCollectionCooldownUpdated(onInventoryUpdatedFunc callback)
        {
            _onCollectionCooldownUpdated += callback;
        }

        public void usubscribeOnCollectionCooldownUpdated(onInventoryUpdatedFunc callback)
        {
            _onCollectionCooldownUpdated -= callback;
        }

        public void SubscribeOnIncomingCollectionAccept(onInventoryUpdatedFunc callback)
        {
            _onIncomingCollectionAccept += callback;
        }

        public void UnsubscribeOnIncomingCollectionAccept(onInventoryUpdatedFunc callback)
        {
            _onIncomingCollectionAccept -= callback;
        }

        public void raiseInventoryUpdatedEvent()
        {
            if (_isHolded)
            {
                _updatePending = true;
                return;
            }
            _updatePending = false;
            if (_onInventoryUpdated != null)
                _onInventoryUpdated();
        }

        /// <summary>
        /// A new hero description may carry a new inventory and new collection request cooldowns.
        /// </summary>
        public void onUpdateHeroDescription()
        {
            raiseInventoryUpdatedEvent();
            if (_onCollectionCooldownUpdated != null)
                _onCollectionCooldownUpdated();
        }

        #endregion

        #region collection requests

        /// <summary>
        /// A friend gave the component the player asked for.
        /// </summary>
        internal void acceptCollectionRequest(AskCollectionItemData data)
        {
            if (data == null)
                return;
            if (data.clientId > 0)
                acceptedCollectionRequests.Add(new AcceptedHeroCollectionRequest(data));

            if (_onIncomingCollectionAccept != null)
                _onIncomingCollectionAccept();

            if (_session.location != null && _session.location.form != null)
                _session.location.form.updateMailBtn();
        }

        /// <summary>
        /// Thanks the friend with a gift, for an answer this helper recorded.
        /// </summary>
        public void trySendGift(AskCollectionItemData data)
        {
            if (_session.isInterfaceLocked)
                return;
            AcceptedHeroCollectionRequest request = acceptedCollectionRequests.Find(r => r.info == data);
            if (request != null)
                _session.playerData.giftsManager.sendGiftInternal(data.clientId);
        }

        internal bool hasIncomingCollectionAccepts()
        {
            return getAcceptCollectionRequestsCount() != 0;
        }

        public int getAcceptCollectionRequestsCount()
        {
            return acceptedCollectionRequests == null ? 0 : acceptedCollectionRequests.Count;
        }

        /// <summary>
        /// Answers stay while a gift to that friend can still be sent.
        /// </summary>
        public void removeGiftedAcceptedRequests()
        {
            acceptedCollectionRequests.RemoveAll(r => !_session.playerData.giftsManager.canSendGift(r.info.clientId));
        }

        #endregion
    }
}
