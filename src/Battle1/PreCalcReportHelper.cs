/*
 * Builds tooltip data that previews an ability's effect before it is cast.
 * PreCalcHelper.createPreCalcInfo dispatches on the ability's class and its area type. It calls
 * InteractionCalc for each target's damage range and the target stack for the resulting losses,
 * then formats both into strings. It stores them in one of the PreCalcBase subclasses, whose
 * tooltipType tells the reader which subclass to cast to. createSpecialInfo builds a LockedPreCalc
 * that carries only a name.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using Battle;
using Battle1;
using BattleLogic1;
using Units;

namespace Battle1
{
	/// <summary>
	/// Common base whose tooltipType is fixed by each subclass constructor, so a consumer can
	/// switch on it and downcast safely.
	/// </summary>
	public class PreCalcBase
	{
		public PreCalcBase(TooltipType tooltipType)
		{
			this.tooltipType = tooltipType;
		}

		public enum TooltipType
		{
			DamagePoint,
			DamageAOE,

			HealPoint,
			HealAOE,

			RessurectPoint,
			RessurectAOE,

			Locked,
		}

		public TooltipType tooltipType { get; private set; }
	}


	/// <summary>
	/// Single-target damage preview, also reused for damage-over-time. damageValues and
	/// lossesValues are preformatted strings; lossesValues is null when no units would be lost.
	/// </summary>
	public class DamagePointPreCalc : PreCalcBase
	{
		public DamagePointPreCalc() : base(TooltipType.DamagePoint)
		{
		}

		public bool isEfficiency = false;

		// ability damage
		public string damageValues;
		
		// creature damage
		public string lossesValues;
		
		/// <summary>
		/// Derived from lockDmgVal, so it is true only when a nonzero value has been stored;
		/// isLockRange is set independently.
		/// </summary>
		public bool isLockDamage { get { return lockDmgVal != 0; } }
		public bool isLockRange = false;
		public uint lockDmgVal = 0;

		/// <summary>
		/// These stay at UnitClass.MAX_VAL until the point builders copy the real classes in.
		/// </summary>
		public UnitClass casterClass = UnitClass.MAX_VAL;
		public UnitClass targetClass = UnitClass.MAX_VAL;
	}

	/// <summary>
	/// Area preview holding one AoeDmgData entry per target, in the order of the target list.
	/// </summary>
	public class DamageAOEPreCalc : PreCalcBase
	{
		public class AoeDmgData
		{
			public string creatureName;
			public bool isEfficiency;
			public string dmgVal;
			public string lossesVal;
			/// <summary>
			/// True when the target's realSide differs from the caster's.
			/// </summary>
			public bool isEenemy;

			public AoeDmgData(string creatureName, bool isEfficiency, string dmgVal, string lossesVal, bool isEenemy)
			{
				this.creatureName = creatureName;
				this.dmgVal = dmgVal;
				this.isEfficiency = isEfficiency;
				this.lossesVal = lossesVal;
				this.isEenemy = isEenemy;
			}
		}

		/// <summary>
		/// countTargets only presizes the list; entries are still added one by one by the AOE
		/// builders.
		/// </summary>
		public DamageAOEPreCalc(int countTargets) : base(TooltipType.DamageAOE)
		{
			list = new List<AoeDmgData>(countTargets);
		}

		public List<AoeDmgData> list;
	}

	public class HealPointPreCalc : PreCalcBase
	{
		public HealPointPreCalc() : base(TooltipType.HealPoint)
		{
		}
	}

	public class HealAOEPreCalc : PreCalcBase
	{
		public HealAOEPreCalc() : base(TooltipType.HealAOE)
		{
		}
	}

	public class RessurectPointPreCalc : PreCalcBase
	{
		public RessurectPointPreCalc() : base(TooltipType.RessurectPoint)
		{
		}
	}

	public class RessurectAOEPreCalc : PreCalcBase
	{
		public RessurectAOEPreCalc() : base(TooltipType.RessurectAOE)
		{
		}
	}

	/// <summary>
	/// Preview for a locked target, carrying only the target stack's unit name.
	/// </summary>
	public class LockedPreCalc : PreCalcBase
	{
		public LockedPreCalc(string name) : base(TooltipType.Locked)
		{
			this.name = name;
		}

		public string name;
	}

	public static class PreCalcHelper
	{
		public static readonly Logger _log = Logger.get(typeof(PreCalcHelper));

		/// <summary>
		/// Returns false with info null when any argument is null or the target list is empty. For
		/// Point-area abilities only the first target is used; other area types pass the whole
		/// list. The casts rely on classAbility matching the ability's concrete type, otherwise
		/// they throw InvalidCastException.
		/// </summary>
		internal static bool createPreCalcInfo(RPG.AbilityBase ability, UnitStackBase caster,
			LinkedList<TargetData> listTargets, BattleLogic bl, out PreCalcBase info)
		{
			info = null;

			if (ability == null || caster == null || listTargets == null
			    || listTargets.Count == 0 || bl == null)
			{
				return false;
			}

			// Any other ability class falls to default and yields false.
			switch (ability.classAbility)
			{
				case RPG.ClassAbility.Damage:
				{
					if (ability.areaType == RPG.DistribTargetType.Point)
					{
						return _createDamagePoint((RPG.DamageAbility) ability, caster, listTargets.First.Value, bl, out info);
					}
					else
					{
						return _createDamageAOE((RPG.DamageAbility) ability, caster, listTargets, bl, out info);
					}
				}
				case RPG.ClassAbility.Dot:
				{
					if (ability.areaType == RPG.DistribTargetType.Point)
					{
						return _createDotPoint((RPG.DotAbility) ability, caster, listTargets.First.Value, bl, out info);
					}
					else
					{
						return _createDotAOE((RPG.DotAbility) ability, caster, listTargets, bl, out info);
					}
				}
				case RPG.ClassAbility.Healing:
				{
					if (ability.areaType == RPG.DistribTargetType.Point)
					{
						return _createHealingPoint((RPG.HealAbility) ability, caster,listTargets.First.Value, bl, out info);
					}
					else
					{
						return _createHealingAOE((RPG.HealAbility) ability, caster, listTargets, bl, out info);
					}
				}
				case RPG.ClassAbility.Hot:
				{
					if (ability.areaType == RPG.DistribTargetType.Point)
					{
						return _createHotPoint((RPG.HotAbility) ability, caster, listTargets.First.Value, bl, out info);
					}
					else
					{
						return _createHotAOE((RPG.HotAbility) ability, caster, listTargets, bl, out info);
					}
				}

				default:

					return false;
			}

		}

		/// <summary>
		/// Returns null for a null target rather than a LockedPreCalc.
		/// </summary>
		public static PreCalcBase createSpecialInfo(UnitStackBase target)
		{
			PreCalcBase info = null;

			if (target != null)
			{
				info = new LockedPreCalc(target.unitBase.name);
			}

			return info;
		}

		/// <summary>
		/// Damage is expected as zero or negative numbers; a positive min or max is logged and
		/// aborts with info null. The same min and max are then turned into a range of units lost.
		/// The bonus-attack flag is computed only for non-spell abilities and otherwise stays
		/// false.
		/// </summary>
		private static bool _createDamagePoint(RPG.DamageAbility damageAbility, UnitStackBase caster,
		                               TargetData targetData,
		                               BattleLogic bl, out PreCalcBase info)
		{
			info = null;

			// 1. culculate damages
			int minDmg, maxDmg;

			InteractionCalc.preCalcDamage(caster, targetData.stack, damageAbility,
				targetData.distanceToCaster, targetData.distanceToCastTarget, targetData.coneAttenuate,
				out minDmg, out maxDmg);

			if (minDmg > 0 || maxDmg > 0)
			{
				_log.ErrorA("PreCalcHelper._createDamagePoint(): positive damage value, minDmg={0} maxDmg={1}",
					minDmg, maxDmg);
				return false;
			}
			
			// 2. determine loss calculated by damage
			int minCnt, maxCnt;
			
			// Losses are derived from the raw, still-negative damage values, before
			// _formatDamageAndLosses takes absolute values.
			targetData.stack.preCalcLosses(minDmg, maxDmg, out minCnt, out maxCnt);

			// 3. create precalcInfo
			DamagePointPreCalc dpc = new DamagePointPreCalc();

			if (!damageAbility.isSpell)
			{
				dpc.isEfficiency = ArenaHelper.isBonusAttack(caster.unitBase.unitClass, targetData.stack.unitBase.unitClass);
			}

			dpc.casterClass = caster.unitBase.unitClass;
			dpc.targetClass = targetData.stack.unitBase.unitClass;

			// When the caster's ability changer reports this ability id as changed, both lock
			// flags are set.
			if (caster.unitBase.abilityChanger.isChanged(damageAbility.id))
			{
				dpc.isLockRange = true;
				// Convert.ToUInt32 rounds the float to the nearest integer, 30, which makes
				// isLockDamage true.
				dpc.lockDmgVal = Convert.ToUInt32(30.000002f);
			}
			_formatDamageAndLosses(minDmg, maxDmg, minCnt, maxCnt, out dpc.damageValues, out dpc.lossesValues);
			
			info = dpc;
			return true;
		}

		/// <summary>
		/// Drops the sign from the damage values and collapses equal bounds into one number. For
		/// example, minDmg -12 and maxDmg -18 give "12-18", while -15 and -15 give "15". Losses 3
		/// and 5 give "3-5", 2 and 2 give "2", and 0 and 0 give null.
		/// </summary>
		private static void _formatDamageAndLosses(int minDmg, int maxDmg, int minCnt, int maxCnt,
		                                            out string damage, out string losses)
		{
			minDmg = Math.Abs(minDmg);
			maxDmg = Math.Abs(maxDmg);
			if (minDmg == maxDmg)
			{
				damage = minDmg.ToString();
			}
			else
			{
				damage = String.Format("{0}-{1}", minDmg, maxDmg);
			}
			
			// A zero-to-zero loss range yields null so the caller can tell that no units are lost.
			// A range starting at zero, such as 0 and 2, still formats as "0-2".
			if (minCnt == maxCnt)
			{
				if (minCnt == 0)
				{
					losses = null;
				}
				else
				{
					losses = minCnt.ToString();
				}
			}
			else
			{
				losses = String.Format("{0}-{1}", minCnt, maxCnt);
			}
		}

		/// <summary>
		/// Runs the same three steps as the point case for every target. A single positive damage
		/// value on any target fails the whole preview, and info stays null because it is assigned
		/// only after the loop.
		/// </summary>
		private static bool _createDamageAOE(RPG.DamageAbility damageAbility, UnitStackBase caster, LinkedList<TargetData> listTargets,
		                              BattleLogic bl, out PreCalcBase info)
		{
			info = null;

			if (listTargets == null || listTargets.Count == 0)
			{
				_log.ErrorA("PreCalcHelper._createDamageAOE(): invalid incomong data.");
				return false;
			}

			DamageAOEPreCalc dapc = null;
			for (LinkedListNode<TargetData> node = listTargets.First; node != null; node = node.Next)
			{
				TargetData td = node.Value;
				
				// 1. culculate damages
				int minDmg, maxDmg;
				
				InteractionCalc.preCalcDamage(caster, td.stack, damageAbility,
					td.distanceToCaster, td.distanceToCastTarget, td.coneAttenuate,
					out minDmg, out maxDmg);
				
				if (minDmg > 0 || maxDmg > 0)
				{
					_log.ErrorA("PreCalcHelper._createDamageAOE(): positive damage value, minDmg={0} maxDmg={1}",
					            minDmg, maxDmg);
					return false;
				}
				
				// 2. determine loss calculated by damage
				int minCnt, maxCnt;
				
				td.stack.preCalcLosses(minDmg, maxDmg, out minCnt, out maxCnt);

				// 3. create precalcInfo
				string dmg, loss;
				_formatDamageAndLosses(minDmg, maxDmg, minCnt, maxCnt, out dmg, out loss);

				// Created on the first target, so it exists whenever the loop finishes. The list
				// check above guarantees at least one pass.
				if (dapc == null)
				{
					dapc = new DamageAOEPreCalc(listTargets.Count);
				}

				bool isEfficiency = false;
				if (!damageAbility.isSpell)
				{
					isEfficiency = ArenaHelper.isBonusAttack(caster.unitBase.unitClass, td.stack.unitBase.unitClass);
				}

				// The last argument marks the target as an enemy when its realSide differs from
				// the caster's.
				DamageAOEPreCalc.AoeDmgData data = new DamageAOEPreCalc.AoeDmgData(
					td.stack.unitBase.name,
					isEfficiency,
					dmg,
					loss,
					caster.realSide != td.stack.realSide);

				dapc.list.Add(data);
			}

			info = dapc;

			// After a completed loop dapc and its list are non-null, so this evaluates to true.
			return info != null && (dapc.list != null);
		}

		/// <summary>
		/// Mirrors _createDamagePoint but takes its range from InteractionCalc.preCalcDot and fills
		/// the same DamagePointPreCalc type.
		/// </summary>
		private static bool _createDotPoint(RPG.DotAbility dotAbility, UnitStackBase caster,
		                              TargetData targetData,
		                              BattleLogic bl, out PreCalcBase info)
		{
			info = null;

			// 1. culculate damages
			int minDmg, maxDmg;

			InteractionCalc.preCalcDot(caster, targetData.stack, dotAbility,
				targetData.distanceToCaster, targetData.distanceToCastTarget, targetData.coneAttenuate,
				out minDmg, out maxDmg);

			if (minDmg > 0 || maxDmg > 0)
			{
				_log.ErrorA("PreCalcHelper._createDotPoint(): positive dot value, minDmg={0} maxDmg={1}",
				            minDmg, maxDmg);
				return false;
			}
			
			// 2. determine loss calculated by damage
			int minCnt, maxCnt;
			
			targetData.stack.preCalcLosses(minDmg, maxDmg, out minCnt, out maxCnt);

			// 3. create precalcInfo
			DamagePointPreCalc dpc = new DamagePointPreCalc();

			if (!dotAbility.isSpell)
			{
				dpc.isEfficiency = ArenaHelper.isBonusAttack(caster.unitBase.unitClass, targetData.stack.unitBase.unitClass);
			}

			dpc.casterClass = caster.unitBase.unitClass;
			dpc.targetClass = targetData.stack.unitBase.unitClass;

			// Only isLockRange is set here; lockDmgVal stays 0, so isLockDamage remains false for
			// damage-over-time.
			if (caster.unitBase.abilityChanger.isChanged(dotAbility.id))
			{
				dpc.isLockRange = true;
			}
			_formatDamageAndLosses(minDmg, maxDmg, minCnt, maxCnt, out dpc.damageValues, out dpc.lossesValues);
			
			info = dpc;
			return true;
		}

		/// <summary>
		/// Same per-target flow as _createDamageAOE, using preCalcDot for the ranges. Any positive
		/// value aborts the whole preview.
		/// </summary>
		private static bool _createDotAOE(RPG.DotAbility dotAbility, UnitStackBase caster, LinkedList<TargetData> listTargets,
		                              BattleLogic bl, out PreCalcBase info)
		{
			info = null;
			
			if (listTargets == null || listTargets.Count == 0)
			{
				_log.ErrorA("PreCalcHelper._createDotAOE(): invalid incomong data.");
				return false;
			}
			
			DamageAOEPreCalc dapc = null;
			for (LinkedListNode<TargetData> node = listTargets.First; node != null; node = node.Next)
			{
				TargetData td = node.Value;
				
				// 1. culculate damages
				int minDmg, maxDmg;
				
				InteractionCalc.preCalcDot(caster, td.stack, dotAbility,
				                           td.distanceToCaster, td.distanceToCastTarget, td.coneAttenuate,
				                           out minDmg, out maxDmg);
				
				if (minDmg > 0 || maxDmg > 0)
				{
					_log.ErrorA("PreCalcHelper._createDotAOE(): positive damage value, minDmg={0} maxDmg={1}",
					            minDmg, maxDmg);
					return false;
				}
				
				// 2. determine loss calculated by damage
				int minCnt, maxCnt;
				
				td.stack.preCalcLosses(minDmg, maxDmg, out minCnt, out maxCnt);

				// 3. create precalcInfo
				string dmg, loss;
				_formatDamageAndLosses(minDmg, maxDmg, minCnt, maxCnt, out dmg, out loss);
				
				if (dapc == null)
				{
					dapc = new DamageAOEPreCalc(listTargets.Count);
				}

				bool isEfficiency = false;
				if (!dotAbility.isSpell)
				{
					isEfficiency = ArenaHelper.isBonusAttack(caster.unitBase.unitClass, td.stack.unitBase.unitClass);
				}

				DamageAOEPreCalc.AoeDmgData data = new DamageAOEPreCalc.AoeDmgData(
					td.stack.unitBase.name,
					isEfficiency,
					dmg,
					loss,
					caster.realSide != td.stack.realSide);
				
				dapc.list.Add(data);
			}
			
			info = dapc;
			
			return info != null && (dapc.list != null);
		}

		private static bool _createHealingPoint(RPG.HealAbility healAbility, UnitStackBase caster,
		                          TargetData targetData,
		                          BattleLogic bl, out PreCalcBase info)
		{
			info = null;

			return false;
		}

		private static bool _createHealingAOE(RPG.HealAbility healAbility, UnitStackBase caster, LinkedList<TargetData> listTargets,
		                          BattleLogic bl, out PreCalcBase info)
		{
			info = null;
		
			return false;
		}

		private static bool _createHotPoint(RPG.HotAbility hotAbility, UnitStackBase caster,
		                          TargetData targetData,
		                          BattleLogic bl, out PreCalcBase info)
		{
			info = null;
			
			return false;
		}

		private static bool _createHotAOE(RPG.HotAbility hotAbility, UnitStackBase caster, LinkedList<TargetData> listTargets,
		                          BattleLogic bl, out PreCalcBase info)
		{
			info = null;
			
			return false;
		}
	}
}
