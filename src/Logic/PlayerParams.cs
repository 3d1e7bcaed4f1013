/*
 * Enums that index player parameters and their sub-parameters. In each enum, MAX_VALUE equals the
 * number of members before it, so it can size arrays or bound loops; ePlayerParamType.MAX_VALUE is
 * 15 for members 0 to 14.
 */
namespace Logic
{
    public enum eEventsParam
    {
        Tutorial = 0,
        MAX_VALUE = 1
    }

    public enum eEventsTutorialParam
    {
        /// <summary>
        /// These numbers differ from ScriptType, where Kraft is 6 but here it is 0, so converting
        /// between the two needs a mapping, not a cast.
        /// </summary>
        Kraft = 0,
        Equip = 1,
        CreatureBuy = 2,
        Resurect = 3,
        SpellBuy = 4,
        CreatureUpgrade = 5,
        SpellUpgrade = 6,
        Gift = 7,
        Patrol = 8,
        MAX_VALUE = 9
    }

    public enum ePlayerParamType
    {
        GameMoney = 0,
        Experience = 1,
        Level = 2,
        Reputation = 3,
        Gold = 4,
        Not_use_5 = 5,
        Leadership = 6,
        Currency = 7,
        FriendsCount = 8,
        PvP = 9,
        Charisma = 10,
        Crystal = 11,
        SocNetwork = 12,
        Events = 13,
        WarPoints = 14,
        MAX_VALUE = 15
    }

    public enum ePvPParamType
    {
        Wins = 0,
        Loses = 1,
        TotalBattles = 2,
        Title = 3,
        MAX_VALUE = 4
    }

    public enum eSocNetworkParam
    {
        CanInviteFriends = 0,
        MAX_VALUE = 1
    }
}
