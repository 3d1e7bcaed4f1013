/*
 * When this component awakes, it frees static and asset memory. First it finds every method named
 * _UnloadStaticResources with no parameters in the types of its own module and calls each one.
 * Then it unloads audio clips, destroys instanced materials, passes atlases to the resource
 * manager and forces a garbage collection. The list of found methods is built once by reflection
 * and cached in a static field, so later scene loads reuse it. Start counts the scene entries in a
 * static counter.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Reflection;
using Gui;

public class VoidSceneScript : MonoBehaviour {

    /// <summary>
    /// Static, so it keeps its value across scene switches; Start adds one per instance.
    /// </summary>
    private static int nSceneSwitchCount = 0;
    private static List<MethodInfo> vListOfUnloadingMethods;

    void Awake()
    {
        InitUnloadingCallbacksList();
        InvokeUnloadingCallbacks();
    }

    // Use this for initialization
    void Start () {
        nSceneSwitchCount++;
	}

    private void InitUnloadingCallbacksList()
    {
        // The type scan runs only on the first Awake; later instances reuse the cached list.
        if (vListOfUnloadingMethods == null)
        {
            vListOfUnloadingMethods = new List<MethodInfo>();
            Module typeModule = typeof(VoidSceneScript).Module;
            Type[] allTypes = typeModule.GetTypes();
            Profiler.BeginSample("InitUnloadingCallbacksList");
            foreach (Type type in allTypes)
            {
                // The empty type array matches only an overload that takes no parameters.
                MethodInfo unloadMethod = type.GetMethod("_UnloadStaticResources", new Type[] { });
                if (unloadMethod != null)
                {
                    if (unloadMethod.IsPublic && unloadMethod.IsStatic && unloadMethod.ReturnType == typeof(void))
                    {
                        vListOfUnloadingMethods.Add(unloadMethod);
                    }
                    else
                        Debug.LogWarning("_UnloadStaticResources() should be public and static and return void");
                }
            }
            Profiler.EndSample();
        }
    }

    private void InvokeUnloadingCallbacks()
    {
        Profiler.BeginSample("InvokeUnloadingCallbacks");
        foreach (MethodInfo vUnloadingMethodInfo in vListOfUnloadingMethods)
        {
            // The target and the arguments are null because the methods are static and take no
            // parameters; an exception thrown inside one stops the remaining steps.
            vUnloadingMethodInfo.Invoke(null, null);
        }


        UnityEngine.Object[] result = Resources.FindObjectsOfTypeAll(typeof(AudioClip));

        if (result != null && result.Length > 0)
        {
            int count = 0;
            foreach (AudioClip audio in result)
            {
                // Clips whose names start with "if_" stay loaded; every other clip is unloaded and
                // counted.
                if (!audio.name.StartsWith("if_"))
                {
                    Resources.UnloadAsset(audio);
                    count++;
                }
            }
            Debug.LogWarning(string.Format("Unload {0} audio clips.", count));
        }

        result = Resources.FindObjectsOfTypeAll(typeof(Material));
        if (result != null && result.Length > 0)
        {
            int count = 0;
            foreach (UnityEngine.Object material in result)
            {
                if (null != material && !string.IsNullOrEmpty(material.name))
                {
                    // Unity adds an "(Instance)" suffix to the names of runtime copies of
                    // materials, so only those copies are destroyed and the shared assets are
                    // kept.
                    if (material.name.EndsWith("(Instance)", StringComparison.InvariantCultureIgnoreCase))
                    {
                        MonoBehaviour.Destroy(material);
                        count++;
                    }                    
                }
            }

            Debug.LogWarning(string.Format("Unload {0} materials.", count));
        }
        //不要调用require，因为调用后立刻unload会导致不可知的问题。
        ResourceManager.Singleton.UploadAtlases((atlass) => { return !atlass.Path.Contains("interface_loading"); });
        // Runs after all the unloads so the references they dropped can be collected.
        GC.Collect();
        Profiler.EndSample();
    }
}
