using System.Collections;
using UnityEngine;


public class DelayBeforePlay : MonoBehaviour
{
	public float delay;

	private Transform[] _childs;
	
	void Start ()
	{
		// The true argument also gathers inactive children, so every one of them gets reactivated
		// later.
		_childs = GetComponentsInChildren<Transform>(true);
		// The object is hidden until the delay has passed.
		_setActiveGo(false);

		StartCoroutine(_waitAndPlay());
	}

	IEnumerator _waitAndPlay()
	{
		yield return new WaitForSeconds(delay);
		_setActiveGo(true);

		animation.Play("idle_big3");
	}

	private void _setActiveGo(bool flag)
	{
		gameObject.active = flag;
		if ((_childs != null) || (_childs.Length > 0))
		{
			foreach (var tr in _childs)
			{
				tr.gameObject.active = flag;
			}
		}
	}
}
