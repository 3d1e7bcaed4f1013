/*
 * Loads an energy item's rules from a storage folder: its energy bounds, battle triggers, limit
 * effects and evolve settings. EnergyItemDesc.load builds the Trigger list first and then both
 * limit-effect lists. The evolve settings come next, and test() rejects the item unless it has a
 * trigger and a limit effect. After a battle, Process sums the energy change from every BattleEnd
 * trigger. CanEvolve compares an item instance's energy with the bounds to pick an evolve
 * direction. CanAutoEvolve and GetEvolveCost then read the Min or Max settings for that direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataStructs;
using SharedTypes;
using Common.Logger;



namespace Loot
{
	public class EnergyItemDesc
	{
		/// <summary>
		/// One logger shared by every nested type in this file, so messages from Trigger,
		/// conditions and effects all appear under EnergyItemDesc.
		/// </summary>
		private static readonly Logger _log = Logger.@get(typeof(EnergyItemDesc));

		public readonly uint minEnergy;

		/// <summary>
		/// The ECC_ and other private string constants are the child names read from the storage
		/// folder; renaming one changes which stored entry is read.
		/// </summary>
		private const string ECC_UID = "uid";
		public uint uid{ get; set;}
		private const string ECC_MAX_ENERGY = "maxEnergy";
		public uint maxEnergy;
		private const string ECC_START_ENERGY = "startEnergy";
		public uint startEnergy;
		private const string ECC_TRIGGERS = "triggers";
		/// <summary>
		/// Filled by loadTriggers; load fails when it ends up empty, so a loaded item always has at
		/// least one trigger.
		/// </summary>
		public List<Trigger> triggers;
		private const string ECC_MAX_LIMIT_EFFECTS = "max_limit_effects";
		/// <summary>
		/// Max and min effect lists are each optional, but test() requires at least one entry
		/// across the two. CanEvolve also requires a non-empty list on a side before it reports
		/// that direction.
		/// </summary>
		public List<EnergyLimitEffect> energyMaxLimitEffects;
		private const string ECC_MIN_LIMIT_EFFECTS = "min_limit_effects";
		public List<EnergyLimitEffect> energyMinLimitEffects;
		private const string EVOLVE_SETTINGS_CONTAINER = "evolve_settings_container";
		public EvolveSettingsContainer evolveSettings;

		/// <summary>
		/// Reads the scalars first, then the triggers, so a trigger failure returns false before
		/// the limit effects and evolve settings are read. The three dictionaries map stored names
		/// to enum values and are passed down to every trigger, condition and calculation.
		/// </summary>
		public bool load(Storage.CStorageFolder folder, 
			Dictionary<string, ItemDecl.TriggerEventType> dictTriggerTypes,
			Dictionary<string, ItemDecl.EnergyChangeConditionType> dictConditions,
			Dictionary<string, ItemDecl.Operand> dictOperands )
		{
			uid = folder.GetItemAsUInt(ECC_UID);
			maxEnergy = folder.GetItemAsUInt(ECC_MAX_ENERGY);
			startEnergy = folder.GetItemAsUInt(ECC_START_ENERGY);
			// loadTriggers always assigns triggers, even on failure, so the field is a list,
			// possibly partial, after a false return.
			if(!loadTriggers(folder.GetFolder(ECC_TRIGGERS), dictTriggerTypes, dictConditions, dictOperands, out triggers))
				return false;
			energyMaxLimitEffects = Storage.InfoListLoader<EnergyLimitEffect>.Load(folder.GetFolder(ECC_MAX_LIMIT_EFFECTS));
			energyMinLimitEffects = Storage.InfoListLoader<EnergyLimitEffect>.Load(folder.GetFolder(ECC_MIN_LIMIT_EFFECTS));
			evolveSettings = EvolveSettingsContainer.Load(folder.GetFolder(EVOLVE_SETTINGS_CONTAINER));
			// The result of load is this validation, so limit effects and triggers are checked
			// together after everything is read.
			return test();
		}

		/// <summary>
		/// Only child folders count as triggers; other child items are skipped. A missing folder,
		/// any trigger whose load fails, or zero triggers makes the whole item fail.
		/// </summary>
		private bool loadTriggers(Storage.CStorageFolder folder, 
			Dictionary<string, ItemDecl.TriggerEventType> triggerEvents,
			Dictionary<string, ItemDecl.EnergyChangeConditionType> triggerConditions,
			Dictionary<string, ItemDecl.Operand> dictOperands,
			out List<Trigger> triggers )
		{
			triggers = new List<Trigger>();
			if (folder == null)
				return false;
			foreach (object o in folder.Items)
			{
				Storage.CStorageFolder f = o as Storage.CStorageFolder;
				if (f == null)
					continue;
				Trigger t = new Trigger();
				// One bad trigger aborts the rest of the list, and the triggers added so far stay
				// in the out list.
				if (!t.load(f, triggerEvents, triggerConditions, dictOperands))
					return false;
				triggers.Add(t);
			}
			if (triggers.Count < 1)
			{
				_log.ErrorA("No triggers found for energy item");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Requires at least one trigger and at least one limit effect in total. For example, 0 max
		/// effects and 2 min effects passes, while two empty or null lists fail.
		/// </summary>
		private bool test()
		{
			if (triggers == null || triggers.Count < 1)
			{
				_log.ErrorA("Energy item must have at least 1 energyChangeTrigger");
				return false;
			}
			int limitsCount = 0;
			if (energyMaxLimitEffects != null)
				limitsCount += energyMaxLimitEffects.Count;
			if (energyMinLimitEffects != null)
				limitsCount += energyMinLimitEffects.Count;
			if (limitsCount < 1)
			{
				_log.ErrorA("Energy item must have at least 1 energyLimitEffect");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Requires triggers to be set by load; the Where call is made on the field directly.
		/// </summary>
		internal List<Trigger> GetTriggersOfType(ItemDecl.TriggerEventType triggerEventType)
		{
			return triggers.Where(t => t.trigger == triggerEventType).ToList();
		}

		/// <summary>
		/// Only BattleEnd triggers take part. Each returns 0 when one of its conditions fails, so
		/// the total is the sum over triggers whose conditions all hold. Example: two matching
		/// triggers yielding 5 and -2 give 3.
		/// </summary>
		internal long Process(SharedTypes.BattleResult battleResult, uint playersNode)
		{
			return triggers.Where(trigger => trigger.trigger == ItemDecl.TriggerEventType.BattleEnd)
						   .Sum(trigger => trigger.Process(battleResult, playersNode));
		}

		/// <summary>
		/// Returns Unavailable when any argument or the instance is null. Down is tested before Up,
		/// so if energy meets both bounds and both effect lists are non-empty, Down wins. A side
		/// with no effects is never reported, even when its bound is reached.
		/// </summary>
		internal static ItemDecl.EvolveDirection CanEvolve(SharedTypes.InventoryItemDescription evolvingItem, EnergyItemDesc energyItemDesc)
		{
			ItemDecl.EvolveDirection evolveDirection = ItemDecl.EvolveDirection.Unavailable;
			if (evolvingItem != null && evolvingItem.inst != null && energyItemDesc != null)
			{
				if (evolvingItem.inst.energy <= energyItemDesc.minEnergy && energyItemDesc.energyMinLimitEffects != null && energyItemDesc.energyMinLimitEffects.Count > 0)
					evolveDirection = ItemDecl.EvolveDirection.Down;
				else if (evolvingItem.inst.energy >= energyItemDesc.maxEnergy && energyItemDesc.energyMaxLimitEffects != null && energyItemDesc.energyMaxLimitEffects.Count > 0)
					evolveDirection = ItemDecl.EvolveDirection.Up;
			}
			return evolveDirection;
		}

		/// <summary>
		/// Narrows CanEvolve to directions whose matching settings have auto-evolve on. Down reads
		/// evolveSettings.Min and Up reads evolveSettings.Max; a null side or a false IsAutoEvolve
		/// gives Unavailable.
		/// </summary>
		internal static ItemDecl.EvolveDirection CanAutoEvolve(SharedTypes.InventoryItemDescription evolvingItem, EnergyItemDesc energyItemDesc)
		{
			ItemDecl.EvolveDirection evolveDirection = CanEvolve(evolvingItem, energyItemDesc);
			if (evolveDirection == ItemDecl.EvolveDirection.Unavailable || energyItemDesc == null || energyItemDesc.evolveSettings == null)
				return ItemDecl.EvolveDirection.Unavailable;
			EvolveSettingsContainer.EvolveSettings evolveSettings = null;
			switch (evolveDirection)
			{
				case ItemDecl.EvolveDirection.Down:
					evolveSettings = energyItemDesc.evolveSettings.Min;
					break;
				case ItemDecl.EvolveDirection.Up:
					evolveSettings = energyItemDesc.evolveSettings.Max;
					break;
				default:
					evolveSettings = null;
					break;
			}
			return (evolveSettings != null && evolveSettings.IsAutoEvolve) ? evolveDirection : ItemDecl.EvolveDirection.Unavailable;
		}

		/// <summary>
		/// A list containing any Destroy or GiveItems effect counts as destroying the item; null or
		/// empty lists give false.
		/// </summary>
		internal static bool ShoudBeDestroyed(List<EnergyLimitEffect> list)
		{
			if (list == null)
				return false;
			return list.Any(e => e.type == ItemDecl.EnergyLimitEffectParam.Destroy || e.type == ItemDecl.EnergyLimitEffectParam.GiveItems);
		}

		/// <summary>
		/// Down maps to Min.Cost and Up to Max.Cost. The result is null when the settings
		/// container, that side, or its cost folder was missing at load.
		/// </summary>
		internal EvolveSettingsContainer.EvolveSettings.EvolveCost GetEvolveCost(ItemDecl.EvolveDirection direction)
		{
			if (evolveSettings == null || direction == ItemDecl.EvolveDirection.Unavailable)
				return null;
			switch (direction)
			{
				case ItemDecl.EvolveDirection.Down:
					return evolveSettings.Min == null ? null : evolveSettings.Min.Cost;
				case ItemDecl.EvolveDirection.Up:
					return evolveSettings.Max == null ? null : evolveSettings.Max.Cost;
				default:
					return null;
			}
		}

		/// <summary>
		/// One rule that fires on a trigger event. Every condition must pass, and the calculations
		/// then fold into one signed energy change.
		/// </summary>
		public class Trigger
		{
			private const string ECC_TRIGGER = "trigger_event";
			public ItemDecl.TriggerEventType trigger;
			private const string ECC_CONDITIONS = "conditions";
			public List<EnergyChangeCondition> conditions;
			private const string ECC_CALCULATIONS = "calculations";
			public List<EnergyChangeCalculation> energyChanges;

			/// <summary>
			/// Steps run in order and stop at the first failure: resolve the event name through the
			/// dictionary, then load conditions, then calculations. Both child folders must exist
			/// and yield at least one entry.
			/// </summary>
			internal bool load(Storage.CStorageFolder folder, 
				Dictionary<string, ItemDecl.TriggerEventType> dictTriggerEvents,
				Dictionary<string, ItemDecl.EnergyChangeConditionType> dictConditions,
				Dictionary<string, ItemDecl.Operand> dictOperands)
			{

				if (folder == null)
					return false;
				if (!ItemDesc.ItemContent.Resolve(folder, ECC_TRIGGER, dictTriggerEvents, out trigger))
					return false;
				
				if (!_loadConditions(this, folder, dictConditions))
					return false;
				if (!_loadCalculations(this, folder, dictConditions, dictOperands))
					return false;
				return true;
			}

			/// <summary>
			/// Non-folder children are skipped. Each condition's own load result is not checked
			/// here, so only an empty result list fails this step.
			/// </summary>
			private bool _loadConditions(Trigger trigger, 
				Storage.CStorageFolder folder, 
				Dictionary<string, ItemDecl.EnergyChangeConditionType> dictConditions)
			{
				// The cast on GetItem requires the conditions entry, if present, to be a folder; a
				// missing entry gives null and the load fails.
				folder = (Storage.CStorageFolder)folder.GetItem(ECC_CONDITIONS);
				if (folder == null)
					return false;
				trigger.conditions = new List<EnergyChangeCondition>();
				foreach (object o in folder.Items)
				{
					Storage.CStorageFolder f = o as Storage.CStorageFolder;
					if (f == null)
						continue;
					EnergyChangeCondition condition = new EnergyChangeCondition();
					condition.load(f, dictConditions);
					trigger.conditions.Add(condition);
				}
				if (trigger.conditions.Count == 0)
				{
					_log.Error("ItemDesc.EnergyItemDesc.EnergyChangeCase._loadConditions(): trigger doesn't have any conditions. Trigger {0} ", trigger.ToString());
					return false;
				}
				return true;
			}

			/// <summary>
			/// Calculations are themselves conditions (EnergyChangeCalculation derives from
			/// EnergyChangeCondition), so they also get the condition-type dictionary alongside the
			/// operand dictionary.
			/// </summary>
			private bool _loadCalculations(Trigger trigger, 
				Storage.CStorageFolder folder, 
				Dictionary<string, ItemDecl.EnergyChangeConditionType> dictConditions, 
				Dictionary<string, ItemDecl.Operand> dictOperands)
			{
				folder = (Storage.CStorageFolder)folder.GetItem(ECC_CALCULATIONS);
				if (folder == null)
					return false;
				trigger.energyChanges = new List<EnergyChangeCalculation>();
				foreach (object o in folder.Items)
				{
					Storage.CStorageFolder f = o as Storage.CStorageFolder;
					if (f == null)
						continue;
					EnergyChangeCalculation calculation = new EnergyChangeCalculation();
					calculation.load(f, dictConditions, dictOperands);
					trigger.energyChanges.Add(calculation);
				}
				if (trigger.energyChanges.Count == 0)
				{
					_log.Error("ItemDesc.EnergyItemDesc..._loadCalculations(): Trigger has no calculations. Trigger {0} ", trigger.ToString());
					return false;
				}
				return true;
			}

			/// <summary>
			/// Any failing condition returns 0 at once, because sum has not changed yet.
			/// Calculations then apply in list order to a running total that starts at 0.
			/// </summary>
			internal long Process(SharedTypes.BattleResult battleResult, uint playersNode)
			{
				long sum = 0;
				foreach (EnergyChangeCondition condition in conditions)
				{
					if (!condition.Check(battleResult, playersNode))
						return sum;
				}
				// Example: Add 5, Multiply 3, Divide 2 gives 0+5=5, 5*3=15, 15/2=7, since long
				// division truncates. A Multiply or Divide placed first works on 0 and leaves 0.
				foreach (EnergyChangeCalculation calculation in energyChanges)
				{
					long value = calculation.Calculate(battleResult);
					switch (calculation.operand)
					{
						case ItemDecl.Operand.Add:
							sum += value;
							break;
						case ItemDecl.Operand.Multiply:
							sum *= value;
							break;
						case ItemDecl.Operand.Divide:
							// A zero divisor leaves the sum unchanged instead of throwing
							// DivideByZeroException.
							if (value != 0)
								sum /= value;
							break;
						default:
							_log.Error("Trigger.Process() energy change has unsupported operand {0} with value {1}", calculation.operand, calculation.value);
							break;
					}
				}
				return sum;
			}

			/// <summary>
			/// Holds a condition type and its values. Values are boxed uint for most types and
			/// string for the group types, so every comparison must use the same boxed type.
			/// </summary>
			public class EnergyChangeCondition
			{
				protected ItemDecl.EnergyChangeConditionType ConditionType;

				private const string ECC_CONDITION_TYPE = "condition_type";
				private const string ECC_CONDITION_VALS = "condition_values";
				protected List<object> ConditionVals;

				internal bool load(Storage.CStorageFolder folder, Dictionary<string, ItemDecl.EnergyChangeConditionType> dictConditionTypes)
				{
					if (folder == null)
						return false;
					// An empty or missing condition_type means Unconditioned and needs no values.
					// Any other name must resolve through the dictionary or load fails.
					bool isEmpty = string.IsNullOrEmpty(folder.GetItemAsString(ECC_CONDITION_TYPE));
					if (isEmpty)
						ConditionType = ItemDecl.EnergyChangeConditionType.Unconditioned;
					else if (!ItemDesc.ItemContent.Resolve(folder, ECC_CONDITION_TYPE, dictConditionTypes, out ConditionType))
						return false;
					if (ConditionType == ItemDecl.EnergyChangeConditionType.Unconditioned)
						ConditionVals = new List<object>();
					else if (!_getConditionValues(this, folder))
							return false;
					return true;
				}

				/// <summary>
				/// Reads condition_values by index. Group types keep each value as a string and
				/// drop empty ones; all other types keep each value as uint. A missing values
				/// folder leaves an empty list.
				/// </summary>
				static bool _getConditionValues(EnergyChangeCondition condition, Storage.CStorageFolder data)
				{
					data = (Storage.CStorageFolder)data.GetItem(ECC_CONDITION_VALS);
					condition.ConditionVals = new List<object>();
					for (int i = 0; data != null && i < data.Count; ++i)
					{
						Storage.CStorageItem item = data.GetItem(i);

						if (item == null)
						{
							_log.Error("ItemDesc...EnergyChangeCondition._getConditionValues(): Can't get next item number={0}", i);
							continue;
						}
						object val;
						switch (condition.ConditionType)
						{
							case ItemDecl.EnergyChangeConditionType.KilledCountByGroup:
							case ItemDecl.EnergyChangeConditionType.KilledLeadershipByGroup:
								val = item.asString();
								if((string)val == string.Empty)
								{
									_log.Error("ItemDesc.EnergyChangeCondition._getConditionValues(): val {0} should be a string in {1} condition", (string)val, condition.ConditionType);
									continue;
								}
								break;
							default:
								val = item.asUInt();
								break;
						}
						condition.ConditionVals.Add(val);
					}
					// An empty list is an error except for Unconditioned and KilledCountById. For
					// KilledCountById, an empty list means every creature is counted (see
					// ParseValsForCreatureFilter).
					if (condition.ConditionVals.Count == 0 && condition.ConditionType != ItemDecl.EnergyChangeConditionType.Unconditioned && condition.ConditionType != ItemDecl.EnergyChangeConditionType.KilledCountById)
					{
						_log.Error("ItemDesc...EnergyChangeCondition._getConditionValues(): condition vals not found. Case {0} ", condition.ToString());
						return false;
					}
					return true;
				}

				/// <summary>
				/// Answers a yes/no question about a battle. Threshold types compare only
				/// ConditionVals[0] with the battle figure, inclusive. Example: GainedExp with
				/// value 100 passes when addExp is 100 or more.
				/// </summary>
				internal bool Check(SharedTypes.BattleResult battleResult, uint playersNode)
				{
					switch (ConditionType)
					{
						case ItemDecl.EnergyChangeConditionType.Unconditioned:
							return true;
						case ItemDecl.EnergyChangeConditionType.BattleEndType:
							// The enum is cast to uint before Contains because
							// List<object>.Contains uses Equals on boxed values; a boxed enum
							// would not equal a stored boxed uint.
							return ConditionVals.Contains((uint)battleResult.heroBattleEndType);
						case ItemDecl.EnergyChangeConditionType.BattleMode:
							return ConditionVals.Contains((uint)battleResult.battleMode);
						case ItemDecl.EnergyChangeConditionType.GainedGold:
							return (long)(uint)ConditionVals[0] <= battleResult.goldReward.getSumm();
						case ItemDecl.EnergyChangeConditionType.GainedExp:
							return (long)(uint)ConditionVals[0] <= battleResult.addExp;
						case ItemDecl.EnergyChangeConditionType.PlayerLevel:
							return (uint)ConditionVals[0] <= battleResult.playerLvlBeforeBattle;
						case ItemDecl.EnergyChangeConditionType.GainedItems:
							// Passes when at least one gained item id is in the list; a null item
							// list fails.
							return (battleResult.addItems != null && battleResult.addItems.Any(i => ConditionVals.Contains(i)));
						case ItemDecl.EnergyChangeConditionType.UsedRunes:
							return (battleResult.usageRunes != null && battleResult.usageRunes.Any(i => ConditionVals.Contains(i)));
						case ItemDecl.EnergyChangeConditionType.NodeId:				
							return ConditionVals.Contains(playersNode);
						// The killed-creature types are not checked here and always fail. In a
						// calculation they are evaluated by Calculate instead.
						case ItemDecl.EnergyChangeConditionType.KilledCountById:
						case ItemDecl.EnergyChangeConditionType.KilledLeadershipById:
						case ItemDecl.EnergyChangeConditionType.KilledCountByGroup:
						case ItemDecl.EnergyChangeConditionType.KilledLeadershipByGroup:
							_log.Error("Error 3 checking condition with type {0}, by providing BattleResult. NOT IMPLEMENTED", new object[] {  });
							return false;
						default:
							_log.Error("ItemDesc.Trigger.EnergyChangeCondition.Check() Error checking condition with type {0}, by providing BattleResult", new object[] {  });
							return false;
					}
				}
			}

			/// <summary>
			/// A calculation reads its condition type and values from the same folder as a
			/// condition, then adds a signed modifier (mod) and an operand for folding into
			/// Trigger.Process.
			/// </summary>
			public class EnergyChangeCalculation: EnergyChangeCondition
			{
				/// <summary>
				/// The creature filter is derived from the by-id condition values. Unknown is the
				/// starting value before parsing and hits the logging branch in IsCountable.
				/// </summary>
				enum CreatureFilter
				{
					Unknown = -1,
					ListOnly,
					All,
					AllExceptList
				}

				private const string ECC_OPERAND = "operand";
				public ItemDecl.Operand operand;
				private const string ECC_VALUE = "mod";
				public int value;

				internal bool load(Storage.CStorageFolder folder, 
					Dictionary<string, ItemDecl.EnergyChangeConditionType> dictConditionTypes, 
					Dictionary<string, ItemDecl.Operand> dictOperands)
				{
					if (folder == null)
						return false;
					
					// Calls the inherited two-argument load, so the condition_type and
					// condition_values rules above also apply to calculations.
					if (!load(folder, dictConditionTypes))
					{
						_log.ErrorA("EnergyChangeCalculation.load(): Failed to load calculation");
						return false;
					}
					value = folder.GetItemAsInt(ECC_VALUE);
					if (!ItemDesc.ItemContent.Resolve(folder, ECC_OPERAND, dictOperands, out operand))
					{
						_log.Error("EnergyChangeCalculation.load() can't resolve operand {0}", folder);
						return false;
					}
					return true;
				}

				/// <summary>
				/// Returns the amount this calculation contributes before the operand is applied.
				/// Unconditioned returns mod itself. Gold and exp return the raw battle figures
				/// without mod. Items and runes return counts of listed ids. The killed-creature
				/// types multiply by mod.
				/// </summary>
				internal long Calculate(SharedTypes.BattleResult battleResult)
				{
					switch (ConditionType)
					{
						case ItemDecl.EnergyChangeConditionType.Unconditioned:
							return value;
						case ItemDecl.EnergyChangeConditionType.KilledCountById:
							return GetKilledCountByIdEnergy(battleResult);
						case ItemDecl.EnergyChangeConditionType.KilledLeadershipById:
							return GetKilledLeadershipByIdEnergy(battleResult);
						case ItemDecl.EnergyChangeConditionType.KilledCountByGroup:
							return GetKilledCountByGroupEnergy(battleResult);
						case ItemDecl.EnergyChangeConditionType.KilledLeadershipByGroup:
							return GetKilledLeadershipByGroupEnergy(battleResult);
						case ItemDecl.EnergyChangeConditionType.GainedGold:
							return battleResult.goldReward.getSumm();
						case ItemDecl.EnergyChangeConditionType.GainedExp:
							return battleResult.addExp;
						case ItemDecl.EnergyChangeConditionType.GainedItems:
							return GetGainedItemsEnergy(battleResult);
						case ItemDecl.EnergyChangeConditionType.UsedRunes:
							return GetUsedRunesEnergy(battleResult);

						default:
							_log.Error("EnergyChangeCalculation.Calculate() type {0} is not supported", ConditionType);
							return 0;
					}
				}

				/// <summary>
				/// Counts gained entries whose id is in ConditionVals, so a repeated id in addItems
				/// counts each time.
				/// </summary>
				private long GetGainedItemsEnergy(SharedTypes.BattleResult battleResult)
				{
					if (battleResult.addItems == null)
						return 0;
					return battleResult.addItems.Count(i => ConditionVals.Contains(i));
				}

				private long GetUsedRunesEnergy(SharedTypes.BattleResult battleResult)
				{
					if (battleResult.usageRunes == null)
						return 0;
					return battleResult.usageRunes.Count(i => ConditionVals.Contains(i));
				}

				/// <summary>
				/// Uses ConditionVals[0] as the group name. Each opponent creature in that group
				/// adds deadCountForServer * mod; for example, 4 dead with mod 3 adds 12.
				/// </summary>
				private long GetKilledCountByGroupEnergy(SharedTypes.BattleResult battleResult)
				{
					long energy = 0;
					SharedTypes.BattleResult.ArmyState opponentArmyState;
					if (!GetOpponentArmyState(battleResult, out opponentArmyState))
						return energy;
					foreach (SharedTypes.BattleResult.ArmyState.CreatureDesc desc in opponentArmyState.creatures)
						if (GroupsArmyUnit.isContains((string)ConditionVals[0], desc.creatureId))
							energy += desc.deadCountForServer * value;
					return energy;
				}

				/// <summary>
				/// Like the count variant, but weighted by tier multiplier and leadership cost.
				/// Creatures with no ArmyUnit description are skipped.
				/// </summary>
				private long GetKilledLeadershipByGroupEnergy(SharedTypes.BattleResult battleResult)
				{
					long energy = 0;
					Logic.BaseCoefficients coeffs = BattleLogic1.BattleLogic.getBaseCoefficients();
					SharedTypes.BattleResult.ArmyState opponentArmyState;
					if (!GetOpponentArmyState(battleResult, out opponentArmyState))
						return energy;
					foreach (SharedTypes.BattleResult.ArmyState.CreatureDesc desc in opponentArmyState.creatures)
						if (GroupsArmyUnit.isContains((string)ConditionVals[0], desc.creatureId))
						{
							ArmyUnit desc2 = ArmyUnit.getDescByCreatureId(desc.creatureId);
							if (desc2 == null)
								continue;
							// The tier multiplier is cast to long first, so the product is
							// computed in long. Example: multiplier 2, 5 dead, cost 3, mod 1 gives
							// 30.
							energy += (long)coeffs.getExpTierMult(desc.tier) * desc.deadCountForServer * desc2.leaderShipCost * value;
						}
					return energy;
				}

				/// <summary>
				/// The opponent is the first army state whose owner is not the hero. Which
				/// creatures count comes from the filter parsed from ConditionVals.
				/// </summary>
				private long GetKilledCountByIdEnergy(SharedTypes.BattleResult battleResult)
				{
					long energy = 0;
					SharedTypes.BattleResult.ArmyState opponentArmyState = battleResult.armiesState.Find(s => s.ownerId != battleResult.heroId);
					if (opponentArmyState == null)
					{
						_log.Error("GetKilledCountByIdEnergy opponent id {0} army state not found", battleResult.enemyId);
						return energy;
					}
					CreatureFilter creatreFilter = ParseValsForCreatureFilter();
					foreach (SharedTypes.BattleResult.ArmyState.CreatureDesc desc in opponentArmyState.creatures)
						if (IsCountable(desc.creatureId, creatreFilter))
							energy += desc.deadCountForServer * value;
					return energy;
				}

				/// <summary>
				/// Same selection as GetKilledCountByIdEnergy, weighted as in
				/// GetKilledLeadershipByGroupEnergy.
				/// </summary>
				private long GetKilledLeadershipByIdEnergy(SharedTypes.BattleResult battleResult)
				{
					long energy = 0;
					Logic.BaseCoefficients coeffs = BattleLogic1.BattleLogic.getBaseCoefficients();
					SharedTypes.BattleResult.ArmyState opponentArmyState = battleResult.armiesState.Find(s => s.ownerId != battleResult.heroId);
					if (opponentArmyState == null)
					{
						_log.Error("GetKilledCountByIdEnergy opponent id {0} army state not found", battleResult.enemyId);
						return energy;
					}
					CreatureFilter creatreFilter = ParseValsForCreatureFilter();
					foreach (SharedTypes.BattleResult.ArmyState.CreatureDesc desc in opponentArmyState.creatures)
						if (IsCountable(desc.creatureId, creatreFilter))
						{
							ArmyUnit desc2 = ArmyUnit.getDescByCreatureId(desc.creatureId);
							if (desc2 == null)
								continue;
							energy += (long)coeffs.getExpTierMult(desc.tier) * desc.deadCountForServer * desc2.leaderShipCost * value;
						}
					return energy;
				}

				/// <summary>
				/// A creature id of uint.MaxValue is never counted. This also keeps the marker
				/// value at ConditionVals[0] from matching a creature.
				/// </summary>
				private bool IsCountable(uint creatureId, CreatureFilter filter)
				{
					bool isCountable = false;
					if (creatureId == uint.MaxValue)
						return false;
					switch (filter)
					{
						case CreatureFilter.All:
							isCountable = true;
							break;
						case CreatureFilter.AllExceptList:
							isCountable = !ConditionVals.Contains(creatureId);
							break;
						case CreatureFilter.ListOnly:
							isCountable = ConditionVals.Contains(creatureId);
							break;
						default:
							_log.Error("Couldn't parse vals for creature filter. ConditionVals.Count {0} mod {1}", ConditionVals.Count, value);
							break;
					}
					return isCountable;
				}

				/// <summary>
				/// No values means All. A first value of uint.MaxValue means AllExceptList; for
				/// example, [MaxValue, 7] counts everything except creature 7. Any other first
				/// value means ListOnly. The unboxing cast requires the first value to be a uint.
				/// </summary>
				private CreatureFilter ParseValsForCreatureFilter()
				{
					CreatureFilter filter = CreatureFilter.Unknown;
					if (ConditionVals.Count == 0)
						filter = CreatureFilter.All;
					else if((uint)ConditionVals[0] == uint.MaxValue)
						filter = CreatureFilter.AllExceptList;
					else
						filter = CreatureFilter.ListOnly;
					return filter;
				}

				/// <summary>
				/// Returns false and logs when armiesState is null, empty, or holds only the hero's
				/// army. Otherwise the out value is the first army owned by someone else.
				/// </summary>
				private bool GetOpponentArmyState(SharedTypes.BattleResult battleResult, out SharedTypes.BattleResult.ArmyState opponentArmyState)
				{
					opponentArmyState = null;
					if (battleResult.armiesState != null && battleResult.armiesState.Count > 0)
						opponentArmyState = battleResult.armiesState.Find(s => s.ownerId != battleResult.heroId);
					if (opponentArmyState == null)
						_log.Error("GetKilledCountByIdEnergy opponent id {0} army state not found", battleResult.enemyId);
					return null != opponentArmyState;
				}
			}
		}

		/// <summary>
		/// An effect applied when energy reaches a bound. For GiveItems and Destroy, vals holds
		/// alternating item id and weight pairs.
		/// </summary>
		public class EnergyLimitEffect: Storage.IDeserialisable
		{
			private const string ELE_TYPE = "type";
			public ItemDecl.EnergyLimitEffectParam type = ItemDecl.EnergyLimitEffectParam.Unknown;
			private const string ELE_VALS = "effect_values";
			public List<uint> vals = new List<uint>();

			/// <summary>
			/// The type is read as an int and cast to the enum. vals is reset first, so reloading
			/// never appends. A missing values folder leaves vals empty, and null items are logged
			/// and skipped.
			/// </summary>
			void Storage.IDeserialisable.Deserialize(Storage.CStorageFolder folder, params object[] parameters)
			{
				type = (ItemDecl.EnergyLimitEffectParam)folder.GetItemAsInt(ELE_TYPE);
				vals = new List<uint>();
				Storage.CStorageFolder valuesFolder = folder.GetFolder(ELE_VALS);
				if (valuesFolder == null)
					return;
				// An odd count here means the id/weight pairs cannot all be formed; it is only
				// logged, and loading continues.
				if (type == ItemDecl.EnergyLimitEffectParam.GiveItems || type == ItemDecl.EnergyLimitEffectParam.Destroy)
					if (valuesFolder.Count % 2 != 0)
						_log.Error("EnergyLimitEffect.Deserialize(): type: {0}. Effect gives items but has incorrect count of item id's and weights(chances): {1} ", type, valuesFolder.Count);
				for (int i = 0; i < valuesFolder.Count; ++i)
				{
					Storage.CStorageItem item = valuesFolder.GetItem(i);

					if (item == null)
					{
						_log.Error("effectVal...EnergyLimitEffect.Deserialize(): type: {0}. Can't get next item number={1}", type, i);
						continue;
					}
					uint effectVal = item.asUInt();
					vals.Add(effectVal);
				}
			}

			void Storage.IDeserialisable.Serialize(Storage.CStorageFolder to, params object[] parameters)
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// Groups vals two at a time into table entries, each with count 1. For example, [10,
			/// 3, 20, 1] gives item 10 weight 3 and item 20 weight 1, with summWeights 4.
			/// </summary>
			public CustomLootTable GetValsAsLootTable()
			{
				CustomLootTable table = new CustomLootTable();
				table.items = new List<CustomLootTable.Item>();
				for(int i = 0; i < vals.Count; i += 2)
				{
					CustomLootTable.Item item = new CustomLootTable.Item { itemId = vals[i], weight = (int)vals[i+1], minCount = 1, maxCount = 1 };
					table.summWeights += item.weight;
					table.items.Add(item);
				}
				return table;
			}

			/// <summary>
			/// Destroy mode gives at most one item, picked by weight. Any other mode rolls each
			/// item separately against its weight, treated as a percentage.
			/// </summary>
			public List<uint> GenerateLootItems(ItemDecl.EnergyLimitEffectParam mode)
			{
				List<uint> items = new List<uint>();
				CustomLootTable table = GetValsAsLootTable();
				if (mode == ItemDecl.EnergyLimitEffectParam.Destroy)
				{//from all items give 1 with weights as cnance of drop
					if (table.summWeights > 0)
					{
						// The roll is reduced by each weight in turn, and the first entry that
						// drives it below zero is chosen. With weights 3 and 1, roll 3 gives
						// 3-3=0, then 0-1=-1, so the second item is picked.
						int roll = RandomStatic.Next(table.summWeights);
						uint itemToGive = uint.MaxValue;
						for (int i = 0; i < table.items.Count; ++i)
						{
							roll = roll - table.items[i].weight;
							if (roll < 0)
							{
								itemToGive = table.items[i].itemId;
								break;
							}
						}
						if (itemToGive != uint.MaxValue)
							items.Add(itemToGive);
					}
				}
				else
				{//give all items with chance of drop in %
					for (int i = 0; i < table.items.Count; ++i)
					{
						// Each item gets its own roll and passes when the roll does not exceed its
						// weight, so several items or none may be returned.
						uint roll = (uint)RandomStatic.Next(101);
						if (roll <= table.items[i].weight)
							items.Add(table.items[i].itemId);
					}
				}
				return items;
			}
		}

		/// <summary>
		/// Holds the evolve settings for each direction: Min for Down and Max for Up.
		/// </summary>
		public class EvolveSettingsContainer
		{
			private const string MIN_SETTINGS_NAME = "min";
			private const string MAX_SETTINGS_NAME = "max";

			public EvolveSettings Max;
			public EvolveSettings Min;

			/// <summary>
			/// A missing folder yields a container with both sides null. A missing side folder
			/// still gives a default EvolveSettings from EvolveSettings.Load.
			/// </summary>
			public static EvolveSettingsContainer Load(Storage.CStorageFolder folder)
			{
				EvolveSettingsContainer container = new EvolveSettingsContainer();
				if (folder == null)
					return container;
				container.Max = EvolveSettings.Load(folder.GetFolder(MAX_SETTINGS_NAME));
				container.Min = EvolveSettings.Load(folder.GetFolder(MIN_SETTINGS_NAME));
				return container;
			}

			public class EvolveSettings
			{
				private const string COST_NAME = "cost";
				private const string AUTO_EVOLVE_NAME = "auto_evolve";

				public EvolveCost Cost { get; private set; }
				public bool IsAutoEvolve { get; private set; }

				/// <summary>
				/// A missing folder gives settings with a null Cost and IsAutoEvolve false. A
				/// stored auto_evolve of any non-zero int turns auto-evolve on.
				/// </summary>
				public static EvolveSettings Load(Storage.CStorageFolder folder)
				{
					EvolveSettings setting = new EvolveSettings();
					if (folder == null)
						return setting;
					setting.Cost = EvolveCost.Load(folder.GetFolder(COST_NAME));
					setting.IsAutoEvolve = folder.GetItemAsInt(AUTO_EVOLVE_NAME) != 0;
					return setting;
				}

				public class EvolveCost
				{
					private const string GOLD_COST_NAME = "gold";
					public uint GoldCost { get; private set; }
					private const string CRYSTALL_COST_NAME = "crystall";
					public uint CrystalCost;
					private const string ITEMS_COST_NAME = "items";
					public Dictionary<uint, uint> ItemsCost;
					private const string CREATURES_COST_NAME = "creatures";
					public Dictionary<uint, uint> CreatureCost;

					/// <summary>
					/// Returns null when the cost folder is missing, which GetEvolveCost passes to
					/// its caller. The items and creatures maps may each be null.
					/// </summary>
					public static EvolveCost Load(Storage.CStorageFolder folder)
					{
						EvolveCost cost = new EvolveCost();
						if (folder == null)
							return null;
						cost.GoldCost = folder.GetItemAsUInt(GOLD_COST_NAME);
						cost.CrystalCost = folder.GetItemAsUInt(CRYSTALL_COST_NAME);
						cost.ItemsCost = LoadItemsCost(folder.GetFolder(ITEMS_COST_NAME));
						cost.CreatureCost = LoadItemsCost(folder.GetFolder(CREATURES_COST_NAME));
						return cost;
					}

					/// <summary>
					/// Each child's name is parsed as the id and its value read as the count. A
					/// non-numeric name throws from uint.Parse, and a repeated id throws from
					/// Dictionary.Add. A missing or empty folder gives null, not an empty map.
					/// </summary>
					public static Dictionary<uint, uint> LoadItemsCost(Storage.CStorageFolder folder)
					{
						if (folder == null || folder.Count == 0)
							return null;
						Dictionary<uint, uint> listCosts = new Dictionary<uint, uint>();
						foreach (Storage.CStorageItem item in folder.Items)
						{
							uint id = uint.Parse(item.Name);
							uint count = item.asUInt();
							listCosts.Add(id, count);
						}
						return listCosts;
					}
				}
			}
		}
	}
}
