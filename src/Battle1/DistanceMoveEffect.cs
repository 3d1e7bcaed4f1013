using RPG;
using Units;

namespace Battle1
{
	public class DistanceMoveEffect : BaseEffect
	{
		public int deltaDistMove;

		public DistanceMoveEffect( ControlDistanceMove ability, UnitStackBase stack, UnitStackBase attacker, bool isFriendSpell ):
		base( ability, stack.bl, stack, attacker, EffectType.DistanceMove, isFriendSpell )
		{
			remain = ability.duration;
			deltaDistMove = ability.deltaDistMove;
		}

		//######################################################################
		public override void del()
		{
			base.del();

			// отменить эффект:
			stack.unitBase.changeParam( RpgParams.DistMove, - deltaDistMove );

			// NOTE: иммунитет на контроль после отмены эффекта т.к. помимо отката на -deltaDistMove есть ещё модификаторы от эффектов (например рут может запрещать всё)
			if( ! stack.isDead )
				stack.controlImmune.addToWaitList( 4u );
		}

	}
}
