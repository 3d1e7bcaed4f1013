/*
 * Links the battle network client and the arena. Incoming server events are wrapped in Command
 * objects whose action calls the matching ...Exec method with the stored payload. They are queued
 * on arena.commandManager with CmdExecType.InQueue instead of running at once. Outgoing actions go
 * straight to the battle connector, but only after setBattleClient has supplied a client whose
 * connector passes REntityBase.isValid; otherwise they are dropped. Battle start and recovery skip
 * the queue and hand the world delta to the battle logic directly.
 */
using System.Collections.Generic;
using Battle1;
using Common.Logger;
using ZalsaRio.UnityClient;
using Network.Client;
using SharedTypes;
using Logic;
using Network.Core.RClasses;
using UnityEngine;
using RPG;


namespace Battle
{

  public class ArenaNetworkHelper
  {
    /// <summary>
    /// Packs the item id and count into one object because a Command carries a single data payload.
    /// </summary>
    class HotSpellCountData
    {
      public HotSpellCountData(uint itemId, uint count)
      { this.count = count; this.itemId = itemId; }
      public uint itemId, count;
    }

    private static readonly Logger _log = Logger.@get(typeof(ArenaNetworkHelper));
    private Arena           _arena;
    private BattleClient    _battleClient;

    public ArenaNetworkHelper(Arena arena)
    {
      this._arena = arena;
    }

    public Arena arena {
      get { return _arena; }
    }

    /// <summary>
    /// Queues the end of battle; battleFinishExec runs when the command manager reaches this
    /// command.
    /// </summary>
    public void battleFinish(SharedTypes.BattleResult battleResult)
    {
      Command cmd = new Command();
      cmd.action = (prm) => { return battleFinishExec(prm); };
      cmd.data = battleResult;
      arena.commandManager.add(cmd, CmdExecType.InQueue);
    }

    public bool battleFinishExec(object prm)
    {
      // Tutorial 1 marks only the Start part finished. Any other battle marks Battle_Select
      // finished, and tutorial 2 also marks Battle.
      if (arena.bl.isTutorial1Battle) {
        Gui.TutorialManager.Singleton.SetFinished(Gui.TutorialPart.Start);
      }
      else { 
        Gui.TutorialManager.Singleton.SetFinished(Gui.TutorialPart.Battle_Select);
        if (arena.bl.isTutorial2Battle) {
          Gui.TutorialManager.Singleton.SetFinished(Gui.TutorialPart.Battle);
        }
      }

      // Input is disabled before the result coroutine starts, and the coroutine starts whether or
      // not the payload cast succeeded.
      arena.selectedUnit.canInteraction = false;
      SharedTypes.BattleResult battleResult = prm as SharedTypes.BattleResult;
      if (null == battleResult) {
        _log.ErrorA("Can't cast command param to SharedTypes.BattleResult");
      }     
      arena.StartCoroutine(arena.waitAndShowBtlRes(battleResult));
      return true;
    }

    public void changedParams(BattleClientProtocol.ChangedStackParams prms)
    {
      // A stack id of 0 is dropped before it reaches the queue.
      if (0 == prms.stackId) {
        return;
      }
      Command cmd = new Command();
      cmd.action = (p) => { return changedParamsExec(p); };
      cmd.data = prms;
      arena.commandManager.add(cmd, CmdExecType.InQueue);
    }

    /// <summary>
    /// Applies the new stack parameters, then turns any looted data into fly-text entries, so
    /// showFlyText may receive an empty list. Returns false on both success and failure.
    /// </summary>
    public bool changedParamsExec(object prm)
    {
      BattleClientProtocol.ChangedStackParams prms = prm as BattleClientProtocol.ChangedStackParams;
      if (null == prms) {
        _log.ErrorA("Can't cast command param to ChangedStackParams");
        return false;
      }
      UnitStack stack = arena.units.getUnitStackById(prms.stackId);
      if (null == stack) {
        _log.ErrorA("Can't find stack by id={0}.", prms.stackId);
        return false;
      }
      stack.setNewParams(prms);
      #region Looted
      List<FlyTextParamsData> lootedData = null;
      if (null == lootedData) {
        lootedData = new List<FlyTextParamsData>();
      }
      if (null != prms.lootedData) {
        AbilityUsingHelper.parseLootedInfo_old(arena, lootedData, prms.lootedData);
      }
      stack.showFlyText(lootedData);
      #endregion

      return false;
    }

    public void newRound(int roundNum)
    {
      Command cmd = new Command();
      cmd.action = (prm) => { return newRoundExec(prm); };
      cmd.data = roundNum;
      arena.commandManager.add(cmd, CmdExecType.InQueue);
    }

    /// <summary>
    /// Expects the round number boxed as an int. After the form is updated, tutorial battles also
    /// show the tutorial step for that round.
    /// </summary>
    public bool newRoundExec(object prm)
    {
      if (prm is int) {
        int roundNum = (int)prm;
        arena.arenaForm.OnNewRound(roundNum);

        if (arena.bl.isTutorial1Battle)
          Gui.TutorialManager.Singleton.Show(Gui.TutorialPart.Start, roundNum, arena);
        if (arena.bl.isTutorial2Battle)
          Gui.TutorialManager.Singleton.Show(Gui.TutorialPart.Battle, roundNum, arena);
      }
      else {
        _log.Error("Can't cast parameter for 'newRound' to 'int'");
      }
      return false;
    }

    public void setHotSpellCount(uint itemId, uint count)
    {
      Command cmd = new Command();
      cmd.action = (prm) => { return setHotSpellCountExec(prm); };
      cmd.data = new HotSpellCountData(itemId, count);
      arena.commandManager.add(cmd, CmdExecType.InQueue);
    }

    /// <summary>
    /// The executed step only checks that the payload is a HotSpellCountData.
    /// </summary>
    public bool setHotSpellCountExec(object prm)
    {
      HotSpellCountData data = prm as HotSpellCountData;
      if (null == data) {
        _log.ErrorA("Can't cast command param to HotSpellCountData");
      }
      return false;
    }

    /// <summary>
    /// Forwarded at once to the hot spell panel, not queued.
    /// </summary>
    public void setScrollsUsageInfo(List<SpellbookDescription.ScrollUsageInfo> list)
    {
      arena.hotSpellPanelHelper.setScrollsUsageInfo(list);
    }


    public void setBattleClient(BattleClient battleClient)
    {
      _battleClient = battleClient;
    }

    /// <summary>
    /// Shows the waiting label on the loading panel and sends nothing over the network.
    /// </summary>
    public void sendWaitingAbortRequest()
    {
      arena.arenaHelper.showTexInArenaPanelLoading("MT_ArenaPanelWaiting");
    }

    public void sendAbortFreezStepTimeRequest()
    {
      _battleClient.battleConnector.abortFreezStepTimeRequest();
    }

    public void setUnitNewRpgParams(BattleClientProtocol.DeltaUnitRpgParams data)
    {
      Command cmd = new Command();
      cmd.action = (prm) => { return setUnitNewRpgParamsExec(prm); };
      cmd.data = data;
      arena.commandManager.add(cmd, CmdExecType.InQueue);
    }

    /// <summary>
    /// Only resolves the unit by id, and logs when the id or the payload type is wrong.
    /// </summary>
    public bool setUnitNewRpgParamsExec(object prm)
    {
      if (prm is BattleClientProtocol.DeltaUnitRpgParams) {
        BattleClientProtocol.DeltaUnitRpgParams dp = (BattleClientProtocol.DeltaUnitRpgParams)prm;
        UnitStack unit = arena.units.getUnitStackById(dp.unitId);
        if (null == unit) {
          _log.Error("setUnitNewRpgParams(): can't get unit by id={0}", dp.unitId);
        }
      }
      else {
        _log.ErrorA("setUnitNewRpgParams(): can't cast command param to 'DeltaUnitRpgParams'");
      }
      return false;
    }

    /// <summary>
    /// Closes the loading form and prepares tutorial input, hints and the hidden creature. Only
    /// then does it start the battle logic with the delta and ping, so the tutorial state is in
    /// place before the first battle step.
    /// </summary>
    public void startBattleMode(BattleClientProtocol.DeltaWorld delta, float ping)
    {
      Gui.WaitingLoadBattleForm.Close();

      if (arena.bl.isTutorialBattle) {
        arena.setBlockInput(false);
      }
      if (arena.bl.isTutorial1Battle) {
        Gui.TutorialManager.Singleton.CanAskSkip = false;
        Gui.TutorialManager.Singleton.SetFullscreenListener();
        Gui.TutorialManager.Singleton.Show(Gui.TutorialPart.Start, arena, null);
      }
      if (arena.bl.isTutorial2Battle) {
        Gui.TutorialManager.Singleton.CanAskSkip = false;
        // Tutorial parameter 0 of the Battle part gives the unit shortcut whose model is hidden.
        _hideCreature(Gui.TutorialManager.Singleton.GetParam(Gui.TutorialPart.Battle, 0));
        Gui.TutorialManager.Singleton.Show(Gui.TutorialPart.Battle, arena, null);
      }

      arena.bl.startBattleSt1(delta, ping);
    }

    /// <summary>
    /// Hides the render model of every stack whose unit shortcut equals creatureShortCut.
    /// </summary>
    void _hideCreature(string creatureShortCut)
    {
      _arena.bl.stackContainer.enumStacks(
        (us) => { return creatureShortCut == us.unitBase.unitDescription.shortcut; },
        (us) => { us.unitModel.unitOutlineHelper.hideRenderModel(); },
        true
      );
    }

    /// <summary>
    /// Restores a running battle from the world delta, ping and common battle time, without the
    /// tutorial setup done in startBattleMode.
    /// </summary>
    public void recoveryBattle(BattleClientProtocol.DeltaWorld delta, float ping, float commonBtlTime)
    {
      Gui.WaitingLoadBattleForm.Close();
      arena.bl.recoveryBattle(delta, ping, commonBtlTime);
    }

    /// <summary>
    /// True only when a battle client has been set and its connector is valid; each action sender
    /// below checks this and drops the call otherwise.
    /// </summary>
    public bool isCanSend()
    {
      return null != _battleClient && REntityBase.isValid(_battleClient.battleConnector);
    }

    public void sendActionMove(BattleClientProtocol.ActionMove action, bool usePrediction)
    {
      if (isCanSend()) {
        _battleClient.battleConnector.actionMove(action, usePrediction);
      }
    }
    public void sendActionMovedAttack(BattleClientProtocol.ActionMovedAttack action, bool usePrediction)
    {
      if (isCanSend()) {
        _battleClient.battleConnector.actionMovedAttack(action, usePrediction);
      }
    }
    public void sendActionNotmovedAttack(BattleClientProtocol.ActionNotmovedAttack action, bool usePrediction)
    {
      if (isCanSend()) {
        _battleClient.battleConnector.actionNotmovedAttack(action, usePrediction);
      }
    }
    public void sendRequestEscapeFromBattle()
    {
      if (isCanSend()) {
        _battleClient.battleConnector.escapeFromBattleRequest();
      }
    }
    public void sendActionPostponementTurn(uint unitId, bool usePrediction)
    {
      if (isCanSend()) {
        _battleClient.battleConnector.postponementStepRequest(unitId, usePrediction);
      }
    }
    /// <summary>
    /// Defence is sent through the connector's actionNotmovedAttack, using the same payload type as
    /// a stationary attack.
    /// </summary>
    public void sendActionDefence(BattleClientProtocol.ActionNotmovedAttack action, bool usePrediction)
    {
      if (isCanSend()) {
        _battleClient.battleConnector.actionNotmovedAttack(action, usePrediction);
      }
    }
    public void sendActionUseSpell(BattleClientProtocol.ActionUseSpell action, bool usePrediction)
    {
      if (isCanSend()) {
        _battleClient.battleConnector.actionUseSpell(action, usePrediction);
      }
    }
    public void sendActionUseFriendSpell(BattleClientProtocol.ActionUseFriendSpell action, bool usePrediction)
    {
      if (isCanSend()) {
        _battleClient.battleConnector.actionUseFriendSpell(action, usePrediction);
      }
    }
    public void sendChangePredictionModeRequest(bool flag)
    {
      if (null != _battleClient && REntityBase.isValid(_battleClient.battleConnector)) {
        _battleClient.battleConnector.changePredictionModeRequest(flag);
      }
    }

    /// <summary>
    /// Applies Photon network simulation settings from a split command line. Tokens start at index
    /// 2, so three or fewer parts do nothing. 'on' and 'off' toggle simulation, key=value tokens
    /// set inlag, outlag, injit or outjit, and unknown keys are ignored. For parts {a, b, on,
    /// inlag=120} simulation is turned on with IncomingLag 120.
    /// </summary>
    public void parseNetlagCmd(string[] parts)
    {
      if (null == arena) {
        return;
      }

      int len = parts.Length;
      if (len <= 2) {
        return;
      }

      ExitGames.Client.Photon.PhotonPeer      peer = ClientNetwork.the.getPhotonPeer();
      ExitGames.Client.Photon.NetworkSimulationSet sets = peer.NetworkSimulationSettings;

      for (int i = 2; i < len; i++) {
        string pmt = parts[i].Trim();
        if (string.IsNullOrEmpty(pmt)) {
          continue;
        }
        switch (pmt) {
          case "on":
            peer.IsSimulationEnabled = true;
            break;
          case "off":
            peer.IsSimulationEnabled = false;
            break;
          default: {
            string[] aa = pmt.Split(new char[] { '=' });
            if (null != aa && 2 == aa.Length) {
              // int.Parse throws on a non-numeric value, which ends the loop with the earlier
              // tokens already applied.
              int val = int.Parse(aa[1]);
              switch (aa[0]) {
                case "inlag":    sets.IncomingLag = val;    break;
                case "outlag":   sets.OutgoingLag = val;    break;
                case "injit":    sets.IncomingJitter = val; break;
                case "outjit":   sets.OutgoingJitter = val; break;
              }
            }
          } break;
        }
      }
      // Writes the resulting simulation state to the arena's temp log when one exists.
      if (null != arena.tempLog) {
        string str = string.Format("<color=FFFFFF>Curr network simulation state - {0}, InLag={1}, InJitter={2}, OutLag={3}, OutJitter={4}", peer.IsSimulationEnabled ? "<color=00FF00>on<color=FFFFFF>" : "<color=FF0000>off<color=FFFFFF>", sets.IncomingLag, sets.IncomingJitter, sets.OutgoingLag, sets.OutgoingJitter);
        arena.tempLog.AddItem(4u, str);
      }
    }

  }
}
