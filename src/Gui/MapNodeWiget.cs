/*
 * Map node widget that shows the node name, mode panels, player pawn, valor medal progress, a shop
 * button and up to three online friends. init stores the node and derives its global id and the
 * player's client id. UpdateNodeWidget and updateFriends both rely on those values, so init should
 * run first. While attached, the widget subscribes to the friends bar cache, and each update from
 * it rebuilds the friend icons. UpdateNodeWidget reads the player's position and movement from
 * Location to decide which panels are visible.
 */
using System;
using System.Collections.Generic;
using Protocol;

namespace Gui
{
	using Common;
	using Logic;

	using UnityEngine;
	
	public class MapNodeWiget : JointWidget
	{
		public const string TypeName = "MapNodeWiget";

		private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(MapNodeWiget));

		private bool _isLocked;

		public bool isLocked
		{
			get
			{
				return _isLocked;
			}
			set
			{
				_isLocked = value;
			}
		}
		
		[Widget.BindWidget("node_name")]
		private RichTextWidget _node_name;

		[Widget.BindWidget("node_mode")]
		private Widget _node_mode;

		[Widget.BindWidget("info_mode")]
		private Widget _info_mode;

		[Widget.BindWidget("node_friends")]
		private Widget _node_friends;

		[Widget.BindWidget("node_info_medal")]
		private ImageWidget _node_info_medal;
		[Widget.BindWidget("valor_medal_progress")]
		private ProgressWidget _valor_medal_progress;

		[Widget.BindWidget("node_shop_button")]
		private ButtonWidget _node_shop_button;

		[Widget.BindWidget("node_info_button")]
		private ButtonWidget _node_info_button;

		[Widget.BindWidget("player_pawn")]
		private PlayerPawnWidget _player_pawn;

		private Logic.NodeDescription _node;
		private int _playerClientId;
		private Logic.LogicSession _session = GameCore.getSession();
		
		public ButtonWidget getNodeShopButton()
		{
			return _node_shop_button;
		}

		//----------------------------------------
		// Constructor
		//----------------------------------------
		
		public MapNodeWiget()
		{
			if( this.GetType() == typeof(MapNodeWiget) )
				Reset();
		}
		
		public override string GetTypeName()
		{
			return TypeName;
		}

		/// <summary>
		/// Stays uint.MaxValue until init computes the global id from the location and node uid.
		/// </summary>
		private uint _globalNodeId = uint.MaxValue;

		/// <summary>
		/// Returns without changes when there is no session or location. The info panel shows only
		/// on an unlocked node the player is not in, and only while the player is neither moving
		/// nor fake moving. The pawn hides during fake moves.
		/// </summary>
		public void UpdateNodeWidget()
		{
			if( _session == null || Location.instance == null )
				return;

			var isPlayerInNode = Location.isPlayerInNode() && (Location.instance.currentNode != null ? Location.instance.currentNode.uid == _node.uid : false);
			var isPlayerMoving = Location.isPlayerMoving();
			var isPlayerFakeMoving = Location.isPlayerFakeMoving();

			_node_mode.Visible = isPlayerInNode;
			_info_mode.Visible = !_isLocked && ( !isPlayerInNode && !isPlayerMoving && !isPlayerFakeMoving );
			
			_player_pawn.Visible = isPlayerInNode && !isPlayerFakeMoving;

			_updateValorMedal(isPlayerInNode);

			var hashRequest = _session.playerData.getNodeShop(_globalNodeId);
			var needShopFill = (null != hashRequest && 0 < hashRequest.Count);

			// The shop button is enabled only when the node shop has entries and no battle start
			// is pending.
			_node_shop_button.Enabled = needShopFill && !_session.waitingForStartBattle;

			updateFriends();
			_updateTooltip();
		}

		/// <summary>
		/// Shows the progress bar when the player is in the node and the medal icon otherwise. Both
		/// appear only when victory info exists for this node.
		/// </summary>
		private void _updateValorMedal(bool _playerInNode)
		{
			if (_node == null)
			{
				_log.Warn("_updateValorMedal: Current node is null");
				return;
			}
			if (_session == null)
				return;
			var countLimitPair = _session.playerData.getValorNodeVictoriesInfo(Location.instance.uid, this._node.uid);
			_valor_medal_progress.Visible = _playerInNode && (countLimitPair != null);
			_node_info_medal.Visible = !_playerInNode && (countLimitPair != null);

			if (countLimitPair == null)
			{
				return;
			}

			var isCompleatValorNode = _session.playerData.isValorNode(Location.instance.uid, _node.uid);
			// Progress is count over limit, so 2 of 5 gives 0.4. A completed valor node, or a
			// count equal to the limit, shows full progress.
			float progress = 1.0f;
			if (!isCompleatValorNode && countLimitPair.count != countLimitPair.limit)
				progress = (float)countLimitPair.count / (float)countLimitPair.limit;
			
			_valor_medal_progress.Value = progress;
			// Frame 0 marks a completed valor node; frame 1 is used otherwise.
			_node_info_medal.ImageFrame = (uint)(isCompleatValorNode ? 0 : 1);

		}
		
		public void init(Logic.NodeDescription node)
		{
			_node = node;
			if (null == _node)
				return;

			_globalNodeId = Logic.PlayerPersistentData.getGlobalNodeId(Location.instance.uid, _node.uid);

			if (null != _session && null != _session.playerData && null != _session.playerData.description)
			{
				_playerClientId = _session.playerData.description.clientId;
			}

			_node_name.Format(_node.label);
			_player_pawn.init();
		}
		
		public override void OnAddedToParent()
		{
			base.OnAddedToParent();

			// Both buttons share OnButtonEvent. The friends cache subscription made here is undone
			// in OnRemovedFromParent.
			_node_shop_button.Listener += OnButtonEvent;
            _node_info_button.Listener += OnButtonEvent;

			FriendsBarCache cache = GameCore.getFriendsBarCache();
			if (null != cache)
			{
				cache.SubscribeOnFriendsInfoUpdated(onFriendsInfoUpdated);
			}
		}

		public override void OnRemovedFromParent()
		{
			base.OnRemovedFromParent();

			FriendsBarCache cache = GameCore.getFriendsBarCache();
			if (null != cache)
			{
				cache.UnsubscribeOnFriendsInfoUpdated(onFriendsInfoUpdated);
			}
		}

		/// <summary>
		/// Clicks on either button call the same node shop handler on the location form. Hovering
		/// refreshes the shop tooltip.
		/// </summary>
		public void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			if (theEvent == ButtonEvent.Click)
			{
				if (theButton == _node_shop_button)
				{
					Location.instance.form.onNodeShopButtonClick(_node);
				}
				else if (theButton == _node_info_button)
				{
					Location.instance.form.onNodeShopButtonClick(_node);
				}
			}
			else
			if (theEvent == ButtonEvent.MouseEnter)
				_updateTooltip();
		}

		private void _updateTooltip()
		{
			// When GameCore reports that no hotkey is needed, a separate text id is used.
			_node_shop_button.ToolTip.TextId = GameCore.isDontNeedShowHotkey ? "SB_Shop_Tooltip_Tablets" : "SB_Shop_Tooltip";
		}

		public void onFriendsInfoUpdated(FriendsBarCache sender)
		{
			updateFriends();
		}

		/// <summary>
		/// Syncs friend widgets with the online friend list. When the list is empty, it clears and
		/// hides everything. Otherwise it removes widgets whose client id is no longer listed, adds
		/// widgets for the rest up to three children, then centres them in a row.
		/// </summary>
		public void updateFriends()
		{
			FriendsBarCache cache = GameCore.getFriendsBarCache();
			List<SimpleHeroDescription> list = cache.getOnlineNodeFriends(_globalNodeId, _playerClientId);

			if (list == null || list.Count == 0)
			{
				_node_friends.RemoveAllChilds();
				_node_friends.Visible = false;
				return;
			}

			// deleting widgets for offline friends
			_node_friends.Visible = true;

			LinkedListNode<Widget> node = _node_friends.FirstChild;
			while(node != null)
			{
				FriendInfoWidget widget = node.Value as FriendInfoWidget;

				bool deleteWidget = true;
				if (widget != null)
				{
					foreach(SimpleHeroDescription d in list)
					{
						if (widget.clientId == d.clientId)
						{
							// Matched friends are removed from the list, so only friends without a
							// widget remain to be added below. The break leaves the foreach right
							// after the removal.
							list.Remove(d);
							deleteWidget = false;
							break;
						}
					}
				}

				if (deleteWidget)
				{
					// Next is read before removal so the walk can continue past the removed node.
					LinkedListNode<Widget> nodeNext = node.Next;
					_node_friends.RemoveChild(node);
					node = nodeNext;
				}
				else
					node = node.Next;
			}

			//----------
			// adding widgets for new friends
			int childCount = 3;
			int existedWidgetsCount = _node_friends.ChildCount;

			// Adds at most 3 minus the existing count, and no more than the friends left in the
			// list.
			for (int i = 0; i < (childCount - existedWidgetsCount); ++i)
			{
				if (i >= list.Count)
					break;

				SimpleHeroDescription friend = list[i];

				FriendInfoWidget widget = new FriendInfoWidget();
				widget.parentForm = Location.instance.form;
				widget.setPlayer(friend);
				_node_friends.AddChild(widget);
			}

			// align widgets
			childCount = _node_friends.ChildCount;
			if (childCount == 0)
			{
				_node_friends.Visible = false;
				return;
			}

			int n = 0;
			int elementWidth = 0;

			Int32 spaceHor = 2; //2px
			Int32 spaceVer = 2; //2px
			Int32 startPosX = 0; //0px

			LinkedListNode<Widget> nodeToPosition = _node_friends.FirstChild;
			while(nodeToPosition != null)
			{
				FriendInfoWidget widget = nodeToPosition.Value as FriendInfoWidget;
				// The first child's width is used for every child and sets the starting x that
				// centres the row. For example, with a container 100 wide and three children 30
				// wide, the row is 3*30 + 2*2 = 94. startPosX is then 3, and the children land at
				// 3, 35 and 67.
				if (widget != null && n == 0)
				{
					elementWidth = widget.Width;
					
					//calculate startPosX
					startPosX = (_node_friends.Width - (childCount * elementWidth + (childCount - 1) * spaceHor)) / 2;
				}
				widget.X = startPosX + n * (spaceHor + elementWidth);
				widget.Y = spaceVer;

				nodeToPosition = nodeToPosition.Next;
				++n;
			}
		}
	}
}
