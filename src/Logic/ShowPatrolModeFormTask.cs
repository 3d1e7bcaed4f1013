/*
 * Runs a stored callback with a stored integer once the session has a location. There is no
 * canHandle override, so only the base rules gate the task.
 */
using System;
using Gui;
using Protocol;
using UnityEngine;
using Common;

using Form = Gui.Form;
using Loot;
using Resources = UnityEngine.Object;
using SharedTypes;

namespace Logic
{
	class ShowPatrolModeFormTask : AdventureTask
	{
        private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ShowPatrolModeFormTask));

        /// <summary>
        /// Called with _val from handleTask. It may be null, in which case the task still
        /// completes.
        /// </summary>
        private Action<int> _callback;
        private int _val;

        public ShowPatrolModeFormTask(Action<int> callback, int val)
        {
            _callback = callback;
            _val = val;
        }


        protected static bool _executing { get; set; }
		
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

            LogicSession session = GameCore.getSession();
            // A null session logs an error and returns false, the same result as a missing
            // location; the callback runs only when both the session and its location exist.
            if (session == null)
            {
                _log.Error("Session is null.");
                return false;
            }

            if (null == session.location)
            {
                return false;
            }

            if (null != _callback)
            {
                _callback(_val);
            }

            // Returns true after the callback, or directly when there is no callback.
            return true;
        }
	}
}
