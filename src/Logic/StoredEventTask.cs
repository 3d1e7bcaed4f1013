/*
 * Replays a stored runtime event by passing it to the session's stored-event processing, and
 * finishes within the same call.
 */
using Gui;
using Protocol;
using Common.Logger;

namespace Logic
{
	class StoredEventTask : AdventureTask
	{
        /// <summary>
        /// Event handed unchanged to processStoredEvent.
        /// </summary>
        private PlayerRuntimeEventsData _event;

		public StoredEventTask(PlayerRuntimeEventsData evt)
		{
            _event = evt;
		}

        private static Logger _log = Logger.get(typeof(StoredEventTask));

        protected static bool _executing { get; set; }
		
		public override bool isExecuting {
			get {
				return _executing;
			}
			set {
				_executing = value;
			}
		}

		public override bool handleTask()
		{
			if (base.handleTask())
				return true;

            GameCore.getSession().processStoredEvent(_event);

			return true;
		}		
	}
}
