/*
 * Time-limited global buff with impact id 13 that carries only the base per-level modifiers.
 * Initialization builds the level-to-modifier table from the impact parameters through the init
 * function, which only runs the base reading.
 */
using Logic;
using SharedTypes;

namespace Shared.GlobalImpacts.GlobalBuffs
{
  public class LicenseAutoBattle : GlobalBuffBase
  {
    public override short globalImpactId { get { return 13; } }
    public override bool isTimeLimited { get { return true; } }

    public static LicenseAutoBattle Instance()
    {
      return new LicenseAutoBattle();
    }

    public LicenseAutoBattle()
    {
    }
    protected override bool _init(ImpactParamsStrings impactParams)
    {
      _initLevelModifers<Modifers>(impactParams, out _modifersByLevel, _modifersInitFunc);

      return true;
    }

    protected void _modifersInitFunc(Modifers modifers, string strLevel, ImpactParamsStrings impactParams)
    {
        base._modifersInitFunc(modifers, strLevel, impactParams);
    }

    public class Modifers : ModifersBase
    {

    }
  }
}
