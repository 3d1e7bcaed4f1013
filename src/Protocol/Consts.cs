/*
 * Protocol-wide constants and small types: client class names, id ranges, invalid-id markers,
 * service node names, and result and state enums for chat, trade, inventory, resurrection, gifts
 * and messages. This Consts struct is a different type from Network.Core.Consts, so the using
 * directives in force decide which one an unqualified Consts means.
 */
using UnityEngine;

namespace Protocol {
    struct CSNetClasses {
        public const string LOCATION_CLIENT_CLS_NAME = "LocationClient";
        public const string BATTLE_CLIENT_CLS_NAME = "BattleClient";
    };

    public struct IdGenRange {
        public uint minIndex;
        public uint maxIndex;
    }

    struct Consts {
        public const int LOGIC_FRAME_TIME_MSEC = 100;
        /// <summary>
        /// (float)100 / 1000 is evaluated as a float and then widened, so the value is the float
        /// nearest 0.1, about 0.10000000149, rather than the double 0.1.
        /// </summary>
        public const double LOGIC_FRAME_TIME_SEC = (float)LOGIC_FRAME_TIME_MSEC / 1000;
        
        public const int     INVALID_CLIENT_ID = -1;
        /// <summary>
        /// 0xFFFFFFFF is uint.MaxValue, 4294967295, and is the marker for every uint id below.
        /// </summary>
        public const uint    INVALID_HERO_ID = 0xFFFFFFFF;
        public const int     INVALID_LOCATION_ID = -1;
        public const float   INVALID_Z_START = -9999.0f;
        /// <summary>
        /// -9999.0f - 1 gives -10000.0f, one below INVALID_Z_START.
        /// </summary>
        public const float   INVALID_Z = Consts.INVALID_Z_START - 1;
        public const uint    INVALID_BATTLE_ID = 0xFFFFFFFF;
        /// <summary>
        /// This uint marker and the int INVALID_NODE_ID of -1 in Network.Core.Consts share a 32-bit
        /// pattern but not a type. In a mixed int/uint comparison both widen to long, and -1 does
        /// not equal 4294967295.
        /// </summary>
        public const uint    INVALID_NODE_ID = 0xFFFFFFFF;
        public const uint    INVALID_ITEM_ID = 0xFFFFFFFF;
        public const uint    INVALID_BASE_ITEM_ID = 0xFFFFFFFF;
        public const uint    INVALID_ITEM_PREFIX = 0xFFFFFFFF;
        public const uint    INVALID_ITEM_SUFFIX = 0xFFFFFFFF;
        public const uint    INVALID_CREATURE_ID = 0xFFFFFFFF;
        public const uint    INVALID_ABILITY_ID = 0xFFFFFFFF;

        /// <summary>
        /// -1.0 marks an unset time, since a valid value here would not be negative.
        /// </summary>
        public const double INVALID_INST_SHUTDOWN_TIME = -1.0;

        public const int INVALID_GROUP_ID = -1;
        public const int INVALID_TOKEN = -1;
        public const int INVALID_CHAT_ROOM_ID = -1;

        public const int INVALID_TRADE_SESSION_ID = -1;

        public const uint INVALID_RUNE_ID = 0xFFFFFFFF;

        /// <summary>
        /// 0x80000000 is a uint literal beyond int range, so the constant cast needs unchecked. It
        /// yields int.MinValue, -2147483648.
        /// </summary>
        public const int INVALID_LOG_ID = unchecked((int)0x80000000);

        /// <summary>
        /// ulong.MaxValue is 18446744073709551615; the clan data id below uses uint.MaxValue
        /// instead.
        /// </summary>
        public const ulong INVALID_CLAN_ID = ulong.MaxValue;
        public const uint INVALID_CLAN_DATA_ID = uint.MaxValue;

        public const string LOCATION_COORD_SERVER_NAME = "LocationCoordinatorSrv";
        public const string LOCATION_COORD_TO_LOBBY_NAME = "LocationCoordToLobby";
        public const string LOCATION_COORD_TO_LOCATION_NAME = "LocationCoordToLocation";

        public const string LOCATION_SERVER_NAME = "LocationSrv";
        public const string NEIGHBOUR_MANAGER = "NeighbourManager";
        public const string CHAT_SERVICE = "ChatService";

        public const string BATTLE_COORD_SERVER_NAME = "BattleCoordinatorSrv";
        public const string BATTLE_COORD_TO_BATTLE_NAME = "BattleCoordToBattle";
        public const string BATTLE_SERVER_NAME = "BattleSrv";

        public const string LOBBY_SERVER_NAME = "LobbySrv";
        public const string LOBBY_SERVER_TO_NODE_ID_KEEPERS = "LobbyServerToNodeIdKeepers";

        public const string CHAR_SERVER_NAME = "CharSrv";
        public const string CHAR_COORD_SERVER_NAME = "CharCoordinatorSrv";
        public const string PLAYER_STATE_SERVER = "PlayerStateSrv";
        public const string PLAYER_STATE_SERVER_TO_CHAT = "PlayerStateSrvToChat";
        public const string MATCH_MAKER_SERVER = "MatchMakerSrv";
        public const string CHARACTER_COORD_TO_CHARACTER_NAME = "CharCoordToChar";

        public const string EVENT_MANAGER_SERVER = "EventMgrSrv";

        public const string ASYNC_PVP_SERVER_NAME = "AsyncPvPSrv";

        public const string CHAT_COORD_SERVER_NAME = "ChatCoordinatorSrv";
        public const string CHAT_SERVER_NAME = "ChatSrv";
        public const string TRADE_SERVER_NAME = "TradeSrv";
        public const string PRIVATE_CHAT_MAKER = "PrivateChatMaker";

        public const string I_EVENT_MESSAGE = "IEventMessage";

        public const string PUSH_MESSAGE_SERVER_NAME = "PushMsgSrv";
        public const string PUSH_BROADCAST_MESSAGE_SERVER_NAME = "PushBrdMsgSrv";
        
        public const string CLAN_SERVER_NAME = "ClanSrv";
        public const string CLAN_COORD_SERVER_NAME = "ClanCoordinatorSrv";
        public const string CLAN_COORD_TO_CLAN_NAME = "ClanCoordToClan";

        public const int SLOTS_COUNT_FOR_ACTIVE_ARMY_PLAYER = 5;
    }


    public enum PChatErrors
    {
        PCE_SUCCESS = 0,
        PCE_INTERNAL_ERROR = 1,			// Internal error. Repeat operation again
        PCE_CANT_CREATE_ROOM = 2,
        PCE_CANT_CONNECT_TO_PLAYER = 3,	//Failed to connect to player, probably he is offline
        PCE_SERVER_FAILURE = 4,			//private chat server unavailable. 
    };

    public enum Buttons
    {
        BUTTON_YES = 0,
        NUTTON_NO = 1,
    }

    public enum MESSAGES 
    {
        LBUTTON_CLICK = 0,
        RBUTTON_CLICK,
        CHAT_ANSWER,
        MB_RESULT_YES,
        MB_RESULT_NO,
        ITEM_CUSTOM_COMMAND,
        NODE_INTERACTION,
        BATTLE_INVITE_RESPONSE,
        NEIGHBOUR_INVITE_RESPONSE,
        ITEMMALL_PURCHASE_INTERACTION,
        SET_FRIENDS_COUNT,
        VALOR_MEDAL_REWARD_ANSWER,
        CASTLE_INTERACTION,
    }

    enum InventoryBagIds {
    /// <summary>
    /// Traced values: IB_QUEST 0, IB_BAGS 1, IB_BELT 2, IB_MANDATORY_LAST and IB_BAG_FIRST 3,
    /// IB_BAG_LAST 13, IB_EQUIP_FIRST 14 and IB_EQUIP_LAST 114. The mandatory ids stop below their
    /// LAST value, whereas equipment starts only after IB_BAG_LAST.
    /// </summary>
    IB_MANDATORY_FIRST  = 0,
        IB_QUEST = IB_MANDATORY_FIRST,
        IB_BAGS,
        IB_BELT,
    IB_MANDATORY_LAST = IB_BELT+1,

    IB_BAG_FIRST        = IB_MANDATORY_LAST,
        IB_BAG_LAST        = (IB_BAG_FIRST+10),

    IB_EQUIP_FIRST      = (IB_BAG_LAST+1),
        IB_EQUIP_LAST     = (IB_EQUIP_FIRST+100),
    };

    public enum ResurrectCreaturesFitCurrentLeadership : byte
    {
        /// <summary>
        /// Members start at 1, so a zero or default value of this byte enum matches no named
        /// member.
        /// </summary>
        RES_OK = 0x1,
        RES_INSUFFICIENT_FUNDS = 0x2,
        RES_INSUFFICIENT_STAMINA = 0x3,
        RES_UNSPECIFIED_ERROR = 0x4,
    }

    public struct UnitAbilityInfo
    {
          public uint mUnitIndex;
          public uint mAbilitySlot;
          public uint mAbilityId;
    };

    public struct MoveInventoryItemInfo
    {
        public int     sourceContainer;
        public int     sourceSlot;
        public int     targetContainer;
        public int     targetSlot;
        public uint    count;
        public ulong   itemId;
    };

    public static class MsgBoxPvPBattleRequestAnswer
    {
        public const string YES = "Y";
        public const string NO = "N";
        public const string DEFENDER_AMRY_IS_EMPTY = "E";
    };

    /// <summary>
    /// Gradations rise in order from 1 to 5, with 0 meaning unknown.
    /// </summary>
    public enum UnitsCountGradation : uint
    {
        UNKNOWN_COUNT_IN_STACK = 0,
        FEW_UNITS_IN_STACK,
        LITTLE_UNITS_IN_STACK,
        GROUP_UNITS_IN_STACK,
        MANY_UNITS_IN_STACK,
        HORDE_UNITS_IN_STACK,
    }

    public enum GiftOperationError {
        /// <summary>
        /// AllOk is 0 and the other members take implicit values 1 through 6.
        /// </summary>
        AllOk = 0,
        UpdatePlayersGiftState,
        MaxGiftsPerDayExceeded,
        GiftToPlayerAlreadySended,
        GiftNotFoundForPlayerLevel,
        CannotSendToHimself,
        GiftInternalServerError
    }

    public enum ChatRoomTypes : byte {
        BATTLE_CHAT_ROOM = 0,
        CLAN_CHAT_ROOM = 1,
        PRIVATE_CHAT_ROOM = 2,
        GLOBAL_CHAT_ROOM = 3,
    }

    public enum TradeSessionResult : byte {
        /// <summary>
        /// As with the resurrection results, numbering starts at 1, so a default value of 0 is not
        /// a named result.
        /// </summary>
        RES_OK = 1,
        RES_INSUFFICIENT_FUNDS = 2,
        RES_INSUFFICIENT_QUANTITY = 3,
        RES_CANT_BUY_PREMIUM_ITEM = 4,
        RES_UNSPECIFIED_ERROR = 5,
        RES_LEVEL_ERROR = 6,
        RES_CALLBACK_TIMEOUT = 7,
        RES_ERROR_PROCESS_TRADE_CONTEXT = 8,
        RES_TRADE_SESSION_NOT_EXIST = 9,
        RES_INSUFFICIENT_CRYSTALS = 10,
        RES_INVALID_PRICELIST = 11,
    }

    public enum TradeSessionTypes : byte {
        /// <summary>
        /// The shop kinds take implicit values 0, 1 and 2.
        /// </summary>
        LOCATION_NODE_SHOP,
        FRACTION_SHOP,
        FREE_SHOP,
    }

    public enum SendMessageOperation {
        ActorChat, // 0
        StartBattleWithActiveArmy, // 1
        StartBattleWithDungeonArmy, // 2
        BuyItemInNodeShop, // 3
    }
}
