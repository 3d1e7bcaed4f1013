using UnityEngine;
using Common.Statistics.Standalone;

public static class PushManager
{
	const string LOCAL_NOTIFICATION_EVENT = "LocalNotification";
	const string REMOTE_NOTIFICATION_EVENT = "RemoteNotification";
	const string EVENT_TYPE = "ApplicationLaunch";

	public static void CheckLaunchFromPush(){

		//check if launch was issued from local or remote push notification
		bool localNotif = false;
		bool remoteNotif = false;

		if(localNotif){
			// Each launch source logs its own event name under type ApplicationLaunch, with the OS
			// string as the second subtype.
			Kontagent.Singleton.CustomEvent(
				LOCAL_NOTIFICATION_EVENT,
				EVENT_TYPE,
				SystemInfo.operatingSystem, null, null);
		}
		if(remoteNotif){
			Kontagent.Singleton.CustomEvent(
				REMOTE_NOTIFICATION_EVENT,

				EVENT_TYPE,
				SystemInfo.operatingSystem, null, null);
		}

	}
}
