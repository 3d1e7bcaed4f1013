/*
 * A time-limited global buff with impact id 1 whose per-level settings add a relative leadership
 * modifier to the base uid and duration. _init builds one Modifers object per configured level,
 * reading leadershipRelModifer after the base fields. getLeadershipRelModifer masks a uid to its
 * low 16 bits and returns the value of the level whose configured uid matches.
 */
namespace Shared.GlobalImpacts.GlobalBuffs
{
    public class GlobalBuffMobilization : GlobalBuffBase
    {
        public class Modifers : ModifersBase
        {
            public double leadershipRelModifer;
        }

        public GlobalBuffMobilization()
            : base()
        {
        }

        public static GlobalBuffMobilization Instance()
        {
            return new GlobalBuffMobilization();
        }

        protected override bool _init(ImpactParamsStrings impactParams)
        {
            _initLevelModifers<Modifers>(impactParams, out _modifersByLevel, _modifersInitFunc);
            return true;
        }

        protected override void _modifersInitFunc(ModifersBase modifers, string strLevel, ImpactParamsStrings impactParams)
        {
            base._modifersInitFunc(modifers, strLevel, impactParams);
            Modifers cmod = modifers as Modifers;
            // A missing or unreadable value is logged and left at 0.
            if (!impactParams.getImpactParamAsDouble(strLevel, Consts.LEADERSHIP_REL_MODIFER, out cmod.leadershipRelModifer))
                _errorCantReadModifer(Consts.LEADERSHIP_REL_MODIFER);
        }

        public override short globalImpactId { get { return 1; } }
        public override bool isTimeLimited { get { return true; } }

        public override double getLeadershipRelModifer(uint uid)
        {
            uint levelFromUid = getLevelFromUid(uid);
            Modifers modifers = _getModifierByUid(levelFromUid) as Modifers;
            return modifers.leadershipRelModifer;
        }
    }
}
