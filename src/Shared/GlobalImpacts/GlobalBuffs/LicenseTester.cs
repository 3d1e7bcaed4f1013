/*
 * An abstract base for tester licenses. It fixes the level table to plain Modifers read by the
 * base reader and marks these licenses as not time-limited and hidden from the buffs bar. Each
 * subclass supplies its own globalImpactId.
 */
namespace Shared.GlobalImpacts.GlobalBuffs {
/*
 * Абстрактная лицензия тестера
 */
public abstract class LicenseTester : GlobalBuffBase {

    protected LicenseTester() {}

    public class Modifers : ModifersBase {}

    protected override bool _init(ImpactParamsStrings impactParams) {

        _initLevelModifers<Modifers>(impactParams, out _modifersByLevel, _modifersInitFunc);
        return true;
    }

    protected void _modifersInitFunc(Modifers modifers, string strLevel, ImpactParamsStrings impactParams) {
        base._modifersInitFunc(modifers, strLevel, impactParams);
    }

    public override bool isTimeLimited { get { return false; } }

    public override bool showInBuffsBar {
        get {
            return false;
        }
    }


}


}
