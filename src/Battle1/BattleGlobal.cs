namespace Battle1
{
    /// <summary>
    /// Bit masks of the cell property word.
    /// </summary>
    public static class BattleGlobal
    {
        // The low three bits hold the Neighbors direction a spawned stack or pawn faces.
        public const uint MASK_PASS_DIRECTION = 0x07U;
    }
}
