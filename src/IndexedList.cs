/*
 * Doubly linked list whose nodes live in a List and point to each other by int index, so an
 * element's id stays fixed until it is removed. Removed slots go onto a free-id stack and are
 * reused by the next insert, so ids repeat over time. Head, Tail, Next and Previous walk the chain
 * with -1 meaning "none", and the indexer reads or writes a slot's data directly by id.
 */
using System.Collections.Generic;

//-----------------------------------------------------------------------------------
//Container, indexed by int, for minimal memory overhead
//ListNode work is faster, but it takes a bit more memory
internal class IndexedList<TData> where TData : class  //allows assign null
{
    private class Element
	{
		public Element( TData data ) { this.nPrevious = -1; this.nNext = -1; this.data = data; this.bInitialized = false; }
		public int nPrevious;
		public int nNext;
		public TData data;
		/// <summary>
		/// Set true when a node is linked in and false on Remove; nothing here reads it.
		/// </summary>
		public bool bInitialized;
	};
	
	private int nHead;
	private int nTail;
	private List<Element> vList = new List<Element>();
	/// <summary>
	/// Stack of slots freed by Remove; the most recently freed id is reused first.
	/// </summary>
	private List<int> vFreeIds = new List<int>();
	
	public IndexedList()
	{
		Clear();
	}
	
	public void Clear()
	{
		nHead = -1;
		nTail = -1;
		
		vList.Clear();
		vFreeIds.Clear();
    }
	
	public int AddFirst(TData data)
	{
		return AddAfter( data, -1 );
	}
	
	public int AddLast(TData data)
	{
		return AddAfter( data, nTail );
	}
	
	//не гарантируется, что элемент nPreviousId лежит в этом списке
	public int AddAfter(TData data, int nPreviousId)
	{
		int nIndex;
		Element newElement;
		
		if( vFreeIds.Count > 0 )
		{
			// Reuse path: after removing ids 3 then 1, the next insert gets id 1, then id 3.
			nIndex = vFreeIds[vFreeIds.Count-1];
			vFreeIds.RemoveAt( vFreeIds.Count-1 );
			newElement = vList[nIndex];
			newElement.data = data;
            newElement.nPrevious = -1;
            newElement.nNext = -1;
        }
		else
		{
			nIndex = vList.Count;
			newElement = new Element( data );
			vList.Add( newElement );
		}
		
		// An id of -1 inserts at the head; AddLast on an empty list also ends up here because
		// nTail is -1.
		if( nPreviousId == -1 ) //added to head
		{
			if( nHead != -1 )
                vList[nHead].nPrevious = nIndex;
			newElement.nNext = nHead;
            newElement.nPrevious = -1;
            newElement.bInitialized = true;

			nHead = nIndex;
			if( nTail == -1 )
                nTail = nHead;
        }
		else //added to any position
		{
			newElement.nPrevious = nPreviousId;
			// Precondition: nPreviousId must be a linked element id, because its current successor
			// becomes the new node's successor.
			newElement.nNext = vList[nPreviousId].nNext;
            newElement.bInitialized = true;
			
			//update previous & next items
			vList[newElement.nPrevious].nNext = nIndex;
			if( newElement.nNext != -1 )
				vList[newElement.nNext].nPrevious = nIndex;

			// Inserting after the tail makes the new node the tail.
			if( nTail == nPreviousId )
                nTail = nIndex;
		}
		return nIndex;
	}
		
	public void Remove(int nElementId)
	{
		Element element = vList[nElementId];
		
		// Unlinks by patching the neighbours, or by moving the head or tail pointer when the
		// element sits at an end; a single element leaves both at -1.
		if( nHead == nElementId )
			nHead = element.nNext;
		else
			vList[element.nPrevious].nNext = element.nNext;
		if( nTail == nElementId )
			nTail = element.nPrevious;
		else
			vList[element.nNext].nPrevious = element.nPrevious;
	
		element.nNext = -1;
		element.nPrevious = -1;
		element.bInitialized = false;
		// The slot stays in vList, still holding its data, until an insert reuses it.
		vFreeIds.Add( nElementId );
	}
	
	public bool MoveAfter( int nElement, int nAfterThis )
	{
		if( nElement == nAfterThis )
			return false;
		
		// The element already follows nAfterThis, including the head case where both are -1, so
		// nothing moves.
		if( nAfterThis == vList[nElement].nPrevious )
			return false;
		
		Element element = vList[nElement];
		
		// Remove pushes this id onto the free stack and AddAfter pops it straight back, so the
		// moved element keeps its id; element.data survives because Remove does not clear it.
		Remove(nElement);
		int nAdded = AddAfter( element.data, nAfterThis );
		
		return true;
	}
	
	public int Head()
	{
		return nHead;
	}
	
	public int Tail()
	{
		return nTail;
	}
	
	public int Next( int nId )
	{
		return vList[nId].nNext;
	}
	
	public int Previous( int nId )
	{
		return vList[nId].nPrevious;
	}
	
	public TData this[int index]
	{
		get { return vList[index].data; }
		set { vList[index].data = value; }
	}
};
