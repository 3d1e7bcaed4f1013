/*
 * Loads Unity assets first from registered asset bundles and then from Resources, optionally under
 * the platform prefix. A static index, read once from the text asset "data/bundles_content", maps
 * resource names to their type and bundle name. The instance returned by GameCore.getResourcesEx
 * holds bundles registered by lowercase path, so only bundles added through AddAssetBundle can
 * satisfy a load. Single loads try bundles, then the plain path, then the prefixed path. Multi
 * loads either use one bundle or merge prefixed and plain Resources results.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using UnityEngine;

using Storage;

using Debug = UnityEngine.Debug;

public class ResourcesEx
{
	/// <summary>
	/// Keys are lowercased paths or bundle names and values are AssetBundle objects.
	/// </summary>
	private Hashtable _assetBundles;

	public ResourcesEx()
	{
		_assetBundles = new Hashtable();
	}

	//new meta info stuff
    private class ResourceTypeAndBundle
    {
        public ResourceType rType;
        public string sBundleName;
        public AssetBundle bundle;
    }
    // member of dictionary
    private static Dictionary<string, ResourceTypeAndBundle> vResourcesByName = new Dictionary<string, ResourceTypeAndBundle>();
    private struct ResourceTypeAndName
    {
        public ResourceType rType;
        public string sName;
    }
    // member of list
    private static Dictionary<string, List<ResourceTypeAndName>> vResourcesByBundle = new Dictionary<string, List<ResourceTypeAndName>>();
    /// <summary>
    /// Set before the list asset is read, so a missing asset is never retried.
    /// </summary>
    private static bool bInitialized = false;

	public void AddAssetBundle(string path, AssetBundle assetBundle)
	{
		Debug.Log("Adding Resources Asset with path: " + path);
		// Hashtable.Add throws on a duplicate key, and keys are lowercased, so registering the
		// same path twice in any letter case fails.
		_assetBundles.Add(path.ToLower(), assetBundle);
	}

    /// <summary>
    /// Returns false, with a warning, for any path containing the lowercase substring "prefabs",
    /// and true otherwise.
    /// </summary>
    public static bool isNotLoadFromBundle(string path, System.Type type)
    {
        if (path.Contains(@"prefabs"))
        {
            Debug.LogWarning("\nResource loadiing from bundle: " + path);
            return false;
        }
        return true;
    }

	/// <summary>
	/// Tries path prefixes from longest to shortest. "UI/Icons/Star" tries "ui/icons/star", then
	/// "ui/icons", then "ui". The first registered bundle that contains the path in its original
	/// case ends the search, even if Load yields null, in which case bLoaded stays false.
	/// </summary>
	private UnityEngine.Object _exLoad(string path, System.Type type, out bool bLoaded)
	{
        UnityEngine.Object obj = null;
		bLoaded = false;
		string[] lookFor = path.ToLower().Split('/');
		int len = lookFor.Length;
		for(int i = len; i > 0; --i)
		{
			string alias = string.Join("/", lookFor, 0, i);
			if (_assetBundles.ContainsKey(alias))
			{
				AssetBundle ab = _assetBundles[alias] as AssetBundle;
				if(ab != null && ab.Contains(path))
				{
					obj = ab.Load(path, type);
					bLoaded = obj != null;
					return obj;
				}
			}
		}
		return null;
	}

    private static void CheckResourceName(string path)
    {
        string chars = "ухеракос";
        string prohibitedChars = chars + chars.ToUpper() + @"\";
        int indexOfProhibited = path.IndexOfAny(prohibitedChars.ToCharArray());
        if (indexOfProhibited != -1)
        {
            Debug.LogError("Resource name " + path + " contains non latin symbol (or back slash) at position " + indexOfProhibited + " (" + path.Substring(0, indexOfProhibited + 1) + ")");
        }
    }

    /// <summary>
    /// Maps T to a ResourceType, and any type not listed stays ANY. A Texture request maps to
    /// TEXTURE and is therefore loaded as Texture2D.
    /// </summary>
    public static T TryToLoadResources<T>(string path) where T : UnityEngine.Object
    {
        if (string.IsNullOrEmpty(path))
            return null;
        
        T obj = null;

        System.Type objType = typeof(T);

        ResourceType rt = ResourceType.ANY;

        if (objType == typeof(UnityEngine.Object))
        {
            rt = ResourceType.ANY;
        }
        else if (objType == typeof(UnityEngine.Texture2D) || objType == typeof(UnityEngine.Texture))
        {
            rt = ResourceType.TEXTURE;
        }
        else if (objType == typeof(UnityEngine.TextAsset))
        {
            rt = ResourceType.TEXT;
        }
        else if (objType == typeof(UnityEngine.AudioClip))
        {
            rt = ResourceType.AUDIO;
        }
        else if (objType == typeof(UnityEngine.AnimationClip))
        {
            rt = ResourceType.ANIMATION;
        }
        else if (objType == typeof(UnityEngine.GameObject))
        {
            rt = ResourceType.GAME_OBJECT;
        }

        obj = TryToLoad(path, rt, true) as T;
        // With ANY, TryToLoad loads as UnityEngine.Object and the "as T" cast can discard a match
        // of another type. So an unlisted T is looked up again by its exact type, first on the
        // plain path and then on the prefixed path.
        if (obj == null && rt == ResourceType.ANY && objType != typeof(UnityEngine.Object))
        {
            string sLowerPath = path.ToLower();
            obj = _loadRes(sLowerPath, objType, false) as T;
            if (obj == null)
                obj = _loadRes(sLowerPath, objType, true) as T;
        }
        return obj;
    }

    public static T LoadResources<T>(string path) where T : UnityEngine.Object
    {
        return LoadResources<T>(path, true);
    }


    public static T LoadResources<T>(string path, bool bShowWarning) where T : UnityEngine.Object
    {
        if (string.IsNullOrEmpty(path))
            return null;
        
        T obj = TryToLoadResources<T>(path);
        if (obj == null && bShowWarning)
            Debug.LogWarning("Can't find [" + path + "] of type " + typeof(T).ToString());

        return obj;
    }

    public static T[] LoadAllResources<T>(string path) where T : UnityEngine.Object
    {
        return LoadAllResources<T>(path, true);
    }

    /// <summary>
    /// Always searches both the prefixed and the plain Resources paths, and adds the bundle flag
    /// only on request. Elements that are not T become null in the result.
    /// </summary>
    public static T[] LoadAllResources<T>(string path, bool bAllowLoadFromBundles) where T : UnityEngine.Object
    {
        if (string.IsNullOrEmpty(path))
            return null;
        
        UnityEngine.Object[] objs = null;
        byte metainfoByte = 0;
        metainfoByte |= (byte)ResLoadType.RLT_FROM_PLATFORM_DEPENDENT_PATH;
        metainfoByte |= (byte)ResLoadType.RLT_FROM_PLATFORM_INDEPENDENT_PATH;
        if (bAllowLoadFromBundles)
        {
            metainfoByte |= (byte)ResLoadType.RLT_ALLOW_LOAD_FROM_BUNDLES;
        }
        objs = LoadAll(path, typeof(T), metainfoByte);
        int objsnum = objs.Length;
        T[] tobjs = new T[objsnum];
        for (int i = 0; i < objsnum; i++)
            tobjs[i] = objs[i] as T;

        return tobjs;
    }

    /// <summary>
    /// Only the plain path is used, after the per-prefix bundle search in _exLoad.
    /// </summary>
    public static T Load<T>(string path) where T : UnityEngine.Object
    {
        T obj = Load(path, typeof(T), false) as T;
        return obj;
    }

    public static T[] LoadAll<T>(string path) where T : UnityEngine.Object
    {
        // Only the plain-path flag is set, so bundles and the prefixed path are never searched
        // here.
        UnityEngine.Object[] objs = LoadAll(path, typeof(T), (byte)ResLoadType.RLT_FROM_PLATFORM_INDEPENDENT_PATH);
        if (objs == null)
        {
            Debug.Log("Can't load [" + path + "] of type " + typeof(T).ToString());
            return null;
        }

        T[] tobjs = new T[objs.Length];
        for (int i = 0; i < objs.Length; i++)
            tobjs[i] = objs[i] as T;

        return tobjs;
    }

    /// <summary>
    /// Falls back to Resources when there is no instance or _exLoad did not load an object.
    /// </summary>
    private static UnityEngine.Object Load(string path, System.Type type, bool bPlatformDependent)
	{
		bool bLoaded = false;
		UnityEngine.Object obj = null;
		ResourcesEx resEx = GameCore.getResourcesEx();
		if(resEx != null)
		{
			obj = resEx._exLoad(path, type, out bLoaded);
		}
		if(!bLoaded)
		{
			obj = _loadRes(path, type, bPlatformDependent);
		}
		return obj;
	}

    /// <summary>
    /// A bundle registered under exactly this path, with no lowercasing, wins outright and
    /// Resources is skipped.
    /// </summary>
    private static UnityEngine.Object[] LoadAll(string path, System.Type type, byte resType)
    {
        bool bLoaded = false;
        UnityEngine.Object[] objs = null;
        ResourcesEx resEx = GameCore.getResourcesEx();
        bool allowLoadFromBundles = (resType & (byte)ResLoadType.RLT_ALLOW_LOAD_FROM_BUNDLES) != 0;
        if (resEx != null && allowLoadFromBundles)
        {
            objs = resEx._LoadAllFromBundles(path, type, out bLoaded);
        }
        if (!bLoaded)
        {
            UnityEngine.Object[] objsDependent = null;
            UnityEngine.Object[] objsIndependent = null;
            if ((resType & (byte)ResLoadType.RLT_FROM_PLATFORM_DEPENDENT_PATH) != 0)
            {
                objsDependent = _loadAllRes(path, type, true);
            }
            if ((resType & (byte)ResLoadType.RLT_FROM_PLATFORM_INDEPENDENT_PATH) != 0)
            {
                objsIndependent = _loadAllRes(path, type, false);
            }
            // Starting from an empty array means this branch never returns null. Prefixed results
            // come first, so 2 prefixed plus 3 plain objects give 5, with the prefixed ones at
            // indices 0 and 1.
            objs = new UnityEngine.Object[0];
            if (objsDependent != null)
            {
                int size = objs.Length;
                System.Array.Resize(ref objs, objs.Length + objsDependent.Length);
                objsDependent.CopyTo(objs, size);
            }
            if (objsIndependent != null)
            {
                int size = objs.Length;
                System.Array.Resize(ref objs, objs.Length + objsIndependent.Length);
                objsIndependent.CopyTo(objs, size);
            }
        }
        return objs;
    }

    /// <summary>
    /// Each _loadRes and _loadAllRes overload differs only in whether it passes a type; all of them
    /// prepend "Tablets/" when platformDependent is true.
    /// </summary>
    private static UnityEngine.Object _loadRes(string path, bool platformDependent)
    {
        path = platformDependent ? PlatformDefiner.getPlatformPrefix() + path : path;
        return Resources.Load(path);
    }

    private static UnityEngine.Object _loadRes(string path, System.Type type, bool platformDependent)
    {
        path = platformDependent ? PlatformDefiner.getPlatformPrefix() + path : path;
        return Resources.Load(path, type);
    }

    private static UnityEngine.Object[] _loadAllRes(string path, bool platformDependent)
    {
        path = platformDependent ? PlatformDefiner.getPlatformPrefix() + path : path;
        return Resources.LoadAll(path);
    }

    private static UnityEngine.Object[] _loadAllRes(string path, System.Type type, bool platformDependent)
    {
        path = platformDependent ? PlatformDefiner.getPlatformPrefix() + path : path;
        return Resources.LoadAll(path, type);
    }

    //conversions
    private static System.Type ToResourceType(ResourceType rt)
    {
        switch (rt)
        {
            case ResourceType.ANY:
                return typeof(UnityEngine.Object);
            case ResourceType.TEXTURE:
                return typeof(UnityEngine.Texture2D);
            case ResourceType.TEXT:
                return typeof(UnityEngine.TextAsset);
            case ResourceType.AUDIO:
                return typeof(UnityEngine.AudioClip);
            case ResourceType.ANIMATION:
                return typeof(UnityEngine.AnimationClip);
            case ResourceType.GAME_OBJECT:
                return typeof(UnityEngine.GameObject);
            default:
                Debug.LogError("Unknown Asset Type: " + rt);
                return typeof(UnityEngine.Object);
        }
    }

    /// <summary>
    /// Each top-level item of the parsed XML is a bundle folder named after the bundle. Each of its
    /// children has the resource name as its name and a Unity type name as its string value.
    /// </summary>
    public static void LoadResourcesList()
    {
        if (bInitialized)
        {
            return;
        }
        bInitialized = true;
        Stopwatch clock = new Stopwatch();
        clock.Start();
        TextAsset bundleInfo = Resources.Load("data/bundles_content", typeof(TextAsset)) as TextAsset;
        if (bundleInfo != null)
        {
            CStorageFolder folder = new CStorageFolder();
            ResourceLoader.LoadFromXML(folder, bundleInfo, false, false);
            Debug.Log("Loading resources list...");
            int nBundles = folder.Count;
            for (int i = 0; i < nBundles; ++i)
            {
                CStorageFolder bundle = folder.GetItem(i) as CStorageFolder;
                string bundleName = bundle.Name;
                List<ResourceTypeAndName> vContent;
                if (!vResourcesByBundle.TryGetValue(bundleName, out vContent))
                {
                    vContent = new List<ResourceTypeAndName>();
                    vResourcesByBundle[bundleName] = vContent;
                }
                int nResources = bundle.Count;
                for (int j = 0; j < nResources; ++j)
                {
                    CStorageItem resourceItem = bundle.GetItem(j);
                    string resourceName = resourceItem.Name;
                    string resourceType = resourceItem.asString();
                    ResourceType rt = ResourceType.ANY;
                    switch (resourceType)
                    {
                        case "UnityEngine.Texture2D":
                            rt = ResourceType.TEXTURE;
                            break;
                        case "UnityEngine.TextAsset":
                            rt = ResourceType.TEXT;
                            break;
                        case "UnityEngine.AudioClip":
                            rt = ResourceType.AUDIO;
                            break;
                        case "UnityEngine.AnimationClip":
                            rt = ResourceType.ANIMATION;
                            break;
                        case "UnityEngine.GameObject":
                            rt = ResourceType.GAME_OBJECT;
                            break;
                        // An unrecognised type name is logged, and the resource is still indexed
                        // as ANY.
                        default:
                            Debug.LogError("Incorrect type : " + resourceType);
                            break;
                    }
                    ResourceTypeAndBundle resInfo = new ResourceTypeAndBundle();
                    resInfo.rType = rt;
                    resInfo.sBundleName = bundleName;
                    // A resource listed in several bundles ends up pointing at the last bundle
                    // read, but it still appears in every bundle's list.
                    vResourcesByName[resourceName] = resInfo;
                    ResourceTypeAndName info;
                    info.rType = rt;
                    info.sName = resourceName;
                    vContent.Add(info);
                }
            }

        }
        // The elapsed time is logged even when the list asset is missing.
        UnityEngine.Debug.Log("... it took " + clock.ElapsedMilliseconds + " ms");
    }

    /// <summary>
    /// The lowercased path is searched in bundles first, then on the plain Resources path, and only
    /// then on the prefixed path. This is the reverse of LoadAll, which puts prefixed results
    /// first.
    /// </summary>
    public static UnityEngine.Object TryToLoad(string sPath, ResourceType resourceType, bool bLookAtPlatformDependentPath)
    {
        LoadResourcesList();
        sPath = sPath.ToLower();
        Object retVal = null;
        ResourcesEx resEx = GameCore.getResourcesEx();
        if (resEx != null)
        {
            retVal = resEx._LoadFromBundles(sPath, resourceType);
        }
        if (retVal == null)
        {
            System.Type type = ToResourceType(resourceType);
            retVal = _loadRes(sPath, type, false);
            if (retVal == null && bLookAtPlatformDependentPath)
            {
                retVal = _loadRes(sPath, type, true);
            }
        }
        return retVal;
    }

    /// <summary>
    /// ANY accepts whatever type the index recorded. The bundle is found by the lowercased bundle
    /// name and cached in the shared index entry, which is a class, so later calls reuse it. If
    /// that bundle is not registered yet, the result is null and the next call tries again. The
    /// load uses the requested type, so ANY loads as UnityEngine.Object.
    /// </summary>
    public UnityEngine.Object _LoadFromBundles(string sPath, ResourceType resourceType)
    {
        ResourceTypeAndBundle info;
        if (vResourcesByName.TryGetValue(sPath, out info))
        {
            if (resourceType == ResourceType.ANY || info.rType == resourceType)
            {
                if (info.bundle == null && _assetBundles.Contains(info.sBundleName.ToLower()))
                {
                    AssetBundle assetBundle = _assetBundles[info.sBundleName.ToLower()] as AssetBundle;
                    info.bundle = assetBundle;
                }
                if (info.bundle != null)
                {
                    return info.bundle.Load(sPath, ToResourceType(resourceType));
                }
            }
        }
        return null;
    }

    public UnityEngine.Object[] _LoadAllFromBundles(string sPath, System.Type type, out bool bLoaded)
    {
        bLoaded = false;
        if (_assetBundles.ContainsKey(sPath))
        {
            AssetBundle ab = _assetBundles[sPath] as AssetBundle;
            if (ab != null)
            {
                // bLoaded is true whenever the bundle exists, even if it holds no objects of this
                // type, which stops the Resources fallback.
                bLoaded = true;
                return ab.LoadAll(type);
            }
        }
        return null;
	}

    /// <summary>
    /// These are bit flags combined into a byte; LoadAllResources with bundles allowed passes 0x1 |
    /// 0x2 | 0x4 = 0x7.
    /// </summary>
    enum ResLoadType
    {
        RLT_FROM_PLATFORM_DEPENDENT_PATH = 0x1,
        RLT_FROM_PLATFORM_INDEPENDENT_PATH = 0x2,
        RLT_ALLOW_LOAD_FROM_BUNDLES = 0x4
    }
	
	public enum ResourceType { ANY = 0, TEXTURE, TEXT, AUDIO, ANIMATION, GAME_OBJECT};

}
