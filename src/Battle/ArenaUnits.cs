/*
 * Keeps the arena's unit stacks with unique ids in a linked list, together with outline materials
 * that override the defaults. Every add, remove and lookup scans the list linearly, so the cost
 * grows with the number of stacks.
 */
using System.Collections.Generic;
using UnityEngine;
using Common.Logger;

namespace Battle 
{
  public class ArenaUnits
  {
    public ArenaUnits()
    {
      stackUnits = new LinkedList<UnitStack>();
    }

    /// <summary>
    /// A stack whose id is already present is logged and rejected with false, and the list stays
    /// unchanged.
    /// </summary>
    public bool addUnitStack(UnitStack stack)
    {
      _log.Assert(!(null == stack), "UnitStack ref can't be null.");

      if (null != getUnitStackById(stack.id))
      {
        _log.ErrorA("UnitStackId={0} already exist.", stack.id);
        return false;
      }

      stackUnits.AddLast(stack);
      return true;
    }

    /// <summary>
    /// Returns false when no stack has the id; otherwise it removes the stack found by the same
    /// linear search.
    /// </summary>
    public bool removeUnitStackById(uint id)
    {
      UnitStack stack = getUnitStackById(id);
      if (null == stack)
      {
        return false;
      }

      return stackUnits.Remove(stack);
    }

    public UnitStack getUnitStackById(uint id)
    {
      foreach (UnitStack stack in stackUnits)
      {
        if (id == stack.id)
        {
          return stack;
        }
      }

      return null;
    }

    /// <summary>
    /// Only non-null materials replace the stored ones, so a partial settings object keeps earlier
    /// values, and null settings change nothing.
    /// </summary>
    internal void setUnitSettings(ArenaSettings arenaSettings)
    {
      if (null != arenaSettings)
      {
        if (null != arenaSettings.outlineSelfMaterial)
        {
          customOutlineSelfMaterial = arenaSettings.outlineSelfMaterial;
        }

        if (null != arenaSettings.outlineMouseOverSelfMaterial)
        {
          customOutlineMouseOverSelfMaterial = arenaSettings.outlineMouseOverSelfMaterial;
        }

        if (null != arenaSettings.outlineEnemyMaterial)
        {
          customOutlineEnemyMaterial = arenaSettings.outlineEnemyMaterial;
        }
      }
    }

    public readonly LinkedList<UnitStack> stackUnits;
    public Material customOutlineSelfMaterial;
    public Material customOutlineMouseOverSelfMaterial;
    public Material customOutlineEnemyMaterial;

    private static readonly Logger _log = Logger.get(typeof(ArenaUnits));
  }
}
