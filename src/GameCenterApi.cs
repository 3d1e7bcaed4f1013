/*
 * Signs in through the native plugin and answers ISocialNetworkApi. Login stores two one-shot
 * callbacks and then tells Tablet.instance whether the plugin has a player. The stored callbacks
 * run only when OnLoginSuccess or OnLoginCancell is called, and each is cleared after it runs.
 * Auth and any other server call go through CallPHP, which runs a coroutine on this component that
 * posts a form and hands back the body or the error text. Friends, invites and publishing answer
 * at once with empty lists, false or "0"; several members do nothing and never call their
 * callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SharedTypes;

/// <summary>
/// Game Center sign-in through the native plugin (OSXNative). The player is the Game Center
/// player the plugin reports; without one the login fails. Social features report empty results,
/// and server calls go to the game canvas's callback.gc.php.
/// </summary>
public class GameCenterApi : MonoBehaviour, ISocialNetworkApi
{
    /// <summary>
    /// The prefix names the server script ("callback.gc.php") and starts the user id that
    /// GetUserData builds.
    /// </summary>
    public string _prefix = "gc";

    /// <summary>
    /// Each field holds one pending login callback. The matching On... method runs it and sets it
    /// to null, so a second report does not call it again.
    /// </summary>
    private System.Action eventOnLoginSuccessOnce = null;
    private System.Action eventOnLoginCancelOnce = null;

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
        return SocialNetworkOrPlatformIDs.apple;
    }

    public string GetIcon()
    {
        return "gamecenter";
    }

    public bool IsSupportedExpX2() { return false; }
    public bool IsSupportedInvite() { return false; }
    public bool IsSupportedUserDefinedInvite() { return false; }
    public bool IsSupportedShare() { return false; }
    public bool IsSupportedRequest() { return false; }
    public bool IsSupportedDungeonInvite() { return false; }

    /// <summary>
    /// Expects a non-negative price in hundredths, as the guest network: 1999 gives "$19,99".
    /// </summary>
    public string FormatPrice(int price)
    {
        // 1999 / 100 is 19 and 1999 % 100 is 99, giving "$19,99". The "00" format pads the cents,
        // so 5 gives "$0,05".
        return "$" + (price / 100).ToString() + "," + (price % 100).ToString("00");
    }

    /// <summary>
    /// Game Center has no token: the login succeeds when the plugin reports a player.
    /// </summary>
    public void Login(bool needRequestToken, System.Action onLoginSuccessCallback, System.Action onLoginFailedCallback)
    {
        // The callbacks are stored before Tablet is told the outcome, so they are already in place
        // if the report comes straight back.
        eventOnLoginCancelOnce = onLoginFailedCallback;
        eventOnLoginSuccessOnce = onLoginSuccessCallback;
        // A null or empty id from the plugin means no signed-in player, and it is reported as a
        // cancel.
        if (string.IsNullOrEmpty(OSXNative.SNGC_GetSNUID()))
            Tablet.instance._SNFBCB_OnLoginCancel();
        else
            Tablet.instance._SNFBCB_OnLoginSuccess(null);
    }

    public void Logout()
    {
        // Logging out clears the shown name and reports a cancel. That call reaches the pending
        // failure callback only if OnLoginCancell follows.
        Tablet.snUserName = string.Empty;
        Tablet.instance._SNFBCB_OnLoginCancel();
    }

    public void OnLoginSuccess(string newToken)
    {
        // The name is read before the callback runs, so the callback already sees
        // Tablet.snUserName set.
        Tablet.snUserName = OSXNative.SNGC_GetUserName();
        if (eventOnLoginSuccessOnce != null)
        {
            eventOnLoginSuccessOnce();
            eventOnLoginSuccessOnce = null;
        }
    }

    public void OnLoginCancell()
    {
        if (eventOnLoginCancelOnce != null)
        {
            eventOnLoginCancelOnce();
            eventOnLoginCancelOnce = null;
        }
    }

    public void Auth(string version, string platform, authDelegate callback)
    {
        var param = new List<PostParamPair>();
        param.Add(new PostParamPair("uid", OSXNative.SNGC_GetSNUID()));
        param.Add(new PostParamPair("name", OSXNative.SNGC_GetUserName()));
        param.Add(new PostParamPair("version", version));
        param.Add(new PostParamPair("platform", platform));
        // The server's text, or the error text, goes to callback unchanged. A null callback just
        // drops it.
        CallPHP("auth", param, delegate(string json_result)
        {
            if (callback != null)
                callback(json_result);
        });
    }

    public void CallPHP(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
    {
        // The coroutine runs on this MonoBehaviour, so the callback arrives on a later frame after
        // the request completes.
        StartCoroutine(CallPHPEnumerator(methodName, postParams, callback));
    }

    IEnumerator CallPHPEnumerator(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
    {
        WWWForm form = new WWWForm();
        // postParams must not be null, because the foreach would throw inside the coroutine and
        // the callback would never run.
        foreach (PostParamPair param in postParams)
            form.AddField(param.key, param.value);
        // The URL is the canvas string followed directly by
        // "callback.gc.php?action=<method>&rnd=<0..1>". For example, "auth" gives
        // "...callback.gc.php?action=auth&rnd=0.42". The random value makes each request URL
        // differ.
        WWW wwwCallback = new WWW(GameCore.gameCanvas + "callback." + _prefix + ".php?action=" + methodName + "&rnd=" + Random.value, form);
        // Yielding the WWW resumes the coroutine once the request has finished, with or without an
        // error.
        yield return wwwCallback;
        if (callback != null)
        {
            // As in the guest network, error text goes to the same callback parameter as the body.
            if (string.IsNullOrEmpty(wwwCallback.error))
                callback(wwwCallback.text);
            else
                callback(wwwCallback.error);
        }
    }

    /// <summary>
    /// This member does nothing and never calls its callback, so a caller waiting on it hears
    /// nothing.
    /// </summary>
    public void CheckInvites(List<string> snIds, checkInvitesDelegate callback) { }

    public void InviteFriends(string eventKey, List<string> snIdExcludes, inviteFriendsDelegate callback)
    {
        if (callback != null)
            callback(new List<string>());
    }

    public void Publish(string eventKey, string snId, string title, string text, string description, string image, List<PublishProperty> properties,
        List<PublishAction> actions, List<PublishProperty> stat_properties, publishDelegate callback)
    {
        // The callback always gets "0", whatever was asked to be published.
        if (callback != null)
            callback("0");
    }

    /// <summary>
    /// These members do nothing and never call their callbacks.
    /// </summary>
    public void PublishAchievement(string achievement, publishAchievementDelegate callback) { }
    public void PublishLevel(int level, publishLevelDelegate callback) { }
    public void PublishScore(int score, publishScoreDelegate callback) { }
    public void PublishWins(int winsCount, publishWinsDelegate callback) { }
    public void BuyItem(Loot.ItemDesc itemDesc, ulong price, int count, string context, callPHPDelegate callback) { }
    public void AppRequestFriends(string eventKey, List<string> snIdExcludes, string title, string message, appRequestFriendsDelegate callback) { }

    public void OpenAppRequestsPrompt(string messageType, string eventKey, List<string> snIds, string title, string message, string eventData, openAppRequestsPromptDelegate callback)
    {
        if (callback != null)
            callback(false, new List<string>());
    }

    public void DeleteAppRequest(string eventKey) { }

    /// <summary>
    /// No store behind Game Center here: the payment is reported as not made.
    /// </summary>
    public void OpenPaymentPrompt(Loot.ItemDesc itemDesc, ulong price, int count, openPaymentPromptDelegate callback)
    {
        if (callback != null)
            callback(false);
    }

    public void OpenCreditsPrompt(openCreditsPromptDelegate callback) { }

    public void GetUserData(getUserDataDelegate callback)
    {
        // The id is the prefix plus the plugin's player id: "gc" followed by that id. The last
        // name and photo are empty, and the other fields are fixed values.
        var userData = new SocialNetworkUserData(_prefix + OSXNative.SNGC_GetSNUID());
        userData.first_name = OSXNative.SNGC_GetUserName();
        userData.last_name = string.Empty;
        userData.sex = 2;
        userData.photo = string.Empty;
        userData.online = true;
        userData.app_user = true;
        if (callback != null)
            callback(userData);
    }

    public void GetUserFriendsData(getUserFriendsDataDelegate callback)
    {
        if (callback != null)
            callback(new List<SocialNetworkUserData>());
    }

    public void GetUserAppFriendsId(getUserAppFriendsIdDelegate callback)
    {
        if (callback != null)
            callback(new List<string>());
    }

    /// <summary>
    /// Statistics, payments and tutorial hooks do nothing here, and the callback passed to
    /// SendStatisticsInfo is never called.
    /// </summary>
    public void SendStatisticsInfo(string eventType, string messageType, List<PostParamPair> data, callPHPDelegate callback) { }
    public void SendPaymentStatistics(uint itemId, ulong price, int count, string eventSuffix) { }
    public void SendCustomEventStatisticsJS(string data) { }
    public void OnSubscriptionCompleted() { }
    public void OnSuccessPayment() { }
    public void OnTutorialEnd() { }
}
