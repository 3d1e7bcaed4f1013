/*
 * A buff or debuff effect that carries a list of unit-parameter deltas copied from the ability's
 * buff entries and lasts for the ability's duration in apply() calls. Both constructors build the
 * same state; isBuff and isDebuff tell the two apart by the ability's class, since both use
 * EffectType.Buff. del() reverses every delta on the stack's unit.
 */
using System.Collections.Generic;
using RPG;
using Units;

namespace Battle1
{
	public class BuffEffect : BaseEffect
	{
		/// <summary>
		/// One entry per non-null buff entry of the ability, in entry order.
		/// </summary>
		public readonly List<BuffData> data = new List<BuffData>(4);


		public BuffEffect( BuffAbility ability, UnitStackBase stack, UnitStackBase attacker, bool isFriendSpell ): base( ability, stack.bl, stack, attacker, EffectType.Buff, isFriendSpell )
		{
			var buffEntyryes = ability.buffEntryes;
			for( int i = 0, imax = buffEntyryes.Length; i < imax; ++i )
			{
				// Null slots in the entry array are skipped, so data can hold fewer items than the
				// array length.
				if( null != buffEntyryes[i] )
					data.Add( new BuffData( buffEntyryes[i].delta, buffEntyryes[i].unitParam ) );
			}

			// The cast drops any fractional part of the duration.
			remain = (int)ability.duration;
		}

		//----------------------------------------------------------------------
		public BuffEffect( DebuffAbility ability, UnitStackBase stack, UnitStackBase attacker, bool isFriendSpell ): base( ability, stack.bl, stack, attacker, EffectType.Buff, isFriendSpell )
		{
			var buffEntyryes = ability.buffEntryes;
			for( int i = 0, imax = buffEntyryes.Length; i < imax; ++i )
			{
				if( null != buffEntyryes[i] )
					data.Add( new BuffData( buffEntyryes[i].delta, buffEntyryes[i].unitParam ) );
			}

			remain = (int)ability.duration;
		}

		//----------------------------------------------------------------------
		public bool isBuff
		{
			get
			{
				return RPG.ClassAbility.Buff == ability.classAbility;
			}
		}

		//----------------------------------------------------------------------
		public bool isDebuff
		{
			get
			{
				return RPG.ClassAbility.Debuff == ability.classAbility;
			}
		}

		//######################################################################
		public override void del()
		{
			base.del();

			// Each stored delta is subtracted, for example, a delta of 5 on a parameter becomes
			// changeParam(param, -5).
			for( int i = 0, imax = data.Count; i < imax; ++i )
			{
				var buffData = data[i];
				// нужно отменить эффект бафф способности
				stack.unitBase.changeParam( buffData.unitParam, -buffData.delta );
			}
		}
	}
}
