/*
 * Holds a chain ability's start target, the targets on each side and the effect prefab. copyFrom
 * shares the list references rather than copying the lists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Battle
{
  public class ApplyChainAbilData
  {
    public TargetData start;
    public List<TargetData> left;
    public List<TargetData> rigth;
    public Object chainEffectPrefab;

    internal void copyFrom(ApplyChainAbilData data)
    {
      start = data.start;
      left = data.left;
      rigth = data.rigth;
      chainEffectPrefab = data.chainEffectPrefab;
    }
  }
}
