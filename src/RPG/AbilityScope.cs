namespace RPG
{
    /// <summary>
    /// The scope bits kept in AbilityBase._abilityScope; the same values as its _battleAbility and
    /// _adventureAbility.
    /// </summary>
    public static class AbilityScope
    {
        public const int isBattle = 1;
    }
}
