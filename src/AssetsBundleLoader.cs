/*
 * Registers named asset bundles, downloads them in queue order through coroutines, and answers
 * status, progress and lookup queries by name. AddToFisrtQueue creates a RemoteResource per bundle
 * in _bundles and appends the entry to firstQueue. StartLoading then starts one coroutine that
 * walks firstQueue and another that polls until every registered resource is loaded or failed.
 * RequestBundles moves bundles that have not started into secondQueue, which its own coroutine
 * loads while the firstQueue coroutine pauses after its current bundle. The queues hold only
 * BundleInfo entries; all load state lives in the shared RemoteResource objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Common;
using Gui;

using UnityEngine;


public class AssetsBundleLoader : MonoBehaviour
{
    public enum RESOURCE_STATUS
    {
        STATUS_LOADED = 0,
        STATUS_FAILED,
        STATUS_LOADING,
        STATUS_INQUEUE,
        STATUS_UNKNOWN_RESOURCE
    };

	public const int BATTLE_MUSIC_COUNT = 3;

	/// <summary>
	/// Maps bundle name to its RemoteResource. Entries are never removed when a queue drops its
	/// BundleInfo, so status queries keep working after loading.
	/// </summary>
	Hashtable _bundles;
    List<BundleLoader.BundleInfo> firstQueue;
    List<BundleLoader.BundleInfo> secondQueue;
    /// <summary>
    /// True only while RequestBundles is moving entries; the queue coroutine waits on it before
    /// removing its head.
    /// </summary>
    bool inProgress = false;
    bool secondQueueLoading = false;

	public AssetsBundleLoader()
    {
		_bundles = new Hashtable();
        firstQueue = new List<BundleLoader.BundleInfo>();
        secondQueue = new List<BundleLoader.BundleInfo>();
	}

    /// <summary>
    /// Stays false until _waitAll sees every registered resource finished, and stays false if
    /// StartLoading is never called.
    /// </summary>
    bool _all_completed = false;
    public bool IsLoadingCompleted()
    {
        return _all_completed;
    }

	public AssetsBundleLoader AddToFisrtQueue(BundleLoader.BundleInfo bundleInfo)
    {
        Common.RemoteResource remote_res = new Common.RemoteResource(bundleInfo.mPath);
		// Hashtable.Add throws ArgumentException for a name that is already registered, so each
		// name can be added once; returning this allows chained calls.
		_bundles.Add(bundleInfo.mName, remote_res);

        firstQueue.Add(bundleInfo);
        
		return this;
	}

    public void RequestBundles(List<BundleLoader.BundleInfo> listBundles)
    {
        inProgress = true;
        foreach (BundleLoader.BundleInfo info in listBundles)
        {
            RESOURCE_STATUS status = _checkResourceStatus(info.mName);
            // Only bundles that have not started (STATUS_INQUEUE) and are still in firstQueue
            // move; loading, loaded, failed and unknown names are left where they are.
            if (status == RESOURCE_STATUS.STATUS_INQUEUE && firstQueue.Contains(info))
            {
                firstQueue.Remove(info);
                secondQueue.Add(info);
            }
        }
        inProgress = false;
        // Only one coroutine works on the shared secondQueue at a time; later calls just add to it.
        if (!secondQueueLoading)
        {
            secondQueueLoading = true;
            StartCoroutine(_startQueueLoading(secondQueue));
        }
    }

	public void StartLoading() 
  {
        // The firstQueue coroutine gets secondQueue as its wait list, so after each of its bundles
        // it pauses until the requested bundles have drained.
        StartCoroutine(_startQueueLoading(firstQueue, secondQueue));
        StartCoroutine(_waitAll());
    }

    IEnumerator _startQueueLoading(List<BundleLoader.BundleInfo> loadQueue, List<BundleLoader.BundleInfo> waitForQueue = null)
    {
        while (loadQueue.Count > 0)
        {
            // A name missing from _bundles is skipped without loading but is still removed from
            // the queue below.
            if (_bundles.Contains(loadQueue[0].mName))
            {
                RemoteResource res = _bundles[loadQueue[0].mName] as RemoteResource;
                if(res != null)
                {
                    // GetResource ends with either the loaded or the failed flag set, so this loop
                    // normally runs once; _onBundleLoaded is called after a failure too.
                    while (!res.IsLoaded() && !res.IsFailed())
                    {
                        yield return StartCoroutine(res.GetResource(loadQueue[0].mName));
                    }
                    _onBundleLoaded(loadQueue[0].mName);
                }
            }
            while (inProgress || (waitForQueue != null && waitForQueue.Count > 0))
            {
                yield return new WaitForSeconds(0.1f);
            }
            // The head is removed only after its load and the wait, so while downloading it stays
            // in the queue with status loading and RequestBundles does not move it.
            loadQueue.RemoveAt(0);
        }
        // Clearing the flag lets the next RequestBundles call start a new coroutine.
        if (loadQueue == secondQueue)
        {
            secondQueueLoading = false;
        }
    }

    private IEnumerator _waitAll()
    {
        bool all_completed = true;
        _all_completed = false;

        while (true)
        {
            all_completed = true;
            // A failed bundle counts as finished; with no registered bundles the first pass
            // completes at once.
            foreach (DictionaryEntry entry in _bundles)
            {
                RemoteResource res = (RemoteResource)entry.Value;
                if (res.IsLoaded() == false && res.IsFailed() == false )
                {
                    all_completed = false;
                    yield return new WaitForSeconds(0.1f);
                }
            }
            
            if (all_completed)
            {
                _all_completed = true;
                Debug.Log("All bundles loaded ok");
                Tablet.DeleteBundles(); 
                break;
            }
            yield return new WaitForSeconds(0.1f);
		}
	}    

    static public bool isNotLoadFromBundle(string resName)
    {
        // Exact, case-sensitive comparisons against fixed names; any other name returns false.
        if (resName == "island_1" ||
            resName == "castle" ||
            resName == "adarion1_forest2" ||
            resName == "aellinia_1_forest_1" ||
            resName == "adarion_1_forest_4" ||
            resName == "adarion_1_forest_6" ||
            resName == "abolo_02" ||
            resName == "city" ||
            resName == "akordar_dungeon" ||
            resName == "seaport" ||
            resName == "adarion_1_forest_4_add1" ||
            resName =="adarion1_forest2_add1" ||
            resName == "beach"||
            resName == "beach_add1" ||
            resName == "aellinia_1_forest_1_add1"||
            resName == "abolo_02_add1"||
            resName == "akordar_dungeon_add1"||
            resName == "adarion_1_forest_6_add1" ||
            resName == "city_add1" ||
            resName == "seaport_add1" ||
            resName == "acastle_01_siege_01")
        {
            return true;
        }
      
        return false;
    }

    RESOURCE_STATUS _checkResourceStatus(string _res_name)
    {
        if (_bundles.ContainsKey(_res_name) == false)
        {
            UnityEngine.Debug.Log("Trying to load unknown resource " + _res_name);
            return RESOURCE_STATUS.STATUS_UNKNOWN_RESOURCE;
        }

        // Checks run in a fixed order: failed wins over loaded, and loaded over loading. A bundle
        // that is registered but not yet started reports STATUS_INQUEUE.
        RemoteResource remote_res = (RemoteResource)_bundles[_res_name];

        if (remote_res == null)
        {
            UnityEngine.Debug.Log("Trying to load unknown resource " + _res_name);
            return RESOURCE_STATUS.STATUS_UNKNOWN_RESOURCE;
        }
        if (remote_res.IsFailed() == true)
        {
            return RESOURCE_STATUS.STATUS_FAILED;
        }
        if (remote_res.IsLoaded() == true)
        {
            return RESOURCE_STATUS.STATUS_LOADED;
        }
        if (remote_res.IsLoading() == true)
        {
            return RESOURCE_STATUS.STATUS_LOADING;
        }
        return RESOURCE_STATUS.STATUS_INQUEUE;
    }

    public float GetBundleLoadProgress(string res_name)
    {
        if (_bundles.ContainsKey(res_name) == false)
        {
            UnityEngine.Debug.Log("Trying to get load progress for unknown resource " + res_name);
            // Unknown names report 0, the same as a bundle that has not started; a finished bundle
            // reports 1.0 whether it succeeded or failed.
            return 0.0f;
        }

        RemoteResource remote_res = (RemoteResource)_bundles[res_name];
        if (remote_res == null)
        {
            UnityEngine.Debug.Log("Trying to get load progress for unknown resource " + res_name);
            return 0.0f;
        }

        return remote_res.GetProgress();
    }

    public bool isLoaded(string res_name)
    {
        RESOURCE_STATUS res_status = _checkResourceStatus(res_name);
        if (res_status == RESOURCE_STATUS.STATUS_LOADED)
        {
            return true;
        }
        return false;
    }

    public RemoteResource GetResource(string resourceName)
    {
        RESOURCE_STATUS res_status = _checkResourceStatus(resourceName);
        if (res_status == RESOURCE_STATUS.STATUS_LOADED)
        {
            // Returns null for every status except loaded, including a bundle that is still
            // downloading.
            return (RemoteResource)_bundles[resourceName];
        }
        else { return null; }
    }
    
    void OnApplicationQuit()
    {
        StopAllCoroutines();
    }

	void _onBundleLoaded(string sBundleName)
	{
		// Lowercasing makes "Fonts_" match as well; any fonts bundle, even a failed one, makes the
		// GUI refresh its text.
		sBundleName = sBundleName.ToLower();
		if(sBundleName.Contains("fonts_"))
		{
			Gui.Manager.Singleton.InvalidateAllText();
		}		
	}
}
