/*
 * Describes one castle structure type: battle pawn settings, an optional production config,
 * production slots and a per-level upgrade list, all loaded from and saved to a storage folder.
 * getProductionData combines these with a CastleStructure's upgrade level and production type. It
 * folds the upgrade coefficients up to that level, applies them to private clones of the slots,
 * and then looks up the matching production type and resource items. isValidProductionType guards
 * the production type id. checkData validates the whole loaded description and logs what fails.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using Storage;
using SharedTypes;

namespace Castle
{
    public class StructureDescription : IDeserialisable, IUid
    {
        /// <summary>
        /// productionConfig, _slots and _upgrades stay null until Deserialize runs, so every count
        /// property reports 0 before loading.
        /// </summary>
        public StructureDescription()
        {
            structureType = CastleStructureType.Unknown;
            countBattlePawns = 0;
            isLockable = false;
            isBattlePawn = false;
            productionTypes = 0;
            resourceTypes = 0;
        }

        private static readonly Logger _log = Logger.get(typeof(StructureDescription));

        /// <summary>
        /// Accepts only a structure of this type whose productionTypeId fits productionTypes. With
        /// productionTypes 3, ids 0 to 2 pass while -1 and 3 fail. With productionTypes 0, any
        /// negative id passes and 0 fails. A null or other-typed structure returns false without
        /// logging.
        /// </summary>
        internal bool isValidProductionType(CastleStructure castleStructure)
        {
            if (castleStructure == null || castleStructure.structureType != structureType)
                return false;

            if ((castleStructure.productionTypeId < 0 && productionTypes > 0) ||
                (castleStructure.productionTypeId >= 0 && castleStructure.productionTypeId >= productionTypes))
            {
                _log.Error("Structure production type is corrupted, structureType = {0}, productionTypeId = {1}, expectet value [0..{2}]",
                                castleStructure.structureType, castleStructure.productionTypeId, (productionTypes - 1));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fills the three ref arguments for a structure of this type; the first two early returns
        /// leave them as the caller passed them. The slots come back as fresh clones, each value
        /// scaled by the cumulative coefficients for the structure's upgrade level, so the stored
        /// _slots never change.
        /// </summary>
        internal void getProductionData(CastleStructure castleStructure,
                                        ref Dictionary<uint, ProductionSlotDescription> prodSlots,
                                        ref ProductionTypeDescription productionDesc,
                                        ref Dictionary<uint, ResourceItemDescription> resourceItems)
        {
            if (castleStructure == null || castleStructure.structureType != structureType)
                return;

            // Params are null only when there is no upgrade list; with no slots there is nothing
            // to scale.
            var productionParams = getCumulativeProductionParams(castleStructure.upgradeLevel);
            if (productionParams == null || slotsCount == 0)
                return;

            // clone _slots
            prodSlots = _cloneSlotsData();
            if (prodSlots == null)
                return;

            // modify cloned _slots
            foreach (var item in prodSlots)
            {
                // Math.Round rounds halves to even: a coefficient of 1.25 on a value of 10 gives
                // 12.5, stored as 12, while 1.5 on 5 gives 7.5, stored as 8. The next two lines
                // round the same way.
                item.Value.productionValue = (int)System.Math.Round(productionParams.productionValue_Coeff * item.Value.productionValue);

                item.Value.startProductionCost_WP = (int)System.Math.Round(productionParams.startProductionCost_Coeff * item.Value.startProductionCost_WP);

                item.Value.productionTime = (int)System.Math.Round(productionParams.productionTime_Coeff * item.Value.productionTime);
            }

            // productionDesc is always overwritten, with null when getProductionResources rejects
            // the structure or finds no type. resourceItems changes only if that call gets past
            // its config checks.
            productionDesc = getProductionResources(castleStructure, ref resourceItems);
        }
        
        /// <summary>
        /// Requires the config to hold exactly productionTypes entries and a resource item map. It
        /// then points resourceItems at the config's own dictionary rather than a copy, so changes
        /// made through it alter this description. The production type is looked up by
        /// productionTypeId cast to uint, so -1 becomes 4294967295 and finds nothing unless that
        /// key exists; the result is then null.
        /// </summary>
        public ProductionTypeDescription getProductionResources(CastleStructure castleStructure, ref Dictionary<uint, ResourceItemDescription> resourceItems)
        {
            if (castleStructure == null || castleStructure.structureType != structureType)
                return null;

            if (productionConfig == null || productionConfigCount == 0 || productionConfigCount != productionTypes)
                return null;

            if (productionConfig.resourceItems == null)
                return null;
            resourceItems = productionConfig.resourceItems;

            ProductionTypeDescription res = null;
            productionConfig.productionTypeConfig.TryGetValue((uint)castleStructure.productionTypeId, out res);
            return res;
        }
        
        /// <summary>
        /// Maps the three producing structure types to the resource they yield; every other type
        /// yields None.
        /// </summary>
        public CastleStructureResource getProductionResourceType()
        { 
            switch(structureType)
            {
            case CastleStructureType.Sanctuary:
                return CastleStructureResource.Stamina;
            case CastleStructureType.Factory:
                return CastleStructureResource.Sphere;
            case CastleStructureType.Mine:
                return CastleStructureResource.Gold;

            default:
                return CastleStructureResource.None;
            }
        }
        /// <summary>
        /// checkData requires an upgrade entry under this level and walks the upgrade keys upward
        /// from it.
        /// </summary>
        public static int defaultUpgradeLevel { get { return 1; } }

        public int upgradesCount { get { return _upgrades == null ? 0 : _upgrades.Count; } }
        public int slotsCount { get { return _slots == null ? 0 : _slots.Count; } }
        /// <summary>
        /// Counts production type entries and treats a missing config or dictionary as 0; checkData
        /// compares this count against productionTypes.
        /// </summary>
        public int productionConfigCount { get { return productionConfig == null || productionConfig.productionTypeConfig == null ? 0 : productionConfig.productionTypeConfig.Count; } }
        public int resourceItemsCount { get { return productionConfig == null || productionConfig.resourceItems == null ? 0 : productionConfig.resourceItems.Count; } }

        /// <summary>
        /// Returns the upgrade stored under the given level, or null when there is no upgrade list
        /// or no such level. A negative level wraps on the cast to uint.
        /// </summary>
        public StructureUpgradeDescription getUpgradeDesc(int upgradeLevel)
        {
            if (_upgrades == null)
                return null;

            StructureUpgradeDescription res = null;
            _upgrades.TryGetValue((uint)upgradeLevel, out res);

            return res;
        }

        /// <summary>
        /// Starts from a new ProductionParams and lets each upgrade at or below the given level
        /// fold its own params into it through getCumulativeParams, skipping levels that have no
        /// params. The uint key and int level are compared as long, so a level of 0 or below
        /// matches nothing and returns the untouched new object. Only a missing upgrade list gives
        /// null.
        /// </summary>
        public ProductionParams getCumulativeProductionParams(int upgradeLevel)
        {
            if (_upgrades == null)
                return null;

            ProductionParams res = new ProductionParams();
            foreach (var item in _upgrades)
            {
                if (item.Value.productionParams != null &&
                    item.Key <= upgradeLevel)
                {
                    item.Value.productionParams.getCumulativeParams(res);
                }
            }
            return res;
        }

        /// <summary>
        /// Returns the stored slot itself, so changes to it affect this description, unlike changes
        /// to the clones that getProductionData hands out.
        /// </summary>
        public ProductionSlotDescription getSlotDescription(int slotId)
        {
            if (_slots == null)
                return null;

            ProductionSlotDescription res = null;
            _slots.TryGetValue((uint)slotId, out res);
            return res;
        }

        /// <summary>
        /// Builds a new dictionary with the same keys and a Clone of each slot, sized up front to
        /// slotsCount. Returns null when there are no slots.
        /// </summary>
        private Dictionary<uint, ProductionSlotDescription> _cloneSlotsData()
        {
            if (slotsCount == 0)
                return null;

            Dictionary<uint, ProductionSlotDescription> res = new Dictionary<uint, ProductionSlotDescription>(slotsCount);

            foreach (var item in _slots)
            {
                res.Add(item.Key, item.Value.Clone());
            }

            return res;
        }

        public CastleStructureType structureType { get; private set; }
        public int countBattlePawns { get; private set; }
        public bool isLockable { get; private set; }
        public bool isBattlePawn { get; private set; }
        public int productionTypes { get; private set; }
        public int resourceTypes { get; private set; }
        /// <summary>
        /// Stays null unless the source folder had a production config subfolder; the count
        /// properties and checkData treat null as no production.
        /// </summary>
        public ProductionDescription productionConfig { get; private set; }
        /// <summary>
        /// checkData expects slot keys to run 0 to count minus 1, and upgrade keys to start at
        /// defaultUpgradeLevel and rise by 1.
        /// </summary>
        private Dictionary<uint, ProductionSlotDescription> _slots { get; set; }
        private Dictionary<uint, StructureUpgradeDescription> _upgrades { get; set; }

        public int productionSlotsCount { get { return _slots == null ? 0 : _slots.Count; } }
        
        /// <summary>
        /// Each scalar falls back to a default when its item is absent: Unknown for the type, and 0
        /// or false for the rest. productionConfig is created only when its subfolder exists, while
        /// slots and upgrades are handed to InfoDictionaryLoader whatever GetFolder returns.
        /// </summary>
        public virtual void Deserialize(CStorageFolder from, params object[] parameters)
        {
            structureType =  (CastleStructureType)from.GetItemAsInt(SD_TYPE, (int)CastleStructureType.Unknown);
            countBattlePawns =             from.GetItemAsInt(SD_BATTLE_PAWNS_COUNT, 0);
            isLockable =              0 != from.GetItemAsInt(SD_IS_LOCKABLE, 0);
            isBattlePawn =            0 != from.GetItemAsInt(SD_IS_BATTLE_PAWN, 0);
            productionTypes =              from.GetItemAsInt(SD_PRODUCTION_TYPES, 0);
            resourceTypes =                from.GetItemAsInt(SD_RESOURCE_TYPES, 0);

            // load production config
            var fld = from.GetFolder(SD_PRODUCTION_CONFIG);
            if(fld != null)
            {
                productionConfig = new ProductionDescription();
                productionConfig.Deserialize(fld, parameters);
            }
            // load production slots
            _slots = InfoDictionaryLoader<ProductionSlotDescription>.Load(from.GetFolder(SD_PRODUCTION_SLOTS));
            // load upgrades
            _upgrades = InfoDictionaryLoader<StructureUpgradeDescription>.Load(from.GetFolder(SD_UPGRADES));
        }

        /// <summary>
        /// Booleans are written as 1 or 0 to match the non-zero test in Deserialize. The production
        /// config folder is written only when one exists, so a description loaded without one is
        /// saved without one.
        /// </summary>
        public virtual void Serialize(CStorageFolder to, params object[] parameters)
        {
            to.AddItem(new CStorageInt(SD_TYPE, (int)structureType));
            to.AddItem(new CStorageInt(SD_BATTLE_PAWNS_COUNT, countBattlePawns));
            to.AddItem(new CStorageInt(SD_IS_LOCKABLE, isLockable ? 1 : 0));
            to.AddItem(new CStorageInt(SD_IS_BATTLE_PAWN, isBattlePawn ? 1 : 0));
            to.AddItem(new CStorageInt(SD_PRODUCTION_TYPES, productionTypes));
            to.AddItem(new CStorageInt(SD_RESOURCE_TYPES, resourceTypes));

            // save production config
            if(productionConfig != null)
            {
                var fld = new CStorageFolder(SD_PRODUCTION_CONFIG);
                productionConfig.Serialize(fld, parameters);
                to.AddItem(fld);
            }

            // save production slots
            InfoDictionaryLoader<ProductionSlotDescription>.Save(_slots, SD_PRODUCTION_SLOTS, string.Empty, to);
            // save upgrades
            InfoDictionaryLoader<StructureUpgradeDescription>.Save(_upgrades, SD_UPGRADES, string.Empty, to);
        }

        public uint getUid()
        {
            return (uint)structureType;
        }

        const string SD_TYPE              = "type";
        const string SD_BATTLE_PAWNS_COUNT= "countBattlePawns";
        const string SD_IS_LOCKABLE       = "isLockable";
        const string SD_IS_BATTLE_PAWN    = "isBattlePawn";
        const string SD_PRODUCTION_TYPES  = "productionTypes";
        const string SD_RESOURCE_TYPES    = "resourceTypes";
        const string SD_PRODUCTION_CONFIG = "productionConfig";
        const string SD_PRODUCTION_SLOTS  = "productionSlots";
        const string SD_UPGRADES          = "upgrades";

        /// <summary>
        /// Returns true only when every rule below holds; each check except the last returns false
        /// at its first failure, after logging it. build_order may be null, which skips the
        /// zero-cost rule for level 1.
        /// </summary>
        public bool checkData(List<BuildOrder> build_order)
        {
            // check structure type
            if (structureType <= CastleStructureType.Unknown ||
                structureType >= CastleStructureType.Count)
            {
                // Only values strictly between Unknown and Count pass.
                _log.ErrorA("Unknown structure type {0}", structureType);
                return false;
            }
            // check structure pawn config
            if ((isBattlePawn && countBattlePawns <= 0) ||
                (!isBattlePawn && countBattlePawns > 0))
            {
                // A battle pawn needs a positive countBattlePawns, and any other structure needs a
                // count of 0 or below. A pawn with count 0 fails, and so does a non-pawn with
                // count 2.
                _log.ErrorA("Incorrect battle pawn config. Structure type {0}, isBattlePawn = {1}, countBattlePawns = {2}",
                            structureType, isBattlePawn, countBattlePawns);
                return false;
            }
            // check upgrades
            if (_upgrades == null || _upgrades.Count == 0)
            {
                _log.ErrorA("Empty structure upgrade list. Structure type {0}", structureType);
                return false;
            }
            // Level 1 must exist with a non-null entry before the cost rule and the level walk
            // below can run.
            StructureUpgradeDescription upgradeDesc = null;
            uint upgradeLevel = (uint)defaultUpgradeLevel;

            // check default upgrade level
            if (!_upgrades.TryGetValue(upgradeLevel, out upgradeDesc) ||
                upgradeDesc == null)
            {
                _log.ErrorA("Default [{0}] upgrade not exist. Structure type {1}", upgradeLevel, structureType);
                return false;
            }
            
            // cost of default upgrade level must be greater than 0 or must be default structure for build order
            if (upgradeDesc.upgradeCost_WP == 0 && build_order != null)
            {
                // A level-1 cost of 0 is allowed only when the first BuildOrder of the same type
                // has isDefault set. With no BuildOrder of this type the flag stays false and the
                // check fails.
                bool isDefaultBuildOrder = false;
                foreach (var item in build_order)
                {
                    if (item.structureType == structureType)
                    {
                        isDefaultBuildOrder = item.isDefault;
                        break;
                    }
                }
                if (!isDefaultBuildOrder)
                {
                    _log.ErrorA("Upgrade cost is 0 for 1-st upgrade level for non-default structure {0}", structureType);
                    return false;
                }
            }

            // Walks the upgrades in the dictionary's enumeration order and expects keys 1, 2, 3
            // and so on, one step per entry. Keys {1, 2, 4} fail on the third entry, which
            // expected 3.
            foreach (KeyValuePair<uint, StructureUpgradeDescription> item in _upgrades)
            {
                uint _upgradeLevel = item.Key;
                StructureUpgradeDescription _upgradeDesc = item.Value;

                if (_upgradeLevel != upgradeLevel)
                {
                    _log.ErrorA("Expected upgrade level [{0}] not found. Structure type {1}", upgradeLevel, structureType);
                    return false;
                }

                // check upgrade params
                if (_upgradeDesc.productionParams != null)
                {
                    // check dividends
                    if (_upgradeDesc.productionParams.productionTime_Coeff <= 0.0)
                    {
                        // Each of the three coefficients must be strictly greater than 0.0;
                        // exactly 0.0 fails.
                        _log.ErrorA("Incorrect upgrade parameter 'productionParams.productionTime_Coeff'. It must be >= 0.0, upgrade level = {0}, structure type {1}",
                                    upgradeLevel, structureType);
                        return false;
                    }
                    if (_upgradeDesc.productionParams.startProductionCost_Coeff <= 0.0)
                    {
                        _log.ErrorA("Incorrect upgrade parameter 'productionParams.startProductionCost_Coeff'. It must be >= 0.0, upgrade level = {0}, structure type {1}",
                                    upgradeLevel, structureType);
                        return false;
                    }
                    if (_upgradeDesc.productionParams.productionValue_Coeff <= 0.0)
                    {
                        _log.ErrorA("Incorrect upgrade parameter 'productionParams.productionValue_Coeff'. It must be >= 0.0, upgrade level = {0}, structure type {1}",
                                    upgradeLevel, structureType);
                        return false;
                    }
                }

                // check battle params
                if (_upgradeDesc.battleParams != null)
                {
                    if (_upgradeDesc.battleParams.structDamage_Min < 0 ||
                        _upgradeDesc.battleParams.structDamage_Max < 0 ||
                        _upgradeDesc.battleParams.structDamage_Min > _upgradeDesc.battleParams.structDamage_Max)
                    {
                        // Both damage bounds must be 0 or more, with the minimum not above the
                        // maximum; min 5 with max 3 fails.
                        _log.ErrorA("Incorrect battle params. upgrade level = {0}, structure type {1}",
                                    upgradeLevel, structureType);
                        return false;
                    }
                }
                upgradeLevel++;
            }

            // check production
            if (productionTypes != productionConfigCount)
            {
                // A missing config or dictionary counts as 0 entries, so a structure with
                // productionTypes 0 passes here without any config.
                _log.ErrorA("Incorrect production config. Count of production types {0} must be equal of config count {1}. Structure type {2}",
                            productionTypes, productionConfigCount, structureType);
                return false;
            }
            if ((productionTypes > 0 && resourceTypes == 0) ||
                (productionTypes == 0 && resourceTypes > 0))
            {
                // The two counts must be both zero or both non-zero: 2 and 0 fails, while 0 and 0
                // passes.
                _log.ErrorA("Incorrect production config. ProductionTypes {0} and resourceTypes {1} must be either equal 0 or not equal 0 both. Structure type {2}",
                            productionTypes, resourceTypes, structureType);
                return false;
            }
            // The checks below run only when a config was loaded. Without one, the equality above
            // has already forced productionTypes to 0, and with it resourceTypes.
            if (productionConfig != null)
            {
                // base checks
                if (productionConfig.productionTypeConfig == null || productionConfigCount == 0)
                {
                    _log.ErrorA("Incorrect production config - empty production type config. Structure type {0}", structureType);
                    return false;
                }
                if (productionConfig.resourceItems == null || resourceItemsCount == 0)
                {
                    _log.ErrorA("Incorrect production config - empty resource items config. Structure type {0}", structureType);
                    return false;
                }

                // Resource item keys must run 0, 1, 2 and so on in enumeration order, and each
                // item needs a non-zero itemID.
                uint expectedResTypeId_0 = 0;
                foreach (KeyValuePair<uint, ResourceItemDescription> item in productionConfig.resourceItems)
                {
                    uint _resTypeId = item.Key;
                    ResourceItemDescription _resItem = item.Value;

                    if (expectedResTypeId_0 != _resTypeId)
                    {
                        _log.ErrorA("Expected resourceTypeId [{0}] not found. Structure type {1}", expectedResTypeId_0 , structureType);
                        return false;
                    }
                    if(_resItem.itemID == 0)
                    {
                        _log.ErrorA("Resource item [{0}]. Structure type {1}, resourceTypeId = {2}", _resItem.itemID, structureType, _resTypeId);
                        return false;
                    }
                    expectedResTypeId_0 ++;
                }

                // check production config
                uint expectedProdTypeId = 0;
                // Each production type must list exactly resourceTypes resources, have a
                // valueDeviation in [0, 1] inclusive, and carry a key equal to its position
                // counted from 0. Its own resource keys must also run from 0, each with a
                // productionWeight of 0 or more.
                foreach (KeyValuePair<uint, ProductionTypeDescription> item in productionConfig.productionTypeConfig)
                {
                    uint _prodTypeId = item.Key;
                    ProductionTypeDescription _prodType = item.Value;

                    if (_prodType.resources == null || _prodType.resources.Count != resourceTypes)
                    {
                        _log.ErrorA("Incorrect production config. resourceTypes {0} must be equal config count {1}. Structure type {2}, productionTypeId {3}",
                                    resourceTypes, _prodType.resources == null ? 0 : _prodType.resources.Count , structureType, _prodType.productionTypeId);
                        return false;
                    }

                    if (_prodType.valueDeviation < 0.0 || _prodType.valueDeviation > 1.0)
                    {
                        _log.ErrorA("Production value deviation {0} must be [0..1]. Structure type {1}, productionTypeId {2}",
                                    _prodType.valueDeviation, structureType, expectedProdTypeId);
                        return false;
                    }

                    // This key check runs after the resource count and deviation checks, so an
                    // entry with both a wrong key and bad data is reported for the data.
                    if (expectedProdTypeId != _prodTypeId)
                    {
                        _log.ErrorA("Expected productionTypeId [{0}] not found. Structure type {1}", expectedProdTypeId , structureType);
                        return false;
                    }
                    uint expectedResTypeId = 0;

                    foreach (KeyValuePair<uint, ResourceTypeDescription> rez in _prodType.resources)
                    {
                        uint __resTypeId = rez.Key;
                        ResourceTypeDescription __resType = rez.Value;

                        if (expectedResTypeId != __resTypeId)
                        {
                            _log.ErrorA("Expected resourceTypeId [{0}] not found. Structure type {1}, productionTypeId {2}", expectedResTypeId , structureType, expectedProdTypeId);
                            return false;
                        }

                        if (__resType.productionWeight < 0)
                        {
                            _log.ErrorA("productionWeight [{0}] must be greater or equal 0. Structure type {1}, productionTypeId {2}, resourceTypeId = {3}", __resType.productionWeight, structureType, expectedProdTypeId, expectedResTypeId);
                            return false;
                        }
                        expectedResTypeId ++;
                    }
                    expectedProdTypeId ++;
                }
            }

            // check production slots
            if (_slots != null) // May be empty
            {
                // A null slot dictionary skips this check. Keys are unique, so a smallest key of 0
                // and a largest of count minus 1 mean the keys are exactly 0 to count minus 1: {0,
                // 1, 2} passes, and {0, 2} fails because 2 is not 1. With no keys, minId stays at
                // uint.MaxValue and the check fails.
                uint minId = uint.MaxValue;
                uint maxId = 0;
                foreach (uint slotId in _slots.Keys)
                {
                    minId = Math.Min(minId, slotId);
                    maxId = Math.Max(maxId, slotId);
                }

                if (minId > 0 || maxId != _slots.Count - 1)
                {
                    _log.ErrorA("Incorrect production clot indexes. Structure type {0}", structureType);
                    return false;
                }
            }

            // _upgrades is known to be non-empty here. The non-short-circuit &= calls checkData on
            // every upgrade even after one fails, so every upgrade logs its own errors, and any
            // false makes the result false.
            bool check = true;
            foreach ( var _upgrade in _upgrades.Values )
            {
                check &= _upgrade.checkData();
            }
            return check;
        }
    }
}
