using System;

namespace Logic
{
    /// <summary>
    /// Given to a minishop opened for lack of money or stamina to revive an army: when the shop
    /// closes, the form tries the revival again.
    /// </summary>
    public class ResurectArmyAction : IMinishopAction
    {
        private readonly Action<ResurectArmyAction> _action;

        public ResurectArmyAction(Action<ResurectArmyAction> action)
        {
            _action = action;
        }

        public void run()
        {
            if (_action != null)
                _action(this);
        }
    }
}
