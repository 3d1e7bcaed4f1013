/*
 * Moves values between a tree of storage items and program objects. The reader classes take one
 * item's text and parse it into a typed value. The list and dictionary loaders turn each subfolder
 * of a folder into a typed entry and, when saving, write each entry back as its own subfolder.
 * makeObject uses reflection to fill an object's public properties by matching item names, and can
 * copy any items it did not use into a trash folder. The CStorage value classes tie the int, uint,
 * int64 and uint64 types to their storage tags and their string parsing.
 */
using System.Collections.Generic;
using System;
using System.Reflection;

namespace Storage
{
    /// <summary>
    /// Base for the typed readers: read gets the item's string form, and each subclass's setValue
    /// parses that string into its own value property.
    /// </summary>
    public abstract class StorageItemReaderBase
    {
        public abstract void setValue(string s);

        /// <summary>
        /// Same as read(item, false), so a failed read gives no warning.
        /// </summary>
        public bool read(CStorageItem item)
        {
            return read(item, false);
        }

        /// <summary>
        /// Returns true only when item is not null and asString gives a non-empty string; setValue
        /// runs only in that case. On a null item or an empty string it returns false and leaves
        /// value unchanged, and when check is true it reports the item, which may be null, through
        /// Readers.warningFailedToRead. Exceptions thrown by setValue are not caught here.
        /// </summary>
        public bool read(CStorageItem item, bool check)
        {
            if (item != null)
            {
                string s = item.asString();
                if (!string.IsNullOrEmpty(s))
                {
                    this.setValue(s);
                    return true;
                }
            }
            if (check)
            {
                Readers.warningFailedToRead(this, item);
            }
            return false;
        }
    }

    public class StorageItemReaderUInt32 : StorageItemReaderBase
    {
        public uint value { get; private set; }

        public override void setValue(string s)
        {
            // Convert.ToUInt32 throws FormatException for non-numeric text and OverflowException
            // outside 0..4294967295, so "-1" throws, escapes read, and leaves value unchanged.
            this.value = Convert.ToUInt32(s);
        }
    };

    public class StorageItemReaderInt32 : StorageItemReaderBase
    {
        public int value { get; private set; }

        public override void setValue(string s)
        {
            // Throws FormatException or OverflowException for text that is not a number or lies
            // outside the Int32 range; read does not catch either.
            this.value = Convert.ToInt32(s);
        }
    };

    public class StorageItemReaderString : StorageItemReaderBase
    {
        public string value { get; private set; }

        public override void setValue(string s)
        {
            // s is never empty here because read filters out empty strings first.
            this.value = Convert.ToString(s);
        }
    };

    /// <summary>
    /// Maps a folder of subfolders to a List&lt;T&gt;. T needs a parameterless constructor so that
    /// each entry can be created before Deserialize fills it in.
    /// </summary>
    public static class InfoListLoader<T> where T : IDeserialisable, new()
    {
        /// <summary>
        /// Returns null when 'from' is null (a missing folder). Each subfolder gives one entry, in
        /// order; items that are not folders are skipped.
        /// </summary>
        public static List<T> Load(CStorageFolder from, params object[] parameters)
        {
            if (from == null)
            {
                return null;
            }
            // from.Count is only an upper bound on the capacity, because items that are not
            // folders are skipped.
            List<T> list = new List<T>(from.Count);
            foreach (CStorageItem item in from.Items)
            {
                CStorageFolder itemFolder = item as CStorageFolder;
                if (itemFolder == null)
                {
                    continue;
                }
                T info = new T();
                info.Deserialize(itemFolder, parameters);
                list.Add(info);
            }
            return list;
        }

        /// <summary>
        /// Returns null and adds nothing when to is null or list is null or empty, so an empty list
        /// leaves no folder behind. Otherwise it attaches a folderName folder to to and adds one
        /// itemFolderName subfolder per non-null entry. A list of three with one null gives two
        /// subfolders; a list of only nulls still gives an empty folder.
        /// </summary>
        public static CStorageFolder Save(List<T> list, string folderName, string itemFolderName, CStorageFolder to, params object[] parameters)
        {
            if (to == null || list == null || list.Count == 0)
            {
                return null;
            }
            CStorageFolder folder = new CStorageFolder(folderName);
            to.AddItem(folder);
            foreach (T item in list)
            {
                if (item == null)
                {
                    continue;
                }
                CStorageFolder itemFolder = new CStorageFolder(itemFolderName);
                folder.AddItem(itemFolder);
                item.Serialize(itemFolder, parameters);
            }
            return folder;
        }
    }

    /// <summary>
    /// Same as InfoListLoader but keyed by each entry's uid. T must also implement IUid so Load can
    /// get that key.
    /// </summary>
    public static class InfoDictionaryLoader<T> where T : IDeserialisable, IUid, new()
    {
        /// <summary>
        /// Returns null when 'from' is null (a missing folder). Each subfolder gives one entry keyed
        /// by its getUid(); a later entry with the same uid replaces the earlier one.
        /// </summary>
        public static Dictionary<uint, T> Load(CStorageFolder from, params object[] parameters)
        {
            if (from == null)
            {
                return null;
            }
            Dictionary<uint, T> dict = new Dictionary<uint, T>(from.Count);
            foreach (CStorageItem item in from.Items)
            {
                CStorageFolder itemFolder = item as CStorageFolder;
                if (itemFolder == null)
                {
                    continue;
                }
                T info = new T();
                info.Deserialize(itemFolder, parameters);
                // The indexer assignment is used instead of Add, so a duplicate uid does not
                // throw: two subfolders that both deserialize to uid 5 leave only the second one.
                dict[info.getUid()] = info;
            }
            return dict;
        }

        /// <summary>
        /// Follows the list version of Save. The dictionary key itself is never written; Load
        /// rebuilds keys from each entry's getUid, so a key that differs from its entry's uid does
        /// not survive a save and load.
        /// </summary>
        public static CStorageFolder Save(Dictionary<uint, T> dict, string folderName, string itemFolderName, CStorageFolder to, params object[] parameters)
        {
            if (to == null || dict == null || dict.Count == 0)
            {
                return null;
            }
            CStorageFolder folder = new CStorageFolder(folderName);
            to.AddItem(folder);
            foreach (var pair in dict)
            {
                if (pair.Value == null)
                {
                    continue;
                }
                CStorageFolder itemFolder = new CStorageFolder(itemFolderName);
                folder.AddItem(itemFolder);
                pair.Value.Serialize(itemFolder, parameters);
            }
            return folder;
        }
    }

    public class StorageToObject
    {
        /// <summary>
        /// Sets each public property of obj's runtime type from the item in folder with the same
        /// name. If obj implements IStorageSerializable, its deserialize gets the first chance, and
        /// a true result skips the default handling. Properties of type int, uint, float, double
        /// and string are read with the GetItemAs methods. Any other type is read from a subfolder,
        /// recursing into the object the property already holds. A null obj throws at GetType.
        /// </summary>
        public static void makeObject(CStorageFolder folder, object obj, CStorageFolder folderTrash)
        {
            // Built only when a trash folder is given. It records every property name, including
            // ones handled by the injector, so their items never count as unused.
            List<string> processed_list = null;
            if (folderTrash != null)
            {
                processed_list = new List<string>(256);
            }
            IStorageSerializable injector = (obj as IStorageSerializable);
            PropertyInfo[] props = obj.GetType().GetProperties();
            foreach (PropertyInfo pi in props)
            {
                if (processed_list != null)
                {
                    processed_list.Add(pi.Name);
                }
                if (injector != null && injector.deserialize(pi, folder, obj))
                {
                    continue;
                }
                if (pi.PropertyType == typeof(int))
                {
                    pi.SetValue(obj, folder.GetItemAsInt(pi.Name), null);
                }
                else if (pi.PropertyType == typeof(uint))
                {
                    pi.SetValue(obj, folder.GetItemAsUInt(pi.Name), null);
                }
                else if (pi.PropertyType == typeof(float))
                {
                    pi.SetValue(obj, folder.GetItemAsFloat(pi.Name), null);
                }
                else if (pi.PropertyType == typeof(double))
                {
                    pi.SetValue(obj, folder.GetItemAsDouble(pi.Name), null);
                }
                else if (pi.PropertyType == typeof(string))
                {
                    pi.SetValue(obj, folder.GetItemAsString(pi.Name), null);
                }
                else
                {
                    CStorageFolder inFolder = folder.GetFolder(pi.Name);
                    if (inFolder == null)
                    {
                        // With no subfolder of that name, the property is cleared to null rather
                        // than keeping its current object.
                        pi.SetValue(obj, null, null);
                    }
                    else
                    {
                        object subObj = pi.GetValue(obj, null);
                        if (subObj == null)
                        {
                            // The nested object is not created here, so the caller must set it up
                            // beforehand; a null one with a matching subfolder stops the whole
                            // load.
                            throw new Exception("Property '" + pi.Name + "' must have value to perform deserialization.");
                        }
                        CStorageFolder outTrash = null;
                        if (folderTrash != null)
                        {
                            // Each child trash folder takes the property's name and is added to
                            // folderTrash only if the recursive call put something into it.
                            outTrash = new CStorageFolder(pi.Name);
                        }
                        StorageToObject.makeObject(inFolder, subObj, outTrash);
                        if (outTrash != null && 0 < outTrash.Items.Count)
                        {
                            folderTrash.AddItem(outTrash);
                        }
                    }
                }
            }
            if (folderTrash != null)
            {
                // Adds to folderTrash each item that has an empty name or matches no property
                // name; items are added, not removed from folder. With items "a" and "zz" and only
                // a property a, just "zz" is added.
                for (int i = 0; i < folder.Items.Count; ++i)
                {
                    CStorageItem item = folder.GetItem(i);
                    if (!string.IsNullOrEmpty(item.Name) && 0 <= processed_list.IndexOf(item.Name))
                    {
                        continue;
                    }
                    folderTrash.AddItem(item);
                }
            }
        }
    }

    /// <summary>
    /// Storage item that holds an int under tag eSTAG_INT and data tag "int"; the constructors only
    /// choose whether a name and an initial value are given.
    /// </summary>
    public class CStorageInt : CStorageValue<int>
    {
        public const string StorageTag = "int";

        #region Constructors
        public CStorageInt() : base(eStags.eSTAG_INT)
        {
        }

        public CStorageInt(int value)
            : base(eStags.eSTAG_INT, value)
        {
        }

        public CStorageInt(string name)
            : base(name, eStags.eSTAG_INT)
        {
        }

        public CStorageInt(string name, int value)
            : base(name, eStags.eSTAG_INT, value)
        {
        }
        #endregion

        public override string Datatag()
        {
            return StorageTag;
        }

        protected override bool IsEqualValues(int Val1, int Val2)
        {
            return (Val1 == Val2);
        }

        public override CStorageItem Clone()
        {
            // Makes a new item with the same name and value; the int value is copied along with
            // it.
            return new CStorageInt(this.m_Name, this.m_Value);
        }

        protected override int FromString(string val)
        {
            // Convert.ToInt32 throws for non-numeric text or text outside the Int32 range.
            return Convert.ToInt32(val);
        }
    }

    /// <summary>
    /// Same pattern as CStorageInt for uint, tag eSTAG_UINT and data tag "uint".
    /// </summary>
    public class CStorageUInt : CStorageValue<uint>
    {
        public const string StorageTag = "uint";

        #region Constructors
        public CStorageUInt()
            : base(eStags.eSTAG_UINT)
        {
        }

        public CStorageUInt(uint value)
            : base(eStags.eSTAG_UINT, value)
        {
        }

        public CStorageUInt(string name)
            : base(name, eStags.eSTAG_UINT)
        {
        }

        public CStorageUInt(string name, uint value)
            : base(name, eStags.eSTAG_UINT, value)
        {
        }
        #endregion

        public override string Datatag()
        {
            return StorageTag;
        }

        protected override bool IsEqualValues(uint Val1, uint Val2)
        {
            return (Val1 == Val2);
        }

        public override CStorageItem Clone()
        {
            return new CStorageUInt(this.m_Name, this.m_Value);
        }

        protected override uint FromString(string val)
        {
            // A negative string such as "-1" throws OverflowException rather than wrapping around.
            return Convert.ToUInt32(val);
        }
    }

    /// <summary>
    /// Same pattern for long, tag eSTAG_INT64 and data tag "int64".
    /// </summary>
    public class CStorageInt64 : CStorageValue<long>
    {
        public const string StorageTag = "int64";
        #region Constructors
        public CStorageInt64()
            : base(eStags.eSTAG_INT64)
        {
        }

        public CStorageInt64(long value)
            : base(eStags.eSTAG_INT64, value)
        {
        }

        public CStorageInt64(string name)
            : base(name, eStags.eSTAG_INT64)
        {
        }

        public CStorageInt64(string name, long value)
            : base(name, eStags.eSTAG_INT64, value)
        {
        }
        #endregion

        public override string Datatag()
        {
            return StorageTag;
        }

        protected override bool IsEqualValues(long Val1, long Val2)
        {
            return (Val1 == Val2);
        }

        public override CStorageItem Clone()
        {
            return new CStorageInt64(this.m_Name, this.m_Value);
        }

        protected override long FromString(string val)
        {
            // Accepts the full signed 64-bit range; anything beyond it throws OverflowException.
            return Convert.ToInt64(val);
        }
    }

    /// <summary>
    /// Same pattern for ulong, tag eSTAG_UINT64 and data tag "uint64".
    /// </summary>
    public class CStorageUInt64 : CStorageValue<ulong>
    {
        public const string StorageTag = "uint64";
        #region Constructors
        public CStorageUInt64()
            : base(eStags.eSTAG_UINT64)
        {
        }

        public CStorageUInt64(ulong value)
            : base(eStags.eSTAG_UINT64, value)
        {
        }

        public CStorageUInt64(string name)
            : base(name, eStags.eSTAG_UINT64)
        {
        }

        public CStorageUInt64(string name, ulong value)
            : base(name, eStags.eSTAG_UINT64, value)
        {
        }
        #endregion

        public override string Datatag()
        {
            return StorageTag;
        }

        protected override bool IsEqualValues(ulong Val1, ulong Val2)
        {
            return (Val1 == Val2);
        }

        public override CStorageItem Clone()
        {
            return new CStorageUInt64(this.m_Name, this.m_Value);
        }

        protected override ulong FromString(string val)
        {
            // Negative text or text above 18446744073709551615 throws OverflowException.
            return Convert.ToUInt64(val);
        }
    }
}
