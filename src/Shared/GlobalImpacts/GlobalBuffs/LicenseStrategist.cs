/*
 * A time-limited global buff with no fields beyond the base level modifiers. _init builds its
 * per-level table from impactParams through the base reader. globalImpactId is the key the
 * collection matches against the high 16 bits of a uid.
 */
namespace Shared.GlobalImpacts.GlobalBuffs {
    /*
    * Стратег
    */
    public class LicenseStrategist : GlobalBuffBase {

        public LicenseStrategist() {}

        public static LicenseStrategist Instance() {

            return new LicenseStrategist();
        }

        public class Modifers : ModifersBase {}

        protected override bool _init(ImpactParamsStrings impactParams) {

            _initLevelModifers<Modifers>(impactParams, out _modifersByLevel, _modifersInitFunc);
            return true;
        }

        protected void _modifersInitFunc(Modifers modifers, string strLevel, ImpactParamsStrings impactParams) {
            base._modifersInitFunc(modifers, strLevel, impactParams);
        }

        public override short globalImpactId {get {return (short)GlobalImpactsIds.GlobalLicenseStrategist;}}
        public override bool isTimeLimited {get {return true;}}
    }


}
