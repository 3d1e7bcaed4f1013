/*
 * Defines shared enumerations for device kinds, battle outcomes, castle and clan results, event
 * and push messages, patrols, trade contexts, social networks and quest states. A member without
 * an explicit value takes the previous member's value plus one, starting at zero, so inserting one
 * renumbers everything after it. Several enums reserve -1 for an unknown or empty case, which
 * leaves their first real member at 0 and makes it the default value. The event message, push
 * message and important quest state enums instead give every member an explicit number.
 */
namespace SharedTypes
{
  /// <summary>
  /// TEGRA_III is 0 and KINDLE_FIRE is 1; UNKNOWN is fixed at -1, so subtypes added after
  /// KINDLE_FIRE do not move it.
  /// </summary>
  public enum ANDROID_DEVICE_SUBTYPE
  {
    TEGRA_III,
    KINDLE_FIRE,

    UNKNOWN = -1
  }

  /// <summary>
  /// Members are numbered 0 to 6 in order, so EscapeEnemy is the default value and inserting a
  /// member renumbers all that follow it.
  /// </summary>
  public enum BattleEndType
  {
    EscapeEnemy,
    EscapeHero,

    WinHero,
    LooseHero,

    NotActiveHero,
    NotActiveEnemy,
    Error
  }

  /// <summary>
  /// Ok is 0, so a zero-initialised result reads as success, while UnknownError is -1; the error
  /// codes count up from CastleNameIsTooLong at 1 to PlayerLevelTooSmallForBattle at 30.
  /// </summary>
  public enum CastleActionState
  {
    UnknownError = -1,
    Ok,

    CastleNameIsTooLong,
    CastleNameIsTooShort,

    CastleIsNotUpgradingNow,
    CastleIsUpgradingNow,

    PreviuosStructureNotBuild,

    CastleLevelTooSmall,
    MaxUpgradeLevelAchieved,

    StructureIsNotBuild,
    StructureIsAlreadyBuild,
    StructureIsBuildingNow,
    StructureIsNotBuildingNow,

    StructureIsUpgradingNow,
    StructureIsNotUpgradingNow,

    StructureIsNotLockable,

    StructureIsNotLocked,
    StructureIsAlreadyLocked,

    StructureIsUnlockingNow,
    StructureIsNotUnlockingNow,

    ProductionIsActiveNow,
    ProductionIsNotActiveNow,

    ResourcesNotCollected,
    ResourcesAlreadyCollected,

    CannotProduceResources,
    IncorrectProductionSlot,

    NotEnoughWarPoints,
    NotEnoughMoney,

    LogIdNotFound,
    LogRewardNotAvailable,
    LogCounterattackNotAvailable,

    PlayerLevelTooSmallForBattle
  }

  /// <summary>
  /// None is 0, so an unset resource field reads as no resource.
  /// </summary>
  public enum CastleStructureResource
  {
    None,
    Gold,
    Stamina,
    Sphere
  }

  public enum CastleStructureType
  {
    Mine,
    Sanctuary,
    Factory,
    Wall,
    Tower_Right,
    Tower_Left,
    /// <summary>
    /// Count equals the number of real structure types (6), so it must stay after the last real
    /// type.
    /// </summary>
    Count,

    /// <summary>
    /// Unknown is -1 and is not counted by Count.
    /// </summary>
    Unknown = -1
  }

  /// <summary>
  /// Unlike CastleActionState, UnknownError is 0 and Ok is 1, so a default-initialised code reads
  /// as an error rather than as success.
  /// </summary>
  public enum ClanActionErrorCode
  {
    UnknownError = 0,
    Ok,
    FullNameAlreadyExist,
    ShortNameAlreadyExist,
    PlayerBusy,
    PlayerNotFound,
    PlayerNotInited,
    PlayerClanNotFound,
    PlayerAlreadyHaveClan,
    AccessDenied,
    EmptyClanName,
    LimitClanRequestInvite,
    MinPlayerLevelLimit,
    ClanFull,
    InviteRequestNotFound,
    InviteRequestTimeout,
    CantKickClanLeader
  }

  /// <summary>
  /// MAX is 5, one past ForceUnlockStructure, and equals the number of operations; Unknown is -1
  /// and lies outside that range, so a loop from 0 below MAX visits only the five real operations.
  /// </summary>
  public enum CooldownBoosterOperation
  {
    ForceUpgradeCastle,
    ForceBuildStructure,
    ForceUpgradeStructure,
    ForceCompleteProduction,
    ForceUnlockStructure,
    MAX,

    Unknown = -1
  }

  /// <summary>
  /// WEBPLAYER, ANDROID and IPAD are 0 to 2; MOBILE_PLATFORMS jumps to 10, leaving 3 to 9 unused,
  /// and MACOS_STANDALONE follows at 11.
  /// </summary>
  public enum DEVICE_TYPE
  {
    DEVICE_TYPE_WEBPLAYER,
    DEVICE_TYPE_ANDROID,
    DEVICE_TYPE_IPAD,
    DEVICE_TYPE_MOBILE_PLATFORMS = 10,
    DEVICE_TYPE_MACOS_STANDALONE,
    UNKNOWN = -1
  }

  /// <summary>
  /// Every member except UNTYPED (-1) carries an explicit number from 0 to 95, so reordering lines
  /// keeps the values stable; a member added at the end takes 96 whether written out or not, but
  /// one placed elsewhere without a number would repeat the value of the member after it.
  /// </summary>
  public enum EVENT_MESSAGE_TYPES
  {
    MESSAGE_TYPE_UNTYPED = -1,

    MESSAGE_TYPE_PURCHASE_FOR_REAL_MONEY = 0,
    MESSAGE_TYPE_PURCHASE_FOR_VIRTUAL_MONEY = 1,
    MESSAGE_TYPE_RESURRECT_CREATURES = 2,
    MESSAGE_TYPE_INVENTORY_CHANGED = 3,
    MESSAGE_TYPE_EXP_CHANGED = 4,
    MESSAGE_TYPE_LEADERSHIP_CHANGED = 5,
    MESSAGE_TYPE_STAMINA_CHANGED = 6,
    MESSAGE_TYPE_MONEY_CHANGED = 7,
    MESSAGE_TYPE_REPUTATION_CHANGED = 8,
    MESSAGE_TYPE_CURRENCY_CHANGED = 9,
    MESSAGE_TYPE_ARMY_CHANGED_BY_CHANGING_LEADERSHIP = 10,
    MESSAGE_TYPE_ITEM_USED = 11,
    MESSAGE_TYPE_BOOSTER_OPENED = 12,
    MESSAGE_TYPE_AUTOESCAPED_FROM_BATTLE = 13,
    MESSAGE_TYPE_IMPACT_START = 14,
    MESSAGE_TYPE_IMPACT_END = 15,
    MESSAGE_TYPE_IMPACT_PROLONGATE = 16,
    MESSAGE_TYPE_PATROL_STARTED = 17,
    MESSAGE_TYPE_PATROL_FINISHED = 18,
    MESSAGE_TYPE_CREATURE_ADDED = 19,
    MESSAGE_TYPE_ACHIEVEMENT = 20,
    MESSAGE_TYPE_STARTUP_NOTIFICATION = 21,
    MESSAGE_TYPE_HERO_LEVELUP = 22,
    MESSAGE_TYPE_BAN_SET = 23,
    MESSAGE_TYPE_BAN_UNSET = 24,
    MESSAGE_TYPE_GAG_SET = 25,
    MESSAGE_TYPE_GAG_UNSET = 26,
    MESSAGE_TYPE_REINFORCEMENT = 27,
    MESSAGE_TYPE_MOVE_TO_NODE = 28,
    MESSAGE_TYPE_QUEST_END = 29,
    MESSAGE_TYPE_CREATURE_UPGRADED = 30,
    MESSAGE_TYPE_KING_REWARD = 31,
    MESSAGE_TYPE_ABILITY_UPGRADED = 32,
    MESSAGE_TYPE_PVP_TITLE_CHANGED = 33,
    MESSAGE_TYPE_PVP_LEGION_CHANGED = 34,
    MESSAGE_TYPE_GIFT_RECEIVED = 35,
    MESSAGE_TYPE_SUBSCRIPTION_COMPLETED = 36,
    MESSAGE_TYPE_LOTTERY_BOX_OPENED = 37,
    MESSAGE_TYPE_GMTOOL_MPHONE_MESSAGE = 38,
    MESSAGE_TYPE_PROMO_CODE_ACTIVATED = 39,
    MESSAGE_TYPE_INVITE_TO_GAME = 40,
    MESSAGE_TYPE_CHARISMA_CHANGED = 41,
    MESSAGE_TYPE_GM_SET = 42,
    MESSAGE_TYPE_EXTERNAL_LINK_ACCEPT = 43,
    MESSAGE_TYPE_DUNGEON_ACCEPT = 44,
    MESSAGE_TYPE_DUNGEON_COMPLETE = 45,
    MESSAGE_TYPE_DUNGEON_INVITE_COOLDOWN = 46,
    MESSAGE_TYPE_EXTERNAL_LINK_GIFT = 47,
    MESSAGE_TYPE_CREATURE_RESURRECT = 48,
    MESSAGE_TYPE_UNLOCK_NODE_ACCEPT = 49,
    MESSAGE_TYPE_EXTERNAL_LINK_ASK_FRIEND_STAMINA = 50,
    MESSAGE_TYPE_ADD_STAMINA_TO_REQUESTER = 51,
    MESSAGE_TYPE_DUNGEON_GIFT = 52,
    MESSAGE_TYPE_BROADCAST_PUSH_MESSAGE = 53,
    MESSAGE_TYPE_CRYSTAL_CHANGED = 54,
    MESSAGE_TYPE_COLLECTION_COMPONENT_REWARD_FOR_HELP = 55,
    MESSAGE_TYPE_COLLECTION_COMPONENT_GIVE_ITEM = 56,
    MESSAGE_TYPE_COLLECTION_COMPONENT_GIVE_ITEM_INTERNAL_SRV = 57,
    MESSAGE_TYPE_SET_PENALTY_NEXT_MM_PVP = 58,
    MESSAGE_TYPE_DUNGEON_REQUEST = 59,
    MESSAGE_TYPE_EQUIPMENT_ITEM_SOLD = 60,
    MESSAGE_TYPE_NEW_UNIT = 61,
    MESSAGE_TYPE_SHOW_ADVERTISEMENT_PURCHASE_DIALOG = 62,
    MESSAGE_TYPE_REFLECTED_COMMON_COUNTER_CHANGE = 63,
    MESSAGE_TYPE_ARMY_COOLDOWN_RESET = 64,
    MESSAGE_TYPE_FREE_CRYSTAL_CHANGED = 65,
    MESSAGE_TYPE_WARPOINTS_CHANGED = 66,
    MESSAGE_TYPE_CASTLE_UPDATE_DATA = 67,
    MESSAGE_TYPE_CASTLE_STRUCTURE_BUILD_COMPLETE = 68,
    MESSAGE_TYPE_CASTLE_UPGRADE_COMPLETE = 69,
    MESSAGE_TYPE_CASTLE_STRUCTURE_UPGRADE_COMPLETE = 70,
    MESSAGE_TYPE_CASTLE_STRUCTURE_UNLOCK_COMPLETE = 71,
    MESSAGE_TYPE_CASTLE_STRUCTURE_PRODUCTION_COMPLETE = 72,
    MESSAGE_TYPE_GARRISON_CHANGED_BY_CHANGING_LEADERSHIP = 73,
    MESSAGE_TYPE_CASTLE_ATTACK_RESULT_EVENT = 74,
    MESSAGE_TYPE_SHOW_ONE_TIME_OFFER = 75,
    MESSAGE_TYPE_CASTLE_ATTACK_LOG_UPDATE_DATA = 76,
    MESSAGE_TYPE_INVENTORY_MULTIPLE_CHANGES = 77,
    MESSAGE_TYPE_CASTLE_ATTACK_LOG_NEW_MESSAGE = 78,
    MESSAGE_TYPE_GMTOOL_MPHONE_RESET_MEGAPHONE_SERVER = 79,
    MESSAGE_TYPE_GMTOOL_MPHONE_DELETE_MESSAGE = 80,
    MESSAGE_TYPE_TEXT_EVENT_RELOAD = 81,
    MESSAGE_TYPE_RESET_APVP_OPPONENT = 82,
    MESSAGE_TYPE_MEGAPHONE_CHAT_EVENT = 83,
    MESSAGE_TYPE_ELO_RATING_CHANGED = 84,
    MESSAGE_TYPE_INVITE_CLAN = 85,
    MESSAGE_TYPE_CLAN_DISSOLVE = 86,
    MESSAGE_TYPE_CLAN_MEMBER_KICK = 87,
    MESSAGE_TYPE_CLAN_INCREASE_TO_A_LEADER = 88,
    MESSAGE_TYPE_CLAN_INCREASE_TO_A_OFFICER = 89,
    MESSAGE_TYPE_CLAN_DECREASE_TO_A_SOLDER = 90,
    MESSAGE_TYPE_CLAN_CREATED = 91,
    MESSAGE_TYPE_CLAN_ENTERED = 92,
    MESSAGE_TYPE_CLAN_RENAMED = 93,
    MESSAGE_TYPE_CLAN_LEAVE = 94,
    MESSAGE_TYPE_HERO_REMOVE = 95
  };

  /// <summary>
  /// None is -1, so Halloween is 0 and is the value an uninitialised field holds.
  /// </summary>
  public enum EventType
  {
    None = -1,
    Halloween,
    Christmas
  }

  public enum ExternalLinkEventType
  {
    FirstClick,
    OwnLink,
    SecondClick,
    NotValid
  }

  public enum ExtraLinkEvent
  {
    Gift,
    InviteFriend,
    DungeonRequest,
    AscFriendStamina,
    AscCollectionComponent
  }

  /// <summary>
  /// The same member names in TradeContextType have the values 6 and 7, so a numeric cast between
  /// these two enums does not map one name to the other.
  /// </summary>
  public enum IMContextRequestType
  {
    SimpleItemmallShopping,
    OneTimeOfferItemmallShopping,
    Unknown = -1
  }

  /// <summary>
  /// IPAD_1 to IPAD_3 are 0 to 2, and UNKNOWN is -1.
  /// </summary>
  public enum IPAD_DEVICE_SUBTYPE
  {
    IPAD_1,
    IPAD_2,
    IPAD_3,
    UNKNOWN= -1
  }

  /// <summary>
  /// ITEM_LABEL_NONE is -1 and ITEM_LABEL_NEW is 0, so a zero-initialised label reads as new rather
  /// than none.
  /// </summary>
  public enum ItemLabel
  {
    ITEM_LABEL_NONE = -1,
    ITEM_LABEL_NEW = 0,
    ITEM_LABEL_HOT,
    ITEM_LABEL_SALE,
    ITEM_LABEL_BEST,
    ITEM_LABEL_EVENT
  }

  public enum LootCountScaleBy
  {
    None,
    PlayerLevel,
    NodeLeadership
  }

  /// <summary>
  /// Unknown is -1, leaving Money at 0 as the default currency and Crystal at 1.
  /// </summary>
  public enum MoneyType
  {
    Unknown = -1,
    Money,
    Crystal
  }

  /// <summary>
  /// All values are explicit, from 0 for GIFT_RECEIVED to 6 for RAID.
  /// </summary>
  public enum PUSH_MESSAGES_TYPES
  {
    PUSH_MESSAGE_TYPE_GIFT_RECEIVED = 0,
    PUSH_MESSAGE_TYPE_PVP_BATTLE_REQUEST = 1,
    PUSH_MESSAGE_TYPE_NOT_ENTERED_TOGAME = 2,
    PUSH_MESSAGE_TYPE_NEW_VERSION_AVALIABLE = 3,
    PUSH_MESSAGE_TYPE_GM_MESSAGE = 4,
    PUSH_MESSAGE_TYPE_HELP_IN_DUNGEONS = 5,
    PUSH_MESSAGE_TYPE_RAID = 6
  }

  /// <summary>
  /// The values are not the hour counts the names give past ThreeHours: SixHours is 5, TwelveHours
  /// 10 and Day 20, while Unknown is 0.
  /// </summary>
  public enum PatrolModeLength
  {
    Unknown,
    OneHour = 1,
    ThreeHours = 3,
    SixHours = 5,
    TwelveHours = 10,
    Day = 20
  }

  /// <summary>
  /// IncorrectValue at 0 makes an unset item type read as invalid rather than as a real kind.
  /// </summary>
  public enum PatrolResultItemType
  {
    IncorrectValue,
    Money,
    Experience,
    Creatures,
    Treasure
  }

  /// <summary>
  /// InvalidValue at 0 likewise makes an unset result read as invalid rather than as Defeat.
  /// </summary>
  public enum PatrolResultType
  {
    InvalidValue,
    Defeat,
    Victory,
    Found_Treasure,
    Found_Money
  }

  /// <summary>
  /// DungeonRequest is the only member and so is also the default value 0.
  /// </summary>
  public enum ShopItemContextType
  {
    DungeonRequest
  }

  /// <summary>
  /// This enum and eSocialNetworkNameId order and number their shared networks differently, with
  /// unknown at -1 here and Unknown at 0 there, so a value does not keep its meaning when cast from
  /// one to the other.
  /// </summary>
  public enum SocialNetworkOrPlatformIDs
  {
    unknown = -1,
    facebook,
    odnoklassniki,
    apple,
    android,
    kongregate,
    vkontakte,
    moimir,
    armorgames,
    macos,
    avocado,
    naszaklasa
  }

  public enum TextEventButtonType
  {
    Ok,
    RoyalShop,
    SpecialOffer,
    OpenUrl
  }

  public enum TextEventType
  {
    Sale,
    Tournament,
    Christmas,
    Halloween,
    ValentinesDay,
    Advertisement
  }

  /// <summary>
  /// Unknown is 0, so an unset trade context reads as unknown, and the real contexts run from
  /// DungeonMercenary at 1 to RenameClan at 11.
  /// </summary>
  public enum TradeContextType
  {
    Unknown,
    DungeonMercenary,
    UnlockNodeKey,
    ResetArmyCooldown,
    ResurrectUnit,
    CastleCooldownBooster,
    SimpleItemmallShopping,
    OneTimeOfferItemmallShopping,
    UpgradeUnit,
    RePickApvpOpponent,
    CreateClan,
    RenameClan
  }

  /// <summary>
  /// Values are explicit, 0 to 3, with Normal as the default.
  /// </summary>
  public enum eImportantQuestState
  {
    Normal = 0,
    QuestBegin = 1,
    QuestChangeOrEnd = 2,
    QuestCurrentPassive = 3
  }

  public enum eSocialNetworkNameId
  {
    Unknown = 0,
    Facebook,
    Vkontakte,
    Odnoklassniki,
    Kongregate,
    MoiMir,
    ArmorGames,
    Guest,
    Avocado,
    GameCenter
  }

  /// <summary>
  /// Normal is 0 and ErrorState is 8, the last of nine implicitly numbered states.
  /// </summary>
  public enum eSpecificLogicState
  {
    Normal = 0,
    MobQuestOffering,
    MobQuestOfferingHard,
    MobQuestOfferingEasy,
    MobQuestCurrent,
    MobQuestCurrentPassive,
    MobDailyCooldown,
    MobInactive,
    ErrorState
  }
}
