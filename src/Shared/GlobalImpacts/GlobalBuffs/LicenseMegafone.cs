/*
 * A time-limited global buff with no extra level fields. Instance gives the collection a new
 * object, _init builds the per-level table through the base reader only, and globalImpactId, taken
 * from GlobalLicenseMegaphone, is its registry key.
 */
namespace Shared.GlobalImpacts.GlobalBuffs {
public class LicenseMegafone : GlobalBuffBase {

    public LicenseMegafone() {}

    public static LicenseMegafone Instance() {

        return new LicenseMegafone();
    }

    public class Modifers : ModifersBase {}

    protected override bool _init(ImpactParamsStrings impactParams) {

        _initLevelModifers<Modifers>(impactParams, out _modifersByLevel, _modifersInitFunc);
        return true;
    }

    protected void _modifersInitFunc(Modifers modifers, string strLevel, ImpactParamsStrings impactParams) {

        base._modifersInitFunc(modifers, strLevel, impactParams);
     }


    public override short globalImpactId {get {return (short)GlobalImpactsIds.GlobalLicenseMegaphone;}}
    public override bool isTimeLimited {get {return true;}} 
}

}
