/*
 * Base for global buffs; it sets the impact type to GlobalBuff, which puts their config files
 * under the GlobalBuffs/ subfolder.
 */
namespace Shared.GlobalImpacts.GlobalBuffs
{
    public abstract class GlobalBuffBase : GlobalImpactBase
    {
        protected GlobalBuffBase()
            : base()
        {
        }

        public override GlobalImpactTypes globalImpactType { get { return GlobalImpactTypes.GlobalBuff; } }
    }
}
