/*
 * Defines the binary messages exchanged with the battle client: each class implements serialize by
 * handing its fields to an ISaver one after another, so the order of those Add calls fixes the
 * stream layout. InitBattleData is the battle setup message and nests lists of Player, Mob,
 * DynamicObstacles and PawnInfo plus a ClientAPvpInfo. DeltaWorld pairs per-turn info with a world
 * snapshot. Enum values travel as ints, kept in private int fields behind typed properties or
 * copied through a temporary int. Player and Mob can be filled from battle-logic army owners.
 */
using System;
using System.Collections.Generic;

using Battle1;
using BattleLogic1;
using Network.Core.BinSaver;
using Protocol;
using SharedTypes;
using RPG;
using RPC = Network.Core.BinSaver.IDataStruct;
using Copy;

using BattleLogic = BattleLogic1.BattleLogic;
using UnitStackBase = Units.UnitStackBase;

namespace BattleClientProtocol
{
  /// <summary>
  /// Per-turn update; turnInfo is created up front, but worldSnapshot starts null until assigned or
  /// read.
  /// </summary>
  public class DeltaWorld : RPC
  {
    public WorldSnapshot worldSnapshot;
    public TurnInfo turnInfo = new TurnInfo();

    public DeltaWorld() { }

    public void serialize(ISaver saver)
    {
      // Turn info goes before the snapshot in the stream; both ends must keep this order.
      saver.Add(ref turnInfo);
      saver.Add(ref worldSnapshot);
    }
  }

  /// <summary>
  /// Setup for one battle. Unset numeric ids default to UInt32.MaxValue, and obstacles, pawnsCell,
  /// waveModeInfo and aPvpInfo start null.
  /// </summary>
  public class InitBattleData : RPC
  {
    public uint battleId = UInt32.MaxValue;
    public string arenaSceneName = String.Empty;
    public string arenaGridName = String.Empty;
    public List<Player> players = new List<Player>();
    public List<Mob> mobs = new List<Mob>();
    public List<PawnOwner> pawns = new List<PawnOwner>();

    public bool isTutorial1Battle;
    public bool isTutorial2Battle;
    public bool isTutorial3Battle;
    public List<DynamicObstacles> obstacles;

    public bool useAdjustLeadership;
    /// <summary>
    /// MaxValue by default, so no level cap applies unless one is set.
    /// </summary>
    public uint maxLevelForPvp = UInt32.MaxValue;
    public uint maxLeadershipForPvp;
    public List<PawnInfo> pawnsCell;

    // для каждой луны - своя; нужны для сохранения препроцесса,
    // иначе закешированные данные будут перетерты на клиенте
    public ArenaPawnInfo.BtlEndCond[] pawnBtlEndCond = new ArenaPawnInfo.BtlEndCond[3];

    public SharedTypes.WaveModeInfo waveModeInfo;

    /// <summary>
    /// Backing int for battleMode, so the saver writes a plain int instead of the enum.
    /// </summary>
    private int _battleMode;
    public BattleMode battleMode
    {
      get { return (BattleMode)_battleMode; }
      set { _battleMode = (int)value; }
    }
    
    public ClientAPvpInfo aPvpInfo;

    /// <summary>
    /// Field order here is the wire order; adding, removing or reordering an Add call changes the
    /// layout for both ends.
    /// </summary>
    public void serialize(ISaver saver)
    {
      saver.Add(ref battleId);
      saver.Add(ref arenaSceneName);
      saver.Add(ref arenaGridName);
      saver.Add(ref players);
      saver.Add(ref mobs);
      saver.Add(ref pawns);
      saver.Add(ref isTutorial1Battle);
      saver.Add(ref isTutorial2Battle);
      saver.Add(ref isTutorial3Battle);
      saver.Add(ref obstacles);
      saver.Add(ref useAdjustLeadership);
      saver.Add(ref maxLevelForPvp);
      saver.Add(ref maxLeadershipForPvp);
      saver.Add(ref pawnsCell);
      
      // Add takes its argument by ref and may replace it, so each end condition is copied to an
      // int, passed through the saver and cast back into the array. The array must keep at least
      // three slots, or these indexes throw.
      int tmp = (int)pawnBtlEndCond[0];
      saver.Add(ref tmp);
      pawnBtlEndCond[0] = (ArenaPawnInfo.BtlEndCond)tmp;

      tmp = (int)pawnBtlEndCond[1];
      saver.Add(ref tmp);
      pawnBtlEndCond[1] = (ArenaPawnInfo.BtlEndCond)tmp;

      tmp = (int)pawnBtlEndCond[2];
      saver.Add(ref tmp);
      pawnBtlEndCond[2] = (ArenaPawnInfo.BtlEndCond)tmp;

      saver.Add(ref waveModeInfo);
      
      saver.Add(ref _battleMode);

      saver.Add(ref aPvpInfo);
    }
  }

  /// <summary>
  /// Describes one player-side participant; side defaults to MAX_VAL, which is outside the real
  /// sides, until it is set.
  /// </summary>
  public class Player : RPC
  {
    public ObjectId objectId = ObjectId.invalidId;

    private int _side = (int)Battle1.SideType.MAX_VAL;
    public Battle1.SideType side {
      get { return (Battle1.SideType)_side; }
      set { _side = (int)value; }
    } // end of Battle1.SideType side

    public SharedTypes.BattleHeroDescription battleHeroDesc;
    public SharedTypes.ClanDescription clanDescription;

    public Player() {}
    /// <summary>
    /// Copies only the identity, starting side, hero and clan descriptions from the battle-logic
    /// owner.
    /// </summary>
    public Player(BattleLogic1.ArmyOwnerPlayer player) {
      objectId = player.objectId;
      side = player.startSide;
      battleHeroDesc = player.battleHeroDesc;
      clanDescription = player.clanDescription;
    } // end of Player(BattleLogic1.ArmyOwnerPlayer player)

    public void serialize(ISaver saver)
    {
      // The ObjectId is written through its value field rather than as a whole object.
      saver.Add(ref objectId.value);
      saver.Add(ref _side);
      saver.Add(ref battleHeroDesc);
      saver.Add(ref clanDescription);
    }
  } // end of public class Player : RPC

  /// <summary>
  /// Describes one mob participant with its army and appearance data.
  /// </summary>
  public class Mob : RPC
  {
    public ObjectId objectId = ObjectId.invalidId;

    private int _side = (int)Battle1.SideType.MAX_VAL;
    public Battle1.SideType side {
      get { return (Battle1.SideType)_side; }
      set { _side = (int)value; }
    } // end of Battle1.SideType side

    public List<SharedTypes.StackDescription> army;
    public uint armyTemplateId = UInt32.MaxValue;
    public int sexFor2stTutorialBattle = -2147483648; //Значимыть равно int.MinValue
    public uint mobLevel;
    public string mobAvatar;
    public string mobName;

    public Mob()
    {} // end of Mob()

    public Mob(BattleLogic1.ArmyOwnerMob mob)
    {
      objectId = mob.objectId;
      side = mob.startSide;

      // Each stack is rebuilt through the StackDescription copy constructor, so the message list
      // holds separate StackDescription objects from the mob's own.
      army = Copy.Copy.getListCopy(mob.army,
                                   it => new SharedTypes.StackDescription(it));

      armyTemplateId = mob.armyTemplateId;
      // Avatar and name are copied only when no army template is set (MaxValue). With a template
      // they stay null, and the template id stands in for them.
      if (armyTemplateId == uint.MaxValue) {
        mobAvatar = mob.avatar;
        mobName = mob.name;
      }
      mobLevel = mob.level;
      sexFor2stTutorialBattle = mob.sexFor2stTutorialBattle;
    } // end of Mob(BattleLogic1.ArmyOwnerMob mob)

    public void serialize(ISaver saver)
    {
      // The stream order differs from field order: avatar and name come before armyTemplateId.
      saver.Add(ref objectId.value);
      saver.Add(ref _side);
      saver.Add(ref army);
      saver.Add(ref mobAvatar);
      saver.Add(ref mobName);
      saver.Add(ref armyTemplateId);
      saver.Add(ref mobLevel);
      saver.Add(ref sexFor2stTutorialBattle);
    } // end of void serialize(ISaver saver)
  } // end of public class Mob : RPC

  /// <summary>
  /// An obstacle covering one cell, or a cell and a neighbour, with the passability each cell had
  /// before it was placed.
  /// </summary>
  public class DynamicObstacles : RPC
  {
    public int cellId = -1;
    public int neghborCellId = -1;
    public string obstaclePrefabName = String.Empty;
    
    private int _prevPassabilityStateCell = (int) Passability.PASS_FOR_NOBODY;
    public Passability prevPassabilityStateCell
    {
      get { return (Passability)_prevPassabilityStateCell; }
      set { _prevPassabilityStateCell = (int)value; }
    }
    
    private int _prevPassabilityStateNeghbor = (int) Passability.PASS_FOR_NOBODY;
    public Passability prevPassabilityStateNeghbor
    {
      get { return (Passability)_prevPassabilityStateNeghbor; }
      set { _prevPassabilityStateNeghbor = (int)value; }
    }

    public DynamicObstacles()
    {}
    
    /// <summary>
    /// Two-cell form: both cells and their earlier passability are recorded.
    /// </summary>
    public DynamicObstacles(int cellId, int neghborCellId, string obstaclePrefabName, Passability prevPassabilityStateCell, Passability prevPassabilityStateNeghbor)
    {
      this.cellId = cellId;
      this.neghborCellId = neghborCellId;
      this.obstaclePrefabName = obstaclePrefabName;
      this.prevPassabilityStateCell = prevPassabilityStateCell;
      this.prevPassabilityStateNeghbor = prevPassabilityStateNeghbor;
    } // end of DynamicObstacles(...)

    /// <summary>
    /// Single-cell form: neighbour id is -1 and its earlier state is PASS_FOR_NOBODY, matching the
    /// field defaults.
    /// </summary>
    public DynamicObstacles(int cellId, string obstaclePrefabName, Passability prevPassabilityState)
    {
      this.cellId = cellId;
      this.neghborCellId = -1;
      this.obstaclePrefabName = obstaclePrefabName;
      this.prevPassabilityStateCell = prevPassabilityState;
      this.prevPassabilityStateNeghbor = Passability.PASS_FOR_NOBODY;
    } // end of DynamicObstacles(...)

    /// <summary>
    /// The earlier passability states are written through their int backing fields.
    /// </summary>
    public void serialize(ISaver saver)
    {
      saver.Add(ref cellId);
      saver.Add(ref neghborCellId);
      saver.Add(ref obstaclePrefabName);
      saver.Add(ref _prevPassabilityStateCell);
      saver.Add(ref _prevPassabilityStateNeghbor);
    } // end of void serialize(ISaver saver)
  } // end of public class DynamicObstacles : RPC

  /// <summary>
  /// Pawn placed on an arena cell. Async-PvP pawns also carry a prefab, a direction, a structure
  /// type with upgrade level and changed parameters.
  /// </summary>
  public class PawnInfo : RPC
  {    
    public int cellId = -1;           // позиция клетки пешки

    public uint creatureId = uint.MaxValue;   // уникальный ID пешки, совпадает с ID существа (не ID стека)

    /// <summary>
    /// Backing int for aPvpDir; MAX_VAL marks no direction.
    /// </summary>
    private int _aPvpDir = (int)Battle1.Neighbors.MAX_VAL;

    public string aPvpPrefabName;     // имя префаба для боя

    public List<ChangedParam> changedParamsList; // список изменившихся параметров пешки, если параметры не передан - значит пешка не изменилась (для AutoPvP)

    /// <summary>
    /// One parameter change as a type/value pair; the type is written as an int.
    /// </summary>
    public struct ChangedParam : RPC
    {
      /// <summary>
      /// Numbers are fixed explicitly because the type crosses the wire as its int value.
      /// </summary>
      public enum ParamType
      {
        NotSet     = 0,
        Health     = 1,
        Damage_Min = 2,
        Damage_Max = 3,
        Attack     = 4,
        Defence    = 5,
      }

      private int _paramType;
      public ParamType paramType
      {
        get { return (ParamType)_paramType; }
        set { _paramType = (int)value; }
      }

      public int value;

      public ChangedParam(ParamType type, int val)
      {
          _paramType = (int)type;
          value = val;
      }

      public void serialize(ISaver saver)
      {
        saver.Add(ref _paramType);
        saver.Add(ref value);
      }
    }
    
    private int _structureType = (int)CastleStructureType.Unknown;
    public CastleStructureType structureType
    {
      get { return (CastleStructureType)_structureType; }
      set { _structureType = (int)value; }
    }
    
    public int upgradeLevel;

    public PawnInfo()
    {}
    
    /// <summary>
    /// Full async-PvP pawn. Health, Damage_Min and Damage_Max are always listed, even when zero, so
    /// such a pawn always counts as changed.
    /// </summary>
    public PawnInfo(int cellId, uint creatureId, string aPvpPawnPrefab, int aPvpHp, int aPvpDamageMin, int aPvpDamageMax, Neighbors dir, CastleStructureType structureType, int upgradeLevel)
    {
      this.cellId = cellId;
      this.aPvpPrefabName = aPvpPawnPrefab;
      this.creatureId = creatureId;
      this.aPvpDir = dir;

      this.changedParamsList = new List<ChangedParam>();
      this.changedParamsList.Add(new ChangedParam(ChangedParam.ParamType.Health, aPvpHp));
      this.changedParamsList.Add(new ChangedParam(ChangedParam.ParamType.Damage_Min, aPvpDamageMin));
      this.changedParamsList.Add(new ChangedParam(ChangedParam.ParamType.Damage_Max, aPvpDamageMax));
      
      this.structureType = structureType;
      this.upgradeLevel = upgradeLevel;
    } // end of PawnInfo(...)

    /// <summary>
    /// Plain pawn: no prefab, no direction, and a null change list.
    /// </summary>
    public PawnInfo(int cellId, uint creatureId)
    {
      this.cellId = cellId;
      this.aPvpPrefabName = null;
      this.creatureId = creatureId;
      this.aPvpDir = Neighbors.MAX_VAL;

      this.changedParamsList = null;
      this.structureType = CastleStructureType.Unknown;
      this.upgradeLevel = 0;
    }

    /// <summary>
    /// Copy constructor; the change list is rebuilt with getListCopyStruct, and since ChangedParam
    /// is a struct its elements are copied by value.
    /// </summary>
    public PawnInfo(PawnInfo inf)
    {
      this.cellId = inf.cellId;
      this.aPvpPrefabName = inf.aPvpPrefabName;
      this.creatureId = inf.creatureId;
      this.aPvpDir = inf.aPvpDir;

      this.changedParamsList = Copy.Copy.getListCopyStruct(inf.changedParamsList);
      this.structureType = inf.structureType;
      this.upgradeLevel = inf.upgradeLevel;
    }

    public Neighbors aPvpDir
    {
      get { return (Neighbors)_aPvpDir; }
      set { _aPvpDir = (int)value; }
    }

    /// <summary>
    /// Reads the same fields in the same order as serialize, but through a Reader; the two must
    /// stay in step.
    /// </summary>
    public void serializeIOS(Reader reader)
    {
      reader.Add(ref cellId);
      reader.Add(ref aPvpPrefabName);
      reader.Add(ref creatureId);
      reader.Add(ref _aPvpDir);
      reader.Add(ref changedParamsList);
      reader.Add(ref _structureType);
      reader.Add(ref upgradeLevel);
    }

    public void serialize(Network.Core.BinSaver.ISaver saver)
    {
      saver.Add(ref cellId);
      saver.Add(ref aPvpPrefabName);
      saver.Add(ref creatureId);
      saver.Add(ref _aPvpDir);
      saver.Add(ref changedParamsList);
      saver.Add(ref _structureType);
      saver.Add(ref upgradeLevel);
    }
  } // end of PawnInfo

  /// <summary>
  /// Async-PvP details: arena id, structure buffs and the defender's pawns.
  /// </summary>
  public class ClientAPvpInfo : RPC
  {
    public string arenaId = String.Empty;
    public List<BuffInfo> buffsList;
    public List<PawnInfo> defenderPawns;

    /// <summary>
    /// Buff granted by one castle structure type, stored as attack/defence entries that reuse
    /// ChangedParam.
    /// </summary>
    public class BuffInfo : RPC
    {
      private int _structureType = (int)CastleStructureType.Unknown;
      public CastleStructureType structureType
      {
        get { return (CastleStructureType)_structureType; }
        set { _structureType = (int)value; }
      }
      public List<PawnInfo.ChangedParam> changedParams;

      public BuffInfo()
      { }

      /// <summary>
      /// Zero buffs are skipped. For example, attack 5 and defence 0 give one Attack=5 entry, and
      /// both zero leave changedParams null.
      /// </summary>
      public BuffInfo(CastleStructureType structureType, int attackBuff, int defenceBuff)
      {
        this.structureType = structureType;
        _addBuffParamSmart(PawnInfo.ChangedParam.ParamType.Attack, attackBuff);
        _addBuffParamSmart(PawnInfo.ChangedParam.ParamType.Defence, defenceBuff);
      } // end of BuffInfo(...)

      public void serialize(ISaver saver)
      {
        saver.Add(ref _structureType);
        saver.Add(ref changedParams);
      }

      /// <summary>
      /// Adds an entry only for a non-zero value and creates the list on first use, so an empty
      /// buff stays null on the wire.
      /// </summary>
      private void _addBuffParamSmart(PawnInfo.ChangedParam.ParamType paramType, int value)
      {
        if (value == 0)
          return;

        if (changedParams == null)
          changedParams = new List<PawnInfo.ChangedParam>();
        changedParams.Add(new PawnInfo.ChangedParam(paramType, value));
      }
    } // end of class BuffInfo

    public ClientAPvpInfo()
    {}

    public void serialize(ISaver saver)
    {
      // Arena id, then buffs, then defender pawns.
      saver.Add(ref arenaId);
      saver.Add(ref buffsList);
      saver.Add(ref defenderPawns);
    }
  }  // end of ClientAPvpInfo
}
