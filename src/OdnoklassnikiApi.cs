/*
 * Adapts the game's social-network interface to one network, reached through a named-call
 * connector and a server callback script. Most requests start a Unity coroutine. The coroutine
 * sends a call through connector, polls its completion every 0.1 seconds, then parses the response
 * and passes it to the caller's callback. Authentication and statistics first fetch a session
 * description from the connector and append it to a request for callback.od.php under the game
 * canvas address. Network user ids carry the prefix held in _prefix: it is added when users are
 * read and stripped when requests are sent. Several interface members only log or have empty
 * bodies.
 */
using Common;
using LitJson;
using Loot;
using RPG;
using Runes;
using SharedTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Gui;

public class OdnoklassnikiApi : MonoBehaviour, ISocialNetworkApi
{
    /// <summary>
    /// Every network call goes through this connector, so it must be assigned before any request
    /// method runs; each SNCall result is polled until its complete flag is set.
    /// </summary>
    public SocialNetworkConnector connector;

    /// <summary>
    /// Prepended to every raw user id read from the network and stripped from ids passed to
    /// OpenAppRequestsPrompt; for example raw id 123 becomes od123, and od123 is sent back as 123.
    /// </summary>
    private string _prefix = "od";

    /// <summary>
    /// There is nothing to set up, so this always reports success.
    /// </summary>
    public bool Init()
    {
        return true;
    }

    public MoneyType GetCurrency()
    {
        return MoneyType.Crystal;
    }

    public SharedTypes.SocialNetworkOrPlatformIDs GetItemMallName()
    {
        return SharedTypes.SocialNetworkOrPlatformIDs.odnoklassniki;
    }

    public string GetIcon()
    {
        return "odnoklassniki";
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
    /// Appends the currency suffix to the plain number, so 50 becomes "50 OK"; no grouping or
    /// localisation is applied.
    /// </summary>
    public String FormatPrice(int price)
    {
        return price + " OK";
    }

    /// <summary>
    /// Login and the three login callbacks below only log an error and return; the success and
    /// failure actions are never invoked.
    /// </summary>
    public void Login(bool needRequestToken, System.Action onLoginSuccessCallback, System.Action onLoginFailedCallback)
    {
        Debug.LogError("Ошибака! В данной соц.сети этот функционал не доступен: OdnoklassnikiApi.Login\n");
        return;
    }

    public void Logout()
    {
        Debug.LogError("Ошибака! В данной соц.сети этот функционал не доступен: OdnoklassnikiApi.Logout\n");
        return;
    }

    public void OnLoginSuccess(string newToken)
    {
        Debug.LogError("Ошибака! В данной соц.сети этот функционал не доступен: OdnoklassnikiApi.OnLoginSuccess\n");
        return;
    }

    public void OnLoginCancell()
    {
        Debug.LogError("Ошибака! В данной соц.сети этот функционал не доступен: OdnoklassnikiApi.OnLoginCancell\n");
        return;
    }

    /// <summary>
    /// platform is ignored; the work runs as a coroutine on this component, so the callback fires
    /// on a later frame.
    /// </summary>
    public void Auth(string version, String platform, authDelegate callback)
    {
        StartCoroutine(AuthEnumerator(version, callback));
    }

    private IEnumerator AuthEnumerator(string version, authDelegate callback)
    {
        // The session description is fetched first because it supplies the query part appended to
        // the callback script's URL.
        SocialNetworkConnection connection = connector.SNCall("GetSessionDescription", null);
        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }
        // The response is appended directly after the script name, so it has to begin the query
        // string; the random rnd value makes every request URL differ.
        WWW auth = new WWW(GameCore.gameCanvas + "callback.od.php" + connection.response + "&action=auth&rnd=" + UnityEngine.Random.value);
        Debug.Log("Send Auth");
        yield return auth;
        Debug.Log(("Error Auth: " + auth.error));
        Debug.Log(("Receive Auth: " + auth.text));
        // On a transport error the callback receives the error text instead of the body, so
        // callers get a single string either way.
        if (callback != null)
        {
            if (string.IsNullOrEmpty(auth.error))
            {
                callback(auth.text);
            }
            else
            {
                callback(auth.error);
            }
        }
    }

    public void CheckInvites(List<string> snIds, checkInvitesDelegate callback)
    {
        StartCoroutine(CheckInvitesEnumerator(snIds, callback));
    }

    private IEnumerator CheckInvitesEnumerator(List<string> snIdExcludes, checkInvitesDelegate callback)
    {
        yield return null;
    }

    public void CallPHP(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
    {
        StartCoroutine(CallPHPEnumerator(methodName, postParams, callback));
    }

    /// <summary>
    /// Only the statistics method is handled; any other methodName ends the coroutine without
    /// calling back. Each post parameter becomes a form field, which turns the request into a POST
    /// to the same callback script Auth uses.
    /// </summary>
    private IEnumerator CallPHPEnumerator(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
    {
        if (methodName == "statistics")
        {
            SocialNetworkConnection connection = connector.SNCall("GetSessionDescription", null);
            while (!connection.complete)
            {
                yield return new WaitForSeconds(0.1f);
            }
            WWWForm form = new WWWForm();
            foreach (PostParamPair param in postParams)
            {
                form.AddField(param.key, param.value);
            }
            WWW stat = new WWW(GameCore.gameCanvas + "callback.od.php" + connection.response + "&action=statistics&rnd=" + UnityEngine.Random.value, form);
            Debug.Log("Send statistics.");
            yield return stat;
            Debug.Log(("Error statistics: " + stat.error));
            Debug.Log(("Receive statistics: " + stat.text));
            if (callback != null)
            {
                if (string.IsNullOrEmpty(stat.error))
                {
                    callback.Invoke(stat.text);
                }
                else
                {
                    callback.Invoke(stat.error);
                }
            }
        }
    }

    /// <summary>
    /// eventKey and excludeIds are not forwarded; the prompt opens with no arguments.
    /// </summary>
    public void InviteFriends(string eventKey, List<string> excludeIds, inviteFriendsDelegate callback)
    {
        StartCoroutine(InviteFriendsEnumerator(callback));
    }
    
    public IEnumerator InviteFriendsEnumerator(inviteFriendsDelegate callback)
    {
        SocialNetworkConnection connection = connector.SNCall("InvitePrompt", null);
        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }
        // The callback receives null once the prompt completes; no invited ids are reported.
        if (callback != null)
        {
            callback(null);
        }
    }

    public void AppRequestFriends(string eventKey, List<string> excludeIds, string title, string message, appRequestFriendsDelegate callback)
    {

    }

    public void OpenAppRequestsPrompt(string messageType, string eventkey, List<string> snIds, string title, string message,
        string eventData, openAppRequestsPromptDelegate callback)
    {
        StartCoroutine(OpenAppRequestsPromptEnumerator(messageType, eventkey, snIds, title, message, eventData, callback));
    }

    private IEnumerator OpenAppRequestsPromptEnumerator(string messageType, string eventkey, List<string> snIds, string title,
        string message, string eventData, openAppRequestsPromptDelegate callback)
    {
        // Only ids carrying this network's prefix are kept, with the prefix removed; for snIds
        // {od12, od34, xy5} the connector receives "12,34", and a null list sends an empty string.
        List<string> uids = new List<string>();
        if (snIds != null)
        {
            foreach (string snId in snIds)
            {
                if (snId.StartsWith(_prefix))
                {
                    uids.Add(snId.Substring(_prefix.Length));
                }
            }
        }
        // Only the joined ids and the message are sent; title, eventData and messageType do not
        // reach the connector.
        SocialNetworkConnection connection = connector.SNCall("AppRequestPrompt", new object[] { string.Join(",", uids.ToArray()), message });
        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }
        // The callback always reports success with an empty id list, whatever the connector
        // returned.
        if (callback != null)
        {
            callback(true, new List<string>());
        }
    }

    public void DeleteAppRequest(string eventKey)
    {

    }

    public void PostToWall()
    {

    }

    public void PublishAchievement(string achievement, publishAchievementDelegate callback)
    {

    }

    public void PublishLevel(int level, publishLevelDelegate callback)
    {

    }

    public void PublishScore(int score, publishScoreDelegate callback)
    {

    }

    public void PublishWins(int winsCount, publishWinsDelegate callback)
    {

    }

    public void OpenCreditsPrompt(openCreditsPromptDelegate callback)
    {
        Debug.Log("OpenCreditsPrompt");
    }

    public void GetUserData(getUserDataDelegate callback)
    {
        StartCoroutine(GetUserDataEnumerator(callback));
    }

    private IEnumerator GetUserDataEnumerator(getUserDataDelegate callback)
    {
        // The field list requests the id, names, gender and the small avatar, and the parsing
        // below reads those same keys.
        SocialNetworkConnection connection = connector.SNCall("GetUserData", new object[] {
			"uid,first_name,last_name,gender,pic_1"
        });
        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }
        Debug.Log(connection.response);
        SocialNetworkUserData userData = null;
        JsonData data = JsonMapper.ToObject(connection.response);
        // A user is built only when the response array holds exactly one entry; otherwise the
        // callback receives null.
        if (data.Count == 1)
        {
            userData = new SocialNetworkUserData(_prefix + data[0]["uid"].ToString());
            userData.first_name = data[0]["first_name"].ToString();
            userData.last_name = data[0]["last_name"].ToString();
            // Gender maps to 1 for "female" and to 2 for any other value.
            userData.sex = data[0]["gender"].ToString().Equals("female") ? 1 : 2;
            // The current player is marked online and as an app user; game-side fields such as
            // client_id and level start at zero.
            userData.online = true;
            userData.inBattle = false;
            userData.inPatrolMode = false;
            userData.photo = data[0]["pic_1"].ToString();
            userData.app_user = true;
            userData.client_id = 0;
            userData.level = 0;
        }
        if (callback != null)
        {
            callback(userData);
        }
    }

    public void GetUserFriendsData(getUserFriendsDataDelegate callback)
    {
        StartCoroutine(GetUserFriendsEnumerator(callback));
    }

    private IEnumerator GetUserFriendsEnumerator(getUserFriendsDataDelegate callback)
    {
        SocialNetworkConnection connection = connector.SNCall("GetUserFriendsData", new object[] {
			"uid,first_name,last_name,gender,pic_1"
        });
        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }

        Debug.Log(connection.response);
        List<SocialNetworkUserData> userFriendsData = new List<SocialNetworkUserData>();
        JsonData data = JsonMapper.ToObject(connection.response);
        // Each array entry becomes one friend, in response order; an empty array yields an empty
        // list rather than null.
        for (int i = 0; i < data.Count; i++)
        {
            SocialNetworkUserData userData = new SocialNetworkUserData(_prefix + data[i]["uid"].ToString());
            userData.first_name = data[i]["first_name"].ToString();
            userData.last_name = data[i]["last_name"].ToString();
            userData.sex = data[i]["gender"].ToString().Equals("female") ? 1 : 2;
            // Unlike the current player, friends are marked offline and not as app users.
            userData.online = false;
            userData.inBattle = false;
            userData.inPatrolMode = false;
            userData.photo = data[i]["pic_1"].ToString();
            userData.app_user = false;
            userData.client_id = 0;
            userData.level = 0;
            userFriendsData.Add(userData);
        }
        if (callback != null)
        {
            callback(userFriendsData);
        }
    }

    public void GetUserAppFriendsId(getUserAppFriendsIdDelegate callback)
    {
        Debug.Log("GetUserAppFriendsId");
        StartCoroutine(GetUserAppFriendsIdEnumerator(callback));
    }

    private IEnumerator GetUserAppFriendsIdEnumerator(getUserAppFriendsIdDelegate callback)
    {
        SocialNetworkConnection connection = connector.SNCall("GetUserAppFriendsId", null);
        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }
        Debug.Log(connection.response);
        List<string> userAppFriends = new List<string>();
        JsonData data = JsonMapper.ToObject(connection.response);
        for (int i = 0; i < data.Count; i++)
        {
            // Each entry is a bare id, prefixed the same way as in the user data so that ids match
            // across calls.
            userAppFriends.Add(_prefix + data[i].ToString());
        }
        if (callback != null)
        {
            callback(userAppFriends);
        }
    }

    /// <summary>
    /// Only eventKey, title, description, image and the first action's name reach the connector;
    /// snId, text, properties and stat_properties are not sent.
    /// </summary>
    public void Publish(string eventKey, string snId, string title, string text, string description, string image,
        List<PublishProperty> properties, List<PublishAction> actions, List<PublishProperty> stat_properties, publishDelegate callback)
    {
        StartCoroutine(PublishEnumerator(eventKey, snId, title, text, description, image, properties, actions, callback));
    }

    private IEnumerator PublishEnumerator(string eventKey, string snId, string title, string text, string description,
        string image, List<PublishProperty> properties, List<PublishAction> actions, publishDelegate callback)
    {
        // With no actions, an empty string is sent in place of an action name.
        SocialNetworkConnection connection = connector.SNCall("PublishPrompt", new object[] { eventKey, title, description, image, 
            actions != null && actions.Count > 0 ? actions[0].name : string.Empty });
        // When callback is null the loop is skipped, so the coroutine ends without waiting for the
        // prompt.
        while (!connection.complete && callback != null)
        {
            yield return new WaitForSeconds(0.1f);
        }
        if (callback != null)
        {
            callback(connection.response);
        }
    }

    public void OpenPaymentPrompt(ItemDesc itemDesc, ulong price, int count, openPaymentPromptDelegate callback)
    {
        StartCoroutine(PaymentPromptEnumerator(itemDesc, price, count, callback));
    }

    private IEnumerator PaymentPromptEnumerator(ItemDesc itemDesc, ulong price, int count, openPaymentPromptDelegate callback)
    {
        // The item name and description are localised before sending; placeholders in the
        // description are resolved through _onItemContext for this item.
        string LName = TextManager.Singleton.GetText(itemDesc.name);
        string LDescription = TextManager.Singleton.ParseAndFormat(itemDesc.textDescription,
            new ContextKeyResolver((string theName, ref string theValue, ref bool theResult) => _onItemContext(itemDesc, theName, ref theValue, ref theResult)));
        string LUid = itemDesc.uid.ToString();
        // The current network client id is sent along with the name, description, uid, price and
        // count.
        int LClientId = GameCore.getNetworkClient().clientId;
        SocialNetworkConnection connection = connector.SNCall("PaymentPrompt", new object[] { LName, LDescription, LUid, price, count, LClientId });
        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }
        if (callback != null)
        {
            // Success is reported only when the response is exactly "1"; any other text counts as
            // failure.
            callback(connection.response.Equals("1"));
        }
    }

    /// <summary>
    /// Resolves one description placeholder through the shared tooltip helper, passing null for the
    /// three context arguments that are not available here.
    /// </summary>
    private void _onItemContext(ItemDesc itemDesc, string theName, ref string theValue, ref bool theResult)
    {
        ItemTooltipHelper.OnContextParam(itemDesc, null, null, null, theName, ref theValue, ref theResult);
    }

    public void BuyItem(ItemDesc itemDesc, ulong price, int count, string context, callPHPDelegate callback)
    {

    }

    /// <summary>
    /// Unity calls this on quit; stopping the coroutines here means pending requests never invoke
    /// their callbacks.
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

    public void SendStatisticsInfo(string eventType, string messageType, List<PostParamPair> data, callPHPDelegate callback)
    {
        StartCoroutine(SendStatisticsInfoEnumerator(eventType, messageType, data, callback));
    }

    /// <summary>
    /// This is not an iterator itself. It prepends eventType and messageType and returns the
    /// statistics enumerator, so both fields come first in the posted form. The inserts add these
    /// two entries to the caller's own list.
    /// </summary>
    private IEnumerator SendStatisticsInfoEnumerator(string eventType, string messageType, List<PostParamPair> data, callPHPDelegate callback)
    {
        if (data == null)
        {
            data = new List<PostParamPair>();
        }
        data.Insert(0, new PostParamPair("eventType", eventType));
        data.Insert(1, new PostParamPair("messageType", messageType));
        return CallPHPEnumerator("statistics", data, callback);
    }

    public void SendPaymentStatistics(uint itemId, ulong price, int count, string eventSuffix)
    {
        // Runs synchronously despite the callee's name; the connector call is fired and its result
        // is not awaited.
        SendPaymentStatisticsEnumerator(itemId, price, count, eventSuffix);
    }

    private void SendPaymentStatisticsEnumerator(uint itemId, ulong price, int count, string eventSuffix)
    {
        // The player's level is read from the current session, which must exist when this is
        // called.
        uint level = GameCore.getSession().playerData.description.level;
        SocialNetworkConnection connection = connector.SNCall("SendPaymentStatistics", new object[] { itemId, price, count, level, eventSuffix });
    }

    public void SendCustomEventStatisticsJS(string data)
    {
        // Passes the raw data string straight to the connector without waiting for a reply.
        SocialNetworkConnection connection = connector.SNCall("SendStatistics", new object[] { data });
    }
}
