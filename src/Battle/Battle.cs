using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Battle {
  /** Unit object owner on client (visual manager) */
public class UnitStack {
  #region class constants
  private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(UnitStack));
  #endregion

  #region public field params
  /** Link to shared unit data */
  public Units.UnitStackBase unitStackBase;

  /** Extends pawn functionality if stack is pawn */
  public readonly AnimationPlayer player;
  
  /** Current viwible units in unit stack. */
  public uint count;

  /** Start viwible units in unit stack. */
  public uint startCount;

  /** Stack id */
  public uint id;

  /** Current unit stack health. */
  public uint currHealth;
  
  /** Helper for creation fly text. */
  public Gui.FlyTextEmitterWidget flyTextWidget;

  /** Update stack data */
  public Action<uint> updateStackData;
  public Action<uint, bool> stackAnimationListener;

  public PostAbilityHelper postAbilityHelper;

  public ChainAbilHelper chainAbilityHelper;

  public readonly UnitOutlineHelper unitOutlineHelper;

  #endregion

  private Cell _cell;
  private Cell _deadCell;

  #region ctor
  public UnitStack(AnimationPlayer player) {
    this.player = player;
    player.throwablePlayer.setParent(this);
    postAbilityHelper = new PostAbilityHelper(this);
    chainAbilityHelper = new ChainAbilHelper(this);
    unitOutlineHelper = new UnitOutlineHelper(this);
  }
  #endregion

  #region public props

  /** GameObject of visible unit stack. */
  public GameObject gameObj { get { return player.gameObject; } }
  
  /** Animation objects manager. */
  public AnimationManager manager { get { return player.manager; } }

  /** Unit stack cell client part. Valid if isDead = false. */
  public Cell cell { get { return _cell; } }

  /** Unit stack deadcell client part. Valid if isDead = true. */
  public Cell deadCell { get { return _deadCell; } }

  /** Owner user name info (what player add stack into battle). */
  public string ownerName = string.Empty;

  public Protocol.ObjectId ownerObjId = Protocol.ObjectId.invalidId;

  /** True if unit stack is dead. */
  public bool isDead { get { return 0 == count; } }

  /** Real State */
  public Battle1.SideType realSide { get { return unitStackBase.realSide; } }

  /**
   * Direction by (0 .. MAX) as clockwise direction, start for direction to up.
   * @see Geometry.NeighborsEnum
   */
  public Battle1.Neighbors visualDir {
    set {
      // Values outside RIGHT_UP..MAX_VAL-1 are ignored, and the stack keeps its old facing and transform.
      if (value >= Battle1.Neighbors.RIGHT_UP && value < Battle1.Neighbors.MAX_VAL) {
        _visualDir = value;
        gameObj.transform.forward = Geometry.neighborDir2VectorDir(_visualDir);
      }
    }
    get {
      return _visualDir;
    }
  }
  public bool isPawnCanRotate {
    get {
      bool result = false;
      if (this.unitStackBase.isPawn) {
        result = this.player.isCanRotate;
      }
      else {         
        UnitStack._log.Error("Battle.UnitStack.isPawnCanRotate: try get property for not pawn.");
      }
      return result;
    }
  }
  #endregion

  /// <summary>
  /// MAX_VAL means no facing has been set yet. The setter never stores it.
  /// </summary>
  private Battle1.Neighbors _visualDir = Battle1.Neighbors.MAX_VAL;

  /** Clear info about cell owner. Call when cell destroy. */
  internal void _clearCellsInfo() {
    _cell = null;
    _deadCell = null;
    gameObj.transform.position = Vector3.zero;
  }

  /** Set new unit stack cell. Old cell remove unit stak link*/
  public void setCell(Cell newCell) {
    // Frees the old cell before taking the new one, so no two cells keep this stack id. Moving to
    // the same cell clears and then resets its id. A null newCell throws.
    if (null != cell) {
      cell.stackId = 0;
    }
    newCell.stackId = id;
    _cell = newCell;
    // The model snaps to the cell center with no animation.
    gameObj.transform.position = cell.transform.position;
  }

  /** On stack death */
  public void setDead() {
    // Keeps the last live cell as deadCell so the body stays where it fell. Calling this when
    // already dead leaves deadCell unchanged.
    if (null != _cell) {
      _deadCell = _cell;
      _cell.stackId = 0;
      _cell = null;
    }
    currHealth = 0;
    // count 0 is what makes isDead true, so this must stay even when health is already 0.
    count = 0;
  }

  /** Only for UI when log */
  public void setDeadCell(Cell c) {
    // Marks a corpse cell without resetting count or health. Callers set those separately.
    if (null != _cell) {
      _cell.stackId = 0;
      _cell = null;
    }
    _deadCell = c;
  }

  /** Setting new unit stack data. */
  public void setNewParams(BattleClientProtocol.ChangedStackParams csp)
  {
      List<BattleClientProtocol.NewPrmForAffected> ls = csp.newParams;
      if (ls != null && ls.Count > 0)
      {
          int j = ls.Count;
          for (int i = 0; i < j; i++)
          {
              List<BattleClientProtocol.StackParam> lsp = ls[i].newParams;
              if (lsp != null && lsp.Count > 0)
              {
                  for (int k = 0; k < ls[i].newParams.Count; k++)
                  {
                      BattleClientProtocol.StackParam sp = ls[i].newParams[k];
                      // Server values are floats. They are rounded to the nearest integer and then
                      // cast to uint, so a negative value wraps.
                      if (sp.paramName == Battle1.ChangedPrms.CurrHealth)
                          currHealth = (uint)Mathf.RoundToInt(sp.value);
                              else if (sp.paramName == Battle1.ChangedPrms.CurrUnitCount)
                              {
                                  count = (uint)Mathf.RoundToInt(sp.value);
                     
                                  // Death is played before setDead, while the stack still holds
                                  // its live cell. The cell is freed right after.
                                  if (count == 0)
                                  {
                                      manager.playOnce("death", true); 
                                      setDead();
                                  }
                              }
                  }
              }
          }
          // Runs once after all changes, and only if the change list is non-empty.
          updateStackData(id);
      }
  }

  /** Show fly text when stack effects receive abillity. */
  public void showFlyText(List<FlyTextParamsData> texts)
  {
    if (flyTextWidget != null && texts != null && texts.Count > 0) {
      int j = texts.Count;
      for (int i = 0; i < j; i++) {
        flyTextWidget.PushText(texts[i].flyVelocity, texts[i].forFlyText);
      }
    }
  }
  /** Show text in player log Hud. */
  public void showLogChat(List<string> texts)
  {
    Gui.ChatWidget hud = player.arena.tempLog;
    if (hud != null && texts != null && texts.Count > 0) {
        int j = texts.Count;
        for (int i = 0; i < j; i++) {
          hud.AddItem(4, texts[i], true);
      }
    }
  }
  /** Show text in player log Hud. */
  public void showLogChat(string text)
  {
    Gui.ChatWidget hud = player.arena.tempLog;
    // Null or empty text is skipped, with no log entry.
    if (hud != null && !string.IsNullOrEmpty(text)) {
      hud.AddItem(4, text, true);
    }
  }

  /** Show effect for postpone action */
  public void showPostponementEffect() {
    // Without the prefab this logs an error and shows nothing.
    if (null == player.arena.postponementEffectPrefab) {
      _log.Error("Not set 'postponementStepEffectPrefab'");
      return;
    }
    UnityEngine.Object.Instantiate(player.arena.postponementEffectPrefab, player.transform.position, player.transform.rotation);
  }

  /// <summary>
  /// Defaults to the model origin when abil is null or targets neither body nor head. Offsets are
  /// local and converted to world space.
  /// </summary>
  public Vector3 getPointEffectTarget(RPG.AbilityBase abil) {
    Vector3 res = player.gameObject.transform.position;
    if (abil != null) {
      switch (abil.pointEffectTarg) {
      case RPG.PointPlayRecieverEffect.Body:
        res = player.gameObject.transform.TransformPoint(player.effectBodyPoint);
        break;
      case RPG.PointPlayRecieverEffect.Head:
        res = player.gameObject.transform.TransformPoint(player.effectHeadPoint);
        break;
      }
    }
    return res;
  }

  public bool findEnemyNeighbor() {
    if (null != cell) {
      var ourSide = realSide;
      // Hex cells have six neighbors, and stackId 0 marks an empty cell. A dead stack has no cell,
      // so it returns false.
      for (int i = 0; i < 6; ++i) {
        var neigh = cell.cellBase.neighbors[i];
        if (null != neigh && 0 != neigh.stackId) {
          var otherUnit = player.arena.units.getUnitStackById(neigh.stackId);
          if (null != otherUnit) {
            if (ourSide != otherUnit.realSide) {
              return true;
            }
          }
        }
      }
    }
    return false;
  }

  /// <summary>
  /// forResurrect == true if reset to start and chenge logic state. forResurrect == false after processing command set unit state.
  /// </summary>
  /// <param name="forResurrect"><see langword="true"/> if reset to start and chenge logic state. <see langword="false"/> if after processing command set unit state.</param>
  public void synchroByLogicState(bool forResurrect) {
    // Copies server logic state over the visual state. Cell links are rebuilt from unitStackBase,
    // not from the previous _cell.
    count = (uint)unitStackBase.currCount;
    currHealth = unitStackBase.currHealth;

    if (unitStackBase.isDead) {
      // cell, deadCell, gameObj.transform.position synchro
      _cell = null;
      // The dead cell is notified before it becomes deadCell, and the model moves there.
      unitStackBase.deadCell.cellClient.setDeadUnit(this);
      _deadCell = unitStackBase.deadCell.cellClient;
      gameObj.transform.position = deadCell.transform.position;
      // visualDir synchro
      visualDir = unitStackBase.direction;
      _deadCell.stackId = _deadCell.stackId;
    }
    else {
      // cell, deadCell, gameObj.transform.position synchro
      _deadCell = null;
      _cell = unitStackBase.cell.cellClient;
      // The old cell is not cleared here, so its stackId stays as the logic state left it.
      _cell.stackId = unitStackBase.id;
      gameObj.transform.position = cell.transform.position;
      // visualDir synchro
      visualDir = unitStackBase.direction;
    }

    // Animation and stun effects update last, after position and facing match logic.
    player.synchroAnimByLogicState(forResurrect);

    player.rootStunShockManager.update();
  }
}

/**
 * Helper for create unit object by name. Bind unity3d prefabs and UnitStack.
 * @designer_doc_link6param Factory_creatingUnits
 */
public class UnitsFactory {
  #region class constants
  private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(UnitsFactory));
  #endregion

  #region props
  public Arena arena { get; private set; }
  #endregion

  #region ctor and dtor
  public UnitsFactory(Arena arena)
  {
    this.arena = arena;
  }
  #endregion

  #region public

  /**
   * Create visual unit object (GameObject) and link in UnitStack object.
   * @param us shared unit stack informatin
   */
  public UnitStack create(Units.UnitStackBase us)
  {
    DataStructs.ArmyUnit ud = us.unitBase.unitDescription;
    // Without a place cell no model is created, and the caller gets null.
    var place = us.getPlaceCellRef();
    if (null == place) {
        _log.Error("UnitsFactory.create(): Error get unit place cell, stackId={0}, prefab='{1}'"
          , us.id, ud.atomName);
      return null;
    }

    String assetName = ud.atomName;
    // Pawns may use a separate prefab name. Errors still report atomName.
    if (us.isPawn && us.pawnInfo != null && !String.IsNullOrEmpty(us.pawnInfo.aPvpPrefabName)) {
      assetName = us.pawnInfo.aPvpPrefabName;
    }

    var prefabUnit  = _getUnitPrefab(assetName, us.isPawn);
    if (prefabUnit == null) {
      _log.ErrorA("UnitsFactory.create(): Can't get stackId {0} unit prefab by name `{1}`."
        , us.id, ud.atomName);
      return null;
    }

    var gm = UnityEngine.Object.Instantiate(
      prefabUnit, place.cellClient.transform.position, place.cellClient.transform.rotation
      ) as GameObject;

    var player = gm.GetComponent<AnimationPlayer>();
    player.setArena(arena);

    var stack = player.stack;

    stack.id = us.id;
    // A stack with zero units is placed as a corpse and never occupies its cell.
    if (us.currCount == 0) {
      stack.setDeadCell(place.cellClient);
    } else {
      stack.setCell(place.cellClient);
    }
    stack.count = (uint)us.currCount;
    stack.startCount = (uint)us.startCount;
    stack.currHealth = us.currHealth;
    stack.ownerName = us.ownerName;
    stack.ownerObjId = us.owner;
    // Set after placement, so the facing applies to the positioned model.
    stack.visualDir = us.direction;

    return stack;
  }
  #endregion

  /// <summary>
  /// Search order is pawns (pawns only), then start_creatures, then creatures. Only the last miss
  /// logs an error, so a miss in the earlier bundles is expected.
  /// </summary>
  private UnityEngine.Object _getUnitPrefab(String atomName, bool isPawn) {
    UnityEngine.Object prefab = null;
    if (isPawn) {
      prefab = _tryLoadPrefab("pawns", atomName, showError: false);
    }

    if (null == prefab) {
      prefab = _tryLoadPrefab("start_creatures", atomName, showError: false)
            ?? _tryLoadPrefab("creatures", atomName, showError: true);
    }

    return prefab;
  }

  private UnityEngine.Object _tryLoadPrefab(String bandleName, String resoureName, bool showError) {
    UnityEngine.Object prefab = null;

    // A missing bundle is logged, and the search continues with the next bundle.
    var bandle = GameCore.getBundleLoader()._assetsLoader.GetResource(bandleName);
    if (bandle == null) {
      _log.Error("UnitsFactory.create(): Can't get bandle name='{0}' for load prefab name='{1}'", bandleName, resoureName);
    } else {
      prefab = bandle.GetResourceObjectByName(resoureName, showError);
    }

    return prefab;
  }
}

} // Battle.
