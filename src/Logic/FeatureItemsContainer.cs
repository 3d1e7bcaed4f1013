/*
 * Keeps feature items in a dictionary keyed by uint, replaced wholesale on each Deserialize
 * through InfoDictionaryLoader and saved the same way under a caller-given folder name. getFeature
 * converts the buy type to uint for the lookup and returns null when there is no entry;
 * enumeration yields key/value pairs.
 */
using System.Collections;
using System.Collections.Generic;
using Storage;

namespace Logic
{
    public class FeatureItemsContainer : IEnumerable
    {
        Dictionary<uint, FeatureItem> _items = new Dictionary<uint, FeatureItem>();
        
        public void Deserialize(CStorageFolder from)
        {
            _items.Clear();
            _items = InfoDictionaryLoader<FeatureItem>.Load(from);
        }

        public void Serialize(CStorageFolder to, string folderName)
        {
            InfoDictionaryLoader<FeatureItem>.Save(_items, folderName, string.Empty, to);
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        public FeatureItem getFeature( FeatureBuyType type )
        {
            FeatureItem res = null;
            _items.TryGetValue( (uint)type, out res );
            return res;
        }
    }
}
