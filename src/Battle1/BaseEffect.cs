/*
 * Holds the shared state of a battle effect on a unit stack: the ability that caused it, the
 * target stack, the caster, a countdown and two flags. Each apply() call marks the effect as
 * applied and counts remain down, setting needRemove once it runs out. del() sets needRemove
 * directly, and subclasses override it to undo what they changed on the stack. createForSynchro
 * picks the concrete subclass from the ability's class and control type, then copies the remaining
 * time and the applied flag from protocol data through synchro.
 */
using System;
using UnityEngine;
using Common.Logger;
using Battle;
using Battle1;
using RPG;
using Units;

namespace Battle1
{
	public class BaseEffect
	{
		static readonly Logger _log = Logger.get( typeof(BaseEffect) );

		public enum EffectType
		{
			Buff,
			CurrHeal,
			DistanceMove,
			MaxHeal,
			ImmuneControl,
			Vampire,
			Root,
			Stun,
			Shock,
			Defence,

			MAX_VAL
		}

		/// <summary>
		/// Readonly, and the constructor always assigns it, so the MAX_VAL initializer never
		/// survives construction.
		/// </summary>
		public readonly EffectType effectType = EffectType.MAX_VAL;
		/// <summary>
		/// Number of apply() calls left; int.MaxValue marks an effect that never counts down, for
		/// example, remain 2 sets needRemove on the second apply.
		/// </summary>
		public int remain = 0;

		/// <summary>
		/// Set by the apply() countdown, by del() and by _markAsNeedRemoveInternal; nothing in
		/// these classes clears it again.
		/// </summary>
		public bool needRemove { get; protected set; }
		public bool alreadyApply { get; protected set; }

		public RPG.AbilityBase	ability;
		public Units.UnitStackBase attacker;
		public Units.UnitStackBase stack;
		public readonly bool isFriendSpell;
		protected BattleLogic1.BattleLogic _bl;

		public BaseEffect( AbilityBase ability, BattleLogic1.BattleLogic bl, Units.UnitStackBase stack, Units.UnitStackBase attacker, EffectType effectType, bool isFriendSpell )
		{
			this.attacker = attacker;
			this.effectType	= effectType;
			this.ability	= ability;
			this.stack		= stack;
			_bl				= bl;
			needRemove		= false;
			alreadyApply	= false;
			this.isFriendSpell = isFriendSpell;
		}

		//----------------------------------------------------------------------
		public void resetAlreadyApplyFlag()
		{
			// Lets the same effect pass through apply() again; alreadyApply is otherwise only
			// changed by apply() and synchro.
			alreadyApply = false;
		}

		//----------------------------------------------------------------------
		public virtual void apply()
		{
			alreadyApply = true;

			// The permanent value is checked before decrementing so it is never lowered below
			// int.MaxValue.
			if (remain == int.MaxValue)
				return; // navsegda

			remain--;

			// Using <= also removes an effect whose remain started at 0 or below, for example, 0
			// becomes -1 and is still flagged.
			if (remain <= 0)
				needRemove = true;
		}

		//----------------------------------------------------------------------
		public virtual void del()
		{
			needRemove = true;
		}

		//######################################################################
		public virtual BaseEffect synchro( BattleClientProtocol.AbilData data )
		{
			// Overwrites the local countdown with the remote state; subclasses that override this
			// copy their own fields first, then call here.
			alreadyApply = data.alreadyApply;
			remain = data.remainTime;

			return this;
		}

		//######################################################################
		public static bool isControlEffect( EffectType effectType )
		{
			// Only these four types count as control; Defence, ImmuneControl and the other effect
			// types do not.
			return	effectType == EffectType.DistanceMove
				|| effectType == EffectType.Root
				|| effectType == EffectType.Shock
				|| effectType == EffectType.Stun;
		}

		//######################################################################
		public static BaseEffect createForSynchro( AbilityBase ab, UnitStackBase target, UnitStackBase attacker, bool isFriendSpell, BattleClientProtocol.AbilData data )
		{
			BaseEffect eff = null;
			// The ability's class picks the subclass; each branch constructs and then synchronises
			// in one expression.
			switch( ab.classAbility )
			{
				case ClassAbility.Buff:
					eff = new BuffEffect( ab as BuffAbility, target, attacker, isFriendSpell ).synchro( data );
					break;
				case ClassAbility.Debuff:
					eff = new BuffEffect( ab as DebuffAbility, target, attacker, isFriendSpell ).synchro( data );
					break;
				case ClassAbility.Defence:
					eff = new DefenceEffect( ab as DefenceAbility, target, attacker, isFriendSpell ).synchro( data );
					break;
				case ClassAbility.Control:
					var caa = ab as ControlAbility;
					// Control abilities are split again by their control type, one effect class
					// per type.
					switch( caa.type )
					{
						case ControlType.DistanceStackMove:
							eff = new DistanceMoveEffect( caa as ControlDistanceMove, target, attacker, isFriendSpell ).synchro( data );
							break;
						case ControlType.Root:
							eff = new RootEffect( caa as ControlRoot, target, attacker, isFriendSpell ).synchro( data );
							break;
						case ControlType.Shock:
							eff = new ShockEffect( caa as ControlShock, target, attacker, isFriendSpell ).synchro( data );
							break;
						case ControlType.Stun:
							eff = new StunEffect( caa as ControlStun, target, attacker, isFriendSpell ).synchro( data );
							break;
						default:
							// An unknown control type is logged and leaves eff null, so the method
							// returns null.
							_log.Error( "BaseEffect.createForSynchro(): unknown control ability type={0}", caa.type.ToString() );
							break;
					}
					break;
				case ClassAbility.FakeControlImmune:
					eff = new ImmuneControlEffect( ab as FakeControlImmune, target ).synchro( data );
					break;
				case ClassAbility.Dot:
					// prm1 is passed as the single delta and prm2 as the permanent delta; synchro
					// then reads both again from the same data.
					eff = new CurrHealEffect( ab as DotAbility, target, attacker, data.prm1, data.prm2, isFriendSpell ).synchro( data );
					break;
				case ClassAbility.Hot:
					eff = new CurrHealEffect( ab as HotAbility, target, attacker, data.prm1, data.prm2, isFriendSpell ).synchro( data );
					break;
				case ClassAbility.Vampiric:
					// When target and caster share an id, the constructor without a separate
					// attacker is used; Convert.ToInt32 rounds prm1 and prm2 to the nearest
					// integer, halves to even.
					if( target.id == attacker.id )
						// self-castable vamp
						eff = new VampireEffect( ab as VampiricAbility, target,
											System.Convert.ToInt32( data.prm1 ), System.Convert.ToInt32( data.prm2 ), isFriendSpell ).synchro( data );
					else
						eff = new VampireEffect( ab as VampiricAbility, target, attacker,
											System.Convert.ToInt32( data.prm1 ), System.Convert.ToInt32( data.prm2 ), isFriendSpell ).synchro( data );
					break;
				default:
					// An unknown ability class is logged and the method returns null.
					_log.Error( "BaseEffect.createForSynchro(): unknown ability class={0}", ab.classAbility.ToString() );
					break;
			}

			return eff;
		}

		//######################################################################
		internal void _markAsNeedRemoveInternal()
		{
			// Unlike del(), this only flags the effect, so overrides that undo parameter changes
			// are not run.
			needRemove = true;
		}
	}
}
