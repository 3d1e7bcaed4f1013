/*
 * Hands the active and dungeon army lists of one node to the session in a single step. The lists
 * are passed on as the references the constructor received. The task is not marked as an
 * adventure-and-castle task.
 */
using Common.Logger;

using System.Collections.Generic;

namespace Logic
{
    internal class SetActiveNodeArmiesTask : AdventureTask
    {
        private static Logger _log = Logger.get(typeof(SetActiveNodeArmiesTask));

        private uint _nodeUid;
        private List<SharedTypes.NodeArmyDescription> _activeArmies;
        private List<SharedTypes.NodeArmyDescription> _dungeonArmies;

        public SetActiveNodeArmiesTask(uint nodeUid, List<SharedTypes.NodeArmyDescription> activeArmies,
            List<SharedTypes.NodeArmyDescription> dungeonArmies)
            : base()
        {
            _nodeUid = nodeUid;
            _activeArmies = activeArmies;
            _dungeonArmies = dungeonArmies;
            // Replaces the true value set in AdventureTask.
            isAdventureAndCastleTask = false;
        }

        /// <summary>
        /// Static, so one executing flag is shared by all instances of this task.
        /// </summary>
        protected static bool _executing
        {
            get;
            set;
        }

        public override bool isExecuting
        {
            get
            {
                return _executing;
            }
            set
            {
                _executing = value;
            }
        }        
        
        public override bool handleTask()
        {
            if (base.handleTask())
            {
                return true;
            }
            // Asserts that a location exists even though the data goes to the session, not to the
            // location.
            _log.Assert(GameCore.getSession().location != null, "FATAL");
            GameCore.getSession().setNodeArmies(_nodeUid, _activeArmies, _dungeonArmies);
            return true;
        }
    }
}
