namespace RPG
{
    public static class Ability
    {
        /// <summary>
        /// The damage elements; their values index ArmyUnit.resist (0 physic, 1 magic, 2 alchemic,
        /// as UnitBase reads it).
        /// </summary>
        public enum Elements
        {
            Physical = 0,
            Magic = 1,
            Alchemic = 2,
            MAX_VAL_ELEMENT
        }
    }
}
