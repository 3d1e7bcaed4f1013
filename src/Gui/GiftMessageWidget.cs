/*
 * Shows one incoming gift as a mail message with accept and send-back buttons. update copies the
 * gift record, derives its flags from the gift state and refreshes the buttons, the item picture
 * and the tooltip. The buttons pass clicks to the player's gifts manager, and the widget changes
 * only on its next update call.
 */
using System;
using Common;
using Logic;
using Loot;
using RPG;
using Protocol;
using SharedTypes;
using UnityEngine;

namespace Gui
{
	public sealed class GiftMessageWidget : MailMessageWidget
	{
		public GiftMessageWidget()
		{
			if (GetType() == typeof(GiftMessageWidget))
			{
				Reset();
			}

			// Sending starts out allowed, and nothing in this class changes it.
			isCanSendGift = true;
		}
		public uint giftItemId { get; private set; }
		/// <summary>
		/// An item id with all bits set (~0) means the gift holds no item.
		/// </summary>
		public bool hasGiftItem { get { return unchecked((uint)(~0)) != giftItemId; } }
		public bool isCanAcceptGift { get; private set; }
		public bool isAcceptButtonLocked { get; private set; }
		public bool isCanSendGift { get; private set; }
		public bool isGiftTaken { get; private set; }
		public bool isAcceptGiftButtonVisible { get { return isCanAcceptGift; } }
		/// <summary>
		/// The send button is offered only while the accept button is hidden.
		/// </summary>
		public bool isSendGiftButtonVisible { get { return !isAcceptGiftButtonVisible && isCanSendGift; } }
		public void update(GiftsManager.IncomingGiftInfo igi)
		{
			// When a message is reused for another sender, the old sender's player data is dropped
			// first.
			if (_playerGiftInfo != null && _playerGiftInfo.fromPlayer != igi.info.fromPlayer)
			{
				_clearPlayerData();
			}
			_playerGiftInfo = igi.info;
			_senderHeroId = new ObjectId(_playerGiftInfo.fromPlayer);
			
			giftItemId = igi.info.itemId;
			// Both Incoming and Accepting show the accept button; Accepting also locks it.
			isCanAcceptGift = GiftsManager.GiftState.Incoming == igi.giftState || GiftsManager.GiftState.Accepting == igi.giftState;
			isAcceptButtonLocked = GiftsManager.GiftState.Accepting == igi.giftState;
			isGiftTaken = GiftsManager.GiftState.Accepted == igi.giftState;
			
			_updateWidgetMode();
			_updatePlayerInfo();
		}
		private void _updateWidgetMode()
		{
			GiftsManager gm = _session.playerData.giftsManager;
			
			_acceptButton.Visible = isAcceptGiftButtonVisible;
			// Accept is enabled only when it is not locked, the gift is not taken and the gifts
			// manager is not waiting on the server. Send is enabled only after the gift is taken.
			_acceptButton.Enabled = !isAcceptButtonLocked && !isGiftTaken && !gm.waitForServerOperation;
			_acceptButton.TextId = "RMF_AcceptBtn";
			
			setPlayerGiftImage(_extraMessageImage, (int)_playerGiftInfo.fromPlayer);
			
			_sendButton.Visible = isSendGiftButtonVisible && gm.canSendGift((int)_playerGiftInfo.fromPlayer);
			_sendButton.Enabled = isGiftTaken && !gm.waitForServerOperation;
			_sendButton.TextId = "RMF_SendGiftBtn";

			_messageText.TextId = "RMF_GiftMessageText";
		    
			string imageId = string.Empty;
			if (hasGiftItem && _session != null)
			{
				ItemDesc itemDesc = _session.itemsCollection.getItemDefaults(giftItemId);
				if (itemDesc != null)
				{
                    if (itemDesc != null && !string.IsNullOrEmpty(itemDesc.icon))
                    {
                        // The icon loses its extension and gains "textures/", and unit icons are
                        // pointed at the avatar folder. For example, "units/orc.png" becomes
                        // "textures/units_avatars/orc". Without a description or an icon, the
                        // image stays empty.
                        int dotIndex = itemDesc.icon.IndexOf(".");
                        imageId = "textures/" + (dotIndex >= 0 ? itemDesc.icon.Substring(0, dotIndex) : itemDesc.icon);
                        if (itemDesc.icon.StartsWith("units") && !itemDesc.icon.StartsWith("units_avatars"))
                        {
                            imageId = imageId.Replace("units", "units_avatars");
                        }
                    }

					_itemName = itemDesc.getNameTag();
					_itemTooltip.ToolTip.TextId = "RMF_GiftItem_TooltipText";
					_itemTooltip.ToolTip.Context = delegate(string theName, ref string theValue, ref bool theResult)
					{
						ItemTooltipHelper.OnContextParam(itemDesc, null, null, null, theName, ref theValue, ref theResult);
					};
					_messageAcceptedCheckbox.Visible = isGiftTaken;
				}
			}
			_itemImage.ImageId = imageId;
		}
		public static void setPlayerGiftImage(ImageWidget playerImageWidget, int playerId)
		{
			playerImageWidget.Visible = GameCore.getSession().playerData.giftsManager.hasGiftForPlayer(playerId);
			playerImageWidget.ImageId = "textures/interface/friends/gift";
		}
		protected override void updateMessage()
		{
			// Fills the message text with the sender's name, then the item name.
			_messageText.Format(new object[] { _playerName, _itemName });
		}
		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
			if (_acceptButton != null)
			{
				_acceptButton.Listener += onButtonEvent;
			}
			if (_sendButton != null)
			{
				_sendButton.Listener += onButtonEvent;
			}
		}
		public void onButtonEvent(ButtonWidget theWidget, ButtonEvent theEvent, object theParam)
		{
			LogicSession session = GameCore.getSession();
			if (ButtonEvent.Click == theEvent)
			{
				// Each click re-checks the conditions behind the button states. Send also asks the
				// gifts manager again whether a gift can go to that sender.
				if (theWidget == _acceptButton && isAcceptGiftButtonVisible && !isAcceptButtonLocked && session != null)
				{
					session.playerData.giftsManager.tryAcceptGift(_playerGiftInfo);
				}
				else if (theWidget == _sendButton && isSendGiftButtonVisible && session.playerData.giftsManager.canSendGift((int)_playerGiftInfo.fromPlayer))
				{
					session.playerData.giftsManager.trySendGift(_playerGiftInfo);
				}
			}
		}
		private SharedTypes.PlayerGiftInfo _playerGiftInfo;
		private string _itemName = string.Empty;
	}
}
