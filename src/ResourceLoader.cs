/*
 * Loads XML text assets from Resources paths through ResourcesEx into CStorageFolder trees and
 * caches them in static folders, one per kind of data. Each getter first looks up its folder by
 * name in its cache. On a miss, it loads through loadData and _loadDataHelper, which add the new
 * folder to that cache, and then returns a named child such as "root" or "groups". LoadFromXML
 * parses one asset and deserializes it either into the given folder or into a fresh child of it.
 * Locations have their own path scheme and keep arena and adventure entries in separate caches.
 */
using System;
using System.IO;
using System.Xml;

using UnityEngine;

using Storage;


using Common.Logger;

public static class ResourceLoader
{
    private static readonly Logger _log = Logger.get(typeof(ResourceLoader));
    /// <summary>
    /// Resources-relative root for location XML, with the adventure and arena subfolders below it.
    /// </summary>
    private const string _locationDataPath = "data/locations/";
    private const string _adventureFolderName = "adventure";
    private const string _arenaFolderName = "arena";
    private const string CAMERA_ANIM_OF_DEATH_FILENAME = "camera_anim_of_death_data";

    /// <summary>
    /// Static caches that each getter searches by name before loading; the static constructor
    /// creates all of them.
    /// </summary>
    private static CStorageFolder _locationData = null;
    private static CStorageFolder _arenaLocationData = null;
    private static CStorageFolder _abiltyData = null;
    private static CStorageFolder _runesData = null;
    private static CStorageFolder _placeTemplData = null;
    private static CStorageFolder _armyUnitsData = null;
    private static CStorageFolder _itemCollectionTemplates = null;
    private static CStorageFolder _itemCollectionGroups = null;
    private static CStorageFolder _pawnsGroupData = null;
    private static CStorageFolder _cameraAnimOfDeathData = null;

    static ResourceLoader()
    {
        _locationData = new CStorageFolder();
        _arenaLocationData = new CStorageFolder();
        _abiltyData = new CStorageFolder();
        _runesData = new CStorageFolder();
        _placeTemplData = new CStorageFolder();
        _armyUnitsData = new CStorageFolder();
        _cameraAnimOfDeathData = new CStorageFolder();
        _itemCollectionTemplates = new CStorageFolder();
        _itemCollectionGroups = new CStorageFolder();
        _pawnsGroupData = new CStorageFolder();
    }

    private static CStorageFolder _loadLocationData(string name, bool isArena)
    {
        // For name "forest" and isArena false, the path is "data/locations/adventure/forest", and
        // the result is cached in _locationData.
        string path = _locationDataPath + (isArena? _arenaFolderName : _adventureFolderName) + "/" + name;
        return _loadDataHelper(path, name, isArena ? _arenaLocationData : _locationData, addRoot: true, rootFilename: false);
    }

    private static CStorageFolder _loadDataHelper(string path, string name
                                                    ,CStorageFolder folder, bool addRoot, bool rootFilename)
    {
        CStorageFolder data = null;

        TextAsset[] textAssets = ResourcesEx.LoadAll<TextAsset>(path);
        foreach(TextAsset textAsset in textAssets)
        {
            // The named folder is created on the first asset only, so a path with no text assets
            // returns null and leaves the cache unchanged, which lets a later call try again.
            if (data == null)
            {
                data = new CStorageFolder(name);
                if (folder != null)
                {
                    folder.AddItem(data);
                }
            }
            // Every asset found under the path is deserialized into the same named folder.
            LoadFromXML(data, textAsset, addRoot, rootFilename);
        }

        return data;
    }

    public static void LoadFromXML(CStorageFolder fld, TextAsset textAsset, bool addRoot, bool rootFilename)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(textAsset.text);
        XmlNode root = doc.FirstChild;
        // The node after the document's first top-level node is deserialized, so when an XML
        // declaration is present it is the node that gets skipped.
        root = root.NextSibling;

        var tmpFld = fld;
        // With addRoot, each asset gets its own new child folder, so several assets under one path
        // end up as sibling subfolders instead of merging into fld.
        if (addRoot)
        {
            var folder = new CStorageFolder();
            fld.AddItem(folder);
            tmpFld = folder;
        }
        // A failed Deserialize only logs; the partly filled folder stays in the tree.
        if (! tmpFld.Deserialize(root))
        {
            Debug.LogError("ModuleCore._loadData: Error loading " + textAsset.name);
        }

        // With rootFilename, the target folder takes the asset's name.
        if (rootFilename == true)
        {
            tmpFld.Name = textAsset.name;
        }
    }

    public static CStorageFolder getLocationData(string name, bool isArena)
    {
        CStorageFolder data = null;
        // Arena and adventure locations are cached in separate folders, so the same name may be
        // used by both.
        CStorageFolder cache = isArena ? _arenaLocationData : _locationData;
        if (cache != null)
        {
            data = cache.GetFolder(name);
        }

        if (data == null)
        {
            // On a miss the location is loaded and added to the same cache that was searched, so
            // the next call for this name and mode finds it.
            data = _loadLocationData(name, isArena);
        }
        return data;
    }

    /// <summary>
    /// Загружает все adventure-локации из папки Resources/data/locations/adventure
    /// и добавляет их в контейнер _locationData
    /// </summary>
    public static CStorageFolder loadAllAdventureLocations()
    {
        if (_locationData == null)
        {
            return _locationData;
        }

        TextAsset[] textAssets = ResourcesEx.LoadAll<TextAsset>(_locationDataPath + _adventureFolderName);
        foreach (TextAsset textAsset in textAssets)
        {
            string fileName = textAsset.name;
            // The location name is the asset name up to its first dot, e.g. "forest.xml" gives
            // "forest". A name with no dot is used whole. A name starting with a dot gives
            // an empty name and is skipped.
            int dotIndex = fileName.IndexOf(".");
            string name = dotIndex < 0 ? fileName : fileName.Substring(0, dotIndex);
            if (string.IsNullOrEmpty(name))
            {
                continue;
            }

            CStorageFolder data = null;
            if (_locationData != null)
            {
                // An existing folder for this name is reused, and the asset is added to it as a
                // new child.
                data = _locationData.GetFolder(name);
            }

            if (data == null)
            {
                data = new CStorageFolder(name);
                _locationData.AddItem(data);
            }
            LoadFromXML(data, textAsset, addRoot: true, rootFilename: false);
        }

        return _locationData;
    }

    public static CStorageFolder getAbilityData()
    {
        // The getters below share one pattern and differ only in cache, name and the child they
        // return: look up the named folder, load it on a miss, then return that child.
        _log.Assert(_abiltyData != null, "ResourceLoader.getAbilityData(): folder '_abiltyData' can't be null");
        CStorageFolder data = _abiltyData.GetFolder("abilities");

        if (data == null)
        {
            data = loadData("abilities", _abiltyData, addRoot: true, rootFilename: false);
            _log.Assert(data != null, "ResourceLoader.getAbilityData(): Invalid loading Abilities data.");
        }

        return (CStorageFolder)data.GetItem("root");
    }

    public static CStorageFolder getRunesData()
    {
        _log.Assert(_runesData != null, "ResourceLoader.getRunesData(): folder '_runesData' can't be null");
        // "runes.xml" becomes "runes", which is both the cache key and the name under "data/".
        string runesFileName = Path.GetFileNameWithoutExtension(Runes.RuneManager.runesFileName);
        CStorageFolder data = _runesData.GetFolder(runesFileName);

        if (data == null)
        {
            data = loadData(runesFileName, _runesData, addRoot: true, rootFilename: false);
            _log.Assert(data != null, "ResourceLoader.getRunesData(): Invalid loading runes data.");
        }

        return (CStorageFolder)data.GetItem("root");
    }

    public static CStorageFolder getPawnGroupsFolder()
    {
        _log.Assert(_pawnsGroupData != null, "ResourceLoader.getPawnGroupsFolder(): folder '_pawnsGroupData' can't be null");
        CStorageFolder data = _pawnsGroupData.GetFolder("pawn_groups");

        if (data == null)
        {
            data = loadData("pawn_groups", _pawnsGroupData, addRoot: true, rootFilename: false);
            _log.Assert(data != null, "ResourceLoader.getPawnGroupsFolder(): Invalid loading pawns group data.");
        }

        return (CStorageFolder)data.GetItem("groups");
    }

    public static CStorageFolder getItemCollectionTemplates()
    {
        // This gives "item_collection_templates", used as the cache key and as the path
        // "data/item_collection_templates".
        string folderName = Path.GetFileNameWithoutExtension("item_collection_templates.xml");
        _log.Assert(_itemCollectionTemplates != null, "ResourceLoader.getItemCollectionTemplates(): folder '_itemCollectionTemplates' can't be null");
        CStorageFolder data = _itemCollectionTemplates.GetFolder(folderName);

        if (data == null)
        {
            data = loadData(folderName, _itemCollectionTemplates, addRoot: true, rootFilename: false);
            _log.Assert(data != null, "ResourceLoader.getItemCollectionTemplates(): Invalid loading 'item collection templates' data.");
        }

        return (CStorageFolder)data.GetItem("root");
    }

    public static CStorageFolder getItemCollectionsGroups()
    {
        string folderName = Path.GetFileNameWithoutExtension("item_collection_groups.xml");
        _log.Assert(_itemCollectionGroups != null, "ResourceLoader.getItemCollectionsGroups(): folder '_itemCollectionTemplates' can't be null");
        CStorageFolder data = _itemCollectionGroups.GetFolder(folderName);

        if (data == null)
        {
            data = loadData(folderName, _itemCollectionGroups, addRoot: true, rootFilename: false);
            _log.Assert(data != null, "ResourceLoader.getItemCollectionsGroups(): Invalid loading 'item collection groups' data.");
        }

        return (CStorageFolder)data.GetItem("groups");
    }

    public static CStorageFolder getPlaceTemplateData()
    {
        _log.Assert(_placeTemplData != null, "folder '_dynRngData' can't be null");
        CStorageFolder data = _placeTemplData.GetFolder("abilityTemplates");

        if(data == null)
        {
            data = loadData("abilityTemplates", _placeTemplData, addRoot: true, rootFilename: false);
            _log.Assert(data != null, "Invalid loading dynamyc ranges data.");
        }

        return (CStorageFolder)data.GetItem("templates");
    }

    public static CStorageFolder getArmyUnitData()
    {
        _log.Assert(_armyUnitsData != null, "folder '_armyUnitsData' can't be null");
        CStorageFolder data = _armyUnitsData.GetFolder("army_units");

        if(data == null)
        {
            data = loadData("army_units", _armyUnitsData, addRoot: true, rootFilename: false);
            _log.Assert(data != null, "Invalid loading army units data.");
        }

        return (CStorageFolder)data.GetItem("units");
    }

    public static CStorageFolder getCameraAnimOfDeathInfo()
    {
        _log.Assert(_cameraAnimOfDeathData != null, "folder '_cameraAnimOfDeathData' can't be null");
        CStorageFolder data = _cameraAnimOfDeathData.GetFolder(CAMERA_ANIM_OF_DEATH_FILENAME);

        if(data == null)
        {
            data = loadData(CAMERA_ANIM_OF_DEATH_FILENAME, _cameraAnimOfDeathData, addRoot: true, rootFilename: false);
            _log.Assert(data != null, "Invalid loading camera animation of death data.");
        }

        return (CStorageFolder)data.GetItem("ignore_anim_list");
    }

    public static CStorageFolder getBattleAiData()
    {
        // Always returns null.
        return null;
    }

    public static CStorageFolder getGroupUnitsData()
    {
        // No cache folder is passed, so each call reads the assets again; the whole loaded folder
        // is returned, not a child.
        var data = loadData("groups", null, true, false);
        if (data == null)
        {
            _log.ErrorA("Invalid loading groups units data.");
            return null;
        }
        return data;
    }

    public static CStorageFolder loadData(string name, CStorageFolder folder = null, bool addRoot = false, bool rootFilename = false)
    {
        // loadData("army_units") looks up the path "data/army_units"; with folder null, the result
        // is not stored in any cache.
        string path = "data/" + name;
        return _loadDataHelper(path, name, folder, addRoot, rootFilename);
    }
}
