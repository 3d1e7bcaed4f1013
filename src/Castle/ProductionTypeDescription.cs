/*
 * Describes one production type of a structure: its id, a value deviation, and a uint-keyed
 * dictionary of resource type descriptions loaded from the "resourceTypes" subfolder.
 * StructureDescription.checkData requires the deviation to lie in [0, 1] and the dictionary to
 * hold exactly as many entries as the structure's resourceTypes. It also requires the dictionary's
 * keys to run 0, 1, 2 and so on. getUid returns productionTypeId.
 */
using System.Collections.Generic;
using Storage;
using Common.Logger;

namespace Castle
{
    public class ProductionTypeDescription : IDeserialisable, IUid
    {
        public ProductionTypeDescription()
        {
        }
        private static readonly Logger _log = Logger.get(typeof(ProductionTypeDescription));
        public int productionTypeId { get; private set; }
        public double valueDeviation { get; private set; }
        public Dictionary<uint, ResourceTypeDescription> resources { get; private set; }

        public virtual void Deserialize(CStorageFolder from, params object[] parameters)
        {
            productionTypeId = from.GetItemAsInt(PTD_PRODUCTION_TYPE_ID);
            valueDeviation = from.GetItemAsDouble(PTD_VALUE_DEVIATION);
            resources = InfoDictionaryLoader<ResourceTypeDescription>.Load(from.GetFolder(PTD_RESOURCE_TYPES));
        }
        public virtual void Serialize(CStorageFolder to, params object[] parameters)
        {
            to.AddItem(new CStorageInt(PTD_PRODUCTION_TYPE_ID, productionTypeId));
            to.AddItem(new CStorageDouble(PTD_VALUE_DEVIATION, valueDeviation));
            InfoDictionaryLoader<ResourceTypeDescription>.Save(resources, PTD_RESOURCE_TYPES, string.Empty, to);
        }

        public uint getUid()
        {
            return (uint)productionTypeId;
        }

        const string PTD_PRODUCTION_TYPE_ID = "productionTypeId";
        const string PTD_VALUE_DEVIATION    = "valueDeviation";
        const string PTD_RESOURCE_TYPES     = "resourceTypes";
    }
}
