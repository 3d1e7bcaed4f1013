/*
 * Plays a looping idle clip at start. StartTutorial replaces it with the tutorial clip, played
 * once. After the tutorial clip's length the coroutine asks TutorialManager.Singleton to show its
 * next step. It then switches to cycling animationList, with each clip played once and followed by
 * the next after its length, wrapping around.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Battle1;

[RequireComponent(typeof(Animation))]
public class PlayListPrincess : MonoBehaviour
{
	public AnimationClip idleAnimation;
	public AnimationClip tutorialAnimation;
	public List<AnimationClip> animationList;
	
	private int _currClipIndex;
	
	void Start()
	{
		animation.playAutomatically = false;
		animation.Stop();
		// Without an idle clip the model stays stopped until StartTutorial runs.
		if (null != idleAnimation)
		{
			idleAnimation.wrapMode = WrapMode.Loop;
			animation.clip = idleAnimation;
			animation.Play();
		}
	}

	public void StartTutorial()
	{
		// Stopping first cuts off the looping idle clip. If tutorialAnimation is null, nothing
		// else plays and the playlist never starts.
		animation.Stop();
		if (null != tutorialAnimation)
		{
			tutorialAnimation.wrapMode = WrapMode.Once;
			animation.clip = tutorialAnimation;
			animation.Play();
			StartCoroutine(_waitTutorialAndPlay(tutorialAnimation.length));
		}

	}

	private void StartPlayList()
	{
		// Also does nothing further for a null or empty list. The idle clip is not resumed
		// afterwards.
		animation.Stop();
		if (animationList != null && animationList.Count > 0)
		{
			foreach (AnimationClip clip in animationList)
			{
				clip.wrapMode = WrapMode.Once;
			}
			_helper(0);
		}
	}

	private IEnumerator _waitTutorialAndPlay(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		// ShowNext is called before the playlist starts, once the tutorial clip's duration has
		// elapsed.
		Gui.TutorialManager.Singleton.ShowNext();
		StartPlayList();
	}

	private IEnumerator _waitAndPlay(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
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
		// Each clip schedules its successor, as in PlayList, so the cycle never ends on its own.
		StartCoroutine(_waitAndPlay(clip.length));
	}
}
