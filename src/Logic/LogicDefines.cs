/*
 * Enumerations and one interface for game logic. They cover numbered persistent flags that include
 * a contiguous block of tutorial steps, purchasable feature kinds, scene mode and loading state,
 * unit upgrade status, and quest and quest-stage states. Several enums number their members
 * implicitly, so inserting a member shifts every later value.
 */
namespace Logic
{
    public enum CustomFlag
    {
        AutoReinforceDisabled = 0,
        AdjustLeadershipInBattles = 1,
        InitiateFacebookAchievmentPosting = 2,
        Stat_OpenArmyManagement = 3,
        Stat_CloseArmyManagement = 4,

        Tutorial_Begin = 5,
        /// <summary>
        /// Tutorial_Enabled has the value 5, the same as Tutorial_Begin, so a switch cannot list
        /// both names as separate cases.
        /// </summary>
        Tutorial_Enabled = Tutorial_Begin,
        Tutorial_Start = 6,
        Tutorial_Battle_Select = 7,
        Tutorial_Battle = 8,
        Tutorial_Resourses = 9,
        Tutorial_Quest = 10,
        Tutorial_Quest_Army_Close = 11,
        Tutorial_Quest_Army = 12,
        Tutorial_Quest_Pass = 13,
        Tutorial_Level = 14,
        Tutorial_ItemShop = 15,
        Tutorial_Win = 16,
        Tutorial_FinalPart = 17,
        Tutorial_Close_Equip = 18,
        Tutorial_Quest_2 = 19,
        Tutorial_Node = 20,
        Tutorial_Resurrection = 21,
        Tutorial_SpellBook = 22,
        Tutorial_Shop = 23,
        Tutorial_Patrol = 24,
        Tutorial_Close_Kraft = 25,
        Tutorial_Kraft = 26,
        Tutorial_Reinforce = 27,
        Tutorial_Reinforce_Shown = 28,
        Tutorial_PVP = 29,
        Tutorial_Post = 30,
        Tutorial_Invite = 31,
        Tutorial_Invite1 = 32,
        Tutorial_Invite2 = 33,
        Tutorial_Invite3 = 34,
        Tutorial_Equip = 35,
        Tutorial_Map_Node = 36,
        Tutorial_Map_Stamina = 37,
        Tutorial_Quest_3 = 38,
        Tutorial_Shop_2 = 39,
        Tutorial_End = 40,

        /// <summary>
        /// CustomFlag_Count is 40, the value of Tutorial_End. Members 0 through 39 are forty
        /// values, so an array sized by this count has no slot for Tutorial_End itself.
        /// </summary>
        CustomFlag_Count = Tutorial_End,
    }

    public enum FeatureBuyType
    {
        /// <summary>
        /// An unassigned FeatureBuyType defaults to zero, so such a field reads as Feature_Unknown.
        /// </summary>
        Feature_Unknown = 0,
        BuyDungeonFriend = 1,
        BuyNodeEntrance = 2,
        ResetArmyCooldown = 3,
        CastleCooldownBooster = 4,
    }

    public interface IMinishopAction
    {
        void run();
    }

    public enum SceneMode
    {
        Undefined = 0,
        Lobby,
        Adventure,
        Battle,
    }

    public enum SceneState
    {
        Undefined = 0,
        Failed,
        Loading,
        Locked,
        Normal,
    }

    public enum UpgradeUnitState
    {
        AlreadyUpgrade = 0,
        Available,
        Unavailable,
        Active,
        AllUpgradesComplete,
        Forbidden,
    }

    public enum eQuestStageState
    {
        QSS_INVISIBLE = 0,
        QSS_ENABLED,
        QSS_FAILED,
        QSS_COMPLETED,
        /// <summary>
        /// QSS_MAX_STATES is 4, the number of stage states listed above it.
        /// </summary>
        QSS_MAX_STATES,
    }

    public enum eQuestState
    {
        QUEST_RUNNING = 0,
        QUEST_FAILED,
        QUEST_SUCCEED,
        QUEST_REJECTED,
        /// <summary>
        /// QUEST_MAX_STATES is 4, likewise equal to the count of the states before it.
        /// </summary>
        QUEST_MAX_STATES,
    }
}
