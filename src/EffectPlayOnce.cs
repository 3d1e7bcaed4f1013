/*
 * Destroys its game object timeLife seconds after Start. Before that it logs a missing SoundPlayer
 * when an audio source is attached and clamps actualTimeLife down to timeLife.
 */
using UnityEngine;
using Common.Logger;

public class EffectPlayOnce : MonoBehaviour
{	
	public float timeLife = 1f;
	public float actualTimeLife = 1f;
	private static readonly Logger _log = Logger.get(typeof(EffectPlayOnce));

	// Use this for initialization
	void Start ()
	{
		if(audio){
			SoundPlayer sp = GetComponent<SoundPlayer>();
			if(sp == null){
				_log.Error("For gameObject - '{0}' not set 'SoundPlayer' component.", gameObject.name);
			}
		}

		if(actualTimeLife > timeLife){
			_log.Error("Incorrect values 'actualTimeLife({0}) > timeLife({1})', for - '{2}'", actualTimeLife, timeLife, gameObject.name);
			actualTimeLife = timeLife;
		}

		Destroy (gameObject, timeLife);
	}
}
