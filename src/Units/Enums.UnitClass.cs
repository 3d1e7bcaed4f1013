/*
 * Numbers five unit classes 0 to 4; MAX_VAL, 5, is their count.
 */
namespace Units
{
  public enum UnitClass
  {
    Gunner,
    Warrior,
    Defender,
    Mage,
    Support,

    MAX_VAL
  }
}
