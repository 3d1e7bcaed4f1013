// Stand-in for the Android runtime-permissions plugin (AndroidPermissionsManager, AndroidPermissionCallback): not an
// Android device, so every permission counts as granted and a request answers granted at once.
using System;

public class AndroidPermissionCallback
{
	private readonly Action<string> mOnGranted;
	private readonly Action<string> mOnDenied;

	public AndroidPermissionCallback(Action<string> onGrantedCallback, Action<string> onDeniedCallback)
	{
		mOnGranted = onGrantedCallback;
		mOnDenied = onDeniedCallback;
	}

	internal void OnPermissionGranted(string permissionName)
	{
		if (mOnGranted != null)
			mOnGranted(permissionName);
	}
}

public static class AndroidPermissionsManager
{
	public static bool IsPermissionGranted(string permissionName)
	{
		return true;
	}

	public static bool IsNeedShowRequestPermissionRationale(string permissionName)
	{
		return false;
	}

	public static void RequestPermission(string[] permissionNames, AndroidPermissionCallback callback)
	{
		foreach (string permissionName in permissionNames)
			callback.OnPermissionGranted(permissionName);
	}

	public static void OpenAppSettings()
	{
	}
}
