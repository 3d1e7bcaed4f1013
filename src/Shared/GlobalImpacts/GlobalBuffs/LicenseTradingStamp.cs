/*
 * A time-limited global buff that scales battle money. Each level's Modifers reads
 * moneyRelModifier after the base fields, and getMoneyBattleBonusRelModifer returns it for the
 * level held in the low 16 bits of the uid.
 */
namespace Shared.GlobalImpacts.GlobalBuffs {
public class LicenseTradingStamp : GlobalBuffBase {

    public LicenseTradingStamp() {}

    public static LicenseTradingStamp Instance() {

            return new LicenseTradingStamp();
        }

    public override double getMoneyBattleBonusRelModifer(uint uid) {

        uint impactLvl = uid & 0xFFFF;
        Modifers modifers = _getModifierByUid(impactLvl) as Modifers;
        return modifers.moneyRelModifier;
    }

    public class Modifers : ModifersBase {

        public double moneyRelModifier;
    }

    protected override bool _init(ImpactParamsStrings impactParams) {

        _initLevelModifers<Modifers>(impactParams, out _modifersByLevel, _modifersInitFunc);
        return true;
    }

    protected void _modifersInitFunc(Modifers modifers, string strLevel, ImpactParamsStrings impactParams) {

        base._modifersInitFunc(modifers, strLevel, impactParams);

        // An absent or empty key leaves moneyRelModifier at 0 and calls _errorCantReadModifer.
        // Text such as 1.25 is parsed in XML number format.
        if (!impactParams.getImpactParamAsDouble(strLevel, "moneyRelModifier", out modifers.moneyRelModifier)) {
            _errorCantReadModifer("moneyRelModifier");
        }
        
    }

    public override short globalImpactId {get {return (short)GlobalImpactsIds.GlobalLicenseTradingStamp;}}
    public override bool isTimeLimited {get {return true;}}

}

}
