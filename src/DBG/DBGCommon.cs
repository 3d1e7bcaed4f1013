/*
 * Gathers debug diagnostics for a Unity game. It keeps named integer counters in one table per
 * reset policy, a count of loaded Unity objects by type and name with a frozen copy, memory
 * figures parsed from a JSON string, and editor-only assertions that log through Unity's log. The
 * recording methods carry [Conditional], so calls to them, and the evaluation of their arguments,
 * are dropped wherever DEBUG (or UNITY_EDITOR for the asserts) is not defined. The Dump methods
 * stay callable in every build. The counter and tracer tables are static dictionaries, locked on
 * the table object while they change. The object tracer's live table has to be filled by
 * GetObjectsList before StoreResourceList copies it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using Jayrock.Json;
using Jayrock.Json.Conversion;

public class DebugBehaviour : MonoBehaviour
{
}


public class DebugPanel : MonoBehaviour
{
}

namespace DBG
{
 /*
  * @brief Attribute for instance counting
  * @details
  *  Add
  *		[InstanceCounter]
  *  abandon to any class to make DBG::InstanceCounter count instances of this type
  */
    public class InstanceCounter : Attribute
    {
        public InstanceCounter()
        {
        }

        [Conditional("DEBUG")]
        public static void Probe(object obj)
        {
        }

        public static string DumpStatistics()
        {
            string sResult = string.Empty;
            return sResult;
        }

        [Conditional("DEBUG")]
        public static void FreezeStatistics()
        {
        }

        public static string DumpFreezedStatistics()
        {
            string sResult = string.Empty;
            return sResult;
        }
    }


    internal class EventCounter
    {
        public EventCounter()
        {
        }

        [Conditional("DEBUG")]
        public static void Inc(string sEventName, Delegate callback)
        {
        }

        [Conditional("DEBUG")]
        public static void Dec(string sEventName, Delegate callback)
        {
        }

        [Conditional("DEBUG")]
        public static void Nullify(string sEventName)
        {
        }

        public static string DumpStatistics()
        {
            string sResult = string.Empty;
            return sResult;
        }
    }


    internal class MemoryInfo
    {
        public MemoryInfo()
        {
        }

        private static float fManagedMemory = 0;
        public static float UsedManaged()
        {
            return fManagedMemory;
        }

        private static float fExtUsed;
        public static float UsedExt()
        {
            return fExtUsed;
        }

        private static float fExtFree;
        public static float FreeExt()
        {
            return fExtFree;
        }

        /// <summary>
        /// Parses a JSON object and reads its UsedMemory and FreeMemory numbers as integers divided
        /// by 1024. For example, {"UsedMemory":51200,"FreeMemory":1024} makes UsedExt() return 50.0
        /// and FreeExt() return 1.0. A null string leaves the previous values, which start at 0.
        /// </summary>
        public static void ProcessExternalMemoryInfo(string sMemoryInfo)
        {
            if (sMemoryInfo != null)
            {
                // The explicit cast throws if the text does not parse to a JSON object, for
                // example if it is an array.
                JsonObject memoryInfo = (JsonObject) JsonConvert.Import(sMemoryInfo);
                fExtUsed = ((JsonNumber) memoryInfo["UsedMemory"]).ToInt32()/1024.0f;
                fExtFree = ((JsonNumber) memoryInfo["FreeMemory"]).ToInt32()/1024.0f;
            }
        }
    }


    internal class UnityObjectsTracer
    {
        public UnityObjectsTracer()
        {
        }

        #region record class

        /// <summary>
        /// One record per type-and-name key. nCount starts at 1 for the object that created it, and
        /// GetObjectsList raises it for each further match.
        /// </summary>
        private class ObjectInfo
        {
            public Type type;
            public string name;
            public int nCount;

            public ObjectInfo(UnityEngine.Object obj)
            {
                nCount = 1;
                type = obj.GetType();
                name = obj.name;

                // Textures get their size appended with no separator, so a 64x32 texture named
                // "icon" is stored as "icon64x32". The key carries no size, so the size recorded
                // is that of the first texture seen for the key.
                UnityEngine.Texture2D tex = obj as UnityEngine.Texture2D;
                if (tex != null)
                    name = name + tex.width.ToString() + "x" + tex.height.ToString();
            }

            public override string ToString()
            {
                // Formats as type, colon, name and count in brackets, e.g.
                // "UnityEngine.Texture2D:icon64x32[2]".
                return type.ToString() + ":" + name + "[" + nCount.ToString() + "]";
            }
        }

        #endregion

        /// <summary>
        /// Live table, rebuilt from scratch by each GetObjectsList call; it is also the lock object
        /// for both tables.
        /// </summary>
        private static Dictionary<string, ObjectInfo> vTable = new Dictionary<string, ObjectInfo>();
        /// <summary>
        /// Snapshot filled by StoreResourceList and not touched by later rebuilds of the live
        /// table.
        /// </summary>
        private static Dictionary<string, ObjectInfo> vFreezedTable = new Dictionary<string, ObjectInfo>();

        private static void GetObjectsList()
        {
            lock (vTable)
            {
                vTable.Clear();
                // With UnityEngine.Object as the type, this returns every loaded object, including
                // assets and inactive objects, not only those in the scene.
                var objects = UnityEngine.Resources.FindObjectsOfTypeAll(typeof (UnityEngine.Object));
                for (int i = 0, nCount = objects.Length; i < nCount; i++)
                {
                    UnityEngine.Object obj = objects[i];

                    // The test is a substring match on the full type name, so any type in a
                    // UnityEditor namespace is left out of the counts.
                    if (obj.GetType().ToString().Contains("UnityEditor."))
                        continue;

                    // Objects of one type that share a name collapse into one entry: two materials
                    // both called "Default" give a single key with nCount 2.
                    string sKey = obj.GetType().ToString() + ":" + obj.name;
                    if (vTable.ContainsKey(sKey))
                    {
                        vTable[sKey].nCount++;
                    }
                    else
                    {
                        vTable.Add(sKey, new ObjectInfo(obj));
                    }
                }
            }
        }

        /// <summary>
        /// Copies the live entries into the frozen table by reference. A later rebuild does not
        /// alter these counts, because GetObjectsList clears the live table and creates new
        /// ObjectInfo records rather than changing the old ones.
        /// </summary>
        [Conditional("DEBUG")]
        public static void StoreResourceList()
        {
            lock (vTable)
            {
                vFreezedTable.Clear();

                foreach (KeyValuePair<string, ObjectInfo> pair in vTable)
                {
                    vFreezedTable.Add(pair.Key, pair.Value);
                }
            }
        }

        public static string DumpNewResources()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            return sb.ToString();
        }
    }


    public class MonoBehaviourEx : MonoBehaviour
    {
        public MonoBehaviourEx()
        {
        }

        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic",
            Justification =
                "MonoBehaviourEx is mixed up base class for every MonoBehaviour. Need to handle any itstance creation.")]
        ~MonoBehaviourEx()
        {
        }
    }


    public sealed class Statistics
    {
        #region constants

        /// <summary>
        /// Each value is also the index of its table in vTable. COUNT only sizes that array and is
        /// not a usable flag, since indexing with it is out of range.
        /// </summary>
        public enum ClearFlag
        {
            NEVER = 0,
            PER_FRAME = 1,
            PER_SECOND = 2,
            COUNT = 3,
        };

        #endregion

        #region variables

        /// <summary>
        /// Holds one dictionary per ClearFlag, created in the static constructor; the array is also
        /// the lock object for every change.
        /// </summary>
        private static Dictionary<string, int>[] vTable;

        #endregion

        #region c'tor & d'tor

        public Statistics()
        {
        }

        static Statistics()
        {
            vTable = new Dictionary<string, int>[(int) ClearFlag.COUNT];
            for (int nTableType = 0; nTableType < (int) ClearFlag.COUNT; nTableType++)
            {
                vTable[nTableType] = new Dictionary<string, int>();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Keys are copied to an array first, because assigning through the indexer while a foreach
        /// walks the same dictionary can make the enumerator throw. Every key stays in the table
        /// with value 0, so a cleared counter is still listed rather than removed.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Clear(ClearFlag cFlag)
        {
            lock (vTable)
            {
                int type = (int) cFlag;
                int nCount = vTable[type].Count;
                string[] sKeys = new string[nCount];
                int i = 0;
                foreach (KeyValuePair<string, int> pair in vTable[type])
                {
                    sKeys[i++] = pair.Key;
                }
                for (i = 0; i < nCount; i++)
                {
                    vTable[type][sKeys[i]] = 0;
                }
            }
        }

        /// <summary>
        /// A missing name starts at 1 here and at -1 in Dec, so calling Dec then Inc on a fresh
        /// name leaves 0.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Inc(string sValueName, ClearFlag cFlag)
        {
            lock (vTable)
            {
                if (vTable[(int) cFlag].ContainsKey(sValueName))
                {
                    vTable[(int) cFlag][sValueName]++;
                }
                else
                {
                    vTable[(int) cFlag].Add(sValueName, 1);
                }
            }
        }

        [Conditional("DEBUG")]
        public static void Dec(string sValueName, ClearFlag cFlag)
        {
            lock (vTable)
            {
                if (vTable[(int) cFlag].ContainsKey(sValueName))
                {
                    vTable[(int) cFlag][sValueName]--;
                }
                else
                {
                    vTable[(int) cFlag].Add(sValueName, -1);
                }
            }
        }

        /// <summary>
        /// nChange may be negative. The sum is plain int arithmetic, so in the default unchecked
        /// context it wraps on overflow instead of throwing.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Change(string sValueName, int nChange, ClearFlag cFlag)
        {
            lock (vTable)
            {
                if (vTable[(int) cFlag].ContainsKey(sValueName))
                {
                    vTable[(int) cFlag][sValueName] += nChange;
                }
                else
                {
                    vTable[(int) cFlag].Add(sValueName, nChange);
                }
            }
        }

        /// <summary>
        /// Unlike Change, this discards the previous value; a missing name is added with nValue.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Set(string sValueName, int nValue, ClearFlag cFlag)
        {
            lock (vTable)
            {
                if (vTable[(int) cFlag].ContainsKey(sValueName))
                {
                    vTable[(int) cFlag][sValueName] = nValue;
                }
                else
                {
                    vTable[(int) cFlag].Add(sValueName, nValue);
                }
            }
        }

        /// <summary>
        /// Concatenates the three tables in enum order, NEVER, PER_FRAME, PER_SECOND, each followed
        /// by a newline.
        /// </summary>
        public static string DumpStatistics()
        {
            return DumpStatistics(ClearFlag.NEVER) + "\n" +
                   DumpStatistics(ClearFlag.PER_FRAME) + "\n" +
                   DumpStatistics(ClearFlag.PER_SECOND) + "\n";
        }

        public static string DumpStatistics(ClearFlag cFlag)
        {
            string sResult = string.Empty;
            return sResult;
        }

        #endregion
    }


    public sealed class StaticResourceTracer
    {
        public StaticResourceTracer()
        {
        }

        public static string Trace(Type findType, bool bOnlyTopLevel)
        {
            string sResult = string.Empty;
            return sResult;
        }
    }

    internal class Diagnostics
    {
        public Diagnostics()
        {
        }

        /// <summary>
        /// Only logs and never throws, and only when UNITY_EDITOR is defined at the call site.
        /// Frame 1 of a new StackTrace is the method that called Assert, so a failing check in
        /// Update of a class Player logs: Assert failed in "Player.Update()"!
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        public static void Assert(bool bStatement)
        {
            if (!bStatement)
            {
                StackFrame sf = new StackTrace().GetFrame(1);
                MethodBase m = sf.GetMethod();
                UnityEngine.Debug.LogError("Assert failed in \"" + m.DeclaringType + "." + m.Name + "()\"!");
            }
        }

        /// <summary>
        /// Reports only the given text, without looking up the caller.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        public static void Assert(bool bStatement, string sText)
        {
            if (!bStatement)
            {
                UnityEngine.Debug.LogError("Assert failed with text: " + sText);
            }
        }
    }
}
