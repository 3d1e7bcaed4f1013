/*
 * Extends a string-keyed text dictionary with a second, static lookup for custom lottery item
 * texts. ContainsKey and the indexer read check the instance's own entries first, then the shared
 * static collection, while writes go only to the instance. addValuesEx replaces the static
 * collection for every container at once.
 */
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;
using UnityEngine;

namespace Common
{
    /// <summary>
    /// Внимание, если меняете этот класс синхронизируйте эти изменения с РПГ клиентом(MobsEmulator.PlayerClient.TextContainer)
    /// </summary>
    public class TextContainer : Dictionary<string, TextData>
    {
        public TextContainer() : base() { }

        /// <summary>
        /// These members hide the base ones rather than override them, so a call through a
        /// Dictionary&lt;string, TextData&gt; reference skips the static collection.
        /// </summary>
        public new bool ContainsKey(string key)
        {
            return base.ContainsKey(key) || _expandedCollection.ContainsKey(key);
        }

        public new TextData this[string key]
        {
            get
            {
                if (base.ContainsKey(key))
                {
                    return base[key];
                }
                // Throws KeyNotFoundException when the key is in neither dictionary.
                return _expandedCollection[key];
            }
            set
            {
                base[key] = value;
            }
        }

        #region Предметы с кастомными локами
        static Dictionary<string, TextData> _expandedCollection = new Dictionary<string, TextData>();

        /// <summary>
        /// Добавить значения с кастомной локалицией айтемов из Системной Лотереи
        /// </summary>
        public static void addValuesEx(SharedTypes.LocalizeCustomLotteryBox values)
        {
            // Clearing first makes each call a full replacement, and a null argument leaves the
            // collection empty. Item 12 yields item_system_12_name and item_system_12_description;
            // two items with the same id make Add throw ArgumentException.
            _expandedCollection.Clear();

            if (values != null && values.items != null)
            {
                foreach (var item in values.items)
                {
                    string key = "";

                    var localStr = new TextData(item.name, new TextFile());
                    key = string.Format("item_system_{0}_name", item.id);
                    _expandedCollection.Add(key, localStr);

                    localStr = new TextData(item.description, new TextFile());
                    key = string.Format("item_system_{0}_description", item.id);
                    _expandedCollection.Add(key, localStr);
                }
            }
        }
        #endregion
    }
}
