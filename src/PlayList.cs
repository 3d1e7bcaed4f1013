/*
 * Cycles through animationList endlessly. Each clip plays once, and a coroutine waits for that
 * clip's length before starting the next one, wrapping back to the first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Battle1;

[RequireComponent(typeof(Animation))]
public class PlayList : MonoBehaviour
{
	public List<AnimationClip> animationList;
	private int _currClipIndex;
	
	void Start()
	{
		// Autoplay is disabled and playback stopped so only the sequence driven by _helper runs.
		animation.playAutomatically = false;
		animation.Stop();

		// With a null or empty list nothing plays and no coroutine starts.
		if (animationList != null && animationList.Count > 0)
		{
			foreach (AnimationClip clip in animationList)
			{
				clip.wrapMode = WrapMode.Once;
			}
			_helper(0);
		}
	}

	private IEnumerator _waitAndPlay(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		// With three clips the order is 0, 1, 2, 0, and so on. The index is advanced here because
		// the first play comes from _helper(0).
		_currClipIndex++;
		if (_currClipIndex >= animationList.Count)
		{
			_currClipIndex = 0;
		}
		_helper(_currClipIndex);
	}

	private void _helper(int index)
	{
		AnimationClip clip = animationList[index];
		animation.clip = clip;
		animation.Play();
		// Each clip schedules its successor, which keeps the cycle going.
		StartCoroutine(_waitAndPlay(clip.length));
	}
}
