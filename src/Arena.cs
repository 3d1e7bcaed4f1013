/*
 * Runs the client side of a battle scene: it loads the arena grid, builds the visible cells,
 * obstacles and units from the battle logic, and turns mouse clicks on cells into move, attack and
 * spell actions. Unity calls Awake and then Start, which load the grid, the ability, rune and
 * item-collection data, the arena form and the camera, and set isInit. After that, initArena must
 * be called with the server's battle data to create the BattleLogic and the visuals. Each frame,
 * LateUpdate runs the next queued command and advances the shared battle logic. When the battle
 * ends, a coroutine plays the victory animation and queues the result form, which may offer a wall
 * post.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Common.Logger;

using BattleLogic1;
using Battle1;
using Battle;
using Graphics;
using RPG;
using Gui;
using Runes;
using ItemsCollections;


public class Arena : MonoBehaviour
{
    public const string ObstaclesPath = "prefabs/obstacles/";
    public const string arenaDataObjName = "ArenaData";

    static Logger _log = Logger.get(typeof(Arena));

    /// <summary>
    /// Grid name that Awake passes to ArenaLoader; it must be set before the arena scene loads, or
    /// the loader gets null.
    /// </summary>
    [System.NonSerialized]
    public static string loadingArenaGrid = null;
    /// <summary>
    /// When true, _initCamera skips a startup cinematic that has not run yet, and leaves unit bars
    /// and input unlocked.
    /// </summary>
    [System.NonSerialized]
    public static bool skipStartupCinematics = false;

    /// <summary>
    /// Set by _setNames to the local player's side name; enemyName holds the other side and is used
    /// in the wall-post confirmation text.
    /// </summary>
    [HideInInspector]
    public  string armyName = string.Empty;
    [HideInInspector]
    public string enemyName = string.Empty;

    [HideInInspector]
    public ArenaSettings arenaSettings;
    /// <summary>
    /// Taken from ArenaSettings.cellBone in _getArenaSettingsData; when it is not null, every
    /// visual cell gets it in _createVisualCells.
    /// </summary>
    Material _cellCustomMaterial;
    public GameObject cellPrefab; //All
    public GameObject cellSelectPrefab;
    public GameObject cellPathPrefab;
    public Material cellPathCornerMaterial;
    public Material cellPathCornerMirrMaterial;
    public Material cellPathLineMaterial;
    public Material cellPathStartMaterial;
    public Material cellPathEndMaterial;
    public ArenaLoader loader; //All
    public ArenaUnits units; //All
    public ArenaForm arenaForm; //Client
    public PathFinding pathFinding { get; private set; } //Client
    [HideInInspector]
    public CustomCursor cursor; //Client

    [HideInInspector]
    public ChatWidget tempLog;
    [HideInInspector]
    public bool isNeedUpdateCellTooltip = true;

    [HideInInspector]
    public Camera arenaCamera;
    [HideInInspector]
    public GameObject cameraTarget;

    public bool isInit
    {
        get { return _init; }
    }
    bool _init = false;

    SelectedUnit _selectedUnit; //Client
    public SelectedUnit selectedUnit { get { return _selectedUnit; } } //Client
    ArenaNetworkHelper _networkHelper;
    public ArenaNetworkHelper networkHelper { get { return _networkHelper; } }//Client

    AbilityProcessor _abilityProcessor;
    public AbilityProcessor abilityProcessor { get { return _abilityProcessor; } } //Client

    ArenaHelper _arenaHelper;
    public ArenaHelper arenaHelper { get { return _arenaHelper; } } //Client

    public readonly HotSpellHelper hotSpellPanelHelper; //Client

    public readonly MaxCastRangeViewer maxCastRangeViewer; //Client

    UnitsFactory _unitsFactory;
    public CommandManager commandManager { get; private set; }
    public ChangedParamsParser changedParamsParser { get; private set; }
    CellsBaker _cellsBaker;
    public CellsBaker cellsBaker{ get { return _cellsBaker; } }
    public int currentRound
    {
        get { return bl.roundSystem.number; }
    }
    public List<Material> cellSegmentsMat;
    public Material outlineSelfMaterial;
    public Material outlineMouseOverSelfMaterial;
    public Material outlineEnemyMaterial;
    public FriendSpellManager friendSpellManager { get; private set; }
    [HideInInspector]
    public UnityEngine.Object postponementEffectPrefab = null;


    public GameObject flyLootPrafab;
    public GameObject flyRubyPrefab;

    /// <summary>
    /// Direction offsets that _correctAttackPath tries in order: the pointed direction itself, then
    /// one step each way, two steps each way, then three steps.
    /// </summary>
    int[] _deltaEnum;


	/// <summary>
	/// Unity runs this constructor before Awake, so every helper gets a reference to an arena that
	/// has no loader, form or battle logic yet; helpers must not use those until Start and
	/// initArena have run. The readonly helpers can only be assigned here.
	/// </summary>
	public Arena()
	{
        commandManager = new CommandManager();
        _selectedUnit = new SelectedUnit(this);
        _abilityProcessor = new AbilityProcessor(this);
        _arenaHelper = new ArenaHelper(this);
        _networkHelper = new ArenaNetworkHelper(this);
        _unitsFactory = new UnitsFactory(this);
        pathFinding = new PathFinding(this);
        changedParamsParser = new ChangedParamsParser(this);
        hotSpellPanelHelper = new HotSpellHelper(this);
        maxCastRangeViewer = new MaxCastRangeViewer(this);

        friendSpellManager = new FriendSpellManager(this);
        currPlayer = new CurrentPlayer();
    }

    /// <summary>
    /// Avatar callback whose param is a boxed bool, true for the aggressor (left portrait) and
    /// false for the defender (right portrait); a null image is logged and ignored. The avatar
    /// requests in this class use _onAvatarImageLoaded instead.
    /// </summary>
    public void onAvatarImageLoaded(object param, Image texture)
    {
        Debug.Log("onAvatarImageLoaded - called");
        bool isAggressor = (bool)param;
        if (isAggressor)
        {
            if (texture == null)
            {
                Debug.Log("Why texture is null ???");
                return;
            }
            Debug.Log("Received data for image avatar - for agressor side, textureHeight=" + texture.Height);
            arenaForm.setLeftPlayerFace(texture);
        }
        else
        {
            if (texture == null)
            {
                Debug.Log("Why texture is null ???");
                return;
            }
            Debug.Log("Received data for image avatar - for defender side, textureHeight=" + texture.Height);
            arenaForm.setRightPlayerFace(texture);
        }
    }

    public void mouseEnterToCell(Cell cell)
    {
    }

    /// <summary>
    /// Clears the cell-outline state for the cell the mouse left; resetForMouseLeave, which is also
    /// the arena form's mouse-leave delegate, has an empty body.
    /// </summary>
    public void mouseExitFromCell(Cell cell)
    {
        resetForMouseLeave();
        UnitOutlineHelper.mouseLeaveCell(cell, this);
    }


    public void resetForMouseLeave()
    {
    }

    public void resetForMouseLeave_()
    {
        if (bl.isTutorialBattle)
        {
            TutorialManager.Singleton.MouseTransparent = false;
        }
        pathFinding.removePath();
        cursor.setCursor("kg_nopath");
    }

    public void onMouseEnterInArenaForm()
    {
        arenaHelper.checkMouseInCell();
    }

    /// <summary>
    /// Turns a click on a cell into one battle action. Clicks from the scene (fromGuiWidget false)
    /// count only while the pointer is over the arena form and, in a tutorial battle, only on cells
    /// the tutorial allows. GUI widget clicks skip both checks.
    /// </summary>
    public void mouseClick(Cell cell, bool fromGuiWidget)
    {
        if (!fromGuiWidget)
        {
            if (Gui.Manager.Singleton.OverWidget != arenaForm)
            {
                return;
            }

            if (bl.isTutorialBattle)
            {
                // In a running tutorial an allowed click closes the tooltip, or the arrow if no
                // tooltip was open, and plays the click sound before the normal handling below.
                if (TutorialManager.Singleton.PossibleCell(cell.id))
                {
                    if (TutorialManager.Singleton.Started)
                    {
                        if (!TutorialToolTipForm.Close())
                        {
                            TutorialArrowForm.Close();
                        }
                        Audio.SoundManager.Singleton.PlaySound("button_click");
                    }
                }
                else
                {
                    return;
                }
            }
        }

        // Nothing happens without a selected stack that may act now, or without a cell.
        if (selectedUnit.stack == null || selectedUnit.canInteraction == false || null == cell)
        {
            return;
        }

        maxCastRangeViewer.hide();

        // The path is whatever pathFinding built during hover; it may be null, in which case a
        // click on an empty cell does nothing.
        List<int> path = pathFinding.getCurrPath();
        AbilityBase currAbility = _abilityProcessor.activeAbility;
        // With no active ability, a click means a move along the hovered path.
        if (currAbility == null)
        {
            if (path != null)
            {
                bl.actionMove(path, selectedUnit.stack.unitStackBase);
                Audio.SoundManager.Singleton.PlaySound("button_click");
            }
        }
        else
        {
            // With an ability active, an occupied cell is a target only if abilityProcessor
            // accepts its stack. Empty cells fall through to a plain move.
            if (cell.isBusy)
            {
                var tagetStack = bl.stackContainer.getStackById(cell.stackId);
                if (abilityProcessor.targetIsPresent(tagetStack.unitModel))
                {
                    // Friend spell: interaction is switched off first so no second action is sent,
                    // the spell is sent only when a hero is selected, and the friend spell panel
                    // is refreshed either way.
                    if (abilityProcessor.isActivateFriendSpeel)
                    {
                        selectedUnit.canInteraction = false;
                        var heroId = friendSpellManager.getSelectHeroId();
                        if (Protocol.ObjectId.invalidId != heroId)
                    {
                            bl.actionUseFriendSpell(tagetStack, heroId);
                        }
                        friendSpellManager.update(false, currPlayer.player, currPlayer.opponentObjectId);
                    }
                    else
                    if (abilityProcessor.isActivateSpeel)
                    {
                        bl.actionUseSpell(tagetStack, hotSpellPanelHelper.activeScroll.itemScrollId);
                    }
                    else
                    {
                        // Moved attacks send the hovered path so the unit walks to the chosen
                        // adjacent cell before striking; other attacks are sent from where the
                        // unit stands.
                        if (currAbility.movedAttack)
                        {
                            bl.actionMovedAttack(selectedUnit.stack.unitStackBase, tagetStack, currAbility, path);
                        }
                        else
                        {
                            bl.actionNotmovedAttack(selectedUnit.stack.unitStackBase, tagetStack, currAbility);
                        }
                    }
                    Audio.SoundManager.Singleton.PlaySound("button_click");
                }
            }
            else
            {
                if (path != null)
                {
                    bl.actionMove(path, selectedUnit.stack.unitStackBase);
                    Audio.SoundManager.Singleton.PlaySound("button_click");
                }
            }
        }
    }

    public void mouseMove(Cell cell)
    {
        mouseEnterToCell(cell);
    }

    //---------------------------------------------------
    // Coroutine & Co
    //---------------------------------------------------
    public IEnumerator waitAndShowBtlRes(SharedTypes.BattleResult battleResult)
    {
        // A null result only restores the normal scene state, with no animation and no result
        // form.
        if(null == battleResult)
        {
            GameCore.getSession().setSceneState(Logic.SceneState.Normal);
            yield break;
        }
        bool imWin = SharedTypes.BattleEndType.WinHero == battleResult.battleEndType;

        // The victory animation plays only when a hero won or lost; the wait is its length plus
        // 1.5 seconds, so a 2.0 second animation delays the form by 3.5 seconds. Other end types
        // show the form at once.
        if(battleResult.battleEndType == SharedTypes.BattleEndType.LooseHero || imWin)
        {
            float time = arenaHelper.playVictoryForWinner(imWin);

            yield return new WaitForSeconds(time + 1.5f);
        }

        Logic.LogicSession session = GameCore.getSession();
        // The form is shown through a session task rather than directly, so _showBattleResult runs
        // when the session executes the task.
        session.addTask(new Logic.ShowBattleResultFormTask(_showBattleResult, this, battleResult));
    }

    /// <summary>
    /// Freezes the informer and stops music before showing the result form. Rated or friend PvP
    /// results use the PvP form name.
    /// </summary>
    void _showBattleResult(Arena arena, SharedTypes.BattleResult battleResult)
    {
        arenaForm.informer.isFreeze = true;
        Audio.MusicManager.Singleton.Stop();

        string formName = (battleResult.isRatedPvp || battleResult.isFriendPvp) ? BattleResultForm.mPVPFormName : BattleResultForm.mFormName;
        BattleResultForm battleResultViewer = Gui.Manager.Singleton.ActivateForm(formName, true) as BattleResultForm;

        if(null != battleResultViewer)
        {
            battleResultViewer.ShowBattleResult(this, battleResult);
        }

        // The wall-post offer appears only when the result asks for it and the session has
        // initialised tutorial friend data; sharing is offered only if the social network API
        // reports share support.
        if (battleResult.showWallPostRequest)
        {
            var s = GameCore.getSession();
            if(null != s && null != s.playerData && null != s.playerData.description && s.playerData.description.tutorialFriendData.isInit)
            {
                var snApi = GameCore.getSocialNetworkApi();
                bool hasPublicationPermissions = (null != snApi) ? snApi.IsSupportedShare() : false;

                string title = Common.TextManager.Singleton.GetText("BR_WallPost_ConfirmShowWallPostTitle");
                string message = Common.TextManager.Singleton.ParseAndFormat("BR_WallPost_ConfirmShowWallPost", null != arena ? arena.enemyName : string.Empty);
                AwardDialog.Show(title, message, "textures/awards/award_601", false, true, hasPublicationPermissions, false, _processConfirmShowWallPost);
            }
        }
    }

    /// <summary>
    /// Handles the wall-post dialog. Accepting publishes achievement 601 with the tutorial-share
    /// reward gift. Declining sends an "Ignore" statistics event with the player's level, or a null
    /// level when the session data is missing. Without a social network API neither happens.
    /// </summary>
    void _processConfirmShowWallPost(bool bApply)
    {
        SocialNetworkApi snApi = GameCore.getSocialNetworkApi();
        if (null != snApi)
        {
            var s = GameCore.getSession();
            if (bApply)
            {
                // The same data check as in _showBattleResult is repeated because the session may
                // have changed while the dialog was open.
                if (null != s && null != s.playerData && null != s.playerData.description && s.playerData.description.tutorialFriendData.isInit)
                {
                    SharedTypes.TutorialFriendData fd = s.playerData.description.tutorialFriendData;


                    string playerFullName = string.Format("{0} {1}", fd.firstName, fd.lastName);
                    string title = Common.TextManager.Singleton.GetText("BR_WallPost_title");
                    string message = Common.TextManager.Singleton.GetText("BR_WallPost_text");
                    string description = Common.TextManager.Singleton.ParseAndFormat("BR_WallPost_description", playerFullName);

                    SharedTypes.AchievementData achievementData = new SharedTypes.AchievementData();
                    achievementData.id = 601;
                    achievementData.giftId = (uint)GameCore.getSession().baseCoefficients.tutorialBattleShareReward;
                    SharedTypes.AchievementInfo achievementInfo = s.achievements.GetAchievementInfoByID(achievementData.achievementId);

                    Logic.ShowAwardTask.publishAchievement(achievementData, achievementInfo, title, message, description);

                }
            }
            else
            {
                string playerLevel = null;
                if (null != s && null != s.playerData && null != s.playerData.description )
                {
                    playerLevel = s.playerData.description.level.ToString();
                }

                snApi.SendCustomEventStatisticsJS("Ignore", "Basic", "Share", "VsFightWin", null, playerLevel);
            }
        }
    }

    /// <summary>
    /// Coroutine that waits delay seconds, runs the stack's interaction with its manager's
    /// interaction data, and then calls commandManager.ended().
    /// </summary>
    public IEnumerator waitInteractionForSpeelUse(UnitStack stack, float delay)
    {
        yield return new WaitForSeconds(delay);
        stack.player.interaction(stack.manager.interactionData);
        commandManager.ended();
    }
    //-----------------------------------------------------------------
    // MonoBehaviour
    //-----------------------------------------------------------------
    void LateUpdate()
    {
        // Commands are tried every frame, even before initArena; the battle logic steps only once
        // initArena has created bl.
        commandManager.tryExecuteNextCmd();
        if (null != bl)
        {
            bl.stepForSharedCode(Time.deltaTime);
        }
    }
    /// <summary>
    /// Awake builds the unit registry first because Start passes arena settings into it. It then
    /// loads the grid named by loadingArenaGrid. If loading fails, it stops before the mesh and
    /// cursor are made, and Start also returns early because loader.isOk is false.
    /// </summary>
    void Awake()
    {
        units = new ArenaUnits();

        // init array for mouse cell direction detection
        _createDeltaEnum();

        // Get grid name
        string grid_name = loadingArenaGrid;

        // Load data
        loader = new ArenaLoader(grid_name);
        if (loader.isOk == false)
        {
            _log.Error("Arena.Awake(): error initialisation 'ArenaLoader', gridName={0}", loadingArenaGrid);
            return;
        }

        // Create mesh
        CellMeshGenerator.createMesh(loader.distance);

        _createCustomCursor();
    }
    /// <summary>
    /// Picks how the battle opens. Skipping is allowed only for a cinematic that has neither
    /// started nor finished; otherwise the cinematic is initialised and unit bars and input stay
    /// locked. If the main camera or its CameraCinematics component is missing, both stay unlocked.
    /// </summary>
    void _initCamera()
    {
        arenaCamera = Camera.main;
        bool lockUnitBars = false;
        bool blockInput = false;
        if (null != arenaCamera)
        {
            CameraCinematics cameraCinematics = arenaCamera.GetComponent<CameraCinematics>();
            if (null != cameraCinematics)
            {
                if (skipStartupCinematics)
                {
                    if (!cameraCinematics.isStarted && !cameraCinematics.isCompleted)
                    {
                        cameraCinematics.skip();
                    }
                }
                else
                {
                    lockUnitBars = true;
                    blockInput = true;
                    cameraCinematics.init();
                }
            }
            else
            {
                _log.ErrorA(string.Format("{0} component not found.", typeof(CameraCinematics)));
            }
        }
        else
        {
            _log.ErrorA("Can't get main camera.");
        }

        // Both setters use arenaForm, so this must run after Start has activated the form.
        setLockUnitBars(lockUnitBars);
        setBlockInput(blockInput);
    }

    public void setLockUnitBars(bool lockUnitBars)
    {
        arenaForm.healthBarsVisible = !lockUnitBars;
        arenaForm.UpdateAllUnitInfo();
    }

    public void setBlockInput(bool block)
    {
        arenaForm.setBlockInput(block);
    }
    
    void _createDeltaEnum()
    {
        _deltaEnum = new int[]{0, -1, 1, -2, 2, 3};
    }

    /// <summary>
    /// A neighbour can be an attack position only if it exists, is not occupied and is passable for
    /// every unit; when it can, tryCreatePath also builds and draws the path to it.
    /// </summary>
    private bool _creteAttackPathHelper(CellBase cb, int fromCellId, int maxDist)
    {
        if(null != cb && !cb.isBusy && cb.isPassabilityAll)
        {
            return tryCreatePath(fromCellId, cb.id, maxDist);
        }
        return false;
    }

    private void _createCustomCursor()
    {
        cursor = new CustomCursor(this);
    }
    
    /// <summary>
    /// Start loads the settings and ability, rune and item-collection data, and stops at the first
    /// failure without setting _init, so initArena will then refuse to run. The arena form must
    /// exist before the camera is set up, because _initCamera uses it to lock bars and input.
    /// </summary>
    void Start()
    {
        if (loader.isOk == false)
        {
            _log.Error("Arena.Start(): not inited 'ArenaLoader'");
            return;
        }

        _getArenaSettingsData();

        if(false == RPG.AbilityBase.loadData())
        {
            _log.Error("Arena.Start(): Invalid load all abilities description.");
            return;
        }

        if(false == RuneManager.instance.loadRunesDataForClient())
        {
            _log.Error("Arena.Start(): Invalid load all runes description.");
            return;
        }

        if(false == ItemsCollections.Manager.loadDataForClientCode())
        {
            _log.Error("Arena.Start(): Invalid load all 'item collection templates' description.");
            return;
        }

        selectedUnit.init();
        Gui.Manager.Singleton.DeactivateAllForms();

        arenaForm = Gui.Manager.Singleton.ActivateForm("ArenaForm") as ArenaForm;

        if(null == arenaForm)
        {
          return;
        }

        _initCamera();

		// The form's mouse-leave delegate is resetForMouseLeave, whose body is empty, not
		// resetForMouseLeave_.
		arenaForm.setMouseEnterDelegate(onMouseEnterInArenaForm);
		arenaForm.setMouseLeaveDelegate(resetForMouseLeave);
		arenaForm.setArena(this);
		arenaForm.Camera = arenaCamera;
		
		// hide ability slots
		arenaForm.resetAbilitySlots();
		arenaForm.UpdateState();
		arenaForm.InitFriendsWidget();

		tempLog = arenaForm.chatWidget;

        WaitingLoadBattleForm loaderIcons = WaitingLoadBattleForm.Show();
        if (null != loaderIcons)
        {
            loaderIcons.setArena(this);
        }

        _getPostponementEffectPrefab();
        // Set last, so isInit is true only when every step above succeeded.
        _init = true;
	}

    /// <summary>
    /// Keeps the postponement effect prefab only if it loads, is a GameObject and has an
    /// EffectPlayOnce component; any other outcome leaves postponementEffectPrefab null.
    /// </summary>
    void _getPostponementEffectPrefab()
    {
        string p = "prefabs/effects/fx_ui_unit_pas";
        postponementEffectPrefab = ResourcesEx.LoadResources<UnityEngine.Object>(p);
        if (null == postponementEffectPrefab)
        {
            _log.Error("Can't load prefab='{0}', for postponement step effect.", p);
        }
        else
        {
            GameObject go = postponementEffectPrefab as GameObject;
            if(null == go)
            {
                _log.Error("Can't cast instance prefab '{0}' to 'GameObject'.", p);
                postponementEffectPrefab = null;
            }
            else
            {
                EffectPlayOnce  ep = go.GetComponent<EffectPlayOnce>();
                if (null == ep)
                {
                    _log.Error("Can't get 'EffectPlayOnce' component from prefab '{0}'.", go.name);
                    postponementEffectPrefab = null;
                }
            }
        }
    }


    /// <summary>
    /// Uses the first ArenaSettings found in the scene and passes it to the unit registry. If there
    /// is none, arenaSettings stays null and cells keep their default material.
    /// </summary>
    void _getArenaSettingsData()
    {
        arenaSettings = null;
        var objs = FindSceneObjectsOfType(typeof(ArenaSettings));
        if (null != objs && objs.Length > 0)
        {
            arenaSettings = objs[0] as ArenaSettings;
            if (null != arenaSettings)
            {
                units.setUnitSettings(arenaSettings);
                _cellCustomMaterial = arenaSettings.cellBone;
            }
        }
    }

    //
    /// <summary>
    /// Correct attack cell for current cursor pos
    /// </summary>
    /// <param name="cell"></param>
    void _correctAttackPath(Cell cell,AbilityBase ability,int maxDist,UnitStack target)
    {
      // The old path is removed first, because the side search below draws a new path as it goes.
      pathFinding.removePath();
      Ray ray = arenaCamera.ScreenPointToRay(Input.mousePosition);
      RaycastHit[] hits = Physics.RaycastAll(ray);
      if (hits.Length > 0)
      {
        for (int i = 0,l = hits.Length;i < l;++i)
        {
          Cell hitCell = hits[i].collider.gameObject.GetComponent<Cell>();
          if (null != hitCell)
          {
            Neighbors currDir = cell.getDirToPointInPlane(hits[i].point);
            if (currDir != Neighbors.MAX_VAL)
            {

                UnitStack currStack = selectedUnit.stack;

                //1st try: prefer from rear 
                if (selectedUnit.cell.id == cell.neighborIds[(int) currDir])
                {
                    Neighbors dir = Battle.Geometry.invertDir(currDir);
                    cursor.setAttackCursor(dir, currStack, target, ability);
                    if (ability.areaType == DistribTargetType.Conical)
                    {
                        cell._setAoeHighlightForCone(ability, dir, this);
                    }
                    return;
                }
                    //2nd try: prefer from  side 
                for (int i1 = 0; i1 < _deltaEnum.Length; i1++)
                {
                  Neighbors ndir = NeighborsMath.inc(currDir, _deltaEnum[i1]);
                  CellBase cb = cell.cellBase.neighbors[(int)ndir];
                  if(_creteAttackPathHelper(cb, selectedUnit.cell.id, maxDist))
                  {
                      Neighbors dir = Battle.Geometry.invertDir(ndir);
                      cursor.setAttackCursor(dir, currStack, target, ability);
                      if (ability.areaType == DistribTargetType.Conical)
                      {
                          cell._setAoeHighlightForCone(ability, dir, this);
                      }
                      return;
                  }
                }

                // Last rule: if the unit is next to the target in any direction, it attacks from
                // where it stands using that direction.
                if (selectedUnit.cell.getDirToNeighbor(cell, out currDir)&& currDir != Neighbors.MAX_VAL)
                {
                    cursor.setAttackCursor(currDir, currStack, target, ability);
                    if (ability.areaType == DistribTargetType.Conical)
                    {
                        cell._setAoeHighlightForCone(ability, currDir, this);
                    }
                    return;
                }
            }
          }
        }
      }
      cursor.setCursor("kg_nopath");
    }

    /// <summary>
    /// Find path and draw
    /// </summary>
    /// <param name="from">cell id</param>
    /// <param name="to">cell id</param>
    public bool tryCreatePath (int from, int to, int maxDist )
    {
      // A zero or negative range fails at once without calling pathFinding, so no path is drawn.
      if (maxDist <= 0)
      {
        return false;
      }

      return pathFinding.createPath(from, to, maxDist);
    }

    void OnApplicationQuit()
    {
        StopAllCoroutines();
    }

    public BattleLogic1.BattleLogic bl { get; private set; } //Client
    public CurrentPlayer currPlayer { get; private set; }

    //-----------------------------------------------------------------
    // 
    //-----------------------------------------------------------------
    public bool initArena(BattleClientProtocol.InitBattleData initData)
    {
        // Requires Start to have finished; otherwise nothing is created and false is returned.
        if (!isInit)
        {
            _log.Fatal("Arena.initArena(): Game object 'Arena' not init.");
            return false;
        }

        // bl stays set even if initByData fails, so LateUpdate will step this logic, but
        // currPlayer and the visuals are not set up.
        bl = new BattleLogic1.BattleLogic(initData.battleMode);
        if (!bl.initByData(initData, this))
        {
            _log.Fatal("Arena.initArena(): Error initialising battleLogic.");
            return false;
        }
        currPlayer.setData(this);
        // Async PvP buffs are passed to the defender's bonus panel only when the battle mode is
        // AsyncPvp and the info block exists; otherwise the list stays null.
        List<BattleClientProtocol.ClientAPvpInfo.BuffInfo> aPvpBuffsList = null;
        if (initData.battleMode == BattleMode.AsyncPvp  &&  initData.aPvpInfo != null)
        {
            aPvpBuffsList = initData.aPvpInfo.buffsList;
        }
        _initVisualData(aPvpBuffsList);
        if (null != arenaCamera)
        {
            CameraFreeMove cfm = arenaCamera.GetComponent<CameraFreeMove>();
            // Free camera movement by the user is unlocked for every battle except a tutorial one.
            if (null != cfm && !bl.isTutorialBattle)
            {
                // global change camera movement (status: enable)
                cfm.lockUserMoved = false;
            }
        }

        var ns = Network.Client.ClientNetwork.the.getPhotonPeer().NetworkSimulationSettings;
        ns.IncomingLag = 500;
        ns.IncomingJitter = 500;
        ns.OutgoingLag = 500;
        ns.OutgoingJitter = 500;

        return true;
    }

    /// <summary>
    /// Prediction is used only when the battle logic enables it and more than 2 seconds of the turn
    /// remain; at 1.5 seconds left it returns false.
    /// </summary>
    public bool canUsePrediction()
    {
        return bl.predictionOn && arenaForm.getRemainTurnTime() > 2.0f;
    }
    /// <summary>
    /// Smoothly transition unit model
    /// </summary>
    /// <param name="effectPrefab">prefab</param>
    /// <param name="unitShortCut">unit id (shortcut)</param>
    public void smoothShow(UnityEngine.Object effectPrefab, string unitShortCut)
    {
        // us ends up holding the model of a stack whose description shortcut matches; with several
        // matches, the last one the enumeration reaches is kept.
        UnitStack us = null;
        bl.stackContainer.enumStacks(
            (u) => { return u.unitBase.unitDescription.shortcut == unitShortCut; },
            (u) => { us = u.unitModel; },
            true);

        // When no unit matches, the tutorial still moves to its next step so it does not stall.
        if (us == null)
        {
            _log.Error("Arena.smoothShow(): can't find creature by shortcut = '{0}'", unitShortCut);
            TutorialManager.Singleton.ShowNext();
            return;
        }

        // The effect plays at the unit's position, and the model fades from alpha 0 to 1 over the
        // effect's actual lifetime; the next tutorial step is timed to the same length.
        var go = Instantiate(effectPrefab, us.player.transform.position, us.player.transform.rotation) as GameObject;
        var timeLife = go.GetComponent<EffectPlayOnce>().actualTimeLife;
        StartCoroutine(_delayForNextTutorialStep(timeLife));
        us.unitOutlineHelper.startChengeAlphaForRenderModel(0.0f, 1.0f,timeLife);
    }

    IEnumerator _delayForNextTutorialStep(float delay)
    {
        yield return new WaitForSeconds(delay);
        TutorialManager.Singleton.ShowNext();
    }


    /// <summary>
    /// Order matters: _showArenaBoard and _showUnits need the cellClient links that
    /// _createVisualCells sets, and _showBattleInfo fills in names and avatars.
    /// </summary>
    void _initVisualData(List<BattleClientProtocol.ClientAPvpInfo.BuffInfo> aPvpBuffsList)
    {
        _createVisualCells();
        _initHotspellPanel();
        _showBattleInfo(aPvpBuffsList);
        _showArenaBoard();
        _showUnits();
    }

    void _createVisualCells()
    {
        List<Cell> vCells = new List<Cell>();

        bl.arenaBoardBase.enumCells(
            (CellBase cb) =>
            {
                // Every logical cell gets one visual Cell at its client position, and both are
                // linked so board and input code can go either way.
                GameObject go = Instantiate(cellPrefab, cb.clientPos, transform.rotation) as GameObject;
                Cell cell = go.GetComponent(typeof(Cell)) as Cell;
                cell.setData(this, cb);
                cb.setCellClient(cell);
                if (_cellCustomMaterial != null)
                {
                    cell.setCellBoneMtrl(_cellCustomMaterial);
                }
                vCells.Add(cell);
            });
        // The CellsBaker is optional; when the scene has none, the cells are simply not registered
        // with it.
        _cellsBaker = FindObjectOfType(typeof(CellsBaker)) as CellsBaker;
        if (null != _cellsBaker)
        {
            _cellsBaker.RegistrateCells(vCells);
        }
    }

    void _initHotspellPanel()
    {
        if (arenaForm != null &&arenaForm.hotScrollPanel != null)
        {
            arenaForm.setHotSpellsVisible(true, true);
            arenaForm.hotScrollPanel.hideBecausePvPBattle = false;
            arenaForm.hotScrollPanel.populateHotScrolls();
        }
    }

    void _showBattleInfo(List<BattleClientProtocol.ClientAPvpInfo.BuffInfo> aPvpBuffsList)
    {
        ArmyOwnerBase aggressor = null;
        ArmyOwnerBase defender = null;
        // Only mobs and players count as sides. If two owners share a start side, the last one
        // enumerated is kept.
        bl.armyOwnerContainer.enumAll(
            (ArmyOwnerBase aob) =>
            {
                if (aob.isMob || aob.isPlayer)
                {
                    if (aob.startSide== SideType.AGGRESSOR)
                    {
                        aggressor = aob;
                    }
                    else if (aob.startSide == SideType.DEFENDER)
                    {
                        defender = aob;
                    }
                }
            });

        // Without both sides the header is left empty: levels, names, avatars, platform icons and
        // bonuses are all skipped.
        if(aggressor == null || defender == null)
        {
            _log.Fatal("Arena:_showBattleInfo(): Can't get 'aggressor' or 'defender', {0}, {1}",
                (aggressor == null) ? "'aggressor==null'" : string.Empty,
                (defender == null) ? "'defender==null'" :string.Empty);
            return;
        }

        arenaForm.initStepTimePanel();
        arenaForm.setLeftPlayerLevel(aggressor.getLevel());
        arenaForm.setRightPlayerLevel(defender.getLevel());
        _setNames(aggressor, defender);
        
        _setAvatars(aggressor, defender);
        _setPlatformIcons(aggressor, defender);
        _setBonusData(aggressor, defender, aPvpBuffsList);
    }

    /// <summary>
    /// Only player sides show bonus data. The aggressor is always on the left and the defender on
    /// the right, and only the right side receives the async PvP buff list.
    /// </summary>
    void _setBonusData(ArmyOwnerBase aggressor, ArmyOwnerBase defender, List<BattleClientProtocol.ClientAPvpInfo.BuffInfo>  aPvpBuffsList)
    {
        if (aggressor.isPlayer)
        {
            arenaForm.setLeftBonusData((aggressor as ArmyOwnerPlayer).battleHeroDesc);
        }
        if (defender.isPlayer)
        {
            arenaForm.setRightBonusData((defender as ArmyOwnerPlayer).battleHeroDesc, aPvpBuffsList);
        }
    }

    void _setPlatformIcons(ArmyOwnerBase aggressor, ArmyOwnerBase defender)
    {
        if (aggressor.isPlayer)
        {
            arenaForm.setLeftPlayerPlatform((aggressor as ArmyOwnerPlayer).battleHeroDesc.lastDeviceType,
                (aggressor as ArmyOwnerPlayer).battleHeroDesc.lastDeviceSubType);
        }
        if (defender.isPlayer)
        {
            arenaForm.setRightPlayerPlatform((defender as ArmyOwnerPlayer).battleHeroDesc.lastDeviceType,
                (defender as ArmyOwnerPlayer).battleHeroDesc.lastDeviceSubType);
        }
    }

    /// <summary>
    /// A non-empty return value is a resource path for a local portrait. Null means nothing to set
    /// now, either because the image is loading asynchronously and will arrive through
    /// _onAvatarImageLoaded or because there is no avatar.
    /// </summary>
    void _setAvatars(ArmyOwnerBase aggressor, ArmyOwnerBase defender)
    {
        string text = _getAvatarHelper(aggressor, true);
        if(!string.IsNullOrEmpty(text))
        {
            arenaForm.setLeftPlayerFace(text);
        }

        text = _getAvatarHelper(defender, false);
        if(!string.IsNullOrEmpty(text))
        {
            arenaForm.setRightPlayerFace(text);
        }
    }

    /// <summary>
    /// Players and the tutorial friend mob load their avatar through the social network API, with
    /// isAggressor passed as the callback parameter. Other mobs use a local texture path built from
    /// their avatar string; for example, an avatar string "a" gives "textures/units_avatars/a".
    /// </summary>
    string _getAvatarHelper(ArmyOwnerBase armyOwner, bool isAggressor)
    {
        int sex = 0;
        bool isNeedLoadAvatar = true;
        if (armyOwner.isPlayer)
        {
            sex = (armyOwner as ArmyOwnerPlayer).battleHeroDesc.sex;
        }
        else if(armyOwner.isMob)
        {
            ArmyOwnerMob ownerMob = armyOwner as ArmyOwnerMob;
            if(ownerMob.is2stTutorialFriend )
            {
                sex = ownerMob.sexFor2stTutorialBattle;
            }
            else
            {
                isNeedLoadAvatar = false;
            }
        }
        else
        {
            _log.Error("Arena._getAvatarHelper(): try get avatar for pawn");
            return null;
        }

        // The avatar string goes to the social API unchanged for players and the tutorial friend
        // mob, and is turned into a texture path only for other mobs.
        string avatarInfo = armyOwner.getAvatar();

        if (isNeedLoadAvatar)
        {
            GameCore.getSocialNetworkApi().LoadAvatar(avatarInfo, sex, _onAvatarImageLoaded, true, isAggressor);
        }
        else if(!string.IsNullOrEmpty(avatarInfo))
        {
            return "textures/units_avatars/" + avatarInfo;
        }
        return null;
    }

    void _setNames(ArmyOwnerBase aggressor, ArmyOwnerBase defender)
    {
        // In PvE, an ordinary mob's name is treated as a text key and looked up in TextManager,
        // and it is passed with false rather than true. The tutorial friend mob and both sides in
        // PvP use their names unchanged. The aggressor always goes on the left and the defender on
        // the right, whichever side is local.
        if (bl.isPve)
        {
            if (currPlayer.isAggressor)
            {
                armyName = aggressor.getName();
                arenaForm.setLeftPlayerName(armyName, true);


                ArmyOwnerMob mob = defender as ArmyOwnerMob;
                if (null != mob && mob.is2stTutorialFriend)
                {
                    enemyName = defender.getName();
                    arenaForm.setRightPlayerName(enemyName, true);
                }
                else
                {


                    enemyName = Common.TextManager.Singleton.GetText(defender.getName());
                    arenaForm.setRightPlayerName(enemyName, false);
                }
                
            }
            else
            {
                armyName = defender.getName();
                arenaForm.setRightPlayerName(armyName, true);

                ArmyOwnerMob mob = aggressor as ArmyOwnerMob;
                if (null != mob && mob.is2stTutorialFriend)
                {
                    enemyName = aggressor.getName();
                    arenaForm.setLeftPlayerName(enemyName, true);
                }
                else
                {

                    enemyName = Common.TextManager.Singleton.GetText(aggressor.getName());
                    arenaForm.setLeftPlayerName(enemyName, false);
                }
            }
        }
        else
        {
            if(currPlayer.isAggressor)
            {
                armyName = aggressor.getName();
                arenaForm.setLeftPlayerName(armyName, true);
                enemyName = defender.getName();
                arenaForm.setRightPlayerName(enemyName, true);
            }
            else
            {
                armyName = defender.getName();
                arenaForm.setRightPlayerName(armyName, true);
                enemyName = aggressor.getName();
                arenaForm.setLeftPlayerName(enemyName, true);
            }
        }
    }
    /// <summary>
    /// Handles avatars requested in _getAvatarHelper; param is the boxed isAggressor flag passed to
    /// LoadAvatar, so true fills the left portrait and false the right.
    /// </summary>
    void _onAvatarImageLoaded(object param, Image texture)
    {
        if (texture == null)
        {
            _log.Error("Arena._onAvatarImageLoaded() - Why texture is null ???");
            return;
        }

        bool isAggressor = (bool)param;
        if (isAggressor)  //Aggressor side
        {
            _log.Debug("Received data for image avatar - for agressor side, textureHeight={0}", texture.Height.ToString());
            arenaForm.setLeftPlayerFace(texture);
        }
        else   //Defender side
        {
            _log.Debug("Received data for image avatar - for defender side, textureHeight={0}", texture.Height.ToString());
            arenaForm.setRightPlayerFace(texture);
        }
    }

    /// <summary>
    /// Places obstacle models. A two-cell obstacle deactivates both cell objects, and a one-cell
    /// obstacle only hides its cell's renderer, even when the prefab fails to load. The model
    /// stands at the first cell, turned by 360 minus the angle of that cell's dirToNeighbor around
    /// the vertical axis.
    /// </summary>
    void _showArenaBoard()
    {
        bl.arenaBoardBase.enumObstacles(
            (CellBase c1, CellBase c2, string prefabName) =>
            {
                c1.cellClient.gameObject.active = false;
                c2.cellClient.gameObject.active = false;
                UnityEngine.Object prefab = ResourcesEx.Load<UnityEngine.Object>(ObstaclesPath + prefabName);
                if (null != prefab)
                {
                    float angle = 360.0f - Battle.Geometry.dir2angle(c1.dirToNeighbor);
                    GameObject go = Instantiate(prefab, c1.clientPos, Quaternion.AngleAxis(angle, Vector3.up)) as GameObject;
                    _postponeObjectRendering(go, 2011);
                }
            },
            (CellBase c, string prefabName) =>
            {
                c.cellClient.renderer.enabled = false;
                UnityEngine.Object prefab = ResourcesEx.Load<UnityEngine.Object>(ObstaclesPath + prefabName);
                if (null != prefab)
                {
                    float angle = 360.0f - Battle.Geometry.dir2angle(c.dirToNeighbor);
                    var q = Quaternion.AngleAxis(angle, Vector3.up);
                    GameObject go = Instantiate(prefab, c.clientPos, q) as GameObject;
                    _postponeObjectRendering(go, 2011);
                }
            });
    }

    /// <summary>
    /// Raises the render queue of each non-outline material under go to at least nPriority: a
    /// material at 2000 moves to 2011, and one at 3000 is left as it is. Reading Renderer.material
    /// gives each renderer its own material instance, so the shared material is not changed.
    /// </summary>
    void _postponeObjectRendering(GameObject go, int nPriority)
    {
        if (null != go)
        {
            Renderer[] rnds = go.GetComponentsInChildren<Renderer>();
            if (null != rnds)
            {
                for (int i = 0, l = rnds.Length; i < l; i++)
                {
                    Material mtl = rnds[i].material;
                    if (null != mtl &&
                        !mtl.shader.name.ToLower().Contains("outline") &&
                        mtl.renderQueue < nPriority)
                    {
                        mtl.renderQueue = nPriority;
                    }
                }
            }
        }
    }

    void _showUnits()
    {
        // A null filter means every stack is created. A failed stack is only logged, and the other
        // stacks are still built.
        bl.stackContainer.enumStacks(
            null,
            (Units.UnitStackBase us) =>
            {
                if (!_createStack(us))
                {
                    _log.Error("Error create unit '{0}', creatureId={1}.", us.unitBase.name, us.unitBase.creatureId);
                }
            }, false);
    }

    /// <summary>
    /// Wave mode: create units and add 'spawn' effect
    /// </summary>
    /// <param name="us"></param>
    /// <param name="showSpawnEffect"></param>
    /// <returns></returns>
    public bool createForWaveMode(Units.UnitStackBase us, bool showSpawnEffect)
    {
        // The stack is built first; the spawn effect is still shown even when creation fails.
        bool beenInited = _createStack(us);

        if (showSpawnEffect)
        {
            UnityEngine.Object effectPrefab = AbilityUsingHelper.getEffectPrefab("fx_new_wave", false);
            if (null == effectPrefab)
            {
                _log.Error("BattleLogic.addMobWave(): Can't get effect prefab name - '{0}'", "fx_new_wave");
            }
            else
            {
                Transform trans = us.cell.cellClient.transform;
                GameObject go = Instantiate(effectPrefab, trans.position, trans.rotation) as GameObject;
                // The unit appears after a third of the effect's timeLife, so a 1.5 second effect
                // shows it after 0.5 seconds.
                us.unitModel.player.setDelayBeforeVisible(go.GetComponent<EffectPlayOnce>().timeLife / 3.0f);
            }
        }
        return beenInited;
    }

    /// <summary>
    /// Builds the client model for a logical stack and links both directions (unitModel and
    /// unitStackBase), attaches its info bar to the model's root dummy, and registers it with
    /// units. Outline materials are set after registration because they are given the registry.
    /// Returns false only when the factory returns null.
    /// </summary>
    bool _createStack(Units.UnitStackBase us)
    {
        UnitStack us1 = _unitsFactory.create(us);
        if (us1 == null)
        {
            _log.ErrorA("Can't create unitId={0}.", us.id);
            return false;
        }

        us.unitModel = us1;
        us1.unitStackBase = us;

        us1.chainAbilityHelper.setArena(this);

        // Set unit to unit stack
        arenaForm.AttachUnitData(us1, us1.player.rootDummyTransform);

        // Set unit to arena
        units.addUnitStack(us1);
        us1.unitOutlineHelper.setOutlineMaterials(units, this);

        // The unit gets the same minimum render queue as obstacles, with outline materials left
        // unchanged.
        _postponeObjectRendering(us.unitModel.gameObj, 2011);

        return true;
    }

    void OnDestroy()
    {
        _selectedUnit = null;
    }

    /// <summary>
    /// Clears the tutorial flags in the battle logic, then refreshes the escape button and restarts
    /// the turn timer bar.
    /// </summary>
    public void resetTutorialMode()
    {
        bl.resetTutorialFlags();
        arenaForm.updateEscapeBtnState();
        arenaForm.setTimeBarFreeze(false);
    }
}
