/*
 * Describes one hexagonal board cell built from a storage folder. The constructor reads the cell
 * id, six neighbour ids, a packed uint of flags and a binary centre point. From these it derives
 * passability, the obstacle and pawn flags, the pawn side, a direction and positions. Neighbour
 * ids are filled here, while the neighbors object array is filled from outside; the lookup helpers
 * read one or the other. Other code changes the flags through the reset and set methods and tracks
 * occupancy through stackId, and isInit tells callers whether construction got past neighbour
 * parsing.
 */
using System;

using Common.Logger;

using Storage;

using UnityEngine;

namespace Battle1
{
    public class CellBase
    {
        public readonly int id = -1;

        public readonly bool isInit;

        public readonly ArenaBoardBase arenaBoardBase;

        public readonly uint property;

        private static readonly Logger _log = Logger.get(typeof(CellBase));

        /// <summary>
        /// Indexed by Neighbors direction value 0 to 5; a slot holds -1 when that side has no cell.
        /// </summary>
        public readonly int[] neighborIds = new int[6];

        /// <summary>
        /// Same indexing as neighborIds; slots may stay null, which getNeighborByCellId skips but
        /// getNeighborByDirection returns as is.
        /// </summary>
        public readonly CellBase[] neighbors = new CellBase[6];

        public readonly Point pos = default(Point);

        public readonly float yPosInWorld = float.Epsilon;

        /// <summary>
        /// Set from the low three bits of property only when the cell can hold an obstacle or pawn;
        /// otherwise it keeps MAX_VAL.
        /// </summary>
        public readonly Neighbors dirToNeighbor = Neighbors.MAX_VAL;

        /// <summary>
        /// A cell counts as occupied whenever a non-zero stack id is assigned; 0 means empty.
        /// </summary>
        public bool isBusy
        {
            get
            {
                return 0U != stackId;
            }
        }

        public bool isPassabilityAll
        {
            get
            {
                return Passability.PASS_FOR_ALL == passability;
            }
        }

        public Passability passability
        {
            get;
            private set;
        }

        public bool mark;

        public bool canBePawn
        {
            get;
            private set;
        }

        public SideType pawnSide
        {
            get;
            private set;
        }

        public bool canBeObstacle
        {
            get;
            private set;
        }

        public Vector4 clientPos
        {
            get;
            private set;
        }

        private uint _stackId;
        public uint stackId
        {
            get
            {
                return _stackId;
            }
            set
            {
                _stackId = value;
            }
        }

        public CellBase parent;

        public Cell cellClient
        {
            get;
            private set;
        }

        public void setCellClient(Cell cc)
        {
            cellClient = cc;
        }

        public int range = -1;

        /// <summary>
        /// If the neighbour list fails to parse, the constructor returns early. isInit then stays
        /// false, and property, passability, the flags and the positions keep their defaults, so
        /// callers should check isInit.
        /// </summary>
        public CellBase(CStorageFolder fld, ArenaBoardBase arenaBoardBase)
        {
            this.arenaBoardBase = arenaBoardBase;

            id = fld.GetItemAsInt("id");
            if (!_getNeighborIds(fld.GetItemAsString("ids").Split('|')))
            {
                _log.ErrorA("CellBase.ctor(): Error parse NeighborIds for cellId={0}", id);
                return;
            }

            property = fld.GetItemAsUInt("prop");
            // The top two bits give passability, so only values 0 to 3 can come out of the shift.
            passability = (Passability)(int)(property >> 30);
            canBeObstacle = 0U != (property & 0x40000U);
            // Any non-zero value in bits 19 and 20 marks a pawn cell; bit 18 marks an obstacle
            // cell.
            canBePawn = 0U != (property & 0x180000U);
            if(canBeObstacle || canBePawn)
            {
                // Three bits can encode 0 to 7, and 6 or 7 are rejected because there are only six
                // neighbour slots; a rejected cell loses both flags and skips pawn side decoding.
                dirToNeighbor = (Neighbors)(int)(property & 0x07U);
                if((int)dirToNeighbor >= 6)
                {
                    _log.Error("CellBase.ctor(): Bad direction for obstacle or pawn, neighbor={0}, property={1:X8} cellId={2}",
                        dirToNeighbor, property, id);

                    canBeObstacle = canBePawn = false;
                }

                if(canBePawn)
                {
                    // Example: property 0x00100002 gives 0x00100000 >> 19 = 2, which is compared
                    // with the PawnSide values; a value matching none of them clears canBePawn.
                    uint pawnSideVal = (property & 0x180000U) >> 0x13;
                    switch(pawnSideVal)
                    {
                        case (uint)ArenaPawnInfo.PawnSide.NEUTRAL:
                            pawnSide = SideType.NEUTRAL;
                            break;

                        case (uint)ArenaPawnInfo.PawnSide.AGGRESSOR:
                            pawnSide = SideType.AGGRESSOR;
                            break;

                        case (uint)ArenaPawnInfo.PawnSide.DEFENDER:
                            pawnSide = SideType.DEFENDER;
                            break;

                        default:
                            canBePawn = false;
                            _log.Error("CellBase.ctor(): Unknown value='{0}' for pawnSide, property={1:X8}, cellId={2}",
                                pawnSideVal, property, id);
                            break;
                    }
                }
            }

            CStorageBinary bin = (CStorageBinary)fld.GetItem("cent");
            System.IO.BinaryReader rbin = bin.GetRawReader();
            // The stored centre holds four floats in x, y, z, w order: the board plane uses x and
            // z, y is kept as world height, and all four go into clientPos.
            float x = rbin.ReadSingle();
            float y = rbin.ReadSingle();
            float z = rbin.ReadSingle();
            float w = rbin.ReadSingle();

            pos.x = x;
            yPosInWorld = y;
            pos.y = z;
            clientPos = new Vector4(x, y, z, w);

            isInit = true;
        }

        public bool isNeighbor(int cellId)
        {
            // A cellId of -1 matches any empty neighbour slot, because missing neighbours are
            // stored as -1.
            for(Neighbors i = Neighbors.RIGHT_UP; i < Neighbors.MAX_VAL; ++i)
            {
                if(neighborIds[(int)i] == cellId)
                {
                    return true;
                }
            }
            return false;
        }

        public CellBase getNeighborByCellId(int cellId)
        {
            for(int i = 0; i < neighbors.Length; ++i)
            {
                if(neighbors[i] != null && neighbors[i].id == cellId)
                {
                    return neighbors[i];
                }
            }
            return null;
        }

        public CellBase getNeighborByDirection(Neighbors dir)
        {
            return neighbors[(int)dir];
        }

        public void resetObstacleFlag()
        {
            canBeObstacle = false;
        }

        public void resetPawnFlag()
        {
            canBePawn = false;
        }

        public void setPassability(Passability val)
        {
            passability = val;
        }

        public bool getDirectionToNeighbor(int cellId, out Neighbors direction, bool reverse)
        {
            // direction is LEFT whenever the method returns false.
            direction = Neighbors.LEFT;

            // The neighbour check runs only when debug logging is on; otherwise a non-neighbour
            // simply falls through the loop and returns false.
            if (_log.IsDebugEnabled && !isNeighbor(cellId))
            {
                _log.ErrorA("getDirectionToNeighbor(): Cells should be neighbors");
                return false;
            }

            for (int i = 0; i < neighborIds.Length; ++i)
            {
                if (neighborIds[i] == cellId)
                {
                    direction = (Neighbors)i;
                    if (reverse)
                    {
                        // Reversal adds three and wraps past five, giving the opposite side: index
                        // 4 becomes 7, then 1.
                        direction = (Neighbors)((int)direction + 3);
                        if((int)direction >= 6)
                        {
                            direction = (Neighbors)((int)direction - 6);
                        }
                    }
                    return true;
                }
            }

            return false;
        }

        private bool _getNeighborIds(string[] ids)
        {
            // Exactly six pipe-separated entries are required; empty entries and negative numbers
            // both become -1.
            if(ids.Length != 6)
            {
                _log.ErrorA("Incorrect item count for item 'ids' cellId={0}", id);
                return false;
            }

            for (int i = 0; i < ids.Length; ++i)
            {
                if(ids[i].Length > 0)
                {
                    // A parse failure stops at that entry, so earlier slots keep their parsed
                    // values and later ones stay zero.
                    try
                    {
                        neighborIds[i] = Int32.Parse(ids[i]);
                    }
                    catch(Exception e)
                    {
                        _log.ErrorA("Error parse neighbors ids, '{0}'", e.Message);
                        return false;
                    }

                    if(neighborIds[i] < 0)
                    {
                        neighborIds[i] = -1;
                    }
                }
                else
                {
                    neighborIds[i] = -1;
                }
            }
            return true;
        }
    }
}
