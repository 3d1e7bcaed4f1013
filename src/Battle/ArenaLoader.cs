/*
 * Loads an arena grid by lower-cased name through ResourceLoader, then the pawn group data, and
 * exposes the cell spacing, layers and cell descriptions read from storage. The constructor chains
 * _getArenaMap, _deserialize and _loadCells, and each step logs and returns false on the first
 * missing or mistyped entry. isOk is set only when both the map and the pawn data load. After a
 * failure the public fields may hold partial data, and isOk is the only sign of success.
 */
using System.Collections.Generic;
using Battle1;
using Common.Logger;
using RPG;
using Storage;
using UnityEngine;


namespace Battle
{
  public class ArenaLoader : ArenaLoadXmlDecl
  {
    private static readonly Logger _log = Logger.@get(typeof(ArenaLoader));
    public readonly bool isOk;
    
    /// <summary>
    /// Center-to-center spacing between cells, read from DISTANCE_DATA; ArenaCells and ArenaHelper
    /// derive hex offsets and step counts from it.
    /// </summary>
    public float distance;
    public List<CLayer> layers;
    public List<CellInfo> cellsInfo;

    public ArenaLoader(string gridName)
    {
      if (!_getArenaMap(gridName)) {
        _log.Error("ArenaLoader.ctor(): _getArenaMap() return false");
        return;
      }

      if (!PawnsGenerator.loadGroupsData()) {
        _log.Error("ArenaLoader.ctor(): PawnsGenerator.loadGroupsData() return false");
        return;
      }

      isOk = true;
    }

    bool _getArenaMap(string gridName)
    {
      // Lower-casing makes the storage lookup independent of the caller's casing.
      gridName = gridName.ToLower();
      CStorageFolder folder = null;
      if (string.IsNullOrEmpty(gridName)) {
        _log.Error("Not set arena grid name.");
        return false;
      }
      folder = ResourceLoader.getLocationData(gridName, true);
      if (null == folder) {
        _log.Error("Can't get arena grid '{0}'.", gridName);
        return false;
      }
      return _deserialize(folder);
    }

    bool _deserialize(CStorageFolder folder)
    {
      // Cleared first, so a failure before the layer loop leaves layers null rather than holding
      // an earlier list.
      this.layers = null;
      CStorageFolder arena = folder.GetFolder(LOC_ARENA_FLD);
      if (null == arena) {
        _log.Error("Can't get folder '{0}'.", LOC_ARENA_FLD);
        return false;
      }

      CStorageFolder chessboard = arena.GetItem(CHESSBOARD_FLD) as CStorageFolder;
      if (null == chessboard) {
        _log.Error("Can't get folder '{0}'.", CHESSBOARD_FLD);
        return false;
      }

      this.distance = chessboard.GetItemAsFloat(DISTANCE_DATA);
      CStorageFolder layers = chessboard.GetItem(LAYERS_DATA) as CStorageFolder;
      if (null == layers) {
        _log.Error("Can't get folder '{0}'.", LAYERS_DATA);
        return false;
      }

      // An empty layers folder is treated as a load failure.
      if (0 == layers.Count) {
        _log.Error("Data '{0}', layers count is zero.", CHESSBOARD_FLD);
        return false;
      }

      this.layers = new List<CLayer>(layers.Count);
      // Each layer entry becomes a CLayer built from its item name and string value, kept in
      // storage order.
      for (int i = 0; i < layers.Count; i++) {
        CStorageItem item = layers.GetItem(i);
        CLayer l = new CLayer(item.Name, item.asString());
        this.layers.Add(l);
      }

      return _loadCells(chessboard);
    }

    bool _loadCells(CStorageFolder _data)
    {
      CStorageFolder cellsRoot = (CStorageFolder)_data.GetItem(CELLS_DATA);
      if (null == cellsRoot) {
        _log.Error("Can't get folder '{0}'.", CELLS_DATA);
        return false;
      }

      cellsInfo = new List<CellInfo>(cellsRoot.Count);
      // Every child of the cells folder must itself be a folder. The first null or non-folder item
      // stops the load and leaves cellsInfo partly filled.
      for (int i = 0; i < cellsRoot.Count; i++) {
        CStorageItem cellItem = cellsRoot.GetItem(i);
        if (null == cellItem) {
          _log.Error("Can't get item({0}) from folder 'cells'.", i);
          return false;
        }
        CStorageFolder cellFolder = cellItem as CStorageFolder;
        if (null == cellFolder) {
          _log.Error("Can't cast item({0}) as folder.", i);
          return false;
        }

        CellInfo cell = new CellInfo(cellFolder);
        cellsInfo.Add(cell);
      }
      return true;
    }
  }
}
