/*
 * Names unit parameters that can change, either as current values or as deltas.
 */
namespace Battle1
{
    public enum ChangedPrms
    {
        DeltaAttack,
        DeltaDefence,
        DeltaCriticalChance,
        /// <summary>
        /// The explicit 5 here and 13 below leave the values 3, 4 and 12 unnamed.
        /// </summary>
        DeltaMaxHealth = 5,
        DeltaInitiative,
        DeltaMissChance,
        DeltaPhysicResist,
        DeltaMagicResist,
        DeltaAlchmicResist,
        DeltaDistMove,
        CurrHealth = 13,
        DeltaCurrHealth,
        CurrUnitCount,
        DeltaCurrUnitCount,
        Invalid,
    }
}
