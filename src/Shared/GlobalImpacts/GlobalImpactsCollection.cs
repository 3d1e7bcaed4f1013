/*
 * A registry of global buffs and licenses keyed by a short id, with a static accessor to the most
 * recently built instance. The constructor records one factory per buff type. loadAllData runs the
 * factories in that order, initialises each new object from a storage folder or a path, and stores
 * it under its globalImpactId. Lookups take a uint whose high 16 bits are that id and whose low 16
 * bits are a level. createImpact and prolongateImpact forward to the matching buff, or log a
 * warning and return null or false.
 */
using System.Collections.Generic;
using static SharedTypes.GlobalImpacts;
using Storage;
using Loot;
using Shared.GlobalImpacts.GlobalBuffs;

namespace Shared.GlobalImpacts {
public class GlobalImpactsCollection {

    private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(GlobalImpactsCollection));

    private static GlobalImpactsCollection _singleton = null;

    /// <summary>
    /// Each construction replaces the singleton, so `the` returns whichever instance was built
    /// last, and null before any has been built.
    /// </summary>
    public GlobalImpactsCollection() {

        _singleton = this;
        _factory.Add(GlobalBuffMobilization.Instance);
        _factory.Add(LicenseMegafone.Instance);
        _factory.Add(LicenseArmyInspector.Instance);
        _factory.Add(LicenseViewHealthInBattle.Instance);
        _factory.Add(LicenseAuraCommander.Instance);
        _factory.Add(LicenseTradingStamp.Instance);
        _factory.Add(LicenseFriendlyNeighbour.Instance);
        _factory.Add(LicensePathfinder.Instance);
        _factory.Add(LicenseStrategist.Instance);
        _factory.Add(LicenseTutorialBattle.Instance);
        _factory.Add(LicenseNullExperience.Instance);
        _factory.Add(LicenseTesterWanderer.Instance);
        _factory.Add(LicensePremiumAccount.Instance);
    }

    public static GlobalImpactsCollection the {
        get {
            return _singleton;
        }
    }

    /// <summary>
    /// The dictionary is filled only by loadAllData. Dictionary.Add throws ArgumentException on a
    /// repeated id, so this happens if the same collection is loaded twice or two buffs share an
    /// id.
    /// </summary>
    private Dictionary<short, GlobalImpactBase> _dictOfGlobalImpacts = new Dictionary<short, GlobalImpactBase>(1024);
    private List<GlobalImpactInstance> _factory = new List<GlobalImpactInstance>();

    internal bool loadAllData(CStorageFolder _buffsData) {

        // Loading stops at the first buff that fails. Buffs loaded before it stay in the
        // dictionary, and the later ones are not loaded.
        foreach (GlobalImpactInstance objImpactFabric in _factory) {
            if (!_loadGlobalImpactData(_buffsData, objImpactFabric(), true)) {
                _log.Error("Failed to load global impact data");
                return false;
            }
        }

        return true;
    }

    public bool loadAllData(string dataPath) {

        foreach (GlobalImpactInstance objImpactFabric in _factory) {
            if (!_loadGlobalImpactData(dataPath, objImpactFabric(), true)) {
                _log.Error("Failed to load global impact data");
                return false;
            }
        }

        return true;
    }

    private bool _addImpact(GlobalImpactBase objImpact) {
       
        _dictOfGlobalImpacts.Add(objImpact.globalImpactId, objImpact);
        return true;
    }

    private bool _loadGlobalImpactData(string dataPath, GlobalImpactBase objImpact, bool isFolder) {

        bool bResult = objImpact.initFromFile(dataPath, isFolder);

        if (bResult) {
            _addImpact(objImpact);
        } else {
            _log.ErrorA("Failed to load global impact data for object: {0}", objImpact);
        }

        return bResult;
    }
    private bool _loadGlobalImpactData(Storage.CStorageFolder data, GlobalImpactBase objImpact, bool isFolder) {

        bool bResult = objImpact.initFromStorageFolder(data, isFolder);

        if (bResult) {
            _addImpact(objImpact);
        } else {
            _log.ErrorA("Failed to load global impact data for object: {0}", objImpact);
        }

        return bResult;
    }

    public GlobalImpactBase getGlobalImpact(uint impactId) {

        GlobalImpactBase result = null;
        // For uid 0x00050003 the key is 5; the level half is not used here and is left to the buff
        // itself.
        short ImpactKey = (short)(impactId >> 16);
        if (_dictOfGlobalImpacts.TryGetValue(ImpactKey, out result)) {
        }

        return result;
    }

    public GlobalImpactDescription createImpact(uint uid) {

        GlobalImpactBase findedImpact = getGlobalImpact(uid);
        if (findedImpact != null) {

            return findedImpact.createImpact(uid);
        }

        _log.Warn("Cant create license {0}", uid);
        return null;
    }

    public bool prolongateImpact(GlobalImpactDescription impact, int extraTime, bool forceReduce) {

        GlobalImpactBase findedImpact = getGlobalImpact(impact.impactId);

        if (findedImpact != null) {

            return findedImpact.prolongateImpact(impact, extraTime, forceReduce);
        }

        _log.Warn("Cant create impact {0}", impact.impactId);
        return false;
    }


    /// <summary>
    /// Packs the id into the high 16 bits and the level into the low ones. Id 5 with level 3 gives
    /// 327683, which getGlobalImpact maps back to id 5 and the buff getters to level 3.
    /// </summary>
    public static uint getImpactUidByIdAndLvl(short id, short lvl) {

        return (uint)((id << 16) + lvl);
    }

    public static uint getImpactUidByIdAndLvl(GlobalImpactsIds impactId, short lvl) {

        return getImpactUidByIdAndLvl((short)impactId, lvl);
    }
}



}
