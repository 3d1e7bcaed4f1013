namespace Battle1
{
    /// <summary>
    /// Sizes shared by the battle rules.
    /// </summary>
    public static class Defines
    {
        // Per-side arrays hold one entry for each SideType.
        public const int SIDE_DATA_COUNT = (int)SideType.MAX_VAL;
    }
}
