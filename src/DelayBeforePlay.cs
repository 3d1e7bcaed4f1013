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
		// The children are hidden until the delay has passed; the root stays active so the coroutine runs.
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
		gameObject.active = true;
		if ((_childs != null) || (_childs.Length > 0))
		{
			foreach (var tr in _childs)
			{
				if (tr != transform)
				{
					tr.gameObject.active = flag;
				}
			}
		}
	}
}
