/*
 * Sets per-clip playback speeds on the object's legacy Animation component once, at Start, from a
 * list of "name:speed" text entries. Start parses each entry and uses _findAnim to find the
 * AnimationState with that name before assigning its speed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class AnimSpeedCorrector : MonoBehaviour
{
    #region Fields

    public List<string> data;

    #endregion

    #region Methods

    void Start()
    {
        if (null != data && null != animation)
        {
            data.ForEach(s =>
            {
                s = s.Trim();

                if (!string.IsNullOrEmpty(s))
                {
                    // ожидается "DamagedSlow:1.0"

                    string[] speedData = s.Split(':');

                    // Entries with no colon, or with more than one, do not split into exactly two
                    // parts and are skipped without a message.
                    if (speedData != null && 2 == speedData.Length)
                    {
                        string animName = speedData[0].Trim();
                        // Invariant culture makes '.' the decimal separator on every machine, so
                        // "1.5" parses as 1.5; text that is not a number makes Convert throw.
                        float animSpeed = Convert.ToSingle(speedData[1].Trim(), CultureInfo.InvariantCulture);

                        AnimationState animState = _findAnim(animName);

                        if (null != animState)
                        {
                            animState.speed = animSpeed;
                        }
                    }
                }
            });
        }
    }

    /// <summary>
    /// Linear scan of the component's states; returns the first state whose name matches exactly,
    /// or null, which Start treats as "skip this entry".
    /// </summary>
    private AnimationState _findAnim(string animName)
    {
        foreach (AnimationState state in animation)
        {
            if (state.name == animName)
            {
                return state;
            }
        }

        return null;
    }

    #endregion
}
