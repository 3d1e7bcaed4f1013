/*
 * Tracks the round number, the player turns taken in the round and the current mover. It drives
 * QueueSteps either locally (startNewRound, nextStep) or from server snapshots (synchro,
 * synchroCurrMover).
 */
using BattleLogic1;

using UnityEngine;

using BattleClientProtocol;


namespace Battle1
{
	public class RoundSystem
	{
		private CurrMover _currMover = new CurrMover();

		public RoundSystem( bool isPve )
		{
			queueSteps = new QueueSteps();
			number = 0;
			playerTurnNum = 0;

			savedTimer = new SavedTimer( isPve );
		}

		public void synchro( WorldSnapshot worldSnapshot, StackContainer stackContainer, Arena arena )
		{
			var newRoundNum = (int)worldSnapshot.roundInfo.roundNum;
			// Also redraws when the arena shows a round other than the snapshot's, even if the
			// stored number already matches.
			if (number != newRoundNum  || arena.arenaForm.getVisibleRoundNum() != newRoundNum )
			{
				number = newRoundNum;
				arena.bl.showNewRound();
			}
			playerTurnNum = worldSnapshot.roundInfo.playerTurnNum;
			queueSteps.synchro( worldSnapshot, stackContainer, arena );
		}

		public void synchroCurrMover( TurnInfo turnInfo)
		{
			if (turnInfo == null)
				return;
			currMover.stack = queueSteps.first;
			currMover.endStep = turnInfo.endStep;
			if (turnInfo.alreadyMoved)
				currMover.setAlreadyMoved();
		}

		public int number { get; private set; }

		public uint playerTurnNum { get; private set; }

		public QueueSteps queueSteps { get; private set; }

		public CurrMover currMover { get { return _currMover; } }

		public SavedTimer savedTimer { get; private set; }

		/// <summary>
		/// Ticks each live stack's per-round state, rebuilds the queue and increments the round
		/// number. Returns false when the new queue is empty.
		/// </summary>
		public bool startNewRound( BattleLogic1.BattleLogic bl )
		{
			if (bl.isWaveMode)
				bl.waveModeData.preNewRound(bl);
			playerTurnNum = 0;

			bl.stackContainer.enumStacks( delegate( Units.UnitStackBase us ) { return !us.isDead; }, 
				delegate( Units.UnitStackBase us )
				{
					us.affectedAbilities.resetAlreadyApplyFlag();
					us.affectedAbilities.updateAffectedBeforeRound();
					us.unitBase.cooldownsChecker.tick();
					us.unitBase.counterAttackChecker.newRound();
				}			
											 , false );

			bl.armyOwnerContainer.newRound();

			queueSteps.create( bl.stackContainer );
			currMover.stack = queueSteps.first;

			number++;

			return ! ( null == currMover.stack );
		}

		/// <summary>
		/// Counts the new head if it is a player stack; the first mover set by startNewRound is not
		/// counted.
		/// </summary>
		public bool nextStep(bool needRemoveFirst)
		{
			if( needRemoveFirst )
				queueSteps.removeFirst();
			
			currMover.stack = queueSteps.first;
			var b = false;
			if( currMover.stack != null)
			{
				b = true;
				if( currMover.stack.isPlayer )
				{
					playerTurnNum ++;
				}
			}
			return b;
		}

		/// <summary>
		/// fillLists appends, so roundInfo should arrive with empty primary and secondary lists.
		/// </summary>
		public void fillRoundInfo( RoundInfo roundInfo )
		{
			roundInfo.roundNum = (uint) number;
			queueSteps.fillLists (roundInfo.primary, roundInfo.secondary);
			roundInfo.playerTurnNum = playerTurnNum;
		}
	}
}
