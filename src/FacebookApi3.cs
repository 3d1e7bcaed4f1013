/*
 * Connects the game to Facebook through the Facebook Unity SDK and to the game's PHP backend,
 * serving as both the social-network API and the item-store API. Login, invites, feed posts,
 * achievement and score posts, and user and friend lookups all call FB methods that complete
 * asynchronously and report back through the delegate each caller passes in. Internal social ids
 * carry an "fb" prefix, which is stripped before ids go to Facebook and added back to ids read
 * from it. Most calls first check FB.IsInitialized and answer their callback with an empty or null
 * result when the SDK is not ready. Backend calls go through CallPHP, whose coroutine appends the
 * cached access token to the parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common.Statistics.Standalone;
using Facebook.Unity;
using Loot;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Common;
using Common.Statistics;
using Logger = Common.Logger.Logger;

public class FacebookApi3 : MonoBehaviour, ISocialNetworkApi, IItemsStoreApi
{
    /// <summary>
    /// Bridge used for SNCall messages (payment success, statistics) and passed to the shared PHP
    /// call helper; nothing in this class assigns it, so it must be set from outside before those
    /// calls.
    /// </summary>
    public SocialNetworkConnector connector;

    private static readonly Logger _log = Logger.get(typeof(FacebookApi3));

    /// <summary>
    /// Read permissions passed to FB.LogInWithReadPermissions on every Login; the field is static
    /// and public, so changing it affects every later login.
    /// </summary>
    public static string[] Permissions = {"public_profile", "user_friends"};
    
    /// <summary>
    /// Fallback message and title for AppRequestFriends, used when the caller passes a null or
    /// empty message or title.
    /// </summary>
    public const string FRIEND_SELECTOR_MSG = "Come and Play This Game!";
    public const string FRIEND_SELECTOR_TITLE = "My Game Invitation For Facebook Friend";

    /// <summary>
    /// One-shot login callbacks stored by Login. OnLoginSuccess invokes the success one and clears
    /// it; OnLoginCancel invokes and clears the cancel one only while the login form is active.
    /// </summary>
    private System.Action eventOnLoginSuccessOnce = null;
    private System.Action eventOnLoginCancelOnce = null;
    
    /// <summary>
    /// Token from the last successful login, static so every instance shares it. CallPHPEnumerator
    /// appends it as access_token to each backend call, and it stays empty until a login succeeds.
    /// </summary>
    private static string _token = string.Empty;
    /// <summary>
    /// Ids, with the "fb" prefix, of friends who use the app. Each GetUserFriendsData call rebuilds
    /// it, and GetUserAppFriendsId hands out this same list object, so it is empty until the first
    /// friends load has returned.
    /// </summary>
    private static List<string> userInAppListID = new List<string>(); 

    /// <summary>
    /// Actions queued to run once FB.Init reports back. OnInitComplete runs them in order, skipping
    /// nulls, and then empties the list. They run even when initialization failed, so any action
    /// that needs the SDK must check FB.IsInitialized itself.
    /// </summary>
    public List<System.Action> PostInitActions = new List<System.Action>();

    #region Меняем права обработчиков
    
    public bool Inited
    {
        get
        {
            return FB.IsInitialized;
        }
    }
        
    /// <summary>
    /// Starts SDK initialization with the app id from the game config and the en_US locale; the
    /// outcome arrives later in OnInitComplete. Returns true in every case, even before
    /// initialization has finished. When the SDK is already initialized it does nothing, so actions
    /// queued in PostInitActions after that point are not run by this call.
    /// </summary>
    public bool Init()
    {
        if (!FB.IsInitialized)
        {
            FB.Init(GameCore.getInstance().GameConfig.fbAppID, null, true, true, true, false, true, null, "en_US", null, () =>
            {
                OnInitComplete();
            });
        }

        return true;
    }

    private void OnInitComplete()
    {
        _log.Info($"[FacebookApi3] FB.Init resolved. FB.IsInitialized is {FB.IsInitialized}. PostInitActions.Count is {PostInitActions.Count}");
        // ActivateApp is called only after a successful init, while the queued actions below run
        // either way.
        if (FB.IsInitialized)
        {
            FB.ActivateApp();
        }

        foreach (var postInitAction in PostInitActions)
        {
            if (postInitAction != null)
            {
                postInitAction();
            }
        }
        // Clearing after the loop makes each queued action run once per init callback.
        PostInitActions.Clear();
    }

    private SocialNetworkConnection fb_OnSuccessPayment()
    {
        return connector.SNCall("OnSuccessPayment", null);
    }

    public SharedTypes.MoneyType GetCurrency()
    {
        return SharedTypes.MoneyType.Crystal;
    }

    public SharedTypes.SocialNetworkOrPlatformIDs GetItemMallName()
    {
        return SharedTypes.SocialNetworkOrPlatformIDs.android;
    }

    public string GetIcon()
    {
        return "facebook";
    }

    /// <summary>
    /// Backend script name that CallPHPEnumerator passes to the shared PHP helper.
    /// </summary>
    public string PHPCallbackScript { get { return "callback.php"; } }

    /// <summary>
    /// Every feature query in this block answers true; only the client Kontagent query below
    /// answers false.
    /// </summary>
    public bool IsSupportedExpX2() { return true; }
    public bool IsSupportedInvite() { return true; }
    public bool IsSupportedUserDefinedInvite() { return true; }
    public bool IsSupportedShare() { return true; }
    public bool IsSupportedRequest() { return true; }
    public bool IsSupportedDungeonInvite() { return true; }

    public bool IsSupportedClientKontagentAPI()
    {
        return false;
    }
    #endregion

    #region Методы обработчика

    /// <summary>
    /// Stores both callbacks first, so even the not-initialized path leaves them in place for the
    /// cancel handling. The stored callbacks are only invoked from OnLoginSuccess and
    /// OnLoginCancel, never directly in this method.
    /// </summary>
    public void Login(bool needRequestToken, System.Action onLoginSuccessCallback, System.Action onLoginFailedCallback)
    {
        eventOnLoginCancelOnce = onLoginFailedCallback;
        eventOnLoginSuccessOnce = onLoginSuccessCallback;

        if (!FB.IsInitialized)
        {
            _log.Warn("[FACEBOOK] Facebook is not initialized.");
            // Without an initialized SDK the login is treated as cancelled at once and no dialog
            // is shown.
            Tablet.instance._SNFBCB_OnLoginCancel();
            return;
        }

        FB.LogInWithReadPermissions(Permissions, (result) =>
        {
            // A result counts as success only when it carries a non-empty token string; anything
            // else, including a closed dialog, logs the error and goes to Tablet's cancel handler.
            if (result.AccessToken != null && !string.IsNullOrEmpty(result.AccessToken.TokenString))
            {
                // Caching the token here is what lets later CallPHP requests carry access_token.
                _token = result.AccessToken.TokenString;

                Tablet.instance._SNFBCB_OnLoginSuccess(result.AccessToken.TokenString);
            }
            else
            {
                Debug.LogError("FB ERROR: " + result.Error);
                Tablet.instance._SNFBCB_OnLoginCancel();
            }
        });
    }

    /// <summary>
    /// Logs out of the SDK, then runs the same cleanup as a cancelled login: the saved token is
    /// cleared, and either the cancel callback fires or the application restarts.
    /// </summary>
    public void Logout()
    {
        FB.LogOut();
        OnLoginCancel();
    }


    /// <summary>
    /// Stores the new token under "fb_token" in PlayerPrefs and saves right away so it is written
    /// out at once, then fires the success callback once. The static _token is not changed here.
    /// </summary>
    public void OnLoginSuccess(string newToken)
    {
        Debug.Log("\n[FACEBOOK]:  -> FacebookAPI.OnLoginSuccess");

        PlayerPrefs.SetString("fb_token", newToken);
        PlayerPrefs.Save();

        if (eventOnLoginSuccessOnce != null)
        {
            eventOnLoginSuccessOnce();
            eventOnLoginSuccessOnce = null;
        }
    }

    /// <summary>
    /// Clears the saved token and the social user name. While the login form is showing, the
    /// one-shot cancel callback runs so the form can react; from anywhere else the application is
    /// restarted instead.
    /// </summary>
    public void OnLoginCancel()
    {
        Debug.Log("[FACEBOOK] OnLoginCancel");

        PlayerPrefs.SetString("fb_token", string.Empty);
        PlayerPrefs.Save();
       

        Tablet.snUserName = string.Empty;

        if (Gui.LoginForm.isActiveForm)
        {
            if (eventOnLoginCancelOnce != null)
            {
                eventOnLoginCancelOnce();
                eventOnLoginCancelOnce = null;
            }
        }
        else
        {
            GameCore.instance.RestartApplication("YES");
        }

    }

    /// <summary>
    /// Version and platform are not sent. The "auth" request goes with no parameters through the
    /// API object GameCore returns rather than through this instance directly, and its JSON reply
    /// is forwarded to the callback.
    /// </summary>
    public void Auth(string version, string platform, authDelegate callback)
    {
        var api = GameCore.getSocialNetworkApi();
        api.CallPHP("auth", null, (jsonResult) =>
        {
            if (callback != null)
            {
                callback(jsonResult);
            }
        });
    }
    #endregion

    #region Методы работы с проиграбельными авиз

    /// <summary>
    /// Opens the Facebook request dialog with a localized message and title and turns off
    /// full-screen mode. Only excludes carrying the "fb" prefix are kept, with the prefix removed,
    /// so ["fb123", "456"] becomes ["123"]. The callback receives a list in every case: empty when
    /// FB is not initialized, on error, or with no recipients, and otherwise the chosen ids exactly
    /// as Facebook returns them, without the "fb" prefix that AppRequestFriends adds.
    /// </summary>
    public void InviteFriends(string eventKey, List<string> snIdExcludes, inviteFriendsDelegate callback)
    {
        if (!FB.IsInitialized)
        {
            if (callback != null)
            {
                callback(new List<string>());
            }
            return;
        }

        Screen.fullScreen = false;

        List<string> snIdExcludesWithoutPrefix = new List<string>();
        if (snIdExcludes != null)
        {
            foreach (var snId in snIdExcludes)
            {
                if (snId.StartsWith("fb"))
                {
                    snIdExcludesWithoutPrefix.Add(snId.Substring(2));
                }
            }
        }

        List<string> invitedIds = new List<string>();
        var text = Common.TextManager.Singleton.GetText("FB_InviteFriendMessage");
        var exclude_ids = snIdExcludesWithoutPrefix.ToArray();
        var title = Common.TextManager.Singleton.GetText("FB_InviteFriendTitle");
        FB.AppRequest
        (
            text,                                                       // message
            null,                                                       // to - Optional list of user ids or usernames.
            null,                                                       // filters - Optional set of pre-canned filters like recently used or app non-users.
            exclude_ids,                                                // exclude_ids - Optional list of user-IDs or usernames to exclude from the request recipient dialog.
            null,                                                       // max_recipients - Optional max number of user-IDs or usernames to send requests to.
            string.Empty,                                               // data - Optional arbitrary data to pass along with the request.
            title,                                                     // title - Optional title for the dialog, defaults to canvas name.
            delegate (IAppRequestResult result)
            {
                if (result.Error != null)
                {
                    Debug.LogWarningFormat("[FACEBOOK] InviteFriends Error: {0}", result.Error);
                }
                else
                {
                    Debug.LogWarningFormat("[FACEBOOK] InviteFriends Text: {0}", result.RawResult);

                    // With no To list, the empty list created above is what gets reported.
                    if (result.To != null)
                    {
                        invitedIds = result.To.ToList();
                    }
                }

                Debug.LogWarningFormat("[FACEBOOK] InviteFriends  Invited count: {0}", invitedIds.Count);
                if (callback != null)
                {
                    callback(invitedIds);
                }
            }
        );
    }

    /// <summary>
    /// Проверка отправленных инвайтов
    /// </summary>
    public void CheckInvites(List<string> snIds, checkInvitesDelegate callback)
    {
        // Fetches the player's friend ids and keeps those that also appear in snIds after "fb" is
        // stripped; unprefixed entries are ignored. The survivors are posted to the backend
        // "checkinvite" method as a comma-joined uids value, together with the client id. Example:
        // snIds ["fb1", "fb2", "3"] with friends 1 and 5 sends uids "1". A graph error, or an SDK
        // that is not initialized when the response arrives, gives the callback null; otherwise
        // the callback gets the backend's JSON.
        FB.API("me/friends?fields=id", HttpMethod.GET, delegate (IGraphResult result)
        {
            if (result.Error == null && FB.IsInitialized)
            {
                List<string> invitesWithoutPrefixList = new List<string>();
                if (snIds != null)
                {
                    foreach (var snId in snIds)
                    {
                        if (snId.StartsWith("fb"))
                        {
                            invitesWithoutPrefixList.Add(snId.Substring(2));
                        }
                    }
                }
                var resultDictionary = result.ResultDictionary;
                IList data = resultDictionary["data"] as IList;

                List<string> userInvitedIDList = new List<string>();

                // Each entry in data is a dictionary holding the requested id field, and ids are
                // compared as strings.
                for (int i = 0; i < data.Count; i++)
                {
                    IDictionary dict = data[i] as IDictionary;

                    if (invitesWithoutPrefixList.Contains(dict["id"].ToString()))
                    {
                        userInvitedIDList.Add(dict["id"].ToString());
                    }
                }

                List<PostParamPair> param = new List<PostParamPair>
                {
                    new PostParamPair("client_id", GameCore.getSession().playerData.description.clientId.ToString()),
                    new PostParamPair("uids", string.Join(",", userInvitedIDList.ToArray()))
                };

                SocialNetworkApi api = GameCore.getSocialNetworkApi();
                api.CallPHP("checkinvite", param, (jsonResult) =>
                {
                    if (callback != null)
                    {
                        callback(jsonResult);
                    }
                });
            }
            else
            {
                if (callback != null)
                {
                    callback(null);
                }
            }
        });
    }

    /// <summary>
    /// Размещение публикации на стене пользователя к социальной сети
    /// </summary>
    public void Publish(string eventKey, string snId, string title, string text, string description, string image, List<PublishProperty> properties, List<PublishAction> actions, List<PublishProperty> stat_properties, publishDelegate callback, bool wallpostConfirmation = false)
    {
        // Builds the share link from the web canvas, with the image name as award and an optional
        // eventkey. For example, image "a.png" and key "k" give webCanvas +
        // "?award=a.png&eventkey=k", and a null or empty key adds nothing.
        Screen.fullScreen = false;

        string link = Tablet.webCanvas + "?award=" + image;
        link += !string.IsNullOrEmpty(eventKey) ? "&eventkey=" + eventKey : string.Empty;

        string pictureLink;
        pictureLink = Tablet.imgCanvas + image;
        // The device suffix goes before the last ".png", so image must contain it. "a.png" becomes
        // imgCanvas + "a_kindle.png" when lastDeviceSubType is 1 and "a_android.png" otherwise.
        pictureLink = pictureLink.Insert(pictureLink.LastIndexOf(".png"), GameCore.getSession().playerData.description.lastDeviceSubType == 1 ? "_kindle" : "_android");


        Uri u_link = new Uri(link);
        FB.FeedShare
        (
            string.Empty,
            u_link,
            title,
            text,
            description,
            new Uri(pictureLink),
            string.Empty,
            delegate (IShareResult result)
            {
                // All three outcomes (error, cancel and success) hand the raw result string to the
                // callback, so the caller has to inspect that string to tell them apart.
                if (!string.IsNullOrEmpty(result.Error))
                {
                    Debug.LogWarning("Post feed Error: " + result.Error);
                    if (callback != null)
                    {
                        callback(result.RawResult);
                    }
                }
                else if (result.Cancelled)
                {
                    Debug.Log("Post feed Cancelled");
                    if (callback != null)
                    {
                        callback(result.RawResult);
                    }
                }
                else
                {
                    // The post id comes from PostId, falling back to "postId" and then "id" in the
                    // result dictionary; it is only logged.
                    var post_id = result.PostId;
                    if (string.IsNullOrEmpty(post_id))
                    {
                        if (result.ResultDictionary.TryGetValue("postId", out object value) || result.ResultDictionary.TryGetValue("id", out value))
                            post_id = value as string;
                    }
                    Debug.Log("Post feed id: " + post_id);


                    if (callback != null)
                    {
                        callback(result.RawResult);
                    }
                }
            }
        );
    }

    public void Publish(SharingInfo info)
    {

        // The flags are checked independently, so one SharingInfo can trigger a feed post and both
        // open graph calls. The open graph calls only answer their callback with null.
        if (info.isSharing || info.isAchievement)
        {
            Publish(info.EventKey, info.SocialNetworkID, info.Title, info.Text, info.Description, info.Image, info.Properties, info.Actions, info.StatProperties, info.SharingCallback, info.WallpostConfirmation);
        }

        if (info.isExplicit)
        {
            PublishOpenGraphActivity(info.OpenGraphType, info.OpenGraphEventUID, info.OpenGraphCallback, true);
        }

        if (info.isImplicit)
        {
            PublishOpenGraphActivity(info.OpenGraphType, info.OpenGraphEventUID, info.OpenGraphCallback, false);
        }
    }
    
    /// <summary>
    /// Posts the achievement to me/achievements. The callback gets an empty string when FB is not
    /// initialized, and otherwise the raw response, also on error, which is only logged.
    /// </summary>
    public void PublishAchievement(string achievement, publishAchievementDelegate callback)
    {
        if (!FB.IsInitialized)
        {
            if (callback != null)
            {
                callback(string.Empty);
            }
            return;
        }

        FB.API
        (
            "me/achievements", 
            HttpMethod.POST,
            delegate (IGraphResult result)
            {
                if (result.Error != null)
                {
                    Debug.LogError("[FACEBOOK] " + result.Error);
                }
                if (callback != null)
                {
                    callback(result.RawResult);
                }
            },
            new Dictionary<string, string>
            {
                { "achievement", achievement }
            }
        );
    }

    /// <summary>
    /// No request is made; the callback is answered at once with null.
    /// </summary>
    public void PublishLevel(int level, publishLevelDelegate callback)
    {
        if (callback != null)
        {
            callback(null);
        }
    }

    /// <summary>
    /// Neither the type, the event uid nor the explicit flag leads to a request; the callback is
    /// answered at once with null.
    /// </summary>
    public void PublishOpenGraphActivity(string type, string euid, publishOpenGraphActivityDelegate callback, bool expl = false)
    {
        if (callback != null)
        {
            callback(null);
        }
    }
    
    /// <summary>
    /// Same pattern as PublishAchievement, sent to me/scores, with the score as its decimal string.
    /// </summary>
    public void PublishScore(int score, publishScoreDelegate callback)
    {
        if (!FB.IsInitialized)
        {
            if (callback != null)
            {
                callback(string.Empty);
            }
            return;
        }

        FB.API
        (
            "me/scores", 
            HttpMethod.POST,
            delegate (IGraphResult result)
            {
                if (result.Error != null)
                {
                    Debug.LogError("[FACEBOOK] " + result.Error);
                }
                if (callback != null)
                {
                    callback(result.RawResult);
                }
            },
            new Dictionary<string, string>
            {
                { "score", score.ToString() }
            }
        );
    }

    /// <summary>
    /// Request-dialog variant whose message and title come from the caller, with the class
    /// constants as fallbacks, and with "{}" as the request data. Excludes are filtered and
    /// stripped of "fb" as in InviteFriends. Selected ids come back with "fb" prepended, for
    /// example "789" becomes "fb789", which matches the internal id form. Errors and an SDK that is
    /// not initialized give an empty list.
    /// </summary>
    public void AppRequestFriends(string eventKey, List<string> snIdExcludes, string title, string message, appRequestFriendsDelegate callback)
    {
        if (!FB.IsInitialized)
        {
            if (callback != null)
            {
                callback(new List<string>());
            }
            return;
        }

        Screen.fullScreen = false;

        List<string> snIdExcludesWithoutPrefix = new List<string>();
        if (snIdExcludes != null)
        {
            foreach (var snId in snIdExcludes)
            {
                if (snId.StartsWith("fb"))
                {
                    snIdExcludesWithoutPrefix.Add(snId.Substring(2));
                }
            }
        }
        // The unprefixed exclude list goes in the exclude_ids position, and the message and title
        // come from the parameters, with the fixed constants used when they are empty.
        FB.AppRequest
        (
            string.IsNullOrEmpty(message) ? FRIEND_SELECTOR_MSG : message,              // message
            null,       // to - Optional list of user ids or usernames.
            null,              // filters - Optional set of pre-canned filters like recently used or app non-users.
            snIdExcludesWithoutPrefix.ToArray(),              // exclude_ids - Optional list of user-IDs or usernames to exclude from the request recipient dialog.
            null,              // max_recipients - Optional max number of user-IDs or usernames to send requests to.
            "{}",                                       // data - Optional arbitrary data to pass along with the request.
            string.IsNullOrEmpty(title) ? FRIEND_SELECTOR_TITLE : title,                                     // title - Optional title for the dialog, defaults to canvas name.
            delegate (IAppRequestResult result)
            {
                List<string> selectedIds = new List<string>();

                if (result.Error != null)
                {
                    Debug.LogWarningFormat("[FACEBOOK] SelectFriends Error: {0}", result.Error);
                }
                else
                {
                    Debug.LogWarningFormat("[FACEBOOK] SelectFriends Text: {0}", result.RawResult);

                    if (result.To != null)
                    {
                        foreach (string userId in result.To)
                        {
                            selectedIds.Add("fb" + userId);
                        }
                    }
                }

                Debug.LogWarningFormat("[FACEBOOK] SelectFriends Count: {0}", selectedIds.Count);
                if (callback != null)
                {
                    callback(selectedIds);
                }
            }
        );
    }

    /// <summary>
    /// Callback that FacebookRequestsCallback reports to; that method does nothing while this field
    /// is null.
    /// </summary>
    private static openAppRequestsPromptDelegate openAppRequestsPromptEnumeratorCallback = null;

    public delegate void TrackUserInfoCallback(List<PostParamPair> data);

    /// <summary>
    /// The coroutine opens no dialog. After a 0.1 s wait it reports success with an empty id list.
    /// </summary>
    public void OpenAppRequestsPrompt(string messageType, string eventKey, List<string> snIds, string title, string message, string eventData, string uniqueTrackingTag, openAppRequestsPromptDelegate callback)
    {
        StartCoroutine(OpenAppRequestsPromptEnumerator(messageType, eventKey, snIds, title, message, eventData, callback));
    }
    
    IEnumerator OpenAppRequestsPromptEnumerator(string messageType, string eventkey, List<string> snIds, string title, string message, string eventData, openAppRequestsPromptDelegate callback)
    {
        yield return new WaitForSeconds(0.1f);

        if (callback != null)
        {
            callback(true, new List<string>());
        }
    }

    /// <summary>
    /// Parses a JSON reply such as {"success":1,"fbUIDs":"1,2"} into (true, ["1", "2"]). A success
    /// value other than 1, a missing success field, or a malformed reply reports false with a null
    /// list. Success 1 with an empty fbUIDs also reports false and takes error_code, which defaults
    /// to "-1". An empty result reports (false, null) directly. After the callback, code "110"
    /// shows the missing-cookie dialog, any other code shows the generic request error, and no
    /// dialog appears without a code.
    /// </summary>
    public static void FacebookRequestsCallback(string result)
    {
        _log.Info("\n[FACEBOOK]:  <<< REQUEST_RESPONSE = {0}", result);

        if (openAppRequestsPromptEnumeratorCallback != null)
        {
            string errorCode = null;

            if (!string.IsNullOrEmpty(result))
            {
                {
                    bool requestSuccessed = false;
                    List<string> userInvitedIDList = null;
                    try
                    {
                        JObject data = JObject.Parse(result);
                        if (data.Property("success") != null)
                        {
                            requestSuccessed = data.Value<int>("success") == 1;

                            if (requestSuccessed)
                            {
                                string strUnique = data.Value<string>("fbUIDs");

                                if (!string.IsNullOrEmpty(strUnique))
                                {
                                    userInvitedIDList = new List<string>(strUnique.Split(','));
                                }
                                else
                                {
                                    requestSuccessed = false;
                                    errorCode = data.Value<string>("error_code") ?? "-1";
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Parse errors are logged, and the callback below still runs with whatever
                        // values were set before the exception.
                        _log.Error(ex.Message);
                        _log.Error(ex.StackTrace);
                    }

                    openAppRequestsPromptEnumeratorCallback(requestSuccessed, userInvitedIDList);
                }
            }
            else
            {
                // если что-то пошло не так с FB то ничего не делаем
                openAppRequestsPromptEnumeratorCallback(false, null);
            }
            if (!string.IsNullOrEmpty(errorCode))
            {
                switch (errorCode)
                {
                    case "110":
                        DataTools.ShowErrorMessageDialog(StatusCodeDef.FBREQ_MISSING_COOKIE);
                        break;

                    default:
                        DataTools.ShowErrorMessageDialog(StatusCodeDef.FBREQ_ERROR);
                        break;
                }
            }
        }
    }

    public void DeleteAppRequest(string eventKey)
    {
    }

    #endregion

    #region Работа с пользовательскими данными социальной сети

    /// <summary>
    /// Получение данных о текущем пользователе
    /// </summary>
    public void GetUserData(getUserDataDelegate callback)
    {
        // Loads the current user's id, names, gender and picture. The id becomes the sn_uid with
        // "fb" prepended. If the id is missing, the object cannot be built and the callback
        // receives null. A gender of "female" maps to sex 1 and any other value maps to 2, while
        // sex is left unset when gender is absent. A failure while reading the names or the
        // picture is logged, but the partly filled user is still returned, marked online and as an
        // app user.
        if (!FB.IsInitialized)
        {
            _log.Warn("[FACEBOOK] GetUserData : failed to get data. Fb was not initialized.");
            if (callback != null)
            {
                callback(null);
            }
            return;
        }

        FB.API("me?fields=id,first_name,last_name,gender,picture", HttpMethod.GET,
            delegate (IGraphResult result)
            {
                if (result.Error != null)
                {
                    _log.Error("[FACEBOOK] GetUserData  (fields request) Error: " + result.Error);

                    if (callback != null)
                    {
                        callback(null);
                    }
                    return;
                }

                SocialNetworkUserData user_data = null;
                var resultDict = result.ResultDictionary;

                try
                {
                    user_data = new SocialNetworkUserData("fb" + resultDict["id"]);
                }
                catch (Exception ex)
                {
                    _log.Error("[FACEBOOK] GetUserData (new SocialNetworkUserData) Exception: " + ex);
                }

                if (user_data != null)
                {
                    user_data.online = true;
                    user_data.inBattle = false;
                    user_data.inPatrolMode = false;
                    user_data.app_user = true;
                    user_data.client_id = 0;        // чтобы не было лишних данных в строке статистики
                    user_data.level = 0;            // чтобы не было лишних данных в строке статистики

                    try
                    {
                        user_data.first_name = (string)resultDict["first_name"];
                        user_data.last_name = (string)resultDict["last_name"];
                        if (resultDict.ContainsKey("gender"))
                        {
                            string gender = (string)resultDict["gender"];
                            user_data.sex = gender.Equals("female") ? 1 : 2;
                        }

                        // The picture URL sits at picture.data.url in the Graph response, so both
                        // nested dictionaries must be present or the catch below takes over.
                        IDictionary picture_dict = resultDict["picture"] as IDictionary;
                        IDictionary picture_data_dict = picture_dict["data"] as IDictionary;
                        user_data.photo = (string)picture_data_dict["url"];
                    }
                    catch (Exception ex)
                    {
                        _log.Error("\n[IKBL_ERROR]: Invalid data my_uid, ex={0}", ex.Message);
                    }
                }

                if (callback != null)
                {
                    callback(user_data);
                }
            }
        );
    }
    
    /// <summary>
    /// Получение данных о друзьях из социальной сети
    /// </summary>
    public void GetUserFriendsData(getUserFriendsDataDelegate callback)
    {
        // Builds the friend list with two chained requests: first me/friends, whose entries are
        // marked as app users, then me/invitable_friends, whose entries are not. userInAppListID
        // is cleared before the init check, so a call made before init leaves it empty. If the
        // first request fails the callback gets null; if the second fails it gets only the
        // me/friends entries. Every friend's photo is set to an empty string.
        List<string> userListID = new List<string>();
        userInAppListID.Clear();


        if (!FB.IsInitialized)
        {
            _log.Warn("[FACEBOOK] GetUserFriendsData : Failed. FB was not inited.");
            if (callback != null)
            {
                callback(null);
            }
            return;
        }

        FB.API
        (
            "me/friends?fields=id,first_name,last_name,gender,picture", HttpMethod.GET, 
            delegate (IGraphResult result)
            {                
                if (result.Error != null)
                {
                    _log.Error("[FACEBOOK] GetUserFriendsData (friends request) Error: " + result.Error);

                    if (callback != null)
                    {
                        callback(null);
                    }

                    return;
                }

                List<SocialNetworkUserData> users = new List<SocialNetworkUserData>();
                var resultDict = result.ResultDictionary;
                IList data = resultDict["data"] as IList;

                for (int i = 0; i < data.Count; i++)
                {
                    IDictionary dict = data[i] as IDictionary;
                    string uid = dict["id"].ToString();

                    SocialNetworkUserData user_data = new SocialNetworkUserData("fb" + uid);

                    user_data.first_name = (string) dict["first_name"];
                    user_data.last_name = (string) dict["last_name"];

                    user_data.online = false;
                    user_data.inBattle = false;
                    user_data.inPatrolMode = false;
                    user_data.photo = string.Empty;
                    user_data.app_user = true;
                    user_data.client_id = 0;        // чтобы не было лишних данных в строке статистики
                    user_data.level = 0;            // чтобы не было лишних данных в строке статистики

                    if (dict.Contains("gender"))
                    {
                        string gender = (string)dict["gender"];
                        user_data.sex = gender.Equals("female") ? 1 : 2;
                    }

                    // Entries from me/friends are marked app users just above, so each of them
                    // lands in userInAppListID.
                    if (user_data.app_user)
                    {
                        userInAppListID.Add(user_data.sn_uid);
                    }
                    userListID.Add(user_data.sn_uid);

                    users.Add(user_data);
                }

                FB.API
                (
                    "me/invitable_friends?fields=id,first_name,last_name,gender,picture", HttpMethod.GET,
                    delegate (IGraphResult invitableResult)
                    {
                        if (invitableResult.Error != null)
                        {
                            _log.Error("[FACEBOOK] GetUserFriendsData (invitable_friends request) Error: " + invitableResult.Error);

                            if (callback != null)
                            {
                                callback(users);
                            }

                            return;
                        }
                        try
                        {
                            // The locals from the first response are reused for the invitable
                            // list, and new entries are appended to the same users list.
                            resultDict = invitableResult.ResultDictionary;
                            data = resultDict["data"] as IList;

                            for (int i = 0; i < data.Count; i++)
                            {
                                IDictionary dict = data[i] as IDictionary;

                                string uid = dict["id"].ToString();
                                SocialNetworkUserData user_data = new SocialNetworkUserData("fb" + uid);

                                user_data.first_name = (string) dict["first_name"];
                                user_data.last_name = (string) dict["last_name"];

                                user_data.online = false;
                                user_data.inBattle = false;
                                user_data.inPatrolMode = false;
                                user_data.photo = string.Empty;
                                user_data.app_user = false;
                                user_data.client_id = 0;        // чтобы не было лишних данных в строке статистики
                                user_data.level = 0;            // чтобы не было лишних данных в строке статистики

                                if (dict.Contains("gender"))
                                {
                                    string gender = (string)dict["gender"];
                                    user_data.sex = gender.Equals("female") ? 1 : 2;
                                }

                                if (user_data.app_user)
                                {
                                    userInAppListID.Add(user_data.sn_uid);
                                }
                                userListID.Add(user_data.sn_uid);

                                users.Add(user_data);
                            }
                        }
                        catch (Exception ex)
                        {
                            Debug.LogException(ex);                            
							throw;
                        }
                        finally
                        {
                            // The finally block runs before a rethrown exception leaves the
                            // delegate, so the callback gets every user gathered up to the failing
                            // entry, and the exception then propagates.
                            if (callback != null)
                            {
                                callback(users);
                            }
                        }
                    }
                );
            }
        );
    }
    
    /// <summary>
    /// Returns the static list by reference, so the receiver sees any later rebuild done by the
    /// next GetUserFriendsData call.
    /// </summary>
    public void GetUserAppFriendsId(getUserAppFriendsIdDelegate callback)
    {
        if (callback != null)
        {
            callback(userInAppListID);
        }
    }
    #endregion

    #region PHP запросы
    
    /// <summary>
    /// When a Tablet instance exists and reports no network, a disconnect dialog is shown and the
    /// callback is never called; without a Tablet instance the check is skipped. Otherwise the
    /// request runs as a coroutine on this MonoBehaviour, so it stops if the GameObject is
    /// deactivated or destroyed.
    /// </summary>
    public void CallPHP(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
    {
        if (Tablet.instance != null && !Tablet.instance.ExistNetwork)
        {
            GameCore.ShowDisconnectDialog(false, new object[] { "MT_Template", TextManager.Singleton.ParseAndFormat("MT_ConnectionAuthNoInternet") });
            return;
        }
        StartCoroutine(CallPHPEnumerator(methodName, postParams, callback));
    }

    /// <summary>
    /// Coroutine that waits one frame, then asks the Graph API for gender, birthday and friends and
    /// builds compact statistics parameters: b for birth year, g for gender and f for friend count.
    /// The coroutine ends right after starting the request, and the result arrives later through
    /// the callback, which gets null on a Graph error. Nothing is reported when FB is not
    /// initialized.
    /// </summary>
    public static IEnumerator TrackUserInfo(TrackUserInfoCallback callback)
    {
        yield return null;

        if (!FB.IsInitialized)
        {
            Debug.LogError("[FACEBOOK] FB is not initalizad");
            yield break;
        }

        string birthyear = null;
        string gender = null;
        int friends_count = 0;

        FB.API("me?fields=gender,birthday,friends", HttpMethod.GET, delegate (IGraphResult result)
        {
            if (result.Error != null)
            {
                Debug.LogError("[FACEBOOK] GetUserData Error: " + result.Error);

                if (callback != null)
                {
                    callback(null);
                }
                return;
            }

            var resultDict = result.ResultDictionary;

            try
            {
                if (resultDict.ContainsKey("gender"))
                {
                    string fb_gender = (string)resultDict["gender"];
                    // Gender becomes "m" or "f", or "u" for any other value.
                    gender = fb_gender.Equals("male") ? "m" : (fb_gender.Equals("female") ? "f" : "u");
                }

                if (resultDict.ContainsKey("birthday"))
                {
                    string birthday = (string)resultDict["birthday"];
                    // The year is the text after the last slash, so "05/17/1990" gives "1990". A
                    // bare "1990" also gives "1990", because LastIndexOf returns -1 and the
                    // substring starts at 0.
                    birthyear = birthday.Substring(birthday.LastIndexOf('/') + 1);
                }

                if (resultDict.ContainsKey("friends"))
                {
                    IDictionary<string, object> friendsDict = resultDict["friends"] as IDictionary<string, object>;
                    if (friendsDict != null && friendsDict.ContainsKey("total_count"))
                    {
                        // The count is parsed only when total_count arrives as a string; otherwise
                        // friends_count stays 0, and that 0 is still sent as f.
                        int.TryParse(friendsDict["total_count"] as string, out friends_count);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("[FACEBOOK] GetUserData Exception: " + ex);
            }

            List<PostParamPair> param = new List<PostParamPair>();

            if (!string.IsNullOrEmpty(birthyear))
            {
                param.Add(new PostParamPair("b", birthyear));
            }
            if (!string.IsNullOrEmpty(gender))
            {
                param.Add(new PostParamPair("g", gender));
            }
            // f is always sent, while b and g are added only when they were found.
            param.Add(new PostParamPair("f", friends_count.ToString()));            

            if (callback != null)
            {
                callback(param);
            }
        });
    }
    
    /// <summary>
    /// Appends the cached token directly to the caller's list, so the list passed in gains an
    /// access_token entry, and reusing one list across calls adds another entry each time. It then
    /// forwards each step of the shared helper's enumerable, so this coroutine waits exactly as
    /// that helper does.
    /// </summary>
    private IEnumerator CallPHPEnumerator(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
    {
        _log.Info("CallPHPEnumerator started {0}", methodName);

        postParams.Add(new PostParamPair("access_token", _token));

        var enumerable = SocialNetworkDefaultApi.CallPHPCommonEnumerable(connector, PHPCallbackScript, methodName, postParams, callback);
        foreach (var item in enumerable)
        {
            yield return item;
        }
    }
    
    /// <summary>
    /// Only events of type "goal", in any letter case, are sent; anything else, including null,
    /// returns without calling the callback. The caller's data is copied first, then eventType and
    /// messageType are appended, and the list is posted to the backend "statistics" method.
    /// </summary>
    public void SendStatisticsInfo(string eventType, string messageType, List<PostParamPair> data, callPHPDelegate callback)
    {
        if (string.IsNullOrEmpty(eventType) || !eventType.Equals("goal", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        _log.Info("SendStatisticsInfo with {0} {1}", eventType, messageType);

        List<PostParamPair> param = new List<PostParamPair>();
        if (data != null)
        {
            param.AddRange(data);
        }

        param.Add(new PostParamPair("eventType", eventType));
        param.Add(new PostParamPair("messageType", messageType));

        var api = GameCore.getSocialNetworkApi();
        api.CallPHP("statistics", param, (jsonResult) =>
        {
            if (callback != null)
            {
                callback(jsonResult);
            }
        });
    }

    public void SendPaymentStatistics(uint itemId, ulong price, int count, string eventSuffix)
    {
        
    }

    /// <summary>
    /// Сообщения Javascript-кода в проекте о том что покупка успешно завершена
    /// и можно продолжить обрабатывать ответ от PHP-кода
    /// </summary>
    public IEnumerator OnSuccessPaymentEnumerator()
    {
        // Sends OnSuccessPayment over the connector and checks the returned connection every half
        // second. The coroutine finishes only once the connection is complete, with no timeout.
        SocialNetworkConnection session = this.fb_OnSuccessPayment();
        while (!session.complete)
        {
            yield return new WaitForSeconds(0.5f);
        }
    }
    
    #endregion
    
    #region Запросы в JavaScript
    
    /// <summary>
    /// Отправляет Javascript коду статистику
    /// </summary>
    public void SendCustomEventStatisticsJS(string data)
    {
        // Passes the string unchanged to the connector's SendStatistics call.
        connector.SNCall("SendStatistics", data);
    }

    public void OnSubscriptionCompleted()
    {
    }

    /// <summary>
    /// Отправляет в JavaScript сообщение об удачном окончании покупки для внесения 
    /// изменений в игровой аккаунт пользователя через Javascript-методы доступа
    /// до API социальной сети.
    /// </summary>
    public void OnSuccessPayment()
    {
        // Starts the polling coroutine on this object and returns before the payment message has
        // completed.
        StartCoroutine(this.OnSuccessPaymentEnumerator());
    }

    public void OnTutorialEnd()
    {
    }
    #endregion



    public void InitSocialNetwork(Delegate callback)
    {
        // Both initialization hooks delegate to the shared default implementation.
        SocialNetworkDefaultApi.InitSocialNetworkCommon(callback);
    }

    public void SendApplicationAdded(Dictionary<string, string> data)
    {
        SocialNetworkDefaultApi.SendApplicationAddedCommon(data);
    }

    

    /// <summary>
    /// One-shot publish callback and pending statistics data, both consumed by OnReceivePostResult.
    /// </summary>
    private publishDelegate _onPublishCallback;
    private List<PostParamPair> statisticsPostData;

    /// <summary>
    /// Sends the pending post statistics to Kontagent and swallows any exception so the publish
    /// callback still runs; statisticsPostData is cleared only when that call succeeds. The
    /// callback then fires once and is cleared, so a second result finds no callback.
    /// </summary>
    public void OnReceivePostResult(string result)
    {
        try
        {
            Kontagent.Singleton.StreamPost(string.Empty, statisticsPostData);
            statisticsPostData = null;
        }
        catch
        {
        }

        if (_onPublishCallback != null)
            _onPublishCallback(result);
        _onPublishCallback = null;
    }

    public void OnLoginChange(string newToken)
    {
    }

    /// <summary>
    /// price is in cents. On mobile it becomes dollars with two-digit cents, so 1234 gives "$12.34"
    /// and 5 gives "$0.05". Elsewhere the raw number is followed by a currency icon tag, for
    /// example "1234 &lt;image=...&gt;".
    /// </summary>
    public string FormatPrice(int price)
    {
        if (Tablet.isMobile)
        {
            return "$" + (price / 100).ToString() + "." + (price % 100).ToString("00");
        }

        return price.ToString() + " <image=textures/interface/common/icons/real_30x30>";
    }

    public string FormatLocalPrice(int centPrice, uint itemId)
    {
        return ItemsStoreDefault.FormatLocalPriceCommon(centPrice, itemId, false);
    }

    /// <summary>
    /// Copies the caller's parameters and appends item_id from the base item id, the player's
    /// client id, and the social user id from Statistics. It then requests "request_item_id"
    /// through Tablet's market coroutine, whose reply goes to Tablet.ItemRequestCallback. Returns
    /// true as soon as the request has been started, before any reply.
    /// </summary>
    public bool OpenPaymentPrompt(ItemDesc itemDesc, ulong price, int count, List<PostParamPair> postParams, bool isMobile, openPaymentPromptDelegate callback)
    {
        int clientId = GameCore.getSession().playerData.description.clientId;

        //получаем индефиктор 
        List<PostParamPair> param = new List<PostParamPair>(postParams) {   new PostParamPair("item_id", itemDesc.baseItemId.ToString()),
                                                                            new PostParamPair("client_id", clientId.ToString()),
                                                                            new PostParamPair("soc_network_id", Statistics.SocialNetworkUserId) };
        StartCoroutine(Tablet.MarketCallPHP("request_item_id", param, Tablet.ItemRequestCallback));

        return true;
    }

    /// <summary>
    /// Mobile payments are reported as unsupported for this API.
    /// </summary>
    public bool IsSupportedMobilePayments()
    {
        return false;
    }

    /// <summary>
    /// Mobile price text comes from the shared store helper, keyed only by item id.
    /// </summary>
    public string FormatMobilePrice(uint itemId)
    {
        return ItemsStoreDefault.FormatMobilePriceCommon(itemId);
    }
}
