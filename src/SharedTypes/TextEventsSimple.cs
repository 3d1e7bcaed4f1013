/*
 * Turns text event documents into per-platform, per-language lists of ready-to-show entries and
 * serves the ones that are currently running. TextEventInfo is the MongoDB-mapped document, with
 * unix-second start and end times and enum names as strings. TextEventsData.AddEvent parses it and
 * stores one TextEventInfoSimple for each platform and image pair. GetCurrentEvents reads that
 * dictionary for one platform and language, returns the running entries and drops finished ones
 * from the stored list.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using ZENRAVIA.Server.Times;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class TextEventInfoSimple : IDataStruct
    {
        public UInt32 eventId;
        public TextEventType eventType;
        public DateTime start;
        public DateTime end;
        public TextEventButtonType buttonType;
        public string url;
        public string image;
        public uint royalShopId;
        public bool showTime;
        public bool showOnGameStart;

        public TextEventInfoSimple() {}
        /// <summary>
        /// Converts the document's unix-second start and end through TimeManager. It takes the
        /// button type and image url chosen by the caller instead of the document's lists.
        /// </summary>
        public TextEventInfoSimple(UInt32 eventId, TextEventType eventType, TextEventButtonType buttonType, TextEventInfo info, string image)
        {
            this.eventId = eventId;
            this.eventType = eventType;
            start = TimeManager.getDateTimeFromUnixTime(info.start);
            end = TimeManager.getDateTimeFromUnixTime(info.end);
            this.buttonType = buttonType;
            url = info.url;
            this.image = image;
            showTime = info.showTime;
            showOnGameStart = info.showOnGameStart;
            royalShopId = info.royalShopId;
        }

        /// <summary>
        /// Checks only the end time, so an event that has not started yet still counts as actual.
        /// </summary>
        public bool isActual(DateTime currTime)
        {
            return currTime < this.end;
        }

        /// <summary>
        /// The enums pass through int temporaries because the saver takes them as int by ref.
        /// Assigning each temporary back stores whatever value the saver left in it, so the same
        /// method works when reading.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref this.eventId);
            int eventTypeTemp = (int)this.eventType;
            saver.Add(ref eventTypeTemp);
            this.eventType = (TextEventType)eventTypeTemp;
            saver.Add(ref this.start);
            saver.Add(ref this.end);
            int buttonTypeTemp = (int)this.buttonType;
            saver.Add(ref buttonTypeTemp);
            this.buttonType = (TextEventButtonType)buttonTypeTemp;
            saver.Add(ref this.url);
            saver.Add(ref this.image);
            saver.Add(ref this.royalShopId);
            saver.Add(ref this.showTime);
            saver.Add(ref this.showOnGameStart);
        }
    }

    /// <summary>
    /// Unknown fields in stored documents are ignored instead of failing deserialization.
    /// BsonElement maps each field to its stored key name.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class TextEventInfo : IDataStruct
    {
        [BsonElement("eventType", Order = 1)]
        public string eventType;

        /// <summary>
        /// Start and end are unix seconds; AddEvent compares end with TimeManager.getUnixTime.
        /// </summary>
        [BsonElement("startTime", Order = 2)]
        public int start;

        [BsonElement("endTime", Order = 3)]
        public int end;

        [BsonElement("buttonType", Order = 4)]
        public string buttonType;

        [BsonElement("url", Order = 5)]
        public string url;

        /// <summary>
        /// One entry per platform; AddEvent creates entries only for platforms named here.
        /// </summary>
        [BsonElement("button_data", Order = 6)]
        public List<PlatformButtonData> platformButtonData;

        /// <summary>
        /// One entry per language; AddEvent skips an image with an empty url.
        /// </summary>
        [BsonElement("image", Order = 7)]
        public List<ImageData> images;

        [BsonElement("showTime", Order = 8)]
        public bool showTime;

        [BsonElement("showOnGameStart", Order = 9)]
        public bool showOnGameStart;

        [BsonElement("isEnabled", Order = 10)]
        public bool isEnabled;

        [BsonElement("royalShopId", Order = 11)]
        public uint royalShopId;
        /// <summary>
        /// The document id is not part of serialize, so it is not sent over the binary channel.
        /// </summary>
        [BsonId]
        public ObjectId _id {get; set;}

        [BsonIgnoreExtraElements]
        public class PlatformButtonData : IDataStruct
        {
            [BsonElement("platform", Order = 1)]
            public string platform;

            [BsonElement("isEnabled", Order = 2)]
            public bool isEnabled;

            public void serialize(ISaver saver)
            {
                saver.Add(ref platform);
                saver.Add(ref isEnabled);
            }
        }

        [BsonIgnoreExtraElements]
        public class ImageData : IDataStruct
        {
            [BsonElement("lang", Order = 1)]
            public string lang;

            [BsonElement("url", Order = 2)]
            public string url;

            public void serialize(ISaver saver)
            {
                saver.Add(ref lang);
                saver.Add(ref url);
            }
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref eventType);
            saver.Add(ref start);
            saver.Add(ref end);
            saver.Add(ref buttonType);
            saver.Add(ref url);
            saver.Add(ref platformButtonData);
            saver.Add(ref images);
            saver.Add(ref showTime);
            saver.Add(ref showOnGameStart);
            saver.Add(ref isEnabled);
            saver.Add(ref royalShopId);
        }
    }

    public class TextEventsData
    {
        private static readonly Logger _log = Logger.get(typeof(TextEventsData));

        /// <summary>
        /// Events keyed by platform, then by image language. AddEvent fills it and GetCurrentEvents
        /// prunes it.
        /// </summary>
        public Dictionary<SocialNetworkOrPlatformIDs, Dictionary<string, List<TextEventInfoSimple>>>  events = new Dictionary<SocialNetworkOrPlatformIDs, Dictionary<string, List<TextEventInfoSimple>>>();

        /// <summary>
        /// Skips the event when it is disabled, already ended by unix time, or has no event or
        /// button type. Otherwise each named platform and each image with a url yield one entry: 2
        /// named platforms and 3 images, one without a url, store 4 entries. Enum.Parse throws
        /// ArgumentException for a name that is not in the enum.
        /// </summary>
        public void AddEvent(TextEventInfo eventInfo, uint eventInfoId)
        {
            if (eventInfo.isEnabled)
            {
                if (eventInfo.end <= TimeManager.getUnixTime())
                    return;
                if (eventInfo.eventType == null || eventInfo.eventType == string.Empty
                    || eventInfo.buttonType == null || eventInfo.buttonType == string.Empty)
                    return;

                TextEventType eventType = (TextEventType)Enum.Parse(typeof(TextEventType), eventInfo.eventType);
                TextEventButtonType buttonType = (TextEventButtonType)Enum.Parse(typeof(TextEventButtonType), eventInfo.buttonType);

                foreach (var platformButtonData in eventInfo.platformButtonData)
                {
                    if (platformButtonData.platform == null || platformButtonData.platform == string.Empty)
                        continue;

                    SocialNetworkOrPlatformIDs platform = (SocialNetworkOrPlatformIDs)Enum.Parse(typeof(SocialNetworkOrPlatformIDs), platformButtonData.platform);
                    foreach (var image in eventInfo.images)
                    {
                        if (image.url == null || image.url == string.Empty)
                            continue;

                        if (!events.ContainsKey(platform))
                        {
                            events[platform] = new Dictionary<string, List<TextEventInfoSimple>>();
                        }
                        if (!events[platform].ContainsKey(image.lang))
                        {
                            events[platform][image.lang] = new List<TextEventInfoSimple>();
                        }

                        var currentButton = buttonType;
                        // A platform with its button disabled gets an Ok button in place of
                        // OpenUrl; other button types are kept unchanged.
                        if (!platformButtonData.isEnabled && buttonType == TextEventButtonType.OpenUrl)
                        {
                            currentButton = TextEventButtonType.Ok;
                        }
                        // All entries from one document share eventInfoId. Adding the same
                        // document twice stores duplicates.
                        events[platform][image.lang].Add(new TextEventInfoSimple(eventInfoId, eventType, currentButton, eventInfo, image.url));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the entries whose start is before now and whose end is after now, in stored
        /// order. An unknown platform or language gives an empty list.
        /// </summary>
        public List<TextEventInfoSimple> GetCurrentEvents(SocialNetworkOrPlatformIDs platform, string lang)
        {
            List<TextEventInfoSimple> result = new List<TextEventInfoSimple>();
            Dictionary<string, List<TextEventInfoSimple>> textEvents;
            if (events.TryGetValue(platform, out textEvents)
                && textEvents != null)
            {
                List<TextEventInfoSimple> simpleEvents;
                if (textEvents.TryGetValue(lang, out simpleEvents)
                    && simpleEvents != null)
                {
                    // Finished entries are collected and removed after the loop, because removing
                    // from a List during foreach throws InvalidOperationException. Entries that
                    // have not started are kept for later calls.
                    List<TextEventInfoSimple> resetSimples = new List<TextEventInfoSimple>();
                    foreach (var simpleEvent in simpleEvents)
                    {
                        if (simpleEvent.start < DateTime.UtcNow)
                        {
                            if (simpleEvent.end > DateTime.UtcNow)
                            {
                                result.Add(simpleEvent);
                            }
                            else
                            {
                                resetSimples.Add(simpleEvent);
                            }
                        }
                    }
                    foreach (var resetSimple in resetSimples)
                    {
                        simpleEvents.Remove(resetSimple);
                    }
                }
            }
            return result;
        }
    }
}
