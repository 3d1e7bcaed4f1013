/*
 * Wraps a List<T> of reference-type items with bounds-checked access: an out-of-range index is
 * logged and answered with null or false instead of an exception. Searches compare by reference
 * and scan from the front, so only the first occurrence is found or removed. The backing list is
 * also handed out through Items, where these checks do not apply.
 */
using System.Collections.Generic;
using System.Collections;
using Common.Logger;

public class CObjectList<T> : IEnumerable where T : class
{
    static readonly Logger _log = Logger.get(typeof(CObjectList<T>));

    protected List<T>   m_Items;
    public List<T>      Items { get { return m_Items; } }
    
    public CObjectList()
    {
        m_Items = new List<T>();
    }
    
    public CObjectList(int capacity)
    {
        m_Items = new List<T>(capacity);
    }

    public IEnumerator GetEnumerator()
    {
        return m_Items.GetEnumerator();
    }
    
    public int  Count { get { return m_Items.Count; } }
    
    public void Clear()
    {
        m_Items.Clear();
    }
    
    public T    GetItem(int index)
    {
        int count = Count;
        if (index < 0 || index >= count)
        {
            _log.ErrorA("Incorrect array index: {0}", index.ToString());
            return null;
        }
        
        return m_Items[index];
    }
    
    /// <summary>
    /// Because T is constrained to class, == here is reference identity; e.g. with items [a, b, a],
    /// FindItem(a) returns 0, and an absent object returns -1.
    /// </summary>
    public int  FindItem(T obj)
    {
        int i = 0;
        foreach (T item in m_Items)
        {
            if (item == obj)
                return i;
            ++i;
        }
        
        return -1;
    }
    
    public bool RemoveItem(T obj)
    {
        int i = 0;
        foreach (T item in m_Items)
        {
            // Returning straight after RemoveAt matters, because continuing the foreach over the
            // changed list would throw.
            if (item == obj)
            {
                m_Items.RemoveAt(i);
                return true;
            }
            
            ++i;
        }
        
        return false;
    }
    
    public bool RemoveItem(int index)
    {
        int count = Count;
        if (index < 0 || index >= count)
        {
            _log.ErrorA("Incorrect array index: {0}", index.ToString());
            return false;
        }
        
        m_Items.RemoveAt(index);
        
        return true;
    }

	public virtual void Add(T obj)
	{
        m_Items.Add(obj);
	}
}
