/*
 * Marks a stack immune to one control type for a single apply, acting as its own attacker.
 */
using RPG;
using Units;

namespace Battle1
{
	public class ImmuneControlEffect : BaseEffect
	{
		public ControlType immuneType = ControlType.MAX_VAL;

		public ImmuneControlEffect( FakeControlImmune ability, UnitStackBase stack ) :
		base( ability, stack.bl, stack, stack, EffectType.ImmuneControl, false )
		{
			remain = 1;
			immuneType = ability.immuneType;
		}
	}
}
