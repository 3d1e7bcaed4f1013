/*
 * Implements the social network and item store interfaces on a MonoBehaviour, reading the player's
 * profile from DalvetraBridge.Singleton. Server calls go through CallPHP, which appends the user
 * id and starts a shared request coroutine against callback.al.php; Auth and SendStatisticsInfo
 * both route through it. Friend invites, publishing and the app-requests prompt open the connect
 * form, wait 0.1 seconds in a coroutine, then hand the callback an empty or negative result.
 * Payments pass a product id to the bridge, and many other members return without doing anything.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Loot;
using SharedTypes;
using System.Globalization;

/// <summary>
/// Adapter for the games portal. Profile data comes from DalvetraBridge, while invites, requests,
/// publishing and dungeon invites only show the prompt to link a social network.
/// </summary>
class DalvetraApi : MonoBehaviour, ISocialNetworkApi, IItemsStoreApi
{
    /// <summary>
    /// Prefix used in two places: the callback script name becomes callback.al.php, and GetUserData
    /// turns a bridge user id of 42 into the id al42.
    /// </summary>
    const string _ABBR = "al";
    
    public DalvetraApi() {
    }

    public bool Init()
    {
        return true;
    }

    public SharedTypes.MoneyType GetCurrency()
    {
        return MoneyType.Crystal;
    }

    public SocialNetworkOrPlatformIDs GetItemMallName()
    {
        return SocialNetworkOrPlatformIDs.dalvetra;
    }

    public string GetIcon()
    {
        return "facebook";
    }

    //callbacks

    public string PHPCallbackScript { get { return string.Format("callback.{0}.php", _ABBR); } }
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

    /// <summary>
    /// Unlike the other capability checks, this one has a side effect: each call opens the connect
    /// form before reporting false.
    /// </summary>
    public bool IsSupportedDungeonInvite()
    {
        showConnectSocialNetworkDialog();
        return false;
    }

    public bool IsSupportedClientKontagentAPI()
    {
        return true;
    }

    /// <summary>
    /// Login always succeeds synchronously: needRequestToken is ignored, the user name is copied
    /// from the bridge, and the failure callback is not called.
    /// </summary>
    public void Login(bool needRequestToken, System.Action onLoginSuccessCallback, System.Action onLoginFailedCallback)
    {
        OnLoginSuccess(null);

        if (onLoginSuccessCallback != null) {
            onLoginSuccessCallback();
        }
    }

    public void Logout()
    {
        // Cleared here and filled by OnLoginSuccess, so the stored name reflects the most recent
        // login or logout.
        Tablet.snUserName = string.Empty;
    }

    public void OnLoginSuccess(string newToken)
    {
        // The token argument is ignored; Login passes null.
        Tablet.snUserName = DalvetraBridge.Singleton.GetUserName();
    }

    public void OnLoginCancel()
    {
    }

    public void Auth(string version, string platform, authDelegate callback)
    {
        // Six profile and version fields are posted; CallPHP then appends uid, so the server
        // receives seven fields under the method name auth, and its raw reply goes to callback.
        List<PostParamPair> postParams = new List<PostParamPair>()
        {
            new PostParamPair("name", DalvetraBridge.Singleton.GetUserName()),
            new PostParamPair("gender", DalvetraBridge.Singleton.GetGender().ToString()),
            new PostParamPair("avatar", DalvetraBridge.Singleton.GetAvatarUrl()),
            new PostParamPair("first_name", DalvetraBridge.Singleton.GetFirstName()),
            new PostParamPair("last_name", DalvetraBridge.Singleton.GetLastName()),
            new PostParamPair("version", version),
        };
        CallPHP("auth", postParams, (string phpResult) => { callback(phpResult); });

    }

    public void InviteFriends(string eventKey, List<string> excludeIds, inviteFriendsDelegate callback)
    {
        // Leaves full-screen mode before the coroutine starts, so the form opens in a window.
        Screen.fullScreen = false;
        StartCoroutine(InviteFriendsEnumerator(callback));
    }

    /// <summary>
    /// The callback runs a tenth of a second after the form opens and receives an empty list.
    /// Callers therefore see no invited ids, and they get the result later rather than during
    /// InviteFriends.
    /// </summary>
    public IEnumerator InviteFriendsEnumerator(inviteFriendsDelegate callback)
    {
        showConnectSocialNetworkDialog();
        yield return new WaitForSeconds(0.1f);
        if (callback != null) {
            callback(new List<string>());
        }
    }


    public void CheckInvites(List<string> snIds, checkInvitesDelegate callback)
    {
        return;
    }

    public void Publish(string eventKey, string snId, string title, string text, string description,
        string image, List<PublishProperty> properties, List<PublishAction> actions, List<PublishProperty> stat_properties, publishDelegate callback, bool postConfirm)
    {
        // Full-screen mode is dropped only when a post confirmation is requested.
        if (postConfirm) {
            Screen.fullScreen = false;
        }
        StartCoroutine(PublishEnumerator(eventKey, snId, title, text, description, image, properties, actions, callback));
    }

    public void Publish(SharingInfo info)
    {
        // Only sharing or achievement info is forwarded; otherwise nothing is shown and
        // SharingCallback is never invoked.
        if (info.isSharing || info.isAchievement) {
            Publish(info.EventKey, info.SocialNetworkID, info.Title, info.Text, info.Description, info.Image, info.Properties, info.Actions, info.StatProperties, info.SharingCallback, info.WallpostConfirmation);
        }
    }

    IEnumerator PublishEnumerator(string eventKey, string snId, string title, string text, string description,
        string image, List<PublishProperty> properties, List<PublishAction> actions, publishDelegate callback)
    {
        showConnectSocialNetworkDialog();
        yield return new WaitForSeconds(0.1f);
        if (callback != null) {
            // Reports "0" as the publish result once the form has been shown.
            callback("0");
        }
    }


    public void PublishAchievement(string achievement, publishAchievementDelegate callback)
    {
        return;
    }

    public void PublishLevel(int level, publishLevelDelegate callback)
    {
        return;
    }

    public void PublishOpenGraphActivity(string type, string euid, publishOpenGraphActivityDelegate callback, bool expl = false)
    {
        return;
    }

    public void PublishScore(int score, publishScoreDelegate callback)
    {
        return;
    }

    public void AppRequestFriends(string eventKey, List<string> snIdExcludes, string title, string message, appRequestFriendsDelegate callback)
    {
        return;
    }

    public void OpenAppRequestsPrompt(string messageType, string eventKey, List<string> snIds, string title, string message, string eventData, string uniqueTrackingTag, openAppRequestsPromptDelegate callback)
    {
        StartCoroutine(OpenAppRequestsPromptEnumerator(messageType, eventKey, snIds, title, message, eventData, callback));
    }

    IEnumerator OpenAppRequestsPromptEnumerator(string messageType, string eventkey, List<string> snIds, string title, string message, string eventData, openAppRequestsPromptDelegate callback)
    {
        showConnectSocialNetworkDialog();
        yield return new WaitForSeconds(0.1f);
        if (callback != null) {
            // Reports false with no recipient ids.
            callback(false, new List<string>());
        }
    }

    public void DeleteAppRequest(string eventKey)
    {
        return;
    }

    public void GetUserData(getUserDataDelegate callback)
    {
        if (callback != null) {
            // The id joins the prefix and the bridge user id. Online and app_user are both set to
            // true for the current player.
            callback(new SocialNetworkUserData(_ABBR + DalvetraBridge.Singleton.GetUserId()) {
                first_name = DalvetraBridge.Singleton.GetFirstName(),
                last_name = DalvetraBridge.Singleton.GetLastName(),
                nickname = DalvetraBridge.Singleton.GetUserName(),
                sex = DalvetraBridge.Singleton.GetGender(),
                photo = DalvetraBridge.Singleton.GetAvatarUrl(),
                online = true,
                app_user = true
            });
        }
    }

    public void GetUserFriendsData(getUserFriendsDataDelegate callback)
    {
        return;
    }

    public void GetUserAppFriendsId(getUserAppFriendsIdDelegate callback)
    {
        return;
    }

    public void CallPHP(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
    {
        // A null list is replaced so the uid can be appended. A non-null list is changed in place,
        // so a caller's own list gains the uid entry.
        if (postParams == null) {
            postParams = new List<PostParamPair>();
        }
        // The invariant culture keeps the uid text independent of the device locale.
        postParams.Add(new PostParamPair("uid", DalvetraBridge.Singleton.GetUserId().ToString(CultureInfo.InvariantCulture)));
        // The shared helper yields an enumerable, so its enumerator is run as a coroutine on this
        // component, and the result reaches callback later.
        StartCoroutine(SocialNetworkDefaultApi.CallPHPCommonEnumerable(null, PHPCallbackScript, methodName, postParams, callback).GetEnumerator());
    }

    public void SendStatisticsInfo(string eventType, string messageType, List<PostParamPair> data, callPHPDelegate callback)
    {
        if (data == null) {
            data = new List<PostParamPair>();
        }
        // Statistics posts end with eventType, then messageType, then the uid that CallPHP adds,
        // all sent under the method name statistics.
        data.Add(new PostParamPair("eventType", eventType));
        data.Add(new PostParamPair("messageType", messageType));

        CallPHP("statistics", data, callback);
    }

    public void SendPaymentStatistics(uint itemId, ulong price, int count, string eventSuffix)
    {
        return;
    }

    public void SendCustomEventStatisticsJS(string data)
    {
        return;
    }

    public void OnSubscriptionCompleted() { return; }
    public void OnSuccessPayment() { return; }
    public void OnTutorialEnd() { return; }

    public void InitSocialNetwork(Delegate callback) {
        SocialNetworkDefaultApi.InitSocialNetworkCommon(callback);
    }

    public void SendApplicationAdded(Dictionary<string, string> data) {
        SocialNetworkDefaultApi.SendApplicationAddedCommon(data);
    }

    public string FormatPrice(int price)
    {
        // A price of 5 becomes "$ 5".
        return "$ " + price;
    }

    public string FormatLocalPrice(int centPrice, uint itemId)
    {
        return ItemsStoreDefault.FormatLocalPriceCommon(centPrice, itemId, false);
    }

    public bool OpenPaymentPrompt(ItemDesc itemDesc, ulong price, int count, List<PostParamPair> postParams, bool isMobile, openPaymentPromptDelegate callback)
    {
        // The item's baseItemId is looked up in ItemId2ProductId to get the product id sent to the
        // bridge.
        string productId = Loot.CrystalPacks.ItemId2ProductId[itemDesc.baseItemId];
        // The player's client id serves as the transaction id, so every purchase by the same
        // player carries the same value.
        string transactionId = GameCore.getSession().playerData.description.clientId.ToString();
        DalvetraBridge.Singleton.Purchase(productId, transactionId);
        // True is returned right after the bridge call; price, count, postParams, isMobile and
        // callback are not used here.
        return true;
    }

    public bool IsSupportedMobilePayments()
    {
        return false;
    }

    public string FormatMobilePrice(uint itemId)
    {
        // IsSupportedMobilePayments returns false, and this method throws NotImplementedException
        // whenever it is called.
        throw new NotImplementedException();
    }

    void showConnectSocialNetworkDialog()
    {
        // Opens the connect form with a null argument. The invite, publish and app-request
        // coroutines and IsSupportedDungeonInvite all call it.
        Gui.FBActivateForm.show(null);
    }
}
