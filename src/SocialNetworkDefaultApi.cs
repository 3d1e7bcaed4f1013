/*
 * Implements the social network API as a Unity component that sends every request through a
 * `SocialNetworkConnector` and outside HTTP calls. Most public methods start a coroutine. The
 * coroutine calls `connector.SNCall`, then checks the returned connection every 0.1 seconds until
 * `complete` is set, and then reads `response`. Server actions go to a callback script on
 * `GameCore.gameCanvas`, using the session description as query text. User and friend profiles
 * come from an outside JSON user-info endpoint and are mapped into `SocialNetworkUserData`. Every
 * network id returned to callers is given the `_prefix` string. Several features only log or do
 * nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using Loot;
using Common;
using RPG;

public class SocialNetworkDefaultApi : MonoBehaviour, ISocialNetworkApi
{
    /// <summary>
    /// Every coroutine and statistics call goes through this connector, so it must be assigned
    /// before any of them runs.
    /// </summary>
    public SocialNetworkConnector connector;
    /// <summary>
    /// Added in front of every raw network user id to build the ids handed out by this class. For
    /// example, id 123 becomes "sn_id123".
    /// </summary>
    private string _prefix = "sn_id";
    /// <summary>
    /// Needs no setup and always reports success.
    /// </summary>
    public bool Init()
    {
        return true;
    }

    #region Utilities

    /// <summary>
    /// Prices for this network are given in the Crystal currency.
    /// </summary>
    public SharedTypes.MoneyType GetCurrency()
    {
        return SharedTypes.MoneyType.Crystal;
    }

    public SharedTypes.SocialNetworkOrPlatformIDs GetItemMallName()
    {
        return SharedTypes.SocialNetworkOrPlatformIDs.facebook;
    }

    public string GetIcon()
    {
        return "facebook";
    }

    /// <summary>
    /// Each capability check returns true, so callers show all of these features.
    /// </summary>
    public bool IsSupportedExpX2() { return true; }
    public bool IsSupportedInvite() { return true; }
    public bool IsSupportedUserDefinedInvite() { return true; }
    public bool IsSupportedShare() { return true; }
    public bool IsSupportedRequest() { return true; }
    public bool IsSupportedDungeonInvite() { return true; }

    /// <summary>
    /// Adds the " SN" suffix to the plain integer, so 250 becomes "250 SN".
    /// </summary>
    public string FormatPrice(int price)
    {
        return price.ToString() + " SN";
    }

    /// <summary>
    /// Login is not available on this network. The method only logs an error and never calls either
    /// callback.
    /// </summary>
    public void Login(bool needRequestToken, Action onLoginSuccessCallback, Action onLoginFailedCallback)
    {
        Debug.LogError("Ошибака! В данной соц.сети этот функционал не доступен: SocialNetworkDefault.Login\n");
    }

    public void Logout()
    {
        Debug.LogError("Ошибака! В данной соц.сети этот функционал не доступен: SocialNetworkDefault.Logout\n");
    }

    public void OnLoginSuccess(string newToken)
    {
        Debug.LogError("Ошибака! В данной соц.сети этот функционал не доступен: SocialNetworkDefault.OnLoginSuccess\n");
    }

    public void OnLoginCancell()
    {
        Debug.LogError("Ошибака! В данной соц.сети этот функционал не доступен: SocialNetworkDefault.OnLoginCancell\n");
    }

    public void Auth(string version, string platform, authDelegate callback)
    {
        StartCoroutine(AuthEnumerator(version, callback));
    }

    /// <summary>
    /// Waits for the connector to return the session description and then sends the auth action to
    /// the callback script. The result arrives asynchronously through the callback.
    /// </summary>
    IEnumerator AuthEnumerator(string version, authDelegate callback)
    {
        Debug.LogWarning("SNCall:GetSessionDescription");
        // The coroutine checks this connection every 0.1 seconds. If the connector never sets
        // `complete`, the coroutine waits forever and the callback is never called.
        var connection = connector.SNCall("GetSessionDescription", null);
        while (!connection.complete)
            yield return new WaitForSeconds(0.1f);

        // The session description response is placed straight after the script name and before the
        // action parameter, so it supplies the start of the query string. The random `rnd` value
        // gives each request a different URL, so a cached reply is not reused.
        var auth = new WWW(GameCore.gameCanvas + "callback.kg.php" + connection.response + "&action=auth&rnd=" + UnityEngine.Random.value);
        Debug.Log("Send Auth");
        yield return auth;
        Debug.Log("Error Auth: " + auth.error);
        Debug.Log("Receive Auth: " + auth.text);

        // On failure the callback gets the error text instead of the body, through the same string
        // parameter.
        if (callback != null) {
            if (string.IsNullOrEmpty(auth.error))
                callback(auth.text);
            else
                callback(auth.error);
        }
    }

    public void CheckInvites(List<string> snIds, checkInvitesDelegate callback)
    {
        StartCoroutine(CheckInvitesEnumerator(snIds, callback));
    }

    /// <summary>
    /// Yields one frame and ends without calling the callback.
    /// </summary>
    IEnumerator CheckInvitesEnumerator(List<string> snIdExcludes, checkInvitesDelegate callback)
    {
        yield return null;
    }
    #endregion //Utilities

    #region Php

    public void CallPHP(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
    {
        StartCoroutine(CallPHPEnumerator(methodName, postParams, callback));
    }

    /// <summary>
    /// Sends `postParams` as form fields to the callback script, with `methodName` as the action.
    /// Both branches follow the same steps: get the session description, build the form, send the
    /// request, then pass the body or the error text to the callback.
    /// </summary>
    IEnumerator CallPHPEnumerator(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
    {
        if (methodName == "statistics") {
            var connection = connector.SNCall("GetSessionDescription", null);
            while (!connection.complete)
                yield return new WaitForSeconds(0.1f);

            var form = new WWWForm();
            // `postParams` must not be null, because this loop would throw inside the coroutine
            // and the callback would never run.
            foreach (var param in postParams)
                form.AddField(param.key, param.value);

            var stat = new WWW(GameCore.gameCanvas + "callback.kg.php" + connection.response + "&action=statistics&rnd=" + UnityEngine.Random.value, form);
            Debug.Log("Send statistics.");
            yield return stat;
            Debug.Log("Error statistics: " + stat.error);
            Debug.Log("Receive statistics: " + stat.text);
            if (callback != null) {
                if (string.IsNullOrEmpty(stat.error))
                    callback(stat.text);
                else
                    callback(stat.error);
            }
        }
        else {
            var connection = connector.SNCall("GetSessionDescription", null);
            while (!connection.complete)
                yield return new WaitForSeconds(0.1f);

            var form = new WWWForm();
            foreach (var param in postParams)
                form.AddField(param.key, param.value);

            // For example, `methodName` "level" becomes "&action=level" in the URL.
            var wwwCallback = new WWW(GameCore.gameCanvas + "callback.kg.php" + connection.response + "&action=" + methodName + "&rnd=" + UnityEngine.Random.value, form);
            Debug.Log("Send " + methodName + ".");
            yield return wwwCallback;
            Debug.Log("Error " + methodName + ": " + wwwCallback.error);
            Debug.Log("Receive " + methodName + ": " + wwwCallback.text);
            if (callback != null) {
                if (string.IsNullOrEmpty(wwwCallback.error))
                    callback(wwwCallback.text);
                else
                    callback(wwwCallback.error);
            }
        }
    }

    #endregion //Php

    #region Invites

    public void InviteFriends(string eventKey, List<string> excludeIds, inviteFriendsDelegate callback)
    {
        StartCoroutine(InviteFriendsEnumerator(callback));
    }

    /// <summary>
    /// Opens the network's invite prompt and ignores the event key and the excluded ids. Once the
    /// prompt's connection completes, the callback is called with null.
    /// </summary>
    public IEnumerator InviteFriendsEnumerator(inviteFriendsDelegate callback)
    {
        var connection = connector.SNCall("InvitePrompt", null);
        while (!connection.complete)
            yield return new WaitForSeconds(0.1f);

        if (callback != null)
            callback(null);
    }

    public void AppRequestFriends(string eventKey, List<string> excludeIds, string title, string message, appRequestFriendsDelegate callback) { }

    public void OpenAppRequestsPrompt(string messageType, string eventkey, List<string> snIds, string title, string message, string eventData, openAppRequestsPromptDelegate callback)
    {
        StartCoroutine(OpenAppRequestsPromptEnumerator(messageType, eventkey, snIds, title, message, eventData, callback));
    }

    /// <summary>
    /// Waits 0.1 seconds and then reports success with an empty list of recipients, without opening
    /// any prompt.
    /// </summary>
    IEnumerator OpenAppRequestsPromptEnumerator(string messageType, string eventkey, List<string> snIds, string title, string message, string eventData, openAppRequestsPromptDelegate callback)
    {
        yield return new WaitForSeconds(0.1f);
        if (callback != null)
            callback(true, new List<string>());
    }

    public void DeleteAppRequest(string eventKey) { }

    public void PostToWall()
    {

    }

    public void PublishAchievement(string achievement, publishAchievementDelegate callback)
    {
    }

    public void PublishLevel(int level, publishLevelDelegate callback)
    {
        StartCoroutine(PublishLevelEnumerator(level, callback));
    }

    /// <summary>
    /// Returns the enumerator from `CallPHPEnumerator` directly, so the coroutine started by
    /// `PublishLevel` runs that request. For example, level 12 sends the form field level="12" with
    /// action "level".
    /// </summary>
    IEnumerator PublishLevelEnumerator(int level, publishLevelDelegate callback)
    {
        var postParams = new List<PostParamPair>();
        postParams.Add(new PostParamPair("level", level.ToString()));
        // Wraps the callback so that a null `callback` is ignored instead of being called.
        return CallPHPEnumerator("level", postParams, delegate(string json_result) {
            if (callback != null)
                callback(json_result);
        });
    }

    public void PublishScore(int score, publishScoreDelegate callback)
    {
        StartCoroutine(PublishScoreEnumerator(score, callback));
    }

    /// <summary>
    /// Works like `PublishLevelEnumerator`, but sends the field "score" with action "score".
    /// </summary>
    IEnumerator PublishScoreEnumerator(int score, publishScoreDelegate callback)
    {
        var postParams = new List<PostParamPair>();
        postParams.Add(new PostParamPair("score", score.ToString()));
        return CallPHPEnumerator("score", postParams, delegate(string json_result) {
            if (callback != null)
                callback(json_result);
        });
    }

    public void PublishWins(int winsCount, publishWinsDelegate callback)
    {
        StartCoroutine(PublishWinsEnumerator(winsCount, callback));
    }

    /// <summary>
    /// Works like `PublishLevelEnumerator`, but sends the field "wins" with action "wins".
    /// </summary>
    IEnumerator PublishWinsEnumerator(int winsCount, publishWinsDelegate callback)
    {
        var postParams = new List<PostParamPair>();
        postParams.Add(new PostParamPair("wins", winsCount.ToString()));
        return CallPHPEnumerator("wins", postParams, delegate(string json_result) {
            if (callback != null)
                callback(json_result);
        });
    }

    #endregion //Invites

    #region Money

    public void OpenCreditsPrompt(openCreditsPromptDelegate callback)
    {
        Debug.Log("OpenCreditsPrompt");
    }

    #endregion //Money

    #region API friends

    public void GetUserData(getUserDataDelegate callback)
    {
        StartCoroutine(GetUserDataEnumerator(callback));
    }

    /// <summary>
    /// Gets the raw user id from the connector, fetches that user's profile JSON and fills a
    /// `SocialNetworkUserData` with the prefixed id. The callback is always called. If the reply is
    /// unsuccessful or cannot be parsed, only the id is set.
    /// </summary>
    IEnumerator GetUserDataEnumerator(getUserDataDelegate callback)
    {
        var connection = connector.SNCall("GetUserId", null);
        while (!connection.complete)
            yield return new WaitForSeconds(0.1f);

        string userId = connection.response;
        var wwwUser = new WWW("http://api.kongregate.com/api/user_info.json?user_id=" + userId);
        yield return wwwUser;

        var userData = new SocialNetworkUserData(_prefix + userId);
        try {
            var data = JsonMapper.ToObject(wwwUser.text);
            // Fields are set only when the reply reports success. Any exception while parsing or
            // mapping is caught below, which can leave the object partly filled.
            if ((bool)data["success"]) {
                userData.first_name = data["username"].ToString();
                userData.last_name = string.Empty;
                userData.nickname = data["username"].ToString();
                // The gender is compared with "Female" in a case-sensitive way. Female gives 1,
                // and anything else, including a JSON null, gives 2.
                userData.sex = (data["user_vars"]["gender"] != null && data["user_vars"]["gender"].ToString().Equals("Female")) ? 1 : 2;
                userData.online = true;
                userData.inBattle = false;
                userData.inPatrolMode = false;
                userData.photo = data["user_vars"]["avatar_url"].ToString();
                // The current user is marked online and as an app user, while friends built
                // elsewhere in this class are marked offline and as non-app users.
                userData.app_user = true;
                userData.client_id = 0;
                userData.level = 0;
            }
        }
        catch {
            Debug.LogWarning("Error parsing User Data: " + wwwUser.text);
        }

        if (callback != null)
            callback(userData);
    }

    public void GetUserFriendsData(getUserFriendsDataDelegate callback)
    {
        StartCoroutine(GetUserFriendsEnumerator(callback));
    }

    /// <summary>
    /// Works in two phases. First it collects every friend id from the paged friend list. Then it
    /// fetches the friends' profiles in batches of up to 50 ids. The callback gets whatever
    /// profiles were parsed, which may be an empty list.
    /// </summary>
    IEnumerator GetUserFriendsEnumerator(getUserFriendsDataDelegate callback)
    {
        var connection = connector.SNCall("GetUserId", null);
        while (!connection.complete)
            yield return new WaitForSeconds(0.1f);

        string userId = connection.response;

        var userFriendIds = new List<string>();

        // `page_num` starts at 0 and `num_pages` at 1, so the first request always runs. The URL
        // asks for page `page_num + 1`, because the server's page numbers start at 1.
        int page_num = 0;
        int num_pages = 1;
        while (page_num < num_pages) {
            var wwwUser = new WWW("http://api.kongregate.com/api/user_info.json?user_id=" + userId + "&friends=true" + "&page_num=" + (page_num+1).ToString());
            yield return wwwUser;
            try {
                var data = JsonMapper.ToObject(wwwUser.text);
                if ((bool)data["success"]) {
                    if (data["friend_ids"].Count > 0) {
                        for (var i=0; i<data["friend_ids"].Count; i++)
                            userFriendIds.Add(data["friend_ids"][i].ToString());
                    }
                    // The loop takes the server's own page counters. For example, if page 1
                    // reports num_pages 3, pages 2 and 3 follow, and the loop stops once page_num
                    // reaches 3.
                    page_num = (int)data["page_num"];
                    num_pages = (int)data["num_pages"];
                }
                else
                    break;
            }
            catch {
                Debug.LogError("Error parsing User Friends: " + wwwUser.text + "\nLast success page: " + page_num + "/" + num_pages);
                break;
            }
        }

        var userFriendsData = new List<SocialNetworkUserData>();
        while (userFriendIds.Count > 0) {
            // Ids are taken 50 at a time. For example, 120 ids produce requests of 50, 50 and 20.
            int count = (userFriendIds.Count < 50) ? userFriendIds.Count : 50;
            string friend_ids = string.Join(",", userFriendIds.GetRange(0, count).ToArray());
            Debug.Log(friend_ids);
            // The batch is removed before its request is sent. A batch that fails is therefore
            // skipped, not retried, and the loop always ends.
            userFriendIds.RemoveRange(0, count);

            var wwwFriends = new WWW("http://api.kongregate.com/api/user_info.json?user_ids=" + friend_ids);
            yield return wwwFriends;
            try {
                var data = JsonMapper.ToObject(wwwFriends.text);
                if ((bool)data["success"] && data["users"].Count > 0) {
                    for (var i=0; i<data["users"].Count; i++) {
                        // The prefixed id is built from the `user_id` in the reply, not from the
                        // requested list.
                        var userData = new SocialNetworkUserData(_prefix + data["users"][i]["user_id"].ToString());
                        userData.first_name = data["users"][i]["username"].ToString();
                        userData.last_name = string.Empty;
                        userData.nickname = data["users"][i]["username"].ToString();
                        // The gender check here ignores case, and a missing or unreadable gender
                        // falls back to 2.
                        try {
                            userData.sex = data["users"][i]["user_vars"]["gender"].ToString().ToLower().Equals("female") ? 1 : 2;
                        }
                        catch {
                            userData.sex = 2;
                        }
                        userData.online = false;
                        userData.inBattle = false;
                        userData.inPatrolMode = false;
                        userData.photo = data["users"][i]["user_vars"]["avatar_url"].ToString();
                        userData.app_user = false;
                        userData.client_id = 0;
                        userData.level = 0;
                        userFriendsData.Add(userData);
                    }
                }
            }
            catch {
                Debug.LogWarning("Error parsing Friends Data: " + wwwFriends.text);
            }
        }

        if (callback != null)
            callback(userFriendsData);
    }

    public void GetUserAppFriendsId(getUserAppFriendsIdDelegate callback)
    {
        StartCoroutine(GetUserAppFriendsIdEnumerator(callback));
    }

    /// <summary>
    /// Sends one friend-list request without a page number and returns each friend id with the
    /// prefix added. On failure the list is empty or partial, and the callback still runs.
    /// </summary>
    IEnumerator GetUserAppFriendsIdEnumerator(getUserAppFriendsIdDelegate callback)
    {
        var connection = connector.SNCall("GetUserId", null);
        while (!connection.complete)
            yield return new WaitForSeconds(0.1f);

        string userId = connection.response;

        var wwwUser = new WWW("http://api.kongregate.com/api/user_info.json?user_id=" + userId + "&friends=true");
        yield return wwwUser;

        var userAppFriends = new List<string>();
        try {
            var data = JsonMapper.ToObject(wwwUser.text);
            if ((bool)data["success"] && data["friend_ids"].Count > 0) {
                for (var i=0; i<data["friend_ids"].Count; i++) {
                    userAppFriends.Add(_prefix + data["friend_ids"][i].ToString());
                }
            }
        }
        catch {
            Debug.LogWarning("Error parsing User Data: " + wwwUser.text);
        }

        if (callback != null)
            callback(userAppFriends);
    }
    #endregion //API friends

    #region API Post/Receive
    public void Publish(string eventKey, string snId, string title, string text, string description, string image, List<PublishProperty> properties, List<PublishAction> actions, List<PublishProperty> stat_properties, publishDelegate callback)
    {
        StartCoroutine(PublishEnumerator(eventKey, snId, title, text, description, image, properties, actions, callback));
    }

    /// <summary>
    /// Passes the event key, title, description, image and the first action's name (empty when
    /// there are no actions) to the connector's publish prompt. The connector's raw response string
    /// goes to the callback.
    /// </summary>
    IEnumerator PublishEnumerator(string eventKey, string snId, string title, string text, string description, string image, List<PublishProperty> properties, List<PublishAction> actions, publishDelegate callback)
    {
        var connection = connector.SNCall("PublishPrompt", new object[] {eventKey, title, description, image, (actions != null && actions.Count > 0) ? actions[0].name : string.Empty});
        while (!connection.complete)
            yield return new WaitForSeconds(0.1f);

        if (callback != null)
            callback(connection.response);
    }

    public void OpenPaymentPrompt(ItemDesc itemDesc, ulong price, int count, openPaymentPromptDelegate callback)
    {
        StartCoroutine(PaymentPromptEnumerator(itemDesc, price, count, callback));
    }

    /// <summary>
    /// Asks the connector for a payment prompt using the item's uid, the network client id, the
    /// price and the count.
    /// </summary>
    IEnumerator PaymentPromptEnumerator(ItemDesc itemDesc, ulong price, int count, openPaymentPromptDelegate callback)
    {
        uint item_id = itemDesc.uid;
        int client_id = GameCore.getNetworkClient().clientId;
        var connection = connector.SNCall("PaymentPrompt", new object[] { item_id, client_id, price, count });
        while (!connection.complete)
            yield return new WaitForSeconds(0.1f);

        if (callback != null)
            callback(connection.response.Equals("1"));
    }

    /// <summary>
    /// Forwards an item context parameter lookup to `ItemTooltipHelper.OnContextParam`, with the
    /// other arguments set to null.
    /// </summary>
    void _onItemContext(ItemDesc itemDesc, string theName, ref string theValue, ref bool theResult)
    {
        ItemTooltipHelper.OnContextParam(itemDesc, null, null, null, theName, ref theValue, ref theResult);
    }
    #endregion //API Post/Receive

    #region API Shop
    public void BuyItem(ItemDesc itemDesc, ulong price, int count, string context, callPHPDelegate callback) { }
    #endregion //API Shop

    #region Utilites
    /// <summary>
    /// Unity calls this when the application quits. Stopping every coroutine ends any polling loops
    /// that are still waiting, without calling their callbacks.
    /// </summary>
    public void OnApplicationQuit()
    {
        StopAllCoroutines();
    }

    public void OnTutorialEnd()
    {

    }

    public void OnSubscriptionCompleted()
    {
        Debug.Log("OnSubscriptionCompleted");
    }

    public void OnSuccessPayment()
    {
        Debug.Log("OnSuccessPayment");
    }
    #endregion //Utilites

    #region Statistic
    public void SendStatisticsInfo(string eventType, string messageType, List<PostParamPair> data, callPHPDelegate callback)
    {
        StartCoroutine(SendStatisticsInfoEnumerator(eventType, messageType, data, callback));
    }

    /// <summary>
    /// Puts eventType first and messageType second ahead of the caller's entries, then sends the
    /// list through the statistics action. For example, [a] becomes [eventType, messageType, a]. A
    /// non-null list passed in is changed in place.
    /// </summary>
    IEnumerator SendStatisticsInfoEnumerator(string eventType, string messageType, List<PostParamPair> data, callPHPDelegate callback)
    {
        if (data == null)
            data = new List<PostParamPair>();

        data.Insert(0, new PostParamPair("eventType", eventType));
        data.Insert(1, new PostParamPair("messageType", messageType));
        return CallPHPEnumerator("statistics", data, callback);
    }

    public void SendPaymentStatistics(uint itemId, ulong price, int count, string eventSuffix)
    {
        SendPaymentStatisticsEnumerator(itemId, price, count, eventSuffix);
    }

    /// <summary>
    /// Runs at once instead of as a coroutine. It reads the player's level from the current session
    /// and sends the payment details to the connector without waiting for a result.
    /// </summary>
    void SendPaymentStatisticsEnumerator(uint itemId, ulong price, int count, string eventSuffix)
    {
        uint socialLevel = GameCore.getSession().playerData.description.level;
        connector.SNCall("SendPaymentStatistics", new object[] { itemId, price, count, socialLevel, eventSuffix });
    }

    public void SendCustomEventStatisticsJS(string data)
    {
        // Passes the string to the connector as-is, without waiting for the connection to
        // complete.
        connector.SNCall("SendStatistics", new object[] { data });
    }
    #endregion //Statistic
}
