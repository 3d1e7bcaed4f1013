/*
 * Holds location and arena descriptions read from storage, split into two dictionaries keyed by
 * uid. LocDescContainer.Deserialize hands each second-level folder to a new LocationDescription.
 * It picks the dictionary by whether the parent folder's name starts with "arenas". getInfo and
 * getInfoName then read from the dictionary chosen by their isArena flag.
 */
using Storage;
using System.Collections.Generic;


namespace Logic
{
	public class LocDescContainer
	{
		private Dictionary<int, LocationDescription> _locations = new Dictionary<int, LocationDescription>();
		private Dictionary<int, LocationDescription> _arenas = new Dictionary<int, LocationDescription>();

		public LocDescContainer()
		{

		}

		/// <summary>
		/// Clears both maps first, so a null source leaves the container empty. Non-folder entries
		/// at either level are skipped, and Dictionary.Add throws when a uid repeats within one
		/// kind.
		/// </summary>
		public void Deserialize(CStorageFolder from)
		{
			_locations.Clear();
			_arenas.Clear();

			if (from == null)
				return;

			foreach (var item in from.Items)
			{
				var folder = item as CStorageFolder;

				if (folder == null)
					continue;

				bool isArena = folder.Name.StartsWith("arenas");

				foreach (var item2 in folder.Items)
				{
					var folder2 = item2 as CStorageFolder;

					if (folder2 == null)
						continue;

					LocationDescription desc = new LocationDescription(isArena);
					desc.Deserialize(folder2);

					if (!isArena)
						_locations.Add(desc.uid, desc);
					else
						_arenas.Add(desc.uid, desc);
				}
			}
		}

		public LocationDescription getInfo(int uid, bool isArena)
		{
			LocationDescription desc = null;
			if (!isArena)
				_locations.TryGetValue(uid, out desc);
			else
				_arenas.TryGetValue(uid, out desc);
			return desc;
		}

		/// <summary>
		/// Linear scan that compares either serverName or clientName with ordinal string equality,
		/// returning the first match in dictionary order or null.
		/// </summary>
		public LocationDescription getInfoName(string name, bool isArena, bool isServerName)
		{
			Dictionary<int, LocationDescription> locsArenas = null;
			if (!isArena) locsArenas = getLocations(); else locsArenas = getArenas();

			string objName = string.Empty;
			foreach (var arena in locsArenas)
			{
				if (isServerName) objName = arena.Value.serverName; else objName = arena.Value.clientName;
				if (objName == name)
				{
					return arena.Value;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the live dictionary, not a copy, so changes made by callers also show up in
		/// getInfo and getInfoName.
		/// </summary>
		public Dictionary<int, LocationDescription> getLocations()
		{
			return _locations;
		}

		public Dictionary<int, LocationDescription> getArenas()
		{
			return _arenas;
		}

		internal void Clear()
		{
			_locations.Clear();
			_arenas.Clear();
		}
	}


	public class LocationDescription
	{
		const string LD_INDEX = "index";
		const string LD_SERVER_NAME = "server_name";
		const string LD_CLIENT_NAME = "client_name";

		/// <summary>
		/// uid stays -1 until Deserialize reads the index item; isArena is fixed by the container
		/// when it creates the description.
		/// </summary>
		public LocationDescription(bool _isArena)
		{
			uid = -1;
			isArena = _isArena;
		}

		public int uid { get; private set; }
		public string serverName { get; private set; }
		public string clientName { get; private set; }
		public bool isArena { get; private set; }
		public virtual void Deserialize(CStorageFolder from)
		{
			uid = from.GetItemAsInt(LD_INDEX);
			serverName = from.GetItemAsString(LD_SERVER_NAME);
			clientName = from.GetItemAsString(LD_CLIENT_NAME);
		}
	}
}
