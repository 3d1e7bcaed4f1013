/*
 * Runs the effects of one equipped rune at a battle moment: before battle as stat buffs, after a
 * kill as a stack resurrection, or after battle as changes to the battle result. A table of
 * delegates indexed by action type serves the before-battle buffs, while the kill and after-battle
 * paths pick their effect by comparing types. alreadyActivate makes each entry point a no-op once
 * the rune has fired, and synchroActivateFlag overwrites it from outside. Instances come from
 * create, which binds the rune, its item description and the owning RunesInBattle, whose player
 * every effect targets.
 */
using System;
using Common.Logger;
using RPG;

namespace BattleLogic1
{
 public class RuneAction
 {
   public bool alreadyActivate { get; private set; }
   public Runes.Rune rune { get; private set; }
   public Loot.ItemDesc itemDesc { get; private set; }
   public RunesInBattle parent { get; private set; }

   public RuneAction()
   {
     _initDelegates();
   }

   /// <summary>
   /// Adds every known effect of the rune into the shared buffs and then marks the rune as
   /// activated, even when no effect had a handler.
   /// </summary>
   public void activateBeforeBattle(RunesInBattle.Buffs buffs)
   {
     if (alreadyActivate)
       return;

     rune.effectsList.ForEach(eff =>
     {
       // The range check keeps a bad action type from indexing outside _actions; types with no
       // delegate, such as the resurrection ones, are skipped.
       if (eff.actionType >= 0 &&
           eff.actionType < (Runes.Rune.ActionType.MAX_VAL))
       {
         if (_actions[(int)eff.actionType] != null)
           _actions[(int)eff.actionType](eff.absValue, eff.relValue, buffs);
       }
     });

     alreadyActivate = true;
   }

   private delegate void OnActivateRune(int absVal, int relVal, RunesInBattle.Buffs buffs);
   /// <summary>
   /// One slot per action type; _initDelegates fills only the five buff slots and leaves the rest
   /// null.
   /// </summary>
   private RuneAction.OnActivateRune[] _actions = new RuneAction.OnActivateRune[(int)Runes.Rune.ActionType.MAX_VAL];

   /// <summary>
   /// Handles only ResurrectFirstDeadStack, and only for a dead stack owned by this rune's player
   /// that started with creatures. The first such kill sets the flag, so later kills are ignored.
   /// </summary>
   public void tryActivateAfterKill(Units.UnitStackBase killer, Units.UnitStackBase dead)
   {
     if (alreadyActivate)
       return;

     rune.effectsList.ForEach(eff =>
     {
       if (eff.actionType == Runes.Rune.ActionType.ResurrectFirstDeadStack)
       {
         if (dead != null && dead.owner == parent.player.objectId && dead.startCount > 0)
         {
           float coeff = eff.relValue / 100f;
           // Percentage plus a flat amount, clamped to 1..startCount. Example: startCount 40,
           // relValue 25, absValue 2 gives 10 + 2 = 12. Convert.ToInt32 rounds halves to even, so
           // 10.5 becomes 10.
           int val = Convert.ToInt32(dead.startCount * coeff) + eff.absValue;

           if (val < 1)
             val = 1;
           if (val > dead.startCount)
             val = (int)dead.startCount;

           // The resurrection is only queued on the battle logic with the rune's visible effect
           // name; this class does not apply it.
           parent.player.bl.setNeedResurrectStack(dead.id, rune.activationVisibleEffectName, val);
           alreadyActivate = true;
         }
       }
       else
       {
         _log.Error("RuneAction.tryActivateAfterKill(): Unknown action (type={0}) for 'AfterKill' event, runeId={1}", eff.actionType, rune.uid);
       }
     });
   }

   public void tryActivateAfterBattle(SharedTypes.BattleResult battleResult)
   {
     if (alreadyActivate)
       return;

     rune.effectsList.ForEach(eff =>
     {
       if (eff.actionType == Runes.Rune.ActionType.ResurrectAllCreatures)
       {
         // The flag is OR-ed in, so it becomes true as soon as any effect reports success, and
         // failures do not clear it.
         alreadyActivate |= _actionResurrectAllCreatures(battleResult, eff);
       }
       else if (eff.actionType == Runes.Rune.ActionType.WarpointBuffForWin)
       {
         alreadyActivate |= _actionWarpointBuffForWin(battleResult, eff);
       }
       else
       {
         _log.Error("RuneAction.activateAfterBattle(): Unknown action (type={0}) for 'AfterBattle' event, runeId={1}", eff.actionType, rune.uid);
       }
     });
   }

   /// <summary>
   /// Overwrites the local flag with the given one; a difference is logged but still accepted.
   /// </summary>
   public void synchroActivateFlag(bool flag)
   {
     if (alreadyActivate != flag)
     {
       _log.Error("RuneAction.synchroActivateFlag(): not equal 'alreadyActivate' flag, current value={0}, synchro value={1}", alreadyActivate, flag);
     }
     alreadyActivate = flag;
   }

   /// <summary>
   /// Factory used by RunesInBattle; it is the only place parent, rune and itemDesc are set, so the
   /// event methods need an instance built here.
   /// </summary>
   public static RuneAction create(Runes.Rune rune, RunesInBattle parent, Loot.ItemDesc itemDesc)
   {
     RuneAction act = new RuneAction();
     act.alreadyActivate = false;
     act.parent = parent;
     act.rune = rune;
     act.itemDesc = itemDesc;
     return act;
   }

   private void _initDelegates()
   {
     _actions[(int)Runes.Rune.ActionType.AttackBuff]     = _actionAttackBuff;
     _actions[(int)Runes.Rune.ActionType.DefenceBuff]    = _actionDefenceBuff;
     _actions[(int)Runes.Rune.ActionType.HealthBuff]     = _actionHealthBuff;
     _actions[(int)Runes.Rune.ActionType.InitiativeBuff] = _actionInitiativeBuff;
     _actions[(int)Runes.Rune.ActionType.SpeedBuff]      = _actionSpeedBuff;
   }

   private void _actionAttackBuff(int absVal, int relVal, RunesInBattle.Buffs buffs)
   {
     buffs.add(RpgParams.Attack, absVal, relVal);
   }

   private void _actionDefenceBuff(int absVal, int relVal, RunesInBattle.Buffs buffs)
   {
     buffs.add(RpgParams.Defence, absVal, relVal);
   }

   private void _actionHealthBuff(int absVal, int relVal, RunesInBattle.Buffs buffs)
   {
     buffs.add(RpgParams.MaxHealth, absVal, relVal);
   }

   private void _actionInitiativeBuff(int absVal, int relVal, RunesInBattle.Buffs buffs)
   {
     buffs.add(RpgParams.Initiative, absVal, relVal);
   }

   private void _actionSpeedBuff(int absVal, int relVal, RunesInBattle.Buffs buffs)
   {
     buffs.add(RpgParams.DistMove, absVal, relVal);
   }

   /// <summary>
   /// Changes the player's army state in the result. With absValue 0 each creature type gets
   /// relValue percent of its dead back, at least 1; otherwise each gets absValue. Returns true
   /// whenever the player's army is found, even if nothing was dead.
   /// </summary>
   private bool _actionResurrectAllCreatures(SharedTypes.BattleResult battleResult, Runes.Rune.Effect eff)
   {
     bool res = false;

     if (battleResult != null && battleResult.armiesState != null)
     {
       SharedTypes.BattleResult.ArmyState hArmyState = battleResult.armiesState.Find(arm => arm.ownerId == parent.player.objectId);
       if (hArmyState != null && hArmyState.creatures != null)
       {
         if (eff.absValue == 0)
         {
           float coeff = eff.relValue / 100f;
           hArmyState.creatures.ForEach(desc =>
           {
             // Math.Round rounds halves to even. Example: 30% of 7 dead = 2.1 → 2, and 30% of 1
             // dead = 0.3 → 0, raised to 1.
             uint count = (uint)Math.Round(coeff * desc.deadCountForServer);
             if (count < 1)
               count = 1;
             _actionResurrectAllCreaturesHelper(desc, count);
           });
         }
         else
         {
           hArmyState.creatures.ForEach(desc => _actionResurrectAllCreaturesHelper(desc, (uint)eff.absValue));
         }

         res = true;
       }
     }

     return res;
   }

   /// <summary>
   /// Moves up to count creatures from dead to living, never more than are dead. Example: 5 dead,
   /// count 8 → living +5, dead 0. lostCount is then capped at the remaining dead.
   /// </summary>
   private void _actionResurrectAllCreaturesHelper(SharedTypes.BattleResult.ArmyState.CreatureDesc description, uint count)
   {
     if (description.deadCountForServer > 0)
     {
       if (description.deadCountForServer >= count)
       {
         description.deadCountForServer -= count;
         description.livingCount += count;
       }
       else
       {
         description.livingCount += description.deadCountForServer;
         description.deadCountForServer = 0;
       }

       if (description.lostCount > description.deadCountForServer)
         description.lostCount = description.deadCountForServer;
     }
   }

   /// <summary>
   /// Applies only when this player is the result's hero and won warpoints. Example: 100 warpoints,
   /// absValue 10, relValue 20 → (100 + 10) × 1.2 = 132.
   /// </summary>
   private bool _actionWarpointBuffForWin(SharedTypes.BattleResult battleResult, Runes.Rune.Effect eff)
   {
     bool res = false;

     if (battleResult != null && eff != null)
     {
       if (battleResult.heroId == parent.player.objectId.value &&
           battleResult.winWarpoints > 0)
       {
         float warPoint = battleResult.winWarpoints;
         float coeff = eff.relValue / 100f + 1;
         battleResult.winWarpoints = Convert.ToInt32((warPoint + eff.absValue)*coeff);
         res = true;
       }
     }

     return res;
   }

   private static readonly Logger _log = Logger.get(typeof(RuneAction));
  }
}
