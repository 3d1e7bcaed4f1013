/*
 * Adds up the stat bonuses that a hero's equipped items give to one army unit. calcImpacts walks
 * the equipment items. _processEquipmentItemImpactDesc looks each one up in the items collection
 * and keeps only its non-castle equipment parameters. _processUnitEquipParams checks whether a
 * parameter targets this unit and maps it to an RPG parameter. _addEquipValue folds it into a list
 * that holds at most one entry per parameter. The result holds flat and percentage totals, or is
 * null when there is no equipment or no global impacts collection.
 */
using System.Collections.Generic;
using Shared.GlobalImpacts;
using SharedTypes;
using UnityEngine;

namespace DataStructs
{
  public static class UnitImpactParams
  {
    /// <summary>
    /// One accumulated bonus: valAbs sums flat values and valRel sums percentage values for the
    /// same prm.
    /// </summary>
    public class EquipmentUpgrVal
    {
      public RPG.RpgParams prm;
      public int valRel;
      public int valAbs;

      public EquipmentUpgrVal(EquipmentUpgrVal val)
      {
        prm = val.prm;
        valRel = val.valRel;
        valAbs = val.valAbs;
      }

      /// <summary>
      /// The argument order is absolute then relative, the reverse of the field declaration order.
      /// </summary>
      public EquipmentUpgrVal(RPG.RpgParams prm, int valAbs, int valRel)
      {
        this.prm = prm;
        this.valAbs = valAbs;
        this.valRel = valRel;
      }

      public void addParams(int valAbs, int valRel)
      {
        this.valAbs += valAbs;
        this.valRel += valRel;
      }
    }

    public static List<EquipmentUpgrVal> calcImpacts(HeroEquipment equipment, ArmyUnit armyUnit)
    {
      // Null, not an empty list, is returned here and when the global impacts collection is
      // missing; equipment with no items gives an empty list.
      if (equipment == null)
      {
        return null;
      }
      List<EquipmentUpgrVal> impactParams = new List<EquipmentUpgrVal>();

      GlobalImpactsCollection gim = GlobalImpactsCollection.the;
      if (gim == null)
      {
        return null;
      }

      Loot.ItemsCollection itemsCollection = Loot.ItemsCollection.the;

      // Equipment
      foreach (EquipmentItemDescription eid in equipment.items)
      {
        _processEquipmentItemImpactDesc(eid, armyUnit, itemsCollection, impactParams);
      }

      return impactParams;
    }

    private static void _processEquipmentItemImpactDesc(EquipmentItemDescription eid, ArmyUnit armyUnit, Loot.ItemsCollection itemCollection, List<EquipmentUpgrVal> impactParams)
    {
      if (itemCollection == null || impactParams == null)
      {
        return;
      }
      if (eid == null)
      {
        return;
      }
      uint itemId = eid.itemId;
      if (itemId == uint.MaxValue)
      {
        //		unequipped by hero
        return;
      }
      Loot.ItemDesc itemDesc = itemCollection.getItemDefaults(itemId);

      if (itemDesc != null
          && itemDesc.category == Loot.ItemDecl.ItemCategories.Equipment
          && itemDesc.equipmentParams != null && itemDesc.equipmentParams.Count > 0)
      {
        foreach (Loot.ItemDesc.EquipmentParamDecs itemImpactDecription in itemDesc.equipmentParams)
        {
          // CastleUpgrade parameters are left out of unit totals.
          if (itemImpactDecription.type != Loot.ItemDecl.EquipmentType.CastleUpgrade)
          {
            _processUnitEquipParams(itemImpactDecription, armyUnit, impactParams);
          }
        }
      }
    }

    private static void _processUnitEquipParams(Loot.ItemDesc.EquipmentParamDecs param, ArmyUnit armyUnit, List<EquipmentUpgrVal> impactParams)
    {
      Loot.ItemDecl.EquipmentUnitParam equipmentParam = param.getUnitParam();

      bool isPercent = param.isPercent;
      // A percentage value goes only to valRel and a flat value only to valAbs; e.g. isPercent
      // with value 10 gives abs 0, rel 10.
      int valueAbs = isPercent ? 0 : param.value;
      int valueRel = isPercent ? param.value : 0;

      if (param.type == Loot.ItemDecl.EquipmentType.AllUnits)
      {
        // this step allow to apply effect to any army unit for this hero
      }
      else if (param.type == Loot.ItemDecl.EquipmentType.SingleUnit)
      {
        if (param.unitId != armyUnit.uid)
        {
          return;
        }
      }
      else if (param.type == Loot.ItemDecl.EquipmentType.GroupOfUnits)
      {
        if (GroupsArmyUnit.isContains(param.group, armyUnit.uid) == false)
        {
          return;
        }
      }
      else
      {
        return;
      }

      // Unit parameters without a mapping below are dropped in the default branch.
      RPG.RpgParams gip = RPG.RpgParams.MAX_VAL;
      switch (equipmentParam)
      {
      case Loot.ItemDecl.EquipmentUnitParam.Leadership:
        gip = RPG.RpgParams.LeadershipCost;
        break;
      case Loot.ItemDecl.EquipmentUnitParam.Health:
        gip = RPG.RpgParams.MaxHealth;
        break;
      case Loot.ItemDecl.EquipmentUnitParam.Attack:
        gip = RPG.RpgParams.Attack;
        break;
      case Loot.ItemDecl.EquipmentUnitParam.Defence:
        gip = RPG.RpgParams.Defence;
        break;
      case Loot.ItemDecl.EquipmentUnitParam.Initiative:
        gip = RPG.RpgParams.Initiative;
        break;
      case Loot.ItemDecl.EquipmentUnitParam.Distance:
        gip = RPG.RpgParams.DistMove;
        break;
      case Loot.ItemDecl.EquipmentUnitParam.CriticalChance:
        gip = RPG.RpgParams.CriticalChance;
        break;
      case Loot.ItemDecl.EquipmentUnitParam.ResistPhysical:
        gip = RPG.RpgParams.PhysicResist;
        break;
      case Loot.ItemDecl.EquipmentUnitParam.ResistAlchemical:
        gip = RPG.RpgParams.AlchmicResist;
        break;
      case Loot.ItemDecl.EquipmentUnitParam.ResistMagical:
        gip = RPG.RpgParams.MagicResist;
        break;
      default:
        return;
      }

      _addEquipValue(impactParams, gip, valueAbs, valueRel);
    }

    private static void _addEquipValue(List<EquipmentUpgrVal> impactParams, RPG.RpgParams prm, int valueAbs, int valueRel)
    {
      // Entries are matched by prm, so the list holds at most one per parameter; e.g. Attack +5
      // flat from one item and Attack +10% from another become one Attack entry with valAbs 5 and
      // valRel 10.
      EquipmentUpgrVal currVal = impactParams.Find((val) => { return val.prm == prm; });
      if (currVal == null)
      {
        currVal = new EquipmentUpgrVal(prm, valueAbs, valueRel);
        impactParams.Add(currVal);
      }
      else
      {
        currVal.addParams(valueAbs, valueRel);
      }
    }

  }
}
