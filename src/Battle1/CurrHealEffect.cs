/*
 * Damage or healing over time on a stack, built from a DotAbility or a HotAbility. Each apply()
 * first runs the base countdown, then builds a delta from deltaPermanent, adding deltaSingle on
 * the last call when the ability's timer type is Delay. The delta is passed to
 * InteractionCalc.calcDot or calcHot, and the result goes to changeHeal. The before and after
 * values then feed the display data and the interaction animation.
 */
using RPG;
using Battle;
using Units;

namespace Battle1
{
	public class CurrHealEffect : BaseEffect
	{
		public float deltaPermanent { get; private set; }
		public float deltaSingle { get; private set; }

		/// <summary>
		/// Reused on every apply() and filled by the InteractionCalc call.
		/// </summary>
		InteractionCalc.Result _result = new InteractionCalc.Result();

		//----------------------------------------------------------------------
		public CurrHealEffect( HotAbility ability, UnitStackBase stack, UnitStackBase attacker, float dSingle, float dPermanent, bool isFriendSpell ):
			base( ability, stack.bl, stack, attacker, EffectType.CurrHeal, isFriendSpell )
		{
			remain = (int)ability.duration;
			deltaSingle = dSingle;
			deltaPermanent = dPermanent;
		}

		//----------------------------------------------------------------------
		public CurrHealEffect( DotAbility ability, UnitStackBase stack, UnitStackBase attacker, float dSingle, float dPermanent, bool isFriendSpell ):
			base( ability, stack.bl, stack, attacker, EffectType.CurrHeal, isFriendSpell ) // можно было бы наследовать от HotAbility и сделать BaseShagParametersAbility, но немного сложно, лучше пусть будет так
		{
			remain = (int)ability.duration;
			deltaSingle = dSingle;
			deltaPermanent = dPermanent;
		}

		//######################################################################
		public override BaseEffect synchro( BattleClientProtocol.AbilData data )
		{
			// Both deltas are taken from the protocol data before the base copies remain and
			// alreadyApply.
			deltaSingle = data.prm1;
			deltaPermanent = data.prm2;

			return base.synchro( data );
		}

		//######################################################################
		public override void apply()
		{
			base.apply();

			float delta = deltaPermanent;

			bool isHot = false;
			// Any class other than Hot is treated as a Dot and cast to DotAbility below.
			bool isDot = ability.classAbility == ClassAbility.Hot ? false : true;
			// isHot ends up true whenever the ability's timer type is Delay, whether it is a Hot
			// or a Dot.
			if( !isDot && ((HotAbility)ability).timerType == TimerType.Delay )
				isHot = true;
			else if( isDot && ((DotAbility)ability).timerType == TimerType.Delay )
				isHot = true;

			// needRemove is only true here if base.apply() just ran out the countdown, for
			// example, permanent 3, single 10 gives 3 on earlier calls and 13 on the last.
			if( needRemove && isHot ) // последнее действие
				delta += deltaSingle;


			if( isDot )
				InteractionCalc.calcDot( stack, (DotAbility)ability, delta, _result );
			else
				InteractionCalc.calcHot( stack, (HotAbility)ability, delta, _result );

			// The stack count before the change, passed with outValue so the display data has both
			// values.
			int value = stack.currCount;

			int outValue = 0;
			stack.changeHeal( _result.value, attacker, ability, out outValue );


			var data = _bl.arena.changedParamsParser.prepareData( ability, isFriendSpell, attacker, stack, outValue, value, 0, 0, _result.type, false );
			float overlayTime;
			AbilityUsingHelper.playInteractionAnimation( attacker, stack, ability, out overlayTime, data );
		}
	}
}
