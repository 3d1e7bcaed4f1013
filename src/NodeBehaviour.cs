/*
 * Drives one clickable adventure-map node. init takes a Logic.NodeDescription, loads up to four
 * icon textures, and looks up an optional NodeEffectsManager whose three GameObject lists are
 * switched by visibility, lock and path state. Mouse callbacks swap the mesh texture by NodeState,
 * show a tooltip with the stamina cost, and on release ask Location to select the node, sometimes
 * after a walk or friends-unlock dialog. SetVisible and SetLockedState store flags and then
 * recompute texture, widget and effects together. Reachability comes from
 * Location.instance.graph.makePath starting at the current node, so results change as the player
 * moves.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using static AI.WorldGraph;
using System.IO;

/// <summary>
/// Only holds the effect objects of one node; NodeBehaviour finds it by GameObject name and toggles
/// its lists.
/// </summary>
public class NodeEffectsManager : MonoBehaviour
{
    /// <summary>
    /// While the node is visible these are active only if it is unlocked and reachable; while it is
    /// hidden they are switched off.
    /// </summary>
    public List<GameObject> visibleEffects = new List<GameObject>();
    /// <summary>
    /// Active while the node is hidden and switched off while it is visible.
    /// </summary>
    public List<GameObject> hideEffects = new List<GameObject>();
    /// <summary>
    /// Active whenever the node is locked or unreachable, whatever its visibility.
    /// </summary>
    public List<GameObject> disableEffects = new List<GameObject>();

    void Start()
    {
    }

    void Update()
    {
    }
}

/// <summary>
/// Needs a ToolTipOwner on the same GameObject, which Start hooks. With ExecuteInEditMode, Awake,
/// Start and Update also run in the editor.
/// </summary>
[RequireComponent(typeof(ToolTipOwner))]
[ExecuteInEditMode]
public class NodeBehaviour : MonoBehaviour
{
    #region Types
    /// <summary>
    /// Normal picks texture index 0 and Hilighted index 1. Each value is also an
    /// index into _textures, which init fills with the base icon first and then "_sel", "_lock" and
    /// "_friends".
    /// </summary>
    internal enum NodeState { Unknown = -1, Normal = 0, Hilighted = 1, Locked = 2, Locked_by_friends = 3 };
    #endregion

    #region Properties
    /// <summary>
    /// Stays true until init sees a named node. Intermediate nodes get no textures, ignore the
    /// mouse, and are only shown or hidden as a whole tree.
    /// </summary>
    public bool intermediate { get; private set; }
    public bool isVisible { get; private set; }
    /// <summary>
    /// Either lock reason makes the node locked; the separate flags pick the texture and the
    /// tooltip text.
    /// </summary>
    public bool isLocked { get { return isLockedByCondition || isLockedByFriends; } }
    public bool isLockedByCondition { get; private set; }
    public bool isLockedByFriends { get; private set; }
    /// <summary>
    /// Stored from SetLockedState.
    /// </summary>
    public bool canBuyUnlock { get; private set; }

    /// <summary>
    /// When set, CreateGUI inserts each node widget before this widget in the location form;
    /// otherwise it goes before the form's first child.
    /// </summary>
    public static Gui.Widget nodesZAnchor { get; set; }
    #endregion

    #region Constants
    private const string _texturePath = "textures/adventure/";
    private const string _textureNodeIconSubPath = "nodeIcons/";
    /// <summary>
    /// Icons load from this folder plus the icon's file name without extension.
    /// </summary>
    private const string textureNodeIconPath = _texturePath + _textureNodeIconSubPath;
    /// <summary>
    /// Prefix for the scene object that carries a node's NodeEffectsManager; node uid 12 gives
    /// node_effects_manager_12.
    /// </summary>
    private const string effestManagerNameTmpl = "node_effects_manager_";
    #endregion

    #region Serialize properties
    /// <summary>
    /// init overwrites this with the tag from the node description.
    /// </summary>
    [SerializeField]
    private string nodeTag = string.Empty;
    #endregion

    #region Data
    private ToolTipOwner _toolTipOwner;
    public uint nodeUid;
    private Logic.NodeDescription _node;
    /// <summary>
    /// Set by OnMouseOver while the location form is under the cursor, and cleared on exit or when
    /// another widget covers the node. The tooltip opens only while it is true.
    /// </summary>
    private bool _isHilighted;
    private Vector3 _toolTipAnchor0;
    private NodeEffectsManager _effectsManager;
    /// <summary>
    /// Texture state currently on the material. setMaterialTexture writes the material only when
    /// the requested state differs from this one.
    /// </summary>
    private NodeState _currNodeState = NodeState.Unknown;
    private AdventureCameraMove _adventureCameraMove;
    /// <summary>
    /// Filled in init's load order; getTexture reads the position as the NodeState value.
    /// </summary>
    public List<Texture> _textures = new List<Texture>();
    /// <summary>
    /// Fetched once at construction. When null, init shows the node at once and _internalPassable
    /// skips the tester check.
    /// </summary>
    private Logic.LogicSession _session = GameCore.getSession();
    /// <summary>
    /// Cleared on mouse down and mouse enter, and set by Update once the camera moves, so a drag
    /// that pans the map is not taken as a click on release.
    /// </summary>
    private bool wasCameraMoved;
    public Gui.MapNodeWiget infoWiget;
    #endregion

    /// <summary>
    /// Until init and the setters run, the node is intermediate, hidden and unlocked.
    /// </summary>
    public NodeBehaviour()
    {
        intermediate = true;
        isVisible = false;
        isLockedByCondition = false;
        isLockedByFriends = false;
        canBuyUnlock = false;
    }

    void Awake()
    {
        // Cached for Update and OnMouseOver; Location.instance must already exist when this node
        // wakes.
        _adventureCameraMove = Location.instance.adventureCameraMove;
    }
    
    // Use this for initialization
    void Start()
    {
        // The null check wires the tooltip events once. Without a ToolTipOwner nothing is hooked,
        // and _showTooltip and _hideTooltip do nothing.
        if(_toolTipOwner == null)
        {
            _toolTipOwner = GetComponent<ToolTipOwner>();
            if (_toolTipOwner == null)
            {
                return;
            }
            _toolTipOwner.BeforeShow += OnBeforShowToolTip;
            _toolTipOwner.AfterShow += OnAfterShowToolTip;
            _toolTipOwner.ToolTip.Context += _onContextParam;
            _toolTipOwner.ToolTipTextId = "AP_NodeTooltip";
            _toolTipOwner.ToolTipVisible = true;
        }
    }

    /// <summary>
    /// Must run before the mouse and visibility code, because it sets _node, which most other
    /// methods read.
    /// </summary>
    internal void init(Logic.NodeDescription node)
    {
        if(_session == null)
        {
            isVisible = true;
        }

        _node = node; 
        nodeUid = _node.uid;
        nodeTag = _node.tag;
        // Unnamed nodes stop here, with no textures, tooltip anchor or effects manager set up.
        intermediate = !node.isNamed;

        if (intermediate)
        {
            return;
        }
    
        // For example, an icon "icons/tower.png" gives base "tower" and tries tower, tower_sel,
        // tower_lock and tower_friends in that order.
        string baseIcon = Path.GetFileNameWithoutExtension(_node.icon);
        _tryLoadTexture(baseIcon);
        _tryLoadTexture(baseIcon + "_sel");
        _tryLoadTexture(baseIcon + "_lock");
        _tryLoadTexture(baseIcon + "_friends");

        _currNodeState = NodeState.Normal;

        // Reads the height of the first loaded texture, so it must come after the loads.
        _calcTooltipPosition();

        string effectsManagerName = effestManagerNameTmpl + nodeUid;
        // GameObject.Find returns only active objects. When nothing is found, the effect lists are
        // skipped and only the texture and widget update.
        GameObject effectsParent = GameObject.Find(effectsManagerName);
        if (effectsParent != null)
        {
            _effectsManager = effectsParent.GetComponent<NodeEffectsManager>();
        }
        _updateVisibilityEffects();
        _updateLockEffects();
        _updateVisibilityEffects();

    }

    /// <summary>
    /// Needs init first, since the widget is initialised from _node. Does nothing while the
    /// location has no form.
    /// </summary>
    public void CreateGUI()
    {
        if (Location.instance.form == null)
        {
            return;
        }
        infoWiget = new Gui.MapNodeWiget();

        // The insertion point sets the widget's draw order within the form.
        if (null != nodesZAnchor)
        {
            Location.instance.form.AddChildBefore(infoWiget, nodesZAnchor);
        }
        else
        {
            Location.instance.form.AddChildBefore(infoWiget, Location.instance.form.FirstChild);
        }

        // The widget follows this transform as projected through the adventure camera.
        infoWiget.ObjectTransform = gameObject.transform;
        infoWiget.Camera = Location.instance.adventureCamera.GetComponent<Camera>();
        infoWiget.init(_node);
        _updateWidgetsVisibility();
    }

    public void UpdateNodeWidget()
    {
        if (infoWiget != null)
            infoWiget.UpdateNodeWidget();
    }

    /// <summary>
    /// Pushes the visibility and lock flags into the widget and redraws it; before CreateGUI has
    /// run there is no widget and nothing happens.
    /// </summary>
    private void _updateWidgetsVisibility()
    {
        if(infoWiget != null)
        {
            infoWiget.Visible = isVisible;
            infoWiget.isLocked = isLocked;
            infoWiget.UpdateNodeWidget();
        }
   }

    private void _calcTooltipPosition()
    {
        Texture relationTexture = GetMainTexture();

        int iconRealHeight = relationTexture.height;
        // The scaled icon height is split across the camera tilt. For a 100-pixel icon, scale
        // 0.01, angle 30 and IconDownFactor 0.5, Y = 1 × 0.5 × 0.5 = 0.25 and Z = 1 × 0.866 × 0.5
        // ≈ 0.433.
        float iconScaledHeight = iconRealHeight * Location.instance.ImageToIconScale;
        float iconNegativeY = iconScaledHeight*Mathf.Sin(Location.CameraPlanAngle * Mathf.Deg2Rad) * (1.0f - Location.instance.IconDownFactor);
        float iconNegativeZ = iconScaledHeight*Mathf.Cos(Location.CameraPlanAngle * Mathf.Deg2Rad) * (1.0f - Location.instance.IconDownFactor);
        
        _toolTipAnchor0 = new Vector3(0, iconNegativeY, iconNegativeZ);
    }

    private void _tryLoadTexture(string icon)
    {
        // Failed loads are skipped rather than stored, so the list holds only loaded textures.
        Texture nodeTexture = ResourcesEx.TryToLoadResources<Texture>(textureNodeIconPath + icon);
        if (nodeTexture != null)
        {
            addTexture(nodeTexture);
        }       
    }
    // Update is called once per frame
    void Update()
    {
        // Latches once the camera starts moving after the last press or hover, and stays set until
        // OnMouseDown or OnMouseEnter clears it.
        if ( ! wasCameraMoved && _adventureCameraMove != null )
        {
            if(_adventureCameraMove.isMoving)
            {
                wasCameraMoved = true;
            }
        }
    }

    private void OnMouseDown()
    {
        wasCameraMoved = false;
    }

    /// <summary>
    /// Click handling in order: ignore intermediate, hidden or dragged clicks; let Location veto;
    /// show the friends dialog for friend-locked nodes; stop when not passable; then select the
    /// current node directly, or offer a walk to another node.
    /// </summary>
    private void OnMouseUp()
    {
        if (intermediate || ! isVisible || wasCameraMoved)
        {
            return;
        }

        if( ! Location.instance.canNodeSelect(nodeUid, true))
        {
            return;
        }

        // Checked before _internalPassable, so a friend-locked node opens the unlock dialog even
        // though it is not passable.
        if ( isLocked && isLockedByFriends )
        {
            var task = new Logic.InfoMessageTask(Gui.InfoMessageForm.DialogMode.CustomButtons, Gui.InfoMessageForm.BackType.Princess);
            _session.addTask(task);
            task.setTitle("UNF_CaptionText");
            // Shows the player's friend count against the count this node requires.
            task.setText("UNF_InfoText", _session.playerData.description.friendsCount, _node.activityInfo.friendsCount);
            task.setCreateCustomButtonsCallback(
                (parentWidget) => 
                {
                    return Gui.UnlockNodeButtons.create(parentWidget, Logic.PlayerPersistentData.getGlobalNodeId(_session.location.uid, _node.uid), _node.activityInfo);
                }
                );
            return;
        }

        if ( ! _internalPassable())
        {
            return;
        }

        // With no session the walk branch is taken even for the current node.
        if (!_isCurrentNode() || _session == null)
        {
            Location location = Location.instance;
            // Without a currentNode there is no path, so nothing is selected. _internalPassable
            // still counts a missing currentNode as passable.
            MultiLink pathLink = location.currentNode != null ? location.graph.makePath(location.currentNode.uid, nodeUid, location) : null;
            if (pathLink != null)
            {
                Logic.LogicSession session = GameCore.getSession();
                // When the freshly fetched session is null, the node is selected directly without
                // a dialog.
                if (session != null)
                {
                    if (session.playerData != null && session.playerData.description != null)
                    {
                        // During the tutorial there is no confirmation: the tutorial hints close
                        // and the node is selected.
                        if (Gui.TutorialManager.Singleton.Started)
                        {
                            // The arrow form closes only when TutorialToolTipForm.Close reports
                            // false.
                            if (!Gui.TutorialToolTipForm.Close())
                            {
                                Gui.TutorialArrowForm.Close();
                            }
                            Location.instance.tryNodeSelect(nodeUid, false);
                        }
                        else
                        {
                            Gui.InfoMessageForm.DialogMode dialogMode = Gui.InfoMessageForm.DialogMode.YesNo;

                            string labelText = string.Empty;
                            object[] labelParams = null;

                            // Only the wording depends on whether current stamina covers the cost.
                            // For example, cost 5 with stamina 3 picks the slow question, and both
                            // variants pass the key, the node label and the cost.
                            long staminaNeed = getStaminaNeed(pathLink);

                            if (staminaNeed <= session.playerData.description.stamina)
                            {
                                labelText = "MT_WalkFastToNodeQuestion";
                                labelParams = new object[] { labelText, _node.label, staminaNeed };
                            }
                            else
                            {
                                labelText = "MT_WalkSlowToNodeQuestion";
                                labelParams = new object[] { labelText, _node.label, staminaNeed };
                            }

                            // _tryNodeSelect runs when the dialog closes and selects only on
                            // Button0.
                            var task = new Logic.InfoMessageTask(dialogMode, Gui.InfoMessageForm.BackType.Princess, _tryNodeSelect);
                            _session.addTask(task);

                            task.setTitle("MT_WalkToNodTitle");
                            task.setText(labelParams);
                        }
                    }
                }
                else
                {
                    Location.instance.tryNodeSelect(nodeUid, false);
                }
            }
        }
        else
        {
            // Clicking the node the player stands on passes true as the second argument, unlike
            // the walk paths.
            Location.instance.tryNodeSelect(nodeUid, true);
        }
        // Plays for every click that passed the early returns, including walks that found no path.
        Audio.SoundManager.Singleton.PlaySound("button_click");
    }

    private bool _isCurrentNode()
    {
        return Location.instance.currentNode != null && Location.instance.currentNode.uid == nodeUid;
    }

    private void _tryNodeSelect(Gui.InfoMessageForm.InfoButton button)
    {
        if (button == Gui.InfoMessageForm.InfoButton.Button0)
        {
            Location.instance.tryNodeSelect(nodeUid, false);
        }
    }

    /// <summary>
    /// Hover counts only for named, visible, passable nodes. During the tutorial step whose
    /// Map_Node parameter equals this uid, the tutorial is made mouse-transparent.
    /// </summary>
    private void OnMouseEnter()
    {
        if (intermediate || ! isVisible || ! _internalPassable())
        {
            return;
        }

        wasCameraMoved = false;
        
        if(Gui.TutorialManager.Singleton.Started
            && Gui.TutorialManager.Singleton.GetParam(Gui.TutorialPart.Map_Node, 0) == nodeUid.ToString())
        {
            Gui.TutorialManager.Singleton.MouseTransparent = true;
        }
        Location.instance.mouseEnterToNode(nodeUid);
    }
    
    private void OnMouseExit()
    {
        // Reset before the passability check, so leaving any node during the tutorial clears it.
        if(Gui.TutorialManager.Singleton.Started)
        {
            Gui.TutorialManager.Singleton.MouseTransparent = false;
        }
       if (intermediate || ! isVisible || ! _internalPassable())
        {
            return;
        }

        Location.instance.mouseExitFromNode(nodeUid);

        // Resets to Normal only when the node is highlighted.
        if (_currNodeState == NodeState.Hilighted)
        {
            setMaterialTexture(NodeState.Normal);
        }

        _hideTooltip();

        _isHilighted = false;
    }

    private void _showTooltip() {
        // Opens only when no form is already showing; OnBeforShowToolTip can still cancel it.
        if (_toolTipOwner != null &&
            _toolTipOwner.ToolTip.Form == null)
        {
            _toolTipOwner.ShowTooltip();
        }
    }

    private void _hideTooltip() {
        if (_toolTipOwner != null &&
            _toolTipOwner.ToolTip.Form != null)
        {
            _toolTipOwner.HideTooltip();
        }
    }

    /// <summary>
    /// Runs every frame the cursor is over the collider. Only when the location form itself is
    /// under the pointer is the highlight texture set, once per hover, and the tooltip follows the
    /// camera movement.
    /// </summary>
    private void OnMouseOver()
    {
        if ( intermediate)
        {
            return;
        }

        Gui.Widget overWidget = Gui.Manager.Singleton.OverWidget;

        // Locked nodes skip the graph search.
        bool bIsPathExists = !isLocked && _isPathExists();
        
        if (overWidget == Location.instance.form)
    	{
            if (isVisible && !_isHilighted)
            {
                _isHilighted = true;
                // Reachable nodes show Hilighted; otherwise the texture for the lock reason is
                // shown, and an unlocked but unreachable node shows Locked.
                setMaterialTexture(bIsPathExists ? NodeState.Hilighted : (isLockedByFriends ? NodeState.Locked_by_friends : NodeState.Locked));
            }
    		if (_adventureCameraMove != null && ! _adventureCameraMove.isMoving && !wasCameraMoved)
            {
                _showTooltip();
            }
            else
            {
                _hideTooltip();
            }
     	}
    	else
    	{
			// With another widget over the node, the texture is still requested every frame, but
			// setMaterialTexture skips unchanged states; clearing _isHilighted lets the next frame
			// over the form highlight again.
			setMaterialTexture(bIsPathExists ? NodeState.Hilighted : (isLockedByFriends ? NodeState.Locked_by_friends : NodeState.Locked));
    		_isHilighted = false;
		}
    }
    
    internal void addTexture(Texture nodeTexture)
    {
        _textures.Add(nodeTexture);
    }

    internal Texture GetMainTexture()
    {
        // Index 0 is the base icon; the result is null when no texture loaded.
        return getTexture(0);
    }

    /// <summary>
    /// Falls back to defState, then to index 0, when the state has no texture. This is null when
    /// none were loaded.
    /// </summary>
    internal Texture getTexture(NodeState state, NodeState defState)
    {
        // Example with three textures: state Locked_by_friends (3) is out of range, so defState
        // Locked (2) is used; if defState were also out of range, index 0 would be used.
        int index = (int) state;
        if(_textures.Count <= index)
        {
            if (_textures.Count > 0)
            {
                if (((int) (defState)) < _textures.Count)
                {
                    index = (int)defState;
                }
                else
                {
                    index = (int)NodeState.Normal;
                }
            }
            else
            {
                return null;
            }
        }
        return _textures[index];
    }

    internal Texture getTexture(NodeState state)
    {
        return getTexture(state, NodeState.Normal);
    }

    private bool _internalPassable()
    {
        // A tester-license wanderer passes every node regardless of locks and paths.
        if(
            _session != null &&
            _session.playerData.testerLicenseWanderer)
        {
            return true;
        }

        return ! isLocked && _isPathExists();
    }

    /// <summary>
    /// Skips work when the state is unchanged. MeshRenderer.material gives this renderer its own
    /// material instance, so other nodes are not retextured. A null texture from getTexture clears
    /// the main texture.
    /// </summary>
    internal void setMaterialTexture(NodeState state, NodeState defState)
    {
        if (_currNodeState != state)
        {
            MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
            Material theMaterial = meshRenderer.material;
            theMaterial.mainTexture = getTexture(state, defState);
            _currNodeState = state;
        }
    }

    internal void setMaterialTexture(NodeState state)
    {
        setMaterialTexture(state, NodeState.Normal);
    }

    private void OnBeforShowToolTip(ToolTipOwner theOwner, ref bool theShow)
	{
        // Cancels the tooltip unless the node is highlighted; otherwise it sets the anchor and
        // refills the text each time the tooltip opens.
        theShow = _isHilighted;
        _toolTipOwner.ToolTipAnchor0 = _toolTipAnchor0;

        _settooltipContent(theOwner);
	}

    private bool _isPathExists()
    {
        Location location = Location.instance;

        // Having no current node, or being the current node, counts as reachable; otherwise each
        // call runs a graph search.
        if (location.currentNode == null || location.currentNode.uid == nodeUid)
        {
            return true;
        }

        MultiLink pathLink = location.graph.makePath(location.currentNode.uid, nodeUid, location);

        return pathLink != null;

    }

    /// <summary>
    /// An unlocked node with a path from a different current node shows the moving-time format with
    /// its stamina cost. Every other case uses the five-item list from _getTooltipPatams.
    /// </summary>
    private void _settooltipContent(ToolTipOwner theOwner)
    {
        bool bResult = true;
        
        Location location = Location.instance;

        if (isLocked == false)
        {
            if (location.currentNode != null && location.currentNode.uid != nodeUid)
            {
                uint currPoint = location.currentNode.uid;
                MultiLink pathLink = location.graph.makePath(currPoint, nodeUid, location);
                if (pathLink != null)
                {
                    string staminaNeed = getStaminaNeed(pathLink).ToString();
                    theOwner.ToolTip.Format(_node.label, "AP_Node_Moving_Time", staminaNeed, string.Empty);
                    bResult = false;
                }
            }
        }

        if(bResult)
        {
            theOwner.ToolTip.Format(_getTooltipPatams());
        }
    }

    /// <summary>
    /// Slots are the label, status key, reason key, description key and description text, with
    /// unused slots left empty. A node locked both ways uses the condition texts.
    /// </summary>
    private object[] _getTooltipPatams()
    {
        List<object> formatParams = new List<object>();
        formatParams.Add(_node.label);
        formatParams.Add(string.Empty);
        formatParams.Add(string.Empty);
        formatParams.Add(string.Empty);
        formatParams.Add(string.Empty);

        if (isLocked)
        {
            formatParams[1] = "AP_Node_Not_Active";
            string lockDescText = string.Empty;

            if (isLockedByCondition)
            {
                formatParams[2] = "AP_Node_Not_Active_Text";
                lockDescText = Common.TextManager.Singleton.GetText(_node.activityInfo.descLabel, false);
            }
            else if (isLockedByFriends)
            {
                formatParams[2] = "AP_Node_Not_Enough_Friends_Text";
                lockDescText = Common.TextManager.Singleton.ParseAndFormat("AP_Node_LockByFriends_Desc", _session.playerData.description.friendsCount, _node.activityInfo.friendsCount);
            }
            

            // The description pair is filled only when the text resolved to something non-empty.
            if(!string.IsNullOrEmpty(lockDescText))
            {
                formatParams[3] = "AP_Node_Not_Active_Desc";
                formatParams[4] = lockDescText;
            }
        }
        else if ( ! _isPathExists())
        {
            // An unlocked but unreachable node gets only the blocked status.
            formatParams[1] = "AP_Node_Path_Blocked";
        }

        return formatParams.ToArray();

    }
    /// <summary>
    /// Returns zero when movement is free, when there is no path, or when the speed multiplier is
    /// zero. Otherwise cost = max(1, 1 + moveTime / mult / secondsPerPoint), truncated: moveTime
    /// 120, mult 2 and 45 seconds per point give 1 + 60/45 ≈ 2.33, so 2.
    /// </summary>
    public static long getStaminaNeed(MultiLink multyLink)
    {
        long need = 0;
        if (!GameCore.getSession().playerData.description.hasFreeStaminaMovement())
        {
            Location location = Location.instance;
            if (multyLink == null || location.moveSpeedMult == 0)
            {
                return need;
            }
            float time = multyLink.moveTime / location.moveSpeedMult;
            need = (long)Math.Max(1d, 1d + time / GameCore.getSession().baseCoefficients.secondsOfMovePerStaminaPoint);
        }
        return need;
    }
    private void OnAfterShowToolTip(ToolTipOwner theOwner, Gui.ToolTipForm theForm)
    {
        theForm.HorzAlign = Graphics.HorzAlign.center;
    }  
   
    private void _onContextParam(string theName, ref string theValue, ref bool theResult)
    {
        if (theResult)
        {
            return;
        }
    } 

    internal void SetVisible(bool visible)
    {
        isVisible = visible;
        _updateVisibilityEffects();
    }

    /// <summary>
    /// Stores the flags, then refreshes texture, widget and effects through the same path as
    /// SetVisible.
    /// </summary>
    internal void SetLockedState(bool bLockedByCondition, bool bLockByFriends, bool bCanBuyUnlock)
    {
        isLockedByCondition = bLockedByCondition;
        isLockedByFriends = bLockByFriends;
        canBuyUnlock = bCanBuyUnlock;
        _updateVisibilityEffects();
    }

    private void _updateLockEffects()
    {
    }

    /// <summary>
    /// Intermediate nodes only activate or deactivate their whole GameObject tree. Named nodes get
    /// Normal when hidden, or when unlocked and reachable; otherwise they get the lock texture with
    /// Locked as fallback. The widget and any found effect lists follow.
    /// </summary>
    private void _updateVisibilityEffects()
    {
        if (intermediate)
        {
            _setGO_ActiveState(gameObject, isVisible);
            return;
        }

        // Computed once per refresh, so the texture and all three effect lists use the same path
        // result.
        bool bIsPathExists = _isPathExists();
        if (!isVisible || (isVisible && !isLocked && bIsPathExists))
        {
            setMaterialTexture(NodeState.Normal);
        }
        else
        {
            setMaterialTexture(isLockedByFriends ? NodeState.Locked_by_friends : NodeState.Locked, NodeState.Locked);
        }           

        _updateWidgetsVisibility();

        if(_effectsManager == null)
        {
            return;
        }
        List<GameObject> effectsToDisable = null;
        List<GameObject> effectsToEnable = null;

        List<GameObject> permanentDisableList = _effectsManager.disableEffects;
            
        if (isVisible)
        {
            effectsToDisable = _effectsManager.hideEffects;
            effectsToEnable = _effectsManager.visibleEffects;
        }
        else
        {
            effectsToDisable = _effectsManager.visibleEffects;
            effectsToEnable = _effectsManager.hideEffects;
        }

        if (effectsToDisable != null)
        {
            foreach (GameObject effect in effectsToDisable)
            {
                _setGO_ActiveState(effect, false);
            }
        }
        if (effectsToEnable != null)
        {
            foreach (GameObject effect in effectsToEnable)
            {
                _setGO_ActiveState(effect, !isVisible ? true : (!isLocked && bIsPathExists));
            }
        }
        if (permanentDisableList != null)
        {
            foreach (GameObject effect in permanentDisableList)
            {
                _setGO_ActiveState(effect, isLocked || !bIsPathExists);
            }
        }
    }

    /// <summary>
    /// Sets the flag on the object and, recursively, on every descendant; null objects are skipped.
    /// </summary>
    private void _setGO_ActiveState(GameObject go, bool bActive)
    {
        if (go == null)
        {
            return;
        }

        go.active = bActive;

        for(int i = 0, childCount = go.transform.childCount; i < childCount; i ++)
        {
            _setGO_ActiveState(go.transform.GetChild(i).gameObject, bActive);
        }
    }
}
