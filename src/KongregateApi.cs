using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Common;
using RPG;
using Runes;

using LitJson;

/// <summary>
/// Implements ISocialNetworkApi as a MonoBehaviour so its request methods can run as coroutines;
/// results reach callers through the delegates passed in, invoked from those coroutines, not
/// through return values.
/// </summary>
public class KongregateApi : MonoBehaviour, ISocialNetworkApi
{
    //-----------------------Input data--------------------------

    public SocialNetworkConnector connector;
    
    /// <summary>
    /// Prepended to every platform user id handed out by GetUserData, GetUserFriendsData and
    /// GetUserAppFriendsId, e.g. "12345" becomes "kg12345".
    /// </summary>
    private string _prefix = "kg";

    //-----------------------Implementing ISocialNetworkApi-------------------------------

    #region ISocialNetworkApi

    #region Variables

    #endregion

    #region Initialization
    public bool Init()
    {
        // No setup is needed here; initialisation always reports success.
        return true;
    }

    #endregion
    #region Simple Getters
    /// <summary>
    /// Fixed capabilities of this network: prices use the Crystal money type, invites, shares,
    /// requests and dungeon invites are reported as supported, doubled experience and user-defined
    /// invites are not.
    /// </summary>
    public SharedTypes.MoneyType GetCurrency()
    {
        return SharedTypes.MoneyType.Crystal;
    }
    public SharedTypes.SocialNetworkOrPlatformIDs GetItemMallName()
    {
        return SharedTypes.SocialNetworkOrPlatformIDs.kongregate;
    }
    public string GetIcon()
    {
        return "kongregate";
    }
    public bool IsSupportedExpX2()
    {
        return false;
    }
    public bool IsSupportedInvite()
    {
        return true;
    }
    public bool IsSupportedUserDefinedInvite()
    {
        return false;
    }
    public bool IsSupportedShare()
    {
        return true;
    }

    public bool IsSupportedRequest()
    {
        return true;
    }

    public bool IsSupportedDungeonInvite()
    {
        return true;
    }

    /// <summary>
    /// Appends the currency label to the plain integer, e.g. 150 gives "150 Kreds"; no grouping
    /// separators or localisation are applied.
    /// </summary>
    public string FormatPrice(int price)
    {
        return string.Format("{0}", price.ToString() + " Kreds");
    }

    #endregion

    #region Own Login and Logout
    /// <summary>
    /// None of the four own-login members works on this network: each only logs an error, and Login
    /// invokes neither of its callbacks, so callers must not wait on them.
    /// </summary>
    public void Login(bool needRequestToken, Action onLoginSuccessCallback, Action onLoginFailedCallback)
    {
        Debug.LogError("Ошибака! В данной соц.сети этот функционал не доступен: " + "KongregateApi.Login\n");
    }
    public void Logout()
    {
        Debug.LogError("Ошибака! В данной соц.сети этот функционал не доступен: " + "KongregateApi.Logout\n");
    }
    public void OnLoginSuccess(string newToken)
    {
        Debug.LogError("Ошибака! В данной соц.сети этот функционал не доступен: " + "KongregateApi.OnLoginSuccess\n");
    }
    public void OnLoginCancell()
    {
        Debug.LogError("Ошибака! В данной соц.сети этот функционал не доступен: " + "KongregateApi.OnLoginCancell\n");
    }
    #endregion

    #region Auth

    /// <summary>
    /// platform is not used; the server reply or the transport error text is later passed to
    /// callback as a plain string.
    /// </summary>
    public void Auth(string version, string platform, authDelegate callback)
    {
        StartCoroutine(AuthEnumerator(version, callback));
    }

    IEnumerator AuthEnumerator(string version, authDelegate callback)
    {
        Debug.LogWarning("SNCall:GetSessionDescription");
        SocialNetworkConnection connection = connector.SNCall("GetSessionDescription");
        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }

        // The session description from the page is pasted directly after the script name, so it
        // has to begin the query string itself; rnd gets a fresh random value so each request URL
        // differs.
        WWW auth = new WWW(GameCore.gameCanvas + "callback.kg.php" + connection.response + "&action=auth&rnd=" + UnityEngine.Random.value);
        Debug.Log("Send Auth");
        yield return auth;

        Debug.Log("Error Auth: " + auth.error);
        Debug.Log("Receive Auth: " + auth.text);
        // Success and failure reach the callback the same way, as one string, so the caller must
        // tell an error message from a server reply by its content.
        if (callback != null) {
            if (string.IsNullOrEmpty(auth.error)) {
                callback(auth.text);
            }
            else {
                callback(auth.error);
            }
        }
    }
    #endregion

    #region Check Invites
    public void CheckInvites (List<string> snIds, checkInvitesDelegate callback){
        StartCoroutine(CheckInvitesEnumerator(snIds, callback));
    }
    IEnumerator CheckInvitesEnumerator(List<string> snIdExcludes, checkInvitesDelegate callback)
    {
        yield return null;
    }
    #endregion

    #region CallPHP

    /// <summary>
    /// Sends methodName as the action of the server callback script; the reply text or the error
    /// text goes to callback.
    /// </summary>
    public void CallPHP(string methodName, List<PostParamPair> postParams, callPHPDelegate callback){
        StartCoroutine(CallPHPEnumerator(methodName, postParams, callback));
    }

    /// <summary>
    /// The session description is requested anew on every call rather than kept, so each request
    /// first waits for one page round trip. postParams must not be null, since it is enumerated
    /// directly; every pair becomes a form field, which makes WWW send a POST.
    /// </summary>
    IEnumerator CallPHPEnumerator(string methodName, List<PostParamPair> postParams, callPHPDelegate callback){
        // The statistics action is spelled out here; any other method name takes the else branch,
        // which builds the same URL with methodName as the action.
        if (methodName == "statistics"){
            SocialNetworkConnection connection = connector.SNCall("GetSessionDescription");
            while (!connection.complete)
            {
                yield return new WaitForSeconds(0.1f);
            }
            WWWForm form = new WWWForm();
            foreach (PostParamPair param in postParams)
                form.AddField(param.key, param.value);
            WWW stat = new WWW(GameCore.gameCanvas + "callback.kg.php" + connection.response + "&action=statistics&rnd=" + UnityEngine.Random.value, form);
            Debug.Log("Send statistics.");
            yield return stat;

            Debug.Log("Error statistics: " + stat.error);
            Debug.Log("Receive statistics: " + stat.text);
            // Same convention as Auth: reply text on success, otherwise the error text.
            if (callback != null)
                if (String.IsNullOrEmpty(stat.error))
                    callback(stat.text);
                else
                    callback(stat.error);
        }

        else{
            SocialNetworkConnection connection = connector.SNCall("GetSessionDescription");
            while (!connection.complete)
            {
                yield return new WaitForSeconds(0.1f);
            }
            WWWForm form = new WWWForm();
            foreach (PostParamPair param in postParams)
                form.AddField(param.key, param.value);
            // methodName goes into the query exactly as given, so it has to be URL-safe already;
            // "score", for instance, yields "&action=score".
            WWW wwwCallback = new WWW(GameCore.gameCanvas + "callback.kg.php" + connection.response + "&action=" + methodName + "&rnd=" + UnityEngine.Random.value, form);
            Debug.Log("Send " + methodName + ".");
            yield return wwwCallback;

            Debug.Log("Error " + methodName + ": " + wwwCallback.error);
            Debug.Log("Receive " + methodName + ": " + wwwCallback.text);
            if (callback != null)
                if (String.IsNullOrEmpty(wwwCallback.error))
                    callback(wwwCallback.text);
                else
                    callback(wwwCallback.error);
        }
    }
    #endregion

    #region OpenInvitePrompt

    /// <summary>
    /// eventKey and excludeIds are not passed on; the page's invite prompt is opened with no
    /// arguments.
    /// </summary>
    public void InviteFriends(string eventKey, List<string> excludeIds, inviteFriendsDelegate callback)
    {
        StartCoroutine(InviteFriendsEnumerator(callback));
    }

    public IEnumerator InviteFriendsEnumerator(inviteFriendsDelegate callback)
    {
        SocialNetworkConnection connection = connector.SNCall("InvitePrompt");
        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }

        // Nothing from the page call is used: once it completes the callback receives null.
        if (callback != null)
            callback(null);
    }
    #endregion

    #region OpenAppRequestsPrompt
    public void AppRequestFriends(string eventKey, List<string> excludeIds, string title, string message, appRequestFriendsDelegate callback)
    {
    }

    public void OpenAppRequestsPrompt(string messageType, string eventkey, List<string> snIds, string title, string message, string eventData, openAppRequestsPromptDelegate callback)
    {
        StartCoroutine(OpenAppRequestsPromptEnumerator(messageType, eventkey, snIds, title, message, eventData, callback));
    }

    IEnumerator OpenAppRequestsPromptEnumerator(string messageType, string eventkey, List<string> snIds, string title, string message, string eventData, openAppRequestsPromptDelegate callback)
    {
        // No prompt is opened here: after a 0.1 second wait the callback reports success with an
        // empty recipient list, whatever arguments were given.
        yield return new WaitForSeconds(0.1f);

        if (callback != null)
            callback(true, new List<string>());
    }
    #endregion

    #region DeleteAppRequest
    public void DeleteAppRequest(string eventKey)
    {
    }
    #endregion

    #region PostOnFriendsWall
    public void PostToWall()
    {
    }
    #endregion

    #region PublishAchievement

    public void PublishAchievement(string achievement, publishAchievementDelegate callback)
    {
    }

    #endregion

    #region PublishLevel
    public void PublishLevel(int level, publishLevelDelegate callback)
    {
        StartCoroutine(PublishLevelEnumerator(level, callback));
    }
    /// <summary>
    /// Not an iterator itself: it builds the single "level" field at once and returns
    /// CallPHPEnumerator's enumerator, which StartCoroutine then drives; the reply is handed to
    /// callback unchanged.
    /// </summary>
    IEnumerator PublishLevelEnumerator(int level, publishLevelDelegate callback)
    {
        List<PostParamPair> pairs = new List<PostParamPair>();
        pairs.Add(new PostParamPair("level", level.ToString()));

        return CallPHPEnumerator("level", pairs, delegate(string json_result)
        {
            if (callback != null)
                callback(json_result);
        });
    }
    #endregion

    #region PublishScore
    public void PublishScore(int score, publishScoreDelegate callback)
    {
        StartCoroutine(PublishScoreEnumerator(score, callback));
    }
    /// <summary>
    /// Same pattern as PublishLevelEnumerator, with "score" as both the field name and the action.
    /// </summary>
    IEnumerator PublishScoreEnumerator(int score, publishScoreDelegate callback)
    {
        List<PostParamPair> pairs = new List<PostParamPair>();
        pairs.Add(new PostParamPair("score", score.ToString()));

        return CallPHPEnumerator("score", pairs, delegate(string json_result)
        {
            if (callback != null)
                callback(json_result);
        });
    }
    #endregion

    #region PublishResumerateScore
    public void PublishWins(int winsCount, publishWinsDelegate callback)
    {
        StartCoroutine(PublishWinsEnumerator(winsCount, callback));
    }
    /// <summary>
    /// The parameter named score carries the wins count; it is sent as the "wins" field and action.
    /// </summary>
    IEnumerator PublishWinsEnumerator(int score, publishWinsDelegate callback)
    {
        List<PostParamPair> pairs = new List<PostParamPair>();
        pairs.Add(new PostParamPair("wins", score.ToString()));

        return CallPHPEnumerator("wins", pairs, delegate(string json_result)
        {
            if (callback != null)
                callback(json_result);
        });
    }
    #endregion

    #region OpenCreditsPrompt
    /// <summary>
    /// Only logs the call; callback is never invoked.
    /// </summary>
    public void OpenCreditsPrompt(openCreditsPromptDelegate callback)
    {
        Debug.Log("OpenCreditsPrompt");
    }
    #endregion

    #region GetUserData
    public void GetUserData(getUserDataDelegate callback){
        StartCoroutine(GetUserDataEnumerator(callback));
    }

    /// <summary>
    /// The page supplies the user id, the public user-info endpoint is queried with it, and the
    /// JSON reply is mapped into a SocialNetworkUserData.
    /// </summary>
    IEnumerator GetUserDataEnumerator(getUserDataDelegate callback){
        SocialNetworkConnection connection = connector.SNCall("GetUserId");
        while (!connection.complete){
            yield return new WaitForSeconds(0.1f);
        }
        string userId = connection.response;

        WWW wwwUser = new WWW("http://api.kongregate.com/api/user_info.json?user_id=" + userId);
        yield return wwwUser;

        // Created before parsing so the callback always receives an object with the prefixed id,
        // even when the request fails, success is false or parsing throws; the other fields then
        // keep their defaults.
        SocialNetworkUserData userData = new SocialNetworkUserData(_prefix + userId);

        try {
            JsonData data = JsonMapper.ToObject(wwwUser.text);
            if ((bool)data["success"])
            {
                userData.first_name = data["username"].ToString();
                userData.last_name = string.Empty;
                userData.nickname = data["username"].ToString();
                // Sex is 1 only for a gender of exactly "Female" and 2 otherwise, e.g. a null
                // gender and "female" in lower case both give 2.
                userData.sex = (data["user_vars"]["gender"] != null
                    && data["user_vars"]["gender"].ToString().Equals("Female"))
                    ? 1 : 2;
                // The current player is marked online and an app user with level and client id
                // zero; friend entries built elsewhere are marked offline and not app users.
                userData.online = true;
                userData.inBattle = false;
                userData.inPatrolMode = false;
                userData.photo = data["user_vars"]["avatar_url"].ToString();
                userData.app_user = true;
                userData.client_id = 0;
                userData.level = 0;
            }
        } catch {
            // Any exception from a missing key or malformed JSON is swallowed here, and the partly
            // filled userData is still delivered below.
            Debug.LogWarning("Error parsing User Data: " + wwwUser.text);
        }
        
        if (callback != null)
            callback(userData);
    }

    #endregion
    #region GetUserFriendsData

    public void GetUserFriendsData(getUserFriendsDataDelegate callback){
        StartCoroutine(GetUserFriendsEnumerator(callback));
    }

    /// <summary>
    /// Works in two phases: first every page of friend ids is collected, then the ids are resolved
    /// into user records in batches of at most 50.
    /// </summary>
    IEnumerator GetUserFriendsEnumerator(getUserFriendsDataDelegate callback){
        SocialNetworkConnection connection = connector.SNCall("GetUserId");
        while (!connection.complete){
            yield return new WaitForSeconds(0.1f);
        }
        string userId = connection.response;

        List<string> userFriendIds = new List<string>();
        int page_num = 0;
        // page_num counts pages already read and num_pages starts at 1 so the loop runs at least
        // once; after each reply both come from the server, e.g. a reply with page_num 1 and
        // num_pages 3 leads to requests for pages 2 and 3.
        int num_pages = 1; // default neq 0
        while (page_num < num_pages){
            // The requested page number is page_num + 1, so the first request asks for page 1.
            WWW wwwUser = new WWW("http://api.kongregate.com/api/user_info.json?user_id=" + userId + "&friends=true&page_num=" + (page_num + 1));
            yield return wwwUser;
            try {
                JsonData data = JsonMapper.ToObject(wwwUser.text);
                // A reply without success ends paging, keeping the ids gathered so far.
                if ((bool)data["success"])
                {
                    if (data["friend_ids"].Count > 0)
                    {
                        for (int i = 0; i < data["friend_ids"].Count; ++i)
                        {
                            userFriendIds.Add(data["friend_ids"][i].ToString());
                        }
                    }
                    page_num = (int)data["page_num"];
                    num_pages = (int)data["num_pages"];
                }
                else break;
            }catch{
                // A parse error also ends paging; ids from earlier pages are still resolved below.
                Debug.LogError("Error parsing User Friends: " + wwwUser.text + "\nLast success page: " + page_num + "/" + num_pages);
                break;
            }
        }

        List<SocialNetworkUserData> userFriendsData = new List<SocialNetworkUserData>();
        while (userFriendIds.Count > 0){
            // Ids are consumed from the front in chunks, e.g. 120 ids become requests of 50, 50
            // and 20; they are sent unprefixed, and the prefix is added only to each returned
            // user_id.
            int count = userFriendIds.Count < 50 ? userFriendIds.Count : 50;
            string friend_ids = string.Join(",", userFriendIds.GetRange(0,count).ToArray());
            Debug.Log(friend_ids);
            userFriendIds.RemoveRange(0, count);

            WWW wwwFriends = new WWW("http://api.kongregate.com/api/user_info.json?user_ids=" + friend_ids);
            yield return wwwFriends;

            try {
                JsonData data = JsonMapper.ToObject(wwwFriends.text);
                // A batch that fails or returns no users adds nothing, and the loop moves on to
                // the next chunk.
                if ((bool)data["success"] && data["users"].Count > 0)
                {
                    for (int i = 0; i < data["users"].Count; ++i)
                    {
                        SocialNetworkUserData userData = new SocialNetworkUserData(_prefix + data["users"][i]["user_id"].ToString());
                        userData.first_name = data["users"][i]["username"].ToString();
                        userData.last_name = string.Empty;
                        userData.nickname = data["users"][i]["username"].ToString();
                        // A missing gender throws here and falls back to 2; this comparison
                        // ignores case, unlike the one in GetUserData.
                        try {
                            userData.sex = (data["users"][i]["user_vars"]["gender"].ToString().ToLower().Equals("female")) ? 1 : 2;
                        }catch {
                            userData.sex = 2;
                        }
                        userData.online = false;
                        userData.inBattle = false;
                        userData.inPatrolMode = false;
                        // An exception from any other field, such as a missing avatar_url, reaches
                        // the outer handler, which drops the rest of this batch while keeping
                        // users already added.
                        userData.photo = data["users"][i]["user_vars"]["avatar_url"].ToString();
                        userData.app_user = false;
                        userData.client_id = 0;
                        userData.level = 0;
                        userFriendsData.Add(userData);
                    }
                }
            }catch {
                Debug.LogWarning("Error parsing Friends Data: " + wwwFriends.text);
            }
        }//end while

        
        // The callback receives an empty list when the user has no friends or every request
        // failed.
        if (callback != null)
            callback(userFriendsData);
    }

    #endregion
    #region GetUserAppFriendsId

    public void GetUserAppFriendsId(getUserAppFriendsIdDelegate callback){
        StartCoroutine(GetUserAppFriendsIdEnumerator(callback));
    }

    /// <summary>
    /// Asks for friends without a page number and returns only the ids of that single reply, each
    /// prefixed, e.g. "987" becomes "kg987"; no user details are fetched.
    /// </summary>
    IEnumerator GetUserAppFriendsIdEnumerator(getUserAppFriendsIdDelegate callback){
        SocialNetworkConnection connection = connector.SNCall("GetUserId");
        while (!connection.complete){
            yield return new WaitForSeconds(0.1f);
        }
        string userId = connection.response;

        WWW wwwUser = new WWW("http://api.kongregate.com/api/user_info.json?user_id=" + userId + "&friends=true");
        yield return wwwUser;

        List<string> userAppFriends = new List<string>();
        try {
            JsonData data = JsonMapper.ToObject(wwwUser.text);
            if ((bool)data["success"] && data["friend_ids"].Count > 0)
            {
                for (int i = 0; i < data["friend_ids"].Count; ++i)
                {
                    userAppFriends.Add(_prefix + data["friend_ids"][i].ToString());
                }
            }
        } catch {
            Debug.LogWarning("Error parsing User Data: " + wwwUser.text);
        }

        // On failure the list is empty or holds the ids parsed before the error.
        if (callback != null)
            callback(userAppFriends);
    }

    #endregion

    #region Publish
    public void Publish(string eventKey, string snId, string title, string text, string description, string image, List<PublishProperty> properties, List<PublishAction> actions, List<PublishProperty> stat_properties, publishDelegate callback)
    {
        // properties, stat_properties, snId and text are not forwarded to the coroutine.
        StartCoroutine(PublishEnumerator(eventKey, snId, title, text, description, image, properties, actions, callback));
    }

    

    IEnumerator PublishEnumerator(string eventKey, string snId, string title, string text, string description, string image, List<PublishProperty> properties, List<PublishAction> actions, publishDelegate callback)
    {
        // The page prompt receives eventKey, title, description, image and only the first action's
        // name, or an empty string when there are no actions.
        SocialNetworkConnection connection = connector.SNCall("PublishPrompt", eventKey, title, description, image, actions != null && actions.Count > 0 ? actions[0].name : string.Empty);
        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }

        // Whatever string the page returned is passed through as the publish result.
        if (callback != null)
            callback(connection.response);
    }
    #endregion

    #region OpenPaymentPrompt

    public void OpenPaymentPrompt(Loot.ItemDesc itemDesc, ulong price, int count, openPaymentPromptDelegate callback)
    {
        StartCoroutine(PaymentPromptEnumerator(itemDesc, price, count, callback));
    }

    IEnumerator PaymentPromptEnumerator(Loot.ItemDesc itemDesc, ulong price, int count, openPaymentPromptDelegate callback)
    {
        // The item uid and the game's network client id are sent to the page with the price and
        // count.
        uint item_id = itemDesc.uid;
        int client_id = GameCore.getNetworkClient().clientId;

        SocialNetworkConnection connection = connector.SNCall("PaymentPrompt"
            , item_id, client_id, price
            , count);

        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }

        // Only a response of exactly "1" counts as a successful payment; any other text, including
        // an empty one, reports false.
        if (callback != null)
            callback(connection.response.Equals("1") ? true : false);
    }

    private void _onItemContext(Loot.ItemDesc itemDesc, string theName, ref string theValue, ref bool theResult)
    {
        ItemTooltipHelper.OnContextParam(itemDesc
            , null/*abilityContext*/
            , null/*itemForCredits2Context*/
            , null/*runeContext*/
            , theName, ref theValue, ref theResult);
    }

    public void BuyItem(Loot.ItemDesc itemDesc, ulong price, int count, string context, callPHPDelegate callback)
    {
    }


    #endregion

    public void OnApplicationQuit()
    {
        // Stopping every coroutine means callbacks of requests still waiting are never invoked.
        StopAllCoroutines();
    }

    public void OnTutorialEnd()
    {

    }

    /// <summary>
    /// Only logged; no state changes.
    /// </summary>
    public void OnSubscriptionCompleted()
    {
        Debug.Log("OnSubscriptionCompleted");
    }

    public void OnSuccessPayment() {
        Debug.Log("OnSuccessPayment");
    }

    #region Statistics and Test

    public void SendStatisticsInfo(string eventType, string messageType, List<PostParamPair> data, callPHPDelegate callback){
        StartCoroutine(SendStatisticsInfoEnumerator(eventType, messageType, data, callback));
    }

    /// <summary>
    /// When a list is given, that list itself is changed: eventType and messageType are inserted as
    /// its first two pairs, so reusing it for another call carries them along. A null list is
    /// replaced by a new one. Like PublishLevelEnumerator, this returns CallPHPEnumerator's
    /// enumerator for StartCoroutine to run.
    /// </summary>
    IEnumerator SendStatisticsInfoEnumerator(string eventType, string messageType, List<PostParamPair> data, callPHPDelegate callback){
        if (data == null)
            data = new List<PostParamPair>();
        data.Insert(0, new PostParamPair("eventType", eventType));
        data.Insert(1, new PostParamPair("messageType", messageType));
        return CallPHPEnumerator("statistics", data, callback);
    }


    public void SendPaymentStatistics(uint itemId, ulong price, int count, string eventSuffix){
        SendPaymentStatisticsEnumerator(itemId, price, count, eventSuffix);
    }

    /// <summary>
    /// Runs synchronously: the page call is issued immediately, and neither its completion nor its
    /// response is awaited.
    /// </summary>
    void SendPaymentStatisticsEnumerator(uint itemId, ulong price, int count, string eventSuffix){
        // GameCore.getSession() must already hold player data, because its level is read before
        // the page call.
        uint playerLevel = GameCore.getSession().playerData.description.level;
        SocialNetworkConnection connection = connector.SNCall("SendPaymentStatistics"
            , itemId, price, count
            , playerLevel
            , eventSuffix);
    }

    #endregion

    public void SendCustomEventStatisticsJS(string data)
    {
        // Forwards data to the page as is and neither waits for nor reads the reply.
        SocialNetworkConnection connection = connector.SNCall("SendStatistics", data);
    }

    #endregion
}
