/*
 * A one-apply defence effect that exposes the defence ability's defence and alchemic, physic and
 * magic resist deltas through properties. del() subtracts each of the four from the matching
 * parameter on the stack's unit.
 */
using RPG;
using Units;

namespace Battle1
{
	public class DefenceEffect : BaseEffect
	{

		public DefenceAbility _defenceAbil;

		public DefenceEffect( DefenceAbility ability, UnitStackBase stack, UnitStackBase attacker, bool isFriendSpell ):
			base( ability, stack.bl, stack, attacker, EffectType.Defence, isFriendSpell )
		{
			// With remain 1, the first apply() sets needRemove.
			remain = 1;
			_defenceAbil = ability;
		}

		public DefenceAbility defenceAbil
		{
			get
			{
				return _defenceAbil;
			}
		}

		public int deltaDefence
		{
			get
			{
				return defenceAbil.defenceDelta;
			}
		}
		public int deltaResistAlchemic
		{
			get
			{
				return defenceAbil.resistAlchemicDelta;
			}
		}
		public int deltaResistPhysic
		{
			get
			{
				return defenceAbil.resistPhysicDelta;
			}
		}
		public int deltaResistMagic
		{
			get
			{
				return defenceAbil.resistMagicDelta;
			}
		}
		//######################################################################
		public override void del()
		{
			base.del();

			// отменить эффект:
			stack.unitBase.changeParam( RpgParams.Defence, - deltaDefence );
			// Each resist is undone separately, for example, a magic resist delta of 10 becomes
			// changeParam(MagicResist, -10).
			stack.unitBase.changeParam( RpgParams.AlchmicResist, - deltaResistAlchemic );
			stack.unitBase.changeParam( RpgParams.MagicResist, - deltaResistMagic );
			stack.unitBase.changeParam( RpgParams.PhysicResist, - deltaResistPhysic );

		}

	}
}
