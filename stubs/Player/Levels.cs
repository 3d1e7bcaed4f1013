// Stand-in for what the engine's editor puts into the game's levels and asset bundles (the host's part; the player and
// the tests build levels through it): the level table (level name -> the root components its scene holds), each root
// component's editor-assigned objects, the prefabs and materials the game loads by path from Resources (no files: the
// engine stand-in asks PlayerLoop.ResourceRequested) and the assets of a downloaded bundle (PlayerLoop.AssetBundleRequested:
// the creatures bundle's unit models). The art is blank: each object holds only the components, children and values the
// game's code looks up. Prefabs stay under an inactive holder that survives level loads, so they don't wake, as prefab
// assets don't.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Battle;
using Storage;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Levels
{
    // The startup scene: one GameObject "GameCore" with these components (type names in the game's assembly).
    public static readonly string[] StartupScene = { "PermissionsChecker", "GuiInit", "GuiSystem", "GameCore" };

    // The components each level's scene holds, one root GameObject each (the levels BundleLoader knows).
    static readonly Dictionary<string, string[]> s_levels = new Dictionary<string, string[]>
    {
        { "startup", StartupScene },
        { "void_scene", new[] { "VoidSceneScript" } },
        { "island_1", new[] { "Location" } },
        { "adarion1_forest2", new[] { "Arena" } }, { "adarion1_forest2_add1", new[] { "Arena" } },
        { "aellinia_1_forest_1", new[] { "Arena" } }, { "aellinia_1_forest_1_add1", new[] { "Arena" } },
        { "adarion_1_forest_4", new[] { "Arena" } }, { "adarion_1_forest_4_add1", new[] { "Arena" } },
        { "adarion_1_forest_6", new[] { "Arena" } }, { "adarion_1_forest_6_add1", new[] { "Arena" } },
        { "abolo_02", new[] { "Arena" } }, { "abolo_02_add1", new[] { "Arena" } },
        { "city", new[] { "Arena" } }, { "city_add1", new[] { "Arena" } },
        { "akordar_dungeon", new[] { "Arena" } }, { "akordar_dungeon_add1", new[] { "Arena" } },
        { "seaport", new[] { "Arena" } }, { "seaport_add1", new[] { "Arena" } },
        { "beach", new[] { "Arena" } }, { "beach_add1", new[] { "Arena" } },
        // The castle is loaded as a location (LocationClient's LoadSceneTask, Adventure mode: InitSceneTask finds
        // Location.instance); its siege is a battle scene (BattleClient's arenaSceneName: FindObjectOfType(Arena)).
        { "castle", new[] { "Location" } },
        { "acastle_01_siege_01", new[] { "Arena" } },
    };

    // The assets the game loads by path with no file under Resources/ (Location.Awake, through ResourcesEx).
    static readonly Dictionary<string, Func<Object>> s_resources = new Dictionary<string, Func<Object>>(StringComparer.OrdinalIgnoreCase)
    {
        { "prefabs/adventure/gameBoard", () => Prefab("gameBoard") },
        { "prefabs/adventure/adventureCamera", () => CameraPrefab() },
        { "prefabs/adventure/nodeIcon", () => Prefab("nodeIcon", typeof(NodeBehaviour), typeof(MeshFilter), typeof(MeshCollider), typeof(MeshRenderer)) },
        { "prefabs/adventure/minorNode", () => Prefab("minorNode", typeof(NodeBehaviour), typeof(MeshFilter)) },
        { "prefabs/adventure/subnode", () => Prefab("subnode", typeof(SubNodeBehaviour)) },
        { "materials/adventure/nodeIcon", () => new Material((Shader)null) { name = "nodeIcon" } },
    };

    static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
    static readonly Assembly s_game = typeof(GameCore).Assembly;
    static GameObject s_prefabs;

    // Hands the engine stand-in the host's hooks: a level load builds the level's root objects, Resources.Load of a prefab
    // path and the opening of a downloaded bundle get the placeholders below.
    public static void Install()
    {
        PlayerLoop.LoadLevelRequested = Build;
        PlayerLoop.ResourceRequested = Resource;
        PlayerLoop.AssetBundleRequested = BundleAssets;
    }

    // Takes the hooks back and drops the placeholders (the end of a test).
    public static void Remove()
    {
        PlayerLoop.LoadLevelRequested = null;
        PlayerLoop.ResourceRequested = null;
        PlayerLoop.AssetBundleRequested = null;
        if (s_prefabs != null)
            Object.DestroyImmediate(s_prefabs);
        s_loaded.Clear();
    }

    // The startup scene as the player loads it: the ad SDK's object "IronSourceEvents" (IronsourceManager.Init finds it by
    // name and adds the SDK's event component to it), kept across level loads as GameCore is, then the GameCore object.
    public static List<string> BuildStartup()
    {
        if (GameObject.Find("IronSourceEvents") == null)
            Object.DontDestroyOnLoad(new GameObject("IronSourceEvents"));
        return BuildObject("GameCore", StartupScene);
    }

    // Builds the level's root objects, with their editor-assigned objects, as the level's scene holds them.
    public static void Build(string level)
    {
        string[] components;
        if (!s_levels.TryGetValue(level, out components))
        {
            Console.WriteLine("Player: level " + level + " is not in the level table, loaded empty");
            return;
        }
        foreach (var name in components)
            BuildObject(name, new[] { name }, level);
        Console.WriteLine("Player: level " + level + " built (" + string.Join(", ", components) + ")");
    }

    // A root GameObject with the named components, woken once its editor-assigned objects are in; a type missing from
    // the game's assembly is skipped with a log line.
    public static List<string> BuildObject(string objectName, string[] typeNames, string level = null)
    {
        var go = new GameObject(objectName);
        go.SetActive(false);
        var added = new List<string>();
        foreach (var typeName in typeNames)
        {
            var type = FindType(typeName);
            if (type == null || !typeof(Component).IsAssignableFrom(type))
            {
                Console.WriteLine("Player: component type " + typeName + " not found, skipped");
                continue;
            }
            go.AddComponent(type);
            added.Add(typeName);
        }
        if (go.GetComponent<Location>() != null)
            SetUpLocation(go.GetComponent<Location>(), level);
        if (go.GetComponent<Arena>() != null)
            SetUpArena(go.GetComponent<Arena>());
        go.SetActive(true);
        return added;
    }

    static Type FindType(string name)
    {
        var type = s_game.GetType(name);
        if (type != null)
            return type;
        Type[] all;
        try { all = s_game.GetTypes(); }
        catch (ReflectionTypeLoadException e) { all = e.Types.Where(t => t != null).ToArray(); }
        return all.FirstOrDefault(t => t.Name == name);
    }

    // The map level: LocationData names the location's data (data/locations/adventure/<level>), the terrain the player
    // and the nodes land on (locationMap's MeshCollider), the colliders AdventureCameraMove finds by name (the camera's
    // bounds and the ground its drags are cast on), and the player's prefab.
    static void SetUpLocation(Location location, string level)
    {
        location.GetComponent<LocationData>().locationName = level;
        location.locationMap = SceneObject("map", typeof(MeshCollider));
        location.locationMap.collider.size = new Vector3(1000, 0, 1000);
        SceneObject("camera_yard", typeof(Collider)).collider.size = new Vector3(1000, 1000, 1000);
        SceneObject("camera_ground", typeof(Collider)).collider.size = new Vector3(1000, 0, 1000);
        location.playerPrefab = (GameObject)Asset("player", () => Prefab("player", typeof(Player)));
    }

    // An arena level: the main camera (above the board, looking down on it: the arena grids lie from x 0 and z 0 towards
    // +x and -z) and the Arena's cell, selection and path prefabs.
    static void SetUpArena(Arena arena)
    {
        var camera = SceneObject(CameraFreeMove.MainCameraName, typeof(Camera), typeof(MovableCamera));
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(2f, 5f, -0.866f);
        camera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        arena.cellPrefab = (GameObject)Asset("cell", CellPrefab);
        arena.cellSelectPrefab = (GameObject)Asset("cellselect", CellSelectPrefab);
        arena.cellPathPrefab = (GameObject)Asset("cellpath", () => Prefab("cellpath", typeof(MeshRenderer)));
        arena.outlineSelfMaterial = new Material((Shader)null);
        arena.outlineMouseOverSelfMaterial = new Material((Shader)null);
        arena.outlineEnemyMaterial = new Material((Shader)null);
    }

    static GameObject CellPrefab()
    {
        var cell = Prefab("cell", typeof(Cell), typeof(MeshFilter), typeof(MeshCollider), typeof(MeshRenderer), typeof(TouchManager)).GetComponent<Cell>();
        cell.cellBonesMaterial = new Material((Shader)null);
        cell.cellBonesAvailableTargetHighlightMaterial = new Material((Shader)null);
        cell.cellBonesForMoveHighlightMaterial = new Material((Shader)null);
        cell.cellAoeHighlightMaterial = new Material((Shader)null);
        cell.mouseOverFriendPrefab = Prefab("cell_over_friend");
        cell.mouseOverOtherPrefab = Prefab("cell_over_other");
        return cell.gameObject;
    }

    // The mover's selection: the marker under the player's own stack, and the enemy's, whose hiding plays its flip clip.
    static GameObject CellSelectPrefab()
    {
        var select = Prefab("cellselect", typeof(CellSelect)).GetComponent<CellSelect>();
        select.selectSelfPrefab = Prefab("select_self");
        select.selectEnemyPrefab = Prefab("select_enemy", typeof(Animation));
        var flip = new AnimationClip { length = 0.5f, wrapMode = WrapMode.Once };
        flip.name = "fx_unit_select_flip";
        select.selectEnemyPrefab.animation.AddClip(flip, flip.name);
        return select.gameObject;
    }

    // The map's camera: the main camera, its collider kept in the camera's bounds, and its mover.
    static GameObject CameraPrefab()
    {
        var go = Prefab("adventureCamera", typeof(Camera), typeof(Collider), typeof(AdventureCameraMove));
        go.tag = "MainCamera";
        return go;
    }

    static GameObject SceneObject(string name, params Type[] components)
    {
        return new GameObject(name, components);
    }

    static GameObject Prefab(string name, params Type[] components)
    {
        if (s_prefabs == null)
        {
            s_prefabs = new GameObject("prefabs");
            s_prefabs.SetActive(false);
            Object.DontDestroyOnLoad(s_prefabs);
        }
        var go = new GameObject(name);
        go.transform.parent = s_prefabs.transform;
        foreach (var type in components)
            go.AddComponent(type);
        return go;
    }

    // One placeholder for each name until Remove, as the engine loads an asset once.
    static Object Asset(string name, Func<Object> make)
    {
        Object asset;
        if (!s_loaded.TryGetValue(name, out asset) || !asset)
            s_loaded[name] = asset = make();
        return asset;
    }

    static Object Resource(string path)
    {
        Func<Object> make;
        return s_resources.TryGetValue(path, out make) ? Asset(path, make) : null;
    }

    // The creatures bundle holds a unit model for each creature's atom name in the game's data (data/army_units); the
    // other bundles hold nothing the code looks up.
    static Object[] BundleAssets(string bundle)
    {
        if (bundle != "creatures")
            return null;
        var units = new Dictionary<string, Object>();
        CStorageFolder data = ResourceLoader.getArmyUnitData();
        for (int i = 0; data != null && i < data.Count; i++)
        {
            var unit = data.GetItem(i) as CStorageFolder;
            string atom = unit == null ? "" : unit.GetItemAsString(DataStructs.ArmyUnit.NAME_ATOM, "");
            if (atom.Length > 0)
                units[atom] = Asset("creatures/" + atom, () => UnitPrefab(atom));
        }
        return units.Values.ToArray();
    }

    // A creature model: the bones root AnimationPlayer looks up, a renderer with its material for the outline and corpse
    // helpers, and a
    // blank clip of 1 s for each animation the battle plays; the attack's hit comes half way through "attack".
    static GameObject UnitPrefab(string name)
    {
        var go = Prefab(name);
        var root = new GameObject("RootDummy");
        root.transform.parent = go.transform;
        var model = new GameObject("model");
        model.transform.parent = root.transform;
        model.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Diffuse")) { name = name };
        model.AddComponent<TransparentCorpse>();
        var anim = go.AddComponent<Animation>();
        foreach (string clip in new[] { "idle", "death", "damage", "attack", "start", "move", "stop", "lturn", "rturn", "contra", "clock", "slew", "victory" })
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
}
