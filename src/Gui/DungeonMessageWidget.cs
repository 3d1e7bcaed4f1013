/*
 * Shows a dungeon mail message in one of two modes, fixed at construction: Request for an incoming
 * dungeon request and Accept for an accepted hero request. updateRequest and updateAccept each
 * reject the wrong mode and store the new info. They clear cached player data when the other
 * player changes, then refresh buttons, texts and the tooltip before updating player info. Button
 * clicks go to the session's dungeon and gifts managers.
 */
using System;
using Common;
using Common.Logger;
using Loot;
using SharedTypes;
using UnityEngine;

namespace Gui
{
	
	public sealed class DungeonMessageWidget : MailMessageWidget
	{
		public const string _avatarPath = @"textures/units_avatars/";

		private static readonly Logger _log = Logger.get(typeof(DungeonMessageWidget));

		private DungeonRequestInfo _requestInfo;
		private HeroDungeonRequest _acceptInfo;
		/// <summary>
		/// The update methods and updateMessage branch on this value; with Unknown, updateMessage
		/// formats nothing.
		/// </summary>
		private Mode _mode = Mode.Unknown;
		
		private string _armyName = String.Empty;
		private string _nodeName = String.Empty;
		
		public enum Mode
		{
			Unknown,
			Request,
			Accept,
		}

		public DungeonMessageWidget(Mode mode)
		{
			_mode = mode;
			if ( GetType() == typeof(DungeonMessageWidget))
			{
				Reset();
			}
		}

		#region Properties

		public bool isCanAcceptRequest { get; private set; }
		public bool isAcceptRequestButtonVisible { get { return isCanAcceptRequest; } }
		public bool isAcceptButtonLocked { get; private set; }
		public bool isRequestAccepted { get; private set; }

		#endregion

		#region Overrides from Widget.

		public override void OnAddedToParent() {
			base.OnAddedToParent();

			if (_acceptButton != null) {
				_acceptButton.Listener += onButtonEvent;
			}

			if (_sendButton != null) {
				_sendButton.Listener += onButtonEvent;
			}
		}

		#endregion

		#region Methods

		public void onButtonEvent(ButtonWidget theWidget, ButtonEvent theEvent, object theParam)
		{
			var session = GameCore.getSession();

			switch (theEvent) {
			case ButtonEvent.Click:
				// Acceptance is sent only if the button is visible, not locked and a session
				// exists, so a click while in the Accepting state does nothing.
				if (theWidget == _acceptButton) {
					//Accept Request
					if (isAcceptRequestButtonVisible && !isAcceptButtonLocked && session != null) {
						session.playerData.dungeonManager.acceptIncomingDungeonRequest(_requestInfo);
					}
				}
				else if (theWidget == _sendButton) {
					if (session.playerData.giftsManager.canSendGift(_acceptInfo.acceptedClient)) {
						//send gift
						session.playerData.dungeonManager.trySendGift(_acceptInfo);
					}
				}
				
				break;
			}
		}

		internal void updateRequest(Logic.IncomingDungeonRequestInfo idri)
		{
			if (_mode != Mode.Request) {
				_log.Error("Incorrect widget mode {0}, required {1}", _mode, Mode.Request);
				return;
			}

			// Cached player data is cleared only when the sender differs from the request shown
			// before, so repeated updates for the same player keep it.
			if(_requestInfo != null && _requestInfo.fromPlayer != idri.info.fromPlayer) {
				_clearPlayerData();
			}

			_requestInfo = idri.info;

			_senderHeroId = new Protocol.ObjectId(_requestInfo.fromPlayer);

			// Worked case: Incoming leaves the button visible and unlocked, and Accepting leaves
			// it visible but locked. Accepted hides it and shows the accepted checkbox.
			isCanAcceptRequest = Logic.DungeonManager.RequestState.Incoming == idri.requestState
					|| Logic.DungeonManager.RequestState.Accepting == idri.requestState;

			isAcceptButtonLocked = Logic.DungeonManager.RequestState.Accepting == idri.requestState;
			isRequestAccepted = Logic.DungeonManager.RequestState.Accepted == idri.requestState;

			_updateRequestWidgetMode();
			_updatePlayerInfo();
		}

		internal void updateAccept(Logic.AcceptedHeroDungeonRequest ahdr)
		{
			if (_mode != Mode.Accept) {
				_log.Error("Incorrect widget mode {0}, required {1}", _mode, Mode.Accept);
				return;
			}

			if(_acceptInfo != null && _acceptInfo.acceptedClient != ahdr.info.acceptedClient) {
				_clearPlayerData();
			}

			_acceptInfo = ahdr.info;

			_senderHeroId = new Protocol.ObjectId((uint)_acceptInfo.acceptedClient);

			_updateAcceptWidgetMode();
			_updatePlayerInfo();
		}

		private void _updateRequestWidgetMode()
		{
			Logic.DungeonManager dm = _session.playerData.dungeonManager;

			_acceptButton.Visible = isAcceptRequestButtonVisible;
			// The button is also disabled while the dungeon manager waits for a server operation,
			// so a second accept cannot be sent during a pending one.
			_acceptButton.Enabled = !isAcceptButtonLocked && !isRequestAccepted && !dm.waitForServerOperation;
			_acceptButton.TextId = "RMF_HelpBtn";
			_messageText.TextId = "RMF_DungeonRequestMessageText";


			_setInfo(_requestInfo.armyId, _requestInfo.nodeId);

			_messageAcceptedCheckbox.Visible = isRequestAccepted;
			_itemTooltip.Enabled = false;
		}

		private void _updateAcceptWidgetMode()
		{
			Logic.DungeonManager dm = _session.playerData.dungeonManager;
			Logic.GiftsManager gm = _session.playerData.giftsManager;
			
			// Visibility uses the same canSendGift check as the click handler. The button is
			// disabled while the gifts manager waits on the server.
			_sendButton.Visible = gm.canSendGift(_acceptInfo.acceptedClient);
			_sendButton.Enabled = !gm.waitForServerOperation;
			_sendButton.TextId = "RMF_SendGiftBtn";

			_messageText.TextId = "RMF_DungeonAcceptMessageText";
			GiftMessageWidget.setPlayerGiftImage(_extraMessageImage, _acceptInfo.acceptedClient);

			_setInfo(_acceptInfo.armyId, _acceptInfo.nodeId);
			
			HeroDungeonInfo info = dm.getDungeonInfo(_acceptInfo.nodeId, _acceptInfo.armyId);

			// Without dungeon info, the checkbox and tooltip keep their previous state and text.
			if (info == null)
				return;

			_messageAcceptedCheckbox.Visible = info.canStartBattle();
			_itemTooltip.Enabled = true;

			if (info.canStartBattle()) {
				_itemTooltip.ToolTip.TextId = "RMF_DungeonAcceptCanBattleTooltip";
			}
			else {
				_itemTooltip.ToolTip.TextId = "RMF_DungeonAcceptProgressTooltip";
				// Until battle can start, the tooltip shows the count of accepted requests against
				// limitCount.
				_itemTooltip.ToolTip.Format(info.getAcceptedRequests(), info.limitCount);
			}
		}

		private void _setInfo(uint armyId, uint nodeId) {
			Logic.ArmyTemplate at = _session.armiesContainer.getArmy(armyId);
			// A missing army template leaves the image, the army name and the node name unchanged,
			// so the message can show names from the previous data.
			if (at == null) {
				_log.ErrorA("Army template {0} not found", armyId);
				return;
			}

			_itemImage.ImageId = _avatarPath + at.icon;
			_armyName = at.name;

			Logic.NodeDescription nd = Location.instance.getNodeDesc(nodeId);
			if (nd != null)
				_nodeName = nd.label;
		}
		
		protected override void updateMessage()
		{
			switch (_mode) {
			case Mode.Request:
				_messageText.Format(_playerName, _armyName);
				break;

			case Mode.Accept:
				_messageText.Format(_playerName, _armyName, _nodeName);
				break;
			}
		}

		#endregion
	}

}
