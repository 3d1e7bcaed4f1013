/*
 * Carries the content of one push message: a localization key with its format arguments, a
 * language code and optional custom key/value items. serialize writes each of these in a fixed
 * order.
 */
namespace ParsePush
{
    using System.Collections.Generic;
    using Network.Core.BinSaver;

    public class PushMessageData : IDataStruct
    {
        public string localizedKey;
        public List<string> localizedArgs;

        public List<CustomItem> customItems;

        public string language;

        public class CustomItem : IDataStruct
        {
            public string key;
            public List<string> values;

            public CustomItem()
            {
            }

            public CustomItem(string key)
            {
                this.key = key;
                this.values = null;
            }

            /// <summary>
            /// Wraps a single value in a one-element list.
            /// </summary>
            public CustomItem(string key, string value)
            {
                this.key = key;
                this.values = new List<string>(1);
                this.values.Add(value);
            }

            /// <summary>
            /// Keeps the caller's list object itself, so later changes to that list show up here.
            /// </summary>
            public CustomItem(string key, List<string> values)
            {
                this.key = key;
                this.values = values;
            }

            public void serialize(ISaver saver)
            {
                saver.Add(ref key);
                saver.Add(ref values);
            }
        }

        public PushMessageData()
        { }

        /// <summary>
        /// The order of these calls is the binary layout; reordering them changes what is written.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref localizedKey);
            saver.Add(ref localizedArgs);
            saver.Add(ref customItems);
            saver.Add(ref language);
        }
    }
}
