/*
 * Implements the social-network interface for a guest player who has no social account, so most
 * social features are stubs that either show a connect dialog or answer after a short delay with
 * empty results. Login reports success at once, and the one-shot actions it stores are fired and
 * cleared later by OnLoginSuccess or OnLoginCancell. Authentication posts the device identifier to
 * the "auth" server action through the current social API's CallPHP. A captcha error reply opens a
 * captcha form, and ReAuth resends the request with the user's answer plus the stored session
 * token and instance fields. Server calls made through CallPHP run as a coroutine that posts form
 * fields and hands back either the response text or the error text.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Jayrock.Json;
using Jayrock.Json.Conversion;
using SharedTypes;

public class SocialNetworkGuestApi : MonoBehaviour, ISocialNetworkApi
{
    public string _prefix = "ga";

    /// <summary>
    /// One-shot actions set by Login; each runs at most once and is then nulled, and a second Login
    /// replaces both before they fire.
    /// </summary>
    private System.Action eventOnLoginSuccessOnce = null;
    private System.Action eventOnLoginCancelOnce = null;
    /// <summary>
    /// Handler saved by the public Auth so that ReAuth can resend with it; it is cleared once a
    /// non-captcha reply arrives while the captcha form is open.
    /// </summary>
    private authDelegate callback;
    /// <summary>
    /// Non-null while a captcha round is in progress; a later "captcha_wrong" reply refreshes this
    /// form instead of opening a new one.
    /// </summary>
    private Gui.CaptchaForm frmCapcha;
    /// <summary>
    /// Value taken from the "kbl_secure" field of a captcha reply and echoed back under the same
    /// key by ReAuth.
    /// </summary>
    private string phpsessid;
    /// <summary>
    /// Object read from the reply's "instance" field; ReAuth resends its string members as post
    /// fields.
    /// </summary>
    private JsonObject captcha_instanse;

    public bool Init()
    {
        return true;
    }

    public SharedTypes.MoneyType GetCurrency()
    {
        return MoneyType.Crystal;
    }

    public SharedTypes.SocialNetworkOrPlatformIDs GetItemMallName()
    {
        // Mobile builds use the android mall and all other builds use the facebook one, even
        // though no social account is used.
        if (Tablet.isMobile)
            return SocialNetworkOrPlatformIDs.android;
        else
            return SocialNetworkOrPlatformIDs.facebook;
    }

    public string GetIcon()
    {
        return "facebook";
    }

    public bool IsSupportedExpX2()
    {
        return true;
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
        // Opens the connect dialog as a side effect and then reports that the feature is
        // unavailable.
        showConnectSocialNetworkDialog();
        return false;
    }

    public string FormatPrice(int price)
    {
        // On mobile, price is in hundredths with a comma separator: 1999 gives "$19,99" and 5
        // gives "$0,05". Other builds show the raw number followed by an inline currency icon tag.
        if (Tablet.isMobile)
            return "$" + (price / 100).ToString() + "," + (price % 100).ToString("00");
        else
            return price.ToString() + " <image=textures/interface/common/icons/real_30x30>";
    }

    public void Login(bool needRequestToken, System.Action onLoginSuccessCallback, System.Action onLoginFailedCallback)
    {
        // needRequestToken is only logged here and does not change the flow.
        Tablet.Log("--> SocialNetworkGuestApi.Login( needRequestToken = " + (needRequestToken ? "true" : "false") + ")");
        eventOnLoginCancelOnce = onLoginFailedCallback;
        eventOnLoginSuccessOnce = onLoginSuccessCallback;
        // No network request is made; success is reported immediately through the tablet's handler
        // with a null token.
        Tablet.instance._SNFBCB_OnLoginSuccess(null);
    }

    public void Logout()
    {
        Tablet.snUserName = string.Empty;
        // If the login form is showing, logout is reported as a login cancel; otherwise the whole
        // application is restarted.
        if( Gui.LoginForm.isActiveForm)
		{
			Tablet.instance._SNFBCB_OnLoginCancel();
		}
		else
		{
        	GameCore.instance.RestartApplication("YES");			
		}    
    }

    public void OnLoginSuccess(string newToken)
    {
        // The token itself is never logged, only whether one was given.
        Tablet.LogFB(" -> GuestAPI.OnLoginSuccess: token='" + (string.IsNullOrEmpty(newToken) ? "null" : "***") + "'");
        if (eventOnLoginSuccessOnce != null)
        {
            eventOnLoginSuccessOnce();
            eventOnLoginSuccessOnce = null;
        }
    }

    public void OnLoginCancell()
    {
        Tablet.LogFB(" -> GuestAPI.OnLoginCancell");
        if (eventOnLoginCancelOnce != null)
        {
            eventOnLoginCancelOnce();
            eventOnLoginCancelOnce = null;
        }
    }

    /// <summary>
    /// Receives the fields collected by the captcha form and appends to that same list. Instance
    /// members with an empty name, or with a value that is not a non-empty string, are skipped
    /// because the cast to string yields null for other types. The request is then resent with the
    /// handler saved by the public Auth.
    /// </summary>
    private void ReAuth(List<PostParamPair> data)
    {
        if(!string.IsNullOrEmpty(phpsessid))
            data.Add(new PostParamPair("kbl_secure", phpsessid));

        if (captcha_instanse != null)
        {                
            foreach (var member in captcha_instanse)
            {
                var key = member.Name;
                var value = member.Value as string;
                if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
                    data.Add(new PostParamPair(key, value));
            }
        }

        Auth(data, callback);
    }

    /// <summary>
    /// Saves the handler for later captcha retries and sends a first request with no extra fields.
    /// </summary>
    public void Auth(string version, string platform, authDelegate callback)
    {
        this.callback = callback;
        Auth(null, callback);
    }

    private void Auth(List<PostParamPair> data, authDelegate callback)
    {
        // A new list is built so that appending the device identifier does not alter the caller's
        // list; the identifier always comes after any captcha fields.
        var param = new List<PostParamPair>();
        if (data != null)
            param.AddRange(data);
        param.Add(new PostParamPair("deviceUniqueIdentifier", SystemInfo.deviceUniqueIdentifier));
        var snApi = GameCore.getSocialNetworkApi();
        snApi.CallPHP("auth", param,
           delegate(string json_result)
           {
               OnAuthCallback(json_result, callback);
           }
           );

    }

    /// <summary>
    /// Runs a plain substring test before parsing, so only replies containing both "error" and
    /// "captcha" go down the captcha path. Any other reply, including other errors, is passed
    /// straight to the handler.
    /// </summary>
    public void OnAuthCallback(string json_result, authDelegate callback)
    {
        if (json_result.Contains("error") && json_result.Contains("captcha"))
        {
            try
            {
                JsonObject robj = JsonConvert.Import<JsonObject>(json_result);
                if (robj!= null && robj.Contains("error"))
                {
                    // All four keys must be present and the instance object must have members;
                    // otherwise the user sees an error and the app restarts when the dialog is
                    // closed.
                    if (robj.Contains("captcha_url") && robj.Contains("kbl_secure") && robj.Contains("instance") && (robj["instance"] as JsonObject).HasMembers)
                    {
                        var error = robj["error"] as string;
                        // The token and instance are stored before checking the error kind, so a
                        // later ReAuth always sends the values from the most recent reply.
                        phpsessid = robj["kbl_secure"] as string;
                        captcha_instanse = robj["instance"] as JsonObject;
                        if (error.Equals("captcha_needed"))
                        {
                            // The form calls ReAuth with the user's answer, which starts the next
                            // round of this same callback.
                            frmCapcha = Gui.CaptchaForm.show(
                                robj["captcha_url"] as string,
                                new Gui.CaptchaForm.authCallback(ReAuth)
                                );
                        }
                        else if (error.Equals("captcha_wrong"))
                        {
                            // On a wrong answer the existing form gets a new captcha image and a
                            // message is shown; the user retries through the same form.
                            if (frmCapcha != null)
                                frmCapcha.updateCaptcha(robj["captcha_url"] as string);
                            var msg = Gui.InfoMessageForm.show();
                            msg.init(Gui.InfoMessageForm.DialogMode.OkOnly, Gui.InfoMessageForm.BackType.Princess, null);
                            msg.setTitle("MT_CaptchaWrongCaption");
                            msg.setText("MT_CaptchaWrongText");
                        }
                    }
                    else
                    {
                        Debug.LogError("Not enough parameters for captcha");
                        var msg = Gui.InfoMessageForm.show();
                        msg.init(Gui.InfoMessageForm.DialogMode.OkOnly, Gui.InfoMessageForm.BackType.Princess,
                            delegate(Gui.InfoMessageForm.InfoButton button)
                            {
                                GameCore.instance.RestartApplication("YES");
                            }
                            );
                        msg.setTitle("MT_CaptchaNotEnoughParamCaption");
                        msg.setText("MT_CaptchaNotEnoughParamText");
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception while parsing or handling the reply ends with a message whose
                // button restarts the application.
                Debug.LogError("Can't convert answer to JSON\n" + ex.Message + "\n" + ex.StackTrace);
                var msg = Gui.InfoMessageForm.show();
                msg.init(Gui.InfoMessageForm.DialogMode.OkOnly, Gui.InfoMessageForm.BackType.Princess,
                    delegate(Gui.InfoMessageForm.InfoButton button)
                            {
                                GameCore.instance.RestartApplication("YES");
                            }
                            );
                msg.setTitle("MT_CaptchaNotDownloadedCaption");
                msg.setText("MT_CaptchaNotDownloadedText");
            }

        }        
        else
        {
            // A non-captcha reply after a captcha round closes the form and clears all captcha
            // state, so a later auth starts with no leftover token or fields.
            if (frmCapcha != null)
            {
                frmCapcha.close();
                frmCapcha = null;
                this.callback = null;
                this.phpsessid = null;
                this.captcha_instanse = null;
            }
            // This is the handler passed as an argument, not the saved field, so it still runs
            // after the field has been cleared above.
            if (callback != null)
                callback(json_result);
        }
    }

    public void CallPHP(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
    {
        // Without a network the disconnect dialog is shown and the callback is never invoked on
        // this path.
        if(Tablet.instance != null && !Tablet.instance.ExistNetwork) {
            GameCore.ShowDisconnectDialog(false, "MT_Template", Common.TextManager.Singleton.ParseAndFormat("MT_ConnectionAuthNoInternet"));
            return;
        }

        StartCoroutine(CallPHPEnumerator(methodName, postParams, callback));
    }

    IEnumerator CallPHPEnumerator(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
    {
        WWWForm form = new WWWForm();
        // Each pair becomes one form field, in list order.
        foreach (PostParamPair param in postParams)
            form.AddField(param.key, param.value);
        Debug.Log("Send PHP: " + GameCore.gameCanvas + "callback.ga.php?action=" + methodName + "&rnd=" + Random.value + "\n");
        // Random.value is called again here, so the value in the logged URL differs from the one
        // sent; the random part makes every request URL distinct.
        WWW wwwCallback = new WWW(GameCore.gameCanvas + "callback.ga.php?action=" + methodName + "&rnd=" + Random.value, form);
        Debug.Log("Send " + methodName + ".");
        yield return wwwCallback;
        Debug.Log("Error " + methodName + ": " + wwwCallback.error);
        Debug.Log("Receive " + methodName + ": " + wwwCallback.text);
        if (callback != null)
        {
            // Error text goes to the same callback as a normal response, so callers can only tell
            // the two apart by their content.
            if (string.IsNullOrEmpty(wwwCallback.error))
                callback(wwwCallback.text);
            else
                callback(wwwCallback.error);
        }
        yield break;
    }

    public void CheckInvites(List<string> snIds, checkInvitesDelegate callback)
    {

    }

    public void InviteFriends(string eventKey, List<string> excludeIds, inviteFriendsDelegate callback)
    {
        // The event key and excluded ids are ignored; the guest can invite no one.
        StartCoroutine(InviteFriendsEnumerator(callback));
    }

    public IEnumerator InviteFriendsEnumerator(inviteFriendsDelegate callback)
    {
        showConnectSocialNetworkDialog();
        // The callback is deferred by 0.1 seconds so it is never invoked before this call returns.
        yield return new WaitForSeconds(0.1f);
        if (callback != null)
        {
            callback(new List<string>());
        }
        yield break;
    }

    public void AppRequestFriends(string eventKey, List<string> excludeIds, string title, string message, appRequestFriendsDelegate callback)
    {

    }

    public void OpenAppRequestsPrompt(string messageType, string eventkey, List<string> snIds, string title, string message, string eventData, openAppRequestsPromptDelegate callback)
    {
        StartCoroutine(OpenAppRequestsPromptEnumerator(messageType, eventkey, snIds, title, message, eventData, callback));
    }

    IEnumerator OpenAppRequestsPromptEnumerator(string messageType, string eventkey, List<string> snIds, string title, string message, string eventData, openAppRequestsPromptDelegate callback)
    {
        showConnectSocialNetworkDialog();
        yield return new WaitForSeconds(0.1f);
        if (callback != null)
        {
            // Reports that the prompt did not succeed, with no recipients.
            callback(false, new List<string>());
        }
        yield break;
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

    public static string GetNewSNID(bool needPrefixGA)
    {
        return GetOldSNID(needPrefixGA);
    }

    public static string GetOldSNID(bool needPrefixGA)
    {
        // The identifier is the device's unique id, prefixed with "ga" when requested, so the new
        // and old forms are always equal.
        return (needPrefixGA ? "ga" : string.Empty) + SystemInfo.deviceUniqueIdentifier;
    }

    IEnumerator GetUserDataEnumerator(getUserDataDelegate callback)
    {
        // The delay makes the callback asynchronous, matching the other stub data calls.
        yield return new WaitForSeconds(0.1f);

        var snUID = GetOldSNID(true);
        // Builds a placeholder profile keyed by the "ga"-prefixed device id, with a name derived
        // from that same id and fixed default values.
        var userData = new SocialNetworkUserData(snUID);

        userData.first_name = "Player_" + SystemInfo.deviceUniqueIdentifier;
        userData.last_name = string.Empty;
        userData.sex = 2;
        userData.photo = string.Empty;
        userData.online = true;
        userData.inBattle = false;
        userData.inPatrolMode = false;
        userData.app_user = true;
        userData.client_id = 0;
        userData.level = 0;
        if (callback != null)
            callback(userData);
        yield break;
    }

    public void GetUserFriendsData(getUserFriendsDataDelegate callback)
    {
        StartCoroutine(GetUserFriendsEnumerator(callback));
    }

    IEnumerator GetUserFriendsEnumerator(getUserFriendsDataDelegate callback)
    {
        yield return new WaitForSeconds(0.1f);
        if (callback != null)
            callback(new List<SocialNetworkUserData>());
        yield break;
    }

    public void GetUserAppFriendsId(getUserAppFriendsIdDelegate callback)
    {
        StartCoroutine(GetUserAppFriendsIdEnumerator(callback));
    }

    IEnumerator GetUserAppFriendsIdEnumerator(getUserAppFriendsIdDelegate callback)
    {
        yield return new WaitForSeconds(0.1f);
        if (callback != null)
            callback(new List<string>());
        yield break;
    }

    public void Publish(string eventKey, string snId, string title, string text, string description, string image, List<PublishProperty> properties, List<PublishAction> actions, List<PublishProperty> stat_properties, publishDelegate callback)
    {
        StartCoroutine(
            PublishEnumerator(eventKey, snId, title, text, description, image, properties, actions, callback)
            );
    }

    IEnumerator PublishEnumerator(string eventKey, string snId, string title, string text, string description, string image, List<PublishProperty> properties, List<PublishAction> actions, publishDelegate callback)
    {
        // Always reports "0" after showing the connect dialog.
        showConnectSocialNetworkDialog();
        yield return new WaitForSeconds(0.1f);
        if (callback != null)
            callback("0");
        yield break;
    }

    public void OpenPaymentPrompt(Loot.ItemDesc itemDesc, ulong price, int count, openPaymentPromptDelegate callback)
    {
        // Needs an active session with loaded player data, since the client id is read from it.
        // Price, count and the given callback are not used; the server reply goes to the tablet's
        // item request handler.
        int client_id = GameCore.getSession().playerData.description.clientId;
        var param = new List<PostParamPair>();
        param.Add(new PostParamPair("item_id", itemDesc.baseItemId.ToString()));
        param.Add(new PostParamPair("client_id", client_id.ToString()));
        param.Add(new PostParamPair("soc_network_id", Common.Statistics.Statistics.SocialNetworkUserId));
        StartCoroutine(
            Tablet.MarketCallPHP("request_item_id", param,
                new callPHPDelegate(Tablet.ItemRequestCallback)
                )
            );
    }

    public void BuyItem(Loot.ItemDesc itemDesc, ulong price, int count, string context, callPHPDelegate callback)
    {

    }

    public void OnApplicationQuit()
    {
        // Stops pending server calls and delayed stub callbacks so that none of them runs during
        // shutdown.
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
        // Only "goal" events, compared ignoring case, are sent; any other type is dropped and its
        // callback is never called.
        if (!string.IsNullOrEmpty(eventType) && eventType.Equals("goal", System.StringComparison.InvariantCultureIgnoreCase))
        {
            var param = new List<PostParamPair>();
            if (data != null)
                param.AddRange(data);
            // The fixed fields are appended after the caller's data, so the server receives the
            // caller's fields first.
            param.Add(new PostParamPair("eventType", eventType));
            param.Add(new PostParamPair("messageType", messageType));
            param.Add(new PostParamPair("user", Common.Statistics.Statistics.SocialNetworkUserId));
            param.Add(new PostParamPair("deviceUniqueIdentifier", SystemInfo.deviceUniqueIdentifier));
            var snApi = GameCore.getSocialNetworkApi();
            snApi.CallPHP("statistics", param,
               delegate(string json_result)
               {                   
                   if (callback != null)
                       callback(json_result);
               }
               );
        }
    }

    public void SendPaymentStatistics(uint itemId, ulong price, int count, string eventSuffix)
    {

    }
    public void SendCustomEventStatisticsJS(string data)
    {

    }

    #region messagebox
    static Gui.InfoMessageForm.OnButtonClicked reAuthAfterLoadError = null;
    private void showConnectSocialNetworkDialog()
    {
        // Every unsupported social action in this class lands here to prompt the guest to connect
        // a real account.
        Gui.FBActivateForm.show(null);
    }

    static Gui.InfoMessageForm.OnButtonClicked onLoadingErrorOnce = null;
    #endregion
}
