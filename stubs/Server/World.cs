// The game's own data as the server stand-in reads it (Resources/data, through the game's loaders): the locations'
// descriptions, and each location's graph and nodes, the same files the client draws the map from.
using System.Collections.Generic;
using AI;
using Logic;
using Storage;

namespace GameServer
{
    public class World
    {
        private readonly LocDescContainer _locations = new LocDescContainer();

        public World()
        {
            CStorageFolder descriptions = ResourceLoader.loadData("location_descriptions", null, false, false);
            if (descriptions != null)
                _locations.Deserialize(descriptions);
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
    }
}
