/*
 * A time-limited global buff that scales battle experience. _init fills a per-level table of
 * Modifers, and each entry reads experienceRelModifier after the base fields.
 * getExpBattleBonusRelModifer returns that value for the level held in the low 16 bits of a uid.
 */
namespace Shared.GlobalImpacts.GlobalBuffs {
public class LicenseAuraCommander : GlobalBuffBase {

    public LicenseAuraCommander() {}

    public static LicenseAuraCommander Instance() {

        return new LicenseAuraCommander();
    }

    public override double getExpBattleBonusRelModifer(uint uid) {

        // For uid 0x00050003 the level is 3; the high half is the impact id and is not used here.
        uint impactLvl = uid & 0xFFFF;
        Modifers modifers = _getModifierByUid(impactLvl) as Modifers;
        return modifers.experienceRelModifier;
    }

    public class Modifers : ModifersBase {

        public double experienceRelModifier;
    }

    protected override bool _init(ImpactParamsStrings impactParams) {

        _initLevelModifers<Modifers>(impactParams, out _modifersByLevel, _modifersInitFunc);

        return true;
    }

    protected void _modifersInitFunc(Modifers modifers, string strLevel, ImpactParamsStrings impactParams) {

        base._modifersInitFunc(modifers, strLevel, impactParams);

        if (!impactParams.getImpactParamAsDouble(strLevel, "experienceRelModifier", out modifers.experienceRelModifier)) {
            _errorCantReadModifer("experienceRelModifier");
        }
    }

    public override short globalImpactId { get { return (short)GlobalImpactsIds.GlobalLicenseAuraCommander; } }
    public override bool isTimeLimited {    get {return true;}}
}
}
