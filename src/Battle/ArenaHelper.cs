/*
 * Battle-scene helper that turns board state and mouse input into visual feedback and dialogs for
 * one Arena. Movement preview runs disableCells and then a breadth-first walk in enableCells, and
 * both share the per-cell range, pfMark and highlight fields. The ability-slot mouse handlers
 * share _cellHighlightForSelfOnly and _mouseInAbilitySlot, so an enter must come before a leave
 * for the highlight to be cleared. Escape and abort dialogs are queued as session tasks. Their
 * button callbacks send the escape request through the arena's network helper, or reset the scene
 * and informer state.
 */
using System.Collections.Generic;

using Common.Logger;

using Battle1;

using RPG;
using Battle;
using Logic;
using Units;
using UnityEngine;


namespace Battle
{
public class ArenaHelper
{
  private static readonly Logger _log = Logger.@get(typeof(ArenaHelper));

  /// <summary>
  /// Splits seconds into whole minutes and leftover seconds and drops fractions. 125.7 gives m = 2
  /// and s = 5 with the two-value tag, while 42.9 gives m = 0 and only the seconds tag with 42.
  /// </summary>
  public static string formatTimeMinSec(float time)
  {
    int m = (int)(time / 60);
    int s = (int)time % 60;
    if (0 != m) {
      return Common.TextManager.Singleton.ParseAndFormat("ArenaTimeStepBig", m, s);
    }
    return Common.TextManager.Singleton.ParseAndFormat("ArenaTimeStepSmal", s);
  }

   /// <summary>
   /// Public state held for other arena code; this class never reads or writes these two fields
   /// after construction.
   /// </summary>
   public LastActiveAbilityBeforeMove lastActiveAbilityBeforeMove = new LastActiveAbilityBeforeMove();
   public UnitStack                   stackUnderMouse;

   Arena                              _arena;
   /// <summary>
   /// True between a handled enter on a self-only ability slot and the next leave; it gates the
   /// cleanup in onMouseLeaveFromAbilitySlot.
   /// </summary>
   bool                               _mouseInAbilitySlot;
   /// <summary>
   /// Cell of the selected stack that is currently highlighted as the target of a self-only
   /// ability.
   /// </summary>
   Cell                               _cellHighlightForSelfOnly;

   public ArenaHelper(Arena arena)
   {
     _arena = arena;
   }

   /// <summary>
   /// Returns the hex step count between two cells. It gives uint.MaxValue if either is null, 0 for
   /// the same id, 1 for direct neighbours, and otherwise an estimate from world positions.
   /// </summary>
   public uint getDistanceBetweenCells(Cell from, Cell to)
   {
     _log.Assert(null != to, "Incorrect incoming params - cell 'to' is null.");
     _log.Assert(null != from, "Incorrect incoming params - cell 'from' is null.");
     if ((null == from) || (null == to)) {
       return uint.MaxValue;
     }

     if (from.id == to.id) {
       return 0;
     }

     if (from.isNeighbor(to)) {
       return 1;
     }

     // Gets a hex direction for the two points from Geometry and measures the angle between that
     // axis and the real offset. The sine ratio built from SharedConsts.RAD120 and SIN_ANGLE_60
     // rescales the straight-line length into a length along the hex axes.
     Neighbors hexDir = Geometry.getDirectionByPoints(from.transform.position, to.transform.position);
     Vector3   dir  = Geometry.neighborDir2VectorDir(hexDir);
     float     ang  = Vector3.Angle(dir, to.transform.position - from.transform.position);
     float     dist = 
       Mathf.Sin(SharedConsts.RAD120 - Geometry.deg2rad(ang)) 
       / SharedConsts.SIN_ANGLE_60 
       * Vector3.Distance(to.transform.position, from.transform.position);
     // Dividing by the loader's cell spacing turns length into steps, and rounding absorbs float
     // error, so 2.97 spacings becomes 3.
     return (uint)Mathf.Round(dist / _arena.loader.distance);
   }

   /// <summary>
   /// Returns the direction whose neighborIds slot holds toCell, scanning from RIGHT_UP up to
   /// MAX_VAL. MAX_VAL also means the cells are not adjacent or one of the ids is unknown.
   /// </summary>
   public Neighbors getDirToNeighbor(int fromCell, int toCell)
   {
     CellBase from = _arena.bl.arenaBoardBase.getCellById(fromCell);
     CellBase to   = _arena.bl.arenaBoardBase.getCellById(toCell);
     if (null != to && null != from) {
       for (Neighbors dir = Neighbors.RIGHT_UP; dir < Neighbors.MAX_VAL; ++dir) {
         if (toCell == from.neighborIds[(int)dir]) {
           return dir;
         }
       }
     }
     return Neighbors.MAX_VAL;
   }

   /// <summary>
   /// Highlights the cells reachable from cell within maxDist steps. disableCells runs first so
   /// that no range or pfMark from an earlier preview survives; a maxDist of 0 highlights only the
   /// start cell.
   /// </summary>
   public void enableCells(Cell cell, uint maxDist)
   {
     disableCells();
     if (null != cell) {
       cell.highlight = CellHighlightType.ForMove;
       if (maxDist > 0) {
         Queue<CellBase> queue = new Queue<CellBase>();
         queue.Enqueue(cell.cellBase);
         cell.range = 0;
         // Breadth-first walk where a cell gets range = parent range + 1 on its first visit and
         // pfMark blocks revisits. With maxDist 2, neighbours get 1 and their free neighbours get
         // 2, while cells at 3 are marked but neither highlighted nor expanded.
         while (0 != queue.Count) {
           CellBase cb2 = queue.Dequeue();

           for (int i = 0; i < (int)Neighbors.MAX_VAL; ++i) {
             var neighbor = cb2.neighbors[i];
             if (null != neighbor && neighbor.cellClient.pfMark == false) {
               neighbor.cellClient.range = cb2.cellClient.range + 1;
               neighbor.cellClient.pfMark = true;

               // Busy or impassable cells are neither highlighted nor enqueued, so the walk cannot
               // pass through them.
               if (neighbor.cellClient.range <= maxDist && !neighbor.isBusy && neighbor.isPassabilityAll) {
                 neighbor.cellClient.highlight = CellHighlightType.ForMove;
                 queue.Enqueue(neighbor);
               }
             }
           }
         }
       }
     }
   }

   /// <summary>
   /// Resets every board cell to the state enableCells expects: no highlight, range -1, unmarked,
   /// no mouse selection and no AoE highlight.
   /// </summary>
   public void disableCells()
   {
     _arena.bl.arenaBoardBase.enumCells(
       (CellBase cb) => {
         var cell = cb.cellClient;
         cell.highlight = CellHighlightType.None;
         cell.range = -1;
         cell.pfMark = false;
         cell.resetMouseSelect();
         cell.needAoeHighlight = false;
       }
     );
   }

   /// <summary>
   /// Acts only while the pointer is over the arena form. The first hit in the RaycastAll array
   /// that has a collider ends the scan, and if it belongs to a Cell that cell receives
   /// OnMouseEnter. With no hits at all the cursor switches to kg_nopath.
   /// </summary>
   public void checkMouseInCell()
   {
     if (Gui.Manager.Singleton.OverWidget == _arena.arenaForm) {
       Ray ray = _arena.arenaCamera.ScreenPointToRay(Input.mousePosition);
       RaycastHit[] hits = Physics.RaycastAll(ray);
       if (0 < hits.Length) {
         for (int i = 0; i < hits.Length; ++i) {
           if (null != hits[i].collider) {
             Cell cell = hits[i].collider.gameObject.GetComponent<Cell>();
             if (cell != null) {
               cell.SendMessage("OnMouseEnter");
             }
             break;
           }
         }
       }
       else {
         _arena.cursor.setCursor("kg_nopath");
       }
     }
   }

   /// <summary>
   /// Shows the ability-target cursor when the selected stack is itself a valid target of the
   /// active ability, and the no-path cursor otherwise.
   /// </summary>
   public void calcCursorOverSelf(SelectedUnit selUnit)
   {
     ArenaHelper._log.Assert(!(null == selUnit.stack), "selected unit not found");
     AbilityBase ab = _arena.abilityProcessor.activeAbility;
     if (ab != null && _arena.abilityProcessor.targetIsPresent(selUnit.stack)) {
       _arena.cursor.setCursorOverTarget(ab, selUnit, selUnit.stack, _arena.abilityProcessor.isActivateSpeel);
     }
     else {
       _arena.cursor.setCursor("kg_nopath");
     }
   }

   /// <summary>
   /// Opens the yes/no escape confirmation unless escape is locked for the player or the battle is
   /// async PvP; the answer goes to _processRequestEscapeFromBattle.
   /// </summary>
   public void tryEscapeFromBattle()
   {
     if (!_arena.currPlayer.player.isLockedEscapeFromBattle && !_arena.bl.isAsyncPvp) {
       Logic.InfoMessageTask task = new InfoMessageTask(Gui.InfoMessageForm.DialogMode.YesNo,
         Gui.InfoMessageForm.BackType.Princess, _processRequestEscapeFromBattle);
       GameCore.getSession().addTask(task);
       task.setTitle("MT_Warning");

       // Rated battles use their own confirmation text, and the penalty coefficient is converted
       // to int and passed as the text's format argument.
       string strTextTag = _arena.bl.isRatedPvp ? "EscapeFromRatedBattle_Confirm" : "EscapeFromBattle_Confirm";
       int deltaBonus    = System.Convert.ToInt32(GameCore.getSession().baseCoefficients.penaltyNextRaitedPvpOfEscape);
       task.setText(strTextTag, deltaBonus);
     }
   }

   public void showExitBattle()
   {
     showTexInArenaPanelLoading("MT_ArenaPanelExitBattle");
   }

   /// <summary>
   /// Static, so it needs no helper instance; closing the message returns the session to
   /// SceneState.Normal through _onBattleAbortCloseMsgBox.
   /// </summary>
   public static void showBattleCanceled()
   {
     Logic.InfoMessageTask task = new Logic.InfoMessageTask(Gui.InfoMessageForm.DialogMode.OkOnly, Gui.InfoMessageForm.BackType.Princess, _onBattleAbortCloseMsgBox);
     GameCore.getSession().addTask(task);
     task.setTitle("MT_Error");
     task.setText("BattleAbort_msgBox");
   }

   /// <summary>
   /// Does nothing when the form has no ArenaPanelLoadingText widget or that widget is not a
   /// RichTextWidget.
   /// </summary>
   public void showTexInArenaPanelLoading(string label)
   {
     Gui.RichTextWidget widLabel = _arena.arenaForm.FindWidget("ArenaPanelLoadingText") as Gui.RichTextWidget;
     if (null != widLabel) {
       widLabel.Text = label;
       widLabel.Visible = true;
     }
   }

   /// <summary>
   /// Picks the _M chat tag for stacks owned by the local player and _O otherwise, formats it with
   /// the unit name, then plays the postponement effect.
   /// </summary>
   public void showPostponementStep(UnitStackBase us)
   {
     Logic.LogicSession session = GameCore.getSession();
     string id = null; 
     if (us.owner == session.playerId) {
       id = "ChatMsg_PostponementStep_M";
     }
     else {
       id = "ChatMsg_PostponementStep_O";
     }
     us.unitModel.showLogChat(Common.TextManager.Singleton.ParseAndFormat(id, us.unitBase.name));
     us.unitModel.showPostponementEffect();
   }

   #region Helpers
   /// <summary>
   /// Previews a self-only ability on the selected unit's cell while the pointer is over its slot,
   /// but only for enabled buttons that pass canHandleMouseEventHelper. A leftover highlight from
   /// an earlier enter is cleared and logged before the new one is set.
   /// </summary>
   internal void onMouseEnterToAbilitySlot(Gui.AbilitySlotData slotData)
   {
     if (canHandleMouseEventHelper(slotData)) {
       if (AbilityBtnState.Enable == slotData.Data.state) {
         if (null != _cellHighlightForSelfOnly) {
           _cellHighlightForSelfOnly.highlight = CellHighlightType.None;
           ArenaHelper._log.Warn("onMouseEnterToAbilitySlot() 'null != _cellHighlightForSelfOnly'");
         }
         _cellHighlightForSelfOnly = _arena.selectedUnit.stack.cell;
         _cellHighlightForSelfOnly.highlight = CellHighlightType.AvailableTarget;
         _cellHighlightForSelfOnly._setAoeHighlight(slotData.Data.ability);
         _mouseInAbilitySlot = true;
       }
     }
   }

   /// <summary>
   /// Clears the preview highlight and forwards a click on the selected unit's own cell to the
   /// arena, passing true.
   /// </summary>
   internal void onMouseClickFromAbilitySlot(Gui.AbilitySlotData slotData)
   {
     if (canHandleMouseEventHelper(slotData)) {
       if (AbilityBtnState.Enable == slotData.Data.state) {
         if (null != _cellHighlightForSelfOnly) {
           _cellHighlightForSelfOnly.highlight = CellHighlightType.None;
         }
         _arena.mouseClick(_arena.selectedUnit.stack.cell, true);
       }
     }
   }

   /// <summary>
   /// Cleans up only after a handled enter. It resets the single-cell highlight and, through the
   /// static Cell helper, the AoE highlight across the arena.
   /// </summary>
   internal void onMouseLeaveFromAbilitySlot(Gui.AbilitySlotData slotData)
   {
     if (_mouseInAbilitySlot) {
       if (null != _cellHighlightForSelfOnly) {
         _cellHighlightForSelfOnly.highlight = CellHighlightType.None;
       }
       Cell._resetAoeHighlight(_arena);
       _mouseInAbilitySlot = false;
     }
   }

   /// <summary>
   /// The &amp;&amp; chain is ordered so that each null check comes before the member it guards. A
   /// missing piece, a dead or non-interactive selection, or an ability not limited to SelfOnly
   /// returns false.
   /// </summary>
   internal bool canHandleMouseEventHelper(Gui.AbilitySlotData slotData)
   {
     return _arena.selectedUnit.canInteraction && _arena.selectedUnit.stack != null && !_arena.selectedUnit.stack.isDead &&
            null != _arena.selectedUnit.stack.cell && null != slotData && null != slotData.Data &&
            null != slotData.Data.ability && slotData.Data.ability.availableCastTarget == AvailableTarget.SelfOnly;
   }
   #endregion

   /// <summary>
   /// Plays victory and then idle on every living non-pawn stack of the winning side, meaning the
   /// local player's stacks when imWin is true and the others otherwise. Returns the constant 2
   /// whatever the number of stacks.
   /// </summary>
   internal float playVictoryForWinner(bool imWin)
   {
     _arena.bl.stackContainer.enumStacks(
       (UnitStackBase us) => { return !(us.isDead || us.isPawn); },
       (UnitStackBase us) => {
         if (imWin) {
           if (us.owner == _arena.currPlayer.objectId) {
             us.unitModel.manager.playOnce("victory", false);
             us.unitModel.manager.playOnce("idle", false);
           }
         }
         else {
           if (us.owner != _arena.currPlayer.objectId) {
             us.unitModel.manager.playOnce("victory", false);
             us.unitModel.manager.playOnce("idle", false);
           }
         }
       },
       false
     );
       
     return 2;
   }

   /// <summary>
   /// True only when a session exists and its damage coefficient for the caster/target pair is
   /// above 1, so 1.25 gives true and exactly 1.0 gives false.
   /// </summary>
   public static bool isBonusAttack(UnitClass caster, UnitClass target)
   {
     bool isBonusAttack = false;
     Logic.LogicSession session = GameCore.getSession();
     if (session != null) { 
       float coeff = session.baseCoefficients.getDamageCoeff(caster, target);
       isBonusAttack = (coeff > 1.0f) ? true : false;     
     }

     return isBonusAttack;
   }

    #region PrivateMethods
    private static void _onBattleAbortCloseMsgBox(Gui.InfoMessageForm.InfoButton button)
    {
      GameCore.getSession().setSceneState(Logic.SceneState.Normal);
    }

   /// <summary>
   /// On Yes, the request is sent only if the selected unit can interact; otherwise an error dialog
   /// appears and its button unfreezes the informer. On No the informer is unfrozen at once, while
   /// a sent request leaves it frozen.
   /// </summary>
   private void _processRequestEscapeFromBattle(Gui.InfoMessageForm.InfoButton button)
   {
     if (Gui.InfoMessageForm.InfoButton.Yes == button) {
       if(_arena.selectedUnit.canInteraction) {
         _arena.networkHelper.sendRequestEscapeFromBattle();
       } else {
         Logic.InfoMessageTask task = new InfoMessageTask(Gui.InfoMessageForm.DialogMode.OkOnly, Gui.InfoMessageForm.BackType.Princess);
         GameCore.getSession().addTask(task);
         task.setTitle("MT_Warning");
         task.setText("EscapeFromBattle_Error");
         task.setButtonsCallback((Gui.InfoMessageForm.InfoButton btn) => { _arena.arenaForm.informer.isFreeze = false; } ); 
       }
     }
     else {
       _arena.arenaForm.informer.isFreeze = false;
     }
   }

   //
   // UI Effects
   //
   public void showLootedRuby(bool isRightPlayer, UnitStackBase us)
   {
    
     // Spawns the ruby at the unit's head effect point and pairs it with a widget on the arena
     // form that follows the ruby through the arena camera. The prefab must carry FlyRubyGo, and
     // the cell from FlyLootManager gives the end point of the flight.
     GameObject go = UnityEngine.Object.Instantiate(this._arena.flyRubyPrefab, us.unitModel.gameObj.transform.position + us.unitModel.player.effectHeadPoint, us.unitModel.gameObj.transform.rotation) as GameObject;
     FlyRubyGo flyRuby = go.GetComponent<FlyRubyGo>();
     Gui.ArenaFlyRubyWidget widget = new Gui.ArenaFlyRubyWidget();
     _arena.arenaForm.AddChild(widget);
     widget.Visible            = true;
     widget.ObjectTransform    = go.transform;
     widget.Camera             = _arena.arenaCamera;
     widget.lifeTimeLinear     = flyRuby.lifeTimeLinear;
     widget.forRightPlayer     = isRightPlayer;
     CellBase cb = FlyLootManager._findTargetCell(_arena, us, null);
     flyRuby.init(cb.cellClient.transform.position, widget);
   }
    #endregion
  }

}
