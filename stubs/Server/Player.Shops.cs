// The castle and shops area's part of a connected client: the hero's war points and his last ruby in his description, at login his castle
// (OnSetCastleInfo) and the item mall (onSetItemsForCredits), the stored events this area sends (a purchase, the castle's
// new state, an opened lottery box).
using System.Collections.Generic;
using AI;
using Logic;
using Protocol;
using SharedTypes;

namespace GameServer
{
    public partial class Player
    {
        private Mall _mall;

        public Mall mall
        {
            get { return _mall ?? (_mall = new Mall()); }
        }

        partial void describeShops(HeroDescription d)
        {
            d.warPoints = hero.warPoints;
            d.rubyInfo = new RubyInfo { lootLastTime = hero.rubyLootTime.ToBinary() };
        }

        partial void loginShops()
        {
            castle.completeDueWorks();
            client.OnSetCastleInfo(new HeroCastleData { heroId = (ulong)hero.clientId, castle = hero.castle });
            client.onSetItemsForCredits(mall.list());
        }

        /// <summary>Sends the client one stored event of this area (onPopStoredEvents).</summary>
        public void storedEvent(EVENT_MESSAGE_TYPES type, Network.Core.BinSaver.IDataStruct data)
        {
            PlayerRuntimeEventsDataList events = new PlayerRuntimeEventsDataList { client_id = hero.clientId };
            events.events.Add(new PlayerRuntimeEventsData(type, data));
            client.onPopStoredEvents(events);
        }
    }
}
