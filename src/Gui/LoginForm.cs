/*
 * Runs the game's login screen. At start it restores a saved Facebook session or shows the
 * logged-out screen, and it lets the player start as a Game Center or guest player or link a
 * Facebook account. It chains server calls (checksnid, convertsnid, deletesnid through CallPHP) to
 * find, move or delete guest and Game Center accounts, then hands control to startup loading. Each
 * step starts the next from its callback, and the sequences share the fields _gaSnID, _gaLevel,
 * _gcLevel, _snApi and _userData. Static fields (instance, joint-mode flags, avatar, wait dialog)
 * outlive a single form instance, and tryShow must run before the form is used, because it calls
 * init.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Graphics;
using Common.Statistics.Standalone;
using Jayrock.Json;
using Jayrock.Json.Conversion;
using System.Text;

namespace Gui {

  public sealed class LoginForm : Form {
		private const string _resFolder= "login/";

		/// <summary>
		/// Used both by GetTypeName and by tryShow, which asks the form manager to activate the
		/// form under this name.
		/// </summary>
		public const string TypeName = "LoginForm";

		public override string GetTypeName(){
			return TypeName;
		}

		//-------------------------------------------------------------
		//									widget's
		//-------------------------------------------------------------
		#region widget
		[Widget.BindWidget("ancUpPanel")] AnchorWidget _ancUpPanel = null;

		/// <summary>
		/// Each field is tied to the widget named in its attribute; the handlers below use them
		/// without null checks, so they must be bound before init runs.
		/// </summary>
		[Widget.BindWidget("btnStartGame")] ButtonExWidget _btnStartGame = null;
		[Widget.BindWidget("btnLoginFB")] ButtonExWidget _btnLogin_FB = null;
		[Widget.BindWidget("btnStartGameHelp")] ButtonExWidget _btnStartGameHelp = null;
		[Widget.BindWidget("btnLoginFBHelp")] ButtonExWidget _btnLoginFBHelp = null;
		[Widget.BindWidget("btnEula")] ButtonExWidget _btnEula = null;

		[Widget.BindWidget("btn_reload")] ButtonExWidget _btn_reload = null;	

		/// <summary>
		/// Its position and size swap between the _vMsgPos0/_vMsgSize0 and _vMsgPos1/_vMsgSize1
		/// layouts depending on login state.
		/// </summary>
		[Widget.BindWidget("txtMessage")] public RichTextWidget _txtMessage = null;
		[Widget.BindWidget("waitAnim")] AnimationWidget _waitAnim = null;
		[Widget.BindWidget("icon")] ImageWidget _iconAvatar = null;

		[Widget.BindWidget("btnLogo1c")] ButtonExWidget _btnLogo1c = null;
		[Widget.BindWidget("btnLogoTeltavik")] ButtonExWidget _btnLogoTeltavik = null;
		[Widget.BindWidget("btnLogoFenbenix")] ButtonExWidget _btnLogoFenbenix = null;
		#endregion

		/// <summary>
		/// Holds the migration dialog only while its avatar may still arrive; MoveGuestToGC and
		/// DeleteGuestAndStartGC clear it when the player picks a button.
		/// </summary>
		MigrationGameCenter _migrateForm = null;

		#region Constructs
		/// <summary>
		/// Reset runs only when the runtime type is exactly LoginForm.
		/// </summary>
		public LoginForm() {
	    if (GetType()==typeof(LoginForm)) {
				Reset();
			}
		}
		#endregion Constructs

		#region OnButtonEvent
		/// <summary>
		/// Only clicks are handled, and the button is found by reference. What a button does
		/// depends on _snID and _isJointMode: after SetLogout _snID is GameCenter, and after a
		/// Facebook login it is Facebook, so the cases below match those two screen states.
		/// </summary>
		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam) {
	    base.OnButtonEvent(theButton, theEvent, theParam);
	    if (theEvent != ButtonEvent.Click) {
				return;
			}
			
			// Reload closes and recreates the whole form, so nothing else may run on this instance
			// afterwards.
			if (_btn_reload == theButton) {
				Reload();
				return;
			} else if (_btnLogin_FB == theButton) {
				var snName = GameCore.getSocialNetworkApi().GetSocialNetworkId();
				switch (_snID) {
				case SocialNetworkApi.SocialNetworkId.SocialNetworkDefault:
  	      Debug.LogError("... _snID - DEFAULT:");
					break;
				// Logged-out state: in joint mode this button leaves joint mode and rebuilds the
				// logged-out screen; otherwise it starts a Facebook login that asks for a token.
				case SocialNetworkApi.SocialNetworkId.SocialNetworkGameCenter:
					if(_isJointMode) {
						_isJointMode = false;
						OSXNative.SNGC_SetEnable(true);
						SetLogout();
					} else {
						LoginToFacebook(true);
					}
					break;
				// Facebook state: the button logs out through the API; no screen update happens
				// here.
				case SocialNetworkApi.SocialNetworkId.SocialNetworkFacebook:
  	      _snApi.Logout();
					break;
				default:
  	      Debug.LogError("... _snID - NOT SUPPORTED");
					break;
				}
			} else if (_btnStartGame == theButton) {
				switch (_snID) {
				case SocialNetworkApi.SocialNetworkId.SocialNetworkDefault:
  	      Debug.LogError("... _snID - DEFAULT:");
					break;
				// Logged-out state: in joint mode the start button links Facebook instead of
				// starting the game.
				case SocialNetworkApi.SocialNetworkId.SocialNetworkGameCenter:
					if(_isJointMode) {
						LoginToFacebook(true);
					} else {
						StartGame();
					}
					break;
				case SocialNetworkApi.SocialNetworkId.SocialNetworkFacebook:
					StartGame();
					break;
				default:
  	      Debug.LogError("... _snID - NOT SUPPORTED");
					break;
				}
			} else if (_btnStartGameHelp == theButton) {
				// The help text key depends on the state, on isEnableGC and on joint mode, so the
				// text matches the current label of the start button.
				switch (_snID) {
				case SocialNetworkApi.SocialNetworkId.SocialNetworkGameCenter:
					if (isEnableGC) {
						global::Tablet.ShowMsgDialof("LF_Title_Help_", _isJointMode ? "LF_Message_Help_LoginFB_JM" : "LF_Message_Help_PlayGC");
					}
					else {
						global::Tablet.ShowMsgDialof("LF_Title_Help_", _isJointMode ? "LF_Message_Help_LoginFB_JM" : "LF_Message_Help_PlayGA");
					}
					break;
				case SocialNetworkApi.SocialNetworkId.SocialNetworkFacebook:
					global::Tablet.ShowMsgDialof("LF_Title_Help_", "LF_Message_Help_PlayFB");
					break;
				default:
  	      Debug.LogError("... _snID - NOT SUPPORTED");
					break;
				}
			} else if (_btnLoginFBHelp == theButton) {
				switch (_snID) {
				case SocialNetworkApi.SocialNetworkId.SocialNetworkGameCenter:
					if (isEnableGC) {
						global::Tablet.ShowMsgDialof("LF_Title_Help_", _isJointMode ? "LF_Message_Help_LogoutFB_JM" : "LF_Message_Help_LoginFB");
					} else {
						global::Tablet.ShowMsgDialof("LF_Title_Help_", _isJointMode ? "LF_Message_Help_LogoutFB_JM" : "LF_Message_Help_LoginFB");
					}
					break;
				case SocialNetworkApi.SocialNetworkId.SocialNetworkFacebook:
					global::Tablet.ShowMsgDialof("LF_Title_Help_", "LF_Message_Help_LogoutFB");
					break;
				default:
  	      Debug.LogError("... _snID - NOT SUPPORTED");
					break;
				}
			} else if (_btnEula == theButton) {
				ShowEula();
			} else if (_btnLogo1c == theButton) {
				// Each logo button opens its fixed site link in the system browser.
				Application.OpenURL(url1C);
			} else if (_btnLogoTeltavik == theButton) {
				Application.OpenURL(urlTeltavik);
			} else if (_btnLogoFenbenix == theButton) {
				Application.OpenURL(urlFenbenix);
			}
		}
		#endregion OnButtonEvent

		//-------------------------------------------------------------
		//
		//-------------------------------------------------------------

		SocialNetworkApi.SocialNetworkId _snID = SocialNetworkApi.SocialNetworkId.SocialNetworkDefault;
		/// <summary>
		/// Session state for the current login attempt; SetLogout and OnClose clear it.
		/// </summary>
		SocialNetworkApi _snApi = null;
		SocialNetworkUserData _userData = null;
		/// <summary>
		/// Static, so the avatar survives recreation of the form. SetLogined(true) keeps the image
		/// already set on the icon instead of reassigning it.
		/// </summary>
		static Graphics.Image _userAvatar = null;

		#region static web site's
		static string urlTeltavik = "http://www.teltavik.example";
		static string urlFenbenix = "http://www.fenbenix.example";
		static string url1C = "http://www.1c.example";
		#endregion static web site's

		private void ShowEula() {
	    Gui.EulaForm.tryShow();
		}

		#region login FB
		/// <summary>
		/// needRequestToken is true for a button press and false when init restores a saved
		/// session. If no API is available after initialisation, the screen falls back to the
		/// logged-out state. Login then reports to OnLoginSuccess or OnLoginFailed.
		/// </summary>
		private void LoginToFacebook(bool needRequestToken) {
			global::Tablet.InitSocialNetwork(SocialNetworkApi.SocialNetworkId.SocialNetworkFacebook);

			_snApi = GameCore.getSocialNetworkApi();
			if (_snApi == null) {
	      UnityEngine.Debug.LogError("ERROR: LoginForm.SetAuthSuccess - _snApi = NULL!\n");
				SetLogout();
				return;
			}
			_snID = _snApi.GetSocialNetworkId();
			_snApi = GameCore.getSocialNetworkApi();
			_snApi.Login(needRequestToken, OnLoginSuccess, OnLoginFailed);			
		}

		private void OnLoginSuccess() {
			OnFacebookAuthSuccess();
		}

		private void OnLoginFailed() {
			SetLogout();
		}

		/// <summary>
		/// Runs after Facebook auth. It shows a wait animation with the narrow message layout and
		/// requests the user profile; _OnGetFacebookUserDataCallback continues the chain.
		/// </summary>
		private void OnFacebookAuthSuccess() {
			_txtMessage.Visible = true;
			if (_snID != SocialNetworkApi.SocialNetworkId.SocialNetworkFacebook) {
  	    Debug.Log("LoginForm -> OnFacebookAuthSuccess: wrong _snID = " + _snID + "\n");
				SetLogout();
				return;
			}

			_btnLogin_FB.Visible = false;
			_btnEula.Visible = false;
			_btnStartGame.Visible = false;
			_iconAvatar.Visible = false;
			_txtMessage.Position = _vMsgPos1;
			_txtMessage.Size = _vMsgSize1;
			_waitAnim.Visible = true;
			_waitAnim.Start();
			_txtMessage.TextId = "LF_Message_FBWait";

			_snApi.GetUserData(_OnGetFacebookUserDataCallback);
		}

		/// <summary>
		/// Stores the profile, builds the display name from first and last name, and then requests
		/// the avatar; _OnAvatarLoadedCallback finishes the login.
		/// </summary>
		private void _OnGetFacebookUserDataCallback(SocialNetworkUserData newUserData) {
			_userData = newUserData;
			
			global::Tablet.snUserName = _userData.first_name +" "+ _userData.last_name;
			
			// ANTIHACK: на клиенте есть настройка "количество неправильных сообщений после чего выдается Suspended".
			// При подключении нового аккаунта эта настройка сбрасывается, и Юзверь юзает чит-движки, сколь душе угодно.
			// Для противодействия: игрока нужно будет перелогинить, если ID аккаунта не совпал с предыдущим.
			var stored_uid = PlayerPrefs.GetString("fb_uid_prev", string.Empty);
			// With no stored id, or an id that differs from this account, eulaRead is cleared, so
			// StartGame will show the EULA before the game can start. The same account
			// reconnecting leaves eulaRead as it was.
			if (string.IsNullOrEmpty(stored_uid) || stored_uid != _userData.sn_uid) {
				global::Tablet.LogFB("connected the new user");
				PlayerPrefs.SetString("fb_uid_prev", _userData.sn_uid);
				PlayerPrefs.Save();
				EulaForm.eulaRead = false;
			} else {
				global::Tablet.LogFB("connected the previous user");
			}

			_snApi.LoadAvatar(_userData.photo, _userData.sex, _OnAvatarLoadedCallback, false, null);
		}

		/// <summary>
		/// Final step of the Facebook login chain: the avatar is kept statically and the logged-in
		/// screen is built with a fresh image.
		/// </summary>
		private void _OnAvatarLoadedCallback(System.Object param, Graphics.Image texture) {
			_userAvatar = texture;
			SetLogined(false);
		}

		/// <summary>
		/// Only the Facebook case builds the logged-in screen. For any other _snID it only stops
		/// the wait animation and shows the buttons. isReAuthorization true keeps the avatar
		/// already on the icon. In joint mode, reaching this screen starts moving the local account
		/// onto Facebook.
		/// </summary>
		private void SetLogined(bool isReAuthorization) {
			_waitAnim.Visible = false;
			_btnEula.Visible = EulaForm.eulaRead && ! _isJointMode;
			_btnLogin_FB.Visible = true;
			_btnStartGame.Visible = true;
			switch (_snID)
			{
			case SocialNetworkApi.SocialNetworkId.SocialNetworkFacebook:
				_txtMessage.Position = _vMsgPos1;
				_txtMessage.Size = _vMsgSize1;
				_waitAnim.Stop();
				_btnStartGame.TextId = "LF_Button_StartGame_FB";
				_btnLogin_FB.TextId = "LF_Button_LogoutFB";
				_btnStartGame.Enabled = true;
				_txtMessage.TextId = isUsedSystemAccount ? "LF_Message_UserInfoSA" : "LF_Message_UserInfo";
				_txtMessage.Format(global::Tablet.snUserName);
				_iconAvatar.Visible = true;
				// Saving "FACEBOOK" makes the next init restore this session silently through
				// LoginToFacebook(false).
				PlayerPrefs.SetString("login_sn", "FACEBOOK");
				PlayerPrefs.Save();
				if (!isReAuthorization) {
				  _iconAvatar.Image = _userAvatar;
				}
				
				if (_isJointMode) {
					MoveGCToFacebook();
				}
				
				break;
			}
		}

		//GAGA or GC
		String _gaSnID = String.Empty;
		/// <summary>
		/// _gaSnID is the local (guest or Game Center) account id under check or migration;
		/// _gaLevel and _gcLevel hold server-reported levels for the account choice dialogs.
		/// </summary>
		String _gaNewSnID = String.Empty;
		int _gaLevel = 0;
		int _gcLevel = 0;
		#endregion login FB


		#region logout
		/// <summary>
		/// Returns to the logged-out screen: it clears session fields and the saved login, and it
		/// leaves _snID at GameCenter, which is the state the button handlers expect. Button and
		/// message texts depend on isEnableGC and joint mode.
		/// </summary>
		private void SetLogout() {
			UnityEngine.Debug.Log("LoginForm: SetLogout\n");
			
			isUsedSystemAccount = false;
			_snApi = null;
			_userData = null;
			_snID = SocialNetworkApi.SocialNetworkId.SocialNetworkDefault;
			
			PlayerPrefs.SetString("login_sn", "NONE");
			PlayerPrefs.Save();

			_txtMessage.Visible = true;
			_btnLogin_FB.Visible = true;
			_btnStartGame.Visible = true;
			_snID = SocialNetworkApi.SocialNetworkId.SocialNetworkGameCenter;
			_waitAnim.Visible = false;
			_btnEula.Visible = EulaForm.eulaRead && ! _isJointMode;
			_txtMessage.Position = _vMsgPos0;
			_txtMessage.Size = _vMsgSize0;
			if (isEnableGC) {
				_btnStartGame.TextId = _isJointMode ? "LF_Button_LoginFB_JM"      : "LF_Button_StartGame_GC";
				_btnLogin_FB.TextId = _isJointMode ? "LF_Button_LogoutFB_JM"  : "LF_Button_LoginFB";
				_txtMessage.TextId = _isJointMode ? "LF_Message_NeedConnect_JM" : "LF_Message_NeedConnect_GC";
				if (_isGameCenterSessionDisable) {
					_txtMessage.TextId = "LF_Message_GCLoginCancelledMsg";
				}
			}
			else {
				_btnStartGame.TextId = _isJointMode ? "LF_Button_LoginFB_JM"      : "LF_Button_StartGame_GA";
				_btnLogin_FB.TextId = _isJointMode ? "LF_Button_LogoutFB_JM"  : "LF_Button_LoginFB";
				_txtMessage.TextId = _isJointMode ? "LF_Message_NeedConnect_JM" : "LF_Message_NeedConnect_GA";
			}
			_iconAvatar.Visible = false;
			// The flag is cleared before the login call, so a failed login, which calls SetLogout
			// again, does not start another automatic attempt.
			if (_isJointMode && _isJointModeFStart) {
				_isJointModeFStart = false;
				// если мы этого не делаем - открытие диалога может быть более медленным чем показ экрана login-а 
				// и юзер сможет под GA начать игру - что заблокит MoveGCToFacebook
				LoginToFacebook(true);
			}
		}
		#endregion logout

		#region migrate session
		/// <summary>
		/// Closes any wait dialog first, so an error or result message never sits under a spinner
		/// dialog; the message has only an OK button.
		/// </summary>
		public static void ShowMsgDialog(string titleTextID, params object[] msgList) {
			HideWaitDlg();
			
			InfoMessageForm _errDialog = InfoMessageForm.show();
			
			_errDialog.setText(msgList);
			_errDialog.init(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess, null, null);
			_errDialog.setTitle(titleTextID);
		}

		/// <summary>
		/// Static so that at most one wait dialog exists; ShowWaitDialog closes the previous one
		/// before opening another.
		/// </summary>
		private static InfoMessageForm _waitDlg = null;
		private static void ShowWaitDialog(string titleTextID, params object[] msgList) {
			if (_waitDlg != null) {
				_waitDlg.close();
			}
			_waitDlg = InfoMessageForm.show();
			_waitDlg.setText(msgList);
			_waitDlg.init(InfoMessageForm.DialogMode.NoAllButtons, InfoMessageForm.BackType.Princess, null, null);
			_waitDlg.setTitle(titleTextID);
		}

		private static void HideWaitDlg() {
			if (_waitDlg != null) {
				_waitDlg.close();
				_waitDlg = null;
			}
		}

		/// <summary>
		/// First step of joining a local account to Facebook. The local id is "gc" plus the Game
		/// Center user id when isEnableGC is set, otherwise the guest id from GetNewSNID. The
		/// server is asked whether that account exists.
		/// </summary>
		private void MoveGCToFacebook() {
			ShowWaitDialog("LF_Title_WaitCheckSNID", "LF_Message_WaitCheckSNID");

			_gaSnID = isEnableGC ? "gc" + OSXNative.SNGC_GetSNUID() : SocialNetworkGuestApi.GetNewSNID(true);

			List<PostParamPair> postParamList = new List<PostParamPair>();
			postParamList.Add(new PostParamPair("snid", _gaSnID));
	    _snApi.CallPHP("checksnid", postParamList, _checkGaIDCallback);
		}

		/// <summary>
		/// The local account must exist and be non-empty to continue: its level is saved and the
		/// Facebook id is checked next. Otherwise the join is cancelled.
		/// </summary>
		private void _checkGaIDCallback(string json_result) {
			bool isEmptyAccount; int level;
			if (_checkJsonSN(json_result, out isEmptyAccount, out level, true) && !isEmptyAccount) {
	      UnityEngine.Debug.LogWarning("Найден существующий "+ (isEnableGC ? "GAME_CENTER" : "GUEST") +" аккаунт 'snUID:" + _gaSnID + "': проверяем наличие FACEBOOK аккаунта\n");
				_gaLevel = level;

				List<PostParamPair> postParamList = new List<PostParamPair>();
				postParamList.Add(new PostParamPair("snid", _userData.sn_uid));
		    _snApi.CallPHP("checksnid", postParamList, _checkFBIDCallback);
			}
			else {
	      UnityEngine.Debug.LogError("Не найден "+ (isEnableGC ? "GAME_CENTER" : "GUEST") +" аккаунт 'snUID:" + _gaSnID + "': выход\n");
				_snActivateCancel();
			}
		}

		/// <summary>
		/// If the Facebook id has no account, the local account is converted directly. If it has
		/// one, the player chooses between the two, shown with both levels and the Facebook avatar.
		/// A failed check cancels the join.
		/// </summary>
		private void _checkFBIDCallback(string json_result) {
			bool isEmptyAccount; int level;
			if (_checkJsonSN(json_result, out isEmptyAccount, out level, true)) {
				if (isEmptyAccount) {
	        UnityEngine.Debug.LogWarning("Facebook аккаунт 'snUID:" + _userData.sn_uid + "' не найден: старт переноса аккаунта\n");
					List<PostParamPair> postParamList = new List<PostParamPair>();
					postParamList.Add(new PostParamPair("snid", _gaSnID));
			    _snApi.CallPHP("convertsnid", postParamList, _convertSnIDCallback);
				}
				else {
	        UnityEngine.Debug.LogWarning("Найден существующий Facebook аккаунт 'snUID:" + _userData.sn_uid + "': запрос у игрока\n");
					FBSelectAccountForm _formFBSelect = FBSelectAccountForm.show(_fbSelectFormAction);
					_formFBSelect.SetPlayerDataSN(_userData, level);
					_formFBSelect.SetPlayerDataLocal(
						isEnableGC ? OSXNative.SNGC_GetUserName() : "Player_" + SystemInfo.deviceUniqueIdentifier,
						_gaLevel,
						isEnableGC
					);
					_formFBSelect.SetAvatar(_userAvatar);
				}
			}
			else {
				_snActivateCancel();
			}
	    Debug.Log("_callResult: '" + json_result + "'\n");
		}

		/// <summary>
		/// Cancel returns to joint mode and logs out. Facebook keeps the existing Facebook account
		/// and converts nothing. Local converts the local account, as in the empty-account path.
		/// </summary>
		private void _fbSelectFormAction(FBSelectAccountForm form) {
			var formResult = form.FormResult;
			form.close();
      UnityEngine.Debug.Log("_fbSelectFormAction: result: " + formResult + "\n");
			switch (formResult) {
			case FBSelectAccountForm.FormResults.Cancel:
				_snActivateCancel();
				break;
			case FBSelectAccountForm.FormResults.Facebook:
				_snActivateSuccessFromSN();
				break;
			case FBSelectAccountForm.FormResults.Local:
				List<PostParamPair> postParamList = new List<PostParamPair>();
				postParamList.Add(new PostParamPair("snid", _gaSnID));
		    _snApi.CallPHP("convertsnid", postParamList, _convertSnIDCallback);
				break;
			}
		}

		/// <summary>
		/// Any successful status (0 or 1) counts as a completed conversion.
		/// </summary>
		private void _convertSnIDCallback(string json_result) {
      UnityEngine.Debug.Log("_convertSnIDCallback: result: " + json_result + "\n");
			bool isEmptyAccount; int level;
			if (_checkJsonSN(json_result, out isEmptyAccount, out level, true)) {
				_snActivateSuccessFromLoc();
			}
			else {
				_snActivateCancel();
			}
		}

		/// <summary>
		/// Restores joint mode, which _checkJsonSN clears on status 1, so after the logout the
		/// screen still offers joining.
		/// </summary>
		private void _snActivateCancel() {
			HideWaitDlg();
			_isJointMode = true;
			_snApi.Logout();
		}

		private void _snActivateSuccessFromSN() {
			HideWaitDlg();
			_isJointMode = false;
		}

		/// <summary>
		/// Ends joint mode after a successful move, tells the player, and clears the friends bar
		/// cache so it reloads for the merged account.
		/// </summary>
		private void _snActivateSuccessFromLoc() {
			HideWaitDlg();
			_isJointMode = false;
			ShowMsgDialog("LF_Title_Joint", "LF_Message_JointSuccess");
			if (GameCore.getFriendsBarCache() != null) {
				GameCore.getFriendsBarCache().Reset();
			}

			// На время выключаем диалог принятия Ёулы.
			// Зачем - я не понимаю, но до окончания миграции Ёула была закрыта,
			// соответственно включать её обратно нужно обязательно.
			_btnEula.Visible = true;
			EulaForm.eulaRead = true;
		}

		/// <summary>
		/// Parses a server reply. Status 0 means the account exists: it returns true with
		/// isEmptyAccount false. Status 1 means no account: it returns true with isEmptyAccount
		/// true and clears joint mode. Every other status returns false. For example,
		/// {"status_code":1,"level":7} gives true, empty and level 7, and a missing "level" gives
		/// -1.
		/// </summary>
		private bool _checkJsonSN(string json_result, out bool isEmptyAccount, out int level, bool isNeedShowErrorDialog) {
			JsonObject jsonResultObj = null;
			int status_code = 0;
			string errorMessageShort = string.Empty;
			try {
        jsonResultObj = (JsonObject)JsonConvert.Import(json_result);
    	} catch (Exception e) {
				// -99 marks a parse failure, so the later lookups skip jsonResultObj, which is
				// still null.
				status_code = -99;
        Debug.LogError("JSON ("+status_code+") Exception: " + e.Message + "\nJSON STACK_TRACE: " + e.StackTrace);
				errorMessageShort = "Unknown JSON";
    	}
    	
			if (status_code != -99) {
	      // A reply without "status_code" is treated as -96, meaning unknown JSON.
	      status_code = jsonResultObj.Contains("status_code") ? ((JsonNumber)jsonResultObj["status_code"]).ToInt32() : -96;
			}
			
			switch (status_code) {
			case 0: // server reply status SUCCESS - and got social UID on GC_SERVER
				level = jsonResultObj.Contains("level") ? ((JsonNumber)jsonResultObj["level"]).ToInt32() : -1;
				isEmptyAccount = false;
				return true;
			// Side effect: any caller that gets status 1 also leaves joint mode.
			case 1: // success - and did not find social UID on GC_SERVER
				_isJointMode = false;
				level = jsonResultObj.Contains("level") ? ((JsonNumber)jsonResultObj["level"]).ToInt32() : -1;
				isEmptyAccount = true;
				return true;
			case -1:
				errorMessageShort = (string)jsonResultObj["error"];
				break;
			case -96:
				errorMessageShort = "Unknown JSON";
				break;
			case -99:
				errorMessageShort = "Server return not JSON data";
				break;
			default:
				errorMessageShort = "STATUS_CODE = " + status_code;
				break;
			}
			
			// Every status other than 0 and 1 reaches this point. With the dialog flag the error
			// is shown and level is -1; without it level is 0. Both return false with
			// isEmptyAccount true.
			if (status_code != 0 && status_code != 1 && isNeedShowErrorDialog) {
				ShowMsgDialog("LF_Title_ErrorCheckSNID", "LF_Message_ErrorCheckSNID", errorMessageShort);
				isEmptyAccount = true;
				level = -1;
				return false;
			}
			level = 0;
			isEmptyAccount = true;
			return false;
		}
		#endregion migrate session

		#region login GA

		/// <summary>
		/// The EULA gates every start: when it is unread the EULA is shown instead, and
		/// _OnEulaClose can call StartGame again afterwards. A Facebook session goes straight to
		/// the server; otherwise a Game Center or guest login runs first.
		/// </summary>
		private void StartGame() {
  	  Debug.Log("--> StartGame: _snID == " + _snID + "\n");
			if (!EulaForm.eulaRead) {
				ShowEula();
				return;
			}
			if (_snID == SocialNetworkApi.SocialNetworkId.SocialNetworkFacebook) {
				AuthToServer();
				return;
			}
			LoginToGameCenter();
		}

		/// <summary>
		/// Initialises Game Center or the guest network depending on isEnableGC, then logs in.
		/// Success continues in OnGCLoginSuccess, and failure returns to the logged-out screen.
		/// </summary>
		private void LoginToGameCenter() {
			global::Tablet.InitSocialNetwork(isEnableGC ? SocialNetworkApi.SocialNetworkId.SocialNetworkGameCenter : SocialNetworkApi.SocialNetworkId.SocialNetworkGuest);

			_snApi = GameCore.getSocialNetworkApi();
			if (_snApi == null) {
	      Debug.LogError("ERROR: LoginForm.SetAuthSuccess - _snApi = NULL!\n");
				SetLogout();
				return;
			}
			_snID = _snApi.GetSocialNetworkId();
			_snApi = GameCore.getSocialNetworkApi();
			_snApi.Login(true, OnGCLoginSuccess, (Action)OnLoginFailed);			
		}

		/// <summary>
		/// Saves which network was used. With Game Center enabled, older guest accounts are looked
		/// for before authorising, so they can be moved. A guest login authorises at once.
		/// </summary>
		private void OnGCLoginSuccess() {
			PlayerPrefs.SetString("login_sn", isEnableGC ? "GC" : "GUEST");
			PlayerPrefs.Save();
			global::Tablet.snUserName = isEnableGC ? OSXNative.SNGC_GetUserName() : "Player_" + SocialNetworkGuestApi.GetOldSNID(false);
			if (isEnableGC) {
				// The "ga"-prefixed old guest id is tried first; _OnGuestAccountCheckedFixGAGA
				// falls back to the unprefixed id.
				_gaSnID = "ga" + SocialNetworkGuestApi.GetOldSNID(true); 
				OSXNative.LogStrW("Проверяем наличие GUEST_GAGA аккаунта: snID=" + _gaSnID);
				ShowWaitDialog("LF_Title_WaitCheckSNID", "LF_Message_WaitCheckSNID");
				List<PostParamPair> postParamList = new List<PostParamPair>();
				postParamList.Add(new PostParamPair("snid", _gaSnID));
		    _snApi.CallPHP("checksnid", postParamList, _OnGuestAccountCheckedFixGAGA);
			}
			else {
				AuthToServer();
			}
		}

		/// <summary>
		/// If the prefixed guest account exists, the Game Center account is checked next. If not,
		/// the unprefixed old guest id is checked in _OnGuestAccountChecked.
		/// </summary>
		private void _OnGuestAccountCheckedFixGAGA(string json_result) {
			bool isEmptyAccount; int level;
			List<PostParamPair> postParamList = new List<PostParamPair>();
			if (_checkJsonSN(json_result, out isEmptyAccount, out level, true) && ! isEmptyAccount) {
				OSXNative.LogStrW("Найден существующий GUEST аккаунт: проверяем наличие GAME_CENTER аккаунта");
				_gaLevel = level;
				postParamList.Add(new PostParamPair("snid", "gc" + OSXNative.SNGC_GetSNUID()));
		    _snApi.CallPHP("checksnid", postParamList, _OnGCAccountChecked);
			} else {
				_gaSnID = SocialNetworkGuestApi.GetOldSNID(true);
				OSXNative.LogStrW("GUEST_GAGA аккаунт не найден: Проверяем наличие GUEST аккаунта: snID=" + _gaSnID);
				ShowWaitDialog("LF_Title_WaitCheckSNID", "LF_Message_WaitCheckSNID");
				postParamList = new List<PostParamPair>();
				postParamList.Add(new PostParamPair("snid", _gaSnID));
		    _snApi.CallPHP("checksnid", postParamList, _OnGuestAccountChecked);
			}
		}

		/// <summary>
		/// An existing guest account leads to the Game Center check; with none, there is nothing to
		/// move and the game starts under Game Center.
		/// </summary>
		private void _OnGuestAccountChecked(string json_result) {
			bool isEmptyAccount; int level;
			List<PostParamPair> postParamList = new List<PostParamPair>();
			if (_checkJsonSN(json_result, out isEmptyAccount, out level, true) && ! isEmptyAccount) {
				OSXNative.LogStrW("Найден существующий GUEST аккаунт: проверяем наличие GAME_CENTER аккаунта");
				_gaLevel = level;
				postParamList.Add(new PostParamPair("snid", "gc" + OSXNative.SNGC_GetSNUID()));
		    _snApi.CallPHP("checksnid", postParamList, _OnGCAccountChecked);
			} else {
				OSXNative.LogStrW("GUEST аккаунта не найден: старт игры под GC");
				AuthToServer();
			}
		}

		/// <summary>
		/// Same pattern for the new guest id: the "GAGA" account first, then GetNewSNID(true)
		/// checked through _OnGuestNewAccountChecked.
		/// </summary>
		private void _OnGuestNewAccountCheckedFixGAGA(string json_result) {
			bool isEmptyAccount; int level;
			List<PostParamPair> postParamList = new List<PostParamPair>();
			if (_checkJsonSN(json_result, out isEmptyAccount, out level, true) && ! isEmptyAccount) {
				OSXNative.LogStrW("Найден существующий GUEST_NEW_GAGA аккаунт: проверяем наличие GAME_CENTER аккаунта");
				_gaLevel = level;
				postParamList.Add(new PostParamPair("snid", "gc" + OSXNative.SNGC_GetSNUID()));
		    _snApi.CallPHP("checksnid", postParamList, _OnGCAccountChecked);
			} else {
				_gaSnID = SocialNetworkGuestApi.GetNewSNID(true);
				OSXNative.LogStrW("GUEST GUEST_NEW_GAGA не найден: проверяем наличие GUEST_NEW аккаунта: snID=" + _gaSnID);
				
				ShowWaitDialog("LF_Title_WaitCheckSNID", "LF_Message_WaitCheckSNID");
				postParamList.Add(new PostParamPair("snid", _gaSnID));
		    _snApi.CallPHP("checksnid", postParamList, _OnGuestNewAccountChecked);
			}
		}

		private void _OnGuestNewAccountChecked(string json_result) {
			bool isEmptyAccount; int level;
			List<PostParamPair> postParamList = new List<PostParamPair>();
			if (_checkJsonSN(json_result, out isEmptyAccount, out level, true) && ! isEmptyAccount) {
				OSXNative.LogStrW("Найден существующий GUEST_NEW аккаунт: проверяем наличие GAME_CENTER аккаунта");
				_gaLevel = level;
				postParamList.Add(new PostParamPair("snid", "gc" + OSXNative.SNGC_GetSNUID()));
		    _snApi.CallPHP("checksnid", postParamList, _OnGCAccountChecked);
			} else {
				OSXNative.LogStrW("GUEST_NEW аккаунта не найден: старт игры под GC");
				AuthToServer();
			}
		}

		/// <summary>
		/// An existing Game Center account makes the player choose between the two accounts. A
		/// missing account, or a failed check (which also shows an error), offers to move the guest
		/// account onto Game Center.
		/// </summary>
		private void _OnGCAccountChecked(string json_result) {
			OSXNative.LogStr("_OnGCAccountChecked Result: '" + json_result + "'");
			bool isEmptyAccount; int level;
			if (_checkJsonSN(json_result, out isEmptyAccount, out level, true) && ! isEmptyAccount) {
				OSXNative.LogStrW("Найден существующий GAME_CENTER аккаунт: запрос у игрока");
				_gcLevel = level;
				AskToSelectAccount();
			}
			else {
				OSXNative.LogStrW("GAME_CENTER аккаунт не найден: запрос конвертации GA -> GC");
				AskToUpdateAccount();
			}
		}

		/// <summary>
		/// In this dialog the left button keeps the Game Center account and deletes the guest one,
		/// and the right button moves the guest account. The left side shows the Game Center name
		/// and level, the right side the device id and guest level.
		/// </summary>
		private void AskToSelectAccount() {
			OSXNative.LogStrW("Show AskToSelectAccount dialog");
			HideWaitDlg();
			_migrateForm = MigrationGameCenter.show(MigrationGameCenter.ControlType.Select);
			OSXNative.LogStrW("Fill data to AskToSelectAccount dialog");
			_migrateForm.btnLeftCallback = DeleteGuestAndStartGC;
			_migrateForm.btnRightCallback = MoveGuestToGC;
			_migrateForm.SetLeftUserData(OSXNative.SNGC_GetUserName(), _gcLevel.ToString());
			_migrateForm.SetRightUserData(SystemInfo.deviceUniqueIdentifier, _gaLevel.ToString());
			OSXNative.LogStrW("AskToSelectAccount: sngc_userName='" + OSXNative.SNGC_GetUserName() + "', level=" + _gcLevel);
			OSXNative.LogStrW("AskToSelectAccount: snga_userName='" + SystemInfo.deviceUniqueIdentifier + "', level=" + _gaLevel);
			
			var snApi = GameCore.getSocialNetworkApi();
			if (snApi != null) {
				snApi.LoadAvatar(null, 0, _OnGCAvatarLoaded_AskToSelectAccountCallback, false, null);
			}
		}

		/// <summary>
		/// Relies on _migrateForm still being set; a button press clears it.
		/// </summary>
		public void _OnGCAvatarLoaded_AskToSelectAccountCallback(System.Object param, Graphics.Image texture) {
			_migrateForm.SetAvatar(texture);
		}

		/// <summary>
		/// Same dialog in its other mode, with the callbacks swapped: left moves the guest account
		/// and right deletes it.
		/// </summary>
		private void AskToUpdateAccount() {
			HideWaitDlg();
			_migrateForm = MigrationGameCenter.show(MigrationGameCenter.ControlType.GCFree);
			_migrateForm.btnLeftCallback = MoveGuestToGC;
			_migrateForm.btnRightCallback = DeleteGuestAndStartGC;
			_migrateForm.SetLeftUserData(OSXNative.SNGC_GetUserName(), _gcLevel.ToString());
			_migrateForm.SetRightUserData("Player_" + SystemInfo.deviceUniqueIdentifier, _gaLevel.ToString());
			OSXNative.LogStrW("AskToUpdateAccount: sngc_userName='" + OSXNative.SNGC_GetUserName() + "', level=" + _gcLevel);
			OSXNative.LogStrW("AskToUpdateAccount: snga_userName='" + SystemInfo.deviceUniqueIdentifier + "', level=" + _gaLevel);
			
			var snApi = GameCore.getSocialNetworkApi();
			if (snApi != null) {
				snApi.LoadAvatar(null, 0, _OnGCAvatarLoaded_AskToSelectAccountCallback, false, null);
			}
		}

		/// <summary>
		/// Converts the guest account _gaSnID on the server; the result goes to _OnMoveGuestToGC.
		/// </summary>
		private void MoveGuestToGC() {
			_migrateForm = null;
			Debug.LogWarning("--> MoveGuestToGC gaSNID='" + _gaSnID + "'\n");
			List<PostParamPair> postParamList = new List<PostParamPair>();
			postParamList.Add(new PostParamPair("snid", _gaSnID));
	    _snApi.CallPHP("convertsnid", postParamList, _OnMoveGuestToGC);
		}

		/// <summary>
		/// Deletes the guest account _gaSnID on the server before continuing under Game Center.
		/// </summary>
		private void DeleteGuestAndStartGC() {
			Debug.LogWarning("--> DeleteGuestAndStartGC gaSNID='" + _gaSnID + "'\n");
			_migrateForm = null;
			List<PostParamPair> postParamList = new List<PostParamPair>();
			postParamList.Add(new PostParamPair("snid", _gaSnID));
	    _snApi.CallPHP("deletesnid", postParamList, _OnDeleteGuestAndStartGC);
		}

		/// <summary>
		/// Status 0 or 1 counts as success and leads to authorisation; anything else returns to the
		/// logged-out screen.
		/// </summary>
		private void _OnDeleteGuestAndStartGC(string json_result) {
      UnityEngine.Debug.Log("_OnDeleteGuestAndStartGC Callback: result: " + json_result + "\n");
			bool isEmptyAccount; int level;
			if (_checkJsonSN(json_result, out isEmptyAccount, out level, true)) {
				_MoveOrDeleteGuest_Success();
			}
			else {
				_MoveOrDeleteGuest_Cancel();
			}
		}

		private void _OnMoveGuestToGC(string json_result) {
      UnityEngine.Debug.Log("_OnMoveGuestToGC Callback: result: " + json_result + "\n");
			bool isEmptyAccount; int level;
			if (_checkJsonSN(json_result, out isEmptyAccount, out level, true)) {
				_MoveOrDeleteGuest_Success();
			}
			else {
				_MoveOrDeleteGuest_Cancel();
			}
		}

		/// <summary>
		/// Failure of a move or delete ends at the logged-out screen with no wait dialog left open.
		/// </summary>
		private void _MoveOrDeleteGuest_Cancel() {
			UnityEngine.Debug.Log("MoveGuestToGC - Cancel\n");
			HideWaitDlg();
			SetLogout();
		}

		/// <summary>
		/// The friends bar cache is cleared because the account behind it may have changed, then
		/// login continues.
		/// </summary>
		private void _MoveOrDeleteGuest_Success() {
			UnityEngine.Debug.Log("MoveGuestToGC - Success\n");
			
			HideWaitDlg();
			if (GameCore.getFriendsBarCache() != null) {
				GameCore.getFriendsBarCache().Reset();
			}
			AuthToServer();
		}

		/// <summary>
		/// Hands off to the game: closes this form (which also clears instance), shows the loading
		/// info again, sends an analytics custom event, resets the friends cache and starts loading
		/// startup resources.
		/// </summary>
		private void AuthToServer() {
			HideWaitDlg();
			close();
			instance = null;
			if (GameCore.loadingForm != null) {
				GameCore.loadingForm.SetLoadInfoVisible(true);
			}
			Kontagent.Singleton.CustomEvent("Pressedstartthegame", "TutorialNew", "Tablets", null, null);
			if (GameCore.getFriendsBarCache() != null) {
				GameCore.getFriendsBarCache().Reset();
			}
			GameCore.instance.OnLoadStartupResources();
		}
		#endregion login GA

		#region Event OnEulaClose
		/// <summary>
		/// Static entry used when the EULA closes; it forwards to the live form, if any, and logs
		/// an error otherwise.
		/// </summary>
		public static void OnEulaClose(bool isNeedStartAfterClose) {
			if (instance != null) {
				instance._OnEulaClose(isNeedStartAfterClose);
			} else {
				UnityEngine.Debug.LogError("\n LoadingForm.instance == null!");
			}
		}
		
		public static void OnLoginCancel() {
			if (instance != null) {
				instance.SetLogout();
			}
		}
		#endregion Event OnEulaClose

		//-------------------------------------------------------------
		//									 static instancing
		//-------------------------------------------------------------
		private static readonly bool isEnableGC = false;
		private static LoginForm instance = null;
		public static bool isActiveForm {
			get {
				return instance != null;
			}
		}

		/// <summary>
		/// Public static switch that selects the alternative Facebook user-info message; SetLogout
		/// resets it.
		/// </summary>
		public static bool isUsedSystemAccount = false;
		#region static login/logout diallog
		#region _isGameCenterSessionDisable
		private static bool _isGameCenterSessionDisable = false;
		/// <summary>
		/// The flag persists across form instances; SetLogout shows the cancelled message while it
		/// is set and Game Center is enabled. The live form's text is updated at once, and a dialog
		/// is shown either way.
		/// </summary>
		public static void DisableGameCenterSession() {
			_isGameCenterSessionDisable = true;
			if (isActiveForm) {
				instance._txtMessage.TextId = "LF_Message_GCLoginCancelledMsg";
			}
			LoginForm.ShowMsgDialog("LF_Title_GCLogin", "LF_Message_GCLoginCancelledDlg");
		}

		public static void EnableGameCenterSession() {
			_isGameCenterSessionDisable = false;
		}
		#endregion _isGameCenterSessionDisable

		#region _isJointMode
		/// <summary>
		/// Static so the flags survive closing and recreating the form. _isJointModeFStart makes
		/// the next SetLogout open the Facebook login automatically once.
		/// </summary>
		static bool _isJointMode = false;
		static bool _isJointModeFStart = false;
		/// <summary>
		/// With no live form the application is restarted; otherwise the form is recreated, and its
		/// init and SetLogout then start the Facebook login.
		/// </summary>
		public static void tryShowJointMode()
		{
			_isJointMode = true;
			_isJointModeFStart = true;
			if(instance == null)
			{
				GameCore.instance.RestartApplication("YES");
			} else {
				instance.close();
				tryShow();
			}
		}

		/// <summary>
		/// Layout 0 is for the logged-out screen and layout 1 for the Facebook states. Both end at
		/// x = 603 (295 + 308 = 348 + 255), so layout 1 only moves the left edge 53 to the right.
		/// </summary>
		static Geom2d.Vector _vMsgPos0 = new Geom2d.Vector(295, 260);
		static Geom2d.Vector _vMsgPos1 = new Geom2d.Vector(348, 260);
		static Geom2d.Size _vMsgSize0 = new Geom2d.Size(308, 56);
		static Geom2d.Size _vMsgSize1 = new Geom2d.Size(255, 56);
		#endregion _isJointMode
		#endregion static login/logout diallog
		
		/// <summary>
		/// Restores the state saved under "login_sn". Only "FACEBOOK" restores a session, silently
		/// and without a token request, and not in joint mode; every other value, including a
		/// missing one, shows the logged-out screen.
		/// </summary>
		public void init() {
			HideWaitDlg();
			
			string login_sn = PlayerPrefs.GetString("login_sn", string.Empty);

			switch (login_sn) {
			case "NONE":
				SetLogout();
				break;
			case "GUEST":
				SetLogout();
				break;
			case "GC":
				SetLogout();
				break;
			case "FACEBOOK":
				if (! _isJointMode) {
					LoginToFacebook(false);
				} else {
          UnityEngine.Debug.LogError("Error login last social network session in JOINT_MODE!\n");
					SetLogout();
				}
				break;
			default:
				SetLogout();
				break;
			}			
		}

		public static void OnAuthSuccess(SocialNetworkApi.SocialNetworkId snID) {
			UnityEngine.Debug.LogError("\n OnAuthSuccess - REFACTOR NEEED!");
		}

		/// <summary>
		/// Closes any live form and shows a fresh one, which runs init again from the saved login.
		/// </summary>
		public static void Reload() {
			if (instance != null) {
				instance.close();
			}
			tryShow();
		}

		/// <summary>
		/// Hides the loading info while the form is up and closes a duplicate instance before
		/// activating. If activation does not return a LoginForm, it logs an error and init is
		/// skipped; the install landing page opens in both cases.
		/// </summary>
		public static void tryShow() {
      if (GameCore.loadingForm != null) {
			  GameCore.loadingForm.SetLoadInfoVisible(false);
      }
			if (instance != null) {
				UnityEngine.Debug.LogWarning("Multi instantiating LoginForm!\n");
				instance.close();
			}
			instance = Manager.Singleton.ActivateForm(TypeName, true) as LoginForm;
			if (instance != null) {
				instance.init();
			} else {
				UnityEngine.Debug.LogError("LoginForm: create falture!");
			}
			
			global::Tablet.OpenInstallLandingPage();
		}

		/// <summary>
		/// Clears only per-session fields; static state such as joint mode and the avatar is kept.
		/// </summary>
		public void OnClose() {
			_snID = SocialNetworkApi.SocialNetworkId.SocialNetworkDefault;
			_snApi = null;
			_userData = null;
		}

		/// <summary>
		/// Deactivates the form and clears the static instance, so isActiveForm turns false and the
		/// static entry points stop forwarding to it.
		/// </summary>
		public void close() {
			if (instance != null) {
				instance.OnClose();
			}
			Manager.Singleton.DeactivateForm(this);
    	instance = null;
		}

    /// <summary>
    /// Escape quits the whole app instead of going back to a previous screen.
    /// </summary>
    public override void KeyDown(KeyCode key){
      if (key == KeyCode.Escape) {
        AndroidJavaWrapper.GameApp.Quit();
        return;
      }
      base.KeyDown(key);
    }

		/// <summary>
		/// When the player chose to start, StartGame is repeated, this time past the EULA check.
		/// Otherwise the screen is refreshed with SetLogined(true), which keeps the current avatar;
		/// a missing API is only logged.
		/// </summary>
		public void _OnEulaClose(bool isNeedStartAfterClose) {
			if (isNeedStartAfterClose) {
				StartGame();
			} else {
				if (GameCore._sn_api == null) {
          global::Tablet.LogError("GameCore._sn_api = NULL!");
					SetLogined(true);
					return;
				}
				SetLogined(true);
			}
		}
	}
}
