// Stand-in for the game's iOS/OS X native plugin (Game Center sign-in, Facebook logout, native log): no Game Center here,
// so no player is signed in (empty id and name, no picture); the log lines go to the engine's log.
using UnityEngine;

public static class OSXNative
{
	public static void SNGC_SetEnable(bool enable)
	{
	}

	public static string SNGC_GetSNUID()
	{
		return string.Empty;
	}

	public static string SNGC_GetUserName()
	{
		return string.Empty;
	}

	public static Texture2D SNGC_GetUserImage()
	{
		return null;
	}

	public static void SNBF_Logout()
	{
	}

	public static void LogStr(string str)
	{
		Debug.Log(str);
	}

	public static void LogStrW(string str)
	{
		Debug.LogWarning(str);
	}

	public static void LogStrE(string str)
	{
		Debug.LogError(str);
	}
}
