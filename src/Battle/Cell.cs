/*
 * Turns stored cell records into per-cell data and draws one arena cell, including its highlights,
 * mouse feedback and tooltips. CellInfo reads a cell's id, neighbour ids, centre position and
 * packed Property flags from a storage folder. The Cell component keeps its visual state
 * (highlight, AOE flag, range-border flags) in setters that only raise a dirty flag, and Update
 * rebuilds the renderer's materials once per change. Mouse events are forwarded to the Arena, and
 * ToolTipOwner callbacks resolve the stack standing on the cell. Damage previews move or turn the
 * live attacker for the calculation and then put it back.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Common;
using Common.Logger;
using Storage;
using Gui;
using Battle;
using Battle1;
using DataStructs;
using RPG;
using Units;

namespace Battle
{
    /// <summary>
    /// Static description of one cell, built once from a storage record; the neighbors array of
    /// Cell references is not filled by the constructor.
    /// </summary>
    public class CellInfo
    {
        /// <summary>
        /// Reads "id", "ids", "cent" and "prop" in that order, and stops after logging if the
        /// neighbour list has the wrong length.
        /// </summary>
        public CellInfo(CStorageFolder data)
        {
            cellId = data.GetItemAsInt("id");

            // "ids" holds one entry per direction, separated by '|', so a cell with a missing
            // neighbour has an empty entry in that slot.
            string[] neighborsStrIds = data.GetItemAsString("ids").Split('|');
            // On a length mismatch the early return leaves neighborIds all zero, pos at the zero
            // vector and property null.
            if (neighborsStrIds.Length != (int)Neighbors.MAX_VAL)
            {
                _log.ErrorA("Incorrect item count for item 'ids' cellId={0}", cellId);
                return;
            }
            // An empty entry becomes -1, meaning no neighbour that way; for example "4||9" yields
            // 4, -1, 9. A non-numeric entry makes int.Parse throw.
            for (int i = 0; i < neighborsStrIds.Length; ++i)
                neighborIds[i] = (neighborsStrIds[i].Length > 0) ? int.Parse(neighborsStrIds[i]) : -1;

            // The explicit cast throws if "cent" is not a binary item.
            CStorageBinary centerCell = (CStorageBinary) data.GetItem("cent");
            BinaryReader reader = centerCell.GetRawReader();
            // C# evaluates arguments left to right, so the four floats are read in x, y, z, w
            // order.
            pos = new UnityEngine.Vector4(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(),
                                              reader.ReadSingle());

            property = new Property(data.GetItemAsUInt("prop"));
        }

        public readonly int cellId;
        /// <summary>
        /// Indexed by Neighbors value, with one slot per direction up to MAX_VAL.
        /// </summary>
        public readonly int[] neighborIds = new int[(int)Neighbors.MAX_VAL];
        public readonly UnityEngine.Vector4 pos;
        public readonly Property property;

        public Cell[] neighbors = new Cell[(int)Neighbors.MAX_VAL];

        private static readonly Logger _log = Logger.@get(typeof(CellInfo));
    }

    /// <summary>
    /// Unpacks per-cell flags from a single packed uint.
    /// </summary>
    public class Property
    {
        public Property(uint data)
        {
            // The top two bits give a Passability value from 0 to 3.
            passability = (Passability)(data >> 30);
            // The masked field is shifted down 24 bits and multiplied by 5, so a raw field of 20
            // gives 100.
            obstacleMod = ((data & 1056964608) >> 24)*5; //obstacleMod*100/20
            // Bit 18 marks a cell that can hold an obstacle; the direction below is read only when
            // it is set.
            canBeObstacle = 0 != (data & (uint)1 << 18);
            if (canBeObstacle)
            {
                // The low three bits give 0 to 7, and any value at or above MAX_VAL is logged. In
                // that case the field keeps the bad value, and only canBeObstacle being false
                // shows that it is unusable.
                dirToObstacleNeighbor = (Neighbors) (data & 7);
                if ((int) dirToObstacleNeighbor >= (int) Neighbors.MAX_VAL)
                {
                    _log.Error("Bad direction to obstacle neighbor={0}, property={1}", dirToObstacleNeighbor, data);
                    canBeObstacle = false;
                }
            }
        }

        public readonly float obstacleMod;     // в процентах [0%, 100%]
        public readonly bool canBeObstacle;
        public readonly Neighbors dirToObstacleNeighbor = Neighbors.MAX_VAL;

        /// <summary>
        /// This is the only field that can change after construction, through setPassability.
        /// </summary>
        public Passability passability { get; private set; }

        public void setPassability(Passability val)
        {
            passability = val;
        }

        private static readonly Logger _log = Logger.@get(typeof(Property));
    }

    /// <summary>
    /// Pairs a spawn layer with an index inside that layer.
    /// </summary>
    public class SpawnCellInf
    {
        public SpawnCellInf(Layers layer, int index)
        {
            this.index = index;
            this.layer = layer;
        }

        public readonly int index;
        public readonly Layers layer;
    }

}


// Это графическое отображение клетки 
[RequireComponent(typeof(ToolTipOwner))]
public class Cell : MonoBehaviour
{
    private static readonly Logger _log = Logger.@get(typeof(Cell));

    /// <summary>
    /// Assigned by setData; id and neighborIds read through it, so they fail before setData runs.
    /// </summary>
    public CellBase cellBase { get; private set; }

    public int id { get { return cellBase.id; } }
    public int[] neighborIds { get { return cellBase.neighborIds; } }

    /// <summary>
    /// A stack id of 0 means the cell is empty.
    /// </summary>
    public bool isBusy { get { return 0 != stackId; } }

    /// <summary>
    /// Scratch fields written by callers: pfReset clears the two pf fields, and _clear clears
    /// range.
    /// </summary>
    [HideInInspector]
    public int range;
    [HideInInspector]
    public bool pfMark;
    [HideInInspector]
    public Cell pfParentCell;

    public Material cellBonesMaterial;
    public Material cellBonesAvailableTargetHighlightMaterial;
    public Material cellBonesForMoveHighlightMaterial;
    public Material cellAoeHighlightMaterial;

    /// <summary>
    /// The new value shows on the next Update; setting the same value again causes no material
    /// rebuild.
    /// </summary>
    public CellHighlightType highlight
    {
        get { return _highlight; }

        // это свойство используется в Update
        set
        {
            // Если значения "подсветки" не менялись, то ничего не делаем
            if (_highlight != value)
            {
                _needUpdateMaterial = true;
                _highlight = value;
            }
        }
    }

    /// <summary>
    /// When true, Update draws the AOE material instead of whatever highlight says.
    /// </summary>
    public bool needAoeHighlight
    {
        get { return _needAoeHighlight; }

        set
        {
            if (value != _needAoeHighlight)
            {
                _needAoeHighlight = value;
                _needUpdateMaterial = true;
            }
        }
    }

    public Arena arena { get; private set; }

    public GameObject mouseOverFriendPrefab;
    public GameObject mouseOverOtherPrefab;

    /// <summary>
    /// Each direction flag set here adds one border-segment material in Update.
    /// </summary>
    public HighlightForMaxRange highlightForMaxRange
    {
        get { return _highlightForMaxRange; }

        set
        {
            if (value != _highlightForMaxRange)
            {
                _needUpdateMaterial = true;
                _highlightForMaxRange = value;
            }
        }
    }

    /// <summary>
    /// The side effects run on every set, even with an unchanged id. The tooltip owner is null
    /// until Start. A corpse on the cell is drawn transparent while a live stack occupies it.
    /// </summary>
    public uint stackId
    {
        get { return _stackId; }

        set
        {
            _stackId = value;
            if (null != _toolTipOwner)
                _toolTipOwner.ToolTipVisible = isBusy;
            if (deadUnit != null)
            {
                if (isBusy)
                    deadUnit.unitOutlineHelper.setUnitAsTransparentCorpse();
                else
                    deadUnit.unitOutlineHelper.setUnitAsNormalCorpse();
            }
        }
    }

    public UnitStack deadUnit { get { return _deadUnit; } }

    public void pfReset()
    {
        pfMark = false;
        pfParentCell = null;
    }

    /// <summary>
    /// stackId is zeroed before _deadUnit is dropped, so the stackId setter can still turn the
    /// current corpse back to normal.
    /// </summary>
    internal void _clear()
    {
        highlight = CellHighlightType.None;
        needAoeHighlight = false;

        range = 0;
        // uint.MaxValue matches the field initializer and stands for "no distance set".
        distForMaxRange = uint.MaxValue;

        stackId = 0;
        _deadUnit = null;
    }


    /// <summary>
    /// Starts true so that the first Update assigns materials.
    /// </summary>
    private bool _needUpdateMaterial = true;

    // так можно задать не обязательно общий для всех экземпляров материал
    // а задавая различные материалы для различных cell - можно
    // варьировать цвета по отдельности (например, можно сделать 
    // как шахматная доска)
    public void setCellBoneMtrl(Material material)
    {
        cellBonesMaterial = material;
        _needUpdateMaterial = true;
    }

    /// <summary>
    /// Linear scan over every direction slot of the base cell's neighbour ids.
    /// </summary>
    public bool isNeighbor(int cellId)
    {
        for (Neighbors i = Neighbors.RIGHT_UP; i < Neighbors.MAX_VAL; ++i)
        {
            if (neighborIds[(int) i] == cellId)
                return true;
        }
        return false;
    }

    public bool isNeighbor(Cell cell)
    {
        if (null != cell)
            return isNeighbor(cell.id);
        return false;
    }

    // получить направление дирекция из данной клетки в сосед
    public bool getDirToNeighbor(Cell neighborCell, out Neighbors res)
    {
        // Stays MAX_VAL when the cell is null or is not a neighbour, matching the false return.
        res = Neighbors.MAX_VAL;
        if (null != neighborCell)
        {
            for (Neighbors i = Neighbors.RIGHT_UP; (int) i < (int) Neighbors.MAX_VAL; ++i)
            {
                if (neighborIds[(int) i] == neighborCell.id)
                {
                    res = i;
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Ignores height and sorts the offset by the slope z/|x| against ±1/√3, the tangent of 30°.
    /// This splits the plane into six 60° sectors, with right and left centred on the x axis.
    /// </summary>
    public Neighbors getDirToPointInPlane(UnityEngine.Vector3 pt)
    {
        Neighbors d = Neighbors.MAX_VAL;
        UnityEngine.Vector3 cur = this.transform.position;

        pt -= cur;
        // When x is 0 the slope is +infinity (RIGHT_UP), -infinity or NaN. Both of the last two
        // fail every comparison and end in the last branch as LEFT_DOWN.
        float z = pt.z / Math.Abs(pt.x);

        if (float.IsPositiveInfinity(z))
        {
            d = Neighbors.RIGHT_UP;
        }
        else if (z > 1 / UnityEngine.Mathf.Sqrt(3))
        {
            // For example, offset (1, 0, 1) gives z = 1 > 0.577, so RIGHT_UP; offset (-2, 0, 0.5)
            // gives 0.25, so LEFT.
            if (pt.x > 0)
                d = Neighbors.RIGHT_UP;
            else
                d = Neighbors.LEFT_UP;
        }
        else if (z > -1 / UnityEngine.Mathf.Sqrt(3))
        {
            if (pt.x > 0)
                d = Neighbors.RIGHT;
            else
                d = Neighbors.LEFT;
        }
        else
        {
            if (pt.x > 0)
                d = Neighbors.RIGHT_DOWN;
            else
                d = Neighbors.LEFT_DOWN;
        }
        return d;
    }


    [HideInInspector]
    public uint distForMaxRange = uint.MaxValue;


    ///////////Client mouse stuff

    private GameObject _mouseEffect = null;
    private ToolTipOwner _toolTipOwner = null;

    /// <summary>
    /// Must be called before the mouse, tooltip, AOE or Update paths, since they all dereference
    /// arena or cellBase.
    /// </summary>
    public void setData(Arena arena, CellBase cellBase)
    {
        this.arena = arena;
        this.cellBase = cellBase;
    }

    /// <summary>
    /// Clears any earlier effect so that only one exists, then shows a new one only for an occupied
    /// cell whose stack is among the active ability's present targets.
    /// </summary>
    public void setMouseSelect()
    {
        resetMouseSelect();

        AbilityBase abil = arena.abilityProcessor.activeAbility;
        if (null != abil && stackId > 0)
        {
            UnitStackBase target = arena.bl.stackContainer.getStackById(stackId);
            if (target != null && arena.abilityProcessor.targetIsPresent(target.unitModel))
            {
                GameObject prefab = null;
                // Abilities aimed at allies use the friend prefab; any other target kind uses the
                // other prefab.
                if (abil.availableAffectedTarget == RPG.AvailableTarget.Ally)
                    prefab = mouseOverFriendPrefab;
                else
                    prefab = mouseOverOtherPrefab;

                // The effect is a separate, unparented object that lives until resetMouseSelect
                // destroys it.
                _mouseEffect = Instantiate(prefab, transform.position, transform.rotation) as GameObject;
                _setAoeHighlight(abil);
            }
        }
    }

    public void resetMouseSelect()
    {
        if (null != _mouseEffect)
        {
            Destroy(_mouseEffect);
            _mouseEffect = null;
        }
    }

    /// <summary>
    /// A null argument is ignored, so this cannot clear the corpse; resetDeadUnit does that.
    /// </summary>
    public void setDeadUnit(UnitStack us)
    {
        if (us != null)
        {
            // A different corpse already here has its model hidden, while a repeat call for the
            // same id hides nothing.
            if (_deadUnit != null && _deadUnit.id != us.id)
                _deadUnit.unitOutlineHelper.hideRenderModel();

            _deadUnit = us;
        }
    }

    public void resetDeadUnit()
    {
        _deadUnit = null;
    }

    /// <summary>
    /// Builds space-separated ids for logging; cells with ids 3 and 7 give "3 7 ", and a null list
    /// or only null cells give "Incorrect data.".
    /// </summary>
    public static string getStrIds(List<Cell> cells)
    {
        string ids = string.Empty;
        if (null != cells)
        {
            foreach (Cell cell in cells)
            {
                if (null != cell)
                {
                    ids = ids + cell.id.ToString() + " ";
                }
            }
        }
        return string.IsNullOrEmpty(ids) ? "Incorrect data." : ids;
    }

    private UInt32 _stackId;
    private HighlightForMaxRange _highlightForMaxRange;
    private bool _needAoeHighlight = false;
    private UnitStack _deadUnit = null;

    private UnityEngine.Vector3 _lastMousePos = UnityEngine.Vector3.zero;

    //подсветка aoe

    public void _setAoeHighlight(AbilityBase abil)
    {
        // A null ability changes nothing.
        if (null != abil)
        {
            uint radius = 0;

            if (abil.areaType == DistribTargetType.FixedRarius)
            {
                radius = abil.radiusAreaAbility;
            }
            else if (abil.areaType == DistribTargetType.DynamicRadius)
            {
                List<float> ranges = null;
                // For a dynamic area the radius is the number of range entries in the template,
                // and an unknown template leaves it at 0.
                if (AbilityBase.dynamicRanges.TryGetValue(abil.areaTemplate, out ranges))
                {
                    radius = (uint) ranges.Count;
                }
            }

            // Only radii from 1 to 9 highlight anything; with 0 or 10 and above, not even this
            // cell is marked.
            if (radius > 0 && radius < 10)
            {
                needAoeHighlight = true;
                // Every board cell within the arena's cell distance of this one is marked. Nothing
                // is cleared first; clearing is left to _resetAoeHighlight.
                arena.bl.arenaBoardBase.enumCells(cb =>
                                                      {
                                                          uint dist = arena.arenaHelper.getDistanceBetweenCells(this, cb.cellClient);
                                                          if (dist <= radius)
                                                              cb.cellClient.needAoeHighlight = true;
                                                      });
            }
        }
    }

    public void _setAoeHighlightForCone(AbilityBase abil, Neighbors dir, Arena arena)
    {
        ConeTemplate conetype = null;

        // Works only for moved attacks whose area template is a known cone; otherwise nothing
        // changes.
        if (abil.movedAttack && AbilityBase.coneTemplates.TryGetValue(abil.areaTemplate, out conetype))
        {
            if (conetype.coneType == ConeTemplate.ConeType.Cone1_1)
            {
                // Clears the whole board first, so only this cone stays lit.
                Cell._resetAoeHighlight(arena);
                needAoeHighlight = true;
                // The side cells lie one direction step either side of dir, wrapped; dir 0 gives
                // -1, which becomes MAX_VAL - 1.
                int index = (int) dir - 1;
                if (index < 0)
                    index += (int) Neighbors.MAX_VAL;
                CellBase sideNeighbor1 = cellBase.neighbors[index];
                if (sideNeighbor1 != null)
                    sideNeighbor1.cellClient.needAoeHighlight = true;

                // The modulo wraps past the last direction back to 0.
                index = ((int) dir + 1)%(int) Neighbors.MAX_VAL;
                CellBase sideNeighbor2 = cellBase.neighbors[index];
                if (sideNeighbor2 != null)
                    sideNeighbor2.cellClient.needAoeHighlight = transform;
            }
            else if (conetype.coneType == ConeTemplate.ConeType.Cone3_1)
            {
                Cell._resetAoeHighlight(arena);
                needAoeHighlight = true;
                // This cone type takes the cells two steps either side, so dir 1 gives -1, which
                // wraps to MAX_VAL - 1.
                int index = (int) dir - 2;
                if (index < 0)
                    index += (int) Neighbors.MAX_VAL;
                CellBase sideNeighbor1 = cellBase.neighbors[index];
                if (sideNeighbor1 != null)
                    sideNeighbor1.cellClient.needAoeHighlight = true;

                index = ((int) dir + 2)%(int) Neighbors.MAX_VAL;
                CellBase sideNeighbor2 = cellBase.neighbors[index];
                if (sideNeighbor2 != null)
                    sideNeighbor2.cellClient.needAoeHighlight = transform;
            }
            else
                _log.Error("Unknown cone type - '{0}'", conetype.coneType);
        }
    }

    /// <summary>
    /// Clears the flag on every board cell; the setter skips cells already clear, so only changed
    /// cells rebuild materials.
    /// </summary>
    public static void _resetAoeHighlight(Arena arena)
    {
        arena.bl.arenaBoardBase.enumCells(cb => { cb.cellClient.needAoeHighlight = false; });
    }

    // Use this for initialization
    private void Start()
    {
        // All four cell materials share one unsorted alpha queue; Start runs after Awake has
        // already assigned the base material.
        cellBonesMaterial.renderQueue = RenderQueuue.GetUnsortedAlphaLayer(0);
        cellBonesAvailableTargetHighlightMaterial.renderQueue = RenderQueuue.GetUnsortedAlphaLayer(0);
        cellBonesForMoveHighlightMaterial.renderQueue = RenderQueuue.GetUnsortedAlphaLayer(0);
        cellAoeHighlightMaterial.renderQueue = RenderQueuue.GetUnsortedAlphaLayer(0);

        // RequireComponent guarantees the owner exists. Handlers are added with +=, keeping any
        // others.
        _toolTipOwner = GetComponent<ToolTipOwner>();

        _toolTipOwner.BeforeShow += OnBeforShowToolTip;
        _toolTipOwner.AfterShow += OnAfterShowToolTip;

        _toolTipOwner.ToolTip.Context += _onContextParam;
    }

    /// <summary>
    /// Cancels the tooltip when the arena check fails, when another form covers the arena, or when
    /// no stack is found for stackId.
    /// </summary>
    private void OnBeforShowToolTip(ToolTipOwner theOwner, ref bool theShow)
    {
        if (!ArenaShowTooltipCheker.CheckShowPopup())
        {
            theShow = false;
            return;
        }

        // если область арены перекрыта другой формой - игнорируем эту обасть
        if (arena.arenaForm != Manager.Singleton.OverWidget)
        {
            theShow = false;
            return;
        }

        // The stack is looked up again on each show rather than cached.
        Units.UnitStackBase stack = arena.bl.stackContainer.getStackById((uint) stackId);
        if (stack == null)
        {
            theShow = false;
            return;
        }

        // Tag carries the stack to OnAfterShowToolTip, and pawns get their own form.
        theOwner.Tag = stack;
        if(stack.isPawn)
            theOwner.ToolTipForm = Gui.PawnInfoTooltipForm.TypeName;
        else
            theOwner.ToolTipForm = Gui.UnitInfoTooltipForm.TypeName;

        theOwner.ToolTipAnchor0 = new Vector3(0, -0.5f, 0);
        theOwner.ToolTipAnchor1 = stack.unitModel.player.effectHeadPoint;
    }

    /// <summary>
    /// Picks the fill-in call by form name. A form of the wrong type is skipped, and a Tag of the
    /// wrong type is passed on as null.
    /// </summary>
    private void OnAfterShowToolTip(ToolTipOwner theOwner, ToolTipForm theForm)
    {
        if (theOwner.ToolTipForm == Gui.UnitInfoTooltipForm.TypeName)
        {
            UnitInfoTooltipForm tooltipForm = theForm as UnitInfoTooltipForm;
            if (tooltipForm != null)
            {
                // A missing stack still fills the form, but with an empty description.
                Units.UnitStackBase unitStackBase = theOwner.Tag as Units.UnitStackBase;
                if (unitStackBase == null)
                    tooltipForm.setUnitDescription(null, null, null, false, false, false);
                else
                    tooltipForm.setUnitDescription(unitStackBase.unitBase.unitDescription, unitStackBase.affectedAbilities, unitStackBase.unitModel, true, false, false);
            }
        }
        else if (theOwner.ToolTipForm == Gui.PawnInfoTooltipForm.TypeName)
        {
            Gui.PawnInfoTooltipForm tooltipForm = theForm as Gui.PawnInfoTooltipForm;
            if (tooltipForm != null)
            {
                tooltipForm.initTooltip(theOwner.Tag as Units.UnitStackBase);
            }
        }
        else if (theOwner.ToolTipForm == "UnitInfoSmallTooltipForm")
        {
            var tooltipForm = theForm as UnitInfoSmallTooltipForm;
            if (tooltipForm != null)
            {
                tooltipForm.setUnitDescription(theOwner.Tag as Units.UnitStackBase);
            }
        }
        else if (theOwner.ToolTipForm == "UnitInfoPreDmgTooltipForm")
        {
            var tooltipForm = theForm as UnitInfoPreDmgTooltipForm;
            if (tooltipForm != null)
            {
                // This form expects a PreCalcBase in Tag rather than a stack.
                PreCalcBase preInf = theOwner.Tag as PreCalcBase;
                tooltipForm.initTooltip(preInf);
            }
        }
    }

    /// <summary>
    /// Resolves the "unit" text parameter to the localised unit name. It skips work already done by
    /// another handler and empty cells, and it reports success with an empty value when the stack
    /// is gone.
    /// </summary>
    private void _onContextParam(string theName, ref string theValue, ref bool theResult)
    {
        if (theResult || stackId == 0)
            return;
        if (theName.Equals("unit"))
        {
            theResult = true;
            theValue = string.Empty;
            Units.UnitStackBase stack = arena.bl.stackContainer.getStackById((uint) stackId);
            if (stack != null)
                theValue = TextManager.Singleton.GetText(stack.unitBase.name);
        }
    }

    private void Awake()
    {
        // One generated mesh serves both rendering and mouse hit tests.
        GetComponent<MeshFilter>().sharedMesh = CellMeshGenerator.getMesh();
        GetComponent<MeshCollider>().sharedMesh = CellMeshGenerator.getMesh();
        renderer.sharedMaterial = cellBonesMaterial;
    }

    private CellHighlightType _highlight = CellHighlightType.None;

    /// <summary>
    /// The hover state last acted on, compared with the owner's live state each frame.
    /// </summary>
    private bool _bMouseEnter = false;

    private void Update()
    {
        if (_toolTipOwner != null)
        {
            // Reacts only to hover changes. If CheckShowPopup refuses, _bMouseEnter stays false,
            // so the show is retried every frame while hovering.
            if (_toolTipOwner.IsMouseOver != _bMouseEnter)
            {
                if (_toolTipOwner.IsMouseOver)
                {
                    if (ArenaShowTooltipCheker.CheckShowPopup())
                    {
                        _toolTipOwner.ShowTooltip();
                        _bMouseEnter = _toolTipOwner.IsMouseOver;
                    }
                }
                else if (!_toolTipOwner.IsMouseOver && _toolTipOwner.IsMouseOver != _bMouseEnter)
                {
                    _toolTipOwner.HideTooltip();
                    _bMouseEnter = _toolTipOwner.IsMouseOver;
                }
            }
        }

        if (_needUpdateMaterial)
        {
            // The flag is cleared first, so a setter called later in this frame schedules another
            // rebuild.
            _needUpdateMaterial = false;

            // теоретически максимум 7 (с учетом segments)
            // берем более - чтобы без перераспределения памяти работало (поэтому 7)
            List<Material> materials = new List<Material>(7);
            // The AOE flag takes priority over any highlight value.
            if (_needAoeHighlight)
                materials.Add(cellAoeHighlightMaterial);
            else
                switch (_highlight)
                {
                    case CellHighlightType.AvailableTarget:
                        materials.Add(cellBonesAvailableTargetHighlightMaterial);
                        break;
                    case CellHighlightType.ForMove:
                        materials.Add(cellBonesForMoveHighlightMaterial);
                        break;
                    default:
                        materials.Add(cellBonesMaterial);
                        break;
                }

            // если есть заборы - сразу вычисляем границы
            if ((_highlightForMaxRange & HighlightForMaxRange.LeftUp) > 0)
                materials.Add(arena.cellSegmentsMat[4]);
            // Each border flag adds a fixed arena segment: Right 0, RightDown 1, RightUp 2, Left
            // 3, LeftUp 4, LeftDown 5. All six flags give seven materials, the list's capacity.
            if ((_highlightForMaxRange & HighlightForMaxRange.LeftDown) > 0)
                materials.Add(arena.cellSegmentsMat[5]);
            if ((_highlightForMaxRange & HighlightForMaxRange.Left) > 0)
                materials.Add(arena.cellSegmentsMat[3]);
            if ((_highlightForMaxRange & HighlightForMaxRange.RightDown) > 0)
                materials.Add(arena.cellSegmentsMat[1]);
            if ((_highlightForMaxRange & HighlightForMaxRange.Right) > 0)
                materials.Add(arena.cellSegmentsMat[0]);
            if ((_highlightForMaxRange & HighlightForMaxRange.RightUp) > 0)
                materials.Add(arena.cellSegmentsMat[2]);

            // The cell baker, when present, is told after the renderer has its new materials.
            renderer.materials = materials.ToArray();
            if (null != arena.cellsBaker)
                arena.cellsBaker.UpdateCell(this);
        }
    }

    // срабатывает когда кликнули по клетке
    void OnMouseUp()
    {
        // The click is forwarded only when at most one touch is reported.
        if (null != arena.arenaForm && Input.touchCount <= 1)
            arena.arenaForm.OnCellClick(this);
    }

    /// <summary>
    /// The arena decides what hovering means; this cell only reports itself.
    /// </summary>
    void OnMouseEnter()
    {
        arena.mouseEnterToCell(this);
    }

    /// <summary>
    /// Removes this cell's effect and every AOE mark before telling the arena the cursor left.
    /// </summary>
    void OnMouseExit()
    {
        resetMouseSelect();
        _resetAoeHighlight(arena);
        arena.mouseExitFromCell(this);
    }

    /// <summary>
    /// Acts only when the mouse moved or a keyboard ability choice is pending, so a still cursor
    /// costs nothing.
    /// </summary>
    void OnMouseOver()
    {
        if (arena == null || arena.arenaForm == null)
            return;

        UnityEngine.Vector3 curMousePos = Input.mousePosition;
        if (_lastMousePos != curMousePos || arena.arenaForm.selectAbilityFromKeyboard)
        {
            // Tooltips are refreshed only when the cursor crosses into another direction sector,
            // not on every pixel moved.
            var active = _isChangeMouseSector(_lastMousePos, curMousePos);

            arena.isNeedUpdateCellTooltip = active || arena.arenaForm.selectAbilityFromKeyboard;
            _lastMousePos = curMousePos;
            // The keyboard flag is consumed here so that it triggers one update.
            arena.arenaForm.selectAbilityFromKeyboard = false;
            arena.mouseMove(this);
        }
    }

    bool _isChangeMouseSector(UnityEngine.Vector3 lastMousePos, UnityEngine.Vector3 newMousePos)
    {
        return _getMouseSector(lastMousePos) != _getMouseSector(newMousePos);
    }

    /// <summary>
    /// Returns the direction from this cell to the first hit that carries a Cell. That hit may be
    /// another cell, and Unity does not sort RaycastAll hits by distance.
    /// </summary>
    Neighbors _getMouseSector(UnityEngine.Vector3 mousePos)
    {
        UnityEngine.Ray ray = arena.arenaCamera.ScreenPointToRay(mousePos);
        UnityEngine.RaycastHit[] hits = UnityEngine.Physics.RaycastAll(ray);

        if (0 < hits.Length)
        {
            for (int i = 0; i < hits.Length; i++)
            {
                Cell cell = hits[i].collider.gameObject.GetComponent<Cell>();
                if (null != cell)
                {
                    return getDirToPointInPlane(hits[i].point);
                }
            }
        }
        return Neighbors.MAX_VAL; // нет ни одной клетки под курсором
    }

    // Проверка, нужно ли отображать пре тултип по нанесенному урону
    public bool isNeedShowPreDamageTooltip(Units.UnitStackBase target, out PreCalcBase info)
    {
        // Public entry point; all the work is in the private method.
        return _isNeedShowPreDamageTooltip(target, out info);
    }

    /// <summary>
    /// Previews the selected unit's ability on target. For a moved attack it temporarily turns or
    /// moves the live attacker to its planned spot, asks the ability for targets, builds the info
    /// and restores the attacker.
    /// </summary>
    bool _isNeedShowPreDamageTooltip(Units.UnitStackBase target, out PreCalcBase info)
    {
        info = null;

        AbilityBase abil = arena.abilityProcessor.activeAbility;
        // Requires an active ability, a selected stack that can interact, and an occupied cell.
        if (null == abil || arena.selectedUnit.stack == null || !arena.selectedUnit.canInteraction || 0 == stackId)
            return false;

        UnitStackBase attacker = arena.selectedUnit.stack.unitStackBase;

        //нет цели - выходим
        if (target == null || target.isDead || attacker.isDead)
            return false;

        // A target outside the ability's present targets gets a special preview only for changed
        // damage or DoT abilities aimed at the other side.
        if (!arena.abilityProcessor.targetIsPresent(target.unitModel))
        {
            if ((ClassAbility.Damage == abil.classAbility || abil.classAbility == ClassAbility.Dot) &&
                (attacker.realSide != target.realSide) &&
                attacker.unitBase.abilityChanger.isChanged(abil.id))
            {
                info = PreCalcHelper.createSpecialInfo(target);
                return null != info;
            }
            return false;
        }

        // Only damage, DoT, healing and HoT abilities produce a preview.
        switch (abil.classAbility)
        {
            case ClassAbility.Damage:
            case ClassAbility.Dot:
            case ClassAbility.Healing:
            case ClassAbility.Hot:
                break;
            default:
                return false;
        }

        // Saved so the attacker can be put back after the simulation.
        CellBase startCell = attacker.cell;
        Neighbors startDir = attacker.direction;

        bool moved = false;
        bool diectionChanged = false;
        // если мувдатак - перед рассчетом перемещаем атакующего, так же меняем dir
        if (abil.movedAttack)
        {
            // The current path of cell ids ends at the cell the attacker would attack from.
            List<int> path = arena.pathFinding.getCurrPath();
            // клетка и так рядом?
            if ((null == path || 2 > path.Count) && attacker.cell.isNeighbor(target.cell.id))
            {
                // Already adjacent with no real path, the attacker is only turned to face the
                // target.
                Neighbors newDir;
                if (attacker.cell.getDirectionToNeighbor(target.cell.id, out newDir, false))
                {
                    attacker.setDirection(newDir);
                    diectionChanged = true;
                }
                else
                {
                    _log.Error(
                        "Cell._isNeedShowPreDamageTooltip(): can't get direction from cellId={0} to cellId={1}",
                        attacker.cell.id, target.cell.id);
                    return false;
                }
            }
            else if (null != path)
            {
                // ставим атакующего в предполагаемую клетку назначения
                CellBase dstCell = arena.bl.arenaBoardBase.getCellById(path[path.Count - 1]);
                // An unknown destination cell aborts before any state has changed.
                if (dstCell == null)
                    return false;

                Neighbors newDir;
                if (dstCell.getDirectionToNeighbor(target.cell.id, out newDir, false))
                {
                    attacker.setDirection(newDir);
                    diectionChanged = true;
                    // The live attacker really moves here, so every route past this point must
                    // reach the restore below.
                    attacker.moveToCellForLife(dstCell);
                    moved = true;
                }
                else
                {
                    _log.Error(
                        "Cell._isNeedShowPreDamageTooltip(): can't get direction from cellId={0} to cellId={1}",
                        attacker.cell.id, target.cell.id);
                    return false;
                }
            }
            else
                return false;
        }

        bool res = false;
        LinkedList<Battle1.TargetData> targets = new LinkedList<Battle1.TargetData>();
        // canCast fills targets, which the pre-calculation then uses.
        if (abil.canCast(attacker, target, arena.bl, targets, arena.bl.roundSystem.currMover.alreadyMoved))
        {
            res = PreCalcHelper.createPreCalcInfo(abil, attacker, targets, arena.bl,
                out info);
        }

        // возвращаем атакующего и его dir обратно
        if (moved)
            attacker.moveToCellForLife(startCell);
        // Restoring runs whether or not canCast succeeded, with the position put back before the
        // direction.
        if (diectionChanged)
            attacker.setDirection(startDir);

        return res;
    }
}
