/*
 * A global buff with only base level fields that is neither time-limited nor shown in the buffs
 * bar. Instance returns a new object on each call, _init builds its per-level table from
 * impactParams, and globalImpactId is its key in GlobalImpactsCollection.
 */
namespace Shared.GlobalImpacts.GlobalBuffs {
public class LicenseTutorialBattle : GlobalBuffBase {

    public LicenseTutorialBattle() {}

    public static LicenseTutorialBattle Instance() {

        return new LicenseTutorialBattle();
    }

    public class Modifers : ModifersBase {}

    protected override bool _init(ImpactParamsStrings impactParams) {

        _initLevelModifers<Modifers>(impactParams, out _modifersByLevel, _modifersInitFunc);
        return true;
    }

    protected void _modifersInitFunc(Modifers modifers, string strLevel, ImpactParamsStrings impactParams) {
        
        base._modifersInitFunc(modifers, strLevel, impactParams);

    }

    public override short globalImpactId {get {return (short)GlobalImpactsIds.GlobalLicenseTutorialBattle;}}
    public override bool isTimeLimited {get {return false;}}
    
    public override bool showInBuffsBar {
        get {return false;}
    }
}


}
