/*
 * Keeps the battle turn order as two linked lists of stacks: a primary queue and a secondary one.
 * The acting stack is the head of primary, or the head of secondary once primary is empty. Queues
 * are built each round from the stack container by initiative, or copied from a world snapshot.
 * Stacks then leave from the head, are removed, re-sorted or moved to secondary. Each stack's own
 * queue type tells the mutators which list holds it. After each successful change, _queueIds is
 * rebuilt with primary ids first.
 */
using System.Collections.Generic;
using BattleLogic1;
using Common.Logger;

namespace Battle1
{
	public class QueueSteps
	{
		private static readonly Logger _log = Logger.get( typeof ( QueueSteps ) );

		/// <summary>
		/// Handed out by reference through queueIds, so a caller holding it sees later rebuilds.
		/// </summary>
		private List<uint> _queueIds = new List<uint>();
		LinkedList<Units.UnitStackBase> _primary = new LinkedList<Units.UnitStackBase>();
		LinkedList<Units.UnitStackBase> _secondary = new LinkedList<Units.UnitStackBase>();

		public enum QueueType
		{
			Primary,
			Secondary,
			None
		}

		/// <summary>
		/// Copies queue types and order from the snapshot as given, with no initiative sorting;
		/// stacks absent from the snapshot keep their previous type.
		/// </summary>
		public void synchro( BattleClientProtocol.WorldSnapshot worldSnapshot, StackContainer stackContainer, Arena arena )
		{
			var a = worldSnapshot.units.Count;
			for( var i = 0; i < a; ++i )
			{
				var us = worldSnapshot.units[ i ];
				var stack = stackContainer.getStackById( us.stackId );
				stack.setTypeInQueue( (QueueType)us.queueType );
			}

			_primary.Clear();
			_secondary.Clear();
			_synchroHelper_fillList( _primary, worldSnapshot.roundInfo.primary, stackContainer );
			_synchroHelper_fillList( _secondary, worldSnapshot.roundInfo.secondary, stackContainer );

			_recreateListQueueIds();
		}

		private void _synchroHelper_fillList( LinkedList<Units.UnitStackBase> destination,
											  List<uint> source, StackContainer stackContainer )
		{
			var a = source.Count;
			for( var i = 0; i < a; ++i )
				destination.AddLast( stackContainer.getStackById( source[ i ] ) );
		}

		public List<uint> queueIds { get { return _queueIds; } }

		public Units.UnitStackBase first
		{
			get
			{
				return _primary.First != null
						   ? _primary.First.Value
						   : _secondary.First != null ? _secondary.First.Value : null;
			}
		}

		/// <summary>
		/// Clears the leaving stack's type; with both queues empty only the id list is rebuilt.
		/// </summary>
		public void removeFirst()
		{
			if( _primary.First != null )
			{
				_primary.First.Value.setTypeInQueue( QueueType.None );
				_primary.RemoveFirst();
			}

			else if( _secondary.First != null )
			{
				_secondary.First.Value.setTypeInQueue( QueueType.None );
				_secondary.RemoveFirst();
			}

			_recreateListQueueIds();
		}

		public void create( StackContainer units )
		{
			_create( units );
		}

		/// <summary>
		/// The first filter resets the type of each stack it is called for, so stacks left out read
		/// as None. Live non-neutral stacks go in with side-aware ordering, then live neutral pawns
		/// are merged by initiative alone.
		/// </summary>
		private void _create( StackContainer units )
		{
			_primary.Clear();
			_secondary.Clear();
			units.enumStacks( delegate( Units.UnitStackBase us )
							   {
								   us.setTypeInQueue( QueueType.None );
								   return !us.isDead && SideType.NEUTRAL != us.realSide;
							   }, _addByInitiative, false );
			units.enumStacks( delegate( Units.UnitStackBase us ) { return !us.isDead && us.realSide == SideType.NEUTRAL && us.isPawn; }, _addPawnByInitiative, 		false );

			_recreateListQueueIds();
		}

		/// <summary>
		/// Re-sorts a stack within the queue that already holds it, for when its initiative may
		/// have changed.
		/// </summary>
		public void moveToQueueByInitiative( Units.UnitStackBase us )
		{
			if( us.typeInQueue == QueueType.None )
			{
				_log.ErrorA( "Request moved in queue, for stack(id-{0}) without queue.", us.id );
				return;
			}

			var oldType = us.typeInQueue == QueueType.Primary ? _primary : _secondary;

			_moveToQueueByInitiative( us, oldType );
			_recreateListQueueIds();
		}

		public void moveFromPrimaryToSecondQueue( Units.UnitStackBase us )
		{
			if( us.typeInQueue != QueueType.Primary )
			{
				_log.ErrorA( "Error request moved stack to second queue, stackId={0}, typeInQueue={1}", us.id,
							 us.typeInQueue );
				return;
			}
			_extractInQueue( us, _primary );
			_addByInitiative( us, _secondary, QueueType.Secondary );
			_recreateListQueueIds();
		}

		public void remove( Units.UnitStackBase us )
		{
			if( us.typeInQueue == QueueType.None )
			{
				_log.ErrorA( "StackId={0} not mark as 'in queue'.", us.id );
				return;
			}

			var ll1 = ( us.typeInQueue == QueueType.Primary ) ? _primary : _secondary;

			_extractInQueue( us, ll1 );
			_recreateListQueueIds();
		}

		public void fillLists( List<uint> primary, List<uint> secondary )
		{
			var n = _primary.First;
			while( n != null )
			{
				primary.Add( n.Value.id );
				n = n.Next;
			}

			n = _secondary.First;
			while( n != null )
			{
				secondary.Add( n.Value.id );
				n = n.Next;
			}
		}

		/// <summary>
		/// The type is read before extraction because _extractInQueue resets it to None, and it is
		/// needed to re-add the stack to the same queue.
		/// </summary>
		private void _moveToQueueByInitiative( Units.UnitStackBase us, LinkedList<Units.UnitStackBase> queue )
		{
			var type = us.typeInQueue;
			_extractInQueue( us, queue );
			_addByInitiative( us, queue, type );
		}

		private void _extractInQueue( Units.UnitStackBase us, LinkedList<Units.UnitStackBase> queue )
		{
			// A missing stack is only logged; the type is reset either way, which the None
			// assertion in _addByInitiative expects.
			if( false == queue.Remove( us ) )
			{
				_log.ErrorA( "StackId={0} not found in queue, stack.typeInQueue={1}", us.id, us.typeInQueue );
			}

			us.setTypeInQueue( QueueType.None );
		}

		private void _addByInitiative( Units.UnitStackBase us, LinkedList<Units.UnitStackBase> queue, QueueType typeInQueue )
		{
			_log.Assert( QueueType.None == us.typeInQueue, "StackId={0} can't be in queue, stack.typeInQueue={1}",
						 us.id, us.typeInQueue );

			if( queue.Count == 0 )
			{
				us.setTypeInQueue( typeInQueue );
				queue.AddLast( us );
				return;
			}

			// Inserts in front of the first node with lower initiative, so ties go behind
			// existing equals; the current mover at the head keeps its place. With no such node,
			// appends.
			var iter = queue.First;
			// While primary is non-empty its head is first, so this front insertion can only
			// happen in the secondary queue while primary still holds stacks.
			if( iter.Value != first && iter.Value.unitBase.initiative < us.unitBase.initiative )
			{
				us.setTypeInQueue( typeInQueue );
				queue.AddFirst( us );
				return;
			}
			while( iter != null )
			{
				if( iter.Next == null )
				{
					us.setTypeInQueue( typeInQueue );
					queue.AddLast( us );
					return;
				}
				if( iter.Next.Value.unitBase.initiative < us.unitBase.initiative )
				{
					us.setTypeInQueue( typeInQueue );
					queue.AddAfter( iter, us );
					return;
				}
				iter = iter.Next;
			}
		}

		private void _recreateListQueueIds()
		{
			_queueIds.Clear();

			var n = _primary.First;
			while( n != null )
			{
				_queueIds.Add( n.Value.id );
				n = n.Next;
			}

			n = _secondary.First;
			while( n != null )
			{
				_queueIds.Add( n.Value.id );
				n = n.Next;
			}
		}

		/// <summary>
		/// Inserts before the first weaker stack, after any equals, with no side rule. Example:
		/// with 9,7,7,5, a pawn of 7 lands between the second 7 and the 5.
		/// </summary>
		private void _addPawnByInitiative( Units.UnitStackBase us )
		{
			us.setTypeInQueue( QueueType.Primary );

			if( _primary.Count == 0 )
			{
				_primary.AddLast( us );
				return;
			}

			var n = _primary.First;
			while( n != null )
			{
				if( n.Value.unitBase.initiative < us.unitBase.initiative )
				{
					_primary.AddBefore( n, us );
					return;
				}

				n = n.Next;
			}

			_primary.AddLast( us );
		}

		/// <summary>
		/// Keeps primary in descending initiative; ties are placed by side rather than simply
		/// appended.
		/// </summary>
		private void _addByInitiative( Units.UnitStackBase us )
		{
			us.setTypeInQueue( QueueType.Primary );

			if( _primary.Count == 0 )
			{
				_primary.AddLast( us );
				return;
			}

			var frist = _primary.First;

			if( frist.Value.unitBase.initiative < us.unitBase.initiative )
			{
				_primary.AddFirst( us );
			}
			else if( frist.Value.unitBase.initiative == us.unitBase.initiative )
			{
				// Example: a defender head of 8 and a new aggressor of 8 make the aggressor the
				// new head.
				if( frist.Value.realSide == SideType.DEFENDER && us.realSide == SideType.AGGRESSOR )
				{
					_primary.AddFirst( us );
				}
				else if( frist.Next == null || frist.Next.Value.unitBase.initiative != us.unitBase.initiative )
				{
					if( frist.Next != null )
					{
						_log.Assert( frist.Next.Value.unitBase.initiative < us.unitBase.initiative, "Error in logic, call developer." );
					}
					_primary.AddAfter( frist, us );
				}
				else
				{
					frist = _findSpecial( frist.Next, us.realSide );
					_primary.AddAfter( frist, us );
				}
			}
			else
			{
				_log.Assert( frist.Value.unitBase.initiative > us.unitBase.initiative, "Error in logic, call developer." );
				// Example: with 9,7,5 a new 6 finds the 5 and goes before it, while a new 4 finds
				// nothing and is appended.
				frist = _findLessOrEqualInitiative( us.unitBase.initiative );

				if( frist == null )
				{
					_primary.AddLast( us );
				}
				else if( frist.Value.unitBase.initiative == us.unitBase.initiative )
				{
					if( frist.Next == null )
					{
						_primary.AddAfter( frist, us );
					}
					else
					{
						if( frist.Next.Value.unitBase.initiative == us.unitBase.initiative )
						{
							frist = _findSpecial( frist.Next, us.realSide );
							_log.Assert( null != frist, "Error in logic, call developer." );
						}

						_primary.AddAfter( frist, us );
					}
				}
				else
				{
					_primary.AddBefore( frist, us );
				}
			}
		}

		/// <summary>
		/// Walks an equal-initiative run from its second node and returns the node to insert after.
		/// That is the first of the first adjacent pair sharing a side, or the run's last node if
		/// the sides alternate. Example: sides A,D,D return the first D, splitting the two Ds;
		/// A,D,A return the last A.
		/// </summary>
		private LinkedListNode<Units.UnitStackBase> _findSpecial( LinkedListNode<Units.UnitStackBase> n, SideType side )
		{
			_log.Assert( null != n, "Error in logic, call developer." );
			_log.Assert( null != n.Previous, "Error in logic, call developer." );
			_log.Assert( n.Value.unitBase.initiative == n.Previous.Value.unitBase.initiative, "Error in logic, call developer." );

			while( n != null )
			{
				if( n.Value.realSide == n.Previous.Value.realSide )
				{
					return n.Previous;
				}
				if( n.Next == null || n.Value.unitBase.initiative != n.Next.Value.unitBase.initiative )
				{
					return n;
				}
				n = n.Next;
			}

			return null;
		}

		private LinkedListNode<Units.UnitStackBase> _findLessOrEqualInitiative( int initiative )
		{
			var n = _primary.First;
			while( n != null )
			{
				if( n.Value.unitBase.initiative <= initiative )
				{
					return n;
				}
				n = n.Next;
			}

			return null;
		}
	}
}
