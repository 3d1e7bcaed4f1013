/*
 * Supplies playback speed coefficients per clip name from an inspector list, with a default for
 * unlisted names. AnimationPlayer applies them to every state in Awake.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 0649
public class AnimationSpeed : MonoBehaviour
{
  /// <summary>
  /// The first matching entry wins, and its time is returned unchecked. Only the default is
  /// range-checked: outside [0.1, 4] it is reset to 1, so an unset 0 becomes 1.
  /// </summary>
  public float getSpeedCoeff(string animationName)
  {
    AnimationSpeedData data = list.Find(delegate(AnimationSpeedData d) { return animationName == d.name; });
    float spd = float.Epsilon;
    if (null == data)
    {
      if ((defSpeed < minSpeed) || (defSpeed > maxSpeed))
      {
        defSpeed = 1.0f;
      }
      spd = defSpeed;
    }
    else
    {
      spd = data.time;
    }
    return spd;
  }

  public const float minSpeed = 0.1f;
  public const float maxSpeed = 4.0f;
  public float defSpeed;
  public List<AnimationSpeedData> list;
};

[Serializable]
public class AnimationSpeedData
{
  public string name;
  public float time;
};
#pragma warning restore 0649
