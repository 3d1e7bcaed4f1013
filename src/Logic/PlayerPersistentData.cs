/*
 * Holds the client's per-player state received from the server and queues session callbacks
 * whenever that state changes. It covers the hero description, quest lists, node armies, shops, a
 * unit-store index, node visibility and activity, valor medals, actor badges, castle and clan.
 * Most setters store what they are given and then add an UpdateCallbackTask to the session, so
 * listeners refresh after the data is in place. Quest lists start null until initQuestsData runs,
 * and the internal quest entry points hold _qstInfoLock. Quest changes are reported by cloning the
 * quest template twice, filling one clone from the stored description and one from the incoming
 * one, and comparing the two to build informer messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharedTypes;
using Shared.GlobalImpacts;

namespace Logic
{
	public class PlayerPersistentData
	{
		readonly Common.Logger.Logger _log = Common.Logger.Logger.get( typeof( PlayerPersistentData ) );

		private HeroDescription _description;

		/// <summary>
		/// Описание героя
		/// </summary>
		public HeroDescription description
		{
			get { return _description; }
			// Assignments go through _setHeroDescription, which also refreshes leadership,
			// licenses, custom settings and achievement posting.
			set { _setHeroDescription( value ); }
		}
		public PlayerCustomSettings customSettings
		{
			get;
			private set;
		}
		private LogicSession _session;

		#region - Quest first inits -
		/// <summary>
		/// Both quest lists stay null until initQuestsData. The private quest mutators check for
		/// null first and drop updates that arrive earlier.
		/// </summary>
		private List<ArchiveQuest> _questsHistory;
		private List<ActiveQuestDescription> _questsActive;

		/// <summary>
		/// Список активных армий на нодах
		/// </summary>
		public List<NodeArmyDescription> activeArmies { get; private set; }
		/// <summary>
		/// May be null until setDungeonArmies is called; readers in this class check for null.
		/// </summary>
		public List<NodeArmyDescription> dungeonArmies { get; private set; }
		public StaminaIncrementTimer staminaIncTimer;
		/// <summary>
		/// Snapshots of the last seen inventory, reserve army and spellbook lists. The
		/// check*Fulfill methods compare against them to decide whether a button should blink.
		/// </summary>
		private List<InventoryItemDescription> _prevItems;
		private List<ArmyStoreDescription> _prevArmy;
		private List<InventoryItemDescription> _prevSpellbook;

		public LocationNodesShopInfo locationNodeShopsInfo { get; private set; }

		public ItemForCreditList2 itemsForCredits { get; private set; }

		public int creditBalance;

		/// <summary>
		/// Buffed leadership of the description being replaced. On the first non-null assignment it
		/// is taken from the new description instead.
		/// </summary>
		public uint oldLeadership { get; private set; }

		public bool isAllTiers { get; set; }

		/// <summary>
		/// Cached result of checkLicense for the wanderer tester license. When true, isNodePassable
		/// accepts every node.
		/// </summary>
		public bool testerLicenseWanderer { get; private set; }

		#endregion

		/// <summary>
		/// building castle data
		/// </summary>
		public HeroCastleData castle;
		public readonly GiftsManager giftsManager;
		public readonly DungeonManager dungeonManager;
		public readonly InventoryHelper inventoryHelper;
		public readonly CastleAttackLogManager castleAttackLogManager;
		public readonly RewardsManager rewardsManager;
		public readonly FriendshipManager friendshipManager;

		#region значки "висящие" у игрока
		/// <summary>
		/// Holds only non-Normal states; processActorStates removes an entry when its state turns
		/// Normal and never adds Normal ones.
		/// </summary>
		private List<ActorLogicState> _actorStates = new List<ActorLogicState>(); 
		#endregion

		#region Карта - статус заблокированности нод
		/// <summary>
		/// Список видимых (доступных наблюдению) нод для юзера
		/// </summary>
		public List<uint> visibleNodes = new List<uint>();

		/// <summary>
		/// Список выключенных нод для юзера
		/// </summary>
		public List<EntityFlags> disableNodes = new List<EntityFlags>(); 
		#endregion

		#region Info - valor node data
		/// <summary>
		/// Nodes with received medal
		/// </summary>
		private List<uint> _valorNodes = new List<uint>();
		/// <summary>
		/// Victories objectives info. Before all victories is reached
		/// </summary>
		private Dictionary<uint, CountLimitPair> _nodesVictories = new Dictionary<uint, CountLimitPair>();
		#endregion

		/// <summary>
		/// Информация об юнитах в казарме игрока, по расам и тирам
		/// Используется в LayoutDynamicFieldsGenerator::GetLayoutArmyItems
		/// </summary>
		private Dictionary<int, Dictionary<int, Dictionary<int, uint>>> _unitsStoreInfo = new Dictionary<int, Dictionary<int, Dictionary<int, uint>>>();
		
		// Sync getting quest data from session tasks with processing update messages from server
		private object _qstInfoLock = new object();

		/// <summary>
		/// The managers are built once here and share this session; they are readonly and cannot be
		/// replaced later.
		/// </summary>
		public PlayerPersistentData( LogicSession session )
		{
			_session = session;
			giftsManager = new GiftsManager( _session );
			dungeonManager = new DungeonManager( _session );
			inventoryHelper = new InventoryHelper( _session );
			castleAttackLogManager = new CastleAttackLogManager(session);
			rewardsManager = new RewardsManager( _session );
			friendshipManager = new FriendshipManager( _session );
			customSettings = new PlayerCustomSettings();
			isAllTiers = false;
		}

		private void _setHeroDescription( HeroDescription desc )
		{
			// previous is true when no description was set before, so the license-change refresh
			// below runs only when a description is replaced.
			bool previous = _description == null;
			if( !previous )
			{
				// The outgoing description's buffed leadership is kept so it can be compared with
				// the new one; if both old and new are null, oldLeadership stays unchanged.
				oldLeadership = _description.impacts.getBuffedLeadership( _description.leadership );
			}
			else if( desc != null )
			{
				oldLeadership = desc.impacts.getBuffedLeadership( desc.leadership );
			}
			_description = desc;
			bool bOldTesterWanderer = testerLicenseWanderer;
			// The license is checked against the new description, because _description was already
			// replaced on the line above.
			testerLicenseWanderer = checkLicense( GlobalImpactsIds.GlobalLicenseTesterWanderer );
			if( previous == false && bOldTesterWanderer != testerLicenseWanderer )
			{
				_session.addTask( new UpdateCallbackTask( _session.updateNodesVisibility ) );
				_session.addTask( new UpdateCallbackTask( _session.updateNodesActivity ) );
			}
			// Custom settings are initialised from the new description before
			// _tryPostMissingAchievments reads the posting flag through the session's player data.
			this.customSettings.init( this._description );
			_tryPostMissingAchievments( this._description );
		}

		private void _tryPostMissingAchievments( HeroDescription description )
		{
			LogicSession session = GameCore.getSession();
			// The flag is set before the loop, so each achievement in the description is published
			// once. Later descriptions see the flag and skip the loop.
			if( description != null && !session.playerData.customSettings.Is( CustomFlag.InitiateFacebookAchievmentPosting ) )
			{
				session.playerData.customSettings.Set( CustomFlag.InitiateFacebookAchievmentPosting, true );
				foreach( SharedTypes.GlobalImpacts.Achievement ach in description.achievements.achievements )
				{
					// Example: an achievement with id 120 is looked up and published if it has a
					// social id. One with id 42 is skipped.
					if( ach.achievementId >= 100 /*filter dynamic achievments*/ )
					{
						AchievementInfo info = session.achievements.GetAchievementInfoByID( new AchievementId( ach.achievementId ) );
						SocialNetworkApi socialAPI = GameCore.getSocialNetworkApi();
						if( socialAPI != null && !string.IsNullOrEmpty( info.facebookId ) )
						{
							socialAPI.PublishAchievement( info.facebookId );
						}
					}
				}
			}
		}

		/// <summary>
		/// Получение всей инфы по квестам при загрузке игры
		/// Проинициализированные квесты сыпятся в собственные очереди, которые иначе не трогаются (создание новых в ходе сессии не отслеживается)
		/// Собственные очереди создаются, когда приходят квесты с сервера (обновления типа появился новый захват нода и т.п.)
		/// </summary>
		/// <param name="questInitData">Активные и законченные квесты</param>
		internal void initQuestsData( QuestsInitData questInitData )
		{
			// The lists from questInitData are stored by reference as given. The lock keeps them
			// from being swapped while an update or copy holds it.
			lock( _qstInfoLock )
			{
				_questsHistory = questInitData.questsHistory;
				_questsActive = questInitData.questsActive;
			}
		}

		internal void addNewQuest( ActiveQuestDescription quest )
		{
			lock( _qstInfoLock )
			{
				_addNewQuest( quest );
			}
		}

		internal void updateQuest( ActiveQuestDescription quest )
		{
			lock( _qstInfoLock )
			{
				_updateQuest( quest );
			}
		}

		internal void addHistoryQuest( ArchiveQuest history )
		{
			lock( _qstInfoLock )
			{
				_addHistoryQuest( history );
			}
		}

		internal void updateQuestCounter( RemoteQuestsCounterDesc counter )
		{
			lock( _qstInfoLock )
			{
				_updateQuestCounter( counter );
			}
		}

		private bool _checkActiveQuestsInited()
		{
			// Asserts so that a missing init shows up in the log; callers still get false and
			// return without changes.
			_log.Assert( _questsActive != null, "Active quests container not inited" );
			return _questsActive != null;
		}

		public bool hasActiveQuests()
		{
			// Reads the list without the lock or the assert, and returns false before
			// initQuestsData.
			return ( _questsActive != null && _questsActive.Count > 0 );
		}


		private bool _checkHistoryQuestsInited()
		{
			_log.Assert( _questsHistory != null, "History quests container not inited" );
			return _questsHistory != null;
		}


		private void _addNewQuest( ActiveQuestDescription desc )
		{
			// Добавляем активку
			if( !_checkActiveQuestsInited() )
				return;
			// A UID already in the active list is rejected. The quest is then neither stored nor
			// announced.
			foreach( ActiveQuestDescription aqd in _questsActive )
			{
				if( aqd.UID == desc.UID )
				{
					_log.ErrorA( "New quest has dublicate in active quests container" );
					return;
				}
			}
			// A quest is only stored if the client has its template, because the informer message
			// is built from a clone of that template.
			CQuest questTmp = GameCore.getSession().questTemplates.Find( desc.UID );
			if( questTmp == null )
			{
				_log.ErrorA( "New quest has no template in client data" );
				return;
			}
			_questsActive.Add( desc );
			_log.Debug( "Active quest {0} added", desc.UID );

			// Информер
			CQuest questNew = questTmp.Clone();
			questNew.initByActiveQuestDescription( desc );
			_updateQuestInfoMessage( questNew );

			// The Equip tutorial's first parameter is parsed as a quest UID. Convert.ToUInt32
			// gives 0 for a null string and throws FormatException for non-numeric text.
			string uidval = Gui.TutorialManager.Singleton.GetParam( Gui.TutorialPart.Equip, 0 );
			uint uid = Convert.ToUInt32( uidval );
			// When the new quest is the one the Equip tutorial waits for, the GUI state is
			// refreshed.
			if( uid == questNew.UID )
			{
				_session.updateGuiState();
			}
		}

		private void _updateQuestCounterInfoMessage( CQuest questOld, CQuest questNew, RemoteQuestCounter cnt )
		{
			if( cnt == null )
				return;
			if( questOld == null )
				return;
			if( questNew == null )
				return;
			// Both counters are looked up by name and stage UID, in the old and new clones.
			CCounter cOld = questOld.counters.getCounter( cnt.name, cnt.stageUID );
			CCounter cNew = questNew.counters.getCounter( cnt.name, cnt.stageUID );
			// No message when the counter was already complete before, so completion is announced
			// only once.
			if( cOld.isCounterComplete() && cNew.isCounterComplete() )
				return;
			// A complete counter shows its target value. Example: checkValue 5, value 6 gives 5,
			// and value 3 stays 3.
			long cVal = cNew.isCounterComplete() ? cNew.checkValue : cNew.value;
			string counterDesc = Common.TextManager.Singleton.GetText( cNew.description );
			// The localized description is used when present; otherwise a readable form of the
			// counter's internal name is used.
			string cName = string.IsNullOrEmpty( counterDesc ) ? CCounter.getReadableCounterName( cNew.name ) : counterDesc;
			string msg = string.Empty;
			if( cNew.isCounterComplete() )
			{
				msg = Common.TextManager.Singleton.ParseAndFormat( "QUI_MessageTmpl", new object[] { "QUI_CounterInfoComplete", questNew.NameLabel, cName } );
			}
			else if( 1 < cNew.checkValue )
			{
				msg = Common.TextManager.Singleton.ParseAndFormat( "QUI_MessageTmpl", new object[] { "QUI_CounterInfoEx", questNew.NameLabel, cName, cVal, cNew.checkValue } );
			}
			else
			{
				msg = Common.TextManager.Singleton.ParseAndFormat( "QUI_MessageTmpl", new object[] { "QUI_CounterInfo", questNew.NameLabel, cName } );
			}
			_session._informer.addMessage( msg );
		}

		private void _updateQuestInfoMessage( CQuest quest )
		{
			if( quest == null )
				return;
			// The second key is "QIM_" plus the enum member name of the quest state, for example
			// "QIM_QUEST_RUNNING".
			string msg = Common.TextManager.Singleton.ParseAndFormat( "QUI_MessageTmpl", new object[] { "QIM_" + quest.QState, quest.NameLabel } );
			_session._informer.addMessage( msg );
		}

		/// <summary>
		/// Walks the stages of the new quest and matches each with the old quest's stage by UID. A
		/// stage missing from the old quest produces no notice.
		/// </summary>
		private void _updateQuestStageInfoMessage( CQuest questOld, CQuest quest )
		{
			if( questOld == null )
				return;
			if( quest == null )
				return;

			foreach( CQuestStage stageCurr in quest.StageList.Items )
			{
				CQuestStage stageOld = questOld.StageList.GetStageByUID( stageCurr.uid );
				if( stageOld != null )
				{
					eQuestStageState stateCurr = stageCurr.state;
					eQuestStageState stateOld = stageOld.state;
					// Stage notices fire only for changes into states other than INVISIBLE or ENABLED.
					// The single-stage overload further limits them to COMPLETED or FAILED.
					if( stateCurr != stateOld && stateCurr != eQuestStageState.QSS_INVISIBLE && stateCurr != eQuestStageState.QSS_ENABLED )
					{
						_updateQuestStageInfoMessage( stageCurr );
					}
				}
			}
		}

		private void _updateQuestStageInfoMessage( CQuestStage stage )
		{
			if( stage == null )
				return;
			if( stage.state != eQuestStageState.QSS_COMPLETED && stage.state != eQuestStageState.QSS_FAILED )
				return;
			// The key is "QIM_" plus the stage state name, for example "QIM_QSS_COMPLETED".
			string msg = Common.TextManager.Singleton.ParseAndFormat( "QUI_MessageTmpl", new object[] { "QIM_" + stage.state, stage.label } );
			_session._informer.addMessage( msg );
		}

		private void _updateQuest( ActiveQuestDescription desc )
		{
			// Обновляем активку
			if( !_checkActiveQuestsInited() )
				return;

			// The template is resolved first. An update for a quest without a template is dropped
			// and the stored description is left unchanged.
			CQuest questTmp = GameCore.getSession().questTemplates.Find( desc.UID );
			if( questTmp == null )
			{
				_log.ErrorA( "Quest has no template in client data" );
				return;
			}

			bool isFind = false;
			for( int i = 0; i < _questsActive.Count; ++i )
			{
				if( _questsActive[ i ].UID == questTmp.UID )
				{
					// Both clones come from the same template. The old one is filled from the
					// stored description before it is overwritten on the next lines.
					CQuest questOld = questTmp.Clone();
					CQuest questNew = questTmp.Clone();
					questOld.initByActiveQuestDescription( _questsActive[ i ] );
					questNew.initByActiveQuestDescription( desc );
					_questsActive[ i ] = desc;
					// Stage notices are posted before any quest-level notice, so the informer
					// shows them in that order.
					_updateQuestStageInfoMessage( questOld, questNew );
					// A quest that is still running gets no quest-level notice, but its stage
					// notices above still fire.
					if( questNew.QState != eQuestState.QUEST_RUNNING )
					{
						_updateQuestInfoMessage( questNew );
					}
					_log.Debug( "Active quest {0} updated", desc.UID );
					isFind = true;
					break;
				}
			}
			if( !isFind )
			{
				// An update for a quest that is not active is logged and not added; new quests
				// must come through addNewQuest.
				_log.ErrorA( "Active quest {0} not found", desc.UID );
			}
		}

		private void _addHistoryQuest( ArchiveQuest history )
		{
			// Удаляем из списка активок при необходимости
			if( !_checkActiveQuestsInited() || !_checkHistoryQuestsInited() )
				return;
			bool findInAct = false;
			for( int i = 0; i < _questsActive.Count; ++i )
			{
				// A finished quest must still be in the active list. If it is not, it is also not
				// written to history and no message is posted.
				if( _questsActive[ i ].UID == history.UID )
				{
					_questsActive.RemoveAt( i );
					_log.Debug( "Active quest {0} removed", history.UID );
					findInAct = true;
					break;
				}
			}
			if( !findInAct )
			{
				_log.ErrorA( "Active quest {0} not found", history.UID );
				return;
			}

			// Обновляем добавляем историю
			bool findInHist = false;
			for( int i = 0; i < _questsHistory.Count; ++i )
			{
				// An existing history entry with the same UID is replaced instead of duplicated.
				if( _questsHistory[ i ].UID == history.UID )
				{
					_questsHistory[ i ] = history;
					_log.Debug( "History quest {0} updated", history.UID );
					findInHist = true;
					break;
				}
			}
			if( !findInHist )
			{
				_questsHistory.Add( history );
				_log.Debug( "History quest {0} added", history.UID );
			}

			// Сообщение квеста
			CQuest questTmp = GameCore.getSession().questTemplates.Find( history.UID );
			if( questTmp == null )
			{
				_log.Error( "Can't get quest template for quest {0}", history.UID );
				return;
			}
			CQuest questNew = questTmp.Clone();
			// The quest state is taken from the archive record, so the informer message reflects
			// how the quest ended.
			questNew.setQuestState( ( eQuestState )history.qState );
			_updateQuestInfoMessage( questNew );
		}

		private void _updateQuestCounter( RemoteQuestsCounterDesc counter )
		{
			if( !_checkActiveQuestsInited() )
				return;
			CQuest questTmp = GameCore.getSession().questTemplates.Find( counter.questUID );
			if( questTmp == null )
			{
				_log.ErrorA( "Quest has no template in client data" );
				return;
			}

			bool isFindActiv = false;
			bool isFindCnt = false;
			foreach( ActiveQuestDescription aqd in _questsActive )
			{
				if( aqd.UID == counter.questUID )
				{
					isFindActiv = true;
					RemoteQuestCounter cnt = counter.counter;
					// An empty counter list returns right away, so the two not-found errors at the
					// end are not logged for it.
					if( aqd.counters == null || aqd.counters.Count == 0 )
					{
						_log.ErrorA( "Active quest counter list is empty. Quest id {0}, counter name {1}", counter.questUID, cnt.name );
						return;
					}
					for( int j = 0; j < aqd.counters.Count; ++j )
					{
						RemoteQuestCounter ctmp = aqd.counters[ j ];
						if( ctmp.name == cnt.name && ctmp.stageUID == cnt.stageUID )
						{
							// questOld is built before the stored counter is replaced, and
							// questNew after, so the message sees the before and after values.
							CQuest questOld = questTmp.Clone();
							questOld.initByActiveQuestDescription( aqd );
							// The stored ActiveQuestDescription is changed in place; no new
							// description object is made.
							aqd.counters[ j ] = cnt;
							_log.Debug( "Quest counter [{0}, {1}] updated", cnt.name, cnt.stageUID );
							isFindCnt = true;
							CQuest questNew = questTmp.Clone();
							questNew.initByActiveQuestDescription( aqd );
							_updateQuestCounterInfoMessage( questOld, questNew, cnt );
							break;
						}
					}
					break;
				}
			}
			// When the quest is not active, isFindCnt also stays false, so both errors are logged.
			if( !isFindActiv )
			{
				_log.ErrorA( "Active quest {0} not found", counter.questUID );
			}
			if( !isFindCnt )
			{
				_log.ErrorA( "Active quest counter not found. Quest id {0}, counter name {1}", counter.questUID, counter.counter.name );
			}
		}

		internal void getQuestsInfo( out List<ArchiveQuest> qstHist, out List<ActiveQuestDescription> qstAct )
		{
			// Each list is copied under its own hold of the lock, not under one hold for both.
			qstHist = getHistoryQuestsInfo();
			qstAct = getActiveQuestsInfo();
		}

		internal List<ArchiveQuest> getHistoryQuestsInfo()
		{
			List<ArchiveQuest> res = null;
			lock( _qstInfoLock )
			{
				if( !_checkHistoryQuestsInited() )
				{
					return null;
				}
				// Entries are copied with the copy constructor and null entries are skipped, so
				// changing the result does not touch stored quests. The result is null before
				// init.
				res = new List<ArchiveQuest>( _questsHistory.Count );
				foreach( ArchiveQuest q in _questsHistory )
				{
					if( q != null )
					{
						res.Add( new ArchiveQuest( q ) );
					}
				}
			}
			return res;
		}

		/// <summary>
		/// Информация об уже законченном квесте по uid
		/// </summary>
		/// <param name="uid">uid законченного квеста</param>
		/// <returns>если несколько квестов с одинаковым uid в истории, отдаётся первый (самый ранний)</returns>
		internal ArchiveQuest getHistoryQuestDesc( uint uid )
		{
			// Returns a copy of the first match, or null. This lookup and getActiveQuestDesc run
			// without taking _qstInfoLock.
			if( !_checkHistoryQuestsInited() )
				return null;
			foreach( ArchiveQuest q in _questsHistory )
			{
				if( q.UID == uid )
				{
					return new ArchiveQuest( q );
				}
			}
			return null;
		}

		internal List<ActiveQuestDescription> getActiveQuestsInfo()
		{
			List<ActiveQuestDescription> res = null;
			lock( _qstInfoLock )
			{
				if( !_checkActiveQuestsInited() )
				{
					return null;
				}
				res = new List<ActiveQuestDescription>( _questsActive.Count );
				foreach( ActiveQuestDescription q in _questsActive )
				{
					if( q != null )
					{
						res.Add( new ActiveQuestDescription( q ) );
					}
				}
			}
			return res;
		}

		internal ActiveQuestDescription getActiveQuestDesc( uint uid )
		{
			if( !_checkActiveQuestsInited() )
				return null;
			foreach( ActiveQuestDescription q in _questsActive )
			{
				if( q.UID == uid )
				{
					return new ActiveQuestDescription( q );
				}
			}
			return null;
		}

		#region - Жизнь армий на картах -
		internal void setActiveArmies( List< SharedTypes.NodeArmyDescription > armies )
		{
			// The list is stored by reference. Null is allowed and is treated as having no armies.
			activeArmies = armies;
			_log.Debug( "Active armies count {0}", activeArmies != null ? activeArmies.Count : 0 );
		}

		internal void setDungeonArmies( List< SharedTypes.NodeArmyDescription > armies )
		{
			dungeonArmies = armies;
			_log.Debug( "Dungeon armies count {0}", dungeonArmies != null ? dungeonArmies.Count : 0 );
		}

		public SharedTypes.NodeArmyDescription getNodeArmy( uint globalNodeId, uint armyId )
		{
			// An army matches only when both its node id and army id match. Find returns the first
			// such entry.
			Predicate< SharedTypes.NodeArmyDescription > f = ( SharedTypes.NodeArmyDescription desc ) =>
			{
				return desc.nodeId == globalNodeId && desc.army.armyId == armyId;
			};
			// Active armies are searched first, then dungeon armies. A list that is not set is
			// skipped.
			return ( activeArmies != null ? activeArmies.Find( f ) : null ) ?? ( dungeonArmies != null ? dungeonArmies.Find( f ) : null );
		}

		public List< SharedTypes.ArmyDescription > getNodeArmies( uint globalNodeId, bool isDungeon )
		{
			// Always returns a new list. It is empty when the chosen army list is unset or has no
			// armies on the node. Null entries are skipped.
			List< SharedTypes.ArmyDescription > result = new List< SharedTypes.ArmyDescription >();
			List< SharedTypes.NodeArmyDescription > armies = isDungeon ? dungeonArmies : activeArmies;
			if( armies != null )
			{
				foreach( SharedTypes.NodeArmyDescription desc in armies )
				{
					if( desc != null && desc.nodeId == globalNodeId )
					{
						result.Add( desc.army );
					}
				}
			}
			return result;
		}

		public bool hasDungeonArmy()
		{
			return dungeonArmies != null && dungeonArmies.Count > 0;
		}
		#endregion

		#region - Магазины на нодах -
		internal void setNodeShopInfo( LocationNodesShopInfo info )
		{
			locationNodeShopsInfo = info;
			_log.Debug( "Received {0} node shops", ( info != null ? info.nodesShop.Count : 0 ) );
		}
		#endregion

		#region - Магазины за кредиты -
		internal void setItemsForCredits( ItemForCreditList2 info )
		{
			itemsForCredits = info;
			// The creature-to-item mapping is rebuilt with the session's items constructor before
			// the list is used.
			if( itemsForCredits != null )
				itemsForCredits.refillCreatureToItemForClients( _session.itemsConstructor );
			_log.Debug( "Received {0} items for credits shop", ( info != null ? info.items.Count : 0 ) );
		}
		#endregion

		/// <summary>
		/// Get items, available at node for purchase
		/// </summary>
		/// <param name="globalNodeId">Node identifier</param>
		/// <returns>Node shop items</returns>
		public List<NodeShopItemDescription> getNodeShop( uint globalNodeId )
		{
			// Returns null when no shop info has arrived or the node has no shop. A found list is
			// returned by reference, not copied.
			if( locationNodeShopsInfo == null )
				return null;

			List<NodeShopItemDescription> res = null;
			foreach( NodeShopInfo nsi in locationNodeShopsInfo.nodesShop )
			{
				if( nsi.globalNodeId == globalNodeId )
				{
					res = nsi.items;
					break;
				}
			}
			return res;
		}

		/// <summary>
		/// Заполнение информации об юнитах
		/// </summary>
		public void fillUnitsStoreInfo()
		{
			// Fills the race → tier → column → unit uid index used by getUnitRaces and
			// getRaceStoreData. A second call finds every position taken and logs an error for
			// each unit.
			DataStructs.ArmyUnit.ForEach( ( DataStructs.ArmyUnit au ) => { _addUnitStoreInfo( au ); } );
		}

		/// <summary>
		/// Добавление информации об юните
		/// </summary>
		/// <param name="unit">Юнит</param>
		private void _addUnitStoreInfo( DataStructs.ArmyUnit unit )
		{
			// Deleted units, monsters and pawns never take a store position.
			if( unit.deleted )
				return;
			if( unit.monster || unit.isPawn )
				return;
			if( unit.race == Units.UnitRace.MAX_VAL ) // не подходящий нам юнит
			{
				_log.ErrorA( "Unit {0} has unknown race", unit.uid );
				return;
			}

			uint outuid = unit.uid;
			int race = (int)unit.race;
			int col = unit.col;
			int tier = (int)unit.tier;

			Dictionary<int, Dictionary<int, uint>> raceData;
			// Race and tier levels are created when first needed, so only races and tiers with at
			// least one eligible unit appear.
			if( !_unitsStoreInfo.TryGetValue( race, out raceData ) )
			{
				raceData = new Dictionary<int, Dictionary<int, uint>>();
				_unitsStoreInfo[ race ] = raceData;
			}
			Dictionary<int, uint> tierData;
			if( !raceData.TryGetValue( tier, out tierData ) )
			{
				tierData = new Dictionary<int, uint>();
				raceData[ tier ] = tierData;
			}
			uint eouid = uint.MaxValue;
			// The first unit at a race/tier/column keeps the slot. Example: two race 1, tier 2,
			// column 0 units leave the first uid stored and log the second together with it, since
			// TryGetValue filled eouid.
			if( !tierData.TryGetValue( col, out eouid ) )
			{
				tierData[ col ] = outuid;
			}
			else
			{
				_log.ErrorA( "Unit {0} has same store position as unit [uid={1}, race={2}, col={3}]", outuid, eouid, race, col );
			}
		}

		public List< int > getUnitRaces()
		{
			// The order follows the dictionary's enumeration, not a sort.
			return _unitsStoreInfo.Keys.ToList();
		}

		public Dictionary< int, Dictionary< int, uint > > getRaceStoreData( int tir )
		{
			Dictionary<int, Dictionary<int, uint>> data;
			// tir is used as the race key of the index. The result is null when that key is
			// absent.
			_unitsStoreInfo.TryGetValue( tir, out data );
			return data;
		}

		public bool checkLicense( GlobalImpactsIds license )
		{
			foreach( SharedTypes.GlobalImpacts.GlobalImpactDescription impact in this.description.licenses )
			{
				// Compares the impact type derived from each license's impactId; any one match is
				// enough.
				if( SharedTypes.GlobalImpacts.GlobalImpactDescription.getImpactType( impact.impactId ) == license )
					return true;
			}
			return false;
		}

		#region - Значки на нодах -
		internal eSpecificLogicState getActorLogicState( uint actorUid, string embrioName )
		{
			foreach( ActorLogicState state in _actorStates )
			{
				if( state.actorUid == actorUid && state.embrioName == embrioName )
				{
					return state.state;
				}
			}
			// Normal means no stored entry, which matches the rule that Normal states are never
			// stored.
			return eSpecificLogicState.Normal;
		}

		internal eImportantQuestState getActorImportantQuestState( uint actorUid, string embrioName )
		{
			foreach( ActorLogicState state in _actorStates )
			{
				if( state.actorUid == actorUid && state.embrioName == embrioName )
				{
					return state.operateImportantQuest;
				}
			}
			return eImportantQuestState.Normal;
		}

		internal void processActorStates( List<ActorLogicState> newStates )
		{
			_log.Debug( "Received {0} specific states", newStates.Count );
			// i advances only when no entry was removed, so the element that shifts into slot i is
			// not skipped.
			for( int i = 0; i < _actorStates.Count; )
			{
				bool isActorDisabled = false;
				ActorLogicState actiiveState = _actorStates[ i ];
				for( int j = 0; j < newStates.Count; j++ )
				{
					ActorLogicState newState = newStates[ j ];
					if( actiiveState.actorUid == newState.actorUid && actiiveState.embrioName == newState.embrioName )
					{
						// The existing object is updated in place, so references to it held
						// elsewhere see the change.
						if( actiiveState.state != newState.state || actiiveState.operateImportantQuest != newState.operateImportantQuest )
						{
							if( newState.state == eSpecificLogicState.Normal )
							{
								// Turning Normal removes the badge. Example: stored [A:X] and
								// incoming [A:Normal, B:Y] leave only B:Y after the append below.
								isActorDisabled = true;
							}
							actiiveState.state = newState.state; 
							actiiveState.operateImportantQuest = newState.operateImportantQuest;
							// Matched updates are removed from newStates, so only unmatched
							// entries are appended below. The caller's list is changed by this.
							// Entries whose state did not change are removed as well.
							newStates.RemoveAt(j);
						}
						else
						{
							_log.Error( "Actor state [uid: {0}, state: {1}, primaryState: {2}, embrio: {3}] alredy exist", actiiveState.actorUid, actiiveState.state, actiiveState.operateImportantQuest, actiiveState.embrioName );
							newStates.RemoveAt(j);
						}
						break;
					}
				}
				if( isActorDisabled )
				{
					_actorStates.RemoveAt( i );
				}
				else
				{
					i++;
				}
			}
			foreach( ActorLogicState state in newStates )
			{
				// Unmatched incoming entries are added only if they carry a real state.
				if( state.state != eSpecificLogicState.Normal )
				{
					_actorStates.Add( state ); 
				}
			}
			// The callback is queued after every call, even when nothing changed.
			_session.addTask( new UpdateCallbackTask( _session.updateActorStates ) );
		} 
	#endregion

		#region - Карта -
		internal void processNodesVisibility( List< uint > nodes )
		{
			_log.Debug( "Received {0} visible nodes states", nodes.Count );
			// Nodes are only ever added here, never removed. Duplicates are skipped and the list
			// is kept in ascending order.
			foreach( uint node in nodes )
			{
				bool bFind = false;
				foreach( uint visible in visibleNodes )
				{
					if( node == visible )
					{
						bFind = true;
						break;
					}
				}
				if( !bFind )
				{
					visibleNodes.Add( node );
				}
			}
			visibleNodes.Sort();
			_session.addTask( new UpdateCallbackTask( _session.updateNodesVisibility ) );
		}

		public static uint getGlobalNodeId( uint locationId, uint nodeUid )
		{
			// The location goes into the high 16 bits and the node uid into the low 16 bits.
			// Example: location 3, node 5 gives 196613, which splits back into 3 and 5. A node uid
			// above 0xFFFF would overlap the location bits.
			return ( locationId << 16 ) | nodeUid;
		}

		public static uint getLocationId( uint globalNodeUID )
		{
			uint res = globalNodeUID >> 16;
			res &= 0xFFFF;
			return res;
		}

		public static uint getNodeId( uint globalNodeUID )
		{
			uint res = globalNodeUID & 0xFFFF;
			return res;
		}

		internal bool isNodePassable( uint globalNodeId )
		{
			// The wanderer tester license bypasses both the visibility and the activity checks.
			if( testerLicenseWanderer )
				return true;
			return isNodeVisible( globalNodeId ) && isNodeActive( globalNodeId );
		}

		private bool isNodeVisible( uint globalNodeId )
		{
			foreach( uint nodeUid in visibleNodes )
			{
				if( nodeUid == globalNodeId )
				{
					return true;
				}
			}
			return false;
		}

		private bool isNodeActive( uint globalNodeId )
		{
			// Any entry for the node, whatever its flags, counts as disabled.
			foreach( EntityFlags ef in disableNodes )
			{
				if( ef.uid == globalNodeId )
				{
					return false;
				}
			}

			return true;
		}

		internal void processNodesActivity( List< EntityFlags > nodesDisabled, List< uint > nodesActive )
		{
			_log.Warn( "Recieved nodes activity. disabled={0}, active={1}", ( nodesDisabled == null ) ? 0 : nodesDisabled.Count, ( ( nodesActive == null ) ? 0 : nodesActive.Count ) );

			if( nodesDisabled != null )
			{
				// A node already disabled gets its flags updated in place; a new one is appended.
				// The list is then sorted with EntityFlags.sort.
				foreach( EntityFlags ef in nodesDisabled )
				{
					bool bFind = false;
					foreach( EntityFlags eftmp in disableNodes )
					{
						if( ef.uid == eftmp.uid )
						{
							bFind = true;
							eftmp.flags = ef.flags;
							break;
						}
					}
					if( !bFind )
					{
						disableNodes.Add( ef );
					}
				}
				disableNodes.Sort( EntityFlags.sort );
			}
			if( nodesActive != null )
			{
				// Enabling runs after disabling, so a node in both lists ends up active. Find
				// returns null when the node is absent, and removing null changes nothing. Only
				// the first entry for a uid is removed.
				foreach( uint ef in nodesActive )
				{
					uint uid = ef;
					disableNodes.Remove( disableNodes.Find( item => item.uid == uid ) );
				}
			}

			_session.addTask( new UpdateCallbackTask( _session.updateNodesActivity ) );
		} 
		#endregion

		internal void initNodeMedals( List<uint> nodes, List<CountLimitPair> nodesVictories )
		{
			// Medal nodes and victories info are rebuilt from scratch.
			_valorNodes.Clear();
			_nodesVictories.Clear();
			if( nodes != null )
			{
				foreach( uint node in nodes )
				{
					_valorNodes.Add( node );
				}
			}
			_valorNodes.Sort();

			if( nodesVictories != null )
			{
				foreach( CountLimitPair info in nodesVictories )
				{
					// Keys are the nodeId values. A duplicate nodeId in the input makes
					// Dictionary.Add throw ArgumentException.
					_nodesVictories.Add( info.nodeId, info );
				}
			}
		}

		internal CountLimitPair getValorNodeVictoriesInfo( uint locId, uint nodeId )
		{
			// Keys are global node ids, so each one is split back into location and node before
			// comparing. This is a linear scan.
			foreach( KeyValuePair< uint, CountLimitPair > pair in _nodesVictories )
			{
				if( getLocationId( pair.Key ) == locId && getNodeId( pair.Key ) == nodeId )
				{
					return pair.Value;
				}
			}
			return null;
		}

		public void setValorMedal( uint nodeId, bool bSet )
		{
			// Removing first and adding only when bSet keeps the id at most once per call. The
			// value must be in the same global form that isValorNode decodes.
			_valorNodes.Remove( nodeId );
			if( bSet )
			{
				_valorNodes.Add( nodeId );
			}
			_valorNodes.Sort();
			_session.addTask( new UpdateCallbackTask( () => { _session.updateNodeMedal( nodeId ); } ) );
		}

		public void setValorMedalVictoriesCount( CountLimitPair victoriesCount )
		{
			// Remove then Add replaces any entry for the node instead of throwing on a duplicate
			// key.
			_nodesVictories.Remove( victoriesCount.nodeId );
			_nodesVictories.Add( victoriesCount.nodeId, victoriesCount );
			_session.addTask( new UpdateCallbackTask( () => { _session.updateNodeMedal( victoriesCount.nodeId ); } ) );
		}

		public bool isValorNode( uint locId, uint nodeId )
		{
			foreach( uint node in _valorNodes )
			{
				if( getLocationId( node ) == locId && getNodeId( node ) == nodeId )
				{
					return true;
				}
			}
			return false;
		}


		internal void checkInventoryFulfill()
		{
			List<InventoryItemDescription> newItems = description.inventory.items;
			// The first call only records the list. Later calls compare against it, keyed by
			// position.
			if( _prevItems == null )
			{
				_prevItems = newItems;
				return;
			}

			// More items sets the blink flag. Fewer items does neither that nor a snapshot update,
			// so the old snapshot stays.
			if( newItems.Count > _prevItems.Count )
			{
				_prevItems = newItems;
				LogicSession.inventoryButtonBlinking = true;
				return;
			}
			if( _prevItems.Count == newItems.Count )
			{
				for( int i = 0; i < newItems.Count; ++i )
				{
					InventoryItemDescription newItem = newItems[i];
					InventoryItemDescription oldItem = _prevItems[i];
					// Example: a previous sword x1 and a new sword x2 at the same index blink. So
					// does a different item id at any index.
					if( newItem.itemId != oldItem.itemId ||
						( newItem.itemId == oldItem.itemId && newItem.count > oldItem.count ) )
					{
						_prevItems = newItems;
						LogicSession.inventoryButtonBlinking = true;
						return;
					}
				}
			}
		}

		internal void checkArmyFulfill()
		{
			ArmySetDescription newArmy = description.unitsStore;
			if( _prevArmy == null )
			{
				_prevArmy = newArmy.reserve;
				return;
			}

			// Same rule as the inventory check, applied to the reserve army: more entries, or a
			// changed creature or higher count at the same index, sets the flag.
			if( newArmy.reserve.Count > _prevArmy.Count )
			{
				_prevArmy = newArmy.reserve;
				LogicSession.armyManagerButtonBlinking = true;
				return;
			}

			if( _prevArmy.Count == newArmy.reserve.Count )
			{
				for( int i = 0; i < newArmy.reserve.Count; ++i )
				{
					ArmyStoreDescription newItem = newArmy.reserve[i];
					ArmyStoreDescription oldItem = _prevArmy[i];
					if( newItem.creature_id != oldItem.creature_id ||
						newItem.count > oldItem.count )
					{
						_prevArmy = newArmy.reserve;
						LogicSession.armyManagerButtonBlinking = true;
						return;
					}
				}
			}
		}

		public void checkSpellbookFulfill()
		{
			List<InventoryItemDescription> newItems = description.spellbook.scrolls;
			// Unlike the inventory and army checks, the snapshot is replaced at the end of every
			// call, including when the count dropped.
			if( _prevSpellbook == null )
			{
			}
			else if( newItems.Count > _prevSpellbook.Count )
			{
				LogicSession.spellbookButtonBlinking = true;
			}
			else if( newItems.Count == _prevSpellbook.Count )
			{
				for( int i = 0; i < newItems.Count; ++i )
				{
					InventoryItemDescription newItem = newItems[i];
					InventoryItemDescription oldItem = _prevSpellbook[i];
					if( newItem.itemId != oldItem.itemId ||
						newItem.count > oldItem.count )
					{
						LogicSession.spellbookButtonBlinking = true;
						break;
					}
				}
			}
			_prevSpellbook = newItems;
		}

		internal void initCastleData( HeroCastleData heroCastleData )
		{
			if( heroCastleData == null ) return;

			// The attack log manager is seeded from the same castle data, so the two start in
			// step.
			castle = heroCastleData;
			castleAttackLogManager.updateData( castle.attackLog );
		}

		internal void updateCastleData( CastleData castleData )
		{
			if( castleData == null ) return;

			// initCastleData must have stored castle first, because this only replaces its inner
			// castle data.
			castle.castle = castleData;
			_session.raiseCastleUpdatedEvent();
		}

		internal void updateCastleAttackLogData( HeroCastleAttackLog heroCastleAttackLog )
		{
			if( heroCastleAttackLog == null ) return;

			// The log is stored on castle and also passed to the manager, so both keep the same
			// log.
			castle.attackLog = heroCastleAttackLog;
			castleAttackLogManager.updateData( heroCastleAttackLog );
		}

		public ClanDescription clanDescription
		{
			get { return _clanDescription; }
			set
			{
				// Compares by reference, so assigning the same object again does nothing, not even
				// the GUI callback.
				if( _clanDescription != value )
				{
					if (value == null)
					{
						_clanDescription = null;
					}
					else
					{
						_clanDescription = value;
						// Each non-null assignment appends an officer entry for the leader to
						// members, creating the list if it is null.
						ClanDescription.ClanMember member = new ClanDescription.ClanMember();
						member.heroId = this.clanDescription.leaderHeroId;
						member.clientId = this.clanDescription.leaderClientId;
						member.memberType = ClanDescription.ClanMember.MemberType.OFFICER;
						if (_clanDescription.members == null)
						{
							_clanDescription.members = new List<ClanDescription.ClanMember>();
						}
						_clanDescription.members.Add(member);
					}
					// The clan form callback is queued through GameCore's session for both null
					// and non-null values.
					GameCore.getSession().addTask( new UpdateCallbackTask( Gui.ClanInfoForm.onUpdateClanDescription ) );
				}
			}
		}

		private ClanDescription _clanDescription;
	}
}
