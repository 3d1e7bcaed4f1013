/*
 * Describes map nodes read from storage and writes them back. NodeContainer loads its
 * NodeDescription dictionary through InfoDictionaryLoader and saves it the same way. Each
 * NodeDescription reads scalar items directly and nested lists through InfoListLoader; two of
 * those element types, NodeArmyInfo and NodeArenaInfo, derive from the chance-weighted ChanceItem.
 * Deserialize also builds derived data (nonQuestArmies and nonQuestProbsSum) that Serialize does
 * not write, so it is rebuilt on each load. CastleNodeDescription makes readers of label see a
 * fixed string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common;
using Storage;

namespace Logic
{
	public static class NodeActivityFlags
	{
		public static uint LOCK_BY_CONDITION    = CFlags.sSetBit(1);
		public static uint LOCK_BY_FRIENDS      = CFlags.sSetBit(2);
		public static uint LOCK_CAN_BUY_UNLOCK  = CFlags.sSetBit(3);
	}
	
	public class NodeContainer : System.Collections.IEnumerable
	{
		const string NC_NODE_FLD_NAME = "kmpnt";

		/// <summary>
		/// Keyed by node uid; Deserialize swaps in a new dictionary rather than refilling this one.
		/// </summary>
		Dictionary<uint, NodeDescription> _items = new Dictionary<uint, NodeDescription>();

		public NodeContainer()
		{
		}

		public Dictionary<uint, NodeDescription> Nodes
		{
			get { return _items; }
		}

		/// <summary>
		/// Clears the current dictionary before replacing it, so a caller still holding the old
		/// Nodes reference sees it empty rather than stale.
		/// </summary>
		public void Deserialize(CStorageFolder from)
		{
			_items.Clear();

			_items = InfoDictionaryLoader<NodeDescription>.Load(from);
		}

		public void Serialize(CStorageFolder to, string folderName)
		{
			InfoDictionaryLoader<NodeDescription>.Save(_items, folderName, NC_NODE_FLD_NAME, to);
		}

		/// <summary>
		/// Enumerates the dictionary itself, so foreach over a NodeContainer yields
		/// KeyValuePair&lt;uint, NodeDescription&gt; items rather than NodeDescription. Use
		/// Nodes.Values to get the descriptions.
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		public NodeDescription getNodeInfo(uint uid)
		{
			NodeDescription desc = null;
			_items.TryGetValue(uid, out desc);
			return desc;
		}

		/// <summary>
		/// Linear scan that returns the first node, in dictionary order, whose tag equals nodeTag,
		/// or null when none matches.
		/// </summary>
		public NodeDescription getNodeInfo(string nodeTag)
		{
			foreach (var node in _items.Values)
			{
				if (nodeTag == node.tag)
				{
					return node;
				}
			}
			return null;
		}
	}

	/*
		 * из item’а с тэгом kmn – это название ноды
		 * из item’а с тэгом kmi – это иконка ноды
		 * из item’а с тэгом kmb – это background ноды
		Все эти item’ы лежат в папке kmpnt.
	 */
	public class CastleNodeDescription : NodeDescription
	{
		/// <summary>
		/// The getter ignores the stored value, so reads of label always return this constant. The
		/// setter still stores the deserialized name in the base property, which only base.label
		/// exposes inside this class. Serialize reads label virtually, so it writes the constant as
		/// well.
		/// </summary>
		private string _label = "PlayerCastleLabel";

		public CastleNodeDescription() { }

		public override string label
		{
			get
			{
				return _label;
			}
			protected set
			{
				base.label = value;
			}
		}
	}

	public class NodeDescription : IDeserialisable, IUid
	{
		const string PSER_ID = "id";
		const string PSER_TAG = "t";
		const string PSER_X = "x";
		const string PSER_Y = "y";
		const string PSER_Z = "z";
		const string PSER_KBAMAP_NAME = "kmn";
		const string PSER_KBAMAP_BACK = "kmb";
		const string PSER_KBAMAP_ICON = "kmi";
		const string PSER_USEBASE = "use_base";
		const string PSER_FIGHT_ACT_ARMY = "faar";
		const string PSER_FIGHT_ARMY = "farm";
		const string PSER_DUNGEON_ARMY = "fdun";
		const string PSER_FIGHT_ARENA = "fare";
		const string PSER_ASYNC_ITEM = "asit";
		const string PSER_SHOP_NAME = "shpn";
		const string PSER_SHOP_SUBTYPE = "shst";
		const string PSER_SHOP = "shop";
		const string PSER_FIGHT_LSHIP = "flsh";
		const string PSER_PORT = "port";
		const string PSER_EXCHANGE = "exch";
		const string PSER_TRAPS = "traps";
		const string PSER_VARS = "vars";
		const string PSER_RULERS = "rulers";
		const string PSER_RULER_UID = "uid";
		const string PSER_LINKS = "lnk";
		const string PSER_OPLN = "olnk";
		const string PSER_NODE_VALOR_MEDAL_INFO = "nvmi";
		const string PSER_SUB_NODES_INFO = "subn";

		/// <summary>
		/// Per-instance counter behind getArmyGenerationTag; it is neither serialized nor reset by
		/// Deserialize.
		/// </summary>
		private int _armyGenerationTag = 0;

		/// <summary>
		/// uid stays uint.MaxValue until Deserialize reads the id item.
		/// </summary>
		public NodeDescription()
		{
			uid = uint.MaxValue;
		}

		public uint uid { get; private set; }
		public string tag { get; private set; }
		public bool isNamed { get { return !string.IsNullOrEmpty(tag); } }
		public Vec3 position { get; private set; }
		public virtual string label { get; protected set; }
		public string background { get; private set; }
		public string icon { get; private set; }
		public bool useBaseLogic { get; private set; }
		public int activeArmiesCount { get; private set; }
		public List<NodeArmyInfo> armyInfo { get; private set; }
		public List<NodeArmyInfo> nonQuestArmies { get; private set; }
		public List<NodeDungeonArmyInfo> dungeonArmyInfo { get; private set; }
		public int nonQuestProbsSum { get; private set; }
		/// <summary>
		/// Each call increments the counter and returns it, so the first call gives 1 and the next
		/// gives 2; values are unique only within one node instance.
		/// </summary>
		public int getArmyGenerationTag()
		{
			_armyGenerationTag++;
			return _armyGenerationTag;
		}
		public List<NodeArmyInfo> questArmies { get; private set; }
		public List<NodeArenaInfo> arenaInfo { get; private set; }
		public List<AsyncItemInfo> asyncInfo { get; private set; }
		public string shopName { get; private set; }
		public int shopSubtype { get; private set; }
		public List<ShopInfo> shopInfo { get; private set; }
		public ActivityInfo activityInfo { get; private set; }
		public int fightLeadership { get; private set; }
		public bool isPort { get; private set; }
		public List<UnitExcangeInfo> exchangeInfo { get; private set; }
		public List<uint> actors { get; private set; }
		public CStorageFolder traps { get; private set; }
		public CStorageFolder vars { get; private set; }
		public NodeValorMedalInfo valorMedalInfo { get; private set; }
		public List<SubNodeInfo> subNodesInfo { get; private set; }

		/// <summary>
		/// Raw binary items kept as they were read and written back as clones by Serialize; this
		/// class does not interpret them.
		/// </summary>
		public CStorageBinary _linkData = null;
		public CStorageBinary _openLinkData = null;

		public virtual uint getUid()
		{
			return uid;
		}

		/// <summary>
		/// nonQuestArmies and nonQuestProbsSum are derived from armyInfo right after it loads, and
		/// Serialize never writes them. activityInfo is built from the same folder as the node.
		/// </summary>
		public virtual void Deserialize(CStorageFolder from, params object[] parameters)
		{
			uid = from.GetItemAsUInt(PSER_ID);
			tag = from.GetItemAsString(PSER_TAG);
			label = from.GetItemAsString(PSER_KBAMAP_NAME);
			background = from.GetItemAsString(PSER_KBAMAP_BACK);
			icon = from.GetItemAsString(PSER_KBAMAP_ICON);
			float x = from.GetItemAsFloat(PSER_X);
			float y = from.GetItemAsFloat(PSER_Y);
			float z = from.GetItemAsFloat(PSER_Z);
			position = new Vec3(x,y,z);
			useBaseLogic = from.GetItemAsInt(PSER_USEBASE) != 0;
			activeArmiesCount = from.GetItemAsInt(PSER_FIGHT_ACT_ARMY);
			armyInfo = InfoListLoader<NodeArmyInfo>.Load(from.GetFolder(PSER_FIGHT_ARMY));

			nonQuestProbsSum = 0;
			// Keeps armies with questId 0 and a positive chance and sums their chances. For
			// example, chances 30 (quest 0), 50 (quest 7) and 20 (quest 0) give two armies and a
			// sum of 50. When armyInfo is null, nonQuestArmies is not reassigned and keeps its
			// earlier value (null on a fresh node), while the sum stays 0.
			if (null != armyInfo)
			{
				nonQuestArmies = new List<NodeArmyInfo>(armyInfo.Count);
				foreach (var armyItem in armyInfo)
				{
					if ((0 == armyItem.questId) && (0 < armyItem.chance))
					{
						nonQuestProbsSum += armyItem.chance;
						nonQuestArmies.Add(armyItem);
					}
				}
			}

			dungeonArmyInfo = InfoListLoader<NodeDungeonArmyInfo>.Load(from.GetFolder(PSER_DUNGEON_ARMY));
			arenaInfo = InfoListLoader<NodeArenaInfo>.Load(from.GetFolder(PSER_FIGHT_ARENA));
			asyncInfo = InfoListLoader<AsyncItemInfo>.Load(from.GetFolder(PSER_ASYNC_ITEM));
			shopName = from.GetItemAsString(PSER_SHOP_NAME);
			shopSubtype = from.GetItemAsInt(PSER_SHOP_SUBTYPE);
			shopInfo = InfoListLoader<ShopInfo>.Load(from.GetFolder(PSER_SHOP));
			activityInfo = new ActivityInfo(from);
			fightLeadership = from.GetItemAsInt(PSER_FIGHT_LSHIP);
			isPort = from.GetItemAsInt(PSER_PORT) != 0;
			exchangeInfo = InfoListLoader<UnitExcangeInfo>.Load(from.GetFolder(PSER_EXCHANGE));
			actors = _fillRulers(from, PSER_RULERS);
			traps = from.GetFolder(PSER_TRAPS);
			vars = from.GetFolder(PSER_VARS);
			// These are direct casts, so an item under these keys of another storage type throws
			// InvalidCastException instead of becoming null.
			_linkData = (CStorageBinary)from.GetItem(PSER_LINKS);
			_openLinkData = (CStorageBinary)from.GetItem(PSER_OPLN);
			valorMedalInfo = NodeValorMedalInfo.getNodeValorMedalInfo(from.GetFolder(PSER_NODE_VALOR_MEDAL_INFO));
			subNodesInfo = InfoListLoader<SubNodeInfo>.Load(from.GetFolder(PSER_SUB_NODES_INFO));
		}

		/// <summary>
		/// Writes the same keys that Deserialize reads. Rulers, traps, vars, link data and valor
		/// medal info are left out when null or empty, and the derived non-quest data is not
		/// written.
		/// </summary>
		public virtual void Serialize(CStorageFolder to, params object[] parameters)
		{
			to.AddItem(new CStorageUInt(PSER_ID, uid));
			to.AddItem(new CStorageString(PSER_TAG, tag));
			to.AddItem(new CStorageString(PSER_KBAMAP_NAME, label));
			to.AddItem(new CStorageString(PSER_KBAMAP_BACK, background));
			to.AddItem(new CStorageString(PSER_KBAMAP_ICON, icon));
			to.AddItem(new CStorageFloat(PSER_X, position.x));
			to.AddItem(new CStorageFloat(PSER_Y, position.y));
			to.AddItem(new CStorageFloat(PSER_Z, position.z));
			to.AddItem(new CStorageInt(PSER_USEBASE, (useBaseLogic? 1: 0)));
			to.AddItem(new CStorageInt(PSER_FIGHT_ACT_ARMY, activeArmiesCount));

			InfoListLoader<NodeArmyInfo>.Save(armyInfo, PSER_FIGHT_ARMY, string.Empty, to);
			InfoListLoader<NodeDungeonArmyInfo>.Save(dungeonArmyInfo, PSER_DUNGEON_ARMY, string.Empty, to);
			InfoListLoader<NodeArenaInfo>.Save(arenaInfo, PSER_FIGHT_ARENA, string.Empty, to);
			InfoListLoader<AsyncItemInfo>.Save(asyncInfo, PSER_ASYNC_ITEM, string.Empty, to);
			to.AddItem(new CStorageString(PSER_SHOP_NAME, shopName));
			to.AddItem(new CStorageInt(PSER_SHOP_SUBTYPE, shopSubtype));
			InfoListLoader<ShopInfo>.Save(shopInfo, PSER_SHOP, string.Empty, to);
			activityInfo.Serialize(to);
			to.AddItem(new CStorageInt(PSER_FIGHT_LSHIP, fightLeadership));
			to.AddItem(new CStorageInt(PSER_PORT, (isPort? 1: 0)));
			InfoListLoader<UnitExcangeInfo>.Save(exchangeInfo, PSER_EXCHANGE, string.Empty, to);
			_saveRulers(to, PSER_RULERS, actors);
			if (null != traps)
			{
				to.AddItem(new CStorageFolder(traps));
			}
			if (null != vars)
			{
				to.AddItem(new CStorageFolder(vars));
			}
			if (null != _linkData)
			{
				to.AddItem(_linkData.Clone());
			}
			if (null != _openLinkData)
			{
				to.AddItem(_openLinkData.Clone());
			}
			if (null != valorMedalInfo)
			{
				// The folder is attached to the target before valorMedalInfo fills it.
				CStorageFolder folder = new CStorageFolder(PSER_NODE_VALOR_MEDAL_INFO);
				to.AddItem(folder);
				valorMedalInfo.Serialize(folder);
			}
			InfoListLoader<SubNodeInfo>.Save(subNodesInfo, PSER_SUB_NODES_INFO, "node", to);
		}

		/// <summary>
		/// Returns null for a missing or empty rulers folder, so a round trip through _saveRulers
		/// turns an empty list into null. Entries that are not folders are skipped, and each
		/// remaining folder contributes its uid item.
		/// </summary>
		private List<uint> _fillRulers(CStorageFolder from, string folderName)
		{
			var folder = from.GetFolder(folderName);
			if (folder == null || folder.Count == 0)
				return null;
			List<uint> actorsList = new List<uint>(folder.Count);
			foreach (var item in folder.Items)
			{
				var unitFolder = item as CStorageFolder;
				if (unitFolder == null)
					continue;
				uint uid = unitFolder.GetItemAsUInt(PSER_RULER_UID);
				actorsList.Add(uid);
			}
			return actorsList;
		}

		/// <summary>
		/// Mirrors _fillRulers: it writes one unnamed subfolder per uid under folderName, and
		/// nothing at all for a null or empty list.
		/// </summary>
		private void _saveRulers(CStorageFolder to, string folderName, List<uint> actorsList)
		{
			if (null == actorsList || actorsList.Count == 0)
				return;
			var folder = new CStorageFolder(folderName);
			to.AddItem(folder);

			foreach (var item in actorsList)
			{
				var unitFolder = new CStorageFolder();
				folder.AddItem(unitFolder);
				unitFolder.AddItem(new CStorageUInt(PSER_RULER_UID, item));
			}
		}
	}

	public class ChanceItem : IDeserialisable
	{
		private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ChanceItem));
		
		const string CI_NAME = "name";
		const string CI_CHANCE = "chance";

		/// <summary>
		/// Public field for callers; Serialize and Deserialize neither read nor write it.
		/// </summary>
		public int tag = 0;

		public ChanceItem()
		{
		}

		/// <summary>
		/// Calls the virtual Deserialize, so for NodeArenaInfo and NodeArmyInfo the override runs
		/// and reads their own fields as well.
		/// </summary>
		public ChanceItem(CStorageFolder from)
		{
			Deserialize(from);
		}
		public string name { get; private set; }
		public int chance { get; private set; }
		public virtual void Deserialize(CStorageFolder from, params object[] parameters)
		{
			name = from.GetItemAsString(CI_NAME);
			chance = from.GetItemAsInt(CI_CHANCE);
			_log.Assert(0 != chance, "Chance item has 0 chance");
		}
		
		public virtual void Serialize(CStorageFolder to, params object[] parameters)
		{
			to.AddItem(new CStorageString(CI_NAME, name));
			to.AddItem(new CStorageInt(CI_CHANCE, chance));
		}

		/// <summary>
		/// The base answer is true for every item. NodeArmyInfo overrides it to be true only when
		/// questId is 0, the same test NodeDescription.Deserialize uses to build nonQuestArmies.
		/// </summary>
		public virtual bool canChanceUse()
		{
			return true;
		}
	}

	public class NodeArenaInfo : ChanceItem
	{
		const string NAI_GRID = "grid";

		public NodeArenaInfo() { }
		public NodeArenaInfo(CStorageFolder from): base(from) { }
		public string grid { get; private set; }

		public override void Deserialize(CStorageFolder from, params object[] parameters)
		{
			base.Deserialize(from, parameters);
			// grid falls back to an empty string when the item is absent.
			grid = from.GetItemAsString(NAI_GRID, string.Empty);
		}

		public override void Serialize(CStorageFolder to, params object[] parameters)
		{
			base.Serialize(to, parameters);
			to.AddItem(new CStorageString(NAI_GRID, grid));
		}
	}

	public class NodeArmyInfo : ChanceItem
	{
		const string NAI_ID = "id";
		const string NAI_QUEST = "quest";
		const string NAI_STAMINA = "stamina";
		const string NAI_COOLDOWN = "cooldown";
		const string NAI_INDEX = "index";

		public NodeArmyInfo() { }
		public NodeArmyInfo(CStorageFolder from): base(from) { }
		/// <summary>
		/// armyId and stamina have public setters, so unlike the other fields they can change after
		/// loading, and Serialize writes the changed values.
		/// </summary>
		public uint armyId { get; set; }
		public uint questId { get; private set; }
		public int stamina { get; set; }
		public int cooldownPeriod { get; private set; }
		public int index { get; private set; }

		public override void Deserialize(CStorageFolder from, params object[] parameters)
		{
			base.Deserialize(from, parameters);
			armyId = from.GetItemAsUInt(NAI_ID);
			questId = from.GetItemAsUInt(NAI_QUEST);
			stamina = from.GetItemAsInt(NAI_STAMINA);
			cooldownPeriod = from.GetItemAsInt(NAI_COOLDOWN);
			index = from.GetItemAsInt(NAI_INDEX);
		}

		public override void Serialize(CStorageFolder to, params object[] parameters)
		{
			base.Serialize(to, parameters);
			to.AddItem(new CStorageUInt(NAI_ID, armyId));
			to.AddItem(new CStorageUInt(NAI_QUEST, questId));
			to.AddItem(new CStorageInt(NAI_STAMINA, stamina));
			to.AddItem(new CStorageInt(NAI_COOLDOWN, cooldownPeriod));
			to.AddItem(new CStorageInt(NAI_INDEX, index));
		}

		public override bool canChanceUse()
		{
			return questId == 0;
		}
	}
}
