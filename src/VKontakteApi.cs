/*
 * Implements the social-network contract for VKontakte as a Unity component. Most asynchronous
 * operations start a coroutine that asks connector.SNCall for a SocialNetworkConnection and polls
 * it every 0.1 seconds until it is complete. The coroutine then reads connection.response, which
 * is often a JSON array parsed with LitJson, and passes the result to the callback if one was
 * given. Server requests first fetch the session description and append it to GameCore.gameCanvas
 * + "callback.vk.php", followed by an action and a random number. Game-side user ids carry the
 * "vk" prefix: it is stripped before ids go to the network and added back to ids that come from
 * it. Several interface methods are empty or only log an error.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class VKontakteApi : MonoBehaviour, ISocialNetworkApi
{
    /// <summary>
    /// This class never assigns connector itself, so it has to be set from outside before any
    /// operation runs; every network call goes through its SNCall.
    /// </summary>
    public SocialNetworkConnector connector;
    
    /// <summary>
    /// Marks an id as a VKontakte id on the game side: "vk123" becomes "123" when sent, and "123"
    /// becomes "vk123" when received.
    /// </summary>
    private string _prefix = "vk";
    
	public VKontakteApi()
	{
	}

    #region ISocialNetworkApi implementation
    /// <summary>
    /// Always succeeds, because this class needs no setup of its own.
    /// </summary>
    public bool Init()
    {
        return true;
    }

    public SharedTypes.MoneyType GetCurrency()
    {
        return  SharedTypes.MoneyType.Crystal;
    }

    public SharedTypes.SocialNetworkOrPlatformIDs GetItemMallName()
    {
        return SharedTypes.SocialNetworkOrPlatformIDs.vkontakte; 
    }

    public string GetIcon()
    {
        return "vkontakte";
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
    /// Appends a fixed unit suffix, so 5 becomes "5" followed by that suffix.
    /// </summary>
    public string FormatPrice(int price)
    {
        return price.ToString() + " гол.";
    }

    /// <summary>
    /// Login, Logout, OnLoginSuccess and OnLoginCancell only log an error, so neither login
    /// callback is ever invoked.
    /// </summary>
    public void Login(bool needRequestToken, System.Action onLoginSuccessCallback, System.Action onLoginFailedCallback)
    {
        Debug.LogError("Ошибака! В данной соц.сети этот функционал не доступен: VKontakte.Login\n");
    }

    public void Logout()
    {
        Debug.LogError("Ошибака! В данной соц.сети этот функционал не доступен: VKontakte.Logout\n");
    }

    public void OnLoginSuccess(string newToken)
    {
        Debug.LogError("Ошибака! В данной соц.сети этот функционал не доступен: VKontakte.OnLoginSuccess\n");
    }

    public void OnLoginCancell()
    {
        Debug.LogError("Ошибака! В данной соц.сети этот функционал не доступен: VKontakte.OnLoginCancell\n");
    }

    /// <summary>
    /// Returns at once; the callback runs later, from the coroutine.
    /// </summary>
    public void Auth(string version, string platform, authDelegate callback)
    {
       StartCoroutine(AuthEnumerator(version, callback));
    }

    /// <summary>
    /// Gets the session description, then sends a GET with action=auth. Success text and error text
    /// reach the callback through the same string argument, so the callback can tell them apart
    /// only by their content.
    /// </summary>
    IEnumerator AuthEnumerator(string version, authDelegate callback)
    {
        //  Запрос авторизации.
        SocialNetworkConnection connection = connector.SNCall("GetSessionDescription");

        // This loop has no timeout: if the connection never completes, the coroutine waits until
        // it is stopped, for example by OnApplicationQuit.
        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }

        // The session text is joined to the script name with no separator, so it has to begin the
        // query string itself. The random value in [0,1) makes each URL different from the last.
        WWW auth = new WWW(GameCore.gameCanvas + "callback.vk.php" + connection.response + "&action=auth" + "&rnd=" + UnityEngine.Random.value);
		yield return auth;

        Debug.Log("Error Auth: " + auth.error);
        Debug.Log("Receive Auth: " + auth.text);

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

    /// <summary>
    /// Has no yield, so the whole body runs when CheckInvites calls it, before StartCoroutine.
    /// StartCoroutine then drives only the iterator that CallPHPEnumerator returns.
    /// </summary>
    IEnumerator CheckInvitesEnumerator(List<string> snIds, checkInvitesDelegate callback)
    {
        List<string> uids = new List<string>();
        if (snIds != null)
        {
            foreach (string snId in snIds)
            {
                // Ids without the prefix are dropped: ["vk42","ok7"] gives ["42"].
                if (snId.StartsWith(_prefix))
                {
                    uids.Add(snId.Substring(_prefix.Length));
                }
            }
        }

        List<PostParamPair> postParams = new List<PostParamPair>();
        // The client id is read from the current session at call time, not when the request is
        // sent.
        postParams.Add(new PostParamPair("client_id", GameCore.getSession().playerData.description.clientId.ToString()));
        // An empty id list is sent as an empty string.
        postParams.Add(new PostParamPair("uids", string.Join(",", uids.ToArray())));

        // The lambda adapts callPHPDelegate to checkInvitesDelegate and passes the raw JSON text
        // through unchanged.
        return CallPHPEnumerator("checkinvite", postParams, (string json_result) =>
            {
                if (callback != null)
                {
                    callback(json_result);
                }
            });
    }

    public void CallPHP(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
    {
        StartCoroutine(CallPHPEnumerator(methodName, postParams, callback));
    }

    /// <summary>
    /// Both branches wait for the session description and then POST the params as form fields. The
    /// "statistics" branch builds the same URL that GetPHP would build for that method, but it logs
    /// only that the request was sent, not the error or the body.
    /// </summary>
    IEnumerator CallPHPEnumerator(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
    {
        // VKontakte Stataistics feature.
        if (methodName == "statistics")
        {
            SocialNetworkConnection connection = connector.SNCall("GetSessionDescription");

            while (!connection.complete)
            {
                yield return new WaitForSeconds(0.1f);
            }

            //  Собираем данные для отправки.
            WWWForm form = new WWWForm();
            // postParams must be non-null here. SendStatisticsInfoEnumerator ensures this on its
            // path, but a direct CallPHP("statistics", null, ...) call has no such check.
            foreach (PostParamPair param in postParams)
            {
                form.AddField(param.key, param.value);
            }

            //  Запрос.
            WWW stat = new WWW(GameCore.gameCanvas + "callback.vk.php" + connection.response + "&action=statistics&rnd=" + UnityEngine.Random.value, form);
            Debug.Log("Send statistics.");
            yield return stat;

            // As in Auth, the callback gets either the body or the error text through the same
            // argument.
            if (callback != null)
            {
                if (string.IsNullOrEmpty(stat.error))
                {
                    callback(stat.text);
                }
                else
                {
                    callback(stat.error);
                }
            }
        }
        else
        {
            //  Отправка запроса в ПХП скрипт.
            SocialNetworkConnection connection = connector.SNCall("GetSessionDescription");

            while (!connection.complete)
            {
                yield return new WaitForSeconds(0.1f); 
            }

            WWW wwwPHP = GetPHP(methodName, connection.response, postParams);
            Debug.Log("(PHP)Send " + methodName);
            yield return wwwPHP;

            Debug.Log("(PHP)Error " + methodName + ": " + wwwPHP.error);
            Debug.Log("(PHP)Text " + methodName + ": " + wwwPHP.text);


            if (callback != null)
            {
                if (string.IsNullOrEmpty(wwwPHP.error))
                {
                    callback(wwwPHP.text);
                }
                else
                {
                    callback(wwwPHP.error);
                }
            }
        }


    }

    /// <summary>
    /// Opens the network's invite prompt. When the prompt's connection completes, the callback
    /// always receives null.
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

        if (callback != null)
        {
            callback(null);
        }
    }

    /// <summary>
    /// Does nothing and never invokes the callback; AppRequestFriends, DeleteAppRequest,
    /// PostToWall, PublishAchievement, PublishScore, PublishWins and OpenCreditsPrompt all return
    /// immediately.
    /// </summary>
    public void AppRequestFriends(string eventKey, List<string> excludeIds, string title, string message, appRequestFriendsDelegate callback)
    {
        return;
    }

    public void OpenAppRequestsPrompt(string messageType, string eventKey, List<string> snIds, string title, string message, string eventData, openAppRequestsPromptDelegate callback)
    {
        StartCoroutine(OpenAppRequestsPromptEnumerator(messageType, eventKey, snIds, title, message, eventData, callback));
    }

    /// <summary>
    /// Strips the prefix from the target ids and sends them, comma-joined, along with the message
    /// and eventKey. The response is read as a JSON array of the ids that were actually sent:
    /// [12,34] becomes ["vk12","vk34"].
    /// </summary>
    IEnumerator OpenAppRequestsPromptEnumerator(string messageType, string eventKey, List<string> snIds, string title, string message, string eventData, openAppRequestsPromptDelegate callback)
    {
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

        SocialNetworkConnection connection = connector.SNCall("AppRequestPrompt", new object[] {string.Join(",", uids.ToArray()), message, eventKey});

        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }

        Debug.Log(connection.response);

        List<string> userAppReq = new List<string>();
        JsonData data = JsonMapper.ToObject(connection.response);
        for (int i = 0; i < data.Count; i++)
        {
            userAppReq.Add(_prefix + data[i].ToString());
        }

        if (callback != null)
        {
            // The success flag is always true; failure can show only as an empty list.
            callback(true, userAppReq);
        }
    }

    public void DeleteAppRequest(string eventKey)
    {
        return;
    }

    public void PostToWall()
    {
        return;
    }

    public void PublishAchievement(string achievement, publishAchievementDelegate callback)
    {
        return;
    }

    public void PublishLevel(int level, publishLevelDelegate callback)
	{
		StartCoroutine(PublishLevelEnumerator(level, callback));
	}

	IEnumerator PublishLevelEnumerator(int level, publishLevelDelegate callback)
	{
		// The level is sent whether or not there is a callback.
		SocialNetworkConnection connection = connector.SNCall("PublishLevel", new object[] {level});

		// As in Publish: without a callback nothing waits for the answer.
		while (!connection.complete && callback != null)
		{
			yield return new WaitForSeconds(0.1f);
		}

		if (callback != null)
		{
			callback(connection.response);
		}
    }

    public void PublishScore(int score, publishScoreDelegate callback)
    {
        return;
    }

    public void PublishWins(int winsCount, publishWinsDelegate callback)
    {
        return;
    }

    public void OpenCreditsPrompt(openCreditsPromptDelegate callback)
    {
        return;
    }

    public void GetUserData(getUserDataDelegate callback)
    {
        StartCoroutine(GetUserDataEnumerator(callback));
    }

    /// <summary>
    /// Expects a JSON array holding exactly one user. Any other count leaves userData null, and the
    /// callback still runs with null.
    /// </summary>
    IEnumerator GetUserDataEnumerator(getUserDataDelegate callback)
    {
        SocialNetworkConnection connection = connector.SNCall("GetUserData", new object[] {"uid,first_name,last_name,sex,photo"});

        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }

        Debug.Log(connection.response);

        SocialNetworkUserData userData = null;
        JsonData data = JsonMapper.ToObject(connection.response);
        if (data.Count == 1)
        {
            userData = new SocialNetworkUserData(_prefix + data[0]["uid"].ToString());
            userData.first_name = data[0]["first_name"].ToString();
            userData.last_name = data[0]["last_name"].ToString();
            // Only the value "1" maps to 1; any other sex value, including "0", maps to 2.
            userData.sex = (data[0]["sex"].ToString().Equals("1") ? 1 : 2);
            // Marked online because this is the current user. client_id and level are left at 0,
            // since this class fills in nothing else.
            userData.online = true;
            userData.inBattle = false;
            userData.inPatrolMode = false;
            userData.photo = data[0]["photo"].ToString();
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

    /// <summary>
    /// Builds one entry per element of the JSON array, in the order given; an empty array gives an
    /// empty list.
    /// </summary>
    IEnumerator GetUserFriendsEnumerator(getUserFriendsDataDelegate callback)
    {
        SocialNetworkConnection connection = connector.SNCall("GetUserFriendsData", new object[] {"uid,first_name,last_name,sex,photo"});

        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }

        Debug.Log(connection.response);

        List<SocialNetworkUserData> userFriendsData = new List<SocialNetworkUserData>();
        JsonData data = JsonMapper.ToObject(connection.response);
        for (int i = 0; i < data.Count; i++)
        {
            SocialNetworkUserData userData = new SocialNetworkUserData(_prefix + data[i]["uid"].ToString());
            userData.first_name = data[i]["first_name"].ToString();
            userData.last_name = data[i]["last_name"].ToString();
            userData.sex = (data[i]["sex"].ToString().Equals("1") ? 1 : 2);
            // Friends are always marked offline, because this response carries no online state.
            userData.online = false;
            userData.inBattle = false;
            userData.inPatrolMode = false;
            userData.photo = data[i]["photo"].ToString();
            // Only the exact string "1" counts as an app user.
            userData.app_user = (data[i]["app_user"].ToString().Equals("1") ? true : false);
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

    /// <summary>
    /// The response is read as a plain JSON array of ids, and each id gets the prefix: [5] becomes
    /// ["vk5"].
    /// </summary>
    IEnumerator GetUserAppFriendsIdEnumerator(getUserAppFriendsIdDelegate callback)
    {
        SocialNetworkConnection connection = connector.SNCall("GetUserAppFriendsId");

        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }

        Debug.Log(connection.response);

        List<string> userAppFriends = new List<string>();
        JsonData data = JsonMapper.ToObject(connection.response);
        for (int i = 0; i < data.Count; i++)
        {
            userAppFriends.Add(_prefix + data[i].ToString());
        }

        if (callback != null)
        {
            callback(userAppFriends);
        }
    }

    /// <summary>
    /// Only eventKey, title, description, image and the first action's name reach the prompt.
    /// </summary>
    public void Publish(string eventKey, string snId, string title, string text, string description, string image, List<PublishProperty> properties, List<PublishAction> actions, List<PublishProperty> stat_properties, publishDelegate callback)
    {
        StartCoroutine(PublishEnumerator(eventKey, snId, title, text, description, image, properties, actions, callback));
    }

    IEnumerator PublishEnumerator(string eventKey, string snId, string title, string text, string description, string image, List<PublishProperty> properties, List<PublishAction> actions, publishDelegate callback)
    {
        // A null or empty actions list sends an empty string as the action name.
        SocialNetworkConnection connection = connector.SNCall("PublishPrompt", new object[] { eventKey, title, description, image, (actions != null && actions.Count > 0) ? actions[0].name : string.Empty});

        while (!connection.complete && callback != null)
        {
            yield return new WaitForSeconds(0.1f);
        }

        if (callback != null)
        {
            callback(connection.response);
        }
    }

    public void OpenPaymentPrompt(Loot.ItemDesc itemDesc, ulong price, int count, openPaymentPromptDelegate callback)
    {
        StartCoroutine(PaymentPromptEnumerator(itemDesc, price, count, callback));
    }

    /// <summary>
    /// Resolves the item's localized name and description, sends the item uid, and sends the client
    /// id as the extra value.
    /// </summary>
    IEnumerator PaymentPromptEnumerator(Loot.ItemDesc itemDesc, ulong price, int count, openPaymentPromptDelegate callback)
    {
        string name = Common.TextManager.Singleton.GetText(itemDesc.name);
        // The lambda hands each placeholder name to _onItemContext, which fills in the value and
        // the result through the ref parameters.
        string description = Common.TextManager.Singleton.ParseAndFormat(itemDesc.textDescription, (string theName, ref string theValue, ref bool theResult) => {_onItemContext(itemDesc, theName, ref theValue, ref theResult);});
        string item = itemDesc.uid.ToString();
        int extra = GameCore.getNetworkClient().clientId;

        SocialNetworkConnection connection = connector.SNCall("PaymentPrompt", new object[] { name, description, item, price, count, extra });

        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }

        if (callback != null)
        {
            // Only a response of exactly "1" counts as a successful payment; any other text gives
            // false.
            callback(connection.response.Equals("1"));
        }
    }
    
    /// <summary>
    /// Forwards placeholder resolution to ItemTooltipHelper.OnContextParam, with only the item as
    /// context and the other three arguments null.
    /// </summary>
    private void _onItemContext(Loot.ItemDesc itemDesc, string theName, ref string theValue, ref bool theResult)
    {
        Common.ItemTooltipHelper.OnContextParam(itemDesc, null, null, null, theName, ref theValue, ref theResult);
    }

    public void BuyItem(Loot.ItemDesc itemDesc, ulong price, int count, string context, callPHPDelegate callback)
    {
        return;
    }

    /// <summary>
    /// Unity message: stopping the coroutines means any pending callbacks are never invoked.
    /// </summary>
    public void OnApplicationQuit()
    {
        StopAllCoroutines();
    }


    public void OnTutorialEnd()
    {
        return;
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
    /// Has no yield, so it runs when SendStatisticsInfo calls it. A non-null data list belongs to
    /// the caller and is changed in place: [a,b] becomes [eventType, messageType, a, b].
    /// </summary>
    IEnumerator SendStatisticsInfoEnumerator(string eventType, string messageType, List<PostParamPair> data, callPHPDelegate callback)
    {
        if (data == null)
        {
            data = new List<PostParamPair>();
        }

        data.Insert(0, new PostParamPair("eventType", eventType));

        // Inserting at 0 and then at 1 keeps eventType first and messageType second.
        data.Insert(1, new PostParamPair("messageType", messageType));

        // The "statistics" method name routes the request to CallPHPEnumerator's statistics
        // branch.
        return CallPHPEnumerator("statistics", data, callback);
    }

    /// <summary>
    /// Runs synchronously, with no coroutine and no waiting; the connection's response is never
    /// read.
    /// </summary>
    public void SendPaymentStatistics(uint itemId, ulong price, int count, string eventSuffix)
    {
        SendPaymentStatisticsEnumerator(itemId, price, count, eventSuffix);
    }

    void SendPaymentStatisticsEnumerator(uint itemId, ulong price, int count, string eventSuffix)
    {
        // The player's level is taken from the session at the moment of the call.
        uint level = GameCore.getSession().playerData.description.level;
        connector.SNCall("SendPaymentStatistics", new object[] { itemId, price, count, level, eventSuffix } );
    }

    public void SendCustomEventStatisticsJS(string data)
    {
        // Passes the data to the connector unchanged and does not wait for an answer.
        connector.SNCall("SendStatistics", new object[] { data });
    }
    #endregion

    //  Возврашшает WWW запрос в ПХП.
    private WWW GetPHP(string method, string session, List<PostParamPair> postParams)
    {
        // A WWW with a form sends a POST. For method "checkinvite" the URL is gameCanvas +
        // "callback.vk.php" + session + "&action=checkinvite&rnd=" + a random value.
        WWWForm form = new WWWForm();
        foreach (PostParamPair pair in postParams)
        {
            form.AddField(pair.key, pair.value);
        }

        return new WWW(GameCore.gameCanvas + "callback.vk.php" + session + "&action=" + method + "" + "&rnd=" + UnityEngine.Random.value, form);
    }
}
