/*
 * Numbers script kinds with explicit values, so stored or sent numbers stay fixed. Unknown is 0,
 * which is what an unset field holds.
 */
namespace Goto
{
    public enum ScriptType
    {
        Unknown = 0,
        GetItem = 1,
        KilledArmy = 2,
        KilledUnit = 3,
        StoreUnit = 4,
        TalkActor = 5,
        Kraft = 6,
        Equip = 7,
        CreatureBuy = 8,
        Resurrect = 9,
        SpellBuy = 10,
        CreatureUpgrade = 11,
        SpellUpgrade = 12,
        Gift = 13,
        Patrol = 14,
        PvpWins = 15,
        PvpTotalBattles = 16
    }
}
