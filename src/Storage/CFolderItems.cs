/*
 * Keeps the ordered storage items of a folder in the inherited m_Items list. Lookups and updates
 * match items by Name and, in some methods, also by Type. Searches run linearly in list order, so
 * the first match wins when names repeat. Clone and Equals work element by element in that same
 * order.
 */
using System.Collections.Generic;
using Common.Logger;
using JetBrains.Annotations;

namespace Storage
{
	public class CFolderItems : CObjectList<CStorageItem>
	{
		[NotNull]
		private static readonly Logger _log = Logger.get(typeof(CFolderItems));

		public CFolderItems()
		{
		}

		public CStorageItem this[int index]
		{
			get { return m_Items[index]; }
		}

		// Typed enumerator, so foreach (var item in folder.Items) gives CStorageItem
		public new List<CStorageItem>.Enumerator GetEnumerator()
		{
			return m_Items.GetEnumerator();
		}

		// Возвращает копию самого себя
		public CFolderItems Clone()
		{
			CFolderItems ret = new CFolderItems();

			int count = m_Items.Count;
			for (int i = 0; i < count; i++)
			{
				CStorageItem item = m_Items[i];
				// AddItem runs without the name check, so duplicate names in the source are kept.
				ret.AddItem(item.Clone(), false);
			}

			return ret;
		}

		// Добавляет элемент в список
		public bool AddItem(CStorageItem item, bool checkUniqName)
		{
			// With checkUniqName set, a name clash logs an error and leaves the list unchanged;
			// without it, duplicate names are allowed.
			if (checkUniqName)
			{
				int count = m_Items.Count;
				for (int i = 0; i < count; i++)
				{
					CStorageItem it = m_Items[i];
					if (it.Name == item.Name)
					{
						_log.ErrorA("Dublicate item name");
						return false;
					}
				}
			}
			m_Items.Add(item);
			return true;
		}

		// Изменяет элемент в списке
		public void SetItem(CStorageItem item)
		{
			SetItem(item, false);
		}

		public void SetItem(CStorageItem item, bool notAdd)
		{
			int count = m_Items.Count;
			for (int i = 0; i < count; i++)
			{
				CStorageItem it = m_Items[i];
				// A match needs both Name and Type, so an item with the same name but another type
				// is appended rather than replacing, unless notAdd is true.
				if (it.Name == item.Name && it.Type == item.Type)
				{
					m_Items[i] = item;
					return;
				}
			}
			if (notAdd == false)
			{
				m_Items.Add(item);
			}
		}

		// Возвращает элемент по его имени
		public CStorageItem GetItem(string name)
		{
			int count = m_Items.Count;
			for (int i = 0; i < count; i++)
			{
				CStorageItem item = m_Items[i];
				if (item.Name == name)
				{
					return item;
				}
			}
			return null;
		}

		public CStorageItem GetItemByType(string name, eStags type)
		{
			int count = m_Items.Count;
			for (int i = 0; i < count; i++)
			{
				CStorageItem item = m_Items[i];
				if (item.Type == type && item.Name == name)
				{
					return item;
				}
			}
			return null;
		}

		public void RemoveAll()
		{
			m_Items.Clear();
		}

		public bool RemoveItem(string name, bool removeAll)
		{
			bool ret = false;
			int count = m_Items.Count;
			for (int i = 0; i < count; i++)
			{
				CStorageItem item = m_Items[i];
				if (item.Name == name)
				{
					m_Items.RemoveAt(i);
					ret = true;
					if (removeAll == false)
					{
						break;
					}
					// Stepping back after RemoveAt revisits the element that moved into slot i, so
					// adjacent duplicates are all removed.
					i--;
					count--;
				}
			}

			return ret;
		}

		public bool Equals(CFolderItems other)
		{
			// Order matters: the same items in a different order compare unequal.
			int count = Count;
			if (count != other.Count)
				return false;

			for (int i = 0; i < count; i++)
			{
				var item0 = m_Items[i];
				var item1 = other.m_Items[i];
				if (!item0.Equals(item1))
					return false;
			}

			return true;
		}
	}
}
