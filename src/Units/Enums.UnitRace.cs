/*
 * Numbers four unit races 0 to 3; MAX_VAL, 4, is their count.
 */
namespace Units
{
  public enum UnitRace
  {
    Kingdom,
    Chaos,
    Ancient,
    Animals,

    MAX_VAL
  }
}
