/*
 * Declares the location calls a remote side can invoke on the client, covering location entry,
 * manager proxies, hero and node state, movement on the node graph, battles, quests, shops,
 * patrol, gifts, ratings, castles and clans. Every member carries [RemoteMethod]; only
 * getExtraConnectionParameters and getChatClient return a value, and the rest are void. Outcomes
 * and errors come back as plain ints, as in moveOnGraphError, onStartBattleFailed,
 * onBattleInviteRequestCanceled, upgradeSpellAnswer and specificClanOperationComplete, not as
 * typed results.
 */
#region usings

using System.Collections.Generic;
using ZENRAVIA.Server.Battle;
using Protocol;
using SharedTypes;
using AI;
using Network.Core;

#endregion

namespace ZalsaRio.UnityClient
{	
	[RemoteClass]
	[LCallsProfiler(false)]
	public interface ILocationClient
	{
	    /// <summary>
	    /// Unlike nearly every member here it returns a value, an ExtraConnectionParams, so the
	    /// caller gets data back rather than only sending a notification.
	    /// </summary>
	    [RemoteMethod]
		ExtraConnectionParams getExtraConnectionParameters();

	    /// <summary>
	    /// Passes the location as a RAILocation together with a separate int locationId.
	    /// </summary>
	    [RemoteMethod]
	    void enterToLocation(RAILocation location, int locationId);

	    /// <summary>
		/// Delegate for specific managers of the location
		/// </summary>
		/// <param name="neighbourManager">Zone objects manager</param>
		/// <param name="armyManager">Army objects manager</param>
        [RemoteMethod]
        void setManagers(ZENRAVIA.Server.Location.Neighbours.RINeighbourManager neighbourManager, ZENRAVIA.Server.Location.ArmyManager.RIArmyManager armyManager, ZENRAVIA.Server.Location.CastleManager.RICastleManager castleManager, AI.RICustomSettings settings, ZENRAVIA.Server.Location.RIChatService chatService, string serverVersionHash);

        [RemoteMethod]
        void setHeroDescription(HeroDescription description);

        [RemoteMethod]
        void playerInited(ObjectId playerId);
        
        /// <summary>
        /// Set current event text
        /// </summary>
        [RemoteMethod]
        void setCurrentEvent(List<TextEventInfoSimple> curentEvents);

        [RemoteMethod]
        void setSpecificStates(List<ActorLogicState> states);

        [RemoteMethod]
        void setHeroNodesVisible(List<uint> nodes);

        /// <summary>
        /// The two lists differ in element type: disabled nodes come as EntityFlags and active ones
        /// as uint ids, so they cannot be merged without conversion.
        /// </summary>
        [RemoteMethod]
        void setHeroNodesActivity(List<EntityFlags> nodesDisabled, List<uint> nodesActive);

        /// <summary>
        /// Victory counts travel as CountLimitPair here and again in onSetValorMedalVictoriesCount.
        /// </summary>
        [RemoteMethod]
        void initHeroNodesMedal(List<uint> nodes, List<CountLimitPair> nodesVictories);

        [RemoteMethod]
        void onSetValorMedal(uint nodeId, bool bSet);

        [RemoteMethod]
        void onSetValorMedalReward(ValorMedalReward reward, int sessionId);

        [RemoteMethod]
        void onSetValorMedalVictoriesCount(CountLimitPair victoriesCount);
        
        [RemoteMethod]
        void setPlayerNodeId(uint nodeId, bool bForceMovedFromLocked);

        [RemoteMethod]
        void moveOnGraphError(int moveError);

        /// <summary>
        /// Move times are doubles and stamina values are longs; isPathRestore and isStaminaBoosted
        /// are two independent flags on the same call.
        /// </summary>
        [RemoteMethod]
        void moveObjectOnGraph(uint startNodeId, uint destNodeId, double consumedMoveTime, double totalMoveTime, long staminaNeed, long staminaHave, bool isPathRestore, bool isStaminaBoosted);

        [RemoteMethod]
		void onStartBattle(RBattleInstance battle, bool showCountdownTimer);

        /// <summary>
        /// errorCode is a plain int rather than an enum type.
        /// </summary>
        [RemoteMethod]
        void onStartBattleFailed(int errorCode);

		[RemoteMethod]
        void onFinishBattle(BattleResult battleResult);
        
        [RemoteMethod]
        void onShowChat(ChatDataDescription chatContent, int chatId);

        [RemoteMethod]
        void onShowMessageBox(string label, bool isQuestion, bool isUseTemplate, int mbId);

        [RemoteMethod]
        void onExecuteScript(string name, string param);

        [RemoteMethod]
        void onInitQuestData(QuestsInitData questinitData);

        [RemoteMethod]
        void onAddNewQuest(ActiveQuestDescription quest);

        [RemoteMethod]
        void onUpdateQuest(ActiveQuestDescription quest);

        [RemoteMethod]
        void onUpdateQuestCounter(RemoteQuestsCounterDesc counter);
        
        [RemoteMethod]
        void onAddHistoryQuest(ArchiveQuest history);

        /// <summary>
        /// Both invite calls name the aggressor by ObjectId; the request carries an int requestId
        /// and the cancel carries an int errorCode.
        /// </summary>
        [RemoteMethod]
        void onBattleInviteRequest(ObjectId agressor, int requestId);

        [RemoteMethod]
        void onBattleInviteRequestCanceled(ObjectId agressor, int errorCode);

        [RemoteMethod]
        void onSetNodeArmies(uint nodeId, List<NodeArmyDescription> activeArmies, List<NodeArmyDescription> dungeonArmies); //Methood for AI.LocationNodes

        /// <summary>
        /// The other member with a return value: it gives back an RIChatClient.
        /// </summary>
        [RemoteMethod]
        RIChatClient getChatClient();

        [RemoteMethod]
        void onSetNodeShoplInfo(LocationNodesShopInfo mallInfo);  

        [RemoteMethod]
        void onPurchaseResult(TradeSessionResultData result);

        [RemoteMethod]
        void onSetItemsForCredits(ItemForCreditList2 malls);

		[RemoteMethod]
		void onPopStoredEvents(PlayerRuntimeEventsDataList events);

        [RemoteMethod]
        void setStaminaIncrementTimer(StaminaIncrementTimer staminaIncTimer);

        /// <summary>
        /// The patrolModeStart through patrolModeCheatShow members form the patrol group. Start
        /// takes a uint length, and patrolModeEvent and patrolModeInitStateToIndex take an int
        /// index. Stop takes a long finishTime, a doubleReward flag and a uint nomey, and exit
        /// takes an abort flag.
        /// </summary>
        [RemoteMethod]
        void patrolModeStart(uint length);

        [RemoteMethod]
        void patrolModeStop(long finishTime, bool doubleReward, uint nomey);

        [RemoteMethod]
        void patrolModeEvent(int index);

        [RemoteMethod]
        void patrolModeExit(bool abort);

        [RemoteMethod]
        void patrolModeInvalidStartRequest();

        [RemoteMethod]
        void patrolModeInitAsFinishState();

        [RemoteMethod]
        void patrolModeInitStateToIndex(int index);

        [RemoteMethod]
        void patrolModeCheatShow(PatrolModeData data);

        /// <summary>
        /// получен ответ на запрос улучшения способности
        /// </summary>
        /// <param name="result">результат операции (0 - ошибка, 1 - способность улучшена)</param>
        /// <param name="abilityId">тип улучшенной способности или 0, если операция завершилась не успешно</param>
        /// <param name="level">уровень проулучшенной способности или 0, если операция завершилась не успешно</param>
        [RemoteMethod]
        void upgradeSpellAnswer(int result, uint abilityId, uint level);

        /// <summary>
        /// Takes exactly three creature id and count pairs as separate uint parameters, so one call
        /// carries at most three pairs.
        /// </summary>
        [RemoteMethod]
        void onBoosterOpened(uint creature_id1, uint count1, uint creature_id2, uint count2, uint creature_id3, uint count3);

        /// <summary>
        /// Server time arrives as an int named serverUnixTime.
        /// </summary>
        [RemoteMethod]
        void serverTimeSync(int serverUnixTime);

        [RemoteMethod]
        void OnSetGiftResult(GiftOperationResult result);

        [RemoteMethod]
        void onSetRatingsManagerData(RatingsManagerData data);

        [RemoteMethod]
        void OnSetInvites(List<string> invites);

        [RemoteMethod]
        void OnSetDungeons(HeroDungeons dungeons);

        [RemoteMethod]
        void OnSetCollectionInfo(HeroCollection collectionInfo);

        [RemoteMethod]
        void OnSetCastleInfo(HeroCastleData castle);

        /// <summary>
        /// Clan data comes as a whole ClanDescription, and specificClanOperationComplete reports an
        /// outcome only as an int errorCode.
        /// </summary>
        [RemoteMethod]
        void updateClanDescription(ClanDescription description);

		[RemoteMethod]
		void specificClanOperationComplete(int errorCode);

	}
}
