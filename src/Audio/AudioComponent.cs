using UnityEngine;

/// <summary>
/// A sound source on a game object; its listeners hear when it is created and destroyed (see
/// AudioComponentListener beside AudioComponentEvent).
/// </summary>
public class AudioComponent : MonoBehaviour
{
	public event AudioComponentListener Listener;

	void Start()
	{
		if (Listener != null)
			Listener(this, AudioComponentEvent.Create);
	}

	void OnDestroy()
	{
		if (Listener != null)
			Listener(this, AudioComponentEvent.Destroy);
	}
}
