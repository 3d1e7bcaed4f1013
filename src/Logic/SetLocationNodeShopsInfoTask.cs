/*
 * Hands the shop information for location nodes to the session in a single step and finishes as
 * soon as that call returns.
 */
using Common.Logger;


using SharedTypes;

namespace Logic
{
    internal class SetLocationNodeShopsInfoTask : AdventureTask
    {
        private static Logger _log = Logger.get(typeof(SetLocationNodeShopsInfoTask));

        private LocationNodesShopInfo _locationNodeShopsInfo;
        
        public SetLocationNodeShopsInfoTask(LocationNodesShopInfo locationNodeShopsInfo)
            : base()
        {
            _locationNodeShopsInfo = locationNodeShopsInfo;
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
            
            // The object is passed on exactly as the constructor received it.
            GameCore.getSession().setLocationNodeShopsInfo(_locationNodeShopsInfo);

            // True because there is nothing left to wait for.
            return true;
        }
    }
}
