/*
 * Location is the MonoBehaviour that owns one adventure map. Awake registers it as the static
 * instance and loads its prefabs. Start (without a session) or init (with one) then runs
 * _startInit, which destroys earlier clones, builds the board, player and nodes, creates the form
 * and picks the first node. Each Update advances moveProcessor, keeps the player on the terrain
 * with the camera following, and completes scripted sub-node walks by messaging the session. The
 * other update methods refresh node visibility and locks, route markers, actor quest markers and
 * army widgets, using the dictionaries that _loadNodes fills and the session's player data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using AI;
using Logic;
using Storage;
using Gui;
using SharedTypes;

[ExecuteInEditMode]
[RequireComponent(typeof(GuiInit))]
[RequireComponent(typeof(LocationData))]
public partial class Location : MonoBehaviour, WorldGraph.IWorldGraphUser
{
	private const string prefabPath = "prefabs/adventure/";
	private const string prefabNodeName = "node";
	private const string _prefabSubNodeName = "subnode";
	private const string prefabNodeIconName = "nodeIcon";
	private const string prefabNodeMinorName = "minorNode";
	private const string prefabBoardName = "gameBoard";
	private const string prefabCameraName = "adventureCamera";
	private const string prefabLightName = "light";
	private const string materialPath = "materials/adventure/";
	private const string materialNodeIconName = "nodeIcon";

	private Vector3 _parentPosition;
	private Vector3 _parentScale;
	private Quaternion _parentRotation;
	/// <summary>
	/// Named node behaviours by node uid; these carry the GUI widgets and the lock and visibility
	/// state.
	/// </summary>
	private Dictionary<uint, NodeBehaviour> _nodeGameObjects = new Dictionary<uint, NodeBehaviour>();
	/// <summary>
	/// Unnamed route markers by node uid, shown or hidden by updatePathNodes.
	/// </summary>
	private Dictionary<uint, NodeBehaviour> _pathNodes = new Dictionary<uint, NodeBehaviour>();
	/// <summary>
	/// Sub-node behaviours for each parent node uid, in creation order; army widgets are assigned
	/// to these slots.
	/// </summary>
	private Dictionary<uint, List<SubNodeBehaviour>> _subNodes = new Dictionary<uint, List<SubNodeBehaviour>>();
	private CStorageFolder locData;
	public WorldGraph graph;
	private GameObject _board;
	/// <summary>
	/// uint.MaxValue means no node has been selected yet.
	/// </summary>
	private uint _lastSelNode = uint.MaxValue;
	public AdventurePanel form;
	public Material playerMaterial;
	public Material playerMaterialIn;
	public GameObject playerPrefab;
	/// <summary>
	/// Drives every animated move; Update reads it each frame.
	/// </summary>
	public MoveProcessor moveProcessor = new MoveProcessor();
	public GameObject locationMap;
	private GameObject nodeIconPrefab;
	private GameObject nodeMinorPrefab;
	private GameObject subNodePrefab;
	private GameObject boardPrefab;
	private GameObject cameraPrefab;
	private Material nodeIconMaterial;
	public GameObject playerObject;

	/// <summary>
	/// Multiplies the map size from the location data to give _parentScale.
	/// </summary>
	public float MagicScale = 1.8f;
	public float SizeFactor=5;
	/// <summary>
	/// World units per icon texture pixel.
	/// </summary>
	public float ImageToIconScale = 0.02f;
	/// <summary>
	/// Fraction of an icon's height placed below its node's anchor.
	/// </summary>
	public float IconDownFactor = 0.07f;
	/// <summary>
	/// Tilt of the node icons' plane in degrees: 0.8971976 rad, as the icon quads are built.
	/// </summary>
	public const float CameraPlanAngle = 51.40564f;
	public GameObject adventureCamera;
	public AdventureCameraMove adventureCameraMove;
	private bool _bCanDragMap = true;

	private uint _fakeMoveSessId;

	/// <summary>
	/// Tracks a scripted walk to or from a sub-node. ToArmy and ToDungeon become Stand once the
	/// battle request is sent, and ToNode returns to None.
	/// </summary>
	private FakeMove _fakeMoveState = FakeMove.None;
	private enum FakeMove { None, ToArmy, ToDungeon, ToNode, Stand, };

	public NodeDescription currentNode;
	public NodeContainer nodes;
	private bool _isMoving;
	public bool startMoving;
	private bool canMoving = true;
	/// <summary>
	/// Location id used to build and filter global node ids; it stays uint.MaxValue until init
	/// assigns it.
	/// </summary>
	public uint uid = uint.MaxValue;
	/// <summary>
	/// Map speed, at least 0.001 once location data is loaded.
	/// </summary>
	private float _moveSpeedMult = 1;

	private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(Location));

	public delegate void onUpdateFunc();
	
	/// <summary>
	/// These iterators are lazy: they read _subNodes when enumerated, and changing the collection
	/// during enumeration throws.
	/// </summary>
	public IEnumerable<SubNodeBehaviour> getSubNodes()
	{
		foreach (var subNodesList in _subNodes.Values)
		{
			foreach (var subNode in subNodesList)
			{
				yield return subNode;
			}
		}
	}

	/// <summary>
	/// An unknown node uid yields an empty sequence.
	/// </summary>
	public IEnumerable<SubNodeBehaviour> getSubNodes(uint nodeUid)
	{
		
		List<SubNodeBehaviour>  subNodesList = null;
		_subNodes.TryGetValue(nodeUid, out subNodesList);

		if (subNodesList != null)
		{
			foreach (var subNode in subNodesList)
			{
				yield return subNode;
			}
		}
	}

	public IEnumerable<SubNodeBehaviour> getSubNodes(Predicate<SubNodeBehaviour> predicate)
	{
		foreach (var subNode in getSubNodes())
		{
			if (predicate(subNode))
			{
				yield return subNode;
			}
		}
	}

	public string locationName
	{
		get;
		private set;
	}

	public static Location instance
	{
		get;
		private set;
	}

	/// <summary>
	/// Starting a move clears the pending startMoving request.
	/// </summary>
	public bool isMoving
	{
		get
		{
			return _isMoving;
		}
		set
		{
			_isMoving = value;
			if (_isMoving)
				startMoving = false;

		}
	}
	
	/// <summary>
	/// Dragging is allowed only while this flag is set and the player is not moving; setting it
	/// reapplies that rule to the camera.
	/// </summary>
	public bool CanDragMap
	{
		get
		{
			return _bCanDragMap;
		}
		set
		{
			_bCanDragMap = value;

			_updateCameraDragState();
		}
	}

	public float moveSpeedMult
	{
		get
		{
			return _moveSpeedMult;
		}
	}

	/// <summary>
	/// Clears both statics so no stale instance or cursor outlives the scene.
	/// </summary>
	public static void _UnloadStaticResources()
	{
		instance = null;
		cursor = null;
	}

	/// <summary>
	/// Runs before Start and init, so the prefabs and instance are ready when _startInit needs
	/// them.
	/// </summary>
	private void Awake()
	{
		instance = this;
		locationName = string.Empty;
		nodeIconPrefab = ResourcesEx.LoadResources<GameObject>(prefabPath + prefabNodeIconName);
		nodeMinorPrefab = ResourcesEx.LoadResources<GameObject>(prefabPath + prefabNodeMinorName);
		subNodePrefab = ResourcesEx.LoadResources<GameObject>(prefabPath + _prefabSubNodeName);
		boardPrefab = ResourcesEx.LoadResources<GameObject>(prefabPath + prefabBoardName);
		cameraPrefab = ResourcesEx.LoadResources<GameObject>(prefabPath + prefabCameraName);
		nodeIconMaterial = ResourcesEx.LoadResources<Material>(materialPath + materialNodeIconName);
	}

	private void OnDestroy()
	{
		_release();
	}

	/// <summary>
	/// Handles the offline start only; with a session, init does the setup.
	/// </summary>
	void Start()
	{
		if (_session == null)
			_startInit();
	}

	/// <summary>
	/// Can run more than once because _release first destroys the previous DontSave clones.
	/// </summary>
	private void _startInit()
	{
		_release();

		LocationData locationData = GetComponent<LocationData>();
		locData = locationData.getLocationData();
		CStorageFolder locationMapFolder = null;

		if (locData != null)
		{
			locationName = locationData.locationName;
			locationMapFolder = locData.GetFolder("game_location_map_c");
			// Clamped so the multiplier is never zero or negative: a stored speed of 0 becomes
			// 0.001.
			_moveSpeedMult = Math.Max(0.001f, locationMapFolder.GetItemAsFloat("speed"));
		}

		_board = _createBoard(locationMapFolder);
		if (_board == null) { return; }

		_createPlayer();
		// Without map data, only the default board and the player are built; no nodes or form.
		if (locationMapFolder == null) { return; }

		_log.Info("Location data loaded: {0}", locationData.locationName);

		_loadNodes(locationName);

		if (_session == null)
			_createForm();

		if (!Application.isPlaying)
			return;

		// Everything from here on runs in play mode only.
		cursor = new Graphics.Cursor();
		// Offline, the fixed node uid 3 is selected without offering the stamina shop. With a
		// session, the last recorded node is restored if there is one.
		if (_session == null)			
		{
			_nodeSelect(3, false);
		}
		else
		{
			if (_session.lastNodUid != uint.MaxValue)
			{
				_nodeSelect(_session.lastNodUid, true);
			}
		}
		setViewState();
	}

	/// <summary>
	/// Makes the adventure panel the only active form. It then builds GUI for the player, for named
	/// nodes, and for sub-nodes that already hold a widget.
	/// </summary>
	private void _createForm()
	{
		Manager.Singleton.DeactivateAllForms();

		AdventurePanel _layer = Manager.Singleton.ActivateForm("AdventurePanel") as AdventurePanel;
		if (_layer != null)
		{
			// Docks the panel to the bottom: with a scaled height of 768 and a panel 120 high, y
			// becomes 648.
			var pos = _layer.Position;
			pos.y = Manager.Singleton.ScaledSize.height - _layer.Rect.Height;
			_layer.Position = pos;

			if (playerObject != null)
				playerObject.GetComponent<Player>().CreateGUI();

			foreach (var nodeWithBehaviour in _nodeGameObjects)
			{
				nodeWithBehaviour.Value.CreateGUI();
			}

			foreach (var subNodesList in _subNodes.Values)
			{
				foreach (var subNode in subNodesList)
				{
					if (subNode != null && subNode.widget != null)
						subNode.initWidget();
				}
			}

			// The tutorial is attempted only when the player chooses not to skip it.
			Gui.TutorialManager.Singleton.AskSkip(delegate(bool notSkip)
			{
				if (notSkip)
					_TryStartTutorial();
			});

			setViewState();

			_layer.UpdateState(Widget.UpdateOptions.Force);
			_layer.InitFriendsWidget();

			updateSubNodesStates();

			updateActorsStates();

			if (_session != null)
			{
				// A fakeSubnodeIndex other than -1 means a sub-node walk was left unfinished. A
				// queued task walks back with moveFromSubnode once the adventure state is active,
				// and does nothing if the location or its form is gone.
				if (_session.fakeSubnodeIndex != -1)
				{
					UpdateCallbackTask task = new UpdateCallbackTask(UpdateCallbackTask.CheckState.AdventureOnly, delegate() {
						if (Location.instance == null || Location.instance.form == null)
							return;
						Location.instance.moveFromSubnode(_session.fakeSubnodeIndex);
					});
					GameCore.getSession().addTask(task);
				}
			}
		}
	}


	/// <summary>
	/// True only when a location exists, no move is in progress and a node is current.
	/// </summary>
	public static bool isPlayerInNode()
	{
		if (Location.instance == null)
			return false;
		return !instance.isMoving && instance.currentNode != null;
	}

	public static bool isPlayerMoving()
	{		
		if (Location.instance == null)
			return false;
		return instance.isMoving;
	}
	
	public static bool isPlayerFakeMoving()
	{
		if (Location.instance == null)
			return false;
		return instance._fakeMoveState != FakeMove.None;
	}

	/// <summary>
	/// Destroys every GameObject flagged exactly DontSave whose name ends in "(Clone)", ignoring
	/// case. Instantiate gives copies that suffix, so this removes what _instantiate made.
	/// FindObjectsOfTypeAll also returns inactive objects.
	/// </summary>
	private void _release()
	{
		var allActiveGameObjects = Resources.FindObjectsOfTypeAll(typeof(GameObject));
		if (allActiveGameObjects != null)
		{
			foreach (var o in allActiveGameObjects)
			{
				var go = o as GameObject;
				if (go.hideFlags == HideFlags.DontSave && go.name.EndsWith("(Clone)", StringComparison.InvariantCultureIgnoreCase))
				{
					DestroyImmediate(go);
				}
			}
		}
	}

	/// <summary>
	/// Does nothing until the form exists.
	/// </summary>
	public void setViewState()
	{
		if (form == null)
			return;

		_updateFormState();
		_updateCameraDragState();
	}

	private void _UpdateNodeWidgets() 
	{
		foreach (var nodeGameObject in _nodeGameObjects)
		{
			nodeGameObject.Value.UpdateNodeWidget();
		}
	}

	/// <summary>
	/// Acts only in one tutorial phase: the tutorial has not started, the final part is enabled,
	/// and none of the other listed parts applies. The Map_Node parameters give a quest id at index
	/// 1 and a node id at index 0; Convert.ToUInt32 throws if they are not numbers. Needs a
	/// session.
	/// </summary>
	private void _TryStartTutorial()
	{
		if (!Gui.TutorialManager.Singleton.Started && 
		    Gui.TutorialManager.Singleton.Enabled(Gui.TutorialPart.FinalPart) &&
		    !Gui.TutorialManager.Singleton.Enabled(Gui.TutorialPart.Post) &&
		    !Gui.TutorialManager.Singleton.Show(Gui.TutorialPart.Quest_Army) &&
		    !Gui.TutorialManager.Singleton.Show(Gui.TutorialPart.Quest) &&
		    !Gui.TutorialManager.Singleton.Enabled(Gui.TutorialPart.Battle) &&
		    !Gui.TutorialManager.Singleton.Show(Gui.TutorialPart.Win))

		{
			uint actualQuestId = Convert.ToUInt32(Gui.TutorialManager.Singleton.GetParam(Gui.TutorialPart.Map_Node, 1));
			if (_session.playerData.getActiveQuestDesc(actualQuestId) != null)
			{
				string nodeId = Gui.TutorialManager.Singleton.GetParam(Gui.TutorialPart.Map_Node, 0);
				uint actualClosed = Convert.ToUInt32(nodeId);
				if (Gui.TutorialManager.Singleton.Enabled(Gui.TutorialPart.Map_Node) && _session.playerData.isNodePassable(actualClosed) && currentNode != null && currentNode.getUid() == 0)
					Gui.TutorialManager.Singleton.Show(Gui.TutorialPart.Map_Node);
				if (currentNode != null)
				{
					if (currentNode.getUid().ToString() == nodeId)
						Gui.TutorialManager.Singleton.Show(Gui.TutorialPart.FinalPart);
				}
			}
		}
	}
	
    private void _updateFormState() {
		updatePlayerWidget();

		form.updateWidgetsStates();
		_UpdateNodeWidgets();
	}

    public void updatePlayerWidget()
    {
        if (null != playerObject)
            playerObject.GetComponent<Player>().updatePlayerWidget();
    }

	/// <summary>
	/// realtimeSinceStartup is used here and when moves start, so move timings ignore
	/// Time.timeScale.
	/// </summary>
	private void Update()
	{
		double currentTime = Time.realtimeSinceStartup;
		
		if (form != null)
		{
			if (isMoving == true)
			{
				// Passes the seconds left until arrival: arrival at 105.0 when the time is 100.0
				// gives 5.
				form.updateMovementForStaminaForm(moveProcessor.arrivalTime - currentTime, moveProcessor.staminaToSpeedUp, moveProcessor.staminaHave, moveProcessor.isStaminaBoosted);
			}
			else
			{
				form.hideMovementForStaminaForm();
			}
		}

		if (moveProcessor.isReseted)
		{
			if (moveProcessor.isFinished() == false)
			{
				bool isNewPoint = false;
				// consume returns a point with the ground plane in x and y and the fallback height
				// in z, which is swapped into Unity's X, Y and Z as elsewhere.
				Vec3 position = moveProcessor.consume(currentTime, ref isNewPoint);
				playerObject.transform.position = new Vector3(position.x, _getLandingPoint(position.x, position.z, position.y), position.y);

				_setCameraViewToPlayer();

				// The frame that finishes the move also finishes a scripted walk. Army and dungeon
				// walks send the battle request with the stored army session id. A walk back
				// clears the waiting state and the stored sub-node index.
				if (moveProcessor.isFinished())
				{
					switch(_fakeMoveState) {
						case FakeMove.ToArmy:
							_fakeMoveState = FakeMove.Stand;
							_session.setWaitingForStartBattleShowForm();
							_session.sendMessage(6, Protocol.ObjectId.getObjectIdByMobUid(currentNode.uid), _fakeMoveSessId.ToString(), 1);
							break;
						case FakeMove.ToDungeon:
							_fakeMoveState = FakeMove.Stand;
							_session.setWaitingForStartBattleShowForm();
							_session.sendMessage(6, Protocol.ObjectId.getObjectIdByMobUid(currentNode.uid), _fakeMoveSessId.ToString(), 2);
							break;
						case FakeMove.ToNode:
							_fakeMoveState = FakeMove.None;
							_session.setWaitingForStartBattle(LogicSession.WaitBattleState.NO_WAITING);
							_session.fakeSubnodeIndex = -1;							
							break;
					}
					
					setViewState();
				}
			}
			else if (_session == null)
			{
				// Offline, a reset processor that has finished ends the move here; with a session
				// this branch leaves isMoving untouched.
				Player player = playerObject.GetComponent<Player>();
				if (player == null)
					return;
				isMoving = false;

				setViewState();
			}
		}
	}

	private void _setCameraViewToPlayer()
	{
		// The camera does not follow the player while a tutorial is running.
		if (!Gui.TutorialManager.Singleton.Started && null != adventureCameraMove)
			adventureCameraMove.moveTo(playerObject.transform.position);
	}

	private void _updateCameraDragState()
	{
		if (adventureCameraMove != null)
		{
			adventureCameraMove.alowDragging = (!isMoving && _bCanDragMap);
		}
	}

	/// <summary>
	/// Copies current stamina into moveProcessor for the stamina form, then refreshes the army
	/// widgets.
	/// </summary>
	internal void updateHeroDescription()
	{
		if (_session == null)
			return;
		
		_log.Assert(form != null, "Adventure form not created");

		HeroDescription desc = _session.playerData.description;
		moveProcessor.staminaHave = desc.stamina;
		
		updateSubNodesStates();
	}

	internal void updateQuestsInfo(bool bActive)
	{
		if (form != null)
		{
			form.updateQuestsInfo(bActive);
		}
	}

	/// <summary>
	/// Builds the quest markers for the actors panel. An actor on a named node gets a marker when
	/// it has a story quest. It also gets one when the player stands on its node and the actor owns
	/// the player's active quest, has a quest current or on offer, or is in progress and has a
	/// daily quest. Nothing is built while the Quest_Army tutorial part is enabled.
	/// </summary>
	internal void updateActorsStates()
	{
		if (form != null && _session != null && !Gui.TutorialManager.Singleton.Enabled(TutorialPart.Quest_Army))
		{
			var dialyActors = _getDialyActors();
			List<SharedTypes.ActiveQuestDescription> activeQuestsInfo = _session.playerData.getActiveQuestsInfo();

			var actorsData = new List<ActorWidget.Data>();
			foreach (KeyValuePair<uint, NodeDescription> nodeWithDesc in instance.nodes)
			{
				var nodeDesc = nodeWithDesc.Value;
				if (nodeDesc == null || !nodeDesc.isNamed)
					continue;
				// Actor states are looked up by "location.tag" names built by getNodeEmbrioName.
				var nodeTag = getNodeEmbrioName(nodeDesc.tag);
				foreach (uint actorUid in nodeDesc.actors)
				{
					var actorLongId = CActor.getUid(actorUid);
					var actorLogicState = _session.playerData.getActorLogicState(actorLongId, nodeTag);
					var actorImportantQuestState = _session.playerData.getActorImportantQuestState(actorLongId, nodeTag);

					bool isActorInactive = actorLogicState == eSpecificLogicState.ErrorState || actorLogicState == eSpecificLogicState.MobInactive;
					bool isActorWithInProgressQuest = !isActorInactive && (actorLogicState == eSpecificLogicState.MobQuestCurrentPassive || actorLogicState == eSpecificLogicState.MobDailyCooldown || actorLogicState == eSpecificLogicState.Normal);
					bool isActorCompletedQuest      = !isActorInactive && (actorLogicState == eSpecificLogicState.MobQuestCurrent || actorLogicState == eSpecificLogicState.MobQuestOffering || actorLogicState == eSpecificLogicState.MobQuestOfferingEasy || actorLogicState == eSpecificLogicState.MobQuestOfferingHard);
					bool isHaveStorryQuest = false;
					// Finds the first active quest whose template belongs to this actor, then asks
					// the journal whether that quest belongs to an active actor.
					if (activeQuestsInfo != null)
					{
						var actorQuests = new List<CQuest>();
						foreach (CQuest quest in _session.questTemplates)
						{
							if (quest != null && quest.ActorUID == actorLongId)
							{
								actorQuests.Add(quest);
							}
						}
						
						var activeQuestDesc = activeQuestsInfo.Find((activeQuest) => {
							return actorQuests.Find((quest) => { return quest.UID == activeQuest.UID;} ) != null;
						});
						isHaveStorryQuest = activeQuestDesc != null ? QuestJournalForm.isActiveActorQuestOwner(activeQuestDesc.UID) : false;
					}
					
					// Nodes are matched by tag, so this is true when the player is at the actor's
					// node.
					bool isNodeWithActorVisited = currentNode != null && nodeDesc.tag == currentNode.tag;					
					bool hasDailyQuest          = !isActorInactive && dialyActors.Contains(actorLongId);
					
					bool hasActorStoryQuest  = !isActorInactive && actorImportantQuestState != eImportantQuestState.Normal;
					
					bool hasStoryQuest      = hasActorStoryQuest;
					bool hasActorNewQuest   = actorLogicState == eSpecificLogicState.MobQuestOffering || 
							actorLogicState == eSpecificLogicState.MobQuestOfferingEasy ||
							actorLogicState == eSpecificLogicState.MobQuestOfferingHard ||
							actorImportantQuestState == eImportantQuestState.QuestBegin;

					bool hasCompletedQuest   = actorLogicState == eSpecificLogicState.MobQuestCurrent ||
						actorImportantQuestState == eImportantQuestState.QuestChangeOrEnd;

					bool show = hasStoryQuest || (isNodeWithActorVisited && (isHaveStorryQuest || isActorCompletedQuest || (isActorWithInProgressQuest && hasDailyQuest)));
					if (show) {
						var data = new ActorWidget.Data();
						data.actorUid = actorLongId;
						data.nodeId = nodeDesc.uid;

						// The type priority is story, then daily, then normal; the state priority
						// is new, then completed, then in progress, then normal.
						if (hasActorStoryQuest)
						{
							data.questType = ActorWidget.Data.QuestType.Story;
						}
						else if (hasDailyQuest)
						{
							data.questType = ActorWidget.Data.QuestType.Dialy;							
						}
						else
						{
							data.questType = ActorWidget.Data.QuestType.Normal;
						}

						if (hasActorNewQuest)
						{
							data.questState = ActorWidget.Data.QuestState.New;
						}
						else
						if (hasCompletedQuest)
						{
							data.questState = ActorWidget.Data.QuestState.Completed;
						}
						else
						if (isHaveStorryQuest)
						{
							data.questState = ActorWidget.Data.QuestState.InProgress;
						}
						else
						{							
							data.questState = ActorWidget.Data.QuestState.Normal;
						}

						// Difficulty is set only for the three offering states; otherwise it keeps
						// the value that ActorWidget.Data starts with.
						switch(actorLogicState) {
							case eSpecificLogicState.MobQuestOffering:
								data.questDifficulty = CQuest.DifficultyType.Normal;
								break;
							case eSpecificLogicState.MobQuestOfferingEasy:
								data.questDifficulty = CQuest.DifficultyType.Easy;
								break;
							case eSpecificLogicState.MobQuestOfferingHard:
								data.questDifficulty = CQuest.DifficultyType.Hard;
								break;
						}
						// A daily actor in cooldown shows the seconds left until midnight, server
						// time: at 23:00:00 that is 86400 - 82800 = 3600. Otherwise the cooldown
						// is 0.
						if (hasDailyQuest)
						{
							DateTime st = _session.serverTime;
							TimeSpan dt = st.TimeOfDay;
							uint surplus = 86400 - (uint)dt.TotalSeconds;
							data.cooldown = actorLogicState == eSpecificLogicState.MobDailyCooldown ? surplus : 0;
						}

						actorsData.Add(data);
					}
				}
			}

			// The sort key starts at 0x7F and clears one bit each for an Invalid type (0x40), a
			// Completed state (0x20) and a New state (0x10); lower keys sort first. Completed
			// gives 0x5F and New gives 0x6F, so completed markers come before new ones, and both
			// come before the rest at 0x7F. Null entries rank with the rest.
			actorsData.Sort((first, second) => {
				int activeFirst =  first == null
					? 0x7F 
					: 0x7F ^ (first.questType == ActorWidget.Data.QuestType.Invalid ? 0x40 : 0) ^ (first.questState == ActorWidget.Data.QuestState.Completed ? 0x20 : 0) ^ (first.questState == ActorWidget.Data.QuestState.New ? 0x10 : 0);
				int activeSecond = second == null
						? 0x7F 
						: 0x7F ^ (second.questType == ActorWidget.Data.QuestType.Invalid ? 0x40 : 0) ^ (second.questState == ActorWidget.Data.QuestState.Completed ? 0x20 : 0) ^ (second.questState == ActorWidget.Data.QuestState.New ? 0x10 : 0);
			
				return activeFirst - activeSecond;
			});

			form.actorsPanel.setActors(actorsData);
		}
	}

	/// <summary>
	/// Actor uids that own at least one daily quest template; duplicates collapse into one entry.
	/// </summary>
	private HashSet<uint> _getDialyActors()
	{
		var dialyActors = new HashSet<uint>();
		foreach (CQuest quest in _session.questTemplates)
		{
			if (quest != null && quest.isDaily) {
				dialyActors.Add(quest.ActorUID);
			}
		}
		return dialyActors;
	}

	/// <summary>
	/// Ignores ids from other locations and refreshes only the named node's widget.
	/// </summary>
	internal void updateNodeMedalState(uint globalNodeId)
	{
		uint locId = PlayerPersistentData.getLocationId(globalNodeId);
		if (locId != uid)
			return;
		uint nodeId = PlayerPersistentData.getNodeId(globalNodeId);
		var node = getNodeGameObject(nodeId);
		if (node != null)
		{
			node.UpdateNodeWidget();
		}
	}

	/// <summary>
	/// Uses the session's current army lists; without a session or player data it does nothing.
	/// </summary>
	internal void updateSubNodesStates()
	{
		if (_session != null && _session.playerData != null) {
			var normalArmies = _session.playerData.activeArmies;
			var dungeonArmies = _session.playerData.dungeonArmies;
			updateSubNodesStates(normalArmies, dungeonArmies);
		}
	}
	
	/// <summary>
	/// Rebuilds every army widget. All widgets are cleared first; then armies with a sub-node index
	/// claim that slot, and armies with index 0 take any free slot.
	/// </summary>
	internal void updateSubNodesStates(List<SharedTypes.NodeArmyDescription> normalArmies, List<SharedTypes.NodeArmyDescription> dungeonArmies)
	{
		if (_session == null) {
			_log.Error("Failed to update subnodes. Session is null.");
			return;
		}

		if (form == null)
		{
			_log.Warn("Failed to update subnodes. Location form is null.");
			return;
		}

		List<ArmyNodeWidget.ArmyData> indexedArmies = new List<ArmyNodeWidget.ArmyData>();
		List<ArmyNodeWidget.ArmyData> anyOrderArmies = new List<ArmyNodeWidget.ArmyData>();

		// parse
		foreach (var armies in new List<SharedTypes.NodeArmyDescription>[] {normalArmies, dungeonArmies}) {
			// Null and empty lists are skipped, as are null entries and Invalid-type armies.
			if (armies == null || armies.Count < 1) 
				continue;
			foreach (var armyDesc in armies) {
				if (armyDesc == null)
					continue;
				
				ArmyNodeWidget.ArmyData data = new ArmyNodeWidget.ArmyData(armyDesc);

				if (data.armyType == ArmyNodeWidget.ArmyData.ArmyType.Invalid)
					continue;

				if (data.subNodeIndex == 0)
				{
					anyOrderArmies.Add(data);
				}
				else
				{
					indexedArmies.Add(data);
				}
			}
		}

		// clear
		foreach (var subNodesList in _subNodes.Values)
		{
			// Clearing first ensures no sub-node keeps a widget for an army that no longer exists.
			foreach (var subNode in subNodesList)
			{
				if (subNode != null)
					subNode.widget = null;
			}
		}

		// spawn
		_spawnArmyWidgets(indexedArmies, true);
		// Indexed armies go first so that free-slot armies cannot take their slots.
		_spawnArmyWidgets(anyOrderArmies, false);

		// A quest guide waiting for its army's marker looks again.
		Goto.GotoManager.instance.onUpdateSubNodes();
	}

	/// <summary>
	/// Assigns widgets for one group of armies to the sub-nodes of each army's node; armies whose
	/// node has no sub-nodes are skipped.
	/// </summary>
	private void _spawnArmyWidgets(List<ArmyNodeWidget.ArmyData> armies, bool isIndexed) {
		if (armies == null || armies.Count == 0)
			return;

		LogicSession session = GameCore.getSession();
		if (session == null)
			return;
		
		// sort
		armies.Sort(delegate(ArmyNodeWidget.ArmyData x, ArmyNodeWidget.ArmyData y)
		{
			// 1. Сортировка по уменьшени времени
			int result = -System.DateTime.Compare(x.cooldownEnd, y.cooldownEnd);
			// For example, two armies with equal cooldownEnd and types 1 and 3 sort type 1 first.
			if (result == 0)
			{
				// 2. Сортировка по убыванию приоритета виджета / типа армии / подузла
				// чем ниже Army Type - тем выше приоритет.
				// I. Для миссии на узле - порядок по типу армий
				result = (int)x.armyType - (int)y.armyType;
			}
			return result;
		});

		// reverse for not indexed (spawn higher priority at last so it'll be lower in children stack)
		if (!isIndexed)
			armies.Reverse();
		
		// spawn
		foreach (var army in armies)
		{
            List<SubNodeBehaviour> subNodes = null;
            _subNodes.TryGetValue(army.armyDesc.nodeId, out subNodes);
			if (subNodes == null || subNodes.Count < 1)
                continue;
			
			SubNodeBehaviour subNode = null;
			if (!isIndexed)
			{
				// Takes the first sub-node without a widget. A slot whose widget ends up null
				// below stays free for the next army.
				subNode = subNodes.Find((SubNodeBehaviour s) => { return s != null && s.widget == null; });
			}
			else if (army.subNodeIndex > 0 && army.subNodeIndex <= subNodes.Count)
			{
				// !!! server index decreased by 1 (1 to 0)
				subNode = subNodes[army.subNodeIndex - 1];
				// With three sub-nodes, index 3 takes the last slot and index 4 is skipped.
				if (subNode == null)
				{
					_log.Error(string.Format("Failed to create ArmyNodeWidget: invalid subnode index '{0}'.", army.subNodeIndex));
				}
			}
			
			if (subNode != null)
			{
				ArmyNodeWidget widget = null;
				// A widget is created only for story quest armies, or when the player stands on
				// the army's parent node; otherwise the slot is left empty.
				var isInParentNode = isPlayerInNode() && army.parentNode.uid == session.location.currentNode.uid;

				widget = (army.armyType == ArmyNodeWidget.ArmyData.ArmyType.StoryQuest || isInParentNode) ? new ArmyNodeWidget(army) : null;
				subNode.widget = widget;

				if (widget != null) 
				{
					// Lets a tutorial step that waits on this widget's name advance, or refreshes
					// the tooltip that points at it.
					if (TutorialBlockerForm.WaitForWidgetName == widget.Name)
						TutorialManager.Singleton.ShowNext();
					else if (TutorialManager.Singleton.GetCurrentWidgetName() == widget.Name)
						TutorialManager.Singleton.UpdateCurrentToolTip(true);
				}
			}
		}
	}

	internal void updateNodeShopInfo()
	{
		if (form != null)
			form.updateServices();
	}

	internal void updateSubNodesGuiState()
	{
		foreach (var subNodesList in _subNodes.Values)
		{
			foreach (var subNode in subNodesList)
			{
				var widget = subNode.widget as ArmyNodeWidget;
				if (widget != null) {
					widget.updateButtonState();
				}
			}
		}
	}
	
	private void _tryUpdateDataInPatrolMode(HeroDescription description)
	{
		if ( (null != description) && (!description.isInPatrolMode()) ) {			
			PatrolModeStartForm patrolModeForm = Manager.Singleton.FindForm("PatrolModeStartForm") as PatrolModeStartForm;
            if ( (null != patrolModeForm) && (true == patrolModeForm.Visible) )
            {
                patrolModeForm.updateStateByLicense(description);
            }
		}
	}
    
	/// <summary>
	/// A wanderer licence shows every named node. Otherwise a node is visible only if visibleNodes
	/// holds its global id for this location. Unnamed route markers are not touched.
	/// </summary>
	internal void updateNodesVisibility()
	{
		if (_session == null)
			return;

		bool isWanderer = _session.playerData.testerLicenseWanderer;

		foreach (var nodeWithBehaviour in _nodeGameObjects) {
				
			bool isVisible = false;

			if (isWanderer == false) {

				foreach (uint entryNode in _session.playerData.visibleNodes) {
					if (PlayerPersistentData.getLocationId(entryNode) != uid)
						continue;

					uint nodeId = PlayerPersistentData.getNodeId(entryNode);
					if (nodeId == nodeWithBehaviour.Key) {
						isVisible = true;
						break;
					}
				}
			}
			else {
				isVisible = true;
			}

			NodeBehaviour nodeBehaviour = nodeWithBehaviour.Value;
			nodeBehaviour.SetVisible(isVisible);
		}
	}
	
	internal void updateNodesActivity() 
	{
		if (_session == null)
			return;

		// Nodes without an entry in disableNodes end up fully unlocked; the first matching entry
		// sets all three flags.
		foreach (var nodeWithBehaviour in _nodeGameObjects) {
				
			bool isLockedByFriends = false;
			bool isLockByCondition = false;
			bool isCanUnlock = false;

            foreach (SharedTypes.EntityFlags entryNode in _session.playerData.disableNodes)
            {
				if (PlayerPersistentData.getLocationId(entryNode.uid) != uid) 
					continue;

				uint nodeId = PlayerPersistentData.getNodeId(entryNode.uid);
				if (nodeId == nodeWithBehaviour.Key)  {
					isLockByCondition = entryNode.flags.Is(NodeActivityFlags.LOCK_BY_CONDITION);
					isLockedByFriends = entryNode.flags.Is(NodeActivityFlags.LOCK_BY_FRIENDS);
					isCanUnlock = entryNode.flags.Is(NodeActivityFlags.LOCK_CAN_BUY_UNLOCK);
					break;
				}
            }

			NodeBehaviour nodeBehaviour = nodeWithBehaviour.Value;
			nodeBehaviour.SetLockedState(isLockByCondition, isLockedByFriends, isCanUnlock);
		}
		
		if (form != null)
		{
			form._updateGuiState();
		}
	}

    /// <summary>
    /// Matches the full global id and returns null when the node has no entry. Needs a session.
    /// </summary>
    public CFlags getNodeDisabledState(uint globalNodeId)
    {
	    foreach (SharedTypes.EntityFlags entryNode in _session.playerData.disableNodes)
	    {
		    if (entryNode.uid == globalNodeId)
			    return entryNode.flags;
	    }
	
	    return null;
    }

	/// <summary>
	/// Returns null without a session, even when the node exists.
	/// </summary>
	internal NodeBehaviour getNodeGameObject(uint nodeId)
	{
		if (_session == null)
			return null;

		NodeBehaviour node = null;
		_nodeGameObjects.TryGetValue(nodeId, out node);
		return node;
	}
	
	/// <summary>
	/// Session start-up. It builds the scene first and only then sets uid, so the visibility and
	/// lock state, which filter by uid, are applied afterwards, followed by the form.
	/// </summary>
	internal void init(uint locId)
	{
		_startInit();

		uid = locId;

		ShowLeveUpTask.canShow = false;

		updateNodesVisibility();
		updateNodesActivity();

		_createForm();
		
		if (Tablet.instance != null)
		{
			StartCoroutine(Tablet.instance.ProcessLoginTask(5.0f));
		}
	}
	
	/// <summary>
	/// Hides every route marker, then shows each intermediate marker lying on a path from the
	/// current node to another named node, so routes to every reachable destination appear. Does
	/// nothing when no node is current.
	/// </summary>
	internal void updatePathNodes()
	{		
		if (currentNode == null)
			return;

		foreach (var pathNode in _pathNodes)
		{			
			NodeBehaviour node = (NodeBehaviour)pathNode.Value;
			node.SetVisible(false);
		}

		foreach (var nodeGameObject in _nodeGameObjects)
		{
			NodeBehaviour node = (NodeBehaviour)nodeGameObject.Value;
			if (currentNode.uid != node.nodeUid)
			{
				WorldGraph.MultiLink nodePath = graph.makePath(currentNode.uid, node.nodeUid, this);
				if (nodePath != null)
				{
					foreach (var link in nodePath.linksChain)
					{
						foreach (var vert in link.path)
						{
							NodeBehaviour pathNode = null;
							_pathNodes.TryGetValue(vert.uid, out pathNode);
							// The isVisible check avoids enabling again a marker shared by several
							// paths.
							if (pathNode != null && pathNode.intermediate && !pathNode.isVisible)
								pathNode.SetVisible(true);
						}
					}				
				}
			}
		}
	}

	public static Graphics.Cursor cursor = null;

    /// <summary>
    /// For example, location "forest" and tag "camp" give "forest.camp".
    /// </summary>
    public string getNodeEmbrioName(string nodeTag)
    {
		return locationName + "." + nodeTag;
    }
}
