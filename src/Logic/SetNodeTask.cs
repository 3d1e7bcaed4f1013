/*
 * Places the player on a node in the current location. canHandle waits while a fake subnode is
 * selected. handleTask first queues an info message naming the node when the player was forced off
 * a locked node, then calls setPlayerToNode. When no tutorial is running and the node is the
 * tutorial's Map_Node, it shows the final tutorial part.
 */
using Common.Logger;

using Gui;


namespace Logic
{
	internal class SetNodeTask : AdventureTask
	{
        /// <summary>
        /// Static, so one executing flag is shared by all SetNodeTask instances.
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

        private uint _nodeUid;
        /// <summary>
        /// When true, handleTask queues an info message that names this node.
        /// </summary>
        private bool _bForceMovedFromLocked;
        private static Logger _log = Logger.get(typeof(SetNodeTask));

        public SetNodeTask(uint nodeUid, bool bForceMovedFromLocked)
            : base()
        {
            _nodeUid = nodeUid;
            _bForceMovedFromLocked = bForceMovedFromLocked;
            // Replaces the true value set in AdventureTask.
            isAdventureAndCastleTask = false;
        }

        public override bool canHandle()
        {
            if (!base.canHandle())
            {
                return false;
            }

            // игрок перемещается по подменю - по этим перемещениям задача не должна быть выполнена.
            if (GameCore.getSession().fakeSubnodeIndex != -1)
            {
                return false;
            }

            return true;
        }        
        
        public override bool handleTask()
		{
            if (base.handleTask())
            {
                return true;
            }
            _log.Assert(GameCore.getSession().location != null, "FATAL");
            if (_bForceMovedFromLocked)
            {
                NodeDescription unlockedNode = GameCore.getSession().location.getNodeDesc(_nodeUid);
                // If the location has no description for the node, the message is skipped but the
                // player is still placed.
                if (unlockedNode != null)
                {
                    InfoMessageTask task = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
                    // The message task is queued and then filled in with its title and the node's
                    // label.
                    GameCore.getSession().addTask(task);
                    task.setTitle("MT_WalkToNodTitle");
                    task.setText("MT_MoveFromLockedNode", unlockedNode.label);
                }
            }
            GameCore.getSession().location.setPlayerToNode(_nodeUid, false);

            if (!TutorialManager.Singleton.Started)
            {
                // The tutorial keeps the node as text, so the uid is compared as a string: uid 15
                // matches only the parameter "15".
                string nodeId = TutorialManager.Singleton.GetParam(TutorialPart.Map_Node, 0);
                if (_nodeUid.ToString() == nodeId)
                    TutorialManager.Singleton.Show(TutorialPart.FinalPart);
            }

            return true;
		}
	}
}
