/*
 * Draws one arena cell and shows a tooltip for the stack standing on it, reading the occupant from
 * cellBase.stackId. Highlight and border setters only raise a dirty flag, and Update rebuilds the
 * material list once per change. Tooltip handlers are installed in Awake and choose the full or
 * the small unit form depending on whether the right mouse button is held.
 */
using UnityEngine;
using System.Collections.Generic;
using Common;
using Battle;
using Battle1;
using DataStructs;
using Gui;
using RPG;
using Units;

public class CellClient : MonoBehaviour
{
	/// <summary>
	/// Its stackId is the only source of the occupant for every tooltip handler here.
	/// </summary>
	public Battle1.CellBase cellBase { get; private set; }
    public Arena arena { get; private set; }
    
	/// <summary>
	/// A changed value rebuilds materials on the next Update, and an equal value is ignored.
	/// </summary>
	public Battle.CellHighlightType highlight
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
    /// Each border flag adds one segment material on rebuild.
    /// </summary>
    public Battle.HighlightForMaxRange highlightForMaxRange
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
    
    [HideInInspector]
    public uint distForMaxRange = uint.MaxValue;
    
    // Материалы для клетки
	public Material cellBonesMaterial;
	public Material cellBonesAvailableTargetHighlightMaterial;
	public Material cellBonesForMoveHighlightMaterial;
	public Material cellAoeHighlightMaterial;
    
    [HideInInspector]
    public int range;
    [HideInInspector]
	public bool pfMark;
    [HideInInspector]
    public Cell pfParentCell;

    // Эффект наведения на клетку
    public GameObject mouseOverFriendPrefab;
    public GameObject mouseOverOtherPrefab;
	
	/// <summary>
	/// Clears only the two path-finding fields; range is left as it is.
	/// </summary>
	public void pfReset()
	{
		pfMark = false;
		pfParentCell = null;
	}

    public static CellClient create(Battle1.CellBase cellBase, GameObject cellPrefab, Quaternion rotation)
    {
		return null;
    }

	private HighlightForMaxRange _highlightForMaxRange;
	private ToolTipOwner _toolTipOwner;
	
    // Use this for initialization
    void Awake()
    {
    	// The generated mesh is shared by the renderer and the collider, and the base material
    	// shows before the first Update.
    	GetComponent<MeshFilter>().sharedMesh = CellMeshGenerator.getMesh();
        GetComponent<MeshCollider>().sharedMesh = CellMeshGenerator.getMesh();
        renderer.sharedMaterial = cellBonesMaterial;

		_toolTipOwner = GetComponent<ToolTipOwner>();
		// Assigning with = replaces any handlers already on the owner rather than adding to them.
		_toolTipOwner.BeforeShow = _onBeforShowToolTip;
		_toolTipOwner.AfterShow = _onAfterShowToolTip;
		_toolTipOwner.ToolTip.Context = _onContextParam;
    }

	private CellHighlightType _highlight = CellHighlightType.None;
	private bool _needUpdateMaterial = true;
	
    // Update is called once per frame
    void Update()
    {
        // The flag is cleared before the rebuild, so setters called later in this frame schedule
        // another pass.
        if (_needUpdateMaterial)
        {
            _needUpdateMaterial = false;
            // теоретически максимум 7 (с учетом segments)
            // берем более - чтобы без перераспределения памяти работало (поэтому 7)
            List<Material> materials = new List<Material>(7);
            
            switch (_highlight)
            {
                case CellHighlightType.AvailableTarget:
                    materials.Add(cellBonesAvailableTargetHighlightMaterial);
                    break;
                case CellHighlightType.ForMove:
                    materials.Add(cellBonesForMoveHighlightMaterial);
                    break;
                // Here AOE is a highlight value, so it replaces rather than overrides the other
                // highlights.
                case CellHighlightType.ForAOE:
                    materials.Add(cellAoeHighlightMaterial);
                    break;
                default:
                    materials.Add(cellBonesMaterial);
                    break;
            }
            // если есть заборы - сразу вычисляем границы
			if ((_highlightForMaxRange & HighlightForMaxRange.UP_LEFT_BORDER)>0)
				materials.Add(arena.cellSegmentsMat[4]);
			// Uses the same direction-to-segment index mapping as the base branch above, so all
			// six flags give seven materials.
			if ((_highlightForMaxRange & HighlightForMaxRange.DOWN_LEFT_BORDER)>0)
				materials.Add(arena.cellSegmentsMat[5]);
			if ((_highlightForMaxRange & HighlightForMaxRange.LEFT_BORDER)>0)
				materials.Add(arena.cellSegmentsMat[3]);
			if ((_highlightForMaxRange & HighlightForMaxRange.DOWN_RIGHT_BORDER)>0)
				materials.Add(arena.cellSegmentsMat[1]);
			if ((_highlightForMaxRange & HighlightForMaxRange.RIGHT_BORDER)>0)
				materials.Add(arena.cellSegmentsMat[0]);
			if ((_highlightForMaxRange & HighlightForMaxRange.UP_RIGHT_BORDER)>0)
				materials.Add(arena.cellSegmentsMat[2]);
				
            renderer.materials = materials.ToArray();
		}
    }

	/// <summary>
	/// Cancels when another form covers the arena or when no stack stands on the cell.
	/// </summary>
	private void _onBeforShowToolTip(ToolTipOwner theOwner, ref bool theShow)
	{
		// если область арены перекрыта другой формой - игнорируем эту обасть
		if (arena.arenaForm != Gui.Manager.Singleton.OverWidget)
		{
			theShow = false;
			return;
		}

		Units.UnitStackBase stack = arena.bl.stackContainer.getStackById(  (uint)this.cellBase.stackId);
		if (stack == null)
		{
			theShow = false;
			return;
		}

		DataStructs.ArmyUnit unitInfo = stack.unitBase.unitDescription;
		// Tag carries the unit description rather than the stack.
		theOwner.Tag = unitInfo;
		
		// Holding the right mouse button picks the full form; otherwise the small form is used.
		if (Input.GetKey(KeyCode.Mouse1))
		{
			theOwner.ToolTipForm = Gui.UnitInfoTooltipForm.TypeName;
		}
		else
		{
			theOwner.ToolTipForm = "UnitInfoSmallTooltipForm";
		}

		theOwner.ToolTipAnchor0 = new Vector3(0,-0.5f,0);
		theOwner.ToolTipAnchor1 = stack.unitModel.player.effectHeadPoint;
	}

	/// <summary>
	/// Looks the stack up again instead of using Tag, so the small form receives null if the cell
	/// emptied in the meantime.
	/// </summary>
	private void _onAfterShowToolTip(ToolTipOwner theOwner, ToolTipForm theForm)
	{
		Units.UnitStackBase unitStackBase = arena.bl.stackContainer.getStackById(  (uint)this.cellBase.stackId);

		if (theOwner.ToolTipForm == Gui.UnitInfoTooltipForm.TypeName)
		{
			UnitInfoTooltipForm tooltipForm = theForm as UnitInfoTooltipForm;
			if (tooltipForm != null)
			{
				if (unitStackBase == null)
					tooltipForm.setUnitDescription(theOwner.Tag as ArmyUnit, null, null, false, false, false);
				else
					tooltipForm.setUnitDescription(theOwner.Tag as ArmyUnit, unitStackBase.affectedAbilities, unitStackBase.unitModel, true, false, false);
            }
        }
		else if (theOwner.ToolTipForm == "UnitInfoSmallTooltipForm")
		{
            UnitInfoSmallTooltipForm tooltipForm = theForm as UnitInfoSmallTooltipForm;
			if (tooltipForm != null)
			{
                tooltipForm.setUnitDescription(unitStackBase);
			}
		}
	}

	/// <summary>
	/// Fills the "unit" text parameter with the localised unit name, leaving it empty but resolved
	/// when the stack is gone.
	/// </summary>
	private void _onContextParam(string theName, ref string theValue, ref bool theResult)
	{
		if (theResult || this.cellBase.stackId == 0)
			return;
		if (theName.Equals("unit"))
		{
			theResult = true;
			theValue = string.Empty;

			Units.UnitStackBase stack = arena.bl.stackContainer.getStackById(  (uint)this.cellBase.stackId);
			if (stack == null)
				return;
			theValue = TextManager.Singleton.GetText(stack.unitBase.name);
		}
	}
}
