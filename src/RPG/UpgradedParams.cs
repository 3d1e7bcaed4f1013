/*
 * Gives each upgradable parameter a fixed number, grouped by the prefixes Dmg, Buf, Debuf,
 * Control, Heal, Hot, Dot and Vampire, after five general ones, with values running from 0 to 33
 * without gaps.
 */
namespace RPG
{
  public enum UpgradedParams
  {
    Cooldown = 0,
    MaxRange = 1,
    MinRange = 2,
    HateMod = 3,
    RadiusArea = 4,
    
    Dmg_MaxWithoutPenalty = 5,
    Dmg_DamageMin = 6,
    Dmg_DamageMax = 7,

    Buf_Duration = 8,
    Buf_Attack = 9,
    Buf_Defence = 10,
    Buf_Crit = 11,
    Buf_ResistPhysic = 12,
    Buf_ResistMagic = 13,
    Buf_ResistAlchemic = 14,

    Debuf_Duration = 15,
    Debuf_Attack = 16,
    Debuf_Defence = 17,
    Debuf_Crit = 18,
    Debuf_ResistPhysic = 19,
    Debuf_ResistMagic = 20,
    Debuf_ResistAlchemic = 21,

    Control_DistanceMove = 22,
    Control_Duration = 23,

    Heal_Heal = 24,
    
    Hot_Heal = 25,
    Hot_HealAdd = 26,

    Dot_DmgMin = 27,
    Dot_DmgMax = 28,
    Dot_DmgAdd = 29,

    Vampire_Value = 30,
    Vampire_ValueAdd = 31,
    Vampire_ConvertCoeff = 32,

    ShotCount = 33,

    /// <summary>
    /// MAX_VAL is 34, one past ShotCount, so it equals the count of real parameters and can size a
    /// table indexed by them.
    /// </summary>
    MAX_VAL = 34,
  }

}
