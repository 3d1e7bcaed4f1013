using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using System.Collections;

public class SocialNetworkApi : MonoBehaviour {
	public GameObject SocialNetworkAPI;
	public enum SocialNetworkId
	{
		SocialNetworkDefault = 0,
		SocialNetworkFacebook = 1,
		SocialNetworkVKontakte = 2,
		SocialNetworkOdnoklassniki = 3,
		SocialNetworkKongregate = 4,
		SocialNetworkMoiMir = 5,
		SocialNetworkArmorGames = 6,
		SocialNetworkGuest = 7,
		SocialNetworkAvocado = 8,
		SocialNetworkNaszaKlasa = 9,
		SocialNetworkGameCenter = 10,
		SocialNetworksNumber = 11,
	};

	public ISocialNetworkApi activeSocialNetworkApi;
	private ISocialNetworkApi defaultSocialNetworkApi;
	private SocialNetworkId activeSocialNetworkId;

	public bool PostToWallWithConfirmation = true;

	// The player's local currency, for prices shown in it (ItemsStoreDefault.FormatLocalPriceCommon):
	// its title, local units per US dollar, and the rounding steps per unit. Unset, prices stay in SN.
	public string UserCurrencyTitle;
	public float USDExchangeInverseRate;
	public int UserCurrencyOffset;

	public static string GetPlatform()
	{
#if UNITY_IOS
		return "ios";
#elif UNITY_ANDROID
		if (VideoChip.isAmazon)
		    return "kindle";
		return "android";
#else
		return "web";
#endif
	}

	private static Dictionary<string, Graphics.Image> vAllocatedTextures = new Dictionary<string, Graphics.Image>();

	public static string GetDevice()
	{
		return Convert.ToInt32(SharedTypes.DEVICE_TYPE.DEVICE_TYPE_ANDROID).ToString();
	}

	public void InitSocialNetworkId(SocialNetworkId id, bool publishConfirmaion)
	{
		if(defaultSocialNetworkApi == null)
		{
			defaultSocialNetworkApi = SocialNetworkAPI.GetComponent<SocialNetworkDefaultApi>();
			if(defaultSocialNetworkApi == null)
				Debug.LogError("SocialNetworkDefault is Missing");
		}
		if (activeSocialNetworkId != id)
		{
			activeSocialNetworkId = id;
			activeSocialNetworkApi = GetSocialNetworkApi(activeSocialNetworkId);
			if(activeSocialNetworkApi == null)
				Debug.LogError("SocialNetwork is Missing");
		}
		PostToWallWithConfirmation = publishConfirmaion;
	}

	public SocialNetworkId GetSocialNetworkId()
	{
		return activeSocialNetworkId;
	}

	public bool Inited()
	{
		return (activeSocialNetworkId != SocialNetworkId.SocialNetworkDefault);
	}

	private ISocialNetworkApi GetSocialNetworkApi(SocialNetworkId id)
	{
		switch (id)
		{
		case SocialNetworkId.SocialNetworkDefault:
			Tablet.LogFB("SocialNetworkApi.GetSocialNetworkApi: result = NULL");
			return null;
		case SocialNetworkId.SocialNetworkFacebook:
			return SocialNetworkAPI.GetComponent<FacebookApi>();
		case SocialNetworkId.SocialNetworkGuest:
			return SocialNetworkAPI.GetComponent<SocialNetworkGuestApi>();
		case SocialNetworkId.SocialNetworkGameCenter:
			return SocialNetworkAPI.GetComponent<GameCenterApi>();
		default:
			return null;
		}
	}

	public bool Init()
	{
		if (activeSocialNetworkApi != null)
			return activeSocialNetworkApi.Init();
		return defaultSocialNetworkApi.Init();
	}

	public SharedTypes.MoneyType GetCurrency()
	{
		if (activeSocialNetworkApi != null)
			return activeSocialNetworkApi.GetCurrency();

		return defaultSocialNetworkApi.GetCurrency();
	}

	public SharedTypes.SocialNetworkOrPlatformIDs GetItemMallType()
	{
		if (activeSocialNetworkApi != null)
			return activeSocialNetworkApi.GetItemMallName();

		return defaultSocialNetworkApi.GetItemMallName();
	}

	public string GetIcon()
	{
		if (activeSocialNetworkApi != null)
			return activeSocialNetworkApi.GetIcon();

		return defaultSocialNetworkApi.GetIcon();
	}

	public bool IsSupportedExpX2()
	{
		if (activeSocialNetworkApi != null)
			return activeSocialNetworkApi.IsSupportedExpX2();
		return defaultSocialNetworkApi.IsSupportedExpX2();
	}

	public bool IsSupportedInvite()
	{
		if (activeSocialNetworkApi != null)
			return activeSocialNetworkApi.IsSupportedInvite();
		return defaultSocialNetworkApi.IsSupportedInvite();
	}

	public bool IsSupportedUserDefinedInvite()
	{
		if (activeSocialNetworkApi != null)
			return activeSocialNetworkApi.IsSupportedUserDefinedInvite();
		return defaultSocialNetworkApi.IsSupportedUserDefinedInvite();
	}

	public bool IsSupportedShare()
	{
		if (activeSocialNetworkApi != null)
			return activeSocialNetworkApi.IsSupportedShare();
		return defaultSocialNetworkApi.IsSupportedShare();
	}

	public bool IsSupportedRequest()
	{
		if (activeSocialNetworkApi != null)
			return activeSocialNetworkApi.IsSupportedRequest();
		return defaultSocialNetworkApi.IsSupportedRequest();
	}

	public bool IsSupportedDungeonInvite()
	{
		if (activeSocialNetworkApi != null)
			return activeSocialNetworkApi.IsSupportedDungeonInvite();
		return defaultSocialNetworkApi.IsSupportedDungeonInvite();
	}

	public string FormatPrice(int price)
	{
		if (activeSocialNetworkApi != null)
			return activeSocialNetworkApi.FormatPrice(price);
		return defaultSocialNetworkApi.FormatPrice(price);
	}

	public bool isNetworkAviable {
		get {
			return Tablet.isNetworkAviable;
		}
	}

	public void Login(bool needRequestToken, System.Action onLoginSuccessCallback, System.Action onLoginFailedCallback)
	{
		if (GameCore.socialNetworkID != SocialNetworkId.SocialNetworkGuest)
		{
            if (!isNetworkAviable)
            {
                if (onLoginFailedCallback != null)
                    onLoginFailedCallback();
                return;
            }
        }        
		if (activeSocialNetworkApi != null)
			activeSocialNetworkApi.Login(needRequestToken, onLoginSuccessCallback, onLoginFailedCallback);
	}

	public void Logout()
	{
		if (activeSocialNetworkApi != null)
			activeSocialNetworkApi.Logout();
	}

	public void OnLoginSuccess(string newToken)
	{
		if (activeSocialNetworkApi != null)
			activeSocialNetworkApi.OnLoginSuccess(newToken);
	}

	public void OnLoginCancell()
	{
		if (activeSocialNetworkApi != null)
			activeSocialNetworkApi.OnLoginCancell();
	}

	public void Auth(string version, string platform, authDelegate callback)
	{
		if (!isNetworkAviable)
			return;

		Tablet.ShowSpinText("IBMS_CALLPHP_AUTH");
		
		if (activeSocialNetworkApi != null) 
		{
			activeSocialNetworkApi.Auth(version, platform, callback);
		}
	}

	public void Auth(string version, authDelegate callback)
	{
		Auth(version, null, callback);
	}

	public void InviteFriends(string eventKey, List<string> snIdExcludes, inviteFriendsDelegate callback)
	{
		Screen.fullScreen = false;
		if (activeSocialNetworkApi != null)
			activeSocialNetworkApi.InviteFriends(eventKey, snIdExcludes, callback);
	}

	public void CheckInvites(List<string> snIds, checkInvitesDelegate callback)
	{
		if (activeSocialNetworkApi != null)
			activeSocialNetworkApi.CheckInvites(snIds, callback);
	}

	public void CheckInviteFriends(string eventKey, List<string> snIdExcludes, checkInvitesDelegate callback)
	{
		Screen.fullScreen = false;
		if (activeSocialNetworkApi != null)
			activeSocialNetworkApi.InviteFriends(eventKey, snIdExcludes, delegate(List<string> snIds) 
			{
				if(snIds != null)
					activeSocialNetworkApi.CheckInvites(snIds, callback);
				else if(callback != null)
					callback(null);
			});
	}

	public void Publish(string eventKey, string snId, string title, string text, string description, string image, List<PublishProperty> properties,
	                    List<PublishAction> actions, List<PublishProperty> stat_properties, publishDelegate callback)
	{
		if (PostToWallWithConfirmation)
			Screen.fullScreen = false;
		if (activeSocialNetworkApi != null)
			activeSocialNetworkApi.Publish(eventKey, snId, title, text, description, image, properties, actions, stat_properties, callback);
		else
			defaultSocialNetworkApi.Publish(eventKey, snId, title, text, description, image, properties, actions, stat_properties, callback);
	}

	public void PublishAchievement(string achievement, publishAchievementDelegate callback = null)
	{
		if (activeSocialNetworkApi != null)
			activeSocialNetworkApi.PublishAchievement(achievement, callback);
	}

	public void PublishLevel(int level, publishLevelDelegate callback = null)
	{
		if (activeSocialNetworkApi != null)
			activeSocialNetworkApi.PublishLevel(level, callback);
	}

	public void PublishScore(int score, publishScoreDelegate callback)
	{
		if (activeSocialNetworkApi != null)
			activeSocialNetworkApi.PublishScore(score, callback);
	}

	public void PublishWins(int winsCount, publishWinsDelegate callback)
	{
		if (activeSocialNetworkApi != null)
			activeSocialNetworkApi.PublishWins(winsCount, callback);
	}

	public bool BuyItem(Loot.ItemDesc itemDesc, ulong price, int count, string context, callPHPDelegate callback)
	{
		if (activeSocialNetworkApi != null)
		{
			activeSocialNetworkApi.BuyItem(itemDesc, price, count, context, callback);
			return true;
		}

		return false;
	}

	public bool AppRequestFriends(string eventKey, List<string> excludeIds,
			string title, string message, appRequestFriendsDelegate callback)
	{
		Screen.fullScreen = false;
		if (activeSocialNetworkApi != null)
		{
			activeSocialNetworkApi.AppRequestFriends(eventKey, excludeIds, title, message, callback);
			return true;
		}

		return false;
	}

	public bool OpenAppRequestsPrompt(string messageType, string eventKey, List<string> snIds,
			string title, string message, string eventData, openAppRequestsPromptDelegate callback)
	{
		Screen.fullScreen = false;

		if (activeSocialNetworkApi != null)
		{
			activeSocialNetworkApi.OpenAppRequestsPrompt(messageType, eventKey, snIds, title, message, eventData, callback);
			return true;
		}
		defaultSocialNetworkApi.OpenAppRequestsPrompt(messageType, eventKey, snIds, title, message, eventData, callback);
		return true;
	}

	public bool OpenAppRequestsPrompt(string messageType, string eventKey, string snId,
			string title, string message, openAppRequestsPromptDelegate callback)
	{
		List<string> snIds = new List<string>();
		snIds.Add(snId);
		return OpenAppRequestsPrompt(messageType, eventKey, snIds, title, message, null, callback);
	}

	public bool DeleteAppRequest(string eventKey)
	{
		if (activeSocialNetworkApi != null)
		{
			activeSocialNetworkApi.DeleteAppRequest(eventKey);
			return true;
		}

		return false;
	}

	public bool OpenPaymentPrompt(Loot.ItemDesc itemDesc, ulong price, int count, openPaymentPromptDelegate callback)
	{
		Screen.fullScreen = false;
		if (activeSocialNetworkApi != null)
		{
			activeSocialNetworkApi.OpenPaymentPrompt(itemDesc, price, count, callback);
			return true;
		}

		return false;
	}

	public bool OpenCreditsPrompt(openCreditsPromptDelegate callback)
	{
		Screen.fullScreen = false;
		if (activeSocialNetworkApi != null)
		{
			activeSocialNetworkApi.OpenCreditsPrompt(callback);
			return true;
		}

		return false;
	}

	public void GetUserData(getUserDataDelegate callback)
	{
		if (activeSocialNetworkApi != null)
			activeSocialNetworkApi.GetUserData(callback);
	}

	public void GetUserFriendsData(getUserFriendsDataDelegate callback)
	{
		if (activeSocialNetworkApi != null)
			activeSocialNetworkApi.GetUserFriendsData(callback);
	}

	public void GetUserAppFriendsId(getUserAppFriendsIdDelegate callback)
	{
		if (activeSocialNetworkApi != null)
			activeSocialNetworkApi.GetUserAppFriendsId(callback);
	}

	public void CallPHP(string methodName, List<PostParamPair> postParams, callPHPDelegate callback) {
		if (activeSocialNetworkApi != null){
			if (postParams == null) postParams = new List<PostParamPair>();
			
			PostParamPair platformPair = postParams.Find(delegate(PostParamPair postParam) {
				return postParam.key == "platform";
			});
			if (platformPair != null) { 
				platformPair.value = SocialNetworkApi.GetPlatform();
			} else {
				postParams.Add(new PostParamPair("platform", SocialNetworkApi.GetPlatform()));
			}
			
			PostParamPair devicePair = postParams.Find(delegate(PostParamPair postParam) {
				return postParam.key == "device";
			});
			if (devicePair != null) {
				devicePair.value = SocialNetworkApi.GetDevice();
			} else {
				postParams.Add(new PostParamPair("device", SocialNetworkApi.GetDevice()));
			}            
			
			PostParamPair versionPair = postParams.Find(delegate(PostParamPair postParam) {
				return postParam.key == "version";
			});
			if (versionPair != null) {
				versionPair.value = VersionNumber.getProtocolVersionString();
			} else {
				postParams.Add(new PostParamPair("version", VersionNumber.getProtocolVersionString()));
			}            

            PostParamPair versPair = postParams.Find(delegate( PostParamPair postParam ) {
                return postParam.key == "vers";
            } );
            if( versPair != null ) {
				versPair.value = VersionNumber.getVersionInt().ToString();
            } else {
				postParams.Add(new PostParamPair("vers", VersionNumber.getVersionInt().ToString() )); 
            }

            activeSocialNetworkApi.CallPHP(methodName, postParams, callback);
        } else { 
			Debug.LogError("SocialNetworkApi.CallPHP: ISNApi == NULL! ");
		}
	}

	private IEnumerator LoadAvatarEnumerator(string url, int sex, loadAvatarDelegate callback, bool usePadding, object param)
	{
		Graphics.Image image = new Graphics.Image();
		string cacheKey = url;

		if (activeSocialNetworkId == SocialNetworkId.SocialNetworkGameCenter)
		{
			//этот 'yield return null' нужен, чтобы метод был корутиной, и чтобы он мог быть остановлен StopAllCoroutines(), например при выходе
			yield return null;
			// GameCenter avatar
			Texture2D tex = OSXNative.SNGC_GetUserImage();
			if(tex == null)
			{
				OSXNative.LogStrE("GameCenter Avatar == NULL");
				image = _getFace(sex);
			}
			else
			{
				image = new Graphics.Image(tex);
			}
		}
		else
		{
            if (string.IsNullOrEmpty(url) || !url.StartsWith("http://") && !url.StartsWith("https://"))
			{
				image = _getFace(sex);
			}
			else
			{
                if ((url.Contains("cdn")) &&
                    (url.Contains(".kongregate.com/assets/")))
                {
                    url = "http://api" + url.Substring(url.IndexOf(".kongregate.com/assets/"));
                    url = url.Replace("/28x28/","/140x140/");
                }

				WWW www = new WWW(url);
				yield return www;		//ждём пока загрузится

				// WWW ругается по поводу gif, а нам все равно, нам нужен дефолтный без ошибок.
				if (!string.IsNullOrEmpty(www.error) || www.text.StartsWith("GIF89"))
				{
					image = _getFace(sex);
				}
				else
				{
					Texture2D tex = www.texture;
					if (usePadding)
					{
						image = _addPadding(tex);
						Destroy(tex);	//удаляем www.texture, вместо него используется тот что с padding'ом
					}
					else
					{
						image = new Graphics.Image(www.texture);
					}
				}		
			}			
		}

		vAllocatedTextures[cacheKey] = image;

		// CALLBACK
		if (callback != null)
			callback(param, image);
	}

    private Graphics.Image _getFace(int sex)
    {
        Graphics.Image tex = Gui.ResourceManager.Singleton.GetImage("textures/faces_avatars/face_" + (sex == 1 ? "female" : "male"));
        Graphics.Image img = _addPadding(tex.Texture as Texture2D);
        return img;
    }

    public Graphics.Image GetDefaultAvatar(int sex)
    {
        return this._getFace(sex);
    }

	public void LoadAvatar(string url, int sex, loadAvatarDelegate callback, bool usePadding, object param)
	{
		if (url == null)
            url = string.Empty;
		if (vAllocatedTextures.ContainsKey(url)) {

            Graphics.Image tex = vAllocatedTextures[url];
			// В callback не выделяем новую память - не указываем vAllocatedTextures[url] в качестве параметра, используем только сохраненный адрес указателя и его возвращаем
			if (callback != null)
				callback(param, tex);

		} else {
		
			StartCoroutine( LoadAvatarEnumerator(url, sex, callback, usePadding, param) );
		}
	}

	void OnApplicationQuit()
	{
		this.StopAllCoroutines();
	}

	public void OnTutorialEnd()
	{
		if (activeSocialNetworkApi != null)
			activeSocialNetworkApi.OnTutorialEnd();
	}
	
	public void SubscriptionCompleted()
	{
		if (activeSocialNetworkApi != null)
			activeSocialNetworkApi.OnSubscriptionCompleted();
	}

	public void OnSuccessPayment()
	{
		if (activeSocialNetworkApi != null)
			activeSocialNetworkApi.OnSuccessPayment();
	}

	public void SendStatisticsInfo(string eventType, string messageType, List<PostParamPair>data, callPHPDelegate callback)
	{
		Debug.Log(string.Format("SendStatisticsInfo: eventType[{0}], messageType[{1}]", eventType, messageType));
		switch (eventType.ToLower())
		{
			case "invitesent":
			{
				if (messageType.Equals("gift", StringComparison.OrdinalIgnoreCase))
				{
					PostParamPair toUser = data.Find(x => x.key == "recipient");
					string targetUserId = toUser != null ? toUser.value : null;
					
					toUser = data.Find(x => x.key.Equals("uniquetag", StringComparison.OrdinalIgnoreCase));
					string uniquetag = toUser != null ? toUser.value : null;
					
					if (!string.IsNullOrEmpty(targetUserId))
					{
						Common.Statistics.Standalone.Kontagent.Singleton.InviteSent(targetUserId, new List<PostParamPair>() { new PostParamPair("st1", messageType), new PostParamPair("u", uniquetag) } );
					}
				} else if (messageType.Equals("dungeon", StringComparison.OrdinalIgnoreCase))
				{
					PostParamPair toUsersParam = data.Find(x => x.key == "users");
					string toUsers = toUsersParam != null ? toUsersParam.value : null;
					
					toUsersParam = data.Find(x => x.key.Equals("uniquetag", StringComparison.OrdinalIgnoreCase));
					string uniquetag = toUsersParam != null ? toUsersParam.value : null;
					
					toUsersParam = data.Find(x => x.key == "st2");
					string st2 = toUsersParam != null ? toUsersParam.value : null;
					
					toUsersParam = data.Find(x => x.key == "st3");
					string st3 = toUsersParam != null ? toUsersParam.value : null;
					
					if (!string.IsNullOrEmpty(toUsers))
					{
						Common.Statistics.Standalone.Kontagent.Singleton.InviteSent(toUsers, new List<PostParamPair>() { new PostParamPair("st1", "Dungeon"), new PostParamPair("st2", st2), new PostParamPair("st3", st3), new PostParamPair("u", uniquetag) } );
					}
				}
			}
			break;

			case "inviteresponse":
			{
				if (messageType.Equals("gift", StringComparison.OrdinalIgnoreCase))
				{
					PostParamPair tmpPpair = data.Find(x => x.key.Equals("uniquetag", StringComparison.OrdinalIgnoreCase));
					string uniquetag = tmpPpair != null ? tmpPpair.value : null;
					
					if (!string.IsNullOrEmpty(uniquetag))
					{
						Common.Statistics.Standalone.Kontagent.Singleton.InviteResponse(uniquetag, new List<PostParamPair>() { new PostParamPair("st1", "Gift") } );
					}
				} else if (messageType.Equals("dungeon", StringComparison.OrdinalIgnoreCase))
				{
					PostParamPair tmpPpair = data.Find(x => x.key.Equals("uniquetag", StringComparison.OrdinalIgnoreCase));
					string uniquetag = tmpPpair != null ? tmpPpair.value : null;
					
					tmpPpair = data.Find(x => x.key == "st2");
					string st2 = tmpPpair != null ? tmpPpair.value : null;
					
					tmpPpair = data.Find(x => x.key == "st3");
					string st3 = tmpPpair != null ? tmpPpair.value : null;
					
					if (!string.IsNullOrEmpty(uniquetag))
					{
						Common.Statistics.Standalone.Kontagent.Singleton.InviteResponse(uniquetag, new List<PostParamPair>() { new PostParamPair("st1", "Dungeon"), new PostParamPair("st2", st2), new PostParamPair("st3", st3) } );
					}
				}
			}
			break;
			
			default:
			{
				if (activeSocialNetworkApi != null)
					activeSocialNetworkApi.SendStatisticsInfo(eventType, messageType, data, callback);
			}
			break;
		}
	}

	// itemId    - the identification number of the item we buy.
	// price     - the price of the one item unit
	// count     - how many items we buy.
	public void SendPaymentStatistics(uint itemId, ulong price, int count)
	{
		SendPaymentStatistics(itemId, price, count, string.Empty);
	}

    public void SendPaymentStatistics(uint itemId, ulong price, int count, string eventSuffix)
    {
        Debug.Log(string.Format("SendPaymentStatistics: itemID[{0}], price[{1}], count[{2}], suffix[{3}]", itemId, price, count, eventSuffix));

        Logic.LogicSession logicSession = GameCore.getSession();
        if (logicSession != null)
        {
            Loot.ItemDesc itemDesc = logicSession.itemsCollection.getItemDefaults(itemId);
            SharedTypes.ItemForCredits2 lotData = logicSession.playerData.itemsForCredits.getLotDataByItemId(itemId);
            if (lotData != null)
            {
                string eventName = itemId.ToString();
                if (string.IsNullOrEmpty(lotData.st1))
                {
                    if (string.IsNullOrEmpty(itemDesc.statName))
                        Debug.LogError("SendPaymentStatistics: StatName is not set for item[" + itemId + "," + itemDesc.name + "].");
                    else
                        eventName = itemDesc.statName;
                }
                else
                    eventName = lotData.st1;

                string subtype1 = lotData.st2;
                string subtype2 = lotData.st3;
                string value = price.ToString();
                string level = logicSession.playerData.description.level.ToString();
                string data = null;

                SendCustomEventStatisticsJS(eventName, eventSuffix + "BuyPrice", subtype1, subtype2, value, level, data);

                value = count.ToString();

                SendCustomEventStatisticsJS(eventName, eventSuffix + "BuyCount", subtype1, subtype2, value, level, data);
            }
            else
                Debug.LogError("SendPaymentStatistics: trying to buy illegal item [" + itemId + "].");
        }
    }

    public void SendLotteryBoxStatistics<T>(uint boxItemId, List<T> innerItems, List<PostParamPair> dataSubfields)
    {
        Logic.LogicSession logicSession = GameCore.getSession();
        if (logicSession != null)
        {
            string eventName = boxItemId.ToString();
            SharedTypes.ItemForCredits2 lotData = logicSession.playerData.itemsForCredits.getLotDataByItemId(boxItemId);
            if (lotData != null && !string.IsNullOrEmpty(lotData.st1))
                eventName = lotData.st1;

            System.Text.StringBuilder dataStr = new System.Text.StringBuilder("{");

            if (dataSubfields != null && dataSubfields.Count > 0)
            {
                foreach (var sub in dataSubfields)
                    dataStr.AppendFormat("{0}\"{1}\":\"{2}\"", dataStr.Length > 1 ? "," : string.Empty, sub.key, sub.value);
            }

            if (innerItems != null && innerItems.Count > 0)
            {
                bool isFirst = true;
                dataStr.AppendFormat("{0}\"items\":[", dataStr.Length > 1 ? "," : string.Empty);
                foreach (var item in innerItems)
                {
                    string itemStr = "[unknown_item]";

                    if (item is Gui.BoosterForm.BoosterCreature)
                    {
                        Gui.BoosterForm.BoosterCreature bc = (Gui.BoosterForm.BoosterCreature)(object)item;
                        itemStr = bc.creatureId.ToString();
                        DataStructs.ArmyUnit armyUnit = DataStructs.ArmyUnit.getDescByCreatureId(bc.creatureId);
                        if (armyUnit != null)
                            itemStr = armyUnit.name;
                        SharedTypes.ItemForCredits2 lotData2 = logicSession.playerData.itemsForCredits.getCreatureCorrespondedItemForClients(bc.creatureId);
                        if (lotData2 != null && !string.IsNullOrEmpty(lotData2.st1))
                            itemStr = lotData2.st1;
                    }
                    else if (item is Gui.LotteryBoxForm.LotteryBoxItem)
                    {
                        Gui.LotteryBoxForm.LotteryBoxItem lbi = (Gui.LotteryBoxForm.LotteryBoxItem)(object)item;
                        itemStr = lbi.itemId.ToString();
                        SharedTypes.ItemForCredits2 lotData2 = logicSession.playerData.itemsForCredits.getLotDataByItemId(lbi.itemId);
                        if (lotData2 != null && !string.IsNullOrEmpty(lotData2.st1))
                            itemStr = lotData2.st1;
                    }
                    else
                        throw new System.NotImplementedException("SendLotteryBoxStatistics doesn't work yet with [" + (item != null ? item.GetType().ToString() : "null") + "]");

                    dataStr.AppendFormat("{0}\"{1}\"", isFirst ? string.Empty : ",", itemStr);
                    isFirst = false;
                }
                dataStr.Append("]");
            }

            dataStr.Append("}");

            SendCustomEventStatisticsJS(eventName, "ItemBox", lotData != null ? lotData.st2 : string.Empty, lotData != null ? lotData.st3 : string.Empty, "1", logicSession.playerData.description.level.ToString(), dataStr.ToString());
        }
    }

	public void SendCustomEventStatisticsJS(string eventName, List<PostParamPair> optional)
	{
		Logic.LogicSession logicSession = GameCore.getSession();
		if (logicSession != null)
		{
			if(optional == null)
				optional = new List<PostParamPair>();

			PostParamPair prevData = optional.Find(x => x.key == "data");
			optional.Remove(prevData);
			if(prevData == null || string.IsNullOrEmpty(prevData.value) || prevData.value.Length < 3)
			{
				prevData = new PostParamPair("data", string.Format("{{\"clientId\":{0}}}", logicSession.playerData.description.clientId));
			}
			else if(!prevData.value.Contains("clientId"))
			{
				prevData.value = prevData.value.Insert(prevData.value.Length-1, string.Format(",\"clientId\":{0}", logicSession.playerData.description.clientId));
			}
			optional.Add(prevData);
		}
		
		Common.Statistics.Standalone.Kontagent.Singleton.CustomEvent(eventName, optional);
	}

	public void SendCustomEventStatisticsJS(string eventName, string subtype1, string subtype2, string subtype3, string value, string level)
	{
        SendCustomEventStatisticsJS(eventName, subtype1, subtype2, subtype3, value, level, null);
	}

    public void SendCustomEventStatisticsJS(string eventName, string subtype1, string subtype2, string subtype3, string value, string level, string data)
	{
		if (!string.IsNullOrEmpty(eventName))
		{
			List<PostParamPair> optional = new List<PostParamPair>();
			
			if(!string.IsNullOrEmpty(subtype1))
				optional.Add(new PostParamPair("subtype1", subtype1));
			if(!string.IsNullOrEmpty(subtype2))
				optional.Add(new PostParamPair("subtype2", subtype2));
			if(!string.IsNullOrEmpty(subtype3))
				optional.Add(new PostParamPair("subtype3", subtype3));
			
			if(!string.IsNullOrEmpty(value))
				optional.Add(new PostParamPair("value", value));
			
			if(!string.IsNullOrEmpty(level))
				optional.Add(new PostParamPair("level", level));
			
			if(!string.IsNullOrEmpty(data))
				optional.Add(new PostParamPair("data", data));			
			
			SendCustomEventStatisticsJS(eventName, optional);
		}
		else
		{
			throw new ArgumentNullException("eventName", "SendCustomEventStatisticsJS: Event name could not be Null!");
		}
	}
	
	private int _nextPow2(int x)
	{
		x--;
		x |= x >> 1;
		x |= x >> 2;
		x |= x >> 4;
		x |= x >> 8;
		x |= x >> 16;
		return x + 1;
	}

	private Graphics.Image _addPadding(Texture2D texture)
	{
		if (texture != null)
		{
			int rectW = _nextPow2(texture.width);
			int rectH = _nextPow2(texture.height);

			Color[] colors = texture.GetPixels(0);
			Texture2D padded = new Texture2D(rectW, rectH, TextureFormat.ARGB32, false);
			padded.SetPixels(0, 0, texture.width, texture.height, colors);
			padded.Apply();
            return new Graphics.Image(padded) { Rect = new Geom2d.Rect(0, padded.height - texture.height, texture.width, texture.height) };
		}
        return new Graphics.Image();
	}
}
