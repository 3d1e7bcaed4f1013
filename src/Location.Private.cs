/*
 * Builds the location's scene objects and handles node selection and player movement for Location.
 * _createBoard places the board and parents the camera to it. _loadNodes then creates a marker for
 * each node description and snaps it to the terrain with a downward raycast. Named nodes get an
 * icon quad, and nodes and sub-nodes are collected into the shared dictionaries. Selection runs
 * from tryNodeSelect through canNodeSelect into _nodeSelect, which either hands a passable,
 * affordable move to the session or, without a session, calls movePlayer directly. setPlayerToNode
 * and movePlayer then update moveProcessor, isMoving, the current node and the form.
 */
using System.Collections.Generic;
using UnityEngine;
using AI;
using Logic;
using Storage;
using Gui;

public partial class Location : WorldGraph.IWorldGraphUser
{
    /// <summary>
    /// Every object made here is flagged DontSave. _release destroys objects that carry exactly
    /// that flag and a "(Clone)" name, which is how a re-initialisation removes the previous board,
    /// nodes and player.
    /// </summary>
    private GameObject _instantiate(GameObject prefabObj, Vector3 positionObj, Quaternion rotationObj)
    {
        GameObject obj = Instantiate(prefabObj, positionObj, rotationObj) as GameObject;
        if (obj != null)
            obj.hideFlags = HideFlags.DontSave;
        return obj;
    }

    private void _createPlayer()
    {
        // The player exists only in play mode; in edit mode playerObject keeps whatever value it
        // had.
        if (!Application.isPlaying)
            return;

        Quaternion playerRotation = Quaternion.Euler(0, 0, 0);
        // Spawned at the origin; setPlayerToNode later moves it onto a node.
        playerObject = _instantiate(playerPrefab, new Vector3(0, 0, 0), playerRotation);
    }

    private GameObject _createBoard(CStorageFolder data)
    {
        // Defaults to a 4 by 4 map when there is no map data.
        float sizeX = 4;
        float sizeY = 4;
        if (data != null)
        {
            sizeX = data.GetItemAsFloat("lsizex");
            sizeY = data.GetItemAsFloat("lsizey");
        }

        // For example, the default 4 with MagicScale 1.8 gives 7.2 on each axis. These scales go
        // only into _parentScale; the board itself is given unit scale.
        float scaleX = sizeX * MagicScale;
        float scaleY = sizeY * MagicScale;

        Vector3 boardPosition = new Vector3(0, 0, 0);
        Quaternion cameraRotation = Quaternion.AngleAxis(60, Vector3.right);
        Quaternion boardRotation = new Quaternion();
        Vector3 boardScale = new Vector3(1, 1, 1);

        // _loadNodes and _createSubNode subtract _parentPosition and _parentRotation from each
        // marker. Here both are zero, because an angle of 0 about any axis is the identity.
        _parentPosition = new Vector3(0, 0, 0);
        _parentScale = new Vector3(scaleX, 1, scaleY);
        _parentRotation = Quaternion.AngleAxis(0, Vector3.down);

        GameObject board = _instantiate(boardPrefab, boardPosition, boardRotation);
        // The camera starts at height 15, tilted 60 degrees about X. Once parented to the board,
        // its position is set relative to the board as (-1, 34, -4).
        adventureCamera = _instantiate(cameraPrefab, new Vector3(0, 15, 0), cameraRotation);
        // Cached for _setCameraViewToPlayer and _updateCameraDragState, which skip their work when
        // it is null.
        adventureCameraMove = adventureCamera.GetComponent<AdventureCameraMove>();
        adventureCamera.transform.parent = board.transform;
        adventureCamera.transform.localPosition = new Vector3(-1, 34, -4);
        board.transform.localScale = boardScale;
        adventureCamera.transform.localScale = new Vector3(1, 1, 1);
        return board;
    }

    /// <summary>
    /// Needs adventureCamera from _createBoard and the _board field, because every node and
    /// sub-node created here is attached to _board.
    /// </summary>
    private void _loadNodes(string locationName)
    {
        graph = LogicSession.getLocationWorldGraph(locationName);
        nodes = LogicSession.getLocationNodes(locationName);

        // Billboards from a previous load are cleared before the new unnamed markers are
        // registered.
        AdventureCameraMove cameraMove = adventureCamera.GetComponent<AdventureCameraMove>();
        if (cameraMove != null)
            cameraMove.clearBillboards();

        foreach (KeyValuePair<uint, NodeDescription> nodeWithDesc in nodes)
        {
            NodeDescription nodeDesc = nodeWithDesc.Value;
            // Passing true makes both named and unnamed descriptions get a marker.
            GameObject nodeObject = _createNode(nodeDesc, true);
            if (nodeObject == null || nodeDesc == null)
                continue;

            // Only unnamed route markers are turned toward the camera; named icons are tilted
            // quads instead.
            if (cameraMove != null && !nodeDesc.isNamed)
                cameraMove.registerBillboard(nodeObject);

            // Sub-nodes are built only for named nodes. Their order in subNodesInfo becomes their
            // order in _subNodes, which indexed armies address starting from 1.
            if (nodeDesc.isNamed && nodeDesc.subNodesInfo != null)
            {
                foreach (SubNodeInfo subNodeInfo in nodeDesc.subNodesInfo)
                {
                    _createSubNode(nodeObject, subNodeInfo);
                }
            }

            Quaternion localRotation = new Quaternion();
            // The offsets (zero as _createBoard sets them) are subtracted while the marker has no
            // parent, so local equals world. Assigning the parent afterwards keeps that world
            // pose.
            localRotation.eulerAngles = nodeObject.transform.localRotation.eulerAngles - _parentRotation.eulerAngles;
            nodeObject.transform.localRotation = localRotation;
            nodeObject.transform.localPosition = nodeObject.transform.localPosition - _parentPosition;
            nodeObject.transform.parent = _board.transform;
        }
    }

    /// <summary>
    /// Returns the terrain height under the ground point (x, z). The ray starts at height 50,
    /// points straight down and reaches 100 units, so it finds map surfaces between heights 50 and
    /// -50. On a miss the supplied y is returned. Requires locationMap to carry a MeshCollider.
    /// </summary>
    private float _getLandingPoint(float x, float y, float z)
    {
        Ray ray = new Ray(new Vector3(x, 50, z), Vector3.down);
        RaycastHit hit;
        MeshCollider mapCollider = locationMap.GetComponent<MeshCollider>();
        if (mapCollider.Raycast(ray, out hit, 100))
            return hit.point.y;
        return y;
    }

    /// <summary>
    /// Builds one quad: vertex 0 is bottom-left, 1 bottom-right, 2 top-left and 3 top-right, with
    /// texture corners mapped to match. Triangles (0,2,1) and (1,2,3) share the 1-2 diagonal.
    /// Bottom and top are Y values and bottomZ and topZ give those edges' depth, so unequal Z
    /// values tilt the quad.
    /// </summary>
    private static Mesh _createQuadMesh(float left, float right, float bottom, float top, float bottomZ, float topZ)
    {
        Mesh mesh = new Mesh();
        mesh.vertices = new Vector3[] {
            new Vector3(left, bottom, bottomZ),
            new Vector3(right, bottom, bottomZ),
            new Vector3(left, top, topZ),
            new Vector3(right, top, topZ)
        };
        mesh.uv = new Vector2[] {
            new Vector2(0, 0),
            new Vector2(1, 0),
            new Vector2(0, 1),
            new Vector2(1, 1)
        };
        mesh.triangles = new int[] { 0, 2, 1, 1, 2, 3 };
        mesh.normals = new Vector3[] { Vector3.up, Vector3.up, Vector3.up, Vector3.up };
        return mesh;
    }

    /// <summary>
    /// Returns null only for an unnamed node when showNoname is false. Named nodes go into
    /// _nodeGameObjects and unnamed ones into _pathNodes, both keyed by uid. Dictionary.Add throws
    /// when the uid is already present, so each uid can be loaded once between clears.
    /// </summary>
    private GameObject _createNode(NodeDescription node, bool showNoname)
    {
        if (!node.isNamed && !showNoname)
            return null;

        // Node positions keep the ground plane in x and y and the height in z, while Unity's up
        // axis is Y, so y and z are swapped. The height is then replaced by the terrain height at
        // that point.
        Vec3 nodePos = node.position;
        float posX = nodePos.x;
        float posY = nodePos.z;
        float posZ = nodePos.y;
        nodePos.z = posY = _getLandingPoint(posX, posY, posZ);

        GameObject nodeObject;
        // Unnamed markers are lifted 0.1 above the terrain; named icons sit directly on it.
        if (node.isNamed)
            nodeObject = _instantiate(nodeIconPrefab, new Vector3(posX, posY, posZ), transform.rotation);
        else
            nodeObject = _instantiate(nodeMinorPrefab, new Vector3(posX, posY + 0.1f, posZ), transform.rotation);

        NodeBehaviour nodeBehaviour = nodeObject.GetComponent<NodeBehaviour>();
        nodeBehaviour.init(node);

        if (!node.isNamed)
        {
            // Unnamed markers get a 1 by 1 quad centred on their origin.
            nodeObject.GetComponent<MeshFilter>().mesh = _createQuadMesh(-0.5f, 0.5f, -0.5f, 0.5f, 0, 0);
            _pathNodes.Add(node.uid, nodeBehaviour);
            return nodeObject;
        }

        // Each named node gets its own copy of the material, so it can hold its own icon texture
        // without changing the shared nodeIconMaterial.
        Material iconMaterial = new Material(nodeIconMaterial);
        Texture iconTexture = nodeBehaviour.GetMainTexture();
        iconMaterial.mainTexture = iconTexture;

        // ImageToIconScale turns pixels into world units. With the default 0.02, a texture 64 wide
        // and 128 tall becomes an icon 1.28 wide and 2.56 tall, so left and right are -0.64 and
        // 0.64.
        float iconWidth = iconTexture.width * ImageToIconScale;
        float iconHeight = iconTexture.height * ImageToIconScale;
        float left = -iconWidth / 2;
        float right = iconWidth / 2;
        // The icon's height is laid along a plane tilted by the angle described on
        // CameraPlanAngle: sine gives its vertical share and cosine its depth share.
        // IconDownFactor is the part placed below the anchor. With height 2.56 and factor 0.07,
        // bottom is about -0.14, top about 1.86, bottomZ about -0.11 and topZ about 1.49.
        float bottom = -iconHeight * Mathf.Sin(0.8971976f) * IconDownFactor;
        float top = iconHeight * Mathf.Sin(0.8971976f) * (1 - IconDownFactor);
        float bottomZ = -iconHeight * Mathf.Cos(0.8971976f) * IconDownFactor;
        float topZ = iconHeight * Mathf.Cos(0.8971976f) * (1 - IconDownFactor);

        // The same mesh is used for display and for the collider, so mouse hits match the visible
        // icon.
        Mesh iconMesh = _createQuadMesh(left, right, bottom, top, bottomZ, topZ);
        nodeObject.GetComponent<MeshFilter>().mesh = iconMesh;
        nodeObject.GetComponent<MeshCollider>().sharedMesh = iconMesh;
        nodeObject.GetComponent<MeshRenderer>().material = iconMaterial;

        _nodeGameObjects.Add(node.uid, nodeBehaviour);
        return nodeObject;
    }

    /// <summary>
    /// Returns silently on null input. Otherwise the marker is placed on the terrain and then
    /// parented to its node.
    /// </summary>
    private void _createSubNode(GameObject parentNodeObject, SubNodeInfo subNodeInfo)
    {
        if (subNodeInfo == null || parentNodeObject == null)
            return;

        float posX = subNodeInfo.position.x;
        float posZ = subNodeInfo.position.y;
        // Sub-node positions carry only a ground-plane point; 0 is the fallback height when the
        // raycast misses.
        float posY = _getLandingPoint(posX, 0, posZ);

        var subNodeObject = _instantiate(subNodePrefab, new Vector3(posX, posY, posZ), new Quaternion());
        // Set before parenting, so this value is a world position; assigning the parent then keeps
        // it.
        subNodeObject.transform.localPosition = new Vector3(posX, posY, posZ) - _parentPosition;
        subNodeObject.transform.parent = parentNodeObject.transform;

        NodeBehaviour nodeInfo = parentNodeObject.GetComponent<NodeBehaviour>();
        SubNodeBehaviour subNodeBehaviour = subNodeObject.GetComponent<SubNodeBehaviour>();
        subNodeBehaviour.parent = nodeInfo;
        subNodeBehaviour.info = subNodeInfo;

        // The first sub-node of a parent creates its list and later ones append, so list order
        // equals creation order.
        if (!_subNodes.ContainsKey(nodeInfo.nodeUid))
        {
            _subNodes.Add(nodeInfo.nodeUid, new List<SubNodeBehaviour>());
        }

        _subNodes[nodeInfo.nodeUid].Add(subNodeBehaviour);
    }

    /// <summary>
    /// Called by graph path finding through IWorldGraphUser. Without a session every vertex counts
    /// as passable. Otherwise the location uid and vertex uid are combined into a global node id
    /// for the player's data.
    /// </summary>
    public bool isVertexPassable(WorldGraph.Vertex v)
    {
        if (_session == null)
            return true;

        return _session.playerData.isNodePassable(PlayerPersistentData.getGlobalNodeId(uid, v.uid));
    }

    public bool isVertexPassable(uint nodeUid)
    {
        if (_session == null)
            return true;

        return _session.playerData.isNodePassable(PlayerPersistentData.getGlobalNodeId(uid, nodeUid));        
    }

    /// <summary>
    /// Taken once when the component is constructed. A null value marks the offline mode used
    /// throughout this class.
    /// </summary>
    private Logic.LogicSession _session = GameCore.getSession();

    /// <summary>
    /// Picking a node other than the last selected one asks for travel. Picking the same node snaps
    /// the player onto it, as does the first selection, when _lastSelNode still holds
    /// uint.MaxValue.
    /// </summary>
    internal void _nodeSelect(uint nodeUid, bool showStaminaShopIfNeed)
    {
		if (!Application.isPlaying)
			return;

        if (_lastSelNode != uint.MaxValue && _lastSelNode != nodeUid)
        {

            if (canMoving)
            {
				// With a session the move is only requested: the node must be passable, a path
				// must exist, and its stamina cost must not exceed current stamina. For example,
				// cost 12 with stamina 10 opens the stamina shop when showStaminaShopIfNeed is
				// set, and otherwise does nothing.
				if (_session != null && _session.playerData != null && _session.playerData.description != null)
                {
                    if (_session.playerData.isNodePassable(PlayerPersistentData.getGlobalNodeId(uid, nodeUid)))
                    {
                        WorldGraph.MultiLink path = graph.makePath(currentNode.uid, nodeUid, this);
                        if (path != null)
                        {
                            long staminaNeed = NodeBehaviour.getStaminaNeed(path);
                            long staminaCurrent = _session.playerData.description.stamina;
                            if (staminaNeed > staminaCurrent)
                            {
								if (showStaminaShopIfNeed)
									StaminaMinishopForm.show("MoveToNode_UnsuffStaminaToMovement", new MoveToNode(nodeUid));
                            }
                            else
                            {
								// startMoving marks a pending request; the isMoving setter clears
								// it once movement starts.
								startMoving = true;
                                _session.tryToMoveToVertex(nodeUid);
                            }
                        }
                    }
                }
				else if (_session == null)
				{
					// Offline there is no server, so the move starts at once with a total time of
					// -1. movePlayer turns that into an arrival time equal to the start time.
					// Selection and view update immediately.
					movePlayer(_lastSelNode, nodeUid, 0, false, -1, 0, 0, false);
					_internalNodeSelect(nodeUid);
					setViewState();
				}
            }
        }
        else
        {
            if (!isMoving)
            {
                // A repeated pick snaps the player only when it is not moving and is on the
                // current node, or when no node is current yet.
                if (currentNode == null || nodeUid == currentNode.uid)
                {
                    setPlayerToNode(nodeUid, true);
                }
            }
        }
    }

    public void tryNodeSelect(uint nodeUid, bool checkGUI)
    {
        if (!canNodeSelect(nodeUid, checkGUI))
            return;
        _nodeSelect(nodeUid, true);
    }

    /// <summary>
    /// With checkGUI set, the pointer must be over this location's form rather than another widget.
    /// Selection is also refused while the session has the interface locked or the player is
    /// moving.
    /// </summary>
    public bool canNodeSelect(uint nodeUid, bool checkGUI)
    {
        if (checkGUI)
        {
            if (Gui.Manager.Singleton.OverWidget != form)
                return false;
        }

        if (_session != null && _session.isInterfaceLocked)
            return false;

        if (isMoving)
            return false;

        return true;
    }

    /// <summary>
    /// Snaps the player onto a node without animation. It stops moveProcessor, clears isMoving,
    /// makes the node current and refreshes the route markers. Once the form exists, it also
    /// refreshes the actor and sub-node widgets.
    /// </summary>
    public void setPlayerToNode(uint destNodeUid, bool setNodeMode)
    {
        Vec3 nodePos = graph.getVertex(destNodeUid).pos;
        // Same axis swap as in _createNode; the stored z serves only as the fallback height.
        playerObject.transform.position = new Vector3(nodePos.x, _getLandingPoint(nodePos.x, nodePos.z, nodePos.y), nodePos.y);
        _setCameraViewToPlayer();

        // On named nodes, those in _nodeGameObjects, the player is raised 2 units above the
        // terrain height found for it.
        if (_nodeGameObjects.ContainsKey(destNodeUid))
        {
            playerObject.transform.position = new Vector3(playerObject.transform.position.x, playerObject.transform.position.y + 2, playerObject.transform.position.z);
        }

        moveProcessor.drop();
        isMoving = false;

        _internalNodeSelect(destNodeUid);
        updatePathNodes();

        setViewState();

        if (form != null)
        {
            updateActorsStates();
            updateSubNodesStates();            
        }
    }

    public NodeDescription getNodeDesc(uint nodeId)
    {
        return nodes.getNodeInfo(nodeId);
    }

    /// <summary>
    /// Starts an animated move along the graph path. consumedMoveTime lets a move resume part way:
    /// with isMustUseConsumedMoveTime set, 3 seconds consumed and a 10 second total, the start is
    /// put 3 seconds in the past and arrival lies 7 seconds ahead.
    /// </summary>
    public void movePlayer(uint startNodeUid, uint destNodeUid, float consumedMoveTime, bool isMustUseConsumedMoveTime,
                           float totalMoveTime, long staminaNeed, long staminaHave, bool isStaminaBoosted)
    {        
        WorldGraph.MultiLink nodePath = graph.makePath(startNodeUid, destNodeUid, this);
        _log.Debug("Path consists of " + (nodePath != null ? nodePath.linksChain.Count : 0) + " nodes");
        List<Vec3> path = graph.constructPath(nodePath);

        if (path != null)
        {
            float _startTime = Time.realtimeSinceStartup;
            if (isMustUseConsumedMoveTime)
                _startTime -= consumedMoveTime;

            // Max keeps arrival from coming before the start, so a negative total such as -1 gives
            // an arrival equal to the start.
            float _arrivalTime = Mathf.Max(_startTime + totalMoveTime, _startTime);
            moveProcessor.reset(null, path, _startTime, _arrivalTime);
            moveProcessor.staminaToSpeedUp = staminaNeed;
            moveProcessor.staminaHave = staminaHave;
            if (form != null)
                form.updateMovementDestNodeName(destNodeUid);
        }

        // The player leaves its node even if no path was found: isMoving is set, and the current
        // node and the session's army lists are cleared.
        isMoving = true;

        _clearNodeData();

        setViewState();
		updateActorsStates();
        updateSubNodesStates();
    }

    /// <summary>
    /// Starts a short scripted walk for the sub-node showing the army whose session id is sessId.
    /// Dungeon armies match only when isDungeon is set, and other armies only when it is not. Only
    /// the current node's sub-nodes are searched, so currentNode must be set, and the first match
    /// wins. When the walk ends, Update reads _fakeMoveState and _fakeMoveSessId to send the battle
    /// request.
    /// </summary>
    public void moveToSubnode(uint sessId, bool isDungeon)
    {
        List<SubNodeBehaviour> nodes;
        if (_subNodes.TryGetValue(currentNode.uid, out nodes))
        {
            foreach (var subNode in nodes)
            {
				var aw = subNode.widget as ArmyNodeWidget;
                if (aw != null) {
                    if ((isDungeon && aw.data.armyType == ArmyNodeWidget.ArmyData.ArmyType.Dungeon) || (!isDungeon && aw.data.armyType != ArmyNodeWidget.ArmyData.ArmyType.Dungeon))
			        {
						if (aw.data.armyDesc.army.armySessionId == sessId)
						{
							var path = new List<Vec3>();
							
							
							float _startTime = Time.realtimeSinceStartup;
							// Path points use the Vec3 layout that Update expects: world X and Z
							// as ground-plane x and y, and 0 as the fallback height. The walk
							// lasts subnodeArrivalTime seconds.
							path.Add(new Vec3(subNode.gameObject.transform.position.x, subNode.gameObject.transform.position.z, 0));
							path.Add(new Vec3(subNode.parent.gameObject.transform.position.x, subNode.parent.gameObject.transform.position.z, 0));
							moveProcessor.reset(null, path, _startTime, _startTime + _session.baseCoefficients.subnodeArrivalTime);
							
							// Stored on the session so that _createForm can call moveFromSubnode
							// after the form is rebuilt.
							_session.fakeSubnodeIndex = subNode.info.index;
							_fakeMoveSessId = sessId;
							if (isDungeon)
								_fakeMoveState = FakeMove.ToDungeon;
							else
								_fakeMoveState = FakeMove.ToArmy;
							
							_session.setWaitingForStartBattle(LogicSession.WaitBattleState.WAIT_PVE, false);
							setViewState();
							break;
						}
                    }
                }
            }
        }
    }
	
	/// <summary>
	/// Mirrors moveToSubnode with the two path points in the opposite order, for the sub-node with
	/// the given index under the current node. When it ends, Update resets the fake-move state, the
	/// session's waiting state and the stored index.
	/// </summary>
	public void moveFromSubnode(int index)
	{
        List<SubNodeBehaviour> nodes;
        if (_subNodes.TryGetValue(currentNode.uid, out nodes))
        {
            foreach (var subNode in nodes)
            {
				if (subNode.info.index == index)
				{
					var path = new List<Vec3>();
					float _startTime = Time.realtimeSinceStartup;
					path.Add(new Vec3(subNode.parent.gameObject.transform.position.x, subNode.parent.gameObject.transform.position.z, 0));
					path.Add(new Vec3(subNode.gameObject.transform.position.x, subNode.gameObject.transform.position.z, 0));
					moveProcessor.reset(null, path, _startTime, _startTime + _session.baseCoefficients.subnodeArrivalTime);
					_fakeMoveState = FakeMove.ToNode;
					
					_session.setWaitingForStartBattle(LogicSession.WaitBattleState.WAIT_PVE, false);
					setViewState();
					break;
				}
            }
        }
	}
    /// <summary>
    /// Records the selection, makes the matching node description current and reports it to the
    /// session. An unknown vertex clears node data instead. A vertex without a description logs an
    /// error and leaves currentNode null, and that null is still passed to the session event.
    /// </summary>
    private void _internalNodeSelect(uint nodeUid)
    {
        _lastSelNode = nodeUid;
        WorldGraph.Vertex selectedLink = graph.getVertex(_lastSelNode);
        if (selectedLink == null)
        {
            _log.ErrorA("Vertex {0} not foubd", nodeUid);
            _clearNodeData();
            return;
        }

        currentNode = nodes.getNodeInfo(selectedLink.uid);
        if (currentNode == null)
        {
            _log.ErrorA("Node {0} not exists", selectedLink.uid);
        }

		if (_session != null)
		{
			_session.raiseNodeReachedEvent(currentNode);
		}
    }

    /// <summary>
    /// Drops the session's army lists and clears currentNode, then refreshes the widget of every
    /// named node.
    /// </summary>
    private void _clearNodeData()
    {
        _log.Debug("Client is clearing its node data");

        if (_session != null)
        {
            _session.playerData.setActiveArmies(null);
            _session.playerData.setDungeonArmies(null);
        }

        currentNode = null;
        _UpdateNodeWidgets();
    }

    /// <summary>
    /// The boots cursor shows when movement is allowed or the pointer is over the node the player
    /// stands on; otherwise the no-path cursor shows. Needs form to be set.
    /// </summary>
    public void mouseEnterToNode(uint nodeUid)
    {
        if (canMoving || (!canMoving && currentNode != null && currentNode.uid == nodeUid))
        {
        	form.exCursorName = "boots";
        }
        else
        {
        	form.exCursorName = "kg_nopath";
        }
    }

    public void mouseExitFromNode(uint nodeUid)
    {
    	form.exCursorName = "kg_nopath";
    }



}
