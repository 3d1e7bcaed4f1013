/*
 * Passes one player move reported by the server to the current location. handleTask hands over the
 * start and destination nodes, the consumed and total move time, the stamina needed and held, the
 * path-restore flag and the stamina boost flag to location.movePlayer, and then finishes in the
 * same step. The task is not marked as an adventure-and-castle task.
 */
using Common.Logger;


namespace Logic
{
    internal class MoveToNodeTask : AdventureTask
    {
        /// <summary>
        /// Static, so one executing flag is shared by all MoveToNodeTask instances.
        /// </summary>
        protected static bool _executing {
            get;
            set;
        }

        public override bool isExecuting
        {
            get {
                return _executing;
            }
            set {
                _executing = value;
            }
        }

        private uint _startNodeId;
		private uint _destNodeId;
        /// <summary>
        /// Time already spent on this move; like the total, it is narrowed from double to float
        /// when passed to movePlayer.
        /// </summary>
        private double _consumedMoveTime;
        private double _totalMoveTime;
        private long _staminaNeed;
        private long _staminaHave;
        private bool _isPathRestore;
        private bool _isStaminaBoosted;
        private static Logger _log = Logger.get(typeof(MoveToNodeTask));

        public bool isPathRestore
        {
            get { return _isPathRestore; }
        }		

		public MoveToNodeTask(uint startNodeId, uint destNodeId, double consumedMoveTime, double totalMoveTime,
            long staminaNeed, long staminaHave, bool isPathRestore, bool isStaminaBoosted)
			:base()
		{
            _startNodeId = startNodeId;
			_destNodeId = destNodeId;
            _consumedMoveTime = consumedMoveTime;
            _totalMoveTime = totalMoveTime;
            _staminaNeed = staminaNeed;
            _staminaHave = staminaHave;
            _isPathRestore = isPathRestore;
            _isStaminaBoosted = isStaminaBoosted;
            // Replaces the true value set in AdventureTask.
            isAdventureAndCastleTask = false;
		}

        /// <summary>
        ///  Слизана логика проигрывания перемещения персонажа (при одновременном изменении comsumedMoveTime (от сервера)
        ///  и реального времени нужно обрабатывать оба)
        /// </summary>
		public override bool handleTask()
		{
            if (base.handleTask())
            {
                return true;
            }
            // Only an assertion; the call below uses the location without its own null check.
            _log.Assert(GameCore.getSession().location != null, "FATAL");
            if (_isPathRestore)
            {
                _log.Debug("Player's path is about to be restored");
            }
			GameCore.getSession().location.movePlayer(_startNodeId, _destNodeId, (float)_consumedMoveTime, _isPathRestore, 
                (float)_totalMoveTime, _staminaNeed, _staminaHave, _isStaminaBoosted);
            // True because the whole move is handed to the location in this single call.
            return true;
		}
	}
}
