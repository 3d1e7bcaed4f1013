// Stand-in for the Unity engine's AssetBundle: a named set of objects (a downloaded one holds what the host hands out for it:
// PlayerLoop.AssetBundleRequested).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        // Filled by WWW.assetBundle; keys are asset names.
        internal readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        public Object mainAsset { get; internal set; }

        public bool Contains(string name)
        {
            return assets.ContainsKey(name);
        }

        public Object Load(string name)
        {
            Object obj;
            return assets.TryGetValue(name, out obj) ? obj : null;
        }

        public Object Load(string name, Type type)
        {
            Object obj = Load(name);
            return obj != null && type.IsInstanceOfType(obj) ? obj : null;
        }

        public Object[] LoadAll(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (Object obj in assets.Values)
                if (type.IsInstanceOfType(obj))
                    found.Add(obj);
            return found.ToArray();
        }
    }
}
