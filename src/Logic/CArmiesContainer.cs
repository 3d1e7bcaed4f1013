/*
 * Loads army templates from a storage folder tree into lookup tables. The container's Deserialize
 * walks the child folders, has each ArmyTemplate read its own fields, and the template in turn
 * builds its ArmyItemDesc unit list and optional ArmyWaveItem wave list. Each level first checks
 * the folder's tag name against its XML_ELEMENT_NAME. If the tag does not match, it logs an error
 * and returns without reading anything. The loaded templates are held by the container, which is
 * reached through the static accessor.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using Storage;

namespace Logic
{
	public class CArmiesContainer
	{
		private static readonly Logger _log = Logger.@get(typeof(CArmiesContainer));

		/// <summary>
		/// Each new instance replaces the shared instance, so the one built last is what the static
		/// accessor returns.
		/// </summary>
		public CArmiesContainer()
		{
			_singleton = this;
		}

		private static CArmiesContainer _singleton = null;
		public static CArmiesContainer the { get { return _singleton; } }

		public int Count { get { return templates.Count; } }

		public Dictionary<uint, ArmyTemplate> templates;
		public Dictionary<string, ArmyTemplate> armiesByName;

		/// <summary>
		/// Returns null for a uid that was never loaded. Deserialize also uses this to detect
		/// repeated uids.
		/// </summary>
		public ArmyTemplate getArmy(uint armyUID)
		{
			ArmyTemplate at = null;
			if (!templates.TryGetValue(armyUID, out at))
				return null;
			
			return at;
		}

		/// <summary>
		/// Builds both dictionaries anew, so a second call drops everything loaded before it. Child
		/// items that are not folders are skipped.
		/// </summary>
		public void Deserialize(CStorageFolder from)
		{
			templates = new Dictionary<uint, ArmyTemplate>();
			armiesByName = new Dictionary<string, ArmyTemplate>(from.Items.Count);
			foreach(CStorageItem item in from.Items) {
				CStorageFolder folder = item as CStorageFolder;
				if (null == folder)
					continue;
				ArmyTemplate at = new ArmyTemplate();
				at.Deserialize(folder);
				// On a repeated uid, loading stops at this point. Templates added before it stay
				// in the tables, and later folders are not read.
				if (null != getArmy(at.uid))
				{
					_log.ErrorA("Army template: duplicate template uid '{0}'", at.uid);
					return;
				}
				templates.Add(at.uid, at);
				// Names are a separate key. A second template with an existing name makes
				// Dictionary.Add throw, even when its uid is new.
				armiesByName.Add(at.name, at);
			}
		}
	}

	public class ArmyTemplate {
		private static readonly Logger _log = Logger.@get(typeof(ArmyTemplate));
		public static ulong _armyGenMarker = 1;
		
		public const string XML_ELEMENT_NAME = "template";
		
		public uint uid;
		public string name = string.Empty;
		public uint leadership;
		public string icon = string.Empty;
		public uint count;
		public int linked;
		public string customSceneArena = null;
		public string customGridArena = null;
		public bool modeWave;

		public List<ArmyItemDesc> units = null;
		public List<ArmyWaveItem> waves = null;

		/// <summary>
		/// Reads scalar fields first, then the "items" folder into units. The "waves" folder is
		/// read only when it exists; otherwise waves stays null.
		/// </summary>
		public void Deserialize(CStorageFolder from) {
			if(from.Name!=XML_ELEMENT_NAME) {
				_log.ErrorA("Wrong army template tag name {0}. Expected: {1}",from.Name, XML_ELEMENT_NAME);
				return;
			}
			uid = from.GetItemAsUInt("uid");
			name = from.GetItemAsString("name");
			leadership = from.GetItemAsUInt("leadership");
			icon = from.GetItemAsString("icon");
			count = from.GetItemAsUInt("count");
			linked = from.GetItemAsInt("linked");
			customGridArena = from.GetItemAsString("grid_arena", string.Empty);
			customSceneArena = from.GetItemAsString("scene_arena", string.Empty);
			// Falls back to 0 when mode_wave is absent. Any nonzero value, for example 2, gives
			// true.
			modeWave = (from.GetItemAsInt("mode_wave", 0)==0) ? false : true;

			CStorageFolder unitsFolder = from.GetFolder("items");
			units = new List<ArmyItemDesc>(16);
			foreach (CStorageItem item in unitsFolder.Items)
			{
				CStorageFolder folder = item as CStorageFolder;
				if (null == folder)
					continue;

				ArmyItemDesc aid = new ArmyItemDesc();
				aid.Deserialize(folder);

				units.Add(aid);
			}

			CStorageFolder wavesFolder = from.GetFolder("waves");
			if (null != wavesFolder)
			{
				waves = new List<ArmyWaveItem>(16);
				foreach (CStorageItem item in wavesFolder.Items)
				{
					CStorageFolder folder = item as CStorageFolder;
					if (null == folder)
						continue;

					ArmyWaveItem awc = new ArmyWaveItem();
					awc.Deserialize(folder);

					waves.Add(awc);
				}
			}
		}
	}

	public class ArmyItemDesc
	{
		private static readonly Logger _log = Logger.@get(typeof(ArmyItemDesc));
		
		public const string XML_ELEMENT_NAME = "item";
		
		public uint uid;
		public uint weight;
		public bool single;
		public ulong mark = 0;
		public uint chance = 100;

		public void Deserialize(CStorageFolder from)
		{
			if (from.Name != XML_ELEMENT_NAME)
			{
				_log.ErrorA("Wrong unit template tag name {0}. Expected: {1}", from.Name, XML_ELEMENT_NAME);
				return;
			}
			uid = from.GetItemAsUInt("uid");
			weight = from.GetItemAsUInt("weight");
			chance = from.GetItemAsUInt("chance");
			single = from.GetItemAsInt("single") != 0;
		}
	}

	public class ArmyWaveItem
	{
		private static readonly Logger _log = Logger.@get(typeof(ArmyWaveItem));

		public const string XML_ELEMENT_NAME = "wave";
		public int count;
		public int round;
		public int modifier = 100;
		
		public void Deserialize(CStorageFolder from)
		{
			if (from.Name != XML_ELEMENT_NAME)
			{
				_log.ErrorA("Wrong army template wave tag name {0}. Expected: {1}", from.Name, XML_ELEMENT_NAME);
				return;
			}

			count = from.GetItemAsInt("count");
			round = from.GetItemAsInt("round");
			modifier = from.GetItemAsInt("modifier");
		}
	}
}
