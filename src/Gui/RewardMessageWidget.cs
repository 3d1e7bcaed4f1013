/*
 * Renders a mail row for a reward. update copies the reward and derives acceptance flags from its
 * state, then _updateWidgetMode sets the buttons, text, counts, icon and tooltip. OnAddedToParent
 * wires the buttons and stores the player language used in the description lookup. If update runs
 * before that, the language is still null and the lookup matches only a description whose language
 * is null, otherwise the text shows "N/A". An accept click is forwarded to the rewards manager.
 */
using Common;
using Logic;

using System;

using UnityEngine;

namespace Gui
{
    public sealed class RewardMessageWidget : MailMessageWidget
    {
        public uint rewardItemId { get; private set; }
        /// <summary>
        /// UInt32.MaxValue in rewardItemId means the reward carries no item.
        /// </summary>
        public bool hasGiftItem { get { return (UInt32.MaxValue != rewardItemId); } }
        public bool isCanAcceptReward { get; private set; }
        public bool isAcceptButtonLocked { get; private set; }
        public bool isCanSendGift { get; private set; }
        public bool isRewardTaken { get; private set; }

        public bool isAcceptRewardButtonVisible { get { return (isCanAcceptReward); } }
        
        private SharedTypes.MailReward _mailReward;
        private string _playerLanguage;

        [Widget.BindWidget("massMailIcon")]
        private ImageWidget _massMailIcon;
        [Widget.BindWidget("itemsInSlotCount")]
        private RichTextWidget _itemsInSlotCount;
        [Widget.BindWidget("messageAcceptedCheckboxMailReward")]
        private CheckboxWidget _messageAcceptedCheckboxCheckboxMailReward;
        [Widget.BindWidget("itemImageMailReward")]
        private ImageWidget _itemImageMailReward;

        public RewardMessageWidget()
        {
            // The class is sealed, so this check always passes and Reset always runs.
            if (GetType() == typeof(RewardMessageWidget))
            {
                Reset();
            }
            isCanSendGift = true;
        }
        
        public void update(RewardsManager.IncomingRewardInfo iri)
        {
            // A rebound widget first clears the data of the previous reward.
            if (null != _mailReward)
            {
                _clearPlayerData();
            }
            _mailReward = iri.rewardInfo;
            rewardItemId = iri.rewardInfo.itemId;
            // For example, the Accepting state makes isCanAcceptReward and isAcceptButtonLocked
            // true, so the button is visible but disabled; the Accepted state hides it.
            isCanAcceptReward = (RewardsManager.RewardState.Incoming == iri.rewardState) || (RewardsManager.RewardState.Accepting == iri.rewardState);
            isAcceptButtonLocked = (RewardsManager.RewardState.Accepting == iri.rewardState);
            isRewardTaken = (RewardsManager.RewardState.Accepted == iri.rewardState);
            _updateWidgetMode();
        }

        private void _updateWidgetMode()
        {
            GiftsManager gm = _session.playerData.giftsManager;

            _messageAcceptedCheckbox.Visible = false;
            _acceptButton.Visible = isAcceptRewardButtonVisible;
            // The server-wait flag is read only when this method runs, so the enabled state
            // reflects that moment.
            _acceptButton.Enabled = (false == isAcceptButtonLocked) && (false == isRewardTaken) && (false == gm.waitForServerOperation);
            _acceptButton.TextId = "RMF_AcceptBtn";
            _avatarImage.Visible = true;
            _avatarImage.ImageId = "textures/items/HeroItem_Quest_Letter_01";
            // A null description list, or no entry in the player language, leads to "N/A" as the
            // message text.
            SharedTypes.ClanPvPChallenge.Subchallenge.Description desc = (null == _mailReward.descriptions)
                ? (null)
                : (_mailReward.descriptions.Find(desc_ => desc_.language == _playerLanguage));
            _messageText.Text = (null == desc) ? ("N/A") : (desc.description);
            _massMailIcon.Visible = true;
            // A count of zero or less hides the count label and empties its text.
            if (_mailReward.itemCount > 0)
            {
                _itemsInSlotCount.Visible = true;
                _itemsInSlotCount.Text = _mailReward.itemCount.ToString();
            }
            else
            {
                _itemsInSlotCount.Visible = false;
                _itemsInSlotCount.Text = String.Empty;
            }
            string itemImage = String.Empty;
            if (hasGiftItem && (null != _session))
            {
                Loot.ItemDesc itemDesc;
                itemDesc = _session.itemsCollection.getItemDefaults(rewardItemId);
                if (null != itemDesc)
                {
                    if ((null != itemDesc) && (false == String.IsNullOrEmpty(itemDesc.icon)))
                    {
                        // An icon "units/a.png" becomes "textures/units/a", then
                        // "textures/units_avatars/a". Icons without a dot keep their full name,
                        // and Replace rewrites every occurrence of the substring.
                        int dotIndex = itemDesc.icon.IndexOf(".");
                        itemImage = "textures/" + (dotIndex >= 0 ? itemDesc.icon.Substring(0, dotIndex) : itemDesc.icon);
                        if ((itemImage.StartsWith("textures/units")) && (false == itemImage.StartsWith("textures/units_avatars")))
                        {
                            itemImage = itemImage.Replace("textures/units", "textures/units_avatars");
                        }
                    }
                    _itemTooltip.ToolTip.TextId = "RMF_GiftItem_TooltipText";
                    // The delegate captures itemDesc, so tooltip keys are resolved from that item
                    // whenever the tooltip asks for them.
                    _itemTooltip.ToolTip.Context = new ContextKeyResolver(
                                                       delegate(String theName, ref String theValue, ref Boolean theResult)
                                                       {
                                                           ItemTooltipHelper.OnContextParam(itemDesc, null, null, null, theName, ref theValue, ref theResult);
                                                       }
                                                   );
                    // The taken checkbox is set only when an item description was found.
                    _messageAcceptedCheckboxCheckboxMailReward.Visible = isRewardTaken;
                    _messageAcceptedCheckboxCheckboxMailReward.Checked = isRewardTaken;
                }
            }
            // The image stays visible even when no icon path was built and the id is empty.
            _itemImageMailReward.Visible = true;
            _itemImageMailReward.ImageId = itemImage;
        }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            // Each button is null-checked before its listener is attached.
            if (null != _acceptButton)
            {
                _acceptButton.Listener += new ButtonListener(this.onButtonEvent);
            }
            if (null != _sendButton)
            {
                _sendButton.Listener += new ButtonListener(this.onButtonEvent);
            }
            // This stores the language that the description lookup in _updateWidgetMode compares
            // against.
            _playerLanguage = GameCore.getSession().playerData.description.defaultLanguage;
        }

        /// <summary>
        /// This override does not call the base method, so the base message refresh is replaced by
        /// nothing.
        /// </summary>
        protected override void updateMessage()
        {
        }

        /// <summary>
        /// Declared with new, so it hides the base handler; the listeners attached in
        /// OnAddedToParent target this version. Only the accept button has any effect here.
        /// </summary>
        new public void onButtonEvent(ButtonWidget theWidget, ButtonEvent theEvent, System.Object theParam)
        {
            LogicSession session = GameCore.getSession();
            if (theEvent != ButtonEvent.Click)
                return;

            // Re-checking the flags ignores clicks while the reward is already being accepted.
            if ((theWidget == _acceptButton) && (isAcceptRewardButtonVisible) && (false == isAcceptButtonLocked))
            {
                if (null != session)
                {
                    session.playerData.rewardsManager.tryAcceptReward(_mailReward);
                }
            }
        }
    }
}
