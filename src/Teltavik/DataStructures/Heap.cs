using System.Collections.Generic;

namespace Teltavik.DataStructures
{
	/// <summary>
	/// Ключ-значение. Heap - двоичное дерево. Min-heap - корнем дерева выступает мин. ключ.
	/// </summary>
	/// <typeparam name="TKey">Table of key values</typeparam>
	/// <typeparam name="TValue">Table of data values</typeparam>
	public class Heap<TKey, TValue>
		where TKey : System.IComparable<TKey>
	{
		/// <summary>
		/// Keys and values live in parallel lists; index i in one always pairs with index i in the
		/// other, so every move must go through _swap.
		/// </summary>
		List<TKey> _keys;		// key table
		List<TValue> _values;	// data table
		
		public Heap()
		{
			_keys = new List<TKey>();
			_values = new List<TValue>();
		}

		/// <summary>
		/// Данные, хранимые на вершине.
		/// </summary>
		public TValue Top
		{
			get
			{
				if (IsEmpty)
					throw new System.IndexOutOfRangeException();

				return _values[0];
			}
		}

		public int Count
		{
			get { return _keys.Count; }
		}

		public bool IsEmpty
		{
			get { return Count == 0; }
		}

		public void Add(TKey key, TValue value)
		{
			_keys.Add(key);
			_values.Add(value);
			_lift(Count - 1);
		}

		public void RemoveTop()
		{
			if (IsEmpty)
				throw new System.IndexOutOfRangeException();

			// Moving the root to the last slot lets RemoveAt drop it in constant time; the former
			// last element then sits at the root and sinks back down.
			_swap(0, Count - 1);

			// удаление последнего
			_keys.RemoveAt(_keys.Count - 1);
			_values.RemoveAt(_values.Count - 1);

			// When the heap has just become empty there is no index 0 left to sift.
			if (!IsEmpty)
				_sift(0);
		}

		private void _swap(int i, int j)
		{
			var swap = _keys[i];
			_keys[i] = _keys[j];
			_keys[j] = swap;

			var swap1 = _values[i];
			_values[i] = _values[j];
			_values[j] = swap1;
		}

		/// <summary>
		/// Поднимает ключ вверх
		/// </summary>
		/// <param name="child">Потомок</param>
		private void _lift(int child)
		{
			int parent;
			while (child > 0)
			{
				// Zero-based parent of child: children 1 and 2 map to 0, children 3 and 4 map to
				// 1.
				parent = (child + 1) / 2 - 1;

				// Equal keys stop the climb, so a new key never passes an equal one already above
				// it.
				if (Comparer<TKey>.Default.Compare(_keys[parent], _keys[child]) <= 0)
					break;

				// замена is (_keys[parent] > _keys[child])
				_swap(child, parent);

				child = parent;
			}
		}

		/// <summary>
		/// Опускает ключ вниз
		/// </summary>
		/// <param name="parent">Родитель</param>
		private void _sift(int parent)
		{
			// Left child of parent: 0 gives 1, 1 gives 3, 2 gives 5.
			int child = (parent + 1)*2 - 1;

			while (child < Count)
			{
				int right_child = child;

				// Takes the smaller of the two children so that after the swap both subtrees keep
				// the min-heap rule.
				if (child + 1 < Count &&
					Comparer<TKey>.Default.Compare(_keys[child], _keys[child + 1]) > 0)
					right_child = child + 1;

				if (Comparer<TKey>.Default.Compare(_keys[parent], _keys[right_child]) <= 0)
					break;

				// Замена is (_keys[parent] > _keys[right_child])
				_swap(parent, right_child);

				parent = right_child;
				child = (parent + 1)*2 - 1;
			}
		}
	}
}
