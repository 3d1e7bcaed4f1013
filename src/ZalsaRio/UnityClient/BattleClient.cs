/*
 * Hands each battle server call to the arena of the current session, except initBattle,
 * battleNotStarted and pingRequest. Every other handler fetches the arena through _arena and does
 * nothing further when it gets null. Action and turn calls become commands added to the arena's
 * battle logic (bl). World state, rounds, parameters and the result go to its network helper, and
 * cooldowns go to its hot spell panel. initBattle has to come first, since the arena the later
 * calls look for comes from the tasks it queues.
 */
using System.Collections.Generic;

using BattleClientProtocol;
using Logic;
using SharedTypes;
using ZENRAVIA.Server.Battle;

namespace ZalsaRio.UnityClient
{
	/// <summary>
	/// Receives the battle server's calls for this client (through LIBattleClient). initBattle
	/// queues the arena scene load and the arena init; every other call goes to the current
	/// arena's ArenaNetworkHelper or battle logic. battleConnector is the server's battle the
	/// client sends its actions to; LocationClient sets it when a battle starts.
	/// </summary>
	public class BattleClient : IBattleClient
	{
		/// <summary>
		/// Same value as LIBattleClient._typeId, so this id cannot drift from the L-class's.
		/// </summary>
		public const int typeId = LIBattleClient._typeId;

		private static Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(BattleClient));
		/// <summary>
		/// Stays null until setBattleConnector is called; pingRequest validates it with
		/// REntityBase.isValid before answering.
		/// </summary>
		private RBattleInstance _battleConnector;

		public RBattleInstance battleConnector
		{
			get { return _battleConnector; }
		}

		/// <summary>
		/// Overwrites any earlier connector as it stands.
		/// </summary>
		public void setBattleConnector(RBattleInstance battleConnector)
		{
			_battleConnector = battleConnector;
		}

		/// <summary>
		/// Null, with an error logged, when no arena is loaded: calls for an arena that is not
		/// there are dropped.
		/// </summary>
		private Arena _arena(string method)
		{
			// Both the session and its arena may be missing, so both are checked before the arena
			// is returned.
			LogicSession session = GameCore.getSession();
			Arena arena = session != null ? session.arena : null;
			if (arena == null)
			{
				// The caller's method name is passed in only so the log shows which call was
				// dropped.
				_log.Error("BattleClient.{0}: no arena", method);
			}
			return arena;
		}

		#region IBattleClient
		public void initBattle(InitBattleData initBattleData, bool isRestoredBattle)
		{
			_log.Debug("initBattle: scene='{0}' grid='{1}' restored={2}", initBattleData.arenaSceneName, initBattleData.arenaGridName, isRestoredBattle);
			LogicSession session = GameCore.getSession();
			// getSession() is used here and in battleNotStarted without a null check, so a session
			// must exist when these calls arrive. The scene task is added before the arena task,
			// and InitArenaTask receives this client.
			session.addTask(new LoadSceneTask(initBattleData.arenaSceneName, SceneMode.Battle, initBattleData.battleId, initBattleData.isTutorial1Battle, initBattleData.arenaGridName));
			session.addTask(new InitArenaTask(this, initBattleData));
		}

		public void battleNotStarted()
		{
			_log.Warn("Battle not started");
			// Clears the wait for a battle start after the server reports that the battle did not
			// begin.
			GameCore.getSession().setWaitingForStartBattle(LogicSession.WaitBattleState.NO_WAITING);
		}

		public void pingRequest()
		{
			// Answers only when a valid connector has been set; otherwise the ping goes unanswered
			// and nothing is logged.
			if (Network.Core.RClasses.REntityBase.isValid(_battleConnector))
			{
				_battleConnector.pingAnswer();
			}
		}

		public void synchroStartBattleTime(float time, float ping)
		{
			Arena arena = _arena("synchroStartBattleTime");
			if (arena != null) arena.bl.synchroStartBattleTime(time, ping);
		}

		public void startBattleMode(DeltaWorld delta, float ping)
		{
			Arena arena = _arena("startBattleMode");
			if (arena != null) arena.networkHelper.startBattleMode(delta, ping);
		}

		public void recoveryBattle(DeltaWorld delta, float ping, float commonBtlTime)
		{
			Arena arena = _arena("recoveryBattle");
			// Like startBattleMode but also carries the common battle time, for a battle being
			// recovered.
			if (arena != null) arena.networkHelper.recoveryBattle(delta, ping, commonBtlTime);
		}

		public void setWorldSnapshot(WorldSnapshot worldSnapshot)
		{
			Arena arena = _arena("setWorldSnapshot");
			if (arena != null) arena.bl.setWorldSnapshot(worldSnapshot);
		}

		public void newRound(int roundNum)
		{
			Arena arena = _arena("newRound");
			if (arena != null) arena.networkHelper.newRound(roundNum);
		}

		public void nextStep(DeltaWorld delta)
		{
			Arena arena = _arena("nextStep");
			// Each step's world delta goes to the battle logic, not to the network helper.
			if (arena != null) arena.bl.nextStep(delta);
		}

		public void actionMove(ActionMove actionMove)
		{
			Arena arena = _arena("actionMove");
			// From here to resetTutorialMode and setNewPredictionMode, each call only adds a
			// command to the battle logic through its addCmd method.
			if (arena != null) arena.bl.addCmdActionMove(actionMove);
		}

		public void actionMovedAttack(ActionMovedAttack action)
		{
			Arena arena = _arena("actionMovedAttack");
			if (arena != null) arena.bl.addCmdActionMovedAttack(action);
		}

		public void actionNotmovedAttack(ActionNotmovedAttack action)
		{
			Arena arena = _arena("actionNotmovedAttack");
			if (arena != null) arena.bl.addCmdActionNotmovedAttack(action);
		}

		public void actionUseSpell(ActionUseSpell action)
		{
			Arena arena = _arena("actionUseSpell");
			if (arena != null) arena.bl.addCmdActionUseSpell(action);
		}

		public void actionUseFriendSpell(ActionUseFriendSpell action)
		{
			Arena arena = _arena("actionUseFriendSpell");
			if (arena != null) arena.bl.addCmdActionUseFriendSpell(action);
		}

		public void notifyPostponementStep(uint unitId)
		{
			Arena arena = _arena("notifyPostponementStep");
			// A postponement notice becomes a postponement-turn command for that unit id.
			if (arena != null) arena.bl.addCmdActionPostponementTurn(unitId);
		}

		public void skipTurn(uint stackId)
		{
			Arena arena = _arena("skipTurn");
			if (arena != null) arena.bl.addCmdSkipTurn(stackId);
		}

		public void onEndTurnTime()
		{
			Arena arena = _arena("onEndTurnTime");
			if (arena != null) arena.bl.addCmdOnEndTurnTime();
		}

		public void onEndAnimation()
		{
			Arena arena = _arena("onEndAnimation");
			if (arena != null) arena.bl.addCmdOnEndAnimation();
		}

		public void resetTutorialMode(TurnInfo turnInfo)
		{
			Arena arena = _arena("resetTutorialMode");
			if (arena != null) arena.bl.addCmdResetTutorialMode(turnInfo);
		}

		public void setNewPredictionMode(bool newValue)
		{
			Arena arena = _arena("setNewPredictionMode");
			if (arena != null) arena.bl.addCmdSetNewPredictionMode(newValue);
		}

		public void changedParams(ChangedStackParams prms)
		{
			Arena arena = _arena("changedParams");
			if (arena != null) arena.networkHelper.changedParams(prms);
		}

		public void setUnitNewRpgParams(DeltaUnitRpgParams data)
		{
			Arena arena = _arena("setUnitNewRpgParams");
			if (arena != null) arena.networkHelper.setUnitNewRpgParams(data);
		}

		public void setHotSpellCount(uint itemId, uint count)
		{
			Arena arena = _arena("setHotSpellCount");
			if (arena != null) arena.networkHelper.setHotSpellCount(itemId, count);
		}

		public void setSpellCooldown(CooldownsData spellCooldown)
		{
			Arena arena = _arena("setSpellCooldown");
			// A null CooldownsData still reaches the panel, as null cooldowns, rather than being
			// skipped.
			if (arena != null) arena.hotSpellPanelHelper.setCooldownsData(spellCooldown != null ? spellCooldown.cooldowns : null);
		}

		public void setScrollsUsageInfo(List<SpellbookDescription.ScrollUsageInfo> list)
		{
			Arena arena = _arena("setScrollsUsageInfo");
			if (arena != null) arena.networkHelper.setScrollsUsageInfo(list);
		}

		public void battleFinish(BattleResult battleResult)
		{
			Arena arena = _arena("battleFinish");
			// If no arena is loaded, _arena logs the call and the battle result is dropped.
			if (arena != null) arena.networkHelper.battleFinish(battleResult);
		}
		#endregion
	}
}
