/*
 * A concrete tester license that supplies only its globalImpactId; loading, the level table and
 * the flags come from LicenseTester.
 */
namespace Shared.GlobalImpacts.GlobalBuffs {
    /*
     * Тестер - Странник
     */
    public class LicenseTesterWanderer : LicenseTester {

        public LicenseTesterWanderer() {}

        public static LicenseTesterWanderer Instance() {

            return new LicenseTesterWanderer();
        }
        public override short globalImpactId {get {return (short)GlobalImpactsIds.GlobalLicenseTesterWanderer;}}
    }


}
