/*
 * Builds form-POST requests to a server-side callback script on the game canvas, and answers the
 * item store's questions about currency, capabilities and price formatting. Public entry points
 * either start a coroutine on this MonoBehaviour or go through the API returned by
 * GameCore.getSocialNetworkApi, whose CallPHP checks network availability before running
 * CallPHPEnumerator. CallPHPEnumerator picks a URL builder by action name (achievement,
 * checkinvite, delete_request, publish, buy or score). It then waits for a session descriptor to
 * complete, posts the form and hands the response text or error to the callback. Any other action
 * name goes to the shared SocialNetworkDefaultApi enumerable, with a "mode=https" pair added.
 * Because the requests run as coroutines owned by this component, stopping its coroutines on quit
 * also stops any request still in flight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Loot;
using Common;
using Common.Logger;
using Common.Statistics;
using Common.Statistics.Standalone;
using Network;
using Runes;
using RPG;
using SharedTypes;
using UnityEngine;

public class FacebookApi2 : MonoBehaviour, ISocialNetworkApi, IItemsStoreApi
{
    /// <summary>
    /// One static logger serves every instance; the request builders and CallPHPEnumerator log
    /// URLs, sends, responses and errors through it at Info level.
    /// </summary>
    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof (FacebookApi2));
    private string fb_canvas = "kingsbountylegions";
    private static openAppRequestsPromptDelegate openAppRequestsPromptEnumeratorCallback = null;
    private string longlivetoken = String.Empty;
    private bool _isInited;
    /// <summary>
    /// Set by InitSocialNetwork to the caller's callback and held on this component.
    /// </summary>
    protected Delegate _initDelegate;

    #region Implementations

    /// <summary>
    /// Script name passed to the shared fallback in CallPHPEnumerator; the per-action URL builders
    /// below write the same name into their URLs directly.
    /// </summary>
    public string PHPCallbackScript
    {
        get { return "callback.php"; }
    }

    public void FBInit()
    {
    }

    private SocialNetworkConnection fb_GetSessionDescription()
    {
        return null;
    }

    /// <summary>
    /// Copies every key/value pair into a form and posts it. The session string is appended
    /// straight after the script name, so it must already hold the start of the query string. The
    /// random value (0 to 1) makes each URL unique, so a cache cannot hand back an earlier
    /// response. Unity's WWW starts the request as soon as it is constructed.
    /// </summary>
    private WWW fb_GetAchievement(string session, List<PostParamPair> postParams)
    {
        var form = new WWWForm();
        foreach (var param in postParams)
        {
            form.AddField(param.key, param.value);
        }
        return new WWW(GameCore.gameCanvas + "callback.php" + session + "&action=achievement&rnd=" + UnityEngine.Random.value, form);
    }

    private WWW fb_GetThirdPartyRef(string session, List<PostParamPair> postParams)
    {
        var form = new WWWForm();
        foreach (var param in postParams)
        {
            form.AddField(param.key, param.value);
        }
        return new WWW(GameCore.gameCanvas + "callback.php" + session + "&action=thirdpartyref&rnd=" + UnityEngine.Random.value, form);
    }

    private WWW fb_GetDirectOpenGraph(string url, List<PostParamPair> postParams)
    {
        var form = new WWWForm();
        foreach (var param in postParams)
        {
            form.AddField(param.key, param.value);
        }
        return new WWW(url, form);
    }

    private WWW fb_GetAuth(string session, List<PostParamPair> postParams)
    {
        var authUrl = GameCore.gameCanvas + "callback.php" + session + "&action=auth&rnd=" + UnityEngine.Random.value;
        _log.Info("GetAuthURL: {0}", authUrl);

        var form = new WWWForm();
        foreach (var param in postParams)
        {
            form.AddField(param.key, param.value);
        }
        return new WWW(authUrl, form);
    }

    //Получение списка значимых полей от тех, от кого пришли приглашения
    private WWW fb_GetCheckInvite(string session, List<PostParamPair> postParams)
    {
        // Same URL pattern as fb_GetAchievement with action=checkinvite; the posted uids and
        // client_id come from CheckInvites.
        var form = new WWWForm();
        foreach (var param in postParams)
        {
            form.AddField(param.key, param.value);
        }
        return new WWW(GameCore.gameCanvas + "callback.php" + session + "&action=checkinvite&rnd=" + UnityEngine.Random.value, form);
    }

    private WWW fb_GetDeleteRequest(string session, List<PostParamPair> postParams)
    {
        // Posts the eventkey pair built by DeleteAppRequestEnumerator with action=delete_request.
        var form = new WWWForm();
        foreach (var param in postParams)
        {
            form.AddField(param.key, param.value);
        }
        return new WWW(GameCore.gameCanvas + "callback.php" + session + "&action=delete_request&rnd=" + UnityEngine.Random.value, form);
    }

    private WWW fb_GetPublish(string session, List<PostParamPair> postParams)
    {
        // Same pattern with action=publish; used by the "publish" branch of CallPHPEnumerator.
        var form = new WWWForm();
        foreach (var param in postParams)
        {
            form.AddField(param.key, param.value);
        }
        return new WWW(GameCore.gameCanvas + "callback.php" + session + "&action=publish&rnd=" + UnityEngine.Random.value, form);
    }

    private WWW fb_GetBuy(string session, List<PostParamPair> postParams)
    {
        // Same pattern with action=buy; the response text goes to the caller's callback whether or
        // not the request failed.
        var form = new WWWForm();
        foreach (var param in postParams)
        {
            form.AddField(param.key, param.value);
        }
        return new WWW(GameCore.gameCanvas + "callback.php" + session + "&action=buy&rnd=" + UnityEngine.Random.value, form);
    }

    private WWW fb_GetScore(string session, List<PostParamPair> postParams)
    {
        // Same pattern with action=score; the form holds the single "score" pair from
        // PublishScoreEnumerator.
        var form = new WWWForm();
        foreach (var param in postParams)
        {
            form.AddField(param.key, param.value);
        }
        return new WWW(GameCore.gameCanvas + "callback.php" + session + "&action=score&rnd=" + UnityEngine.Random.value, form);
    }

    private WWW fb_GetPHP(string method, string session, List<PostParamPair> postParams)
    {
        var form = new WWWForm();
        foreach (var param in postParams)
        {
            form.AddField(param.key, param.value);
        }
        return new WWW(GameCore.gameCanvas + "callback.php" + session + "&action=" + method + "&rnd=" + UnityEngine.Random.value, form);
    }

    private WWW fb_GetOpenGraphData(List<PostParamPair> postParams)
    {
        var ogPHPUrl = GameCore.gameCanvas + "og.fb.php" + "?query=1&rnd=" + UnityEngine.Random.value;
        var form = new WWWForm();
        foreach (var param in postParams)
        {
            form.AddField(param.key, param.value);
        }

        return new WWW(ogPHPUrl, form);
    }

    public bool Init()
    {
        return true;
    }

    /// <summary>
    /// Prices in this store are reported in crystals.
    /// </summary>
    public MoneyType GetCurrency()
    {
        return MoneyType.Crystal;
    }

    public SocialNetworkOrPlatformIDs GetItemMallName()
    {
        return SocialNetworkOrPlatformIDs.facebook;
    }

    public string GetIcon()
    {
        return "facebook";
    }

    /// <summary>
    /// The IsSupported* queries from here through IsSupportedDungeonInvite all return true.
    /// </summary>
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
        return true;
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
    /// The result depends on the device. On desktop the raw number is followed by an inline
    /// currency icon tag, e.g. 250 gives "250 &lt;image=...&gt;". On mobile the number is read as
    /// cents and shown as dollars.
    /// </summary>
    public string FormatPrice(int price)
    {
        if (!Tablet.isMobile)
        {
            return price + " <image=textures/interface/common/icons/real_30x30>";
        }
        // Integer division gives the dollars and the remainder gives the cents, with "00" padding
        // to two digits: 1999 gives "$19.99" and 5 gives "$0.05".
        return "$" + (price / 100) + "." + (price % 100).ToString("00");
    }

    /// <summary>
    /// Delegates to the shared store formatter, passing false as its flag.
    /// </summary>
    public string FormatLocalPrice(int centPrice, uint itemId)
    {
        return ItemsStoreDefault.FormatLocalPriceCommon(centPrice, itemId, false);
    }

    /// <summary>
    /// Reports that mobile payments are unsupported, although FormatMobilePrice below still
    /// delegates to the shared formatter.
    /// </summary>
    public bool IsSupportedMobilePayments()
    {
        return false;
    }

    public string FormatMobilePrice(uint itemId)
    {
        return ItemsStoreDefault.FormatMobilePriceCommon(itemId);
    }

    #endregion

    #region Login/out

    public void Login(bool needRequestToken, Action onLoginSuccessCallback, Action onLoginFailedCallback)
    {
    }

    public void Logout()
    {
    }

    public void OnLoginChange(string newToken)
    {
    }

    public void OnLoginSuccess(string newToken)
    {
    }

    public void OnLoginCancel()
    {
    }

    #endregion

    /// <summary>
    /// Sends "auth" with null post parameters. "auth" matches no named branch in CallPHPEnumerator,
    /// so the fallback replaces the null with a new list holding only "mode=https". The callback is
    /// skipped when null.
    /// </summary>
    public void Auth(string version, string platform, authDelegate callback)
    {
        var api = GameCore.getSocialNetworkApi();
        api.CallPHP("auth", null, (jsonResult) =>
        {
            if (callback != null)
            {
                callback.Invoke(jsonResult);
            }
        });
    }

    public void InviteFriends(string eventKey, List<string> snIdExcludes, inviteFriendsDelegate callback)
    {
        StartCoroutine(InviteFriendsEnumerator(eventKey, snIdExcludes, callback));
    }

    private IEnumerator InviteFriendsEnumerator(string eventKey, List<string> snIdExcludes, inviteFriendsDelegate callback)
    {
        yield return null;
        _log.Error("Called notimplemented method InviteFriendsEnumerator");
    }

    /// <summary>
    /// Forwards only ids that carry the "fb" prefix, with the prefix removed: ["fb123", "vk9",
    /// "fb45"] posts uids "123,45". An empty or prefix-free list posts an empty uids string, and a
    /// null list throws.
    /// </summary>
    public void CheckInvites(List<string> snIds, checkInvitesDelegate callback)
    {
        // Sized to the input count, which is the upper bound of kept ids.
        var snIdsFB = new List<string>(snIds.Count);
        foreach (var snId in snIds)
        {
            if (snId.StartsWith("fb"))
            {
                snIdsFB.Add(snId.Substring(2));
            }
        }

        // The client id comes from the current session's player description, so a session must
        // exist before this is called.
        var postparam = new List<PostParamPair>
                            {
                                new PostParamPair("client_id", GameCore.getSession().playerData.description.clientId.ToString()),
                                new PostParamPair("uids", string.Join(",", snIdsFB.ToArray()))
                            };
        var api = GameCore.getSocialNetworkApi();
        api.CallPHP("checkinvite", postparam, (jsonResult) =>
        {
            if (callback != null)
            {
                callback.Invoke(jsonResult);
            }
        });
    }

    public void AppRequestFriends(string eventKey, List<string> excludeIds, string title, string message, appRequestFriendsDelegate callback)
    {
        _log.Error("Called notimplemented method AppRequestFriends");
    }

    public void OpenAppRequestsPrompt(string messageType, string eventKey, List<string> snIds, string title, string message, string eventData, string uniqueTrackingTag, openAppRequestsPromptDelegate callback)
    {
        StartCoroutine(OpenAppRequestsPromptEnumerator(messageType, eventKey, snIds, title, message, eventData, uniqueTrackingTag, callback));
    }

    /// <summary>
    /// Maps a friend count to a statistics bucket token. For example, 7 gives "6_10_friends" and 50
    /// gives "50_friends". Zero, negatives and anything above 50 fall through to "unknown_friends".
    /// </summary>
    public string Statistics_FriendsCountToStringToken(int num)
    {
        var str = "unknown";
        if (num >= 1 && num <= 3)
        {
            str = "1_3";
        }
        else if (num >= 4 && num <= 5)
        {
            str = "4_5";
        }
        else if (num >= 6 && num <= 10)
        {
            str = "6_10";
        }
        else if (num >= 11 && num <= 20)
        {
            str = "11_20";
        }
        else if (num >= 21 && num <= 30)
        {
            str = "21_30";
        }
        else if (num >= 31 && num <= 40)
        {
            str = "31_40";
        }
        else if (num >= 41 && num <= 49)
        {
            str = "41_49";
        }
        else if (num == 50)
        {
            str = "50";
        }
        // The suffix is added in every case, including the unknown one.
        str = str + "_friends";
        return str;
    }

    private IEnumerator OpenAppRequestsPromptEnumerator(string messageType, string eventKey, List<string> snIds, string title, string message, string eventData, string uniqueTrackingTag, openAppRequestsPromptDelegate callback)
    {
        yield return null;
        _log.Error("Called notimplemented method OpenAppRequestsPromptEnumerator");
    }

    /// <summary>
    /// Starts the coroutine directly rather than through CallPHP, so the Tablet network check and
    /// disconnect dialog are skipped.
    /// </summary>
    public void DeleteAppRequest(string eventKey)
    {
        StartCoroutine(DeleteAppRequestEnumerator(eventKey));
    }

    /// <summary>
    /// This method has no yield, so it runs at once and returns the CallPHPEnumerator iterator,
    /// which StartCoroutine then drives. A null callback is passed, so the server response is only
    /// logged.
    /// </summary>
    private IEnumerator DeleteAppRequestEnumerator(string eventKey)
    {
        var postParams = new List<PostParamPair>();
        {
            postParams.Add(new PostParamPair("eventkey", eventKey));
        }
        return CallPHPEnumerator("delete_request", postParams, null);
    }

    public void Publish(string eventKey,
                        string snId,
                        string title,
                        string text,
                        string description,
                        string image,
                        List<PublishProperty> properties,
                        List<PublishAction> actions,
                        List<PublishProperty> stat_properties,
                        publishDelegate callback,
                        bool postConfirm)
    {
        StartCoroutine(PublishEnumerator(eventKey, snId, title, text, description, image, properties, actions, stat_properties, callback));
    }

    /// <summary>
    /// The three checks are independent, so one SharingInfo can trigger a wall post plus both open
    /// graph calls. The explicit call passes true for expl, and the implicit call uses the default
    /// false.
    /// </summary>
    public void Publish(SharingInfo info)
    {
        if (info.isSharing || info.isAchievement)
        {
            Publish(info.EventKey,
                    info.SocialNetworkID,
                    info.Title,
                    info.Text,
                    info.Description,
                    info.Image,
                    info.Properties,
                    info.Actions,
                    info.StatProperties,
                    info.SharingCallback,
                    info.WallpostConfirmation);
        }
        if (info.isExplicit)
        {
            PublishOpenGraphActivity(info.OpenGraphType, info.OpenGraphEventUID, info.OpenGraphCallback, true);
        }
        if (info.isImplicit)
        {
            PublishOpenGraphActivity(info.OpenGraphType, info.OpenGraphEventUID, info.OpenGraphCallback);
        }
    }

    private IEnumerator PublishEnumerator(string eventKey, string snId, string title, string text, string description, string image, List<PublishProperty> properties, List<PublishAction> actions, List<PublishProperty> stat_properties, publishDelegate callback)
    {
        yield return null;
        _log.Error("Called notimplemented method PublishEnumerator");
    }

    public void PublishAchievement(string achievement, publishAchievementDelegate callback)
    {
        StartCoroutine(PublishAchievementEnumerator(achievement, callback));
    }

    /// <summary>
    /// Builds the parameters immediately and returns the "achievement" iterator. On failure that
    /// branch hands the callback the error string instead of the response text.
    /// </summary>
    private IEnumerator PublishAchievementEnumerator(string achievement, publishAchievementDelegate callback)
    {
        var postParams = new List<PostParamPair> {new PostParamPair("achievement", achievement)};
        return CallPHPEnumerator("achievement", postParams, (jsonResult) =>
        {
            if (callback != null)
            {
                callback.Invoke(jsonResult);
            }
        });
    }

    public void PublishLevel(int level, publishLevelDelegate callback)
    {
        StartCoroutine(PublishLevelEnumerator(level, callback));
    }

    private IEnumerator PublishLevelEnumerator(int level, publishLevelDelegate callback)
    {
        yield return null;
    }

    public void PublishOpenGraphActivity(string type, string euid, publishOpenGraphActivityDelegate callback, bool expl = false)
    {
        StartCoroutine(publishOpenGraphActivityEnumerator(type, euid, callback, expl));
    }

    private IEnumerator publishOpenGraphActivityEnumerator(string type, string euid, publishOpenGraphActivityDelegate callback, bool expl = false)
    {
        _log.Error("Called notimplemented method publishOpenGraphActivityEnumerator");
        yield return null;
    }

    public void PublishScore(int score, publishScoreDelegate callback)
    {
        StartCoroutine(PublishScoreEnumerator(score, callback));
    }

    /// <summary>
    /// The score is sent as its decimal string in a single "score" pair, through the "score"
    /// branch, which reports either the text or the error string.
    /// </summary>
    private IEnumerator PublishScoreEnumerator(int score, publishScoreDelegate callback)
    {
        var postParams = new List<PostParamPair> {new PostParamPair("score", score.ToString())};
        return CallPHPEnumerator("score", postParams, (jsonResult) =>
        {
            if (callback != null)
            {
                callback.Invoke(jsonResult);
            }
        });
    }

    /// <summary>
    /// Dispatches on exact, case-sensitive action names. Each named branch polls its session
    /// descriptor until complete, builds the matching request, waits for it and logs the result.
    /// The branches differ in poll interval (0.05 or 0.1 seconds) and in what the callback
    /// receives.
    /// </summary>
    private IEnumerator CallPHPEnumerator(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
    {
        if (methodName == "achievement")
        {
            var session = fb_GetSessionDescription();
            // Polls rather than blocking, so the frame loop keeps running; the session's response
            // becomes the query part of the URL.
            while (!session.complete)
            {
                yield return new WaitForSeconds(0.05f);
            }
            var www = fb_GetAchievement(session.response, postParams);
            _log.Info("Send Achievement");
            // Yielding the WWW suspends the coroutine until the download finishes, so text and
            // error are valid after this line.
            yield return www;
            _log.Info("Error Achievement: {0}", www.error);
            _log.Info("Receive Achievement: {0}", www.text);
            // The callback gets the response text when error is null or empty, and the error
            // message otherwise.
            if (callback != null)
            {
                if (string.IsNullOrEmpty(www.error))
                {
                    callback.Invoke(www.text);
                }
                else
                {
                    callback.Invoke(www.error);
                }
            }
        }
        else if (methodName.Equals("checkinvite"))
        {
            var session = fb_GetSessionDescription();
            while (!session.complete)
            {
                yield return new WaitForSeconds(0.1f);
            }
            var www = fb_GetCheckInvite(session.response, postParams);
            _log.Info("Send Check Invite");
            yield return www;
            _log.Info("Receive Check Invite: {0}", www.text);
            if (callback != null)
            {
                callback.Invoke(www.text);
            }
        }
        else if (methodName.Equals("delete_request"))
        {
            var session = fb_GetSessionDescription();
            while (!session.complete)
            {
                yield return new WaitForSeconds(0.05f);
            }
            // No callback is invoked for delete_request; the outcome is only logged.
            var www = fb_GetDeleteRequest(session.response, postParams);
            _log.Info("Send Delete Request");
            yield return www;
            _log.Info("Error Delete Request: {0}", www.error);
            _log.Info("Receive Delete Request: {0}", www.text);
        }
        else if (methodName.Equals("publish"))
        {
            var session = fb_GetSessionDescription();
            while (!session.complete)
            {
                yield return new WaitForSeconds(0.1f);
            }
            var www = fb_GetPublish(session.response, postParams);
            _log.Info("Send Publish");
            yield return www;
            _log.Info("Receive Publish: {0}", www.text);
            if (callback != null)
            {
                callback.Invoke(www.text);
            }
        }
        else if (methodName.Equals("buy"))
        {
            // Polls every 0.1 seconds, like the checkinvite and publish branches.
            var session = fb_GetSessionDescription();
            while (!session.complete)
            {
                yield return new WaitForSeconds(0.1f);
            }
            var www = fb_GetBuy(session.response, postParams);
            _log.Info("Send Buy");
            yield return www;
            _log.Info("Receive Buy: {0}", www.text);
            _log.Info("Error Buy: {0}", www.error);
            if (callback != null)
            {
                callback.Invoke(www.text);
            }
        }
        else if (methodName == "score")
        {
            var session = fb_GetSessionDescription();
            while (!session.complete)
            {
                yield return new WaitForSeconds(0.05f);
            }
            var www = fb_GetScore(session.response, postParams);
            _log.Info("Send Score");
            yield return www;
            _log.Info("Error Score: {0}", www.error);
            _log.Info("Receive Score: {0}", www.text);
            if (callback != null)
            {
                if (string.IsNullOrEmpty(www.error))
                {
                    callback.Invoke(www.text);
                }
                else
                {
                    callback.Invoke(www.error);
                }
            }
        }
        else
        {
            // The null case gets a fresh list. Otherwise the "mode" pair is added to the caller's
            // own list, so a list passed twice ends up with two "mode" entries.
            if (postParams == null)
            {
                _log.Info("postParams was null");
                postParams = new List<PostParamPair>();
            }
            postParams.Add(new PostParamPair("mode", "https"));
            // Re-yields each step of the shared enumerable so it runs inside this coroutine and on
            // this component's lifetime.
            foreach (var o in SocialNetworkDefaultApi.CallPHPCommonEnumerable(null, PHPCallbackScript, methodName, postParams, callback))
            {
                yield return o;
            }
        }
    }

    private void _onItemContext(ItemDesc itemDesc, string theName, ref string theValue, ref bool theResult)
    {
        ItemTooltipHelper.OnContextParam(itemDesc, null, null, null, theName, ref theValue, ref theResult);
    }

    private IEnumerator BuyItemEnumerator(ItemDesc itemDesc, ulong price, int count, string context, callPHPDelegate callback)
    {
        _log.Error("Called notimplemented method BuyItemEnumerator");
        yield return null;
    }

    public void BuyItem(ItemDesc itemDesc, ulong price, int count, string context, callPHPDelegate callback)
    {
        StartCoroutine(BuyItemEnumerator(itemDesc, price, count, context, callback));
    }

    private IEnumerator OpenPaymentPromptEnumerator(ItemDesc itemDesc, ulong price, int count, List<PostParamPair> postParams, bool isMobile, openPaymentPromptDelegate callback)
    {
        yield return null;
    }

    /// <summary>
    /// Returns true as soon as the coroutine is started, before any prompt result exists.
    /// </summary>
    public bool OpenPaymentPrompt(ItemDesc itemDesc, ulong price, int count, List<PostParamPair> postParams, bool isMobile, openPaymentPromptDelegate callback)
    {
        StartCoroutine(OpenPaymentPromptEnumerator(itemDesc, price, count, postParams, isMobile, callback));
        return true;
    }

    private IEnumerator GetUserDataEnumerator(getUserDataDelegate callback)
    {
        yield return null;
        _log.Error("Called notimplemented method GetUserDataEnumerator");
    }

    public void GetUserData(getUserDataDelegate callback)
    {
        StartCoroutine(GetUserDataEnumerator(callback));
    }


    private IEnumerator GetUserFriendsDataEnumerator(getUserFriendsDataDelegate callback)
    {
        yield return null;
        _log.Error("Called notimplemented method GetUserFriendsDataEnumerator");
    }

    public void GetUserFriendsData(getUserFriendsDataDelegate callback)
    {
        StartCoroutine(GetUserFriendsDataEnumerator(callback));
    }

    private IEnumerator FriendsGetAppUsersEnumerator(getUserAppFriendsIdDelegate callback)
    {
        yield return null;
        _log.Error("Called notimplemented method FriendsGetAppUsersEnumerator");
    }

    public void GetUserAppFriendsId(getUserAppFriendsIdDelegate callback)
    {
        StartCoroutine(FriendsGetAppUsersEnumerator(callback));
    }

    /// <summary>
    /// When a Tablet instance exists and reports no network, a disconnect dialog is shown and the
    /// method returns without calling the callback. When Tablet.instance is null, the request
    /// proceeds.
    /// </summary>
    public void CallPHP(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
    {
        if (Tablet.instance != null && !Tablet.instance.ExistNetwork)
        {
            GameCore.ShowDisconnectDialog(false, "MT_Template", Common.TextManager.Singleton.ParseAndFormat("MT_ConnectionAuthNoInternet"));
            return;
        }
        StartCoroutine(CallPHPEnumerator(methodName, postParams, callback));
    }

    #region Quit application

    /// <summary>
    /// Unity calls this on quit. The action given to QuitManager.TryDo stops every coroutine on
    /// this component, including pending requests and the page request loop, so their callbacks do
    /// not run.
    /// </summary>
    public void OnApplicationQuit()
    {
        Common.Utilities.QuitManager.TryDo(() =>
                                           {
                                               StopAllCoroutines();
                                           });
    }

    #endregion

    #region Kontagent stuff

    public void OnTutorialEnd()
    {
        StartCoroutine(OnTutorialEndEnumerator());
    }

    private IEnumerator OnTutorialEndEnumerator()
    {
        yield return null;
    }

    public void OnSubscriptionCompleted()
    {
    }

    public void OnSuccessPayment()
    {
    }

    #endregion

    #region Statistics

    /// <summary>
    /// Copies the caller's data into a new list first, so the "mode" pair added by the fallback
    /// never reaches the caller's list. The event type and message type are added after the
    /// caller's pairs.
    /// </summary>
    public void SendStatisticsInfo(string eventType, string messageType, List<PostParamPair> data, callPHPDelegate callback)
    {
        var postParams = new List<PostParamPair>();
        if (data != null)
        {
            postParams.AddRange(data);
        }
        postParams.Add(new PostParamPair("eventType", eventType));
        postParams.Add(new PostParamPair("messageType", messageType));
        var api = GameCore.getSocialNetworkApi();
        // "statistics" matches no named branch, so it is sent through the shared fallback.
        api.CallPHP("statistics", postParams, (jsonResult) =>
        {
            if (callback != null)
            {
                callback.Invoke(jsonResult);
            }
        });
    }

    public void SendPaymentStatistics(uint itemId, ulong price, int count, string eventSuffix)
    {
        SendPaymentStatisticsEnumerator(itemId, price, count, eventSuffix);
    }

    private void SendPaymentStatisticsEnumerator(uint itemId, ulong price, int count, string eventSuffix)
    {
        var level = GameCore.getSession().playerData.description.level;
    }

    /// <summary>
    /// The true flag makes every call to this method a compile error.
    /// </summary>
    [Obsolete("Use Common.Statistics.Standalone.Kontagent.Singleton.CustomEvent instead", true)]
    public void SendCustomEventStatisticsJS(string data)
    {
    }

    #endregion

    #region ISocialNetworkApi realizations

    /// <summary>
    /// Keeps the callback in _initDelegate before FBInit is called.
    /// </summary>
    public void InitSocialNetwork(Delegate callback)
    {
        _initDelegate = callback;
        FBInit();
    }

    public bool IsSupportedClientKontagentAPI()
    {
        return true;
    }

    /// <summary>
    /// The page request loop runs as a coroutine on this component, so it stops with the others in
    /// OnApplicationQuit.
    /// </summary>
    public void startPgrSending()
    {
        StartCoroutine(Kontagent.Singleton._PageRequest(null, Kontagent.PageRequestInterval));
    }

    public void SendApplicationAdded(Dictionary<string, string> data)
    {
    }

    /// <summary>
    /// Acts only on first start. ApplicationAdded receives the caller's data, and the custom event
    /// receives a separate one-pair list marking the first start platform.
    /// </summary>
    protected void _sendKontagentAPAEvent(string tag, string shortTag, List<PostParamPair> data)
    {
        if (Statistics.IsFirstStart)
        {
            var repackData = new List<PostParamPair> {new PostParamPair("st1", "FirstStartPlatform")};

            Common.Statistics.Standalone.Kontagent.Singleton.ApplicationAdded(tag, shortTag, data);
            Common.Statistics.Standalone.Kontagent.Singleton.CustomEvent(Statistics.FirstStartPlatform, repackData);
        }
    }

    #endregion
}
