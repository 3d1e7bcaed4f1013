/*
 * Holds the castle configuration read from a storage folder and checks that it is consistent. The
 * configuration covers name length limits, the attack log limit, upgrade levels, structure
 * descriptions, build order and the booster. Deserialize fills an instance, and checkData is meant
 * to run on the filled data. The static methods reach that data through the, which points at the
 * most recently constructed CastleDescription. calcLockedStructure picks a random lockable
 * structure to lock, and generateProductionResources turns a structure's active production slot
 * into CastleResource entries. BoosterDescription maps how far a completion time lies ahead of now
 * onto a booster item count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logger;
using SharedTypes;

namespace Castle
{
	public class CastleDescription : Storage.IDeserialisable
	{
		private const string CD_NAME_MAX_LENGTH = "nameMaxLength";
		private const string CD_NAME_MIN_LENGTH = "nameMinLength";
		private const string CD_CASTLE_ATTACK_MAX_LOG_COUNT = "castleAttackMaxLogCount";
		private const string CD_CASTLE_COUNTERATTACK_MAX_COUNT = "castleCounterAttackMaxCount";
		private const string CD_UPGRADES = "upgrades";
		private const string CD_STRUCTURES = "structures";
		private const string CD_BUILD_ORDER = "build_order";
		private const string CD_BOOSTER = "booster";

		private static readonly Logger _log = Logger.get(typeof(CastleDescription));

		/// <summary>
		/// Shared instance behind the; each new CastleDescription overwrites it, so the last one
		/// constructed wins.
		/// </summary>
		private static CastleDescription _singleton;

		public CastleDescription()
		{
			_singleton = this;
		}

		/// <summary>
		/// Returns false and leaves both ref arguments untouched when no booster is loaded or its
		/// item id is 0. Otherwise it fills the item id and the count that BoosterDescription
		/// chooses for the remaining cooldown.
		/// </summary>
		public bool getBoosterCountForCooldown(int completetime, int nowTime, ref uint boosterItemId, ref int count)
		{
			if (_booster == null || _booster.boosterItemId == 0u)
			{
				return false;
			}
			boosterItemId = _booster.boosterItemId;
			count = _booster.getBoosterCountForCooldown(completetime, nowTime);
			return true;
		}

		/// <summary>
		/// Returns the uid of a randomly chosen structure to lock, or int.MinValue when there is
		/// none. That happens when the description is not loaded, the list is empty, or no built,
		/// unlocked structure of a lockable type exists.
		/// </summary>
		public static int calcLockedStructure(List<CastleStructure> allStructures)
		{
			int lockedUid = int.MinValue;
			if (the == null || the._structures == null)
			{
				_log.Error("Castle description not inited");
				return lockedUid;
			}
			if (allStructures == null || allStructures.Count == 0)
			{
				return lockedUid;
			}
			// FindAll builds a new list, so the RemoveAll calls below never change the caller's
			// allStructures.
			List<CastleStructure> candidates = allStructures.FindAll(structure => structure.isBuild && !structure.isLocked);
			if (candidates == null || candidates.Count == 0)
			{
				return lockedUid;
			}
			// Only types described as not lockable are filtered out. A structure whose type has no
			// StructureDescription at all stays a candidate.
			foreach (KeyValuePair<uint, StructureDescription> pair in the._structures)
			{
				if (!pair.Value.isLockable)
				{
					StructureDescription description = pair.Value;
					candidates.RemoveAll(structure => structure.structureType == description.structureType);
				}
			}
			int count = candidates.Count;
			if (count > 0)
			{
				// Every remaining candidate has the same chance of being chosen.
				int index = RandomStatic.Next(count);
				lockedUid = candidates[index].uid;
			}
			return lockedUid;
		}

		/// <summary>
		/// Returns false without touching resources when the structure is null, has no active slot
		/// (activeSlotId &lt; 0), or its slot is missing or produces 0.
		/// </summary>
		public static bool generateProductionResources(CastleStructure castleStructure, ref List<CastleResource> resources)
		{
			if (castleStructure == null)
			{
				return false;
			}
			if (castleStructure.activeSlotId < 0)
			{
				return false;
			}
			Dictionary<uint, ProductionSlotDescription> slots = null;
			ProductionTypeDescription productionDesc = null;
			Dictionary<uint, ResourceItemDescription> resourceItems = null;
			castleStructure.getProductionData(ref slots, ref productionDesc, ref resourceItems);
			if (slots == null)
			{
				return false;
			}
			ProductionSlotDescription slot;
			if (!slots.TryGetValue((uint)castleStructure.activeSlotId, out slot) || slot == null)
			{
				return false;
			}
			int prodValue = slot.productionValue;
			if (prodValue == 0)
			{
				return false;
			}
			// resources is replaced here, before the type switch, so an unhandled structure type
			// returns false with an empty list rather than the caller's old one.
			resources = new List<CastleResource>();
			switch (castleStructure.structureType)
			{
				// Mines and sanctuaries yield exactly one entry, of the structure's own production
				// resource type, with count equal to the slot's productionValue.
				case CastleStructureType.Mine:
				case CastleStructureType.Sanctuary:
					CastleResource resource = new CastleResource();
					resource.resourceType = castleStructure.getProductionResourceType();
					resource.count = prodValue;
					resources.Add(resource);
					return true;
				case CastleStructureType.Factory:
					return _addFactoryResources(prodValue, productionDesc, resourceItems, resources);
				default:
					return false;
			}
		}

		/// <summary>
		/// Performs one weighted draw per resource type with nonzero productionWeight. Each draw
		/// adds a Sphere entry carrying the drawn item's id and a random count, so the same item
		/// can appear several times. Returns whether at least one entry was added.
		/// </summary>
		private static bool _addFactoryResources(int prodValue, ProductionTypeDescription productionDesc, Dictionary<uint, ResourceItemDescription> resourceItems, List<CastleResource> resources)
		{
			bool added = false;
			if (productionDesc == null || resourceItems == null)
			{
				return added;
			}
			// Math.Round rounds halves to even. For prodValue 5 and valueDeviation 0.1, 4.5
			// becomes minValue 4 and 5.5 becomes maxValue 6.
			int minValue = (int)Math.Round((1d - productionDesc.valueDeviation) * prodValue);
			int maxValue = (int)Math.Round((1d + productionDesc.valueDeviation) * prodValue);
			// The total is summed over all types first, so each draw below can be matched against
			// cumulative weights.
			int totalWeight = 0;
			foreach (KeyValuePair<uint, ResourceTypeDescription> resourceType in productionDesc.resources)
			{
				totalWeight += resourceType.Value.productionWeight;
			}
			foreach (KeyValuePair<uint, ResourceTypeDescription> resourceType in productionDesc.resources)
			{
				if (resourceType.Value.productionWeight == 0)
				{
					continue;
				}
				// Example: weights A=1 and B=3 give totalWeight 4, so roll 0 picks A and rolls 1
				// to 3 pick B. Zero-weight types are skipped, so RandomStatic.Next(0) is never
				// reached when every weight is 0.
				int roll = RandomStatic.Next(totalWeight);
				int weightSum = 0;
				foreach (KeyValuePair<uint, ResourceTypeDescription> candidate in productionDesc.resources)
				{
					int weight = candidate.Value.productionWeight;
					if (weight == 0)
					{
						continue;
					}
					weightSum += weight;
					if (roll < weightSum)
					{
						ResourceItemDescription item;
						// When the drawn type has no item description, the loop moves on. Since
						// roll < weightSum stays true, the next weighted type that does have an
						// item is taken instead. If none has one, this draw adds nothing.
						if (!resourceItems.TryGetValue((uint)candidate.Value.resourceTypeId, out item) || item == null)
						{
							continue;
						}
						int count = RandomStatic.Next(minValue, maxValue + 1);
						// A valueDeviation above 1 makes minValue negative, and this clamp keeps
						// such counts at 0.
						count = count < 0 ? 0 : count;
						CastleResource resource = new CastleResource();
						resource.resourceType = CastleStructureResource.Sphere;
						resource.uid = item.itemID;
						resource.count = count;
						resources.Add(resource);
						added = true;
						break;
					}
				}
			}
			return added;
		}

		/// <summary>
		/// Fixed sentinel structure id of -1.
		/// </summary>
		public static int FakeCastleStructureId
		{
			get { return -1; }
		}

		public static CastleDescription the
		{
			get { return _singleton; }
		}

		/// <summary>
		/// Level of the first upgrade; checkData requires the upgrade keys to start here.
		/// </summary>
		public static int defaultUpgradeLevel
		{
			get { return 1; }
		}

		public int upgradesCount
		{
			get { return _upgrades == null ? 0 : _upgrades.Count; }
		}

		public StructureDescription getStructureDesc(CastleStructureType structureType)
		{
			if (_structures == null)
			{
				return null;
			}
			StructureDescription description;
			_structures.TryGetValue((uint)structureType, out description);
			return description;
		}

		internal Dictionary<uint, StructureDescription> getStructures()
		{
			return _structures;
		}

		internal BoosterDescription getBooster()
		{
			return _booster;
		}

		internal List<BuildOrder> getBuildOrder()
		{
			return _build_order;
		}

		/// <summary>
		/// Returns null for an unknown level. It throws if called before Deserialize has set
		/// _upgrades.
		/// </summary>
		internal CastleUpgradeDescription getUpgradeDescription(int upgradeLevel)
		{
			CastleUpgradeDescription description;
			_upgrades.TryGetValue((uint)upgradeLevel, out description);
			return description;
		}

		private Dictionary<uint, CastleUpgradeDescription> _upgrades { get; set; }
		private Dictionary<uint, StructureDescription> _structures { get; set; }
		private List<BuildOrder> _build_order { get; set; }

		public int nameMaxLength { get; private set; }
		public int nameMinLength { get; private set; }
		public int castleAttackMaxLogCount { get; private set; }
		public BoosterDescription _booster { get; private set; }

		/// <summary>
		/// Reads each value under the same key that Serialize writes, so the two stay symmetric.
		/// </summary>
		public virtual void Deserialize(Storage.CStorageFolder from, params object[] parameters)
		{
			nameMaxLength = from.GetItemAsInt(CD_NAME_MAX_LENGTH);
			nameMinLength = from.GetItemAsInt(CD_NAME_MIN_LENGTH);
			castleAttackMaxLogCount = from.GetItemAsInt(CD_CASTLE_ATTACK_MAX_LOG_COUNT);
			_upgrades = Storage.InfoDictionaryLoader<CastleUpgradeDescription>.Load(from.GetFolder(CD_UPGRADES));
			_structures = Storage.InfoDictionaryLoader<StructureDescription>.Load(from.GetFolder(CD_STRUCTURES));
			_build_order = Storage.InfoListLoader<BuildOrder>.Load(from.GetFolder(CD_BUILD_ORDER));
			// Without a booster folder, _booster keeps its previous value, which is null on a
			// fresh instance, and checkData then rejects the data.
			Storage.CStorageFolder boosterFolder = from.GetFolder(CD_BOOSTER);
			if (boosterFolder != null)
			{
				_booster = new BoosterDescription();
				_booster.Deserialize(boosterFolder, parameters);
			}
		}

		/// <summary>
		/// The booster subfolder is written only when a booster exists, matching the optional read
		/// in Deserialize.
		/// </summary>
		public virtual void Serialize(Storage.CStorageFolder to, params object[] parameters)
		{
			to.AddItem(new Storage.CStorageInt(CD_NAME_MAX_LENGTH, nameMaxLength));
			to.AddItem(new Storage.CStorageInt(CD_NAME_MIN_LENGTH, nameMinLength));
			to.AddItem(new Storage.CStorageInt(CD_CASTLE_ATTACK_MAX_LOG_COUNT, castleAttackMaxLogCount));
			Storage.InfoDictionaryLoader<CastleUpgradeDescription>.Save(_upgrades, CD_UPGRADES, string.Empty, to);
			Storage.InfoDictionaryLoader<StructureDescription>.Save(_structures, CD_STRUCTURES, string.Empty, to);
			Storage.InfoListLoader<BuildOrder>.Save(_build_order, CD_BUILD_ORDER, string.Empty, to);
			if (_booster != null)
			{
				Storage.CStorageFolder boosterFolder = new Storage.CStorageFolder(CD_BOOSTER);
				_booster.Serialize(boosterFolder, parameters);
				to.AddItem(boosterFolder);
			}
		}

		/// <summary>
		/// Some checks return false at once, while structure and build order errors are gathered
		/// through isValid. That way every faulty entry is logged in one pass.
		/// </summary>
		public bool checkData()
		{
			if (_upgrades == null || _upgrades.Count == 0)
			{
				_log.ErrorA("Empty castle upgrades description");
				return false;
			}
			if (_booster == null)
			{
				_log.ErrorA("Empty booster description");
				return false;
			}
			if (!_booster.checkData())
			{
				return false;
			}
			if (nameMaxLength <= 0)
			{
				_log.ErrorA("Incorrect castle name max length limit = {0}", nameMaxLength);
				return false;
			}
			if (nameMinLength <= 0)
			{
				_log.ErrorA("Invalid castle name min lenght = {0}", nameMinLength);
			}
			if (nameMinLength >= nameMaxLength)
			{
				_log.ErrorA("Min name length must ble less then max name length", nameMinLength, nameMaxLength);
			}
			if (castleAttackMaxLogCount <= 0)
			{
				_log.ErrorA("Incorrect castle max attack log limit = {0}", castleAttackMaxLogCount);
				return false;
			}
			// Upgrade keys must run 1, 2, 3 and so on in enumeration order. For keys 1 and 3, the
			// second key fails because 2 was expected.
			uint expectedLevel = (uint)defaultUpgradeLevel;
			foreach (KeyValuePair<uint, CastleUpgradeDescription> upgrade in _upgrades)
			{
				if (upgrade.Key != expectedLevel)
				{
					_log.ErrorA("Expected castle upgrade level [{0}] not found", expectedLevel);
					return false;
				}
				expectedLevel++;
			}
			if (_structures == null || _structures.Count == 0)
			{
				_log.ErrorA("Empty production structures description");
				return false;
			}
			// The &= keeps calling checkData on every structure after a failure instead of
			// stopping at the first one.
			bool isValid = true;
			foreach (KeyValuePair<uint, StructureDescription> structure in _structures)
			{
				isValid &= structure.Value.checkData(_build_order);
			}
			if (_build_order != null && _build_order.Count > 0)
			{
				// groupCount counts runs of equal isDefault values. The first entry only sets
				// lastIsDefault, and each later switch adds a run. Example: default, default,
				// other gives 2 runs and passes, while other, default, other gives 3 and fails.
				int groupCount = 1;
				bool lastIsDefault = false;
				bool isFirst = true;
				for (int i = 0; i < _build_order.Count; i++)
				{
					BuildOrder order = _build_order[i];
					isValid &= order.checkData(this);
					// A duplicated type is reported once for each of its occurrences.
					int sameTypeCount = _build_order.Count(item => item.structureType == order.structureType);
					if (sameTypeCount > 1)
					{
						_log.ErrorA("Build order doubles {0} count of structure type {1}", sameTypeCount, order.structureType);
						isValid = false;
					}
					if (lastIsDefault != order.isDefault)
					{
						lastIsDefault = order.isDefault;
						if (!isFirst)
						{
							groupCount++;
						}
					}
					isFirst = false;
				}
				if (groupCount > 2)
				{
					_log.ErrorA("Wrong build order structure data. Incorrect default structures order");
					isValid = false;
				}
				// Two runs are still accepted in the order other, default, so this check rejects
				// the data when a non-default entry comes before the first default one.
				int firstDefault = _build_order.FindIndex(item => item.isDefault);
				int firstNotDefault = _build_order.FindIndex(item => !item.isDefault);
				if (firstDefault >= 0 && firstNotDefault >= 0 && firstNotDefault < firstDefault)
				{
					_log.ErrorA("Wrong build order structure data. Default structures must be placed before another");
					isValid = false;
				}
			}
			return isValid;
		}
	}

	public class BoosterDescription : Storage.IDeserialisable
	{
		private const string BD_BOOSTER_ITEM_ID = "boosterItemId";
		private const string BD_TIMEOUTS_DESC = "timeoutsDesc";

		private static readonly Logger _log = Logger.get(typeof(BoosterDescription));

		/// <summary>
		/// Returns the count of the first entry whose window, nowTime plus 60 times its timeout,
		/// reaches completetime. If no window does, it returns the last entry's count. Example:
		/// nowTime 1000 with entries (10, 1) and (30, 2) gives windows ending at 1600 and 2800. A
		/// completetime of 2000 yields 2, and a completetime of 5000 also yields 2.
		/// </summary>
		public int getBoosterCountForCooldown(int completetime, int nowTime)
		{
			int lastCount = 0;
			int foundCount = 0;
			foreach (BoosterTimeoutDescription timeoutDesc in timeoutCounts)
			{
				lastCount = timeoutDesc.count;
				int timeoutEnd = nowTime + 60 * timeoutDesc.timeout;
				if (foundCount == 0 && completetime <= timeoutEnd)
				{
					foundCount = lastCount;
					break;
				}
			}
			// When the matching entry's count is 0, lastCount equals that same 0, so the result is
			// still that entry's count.
			return foundCount == 0 ? lastCount : foundCount;
		}

		public uint boosterItemId { get; private set; }
		public List<BoosterTimeoutDescription> timeoutCounts { get; private set; }

		public void Deserialize(Storage.CStorageFolder from, params object[] parameters)
		{
			boosterItemId = from.GetItemAsUInt(BD_BOOSTER_ITEM_ID);
			timeoutCounts = Storage.InfoListLoader<BoosterTimeoutDescription>.Load(from.GetFolder(BD_TIMEOUTS_DESC));
		}

		public void Serialize(Storage.CStorageFolder to, params object[] parameters)
		{
			to.AddItem(new Storage.CStorageUInt(BD_BOOSTER_ITEM_ID, boosterItemId));
			Storage.InfoListLoader<BoosterTimeoutDescription>.Save(timeoutCounts, BD_TIMEOUTS_DESC, string.Empty, to);
		}

		/// <summary>
		/// Requires a nonzero item id and at least one entry. Timeouts and counts must not decrease
		/// along the list, and since both start from 0, any negative value is rejected. Example:
		/// (10, 1), (30, 2) passes, while (30, 2), (10, 3) fails on the timeout.
		/// </summary>
		public bool checkData()
		{
			if (boosterItemId == 0u || timeoutCounts == null || timeoutCounts.Count == 0)
			{
				_log.ErrorA("Booster info not valid");
				return false;
			}
			int lastTimeout = 0;
			int lastCount = 0;
			foreach (BoosterTimeoutDescription timeoutDesc in timeoutCounts)
			{
				if (timeoutDesc.timeout < lastTimeout)
				{
					_log.ErrorA("Booster timeout {0} must be >= {1}, count = {2}", timeoutDesc.timeout, lastTimeout, timeoutDesc.count);
					return false;
				}
				if (timeoutDesc.count < lastCount)
				{
					_log.ErrorA("Booster count {0} must be >= {1}, timeout = {2}", timeoutDesc.count, lastCount, timeoutDesc.timeout);
					return false;
				}
				lastTimeout = timeoutDesc.timeout;
				lastCount = timeoutDesc.count;
			}
			return true;
		}
	}
}
