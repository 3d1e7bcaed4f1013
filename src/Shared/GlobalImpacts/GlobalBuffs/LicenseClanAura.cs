/*
 * Time-limited global buff with impact id 14 whose per-level modifiers add a relative leadership
 * value. Initialization fills the level table, reading leadershipRelModifer for each level after
 * the base fields and reporting an error when it cannot be read. getLeadershipRelModifer returns
 * that value for a given uid.
 */
using Logic;
using SharedTypes;

namespace Shared.GlobalImpacts.GlobalBuffs
{
    public class LicenseClanAura : GlobalBuffBase
    {
        public override short globalImpactId { get { return 14; } }
        public override bool isTimeLimited { get { return true; } }

        public static LicenseClanAura Instance()
        {
            return new LicenseClanAura();
        }

        public LicenseClanAura()
        {
        }
        protected override bool _init(ImpactParamsStrings impactParams)
        {
            _initLevelModifers<Modifers>(impactParams, out _modifersByLevel, _modifersInitFunc);

            return true;
        }

        protected void _modifersInitFunc(Modifers modifers, string strLevel, ImpactParamsStrings impactParams)
        {
            base._modifersInitFunc(modifers, strLevel, impactParams);
            
            if (!impactParams.getImpactParamAsDouble(strLevel, "leadershipRelModifer", out modifers.leadershipRelModifier))
            {
                _errorCantReadModifer("leadershipRelModifer");
            }
        }

        public override double getLeadershipRelModifer(uint uid)
        {
          // Only the low 16 bits of the uid select the modifier; for example, 0x00030002 looks up
          // 0x0002.
          uint encID = uid & 0xFFFF;
          Modifers modifers = _getModifierByUid(encID) as Modifers;
          return modifers.leadershipRelModifier;
        }

        public class Modifers : ModifersBase
        {
            public double leadershipRelModifier;
        }
    }
}
