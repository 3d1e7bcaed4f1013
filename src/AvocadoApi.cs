using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

using LitJson;
using Loot;
using RPG;
using Runes;
using Common;
using Storage;
using SharedTypes;

/// <summary>
/// Клиентская сторона для работы с социальной сетью.
/// </summary>

public class AvocadoApi : MonoBehaviour, ISocialNetworkApi
{
	public SocialNetworkConnector connector;

	/// <summary>
	/// Ids shared with the rest of the game carry this prefix, but the network uses bare uids. For
	/// example, "av12345" is sent as "12345", and uids that come back get "av" added again.
	/// </summary>
	private string _prefix = "av";	

	/// <summary>
	/// No setup is needed, so initialisation always succeeds.
	/// </summary>
	public bool Init ()
	{
		return (true);
	}
	
	public MoneyType GetCurrency()
	{
		// Shop prices for this network are given in crystals.
		return MoneyType.Crystal;
	}

	/// <summary>
	/// Возвращает айди itemmall'а соц.сети.
	/// </summary>
	public SharedTypes.SocialNetworkOrPlatformIDs GetItemMallName()
	{
		return SharedTypes.SocialNetworkOrPlatformIDs.avocado;
	}
	
	/// <summary>
	/// Возвращает имя иконки, для использования в IconSetManager'е.
	/// </summary>
	public string GetIcon()
	{
		return "avocado";
	}

	/// <summary>
	/// Потдерживает ли ExpX2.
	/// </summary>
	public bool IsSupportedExpX2()
	{
		return false;
	}

	/// <summary>
	/// Потдерживает ли инвайт друзей из сети.
	/// </summary>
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

	/// <summary>
	/// Потдерживает ли запросы друзей из сети.
	/// </summary>
	public bool IsSupportedRequest()
	{
		return false;
	}

	/// <summary>
	/// Потдерживает ли инвайт на данж.
	/// </summary>
	public bool IsSupportedDungeonInvite()
	{
		return true;
	}

	public string FormatPrice(int price)
	{
		// The price is followed by an inline image tag for the rich-text renderer. For example,
		// 150 becomes "150 <image=textures/interface/common/icons/naver_coin_30x30>".
		return ((int)price).ToString() + " <image=textures/interface/common/icons/naver_coin_30x30>";
	}

	/// <param name='needRequestToken'>
	/// Need request token.
	/// </param>
	/// <param name='onLoginSuccessCallback'>
	/// On login success callback.
	/// </param>
	/// <param name='onLoginFailedCallback'>
	/// On login failed callback.
	/// </param>
	public void Login(bool needRequestToken, System.Action onLoginSuccessCallback, System.Action onLoginFailedCallback)
	{
		// Token-based login is not used for this network. Players are authenticated through Auth,
		// and these entry points only log an error.
		Debug.LogError("Функция! В данной соц.сети этот тип коннекции не реализуется: Avocado.Login\n");
	}
	
	public void Logout()
	{
		Debug.LogError("Функция! В данной соц.сети этот тип коннекции не реализуется: Avocado.Logout\n");
	}

	public void OnLoginSuccess(string newToken)
	{
		Debug.LogError("Функция! В данной соц.сети этот тип коннекции не реализуется: Avocado.OnLoginSuccess\n");
	}
	
	public void OnLoginCancell()
	{
		Debug.LogError("Функция! В данной соц.сети этот тип коннекции не реализуется: Avocado.OnLoginCancell\n");
	}	

	/// <summary>
	/// Авторизация пользователя на сервере для ops analyst.
	/// </summary>
	public void Auth(string version, string platform, authDelegate callback)
	{
		// The platform argument is not used; only version is passed on.
		StartCoroutine(AuthEnumerator(version, callback));
	}
	
	private IEnumerator AuthEnumerator(string version, authDelegate callback)
	{
		// Запрашиваем хеш сессии.
		SocialNetworkConnection connection = connector.SNCall("GetSessionDescription", null);
		
		// The coroutine waits with no upper limit, checking every 0.1 seconds until the network
		// call reports completion.
		while (!connection.complete)
			yield return new WaitForSeconds(0.1f);
		
		// Отсылаем хеш сессии на сервер.
		WWW auth = new WWW(GameCore.gameCanvas + "callback.av.php" + connection.response + "&action=auth&rnd=" + UnityEngine.Random.value);
		yield return auth;
		
		Debug.Log("Error Auth: " + auth.error);
		Debug.Log("Receive Auth: " + auth.text);
		// The callback gets the response body on success and the error text otherwise, both
		// through the same string parameter.
		if (callback != null) if (string.IsNullOrEmpty(auth.error)) callback(auth.text); else callback(auth.error);
	}

	/// <summary>
	/// Возвращает список пользователей, установивших приложение с заданными ID.
	/// </summary>
	public void CheckInvites(List<string> snIds, checkInvitesDelegate callback)
	{
		StartCoroutine(CheckInvitesEnumerator(snIds, callback));
	}

	private IEnumerator CheckInvitesEnumerator(List<string> snIds, checkInvitesDelegate callback)
	{
		List<string> uids = new List<string>();
		// If snIds is null or nothing in it has the prefix, "uids" is posted as an empty string.
		if (snIds != null)
			foreach (string s in snIds)
				if (s.StartsWith(_prefix))
					uids.Add(s.Substring(_prefix.Length));

		List<PostParamPair> postParams = new List<PostParamPair>();
		postParams.Add(new PostParamPair("client_id", GameCore.getSession().playerData.description.clientId.ToString()));
		postParams.Add(new PostParamPair("uids", string.Join(",", uids.ToArray())));
		
		// This method has no yield either, so the prefix filter and the post fields are built at
		// once when CheckInvites is called. The request itself runs inside CallPHPEnumerator.
		return CallPHPEnumerator("checkinvite", postParams, delegate(string json_result) { if (callback != null) callback(json_result); });
	}

	/// <summary>
	/// Вызов методов на сервере.
	/// </summary>
	public void CallPHP(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
	{
		StartCoroutine(CallPHPEnumerator(methodName, postParams, callback));
	}
	
	private IEnumerator CallPHPEnumerator(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
	{
		// Statistics builds the same URL and form as GetPHP with action "statistics". It differs
		// only in logging a fixed line instead of the method's error and text.
		if (methodName == "statistics")
		{
			// Запрашиваем хеш сессии.
			SocialNetworkConnection connection = connector.SNCall("GetSessionDescription", null);
			
			while (!connection.complete)
				yield return new WaitForSeconds(0.1f);
			
			WWWForm form = new WWWForm();
			// postParams must not be null, since it is enumerated without a check.
			foreach (PostParamPair p in postParams)
				form.AddField(p.key, p.value);
			
			WWW stat = new WWW(GameCore.gameCanvas + "callback.av.php" + connection.response + "&action=statistics&rnd=" + UnityEngine.Random.value, form);
			Debug.Log("Send statistics.");
			yield return stat;
			
			if (callback != null) if (string.IsNullOrEmpty(stat.error)) callback(stat.text); else callback(stat.error);
		}
		else
		{
			// Запрашиваем хеш сессии.
			SocialNetworkConnection connection = connector.SNCall("GetSessionDescription", null);
			
			while (!connection.complete)
				yield return new WaitForSeconds(0.1f);

			WWW wwwPHP = GetPHP(methodName, connection.response, postParams);
			Debug.Log("(PHP)Send " + methodName);
			yield return wwwPHP;
			Debug.Log("(PHP)Error " + methodName + ": " + wwwPHP.error);
			Debug.Log("(PHP)Text " + methodName + ": " + wwwPHP.text);
			
			if (callback != null) if (string.IsNullOrEmpty(wwwPHP.error)) callback(wwwPHP.text); else callback(wwwPHP.error);
		}
	}	
	
	/// <summary>
	/// Отсылает запрос друзьям.
	/// </summary>
	public void InviteFriends(string eventKey, List<string> excludeIds, inviteFriendsDelegate callback)
	{
		// eventKey and excludeIds are not used. The callback always receives null once the invite
		// prompt closes.
		StartCoroutine(InviteFriendsEnumerator(callback));
	}

	public IEnumerator InviteFriendsEnumerator(inviteFriendsDelegate callback)
	{
		SocialNetworkConnection connection = connector.SNCall("InvitePrompt", null);

		while (!connection.complete)
			yield return new WaitForSeconds(0.1f);

		if (callback != null) callback(null);
	}

	/// <summary>
	/// Отсылает запрос друзьям.
	/// </summary>
	public void AppRequestFriends(string eventKey, List<string> excludeIds, string title, string message, appRequestFriendsDelegate callback)
	{
	
	}
	
	/// <summary>
	/// Принимает список пользователей в формате J2EE и отсылает им запросы в соц.сети.
	/// Используется сервером, для отсылки запросов обычным игрокам.
	/// </summary>
	public void OpenAppRequestsPrompt(string messageType, string eventKey, List<string> snIds, string title, string message, string eventData, openAppRequestsPromptDelegate callback)
	{
		StartCoroutine(OpenAppRequestsPromptEnumerator(messageType, eventKey, snIds, title, message, eventData, callback));
	}

	private IEnumerator OpenAppRequestsPromptEnumerator(string messageType, string eventKey, List<string> snIds, string title, string message, string eventData, openAppRequestsPromptDelegate callback)
	{
		List<string> uids = new List<string>();
		if (snIds != null)
			foreach (string snId in snIds)
				if (snId.StartsWith(_prefix))
					uids.Add(snId.Substring(_prefix.Length));

		SocialNetworkConnection connection = connector.SNCall("AppRequestPrompt", string.Join(",", uids.ToArray()), message, eventKey);
		
		while (!connection.complete)
			yield return new WaitForSeconds(0.1f);
	
		Debug.Log(connection.response);		

		List<string> userAppReq = new List<string>();
		
		// Получаем все отосланные запросы приложению.
		JsonData data = JsonMapper.ToObject(connection.response);
		for (int i = 0; i < data.Count; ++i)
			userAppReq.Add(_prefix + data[i].ToString());

		if (callback != null) callback(true, userAppReq);
	}

	/// <summary>
	/// Отправляет сообщение серверу об удалении события.
	/// </summary>
	public void DeleteAppRequest(string eventKey)
	{
		
	}
	
	/// <summary>
	/// Post to Players Wall.
	/// </summary>
	public void PostToWall()
	{
	}

	/// <summary>
	/// Публикует на стене игрока информацию о получении достижения.
	/// </summary>
	public void PublishAchievement(string achievement, publishAchievementDelegate callback)
	{
	}
	
	/// <summary>
	/// Публикует на стене игрока информацию о достижении игроком определенного уровня.
	/// </summary>
	public void PublishLevel (int level, publishLevelDelegate callback)
	{
		StartCoroutine(PublishLevelEnumerator(level, callback));
	}

	private IEnumerator PublishLevelEnumerator(int level, publishLevelDelegate callback)
	{
		SocialNetworkConnection connection = connector.SNCall("PublishLevel", level);

		// As in Publish: without a callback nothing waits for the answer.
		while (!connection.complete && callback != null)
			yield return new WaitForSeconds(0.1f);

		if (callback != null)
			callback(connection.response);
	}

	/// <summary>
	/// Публикует на стене игрока информацию о достижении игроком определенного в очках очков.
	/// </summary>
	public void PublishScore (int score, publishScoreDelegate callback)
	{
	
	}
	
	public void PublishWins(int winsCount, publishWinsDelegate callback)
	{

	}

	/// <summary>
	/// Открывает приглашение покупки голосов для пользователя.
	/// </summary>
	public void OpenCreditsPrompt (openCreditsPromptDelegate callback)
	{

	}

	/// <summary>
	/// Отсылает запрос на получение данных о пользователе.
	/// </summary>
	public void GetUserData(getUserDataDelegate callback)
	{
		StartCoroutine(GetUserDataEnumerator(callback));
	}

	private IEnumerator GetUserDataEnumerator(getUserDataDelegate callback)
	{
		SocialNetworkConnection connection = connector.SNCall("GetUserData", "uid,first_name,last_name,sex,photo");
		
		while (!connection.complete)
			yield return new WaitForSeconds(0.1f);

		Debug.Log(connection.response);

		SocialNetworkUserData userData = null;

		JsonData data = JsonMapper.ToObject(connection.response);
		// Profile fields are filled only when the response array has exactly one entry. Otherwise
		// the callback receives null.
		if (data.Count == 1)
		{
			userData = new SocialNetworkUserData(_prefix + data[0]["uid"]);
			userData.first_name = data[0]["first_name"].ToString();	
			userData.last_name = data[0]["last_name"].ToString();
			// The sex field maps "1" to 1, and every other value, including a missing or empty
			// one, to 2.
			userData.sex = data[0]["sex"].ToString().Equals("1") ? 1 : 2;
			
			// The current player is always reported as online and as an app user. Client id and
			// level stay 0 because this response carries neither.
			userData.online = true;
			userData.inBattle = false;
			userData.inPatrolMode = false;
			
			userData.photo = data[0]["photo"].ToString();
			
			userData.app_user = true;
			userData.client_id = 0;
			userData.level = 0;
		}

		if (callback != null) callback(userData);
	}

	/// <summary>
	/// Отсылает запрос на получение данных о друзьях с приглашёнными друзьями (которые также установили игру).
	/// </summary>
	public void GetUserFriendsData(getUserFriendsDataDelegate callback)
	{
		StartCoroutine(GetUserFriendsEnumerator(callback));
	}

	private IEnumerator GetUserFriendsEnumerator(getUserFriendsDataDelegate callback)
	{
		SocialNetworkConnection connection = connector.SNCall("GetUserFriendsData", "uid,first_name,last_name,sex,photo");

		while (!connection.complete)
			yield return new WaitForSeconds(0.1f);

		Debug.Log(connection.response);
		
		List<SocialNetworkUserData> userFriendsData = new List<SocialNetworkUserData>();

		JsonData data = JsonMapper.ToObject(connection.response);
		for (int i = 0; i < data.Count; ++i)
		{
			SocialNetworkUserData userData = new SocialNetworkUserData(_prefix + data[i]["uid"]);
			userData.first_name = data[i]["first_name"].ToString();	
			userData.last_name = data[i]["last_name"].ToString();
			userData.sex = data[i]["sex"].ToString().Equals("1") ? 1 : 2;
			
			// Friends are always reported as offline, and app_user is true only when the field is
			// exactly "1".
			userData.online = false;
			userData.inBattle = false;
			userData.inPatrolMode = false;
			
			userData.photo = data[i]["photo"].ToString();

			userData.app_user = data[i]["app_user"].ToString().Equals("1") ? true : false;
			userData.client_id = 0;
			userData.level = 0;
			
			userFriendsData.Add(userData);
		}
		
		if (callback != null) callback(userFriendsData);
	}

	/// <summary>
	/// Отсылает запрос на получение списка id друзей, которые уже установили себе игру.
	/// </summary>
	public void GetUserAppFriendsId(getUserAppFriendsIdDelegate callback)
	{
		Debug.Log("GetUserAppFriendsId");
		StartCoroutine(GetUserAppFriendsIdEnumerator(callback)); 
	}

	private IEnumerator GetUserAppFriendsIdEnumerator(getUserAppFriendsIdDelegate callback)
	{	
		SocialNetworkConnection connection = connector.SNCall("GetUserAppFriendsId", null);
		
		while (!connection.complete)
			yield return new WaitForSeconds(0.1f);

		Debug.Log(connection.response);

		List<string> userAppFriends = new List<string>();
		
		JsonData data = JsonMapper.ToObject(connection.response);
		for (int i = 0; i < data.Count; ++i)
			userAppFriends.Add(_prefix + data[i]);

		if (callback != null) callback(userAppFriends);
	}

	/// <summary>
	/// Публична сообщения на стене данного пользователя.
	/// </summary>
	public void Publish (string eventKey, string snId, string title, string text, string description, string image, List<PublishProperty> properties, List<PublishAction> actions, List<PublishProperty> stat_properties, publishDelegate callback)
	{
		StartCoroutine(PublishEnumerator(eventKey, snId, title, text, description, image, properties, actions, callback));
	}

	private IEnumerator PublishEnumerator(string eventKey, string snId, string title, string text, string description, string image, List<PublishProperty> properties, List<PublishAction> actions, publishDelegate callback)
	{
		// Only the first action's name is forwarded; an empty list sends an empty string. The
		// snId, text, properties and stat_properties given to Publish are not passed to the
		// network.
		SocialNetworkConnection connection = connector.SNCall("PublishPrompt", eventKey, title, description, image, (actions != null && actions.Count > 0) ? actions[0].name : string.Empty);

		// Polling stops early when there is no callback. The prompt is still sent, but nothing
		// waits for its result.
		while (!connection.complete && callback != null)
			yield return new WaitForSeconds(0.1f);

		if (callback != null)
			callback(connection.response);
	}

	public void OpenPaymentPrompt(ItemDesc itemDesc, ulong price, int count, openPaymentPromptDelegate callback)
	{
		StartCoroutine(PaymentPromptEnumerator(itemDesc, price, count, callback));
	}
	
	private IEnumerator PaymentPromptEnumerator(ItemDesc itemDesc, ulong price, int count, openPaymentPromptDelegate callback)
	{
		string name		= Common.TextManager.Singleton.GetText(itemDesc.name);
		string textDescription	= Common.TextManager.Singleton.ParseAndFormat(itemDesc.textDescription, delegate(string theName, ref string theValue, ref bool theResult) { _onItemContext(itemDesc, theName, ref theValue, ref theResult); });
		// The item's uid, as a string, is what identifies the purchase in the payment call.
		string paymentName	= itemDesc.uid.ToString();
		int paymentImage	= GameCore.getNetworkClient().clientId;
		
		SocialNetworkConnection connection = connector.SNCall("PaymentPrompt", name, textDescription, paymentName, price, count, paymentImage);

		while (!connection.complete)
		{
			yield return new WaitForSeconds(0.1f);
		}
		
		// The purchase counts as successful only when the response is exactly "1". Any other text,
		// including an empty one, reports failure.
		if (callback != null) callback(connection.response.Equals("1"));
	}
	
	private void _onItemContext(ItemDesc itemDesc, string theName, ref string theValue, ref bool theResult)
	{
		ItemTooltipHelper.OnContextParam(itemDesc, null, null, null, theName, ref theValue, ref theResult);
	}
	
	public void BuyItem(ItemDesc itemDesc, ulong price, int count, string context, callPHPDelegate callback)
	{

	}

	/// <summary>
	/// Stopping coroutines ends any polling loops still waiting on network calls.
	/// </summary>
	public void OnApplicationQuit()
	{
		StopAllCoroutines();
	}

	/// <summary>
	/// Вызывается после завершения обучающей миссии.
	/// </summary>
	public void OnTutorialEnd() {}

	public void OnSubscriptionCompleted()
	{
		Debug.Log("OnSubscriptionCompleted");
	}

	public void OnSuccessPayment()
	{
		Debug.Log("OnSuccessPayment");
	}

	/// <summary>
	/// Отсылает на server ops analyst информацию об определенном событии.
	/// </summary>
	/// <param name='eventType'>
	/// Тип события (VISIT, ACTION, APPINVITE).
	/// </param>
	/// <param name='messageType'>
	/// Как получено событие.
	/// </param>
	/// <param name='data'>
	/// Дополнительные данные.
	/// </param>
	public void SendStatisticsInfo(string eventType, string messageType, List<PostParamPair> data, callPHPDelegate callback)
	{
		StartCoroutine(SendStatisticsInfoEnumerator(eventType, messageType, data, callback));
	}

	private IEnumerator SendStatisticsInfoEnumerator(string eventType, string messageType, List<PostParamPair> data, callPHPDelegate callback)
	{
		// A caller's list is changed in place: eventType goes in at index 0 and messageType at
		// index 1. If the same list is passed again, it gains two more leading entries each time.
		if (data == null) data = new List<PostParamPair>();
		data.Insert(0, new PostParamPair("eventType", eventType));
		data.Insert(1, new PostParamPair("messageType", messageType));

		// This method has no yield, so the inserts above run as soon as it is called. The
		// coroutine actually started is the one CallPHPEnumerator returns.
		return CallPHPEnumerator("statistics", data, callback);
	}

	/// <summary>
	/// Отсылаем данные о покупке на статистику.
	/// Используется ТОЛЬКО для СА и ЭА. В клиенте - НЕ ИСПОЛЬЗУЕТСЯ!
	/// </summary>
	public void SendPaymentStatistics(uint itemId, ulong price, int count, string eventSuffix)
	{
		// Despite the name, this runs synchronously and does not start a coroutine.
		SendPaymentStatisticsEnumerator(itemId, price, count, eventSuffix);
	}

	private void SendPaymentStatisticsEnumerator(uint itemId, ulong price, int count, string eventSuffix)
	{
		// This reads the level from the current session, so the session's player data must already
		// exist.
		uint playerLevel = GameCore.getSession().playerData.description.level;
		connector.SNCall("SendPaymentStatistics", itemId, price, count, playerLevel, eventSuffix);
	}

	/// <summary>
	/// Отсылает данные для статистики через javascript.
	/// </summary>
	public void SendCustomEventStatisticsJS(string data)
	{
		connector.SNCall("SendStatistics", data);
	}
	
	private WWW GetPHP(string method, string session, List<PostParamPair> postParams)
	{
		WWWForm form = new WWWForm();
		foreach (PostParamPair p in postParams)
			form.AddField(p.key, p.value);
		
		// A new form is built for every call, so GetPHP itself does not alter the given parameter
		// list.
		return new WWW(GameCore.gameCanvas + "callback.av.php" + session + "&action=" + method + "&rnd=" + UnityEngine.Random.value, form);		
	}
}
