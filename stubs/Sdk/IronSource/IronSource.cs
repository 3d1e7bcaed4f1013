// Stand-in for the ironSource ads SDK (IronSource, IronSourceConfig, IronSourceEvents, IronSourceError, IronSourcePlacement):
// no ad network here. No rewarded video is ever available; asking to show one answers at once with a show failure.
using System;
using UnityEngine;

public class IronSourceConfig
{
	private static readonly IronSourceConfig sInstance = new IronSourceConfig();

	public static IronSourceConfig Instance { get { return sInstance; } }

	public void setClientSideCallbacks(bool status)
	{
	}
}

public class IronSourceError
{
	private readonly int code;
	private readonly string description;

	public IronSourceError(int errorCode, string errorDescription)
	{
		code = errorCode;
		description = errorDescription;
	}

	public override string ToString()
	{
		return code + " : " + description;
	}
}

public class IronSourceAgent
{
	/// <summary>
	/// Does nothing here, where the real SDK starts up and begins loading ads for the given ad
	/// units.
	/// </summary>
	public void init(string appKey, params string[] adUnits)
	{
	}

	public bool isRewardedVideoAvailable()
	{
		return false;
	}

	public void validateIntegration()
	{
	}

	public void showRewardedVideo(string placementName)
	{
		IronSourceEvents.RaiseShowFailed(new IronSourceError(509, "No ads to show"));
	}
}

public class IronSource
{
	private static readonly IronSourceAgent sAgent = new IronSourceAgent();

	public static IronSourceAgent Agent { get { return sAgent; } }
}

public class IronSourceEvents : MonoBehaviour
{
	public static event Action onRewardedVideoAdOpenedEvent;
	public static event Action onRewardedVideoAdClosedEvent;
	public static event Action onRewardedVideoAdStartedEvent;
	public static event Action onRewardedVideoAdEndedEvent;
	public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
	/// <summary>
	/// Only the show failure is ever raised here, where the real SDK raises all of these from its
	/// native callbacks.
	/// </summary>
	public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
	public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;

	internal static void RaiseShowFailed(IronSourceError error)
	{
		if (onRewardedVideoAdShowFailedEvent != null)
			onRewardedVideoAdShowFailedEvent(error);
	}
}
