/*
 * Names one castle structure type and flags whether it is a default entry, stored as the int items
 * "type" and "isDefault". checkData confirms the type lies strictly between
 * CastleStructureType.Unknown and Count, and that the given CastleDescription has a
 * StructureDescription for it. StructureDescription.checkData reads isDefault from the first
 * BuildOrder of its own type.
 */
using System;
using Common.Logger;
using SharedTypes;
using Storage;

namespace Castle
{
    public class BuildOrder : IDeserialisable
    {
        public BuildOrder()
        {
        }

        private static readonly Logger _log = Logger.get(typeof(BuildOrder));
        
        /// <summary>
        /// Both methods are implemented explicitly, so they can only be called through an
        /// IDeserialisable reference. A missing isDefault item falls back to 0, which reads as
        /// false.
        /// </summary>
        void IDeserialisable.Deserialize(CStorageFolder from, params object[] parameters)
        {
            structureType = (CastleStructureType)from.GetItemAsInt(BO_TYPE);
            isDefault = 0 != from.GetItemAsInt(BO_IS_DEFAULT, 0);
        }
        void IDeserialisable.Serialize(CStorageFolder to, params object[] parameters)
        {
            to.AddItem(new CStorageInt(BO_TYPE, (int)structureType));
            to.AddItem(new CStorageInt(BO_IS_DEFAULT, isDefault ? 1 : 0));
        }
        public CastleStructureType structureType { get; private set; }

        const string BO_TYPE = "type";
        const string BO_IS_DEFAULT = "isDefault";
        public bool isDefault = false;

        public bool checkData(CastleDescription castleDesc)
        {
            if (castleDesc == null)
            {
                _log.ErrorA ("Castle description needed");
                return false;
            }

            // check structure type
            if (structureType <= CastleStructureType.Unknown ||
                structureType >= CastleStructureType.Count)
            {
                _log.ErrorA("Unknown structure type {0}", structureType);
                return false;
            }

            StructureDescription structDesc = castleDesc.getStructureDesc (structureType);
            if (structDesc == null)
            {
                _log.ErrorA ("Structure type {0} has no description", structureType);
                return false;
            }

            return true;
        }
    }
}
