/*
 * Resolves one ability use in battle. tryUsing_srv first rejects an ability that is on cooldown.
 * It then lets the ability pick its targets through canCast and runs the handler for the ability's
 * ClassAbility from a delegate table. After that it updates shots and cooldown, runs chance-based
 * post-abilities and may queue a counterattack. Handlers either attach lasting effects through
 * affectedAbilities.addEffect or change unit counts at once through changeHeal, then build
 * ChangedParamsData and play the animation through AbilityUsingHelper. Control abilities are
 * dispatched a second time by ControlType. Target lists and the calculation result are reused
 * fields, so post-abilities and counterattacks fill their own lists rather than overwriting
 * _targets while it is being iterated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Common;
using Common.Logger;
using Battle;
using BattleClientProtocol;
using BattleLogic1;
using RPG;
using Units;

namespace Battle1
{
	/// <summary>
	/// Owned by one BattleLogic, which supplies the random source, round system, arena and the
	/// needFinish flag checked by every handler loop; all per-use data lives in reused fields, so
	/// one instance processes one ability at a time.
	/// </summary>
	public class AbilityUsingProcessor
	{
		/// <summary>
		/// Handler signature for the ClassAbility table: returns false when the ability has the
		/// wrong concrete type or its class has no handler; isFriendSpell is passed on unchanged to
		/// effects and change data.
		/// </summary>
		private delegate bool ProcessAbility(AbilityBase abil, UnitStackBase stack, LinkedList<TargetData> targets, bool isFriendSpell);
		/// <summary>
		/// Same shape as ProcessAbility, but receives the already-cast ControlAbility and is chosen
		/// by ControlType instead of ClassAbility.
		/// </summary>
		private delegate bool ProcessControlAbilityDelegate(ControlAbility abil, UnitStackBase caster, LinkedList<TargetData> targets, bool isFriendSpell);

		private static readonly Logger _log = Logger.get(typeof(AbilityUsingProcessor));

		private BattleLogic _bl;
		/// <summary>
		/// Indexed by (int)ClassAbility; every slot starts as _unhandledClassAbil and only ten are
		/// overwritten, so an unregistered class logs and fails, while a value of 18 or more would
		/// throw IndexOutOfRangeException.
		/// </summary>
		private ProcessAbility[] _process = new ProcessAbility[18];
		/// <summary>
		/// Targets of the main ability, filled by canCast in tryUsing_srv and iterated by its
		/// handler and by _processPostability.
		/// </summary>
		private LinkedList<TargetData> _targets;
		/// <summary>
		/// Cleared and refilled for each post-ability and target pair, so the outer loop over
		/// _targets is not disturbed.
		/// </summary>
		private LinkedList<TargetData> _postAbilTargets;
		/// <summary>
		/// Filled by _tryUseCounterAttack and read again by _processCounterAttack.
		/// </summary>
		private LinkedList<TargetData> _counterAttackTargets;
		/// <summary>
		/// Scratch output of the InteractionCalc calls; each calc overwrites it and the handler
		/// reads value and type immediately afterwards, before the next target.
		/// </summary>
		private InteractionCalc.Result _result;

		/// <summary>
		/// Indexed by (int)ControlType; nine slots, four of them wired to real handlers.
		/// </summary>
		private ProcessControlAbilityDelegate[] _processForControl = new ProcessControlAbilityDelegate[9];

		public AbilityUsingProcessor(BattleLogic bl)
		{
			_bl = bl;

			// Both tables are filled before any use, so every slot holds a delegate and Invoke
			// never hits a null entry.
			_initDelegates();
			_initControlAbilityProcessDelegates();

			_targets = new LinkedList<TargetData>();
			_postAbilTargets = new LinkedList<TargetData>();
			_counterAttackTargets = new LinkedList<TargetData>();

			_result = new InteractionCalc.Result();
		}

		/// <summary>
		/// Returns true once the main handler succeeds, even if post-abilities fail afterwards;
		/// false means nothing was applied and no shot or cooldown was spent. countreattackTimeout
		/// starts at float.Epsilon.
		/// </summary>
		public bool tryUsing_srv(AbilityBase ability, UnitStackBase caster, UnitStackBase targetCast, out float countreattackTimeout, bool isFriendSpell)
		{
			countreattackTimeout = float.Epsilon;

			AbilCooldownData cd;
			// A cooldown rejection is silent, unlike the checking and processing failures below,
			// which are logged as errors.
			if (caster.unitBase.cooldownsChecker.isInCooldown(ability.id, out cd))
			{
				return false;
			}

			// canCast writes its chosen targets into the list it is given, so leftovers from the
			// previous use must be removed first.
			_targets.Clear();
			if (!ability.canCast(caster, targetCast, _bl, _targets, _bl.roundSystem.currMover.alreadyMoved))
			{
				_log.Error("AbilityUsingProcessor.tryUsing_srv(): Error checking abilityId={0}", ability.id);
				return false;
			}

			// The ClassAbility value selects the handler; targets already carry the distance and
			// cone data computed by canCast.
			if (!_process[(int)ability.classAbility].Invoke(ability, caster, _targets, isFriendSpell))
			{
				_log.Error("AbilityUsingProcessor.tryUsing_srv(): Error processing abilityId={0}", ability.id);
				return false;
			}

			// Only non-spell abilities spend shots and start cooldowns. A limited ability with
			// shotCount 3 drops to 2 and starts its cooldown; one with shotCount 1 drops to 0 and
			// starts no cooldown. Unlimited abilities keep their count and start the cooldown
			// whenever that count is above zero.
			if (!ability.isSpell)
			{
				if (!ability.isUnlimitedShotCount)
				{
					ability.shotCount--;
				}
				if (ability.shotCount > 0)
				{
					caster.unitBase.cooldownsChecker.use(ability);
				}
			}

			// Runs after the main effect, so targets killed by it are skipped by the isDead checks
			// inside.
			if (!_processPostability(ability, caster, _targets, isFriendSpell))
			{
				_log.Error("AbilityUsingProcessor.tryUsing_srv(): Error processing postability");
			}

			// The arguments are passed in swapped order: the unit that was hit (targetCast)
			// becomes the counterattacking caster and the original caster becomes its target.
			if (!ability.isSpell && !ability.notActivateCounterattack)
			{
				_checkAndUseCounterAttack(targetCast, caster, out countreattackTimeout);
			}

			// Runs after every successful use, including spells and abilities that suppress
			// counterattacks.
			_checkLockEscapeFromBattle(caster, ability);

			return true;
		}

		/// <summary>
		/// Applies only to player-owned casters in rated or friend PvP, and any ability class
		/// except Defence sets the lock. It is never cleared here; the arena's escape button is
		/// refreshed only when the flag actually changes.
		/// </summary>
		private void _checkLockEscapeFromBattle(UnitStackBase caster, AbilityBase ability)
		{
			if (caster.isPlayer)
			{
				if (_bl.isRatedPvp || _bl.isFriendPvp)
				{
					if (!caster.armyOwnerPlayer.isLockedEscapeFromBattle && ability.classAbility != ClassAbility.Defence)
					{
						caster.armyOwnerPlayer.setLockedEscapeFromBattle(true);
						_bl.arena.arenaForm.updateEscapeBtnState();
					}
				}
			}
		}

		/// <summary>
		/// Here caster is the unit that was struck and target the one that struck it. Each guard
		/// returns with the timeout left at float.Epsilon: the battle is finishing, either side is
		/// dead, the counterattack checker refuses, both are the same unit, the striker cannot
		/// step, or the two cells are not adjacent.
		/// </summary>
		private void _checkAndUseCounterAttack(UnitStackBase caster, UnitStackBase target, out float countreattackTimeout)
		{
			countreattackTimeout = float.Epsilon;
			if (_bl.needFinish)
			{
				return;
			}
			if (caster.isDead || target.isDead)
			{
				return;
			}
			if (!caster.unitBase.counterAttackChecker.canUseCounterattack)
			{
				return;
			}
			if (caster.id == target.id)
			{
				return;
			}
			if (!caster.canStep)
			{
				return;
			}
			if (!caster.cell.isNeighbor(target.cell.id))
			{
				return;
			}
			AbilityBase ab;
			if (_tryUseCounterAttack(caster, target, out ab))
			{
			}
		}

		/// <summary>
		/// Rolls the counterattack's activation chance first, so the default ability and its
		/// targets are looked up only on a hit. The counterattack is queued on BattleLogic through
		/// addActionCounterAttack rather than applied here; abil is null after a failed roll.
		/// </summary>
		private bool _tryUseCounterAttack(UnitStackBase caster, UnitStackBase target, out AbilityBase abil)
		{
			abil = null;
			if (!_bl.synchroRandom.checkChance(caster.unitBase.counterAttackChecker.counterAttack.chanceActivate))
			{
				abil = null;
				return false;
			}
			abil = caster.unitBase.defaultAbility;
			if (abil == null)
			{
				if (_log.IsDebugEnabled)
				{
					_log.Debug("AbilityUsingProcessor._tryUseCounterAttack(): Default ability not found.");
				}
				return false;
			}

			_counterAttackTargets.Clear();
			// Passes true in the position where tryUsing_srv passes the current mover's
			// alreadyMoved flag.
			if (!abil.canCast(caster, target, _bl, _counterAttackTargets, true))
			{
				if (_log.IsDebugEnabled)
				{
					_log.Debug("AbilityUsingProcessor._tryUseCounterAttack(): Error condition using abilityId={0}", abil.id);
				}
				return false;
			}
			_bl.addActionCounterAttack(caster, target, abil, _counterAttackTargets);
			return true;
		}

		/// <summary>
		/// Applies a counterattack through the same handler table as normal abilities, with
		/// isFriendSpell fixed to false. The counterattack checker is consumed only after the
		/// handler succeeds, and a non-pawn caster is then turned to face the target.
		/// </summary>
		internal bool _processCounterAttack(UnitStackBase caster, UnitStackBase target, AbilityBase abil, LinkedList<TargetData> counterAttackTargets)
		{
			// The target's cell is read before the handler runs, so the facing uses the cell the
			// target held on entry.
			CellBase targetCell = target.cell;

			if (!_process[(int)abil.classAbility].Invoke(abil, caster, _counterAttackTargets, false))
			{
				if (_log.IsDebugEnabled)
				{
					_log.Debug("AbilityUsingProcessor._processCounterAttack(): Error processing abilityId={0}", abil.id);
				}
				return false;
			}
			caster.unitBase.counterAttackChecker.use();

			// установка направления каученой атаки для юнитов
			if (!caster.isPawn)
			{
				// MAX_VAL only fills the variable until getDirectionToNeighbor writes the real
				// direction; on failure the caster keeps its facing and an error is logged.
				Neighbors cooNeighbor = Neighbors.MAX_VAL;
				if (caster.cell.getDirectionToNeighbor(targetCell.id, out cooNeighbor, false))
				{
					caster.setDirection(cooNeighbor);
				}
				else
				{
					_log.Error("AbilityUsingProcessor._processCounterAttack(): Can't get direction to neighbor, sourceCellId={0}, destinationCellId={1}", caster.cell.id, target.cell.id);
				}
			}

			return true;
		}

		/// <summary>
		/// Fills every slot with the fallback first and then overwrites the ten handled classes, so
		/// the table never contains nulls.
		/// </summary>
		private void _initDelegates()
		{
			int len = _process.Length;
			for (int i = 0; i < len; i++)
			{
				_process[i] = new ProcessAbility(_unhandledClassAbil);
			}

			_process[(int)ClassAbility.Buff] = _processBuff;
			_process[(int)ClassAbility.Control] = _processControl;
			_process[(int)ClassAbility.Damage] = _processDamage;
			_process[(int)ClassAbility.Debuff] = _processDebuff;
			_process[(int)ClassAbility.Defence] = _processDefence;
			_process[(int)ClassAbility.Dispel] = _processDispel;
			_process[(int)ClassAbility.Dot] = _processDot;
			_process[(int)ClassAbility.Healing] = _processHealing;
			_process[(int)ClassAbility.Hot] = _processHot;
			_process[(int)ClassAbility.Vampiric] = _processVampiric;
		}

		/// <summary>
		/// Fallback for any ClassAbility without a handler; returning false makes tryUsing_srv log
		/// and abort before any shot or cooldown is spent.
		/// </summary>
		private bool _unhandledClassAbil(AbilityBase abil, UnitStackBase stack, LinkedList<TargetData> targets, bool isFriendSpell)
		{
			_log.ErrorA("AbilityUsingProcessor.Unhandled method '_processClassAbility'={0}.", abil.classAbility);
			return false;
		}

		/// <summary>
		/// Attaches a DistanceMoveEffect to each living target and plays its animation. Nothing is
		/// moved here; the effect object carries the movement. Unlike the other handlers, this loop
		/// does not stop on needFinish.
		/// </summary>
		private bool _processControlDistanceMove(ControlAbility abil, UnitStackBase caster, LinkedList<TargetData> targets, bool isFriendSpell)
		{
			ControlDistanceMove cdmAbil = abil as ControlDistanceMove;
			if (cdmAbil == null)
			{
				_log.ErrorA("Can't cast ability class '{0}' to 'RPG.ControlDistanceMove'", abil.classAbility);
				return false;
			}

			foreach (var td in targets)
			{
				if (td.stack.isDead)
				{
					continue;
				}

				DistanceMoveEffect eff = new DistanceMoveEffect(cdmAbil, td.stack, caster, isFriendSpell);
				td.stack.affectedAbilities.addEffect(eff);
				
				ChangedParamsData cpd = _bl.arena.changedParamsParser.prepareData(cdmAbil, isFriendSpell, caster, td.stack);
				float timeout;
				AbilityUsingHelper.playInteractionAnimation(caster, td.stack, cdmAbil, out timeout, cpd);
			}
			return true;
		}

		/// <summary>
		/// Shared by Root, Shock and Stun. The switch builds the matching effect, and each direct
		/// cast throws InvalidCastException if the ability's class does not match its type. An
		/// unknown type returns false partway through, so targets handled earlier keep their
		/// effects.
		/// </summary>
		private bool _processRootStunShockControl(ControlAbility abil, UnitStackBase caster, LinkedList<TargetData> targets, bool isFriendSpell)
		{
			foreach (var td in targets)
			{
				// Stopping on needFinish ends the loop early but still returns true, so
				// tryUsing_srv treats the use as successful.
				if (_bl.needFinish)
				{
					break;
				}
				if (td.stack.isDead)
				{
					continue;
				}
				
				BaseEffect effect = null;
				switch (abil.type)
				{
					case ControlType.Root:
					{
						effect = new RootEffect((ControlRoot)abil, td.stack, caster, isFriendSpell);
						break;
					}
						
					case ControlType.Shock:
					{
						effect = new ShockEffect((ControlShock)abil, td.stack, caster, isFriendSpell);
						break;
					}
						
					case ControlType.Stun:
					{
						effect = new StunEffect((ControlStun)abil, td.stack, caster, isFriendSpell);
						break;
					}
					default:
					{
						_log.Error("Unknown control type={0}, abilityId={1}.", abil.type, abil.id);
						return false;
					}
				}
				
				td.stack.affectedAbilities.addEffect(effect);
				ChangedParamsData cpd = _bl.arena.changedParamsParser.prepareData(abil, isFriendSpell, caster, td.stack);
				float timeout;
				AbilityUsingHelper.playInteractionAnimation(caster, td.stack, abil, out timeout, cpd);
				
			}
			return true;
		}

		private bool _processAbsorb(AbilityBase abil, UnitStackBase stack, LinkedList<TargetData> targets)
		{
			int targSize = targets.Count;
			if (targSize > 0)
			{
				AbsorbAbility absAbil = abil as AbsorbAbility;
				if (absAbil == null)
				{
					_log.ErrorA("Can't cast 'RPG.AbilityBase' to ability class = '{0}'", abil.classAbility);
					return false;
				}

				for (int i = 0; i < targSize; i++)
				{

				}
			}

			return true;
		}

		/// <summary>
		/// Adds one BuffEffect per living target, with the stack as its source, and plays the
		/// animation with the change data. An empty target list succeeds without checking the
		/// ability's type.
		/// </summary>
		private bool _processBuff(AbilityBase abil, UnitStackBase stack, LinkedList<TargetData> targets, bool isFriendSpell)
		{
			int targSize = targets.Count;
			if (targSize > 0)
			{
				BuffAbility buffAbil = abil as BuffAbility;
				if (buffAbil == null)
				{
					_log.ErrorA("Can't cast ability class = '{0}' to 'RPG.BuffAbility'", abil.classAbility);
					return false;
				}

				foreach (var td in targets)
				{
					if (_bl.needFinish)
					{
						break;
					}
					if (td.stack.isDead)
					{
						continue;
					}
					BuffEffect eff = new BuffEffect(buffAbil, td.stack, stack, isFriendSpell);
					td.stack.affectedAbilities.addEffect(eff);

					ChangedParamsData cpd = _bl.arena.changedParamsParser.prepareData(buffAbil, isFriendSpell, stack, td.stack);
					float timeout;
					AbilityUsingHelper.playInteractionAnimation(stack, td.stack, buffAbil, out timeout, cpd);
				}
			}

			return true;
		}

		/// <summary>
		/// Casts to ControlAbility and routes by ControlType to the second table. As with the other
		/// handlers, an empty target list returns true before the type is checked.
		/// </summary>
		private bool _processControl(AbilityBase abil, UnitStackBase caster, LinkedList<TargetData> targets, bool isFriendSpell)
		{
			int targSize = targets.Count;
			if (targSize > 0)
			{
				ControlAbility contrAbil = abil as ControlAbility;
				if (contrAbil == null)
				{
					_log.ErrorA("Can't cast 'RPG.AbilityBase' to ability class = '{0}'", abil.classAbility);
					return false;
				}

				return _processForControl[(int)contrAbil.type].Invoke(contrAbil, caster, targets, isFriendSpell);
			}
			return true;
		}

		/// <summary>
		/// Every slot starts as the logging fallback; only DistanceStackMove, Root, Shock and Stun
		/// are replaced.
		/// </summary>
		private void _initControlAbilityProcessDelegates()
		{
			int len = _processForControl.Length;
			for (int i = 0; i < len; i++)
			{
				_processForControl[i] = _invalidProcessForControl;
			}

			_processForControl[(int)ControlType.DistanceStackMove] = _processControlDistanceMove;
			_processForControl[(int)ControlType.Root] = _processRootStunShockControl;
			_processForControl[(int)ControlType.Shock] = _processRootStunShockControl;
			_processForControl[(int)ControlType.Stun] = _processRootStunShockControl;
		}

		private bool _invalidProcessForControl(ControlAbility abil, UnitStackBase caster, LinkedList<TargetData> targets, bool isFriendSpell)
		{
			_log.Error("Unhandled processForControlAbility, ControlAbilityType={0}, abiltyID={1}", abil.type, abil.id);
			return false;
		}

		private bool _processControlRemove(AbilityBase abil, UnitStackBase stack, LinkedList<TargetData> targets)
		{
			int targSize = targets.Count;
			if (targSize > 0)
			{
				ControlRemoveAbility contrRemAbil = abil as ControlRemoveAbility;
				if (contrRemAbil == null)
				{
					_log.ErrorA("Can't cast 'RPG.AbilityBase' to ability class = '{0}'", abil.classAbility);
					return false;
				}

				for (int i = 0; i < targSize; i++)
				{

				}
			}

			return true;
		}

		private bool _processCounterAttack(AbilityBase abil, UnitStackBase stack, LinkedList<TargetData> targets)
		{
			int targSize = targets.Count;
			if (targSize > 0)
			{
				CounterattackAbility counAbil = abil as CounterattackAbility;
				if (counAbil == null)
				{
					_log.ErrorA("Can't cast 'RPG.AbilityBase' to ability class = '{0}'", abil.classAbility);
					return false;
				}

				for (int i = 0; i < targSize; i++)
				{

				}
			}

			return true;
		}

		/// <summary>
		/// Damage values from calcDamage are expected to be zero or negative and are passed
		/// straight to changeHeal, so -30 lowers the target by the amount changeHeal reports in
		/// difference. A positive value is logged and that target is skipped. Chain abilities
		/// collect every hit first and play them together after the loop; other abilities animate
		/// each hit as it lands.
		/// </summary>
		private bool _processDamage(AbilityBase abil, UnitStackBase stack, LinkedList<TargetData> targets, bool isFriendSpell)
		{
			int targSize = targets.Count;
			if (targSize <= 0)
			{
				return true;
			}
			DamageAbility dmgAbil = abil as DamageAbility;
			if (dmgAbil == null)
			{
				_log.ErrorA("_processDamage(): Can't cast ability class = '{0}' to 'RPG.DamageAbility'",
					abil.classAbility);
				return false;
			}

			bool isChain = DistribTargetType.Chain == dmgAbil.areaType;
			if (isChain)
			{
				// Clears hits left from a previous chain so that playChainInteraction plays only
				// this use's targets.
				AbilityUsingHelper.resetChainList();
			}

			LinkedListNode<TargetData> node = targets.First;
			while (node != null)
			{

					TargetData td = node.Value;
					if (_bl.needFinish)
					{
						break;
					}
					if (td.stack.isDead)
					{
						node = node.Next;
						continue;
					}

					InteractionCalc.calcDamage(stack, td.stack, dmgAbil,
						td.distanceToCaster, td.distanceToCastTarget, td.coneAttenuate, _result, _bl.synchroRandom);

					if (_result.value > 0)
					{
						_log.ErrorA("Positive damage={0}, attacker={1}, target={2}, abilityId={3}",
							_result.value, stack.id, td.stack.id, dmgAbil.id);
						node = node.Next;
						continue;
					}

					int difference;
					// The count is captured before changeHeal so the change data can show both the
					// old count and the difference.
					int sourceHp = td.stack.currCount;
					td.stack.changeHeal(_result.value, stack, dmgAbil, out difference);
					ChangedParamsData cpd = _bl.arena.changedParamsParser.prepareData(dmgAbil, isFriendSpell,
						stack, td.stack, difference, sourceHp, _result.type, true);

					if (isChain)
					{
						AbilityUsingHelper.addDataInChainList(stack, td, dmgAbil, cpd);
					}
					else
					{
						float timeout;
						AbilityUsingHelper.playInteractionAnimation(stack, td.stack, dmgAbil, out timeout, cpd);
					}

					node = node.Next;
			}

			if (isChain)
			{
				AbilityUsingHelper.playChainInteraction();
			}

			return true;
		}

		/// <summary>
		/// Same flow as _processBuff, but the DebuffAbility is wrapped in a BuffEffect, so debuffs
		/// share the buff effect type.
		/// </summary>
		private bool _processDebuff(AbilityBase abil, UnitStackBase stack, LinkedList<TargetData> targets, bool isFriendSpell)
		{
			int targSize = targets.Count;
			if (targSize > 0)
			{
				DebuffAbility dbfAbil = abil as DebuffAbility;
				if (dbfAbil == null)
				{
					_log.ErrorA("Can't cast ability class = '{0}' to 'RPG.DebuffAbility'", abil.classAbility);
					return false;
				}

				foreach (var td in targets)
				{
					if (_bl.needFinish)
					{
						break;
					}
					if (td.stack.isDead)
					{
						continue;
					}
					BuffEffect eff = new BuffEffect(dbfAbil, td.stack, stack, isFriendSpell);
					td.stack.affectedAbilities.addEffect(eff);

					ChangedParamsData cpd = _bl.arena.changedParamsParser.prepareData(dbfAbil, isFriendSpell, stack, td.stack);
					float timeout;
					AbilityUsingHelper.playInteractionAnimation(stack, td.stack, dbfAbil, out timeout, cpd);
				}
			}

			return true;
		}

		/// <summary>
		/// Adds a DefenceEffect to each living target. Change data is built only for non-pawn
		/// casters; a pawn's animation receives null.
		/// </summary>
		private bool _processDefence(AbilityBase abil, UnitStackBase stack, LinkedList<TargetData> targets, bool isFriendSpell)
		{
			int targSize = targets.Count;
			if (targSize > 0)
			{
				DefenceAbility defAbil = abil as DefenceAbility;
				if (defAbil == null)
				{
					_log.ErrorA("Can't cast ability class = '{0}' to 'PG.DefenceAbility'", abil.classAbility);
					return false;
				}

				foreach (var td in targets)
				{
					if (_bl.needFinish)
					{
						break;
					}
					if (td.stack.isDead)
					{
						continue;
					}

					DefenceEffect eff = new DefenceEffect(defAbil, td.stack, stack, isFriendSpell);
					td.stack.affectedAbilities.addEffect(eff);

					ChangedParamsData cpd = null;
					if (!stack.isPawn)
					{
						cpd = _bl.arena.changedParamsParser.prepareData(defAbil, isFriendSpell, stack, td.stack);
					}
					float timeout;
					AbilityUsingHelper.playInteractionAnimation(stack, td.stack, defAbil, out timeout, cpd);
				}
			}

			return true;
		}

		/// <summary>
		/// Removes effects matching the dispel from each living target. Initiative is read before
		/// and after dispel, and when it changes the target is re-placed in the turn queue.
		/// Example: a dispel that strips an initiative buff moves the unit to its new initiative
		/// slot, unless it is the current mover or is not in any queue.
		/// </summary>
		private bool _processDispel(AbilityBase abil, UnitStackBase stack, LinkedList<TargetData> targets, bool isFriendSpell)
		{
			int targSize = targets.Count;
			if (targSize > 0)
			{
				DispelAbility dsplAbil = abil as DispelAbility;
				if (dsplAbil == null)
				{
					_log.ErrorA("Can't cast 'RPG.AbilityBase' to ability class = '{0}'", abil.classAbility);
					return false;
				}

				LinkedListNode<TargetData> node = targets.First;
				while (node != null)
				{
					TargetData td = node.Value;
					if (_bl.needFinish)
					{
						break;
					}
					if (td.stack.isDead)
					{
						node = node.Next;
						continue;
					}

					// Read before dispel; only this snapshot shows whether the removed effects
					// changed initiative.
					int initiative = td.stack.unitBase.initiative;

					td.stack.affectedAbilities.dispel(dsplAbil);

					float timeout;
					AbilityUsingHelper.playInteractionAnimation(stack, td.stack, dsplAbil, out timeout, null);
					if (initiative != td.stack.unitBase.initiative)
					{
						if (td.stack.id != _bl.roundSystem.currMover.stack.id)
						{
							if (td.stack.typeInQueue != QueueSteps.QueueType.None)
							{
								_bl.roundSystem.queueSteps.moveToQueueByInitiative(td.stack);
							}
						}
					}
					node = node.Next;
				}
			}

			return true;
		}

		/// <summary>
		/// DoT values must be zero or negative, and a positive single or permanent value skips that
		/// target with an error. A CurrHealEffect carrying both values is attached to every
		/// accepted target. With the Standard timer, one tick is also applied at cast time.
		/// </summary>
		private bool _processDot(AbilityBase abil, UnitStackBase stack, LinkedList<TargetData> targets, bool isFriendSpell)
		{
			int targSize = targets.Count;
			if (targSize > 0)
			{
				DotAbility dotAbil = abil as DotAbility;
				if (dotAbil == null)
				{
					_log.ErrorA("_processDot(): Can't cast ability class = '{0}' to 'RPG.DotAbility'", abil.classAbility);
					return false;
				}

				LinkedListNode<TargetData> node = targets.First;
				while (node != null)
				{
					TargetData td = node.Value;
					if (_bl.needFinish)
					{
						break;
					}
					if (td.stack.isDead)
					{
						node = node.Next;
						continue;
					}

					float singleVal;
					float permanentVal;
					InteractionCalc.getDotValues(stack, td.stack, dotAbil, out singleVal, out permanentVal, td.distanceToCaster, 
						td.distanceToCastTarget, td.coneAttenuate, _bl.synchroRandom);

					if (singleVal > 0)
					{
						_log.ErrorA("Positive single Dot value={0}, attacker={1}, target={2}, abilityId={3}",
							singleVal, stack.id, td.stack.id, dotAbil.id);
						node = node.Next;
						continue;
					}

					if (permanentVal > 0)
					{
						_log.ErrorA("Positive permanent Dot value={0}, attacker={1}, target={2}, abilityId={3}",
							permanentVal, stack.id, td.stack.id, dotAbil.id);
						node = node.Next;
						continue;
					}

					// For Standard-timed DoTs with a positive max single value, the first tick lands
					// immediately on cast; the lasting effect is added in every case.
					if (dotAbil.timerType == TimerType.Standard &&  System.Convert.ToInt32(dotAbil.singleValMax) > 0)
					{
						InteractionCalc.calcDot(td.stack, dotAbil, singleVal, _result);
						// Read after calcDot fills _result but before changeHeal, so it is the
						// count before this tick.
						int sourceHp = td.stack.currCount;
						int difference;
						td.stack.changeHeal(_result.value, stack, dotAbil, out difference);
						// The permanent value is rounded to an int and the duration truncated by
						// the cast before both are sent as change data.
						ChangedParamsData cpd = _bl.arena.changedParamsParser.prepareData(dotAbil, isFriendSpell, stack, 
							td.stack, difference, sourceHp, System.Convert.ToInt32(permanentVal), (int)dotAbil.duration, _result.type, true);

						float timeout;
						AbilityUsingHelper.playInteractionAnimation(stack, td.stack, dotAbil, out timeout, cpd);
					}

					CurrHealEffect effect = new CurrHealEffect(dotAbil, td.stack, stack, singleVal, permanentVal, isFriendSpell);
					td.stack.affectedAbilities.addEffect(effect);
					node = node.Next;
				}
			}

			return true;
		}

		private bool _processHate(AbilityBase abil, UnitStackBase stack, LinkedList<TargetData> targets)
		{
			int targSize = targets.Count;
			if (targSize > 0)
			{
				HateAbility hateAbil = abil as HateAbility;
				if (hateAbil == null)
				{
					_log.ErrorA("Can't cast 'RPG.AbilityBase' to ability class = '{0}'", abil.classAbility);
					return false;
				}

				for (int i = 0; i < targSize; i++)
				{

				}
			}

			return true;
		}

		/// <summary>
		/// Heal values from calcHealth must be zero or positive; a negative result is logged and
		/// that target skipped. Otherwise the amount is applied at once through changeHeal and
		/// animated.
		/// </summary>
		private bool _processHealing(AbilityBase abil, UnitStackBase stack, LinkedList<TargetData> targets, bool isFriendSpell)
		{
			int targSize = targets.Count;
			if (targSize > 0)
			{
				HealAbility holAbil = abil as HealAbility;
				if (holAbil == null)
				{
					_log.ErrorA("_processHealing(): Can't cast ability class = '{0}' to 'RPG.HealAbility'", abil.classAbility);
					return false;
				}

				LinkedListNode<TargetData> node = targets.First;
				while (node != null)
				{
					TargetData td = node.Value;
					if (_bl.needFinish)
					{
						break;
					}
					if (td.stack.isDead)
					{
						node = node.Next;
						continue;
					}

					InteractionCalc.calcHealth(stack, td.stack, holAbil, td.distanceToCaster, td.distanceToCastTarget, 
						td.coneAttenuate, _result, _bl.synchroRandom);

					if (_result.value < 0)
					{
						_log.ErrorA("Negative heal={0}, attacker={1}, target={2}",
							_result.value, stack.id, td.stack.id);
						node = node.Next;
						continue;
					}

					int difference;
					int sourceHp = td.stack.currCount;
					td.stack.changeHeal(_result.value, stack, holAbil, out difference);
					ChangedParamsData cpd = _bl.arena.changedParamsParser.prepareData(holAbil, isFriendSpell, 
						stack, td.stack, difference, sourceHp, _result.type, true);

					float timeout;
					AbilityUsingHelper.playInteractionAnimation(stack, td.stack, holAbil, out timeout, cpd);
					node = node.Next;
				}
			}
			return true;
		}

		/// <summary>
		/// Mirror of _processDot with positive values: negative single or permanent values are
		/// rejected. Every Standard-timed HoT ticks once at cast, with no singleValMax condition,
		/// before the lasting CurrHealEffect is attached.
		/// </summary>
		private bool _processHot(AbilityBase abil, UnitStackBase stack, LinkedList<TargetData> targets, bool isFriendSpell)
		{
			int targSize = targets.Count;
			if (targSize > 0)
			{
				HotAbility hotAbil = abil as HotAbility;
				if (hotAbil == null)
				{
					_log.ErrorA("_processHot(): Can't cast ability class = '{0}' to 'RPG.HotAbility'", abil.classAbility);
					return false;
				}

				LinkedListNode<TargetData> node = targets.First;
				while (node != null)
				{
					TargetData td = node.Value;
					if (_bl.needFinish)
					{
						break;
					}
					if (td.stack.isDead)
					{
						node = node.Next;
						continue;
					}

					float singleVal;
					float permanentVal;
					InteractionCalc.getHotValues(stack, td.stack, hotAbil, out singleVal, out permanentVal,
						td.distanceToCaster, td.distanceToCastTarget, td.coneAttenuate);

					if (singleVal < 0)
					{
						_log.ErrorA("Negative single Hot value={0}, attacker={1}, target={2}, abilityId={3}",
							singleVal, stack.id, td.stack.id, hotAbil.id);
						node = node.Next;
						continue;
					}

					if (permanentVal < 0)
					{
						_log.ErrorA("Negative permanent Hot value={0}, attacker={1}, target={2}, abilityId={3}",
							permanentVal, stack.id, td.stack.id, hotAbil.id);
						node = node.Next;
						continue;
					}

					// Standard-timed HoTs tick once immediately; the lasting effect is added
					// regardless.
					if (hotAbil.timerType == TimerType.Standard)
					{
						InteractionCalc.calcHot(td.stack, hotAbil, singleVal, _result);
						int sourceHp = td.stack.currCount;
						int difference;
						td.stack.changeHeal(_result.value, stack, hotAbil, out difference);
						ChangedParamsData cpd = _bl.arena.changedParamsParser.prepareData(hotAbil, isFriendSpell,
							stack, td.stack, difference, sourceHp, System.Convert.ToInt32(permanentVal), (int)hotAbil.duration, _result.type, true);

						float timeout;
						AbilityUsingHelper.playInteractionAnimation(stack, td.stack, hotAbil, out timeout, cpd);
					}

					CurrHealEffect effect = new CurrHealEffect(hotAbil, td.stack, stack, singleVal, permanentVal, isFriendSpell);
					td.stack.affectedAbilities.addEffect(effect);
					node = node.Next;
				}
			}
			return true;
		}

		/// <summary>
		/// For each post-ability in list order, and then for each living main target, rolls that
		/// post-ability's chance independently. On a hit it re-runs canCast with the target as cast
		/// target and dispatches by class. With two post-abilities and three targets, up to six
		/// rolls and casts occur. Missing instances, movedAttack post-abilities and failed checks
		/// are logged and skipped, and the method returns true in every case. Post-abilities spend
		/// no shots or cooldown and trigger neither their own post-abilities nor counterattacks.
		/// </summary>
		private bool _processPostability(AbilityBase abil, UnitStackBase caster, LinkedList<TargetData> targets, bool isFriendSpell)
		{
			int targSize = targets.Count;
			if (targSize > 0)
			{
				if (abil.postAbilities != null && abil.postAbilities.Count > 0)
				{
					int numPostAbilities = abil.postAbilities.Count;
					for (int i = 0; i < numPostAbilities; i++)
					{
						// The inner break leaves only the target loop, so needFinish is checked
						// again here to end the outer loop too.
						if (_bl.needFinish)
						{
							break;
						}
						AbilityBase.PostAbility postAb = abil.postAbilities[i];
						int chance = postAb.chance;
						AbilityBase postAbility = postAb.instance;
						if (postAbility == null)
						{
							_log.Error("_processPostability(): Can't get postAbility id={0}, primary abilityId={1}", postAb.abilityId, abil.id);
							continue;
						}
						if (postAbility.movedAttack)
						{
							_log.Error("_processPostability(): PostAbility can't be 'movedAttack' abilityId={0}, primary abilityID={1}",
								postAbility.id, abil.id);
							continue;
						}

						foreach (var td in targets)
						{
							if (_bl.needFinish)
							{
								break;
							}
							if (td.stack.isDead)
							{
								continue;
							}
							// The chance is rolled before canCast, so the number of random draws
							// depends only on post-abilities and living targets, not on cast
							// checks.
							if (!_bl.synchroRandom.checkChance(chance))
							{
								continue;
							}

							_postAbilTargets.Clear();
							// Uses the current mover's alreadyMoved flag, the same value the main
							// cast check used.
							if (!postAbility.canCast(caster, td.stack, _bl, _postAbilTargets, _bl.roundSystem.currMover.alreadyMoved))
							{
								_log.Debug("Error condition using postAbilityId={0}, primary abilityID={1}", postAbility.id, abil.id);
								continue;
							}

							if (!_process[(int)postAbility.classAbility].Invoke(postAbility, caster, _postAbilTargets, isFriendSpell))
							{
								_log.Error("Error processing postAbilityId={0}, primary abilityID={1}", postAbility.id, abil.id);
								continue;
							}
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Abilities that drain MaxHealth go to _processHealthVampiric. For any other parameter,
		/// every living target other than the caster gets a VampireEffect linked to the caster with
		/// singleVal and a zero permanent part. The caster gets one effect of its own, created on
		/// the first valid target and shared by all of them.
		/// </summary>
		private bool _processVampiric(AbilityBase abil, UnitStackBase stack, LinkedList<TargetData> targets, bool isFriendSpell)
		{
			int targSize = targets.Count;
			if (targSize > 0)
			{
				VampiricAbility vmpAbil = abil as VampiricAbility;
				if (vmpAbil == null)
				{
					_log.ErrorA("Can't cast ability class = '{0}' to 'RPG.VampiricAbility'", abil.classAbility);
					return false;
				}

				if (vmpAbil.vampiredParam == RpgParams.MaxHealth)
				{
					return _processHealthVampiric(vmpAbil, stack, targets, isFriendSpell);
				}

				VampireEffect vmpEffCaster = null;
				LinkedListNode<TargetData> node = targets.First;
				while (node != null)
				{
					TargetData td = node.Value;
					if (_bl.needFinish)
					{
						break;
					}
					if (td.stack.isDead)
					{
						node = node.Next;
						continue;
					}
					// The caster may appear in its own target list; it is skipped so it never
					// drains itself.
					if (td.stack.id == stack.id)
					{
						node = node.Next;
						continue;
					}

					// Created lazily, so a cast whose targets are all dead or the caster itself
					// leaves the caster with no effect.
					if (vmpEffCaster == null)
					{
						vmpEffCaster = new VampireEffect(vmpAbil, stack, 0, vmpAbil.singleVal, isFriendSpell);
						stack.affectedAbilities.addEffect(vmpEffCaster);
					}

					VampireEffect vmpEffTarget = new VampireEffect(vmpAbil, td.stack, stack, 0, vmpAbil.singleVal, isFriendSpell);
					td.stack.affectedAbilities.addEffect(vmpEffTarget);
					node = node.Next;
				}
			}
			return true;
		}

		/// <summary>
		/// Drain amounts scale with the caster's count, taken once before the loop. With currCount
		/// 10, singleVal 3 and permanentVal 2, each target is drained by 30 and carries a permanent
		/// value of 20, even after earlier drains raise the caster's count.
		/// </summary>
		private bool _processHealthVampiric(VampiricAbility abil, UnitStackBase caster, LinkedList<TargetData> targets, bool isFriendSpell)
		{
			VampireEffect vmpEffCaster = null;
			int permVallCaster = caster.currCount * abil.permanentVal;
			int singleVallCaster = caster.currCount * abil.singleVal;

			LinkedListNode<TargetData> node = targets.First;
			while (node != null)
			{
				TargetData td = node.Value;
				if (_bl.needFinish)
				{
					break;
				}
				if (td.stack.isDead)
				{
					node = node.Next;
					continue;
				}
				if (td.stack.id == caster.id)
				{
					node = node.Next;
					continue;
				}

				// Standard-timed drains move HP now and attach only the permanent part; other timers
				// attach both parts to be applied over time.
				if (abil.timerType == TimerType.Standard)
				{
					int sourceHp = td.stack.currCount;
					int difference;

					td.stack.changeHeal(-singleVallCaster, caster, abil, out difference);
					ChangedParamsData cpdTarget = _bl.arena.changedParamsParser.prepareData(abil, isFriendSpell, caster, 
						td.stack, difference, sourceHp, InteractionCalc.ActionResult.DoneNormal, true);

					float timeout;
					AbilityUsingHelper.playInteractionAnimation(caster, td.stack, abil, out timeout, cpdTarget);

					// Re-read from the caster because sourceHp held the target's count for the
					// target's change data.
					sourceHp = caster.currCount;
					// Math.Abs turns the target's reported difference into a gain; the same
					// variable then receives the caster's own difference.
					caster.changeHeal(Math.Abs(difference), caster, abil, out difference);
					ChangedParamsData cpdCaster = _bl.arena.changedParamsParser.prepareData(abil, isFriendSpell, caster, 
						caster, difference, sourceHp, InteractionCalc.ActionResult.DoneNormal, true);

					AbilityUsingHelper.playInteractionAnimation(caster, caster, abil, out timeout, cpdCaster);

					// A target killed by the immediate drain gets no lasting effect, and the
					// caster's shared effect is not created on its account.
					if (td.stack.isDead)
					{
						node = node.Next;
						continue;
					}
					if (vmpEffCaster == null)
					{
							vmpEffCaster = new VampireEffect(abil, caster, permVallCaster, 0, isFriendSpell);
							caster.affectedAbilities.addEffect(vmpEffCaster);
					}

					VampireEffect vmpEffTarget = new VampireEffect(abil, td.stack, caster, permVallCaster, 0, isFriendSpell);
					td.stack.affectedAbilities.addEffect(vmpEffTarget);
					node = node.Next;
					continue;
				}

				// Non-Standard timers move nothing now: the caster and each target get effects
				// carrying both the permanent and the single part, to be applied over time.
				if (vmpEffCaster == null)
				{
					vmpEffCaster = new VampireEffect(abil, caster, permVallCaster, singleVallCaster, isFriendSpell);
					caster.affectedAbilities.addEffect(vmpEffCaster);
				}

				VampireEffect vampEffTarget = new VampireEffect(abil, td.stack, caster, permVallCaster, singleVallCaster, isFriendSpell);
				td.stack.affectedAbilities.addEffect(vampEffTarget);
				node = node.Next;
			}
			return true;
		}
	}
}
