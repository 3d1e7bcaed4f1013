using System;

namespace Logic
{
    /// <summary>
    /// A minishop's action on close that calls the given callback.
    /// </summary>
    public class CallbackAction : IMinishopAction
    {
        private readonly Action _callback;

        public CallbackAction(Action callback)
        {
            _callback = callback;
        }

        public void run()
        {
            if (_callback != null)
                _callback();
        }
    }
}
