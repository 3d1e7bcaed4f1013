using System.Collections.Generic;

using Gui;
using Network.Core.RClasses;
using Protocol;
using SharedTypes;
using ZENRAVIA.Server.ChatServer;

namespace ZalsaRio.UnityClient
{
	/// <summary>
	/// Receives the chat server's calls (through L, its LIChatClient) and shows them in the chat
	/// widget set by setChatCtrl; lines typed into that widget go to the room of the selected tab.
	/// Rooms map to the widget's channels: battle, clan and global to ChatChannel's constants,
	/// each private room to a (hidden) tab of its own from PRIVATE_CHANNEL_FIRST on. The last
	/// lines are kept and shown as history in the tabs of the next widget set.
	/// </summary>
	public class ChatClient : IChatClient
	{
		public const int typeId = LIChatClient._typeId;
		private const uint PRIVATE_CHANNEL_FIRST = 100;
		private const int MAX_HISTORY = 50;

		private class Line
		{
			public uint channel;
			public string text;
			public string nick;
			public string chevron;
			public int? playerId;
			public ulong? heroId;
		}

		private class PrivateRoom
		{
			public uint channel;
			public RIChatRoomForClient room;
			public PrivateChatParams par;
			public bool hasParams;
		}

		private static Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(ChatClient));
		private NetworkClient m_Parent;
		private ChatWidget _chatCtrl;
		private Dictionary<byte, RIChatRoomForClient> _rooms = new Dictionary<byte, RIChatRoomForClient>();
		private Dictionary<long, PrivateRoom> _privateRooms = new Dictionary<long, PrivateRoom>();
		private HashSet<uint> _hiddenTabs = new HashSet<uint>();
		private List<Line> _history = new List<Line>();
		private uint _nextPrivateChannel = PRIVATE_CHANNEL_FIRST;

		/// <summary>
		/// The L-object for this chat client; NetworkClient creates it once and reuses it.
		/// </summary>
		public LIChatClient L;

		public ChatClient(NetworkClient parent)
		{
			m_Parent = parent;
		}

		#region IChatClient
		public void setChatRoom(byte type, long chatRoomId, RIChatRoomForClient chatRoom)
		{
			_log.Debug("setChatRoom type={0} id={1}", type, chatRoomId);
			if (type == (byte)ChatRoomTypes.PRIVATE_CHAT_ROOM)
			{
				_getPrivateRoom(chatRoomId).room = chatRoom;
			}
			else
			{
				_rooms[type] = chatRoom;
				// A clan room given while the chat is shown (a clan created or joined) brings its tab, as the panel adds it at its start.
				if (type == (byte)ChatRoomTypes.CLAN_CHAT_ROOM && _chatCtrl != null && _chatCtrl.GetTab(ChatChannel.CLAN_CHANNEL) == null)
				{
					_chatCtrl.AddTabByIds("chat_tab_2", "chat_tab_tool_tip2", ChatChannel.CLAN_CHANNEL);
				}
			}
		}

		public void onChatMsg(byte type, long chatId, byte[] msgData)
		{
			bool ok;
			ChatCacheEntry entry = StructDeserializer.fromArray<ChatCacheEntry>(m_Parent.clientNetwork, msgData, out ok);
			if (!ok || entry == null)
			{
				_log.Error("Bad chat message in room type={0} id={1}", type, chatId);
				return;
			}
			uint channel = type == (byte)ChatRoomTypes.PRIVATE_CHAT_ROOM ? _getPrivateRoom(chatId).channel : _channelOf(type);
			_addLine(channel, entry.message, entry.nick, entry.chevron, entry.id, entry.heroId);
		}

		public void onMegaphoneMsg(bool isGM, string nick, string chevron, string msg)
		{
			_addLine(ChatChannel.GLOBAL_CHANNEL, msg, nick, chevron, null, null);
		}

		public void onMegaphoneEvent(MegaphoneEvent eventData)
		{
			if (eventData != null)
			{
				_addLine(ChatChannel.GLOBAL_CHANNEL, eventData.message, eventData.heroName, string.Empty, null, eventData.heroId);
			}
		}

		public void setPrivateChatRoomParams(PrivateChatParams par)
		{
			PrivateRoom room = _getPrivateRoom(par.id);
			room.par = par;
			room.hasParams = true;
			if (_chatCtrl != null)
			{
				_addPrivateTab(room);
			}
		}
		#endregion

		/// <summary>
		/// Selects the private chat with this client when one exists.
		/// </summary>
		public bool activatePrivateChatcIfExist(int clientId)
		{
			PrivateRoom room;
			if (!_privateRooms.TryGetValue(PrivateChatIdMaker.makeRequestId(m_Parent.clientId, clientId), out room))
			{
				return false;
			}
			_showChannel(room.channel);
			return true;
		}

		/// <summary>
		/// Opens the chat widget on the newest private chat (or as it is, when there is none).
		/// </summary>
		public void showChat()
		{
			uint channel = ChatChannel.InvalidId;
			foreach (PrivateRoom room in _privateRooms.Values)
			{
				if (channel == ChatChannel.InvalidId || room.channel > channel)
				{
					channel = room.channel;
				}
			}
			_showChannel(channel);
		}

		public bool IsBattleChatAvailable()
		{
			return REntityBase.isValid(_room(ChatRoomTypes.BATTLE_CHAT_ROOM));
		}

		public bool IsClanChatAvailable()
		{
			return REntityBase.isValid(_room(ChatRoomTypes.CLAN_CHAT_ROOM));
		}

		/// <summary>
		/// Null detaches the current widget.
		/// </summary>
		public void setChatCtrl(ChatWidget chatCtrl)
		{
			if (_chatCtrl != null)
			{
				_chatCtrl.Listener -= _onChatEvent;
			}
			_chatCtrl = chatCtrl;
			if (_chatCtrl == null)
			{
				return;
			}
			_chatCtrl.Listener += _onChatEvent;
			foreach (PrivateRoom room in _privateRooms.Values)
			{
				_addPrivateTab(room);
			}
			foreach (Line line in _history)
			{
				if (_chatCtrl.GetTab(line.channel) != null)
				{
					_chatCtrl.AddHistoryItem(line.channel, line.text, line.nick, line.chevron, line.playerId, line.heroId);
				}
			}
		}

		public void setHiddenTab(uint channelId, bool hidden)
		{
			if (hidden)
			{
				_hiddenTabs.Add(channelId);
			}
			else
			{
				_hiddenTabs.Remove(channelId);
			}
		}

		private RIChatRoomForClient _room(ChatRoomTypes type)
		{
			RIChatRoomForClient room;
			_rooms.TryGetValue((byte)type, out room);
			return room;
		}

		private static uint _channelOf(byte type)
		{
			switch ((ChatRoomTypes)type)
			{
				case ChatRoomTypes.BATTLE_CHAT_ROOM: return ChatChannel.BATTLE_CHANNEL;
				case ChatRoomTypes.CLAN_CHAT_ROOM: return ChatChannel.CLAN_CHANNEL;
				default: return ChatChannel.GLOBAL_CHANNEL;
			}
		}

		private PrivateRoom _getPrivateRoom(long chatRoomId)
		{
			PrivateRoom room;
			if (!_privateRooms.TryGetValue(chatRoomId, out room))
			{
				room = new PrivateRoom();
				room.channel = _nextPrivateChannel++;
				_privateRooms.Add(chatRoomId, room);
			}
			return room;
		}

		/// <summary>
		/// The tab is named after the other participant.
		/// </summary>
		private void _addPrivateTab(PrivateRoom room)
		{
			if (!room.hasParams || _chatCtrl.GetTab(room.channel) != null)
			{
				return;
			}
			string nick = room.par.firstClientId == m_Parent.clientId ? room.par.secondNick : room.par.firstNick;
			_chatCtrl.AddHiddenTab(nick, nick, room.channel);
		}

		private void _showChannel(uint channel)
		{
			if (_chatCtrl == null)
			{
				return;
			}
			_chatCtrl.Show(true);
			if (channel != ChatChannel.InvalidId)
			{
				_chatCtrl.SelectTab(channel);
			}
		}

		private void _addLine(uint channel, string text, string nick, string chevron, int? playerId, ulong? heroId)
		{
			Line line = new Line();
			line.channel = channel;
			// The chat line shows who said it: "[chevron] nick: text".
			if (!string.IsNullOrEmpty(nick))
			{
				text = (string.IsNullOrEmpty(chevron) ? string.Empty : "[" + chevron + "] ") + nick + ": " + text;
			}
			line.text = text;
			line.nick = nick;
			line.chevron = chevron;
			line.playerId = playerId;
			line.heroId = heroId;
			_history.Add(line);
			if (_history.Count > MAX_HISTORY)
			{
				_history.RemoveAt(0);
			}
			if (_chatCtrl != null)
			{
				_chatCtrl.AddItem(channel, text, nick, chevron, playerId, heroId);
			}
		}

		/// <summary>
		/// Sends a typed line to the room of the selected tab. The line is not echoed: the server
		/// sends it back through onChatMsg.
		/// </summary>
		private void _onChatEvent(ChatWidget theChat, ChatEvent theEvent, string theText, ref bool theEcho)
		{
			if (theEvent != ChatEvent.AddItem)
			{
				return;
			}
			theEcho = false;
			uint channel = theChat.AcitveChannelId;
			RIChatRoomForClient room = null;
			foreach (PrivateRoom privateRoom in _privateRooms.Values)
			{
				if (privateRoom.channel == channel)
				{
					room = privateRoom.room;
				}
			}
			if (room == null)
			{
				foreach (KeyValuePair<byte, RIChatRoomForClient> kv in _rooms)
				{
					if (_channelOf(kv.Key) == channel)
					{
						room = kv.Value;
					}
				}
			}
			if (REntityBase.isValid(room))
			{
				room.sendMessage(theText);
			}
			else
			{
				_log.Warn("No chat room for channel {0}", channel);
			}
		}
	}
}
