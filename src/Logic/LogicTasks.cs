/*
 * Runs game logic as tasks that are checked with canHandle and started with handleTask. handleTask
 * returns true when the task finished in that call, and false while it keeps running (for example
 * in a coroutine) until it calls removeTask. Each class here backs isExecuting with its own static
 * flag, so one running instance holds back every other instance of that class. Scene changes use
 * two tasks in order. LoadSceneTask sets the session to Loading, waits for asset bundles, loads
 * the level and queues InitSceneTask. InitSceneTask runs only while the state is Loading, binds
 * the new scene's Arena or Location, then sets the final state.
 */
using System;
using System.Collections;

using Common.Logger;

using UnityEngine;

using Object = UnityEngine.Object;

namespace Logic
{
    public abstract class LogicTask
    {
        private static readonly Logger _log = Logger.@get(typeof(LogicTask));
        /// <summary>
        /// Set by the owner through setRemovingCallback; if it is missing, removeTask only logs and
        /// the task keeps its executing flag.
        /// </summary>
        private LogicTask.taskRemovingDelegate _removingCallback;
        /// <summary>
        /// Bit 0 flag; LoadSceneTask.canHandle refuses while the session reports an executing task
        /// that carries it.
        /// </summary>
        public static uint BLOCK_LOAD_SCENE = CFlags.sSetBit(0);

        protected CFlags _flags = new CFlags();

        protected LogicTask()
        {
        }

        /// <summary>
        /// Overrides point this at a static property, so the flag is shared by all instances of a
        /// class rather than kept per object.
        /// </summary>
        public abstract bool isExecuting { get; set; }
        public bool isRemoving { get; set; }

        public void setRemovingCallback(LogicTask.taskRemovingDelegate callback)
        {
            _removingCallback = callback;
        }

        public virtual bool canHandle()
        {
            return !isExecuting && !isRemoving;
        }

        /// <summary>
        /// Base step for overrides, which call it first and stop with true when it returns true. A
        /// task already being removed counts as done; otherwise the task is marked executing, and
        /// returning false lets the override go on with its work.
        /// </summary>
        public virtual bool handleTask()
        {
            if (isRemoving)
                return true;

            isExecuting = true;

            return false;
        }

        /// <summary>
        /// Repeat calls are ignored once isRemoving is set. The callback runs before the flags
        /// change; clearing isExecuting then frees the class-wide static flag for other instances.
        /// </summary>
        public virtual void removeTask()
        {
            if (isRemoving)
                return;

            if (_removingCallback != null)
            {
                _removingCallback(this);
                isExecuting = false;
                isRemoving = true;
            }
            else
                _log.Error("Removing callback is null");
        }

        internal bool hasFlags(uint flags)
        {
            return _flags.Is(flags);
        }

        #region Nested type: taskRemovingDelegate

        public delegate void taskRemovingDelegate(LogicTask task);

        #endregion
    }

    // Base class for UpdateCallback tasks
    public class UpdateCallbackTask : LogicTask
    {
        /// <summary>
        /// Optional extra predicate; when null, only the mode check decides.
        /// </summary>
        private readonly canHandleCallback _canHanleCallback;
        private readonly CheckState _checkState = CheckState.Common;
        private readonly updateCallback _updateCallback;

        private static Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(UpdateCallbackTask));

        #region static fields

        /// <summary>
        /// Shared by UpdateCallbackTask and any subclass that does not declare its own, so one such
        /// task running blocks the others.
        /// </summary>
        protected static bool _executing { get; set; }

        #endregion

        #region LogixTask members

        public UpdateCallbackTask(updateCallback updateFunc)
        {
            _updateCallback = updateFunc;
        }

        public UpdateCallbackTask(canHandleCallback canHandleFunc, updateCallback updateFunc)
        {
            _canHanleCallback = canHandleFunc;
            _updateCallback = updateFunc;
        }

        public UpdateCallbackTask(CheckState checkState, updateCallback updateFunc)
        {
            _checkState = checkState;
            _updateCallback = updateFunc;
        }

        public UpdateCallbackTask(CheckState checkState, canHandleCallback canHandleFunc,
                                  updateCallback updateFunc)
        {
            _checkState = checkState;
            _canHanleCallback = canHandleFunc;
            _updateCallback = updateFunc;
        }

        public override bool isExecuting { get { return _executing; } set { _executing = value; } }

        /// <summary>
        /// The mode check runs first, and the custom predicate only when it passed. For example,
        /// ArenaOnly while ArenaTask.canHandle_ArenaTask() is false returns false without calling
        /// the predicate. A CheckState value with no case leaves modeCheck false.
        /// </summary>
        public override bool canHandle()
        {
            if (!base.canHandle()) return false;

            bool modeCheck = false;
            switch (_checkState)
            {
                case CheckState.AdventureOnly:
                    modeCheck = AdventureTask.canHandle_AdventureTask();
                    break;
                case CheckState.ArenaOnly:
                    modeCheck = ArenaTask.canHandle_ArenaTask();
                    break;
                case CheckState.Common:
                    modeCheck = true;
                    break;
            }
            if (modeCheck && _canHanleCallback != null) modeCheck = _canHanleCallback();

            return modeCheck;
        }

        /// <summary>
        /// Runs the callback synchronously and always reports completion with true, even when the
        /// callback is null and only an error is logged.
        /// </summary>
        public override bool handleTask()
        {
            if (base.handleTask()) return true;
            if (_updateCallback != null)
                _updateCallback();
            else
                _log.ErrorA("Callback is null");
            return true;
        }

        #endregion

        #region Nested types

        public enum CheckState
        {
            AdventureOnly = 0,
            ArenaOnly = 1,
            Common = 2,
        }

        public delegate bool canHandleCallback();

        public delegate void updateCallback();

        #endregion
    }

    /// <summary>
    /// The delegate binds to the session returned by GameCore.getSession() when the task is
    /// constructed, not when it runs.
    /// </summary>
    internal class UpdateHeroDescriptionTask : UpdateCallbackTask
    {
        public UpdateHeroDescriptionTask()
            : base(GameCore.getSession().updateHeroDescription)
        {
        }

        #region static fields

        /// <summary>
        /// Hides the base flag so hero description updates have their own executing state, separate
        /// from other UpdateCallbackTask instances.
        /// </summary>
        protected static bool _executing { get; set; }

        #endregion

        #region LogicTask members

        public override bool isExecuting { get { return _executing; } set { _executing = value; } }

        /// <summary>
        /// Waits while the session has a ShowBoosterFormTask or a ShowLotteryBoxFormTask.
        /// </summary>
        public override bool canHandle()
        {
            if (!base.canHandle()) return false;
            if (GameCore.getSession().hasTaskOfType<ShowBoosterFormTask>(false)) return false;
            if (GameCore.getSession().hasTaskOfType<ShowLotteryBoxFormTask>(false)) return false;
            
            return true;
        }

        #endregion
    }

    internal class LoadSceneTask : LogicTask
    {
        #region static fields

        protected static bool _executing { get; set; }

        #endregion

        #region LogicTask members

        public override bool isExecuting { get { return _executing; } set { _executing = value; } }

        /// <summary>
        /// An empty level name logs an error, removes the task and returns false, so such a task
        /// never runs. Otherwise the task waits while a scene is Locked or Loading, or while any
        /// executing task has BLOCK_LOAD_SCENE.
        /// </summary>
        public override bool canHandle()
        {
            if (!base.canHandle()) return false;
            if (string.IsNullOrEmpty(_levelName))
            {
                _log.ErrorA("Empty scene name");
                removeTask();
                return false;
            }

            SceneState curState = GameCore.getSession().sceneState;
            if (curState == SceneState.Locked || curState == SceneState.Loading)
                return false;

            if (GameCore.getSession().hasExecutingTask(BLOCK_LOAD_SCENE)) return false;

            return true;
        }

        /// <summary>
        /// The empty-name guard is repeated so a direct call finishes at once. Setting the state to
        /// Loading stops another LoadSceneTask from starting and later lets InitSceneTask pass
        /// canHandle. Session data is cleared with a flag that is true only in battle mode.
        /// Returning false keeps the task executing until the coroutine calls removeTask.
        /// </summary>
        public override bool handleTask()
        {
            if (string.IsNullOrEmpty(_levelName)) return true;
            if (base.handleTask()) return true;

            LogicSession session = GameCore.getSession();
            session.setSceneMode(SceneMode.Undefined);
            session.setSceneState(SceneState.Loading);
            session.Clear(_mode == SceneMode.Battle);
            Gui.Manager.Singleton.DeactivateAllForms();
            _activateSystemCamera();

            // Show loading form
            GameCore.showLoadingForm(_levelName, _mode, _isFirstTutorial);
            // Load level
            GameCore.getInstance().StartCoroutine(_loadLevel());

            return false;
        }

        /// <summary>
        /// Enables GameCore._camera and disables the current main camera unless its GameObject has
        /// the same name. The match is by name, so a different object with an equal name stays
        /// active.
        /// </summary>
        protected GameObject _activateSystemCamera()
        {
            GameCore._camera.active = true;
            if (Camera.main != null && Camera.main.gameObject != null &&
                Camera.main.gameObject.name != GameCore._camera.gameObject.name)
                Camera.main.gameObject.active = false;

            return GameCore._camera;
        }

        /// <summary>
        /// Polls every 0.1 s until the bundles needed for the mode are loaded. Even when they are
        /// ready on the first pass, the loop still waits 0.1 s once before loading.
        /// </summary>
        protected IEnumerator _loadLevel()
        {
            LogicSession session = GameCore.getSession();
            bool assetsLoaded = false;
            while (!assetsLoaded)
            {
                switch (_mode)
                {
                    case SceneMode.Adventure:
                        if (GameCore.getBundleLoader()._assetsLoader.isLoaded(_levelName))
                            assetsLoaded = true;

                        break;
                    // Battle needs the level, "start_creatures" and "obstacles" bundles; it also
                    // needs "creatures" and "pawns" unless this is the first tutorial.
                    case SceneMode.Battle:
                        bool isReady = GameCore.getBundleLoader()._assetsLoader.isLoaded(_levelName) &&
                                       GameCore.getBundleLoader()._assetsLoader.isLoaded("start_creatures") &&
                                       GameCore.getBundleLoader()._assetsLoader.isLoaded("obstacles");

                        isReady &= _isFirstTutorial ||
                                   (GameCore.getBundleLoader()._assetsLoader.isLoaded("creatures") &&
                                    GameCore.getBundleLoader()._assetsLoader.isLoaded("pawns"));

                        if (isReady)
                        {
                            // Set only for battle, after the bundles are ready and before the
                            // level loads.
                            Arena.loadingArenaGrid = _arenaGridName;
                            assetsLoaded = true;
                        }
                        break;
                    // Modes other than Adventure and Battle don't wait for bundles.
                    default:
                        assetsLoaded = true;
                        break;
                }
                yield return new WaitForSeconds(0.1f);
            }

            _log.Debug("Loading scene {0}.", _levelName);
            // Each yield waits for its load to finish, so the target level starts loading only
            // after "void_scene" has loaded.
            yield return Application.LoadLevelAsync("void_scene");
            yield return Application.LoadLevelAsync(_levelName);
            Debug.Log(String.Format("scene {0} loaded, mode = {1}", _levelName, _mode.ToString()));

            // The flag is static, so these statistics events go out once per process, at the first
            // finished load. It is set before the API null check, so with no API the events are
            // skipped for good. The player level falls back to "0" when the session or player data
            // is missing.
            if (!_FirstLoadCompleted)
            {
                _FirstLoadCompleted = true;

                SocialNetworkApi sn_api = GameCore.getSocialNetworkApi();
                if (sn_api != null)
                {
                    sn_api.SendCustomEventStatisticsJS("b2.Downloaded2ndpack",
                                                       "TutorialNew",
                                                       "HaveUnity",
                                                       null,
                                                       null,
                                                       (session != null && session.playerData != null
                                                        ? session.playerData.description.level.ToString()
                                                        : "0"));

                    sn_api.SendCustomEventStatisticsJS("c1.Enteredthegame",
                                                       "TutorialNew",
                                                       "HaveUnity",
                                                       null,
                                                       null,
                                                       (session != null && session.playerData != null
                                                        ? session.playerData.description.level.ToString()
                                                        : "0"));
                    if (Tablet.isMobile)
                    {
                        if (Gui.TutorialManager.Singleton.Started)
                        {
                            Common.Statistics.Standalone.Kontagent.Singleton.CustomEvent("StartedTutorial", "TutorialNew", "Tablets", null, null);
                        }
                    }

                    // Sent only when that first load is the battle of the first tutorial.
                    if (_mode == SceneMode.Battle && _isFirstTutorial)
                    {
                        sn_api.SendCustomEventStatisticsJS("b3.Firstfightstarted",
                                                           "TutorialNew",
                                                           "HaveUnity",
                                                           null,
                                                           null,
                                                           null);
                    }
                }
            }

            // The task removes itself before queueing InitSceneTask. The scene state is still
            // Loading from handleTask, and that is what the new task waits for.
            yield return new WaitForSeconds(0.1f);
            removeTask();
            session.addTask(new InitSceneTask(_mode, _uid, _isFirstTutorial));
        }

        #endregion

        #region fields

        // mode
        protected SceneMode _mode;

        // Location constructor parameter
        protected uint _uid;
        protected bool _isFirstTutorial;
        protected string _arenaGridName;

        // name of new level
        protected string _levelName = string.Empty;

        // is first complete loading done
        internal static bool _FirstLoadCompleted = false;
        private static Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(LoadSceneTask));

        #endregion

        #region constructor

        /// <summary>
        /// uid and isFirstTutorial are passed on to InitSceneTask; arenaGridName is used only in
        /// battle mode.
        /// </summary>
        public LoadSceneTask(string levelName, SceneMode mode, uint uid, bool isFirstTutorial, string arenaGridName)
        {
            _levelName = levelName;
            _mode = mode;
            _uid = uid;
            _isFirstTutorial = isFirstTutorial;
            _arenaGridName = arenaGridName;
        }

        #endregion
    }

    internal class InitSceneTask : LogicTask
    {
        #region static fields

        protected static bool _executing { get; set; }

        #endregion

        #region LogicTask members

        public override bool isExecuting { get { return _executing; } set { _executing = value; } }

        /// <summary>
        /// Runs only while a load is in progress. Once it sets the new state, a second
        /// InitSceneTask can't pass until the next LoadSceneTask sets Loading again.
        /// </summary>
        public override bool canHandle()
        {
            if (!base.canHandle()) return false;

            SceneState state = GameCore.getSession().sceneState;

            return state == SceneState.Loading;
        }

        /// <summary>
        /// There are three outcomes. An init failure reports an error and returns true. Battle mode
        /// waits in a coroutine and returns false until that coroutine calls removeTask. Any other
        /// success sets the state at once and returns true.
        /// </summary>
        public override bool handleTask()
        {
            if (base.handleTask()) return true;

            LogicSession session = GameCore.getSession();
            SceneState newState = SceneState.Undefined;
            bool needWait = false;
            bool res = _initLevel(session, out newState, out needWait);

            if (!res)
                _errorInitScene(session);

            else if (needWait)
            {
                GameCore.getInstance().StartCoroutine(_waitForFinishInit(session, newState));
                return false;
            }

            else
                _finishInitScene(session, newState);
            
            return true;
        }

        private void _errorInitScene(LogicSession session)
        {
            _log.ErrorA("Scene initialisation error. Mode {0}", _mode);

            session.errorSceneLoading();
        }

        /// <summary>
        /// State is set before mode. If the client lost its connection during loading, a disconnect
        /// dialog is shown after the state change.
        /// </summary>
        private void _finishInitScene(LogicSession session, SceneState state)
        {
            session.setSceneState(state);
            session.setSceneMode(_mode);

            if (!Network.Client.ClientNetwork.the.connected)
            {
                Debug.Log("Disconnect while loading scene.");
                GameCore.ShowDisconnectDialog(false, "MT_DisconnectedFromServer_Tablet");
            }
        }

        /// <summary>
        /// Only Battle asks for a wait. A mode with no case leaves res false, which handleTask
        /// reports as an init error.
        /// </summary>
        protected bool _initLevel(LogicSession session, out SceneState state, out bool needWait)
        {
            needWait = false;
            bool res = false;
            state = SceneState.Undefined;

            switch (_mode)
            {
                case SceneMode.Lobby:
                    res = _initLobby(session, out state);
                    break;
                case SceneMode.Adventure:
                    res = _initAdventure(session, out state);
                    break;
                case SceneMode.Battle:
                    res = _initBattle(session, out state);
                    needWait = true;
                    break;
            }

            return res;
        }

        /// <summary>
        /// For battle with an uninitialised arena, checks every 0.1 s for up to 5 s, about 50
        /// checks. waitTime is compared with float.Epsilon because repeatedly subtracting 0.1 does
        /// not land exactly on zero. The task is removed whether init finished or timed out.
        /// </summary>
        private IEnumerator _waitForFinishInit(LogicSession session, SceneState state)
        {
            bool bRes = true;

            if (_mode == SceneMode.Battle && !session.arena.isInit)
            {
                float waitTime = 5.0f;
                float deltaTime = 0.1f;
                _log.Warn("Arena while not init, try waiting {0} second.", waitTime);

                while (true)
                {
                    yield return new WaitForSeconds(deltaTime);

                    if (session.arena.isInit)
                        break;
                    
                    waitTime -= deltaTime;

                    if (waitTime < float.Epsilon)
                    {
                        bRes = false;
                        _log.Fatal("Timeout waiting init arena.");

                        break;
                    }
                }
            }

            if (!bRes)
                _errorInitScene(session);

            else
                _finishInitScene(session, state);

            removeTask();
        }

        /// <summary>
        /// Finds the scene's Arena component and hands it to the session. The state becomes Locked,
        /// and the arena's own init is awaited afterwards in _waitForFinishInit.
        /// </summary>
        private bool _initBattle(LogicSession session, out SceneState state)
        {
            state = SceneState.Undefined;

            Arena arena = Object.FindObjectOfType(typeof(Arena)) as Arena;
            if (arena == null)
            {
                _log.Fatal("Can't find game object 'Arena'.");
                return false;
            }

            session.setArena(arena);
            state = SceneState.Locked;
            Debug.Log("Task - _initBattle complete.");

            return true;
        }

        private bool _initLobby(LogicSession session, out SceneState state)
        {
            state = SceneState.Undefined;
            return false;
        }

        /// <summary>
        /// Fails when Location.instance is null. Otherwise it registers the location with the
        /// session and initialises it with the uid given to LoadSceneTask, and the state becomes
        /// Normal.
        /// </summary>
        private bool _initAdventure(LogicSession session, out SceneState state)
        {
            state = SceneState.Undefined;

            if (Location.instance == null)
            {
                _log.Error("Location is null");
                return false;
            }

            session.setLocation(Location.instance);
            session.location.init(_uid);
            state = SceneState.Normal;

            return true;
        }

        #endregion

        #region fields

        // mode
        protected SceneMode _mode;

        // Location constructor parameter
        protected uint _uid;

        protected bool _isFirstTutorial;
        private static Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(InitSceneTask));

        // is first complete loading done
        internal static bool _FirstLoadCompleted = false;

        #endregion

        #region constructor

        public InitSceneTask(SceneMode mode, uint uid, bool isFirstTutorial)
        {
            _mode = mode;
            _uid = uid;
            _isFirstTutorial = isFirstTutorial;
        }

        #endregion
    }
}
