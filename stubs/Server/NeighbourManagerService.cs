// The server stand-in's RINeighbourManager (keys as the client's proxy ZENRAVIA/Server/Location/Neighbours sends them:
// key 1 a list of ids): the heroes it knows (the hero and its neighbours from the "social" folder of hero.xml)
// described by hero id, social-network id or client id. Ids it doesn't know are left out of the answer.
using System;
using System.Collections.Generic;
using Network.Core.RClasses;
using Protocol;

namespace GameServer
{
    public partial class NeighbourManagerService : ServerEntity
    {
        public NeighbourManagerService(Player player) : base(player, ZENRAVIA.Server.Location.Neighbours.RINeighbourManager._typeId, "RINeighbourManager")
        {
            on(0, "getInfoByHeroId", args => _describe(ListDeserializer.fromArray_UInt64(player.lobby, (byte[])args[1]), h => h.heroId.value));
            on(1, "getInfoBySocNetworkIds", args => _describe(ListDeserializer.fromArray_String(player.lobby, (byte[])args[1]), h => h.socNetworkId));
            on(2, "getInfoByClientId", args => _describe(ListDeserializer.fromArray_Int32(player.lobby, (byte[])args[1]), h => h.clientId));
        }

        /// <summary>The heroes the server knows, as the neighbour manager describes them.</summary>
        public IEnumerable<SimpleHeroDescription> heroes()
        {
            SimpleHeroDescription self = player.describeSimple();
            self.clanChevron = player.clanChevron;
            self.eloRating = player.social.elo;
            yield return self;
            foreach (Social.Neighbour neighbour in player.social.neighbours)
            {
                SimpleHeroDescription d = new SimpleHeroDescription();
                d.heroId = new ObjectId((ulong)neighbour.clientId);
                d.clientId = neighbour.clientId;
                d.name = neighbour.name;
                d.level = neighbour.level;
                d.eloRating = neighbour.elo;
                d.socNetworkId = neighbour.socNetworkId;
                d.isOnline = neighbour.online;
                Social.Clan clan = player.social.clanOf(neighbour.clientId);
                d.clanChevron = clan != null ? clan.chevron : string.Empty;
                yield return d;
            }
        }

        private byte[] _describe<T>(List<T> ids, Func<SimpleHeroDescription, T> key)
        {
            List<SimpleHeroDescription> found = new List<SimpleHeroDescription>();
            if (ids != null)
            {
                foreach (T id in ids)
                {
                    foreach (SimpleHeroDescription hero in heroes())
                    {
                        if (EqualityComparer<T>.Default.Equals(key(hero), id))
                            found.Add(hero);
                    }
                }
            }
            return ListSerializer.toArray(found);
        }
    }
}
