/*
 * Handles the server's callbacks for the player's location session and turns each one into
 * client-side state changes. Most handlers get the current LogicSession from GameCore and either
 * write straight into session or playerData fields, or queue a task with addTask so the work runs
 * later in queue order. The owning NetworkClient supplies the chat and battle clients and is told
 * about key server actions. Some handlers open or close patrol, chat and message forms directly.
 * Timer is a small countdown that only advances when service is called with elapsed time.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Diagnostics;
using SharedTypes;
using Gui;
using AI;
using Audio;
using Common.Logger;
using PatrolMode;
using Protocol;
using Logic;
using ZENRAVIA.Server.Location.ArmyManager;
using ZENRAVIA.Server.Location.CastleManager;
using ZENRAVIA.Server.Location;
using ZENRAVIA.Server.Battle;
using Network.Core.RClasses;
using ZENRAVIA.Server.Location.Neighbours;

namespace ZalsaRio.UnityClient
{
	/// <summary>
	/// Receives calls through ILocationClient. It keeps little state of its own: a flag that stops
	/// repeat tutorial-friend requests and a static count of premium offers shown.
	/// </summary>
	public class LocationClient : ILocationClient
  {
		public const int typeId = LILocationClient._typeId;
		/// <summary>
		/// Owning network client, used for key-server-action notifications, chat client access and
		/// the battle connector.
		/// </summary>
		private NetworkClient m_Parent;
		private Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(LocationClient));
		public LocationClient(NetworkClient parent)
		{
			m_Parent = parent;  
		}
		
        /// <summary>
        /// Builds the parameters sent when connecting: game language, currency and platform, device
        /// token, a device type fixed to Android, and a device subtype taken from the video chip.
        /// </summary>
        public ExtraConnectionParams getExtraConnectionParameters()
        {
			ExtraConnectionParams res = new ExtraConnectionParams();
			res.lng = GameCore.gameLanguage;
			
			// The social-network values are used only when the API exists and reports Inited.
			// Otherwise the code falls back to Crystal currency and the facebook platform id.
			SocialNetworkApi sna = GameCore.getSocialNetworkApi();
			if(sna != null && sna.Inited())
			{
				// if not null - in social network
				res.moneyType = sna.GetCurrency();
				res.socNetOrPlatform = sna.GetItemMallType();
			}
			else
			{
				// if null - on site
				res.moneyType = MoneyType.Crystal;
				res.socNetOrPlatform = SocialNetworkOrPlatformIDs.facebook;
			}
			res.deviceToken = Tablet.GetDeviceToken();
			res.deviceType = DEVICE_TYPE.DEVICE_TYPE_ANDROID;
			// Tegra 3 is checked before the Amazon flag, so a device that is both gets 0. Other
			// Amazon devices get 1, and everything else gets -1.
			switch(VideoChip.getType)
			{
			case VideoChipTypes.NVIDIA_TEGRA_3: 
				res.deviceSubType = 0;
				break;
			default:
				if(VideoChip.isAmazon)
				{
					res.deviceSubType = 1;
				}
				else
				{
					res.deviceSubType = -1;
				}
				break;           
			}
			return res;
		}
		
		/// <summary>
		/// onKeyServerAction runs before any check, even when location is null. An InitLocationTask
		/// is queued on every valid call, but a scene load is queued only when the id changes.
		/// Example: with locationId at 5, entering 5 queues only the init task, while entering 7
		/// also queues a scene load.
		/// </summary>
		public void enterToLocation(RAILocation location, int locationId)
		{
			m_Parent.onKeyServerAction();
			if(location == null)
			{
				_log.Error("enterToLocation got location == null");
				return;
			}
			
			LogicSession session = GameCore.getSession();
			if(session == null)
			{
				_log.Error("Session is null.");
				return;
			}
			session.addTask(new InitLocationTask(location));
			if(locationId == session.locationId)
				return;
			
			// The new id is stored before the description lookup. If the lookup fails, a later
			// call with the same id still returns at the equality check above.
			session.locationId = locationId;
			LocationDescription locationInfo = session.locationDescriptions.getInfo(locationId, false);
			if(locationInfo == null)
			{
				_log.ErrorA("Not found info for location id {0}", locationId);
				return;
			}
			
			session.addTask(new LoadSceneTask(locationInfo.clientName, SceneMode.Adventure, (uint)locationId, false, string.Empty));
		}
		
		/// <summary>
		/// Set once the friends request goes out. Nothing here clears it, so each LocationClient
		/// instance sends that request at most once.
		/// </summary>
		private bool _sendTutorialFriendRequest = false;
		
		public void setHeroDescription(HeroDescription description)
		{
			_tryGetTutorialBattleFriend(description);
			
			LogicSession session = GameCore.getSession();
			
			bool isRegeneratedNow = false;
			bool isPremiumLicenseNeed = false;
			uint prevWinsRPvp = 0;
			uint winsRPvp = 0;
			
			if(session.playerData.description != null && description != null)
			{
				// True only when stamina drops from positive to exactly zero. Example: previous 3
				// and new 0 gives true; previous 0 and new 0 gives false.
				isRegeneratedNow = session.playerData.description.stamina > 0 && 0 == description.stamina;
				// True when the hero has no premium-account license and stamina falls from above
				// the threshold to at or below it. Example with threshold 10: 12 going to 10 gives
				// true, 12 going to 11 gives false, and 9 going to 5 gives false.
				isPremiumLicenseNeed = !description.licenses.Exists((license)=>license.impactType == Shared.GlobalImpacts.GlobalImpactsIds.GlobalLicensePremiumAccount)
					&& session.playerData.description.stamina > session.baseCoefficients.premiumLicenseOfferStaminaTreshold
					&& !(description.stamina > session.baseCoefficients.premiumLicenseOfferStaminaTreshold);
				prevWinsRPvp = session.playerData.description.pvpHeroInfo.winsRPvp;
			}
			winsRPvp = description.pvpHeroInfo.winsRPvp;
			// Wins are published when no description was stored before, or when the count changed,
			// and only if a social API exists.
			if((session.playerData.description == null || prevWinsRPvp != winsRPvp) && GameCore.getSocialNetworkApi() != null)
			{
				GameCore.getSocialNetworkApi().PublishWins((int)winsRPvp, null);
			}
			
			session.playerData.description = description;
			session.addTask(new UpdateHeroDescriptionTask());
			
			if(isRegeneratedNow)
			{
				// The stamina minishop is shown through a callback task limited to the adventure
				// state, not opened right away.
				session.addTask(new UpdateCallbackTask(UpdateCallbackTask.CheckState.AdventureOnly, 
				()=>Gui.StaminaMinishopForm.show(null)));
			}
			
			// The static counter allows one offer at most, and it is shared by all instances. The
			// counter also rises when an offer task is already queued, so that case uses up the
			// single offer as well.
			if(isPremiumLicenseNeed && _PremiumLicenseOffersCount < 1)
			{
				if(!session.hasTaskOfType<ShowPremiumLicenseOfferTask>())
				{
					session.addTask(new ShowPremiumLicenseOfferTask(PremiumLicenseShop.Item.Grade.Bronze));
				}
				_PremiumLicenseOffersCount++;
			}
		}
		
		/// <summary>
		/// If the tutorial friend data still needs initializing, this asks the social API once for
		/// the user's friends and sends one chosen friend to the server. If the data is already
		/// initialized, it only requests that friend's avatar.
		/// </summary>
		private void _tryGetTutorialBattleFriend(HeroDescription description)
		{
			if(description!=null)
			{
				//if tutorialFriendData is empty
				if(description.tutorialFriendData.isNeedInit())
				{
					//and send request
					if(!_sendTutorialFriendRequest)
					{
						//and get soc.api
						SocialNetworkApi api = GameCore.getSocialNetworkApi();
						if(api!=null)
						{
							_sendTutorialFriendRequest = true;
							//and get user's friends data
							api.GetUserFriendsData((user_friends_data) =>
							{
								string first_name = string.Empty;
								string last_name = string.Empty;
								string photo = string.Empty;
								int sex = -1;//-1 to db = Framework.NativeType.UndefinedInt32;
								_log.Warn("tfb: get friends list, count={0}", user_friends_data != null ? user_friends_data.Count : 0);
								// Friends with app_user false are preferred. One entry is picked
								// at random from the chosen list.
								if(user_friends_data!=null && user_friends_data.Count>0)
								{
									//select user from no-app friends first
									List<SocialNetworkUserData> no_app_list =
										user_friends_data.FindAll((SocialNetworkUserData d)=>d.app_user==false);
									SocialNetworkUserData user = null;
									// Falls back to the whole friends list when every friend is an
									// app user.
									if(no_app_list==null || no_app_list.Count==0)
									{
										user = user_friends_data[RandomStatic.Next(user_friends_data.Count)];
									}
									else
									{
										user = no_app_list[RandomStatic.Next(no_app_list.Count)];
									}
									first_name = user.first_name;
									last_name = user.last_name;
									photo = user.photo;
									sex = user.sex;
								}
								//and send result to server
								GameCore.getSession().addTask(new SendTutorialFriendDataTask(first_name, last_name, photo, sex));
							});
						}
					}
					//if tutorialFriendData is inited
				}else if(description.tutorialFriendData.isInit)
				{
					//inited
					//and get avatar
					GameCore.getSession().tryGetAvatarTutorialFriend(description.tutorialFriendData.avatarUrl, description.tutorialFriendData.sex);
				}
			}
		}
		
		/// <summary>
		/// Any null interface logs an error and returns before anything is stored. So the session
		/// receives all five managers or none of them.
		/// </summary>
		public void setManagers(RINeighbourManager neighbourManager,  RIArmyManager armyManager, RICastleManager castleManager, RICustomSettings settings,
		                     RIChatService chatService, string serverVersionHash)
        {
            if(neighbourManager == null)
            {
                _log.Error("Can't get NeighbourManager interface");
                return;
            }
            if(armyManager == null)
            {
                _log.Error("Can't get ArmyManager interface");
                return;
            }
			if(castleManager == null)
			{
                _log.Error("Can't get CastleManager interface");
                return;
			}
			if(settings == null)
			{
                _log.Error("Can't get CustomSettings interface");
                return;
			}
            if(chatService == null)
            {
                _log.Error("Can't get ChatService interface");
                return;
            }
			
			// versionCheck is passed through doCheck before its hash is compared with the server's
			// hash.
			Common.VersionChecking.doCheck(Network.Client.ClientNetwork.the.versionCheck);
			if(Network.Client.ClientNetwork.the.versionCheck.versionHashCode != serverVersionHash)
			{
				// On a mismatch the connection is closed, the error is logged, a disconnect
				// message box is queued, and none of the managers are stored.
				Network.Client.ClientNetwork.the.closeConnection();
				_log.Error("Version check failed, R-objects declarations are not the same on the client and on the server" + Environment.NewLine +
					"Client version hash: '{0}'" + Environment.NewLine +
					"Server version hash: '{1}'", Network.Client.ClientNetwork.the.versionCheck.versionHashCode, serverVersionHash);
				GameCore.getSession().addTask(new ShowSimpleMassageBoxTask("MT_DisconnectedWrongVersion", false, true, -1, null, true));
				return;
			}
			
            // Reached only after all five interfaces are present and the version hashes match.
            _log.Debug("Got NeighbourManager and ArmyManager interfaces");
            LogicSession session = GameCore.getSession();
            session.setRINeibourManager(neighbourManager);
            session.setRIArmyManager(armyManager);
			session.setRICastleManager(castleManager);
			session.setRICustomSettings(settings);
			session.setRIChatService(chatService);
		}

        /// <summary>
        /// Reads playerData.description.level when a social API exists, so setHeroDescription must
        /// already have stored a description by then. bInited is set last.
        /// </summary>
        public void playerInited(ObjectId playerId)
        {
            LogicSession session = GameCore.getSession();
            session.setPlayerId(playerId);
            if(GameCore.getSocialNetworkApi() != null)
                GameCore.getSocialNetworkApi().PublishLevel((int)session.playerData.description.level);
			session.bInited = true;
        }

        /// <summary>
        /// Stores the event list, then refreshes the actors panel only if one currently exists.
        /// </summary>
        public void setCurrentEvent(List<TextEventInfoSimple> curentEvents)
        {
            LogicSession session = GameCore.getSession();
            session.currentEvents = curentEvents;
            if(ActorsPanelWidget.currentActorsPanelWidget != null)
                ActorsPanelWidget.currentActorsPanelWidget.setActors();
        }

        /// <summary>
        /// Reuses an existing private chat when activatePrivateChatcIfExist returns true. Otherwise
        /// it asks the chat service, passing the new request's onRequestResult as the result
        /// callback.
        /// </summary>
        internal void startChatWithFriend(int clientId)
        {
			if(!m_Parent.chatClient.activatePrivateChatcIfExist(clientId))
			{
				LogicSession session = GameCore.getSession();
	            if(session != null && REntityBase.isValid(session.chatService))
	            {
	                PrivateChatRequest request = new PrivateChatRequest(this, clientId);
					session.chatService.requestChatWithPlayer(clientId, request.onRequestResult);
	            }
	            else
	            {
	                _log.Error("Cant create chat.Session is not valid.");
	            }
			}
        }

        /// <summary>
        /// A result of 0 opens the chat. Any other code is turned into text by errorCodeToString
        /// and shown in an OK-only box. The title and text are set on the task after it is queued.
        /// </summary>
        internal void onRequestResult(PrivateChatRequest privateChatRequest, byte result)
        {
            if(result == 0)
            {
                m_Parent.chatClient.showChat();
            }
            else
            {
                string errorText = PrivateChatRequest.errorCodeToString(result);
                InfoMessageTask simpleMessageBox = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
                GameCore.getSession().addTask(simpleMessageBox);
                simpleMessageBox.setTitle("MT_Error");
                simpleMessageBox.setText(errorText);
            }
        }

        /// <summary>
        /// The battle connector is stored first because _callBattleAddPlayer reads it back from
        /// battleClient. The countdown form appears only when asked for and while a
        /// seeking-rated-match form exists.
        /// </summary>
        public void onStartBattle(RBattleInstance battle, bool showCountdownTimer)
        {
			m_Parent.onKeyServerAction();
			m_Parent.battleClient.setBattleConnector(battle);
			if(showCountdownTimer && GameCore.getSession().seekingRatedMatchForm != null)
			{
				StartBattleTimerForm.show(null);
			}

			switch(GameCore.getSession().waitBattleState)
			{
			case LogicSession.WaitBattleState.WAIT_PVP_RANKED:
			case LogicSession.WaitBattleState.WAIT_APVP:
				// For ranked and APVP waits, the player is added when the sound's callback runs.
				// If PlaySound returns false, the player is added at once, so addPlayer is reached
				// on both paths.
				if(false == SoundManager.Singleton.PlaySound("start_rated_battle", new Action(_callBattleAddPlayer)))
				{
					_callBattleAddPlayer();
				}
				break;
			default:
				_callBattleAddPlayer();
				break;
			}
        }
		
		/// <summary>
		/// Reads the connector stored by onStartBattle and does nothing if REntityBase.isValid
		/// rejects it.
		/// </summary>
		void _callBattleAddPlayer()
		{
			RIBattleClient riBattleClient = m_Parent.rBattleClient;
			RBattleInstance riBattleInstance = m_Parent.battleClient.battleConnector;
			if(REntityBase.isValid(riBattleInstance))
            {
                riBattleInstance.addPlayer(riBattleClient);
            }
		}

        /// <summary>
        /// The raw int is cast to BattleStartErrorCodes before the session handles it.
        /// </summary>
        public void onStartBattleFailed(int errorCode)
        {
            LogicSession session = GameCore.getSession();
            session.onStartBattleFailed((BattleStartErrorCodes)errorCode);
        }

        public void onFinishBattle(BattleResult battleResult)
        {
            _log.Debug("onFinishBattle");
        }

        /// <summary>
        /// lastNodUid changes right away, while the node itself is applied later by the queued
        /// SetNodeTask.
        /// </summary>
        public void setPlayerNodeId(uint nodeId, bool bForceMovedFromLocked)
        {
            GameCore.getSession().lastNodUid = nodeId;
			GameCore.getSession().addTask(new SetNodeTask(nodeId, bForceMovedFromLocked));
        }

        /// <summary>
        /// Logs the error by its enum name, then clears the session's wait for a move result, as
        /// moveObjectOnGraph does after a successful move.
        /// </summary>
        public void moveOnGraphError(int moveError)
        {
			ClientMoveOnGraphRequestError error = (ClientMoveOnGraphRequestError)moveError;
			_log.Info("Move on graph error {0}", error); 
            GameCore.getSession().dropWaitingForMoveResult();
        }
        
        /// <summary>
        /// The move is queued as a task before the wait is cleared, so the timing values reach
        /// MoveToNodeTask unchanged.
        /// </summary>
        public void moveObjectOnGraph(uint startNodeId, uint destNodeId, double consumedMoveTime, 
                double totalMoveTime, long staminaNeed, long staminaHave, bool isPathRestore, bool isStaminaBoosted)
        {
            GameCore.getSession().addTask(new MoveToNodeTask(startNodeId, destNodeId, consumedMoveTime, totalMoveTime, staminaNeed, staminaHave, isPathRestore, isStaminaBoosted));
            GameCore.getSession().dropWaitingForMoveResult();
        }
		
        /// <summary>
        /// This and the node and medal handlers below write to playerData at once instead of
        /// queuing tasks.
        /// </summary>
        public void setSpecificStates(List<SharedTypes.ActorLogicState> states)
        {
            GameCore.getSession().playerData.processActorStates(states);
        }

        public void setHeroNodesVisible(List<uint> nodes)
        {
            GameCore.getSession().playerData.processNodesVisibility(nodes);
        }

        public void setHeroNodesActivity(List<EntityFlags> nodesDisabled, List<uint> nodesActive)
        {
            GameCore.getSession().playerData.processNodesActivity(nodesDisabled, nodesActive);
        }

        public void initHeroNodesMedal(List<uint> nodes, List<CountLimitPair> nodesVictories)
        {
            GameCore.getSession().playerData.initNodeMedals(nodes, nodesVictories);
        }

        public void onSetValorMedal(uint nodeId, bool bSet)
        {
            GameCore.getSession().playerData.setValorMedal(nodeId, bSet);
        }
        public void onSetValorMedalVictoriesCount(CountLimitPair victoriesCount)
        {
            GameCore.getSession().playerData.setValorMedalVictoriesCount(victoriesCount);
        }

        /// <summary>
        /// Queued with a null second argument and the server's session id.
        /// </summary>
        public void onSetValorMedalReward(ValorMedalReward reward, int sessionId)
        {
            GameCore.getSession().addTask(new ShowValorMedalTask(reward, null, sessionId));
        }

		public void onShowChat(ChatDataDescription chatContent, int chatId)
        {
            GameCore.getSession().addTask(new ShowActorDialogTask(chatContent, chatId));
        } 

        /// <summary>
        /// Question labels get OK and Cancel buttons, others get OK only. isUseTemplate chooses
        /// between setText and setSimpleText.
        /// </summary>
        public void onShowMessageBox(string label, bool isQuestion, bool isUseTemplate, int mbId)
        {
            InfoMessageForm.DialogMode dialogMode = isQuestion?InfoMessageForm.DialogMode.OkCancel:InfoMessageForm.DialogMode.OkOnly;
            InfoMessageTask task = new InfoMessageTask(dialogMode, InfoMessageForm.BackType.Experience);
			task.setTitle("MT_Info");
            if(isUseTemplate)
            {
                task.setText(label);
            }
            else
            {
                task.setSimpleText(label);
            }
            task.setButtonsCallback((InfoMessageForm.InfoButton button) =>
			  {
                // Sends the pressed button's value offset by 3, together with the mbId the server
                // gave. Example: a button whose value is 1 sends 4.
                GameCore.getSession().sendMessage(3 + (int)button, ObjectId.invalidId, string.Empty, mbId);
            });
            GameCore.getSession().addTask(task);
        }

        public void onExecuteScript(string name, string param)
        {
        }

        /// <summary>
        /// After the initial load, the quest info is refreshed with false, as for history quests.
        /// Adding, updating and counter changes pass true.
        /// </summary>
        public void onInitQuestData(QuestsInitData questinitData)
        {
            _log.Debug("Quests data. Active: {0}, History: {1}", questinitData.questsActive.Count, questinitData.questsHistory.Count);
            LogicSession session = GameCore.getSession();
            session.playerData.initQuestsData(questinitData);
            session.updateQuestsInfo(false);
        }

        public void onAddNewQuest(ActiveQuestDescription quest)
        {
            // Compares the quest UID, as a string, with the Map_Node tutorial parameter. A match
            // shows that tutorial before the quest is added.
            if(quest.UID.ToString() == TutorialManager.Singleton.GetParam(TutorialPart.Map_Node, 1))
            {
                TutorialManager.Singleton.Show(TutorialPart.Map_Node);
            }
            LogicSession session = GameCore.getSession();
            session.playerData.addNewQuest(quest);
            session.updateQuestsInfo(true);
            session.raiseQuestAcceptedEvent(quest);
        }

        public void onUpdateQuest(ActiveQuestDescription quest)
        {
            LogicSession session = GameCore.getSession();
            session.playerData.updateQuest(quest);
            session.updateQuestsInfo(true);
        }

        public void onUpdateQuestCounter(RemoteQuestsCounterDesc counter)
        {
            _log.Debug("Counter {0}: {1} of {2}", counter.counter.name, counter.counter.value, counter.counter.checkValue);
            LogicSession session = GameCore.getSession();
            session.playerData.updateQuestCounter(counter);
            session.updateQuestsInfo(true);
        }

        public void onAddHistoryQuest(ArchiveQuest history)
        {
            LogicSession session = GameCore.getSession();
            session.playerData.addHistoryQuest(history);
            session.updateQuestsInfo(false);
        }
		
		/// <summary>
		/// Static, so the premium-offer limit in setHeroDescription holds across every
		/// LocationClient instance.
		/// </summary>
		private static uint _PremiumLicenseOffersCount = 0;
		
		//pvp
        public void onBattleInviteRequest(ObjectId agressor, int requestId)
        {
            GameCore.getSession().onBattleInviteRequest(agressor, requestId);
        }

        public void onBattleInviteRequestCanceled(ObjectId agressor, int errorCode)
        {
            GameCore.getSession().onBattleInviteRequestCanceled(agressor, (BattleStartErrorCodes)errorCode);
        }

        public void onSetNodeArmies(uint nodeId, List<NodeArmyDescription> activeArmies, List<NodeArmyDescription> dungeonArmies)
        {
            GameCore.getSession().addTask(new SetActiveNodeArmiesTask(nodeId, activeArmies, dungeonArmies));
        }

        public RIChatClient getChatClient()
        {
            return m_Parent.getRChatClient();
        }

		public void onSetNodeShoplInfo(LocationNodesShopInfo mallInfo)
		{
            GameCore.getSession().addTask(new SetLocationNodeShopsInfoTask(mallInfo));
		}

		public void onSetItemsForCredits(ItemForCreditList2 items)
		{
            GameCore.getSession().addTask(new SetItemsForCreditsTask(items));
		}

        public void onPurchaseResult(TradeSessionResultData result)
        {
            GameCore.getSession().onPurchaseResult(result);
        }

        /// <summary>
        /// Queues one StoredEventTask per event, in list order. A null or empty list does nothing.
        /// </summary>
        public void onPopStoredEvents(Protocol.PlayerRuntimeEventsDataList events)
        {
            if (events != null && events.events != null && events.events.Count > 0)
            {
                foreach (Protocol.PlayerRuntimeEventsData evt in events.events)
                {
                    GameCore.getSession().addTask(new StoredEventTask(evt));
                }
            }
        }

        public void setStaminaIncrementTimer(StaminaIncrementTimer staminaIncTimer)
        {
            // The new Guid makes each of these debug lines unique.
            _log.Debug("Stamina inc timer was updated " + System.Guid.NewGuid());
            GameCore.getSession().playerData.staminaIncTimer = staminaIncTimer;
        }

        public void serverTimeSync(int serverUnixTime)
        {
            GameCore.getSession().serverTimeSync(serverUnixTime);
        }

        public void updateClanDescription(ClanDescription description)
        {
            GameCore.getSession().playerData.clanDescription = description;
        }

        public void specificClanOperationComplete(int errorCode)
        {
            _log.Debug("preration creat clan complete, errorCode='{0}'", errorCode);
        }

        /// <summary>
        /// Returns false when the session, playerData or description is missing, and otherwise
        /// reports the description's patrol state.
        /// </summary>
        public static bool isPlayerInPatrolMode()
        {
            LogicSession session = GameCore.getSession();
            if(session != null && session.playerData != null && session.playerData.description != null)
            {
                return session.playerData.description.isInPatrolMode();
            }
            return false;
        }

        /// <summary>
        /// Returns true only when all three objects exist and the patrol is not in cooldown.
        /// </summary>
        public static bool canEnterInPatrolMode()
        {
            LogicSession session = GameCore.getSession();
            if(session != null && session.playerData != null && session.playerData.description != null)
            {
                return !session.playerData.description.isPatrolInCooldown();
            }
            return false;
        }

        /// <summary>
        /// Closes the start form before showing the process form. The progress is reset to length
        /// only when Show returned a form.
        /// </summary>
        public void patrolModeStart(uint length)
        {
            PatrolModeStartForm.Close();
            PatrolModeProcessForm form = PatrolModeProcessForm.Show();
            if(form != null)
            {
                form.resetProgressPatrolTime(length);
                form.needUpdate = true;
            }
        }

        /// <summary>
        /// Looks up the open process form by name. If it is absent, the finish data is not parsed
        /// at all.
        /// </summary>
        public void patrolModeStop(long finishTime, bool doubleReward, uint nomey)
        {
            PatrolModeProcessForm form = Gui.Manager.Singleton.FindForm("PatrolModeProcessForm") as PatrolModeProcessForm;
            if( form != null )
            {
                ListViewInitData time = PatrolModeDataParser.getFinishItem(finishTime, doubleReward, nomey);
                if(time == null)
                {
                    _log.Error("Error parse data for patrol mode event.");
                }
                else
                {
                    form.finish(time);
                }
            }
        }

        /// <summary>
        /// Adds the event only when both the process form and the hero description exist. The index
        /// is resolved against the hero's patrolModeData.
        /// </summary>
        public void patrolModeEvent(int index)
        {
            HeroDescription hero = GameCore.getSession().playerData.description;
            PatrolModeProcessForm form = Gui.Manager.Singleton.FindForm("PatrolModeProcessForm") as PatrolModeProcessForm;
            if(form != null && hero != null)
            {
                ListViewInitData data = PatrolModeDataParser.getDataByIndex(hero.patrolModeData, index);
                if(data == null)
                {
                    _log.Error("Error parse data for patrol mode event.");
                }
                else
                {
                    form.addItem(data, true);
                }
            }
        }

        public void patrolModeExit(bool abort)
        {
            PatrolModeProcessForm.Close();
        }

        /// <summary>
        /// Only a start form that is both found and visible gets its cancel button activated.
        /// </summary>
        public void patrolModeInvalidStartRequest()
        {
            PatrolModeStartForm form = Manager.Singleton.FindForm("PatrolModeStartForm") as PatrolModeStartForm;
            if(form != null && form.Visible)
            {
                form.activateCancelBtn();
            }
        }

        /// <summary>
        /// Passes showAsFinish as the callback with index 0, while patrolModeInitStateToIndex
        /// passes showToIndex with the server's index.
        /// </summary>
        public void patrolModeInitAsFinishState()
        {
            LogicSession session = GameCore.getSession();
            session.addTask(new ShowPatrolModeFormTask(PatrolModeProcessForm.showAsFinish, 0));
        }

        public void patrolModeInitStateToIndex(int index)
        {
            LogicSession session = GameCore.getSession();
            session.addTask(new ShowPatrolModeFormTask(PatrolModeProcessForm.showToIndex, index));
        }

        /// <summary>
        /// Shows the finished form directly with the given data, without going through the session
        /// task queue.
        /// </summary>
        public void patrolModeCheatShow(PatrolModeData data)
        {
            PatrolModeProcessForm.showAsFinish(data);
        }
        
        public void upgradeSpellAnswer(int result, uint abilityId, uint level)
        {
            UpgradeSpellForm.upgradeSpellAnswer(result, abilityId, level);
        }
        
        public void OnSetGiftResult(GiftOperationResult result)
        {
            GameCore.getSession().proceedGiftResult(result);
        }
        
        public void onSetRatingsManagerData(RatingsManagerData data)
        {
            GameCore.getSession().ratingsManagerData = data;
        }

        /// <summary>
        /// A null list is ignored and leaves the cached invites unchanged.
        /// </summary>
        public void OnSetInvites(List<String> invites)
        {
            if(invites != null)
            {
                GameCore.getFriendsBarCache().SetInvitedFriends(invites);
            }
        }

        public void OnSetDungeons(HeroDungeons dungeons)
        {
            GameCore.getSession().playerData.dungeonManager.onSetDungeons(dungeons);
        }

        /// <summary>
        /// Stores the collection only when a session exists.
        /// </summary>
        public void OnSetCollectionInfo(HeroCollection collectionInfo)
        {
            LogicSession session = GameCore.getSession();
            if(session != null)
            {
                session.playerData.inventoryHelper.collectionInfo = collectionInfo;
            }
        }

        public void OnSetCastleInfo(SharedTypes.HeroCastleData castle)
        {
            LogicSession session = GameCore.getSession();
            if(session != null)
            {
                session.playerData.initCastleData(castle);
            }
        }

        #region NotUsedMethods
        public void onBoosterOpened(uint creature_id1, uint count1, uint creature_id2, uint count2, uint creature_id3, uint count3)
        {
        }
        
        #endregion
    }

	/// <summary>
	/// A countdown that advances only when its owner calls service. It has no thread or clock of
	/// its own.
	/// </summary>
	internal class Timer
	{
		public delegate void onTimer();
		
		public double period 
		{ 
			get;
			set; 
		}
		
		public bool autoReset;
		public onTimer elapsed 
		{ 
			get;
			set; 
		}
		
		/// <summary>
		/// -1 marks a stopped timer. Any larger value is the time accumulated since start.
		/// </summary>
		private double _currTime = -1;
		
		public Timer(double period)
		{
			this.period = period;
		}
		
		public void start()
		{
			_currTime = 0.0;
		}
		
		public void stop()
		{
			_currTime = -1.0;
		}
		
		public bool started
		{
			get
			{
				return _currTime > -1.0; 
			}
		}
		
		/// <summary>
		/// Adds dt and fires once the total passes period. Example: with period 1.0 and dt 0.4, the
		/// third call reaches 1.2 and fires, and an auto-resetting timer then restarts from 0,
		/// dropping the 0.2 overshoot.
		/// </summary>
		public void service(double dt, double time)
		{
			if(!started)
				return;
			
			_currTime += dt;
			// The check is strictly greater, so reaching exactly period does not fire. With
			// elapsed null the time keeps adding up and nothing fires.
			if(_currTime > period && elapsed != null)
			{
				elapsed();
				// Only a one-shot timer stops itself here. With autoReset set, the counter is
				// cleared so the next period starts.
				if(!autoReset)
					stop();
				else if(started)
					_currTime = 0.0;
			}
		}
	}
}
