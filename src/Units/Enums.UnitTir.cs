/*
 * Numbers the tiers T1 to T3 as 0 to 2; MAX_VAL, 3, is their count.
 */
namespace Units
{
  public enum UnitTir
  {
    T1,
    T2,
    T3,

    MAX_VAL
  }
}
