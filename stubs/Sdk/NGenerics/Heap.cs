// Stand-in for NGenerics (not served as a package): Heap, Association, HeapType and AssociationKeyComparer as the map's
// shortest-path search uses them. The heap is a binary heap over a list.
using System.Collections.Generic;

namespace NGenerics.Enumerations
{
    public enum HeapType
    {
        Minimum,
        Maximum
    }
}

namespace NGenerics.DataStructures
{
    using NGenerics.Enumerations;

    public class Association<TKey, TValue>
    {
        private readonly TKey _key;
        private readonly TValue _value;

        public Association(TKey key, TValue value)
        {
            _key = key;
            _value = value;
        }

        public TKey Key { get { return _key; } }
        public TValue Value { get { return _value; } }
    }

    public class Heap<T>
    {
        private readonly List<T> _items;
        private readonly IComparer<T> _comparer;
        private readonly int _sign; // +1: the smallest item is the root; -1: the largest

        public Heap(HeapType type, int capacity, IComparer<T> comparer)
        {
            _items = new List<T>(capacity);
            _comparer = comparer;
            _sign = type == HeapType.Minimum ? 1 : -1;
        }

        public int Count { get { return _items.Count; } }

        public void Add(T item)
        {
            _items.Add(item);
            int i = _items.Count - 1;
            while (i > 0)
            {
                int parent = (i - 1) / 2;
                if (Compare(_items[i], _items[parent]) >= 0)
                    break;
                Swap(i, parent);
                i = parent;
            }
        }

        // Throws when the heap is empty.
        public T RemoveRoot()
        {
            if (_items.Count == 0)
                throw new System.InvalidOperationException("The heap is empty.");
            T root = _items[0];
            int last = _items.Count - 1;
            _items[0] = _items[last];
            _items.RemoveAt(last);
            int i = 0;
            while (true)
            {
                int left = 2 * i + 1;
                if (left >= _items.Count)
                    break;
                int child = left;
                if (left + 1 < _items.Count && Compare(_items[left + 1], _items[left]) < 0)
                    child = left + 1;
                if (Compare(_items[child], _items[i]) >= 0)
                    break;
                Swap(i, child);
                i = child;
            }
            return root;
        }

        private int Compare(T a, T b)
        {
            return _sign * _comparer.Compare(a, b);
        }

        private void Swap(int a, int b)
        {
            T tmp = _items[a];
            _items[a] = _items[b];
            _items[b] = tmp;
        }
    }
}

namespace NGenerics.Comparers
{
    using NGenerics.DataStructures;

    public class AssociationKeyComparer<TKey, TValue> : IComparer<Association<TKey, TValue>>
    {
        public int Compare(Association<TKey, TValue> x, Association<TKey, TValue> y)
        {
            return Comparer<TKey>.Default.Compare(x.Key, y.Key);
        }
    }
}
