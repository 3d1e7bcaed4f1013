using System;
using UnityEngine;

/// <summary>
/// The script of a prefab scene shown in a ControllerWidget. It reports its start, stop and
/// release to the Listener, and asks its owner through Command (e.g. Release to be released).
/// </summary>
public class Controller : MonoBehaviour
{
	public event ControllerListener Listener;
	public event ControllerCommand Command;

	protected bool mRun;

	public virtual bool StartController()
	{
		mRun = true;
		if (Listener != null)
			Listener(this, ControllerEvent.Start);
		return true;
	}

	public virtual void StopController()
	{
		if (!mRun)
			return;
		mRun = false;
		if (Listener != null)
			Listener(this, ControllerEvent.Stop);
	}

	/// <summary>
	/// Asks the owner to release the scene; false when nobody did.
	/// </summary>
	public virtual bool ReleaseController()
	{
		bool aResult = false;
		if (Command != null)
			Command(this, ControllerEvent.Release, ref aResult);
		return aResult;
	}

	void OnDestroy()
	{
		if (Listener != null)
			Listener(this, ControllerEvent.Release);
	}
}
