/*
 * Loads every base item template and the equipment slot layout, and answers lookups on them.
 * loadItemsFromData reads the items file, and loadTemplatesFromStorageFolder parses each item
 * folder into an ItemDesc through _loadItems. That method also builds a uid dictionary and a
 * tier/type list holding one item per subtype. The equipment file is then handed to
 * EquipmentDescription, which resolves slot item types with the same lowercase enum dictionaries.
 * Items whose folder has a "triggers" subfolder also get an EnergyItemDesc keyed by uid.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Common.Logger;
using Storage;
using Loot;
using Protocol;

using EquipmentItemDescription = SharedTypes.EquipmentItemDescription;

namespace Loot
{
	/// <summary>
	/// Maps slot ids to EquipmentSlotDesc entries. It keeps a back reference to the collection to
	/// build the item-type dictionary and to look up items.
	/// </summary>
	public class EquipmentDescription
	{
		private static readonly Logger _log = Logger.get(typeof(EquipmentDescription));

		private Dictionary<uint, EquipmentSlotDesc> _desc;
		private ItemsCollection _itemCollection;

		public EquipmentDescription(ItemsCollection itemCollection)
		{
			_itemCollection = itemCollection;
		}

		/// <summary>
		/// Finds the slot through getSlotIdByType. When no slot lists the type, the lookup key is
		/// UInt32.MaxValue and the result is normally null.
		/// </summary>
		public EquipmentSlotDesc getSlotDesc(ItemDecl.ItemTypes type)
		{
			EquipmentSlotDesc retVal;
			_desc.TryGetValue(getSlotIdByType(type), out retVal);

			return retVal;
		}

		/// <summary>
		/// Returns the first slot, in dictionary enumeration order, whose type list contains the
		/// type, or UInt32.MaxValue when none does.
		/// </summary>
		public uint getSlotIdByType(ItemDecl.ItemTypes type)
		{
			foreach (var id in _desc.Keys)
			{
				if (_desc[id].itemTypes.Contains(type))
				{
					return id;
				}
			}

			return UInt32.MaxValue;
		}

		public void Deserialize(CStorageFolder from)
		{
			var equipmentSlotsFolder = from.GetFolderMustPresent("equipment_slots");

			if (null == equipmentSlotsFolder)
			{
				_log.ErrorA("Wrong data structure");
				return;
			}

			// resolving item types
			Dictionary<string, ItemDecl.ItemTypes> dictItemTypes;
			// Reuses the collection's enum dictionary builder so slot files resolve names exactly
			// as item files do.
			_itemCollection._fillDictionaryOverEnum(typeof(ItemDecl.ItemTypes), out dictItemTypes);
			if (null == dictItemTypes)
			{
				_log.ErrorA("Can't create item types dictionary");
				return;
			}

			// Slot descriptions are keyed by their getUid, which is the slotId read from each slot
			// folder.
			_desc = InfoDictionaryLoader<EquipmentSlotDesc>.Load(equipmentSlotsFolder, dictItemTypes);
			if (null == _desc)
			{
				_log.ErrorA("Equipment description is null");
			}
		}

		public bool hasSlotId(uint slotId)
		{
			if (slotId == UInt32.MaxValue)
			{
				return false;
			}

			return _desc.ContainsKey(slotId);
		}

		/// <summary>
		/// A slot counts as active only when it exists and its "enable" flag was set.
		/// </summary>
		public bool hasActiveSlotId(uint slotId)
		{
			if (slotId == UInt32.MaxValue)
			{
				return false;
			}

			EquipmentSlotDesc slot = null;

			if (!_desc.TryGetValue(slotId, out slot) || slot == null)
			{
				return false;
			}



			return slot.enable;
		}

		/// <summary>
		/// False when the slot is unknown, the item is unknown, or the item is not in the Equipment
		/// category. Otherwise the result is whether the slot lists the item's type.
		/// </summary>
		public bool checkSlotItemType(uint slotId, uint itemId)
		{
			bool retVal = false;
			EquipmentSlotDesc slot = null;

			if (!_desc.TryGetValue(slotId, out slot) || slot == null)
			{
				return retVal;
			}

			var itemDesc = _itemCollection.getItemDefaults(itemId);

			if (itemDesc != null &&
			    itemDesc.category == ItemDecl.ItemCategories.Equipment)
			{
				retVal = slot.itemTypes.Exists((type) => { return type == itemDesc.type; });
			}

			return retVal;
		}

		/// <summary>
		/// Appends an empty description for every known slot id not already in the list, so callers
		/// get one entry per slot. Returns true only if something was added.
		/// </summary>
		public bool addNewEquipmentSlots(List<EquipmentItemDescription> items)
		{
			bool retVal = false;
			if (items == null)
			{
				return retVal;
			}

			foreach (var slotId in _desc.Keys)
			{
				bool existInList = items.Exists((item) => { return (item.slotId == slotId);});

				if (existInList)
				{
					continue;
				}

				var newItem = new EquipmentItemDescription();
				newItem.slotId = slotId;
				items.Add(newItem);

				retVal = true;
			}

			return retVal;
		}
	}

	/// <summary>
	/// One equipment slot read from a folder: its name is the folder's name, and its uid is the
	/// slotId value.
	/// </summary>
	public class EquipmentSlotDesc : IDeserialisable, IUid
	{
		private static readonly Logger _log = Logger.get(typeof(EquipmentSlotDesc));
		public readonly List<ItemDecl.ItemTypes> itemTypes = new List<ItemDecl.ItemTypes>();

		public string name { get; private set; }

		public bool enable { get; private set; }

		public uint slotId { get; private set; }

		public uint getUid()
		{
			return this.slotId;
		}

		public void Deserialize(CStorageFolder from, params object[] parameters)
		{
			name = from.Name;
			enable = from.GetItemAsBool("enable");
			slotId = from.GetItemAsUInt("slotId");

			var itemTypesFolder = from.GetFolderMustPresent("item_types");

			if (null == itemTypesFolder)
			{
				_log.ErrorA("Wrong data structure");
				return;
			}

			// The first parameter must be the lowercase item-type dictionary built by
			// _fillDictionaryOverEnum.
			if (parameters.Length < 1)
			{
				_log.ErrorA("Wrong parameters count");
				return;
			}

			var _dictItemTypes = (Dictionary<string, ItemDecl.ItemTypes>) parameters[0];

			if (null == _dictItemTypes)
			{
				_log.ErrorA("Wrong parameter type");
				return;
			}

			// Clearing first makes a repeated Deserialize replace the type list instead of
			// appending to it.
			itemTypes.Clear();

			foreach (var itemVal in itemTypesFolder.Items.Items)
			{
				ItemDecl.ItemTypes val = ItemDecl.ItemTypes.Undefined;

				string strVal = itemVal.asString();
				// An unknown or Undefined type stops reading. Types resolved before it stay in the
				// list.
				if (!_dictItemTypes.TryGetValue(strVal.ToLower(), out val))
				{
					_log.ErrorA("Failed to resolve string value '" + name + "'");
					return;
				}

				if (val == ItemDecl.ItemTypes.Undefined)
				{
					_log.ErrorA("Undefined item type");
					return;
				}

				itemTypes.Add(val);
			}
		}

		public void Serialize(CStorageFolder to, params object[] parameters)
		{
			throw new System.NotImplementedException();
		}
	}

	/// <summary>
	/// Only one instance is expected: each constructor call replaces the static "the" instance.
	/// </summary>
	public class ItemsCollection
	{
		public List<ItemDesc> itemDefaults { get; private set; }
		/// <summary>
		/// Filled by loadTemplatesFromStorageFolder and keyed by uid. For duplicate uids only the
		/// first item is kept here, while both stay in the lists.
		/// </summary>
		public Dictionary<UInt32, ItemDesc> dictItemDefaults { get; private set; }    // copy of itemDefaults sorted by Id
		public List<ItemDesc> itemTypeDefaults { get; private set; }    //items only list

		public const uint MAX_TIER_NUMBER = 10;
		/// <summary>
		/// Outer index is tier 0..MAX_TIER_NUMBER and middle index is the integer item type. The
		/// inner list holds at most one item per subtype and is null until the first item arrives.
		/// </summary>
		private List<List<List<ItemDesc>>> _itemTypeDefaultsIndexed;    //itemTypeDefaults indexed by tier and subtype (single element indexing)

		public const string ITEMS_FILE_NAME = "items";
		public const string DESC_FILE_NAME = "equipment_desc";

		private EquipmentDescription _equipmentDesc;

		/// <summary>
		/// Energy descriptions of the items whose folder in the items data holds energy triggers,
		/// keyed by item uid.
		/// </summary>
		private Dictionary<UInt32, EnergyItemDesc> _energyItemDescs;
		private const string ENERGY_TRIGGERS_NAME = "triggers";

		private static readonly Logger _log = Logger.get(typeof(ItemsCollection));

		// --------------------------------------------------
		private static ItemsCollection _singleton = null;
		public static ItemsCollection the { get { return _singleton; } }
		public ItemsCollection() { _singleton = this; _equipmentDesc = new EquipmentDescription(this); }

		public EquipmentDescription getEquipmentDescription()
		{
			return _equipmentDesc;
		}

		// --------------------------------------------------
		//load from data path
		public void loadItemsFromData(string dataPath)
		{
			var folder = new CStorageFolder();

			// filling itemDefaults
			if (!CStorageSerializer.loadFromFile(dataPath + ItemsCollection.ITEMS_FILE_NAME + "/" + ItemsCollection.ITEMS_FILE_NAME + ".xml", folder, true, false))
			{
				_log.Fatal("Fatal error while reading file '{0}'", ITEMS_FILE_NAME);
			}
			var rootFolder = folder.GetFolderMustPresent(ITEMS_FILE_NAME);
			loadTemplatesFromStorageFolder(rootFolder);

			// filling equipment description
			folder = new CStorageFolder();

			// The equipment description sits directly under dataPath as equipment_desc.xml.
			if (!CStorageSerializer.loadFromFile(dataPath + ItemsCollection.DESC_FILE_NAME + ".xml", folder, false, false))
			{
				_log.Fatal("Fatal error while reading file '{0}'", DESC_FILE_NAME);
			}

			loadEquipmentDescription(folder);
		}

		internal void loadEquipmentDescription(CStorageFolder folder)
		{
			_equipmentDesc.Deserialize(folder);
		}

		// --------------------------------------------------
		public void loadTemplatesFromStorageFolder(CStorageFolder itemsFolder)
		{
			itemDefaults = new List<ItemDesc>();
			itemTypeDefaults = new List<ItemDesc>();
			_energyItemDescs = new Dictionary<UInt32, EnergyItemDesc>();

			// fill item descs from storage folder
			// read itemDefaults
			this._loadItems(itemsFolder);

			// fill item type lists
			int itemTypesCnt = Enum.GetValues(typeof (ItemDecl.ItemTypes)).Length;
			// Index sizes are MAX_TIER_NUMBER + 1 tiers by the number of ItemTypes values. Items
			// with a larger tier are skipped below without a log entry.
			this._itemTypeDefaultsIndexed = new List<List<List<ItemDesc>>>((int) ItemsCollection.MAX_TIER_NUMBER + 1);
			for (uint tierIndex = 0; tierIndex <= ItemsCollection.MAX_TIER_NUMBER; tierIndex++)
			{
				var list = new List<List<ItemDesc>>(itemTypesCnt);
				for (int itemTypeIndex = 0; itemTypeIndex < itemTypesCnt; itemTypeIndex++)
				{
					list.Add(null);
				}
				this._itemTypeDefaultsIndexed.Add(list);
			}

			this.dictItemDefaults = new Dictionary<UInt32, ItemDesc>();
			foreach (var itemDesc in this.itemDefaults)
			{
				this._dictAddChecked(this.dictItemDefaults, itemDesc.uid, itemDesc);
				this.itemTypeDefaults.Add(itemDesc);
			}

			// itemTypeDefaults holds every loaded item, and each is indexed here by tier, type
			// and subtype.
			foreach (var item in this.itemTypeDefaults)
			{
				if (item.tier >= this._itemTypeDefaultsIndexed.Count)
				{
					continue;
				}
				var itemTypeIndex = (Int32) item.type;
				// The cast uses the enum's numeric value, so a value outside 0..count-1 cannot be
				// indexed and is logged instead.
				if ((itemTypeIndex < 0) || (itemTypeIndex >= itemTypesCnt))
				{
					_log.ErrorA(ToString() + "item type " + itemTypeIndex + " is out of range.");
					continue;
				}

				var itemList = this._itemTypeDefaultsIndexed[(int) item.tier][itemTypeIndex];
				if (null == itemList)
				{
					itemList = new List<ItemDesc>();
					this._itemTypeDefaultsIndexed[(int) item.tier][itemTypeIndex] = itemList;
				}

				// Only the first item of a tier/type/subtype triple is indexed. For example, two
				// tier-3 items of the same type and subtype leave the second out of
				// getItemDefaults(tier, type, subtype) but still in itemTypeDefaults.
				bool isAdd = true;
				for (int j = 0; j < itemList.Count; j++)
				{
					if (itemList[j].subtype == item.subtype)
					{
						isAdd = false;
						break;
					}
				}

				if (isAdd)
				{
					itemList.Add(item);
				}
				else
				{
					_log.ErrorA(
						ToString() + "item type '" + item.type + "', subtype='" + item.subtype + "', tier=" + item.tier +
						" have been registered already.");
				}
			}

			if (_log.IsDebugEnabled)
			{
				_log.Debug("Loaded  base items, count={0}", this.itemDefaults.Count);
			}
		}

		// --------------------------------------------------
		// get base template of item with specified Id
		public ItemDesc getItemDefaults(UInt32 itemId)
		{
			ItemDesc item;
			dictItemDefaults.TryGetValue(itemId, out item);
			return item;
		}

		/// <summary>
		/// tier must be within 0..MAX_TIER_NUMBER, since the index list is accessed directly.
		/// </summary>
		public ItemDesc getItemDefaults(UInt32 tier, ItemDecl.ItemTypes itemType, ItemDecl.ItemSubtypes itemSubtype)
		{
			var itemList = _itemTypeDefaultsIndexed[(int) tier][(int) itemType];
			if (null != itemList)
			{
				for (int i = 0; i < itemList.Count; i++)
				{
					if (itemList[i].subtype == itemSubtype) { return itemList[i]; }
				}
			}
			return null;
		}

		/// <summary>
		/// Returns false and a null description for an item without energy.
		/// </summary>
		public bool GetEnergyDescription(UInt32 itemId, out EnergyItemDesc energyItemDesc)
		{
			energyItemDesc = null;
			if (_energyItemDescs == null)
				return false;
			return _energyItemDescs.TryGetValue(itemId, out energyItemDesc);
		}

		// ---------------------------------------- static
		public static bool assertItemType(ItemDesc itemDesc, ItemDecl.ItemTypes itemType)
		{
			if (_assertItemDescIsNull(itemDesc))
			{
				if (itemDesc.type != itemType)
				{
					_log.ErrorA("Unexpected ItemType={0} for item id={1}, caller expected {2}", itemDesc.type,
						itemDesc.baseItemId, itemType);
					return false;
				}
			}
			return true;
		}

		public static bool assertItemSubtype(ItemDesc itemDesc, ItemDecl.ItemSubtypes itemSubtype)
		{
			if (_assertItemDescIsNull(itemDesc))
			{
				if (itemDesc.subtype != itemSubtype)
				{
					_log.ErrorA("Unexpected ItemSubtype={0} for item id={1}, caller expected {2}", itemDesc.subtype,
						itemDesc.baseItemId, itemSubtype);
					return false;
				}
			}
			return true;
		}

		private static bool _assertItemDescIsNull(ItemDesc itemDesc)
		{
			if (null == itemDesc)
			{
				_log.ErrorA("Item desc is null");
				return false;
			}
			return true;
		}

		// --------------------------------------------------
		private void _loadItems(CStorageFolder rootFolder)
		{
			// One lowercase name-to-value dictionary per enum, built once and shared by every item
			// in the folder.
			Dictionary<string, ItemDecl.ItemCategories> dictItemCategories;
			this._fillDictionaryOverEnum(typeof (ItemDecl.ItemCategories), out dictItemCategories);

			Dictionary<string, ItemDecl.ItemTypes> dictItemTypes;
			this._fillDictionaryOverEnum(typeof (ItemDecl.ItemTypes), out dictItemTypes);

			Dictionary<string, ItemDecl.ItemSubtypes> dictItemSubtypes;
			this._fillDictionaryOverEnum(typeof (ItemDecl.ItemSubtypes), out dictItemSubtypes);

			Dictionary<string, ItemDecl.ItemQuality> dictItemQuality;
			this._fillDictionaryOverEnum(typeof (ItemDecl.ItemQuality), out dictItemQuality);

			Dictionary<string, ItemDecl.ItemBinding> dictItemBinding;
			this._fillDictionaryOverEnum(typeof (ItemDecl.ItemBinding), out dictItemBinding);

			Dictionary<string, ItemDecl.ContentType> dictContentType;
			this._fillDictionaryOverEnum(typeof (ItemDecl.ContentType), out dictContentType);

			Dictionary<string, ItemDecl.TriggerEventType> dictTriggerEvents;
			this._fillDictionaryOverEnum(typeof (ItemDecl.TriggerEventType), out dictTriggerEvents);

			Dictionary<string, ItemDecl.EnergyChangeConditionType> dictEnergyConditions;
			this._fillDictionaryOverEnum(typeof (ItemDecl.EnergyChangeConditionType), out dictEnergyConditions);

			Dictionary<string, ItemDecl.Operand> dictOperands;
			this._fillDictionaryOverEnum(typeof (ItemDecl.Operand), out dictOperands);

			foreach (var item in rootFolder.Items)
			{
				// Non-folder entries under the root are ignored.
				var folder = item as CStorageFolder;
				if (null == folder) continue;

				var newItem = new ItemDesc();

				if (newItem.load(folder, dictItemCategories, dictItemTypes,
					dictItemSubtypes, dictItemQuality, dictItemBinding, dictContentType)) {
					this.itemDefaults.Add(newItem);

					// An item with energy keeps its energy data (uid, maxEnergy, startEnergy,
					// triggers, limit effects, evolve settings) in its own folder.
					if (null != folder.GetFolder(ENERGY_TRIGGERS_NAME))
					{
						var energyDesc = new EnergyItemDesc();
						// An energy description is loaded only for items that themselves loaded
						// successfully. A duplicate energy uid is logged and the first is kept.
						if (energyDesc.load(folder, dictTriggerEvents, dictEnergyConditions, dictOperands))
							this._dictAddChecked(this._energyItemDescs, energyDesc.uid, energyDesc);
						else
							_log.ErrorA("Failed to load energy desc of item id=" + newItem.uid + ".");
					}
				}
				else
				{
					_log.ErrorA("Failed to load item desc.");
				}
			}
		}

		// --------------------------------------------------
		private static void _warnUnknownAttr(string fileName, string attrName)
		{
			_log.Error("Unknown attribute '" + attrName + "' in file '" + fileName + "'");
		}

		// --------------------------------------------------
		public void _fillDictionaryOverEnum<T>(Type enumType, out Dictionary<string, T> dict)
		{
			dict = new Dictionary<string, T>();
			string[] enumNames = Enum.GetNames(enumType);
			System.Array enumValues = Enum.GetValues(enumType);
			for (int i = 0; i < enumNames.Length; ++i)
			{
				var enumValue = enumValues.GetValue(i);
				dict.Add(enumNames[i].ToLower(), (T) enumValue);
			}
		}

		/// <summary>
		/// Adds the box as a base item, or refreshes the item of the same uid that an earlier call
		/// added.
		/// </summary>
		public void addCustomLotteryBox(SharedTypes.CustomLotteryBox box)
		{
			// Does nothing before templates are loaded. A new box goes into itemDefaults and the
			// uid dictionary but not into itemTypeDefaults or the tier index.
			if (box == null || dictItemDefaults == null)
				return;

			ItemDesc desc;
			if (dictItemDefaults.TryGetValue(box.uid, out desc))
			{
				box.merge(desc);
				return;
			}

			desc = box.getItemDesc();
			itemDefaults.Add(desc);
			dictItemDefaults.Add(desc.uid, desc);
		}

		/// <summary>
		/// Keeps the first value for a key, logs the clash and returns false.
		/// </summary>
		private bool _dictAddChecked<TKey, TValue>(Dictionary<TKey, TValue> dict, TKey key, TValue value)
		{
			TValue v;
			if (dict.TryGetValue(key, out v))
			{
				_log.ErrorA(ToString() + "dictionary already contains item '" + value.ToString() + "'");
				return false;
			}

			dict.Add(key, value);
			return true;
		}
	}
}
