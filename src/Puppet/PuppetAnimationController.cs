/*
 * Test harness for stepping through the clips of an Animation found under this object. Awake finds
 * the Animation and its AnimationPlayer, hides fx_ children if asked, and records every clip name,
 * setting the clips to loop when asked. Update maps F, W, R and Space to next clip, replay, rewind
 * and pause. OnGUI draws the current index and buttons for F and W. Clips start through
 * AnimationPlayer._play by name, and cachedSpeed carries speed across pause and play.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text;

namespace Puppet
{
    public class PuppetAnimationController : MonoBehaviour
    {
        [SerializeField] private bool drawTooltip = true;
        [SerializeField] private bool disableFx = true;
        [SerializeField] private Animation animatedObject;
        [SerializeField] private bool loopAnimations; // if true then loop every animation

        private AnimationPlayer animationPlayer;
        private List<string> animNames = new List<string>();
        private PlayList playList;
        private int animIndex;
        /// <summary>
        /// Name of the clip at animIndex; play wraps the index back to 0 after the last clip.
        /// </summary>
        private string CurrentAnimName { get { return animNames[animIndex]; } }
        /// <summary>
        /// Speed saved by pause, restored on unpause and before each play of a paused clip. It
        /// starts at 0 and is only restored onto a clip whose speed is 0.
        /// </summary>
        private float cachedSpeed;

        private void Awake()
        {
            if (animatedObject == null)
            {
                // The AnimationPlayer is looked up here, or below when animatedObject was
                // assigned in the inspector.
                animatedObject = FindAnimatedObject();
            }

            if (animatedObject == null)
            {
                Debug.LogError("Animated object not found");
                return;
            }

            // FindAnimatedObject may already have set the player, so it is only fetched when still
            // null.
            if (animationPlayer == null)
            {
                animationPlayer = animatedObject.GetComponent<AnimationPlayer>();
            }


            if (disableFx)
            {
                DisableFx();
            }

            animNames.Clear();
            // Enumerating the Animation yields its AnimationState entries, and their order is what
            // animIndex counts through.
            foreach (AnimationState animState in animatedObject)
            {
                animNames.Add(animState.name);

                if (loopAnimations)
                {
                    animState.wrapMode = WrapMode.Loop;
                }
                Debug.Log(animState.name);
            }
        }

        private void Update()
        {
            if (animatedObject == null)
            {
                return;
            }


            // 'F' - forward next animation - 'W' - play animation and run effects
            if (Input.GetKeyDown(KeyCode.F) || Input.GetKeyDown(KeyCode.W))
            {
                // F advances to the next clip; W passes false and replays the current one.
                play(Input.GetKeyDown(KeyCode.F));
            }

            // 'R' - rewind
            if (Input.GetKeyDown(KeyCode.R)) animatedObject.Rewind();

            // 'Space' - pause
            if (Input.GetKeyDown(KeyCode.Space))
            {
                // Space toggles: a moving clip saves its speed in cachedSpeed and drops to 0, and
                // a stopped clip gets cachedSpeed back.
                if (animatedObject[CurrentAnimName].speed != 0f)
                {
                    cachedSpeed = animatedObject[CurrentAnimName].speed;
                    animatedObject[CurrentAnimName].speed = 0f;
                }
                else
                {
                    animatedObject[CurrentAnimName].speed = cachedSpeed;
                }
            }

        }

        // draws tooltip
        private void OnGUI()
        {
            if (animatedObject == null)
            {
                return;
            }

            if (!drawTooltip)
                return;

            // Shows the zero-based index against the total, e.g. 0/5 for the first of five clips.
            GUILayout.Label(string.Format("animIndex: {0}/{1}   {2}", animIndex, animNames.Count, animNames[animIndex]));


            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("Controls:");
            stringBuilder.AppendLine("R - rewind");
            stringBuilder.AppendLine(string.Empty);
            stringBuilder.AppendLine(string.Empty);
            stringBuilder.AppendLine("Space - pause");

            GUILayout.Label(stringBuilder.ToString());



            if (GUILayout.Button("F - forward 1 anim"))
            {
                play(true);
            }
            if (GUILayout.Button("W - play anim with effects"))
            {
                play(false);
            }
        }


        /// <summary>
        /// A paused clip first gets its saved speed back so it does not stay frozen. The index then
        /// advances if asked and wraps past the last clip, e.g. from 4 of 5 to 0. Finally the new
        /// clip's speed is saved for the next pause.
        /// </summary>
        private void play(bool next)
        {
            if (animatedObject[CurrentAnimName].speed == 0f)
            {
                animatedObject[CurrentAnimName].speed = cachedSpeed;
            }
            if (next)
            {
                animIndex++;
            }

            if (animIndex == animNames.Count)
            {
                animIndex = 0;
            }

            animationPlayer._play(animNames[animIndex], null, null, true);
            cachedSpeed = animatedObject[CurrentAnimName].speed;
        }

        // Find first animated object in children
        private Animation FindAnimatedObject()
        {
            Transform parent = transform;

            // Only direct children are searched and the first one with an Animation wins. As a
            // side effect, animationPlayer is set from that child.
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform t = transform.GetChild(i);
                Animation a = t.GetComponent<Animation>();
                if (a != null)
                {
                    this.animationPlayer = a.GetComponent<AnimationPlayer>();
                    return a;
                }
            }

            return null;
        }

        // Disables all children with name=fx_*
        private void DisableFx()
        {
            if (animatedObject == null)
            {
                return;
            }
            RecursiveDisableFx(animatedObject.transform);
        }

        private void RecursiveDisableFx(Transform t)
        {
            // Children are handled before their parent is tested, so nested fx_ objects are
            // disabled before an fx_ ancestor. The prefix match is case-sensitive.
            for (int j = 0; j < t.childCount; j++)
            {
                RecursiveDisableFx(t.GetChild(j));
            }

            if (t.name.StartsWith("fx_"))
            {
                Debug.Log(string.Format("Disabling fx {0}", t.name));
                t.gameObject.SetActive(false);
            }
        }
    }
}
