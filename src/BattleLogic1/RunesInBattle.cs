/*
 * Holds one player's rune actions for a battle, grouped into before-battle, after-kill and
 * after-battle lists that init builds from the active rune panels. The battle logic's event hooks
 * pass each event to the actions that have not fired yet. Before-battle buffs from all runes are
 * summed in one Buffs object and applied to the player's living stacks. synchro copies activation
 * flags from a world snapshot and clears all lists when the snapshot has no runes for this player.
 * A list may be null, and every method that reads one checks for that.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using RPG;

namespace BattleLogic1
{
  public class RunesInBattle
  {
    public RunesInBattle(ArmyOwnerPlayer player)
    {
      this.player = player;
    }

    /// <summary>
    /// The order of the three calls has no effect; each call fills only its own list.
    /// </summary>
    public void init(SharedTypes.RunesData.Panels activeRunes)
    {
      _initList(ref _afterBattleActions, Runes.Rune.TimeOfActivation.AfterBattle, activeRunes);
      _initList(ref _beforeBattleActions, Runes.Rune.TimeOfActivation.BeforeBattle, activeRunes);
      _initList(ref _afterKillActions, Runes.Rune.TimeOfActivation.AfterKill, activeRunes);
    }

    private List<RuneAction> _afterBattleActions;
    private List<RuneAction> _beforeBattleActions;
    private List<RuneAction> _afterKillActions;

    /// <summary>
    /// Sums before-battle bonuses per parameter so each parameter is raised once. Example: attack
    /// +3/+10% and +2/+5% become one entry of +5/+15%.
    /// </summary>
    public class Buffs
    {
      public class PrmAffected
      {
        public RpgParams rpgParams;
        public int absValSum;
        public int relValSum;

        public PrmAffected(RpgParams rpgParams, int absVal, int relVal)
        {
          this.rpgParams = rpgParams;
          this.absValSum = absVal;
          this.relValSum = relVal;
        }
      };

      private List<PrmAffected> _list;

      public Buffs()
      {
        // 13 is only the starting capacity, not a limit.
        _list = new List<PrmAffected>(13);
      }

      public void add(RpgParams rpgParams, int absVal, int relVal)
      {
        PrmAffected p = _list.Find(d => rpgParams == d.rpgParams);

        if (p == null)
        {
          p = new PrmAffected(rpgParams, absVal, relVal);
          _list.Add(p);
        }
        else
        {
          p.absValSum += absVal;
          p.relValSum += relVal;
        }
      }

      /// <summary>
      /// Raises each parameter's base value; for MaxHealth the returned value also becomes current
      /// health, so the stack starts at its new maximum.
      /// </summary>
      public void apply(Units.UnitStackBase us)
      {
        _list.ForEach(d =>
        {
          int val = us.incParamBaseVal(d.rpgParams, d.absValSum, d.relValSum);
          if (d.rpgParams == RpgParams.MaxHealth)
            us._internalSetCurrHealth((uint)val);
        });
      }
    }

    private void _enumList(List<RuneAction> list, Action<RuneAction> act)
    {
      list.ForEach(ra => act(ra));
    }

    private void _resetAllLists()
    {
      _beforeBattleActions = null;
      _afterKillActions = null;
      _afterBattleActions = null;
    }

    /// <summary>
    /// Picks the panel by battle type: in async PvP a fake player uses the castle panel and a real
    /// one the attack panel, while rated PvP uses the attack panel. Any other battle, or a null
    /// panel set, leaves the list as it was.
    /// </summary>
    private void _initList(ref List<RuneAction> list, Runes.Rune.TimeOfActivation timeOfActivation, SharedTypes.RunesData.Panels activeRunes)
    {
      if (activeRunes != null)
      {
        if (player.bl.isAsyncPvp)
        {
          if (player.isFakePlayer)
            _initList(ref list, timeOfActivation, activeRunes.castlePanel);
          else
            _initList(ref list, timeOfActivation, activeRunes.attackPanel);
        }
        else if (player.bl.isRatedPvp)
        {
          _initList(ref list, timeOfActivation, activeRunes.attackPanel);
        }
      }
    }

    /// <summary>
    /// An empty or null rune list leaves the target untouched. Otherwise the target is replaced by
    /// the matching actions, or set to null when none match.
    /// </summary>
    private void _initList(ref List<RuneAction> list, Runes.Rune.TimeOfActivation timeOfActivation, List<SharedTypes.RunesData.Item> runes)
    {
      if (runes != null && runes.Count > 0)
      {
        List<RuneAction> lst = null;

        runes.ForEach(it =>
        {
          // Entries that are null, have a count of 0 or carry the MaxValue id are skipped.
          if (it != null && it.count > 0 && it.id != uint.MaxValue)
          {
            Loot.ItemDesc item = BattleLogic.getItemConstructor().getBaseItemDesc(it.id);
            if (item == null)
            {
              _log.Error("RunesInBattle._initList(): Can't find item description by id={0}, heroId={1}", it.id, player.objectId);
              // This return ends only this item's lambda, so the loop goes on with the next rune.
              return;
            }

            Runes.Rune rune = Runes.RuneManager.instance.getRuneInstance(item.value);
            if (rune == null)
            {
              _log.Error("RunesInBattle._initList(): Can't get rune by id={0}, itemId={1}", item.value, it.id);
              return;
            }

            // Only runes for the requested moment are kept; init calls this once per moment.
            if (timeOfActivation == rune.timeOfActivation)
            {
              RuneAction act = RuneAction.create(rune, this, item);
              if (act != null)
              {
                if (lst == null)
                  lst = new List<RuneAction>();
                lst.Add(act);
              }
              else
              {
                _log.ErrorA("RunesInBattle._initList(): Can't create RuneAction");
              }
            }
          }
        });
        
        list = lst;
      }
    }

    public ArmyOwnerPlayer player { get; private set; }

    public void onAfterBattle(SharedTypes.BattleResult battleResult)
    {
      if (_afterBattleActions != null && _afterBattleActions.Count > 0)
      {
        _afterBattleActions.ForEach(a =>
        {
          if (!a.alreadyActivate)
            a.tryActivateAfterBattle(battleResult);
        });
      }
    }

    public void onBeforeBattle()
    {
      if (_beforeBattleActions != null && _beforeBattleActions.Count > 0)
      {
        // One Buffs object is shared by all before-battle runes, so their bonuses add up before
        // anything is applied.
        Buffs buffs = new Buffs();
        _beforeBattleActions.ForEach(a =>
        {
          if (!a.alreadyActivate)
            a.activateBeforeBattle(buffs);
        });

        Protocol.ObjectId oid = player.objectId;
        // Applied only to living stacks owned by this player, after every rune has added its part.
        player.bl.stackContainer.enumStacks(us => !us.isDead && oid == us.owner,
                                      us => buffs.apply(us), false);

      }
    }

    public void onAfterKill(Units.UnitStackBase killer, Units.UnitStackBase dead)
    {
      if (_afterKillActions != null && _afterKillActions.Count > 0)
      {
        _afterKillActions.ForEach(a =>
        {
          if (!a.alreadyActivate)
            a.tryActivateAfterKill(killer, dead);
        });
      }
    }

    /// <summary>
    /// Visits the before-battle, after-kill and after-battle actions in that order, skipping null
    /// lists.
    /// </summary>
    public void enumActiveRunes(Action<RuneAction> act)
    {
      if (act != null)
      {
        if (_beforeBattleActions != null)
          _enumList(_beforeBattleActions, act);

        if (_afterKillActions != null)
          _enumList(_afterKillActions, act);

        if (_afterBattleActions != null)
          _enumList(_afterBattleActions, act);
      }
    }

    public void synchro(BattleClientProtocol.WorldSnapshot worldSnapshot)
    {
      // Missing player data or an empty rune list clears every list, so no rune can fire after
      // this.
      var inf = worldSnapshot.listRunes.Find(pri => player.objectId == pri.playerObjectId);
      if (inf == null)
      {
        _log.Error("RunesInBattle.synchro(): Can't find player (objectId={0}) in synchroData", player.objectId);
        _resetAllLists();
        return;
      }

      if (inf.listRunes == null || inf.listRunes.Count == 0)
      {
        _resetAllLists();
        return;
      }

      enumActiveRunes(ra =>
      {
        // Actions are matched by item uid, and the rune uid must agree as well; a mismatch is
        // logged and that action keeps its own flag.
        var ri = inf.listRunes.Find(i => ra.itemDesc.uid == i.itemId);
        if (ri == null)
        {
          _log.Error("RunesInBattle.synchro(): Can't get runeInfo");
          return;
        }

        if (ri.runeId != ra.rune.uid)
        {
          _log.Error("RunesInBattle.synchro(): runeId not equal itemId");
          return;
        }

        ra.synchroActivateFlag(ri.alreadyActivate);
      });
    }

    private static readonly Logger _log = Logger.get(typeof(RunesInBattle));
  }
}
