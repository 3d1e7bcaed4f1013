// The game's own data as the server stand-in reads it (Resources/data, through the game's loaders): the locations'
// descriptions, and each location's graph and nodes, the same files the client draws the map from; the paths along a
// graph (the game's WorldGraph.makePath, with the server's own rule of the nodes a hero may pass); the quests, the
// actors who give them and the experience table.
using System;
using System.Collections.Generic;
using AI;
using Experience;
using Logic;
using Storage;

namespace GameServer
{
    public class World
    {
        private readonly LocDescContainer _locations = new LocDescContainer();

        public readonly CQuestContainer quests = new CQuestContainer();
        public readonly CActorsContainer actors = new CActorsContainer();
        public readonly ExperienceTable experience = new ExperienceTable();

        public World()
        {
            CStorageFolder descriptions = ResourceLoader.loadData("location_descriptions", null, false, false);
            if (descriptions != null)
                _locations.Deserialize(descriptions);
            CStorageFolder quests = ResourceLoader.loadData("quests", null, false, false);
            if (quests != null)
                this.quests.Deserialize(quests);
            CStorageFolder actors = ResourceLoader.loadData("actors", null, false, false);
            if (actors != null)
                this.actors.Deserialize(actors);
            experience.init(LogicSession.DATA_PATH);
        }

        /// <summary>The location's level name (its data folder under data/locations/adventure), or null.</summary>
        public string locationName(int locationId)
        {
            LocationDescription description = _locations.getInfo(locationId, false);
            return description != null ? description.clientName : null;
        }

        public WorldGraph graph(int locationId)
        {
            string name = locationName(locationId);
            return name != null ? LogicSession.getLocationWorldGraph(name) : null;
        }

        public NodeContainer nodes(int locationId)
        {
            string name = locationName(locationId);
            return name != null ? LogicSession.getLocationNodes(name) : null;
        }

        /// <summary>The global ids (location &lt;&lt; 16 | node) of the location's named nodes.</summary>
        public List<uint> globalNodeIds(int locationId)
        {
            List<uint> ids = new List<uint>();
            NodeContainer container = nodes(locationId);
            if (container != null)
            {
                foreach (NodeDescription node in container.Nodes.Values)
                    ids.Add(PlayerPersistentData.getGlobalNodeId((uint)locationId, node.uid));
            }
            return ids;
        }

        /// <summary>The location's speed of walking (what the client's Location reads: "speed" of the map, at least 0.001).</summary>
        public float speed(int locationId)
        {
            string name = locationName(locationId);
            CStorageFolder data = name != null ? ResourceLoader.getLocationData(name, false) : null;
            CStorageFolder map = data != null ? data.GetFolder("game_location_map_c") : null;
            return Math.Max(0.001f, map != null ? map.GetItemAsFloat("speed") : 1f);
        }

        public NodeDescription node(int locationId, uint nodeId)
        {
            NodeContainer container = nodes(locationId);
            return container != null ? container.getNodeInfo(nodeId) : null;
        }

        /// <summary>The named node of the location where the actor stands, or null.</summary>
        public NodeDescription actorNode(int locationId, uint actorId)
        {
            NodeContainer container = nodes(locationId);
            if (container != null)
            {
                foreach (NodeDescription node in container.Nodes.Values)
                {
                    if (node.isNamed && node.actors != null && node.actors.Exists(a => CActor.getUid(a) == actorId))
                        return node;
                }
            }
            return null;
        }

        /// <summary>
        /// The shortest way along the location's graph from one node to another through the nodes that pass the rule
        /// (WorldGraph.makePath, as the client finds it), or null when there is none.
        /// </summary>
        public WorldGraph.MultiLink path(int locationId, uint from, uint to, Predicate<uint> passable)
        {
            WorldGraph g = graph(locationId);
            return g != null ? g.makePath(from, to, new GraphUser(passable)) : null;
        }

        private class GraphUser : WorldGraph.IWorldGraphUser
        {
            private readonly Predicate<uint> _passable;

            public GraphUser(Predicate<uint> passable)
            {
                _passable = passable;
            }

            public bool isVertexPassable(WorldGraph.Vertex v)
            {
                return _passable(v.uid);
            }

            public bool isVertexPassable(uint uid)
            {
                return _passable(uid);
            }
        }
    }
}
