/*
 * A time-limited global buff with only base level fields. Each Instance call returns a new object
 * for the collection to initialise, and _init passes this class's _modifersInitFunc, which just
 * runs the base reader for every level.
 */
namespace Shared.GlobalImpacts.GlobalBuffs {
public class LicensePathfinder : GlobalBuffBase {

    public LicensePathfinder() {}

    public static LicensePathfinder Instance() {

            return new LicensePathfinder();
        }

    public class Modifers : ModifersBase {}

    protected override bool _init(ImpactParamsStrings impactParams) {

        _initLevelModifers<Modifers>(impactParams, out _modifersByLevel, _modifersInitFunc);
        return true;
    }
    protected void _modifersInitFunc(Modifers modifers, string strLevel, ImpactParamsStrings impactParams) {

        base._modifersInitFunc(modifers, strLevel, impactParams);

    }

    public override short globalImpactId {get {return (short)GlobalImpactsIds.GlobalLicensePathfinder;}}
    public override bool isTimeLimited {get {return true;}}
}
}
