/*
 * Passes the received list of items for credits to the session in a single step and finishes as
 * soon as that call returns.
 */
using Common.Logger;


using SharedTypes;


namespace Logic
{
    internal class SetItemsForCreditsTask : AdventureTask
    {
        private static Logger _log = Logger.get(typeof(SetItemsForCreditsTask));

        private ItemForCreditList2 _items;
        
        public SetItemsForCreditsTask(ItemForCreditList2 info)
            : base()
        {
            _items = info;
        }

        /// <summary>
        /// Static, so one executing flag is shared by all SetItemsForCreditsTask instances.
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
            
            GameCore.getSession().setItemsForCredits(_items);
            
            // True because the list is stored in this single call.
            return true;
        }
    }
}
