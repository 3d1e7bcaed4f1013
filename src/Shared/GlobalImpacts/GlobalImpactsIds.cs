namespace Shared.GlobalImpacts
{
  /// <summary>
  /// Stored as a short, so identifiers must stay within the 16-bit signed range.
  /// </summary>
  public enum GlobalImpactsIds : short
  {
    /// <summary>
    /// No impact kind; a filter set to it matches every licence.
    /// </summary>
    ImpactUnknown = 0,

    GlobalBuffMobilization = 1,

    GlobalLicenseMegaphone = 2,

    GlobalLicenseArmyInspector = 3,

    GlobalLicenseViewHealthInBattle = 4,

    GlobalLicenseAuraCommander = 5,

    GlobalLicenseTradingStamp = 6,

    GlobalLicenseFriendlyNeighbour = 7,

    GlobalLicensePathfinder = 8,

    GlobalLicenseStrategist = 9,

    GlobalLicenseTutorialBattle = 10,

    GlobalLicenseNullExperience = 11,

    GlobalLicensePremiumAccount = 12,

    /// <summary>
    /// This value sits apart from the sequential 1 to 12 range, so new licences can be added
    /// without colliding with it.
    /// </summary>
    GlobalLicenseTesterWanderer = 1000
  }
}
