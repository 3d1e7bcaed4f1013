// The map area's text events (the timed events of the map's actors row and their TextEventForm): read at each login from
// events.xml beside hero.xml, their start and end given in hours from the server's now, and kept by the game's own
// TextEventsData per platform and language; the client gets those of its own platform and language (its connection
// parameters) that have begun and not ended (setCurrentEvent).
using System.Collections.Generic;
using SharedTypes;
using Storage;
using ZENRAVIA.Server.Times;

namespace GameServer
{
    public partial class Player
    {
        private void _sendEvents()
        {
            client.getExtraConnectionParameters((p, status) =>
            {
                if (p == null)
                    return;
                List<TextEventInfoSimple> events = readEvents().GetCurrentEvents(p.socNetOrPlatform, p.lng);
                ServerHost.Log(events.Count + " text events for " + p.socNetOrPlatform + "/" + p.lng);
                client.setCurrentEvent(events);
            });
        }

        /// <summary>The events of events.xml, as the game's TextEventsData keeps them.</summary>
        public static TextEventsData readEvents()
        {
            TextEventsData data = new TextEventsData();
            CStorageFolder root = new CStorageFolder();
            if (!CStorageSerializer.loadFromFile(Hero.dataFile("events.xml"), root))
                return data;
            int now = TimeManager.getUnixTime();
            foreach (CStorageFolder f in Hero.folders(root, "events"))
            {
                TextEventInfo info = new TextEventInfo
                {
                    eventType = f.GetItemAsString("type"), buttonType = f.GetItemAsString("button"), url = f.GetItemAsString("url", string.Empty),
                    start = now + f.GetItemAsInt("start_hours") * 3600, end = now + f.GetItemAsInt("end_hours") * 3600,
                    showTime = f.GetItemAsBool("show_time"), showOnGameStart = f.GetItemAsBool("show_on_game_start"),
                    isEnabled = f.GetItemAsBool("enabled"), royalShopId = f.GetItemAsUInt("royal_shop", 0),
                    platformButtonData = new List<TextEventInfo.PlatformButtonData>(), images = new List<TextEventInfo.ImageData>(),
                };
                foreach (CStorageFolder b in Hero.folders(f, "platforms"))
                    info.platformButtonData.Add(new TextEventInfo.PlatformButtonData { platform = b.GetItemAsString("platform"), isEnabled = b.GetItemAsBool("button") });
                foreach (CStorageFolder i in Hero.folders(f, "images"))
                    info.images.Add(new TextEventInfo.ImageData { lang = i.GetItemAsString("lang"), url = i.GetItemAsString("url") });
                data.AddEvent(info, f.GetItemAsUInt("id"));
            }
            return data;
        }
    }
}
