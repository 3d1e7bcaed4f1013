/*
 * Groups a structure's production setup: production type descriptions and resource item
 * descriptions, each kept as a uint-keyed dictionary that InfoDictionaryLoader loads from and
 * saves to its own subfolder. StructureDescription.getProductionResources looks up a production
 * type here by the structure's productionTypeId and hands out resourceItems.
 * StructureDescription.checkData expects the keys of both dictionaries to run 0, 1, 2 and so on.
 */
using Storage;
using System.Collections.Generic;
using Common.Logger;

namespace Castle
{
    public class ProductionDescription : IDeserialisable
    {
        public ProductionDescription()
        {
        }

        private static readonly Logger _log = Logger.get(typeof(ProductionDescription));


        public Dictionary<uint, ProductionTypeDescription> productionTypeConfig { get; private set; }
        public Dictionary<uint, ResourceItemDescription> resourceItems { get; private set; }

        public virtual void Deserialize(CStorageFolder from, params object[] parameters)
        {
            // load production config
            productionTypeConfig = InfoDictionaryLoader<ProductionTypeDescription>.Load(from.GetFolder(PD_PRODUCTION_TYPE_CONFIG));

            // load resources mapping
            resourceItems = InfoDictionaryLoader<ResourceItemDescription>.Load(from.GetFolder(PD_RESOURCE_ITEMS));
        }

        /// <summary>
        /// Saves each dictionary under the same folder name that Deserialize reads.
        /// </summary>
        public virtual void Serialize(CStorageFolder to, params object[] parameters)
        {
            // save production config
            InfoDictionaryLoader<ProductionTypeDescription>.Save(productionTypeConfig, PD_PRODUCTION_TYPE_CONFIG, string.Empty, to);

            // save resources mapping
            InfoDictionaryLoader<ResourceItemDescription>.Save(resourceItems, PD_RESOURCE_ITEMS, string.Empty, to);
        }

        const string PD_PRODUCTION_TYPE_CONFIG = "productionTypeConfig";
        const string PD_RESOURCE_ITEMS         = "resourceItems";

    }
}
