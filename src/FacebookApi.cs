/*
 * Connects the game to Facebook through the ISocialNetworkApi interface. Most public methods start
 * a coroutine that takes one of two routes. The first calls a named function through the
 * connector's SNCall and polls the returned connection until its complete flag is set. The second
 * first fetches a session description string, then posts a form to the game server's callback.php
 * with an action name. Login state rests on the static access token, which is persisted under the
 * "fb_token" PlayerPrefs key. Graph API requests append that token directly, so they need a
 * finished login first. Friend data fetched by GetUserFriendsData is cached in static lists that
 * GetUserAppFriendsId later hands out.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using Jayrock.Json;
using Jayrock.Json.Conversion;

using Common;

/// <summary>
/// Being a MonoBehaviour lets every public method run its work through StartCoroutine, so the
/// component must sit on an active GameObject for those coroutines to run.
/// </summary>
public class FacebookApi : MonoBehaviour, ISocialNetworkApi
{
	/// <summary>
	/// Every fb_ wrapper that uses SNCall goes through this connector, so it must be assigned
	/// before any of them runs.
	/// </summary>
	public SocialNetworkConnector connector;

	/// <summary>
	/// Set from whether a saved token exists in Login, set to true in OnLoginSuccess and set to
	/// false in OnLoginCancell.
	/// </summary>
	private bool _isLogin = false;
	/// <summary>
	/// Raised only by Logout so that OnLoginCancell can tell a user-started logout from a refused
	/// or failed login and take the logout branch.
	/// </summary>
	private bool _isWaitLogout = false;
	/// <summary>
	/// One-shot callbacks stored by Login; each is set to null right after it fires so a later
	/// login result does not call it again.
	/// </summary>
	private Action eventOnLoginSuccessOnce = null;
	private Action eventOnLoginCancelOnce = null;
	/// <summary>
	/// Static so the static ExternalCall and TrackUserInfo can read it; OnLoginCancell sets it to
	/// null, and string concatenation then turns it into nothing, so a session description becomes
	/// just "?access_token=".
	/// </summary>
	private static string _token = string.Empty;
	/// <summary>
	/// Facebook id without the "fb" prefix, filled by GetUserDataEnumerator; PublishEnumerator uses
	/// it in place of "me" when posting to the user's own feed.
	/// </summary>
	private static string _snUserSNID = string.Empty;
	/// <summary>
	/// Both lists are cleared and refilled by GetUserFriendsDataEnumerator and hold "fb"-prefixed
	/// ids: every friend here, and only friends flagged as app users in userInAppListID.
	/// </summary>
	private static List<string> userListID = new List<string>();
	private static List<string> userInAppListID = new List<string>();
	
	
	/// <summary>
	/// Each fb_ wrapper of this kind passes a function name and an argument array to
	/// connector.SNCall and returns the connection, which callers poll for complete and then read
	/// response from.
	/// </summary>
	private SocialNetworkConnection fb_InviteFriends(string uids, string data)
	{
		return connector.SNCall("InviteFriends", new object[]{uids, data});
	}
	
	private SocialNetworkConnection fb_AppRequestFriends(string uids, string title, string message, string data)
	{
		return connector.SNCall("AppRequestFriends", new object[] { uids, title, message, data });
	}
	
	private SocialNetworkConnection fb_OpenAppRequestsPrompt(string messageType, string uids, string title, string message, string data, string eventData)
	{
		return connector.SNCall("OpenAppRequestsPrompt", new object[] { messageType, uids, title, message, data, eventData });
	}

	private SocialNetworkConnection fb_Publish(string eventKey, string snId, string title, string text, string description, string image, string properties, string actions, string stat_properties)
	{
		return connector.SNCall("PostToWallAsPublish", new object[] { eventKey, snId, title, text, description, image, properties, actions, stat_properties });
	}
	
	private SocialNetworkConnection fb_PublishLevel(string level)
	{
		return connector.SNCall("PublishLevel", new object[]{ level });
	}
	
	private SocialNetworkConnection fb_OpenPaymentPrompt(string order_info)
	{
		return connector.SNCall("OpenPaymentPrompt", new object[] { order_info });
	}
	
	private SocialNetworkConnection fb_OpenCreditsPrompt()
	{
		return connector.SNCall("OpenCreditsPrompt", null);
	}
	
	/// <summary>
	/// The comma-separated field list is split and passed as a single string-array argument, so
	/// "id,name" reaches the call as ["id","name"].
	/// </summary>
	private SocialNetworkConnection fb_GetUserInfo(string fields)
	{
		return connector.SNCall("GetUserInfo", new object[]{ fields.Split(',') });
	}
	
	private SocialNetworkConnection fb_GetUserFriendsInfo(string fields)
	{
		return connector.SNCall("GetUserFriendsInfo", new object[]{ fields.Split(',') });
	}
	
	private SocialNetworkConnection fb_GetSessionDescription()
	{
		return connector.SNCall("GetSessionDescription", null);
	}
	
	/// <summary>
	/// The session string from GetSessionDescription begins the query string (ExternalCall builds
	/// it as "?access_token=..."), so the URL becomes gameCanvas +
	/// "callback.php?access_token=...&amp;action=achievement&amp;rnd=..."; the random value makes
	/// each request URL distinct.
	/// </summary>
	private WWW fb_GetAchievement(string session, List<PostParamPair> postParams)
	{
		WWWForm form = new WWWForm();
		foreach (PostParamPair pair in postParams) {
			form.AddField(pair.key, pair.value);
		}
		return new WWW(GameCore.gameCanvas + "callback.php" + session + "&action=achievement" + "&rnd=" + UnityEngine.Random.value, form);
	}
	
	/// <summary>
	/// Same URL pattern with action=auth; this is the only builder that logs its URL.
	/// </summary>
	private WWW fb_GetAuth(string session, List<PostParamPair> postParams)
	{
		string url = GameCore.gameCanvas + "callback.php" + session + "&action=auth" + "&rnd=" + UnityEngine.Random.value;
		Tablet.LogFB("GetAuthURL: " + url);
		WWWForm form = new WWWForm();
		foreach (PostParamPair pair in postParams) {
			form.AddField(pair.key, pair.value);
		}
		return new WWW(url, form);
	}
	
	private WWW fb_GetCheckInvite(string session, List<PostParamPair> postParams)
	{
		WWWForm form = new WWWForm();
		foreach (PostParamPair pair in postParams) {
			form.AddField(pair.key, pair.value);
		}
		return new WWW (GameCore.gameCanvas + "callback.php" + session + "&action=checkinvite" + "&rnd=" + UnityEngine.Random.value, form);
	}
	
	private WWW fb_GetDeleteRequest(string session, List<PostParamPair> postParams)
	{
		WWWForm form = new WWWForm();
		foreach (PostParamPair pair in postParams) {
			form.AddField(pair.key, pair.value);
		}
		return new WWW(GameCore.gameCanvas + "callback.php" + session + "&action=delete_request" + "&rnd=" + UnityEngine.Random.value, form);	
	}
	
	private WWW fb_GetPublish(string session, List<PostParamPair> postParams)
	{
		WWWForm form = new WWWForm();
		foreach (PostParamPair pair in postParams) {
			form.AddField(pair.key, pair.value);
		}
		return new WWW(GameCore.gameCanvas + "callback.php" + session + "&action=publish" + "&rnd=" + UnityEngine.Random.value, form);
	}
	
	private WWW fb_GetBuy(string session, List<PostParamPair> postParams)
	{
		WWWForm form = new WWWForm();
		foreach (PostParamPair pair in postParams) {
			form.AddField(pair.key, pair.value);
		}
		return new WWW(GameCore.gameCanvas + "callback.php" + session + "&action=buy" + "&rnd=" + UnityEngine.Random.value, form);
	}
	
	private WWW fb_GetScore(string session, List<PostParamPair> postParams)
	{
		WWWForm form = new WWWForm();
		foreach (PostParamPair pair in postParams) {
			form.AddField(pair.key, pair.value);
		}
		return new WWW(GameCore.gameCanvas + "callback.php" + session + "&action=score" + "&rnd=" + UnityEngine.Random.value, form);
	}
	
	/// <summary>
	/// Generic form of the builders above: the action is whatever method name CallPHPEnumerator did
	/// not match, such as "wins" or "statistics".
	/// </summary>
	private WWW fb_GetPHP(string method, string session, List<PostParamPair> postParams)
	{
		WWWForm form = new WWWForm();
		foreach (PostParamPair pair in postParams) {
			form.AddField(pair.key, pair.value);
		}
		return new WWW (GameCore.gameCanvas + "callback.php" + session + "&action=" + method + "&rnd=" + UnityEngine.Random.value, form);
	}
	
	private SocialNetworkConnection fb_OnTutorialEnd() 
	{
		return connector.SNCall("OnTutorialEnd", null);
	}
	
	private SocialNetworkConnection fb_OnSubscriptionCompleted()				 
	{
		return connector.SNCall("ReceivedSubscriptionCompleted", null);
	}
	
	private SocialNetworkConnection fb_OnSuccessPayment() 
	{
		return connector.SNCall("OnSuccessPayment", null);
	}
	
	/// <summary>
	/// Argument order here (item, price, count, hero level, suffix) is the order the SNCall
	/// receiver gets them in.
	/// </summary>
	private SocialNetworkConnection fb_SendPaymentStatistics(uint itemId, ulong price, int count, uint heroLevel, string eventSuffix)
	{
		return connector.SNCall("SendPaymentStatistics", new object[]{itemId, price, count, heroLevel, eventSuffix});
	}	
	
	/// <summary>
	/// Always reports success; this class needs no setup beyond the connector.
	/// </summary>
	public bool Init()
	{
		return true;
	}

	public SharedTypes.MoneyType GetCurrency()
	{
		return(SharedTypes.MoneyType.Crystal);
	}
	
	/// <summary>
	/// On mobile the item mall is the android one, otherwise the facebook one.
	/// </summary>
	public SharedTypes.SocialNetworkOrPlatformIDs GetItemMallName()
	{
		return ((Tablet.isMobile) ? SharedTypes.SocialNetworkOrPlatformIDs.android : SharedTypes.SocialNetworkOrPlatformIDs.facebook);
	}
	
	public string GetIcon()
	{
		return("facebook");
	}
	
	public bool IsSupportedExpX2()
	{
		return(true);
	}
	
	public bool IsSupportedInvite()
	{
		return(true);
	}
	
	public bool IsSupportedUserDefinedInvite()
	{
		return(true);
	}
	
	public bool IsSupportedShare()
	{
		return(true);
	}
	
	public bool IsSupportedRequest()
	{
		return(true);
	}
	
	public bool IsSupportedDungeonInvite()
	{
		return(true);
	}
	/// <summary>
	/// On mobile the price is read as cents: 1999 becomes "$19,99" and 5 becomes "$0,05", with the
	/// remainder padded to two digits. Elsewhere it is the raw number followed by an inline icon
	/// tag.
	/// </summary>
	public string FormatPrice(int price)
	{
		if(Tablet.isMobile)
		{
			return '$' + (price / 100).ToString() + ',' + (price % 100).ToString("00");
		}
		
		return price.ToString() + " <image=textures/interface/common/icons/real_30x30>";
	}
	/// <summary>
	/// restore it from cooki
	/// get new 
	/// if success -> OnLoginSuccess, else -> OnLoginCancell
	/// </summary>
	public void Login(bool needRequestToken, Action onLoginSuccessCallback, Action onLoginFailedCallback)
	{
		// Three outcomes: no saved token and none requested reports cancel; no saved token or a
		// forced request fetches a new token; otherwise the saved token is reported as a success
		// at once.
		Tablet.Log("--> FacebookAPI.Login( needRequestToken = " + (needRequestToken ? "true" : "false") + ")");
	
		// The callbacks are stored before any branch runs, so they are in place when a result is
		// reported, even within this same call.
		eventOnLoginCancelOnce = onLoginFailedCallback;
		eventOnLoginSuccessOnce = onLoginSuccessCallback;

		_token = PlayerPrefs.GetString("fb_token", String.Empty);
		// An empty saved token, which OnLoginCancell writes, counts as logged out.
		_isLogin = !string.IsNullOrEmpty(_token);

		if(!_isLogin && !needRequestToken)
		{
			Tablet.instance._SNFBCB_OnLoginCancel();
		}
		else if(!_isLogin || needRequestToken)
		{
			Tablet.LogFB("--> FacebookAPI.RequestOauthToken()");

			// In the editor a fixed escaped token string is reported as a success right away. On a
			// device the Android login is started, and its result arrives later from outside this
			// method.
			if(Tablet.isEditor)
			{
				_token = WWW.EscapeURL("YOUR_FACEBOOK_ACCESS_TOKEN");
				Tablet.instance._SNFBCB_OnLoginSuccess(_token); 
			}
			else
				AndroidJavaWrapper.Facebook.Login();

		}
		else
		{
			Tablet.instance._SNFBCB_OnLoginSuccess(_token); 
		}
		
	}
	/// <summary>
	/// Logout from social network
	/// </summary>
	public void Logout()
	{
		// The flag must be set before OnLoginCancell runs so that it takes the logout branch: the
		// Android session is closed and then either the cancel callback fires or the app restarts.
		_isWaitLogout = true;
		OSXNative.SNBF_Logout();
		OnLoginCancell();
	}
	
	public void OnLoginSuccess(string newToken)
	{
		Tablet.LogFB(" -> FacebookAPI.OnLoginSuccess");

		// The token is saved and flushed at once so the next Login can restore it from PlayerPrefs
		// without a new request.
		_isLogin = true; 
		_token = newToken;
		PlayerPrefs.SetString("fb_token", _token);
		PlayerPrefs.Save();
		
		// Fires at most once per Login; if no Login stored a callback, only the state and token
		// are updated.
		if (eventOnLoginSuccessOnce != null)
		{
			eventOnLoginSuccessOnce();
			eventOnLoginSuccessOnce = null;
		}
	}
	
	public void OnLoginCancell()
	{
		Tablet.LogFB(" -> FacebookAPI.OnLoginCancell");
		// Clears the saved token and the shown user name on every cancel, so the next Login
		// without a forced request reports cancel.
		PlayerPrefs.SetString("fb_token", string.Empty);
		PlayerPrefs.Save();

		Tablet.snUserName = string.Empty;
		
		_isLogin = false;
		_token = null;

		if(_isWaitLogout)
		{
			_isWaitLogout = false;
			AndroidJavaWrapper.Facebook.Logout();

			// After a logout, the cancel callback fires only while the login form is open; in any
			// other screen the application restarts instead.
			if(Gui.LoginForm.isActiveForm)
			{
				if (eventOnLoginCancelOnce != null)
				{
					eventOnLoginCancelOnce();
					eventOnLoginCancelOnce = null;
				}
			}
			else
			{
				_isLogin = false;
				GameCore.instance.RestartApplication("YES");
			}
		}
		else
		{
			if (eventOnLoginCancelOnce != null)
			{
				eventOnLoginCancelOnce();
				eventOnLoginCancelOnce = null;
			}
		}
	}

	/// <summary>
	/// Static entry for external calls; only callFuncName "FBCall" is handled, and anything else
	/// returns an empty string. GetSessionDescription returns a JSON wrapper whose value is
	/// "?access_token=" plus the token. Both payment prompts return a bare "1".
	/// OpenAppRequestsPrompt returns "1" wrapped. Any other call name logs an error and returns
	/// "ignore" wrapped.
	/// </summary>
	public static string ExternalCall(string callFuncName, string caller, string callname, object[] args, long callid)
	{
		String ret = "1";
		switch (callFuncName)
		{
		case "FBCall":
		switch (callname)
		{
		case "GetSessionDescription":
		    ret = "?access_token="+_token;
			ret = getFBResponce(callid, ret);
			return ret;
			
		case "OpenCreditsPrompt":
		case "OpenPaymentPrompt":
			break;
			
		case "OpenAppRequestsPrompt":
			ret = getFBResponce(callid, ret);
			break;
			
		default:
			Debug.LogError("|||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||\n" + "|||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||\n");
			
			Debug.LogError("Попытка вызвать JavaScript код: '" + callname + "' html страницы. Данное действие разрешено только под WebPlayer платформой!\n");
			
			Debug.LogError("|||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||\n" + "|||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||||\n");
			
			
			ret = getFBResponce(callid, "ignore");
			break;
		}
		return ret;
		}
		
		return String.Empty;
	}
	
	/// <summary>
	/// Wraps a response as a JSON object with members id (the call id) and value (the serialised
	/// response), so call id 7 with "1" gives an object holding id 7 and value "1".
	/// </summary>
	private static string getFBResponce(long callid, string response)
	{
		response = FBSerialise(response);
		Hashtable hr = new Hashtable();
		hr["id"] = callid;
		hr["value"] = response;
		JsonTextWriter jr = new JsonTextWriter();
		Jayrock.Json.Conversion.JsonConvert.Export(hr, jr);
		string json_answer = jr.ToString();
		return json_answer;
	}
	
	/// <summary>
	/// Strings pass through unchanged. Arrays give Array.ToString, which is the type name and not
	/// the items. Any other non-null object gives a fixed message. A null fails every 'is' test and
	/// reaches the last branch.
	/// </summary>
	private static string FBSerialise(object thing)
	{
		if (thing is Array)
		{
			return (thing as Array).ToString();
		}
		else if (thing is string)
		{
			return (string)thing;
		}
		else if (thing is object)
		{
			return "Object returns not supported";
		}
		else
		{
			return("Unknown 'thing'" + thing);
		}
	}
	
	/// <summary>
	/// Goes through the shared SocialNetworkApi's CallPHP with action "auth" and no post fields;
	/// the callback gets the raw server text.
	/// </summary>
	public void Auth(string version, string platform, authDelegate callback)
	{		
		SocialNetworkApi sn_api = GameCore.getSocialNetworkApi();
		sn_api.CallPHP("auth", null, delegate(string json_result)
        {
			if (callback != null)
				callback(json_result);
		});
	}
	
	
	public void InviteFriends(string eventKey, List<string> snIdExcludes, inviteFriendsDelegate callback)
	{
		StartCoroutine(InviteFriendsEnumerator(eventKey, snIdExcludes, callback));
	}
	
	/// <summary>
	/// Only ids starting with "fb" are kept, with the prefix stripped, so ["fb123","vk9"] becomes
	/// the argument "123". The response must be a JSON array of ids, which come back with "fb"
	/// added. Any parse failure or non-array response sends null to the callback.
	/// </summary>
	private IEnumerator InviteFriendsEnumerator(string eventKey, List<string> snIdExcludes, inviteFriendsDelegate callback)
	{
		List<string> idExcludes = new List<string>();
		
        if (snIdExcludes != null)
        {
            foreach (string snId in snIdExcludes)
            {
                if (snId.StartsWith("fb"))
                {
                    idExcludes.Add(snId.Substring(2));
                }
            }
        }
		
		// A null event key is sent as an empty string.
		string data = String.IsNullOrEmpty(eventKey) ? String.Empty : eventKey;
		
		SocialNetworkConnection session = fb_InviteFriends(String.Join(",", idExcludes.ToArray()), data);

        // Polls every 0.1 s; there is no timeout, so a connection that never completes keeps the
        // coroutine waiting.
        while (!session.complete)
		{
			yield return new WaitForSeconds(0.1f);
		}
		
		Debug.Log(session.response);
		
		List<string> snIds = new List<string>();

        try
		{
			JsonArray ja = (JsonArray)Jayrock.Json.Conversion.JsonConvert.Import(session.response);
			
			for (int i = 0; i < ja.Count; i++)
			{
				object json_data = ja[i];
				snIds.Add("fb" + json_data.ToString());
			}
		}
		
		catch
		{
			snIds = null;
		}
		
		if (callback != null)
			callback(snIds);
	}

	/// <summary>
	/// Strips "fb" from matching ids, drops the rest, and posts client_id plus the comma-joined ids
	/// as the "checkinvite" action; the callback gets the server text unchanged.
	/// </summary>
	public void CheckInvites(List<string> snIds, checkInvitesDelegate callback)
	{
		List<string> sn_uids = new List<string>();
		
        if (snIds != null)
        {
            foreach (string snId in snIds)
            {
                if (snId.StartsWith("fb"))
                {
                    sn_uids.Add(snId.Substring(2));
                }
            }
        }
		
		List<PostParamPair> postParams = new List<PostParamPair>();
		postParams.Add(new PostParamPair("client_id", GameCore.getSession().playerData.description.clientId.ToString()));
		postParams.Add(new PostParamPair("uids", String.Join(",", sn_uids.ToArray())));
		
		SocialNetworkApi sn_api = GameCore.getSocialNetworkApi();
		sn_api.CallPHP("checkinvite", postParams, delegate(string json_result)
        {
			if (callback != null)
				callback(json_result);
		});
	}	
	
	public void AppRequestFriends(string eventKey, List<string> excludeIds, string title, string message, appRequestFriendsDelegate callback)
	{
		StartCoroutine(AppRequestFriendsEnumerator(eventKey, excludeIds, title, message, callback));
	}

    /// <summary>
    /// Same id filtering, polling and response parsing as InviteFriendsEnumerator, with the title
    /// and message passed to the AppRequestFriends call.
    /// </summary>
    private IEnumerator AppRequestFriendsEnumerator(string eventKey, List<string> snIdExcludes, string title, string message, appRequestFriendsDelegate callback)
	{
		List<string> idExcludes = new List<string>();
		
        if (snIdExcludes != null)
        {
            foreach (string snId in snIdExcludes)
            {
                if (snId.StartsWith("fb"))
                {
                    idExcludes.Add(snId.Substring(2));
                }
            }
        }
		
		string data = String.IsNullOrEmpty(eventKey) ? String.Empty : eventKey;
		
		SocialNetworkConnection session = fb_AppRequestFriends(String.Join(",", idExcludes.ToArray()), title, message, data);

        while (!session.complete)
		{
			yield return new WaitForSeconds(0.1f);
		}
		
		Debug.Log(session.response);
		
		List<string> snIds = new List<string>();

        try
		{
			JsonArray ja = (JsonArray)Jayrock.Json.Conversion.JsonConvert.Import(session.response);
			
			for (int i = 0; i < ja.Count; i++)
			{
				object json_data = ja[i];
				snIds.Add("fb" + json_data.ToString());
			}
		}
		
		catch
		{
			snIds = null;
		}
		
		if (callback != null)
			callback(snIds);
	}
	
	public void OpenAppRequestsPrompt(string messageType, string eventKey, List<string> snIds, string title, string message, string eventData, openAppRequestsPromptDelegate callback)
	{
		StartCoroutine(OpenAppRequestsPromptEnumerator(messageType, eventKey, snIds, title, message, eventData, callback));
	}
	

	/// <summary>
	/// Static so the static FacebookRequestsCallback can reach it; only one prompt's callback is
	/// held, and a newer prompt replaces the previous one.
	/// </summary>
	private static openAppRequestsPromptDelegate openAppRequestsPromptEnumeratorCallback = null;

    private IEnumerator OpenAppRequestsPromptEnumerator(string messageType, string eventKey, List<string> snIds, string title, string message, string eventData, openAppRequestsPromptDelegate callback)
	{
		// Waits one frame before storing the callback and starting the request.
		yield return null;

		openAppRequestsPromptEnumeratorCallback = callback;
		if(Tablet.isEditor)
		{
			// In the editor a success result with fbUIDs "0" is fed straight back instead of
			// opening the native request dialog.
			Tablet.instance._SNFBCB_RequestDone("{\"success\":1,\"fbUIDs\":\"0\"}");
		}
		else
		{
			Tablet.LogFB("iFacebook.OpenAppRequestsPromptEnumerator");

			List<string> uids = new List<string>();
			
			if (snIds != null)
			{
				foreach (string snId in snIds)
				{
					if (snId.StartsWith("fb"))
					{
						uids.Add(snId.Substring(2));
					}
				}
			}
			
			string fbUids = String.Join(",", uids.ToArray());
			string data = (String.IsNullOrEmpty(eventKey)) ? String.Empty : eventKey;
			
			// The Android request gets the stripped, comma-joined ids, title, message and event
			// key; its result comes back as a JSON string to FacebookRequestsCallback.
			AndroidJavaWrapper.Facebook.Request(fbUids, title, message, data);
		}
	}

	/// <summary>
	/// Success needs "success" equal to 1 and "fbUIDs" present as a string.
	/// {"success":1,"fbUIDs":"12,34"} gives (true, ["12","34"]), and these ids carry no "fb"
	/// prefix. An empty result gives (false, null). A parse exception is logged and leaves success
	/// as already set. The stored callback is not cleared after firing.
	/// </summary>
	public static void FacebookRequestsCallback(string result)
	{
		Tablet.LogFB(" <<< REQUEST_RESPONSE = "+result);
		
        if (openAppRequestsPromptEnumeratorCallback != null)
		{
            if (!string.IsNullOrEmpty(result))
			{
				bool success = false;
				List<string> eventUids = null;
							
				try
				{
					JsonObject json = Jayrock.Json.Conversion.JsonConvert.Import(result) as JsonObject;
					
					if (json != null && json.Contains("success")) 
					{
						success = ((JsonNumber)json["success"]).ToInt32() == 1 ? true : false;
					}
					else
						success = false;
					
					if (success) 
					{
						if (json.Contains("fbUIDs")) 
						{
							string fbUIDs = json["fbUIDs"] as string;
							
							if (fbUIDs != null) 
							{
								eventUids = new List<string>(fbUIDs.Split(','));
							}
							else
								success = false;
						}
						else
							success = false;
					}
				}
				catch (Exception e)
				{
					Debug.LogError(e.Message);
					Debug.LogError(e.StackTrace);
				}				
				
				openAppRequestsPromptEnumeratorCallback(success, eventUids);
			}
			else
			{
				openAppRequestsPromptEnumeratorCallback(false, null);
			}
		}
	}
	
	public void DeleteAppRequest(string eventKey)
	{
		StartCoroutine(DeleteAppRequestEnumerator(eventKey));
	}
	
	/// <summary>
	/// Holds no yield itself: it builds the "eventkey" field when called and returns
	/// CallPHPEnumerator's iterator, whose delete_request branch never invokes a callback.
	/// </summary>
	private IEnumerator DeleteAppRequestEnumerator(string eventKey) 
	{
		List<PostParamPair> postParams = new List<PostParamPair>();
		postParams.Add(new PostParamPair("eventkey", eventKey));
		
		return (CallPHPEnumerator("delete_request", postParams, null));
	}	
	
	public void Publish(string eventKey, string snId, string title, string text, string description, string image, List<PublishProperty> properties, List<PublishAction> actions, List<PublishProperty> stat_properties, publishDelegate callback) 
	{
		StartCoroutine(PublishEnumerator(eventKey, snId, title, text, description, image, properties, actions, stat_properties, callback));
	}

	/// <summary>
	/// Each helper exports a Hashtable to JSON text; the two object builders then import that text
	/// back to get a JsonObject that can be nested in another Hashtable.
	/// </summary>
	private class PostHelper
	{
		public static Jayrock.Json.JsonObject GetPropertyObject(string text, string link)
		{
			Jayrock.Json.JsonTextWriter writer = new Jayrock.Json.JsonTextWriter();
	
			Hashtable ht = new Hashtable();
			ht["text"] = text;
			ht["href"] = link;
	
			Jayrock.Json.Conversion.JsonConvert.Export(ht, writer);
	
			return (Jayrock.Json.JsonObject)Jayrock.Json.Conversion.JsonConvert.Import(writer.ToString());
		}
		
		public static Jayrock.Json.JsonObject GetActionObject(string name, string link)
		{
			Jayrock.Json.JsonTextWriter writer = new Jayrock.Json.JsonTextWriter();
	
			Hashtable ht = new Hashtable();
			ht["name"] = name;
			ht["link"] = link;
	
			Jayrock.Json.Conversion.JsonConvert.Export(ht, writer);
	
			return (Jayrock.Json.JsonObject)Jayrock.Json.Conversion.JsonConvert.Import(writer.ToString());
		}
	
		public static string HashToJsonString(Hashtable h)
		{
			Jayrock.Json.JsonTextWriter writer = new Jayrock.Json.JsonTextWriter();

			Jayrock.Json.Conversion.JsonConvert.Export(h, writer);

			return writer.ToString();
		}
	}	
	
	private IEnumerator PublishEnumerator(string eventKey, string snId, string title, string text, string description, string image, List<PublishProperty> properties, List<PublishAction> actions, List<PublishProperty> stat_properties, publishDelegate callback)
	{
		// Stays empty, so kt_track in the link and the tag given to the statistics stream post are
		// both empty.
		string uniqueTag = String.Empty;
		
		WWWForm form = new WWWForm();

		// The image name goes into the award parameter unescaped, while the event key and tag are
		// URL-escaped.
		string link = Tablet.webCanvas + "?award=" + image + "&eventkey=" + WWW.EscapeURL(eventKey) + "&kt_track=" + WWW.EscapeURL(uniqueTag);

		// The image name must contain ".png", because the suffix is inserted before its last
		// occurrence; otherwise LastIndexOf gives -1 and Insert throws. A null image also throws
		// here.
		string imageLink = image;
		
		// The first is .png, the second is _platform(.png), eg: xxx_kindle.png		
		imageLink = imageLink.Insert(imageLink.LastIndexOf(".png"), GameCore.getSession().playerData.description.lastDeviceSubType == 1 ? "_kindle" : "_android");
		
		// Statistics fields sent only after a successful post: st1 is "StaminaRequest" when the
		// image name contains "need_stamina" and "Achievement" otherwise; st2 and st3 are copied
		// from stat_properties entries of those names when they are present.
		List<PostParamPair> data = new List<PostParamPair>();
		if (!String.IsNullOrEmpty(image) && image.Contains("need_stamina")) {
			data.Add(new PostParamPair("st1", "StaminaRequest"));
		}
		else {
			data.Add(new PostParamPair("st1", "Achievement"));
		}
		if (stat_properties != null && stat_properties.Count > 0) {
			PublishProperty stat_prop;
			stat_prop = stat_properties.Find(x=>x.name=="st2");
			if (stat_prop != null)
				data.Add(new PostParamPair("st2", stat_prop.text));
			stat_prop = stat_properties.Find(x=>x.name=="st3");
			if (stat_prop != null)
				data.Add(new PostParamPair("st3", stat_prop.text));
		}
		
		form.AddField("name", title);
		form.AddField("caption", text);
		form.AddField("description", description);
		form.AddField("link", link);
		form.AddField("source", Tablet.imgCanvas + imageLink);
		form.AddField("privacy", "{\"value\": \"EVERYONE\"}");
		
		string property_json = String.Empty;
		string actions_json = String.Empty;
		
		// One Hashtable serves both lists. Properties are keyed by name, then it is cleared and
		// refilled with actions keyed by index i, then cleared again. Every property href and
		// action link uses the same link built above.
		Hashtable properties_hash = new Hashtable();
		
		if (properties != null && properties.Count > 0)
		{			
			foreach (PublishProperty pa in properties)
			{
				properties_hash[pa.name] = PostHelper.GetPropertyObject(pa.text, link);
			}
			
			property_json = PostHelper.HashToJsonString(properties_hash);
			properties_hash.Clear();
		}
		
		if (actions != null && actions.Count > 0)
		{
			for (int i = 0; i < actions.Count; i++)
			{
				PublishAction pa = actions[i];
				properties_hash[i] = PostHelper.GetActionObject(pa.name, link);
			}
			
			actions_json = PostHelper.HashToJsonString(properties_hash);
			properties_hash.Clear();
		}
		
		// Both fields are always sent and stay empty strings when their lists are null or empty.
		form.AddField("properties", property_json);
		form.AddField("actions", actions_json);
		
		// A non-empty snId loses its first two characters ("fb42" becomes "42"); an empty one
		// becomes "me", which is then replaced by the cached own id when GetUserData has stored
		// one.
		snId = String.IsNullOrEmpty(snId) ? "me" : snId.Substring(2);
		if (snId == "me" && !String.IsNullOrEmpty(_snUserSNID))
		{
			snId = _snUserSNID;
		}
		
		string url = "https://graph.facebook.com/" + snId + "/feed?access_token=" + _token;
		
		WWW r = new WWW(url, form);
		
		// Polls every 0.05 s until the request finishes, whether it succeeded or not.
		while (!r.isDone) 
		{
			yield return new WaitForSeconds(0.05f);
		}
		
		Tablet.LogFB("########### PostToWall request: ###########\n"+
						" URI = https://graph.facebook.com/" + snId + "/feed\n"+
						" * eventKey:"+eventKey+"\n"+
		              	" * snId:"+snId+"\n"+
                      	" * title:"+title+"\n"+
						" * text:"+text+"\n"+
						" * descriptoin:"+description+"\n"+
						" * link:"+link+"\n"+
						" * image:"+imageLink+"\n"+
						" * actions_json:"+actions_json+"\n"+
						" * property_json:"+property_json+"\n"+
						"FB_RESPONCE: "+r.text+"\nFB_ERROR: "+r.error);

		StatusCodeDef status_code;
		// The callback gets the raw Graph response only when CheckFBPostResponce accepts it;
		// otherwise it never fires. Errors from the statistics stream post are swallowed so they
		// cannot block the callback.
		if (DataTools.CheckFBPostResponce (r, out status_code, true)) {
			try {
				Common.Statistics.Standalone.Kontagent.Singleton.StreamPost (uniqueTag, data); //kontagent
			} catch {
			}
			if (callback != null)
				callback (r.text);
		}

	}	
	
	public void PublishAchievement(string achievement, publishAchievementDelegate callback) 
	{
		StartCoroutine(PublishAchievementEnumerator(achievement, callback));
	}
	
	/// <summary>
	/// Returns CallPHPEnumerator's iterator with the "achievement" field; the callback gets the
	/// body on success or the error text on failure.
	/// </summary>
	private IEnumerator PublishAchievementEnumerator(string achievement, publishAchievementDelegate callback)
	{
		List<PostParamPair> postParams = new List<PostParamPair>();
		postParams.Add(new PostParamPair("achievement", achievement));

		return CallPHPEnumerator("achievement", postParams, delegate(string json_result)
        {
			if (callback != null)
				callback(json_result);
		});
	}
	
	public void PublishLevel(int level, publishLevelDelegate callback) 
	{
		StartCoroutine(PublishLevelEnumerator(level, callback));
	}
	
	private IEnumerator PublishLevelEnumerator(int level, publishLevelDelegate callback)
	{
		SocialNetworkConnection session = fb_PublishLevel(level.ToString());
		
		// With no callback the loop exits at once and nothing waits for the call to complete.
		while (callback != null && !session.complete)
		{
			yield return new WaitForSeconds(0.1f);
		}
		
		if (callback != null)
			callback(session.response);
	}

	public void PublishScore(int score, publishScoreDelegate callback) 
	{
		StartCoroutine(PublishScoreEnumerator(score, callback));
	}
	
	/// <summary>
	/// Posts "score"; like achievement, failures reach the callback as error text rather than a
	/// body.
	/// </summary>
	private IEnumerator PublishScoreEnumerator(int score, publishScoreDelegate callback)
	{
		List<PostParamPair> postParams = new List<PostParamPair>();
		postParams.Add(new PostParamPair("score", score.ToString()));
		
		return CallPHPEnumerator("score", postParams, delegate(string json_result)
		{
			if (callback != null)
				callback(json_result);
		});
	}

	public void PublishWins(int winsCount, publishWinsDelegate callback) 
	{
		StartCoroutine(PublishWinsEnumerator(winsCount, callback));
	}
	
	/// <summary>
	/// "wins" has no branch of its own in CallPHPEnumerator, so it goes through the generic
	/// fb_GetPHP path.
	/// </summary>
	private IEnumerator PublishWinsEnumerator(int winsCount, publishWinsDelegate callback)
	{
		List<PostParamPair> postParams = new List<PostParamPair>();
		postParams.Add(new PostParamPair("wins", winsCount.ToString()));
		
		return CallPHPEnumerator("wins", postParams, delegate(string json_result)
         {
			if (callback != null)
				callback(json_result);
		});
	}	
	
	private IEnumerator CallPHPEnumerator(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
	{
		if (methodName == "achievement")
		{
			SocialNetworkConnection session = fb_GetSessionDescription();

			while (!session.complete)
			{
				yield return new WaitForSeconds(0.05f);
			}
			
			WWW www2 = fb_GetAchievement(session.response, postParams);
			
			Debug.Log("Send Achievement");
			// Yielding a WWW suspends the coroutine until the request has finished.
			yield return www2;
			Debug.Log("Error Achievement: " + www2.error);
			Debug.Log("Receive Achievement: " + www2.text);
			
			if (callback != null)
			{
				if (String.IsNullOrEmpty(www2.error))
				{
					callback(www2.text);
				}
				else
				{
					callback(www2.error);
				}
			}
		
		}
		else if (methodName.Equals("checkinvite"))
		{
			SocialNetworkConnection session = fb_GetSessionDescription();
			
			while (!session.complete)
			{
				yield return new WaitForSeconds(0.1f);
			}
			
			WWW www2 = fb_GetCheckInvite(session.response, postParams);
			
			Debug.Log("Send Check Invite");
			yield return www2;
			Debug.Log("Receive Check Invite: " + www2.text);
			
			if (callback != null)
				callback(www2.text);
		}
		else if (methodName.Equals("delete_request"))
		{
			SocialNetworkConnection session = fb_GetSessionDescription();
			
			while (!session.complete)
			{
				yield return new WaitForSeconds(0.05f);
			}
			
			WWW www2 = fb_GetDeleteRequest(session.response, postParams);
			
			Debug.Log("Send Delete Request");
			yield return www2;
			Debug.Log("Error Delete Request: " + www2.error);
			Debug.Log("Receive Delete Request: " + www2.text);
		}
		else if (methodName.Equals("publish"))
		{
			SocialNetworkConnection session = fb_GetSessionDescription();

			while (!session.complete)
			{
				yield return new WaitForSeconds(0.1f);
			}
			
			WWW www2 = fb_GetPublish(session.response, postParams);
			
			Debug.Log("Send Publish");
			yield return www2;
			Debug.Log("Receive Publish: " + www2.text);
			
			if (callback != null)
				callback(www2.text);
		}
		else if (methodName.Equals("buy"))
		{
			SocialNetworkConnection session = fb_GetSessionDescription();
			
			while (!session.complete)
			{
				yield return new WaitForSeconds(0.1f);
			}
			
			WWW www2 = fb_GetBuy(session.response, postParams);
			
			Debug.Log("Send Buy");
			yield return www2;
			Debug.Log("Receive Buy: " + www2.text);
			Debug.Log("Error Buy: " + www2.error);
			
			if (callback != null)
				callback(www2.text);
		}
		else if (methodName == "score")
		{
			SocialNetworkConnection session = fb_GetSessionDescription();

			while (!session.complete)
			{
				yield return new WaitForSeconds(0.05f);
			}
			
			WWW www2 = fb_GetScore(session.response, postParams);
			
			Debug.Log("Send Score");
			yield return www2;
			Debug.Log("Error Score: " + www2.error);
			Debug.Log("Receive Score: " + www2.text);
			
			if (callback != null)
			{
				if (String.IsNullOrEmpty(www2.error))
				{
					callback(www2.text);
				}
				else
				{
					callback(www2.error);				
				}
			}
		}
		
		else
		{
			SocialNetworkConnection session = fb_GetSessionDescription();

			while (!session.complete)
			{
				yield return new WaitForSeconds(0.05f);
			}
			
			WWW www2 = fb_GetPHP(methodName, session.response, postParams);
			
			Debug.Log("(PHP)Send " + methodName);
			yield return www2;
			Debug.Log("(PHP)Error " + methodName + ": " + www2.error);
			Debug.Log("(PHP)Text " + methodName + ": " + www2.text);
			
			if (callback != null)
			{
				if (String.IsNullOrEmpty(www2.error))
				{
					callback(www2.text);
				}
				else
				{
					callback(www2.error);
				}
			}
		}
	}
	
	
	/// <summary>
	/// Forwards each text placeholder to the tooltip helper so item descriptions are filled in the
	/// same way as tooltips.
	/// </summary>
	private void _onItemContext(Loot.ItemDesc itemDesc, string theName, ref string theValue, ref bool theResult)
	{
		ItemTooltipHelper.OnContextParam(itemDesc, null, null, null, theName, ref theValue, ref theResult);
	}	

	/// <summary>
	/// Builds the order JSON with item_id, title, description, image_url (gameCanvas + "itemmall/"
	/// + icon), product_url and data (the network client id) when called, with no yield of its own.
	/// It then returns the "buy" iterator that posts it as order_details.
	/// </summary>
	private IEnumerator BuyItemEnumerator(Loot.ItemDesc itemDesc, ulong price, int count, string context, callPHPDelegate callback) 
	{		
		string itemDescription = TextManager.Singleton.ParseAndFormat(itemDesc.textDescription, delegate(string theName, ref string theValue, ref bool theResult)
		{
			_onItemContext(itemDesc, theName, ref theValue, ref theResult);
		});
		
		JsonRecorder orderDetail = new JsonRecorder();
		orderDetail.WriteStartObject();
		orderDetail.WriteMember("item_id");
		orderDetail.WriteNumber(itemDesc.uid);
		orderDetail.WriteMember("title");
		orderDetail.WriteString(TextManager.Singleton.GetText(itemDesc.name));
		orderDetail.WriteMember("description");
		orderDetail.WriteString(itemDescription);
		orderDetail.WriteMember("image_url");
		orderDetail.WriteString(GameCore.gameCanvas + "itemmall/" + itemDesc.icon);
		orderDetail.WriteMember("product_url");
		orderDetail.WriteString(GameCore.gameCanvas);
		orderDetail.WriteMember("data");
		orderDetail.WriteNumber(GameCore.getNetworkClient().clientId);		
		orderDetail.WriteEndObject();
		
		List<PostParamPair> postParams = new List<PostParamPair>();
		postParams.Add(new PostParamPair("order_details", orderDetail.ToString()));
		
		return (CallPHPEnumerator("buy", postParams, callback));
	}
	
	public void BuyItem(Loot.ItemDesc itemDesc, ulong price, int count, string context, callPHPDelegate callback)
	{
		StartCoroutine(BuyItemEnumerator(itemDesc, price, count, context, callback));
	}	

	private IEnumerator OpenPaymentPromptEnumerator(Loot.ItemDesc itemDesc, ulong price, int count, openPaymentPromptDelegate callback)
	{
		string itemDescription = TextManager.Singleton.ParseAndFormat(itemDesc.textDescription, delegate(string theName, ref string theValue, ref bool theResult)
		{
			_onItemContext(itemDesc, theName, ref theValue, ref theResult);
		});
		
		JsonRecorder orderDetail = new JsonRecorder();
		orderDetail.WriteStartObject();
		orderDetail.WriteMember("item_id");
		orderDetail.WriteNumber(itemDesc.uid);
		orderDetail.WriteMember("title");
		orderDetail.WriteString(TextManager.Singleton.GetText(itemDesc.name));
		orderDetail.WriteMember("description");
		orderDetail.WriteString(itemDescription);
		orderDetail.WriteMember("image_url");
		orderDetail.WriteString(GameCore.gameCanvas + "itemmall/" + itemDesc.icon);
		orderDetail.WriteMember("product_url");
		orderDetail.WriteString(GameCore.gameCanvas);
		orderDetail.WriteMember("data");
		orderDetail.WriteNumber(GameCore.getNetworkClient().clientId);
		orderDetail.WriteEndObject();

		// The same order JSON as BuyItemEnumerator, here sent through the connector's
		// OpenPaymentPrompt call instead of the server.
		SocialNetworkConnection session = fb_OpenPaymentPrompt(orderDetail.ToString());
		
		while (!session.complete)
		{
			yield return new WaitForSeconds(0.05f);
		}
				
		// Success only when the response text is exactly "1".
		if (callback != null)
			callback(session.response == "1");
	}
	
	/// <summary>
	/// Goes through the market endpoint instead: it posts the base item id, the session's client id
	/// and the statistics user id as "request_item_id", and Tablet.ItemRequestCallback handles the
	/// answer.
	/// </summary>
	public void OpenPaymentPrompt(Loot.ItemDesc itemDesc, ulong price, int count, openPaymentPromptDelegate callback)
	{
		int clientId = GameCore.getSession().playerData.description.clientId;

		List<PostParamPair> postParams = new List<PostParamPair>();	
		postParams.Add(new PostParamPair("item_id", itemDesc.baseItemId.ToString()));
		postParams.Add(new PostParamPair("client_id", clientId.ToString()));
		postParams.Add(new PostParamPair("soc_network_id", Common.Statistics.Statistics.SocialNetworkUserId));
		
		StartCoroutine(Tablet.MarketCallPHP("request_item_id", postParams, Tablet.ItemRequestCallback));
	}	

	/// <summary>
	/// Waits for the credits prompt call to complete, then calls back with no result value.
	/// </summary>
	private IEnumerator OpenCreditsPromptEnumerator(openCreditsPromptDelegate callback)
	{
		SocialNetworkConnection session = fb_OpenCreditsPrompt();
		
		while (!session.complete)
		{
			yield return new WaitForSeconds(0.05f);
		}
		
		if (callback != null)
			callback();
	}
	
	public void OpenCreditsPrompt(openCreditsPromptDelegate callback)
	{
		StartCoroutine(OpenCreditsPromptEnumerator(callback));
	}
	
	private IEnumerator GetUserDataEnumerator(getUserDataDelegate callback)
	{
		// Waits one frame, then requests id, names, gender and picture for the token's owner.
		yield return null;

		WWW r = new WWW("https://graph.facebook.com/me?fields=id,first_name,last_name,gender,picture&access_token="+_token);
		yield return r;
		
		// A transport error or an empty body logs out, which clears the saved token and may
		// restart the app.
		if(!string.IsNullOrEmpty(r.error) || string.IsNullOrEmpty(r.text))
		{
			Tablet.LogError("--> Error facebook data request: " + r.error);
			Tablet.LogFB("--> GetUserEnumerator: responce:" + r.text);

			Logout();
		}
		else
		{
			string response = r.text;
			Tablet.LogFB("--> GetUserEnumerator: fbResponce = "+response);
			JsonObject data =  null;
			try {
				data = (Jayrock.Json.JsonObject)Jayrock.Json.Conversion.JsonConvert.Import(response);
			} catch (Exception e) {
				Tablet.LogError("--> Facebook response is are not JSON: "+e.Message);
				// A body that is not a JSON object only logs and ends the coroutine, with no
				// logout and no callback.
				yield break;
			}

			// A Graph error object logs its message, or a fixed text if it has none, then logs
			// out.
			if(data.Contains("error"))
			{
				JsonObject errData = (Jayrock.Json.JsonObject)data["error"];
				string errorText = errData.Contains("message")?(string)errData["message"]:"Unknown facebook error.";
				Tablet.LogError("--> Facebook response error: '"+errorText+"' -> LOGOUT\n");
				Logout();
				yield break;
			}
			
			SocialNetworkUserData userData = null;

			// A missing id makes data["id"] null, so ToString throws; that logs out and leaves
			// userData null, so the callback is skipped.
			try{
				userData = new SocialNetworkUserData("fb" + ((data["id"]).ToString()));
			}
			catch (Exception ex){
				Tablet.LogError("Неверные данные на my_uid, ex=" + ex.Message);
				Logout();
			}
		
			if (userData != null)
			{
				_snUserSNID = data.Contains("id") ? data["id"].ToString() : String.Empty;
				userData.online = true;
				userData.inBattle = false;
				userData.inPatrolMode = false;
				userData.app_user = true;
				userData.client_id = 0;
				userData.level = 0;
				// A failure in these optional fields is only logged, and the callback still gets
				// the partly filled data. Gender "female" maps to 1 and anything else to 2; the
				// photo is read from picture.data.url.
				try {
					userData.first_name = (String)data["first_name"];
					userData.last_name = (String)data["last_name"];
					userData.sex = ((String)data["gender"]).Equals("female") ? 1 : 2;
					userData.photo = (String)((JsonObject)((JsonObject)data["picture"])["data"])["url"];
				}
				catch (Exception ex){
					Tablet.LogError("Неверные данные на my_uid, ex=" + ex.Message);
				}
			}
			
			if (callback != null && userData != null)
				callback(userData);
		}
	}

	public void OnReceiveUserData(String response)
	{
	}	
	
	public void GetUserData(getUserDataDelegate callback)
	{
		StartCoroutine(GetUserDataEnumerator(callback));
	}
	
	private IEnumerator GetUserFriendsDataEnumerator(getUserFriendsDataDelegate callback)
	{
		// Waits one frame, then clears both static id lists before fetching, so they hold only
		// this fetch's friends.
		yield return null;

		Tablet.LogFB("iFacebook.GetUserFriendsDataEnumerator();");

		List<SocialNetworkUserData> users = new List<SocialNetworkUserData>();
		userListID.Clear ();
		userInAppListID.Clear ();

		// An FQL query over the friend table returns each friend's uid, names, sex, square picture
		// and app-user flag.
		WWW r = new WWW("https://graph.facebook.com/fql?q=SELECT+uid,first_name,last_name,sex,pic_square,is_app_user+FROM+user+WHERE+uid+IN+(SELECT+uid2+FROM+friend+WHERE+uid1+=+me())&access_token="+_token);
		while (!r.isDone)
		{
			yield return new WaitForSeconds(0.05f);
		}

		string response = r.text;

		// Nothing here catches a parse or cast failure. An exception ends the coroutine before the
		// callback and leaves the static lists with whatever was added so far.
		JsonObject jdata = (JsonObject)Jayrock.Json.Conversion.JsonConvert.Import(response);

		JsonArray data = (JsonArray)jdata["data"];
		
		for (int i = 0; i < data.Count; i++)
		{
			JsonObject ju = (JsonObject)data[i];

			string uid = ((object)ju["uid"]).ToString();

			SocialNetworkUserData userData = new SocialNetworkUserData("fb" + uid);
			userListID.Add (userData.sn_uid);
			userData.first_name = (String)ju["first_name"];
			userData.last_name = (String)ju["last_name"];
			// Same mapping as for the user: "female" is 1 and anything else is 2.
			userData.sex = ((String)ju["sex"]).Equals("female") ? 1 : 2;
			userData.online = false;
			userData.inBattle = false;
			userData.inPatrolMode = false;
			userData.photo = (String)ju["pic_square"];
			// Friends flagged as app users are also recorded in userInAppListID, which
			// GetUserAppFriendsId later returns.
			userData.app_user = (bool)ju["is_app_user"];
			if (userData.app_user)
				userInAppListID.Add (userData.sn_uid);
			userData.client_id = 0;
			userData.level = 0;

			users.Add(userData);

		}
		
		if (callback != null)
			callback(users);
	}
	
	public void GetUserFriendsData(getUserFriendsDataDelegate callback)
	{
		StartCoroutine(GetUserFriendsDataEnumerator(callback));
	}

	/// <summary>
	/// Hands back the static list itself after 0.05 s. It is empty until a friends fetch has run,
	/// and a later fetch clears and refills the same instance.
	/// </summary>
	private IEnumerator FriendsGetAppUsersEnumerator(getUserAppFriendsIdDelegate callback)
	{
		yield return new WaitForSeconds(0.05f);
		if (callback != null)
			callback(userInAppListID); 
	}

	public void GetUserAppFriendsId(getUserAppFriendsIdDelegate callback)
	{
		StartCoroutine(FriendsGetAppUsersEnumerator(callback));
	}

	/// <summary>
	/// When Tablet reports no network, a disconnect dialog is shown and the callback never runs.
	/// When Tablet.instance is null, the check is skipped and the call goes ahead.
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
	/// Stops every running coroutine of this component when the app quits.
	/// </summary>
	public void OnApplicationQuit() 
	{
		StopAllCoroutines();
	}
	
	public void OnTutorialEnd()
	{
		StartCoroutine(OnTutorialEndEnumerator());
	}

	/// <summary>
	/// Fires the call and ends without waiting for it to complete.
	/// </summary>
	private IEnumerator OnTutorialEndEnumerator()
	{
		fb_OnTutorialEnd();	
		yield return null;
	}

	/// <summary>
	/// Polls every 0.5 s and does nothing with the result; the coroutine only waits for the call to
	/// finish.
	/// </summary>
	public IEnumerator OnSubscriptionCompletedEnumerator()
	{
		SocialNetworkConnection session = fb_OnSubscriptionCompleted();
		
		while (!session.complete)
		{
			yield return new WaitForSeconds(0.5f);
		}
	}
	
	public void OnSubscriptionCompleted()
	{
		StartCoroutine(OnSubscriptionCompletedEnumerator());
	}
	
	public IEnumerator OnSuccessPaymentEnumerator()
	{
		SocialNetworkConnection session = fb_OnSuccessPayment();
		
		while (!session.complete)
		{
			yield return new WaitForSeconds(0.5f);
		}
	}
	
	public void OnSuccessPayment()
	{
	    StartCoroutine(OnSuccessPaymentEnumerator());
	}

	/// <summary>
	/// Only "goal" events, in any letter case, are sent; anything else returns without invoking the
	/// callback. The caller's pairs come first, followed by eventType and messageType, posted as
	/// the "statistics" action.
	/// </summary>
	public void SendStatisticsInfo(string eventType, string messageType, List<PostParamPair> data, callPHPDelegate callback) {
		if (string.IsNullOrEmpty (eventType) || !eventType.Equals ("goal", StringComparison.OrdinalIgnoreCase))
			return;
		List<PostParamPair> postParams = new List<PostParamPair> ();
		if (data != null)
			postParams.AddRange (data);
		postParams.Add (new PostParamPair ("eventType", eventType));
		postParams.Add (new PostParamPair ("messageType", messageType));
		SocialNetworkApi sn_api = GameCore.getSocialNetworkApi ();
		sn_api.CallPHP ("statistics", postParams, delegate(string json_result ) {
			if (callback != null)
				callback (json_result);
		});
	}

	/// <summary>
	/// Runs synchronously despite the enumerator name: it reads the hero level from the session and
	/// sends the payment call without waiting for it.
	/// </summary>
	public void SendPaymentStatistics(uint itemId, ulong price, int count, string eventSuffix)
	{
		SendPaymentStatisticsEnumerator (itemId, price, count, eventSuffix);
	}
	
	private void SendPaymentStatisticsEnumerator(uint itemId, ulong price, int count, string eventSuffix)
	{
		uint heroLevel = GameCore.getSession().playerData.description.level;
		
		fb_SendPaymentStatistics(itemId, price, count, heroLevel, eventSuffix);	
	}
	
	/// <summary>
	/// Forwards the caller's data string unchanged to the connector's SendStatistics call.
	/// </summary>
	public void SendCustomEventStatisticsJS(string data)
	{
		connector.SNCall("SendStatistics", new object[] { data });
	}
	
	public delegate void TrackUserInfoCallback(List<PostParamPair> data);
		
	/// <summary>
	/// Static coroutine that needs a valid token. It queries the owner's birthday, sex and friend
	/// count and calls back with short pairs: "b" for the year, "g" for "m", "f" or "u", and "f"
	/// for the friend count. A request error or a parse failure logs and ends with no callback.
	/// </summary>
	public static IEnumerator TrackUserInfo(TrackUserInfoCallback callback)
	{
		yield return null;

				WWW www = new WWW ("https://graph.facebook.com/fql?q=SELECT+birthday_date,+sex,+friend_count+FROM+user+WHERE+uid+=+me()&access_token="+_token);
				yield return www;

				string birthyear = null;
				string gender = null;
				int friends_count = 0;
				if (String.IsNullOrEmpty(www.error))
				{
					try
					{
						JsonObject jo = Jayrock.Json.Conversion.JsonConvert.Import(www.text) as JsonObject;
						if (jo != null && jo.Contains("data"))
						{
							JsonArray arr = jo["data"] as JsonArray;
							if(arr != null && arr.Count != 0)
							{
								jo = arr[0] as JsonObject;
								if(jo != null)
								{
									var birthday = jo["birthday_date"] as string;
									if (!string.IsNullOrEmpty(birthday))
									{
										// Keeps the text after the last '/', so "MM/DD/YYYY"
										// yields "YYYY"; a value with no slash is kept whole.
										birthyear = birthday.Substring (birthday.LastIndexOf('/') + 1);
									}

									var sex = jo["sex"] as string;
									if (!string.IsNullOrEmpty(sex))
									{
										gender = sex.Equals("male") ? "m" : sex.Equals("female") ? "f" : "u";
									}

									// A missing friend_count casts to null, and ToInt32 then
									// throws; the catch below ends the coroutine.
									JsonNumber jn = (JsonNumber)jo["friend_count"];
									friends_count = jn.ToInt32();
								}
							}
						}
						
					}
					catch (Exception e)
					{
						Debug.LogError("Error while parsing json: " + e.Message);
						Debug.LogError("Stack trace: \n" + e.StackTrace);
						yield break;
					}
				}
				else
				{
					Debug.LogError("Error while ge user info: " + www.error);
					yield break;
				}

				// Year and gender are added only when found; the friend count is always sent, as 0
				// when the data array was empty.
				var data = new List<PostParamPair>();
				if (!string.IsNullOrEmpty(birthyear)) 
				{
					data.Add(new PostParamPair("b", birthyear));
				}
				if (!string.IsNullOrEmpty(gender))
				{
					data.Add(new PostParamPair("g", gender));
				}
				data.Add(new PostParamPair("f", friends_count.ToString()));
				if (callback != null)
				{
					callback(data);
				 }

	}
	
}
