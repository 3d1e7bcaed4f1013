namespace Battle1
{
    /// <summary>
    /// Values go from the most passable at 0 to the least at 3, so order comparisons depend on this
    /// sequence.
    /// </summary>
    public enum Passability
    {
        // пропускная способность для всех юнитов
        PASS_FOR_ALL = 0,

        // пропускная способность для наземных и летающих юнитов
        PASS_FOR_HOVERS_AND_FLYERS = 1,

        // пропускная способность только для летающих юнитов
        PASS_FOR_FLYERS = 2,

        // пропускная способность ни для кого
        PASS_FOR_NOBODY = 3
    }
}
