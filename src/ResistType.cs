/// <summary>
/// Indexes of a unit's resistances (ArmyUnit.resist); the order is that of RPG.Ability.Elements.
/// </summary>
public enum ResistType
{
	PHYSICAL_DAMAGE = 0,
	MAGICAL_DAMAGE = 1,
	ALCHEMICAL_DAMAGE = 2,
}
