using System.Xml;
using Common.Logger;

namespace Storage
{
	/// <summary>
	/// Папка: именованный список элементов (значений и вложенных папок) в порядке добавления.
	/// Имена могут повторяться; поиск по имени находит первый элемент.
	/// </summary>
	public class CStorageFolder : CStorageItem
	{
		public const string StorageTag = "folder";

		private static readonly Logger _log = Logger.get(typeof(CStorageFolder));

		protected CFolderItems m_Items = new CFolderItems();

		#region Constructors
		public CStorageFolder()
			: base(eStags.eSTAG_FOLDER)
		{
		}

		public CStorageFolder(string name)
			: base(name, eStags.eSTAG_FOLDER)
		{
		}

		/// <summary>
		/// Copy with the same name; the items are cloned, so the copy shares nothing with
		/// the source.
		/// </summary>
		public CStorageFolder(CStorageFolder other)
			: base(other.m_Name, eStags.eSTAG_FOLDER)
		{
			m_Items = other.m_Items.Clone();
		}
		#endregion

		public CFolderItems Items
		{
			get { return m_Items; }
		}

		public int Count
		{
			get { return m_Items.Count; }
		}

		public override string Datatag()
		{
			return StorageTag;
		}

		public override CStorageItem Clone()
		{
			return new CStorageFolder(this);
		}

		public override bool Equals(CStorageItem other)
		{
			CStorageFolder o = other as CStorageFolder;
			return o != null && base.Equals(other) && m_Items.Equals(o.m_Items);
		}

		// Добавляет элемент в конец без проверки имени
		public bool AddItem(CStorageItem item)
		{
			return m_Items.AddItem(item, false);
		}

		public CStorageItem GetItem(int index)
		{
			return m_Items.GetItem(index);
		}

		public CStorageItem GetItem(string name)
		{
			return m_Items.GetItem(name);
		}

		// Первая вложенная папка с этим именем или null
		public CStorageFolder GetFolder(string name)
		{
			return m_Items.GetItemByType(name, eStags.eSTAG_FOLDER) as CStorageFolder;
		}

		// Как GetFolder, но отсутствие папки - ошибка данных (пишется в лог)
		public CStorageFolder GetFolderMustPresent(string name)
		{
			CStorageFolder folder = GetFolder(name);
			if (folder == null)
			{
				_log.Error("Folder '{0}' is missing in folder '{1}'", name, m_Name);
			}
			return folder;
		}

		#region Typed getters
		// Without a default, a missing item gives 0, false or null.
		public int GetItemAsInt(string name)
		{
			return GetItemAsInt(name, 0);
		}

		public int GetItemAsInt(string name, int def)
		{
			return ToInt32(_text(name), def);
		}

		public uint GetItemAsUInt(string name)
		{
			return GetItemAsUInt(name, 0);
		}

		public uint GetItemAsUInt(string name, uint def)
		{
			return ToUInt32(_text(name), def);
		}

		public long GetItemAsInt64(string name)
		{
			return GetItemAsInt64(name, 0);
		}

		public long GetItemAsInt64(string name, long def)
		{
			return ToInt64(_text(name), def);
		}

		public ulong GetItemAsUInt64(string name, ulong def)
		{
			return ToUInt64(_text(name), def);
		}

		public float GetItemAsFloat(string name)
		{
			return GetItemAsFloat(name, 0f);
		}

		public float GetItemAsFloat(string name, float def)
		{
			return ToSingle(_text(name), def);
		}

		public double GetItemAsDouble(string name)
		{
			return GetItemAsDouble(name, 0.0);
		}

		public double GetItemAsDouble(string name, double def)
		{
			return ToDouble(_text(name), def);
		}

		public bool GetItemAsBool(string name)
		{
			return ToBoolean(_text(name), false);
		}

		public string GetItemAsString(string name)
		{
			return GetItemAsString(name, null);
		}

		// An item that is present gives its text even when empty; a missing one (or a folder) gives def.
		public string GetItemAsString(string name, string def)
		{
			string s = _text(name);
			return s ?? def;
		}

		private string _text(string name)
		{
			CStorageItem item = m_Items.GetItem(name);
			return item != null ? item.asString() : null;
		}
		#endregion

		/// <summary>
		/// Makes this folder the given element: its name attribute becomes the folder's name and
		/// its child elements become the items, added after any items already held. The element's
		/// own tag is not checked, so a file's root may be any tag. Stops with false at an unknown
		/// tag or a bad value.
		/// </summary>
		public override bool Deserialize(XmlNode node)
		{
			if (node == null)
			{
				return false;
			}
			ReadName(node);
			foreach (XmlNode child in node.ChildNodes)
			{
				if (child.NodeType != XmlNodeType.Element)
				{
					continue;
				}
				CStorageItem item = CStorageSerializer.createItem(child.Name);
				if (item == null)
				{
					_log.Error("Unknown storage tag '{0}' in folder '{1}'", child.Name, m_Name);
					return false;
				}
				bool ok;
				try
				{
					ok = item.Deserialize(child);
				}
				catch (System.FormatException)
				{
					ok = false;
				}
				catch (System.OverflowException)
				{
					ok = false;
				}
				if (!ok)
				{
					_log.Error("Bad value of '{0}' in folder '{1}'", child.OuterXml, m_Name);
					return false;
				}
				m_Items.AddItem(item, false);
			}
			return true;
		}
	}
}
