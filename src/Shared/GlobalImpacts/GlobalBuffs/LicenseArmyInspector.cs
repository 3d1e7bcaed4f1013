/*
 * Военный ревизор
 */

namespace Shared.GlobalImpacts.GlobalBuffs {
/// <summary>
/// A time-limited global buff with no level fields of its own. _init builds the per-level table
/// from impactParams using only the base modifier reader, and globalImpactId is the key
/// GlobalImpactsCollection stores it under.
/// </summary>
public class LicenseArmyInspector : GlobalBuffBase {

    public LicenseArmyInspector() {}

    public static LicenseArmyInspector Instance() {

        return new LicenseArmyInspector();
    }



    public class Modifers : ModifersBase {



    }

    protected override bool _init(ImpactParamsStrings impactParams) {

        _initLevelModifers<Modifers>(impactParams, out _modifersByLevel, _modifersInitFunc);

        return true;
    }

    protected void _modifersInitFunc(Modifers modifers, string strLevel, ImpactParamsStrings impactParams) {

        base._modifersInitFunc(modifers, strLevel, impactParams);

    }

    public override short globalImpactId { get {return (short)GlobalImpactsIds.GlobalLicenseArmyInspector;}}
    public override bool isTimeLimited {get {return true;}}
}


}
