/*
 * Runs the storage-permission prompt as a small state machine: public calls and permission
 * callbacks only set flags, and Update acts on them on the next frame. A denied request raises the
 * prompt again. It becomes the second, settings-oriented window once the user has seen the first
 * and Android reports that a rationale should be shown. After OpenSettingsWindow the permission is
 * rechecked every second until granted. A grant by either route makes Update call
 * ContinueStartWithPermission on the GameCore of the same object. A separate dialog path gates
 * guest login on the phone-state permission; on non-Android platforms both checks pass.
 */
using Gui;
using UnityEngine;
using UnityEngine.UI;

/*Implements request of permissions to access device functions.
Currently supports:
READ_EXTERNAL_STORAGE permission
READ_PHONE_STATE permission*/

public class PermissionsChecker : MonoBehaviour
{
	public const string STORAGE_PERMISSION = "android.permission.READ_EXTERNAL_STORAGE";
	public const string PHONE_PERMISSION = "android.permission.READ_PHONE_STATE";

	[SerializeField] private GameObject StoragePermissionNotification;
	[SerializeField] private Text StoragePermissionNotificationText;
	[SerializeField] private GameObject SecondStoragePermissionNotification;
	[SerializeField] private Text SecondStoragePermissionNotificationText;
	[SerializeField] private Text SetingsButtonText;
	[SerializeField] private Text QuitButtonText;

	/// <summary>
	/// Set from outside or by the denial callback; Update consumes it once and shows one of the two
	/// windows.
	/// </summary>
	public bool AskForStoragePermission;

	public bool UserSawFirstWindowStorage;
	public bool UserSawFirstWindowPhone;
	/// <summary>
	/// Together with settingsTime, keeps the periodic recheck running until the storage permission
	/// is granted.
	/// </summary>
	bool UserForwardedToSettings;
	float settingsTime;
	bool continueCoreLoading;

	const float SETTINGS_TIMER_DURATION = 1f;

	void Awake()
	{
		SetLanguage();
	}

	void Update()
	{
		//show prompt window to ask for storage permission
		if (AskForStoragePermission)
		{
			Debug.LogWarning("AskForStoragePermission case");
			// Cleared first so the window is activated only once per request.
			AskForStoragePermission = false;
			bool isPermissionVerbose = AndroidPermissionsManager.IsNeedShowRequestPermissionRationale(STORAGE_PERMISSION);
			if (UserSawFirstWindowStorage && isPermissionVerbose)
			{
				Debug.LogWarning("verbose");
				SecondStoragePermissionNotification.SetActive(true);
			}
			else
			{
				StoragePermissionNotification.SetActive(true);
			}

		}
		//check if storage permission refreshed in settings
		if (UserForwardedToSettings)
		{
			settingsTime -= Time.deltaTime;
			if (settingsTime < 0f)
			{
				Debug.LogWarning("settings timer expired");
				bool isGranted = CheckStoragePermission();
				if (isGranted)
				{
					SecondStoragePermissionNotification.SetActive(false);
					UserForwardedToSettings = false;
					continueCoreLoading = true;
					// Returns so the loading flag is handled on the following frame.
					return;
				}
				else
				{
					// Still denied: the 1-second countdown restarts, so the check repeats about
					// once a second while the user is away.
					settingsTime = SETTINGS_TIMER_DURATION;
				}
			}
		}
		//start loading level 1
		if (continueCoreLoading)
		{
			continueCoreLoading = false;
			GetComponent<GameCore>().ContinueStartWithPermission();
		}
	}

	public void OnStorageNotificationClosed()
	{
		Debug.LogWarning("OnStorageNotificationClosed");
		// Marks the first window as seen, so a later denial can lead to the second window.
		UserSawFirstWindowStorage = true;
		StoragePermissionNotification.SetActive(false);
		AndroidPermissionsManager.RequestPermission(new string[] { STORAGE_PERMISSION },
			new AndroidPermissionCallback((string grantedPermission) =>
			{
				Debug.LogError("Storage permission granted");
				continueCoreLoading = true;
			},
			(string deniedPermission) =>
			{
				Debug.LogError("Storage permission denied");
				AskForStoragePermission = true;
			}));
	}

	public bool CheckStoragePermission()
	{
		Debug.LogWarning("CheckStoragePermission");
		if (Application.platform != RuntimePlatform.Android)
		{
			return true;
		}
		return AndroidPermissionsManager.IsPermissionGranted(STORAGE_PERMISSION);
	}

	public void OpenSettingsWindow()
	{
		Debug.LogWarning("OpenSettingsWindow");
		// Repeated calls while already waiting do not restart the countdown.
		if (!UserForwardedToSettings)
		{
			Debug.LogWarning("reset timer");
			settingsTime = SETTINGS_TIMER_DURATION;
		}
		UserForwardedToSettings = true;
		AndroidPermissionsManager.OpenAppSettings();
	}

	public void QuitApp()
	{
		Application.Quit();
	}

	//PHONE PERMISSION FOR GUEST
	//Destinct permission dialog for READ_PHONE_STATE permission
	//-------------------------------------------------------------------------------------------------
	public bool IsGuestLoginPermissionGranted()
	{
		// Previous message window must be closed first.
		Form messageForm = Manager.Singleton.FindForm("InfoMessageForm");
		// Returns false without prompting while InfoMessageForm is active, so dialogs do not
		// stack.
		if (messageForm != null && messageForm.isActive)
		{
			return false;
		}

		if(!CheckPhonePermission())
		{
			Debug.LogError("asking for phone permission");
			var infoMessageForm = InfoMessageForm.show();
			bool isPermissionVerbose = AndroidPermissionsManager.IsNeedShowRequestPermissionRationale(PHONE_PERMISSION);
			// The first refusal shows an OK-only explanation; later, when Android asks for a
			// rationale, a Yes/No message is shown whose OK opens app settings.
			bool showSecondMessage = UserSawFirstWindowPhone && isPermissionVerbose;

			if (showSecondMessage)
			{
				infoMessageForm.setText("Permission_Phone_TextSecond");
				infoMessageForm.setTitle("Permission_Phone_Title");
				infoMessageForm.init(InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Princess, (InfoMessageForm.InfoButton buttonPressed) =>
				{
					OnPhoneNotificationClosed(buttonPressed, true);
				}, null);
			}
			else
			{
				UserSawFirstWindowPhone = true;
				infoMessageForm.setText("Permission_Phone_Text");
				infoMessageForm.setTitle("Permission_Phone_Title");
				infoMessageForm.init(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess, (InfoMessageForm.InfoButton buttonPressed) =>
				{
					OnPhoneNotificationClosed(buttonPressed, false);
				}, null);
			}
			// A missing permission yields false even if the user grants it in the dialog; only a
			// later call can return true.
			return false;
		}
		Debug.LogError("phone permission ok");
		return true;
	}

	public void OnPhoneNotificationClosed(InfoMessageForm.InfoButton buttonPressed, bool openSettingsIfAccepted)
	{
		//show settings to give permission manually
		if (openSettingsIfAccepted && buttonPressed == InfoMessageForm.InfoButton.OK)
		{
			Debug.LogError("Opening settings for phone permission");
			AndroidPermissionsManager.OpenAppSettings();
		}
		else//ask for permission
		{
			AndroidPermissionsManager.RequestPermission(new string[] { PHONE_PERMISSION },
				new AndroidPermissionCallback((string grantedPermission) =>
				{
					Debug.LogError("Phone permission granted");
				},
				(string deniedPermission) =>
				{
					Debug.LogError("Phone permission denied");
				}));
		}
	}
	
	public bool CheckPhonePermission()
	{
		if (Application.platform != RuntimePlatform.Android)
		{
			return true;
		}
		return AndroidPermissionsManager.IsPermissionGranted(PHONE_PERMISSION);
	}
	//-------------------------------------------------------------------------------------------------




	//Allow to switch text language on parth permission window
	void SetLanguage()
	{
		var language = Tablet.GetGameLanguage();
		// Only Russian overrides the serialized texts; any other language keeps what the scene
		// defines.
		if (language == "ru")
		{
			StoragePermissionNotificationText.text = "Для корректной установки приложению нужен доступ к встроенной памяти устройства.";
			SecondStoragePermissionNotificationText.text = "Разрешение для доступа к памяти устройства критично для работы игры. Перейдите в настройки, чтобы выдать разрешение.";
			SetingsButtonText.text = "Настройки";
			QuitButtonText.text = "Выйти";
		}
	}
}
