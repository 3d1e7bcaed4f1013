/*
 * Holds one target stack of an ability, with its distances to the caster and to the cast target,
 * the chain-attack queue it belongs to and the cone damage factor. Each constructor fills a
 * different subset of these and leaves the rest at defaults.
 */
namespace Battle1
{
    public class TargetData
    {
        public enum ChainQueueNum : uint
        {
            Primary =256,
            Left =512,
            Rigth=768
        };

        public Units.UnitStackBase stack;
        public uint distanceToCaster;
        public uint distanceToCastTarget;
        public ChainQueueNum chainAttackQueueNum = ChainQueueNum.Primary;
        public float coneAttenuate = float.Epsilon;//затухание урона конуса

        /// <summary>
        /// Every constructor repeats the same defaults unless a parameter sets the value: distances
        /// 0, queue Primary, attenuation float.Epsilon.
        /// </summary>
        public TargetData(Units.UnitStackBase stack)
        {
            this.stack = stack;
            distanceToCaster=0;
            distanceToCastTarget=0;
            chainAttackQueueNum = ChainQueueNum.Primary;
            coneAttenuate=float.Epsilon;
        }

        public TargetData(Units.UnitStackBase stack, uint distanceToCaster)
        {
            this.stack = stack;
            this.distanceToCaster = distanceToCaster;
            this.distanceToCastTarget = 0;
            this.chainAttackQueueNum = ChainQueueNum.Primary;
            coneAttenuate=float.Epsilon;
        }

        public TargetData(Units.UnitStackBase stack, uint distanceToCastert, uint distanceToCastTarget,ChainQueueNum num)
        {
            this.stack = stack;
            this.distanceToCastTarget = distanceToCastTarget;
            this.distanceToCaster = distanceToCastert;
            this.chainAttackQueueNum = num;
            coneAttenuate=float.Epsilon;
        }

        /// <summary>
        /// Takes the attenuation from its argument and always leaves the chain queue at Primary, so
        /// no single constructor sets both a chain queue and an attenuation.
        /// </summary>
        public TargetData(Units.UnitStackBase stack, uint distanceToCastert, uint distanceToCastTarget, float attenuate)
        {
            this.stack = stack;
            this.distanceToCastTarget = distanceToCastTarget;
            this.distanceToCaster = distanceToCastert;
            this.chainAttackQueueNum = ChainQueueNum.Primary;
            coneAttenuate = attenuate;

        }
    
    }
}
