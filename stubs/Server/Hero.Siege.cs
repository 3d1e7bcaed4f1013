// The castle area's part of the rivals' data (siege.xml beside hero.xml, read on first use): the castles of the battle
// area's rivals (battle.xml) that the map's raid can besiege, each with the arena of data/asynch_pvp_battle it is fought
// on (none: the default arena), the garrison that defends it and its structures (type of SharedTypes.CastleStructureType
// and level), whose battle values (data/castle) strengthen the defenders.
using System.Collections.Generic;
using SharedTypes;
using Storage;

namespace GameServer
{
    public partial class Hero
    {
        public class RivalCastle
        {
            public int clientId;
            public string arena;
            public readonly List<Stack> garrison = new List<Stack>();
            public readonly List<CastleStructure> structures = new List<CastleStructure>();
        }

        private List<RivalCastle> _rivalCastles;

        public List<RivalCastle> rivalCastles
        {
            get
            {
                if (_rivalCastles != null)
                    return _rivalCastles;
                _rivalCastles = new List<RivalCastle>();
                CStorageFolder siege = new CStorageFolder();
                if (!CStorageSerializer.loadFromFile(dataFile("siege.xml"), siege))
                    return _rivalCastles;
                foreach (CStorageFolder f in folders(siege, "castles"))
                {
                    RivalCastle castle = new RivalCastle { clientId = f.GetItemAsInt("client_id"), arena = f.GetItemAsString("arena", string.Empty) };
                    _readStacks(f, "garrison", castle.garrison);
                    foreach (CStorageFolder s in folders(f, "structures"))
                        castle.structures.Add(new CastleStructure((CastleStructureType)s.GetItemAsInt("type")) { isBuild = true, upgradeLevel = s.GetItemAsInt("level") });
                    _rivalCastles.Add(castle);
                }
                return _rivalCastles;
            }
        }

        /// <summary>The castle of the rival, or null when the data gives him none.</summary>
        public RivalCastle castleOf(Rival rival)
        {
            return rival != null ? rivalCastles.Find(c => c.clientId == rival.clientId) : null;
        }
    }
}
