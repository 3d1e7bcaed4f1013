/*
 * Caches one value per key, computed on first request by the creator delegate. Reads use the
 * current dictionary without locking. On a miss, the value is computed outside the lock. Then,
 * under the lock, the dictionary is copied, the entry added and the reference swapped, so readers
 * never see a dictionary being changed. If another thread stored the key first, its stored value
 * is returned instead.
 */
namespace Newtonsoft.Json.Utilities
{
  internal class ThreadSafeStore<TKey, TValue>
  {
    private System.Collections.Generic.Dictionary<TKey, TValue> _store;
    private readonly System.Func<TKey, TValue> _creator;
    private readonly object _lock = new object();
    public ThreadSafeStore(System.Func<TKey, TValue> creator)
    {
      if ((object) creator == null)
        throw new System.ArgumentNullException("creator");
      this._creator = creator;
    }

    public TValue Get(TKey key)
    {
      if (this._store == null)
        return this.AddValue(key);
      TValue obj;
      if (!this._store.TryGetValue(key, out obj))
        return this.AddValue(key);
      return obj;
    }

    private TValue AddValue(TKey key)
    {
      TValue obj = this._creator(key);
      lock (this._lock)
      {
        if (this._store == null)
        {
          this._store = new System.Collections.Generic.Dictionary<TKey, TValue>();
          this._store[key] = obj;
        }
        else
        {
          TValue valueFromStore;
          if (this._store.TryGetValue(key, out valueFromStore))
            return valueFromStore;
          // Copy-on-write: the current dictionary is never mutated, because lock-free readers in
          // Get may be using it at the same moment.
          System.Collections.Generic.Dictionary<TKey, TValue> dictionary = new System.Collections.Generic.Dictionary<TKey, TValue>((System.Collections.Generic.IDictionary<TKey, TValue>) this._store);
          dictionary[key] = obj;
          this._store = dictionary;
        }
        return obj;
      }
    }
  }
}
