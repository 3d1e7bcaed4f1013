/*
 * Loads collection templates from a storage folder tree and answers lookups over them.
 * Manager.load, or loadDataForClientCode which fetches the folder from ResourceLoader, walks each
 * child folder. A fresh ItemCollectionTemplate validates and fills itself from that child, and the
 * manager keeps it in a static dictionary keyed by templateId when neither its id nor its
 * group/position pair is already taken. A static isInit flag gates the accessors and turns later
 * load calls into no-ops once it is set. Each template holds its component list read through
 * ComponentData, which containsItem searches by itemId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logger;
using Storage;

namespace ItemsCollections
{
	public class ItemCollectionTemplate
	{
		private static readonly Logger _log = Logger.get(typeof(ItemCollectionTemplate));
		public int templateId  { get; private set; }
		public string group { get; private set; }
		public uint minPlayerLevel { get; private set; }
		public int position { get; private set; }
		
		/// <summary>
		/// Stays null until deserialize reaches the component step, and is partly filled if that
		/// step fails midway.
		/// </summary>
		public List<ComponentData> listItems { get; private set; }
		public uint collectionItemId { get; private set; }
		public uint collectionItemCount { get; private set; }
		public uint specialCollectionItemId { get; private set; }
		public uint specialCollectionItemCount { get; private set; }
		public float specialCollectionItemChance { get; private set; }
		
		/// <summary>
		/// Fields start at the same sentinels that deserialize uses as missing-value defaults (-1,
		/// empty, 0, uint.MaxValue). A template that was never deserialized, or whose deserialize
		/// stopped early, therefore still shows which fields were never read.
		/// </summary>
		public ItemCollectionTemplate()
		{
			templateId = -1;
			group = string.Empty;
			position = -1;
			minPlayerLevel = 0;
			listItems = null;
			collectionItemId = uint.MaxValue;
			collectionItemCount = 0;
			specialCollectionItemId = uint.MaxValue;
			specialCollectionItemCount = 0;
			specialCollectionItemChance = 0;
		}
		
		private const string _TEMPLATE_ID = "template_id";
		private const string _GROUP = "group";
		private const string _POSITION = "position";
		private const string _MIN_PLAYER_LEVEL = "min_player_level";
		private const string _LIST_ITEMS = "list_items";
		private const string _COLLECTION_ITEM_ID = "collection_item_id";
		private const string _COLLECTION_ITEM_COUNT = "collection_item_count";
		private const string _SPECIAL_COLLECTION_ITEM_ID = "special_collection_item_id";
		private const string _SPECIAL_COLLECTION_ITEM_COUNT = "special_collection_item_count";
		private const string _SPECIAL_COLLECTION_ITEM_CHANCE = "special_collection_item_chance";
		
		/// <summary>
		/// Reads and validates fields in a fixed order and returns false at the first bad one after
		/// logging it. On failure, the fields read before it keep their new values and the rest
		/// keep the constructor's. A stored value equal to its sentinel default is rejected just
		/// like a missing one: template_id -1, a position below 0, min_player_level 0,
		/// collection_item_id uint.MaxValue or collection_item_count 0 all fail.
		/// </summary>
		public bool deserialize(CStorageFolder folder)
		{
			//
			// templateId
			//
			templateId = folder.GetItemAsInt(_TEMPLATE_ID, -1);
			if (-1 == templateId)
			{
				_badItem(_TEMPLATE_ID, templateId.ToString());
				return false;
			}
			//
			// group
			//
			group = folder.GetItemAsString(_GROUP, string.Empty);
			if (string.IsNullOrEmpty(group))
			{
				_badItem(_GROUP, string.Empty);
				return false;
			}
			//
			// position
			//
			position = folder.GetItemAsInt(_POSITION, -1);
			if (position < 0)
			{
				_badItem(_POSITION, position.ToString());
				return false;
			}
			//
			// minPlayerLevel
			//
			minPlayerLevel = folder.GetItemAsUInt(_MIN_PLAYER_LEVEL, 0);
			if (0 == minPlayerLevel)
			{
				_badItem(_MIN_PLAYER_LEVEL, minPlayerLevel.ToString());
				return false;
			}
			//
			// collectionItemId
			//
			collectionItemId = folder.GetItemAsUInt(_COLLECTION_ITEM_ID, uint.MaxValue);
			if (uint.MaxValue == collectionItemId)
			{
				_badItem(_COLLECTION_ITEM_ID, collectionItemId.ToString());
				return false;
			}
			//
			// collectionItemCount
			//
			collectionItemCount = folder.GetItemAsUInt(_COLLECTION_ITEM_COUNT, 0);
			if (0 == collectionItemCount)
			{
				_badItem(_COLLECTION_ITEM_COUNT, collectionItemCount.ToString());
				return false;
			}
			
			//
			// specialCollectionItemId
			//
			specialCollectionItemId = folder.GetItemAsUInt(_SPECIAL_COLLECTION_ITEM_ID, uint.MaxValue);
			// The special item is optional: without an id, its count and chance are zeroed. With
			// an id, both a non-zero count and a numeric chance become required.
			if (uint.MaxValue == specialCollectionItemId)
			{
				// определим default-параметры, т.к. item is optional
				specialCollectionItemCount = 0;
				specialCollectionItemChance = 0;
			} else
			{
				//
				// specialCollectionItemCount
				//
				specialCollectionItemCount = folder.GetItemAsUInt(_SPECIAL_COLLECTION_ITEM_COUNT, 0);
				if (0 == specialCollectionItemCount)
				{
					_badItem(_SPECIAL_COLLECTION_ITEM_COUNT, specialCollectionItemCount.ToString());
					return false;
				}
				//
				// specialCollectionItemChance
				//
				specialCollectionItemChance = folder.GetItemAsFloat(_SPECIAL_COLLECTION_ITEM_CHANCE, float.NaN);
				if (float.IsNaN(specialCollectionItemChance))
				{
					_badItem(_SPECIAL_COLLECTION_ITEM_CHANCE, specialCollectionItemChance.ToString());
					return false;
				}
				// An out-of-range chance is clamped rather than rejected: 1.5 becomes 1, -0.2
				// becomes 0, and 0.3 stays 0.3.
				if (specialCollectionItemChance < 0)
				{
					specialCollectionItemChance = 0;
				} else
				if (specialCollectionItemChance > 1)
				{
					specialCollectionItemChance = 1;
				}
			}
			
			//
			// list of items
			//
			var listItemsItems = folder.GetFolder(_LIST_ITEMS);
			// The component list is required and must hold at least one entry; a missing or empty
			// folder fails the whole template.
			if (null == listItemsItems)
			{
				_log.Error("ItemsCollections.ItemCollectionTemplate.deserialize(): Can't get floder name='{0}' from folder name-'{1}'", _LIST_ITEMS, folder.Name);
				return false;
			}
			int count = listItemsItems.Count;
			if (count <= 0)
			{
				_log.Error("ItemsCollections.ItemCollectionTemplate.deserialize(): zero count items in floder name='{0}'", folder.Name);
				return false;
			}
			
			listItems = new List<ComponentData>(count);
			for (int i = 0; i < count; i++)
			{
				// Each entry must itself be a folder that ComponentData accepts. One bad entry
				// fails the whole template and leaves listItems holding only the entries added
				// before it.
				var szFolder = listItemsItems.GetItem(i) as CStorageFolder;
				if (null == szFolder)
				{
					_log.Error("ItemsCollections.ItemCollectionTemplate.deserialize(): Can't cast item index={0} to 'CStorageFolder' in floder name='{1}'", i, listItemsItems.Name);
					return false;
				}
				var userItem = new ComponentData();
				if (!userItem.deserialize(szFolder))
				{
					_log.Error("ItemsCollections.ItemCollectionTemplate.deserialize(): Error deserialize item (name='{0}', index={1}) in folder name='{2}')", szFolder.Name, i, listItemsItems.Name);
					return false;
				}
				// Component itemIds must be unique within a template; the check scans the entries
				// already added.
				if (null != listItems.Find(id => id.itemId == userItem.itemId))
				{
					_log.Error("ItemsCollections.ItemCollectionTemplate.deserialize(): Collection component (itemId={0}) already contains in list, index={1}) in folder name='{2}'", userItem.itemId, i, listItemsItems.Name);
					return false;
				}
				
				listItems.Add(userItem);
			}
			
			// Reaching this line means every entry was added and count was positive, so the result
			// is true.
			return (listItems.Count > 0);
		}
		
		public bool containsItem(uint itemId)
		{
			ComponentData component = null;
			return containsItem(itemId, out component);
		}
		
		/// <summary>
		/// Linear search by itemId. It returns false with component null when listItems was never
		/// filled, and otherwise returns the first match, which is the only one because deserialize
		/// rejects duplicates.
		/// </summary>
		public bool containsItem(uint itemId, out ComponentData component)
		{
			component = null;
			if (null != listItems)
			{
				component = listItems.Find(it => (itemId == it.itemId));
			}
			return (null != component);
		}
		
		private void _badItem(string name, string val)
		{
			_log.Error("ItemsCollections.ItemCollectionTemplate.deserialize(): Incorrect value (item name='{0}', val='{1}')", name, val);
		}
	}
	
	//
	// список 'ItemCollectionTemplate'
	//
	public static class Manager
	{
		private static readonly Logger _log = Logger.get(typeof(global::ItemsCollections.Manager));
		
		// список всех 'ItemCollectionTemplate'
		private static Dictionary<int, ItemCollectionTemplate> _listAllTemplates = null;
		
		/// <summary>
		/// Set only by load, and only to the result of _deserialize, so once true it stays true.
		/// While it is false, the accessors log an error and return null or false.
		/// </summary>
		public static bool isInit { get; private set; }
		
		static Manager()
		{
			isInit = false;
		}
		
		/// <summary>
		/// Each read builds a new list from the dictionary values, so callers can reorder or edit
		/// it without touching the manager's dictionary. It is null before a load succeeds.
		/// </summary>
		public static List<ItemCollectionTemplate> Templates
		{
			get
			{
				return isInit ? _listAllTemplates.Values.ToList<ItemCollectionTemplate>() : null;
			}
		}
		
		public static bool hasCollectionTemplate(int collectionTemplateId)
		{
			if (!isInit)
			{
				_log.Error("ItemsCollections.Manager.hasCollectionTemplate(): Error, list 'item collection templates' not inited.");
				return false;
			}
			return _listAllTemplates.ContainsKey(collectionTemplateId);
		}
		
		/// <summary>
		/// Returns null both when nothing is loaded and when the id is unknown, and logs either
		/// case. Use hasCollectionTemplate to test for an id without logging a miss.
		/// </summary>
		public static ItemCollectionTemplate getCollectionTemplate(int collectionTemplateId)
		{
			if (!isInit)
			{
				_log.Error("ItemsCollections.Manager.getCollectionTemplate(): Error, list 'item collection templates' not inited.");
				return null;
			}
			ItemCollectionTemplate template = null;
			if (!_listAllTemplates.TryGetValue(collectionTemplateId, out template))
			{
				_log.Error("ItemsCollections.Manager.getCollectionTemplate(): templateId={0} not found.", collectionTemplateId);
			}
			return template;
		}
		
		/// <summary>
		/// After a success, a second call returns true without reading the new folder. A failed
		/// load leaves isInit false, so a later call tries again and builds a new
		/// _listAllTemplates.
		/// </summary>
		public static bool load(CStorageFolder folder)
		{
			if (isInit)
			{
				return true;
			}
			if (null == folder)
			{
				_log.Error("ItemsCollections.Manager.load(): 'null == folder'");
				return false;
			}
			isInit = _deserialize(folder);
			if (!isInit)
			{
				_log.Error("ItemsCollections.Manager.load(): Error deserialize folder name='{0}'", folder.Name);
			}
			return isInit;
		}
		
		/// <summary>
		/// Bad children are logged and skipped instead of failing the load: a non-folder entry, a
		/// template whose deserialize fails, a repeated templateId, or a group/position pair
		/// already in use. The first valid template wins each id and each slot, so child order
		/// decides which duplicate survives. The load succeeds if at least one template was kept;
		/// for example, three children with one repeated id yield two templates and true.
		/// </summary>
		private static bool _deserialize(CStorageFolder folder)
		{
			int count = folder.Count;
			if (count <= 0)
			{
				_log.Error("ItemsCollections.Manager._deserialize(): zero items in folder name='{0}'", folder.Name);
				return false;
			}
			
			_listAllTemplates = new Dictionary<int, ItemCollectionTemplate>(count);
			for (int i = 0; i < count; i++)
			{
				var itemFolder = folder.GetItem(i) as CStorageFolder;
				var template = new ItemCollectionTemplate();
				if (null == itemFolder)
				{
					_log.Error("ItemsCollections.Manager._deserialize(): Can't cast item index={0} to 'CStorageFolder', folder name='{1}'", i, folder.Name);
				} else
				if (!template.deserialize(itemFolder))
				{
					_log.Error("ItemsCollections.Manager._deserialize(): Error deserialize item (name='{0}', index={1}) in folder name='{2}'", itemFolder.Name, i, folder.Name);
				} else
				if (_listAllTemplates.ContainsKey(template.templateId))
				{
					_log.Error("ItemsCollections.Manager._deserialize(): Template id={0} already present", template.templateId);
				} else
				if (_checkPosition(template))
				{
					_listAllTemplates.Add(template.templateId, template);
				}
			}
			return (_listAllTemplates.Count > 0);
		}
		
		/// <summary>
		/// Compares the new template with every template accepted so far and rejects it when one
		/// has the same group (String.Compare returns 0) and the same position. Templates in
		/// different groups may share a position.
		/// </summary>
		private static bool _checkPosition(ItemCollectionTemplate template)
		{
			foreach (var item in _listAllTemplates)
			{
				if ((0 == String.Compare(item.Value.group, template.group))
						&& (item.Value.position == template.position))
				{
					_log.Error("ItemsCollections.Manager._checkPosition(): Dublicate template position, group='{0}', id1={1}, id2={2}", template.group, template.templateId, item.Value.templateId);
					return false;
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// Fetches the folder from ResourceLoader and hands it to load; a null folder is logged and
		/// returns false without touching isInit.
		/// </summary>
		public static bool loadDataForClientCode()
		{
			CStorageFolder data = ResourceLoader.getItemCollectionTemplates();
			if (null == data)
			{
				_log.Error("Can't get 'item collection templates' data.");
				return false;
			}
			return load(data);
		}
	} // public static class Manager
} // namespace ItemsCollections
