/*
 * Draws the outer border of a range around the selected unit's cell by setting border flags on
 * each board cell. show first clears every cell's flag and stores each cell's distance from the
 * unit's cell. It then flags the sides of in-range cells that face off the board, plus the sides
 * of cells exactly at the range that face a cell one step further out. hide sets every distance to
 * uint.MaxValue and clears the flags, so no cell passes the range test until show runs again.
 */
using BattleClientProtocol;
using Battle;
using Battle1;
using UnityEngine;
using SharedTypes;

namespace Battle {
    public class MaxCastRangeViewer {
        public readonly Arena arena;

        public MaxCastRangeViewer(Arena arena) {
            this.arena = arena;
        }
       
        public void show(uint range) {
            var us = arena.selectedUnit.stack;
                // A missing or dead selected stack clears any border instead of drawing one around
                // a stale cell.
                if (null != us && !us.isDead) {
                    this._hideAndGetRange(us.cell);
                    this._showByRange(range);
                }
                else {
                    hide();
                }
        }

        public void hide() {
            _hideAndGetRange(null);
        }

        private void _hideAndGetRange(Cell cell) {
            arena.bl.arenaBoardBase.enumCells(cb => {
                if (null == cell) {
                    cb.cellClient.distForMaxRange = uint.MaxValue;
                }
                else {
                    cb.cellClient.distForMaxRange = arena.arenaHelper.getDistanceBetweenCells(cell, cb.cellClient);
                }
                cb.cellClient.highlightForMaxRange = HighlightForMaxRange.None;
            });
        }

        private void _showByRange(uint range) {
            arena.bl.arenaBoardBase.enumCells(cb => {
                // Starts from the flag just cleared by _hideAndGetRange, so the |= below builds up
                // a fresh set of sides for this call.
                var highlight = cb.cellClient.highlightForMaxRange;
                if (cb.cellClient.distForMaxRange <= range) {
                    // Walks the Neighbors values from RIGHT_UP while their integer value stays
                    // below 6, and uses that value as the index into cb.neighbors.
                    for (Neighbors n = Neighbors.RIGHT_UP; (int)n < 6; ++n) {
                        var cell = cb.neighbors[(int)n];
                        if (null == cell) {
                            highlight |= _neighbors2HighlightForMaxRange(n);
                        }
                        else {
                            // Example with range 3: a cell at distance 3 gets a flag on each side
                            // facing a distance-4 cell. A cell at distance 2 gets flags only on
                            // sides with no neighbour.
                            if (cb.cellClient.distForMaxRange == range && cell.cellClient.distForMaxRange == (1 + range)) {
                                highlight |= _neighbors2HighlightForMaxRange(n);
                            }
                        }
                    }
                    cb.cellClient.highlightForMaxRange = highlight;
                }
            });
        }

        /// <summary>
        /// Any direction without a matching case returns None, which adds nothing to the flag when
        /// ORed in.
        /// </summary>
        private HighlightForMaxRange _neighbors2HighlightForMaxRange(Neighbors n) {
            var res = HighlightForMaxRange.None;
            switch (n) {
                case Neighbors.LEFT: res = HighlightForMaxRange.Left; break;
                case Neighbors.LEFT_DOWN: res = HighlightForMaxRange.LeftDown; break;
                case Neighbors.LEFT_UP: res = HighlightForMaxRange.LeftUp; break;
                case Neighbors.RIGHT: res = HighlightForMaxRange.Right; break;
                case Neighbors.RIGHT_DOWN: res = HighlightForMaxRange.RightDown; break;
                case Neighbors.RIGHT_UP: res = HighlightForMaxRange.RightUp; break;
            }
            return res;
        }
    }
}
