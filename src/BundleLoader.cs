/*
 * Chooses which asset bundles the client queues for loading and which bundles a given level needs.
 * ConfigQueue picks a screen resolution, and GetPlatformInfoName turns it into a suffix that
 * AcceptToQueue uses to keep or drop the resolution-specific "atlases" variants. LoadBundles runs
 * the whole static bundle list through that filter into the assets loader's first queue and starts
 * loading. GetLevelBundles builds a per-level list from the same static BundleInfo objects and
 * applies the same filter. ConfigQueue should run before either, because until then the suffix is
 * empty and a different set of atlas variants passes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Gui;


public class BundleLoader : MonoBehaviour {

    /// <summary>
    /// Receives every accepted bundle in LoadBundles. UnitsFactory later looks bundles up through
    /// it by name ("pawns", "start_creatures", "creatures"), so those names must match the
    /// BundleInfo names below.
    /// </summary>
    public AssetsBundleLoader _assetsLoader;

    /// <summary>
    /// Stays RES_ANY until ConfigQueue runs, and while it is RES_ANY GetPlatformInfoName returns an
    /// empty suffix.
    /// </summary>
    private Gui.Resolution _resolution = Gui.Resolution.RES_ANY;
    /// <summary>
    /// Passes the larger screen side as width and the smaller as height, so a portrait 800x1280
    /// screen and a landscape 1280x800 screen resolve the same way.
    /// </summary>
    public void ConfigQueue() {
        Debug.Log(String.Format("Dpi is {0}, Width {1}, Height is {2}", Screen.dpi, Screen.width, Screen.height));
        _resolution = Manager.FindBestResolution(Math.Max(Screen.width, Screen.height), Math.Min(Screen.width, Screen.height), GuiSystem.getScaleFactor());
    }
    /// <summary>
    /// The returned text is appended after "conf," or "conf,n" in AcceptToQueue, so it must match
    /// the tail of the resolution bundle names exactly for a variant to be picked.
    /// </summary>
    public string GetPlatformInfoName() {
        if (_resolution == Gui.Resolution.RES_ANY) {
            return "";
        }
        return Enums.ToString(_resolution);
    }

    /// <summary>
    /// Only bundles whose name starts with one of these prefixes are filtered by resolution; every
    /// other bundle is accepted.
    /// </summary>
    private static string[] _configBundles = { "atlases" };
    /// <summary>
    /// For prefix "atlases": the plain "atlases" bundle always passes; "atlases,&lt;suffix&gt;"
    /// passes only when it matches the current suffix; "atlases,n&lt;size&gt;" passes unless it
    /// matches the current suffix. With RES_ANY the suffix is empty, so no plain size variant
    /// passes and every n variant does.
    /// </summary>
    private bool AcceptToQueue(BundleInfo bundleInfo) {
        foreach (var conf in _configBundles) {
            if (bundleInfo.mName.Equals(conf)) {
                return true;
            }
            // A name such as "atlases_x" also starts with the prefix but has no comma, so it falls
            // through to the final rejection below.
            if (bundleInfo.mName.StartsWith(conf)) {
                if (bundleInfo.mName.Equals(conf + "," + GetPlatformInfoName())) {
                    Debug.LogWarning(conf + "," + GetPlatformInfoName() + " true");
                    return true;

                }
                // The "n" variants are the inverse set: each one is kept for every resolution
                // except its own.
                if (bundleInfo.mName.StartsWith(conf + ",n")) {
                    if (bundleInfo.mName.Equals(conf + ",n" + GetPlatformInfoName())) {
                        Debug.LogWarning(conf + ",n" + GetPlatformInfoName() + " false");
                        return false;
                    }
                    Debug.LogWarning(conf + ",n" + GetPlatformInfoName() + " true");
                    return true;
                }
                // Any other "atlases,..." name that is neither the current size nor an n variant,
                // such as another plain size, is rejected.
                Debug.LogWarning(conf + ",n false");
                return false;
            }
        }
        // Reached when no prefix matched the name, so the bundle is not resolution-specific.
        return true;
    }

    /// <summary>
    /// mName is what AcceptToQueue filters on and what other code uses to fetch a loaded bundle.
    /// mPath and mInfo are passed through to the loader unchanged, and many level bundles below
    /// leave mPath empty.
    /// </summary>
    public class BundleInfo {
        public String mName;
        public String mPath;
        public String mInfo;

        public BundleInfo(String name, String path, String info) {
            mName = name;
            mPath = path;
            mInfo = info;
        }
    }

    /// <summary>
    /// Localization bundles, one per language code, queued at startup alongside the fonts bundle.
    /// </summary>
    static private BundleInfo _bundle_eng = new BundleInfo("en", "localization/en", "");
    static private BundleInfo _bundle_rus = new BundleInfo("ru", "localization/ru", "");
    static private BundleInfo _bundle_fr = new BundleInfo("fr", "localization/fr", "");
    static private BundleInfo _bundle_pl = new BundleInfo("pl", "localization/pl", "");
    static private BundleInfo _bundle_de = new BundleInfo("de", "localization/de", "");
    static private BundleInfo _bundle_kr = new BundleInfo("ko", "localization/ko", "");

    static private BundleInfo _bundle_korean_fonts      = new BundleInfo("fonts_korean",      "fonts_korean", "");

    static private BundleInfo _bundle_misc              = new BundleInfo("misc",              "misc",                                                         "LF_Textures");
    static private BundleInfo _bundle_textures          = new BundleInfo("textures",          "textures",                                                     "LF_Textures");
    static private BundleInfo _bundle_atlases           = new BundleInfo("atlases",           "atlases",                                                      "LF_Textures");
	
    /// <summary>
    /// Resolution variants follow two patterns, "atlases,&lt;size&gt;" and "atlases,n&lt;size&gt;",
    /// which is what AcceptToQueue parses. Adding a size needs both entries here and in both lists
    /// below.
    /// </summary>
    static private BundleInfo _bundle_atlases_1280x800  = new BundleInfo("atlases,1280x800",  "atlases,1280x800",   "LF_Textures");
    static private BundleInfo _bundle_atlases_n1280x800 = new BundleInfo("atlases,n1280x800", "atlases,n1280x800",  "LF_Textures");
    static private BundleInfo _bundle_atlases_1024x600  = new BundleInfo("atlases,1024x600",  "atlases,1024x600",  "LF_Textures");
    static private BundleInfo _bundle_atlases_n1024x600 = new BundleInfo("atlases,n1024x600", "atlases,n1024x600",  "LF_Textures");
    static private BundleInfo _bundle_atlases_800x480   = new BundleInfo("atlases,800x480",   "atlases,800x480",  "LF_Textures");
    static private BundleInfo _bundle_atlases_n800x480  = new BundleInfo("atlases,n800x480",  "atlases,n800x480",  "LF_Textures");

    static private BundleInfo _bundle_music_valley_of_a_thousand_rivers = new BundleInfo("valley_of_a_thousand_rivers", "valley_of_a_thousand_rivers", "LF_MusicJourney");

    static private BundleInfo _bundle_music_golem_attack =       new BundleInfo("if_golem_attack",        "if_golem_attack",        "LF_MusicGolemAttack");
    static private BundleInfo _bundle_music_duel_of_the_winds =  new BundleInfo("if_duel_of_the_winds",   "if_duel_of_the_winds",   "LF_MusicDuelOfTheWinds");
    static private BundleInfo _bundle_music_in_the_heart_of_battle = new BundleInfo("if_in_the_heart_of_battle", "if_in_the_heart_of_battle",     "LF_MusicInTheHeartOfBattle");
    static private BundleInfo _bundle_music_journey =            new BundleInfo("if_journey",             "if_journey",             "LF_MusicJourney");

    /// <summary>
    /// Scene bundles share their mName with the level name that GetLevelBundles and GetLevelType
    /// compare against.
    /// </summary>
    static private BundleInfo _bundle_island_1 = new BundleInfo("island_1", "", "LF_Island_1");

    static private BundleInfo _bundle_adarion1_forest2    = new BundleInfo("adarion1_forest2",    "", "LF_Adarion1_forest2");

    static private BundleInfo _bundle_city                = new BundleInfo("city",                "", "LF_City");
    static private BundleInfo _bundle_aellinia_1_forest_1 = new BundleInfo("aellinia_1_forest_1", "", "LF_Aellinia_1_forest_1");
    static private BundleInfo _bundle_adarion_1_forest_4  = new BundleInfo("adarion_1_forest_4",  "", "LF_Adarion_1_forest_4");
    static private BundleInfo _bundle_adarion_1_forest_6  = new BundleInfo("adarion_1_forest_6",  "", "LF_Adarion_1_forest_6");
    static private BundleInfo _bundle_abolo_02            = new BundleInfo("abolo_02",            "", "LF_Abolo_02");
    static private BundleInfo _bundle_akordar_dungeon     = new BundleInfo("akordar_dungeon",     "", "LF_Akordar_dungeon");
    static private BundleInfo _bundle_seaport             = new BundleInfo("seaport",             "", "LF_Seaport");

    /// <summary>
    /// Each "_add1" bundle is only returned together with its base scene bundle by GetLevelBundles.
    /// </summary>
    static private BundleInfo _bundle_adarion_1_forest_4_add1 = new BundleInfo("adarion_1_forest_4_add1", "", "LF_Adarion_1_forest_4_add1");
    static private BundleInfo _bundle_adarion1_forest2_add1   = new BundleInfo("adarion1_forest2_add1",   "", "LF_Adarion1_forest2_add1");
    static private BundleInfo _bundle_beach                   = new BundleInfo("beach",                   "", "LF_Beach");
    static private BundleInfo _bundle_beach_add1              = new BundleInfo("beach_add1",              "", "LF_Beach_add1");
    static private BundleInfo _bundle_aellinia_1_forest_1_add1= new BundleInfo("aellinia_1_forest_1_add1","", "LF_Aellinia_1_forest_1_add1");
    static private BundleInfo _bundle_abolo_02_add1           = new BundleInfo("abolo_02_add1",           "", "LF_Abolo_02_add1");
    static private BundleInfo _bundle_akordar_dungeon_add1    = new BundleInfo("akordar_dungeon_add1",    "", "LF_Akordar_dungeon_add1");
    static private BundleInfo _bundle_adarion_1_forest_6_add1 = new BundleInfo("adarion_1_forest_6_add1", "", "LF_Adarion_1_forest_6_add1");
    static private BundleInfo _bundle_city_add1               = new BundleInfo("city_add1",               "", "LF_City_add1");
    static private BundleInfo _bundle_seaport_add1            = new BundleInfo("seaport_add1",            "", "LF_Seaport_add1");
	
    static private BundleInfo _bundle_acastle_01_siege_01     = new BundleInfo("acastle_01_siege_01",     "", "LF_Acastle_01_siege_01");

    /// <summary>
    /// Unit prefab bundles. UnitsFactory searches "pawns" first for pawns, then "start_creatures",
    /// then "creatures".
    /// </summary>
    static private BundleInfo _bundle_combat = new BundleInfo("combat", "models/combat", "LF_Combat");
    static private BundleInfo _bundle_start_creatures = new BundleInfo("start_creatures", "", "LF_StartCreatures");
    static private BundleInfo _bundle_creatures = new BundleInfo("creatures", "", "LF_Creatures");
    static private BundleInfo _bundle_pawns = new BundleInfo("pawns", "", "");

    static private BundleInfo _bundle_obstacles = new BundleInfo("obstacles", "prefabs/obstacles", "");

    /// <summary>
    /// Builds the full list in a fixed order, so the loader receives bundles in this order.
    /// Resolution variants that do not match the current screen are skipped before queueing.
    /// </summary>
    public void LoadBundles() {
        List<BundleInfo> queueBundles = new List<BundleInfo>();
        queueBundles.Add(_bundle_korean_fonts);

        queueBundles.Add(_bundle_eng);
        queueBundles.Add(_bundle_rus);
        queueBundles.Add(_bundle_fr);
        queueBundles.Add(_bundle_pl);
        queueBundles.Add(_bundle_de);
        queueBundles.Add(_bundle_kr);
        queueBundles.Add(_bundle_misc);
        queueBundles.Add(_bundle_textures);
        queueBundles.Add(_bundle_atlases);
        queueBundles.Add(_bundle_atlases_1280x800);
        queueBundles.Add(_bundle_atlases_n1280x800);
        queueBundles.Add(_bundle_atlases_1024x600);
        queueBundles.Add(_bundle_atlases_n1024x600);
        queueBundles.Add(_bundle_atlases_800x480);
        queueBundles.Add(_bundle_atlases_n800x480);
        queueBundles.Add(_bundle_music_duel_of_the_winds);
        queueBundles.Add(_bundle_music_in_the_heart_of_battle);
        queueBundles.Add(_bundle_music_journey);
        queueBundles.Add(_bundle_music_golem_attack);
        queueBundles.Add(_bundle_music_valley_of_a_thousand_rivers);
        queueBundles.Add(_bundle_start_creatures);
        queueBundles.Add(_bundle_combat);
        queueBundles.Add(_bundle_city);
        queueBundles.Add(_bundle_city_add1);
        queueBundles.Add(_bundle_island_1);
        queueBundles.Add(_bundle_obstacles);
        queueBundles.Add(_bundle_pawns);
        queueBundles.Add(_bundle_creatures);
        queueBundles.Add(_bundle_adarion1_forest2);
        queueBundles.Add(_bundle_aellinia_1_forest_1);
        queueBundles.Add(_bundle_adarion_1_forest_4);
        queueBundles.Add(_bundle_adarion_1_forest_6);
        queueBundles.Add(_bundle_abolo_02);
        queueBundles.Add(_bundle_akordar_dungeon);
        queueBundles.Add(_bundle_seaport);
        queueBundles.Add(_bundle_adarion_1_forest_4_add1);
        queueBundles.Add(_bundle_adarion1_forest2_add1);
        queueBundles.Add(_bundle_aellinia_1_forest_1_add1);
        queueBundles.Add(_bundle_beach);
        queueBundles.Add(_bundle_beach_add1);
        queueBundles.Add(_bundle_abolo_02_add1);
        queueBundles.Add(_bundle_akordar_dungeon_add1);
        queueBundles.Add(_bundle_adarion_1_forest_6_add1);
        queueBundles.Add(_bundle_seaport_add1);
        queueBundles.Add(_bundle_acastle_01_siege_01);

        foreach (var bundleInfo in queueBundles) {
            if (AcceptToQueue(bundleInfo)) {
                _assetsLoader.AddToFisrtQueue(bundleInfo);
            }
        }

        // Called only after every accepted bundle has been added, so loading starts with the
        // complete first queue.
        _assetsLoader.StartLoading();
    }

    public enum LevelType {
        LevelTypeError,
        LevelTypeStartup,
        LevelTypeLocation,
        LevelTypeArena,
        LevelTypeCastle,
    }

    /// <summary>
    /// levelName must not be null, because Equals is called on it. Names not listed here, including
    /// "acastle_01_siege_01", map to LevelTypeError.
    /// </summary>
    public LevelType GetLevelType(String levelName) {
        if (levelName.Equals("startup")) {
            return LevelType.LevelTypeStartup;
        }

        if (levelName == "island_1") {
            return LevelType.LevelTypeLocation;
        }

        if (levelName == "castle") {
            return LevelType.LevelTypeCastle;
        }

        // A name in this list makes GetLevelBundles add the unit and obstacle bundles. It also
        // needs its own branch in GetLevelBundles to get its scene bundle.
        if (levelName == "adarion1_forest2"
           || levelName == "aellinia_1_forest_1"
           || levelName == "adarion_1_forest_4"
           || levelName == "adarion_1_forest_6"
           || levelName == "abolo_02"
           || levelName == "city"
           || levelName == "akordar_dungeon"
           || levelName == "seaport"
           || levelName == "adarion_1_forest_4_add1"
            || levelName == "adarion1_forest2_add1"
            || levelName == "beach"
            || levelName == "beach_add1"
            || levelName == "aellinia_1_forest_1_add1"
            || levelName == "abolo_02_add1"
            || levelName == "akordar_dungeon_add1"
            || levelName == "adarion_1_forest_6_add1"
            || levelName == "city_add1"
            || levelName == "seaport_add1") {
            return LevelType.LevelTypeArena;
        }

        return LevelType.LevelTypeError;
    }

    /// <summary>
    /// Returns the arena unit bundles first and then the level's own bundles, filtered by
    /// resolution. For "city_add1" with tutorial false: start_creatures, obstacles, creatures,
    /// pawns, city, city_add1. With tutorial true the creatures and pawns bundles are left out. An
    /// unknown name yields an empty list.
    /// </summary>
    public List<BundleInfo> GetLevelBundles(String levelName, bool tutorial) {
        Debug.Log("Get Level Bundles for: " + levelName + ", tutorial: " + (tutorial ? "true" : "false"));
        List<BundleInfo> result = new List<BundleInfo>();

        if (GetLevelType(levelName) == LevelType.LevelTypeArena) {
            result.Add(_bundle_start_creatures);
            result.Add(_bundle_obstacles);
            if (!tutorial) {
                result.Add(_bundle_creatures);
                result.Add(_bundle_pawns);
            }
        }

        // Repeats the LoadBundles list minus the unit, obstacle and scene bundles.
        if (levelName.Equals("startup")) {
            result.Add(_bundle_korean_fonts);
            result.Add(_bundle_eng);
            result.Add(_bundle_rus);
            result.Add(_bundle_fr);
            result.Add(_bundle_pl);
            result.Add(_bundle_de);
            result.Add(_bundle_kr);
            result.Add(_bundle_misc);
            result.Add(_bundle_textures);
            result.Add(_bundle_atlases);
            result.Add(_bundle_atlases_1280x800);
            result.Add(_bundle_atlases_n1280x800);
            result.Add(_bundle_atlases_1024x600);
            result.Add(_bundle_atlases_n1024x600);
            result.Add(_bundle_atlases_800x480);
            result.Add(_bundle_atlases_n800x480);
            result.Add(_bundle_music_duel_of_the_winds);
            result.Add(_bundle_music_in_the_heart_of_battle);
            result.Add(_bundle_music_journey);
            result.Add(_bundle_music_golem_attack);
            result.Add(_bundle_music_valley_of_a_thousand_rivers);

            result.Add(_bundle_combat);
        } else if (levelName == "island_1") {
            result.Add(_bundle_island_1);
        } else if (levelName == "adarion1_forest2") {
            result.Add(_bundle_adarion1_forest2);
        } else if (levelName == "aellinia_1_forest_1") {
            result.Add(_bundle_aellinia_1_forest_1);
        } else if (levelName == "adarion_1_forest_4") {
            result.Add(_bundle_adarion_1_forest_4);
        } else if (levelName == "adarion_1_forest_6") {
            result.Add(_bundle_adarion_1_forest_6);
        } else if (levelName == "abolo_02") {
            result.Add(_bundle_abolo_02);
        } else if (levelName == "city") {
            result.Add(_bundle_city);
        } else if (levelName == "akordar_dungeon") {
            result.Add(_bundle_akordar_dungeon);
        } else if (levelName == "seaport") {
            result.Add(_bundle_seaport);
        } else if (levelName == "adarion_1_forest_4_add1") {
            // "_add1" levels return the base scene bundle before their own, so the base is listed
            // first for the loader.
            result.Add(_bundle_adarion_1_forest_4);
            result.Add(_bundle_adarion_1_forest_4_add1);
        } else if (levelName == "adarion1_forest2_add1") {
            result.Add(_bundle_adarion1_forest2);
            result.Add(_bundle_adarion1_forest2_add1);
        } else if (levelName == "beach") {
            result.Add(_bundle_beach);
        } else if (levelName == "beach_add1") {
            result.Add(_bundle_beach);
            result.Add(_bundle_beach_add1);
        } else if (levelName == "aellinia_1_forest_1_add1") {
            result.Add(_bundle_aellinia_1_forest_1);
            result.Add(_bundle_aellinia_1_forest_1_add1);
        } else if (levelName == "abolo_02_add1") {
            result.Add(_bundle_abolo_02);
            result.Add(_bundle_abolo_02_add1);
        } else if (levelName == "akordar_dungeon_add1") {
            result.Add(_bundle_akordar_dungeon);
            result.Add(_bundle_akordar_dungeon_add1);
        } else if (levelName == "adarion_1_forest_6_add1") {
            result.Add(_bundle_adarion_1_forest_6);
            result.Add(_bundle_adarion_1_forest_6_add1);
        } else if (levelName == "city_add1") {
            result.Add(_bundle_city);
            result.Add(_bundle_city_add1);
        } else if (levelName == "seaport_add1") {
            result.Add(_bundle_seaport);
            result.Add(_bundle_seaport_add1);
        } else if (levelName == "acastle_01_siege_01") {
            // This level is not an arena in GetLevelType, so it gets only its scene bundle and no
            // unit or obstacle bundles.
            result.Add(_bundle_acastle_01_siege_01);
        }
        // Uses the same rule as LoadBundles, so the startup list keeps only the atlas variants
        // that suit the current resolution.
        result.RemoveAll(delegate(BundleInfo bundleInfo) {
            return !AcceptToQueue(bundleInfo);
        });

        return result;
    }
}
