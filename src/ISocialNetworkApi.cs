/*
 * Declares what a social-network backend must provide to the game: capability flags, currency and
 * price text, login, and many asynchronous operations. Each asynchronous operation reports its
 * outcome through the delegate passed as its last argument, not through a return value. An
 * implementation can report a feature through the IsSupported methods and can still accept a call
 * and do nothing with it.
 */
using System.Collections.Generic;

public interface ISocialNetworkApi
{
	bool Init();
    SharedTypes.MoneyType GetCurrency();
	SharedTypes.SocialNetworkOrPlatformIDs GetItemMallName();
	string GetIcon();
	bool IsSupportedExpX2();
	bool IsSupportedInvite();
	bool IsSupportedUserDefinedInvite();
	bool IsSupportedShare();
	bool IsSupportedRequest();
	bool IsSupportedDungeonInvite();
	/// <summary>
	/// Turns a whole-number price into display text; each implementation chooses its own unit text.
	/// </summary>
	string FormatPrice(int price);
	/// <summary>
	/// Reports the login outcome only by invoking one of the two actions, and only if the
	/// implementation does so.
	/// </summary>
	void Login(bool needRequestToken, System.Action onLoginSuccessCallback, System.Action onLoginFailedCallback);
	void Logout();
	void OnLoginSuccess(string newToken);
	void OnLoginCancell();
	void Auth(string version, string platform, authDelegate callback);
	void InviteFriends(string eventKey, List<string> snIdExcludes, inviteFriendsDelegate callback);
	void CheckInvites(List<string> snIds, checkInvitesDelegate callback);
	void Publish(string eventKey, string snId, string title, string text, string description, string image, List<PublishProperty> properties,
		List<PublishAction> actions, List<PublishProperty> stat_properties, publishDelegate callback);
	void PublishAchievement(string achievement, publishAchievementDelegate callback);
	void PublishLevel(int level, publishLevelDelegate callback);
	void PublishScore(int score, publishScoreDelegate callback);
	void PublishWins(int winsCount, publishWinsDelegate callback);
	/// <summary>
	/// Takes a callPHPDelegate, so the purchase result arrives as the same kind of string that
	/// CallPHP returns.
	/// </summary>
	void BuyItem(Loot.ItemDesc itemDesc, ulong price, int count, string context, callPHPDelegate callback);
	void AppRequestFriends(string eventKey, List<string> snIdExcludes, string title, string message, appRequestFriendsDelegate callback);
	void OpenAppRequestsPrompt(string messageType, string eventKey, List<string> snIds, string title, string message, string eventData, openAppRequestsPromptDelegate callback);
	void DeleteAppRequest(string eventKey);
	void OpenPaymentPrompt(Loot.ItemDesc itemDesc, ulong price, int count, openPaymentPromptDelegate callback);
	void OpenCreditsPrompt(openCreditsPromptDelegate callback);
	void GetUserData(getUserDataDelegate callback);
	void GetUserFriendsData(getUserFriendsDataDelegate callback);
	void GetUserAppFriendsId(getUserAppFriendsIdDelegate callback);
	/// <summary>
	/// methodName selects a server-side action, and postParams are sent as form fields.
	/// </summary>
	void CallPHP(string methodName, List<PostParamPair> postParams, callPHPDelegate callback);
	void SendStatisticsInfo(string eventType, string messageType, List<PostParamPair> data, callPHPDelegate callback);
	/// <summary>
	/// Takes no callback, so callers get no result back from it.
	/// </summary>
	void SendPaymentStatistics(uint itemId, ulong price, int count, string eventSuffix);
	void SendCustomEventStatisticsJS(string data);

    void OnSubscriptionCompleted();
    void OnSuccessPayment();
	void OnTutorialEnd();
}
