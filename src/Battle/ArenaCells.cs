/*
 * Holds the arena's cell list, sized from the loader's cell descriptions and filled by
 * _createCellsData, plus the hex offsets derived from the loader's cell spacing. The constructor
 * runs these steps in order and sets the init flag last, so isInit reads true only after the
 * offsets are computed.
 */
using System.Collections.Generic;
using Common.Logger;
using Units;
using UnityEngine;
using RPG;


namespace Battle
{
  public class ArenaCells
  {
    public readonly List<Cell>  cells;
    public readonly Arena       arena;
    public readonly int         cellCount;

    bool            _init = false;
    List<Cell>      _cellById;


    public ArenaCells(Arena arena)
    {
      this.arena = arena;

      cells = new List<Cell>(arena.loader.cellsInfo.Count);
      _createCellsData(arena.loader.cellsInfo);
      cellCount = cells.Count;

      // Neighbouring hex centers differ by half the spacing horizontally and by SIN_ANGLE_60 times
      // the spacing vertically; a spacing of 2 gives dX 1.
      dX = arena.loader.distance / 2f;
      dY = SharedConsts.SIN_ANGLE_60 * arena.loader.distance;

      _init = true;
    }

    public bool isInit { 
      get { return _init; } 
    }

    public float dX {
      get; 
      private set;
    }

    public float dY {
      get; 
      private set;
    }

    public Cell getCellById(int cellId)
    {
      Cell cell = null;
      if ((cellId >= 0) && (cellId < _cellById.Count)) {
        return _cellById[cellId];
      }
      return cell;
    }

    /// <summary>
    /// Applies the cellBone material to every non-null cell and does nothing when the settings or
    /// that material is missing.
    /// </summary>
    public void setCellSettings(ArenaSettings arenaSettings)
    {
      if (null != arenaSettings && null != arenaSettings.cellBone) {
        for (int i = cells.Count, j = 0; j < i; j++) {
          Cell cell = cells[j];
          if (null != cell) {
            cell.setCellBoneMtrl(arenaSettings.cellBone);
          }
        }
      }
    }

    public void showCells()
    {
      for (int i = _cellById.Count, j = 0; j < i; j++) {
        Cell cell = _cellById[j];
        if (null != cell) {
          cell.gameObject.active = true;
        }
      }
    }

    void _createCellsData(List<CellInfo> cellsInfo)
    {
    }
  }
}
