/*
 * Creates widgets and forms by name, first turning a description alias into its registered type
 * name through DescriptionManager, then asking each registered IFactory in order until one returns
 * an object. Failures are logged and replaced by a plain Widget or Form, so callers never receive
 * null.
 */
using System.Collections.Generic;

using Common;
using Logger = Common.Logger.Logger;

namespace Gui
{
    public class Factory
    {
        /// <summary>
        /// Tried in insertion order: the three built-in factories first, then any added with
        /// AddFactory, so earlier ones win for the same type name.
        /// </summary>
        protected List<IFactory>   _factories;
        private Factory() 
        {
            List<IFactory> factories = new List<IFactory>();
            factories.Add(BaseFactory.Singleton);
            factories.Add(UserWidgetFactory.Singleton);
            factories.Add(UserFormFactory.Singleton);
            _factories = factories;
        }
        static private Logger _Log = Logger.@get(typeof(Factory));
        public static readonly Factory Singleton = new Factory();

        public void AddFactory(IFactory theFactory)
        {
            _factories.Add(theFactory);
        }

        public Widget CreateWidget(string typeName)
        {
            // The requested name stays the alias passed to each factory even when the description
            // supplies a different type name.
            string alias = typeName;
            Description description = DescriptionManager.Singleton.GetWidgetDescription(alias);
            if ( description != null )
                typeName = description.TypeName;
            Widget result = null;
            for (int i=0; i < _factories.Count && result == null; i++)
                result = _factories[i].CreateWidget(typeName, alias);
            if ( result == null )
            {
                _Log.Error("Failed to create widget \"{0}\".", typeName);
                result = new Widget();
            }
            return result;
        }

        public Form CreateForm(string typeName)
        {
            string alias = typeName;
            Description description = DescriptionManager.Singleton.GetFormDescription(typeName);
            if ( description != null )
                typeName = description.TypeName;
            Form result = null;
            for (int i=0; i < _factories.Count && result == null; i++)
                result = _factories[i].CreateForm(typeName, alias);
            if ( result == null )
            {
                _Log.Error("Failed to create form \"{0}\".", typeName);
                result = new Form();
            }
            return result;
        }
    }
}
