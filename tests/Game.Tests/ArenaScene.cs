using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Battle;
using UnityEngine;

namespace Game.Tests
{
    // What the arena level and its bundles hold in the game: the level's Arena object with its editor-assigned prefabs and
    // its main camera, and unit models in the "creatures" bundle. The art is blank: each prefab carries only the components,
    // children and clips the battle code looks up. Prefabs live under an inactive holder that survives level loads, so they
    // don't wake, as prefab assets don't.
    static class ArenaScene
    {
        static GameObject s_prefabs, s_camera;

        // Gives PlayerLoop the arena level's scene (as the player's level table does), and once GameCore's bundle queue
        // has run (its downloads fail: no web server here) puts in the bundles a battle waits for, the creatures bundle
        // holding one unit model per atom name.
        public static void Install(params string[] unitAtomNames)
        {
            var loader = GameCore.getBundleLoader()._assetsLoader;
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!loader.IsLoadingCompleted() && clock.Elapsed.TotalSeconds < 60)
                PlayerLoop.Step(1f / 30f);
            s_prefabs = new GameObject("prefabs");
            s_prefabs.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(s_prefabs);
            var units = new List<GameObject>();
            foreach (string atom in unitAtomNames)
                units.Add(UnitPrefab(atom));
            foreach (string bundle in new[] { "city", "start_creatures", "obstacles", "pawns" })
                AddLoadedBundle(bundle);
            AddLoadedBundle("creatures", units.ToArray());
            PlayerLoop.LoadLevelRequested = level => { if (level == "city") BuildLevel(); };
        }

        public static void Remove()
        {
            PlayerLoop.LoadLevelRequested = null;
            Gui.Manager.Singleton.DeactivateAllForms();
            foreach (var go in new[] { s_prefabs, s_camera })
                if (go != null)
                    UnityEngine.Object.DestroyImmediate(go);
        }

        static void BuildLevel()
        {
            s_camera = new GameObject(CameraFreeMove.MainCameraName, typeof(Camera), typeof(MovableCamera));
            s_camera.tag = "MainCamera";
            var arena = new GameObject("Arena").AddComponent<Arena>();
            var cell = Prefab("cell", typeof(Cell), typeof(MeshFilter), typeof(MeshCollider), typeof(MeshRenderer), typeof(ToolTipOwner)).GetComponent<Cell>();
            cell.cellBonesMaterial = new Material((Shader)null);
            cell.cellBonesAvailableTargetHighlightMaterial = new Material((Shader)null);
            cell.cellBonesForMoveHighlightMaterial = new Material((Shader)null);
            cell.cellAoeHighlightMaterial = new Material((Shader)null);
            arena.cellPrefab = cell.gameObject;
            arena.cellSelectPrefab = Prefab("cellselect", typeof(CellSelect));
            arena.cellPathPrefab = Prefab("cellpath", typeof(MeshRenderer));
        }

        static GameObject Prefab(string name, params Type[] components)
        {
            var go = new GameObject(name);
            go.transform.parent = s_prefabs.transform;
            foreach (var type in components)
                go.AddComponent(type);
            return go;
        }

        // A creature model: the bones root AnimationPlayer looks up, a renderer for the outline and corpse helpers, and a
        // blank clip of 1 s for each animation the battle plays; the attack's hit comes half way through "attack".
        static GameObject UnitPrefab(string name)
        {
            var go = Prefab(name);
            var root = new GameObject("RootDummy");
            root.transform.parent = go.transform;
            var model = new GameObject("model");
            model.transform.parent = root.transform;
            model.AddComponent<MeshRenderer>();
            model.AddComponent<TransparentCorpse>();
            var anim = go.AddComponent<Animation>();
            foreach (string clip in new[] { "idle", "death", "damage", "attack", "start", "move", "stop", "lturn", "rturn", "contra", "clock", "slew" })
            {
                var c = new AnimationClip { length = 1f, wrapMode = clip == "idle" ? WrapMode.Loop : clip == "death" ? WrapMode.ClampForever : WrapMode.Once };
                c.name = clip;
                anim.AddClip(c, clip);
            }
            anim.clip = anim["idle"].clip;
            var player = go.AddComponent<AnimationPlayer>();
            var speed = go.GetComponent<AnimationSpeed>();
            speed.defSpeed = 1f;
            speed.list = new List<AnimationSpeedData>();
            player.RootDummy = "RootDummy";
            player.listEffectsByAnim = new List<string>();
            player.startDamageAnimation = new List<string> { "attack:0.5" };
            player.rareChance = 0f;
            return go;
        }

        // The bundle of that name in GameCore's AssetsBundleLoader, as Common.RemoteResource holds it once downloaded.
        static void AddLoadedBundle(string name, params GameObject[] assets)
        {
            const BindingFlags Field = BindingFlags.NonPublic | BindingFlags.Instance;
            var bundle = new AssetBundle();
            var content = (IDictionary)typeof(AssetBundle).GetField("assets", Field).GetValue(bundle);
            foreach (var asset in assets)
                content[asset.name] = asset;
            var loader = GameCore.getBundleLoader()._assetsLoader;
            var resource = ((Hashtable)typeof(AssetsBundleLoader).GetField("_bundles", Field).GetValue(loader))[name];
            typeof(Common.RemoteResource).GetField("_assetBundle", Field).SetValue(resource, bundle);
            typeof(Common.RemoteResource).GetField("_is_failed", Field).SetValue(resource, false);
            typeof(Common.RemoteResource).GetField("_is_loaded", Field).SetValue(resource, true);
        }
    }
}
