namespace Battle1
{
    /// <summary>
    /// Результат выполнения действия (за исключением перемещения)
    /// </summary>
    public enum TryActionResult
    {
        // успех
        Ok,

        // крупное препядствие не дало атаковать цель
        BigObstMod,

        // попадет ли цель
        Miss,

        // Уклонение
        Evasion,

        // Блок (физ сила)
        Block,

        // Крит удар
        CriticalHit,

        // Блок и Крит - не должны пересекаться
        BlockAndCrit,

        /// <summary>
        /// Counts results and must stay last; inserting a member shifts the later values.
        /// </summary>
        MAX_VAL
    }
}
