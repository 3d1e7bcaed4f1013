/*
 * Describes one base item template, read from a storage folder. load fills the fields, turning
 * enum-valued strings into values through lowercase-keyed dictionaries that the caller supplies.
 * It then checks per-type rules, for example that a Booster has both loot tables. Nested
 * ItemContent and EquipmentParamDecs entries are read by InfoListLoader from the "contents" and
 * "equip_params" subfolders. The content-type dictionary is passed to them as the first loader
 * parameter.
 */
using System;
using System.Text;
using System.Collections.Generic;

using Storage;
using Common.Logger;

namespace Loot
{
	using EquipmentItemDescription = SharedTypes.EquipmentItemDescription;

	// ====================================================================================================
	// ItemDesc
	// ====================================================================================================
	public class ItemDesc
	{
		static readonly Logger _log = Logger.get(typeof(ItemDesc));

		/// <summary>
		/// The message carries baseItemId, so it only identifies the item after load has set it.
		/// </summary>
		private void _errorFailedToLoad(string msg) { _log.ErrorA("Can't load item id="+baseItemId+": "+msg); }
		private void _errorFailedToLoadTemplate(string msg) { _log.ErrorA("Failed to load item template: "+msg); }

		public uint uid;
		public uint baseItemId;
		public string name;
		public string icon;

		public ItemDecl.ItemCategories	category;
		public ItemDecl.ItemTypes		type;
		public ItemDecl.ItemSubtypes	subtype;
		public UInt32 tier;
		public UInt32 heroLevel;
		public ItemDecl.ItemQuality	quality;
		public bool isBaseItem;
		public bool isQuestItem;
		public UInt32 abilityToCast;
		public UInt32 maxItemEndurance;

		public string textDescription;
		public string textDescription2;

		public string garmentModel;
		public string garmentType;
		public UInt32 containerSize;
		public UInt32 groupSize;

		public ItemDecl.ItemBinding	binding;
		public bool isAccountBinding;

		public int itemPrice;
		public bool isUsable;

		public string statName;
		public string statCategory;
		public string statSubCategory;

		public bool isGold;

		/// <summary>
		/// Both properties are constant: the limit is UInt64.MaxValue, so isCanBeStacked is true
		/// for every item.
		/// </summary>
		public UInt64 maxItemToStack { get { return UInt64.MaxValue; } }
		public bool isCanBeStacked { get { return 1 < this.maxItemToStack; } }

		public List<ItemContent> itemContents;

		public List<EquipmentParamDecs> equipmentParams;

		public uint value;

		public string comment;

		/// <summary>
		/// uid starts at UInt32.MaxValue until load reads the real one.
		/// </summary>
		public ItemDesc()
		{
			this.uid = UInt32.MaxValue;
		}

		// ----------------------------------------
		public string getNameTag() { return "item_system_"+baseItemId+"_name"; }
		public string getDescriptionTag() { return "item_system_"+baseItemId+"_description"; }
		public string getCommentTag() { return "item_system_"+baseItemId+"_comment"; }

		// ----------------------------------------
		public bool load(CStorageFolder folder,
			Dictionary<string, ItemDecl.ItemCategories> dictItemCategories,
			Dictionary<string, ItemDecl.ItemTypes> dictItemTypes,
			Dictionary<string, ItemDecl.ItemSubtypes> dictItemSubtypes,
			Dictionary<string, ItemDecl.ItemQuality> dictItemQuality,
			Dictionary<string, ItemDecl.ItemBinding> dictItemBinding,
			Dictionary<string, ItemDecl.ContentType> dictContentType)
		{
			// baseItemId is the same value as uid for every item loaded here.
			this.uid		= folder.GetItemAsUInt("uid");
			this.baseItemId	= this.uid;
			this.name		= folder.GetItemAsString("name");
			this.icon		= folder.GetItemAsString("icon");

			// Each _resolve call fails the whole load only when a string is present but unknown.
			// An absent string leaves the enum at its default value.
			if (!this._resolve(folder, "category", dictItemCategories, out this.category)) { return false; }
			if (!this._resolve(folder, "type", dictItemTypes, out this.type)) { return false; }
			if (!this._resolve(folder, "subtype", dictItemSubtypes, out this.subtype)) { return false; }

			this.tier = folder.GetItemAsUInt("tier");
			this.heroLevel = folder.GetItemAsUInt("hero_level");
			if (!this._resolve(folder, "quality", dictItemQuality, out this.quality)) { return false; }

			this.value = folder.GetItemAsUInt("value");

			this.isBaseItem = (0 != folder.GetItemAsInt("base", 0));
			this.isQuestItem = (0 != folder.GetItemAsInt("quest", 0));
			this.isUsable = (0 != folder.GetItemAsInt("is_usable", 0));
			this.abilityToCast = folder.GetItemAsUInt("ability", 0);
			this.maxItemEndurance = folder.GetItemAsUInt("max_endurance");

			this.textDescription = folder.GetItemAsString("description");
			this.textDescription2 = folder.GetItemAsString("description2");

			this.garmentModel = folder.GetItemAsString("garment_model");
			this.garmentType = folder.GetItemAsString("garment_type");
			// Container and group sizes default to 1 when absent, not 0.
			this.containerSize = folder.GetItemAsUInt("container_size", 1);
			this.groupSize = folder.GetItemAsUInt("group_size", 1);
			if (!this._resolve(folder, "binding", dictItemBinding, out this.binding)) { return false; }

			this.isAccountBinding = (0 != folder.GetItemAsInt("account_binding", 0));

			this.itemPrice = folder.GetItemAsInt("price", 0);

			this.statName = folder.GetItemAsString("st_name");
			this.statCategory = folder.GetItemAsString("st_category");
			this.statSubCategory = folder.GetItemAsString("st_subcategory");

			// isGold is set from the "real_price" key, not from "price".
			this.isGold = folder.GetItemAsInt("real_price", 0) != 0;

			this.itemContents = InfoListLoader<ItemContent>.Load(folder.GetFolder("contents"), dictContentType);

			this.equipmentParams = InfoListLoader<EquipmentParamDecs>.Load(folder.GetFolder("equip_params"), dictContentType);

			this.comment = folder.GetItemAsString("comment");

			// temp constraints
			if (type == ItemDecl.ItemTypes.Booster) {
				// A Booster needs exactly two contents, and the loop below requires one of them to
				// be Loot and the other LootP. Two Loot entries fail the second check.
				if ((null == this.itemContents) || (2 != this.itemContents.Count)) { _log.ErrorA("Booster must have exactly two loot tables assigned"); return false; }

				bool item = false; bool itemp = false;
				foreach (var it in this.itemContents) {
					item = item || (ItemDecl.ContentType.Loot == it.type);
					itemp = itemp || (ItemDecl.ContentType.LootP == it.type);
				}

				if (!item || !itemp) { _log.ErrorA("Booster must have both 'loot' and 'lootp'"); return false; }
			}

			if (type == ItemDecl.ItemTypes.Any) {
				// An Any container needs a contents list in which every entry is of content type
				// Item.
				if (null == this.itemContents) { _log.ErrorA("Any Container must contain at list one item"); return false; }

				foreach (var it in this.itemContents) {
					if (ItemDecl.ContentType.Item != it.type) { _log.ErrorA("Any Container must have only 'item'"); return false; }
				}
			}

			return true;
		}

		/// <summary>
		/// Matching is case-insensitive only because the dictionaries hold lowercase names and the
		/// value is lowered before lookup. An empty or missing value counts as "not set" and
		/// succeeds with default(T).
		/// </summary>
		private bool _resolve<T>(CStorageFolder folder, string strgElName, Dictionary<string, T> dict, out T value)
		{
			value = default(T);

			var strVal = folder.GetItemAsString(strgElName);
			if (string.IsNullOrEmpty(strVal))  { return true; } //not set

			if (!dict.TryGetValue(strVal.ToLower(), out value))
			{
				_errorFailedToLoad("item '"+strgElName+"' failed to resolve string value '"+strVal+"'");
				return false;
			}

			return true;
		}

		//
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder(256);

			if (!string.IsNullOrEmpty(this.name)) { sb.Append(this.name); }
			sb.Append(", Tier="+this.tier.ToString());

			return sb.ToString();
		}

		// ----------------------------------------
		internal uint tryGetCreatureUid(bool dropError)
		{
			UInt32 ret = UInt32.MaxValue;
			if ((ItemDecl.ItemCategories.Creature != this.category)||
				(null == this.itemContents)||(1 != this.itemContents.Count)||
				(ItemDecl.ContentType.Unit != this.itemContents[0].type)) {
				_log.Assert(!dropError, "Item is not creature");
				return ret;
			}

			if (1 != this.itemContents[0].count) {
				_log.Assert(!dropError, "Creature count must be = 1");
				return ret;
			}

			return this.itemContents[0].uid;
		}

		// ========================================
		public class ItemContent : Storage.IDeserialisable
		{
			static readonly Logger _log = Logger.get(typeof(ItemContent));

			public ItemDecl.ContentType type;
			public UInt32 uid = UInt32.MaxValue;
			public UInt32 count;

			public void Deserialize(CStorageFolder from, params object[] parameters)
			{
				// Needs the content-type dictionary as the first parameter, with exactly that
				// runtime type. Without it the entry keeps type default, uid MaxValue and count 0.
				if ((null == parameters)||(0 == parameters.Length)||(typeof(Dictionary<string, ItemDecl.ContentType>) != parameters[0].GetType())) {
					_log.ErrorA("Content type dictionary not set"); return;
				}
				var dictContentType = parameters[0] as Dictionary<string, ItemDecl.ContentType>;

				// On an unresolved type, uid and count are left unread.
				if (!Resolve(from, "type", dictContentType, out this.type)) { return; }

				this.uid = from.GetItemAsUInt("uid");
				this.count = from.GetItemAsUInt("count");
			}
			public void Serialize(CStorageFolder to, params object[] parameters) { throw new NotImplementedException(); }

			/// <summary>
			/// Same resolution rule as ItemDesc._resolve, logged through this class's own logger.
			/// </summary>
			public static bool Resolve<T>(CStorageFolder folder, string strgElName, Dictionary<string, T> dict, out T value)
			{
				value = default(T);

				string strVal = folder.GetItemAsString(strgElName);
				if (string.IsNullOrEmpty(strVal)) { return true; }	//not set

				if (!dict.TryGetValue(strVal.ToLower(), out value))
				{
					_log.ErrorA("item '" + strgElName + "' failed to resolve string value '" + strVal + "'");
					return false;
				}

				return true;
			}
		}

		// ========================================
		public class EquipmentParamDecs: Storage.IDeserialisable
		{
			const string EPD_TYPE = "type";
			const string EPD_PARAM = "param";
			const string EPD_RELATIVE = "relative";
			const string EPD_VALUE = "value";
			const string EPD_UNIT = "unit";
			const string EPD_GROUP = "group";

			public ItemDecl.EquipmentType type = ItemDecl.EquipmentType.Unknown;
			/// <summary>
			/// The raw parameter number is read as a hero or a unit parameter depending on type.
			/// </summary>
			private int _param = -1;
			public bool isPercent;
			public int value;
			public UInt32 unitId;
			public string group;

			/// <summary>
			/// Implemented explicitly, so it is reachable only through IDeserialisable, as
			/// InfoListLoader uses it. Keys are read as plain integers and cast straight to the
			/// enum.
			/// </summary>
			void Storage.IDeserialisable.Deserialize(CStorageFolder from, params object[] parameters)
			{
				this.type = (ItemDecl.EquipmentType)from.GetItemAsInt(EPD_TYPE);
				this._param = from.GetItemAsInt(EPD_PARAM);
				this.value = from.GetItemAsInt(EPD_VALUE);
				this.unitId = from.GetItemAsUInt(EPD_UNIT);
				this.isPercent = 0 != from.GetItemAsInt(EPD_RELATIVE);
				this.group = from.GetItemAsString(EPD_GROUP);
			}
			void Storage.IDeserialisable.Serialize(CStorageFolder to, params object[] parameters) { throw new NotImplementedException(); }

			/// <summary>
			/// Non-Hero types, including Unknown, report through getUnitParam; Hero types report
			/// only through getHeroParam.
			/// </summary>
			public ItemDecl.EquipmentHeroParam getHeroParam()	{ return (ItemDecl.EquipmentType.Hero == type)? (ItemDecl.EquipmentHeroParam)this._param: ItemDecl.EquipmentHeroParam.Unknown; }
			public ItemDecl.EquipmentUnitParam getUnitParam()	{ return (ItemDecl.EquipmentType.Hero != type)? (ItemDecl.EquipmentUnitParam)this._param: ItemDecl.EquipmentUnitParam.Unknown; }
		}
	}
}; //namespace Loot
