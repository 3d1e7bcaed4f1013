/*
 * Shows one incoming castle attack log as a mail message with a counterattack button. update takes
 * the log, extracts the reward item, the gold change and the rating change, and then refreshes the
 * button, the item icon and the player info. The button's enabled state combines session, manager
 * and static lock flags. OnUpdate polls the static lock so that all instances react to it.
 */
using System;


using Common;
using Logic;

namespace Gui
{
    public sealed class CastleAttackMessageWidget : MailMessageWidget
    {
        public CastleAttackMessageWidget()
        {
            if (GetType() == typeof(CastleAttackMessageWidget))
                Reset();
        }

        private SharedTypes.HeroCastleAttackLogItem _castleAttackLog;

        public uint rewardItemId { get; private set; }
        public int rewardItemCount { get; private set; }
        public int moneyChangeCount { get; private set; }
        public float eloRatingDelta { get; private set; }
        /// <summary>
        /// update sets rewardItemId to 0xFFFFFFFF when the log has no sphere resource, and this
        /// property tests for that value.
        /// </summary>
        public bool hasRewardItem { get { return 0xFFFFFFFF != rewardItemId; } }
        public bool isCounterAttacktButtonLocked { get { return _session.waitingForStartBattle || null == _senderHeroDesc; }}
        public bool isCounterAttackButtonVisible { get { return !_castleAttackLog.isWin; }}
        /// <summary>
        /// Shared by all instances; each instance notices a change in OnUpdate.
        /// </summary>
        static public bool bLockCounterAttack = false;


        public void update(CastleAttackLogManager.IncomingCastleLog icl)
        {
            // Data for the previous sender is cleared only when the aggressor changes.
            if (null != _castleAttackLog && _castleAttackLog.aggressorHeroId != icl.message.aggressorHeroId)
            {
                _clearPlayerData();
            }

            _castleAttackLog = icl.message;
            _senderHeroId = new Protocol.ObjectId(_castleAttackLog.aggressorHeroId);
            // Reset before scanning, so resources missing from the new log do not keep values from
            // an earlier one.
            rewardItemId = 0xFFFFFFFF;
            rewardItemCount = 0;
            moneyChangeCount = 0;
            if (null != _castleAttackLog.changedResource && _castleAttackLog.changedResource.Count > 0)
            {
                foreach (SharedTypes.CastleResource castleResource in _castleAttackLog.changedResource)
                {
                    // If several entries share a type, the last one wins.
                    if (SharedTypes.CastleStructureResource.Sphere == castleResource.resourceType)
                    {
                        rewardItemId = castleResource.uid;
                        rewardItemCount = castleResource.count;
                    }
                    else if (SharedTypes.CastleStructureResource.Gold == castleResource.resourceType)
                    {
                        moneyChangeCount = castleResource.count;
                    }
                }
            }

            eloRatingDelta = (float)_castleAttackLog.deltaEloRating;

            _updateWidgetMode();
            _updatePlayerInfo();
        }

        private void _updateWidgetMode()
        {
            _sendButton.TextId = "RMF_CastleLogCounterAttacktBtnText";

            _updateCounterattackButton();

            _messageAcceptedCheckbox.Visible = false;

            string image = string.Empty;
            if (hasRewardItem && null != _session)
            {
                var itemDesc = _session.itemsCollection.getItemDefaults(rewardItemId);
                if (null != itemDesc && null != itemDesc && false == string.IsNullOrEmpty(itemDesc.icon))
                {
                    // Drops the file extension. An icon name without a dot is used whole.
                    int dotIndex = itemDesc.icon.IndexOf(".");
                    image = "textures/" + (dotIndex >= 0 ? itemDesc.icon.Substring(0, dotIndex) : itemDesc.icon);
                    // Example: an icon of units/x.png becomes textures/units/x, then
                    // textures/units_avatars/x. Replace changes every occurrence of units in the
                    // path.
                    if (itemDesc.icon.StartsWith("units") && !itemDesc.icon.StartsWith("units_avatars"))
                    {
                        image = image.Replace("units", "units_avatars");
                    }

                    _itemTooltip.ToolTip.TextId = "RMF_CastleLogItem_TooltipText";
                    // The tooltip resolves its placeholders through the item helper for this item
                    // description.
                    _itemTooltip.ToolTip.Context = new Common.ContextKeyResolver
                    (
                        (string theName, ref string theValue, ref bool theResult) =>
                        {
                            ItemTooltipHelper.OnContextParam(itemDesc, null, null, null, theName, ref theValue, ref theResult);
                        }
                    );
                }
            }
            // Left empty when there is no reward item or no icon, which clears any earlier image.
            _itemImage.ImageId = image;
        }

        private bool _lastLockState = false;

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);

            // Refreshes only when the static lock has changed since this instance last looked.
            if (_lastLockState != bLockCounterAttack)
            {
                _lastLockState = bLockCounterAttack;
                _updateCounterattackButton();
            }
        }

        private void _updateCounterattackButton()
        {
            var castleAttackLogManager = _session.playerData.castleAttackLogManager;

            // The button shows only for lost defences and is disabled while any of the lock
            // conditions holds.
            _sendButton.Visible = isCounterAttackButtonVisible;
            _sendButton.Enabled = !(isCounterAttacktButtonLocked || castleAttackLogManager.waitForServerOperation || bLockCounterAttack);
        }

        protected override void updateMessage()
        {
            if (!_castleAttackLog.isWin)
            {
                _messageText.TextId = "RMF_CastleLogMessageText_Fail";
            }
            else 
            {
                _messageText.TextId = "RMF_CastleLogMessageText_Win";
            }

            // The money text key is chosen by the sign of the change; zero counts as added money.
            string type = moneyChangeCount < 0 ? "RMF_CastleLogMessageText_LostMoney" : "RMF_CastleLogMessageText_AddMoney";

            // The rating change is shown as a rounded magnitude, so -12.6 appears as 13.
            _messageText.Format(_playerName, type, moneyChangeCount, _itemImage.ImageId, rewardItemCount, System.Math.Round(System.Math.Abs(eloRatingDelta)));

            _updateCounterattackButton();
        }

        #region implemmentation MessageWidget's methods


        public override void OnAddedToParent()
        {
            base.OnAddedToParent();

            if (null != _acceptButton)
            {
                _acceptButton.Listener += new ButtonListener(this.onButtonEvent);
            }

            if (null != _sendButton)
            {
                _sendButton.Listener += new ButtonListener(this.onButtonEvent);
            }
        }


        public void onButtonEvent(ButtonWidget theWidget, ButtonEvent theEvent, object theParam)
        {
            switch (theEvent)
            {
                case ButtonEvent.Click:
                    // The visibility and lock conditions are checked again here, so a click on a
                    // button that was disabled after it was shown starts nothing.
                    if (theWidget == _sendButton && isCounterAttackButtonVisible && !isCounterAttacktButtonLocked && !bLockCounterAttack)
                    {
                        Castle.CastleHelper.counterattack(_castleAttackLog.logId);
                    }
                    break;
            }
        }

        #endregion
    }
}
