/*
 * Lists loaded Unity objects with their name, runtime type name and Profiler-reported memory size,
 * and writes the results to the log at Error level. saveMemorySnap stores one such list.
 * compareSnap then gathers a fresh list, cancels out entries that match the stored one, logs what
 * is left and discards the snapshot, so each comparison needs its own prior save. showTexture
 * searches the same object set by name prefix and puts a matching Texture2D or RenderTexture into
 * a 200x200 image widget on the "AdventurePanel" form.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Tools
{
	public class MemoryTest
	{
		private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(MemoryTest));

		public static MemoryTest instance = null;

		public MemoryTest()
		{
		}

		/// <summary>
		/// Runs once before first use, so `instance` is ready without callers creating one; the
		/// public constructor still allows more instances, each with its own snapshot.
		/// </summary>
		static MemoryTest()
		{
			instance = new Tools.MemoryTest();
		}

		public void showInfo(List<ObjectInfo> list)
		{
			// A null list (no objects found at all) and an empty list (everything filtered out)
			// log the same message.
			if (null == list || list.Count == 0)
			{
				_log.Error ("Objects not found.");
				return;
			}

		    System.String allDesc = string.Empty;
			System.UInt64 totalSize = 0;
			for(int i = 0, count = list.Count; i < count; ++i)
			{
				var desc = list[i];
				totalSize += (System.UInt64)desc.memSize;
				// Each line is prefixed by its index (argument 4), so entries read "0) ...", "1)
				// ..." in the list's order, which after getAllObjects is ascending size.
				allDesc += System.String.Format ("{4})  name='{0}' type='{1}' size={2}{3}", desc.name, desc.type, desc.memSize, System.Environment.NewLine, i);
			}
			// Prepends the header, so the totals appear above the per-object lines.
			allDesc = System.String.Format ("TotalMemory={0} count={1}{2}{3}", totalSize, list.Count, System.Environment.NewLine, allDesc);
			_log.Error (allDesc);
		}

		private List<ObjectInfo> _memorySnap;

		public void saveMemorySnap(bool includeNoname)
		{
			string message = "<Not found object>";
			_memorySnap = getAllObjects (includeNoname);
			// getAllObjects returns null when Unity reports no objects; `_memorySnap` is then
			// null, and compareSnap will report that no snapshot is set.
			if (null != _memorySnap && _memorySnap.Count != 0)
			{
				message = System.String.Format ("Saved memory snapshot, object count = {0}", _memorySnap.Count);
			}
			_log.Error (message);
		}

		public void compareSnap(bool includeNoname)
		{
			if (null == _memorySnap)
			{
				_log.Error("not set memory snapshot, please call saveMemorySnap()");
				return;
			}

			var newObjs = getAllObjects(includeNoname);
			var res = new System.Collections.Generic.List<ObjectInfo>(newObjs.Count);
			// Matching is one-to-one: each matched old entry is removed, so two identical new
			// entries against one old entry leave one reported as new. An object whose size
			// changed no longer matches and is also reported as new.
			newObjs.ForEach(delegate(ObjectInfo newObj)
            {
                var oldObj = _memorySnap.Find(delegate(ObjectInfo o)
                {
                    return newObj.isEqual(o);
                });
                if (null == oldObj)
                {
                    res.Add(newObj);
                }
                // When nothing matched, `oldObj` is null; the list holds no null entries, so
                // Remove changes nothing.
                _memorySnap.Remove(oldObj);
            });
			// The snapshot has been partly consumed by the removals above, so it is dropped rather
			// than reused.
			_memorySnap = null;
			showInfo (res);
		}

		public List<ObjectInfo> getAllObjects(bool includeNoname)
		{
			// Profiler is switched on only while memory sizes are read in the ObjectInfo
			// constructors, and off again before returning.
			Profiler.enabled = true;
			System.Collections.Generic.List<ObjectInfo> res = null;
			UnityEngine.Object[] t = Resources.FindObjectsOfTypeAll (typeof(UnityEngine.Object));
			if (null != t && t.Length > 0)
			{
				res = new System.Collections.Generic.List<ObjectInfo>(t.Length);
				foreach (var obj in t)
				{
					ObjectInfo oi;
					if (_getObjectInfo (obj, includeNoname, out oi))
					{
						res.Add (oi);
					}
				}
				// Ascending by memSize, so the largest objects end up last in the logged output.
				res.Sort(delegate(ObjectInfo l, ObjectInfo r)
                {
                    if (l.memSize > r.memSize)
                    {
                        return 1;
                    }
                    else if (l.memSize < r.memSize)
                    {
                        return -1;
                    }
                    return 0;
                });
			}
			Profiler.enabled = false;
			return res;
		}

		public void showTexture(System.String textureName)
		{
			UnityEngine.Object[] t = Resources.FindObjectsOfTypeAll (typeof(UnityEngine.Object));
			if (null != t && t.Length > 0)
			{
				foreach (var obj in t)
				{
					// Only the first object whose name starts with the prefix is examined; the
					// break below stops the search even if that object is not a texture.
					if (null != obj && !string.IsNullOrEmpty(obj.name) && obj.name.StartsWith(textureName))
					{
						UnityEngine.Texture tex = null;
						// Texture2D is tried first and RenderTexture second; any other match
						// leaves `tex` null and nothing is shown.
						tex = obj as Texture2D;
						if (null == tex)
						{
							tex = obj as RenderTexture;
						}
						
						if (null != tex)
						{
							var form = Gui.Manager.Singleton.FindForm("AdventurePanel") as Gui.AdventurePanel;
							if (null != form)
							{
								Gui.ImageWidget iw = new Gui.ImageWidget();
								// The widget is registered on the form under its own Name before
								// its image and size are set.
								form.bindWidget(iw.Name, iw);
								iw.Image = new Graphics.Image(tex);
								iw.Width = 200; 
								iw.Height = 200;
								_log.Error("show textue '{0}'", tex.name);
							}
						}
						break;
					}
				}
			}
		}

		private bool _getObjectInfo(UnityEngine.Object obj, bool includeNoname, out ObjectInfo info)
		{
			info = null;
			if (null != obj)
			{
				// Unnamed objects are kept only when `includeNoname` is set; null objects are
				// always skipped.
				if (includeNoname || !string.IsNullOrEmpty(obj.name))
				{
					info = new ObjectInfo(obj);
				}
			}
			return null != info;
		}

		/// <summary>
		/// Holds only copied values, not the object itself, so snapshots can be compared after
		/// objects are destroyed.
		/// </summary>
		public class ObjectInfo
		{
			/// <summary>
			/// Remains "&lt;notSetName&gt;" for objects with an empty name, so all unnamed objects
			/// of one type and size compare equal.
			/// </summary>
			public System.String name = "<notSetName>";
			public System.String type = string.Empty;
			public int memSize = 0;

			public ObjectInfo(UnityEngine.Object obj)
			{
				if (!string.IsNullOrEmpty(obj.name))
				{
					this.name = obj.name;
				}
				this.type = obj.GetType().Name;
				this.memSize = Profiler.GetRuntimeMemorySize(obj);
			}

			public bool isEqual(ObjectInfo o)
			{
				// Two distinct objects with the same name, type name and size are
				// indistinguishable here.
				if (name.CompareTo(o.name) == 0 && type.CompareTo(o.type) == 0 && memSize == o.memSize)
				{
					return true;
				}
				return false;
			}
		}
	}
}
