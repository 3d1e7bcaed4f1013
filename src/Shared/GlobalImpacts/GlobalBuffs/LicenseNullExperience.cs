/*
 * A time-limited global buff that is shown in the buffs bar and carries only the base level
 * fields. _init builds its per-level table from impactParams, and globalImpactId is the key under
 * which GlobalImpactsCollection stores the loaded instance.
 */
namespace Shared.GlobalImpacts.GlobalBuffs {
public class LicenseNullExperience : GlobalBuffBase {

    public LicenseNullExperience() {}

    public static LicenseNullExperience Instance() {

        return new LicenseNullExperience();
    }

    public class Modifers : ModifersBase {}

    protected override bool _init(ImpactParamsStrings impactParams) {

        _initLevelModifers<Modifers>(impactParams, out _modifersByLevel, _modifersInitFunc);
        return true;
    }

    protected void _modifersInitFunc(Modifers modifers, string strLevel, ImpactParamsStrings impactParams) {
        
        base._modifersInitFunc(modifers, strLevel, impactParams);
    }

    public override short globalImpactId {get {return (short)GlobalImpactsIds.GlobalLicenseNullExperience;}}
    public override bool isTimeLimited {get {return true;}}

    public override bool showInBuffsBar {
        get {return true;}
    }
    
}


}
