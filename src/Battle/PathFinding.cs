using System;
using System.Collections.Generic;
using UnityEngine;
using Common.Logger;
using Battle1;

namespace Battle
{
	/// <summary>
	/// Finds a path between two hex cells and shows it with one marker object per cell. Marker
	/// objects are kept and reused between paths, only hidden on removePath.
	/// </summary>
	public class PathFinding
	{
		private static readonly Logger _log = Logger.get(typeof(PathFinding));

		// the arena which this object belongs to.
		private Arena _arena;
		public Arena arena { get { return _arena; } }

		// right now we are displaying the current path.
		private bool _enable = false;

		// cell identificator where the creature stands, -1 if path is hidden.
		public int fromCellId = -1;

		// destination cell identifier, -1 if path is hidden.
		public int toCellId = -1;

		// objects that mark the cells the creature uses for travel.
		private List<GameObject> _path = new List<GameObject>(30);

		// identifiers of the cells that are part of the path of travel of the creature.
		private List<int> _cellIds = new List<int>(30);

		/// <summary>
		/// Next marker in _path to reuse while a path is drawn. It goes back to 0 at the first cell
		/// of every new path.
		/// </summary>
		private int _cellIndex = 0;
		private Queue<Cell> _queue = new Queue<Cell>();

		public PathFinding(Arena arena)
		{
			_arena = arena;
		}

		// get the path list, if the path is currently open or null if hidden
		public List<int> getCurrPath()
		{
			List<int> currPath = null;
			if (_enable)
			{
				currPath = _cellIds; 
			}
			return currPath;
		}


		// create a path, each cell taken from the first object as the starting .
		public bool createPath(int fromCellId, int toCellId, int maxDistance)
		{
			if (_enable)
			{
				removePath();
			}

			_cellIds.Clear();

			// Steps are capped at 30, the same capacity the marker and id lists start with.
			if (maxDistance > 30)
			{
				maxDistance = 30;
			}

			// The search starts from the destination, so _cellIds runs from the creature's cell to
			// the target: _cellIds[0] is fromCellId.
			bool inRange = _getPathToCell(fromCellId, toCellId, maxDistance, _cellIds);
			if (!inRange || _cellIds.Count <= 1)
			{
				this.fromCellId = -1;
				this.toCellId = -1;
				return false;
			}

			this.fromCellId = fromCellId;
			this.toCellId = toCellId;

			int maxIndex = _cellIds.Count - 1;
			// A valid path has at least two cells here, so the first and last markers always have
			// one neighbour to point at. Markers between them each look at both sides.
			_addCell(-1, _cellIds[0], _cellIds[1]);
			for (int i = 1; i < maxIndex; i++)
			{
				_addCell(_cellIds[i - 1], _cellIds[i], _cellIds[i + 1]);
			}
			_addCell(_cellIds[maxIndex - 1], _cellIds[maxIndex], -1);

			_enable = true;
			return true;
		}

		public void removePath()
		{
			if (_enable)
			{
				_enable = false;
				foreach (GameObject obj in _path)
				{
					obj.renderer.enabled = false;
				}
			}
		}

		/// <summary>
		/// Breadth-first search on the hex grid. It starts at the destination and follows parent
		/// links back from the creature's cell, so the ids come out in walking order. Returns false
		/// on bad input, an unhighlighted or busy target, a missing route, or a route longer than
		/// maxDistance steps.
		/// </summary>
		private bool _getPathToCell(int fromCellId, int toCellId, int maxDistance, List<int> result)
		{
			CellBase toCell = arena.bl.arenaBoardBase.getCellById(toCellId);

			if (result == null
				|| maxDistance <= 0
				|| toCell == null
				|| arena.bl.arenaBoardBase.getCellById(fromCellId) == null)
			{
				_log.Error("Incorrect incoming data. toCellId = {0}, fromCellId = {1}, maxDistance = {2}", toCellId, fromCellId, maxDistance);
				return false;
			}

			Cell toCellClient = toCell.cellClient;
			if (
				toCellClient.highlight == CellHighlightType.None
				|| toCellClient.isBusy)
			{
				return false;
			}
			
			// Clears the marks and parent links left by the previous search on every cell before
			// they are read again.
			arena.bl.arenaBoardBase.enumCells((CellBase cd) => cd.cellClient.pfReset());
			
			_queue.Clear();

			Cell src = toCellClient;
			_queue.Enqueue(src);
			src.pfMark = true;

			while (_queue.Count > 0)
			{
				src = _queue.Dequeue();
				if (fromCellId == src.id)
				{
					result.Add(src.id);

					// Each parent step uses up one unit of maxDistance. With maxDistance 2, a
					// route of three steps fails after two ids have been added, so result may hold
					// part of a path when this returns false.
					while (null != src.pfParentCell)
					{
						// if the path has tried to finish, but failed, we return an error
						if (maxDistance <= 0)
						{
							return false;
						}

						src = src.pfParentCell;
						result.Add(src.id);
						maxDistance--;
					}
					return true;
				}

				foreach (CellBase command in src.cellBase.neighbors)
				{
					if (
						null != command
						&& !command.cellClient.pfMark
						)
					{
						command.cellClient.pfMark = true;
						// The start cell is accepted even when its creature makes it busy. The
						// queue is reduced to just that cell so the next dequeue ends the search.
						if (command.id == fromCellId)
						{
							command.cellClient.pfParentCell = src;
							_queue.Clear();
							_queue.Enqueue(command.cellClient);
							break;
						}
						else if (
							!command.isBusy
							&& command.isPassabilityAll
							)
						{
							command.cellClient.pfParentCell = src;
							_queue.Enqueue(command.cellClient);
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Picks the marker material and rotation for one path cell. -1 marks a missing previous
		/// cell (the start) or a missing next cell (the end).
		/// </summary>
		private void _addCell(int prevCellId, int currCellId, int nextCellId)
		{
			float angle;
			Material mat;
			bool isFirstCell = false;

			#region _addCell_color_picker
			// pick color start of the path
			if (prevCellId == -1)
			{
				angle = 270f - Geometry.dir2angle(arena.arenaHelper.getDirToNeighbor(currCellId, nextCellId));
				mat = arena.cellPathStartMaterial;
				isFirstCell = true;
			}
				// pick color end of the path
			else if (nextCellId == -1)
			{
				angle = 90f - Geometry.dir2angle(arena.arenaHelper.getDirToNeighbor(currCellId, prevCellId));
				mat = arena.cellPathEndMaterial;
			}
			else
			{
				Neighbors diff = arena.arenaHelper.getDirToNeighbor(currCellId, prevCellId);
				Neighbors diff2 = arena.arenaHelper.getDirToNeighbor(currCellId, nextCellId);

				//pick the environment line indicator
				if (Mathf.Abs((int)diff - (int)diff2) == 3)
				{
					angle = 90 - Geometry.dir2angle(diff2);
					mat = arena.cellPathLineMaterial;

				}
				else
				{
					// The next cell two steps round from the previous one (modulo 6) gets the
					// mirrored corner, and any other bend gets the normal corner.
					if (((int)diff + 2) % 6 == (int)diff2)
					{
						mat = arena.cellPathCornerMirrMaterial;
					}
					else
					{
						mat = arena.cellPathCornerMaterial;
					}
					angle = 90 - Geometry.dir2angle(diff2);
				}
			}
			#endregion

			_addCellPath(currCellId, angle, mat, isFirstCell);
		}

		private void _addCellPath(int cellId, float angle, Material mat, bool isFirstCell)
		{
			Vector3 posPrefab = arena.bl.arenaBoardBase.getCellById(cellId).cellClient.transform.position;
			Quaternion qrot = Quaternion.AngleAxis(angle, Vector3.up);

			if (isFirstCell)
			{
				_cellIndex = 0;
			}
			// Makes a new marker only when every existing one is already used in this path.
			// Otherwise it moves and shows the next one.
			if (_path.Count == 0 || _cellIndex > _path.Count - 1)
			{
				GameObject newPrefab = UnityEngine.Object.Instantiate(arena.cellPathPrefab, posPrefab, qrot) as GameObject;
				newPrefab.renderer.sharedMaterial = mat;
				_path.Add(newPrefab);
			}
			else
			{
				_path[_cellIndex].transform.position = posPrefab;
				_path[_cellIndex].transform.rotation = qrot;
				_path[_cellIndex].renderer.sharedMaterial = mat;
				_path[_cellIndex].renderer.enabled = true;
			}
			_cellIndex++;
		}
	}
}
