/*
 * Adapts the game's social-network interface to one platform by turning each request into a call
 * through the connector or an HTTP POST to the game's callback script. Most operations start a
 * coroutine on this behaviour. The coroutine issues a connector call, checks it every 0.1 s until
 * it completes, then parses the response or passes it on to the caller's delegate. Server requests
 * first fetch a session description from the connector and splice it into the callback URL,
 * followed by an action name and a random value. Platform user ids gain the "mm" prefix, and
 * CheckInvites strips it again before sending ids to the server.
 */
using UnityEngine;
using LitJson;
using System.Collections;
using System.Collections.Generic;

public class MoiMirApi : MonoBehaviour, ISocialNetworkApi
{
	/// <summary>
	/// Every platform call goes through this object, so it must be assigned before any method that
	/// uses SNCall runs. Each call returns a SocialNetworkConnection whose complete flag and
	/// response the coroutines read.
	/// </summary>
	public SocialNetworkConnector connector;
   
   /// <summary>
   /// Marks ids as belonging to this platform: it is added to every uid read by the user and
   /// friends methods, and CheckInvites requires and removes it.
   /// </summary>
   private string _prefix = "mm";
	
	public MoiMirApi() {}
	
	public bool Init()
	{
		return true;
	}
	
	public SharedTypes.MoneyType GetCurrency()
	{
		return SharedTypes.MoneyType.Crystal;
	}
	
	public SharedTypes.SocialNetworkOrPlatformIDs GetItemMallName()
	{
		return SharedTypes.SocialNetworkOrPlatformIDs.moimir;
	}
	
	public string GetIcon()
	{
		return "moimir";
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
	/// Appends a fixed suffix to the number, so 150 becomes "150 m.", with no grouping or
	/// conversion.
	/// </summary>
	public string FormatPrice(int price)
	{
      return price.ToString() + " m.";
	}
	
	public void Login(bool needRequestToken, System.Action onLoginSuccessCallback, System.Action onLoginFailedCallback)
	{
      Debug.LogError("ВНИМАНИЕ! У текуще.кщк хаw сере сниппета он недоступен на социалке: MoiMirApi.Login\n");
	}
	
	public void Logout()
	{
      Debug.LogError("ВНИМАНИЕ! У текуще.кщк хаw сере сниппета он недоступен на социалке: MoiMirApi.Logout\n");
	}
	
	public void OnLoginSuccess(string newToken)
	{
      Debug.LogError("ВНИМАНИЕ! У текуще.кщк хаw сере сниппета он недоступен на социалке: MoiMirApi.OnLoginSuccess\n");
	}
	
	public void OnLoginCancell()
	{
      Debug.LogError("ВНИМАНИЕ! У текуще.кщк хаw сере сниппета он недоступен на социалке: MoiMirApi.OnLoginCancell\n");
	}
	
	public void Auth(string version, string platform, authDelegate callback)
	{
      Debug.Log("begin Auth: " + platform);
      // Only version and the callback are passed to the coroutine; platform appears just in the
      // log line.
      StartCoroutine(AuthEnumerator(version, callback));
	}

   private IEnumerator AuthEnumerator(string version, authDelegate callback)
   {
      Debug.Log("begin Auth 2: ");
      // The session description is fetched first because its response text is spliced straight
      // into the auth URL below.
      SocialNetworkConnection connection = connector.SNCall("GetSessionDescription", null);
      Debug.Log("begin Auth GetSessionDescription: ");
      while (!connection.complete) yield return new WaitForSeconds(0.1f);
      // The URL is gameCanvas, the script name, the raw session text, then the action and a random
      // float from 0 to 1, which gives each request a different address.
      WWW auth = new WWW(GameCore.gameCanvas + "callback.mm.php" + connection.response + "&action=auth&rnd=" + UnityEngine.Random.value);
      yield return auth;
      Debug.Log("Error Auth: " + auth.error);
      Debug.Log("Receive Auth: " + auth.text);
      // One string parameter carries both outcomes: the body when error is null or empty,
      // otherwise the error text, so a caller has to tell them apart by content.
      if (callback != null)
      {
         if (string.IsNullOrEmpty(auth.error)) callback(auth.text);
         else callback(auth.error);
      }
   }
	
	public void CheckInvites(List<string> snIds, checkInvitesDelegate callback)
	{
      StartCoroutine(CheckInvitesEnumerator(snIds, callback));
	}

   /// <summary>
   /// Contains no yield, so it is not an iterator: its body runs at once when CheckInvites calls
   /// it, and StartCoroutine receives the enumerator returned by CallPHPEnumerator.
   /// </summary>
   private IEnumerator CheckInvitesEnumerator(List<string> snIds, checkInvitesDelegate callback)
   {
      List<string> ids = new List<string>();
      if (snIds != null)
      {
			foreach (string currId in snIds)
			{
				// Ids without the prefix are dropped, so ["mm42", "mm7", "99"] gives a uids field
				// of "42,7"; a null list sends an empty uids field.
				if (currId.StartsWith(_prefix))
               ids.Add(currId.Substring(_prefix.Length));
			}
		}

      List<PostParamPair> postParams = new List<PostParamPair>();
		postParams.Add(new PostParamPair("client_id", GameCore.getSession().playerData.description.clientId.ToString()));
      postParams.Add(new PostParamPair("uids", string.Join(",", ids.ToArray())));

		// The lambda only forwards the string, bridging checkInvitesDelegate to the
		// callPHPDelegate type that CallPHPEnumerator expects.
		return CallPHPEnumerator("checkinvite", postParams, (string json_result)=>{if (callback != null) callback(json_result);});	
   }
	
	public void CallPHP(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
	{
      StartCoroutine(CallPHPEnumerator(methodName, postParams, callback));
   }
   
   /// <summary>
   /// Both branches wait for the session description, POST the pairs as form fields to the same URL
   /// shape, and report text or error the same way. The statistics branch builds its form inline
   /// and skips the error and text logging.
   /// </summary>
   private IEnumerator CallPHPEnumerator(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
   {
      if (methodName == "statistics")
      {
         SocialNetworkConnection connection = connector.SNCall("GetSessionDescription", null);
         while (!connection.complete) yield return new WaitForSeconds(0.1f);
         WWWForm form = new WWWForm();
			foreach (PostParamPair param in postParams)
				form.AddField(param.key, param.value);
         WWW stat = new WWW(GameCore.gameCanvas + "callback.mm.php" + connection.response + "&action=statistics" + "&rnd=" + UnityEngine.Random.value, form);
         Debug.Log("Send statistics.");
         yield return stat;
         if (callback != null)
         {
            if (string.IsNullOrEmpty(stat.error)) callback(stat.text);
            else callback(stat.error);
         }
      }
      else
      {
         SocialNetworkConnection connection = connector.SNCall("GetSessionDescription", null);
         while (!connection.complete) yield return new WaitForSeconds(0.1f);
         WWW wwwPHP = GetPHP(methodName, connection.response, postParams);
         Debug.Log("(PHP)Send " + methodName);
         yield return wwwPHP;
         Debug.Log("(PHP)Error " + methodName + ": " + wwwPHP.error);
         Debug.Log("(PHP)Text " + methodName + ": " + wwwPHP.text);
         if (callback != null)
         {
            if (string.IsNullOrEmpty(wwwPHP.error)) callback(wwwPHP.text);
            else callback(wwwPHP.error);
         }
      }
   }
	
	public void InviteFriends(string eventKey, List<string> excludeIds, inviteFriendsDelegate callback)
	{
     // eventKey and excludeIds are not forwarded, and the prompt is opened with no arguments.
     StartCoroutine(InviteFriendsEnumerator(callback));
   }

   public IEnumerator InviteFriendsEnumerator(inviteFriendsDelegate callback)
   {
      SocialNetworkConnection connection = connector.SNCall("InvitePrompt", null);
      while (!connection.complete) yield return new WaitForSeconds(0.1f);
      // Reports null once the prompt call completes, whatever its response was.
      if (callback != null) callback(null);
   }
	
	public void AppRequestFriends(string eventKey, List<string> excludeIds, string title, string message, appRequestFriendsDelegate callback)
	{
      Debug.Log("AppRequestFriends: 1:" + eventKey + " 2: " + excludeIds + " 3: " + title + " 4: " + message);
	}
	
	public void OpenAppRequestsPrompt(string messageType, string eventKey, List<string> snIds, string title, string message, string eventData, openAppRequestsPromptDelegate callback)
	{
      StartCoroutine(OpenAppRequestsPromptEnumerator(messageType, eventKey, snIds, title, message, eventData, callback));
	}

   /// <summary>
   /// Never calls the connector: after one 0.1 s wait it reports true with an empty id list,
   /// whatever arguments were given.
   /// </summary>
   private IEnumerator OpenAppRequestsPromptEnumerator(string messageType, string eventKey, List<string> snIds, string title, string message, string eventData, openAppRequestsPromptDelegate callback)
   {
      yield return new WaitForSeconds(0.1f);
      if (callback != null) callback(true, new List<string>());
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
      StartCoroutine(PublishLevelEnumerator(level, callback));
	}
	
	private IEnumerator PublishLevelEnumerator(int level, publishLevelDelegate callback)
	{
		// The level is the only argument, and a callback receives the raw response string
		// unparsed.
		SocialNetworkConnection connection = connector.SNCall("PublishLevel", new object[] { level });
      Debug.Log("PublishLevel");
      // As in Publish: without a callback nothing waits for the answer.
      while (!connection.complete && callback != null) { yield return new WaitForSeconds(0.1f); }
      if (callback != null) callback(connection.response);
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
      SocialNetworkConnection connection = connector.SNCall("GetUserData", new object[] { "uid,first_name,last_name,sex,pic" });
      while (!connection.complete) yield return new WaitForSeconds(0.1f);
      Debug.Log(connection.response);
      SocialNetworkUserData userData = null;
      JsonData data = JsonMapper.ToObject(connection.response);
      // Only a reply holding exactly one entry yields user data. Any other count leaves userData
      // null, and the callback still runs with null.
      if (data.Count == 1)
      {
         userData = new SocialNetworkUserData(_prefix + data[0]["uid"].ToString());
         userData.first_name = data[0]["first_name"].ToString();
         userData.last_name = data[0]["last_name"].ToString();
         // A sex value of "1" maps to 1, and every other value maps to 2.
         userData.sex = data[0]["sex"].ToString().Equals("1") ? 1 : 2;
         // The current user is marked online and an app user. client_id and level start at 0
         // because the requested fields include neither.
         userData.online = true;
         userData.inBattle = false;
         userData.inPatrolMode = false;
         userData.photo = data[0]["pic"].ToString();
         userData.app_user = true;
         userData.client_id = 0;
         userData.level = 0;
      }
      if (callback != null) callback(userData);
   }

   public void GetUserFriendsData(getUserFriendsDataDelegate callback)
   {
      StartCoroutine(GetUserFriendsEnumerator(callback));
   }
	
	private IEnumerator GetUserFriendsEnumerator(getUserFriendsDataDelegate callback)
	{
      // Same field list as GetUserDataEnumerator, but each entry below is also read for
      // app_installed.
      SocialNetworkConnection connection = connector.SNCall("GetUserFriendsData", new object[] { "uid,first_name,last_name,sex,pic" });
      while (!connection.complete) yield return new WaitForSeconds(0.1f);
      Debug.Log(connection.response);
      List<SocialNetworkUserData> userFriendsData = new List<SocialNetworkUserData>();
      JsonData data = JsonMapper.ToObject(connection.response);
      Debug.Log(data);
      // Each array entry becomes one friend with the prefixed uid, so an empty array gives an
      // empty list rather than null.
      for (int i = 0; i < data.Count; i++)
      {
         SocialNetworkUserData userData = new SocialNetworkUserData(_prefix + data[i]["uid"].ToString());
         userData.first_name = data[i]["first_name"].ToString();
         userData.last_name = data[i]["last_name"].ToString();
         userData.sex = data[i]["sex"].ToString().Equals("1") ? 1 : 2;
         // Friends start offline, unlike the current user in GetUserDataEnumerator.
         userData.online = false;
         userData.inBattle = false;
         userData.inPatrolMode = false;
         userData.photo = data[i]["pic"].ToString();
         // Only an app_installed value of "1" marks the friend as an app user.
         userData.app_user = data[i]["app_installed"].ToString().Equals("1") ? true : false;
         userData.client_id = 0;
         userData.level = 0;
         userFriendsData.Add(userData);
      }
      if (callback != null) callback(userFriendsData);
	}
	
	public void GetUserAppFriendsId(getUserAppFriendsIdDelegate callback)
	{
		Debug.Log("GetUserAppFriendsId");
      StartCoroutine(GetUserAppFriendsIdEnumerator(callback));
	}

   private IEnumerator GetUserAppFriendsIdEnumerator(getUserAppFriendsIdDelegate callback)
   {
      SocialNetworkConnection connection = connector.SNCall("GetUserAppFriendsId", null);
      while (!connection.complete) yield return new WaitForSeconds(0.1f);
      Debug.Log("GetUserAppFriendsIdEnumerator");
      Debug.Log(connection.response);
      List<string> userAppFriends = new List<string>();
      JsonData data = JsonMapper.ToObject(connection.response);
      for (int i = 0; i < data.Count; i++)
         userAppFriends.Add(_prefix + data[i].ToString());
      if (callback != null) callback(userAppFriends);
   }
	
	public void Publish(string eventKey, string snId, string title, string text, string description, string image, List<PublishProperty> properties, List<PublishAction> actions, List<PublishProperty> stat_properties, publishDelegate callback)
	{
		// Of the arguments, only eventKey, title, description, image and the first action's name
		// end up in the connector call.
		StartCoroutine(PublishEnumerator(eventKey, snId, title, text, description, image, properties, actions, callback));
	}
	
	private IEnumerator PublishEnumerator(string eventKey, string snId, string title, string text, string description, string image, List<PublishProperty> properties, List<PublishAction> actions, publishDelegate callback)
	{
      // When actions is null or empty, an empty string takes the action name's place, so the
      // prompt always receives five arguments.
      SocialNetworkConnection connection = connector.SNCall("PublishPrompt", new object[] { eventKey, title, description, image, (actions != null && actions.Count > 0 ? actions[0].name : string.Empty) });
      while (!connection.complete && callback != null) { yield return new WaitForSeconds(0.1f); }
      if (callback != null) callback(connection.response);
	}
	
	public void OpenPaymentPrompt(Loot.ItemDesc itemDesc, ulong price, int count, openPaymentPromptDelegate callback)
	{
      StartCoroutine(PaymentPromptEnumerator(itemDesc, price, count, callback));
	}

   private IEnumerator PaymentPromptEnumerator(Loot.ItemDesc itemDesc, ulong price, int count, openPaymentPromptDelegate callback)
   {
      // Name and description are localised text, and the description's placeholders are filled by
      // _onItemContext from the item's own values.
      string name = Common.TextManager.Singleton.GetText(itemDesc.name);
      string description = Common.TextManager.Singleton.ParseAndFormat(itemDesc.textDescription, (string theName, ref string theValue, ref bool theResult) => _onItemContext(itemDesc, theName, ref theValue, ref theResult));
      string id = itemDesc.uid.ToString();
      int clientId = GameCore.getNetworkClient().clientId;
      SocialNetworkConnection connection = connector.SNCall("PaymentPrompt", new object[] { name, description, id, price, count, clientId });
      while (!connection.complete) yield return new WaitForSeconds(0.1f);
      // Only a response of exactly "1" counts as a completed payment; any other text reports
      // false.
      if (callback != null) callback(connection.response.Equals("1"));
   }
	
   /// <summary>
   /// Binds itemDesc so that the tooltip helper's context handler matches the signature
   /// ParseAndFormat expects, passing null for the helper's three other parameters.
   /// </summary>
   private void _onItemContext(Loot.ItemDesc itemDesc, string theName, ref string theValue, ref bool theResult)
   {
      Common.ItemTooltipHelper.OnContextParam(itemDesc, null, null, null, theName, ref theValue, ref theResult);
   }
	
	public void BuyItem(Loot.ItemDesc itemDesc, ulong price, int count, string context, callPHPDelegate callback)
	{
	}
	
	public void OnApplicationQuit()
	{
      // Unity calls this on quit. Stopping this behaviour's coroutines means any pending callbacks
      // from them never fire.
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
   /// Like CheckInvitesEnumerator it has no yield, so the inserts run at once when
   /// SendStatisticsInfo is called.
   /// </summary>
   private IEnumerator SendStatisticsInfoEnumerator(string eventType, string messageType, List<PostParamPair> data, callPHPDelegate callback)
   {
      if (data == null) data = new List<PostParamPair>();
      // The caller's own list is changed: eventType and messageType go to positions 0 and 1 ahead
      // of its pairs, so they become the first form fields. Passing the same list twice adds them
      // twice.
      data.Insert(0, new PostParamPair("eventType", eventType));
      data.Insert(1, new PostParamPair("messageType", messageType));
      return CallPHPEnumerator("statistics", data, callback);
   }
	
	public void SendPaymentStatistics(uint itemId, ulong price, int count, string eventSuffix)
	{
		// Runs synchronously and starts no coroutine, and nothing waits for or reads the
		// connector's answer.
		SendPaymentStatisticsEnumerator(itemId, price, count, eventSuffix);
	}

	private void SendPaymentStatisticsEnumerator(uint itemId, ulong price, int count, string eventSuffix)
	{
      // The player's level from the session is placed between count and eventSuffix in the call
      // arguments.
      uint level = GameCore.getSession().playerData.description.level;
		connector.SNCall("SendPaymentStatistics", new object[] { itemId, price, count, level, eventSuffix });
   }
	
	public void SendCustomEventStatisticsJS(string data)
	{
		// Passes the string through unchanged and does not wait for the response.
		connector.SNCall("SendStatistics", new object[] { data });
	}
	
	/// <summary>
	/// Builds a POST from the pairs in list order. Creating the WWW object starts the transfer,
	/// which the caller then awaits by yielding it.
	/// </summary>
	private WWW GetPHP(string method, string session, List<PostParamPair> postParams)
	{
      WWWForm form = new WWWForm();
      foreach (PostParamPair param in postParams)
         form.AddField(param.key, param.value);
      // Same URL shape as in Auth, so for method "checkinvite" the action part reads
      // "&action=checkinvite" after the session text.
      return new WWW(GameCore.gameCanvas + "callback.mm.php" + session + "&action=" + method + "&rnd=" + UnityEngine.Random.value, form);
	}
}
