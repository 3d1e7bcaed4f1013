using System;
using System.Collections;

using Common.Logger;
using Gui;
using Jayrock.Json;
using Jayrock.Json.Conversion;
using Logic;
using ZalsaRio.UnityClient;

using UnityEngine;

/// <summary>
/// The program's start and its core loop. It lives on the startup scene's object beside
/// PermissionsChecker and GuiInit and stays alive across the scene loads that follow.
/// Start: permission check, then the bundles, the loading form and the login form. After login and
/// EULA the login form calls OnLoadStartupResources: social network auth, a new LogicSession and
/// the connection to the front server. Every frame: the network's service and the session's task
/// queue.
/// </summary>
public class GameCore : MonoBehaviour
{
    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(GameCore));

    #region static state

    public static GameCore instance;

    /// <summary>
    /// True once the game was started through GameCore; false while a scene runs alone.
    /// </summary>
    public static bool Init = false;

    /// <summary>
    /// Gameplay started: the player is signed in and a session exists.
    /// </summary>
    public static bool isGameStarted = false;

    public static LoadingForm loadingForm;

    /// <summary>
    /// The system camera, used while scenes load.
    /// </summary>
    public static GameObject _camera;

    public static SocialNetworkApi _sn_api;

    public static string gameCanvas = "http://127.0.0.1:8080/";
    public static string gameLanguage = "en";
    public static SocialNetworkApi.SocialNetworkId socialNetworkID = SocialNetworkApi.SocialNetworkId.SocialNetworkDefault;

    /// <summary>
    /// Hotkeys are not shown on tablets.
    /// </summary>
    public static bool isDontNeedShowHotkey
    {
        get { return Tablet.isMobile; }
    }

    private static LogicSession _session;
    private static NetworkClient _networkClient;
    private static BundleLoader _bundleLoader;
    private static FriendsBarCache _friendsBarCache;
    private static ResourcesEx _resourcesEx;
    private static WwwDownloader _wwwLoader;
    private static StatisticProviderAggregator _statisticProvider;

    #endregion

    public GameConfig GameConfig { get; private set; }

    #region accessors

    public static GameCore getInstance()
    {
        return instance;
    }

    public static LogicSession getSession()
    {
        return _session;
    }

    public static SocialNetworkApi getSocialNetworkApi()
    {
        return _sn_api;
    }

    public static NetworkClient getNetworkClient()
    {
        return _networkClient;
    }

    public static BundleLoader getBundleLoader()
    {
        return _bundleLoader;
    }

    public static FriendsBarCache getFriendsBarCache()
    {
        return _friendsBarCache;
    }

    public static ResourcesEx getResourcesEx()
    {
        return _resourcesEx;
    }

    public static WwwDownloader getWwwLoader()
    {
        return _wwwLoader;
    }

    public static StatisticProviderAggregator getStatisticProvider()
    {
        return _statisticProvider;
    }

    public static SharedTypes.SocialNetworkOrPlatformIDs getItemMallType()
    {
        if (_sn_api != null && _sn_api.Inited())
            return _sn_api.GetItemMallType();
        return SharedTypes.SocialNetworkOrPlatformIDs.facebook;
    }

    /// <summary>
    /// The web player's bundle cache; other platforms load bundles without it.
    /// </summary>
    public static bool isCachingEnabled()
    {
        return Application.isWebPlayer;
    }

    #endregion

    #region start

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            // A second startup scene (after RestartApplication) keeps the first core.
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);

        GameConfig = GameConfig.Load();
        gameCanvas = GameConfig.gameCanvas;
        gameLanguage = GameConfig.language;

        GameSettings.SetIntOption(GameSettings.Options.SESSIONS_COUNT, GameSettings.GetIntOption(GameSettings.Options.SESSIONS_COUNT) + 1);

        _resourcesEx = new ResourcesEx();
        _statisticProvider = new StatisticProviderAggregator();
        _statisticProvider.AddProvider<Common.Statistics.FacebookStatisticProvider>();
        _statisticProvider.AddProvider<Common.Statistics.FirebaseStatisticProvider>();

        _bundleLoader = _getOrAdd<BundleLoader>(gameObject);
        if (_bundleLoader._assetsLoader == null)
            _bundleLoader._assetsLoader = _getOrAdd<AssetsBundleLoader>(gameObject);
        _friendsBarCache = _getOrAdd<FriendsBarCache>(gameObject);
        _wwwLoader = _getOrAdd<WwwDownloader>(gameObject);
        _getOrAdd<Tablet.Listener>(gameObject);

        _sn_api = _getOrAdd<SocialNetworkApi>(gameObject);
        if (_sn_api.SocialNetworkAPI == null)
        {
            GameObject snObject = new GameObject("SocialNetworkAPI");
            snObject.transform.parent = transform;
            snObject.AddComponent<SocialNetworkDefaultApi>();
            snObject.AddComponent<SocialNetworkGuestApi>();
            snObject.AddComponent<FacebookApi>();
            _sn_api.SocialNetworkAPI = snObject;
        }

        // The startup object's own camera is the system camera that draws while scenes load.
        if (GetComponent<Camera>() == null)
            gameObject.AddComponent<Camera>();
        _camera = gameObject;
    }

    private static T _getOrAdd<T>(GameObject go) where T : Component
    {
        T component = go.GetComponent<T>();
        if (component == null)
            component = go.AddComponent<T>();
        return component;
    }

    private void Start()
    {
        if (instance != this)
            return;
        Init = true;

        PermissionsChecker checker = GetComponent<PermissionsChecker>();
        if (checker != null && !checker.CheckStoragePermission())
        {
            // PermissionsChecker calls ContinueStartWithPermission once the permission is granted.
            checker.AskForStoragePermission = true;
            return;
        }
        ContinueStartWithPermission();
    }

    /// <summary>
    /// Resumes the start once the storage permission is granted: the bundles, the loading form
    /// and the login form.
    /// </summary>
    public void ContinueStartWithPermission()
    {
        _log.Info("Start, version {0}", VersionNumber.getVersionString());

        _bundleLoader.ConfigQueue();
        _bundleLoader.LoadBundles();

        showLoadingForm("startup", SceneMode.Undefined, false);

        // The texts of the language: the localization bundle's, then the web server's l10n file.
        Common.TextManager.Singleton.ResourcePath = "localization/";
        Common.TextManager.Singleton.Load(gameLanguage);

        LoginForm.tryShow();
    }

    /// <summary>
    /// Called by the login form after login and EULA: signs in to the game's web server, creates
    /// the session and connects to the front server.
    /// </summary>
    public void OnLoadStartupResources()
    {
        if (_sn_api == null)
        {
            _log.Error("OnLoadStartupResources: no social network api");
            ShowDisconnectDialog(true, "MT_DisconnectedFromServer_Tablet");
            return;
        }
        _sn_api.Auth(VersionNumber.getVersionString(), SocialNetworkApi.GetPlatform(), _onAuth);
    }

    /// <summary>
    /// The auth reply is JSON; "client_id" is the player's client id. A reply without it (an
    /// "error", or text that is not JSON) leads to the disconnect dialog.
    /// </summary>
    private void _onAuth(string json_result)
    {
        int clientId = -1;
        try
        {
            JsonObject reply = JsonConvert.Import<JsonObject>(json_result);
            if (reply != null && reply.Contains("client_id"))
                clientId = ((JsonNumber)reply["client_id"]).ToInt32();
            else if (reply != null && reply.Contains("error"))
                _log.ErrorA("Auth error: {0}", reply["error"]);
        }
        catch (Exception ex)
        {
            _log.ErrorA("Auth reply is not JSON: {0} ({1})", json_result, ex.Message);
        }

        if (clientId < 0)
        {
            ShowDisconnectDialog(true, "MT_DisconnectedFromServer_Tablet");
            return;
        }

        _session = new LogicSession();
        isGameStarted = true;

        _networkClient = new NetworkClient(clientId);
        _networkClient.connectToFrontServer(GameConfig.relay, GameConfig.relayInt, GameConfig.httpRelay,
                                            GameConfig.appName, GameConfig.secretKey);
    }

    #endregion

    #region frame

    private void Update()
    {
        if (instance != this)
            return;

        float dt = Time.deltaTime;
        if (_networkClient != null)
            _networkClient.service(dt, Time.time);

        Common.CommandManager.Singleton.Update(dt);

        if (_session != null)
        {
            _session.processTasks();
            // The quest guide that runs (Goto scripts) counts its hint's time down.
            Goto.GotoManager.instance.logicFrame(dt);
        }

        // The friends cache sends the hero descriptions asked of it and drops stale ones (once a second).
        if (_friendsBarCache != null)
            _friendsBarCache.updateTimer();
    }

    private void OnApplicationQuit()
    {
        if (_networkClient != null)
            _networkClient.closeConnection();
    }

    #endregion

    #region loading form

    public static void showLoadingForm(string level, SceneMode mode, bool isFirstTutorial)
    {
        loadingForm = Manager.Singleton.ActivateForm(LoadingForm.TypeName, true) as LoadingForm;
        if (loadingForm == null)
        {
            _log.Error("Can't activate LoadingForm");
            return;
        }
        loadingForm.StartShow(level, isFirstTutorial);
        loadingForm.StartProgress(level, isFirstTutorial);
    }

    /// <summary>
    /// The first screen after a load is up: the loading form goes away.
    /// </summary>
    public static void SetDoneLoading()
    {
        if (loadingForm != null)
        {
            Manager.Singleton.DeactivateForm(LoadingForm.TypeName);
            loadingForm = null;
        }
    }

    #endregion

    #region dialogs

    public static void ShowDisconnectDialog(bool needAuth, params object[] text)
    {
        DisconnectDialogForm.Show(DisconnectDialogForm.DisconnectDialogType.DISCONNECT, needAuth, text);
    }

    public static void ShowWrongVersionDialog()
    {
        DisconnectDialogForm.Show(DisconnectDialogForm.DisconnectDialogType.WRONG_VERSION, false);
    }

    #endregion

    #region restart

    /// <summary>
    /// "YES" asks for a new sign-in, as RestartApplication(true) does.
    /// </summary>
    public void RestartApplication(string needAuth)
    {
        RestartApplication(needAuth == "YES");
    }

    /// <summary>
    /// Drops the session and the connection and starts again from the startup scene and the
    /// login form; with needAuth the saved sign-in is forgotten, so the login form asks again.
    /// </summary>
    public void RestartApplication(bool needAuth)
    {
        _log.Info("Restart application, needAuth = {0}", needAuth);
        if (needAuth)
        {
            PlayerPrefs.SetString("login_sn", "NONE");
            PlayerPrefs.Save();
        }

        // The tutorial's running part and its question belong to the session; its forms close first, so their
        // closing shows no next step. The forms go while the session is there: the widgets leave its events as they
        // close.
        TutorialManager.Singleton.Reset();
        Manager.Singleton.DeactivateAllForms();
        if (_friendsBarCache != null)
            _friendsBarCache.Reset();

        if (_networkClient != null)
            _networkClient.closeConnection();
        _networkClient = null;
        _session = null;
        isGameStarted = false;
        LoadSceneTask._FirstLoadCompleted = false;

        // The bundles stay loaded; the start goes on from the login form.
        Application.LoadLevel("startup");
        showLoadingForm("startup", SceneMode.Undefined, false);
        LoginForm.tryShow();
    }

    #endregion

    #region statistics

    /// <summary>
    /// Fire-and-forget GET; the answer is not read.
    /// </summary>
    public void sendTabletStatisticCoroutine(string url)
    {
        StartCoroutine(_sendTabletStatistic(url));
    }

    private IEnumerator _sendTabletStatistic(string url)
    {
        WWW www = new WWW(url);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
            _log.Warn("Statistics request failed: {0}", www.error);
    }

    #endregion
}
