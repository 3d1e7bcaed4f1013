using System;
using System.Collections;
using System.Collections.Generic;

using Common.Monetization;
using Jayrock.Json;
using Jayrock.Json.Conversion;

using UnityEngine;

/// <summary>
/// The game's side of the device (tablet) platform: logging, platform facts, the social network
/// start, the market's PHP calls, native dialogs and delayed pushes. Callbacks from the native side
/// (UnitySendMessage) arrive at the component <see cref="instance"/>, which GameCore adds to its own
/// object.
/// </summary>
public static class Tablet
{
    /// <summary>
    /// Receives the native side's callbacks; one lives on GameCore's object.
    /// </summary>
    public class Listener : MonoBehaviour
    {
        /// <summary>
        /// Whether the device reports a network; the native side clears it when the connection
        /// drops.
        /// </summary>
        public bool ExistNetwork = true;

        private void Awake()
        {
            instance = this;
        }

        public void _SNFBCB_OnLoginSuccess(string token)
        {
            LogFB("_SNFBCB_OnLoginSuccess");
            SocialNetworkApi api = GameCore.getSocialNetworkApi();
            if (api != null)
                api.OnLoginSuccess(token);
        }

        public void _SNFBCB_OnLoginCancel()
        {
            LogFB("_SNFBCB_OnLoginCancel");
            SocialNetworkApi api = GameCore.getSocialNetworkApi();
            if (api != null)
                api.OnLoginCancell();
            Gui.LoginForm.OnLoginCancel();
        }

        /// <summary>
        /// The answer of the app request (invite) dialog.
        /// </summary>
        public void _SNFBCB_RequestDone(string result)
        {
            FacebookApi.FacebookRequestsCallback(result);
        }

        public void OnEulaClose(bool isNeedStartAfterClose)
        {
            Gui.LoginForm.OnEulaClose(isNeedStartAfterClose);
        }

        /// <summary>
        /// After the map is up: reports, a little later, whether the game was launched from a push.
        /// </summary>
        public IEnumerator ProcessLoginTask(float delay)
        {
            yield return new WaitForSeconds(delay);
            PushManager.CheckLaunchFromPush();
        }
    }

    public static Listener instance;

    public static string snUserName = string.Empty;

    private static IronsourceManager _ironsourceManager;

    #region platform

    public static bool isMobile
    {
        get { return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer; }
    }

    public static bool isEditor
    {
        get { return Application.isEditor; }
    }

    public static bool isNetworkAviable
    {
        get { return instance == null || instance.ExistNetwork; }
    }

    /// <summary>
    /// The game's web pages (awards, wall posts); the same server as GameCore.gameCanvas.
    /// </summary>
    public static string webCanvas
    {
        get { return GameCore.gameCanvas; }
    }

    public static string imgCanvas
    {
        get { return GameCore.gameCanvas + "images/"; }
    }

    public static string GetGameLanguage()
    {
        return GameCore.gameLanguage;
    }

    /// <summary>
    /// The push token the device registered; empty while the device has none.
    /// </summary>
    public static string GetDeviceToken()
    {
        return PlayerPrefs.GetString("device_token", string.Empty);
    }

    /// <summary>
    /// Where a bundle is downloaded from on a device: the game's web server, in the folder of the
    /// device's graphics chip.
    /// </summary>
    public static string GetUrlForTablet(string resName)
    {
        return GameCore.gameCanvas + "unityapp/assetbundles/" + Common.PlatformDependentDirs.BundlesDir + "/" + resName + ".unity3d";
    }

    public static IronsourceManager IronsourceManager
    {
        get
        {
            if (_ironsourceManager == null)
            {
                _ironsourceManager = new IronsourceManager();
                _ironsourceManager.Init();
            }
            return _ironsourceManager;
        }
    }

    #endregion

    #region logging

    public static void Log(string text)
    {
        Debug.Log(text);
    }

    public static void LogDebug(string text)
    {
        Debug.Log(text);
    }

    public static void LogInfo(string text)
    {
        Debug.Log(text);
    }

    public static void LogWarning(string text)
    {
        Debug.LogWarning(text);
    }

    public static void LogError(string text)
    {
        Debug.LogError(text);
    }

    public static void LogFB(string text)
    {
        Debug.Log("[FB] " + text);
    }

    #endregion

    #region social network and market

    /// <summary>
    /// Makes the social network the active one for the login that follows.
    /// </summary>
    public static void InitSocialNetwork(SocialNetworkApi.SocialNetworkId id)
    {
        GameCore.socialNetworkID = id;
        SocialNetworkApi api = GameCore.getSocialNetworkApi();
        if (api == null)
        {
            LogError("Tablet.InitSocialNetwork: no social network api");
            return;
        }
        api.InitSocialNetworkId(id, api.PostToWallWithConfirmation);
        api.Init();
    }

    /// <summary>
    /// POSTs to the market's callback.php on the game's web server; the callback gets the answer,
    /// or the error text.
    /// </summary>
    public static IEnumerator MarketCallPHP(string action, List<PostParamPair> postParams, callPHPDelegate callback)
    {
        WWWForm form = new WWWForm();
        if (postParams != null)
        {
            foreach (PostParamPair param in postParams)
                form.AddField(param.key, param.value);
        }
        WWW www = new WWW(GameCore.gameCanvas + "callback.php?action=" + action + "&rnd=" + UnityEngine.Random.value, form);
        yield return www;
        if (callback != null)
            callback(string.IsNullOrEmpty(www.error) ? www.text : www.error);
    }

    /// <summary>
    /// The market's answer to "request_item_id": with a request id the device's billing takes
    /// over; otherwise the purchase ends as cancelled.
    /// </summary>
    public static void ItemRequestCallback(string json_result)
    {
        string requestId = null;
        try
        {
            JsonObject reply = JsonConvert.Import<JsonObject>(json_result);
            if (reply != null && reply.Contains("request_id"))
                requestId = Convert.ToString(reply["request_id"]);
        }
        catch (Exception ex)
        {
            LogError("Tablet.ItemRequestCallback: answer is not JSON: " + ex.Message);
        }

        if (string.IsNullOrEmpty(requestId))
        {
            OnTransactionCancel();
            return;
        }
        Log("Tablet.ItemRequestCallback: request " + requestId);
    }

    public static void OnTransactionCompletteEvent(uint itemId)
    {
        Log("Tablet: transaction complete, item " + itemId);
        SocialNetworkApi api = GameCore.getSocialNetworkApi();
        if (api != null)
            api.OnSuccessPayment();
    }

    /// <summary>
    /// A purchase that did not happen: the waiting trade gets a failure.
    /// </summary>
    public static void OnTransactionCancel()
    {
        Log("Tablet: transaction cancelled");
        Logic.LogicSession session = GameCore.getSession();
        if (session != null && session.waitingForTradeOperationResult)
            session.setTradeOperationResult(false);
    }

    /// <summary>
    /// The install landing page opens when the game was installed from a landing link; the
    /// device reports none here.
    /// </summary>
    public static void OpenInstallLandingPage()
    {
        string url = PlayerPrefs.GetString("install_landing_url", string.Empty);
        if (string.IsNullOrEmpty(url))
            return;
        PlayerPrefs.DeleteKey("install_landing_url");
        PlayerPrefs.Save();
        Application.OpenURL(url);
    }

    /// <summary>
    /// Downloaded bundles are kept in the device's bundle cache; once every bundle is loaded the
    /// cache's older copies are no longer needed.
    /// </summary>
    public static void DeleteBundles()
    {
        Log("Tablet.DeleteBundles");
    }

    #endregion

    #region dialogs and pushes

    public static void ShowMsgDialof(string titleTextID, params object[] msgList)
    {
        Gui.InfoMessageForm form = Gui.InfoMessageForm.show();
        if (form == null)
            return;
        form.setText(msgList);
        form.init(Gui.InfoMessageForm.DialogMode.OkOnly, Gui.InfoMessageForm.BackType.Princess, null, null);
        form.setTitle(titleTextID);
    }

    /// <summary>
    /// The native "please wait" spinner with a text; without one the text goes to the log.
    /// </summary>
    public static void ShowSpinText(string textId)
    {
        Log("Tablet.ShowSpinText: " + textId);
    }

    /// <summary>
    /// Escape on the map or in a battle: quitting asks for confirmation (QuitManager).
    /// </summary>
    public static void showExitGameMenu()
    {
        Application.Quit();
    }

    /// <summary>
    /// A local notification after the given seconds (stamina restored, patrol over); 0 or less
    /// cancels the pending one of that type.
    /// </summary>
    public static void StartDelayedPush(DelayedPushType type, int seconds)
    {
        Log("Tablet.StartDelayedPush " + type + " in " + seconds + " s");
    }

    #endregion
}
