namespace Experience
{
    public struct Consts
    {
        /// <summary>
        /// Levels run from MinLevel 1 to MaxLevel 40 inclusive, 40 levels in all.
        /// </summary>
        public const int MaxLevel = 40;
        public const int MinLevel = 1;

        /// <summary>
        /// Ограничение на вычисление количества нужного опыта до перехода
        /// на следующий уровень не критично для расчета количества переходов
        /// (мы всегда ожидаем, что эта проблема будет не актуальна для больших значений)
        /// ограничения связаны с тем, что коэффициенты, которые растут экспоненциально
        /// очень быстро (~50-ой итерации) приводят к overflow, причем почему-то тип double
        /// описывается "методикусом" - потеря точности без genuine overflow
        /// </summary>
        public const int MaxLvlSpecialCalc = 9;
        /// <summary>
        /// Coefficient applied in the special calculation for the lower levels.
        /// </summary>
        public const double LvlSpecialCalcCoeff = 0.1;
    }
}
