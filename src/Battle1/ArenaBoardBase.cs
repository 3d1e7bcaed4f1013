/*
 * Builds a hexagonal battle board from a storage folder and answers placement and distance queries
 * on it. createArenaFromFolderData reads the obstacle and pawn settings, the cell distance and the
 * spawn layers, then the cells; neighbor ids become references only after every cell is in the
 * id-indexed list. Later calls look cells up by id: getSpecialSpawnCell falls back from the side's
 * spawn layer to nearby cells and then to any free cell, while placeObstacles and
 * prepareForPlacePawns make the cells they take impassable. The per-side battle end conditions are
 * written back by ArenaPawnInfo through setBattlePawnMode.
 */
using System;
using System.Collections.Generic;
using Storage;
using BattleClientProtocol;
using Common.Logger;

namespace Battle1
{
	public class ArenaBoardBase
	{
		/// <summary>
		/// Obstacle settings read from the arena folder; a missing group is stored as string.Empty,
		/// and a missing count or chance as 0.
		/// </summary>
		public string obstacleGroup = null;
		public int obstacleCount = 0;
		public int obstacleChance = 0;
		protected static readonly Logger _log = Logger.get(typeof(ArenaBoardBase));

		/// <summary>
		/// Spawn layers in storage order; each pairs a layer name with a list of cell ids.
		/// </summary>
		private List<CLayer> _layers = null;
		/// <summary>
		/// Cells indexed by their id, so _cells[i].id == i; ids missing from the data leave null
		/// holes, and every loop here skips them.
		/// </summary>
		private List<CellBase> _cells = null;
		/// <summary>
		/// Cell distance from the chessboard folder; it is NaN until a board has loaded, and
		/// getDistanceBetweenCell divides by it to turn world length into steps.
		/// </summary>
		private float _distance = float.NaN;
		/// <summary>
		/// Battle end condition per side, indexed by (int)SideType; MAX_VAL marks a side with no
		/// condition set.
		/// </summary>
		private ArenaPawnInfo.BtlEndCond[] _pawnBattleMode = new ArenaPawnInfo.BtlEndCond[Defines.SIDE_DATA_COUNT];

		public ArenaBoardBase()
		{
			obstacleGenerator = new ObstacleGenerator(this);
			pawnsGenerator = new PawnsGenerator(this);
			arenaPawnInfo = new ArenaPawnInfo();
			_pawnBattleMode[(int)SideType.AGGRESSOR] = ArenaPawnInfo.BtlEndCond.MAX_VAL;
			_pawnBattleMode[(int)SideType.DEFENDER] = ArenaPawnInfo.BtlEndCond.MAX_VAL;
			_pawnBattleMode[(int)SideType.NEUTRAL] = ArenaPawnInfo.BtlEndCond.MAX_VAL;
			specialPveBattle = false;
		}

		public float distance { get { return _distance; } }
		public ObstacleGenerator obstacleGenerator { get; private set; }
		public List<DynamicObstacles> obstacleList { get; private set; }
		public string arenaGridName { get; private set; }

		public PawnsGenerator pawnsGenerator { get; private set; }
		public List<PawnInfo> pawnsList { get; private set; }
		public ArenaPawnInfo arenaPawnInfo { get; private set; }
		public ArenaPawnInfo.BtlEndCond[] pawnBattleMode { get { return _pawnBattleMode; } }
		public bool specialPveBattle { get; private set; }

		/// <summary>
		/// Unlinks each cell's parent and neighbors before emptying the list, so cells still
		/// referenced elsewhere no longer point at one another; obstacle and pawn settings are
		/// kept.
		/// </summary>
		public void clear()
		{
			if (_layers != null) { _layers.Clear(); }
			if (_cells != null) 
			{
				enumCells(delegate(CellBase c) 
					{
						c.parent = null;
						if (c.neighbors != null) 
						{
							for (int i = 0; i < c.neighbors.Length; i++)
							{ c.neighbors[i] = null; }
						}
					});
				_cells.Clear(); 
			}
		}

		/// <summary>
		/// Returns false on any missing folder or cell error and leaves the board partly loaded;
		/// arenaGridName is set first so that later error messages can name the grid.
		/// </summary>
		public bool createArenaFromFolderData(CStorageFolder fld, string arenaGridName)
		{
			this.arenaGridName = arenaGridName;
			if (fld == null)
			{
				_log.Error("Null referece for arena data folder.");
				return false;
			}

			CStorageFolder arenaFld = ((CStorageFolder)fld.GetFolder(ArenaLoadXmlDecl.LOC_ARENA_FLD));
			if (arenaFld == null)
			{
				_log.Error("Can't get folder '{0}'.", ArenaLoadXmlDecl.LOC_ARENA_FLD);
				return false;
			}

			obstacleGroup = arenaFld.GetItemAsString(ArenaLoadXmlDecl.OBSTACLE_GROUP_DATA, string.Empty);
			if (string.IsNullOrEmpty(obstacleGroup))
			{ obstacleGroup = string.Empty; }
			obstacleCount = arenaFld.GetItemAsInt(ArenaLoadXmlDecl.OBSTACLE_COUNT_DATA, 0);
			obstacleChance = arenaFld.GetItemAsInt(ArenaLoadXmlDecl.OBSTACLE_CHANCE_DATA, 0);

			// A pawn-info failure is only logged and loading goes on, so a bad pawn group does not
			// stop the board from being built.
			if (!_loadPawnsInfo(arenaFld))
			{ 
				_log.Error("ArenaBoardBase.createArenaFromFolderData(): "
					+ "Error while load pawns info, arenaGrid='{0}'", arenaGridName);
			}

			CStorageFolder chessboardFld = (arenaFld.GetItem(ArenaLoadXmlDecl.CHESSBOARD_FLD) as CStorageFolder);
			if (chessboardFld == null)
			{
				_log.Error("Can't get folder '{0}'.", ArenaLoadXmlDecl.CHESSBOARD_FLD);
				return false;
			}

			_distance = chessboardFld.GetItemAsFloat(ArenaLoadXmlDecl.DISTANCE_DATA);

			CStorageFolder layersFld = (chessboardFld.GetItem(ArenaLoadXmlDecl.LAYERS_DATA) as CStorageFolder);
			if (layersFld == null)
			{
				_log.Error("Can't get folder '{0}'.", ArenaLoadXmlDecl.LAYERS_DATA);
				return false;
			}

			if (layersFld.Count == 0) 
			{
				_log.Error("Data '{0}', layers count is zero.", ArenaLoadXmlDecl.CHESSBOARD_FLD);
				return false; 
			}
			_layers = new List<CLayer>(layersFld.Count);
			for (int i = 0; i < layersFld.Count; ++i)
			{
				CStorageItem item = layersFld.GetItem(i);
				// CLayer gets the item's name and string value; getSpawnCell later compares its
				// name with a Layers value and reads its items as cell ids.
				CLayer layer = new CLayer(item.Name, item.asString());
				_layers.Add(layer);
			}

			// Cells load last, and their loader also links the neighbors.
			return _loadCells(chessboardFld);
		}

		/// <summary>
		/// Returns null for an id outside the list as well as for an id hole.
		/// </summary>
		public CellBase getCellById(int id)
		{
			if ((0 <= id) && (id < _cells.Count))
			{ return _cells[id]; }
			{ return null; }
		}

		/// <summary>
		/// On every failure dist stays uint.MaxValue and the result is false; the same cell gives 0
		/// and a direct neighbor gives 1 without any geometry.
		/// </summary>
		public bool getDistanceBetweenCell(CellBase from, CellBase to, out uint dist)
		{
			dist = uint.MaxValue;

			if (to == null)
			{
				_log.Error("Incorrect incoming params - cell 'to' is null.");
				return false;
			}
			if (from == null)
			{
				_log.Error("Incorrect incoming params - cell 'from' is null.");
				return false;
			}

			if (from.id == to.id)
			{
				dist = 0;
				return true;
			}
			if (from.isNeighbor(to.id))
			{
				dist = 1;
				return true;
			}

			// The vector is snapped to the nearest of the six directions, so the angle θ between
			// the two is at most 30 degrees.
			Neighbors dir = Geometry.getDirectionByPoints(from.pos, to.pos);
			Point dirPoint = new Point();
			if (!Geometry.getVectorFromDirection(dir, ref dirPoint))
			{
				_log.ErrorA("Can't convert value from enum '{0}'={1} to vector direction.", "Battle.Neighbors", dir);
				return false;
			}

			float denominator = Geometry.cosBetweenVector(dirPoint, to.pos - from.pos);
			if (float.IsNaN(denominator))
			{
				_log.ErrorA("Error get cosinus angle between vectors v1={0} v2={1}"
					, dirPoint.ToString(), (to.pos - from.pos).ToString());
				return false;
			}
			// Taking RAD120 as 120 degrees, the law of sines splits the vector of length L into
			// steps along two directions 60 degrees apart, and their summed length is
			// L·sin(120°-θ)/sin 60°. Example: cell distance 1 and a vector (3, 1.732) of length
			// 3.464 at 30 degrees give θ = 30°, D = 3.464/0.866 = 4, so dist = 4.
			double D = Math.Sin((SharedConsts.RAD120) - Math.Acos(denominator))
				/ SharedConsts.SIN_ANGLE_60 * Geometry.getLength(from.pos, to.pos);

			dist = (uint)(Math.Round(D / this.distance));
			return true;
		}

		/// <summary>
		/// Only AGGRESSOR (LAYER_HERO_10) and DEFENDER (LAYER_ENEMY_10) have spawn layers, and any
		/// other side returns null; spawnIndex picks a cell id from the first layer whose name
		/// matches.
		/// </summary>
		public CellBase getSpawnCell(SideType sideType, uint spawnIndex, out Neighbors spawnDir)
		{
			spawnDir = Neighbors.MAX_VAL;
			Layers l = Layers.LAYERS_COUNT;
			if (sideType == SideType.AGGRESSOR) 
			{ l = Layers.LAYER_HERO_10; }
			else if (sideType == SideType.DEFENDER) 
			{ l = Layers.LAYER_ENEMY_10; }
			else
			{
				_log.Error("Unknown side={0} for '{1}'", sideType, "getSpawnCell()");
				return null; 
			}

			// Определяем смeщение для доступа в массив.
			for (int i=0; i<_layers.Count; ++i)
			{
				CLayer layer = _layers[i];
				if ((layer == null) || (layer.name != l))
				{ continue; }

				// Защита от того, что на сервере и клиенте разные арены.
				if ((uint)layer.items.Count <= spawnIndex)
				{
					_log.Error("Spawn index={0} more or equal 'CLayer.items.Count'", spawnIndex);
					return null;
				}

				int cellOffs = layer.items[(int)spawnIndex];
				CellBase spawnCell = this.getCellById(cellOffs);
				if (spawnCell != null)
				{
					// The cell's facing is held in the MASK_PASS_DIRECTION bits of its property; a
					// value at or above MAX_VAL is rejected.
					spawnDir = (Neighbors)(int)(spawnCell.property & BattleGlobal.MASK_PASS_DIRECTION);
					if (spawnDir >= Neighbors.MAX_VAL)
					{
						_log.Error("Bad spawn direction={0}, cellId={1}, property={2}, arenaGrid='{3}'"
							, spawnDir, spawnCell.id, spawnCell.property, arenaGridName);
						spawnDir = Neighbors.MAX_VAL;
						return null;
					}
				}
				// A cell id that does not resolve still ends here with null, and spawnDir stays
				// MAX_VAL.
				return spawnCell;
			}

			_log.Error("Layer({0}) not found for '{1}'", l, "getSpawnCell()");
			return null;
		}

		/// <summary>
		/// Falls back in this order: the spawn cell itself, the next free cell of the same spawn
		/// layer, cells further along the spawn direction, each direct neighbor of the spawn cell,
		/// and last the first free cell of the whole board, which may be null. Free means not busy
		/// and passable for all.
		/// </summary>
		public CellBase getSpecialSpawnCell(SideType sideType, uint spawnIndex, out Neighbors spawnDir)
		{
			CellBase c = getSpawnCell(sideType, spawnIndex, out spawnDir);
			if (c == null)
			{
				_log.Error("ArenaBoardBase.getSpecialSpawnCell(): Can't find spawn cell, side={0}, spawnIndex={1}"
					, sideType, spawnIndex);
				return null;
			}

			if ((!c.isBusy) && c.isPassabilityAll)
			{ return c; }

			CellBase ret = findFreeSpawnCell(spawnIndex, sideType);
			if ((ret != null) && (!ret.isBusy) && (ret.isPassabilityAll))
			{ return ret; }

			ret = c;
			// Walks in a straight line from the spawn cell until it finds a free cell or reaches
			// the board edge, where the neighbor is null.
			do
			{
				// 1. По тому же направлению.
				ret = ret.getNeighborByDirection(spawnDir);
				if ((ret != null) && (!ret.isBusy) && (ret.isPassabilityAll))
				{ return ret; }
			}while (ret != null);

			for (Neighbors n = Neighbors.RIGHT_UP; n < Neighbors.MAX_VAL; ++n)
			{
				ret = c.getNeighborByDirection(n);
				if ((ret != null) && (!ret.isBusy) && (ret.isPassabilityAll))
				{ return ret; }
			}

			return findFreeCell();
		}

		/// <summary>
		/// Scans the side's spawn layer cyclically, starting after spawnIndex and stopping when it
		/// comes back to it, so the cell at spawnIndex is never returned. Example: with four items
		/// and spawnIndex 2 it checks items 3, 0 and 1, then returns null.
		/// </summary>
		public CellBase findFreeSpawnCell(uint spawnIndex, SideType sideType)
		{
			Layers layer = Layers.LAYERS_COUNT;
			if (sideType == SideType.AGGRESSOR) 
			{ layer = Layers.LAYER_HERO_10; }
			else if (sideType == SideType.DEFENDER) 
			{ layer = Layers.LAYER_ENEMY_10; }
			else
			{
				_log.Error("Unknown side={0} for '{1}'", sideType, "findFreeSpawnCell()");
				return null; 
			}

			CLayer l = _layers.Find(delegate(CLayer cl)
			{
				return ((cl != null) && (layer == cl.name));
			});
			if (l == null)
			{
				_log.Error("ArenaBoardBase.findFreeSpawnCell(): Layer '{0}' for side '{1}' not found"
					, layer, sideType);
				return null;
			}
			if (l.items.Count <= spawnIndex)
			{
				_log.Error("ArenaBoardBase.findFreeSpawnCell(): Incorrect spawnIndex={2}, layer '{0}', "
					+ "side '{1}'", layer, sideType, spawnIndex);
				return null;
			}

			int i = (int)(spawnIndex + 1);
			while (true)
			{
				if (i == spawnIndex)
				{ return null; }

				// Past the end the index wraps to 0 without testing a cell, and the next pass
				// checks item 0.
				if (i >= l.items.Count)
				{ i = 0; }
				else
				{
					CellBase c = this.getCellById(l.items[i]);
					if ((c != null) && (!c.isBusy) && (c.isPassabilityAll))
					{ return c; }
					++i;
				}
			}
		}

		/// <summary>
		/// Skips the null holes left by missing ids.
		/// </summary>
		public void enumCells(Action<CellBase> action)
		{
			int size = _cells.Count;
			for (int i=0; i<size; ++i)
			{
				CellBase c = _cells[i];
				if (c == null) { continue; }
				action(c);
			}
		}

		/// <summary>
		/// Returns the first cell in id order that is not busy and is passable for all, or null
		/// when there is none.
		/// </summary>
		public CellBase findFreeCell()
		{
			return _cells.Find(delegate(CellBase c) 
				{
					bool ret = false;
					if (c!=null)
					{ ret = (!c.isBusy) && (c.isPassabilityAll); }
					return ret; 
				});
		}

		/// <summary>
		/// Calls doubleObst when the obstacle's neighbor cell id resolves to a cell and oneObst
		/// otherwise; an obstacle whose own cell id does not resolve is logged and skipped.
		/// </summary>
		public void enumObstacles(Action<CellBase, CellBase, string> doubleObst
			, Action<CellBase, string> oneObst
			)
		{
			if (obstacleList != null)
			{
				int size = obstacleList.Count;
				if (size > 0)
				{
					for (int i=0; i<size; ++i)
					{
						DynamicObstacles obst = obstacleList[i];
						CellBase c1 = getCellById(obst.cellId);
						CellBase c2 = getCellById(obst.neghborCellId);
						if (c1 == null)
						{
							_log.Error("Bad data for obstacle, can't found cellId={0}"
								, obst.cellId);
						}
						else
						{
							if (c2 == null) 
							{ oneObst(c1, obst.obstaclePrefabName); }
							else
							{ doubleObst(c1, c2, obst.obstaclePrefabName); }
						}
					}
				}
			}
		}

		/// <summary>
		/// Clears mark and parent and sets range to -1 on every cell, so a later pass over the
		/// board starts from a common state.
		/// </summary>
		public void resetPfMark()
		{
			_cells.ForEach(delegate(CellBase c) 
				{
					if (c != null)
					{
						c.mark = false;
						c.parent = null;
						c.range = -1;
					}
				});
		}

		/// <summary>
		/// There is no range check here, so an out-of-range side throws; ArenaPawnInfo.addInfo
		/// checks the side before it calls this.
		/// </summary>
		public void setBattlePawnMode(SideType side, ArenaPawnInfo.BtlEndCond cond)
		{
			_pawnBattleMode[(int)side] = cond;
		}

		/// <summary>
		/// Keeps the list for later enumObstacles calls and makes every obstacle cell impassable to
		/// all, both cells of a double obstacle included.
		/// </summary>
		public void placeObstacles(List<DynamicObstacles> list)
		{
			obstacleList = list;
			enumObstacles(delegate(CellBase c1, CellBase c2, string prefabName)
				{
					c1.setPassability(Passability.PASS_FOR_NOBODY);
					c2.setPassability(Passability.PASS_FOR_NOBODY);
				}
				, delegate(CellBase c, string prefabName)
				{ c.setPassability(Passability.PASS_FOR_NOBODY); }
				);
		}

		/// <summary>
		/// Stores the list and takes the given array itself as the battle-mode array, so a change
		/// made through either reference is seen by both. Each pawn's cell is made impassable.
		/// </summary>
		public void prepareForPlacePawns(List<PawnInfo> list, ArenaPawnInfo.BtlEndCond[] pawnBtlEndCond)
		{
			pawnsList = list;
			_pawnBattleMode = pawnBtlEndCond;
			if (pawnsList != null)
			{
				pawnsList.ForEach(delegate(PawnInfo p) 
					{
						CellBase c = getCellById(p.cellId);
						if (c == null)
						{
							_log.Error("ArenaBoardBase.prepareForPlacePawns(): can't get pawnCell id={0}"
								, p.cellId);
							// Returning from the delegate only skips this pawn; ForEach goes on
							// with the next one.
							return;
						}
						c.setPassability(Passability.PASS_FOR_NOBODY);
					});
			}
		}

		/// <summary>
		/// The first bad item stops the load with false, leaving the cells read so far in the list
		/// with their neighbors unlinked.
		/// </summary>
		private bool _loadCells(CStorageFolder _data)
		{
			CStorageFolder cellFld = ((CStorageFolder)_data.GetItem(ArenaLoadXmlDecl.CELLS_DATA));
			if (cellFld == null)
			{
				_log.Error("Can't get folder '{0}'.", ArenaLoadXmlDecl.CELLS_DATA);
				return false;
			}

			_cells = new List<CellBase>(cellFld.Count);
			for (int i = 0; i < cellFld.Count; ++i)
			{
				CStorageItem item = cellFld.GetItem(i);
				if (item == null)
				{
					_log.Error("Can't get item({0}) from folder '{1}'.", i, ArenaLoadXmlDecl.CELLS_DATA);
					return false;
				}

				CStorageFolder cellItem = item as CStorageFolder;
				if (cellItem == null)
				{
					_log.Error("Can't cast item({0}) as folder.", i);
					return false;
				}

				CellBase c = _createCell(cellItem);
				if (c == null)
				{
					_log.Error("Error crete cell.");
					return false;
				}
				this._addCell(c);
			}

			// Neighbors are linked only now because a neighbor id may name a cell that comes later
			// in the folder.
			_initNeighbors();
			return true;
		}

		private void _addCell(CellBase c)
		{
			_log.Assert(c.isInit, "Only inited cell can added to list, cellId={0}.", c.id);

			// Cells may arrive out of id order: a lower id fills its null slot, and a higher id
			// first pads the list with nulls. Example: ids 3 then 1 give [null, null, null, c3],
			// then [null, c1, null, c3].
			if (c.id < _cells.Count)
			{
				_log.Assert(null == _cells[c.id], "CellId={0} already added.", c.id);
				_cells[c.id] = c;
			}
			else
			{
				while(_cells.Count < c.id)
				{ _cells.Add(null); }
				_cells.Add(c);
			}
		}

		private CellBase _createCell(CStorageFolder fld)
		{
			CellBase ret = new CellBase(fld, this);
			if (ret.isInit)
			{ return ret; }
			return null;
		}

		private bool _initNeighbors()
		{
			for (int i=0; i<_cells.Count; ++i)
			{
				CellBase c = _cells[i];
				if (c == null) { continue; }
				for (int j=0; j< (int)(Neighbors.MAX_VAL); ++j)
				{
					// An id outside the list resolves to null and leaves no link in that
					// direction; c.neighbors needs at least MAX_VAL slots.
					c.neighbors[j] = getCellById(c.neighborIds[j]);
				}
			}

			return true;
		}

		private bool _loadPawnsInfo(CStorageFolder fld)
		{
			specialPveBattle = fld.GetItemAsBool(ArenaLoadXmlDecl.PAWN_SPECIAL_PVE_BATTLE);

			bool ret = true;
			// &= does not short-circuit, so all three sides are read and logged even after one of
			// them fails.
			ret &= _getPawnsData(SideType.AGGRESSOR, ArenaLoadXmlDecl.PAWN_GROUP_AGGRESSOR
				, ArenaLoadXmlDecl.PAWN_GROUP_AGGRESSOR_CONDITION
				, ArenaLoadXmlDecl.PAWN_GROUP_AGGRESSOR_COUNT
				, ArenaLoadXmlDecl.PAWN_GROUP_AGGRESSOR_CHANCE, fld);
			ret &= _getPawnsData(SideType.DEFENDER, ArenaLoadXmlDecl.PAWN_GROUP_DEFENDER
				, ArenaLoadXmlDecl.PAWN_GROUP_DEFENDER_CONDITION
				, ArenaLoadXmlDecl.PAWN_GROUP_DEFENDER_COUNT
				, ArenaLoadXmlDecl.PAWN_GROUP_DEFENDER_CHANCE, fld);
			ret &= _getPawnsData(SideType.NEUTRAL, ArenaLoadXmlDecl.PAWN_GROUP_NEUTRAL
				, ArenaLoadXmlDecl.PAWN_GROUP_NEUTRAL_CONDITION
				, ArenaLoadXmlDecl.PAWN_GROUP_NEUTRAL_COUNT
				, ArenaLoadXmlDecl.PAWN_GROUP_NEUTRAL_CHANCE, fld);
			return ret;
		}

		private bool _getPawnsData(SideType sideType, string gr, string cond, string count, string chance
			, CStorageFolder fld
			)
		{
			string group = fld.GetItemAsString(gr, string.Empty);
			// No group means the side has no pawns, which is not an error.
			if (string.IsNullOrEmpty(group))
			{ return true; }
			bool ret = false;
			// A missing count or chance defaults to int.MinValue, and a missing condition to
			// empty, which getCondFromStr turns into MAX_VAL; addInfo rejects all three, so a
			// group without full settings fails.
			ret = arenaPawnInfo.addInfo(sideType, group
				, ArenaPawnInfo.getCondFromStr(fld.GetItemAsString(cond, string.Empty))
				, fld.GetItemAsInt(count, int.MinValue), fld.GetItemAsInt(chance, int.MinValue)
				, this);
			if (!ret)
			{
				_log.Error("ArenaBoardBase._getPawnsData(): Error add pawnInfo for side='{0}', grid='{1}'"
					, sideType, arenaGridName);
			}
			return ret;
		}
	}
}
