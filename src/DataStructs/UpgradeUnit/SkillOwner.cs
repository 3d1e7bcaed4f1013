namespace DataStructs.UpgradeUnit
{
    /// <summary>
    /// The resist kinds, by their index in ArmyUnit.resist (the same as RPG.Ability.Elements).
    /// </summary>
    public enum SkillOwner
    {
        Physic = 0,
        Magical = 1,
        Alchemic = 2
    }
}
