namespace RPG
{
    /// <summary>
    /// The ability class a spell counts against; NONE is the plain damage class (ClassAbility.Damage).
    /// </summary>
    public enum SpellClassCounterReference
    {
        NONE = 0
    }
}
