/*
 * Enums nested in the static partial class ItemDecl that describe item energy conditions, limit
 * effects, evolve direction, arithmetic operands and trigger events.
 */
namespace Loot
{
    // ItemDecl is a class, so `ItemDecl.X` resolves wherever `using Loot;` is in force.
    public static partial class ItemDecl
    {
    public enum EnergyChangeConditionType
    {
        /// <summary>
        /// Unknown is -1 and the real kinds start at 0, so default(T) or an unset field yields
        /// Unconditioned, not Unknown. The same holds for every other enum here; for example, an
        /// unset EvolveDirection reads as Up.
        /// </summary>
        Unknown = -1,
        Unconditioned = 0,
        BattleEndType = 1,
        BattleMode = 2,
        KilledCountById = 3,
        KilledLeadershipById = 4,
        KilledCountByGroup = 5,
        KilledLeadershipByGroup = 6,
        GainedGold = 7,
        GainedExp = 8,
        PlayerLevel = 9,
        GainedItems = 10,
        UsedRunes = 11,
        NodeId = 12
    }

    public enum EnergyLimitEffectParam
    {
        Unknown = -1,
        GiveOneItem = 0,
        GiveItems = 1,
        Destroy = 2
    }

    public enum EvolveDirection
    {
        Unavailable = -1,
        Up = 0,
        Down = 1
    }

    public enum Operand
    {
        Unknown = -1,
        Add = 0,
        Multiply = 1,
        Divide = 2
    }

    public enum TriggerEventType
    {
        Unknown = -1,
        BattleEnd = 0,
        SacrificeItem = 1
    }
    }
}
