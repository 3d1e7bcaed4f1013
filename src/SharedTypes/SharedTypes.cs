/*
 * Holds the serializable data records shared by the game: boss-battle requests and friend
 * acceptance, achievement ids, external-link event payloads, a tutorial fake friend,
 * collection-flower request caches, the rune store and rune panels, ruby timing, PvP battle
 * results and PvP top lists. Most types implement IDataStruct, and their serialize method passes
 * each field to ISaver.Add. The same method runs for both reading and writing (HeroDungeonInfo
 * branches on saver.isReader()), so the order of the Add calls is the binary layout and must stay
 * stable. Some types also carry MongoDB Bson attributes, and that storage layout is separate from
 * the ISaver one. The types with logic are HeroDungeonInfo (friend slots), ListAskCollectionItems
 * (time-limited requests), RunesData (moving runes between store and panels), ResurrectHelper
 * (resurrection costs) and KontagentData (a string dictionary read from a storage file).
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Common.Logger;
using Copy;
using Network.Core.BinSaver;
using MongoDB.Bson.Serialization.Attributes;
using DataStructs;
using DataStructs.UpgradeUnit;
using static SharedTypes.GlobalImpacts;
using ItemsCollections;
using JetBrains.Annotations;
using MongoDB.Bson;
using Protocol;
using Storage;
using Units;

namespace SharedTypes {
    /// <summary>
    /// Структура представляет данные для цепочки выпадения лута затем и единичного
    /// </summary>
    public class LootTableRecSimple : IDataStruct {
        public uint id;
        public bool isUnit;
        public int minCount;
        public int maxCount;

        /// <summary>
        /// for reflection
        /// </summary>
        public LootTableRecSimple() {}

        /// <summary>
        /// Fields go through the saver in the order id, isUnit, minCount, maxCount. Reading uses
        /// the same calls, so reordering them breaks data that is already saved.
        /// </summary>
        public void serialize(ISaver saver) {
            saver.Add(ref id);
            saver.Add(ref isUnit);
            saver.Add(ref minCount);
            saver.Add(ref maxCount);
        }
    }

    [BsonIgnoreExtraElements]
    public class HeroDungeons : IDataStruct {
        /// <summary>
        /// _heroId and the Bson _id never go through ISaver. They exist only in the MongoDB
        /// document.
        /// </summary>
        ulong _heroId;
        List<HeroDungeonInfo> _requests = new List<HeroDungeonInfo>();
        List<DungeonRequestCooldown> _cooldown = new List<DungeonRequestCooldown>();

        /// <summary>
        /// Only the request and cooldown lists are written to the binary stream. The hero id is
        /// known from the Mongo document, not from this stream.
        /// </summary>
        public void serialize(ISaver saver) {
            saver.Add(ref _requests);
            saver.Add(ref _cooldown);
        }

        /// <summary>temporary access</summary>
        [BsonId]
        public MongoDB.Bson.ObjectId _id {
            get; set;
        }

        /// <summary>
        /// The Bson element names and Order values fix the document layout in MongoDB. Renaming
        /// them makes previously stored documents map to the wrong members or be dropped as extra
        /// elements.
        /// </summary>
        [BsonElement("heroId", Order=1)]
        public ulong heroId {
            get { return _heroId; }
            set { _heroId = value; }
        }

        [BsonElement("requests", Order=2)]
        public List<HeroDungeonInfo> requests {
            get { return _requests; }
            set { _requests = value; }
        }
        [BsonElement("cooldown", Order=3)]
        public List<DungeonRequestCooldown> cooldown {
            get { return _cooldown; }
            set { _cooldown = value; }
        }
    }

    [BsonIgnoreExtraElements]
    public class HeroCollection : IDataStruct {
        ulong _heroId;
        List<int> _collectedItems = new List<int>();

        /// <summary>temporary access</summary>
        [BsonId]
        public MongoDB.Bson.ObjectId _id {
            get; set;
        }

        [BsonElement("heroId", Order=1)]
        public ulong heroId {
            get { return _heroId; }
            set { _heroId = value; }
        }

        [BsonElement("collected_items", Order=2)]
        public List<int> collectedItems {
            get { return _collectedItems; }
            set { _collectedItems = value; }
        }

        /// <summary>
        /// Only the collected item ids travel through ISaver. heroId and _id are Mongo-only, as in
        /// HeroDungeons.
        /// </summary>
        public void serialize(ISaver saver) {
            saver.Add(ref _collectedItems);
        }
    }

    /// <summary>
    /// Объект для передачи хранимой информации о запросах ожидающих свой срок.
    /// В данной реализации не содержит additionalInfo, флагников, боевых журналов и прочих данных.
    /// </summary>
    public class HeroDungeonsCooldown : IDataStruct {
        /// <summary>
        /// The list can be null on a fresh instance, since no initializer creates it.
        /// </summary>
        public List<DungeonRequestCooldown> cooldown;
        public void serialize(ISaver saver) {
            saver.Add(ref cooldown);
        }
    }

    /// <summary>
    /// Запрос на бой с боссом
    /// </summary>
    public class HeroDungeonInfo : IDataStruct {
        public uint nodeId;
        public uint armyId;
        public List<int> acceptedClients; // список clientId запись clientId == int.MinValue означает, что был куплен друг
        public int limitCount;
        public string requestId;

        /// <summary>Устанавливается флаг запроса на атаку босса (будет ли он уведомлять клиент друзей об этом)</summary>
        [BsonIgnore]
        public bool serializeRequestId = true;

        /// <summary>for reflection</summary>
        public HeroDungeonInfo() {}

        /// <summary>
        /// A null list counts as zero accepted friends, so callers need not create the list first.
        /// </summary>
        public int getAcceptedRequests() {
            return (acceptedClients == null)? 0 : acceptedClients.Count;
        }

        /// <summary>
        /// A battle may start once the accepted entries, bought markers included, reach limitCount.
        /// For example, limitCount 3 with entries [5, 9, int.MinValue] gives true.
        /// </summary>
        public bool canStartBattle() {
            return getAcceptedRequests() >= limitCount;
        }

        /// <summary>
        /// The result goes negative when more entries than limitCount have been accepted.
        /// _setBuyingFriends depends on this.
        /// </summary>
        public int getNeededFriends() {
            return limitCount - getAcceptedRequests();
        }

        /// <summary>
        /// A positive clientId is a real friend and is appended. A non-positive value encodes a
        /// purchase as int.MinValue plus the number bought. For example, int.MinValue + 2 gives
        /// count 2 and buys two friend slots.
        /// </summary>
        public void addFriend(int clientId) {
            if (acceptedClients == null) {
                acceptedClients = new List<int>();
            }

            if (clientId > 0) {
                acceptedClients.Add(clientId);
            } else {
                int count = clientId - int.MinValue;
                _setBuyingFriends(count);
            }
        }

        /// <summary>
        /// Appends bought markers (int.MinValue) only up to the free slots. If more were bought
        /// than were free, it then overwrites the last entries with markers, so the list stays at
        /// limitCount while holding up to buyCount markers. Trace with limitCount 3, list [11, 12],
        /// buyCount 2: one marker is appended giving [11, 12, MIN], then replaceStartPosition is 3
        /// - 2 = 1, and indices 2 and 1 become markers, giving [11, MIN, MIN].
        /// </summary>
        void _setBuyingFriends(int buyCount) {
            int maxBuyCount = Math.Min(buyCount, getNeededFriends());
            for (int i = 0; i < maxBuyCount; i++) {
                acceptedClients.Add(int.MinValue);
            }

            // A negative getNeededFriends makes maxBuyCount negative. The append loop then does
            // nothing, and every bought marker comes from replacement.
            if (buyCount > maxBuyCount) {
                int replaceStartPosition = getAcceptedRequests() - buyCount;
                // If buyCount exceeds the list length, the start is clamped to 0, so every entry
                // becomes a marker.
                if (replaceStartPosition < 0) {
                    replaceStartPosition = 0;
                }

                for (int i = getAcceptedRequests()-1; i >= replaceStartPosition; i--) {
                    acceptedClients[i] = int.MinValue;
                }
            }
        }

        /// <summary>
        /// Field order on the wire is nodeId, armyId, acceptedClients, limitCount, requestId.
        /// </summary>
        public void serialize(ISaver saver) {
            saver.Add(ref nodeId);
            saver.Add(ref armyId);
            saver.Add(ref acceptedClients);
            saver.Add(ref limitCount);

            // When writing with serializeRequestId off, an empty string takes requestId's place,
            // so the stream keeps the same field count and readers stay aligned. When reading, the
            // value always goes into requestId.
            if (!saver.isReader()) {
                if (serializeRequestId) {
                    saver.Add(ref requestId);
                } else {
                    string dummyStr = String.Empty;
                    saver.Add(ref dummyStr);
                }
            } else {
                saver.Add(ref requestId);
            }
        }

        /// <summary>
        /// Copies only the node and army ids. Friend lists and the request id are not included.
        /// </summary>
        public HeroDungeonSimpleInfo getSimpleInfo() {
            return new HeroDungeonSimpleInfo {
                nodeId = nodeId,
                armyId = armyId
            };
        }
    }

    /// <summary>
    /// Запрос друга на бой с боссом.
    /// В данной реализации не содержит additionalInfo, флагники и журнал боя.
    /// </summary>
    public class DungeonRequestCooldown : IDataStruct {
        public string socNetId;
        public int cooldownDate;

        /// <summary>
        /// The socNetId, cooldownDate order is the binary layout.
        /// </summary>
        public void serialize(ISaver saver) {
            saver.Add(ref socNetId);
            saver.Add(ref cooldownDate);
        }
    }

    public class HeroDungeonSimpleInfo : IDataStruct {
        public uint nodeId;
        public uint armyId;

        public void serialize(ISaver saver) {
            saver.Add(ref nodeId);
            saver.Add(ref armyId);
        }
    }

    /// <summary>
    /// Запрос на бой с боссом от навсегдашного друга.
    /// </summary>
    public class HeroDungeonRequest : IDataStruct {

        public uint nodeId;
        public uint armyId;

        public int limitCount;

        /// <summary>Принятые запросы на бой с боссом от друзей.</summary>
        public int acceptedClient; // Принятые запросы на бой с боссом от друзей.

        public bool needClientUpdate; // Нужно ли клиентам обновлять свои данные

        /// <summary>
        /// The order nodeId, armyId, limitCount, acceptedClient, needClientUpdate is the binary
        /// layout. Readers depend on it.
        /// </summary>
        public void serialize(ISaver saver) {
            saver.Add(ref nodeId);
            saver.Add(ref armyId);
            saver.Add(ref limitCount);
            saver.Add(ref acceptedClient);
            saver.Add(ref needClientUpdate);
        }
    }

    /// <summary>
    /// Формат id достижения:
    /// 
    /// Z                Y
    /// NNNN NNNN NNNN NNNN  - 16 бит
    /// -------- --------
    ///    ^         ^
    /// 
    /// N - комбинированный код достижения.
    /// Y - признак обычного достижения.
    /// Z - признак достижения браслетов.
    /// 
    /// Данный приём предполагает наличие не более 1000 взаимоисключающих достижений в категории,
    /// для того чтобы их можно было идентифицировать по последним трём цифрам.
    /// </summary>    
    public class AchievementId : IDataStruct {
        /// <summary>
        /// Raw combined code. The getters below split it into category and index, and only this raw
        /// value is serialized.
        /// </summary>
        private short _achievementId;
        /// <summary>
        /// Any raw value in the 2000–2999 thousand block is treated as a bracelet achievement.
        /// Integer division by 1000 then times 1000 isolates the block.
        /// </summary>
        private const int KBraceletAchievementPrefix = 2000;

        public AchievementId() {
            // for reflection call
        }

        public AchievementId(short id) {
            _achievementId = id;
        }

        /// <summary>
        /// For bracelet codes, the tens and units are dropped: raw 2345 gives 2300. Other codes are
        /// returned unchanged: 1207 stays 1207.
        /// </summary>
        public short id {
            get {
                // Можно и составить и закешировать, но так пока менее затратно.
                if (_achievementId / 1000 * 1000 == KBraceletAchievementPrefix) {
                    return (short) ((_achievementId / 100) * 100);
                }

                return _achievementId;
            }
        }

        /// <summary>
        /// For bracelet codes, this is the hundreds digit: 2345 gives 3. Otherwise it is the last
        /// two digits: 1207 gives 7.
        /// </summary>
        public int idByType {
            get {
                if (_achievementId / 1000 * 1000 == KBraceletAchievementPrefix) {
                    return ((_achievementId / 100) % 10);
                }

                return (_achievementId % 100);
            }
        }

        /// <summary>
        /// For bracelet codes, the category is the thousand block (2345 gives 2000). Otherwise it
        /// is the value rounded down to hundreds (1207 gives 1200). The result is cast to
        /// AchievementIds.
        /// </summary>
        public AchievementIds achievementType {
            get {
                if (_achievementId / 1000 * 1000 == KBraceletAchievementPrefix) {
                    return (AchievementIds) (_achievementId / 1000 * 1000);
                }

                return (AchievementIds) ((_achievementId / 100) * 100);
            }
        }

        public void serialize(ISaver saver) {
            saver.Add(ref _achievementId);
        }
    }

    public class AchievementData : IDataStruct {
        private AchievementId _achievementId;

        public uint giftId;

        public AchievementData() {
            // Для воссоздания объекта рефлексией
        }

        /// <summary>
        /// Reading returns the decoded id, not the raw one, so a set followed by a get can differ.
        /// Setting 2345 reads back 2300. A missing AchievementId reads as 0.
        /// </summary>
        public short id {
            get { return _achievementId == null ? (short) 0 : _achievementId.id; }
            set { _achievementId = new AchievementId(value); }
        }

        public AchievementId achievementId {
            get { return _achievementId; }
        }

        /// <summary>
        /// Serializes the nested AchievementId first, then giftId.
        /// </summary>
        public void serialize(ISaver saver) {
            saver.Add(ref _achievementId);
            saver.Add(ref giftId);
        }
    }

    public class ExternalLinkAskFriendStaminaData : IDataStruct {
        /// <summary>
        /// Values are stored as their implicit ordinals 0–4 through _eventType. Inserting or
        /// reordering members changes the meaning of data already saved.
        /// </summary>
        public enum EventType {
            UseOwner,
            UseRepeat,
            GiveStamina,
            GiveAward,
            NotValid,
        }

        /// <summary>
        /// Kept as int because the saver handles int. The eventType property casts in both
        /// directions without range checks.
        /// </summary>
        private int _eventType;

        public ExternalLinkAskFriendStaminaData() {
            // Для воссоздания объекта рефлексией
        }

        public EventType eventType {
            get { return (EventType) _eventType; }
            set { _eventType = (int) value; }
        }

        public void serialize(ISaver saver) {
            saver.Add(ref _eventType);
        }
    }

    public class ExternalLinkGiftData : IDataStruct {
        public uint itemId;
        private int _type;
        public bool isSilent;

        public ExternalLinkGiftData() {
            // Для воссоздания объекта рефлексией
        }

        /// <summary>
        /// Stored as the underlying int _type. Any int read from the stream is cast without
        /// validation.
        /// </summary>
        public ExternalLinkEventType eventType {
            get { return (ExternalLinkEventType) _type; }
            set { _type = (int) value; }
        }

        /// <summary>
        /// The wire order is itemId, then type, then isSilent.
        /// </summary>
        public void serialize(ISaver saver) {
            saver.Add(ref itemId);
            saver.Add(ref _type);
            saver.Add(ref isSilent);
        }
    }

    /// <summary>
    /// Данные о фейковом друге для нового туториала
    /// </summary>
    public class TutorialFriendData : IDataStruct {
        public bool isInit;
        public bool isAbort;
        public string firstName = string.Empty;
        public string lastName = string.Empty;
        public string avatarUrl = string.Empty;
        /// <summary>
        /// -1 is the value setData restores when the data is rejected.
        /// </summary>
        public int sex = -1;

        public TutorialFriendData() { /* for reflection */ }

        /// <summary>
        /// The serialized order (names, avatar, sex, then flags) differs from the declaration
        /// order. The calls here are what defines the layout.
        /// </summary>
        public void serialize(ISaver saver) {
            saver.Add(ref firstName);
            saver.Add(ref lastName);
            saver.Add(ref avatarUrl);
            saver.Add(ref sex);
            saver.Add(ref isInit);
            saver.Add(ref isAbort);
        }

        /// <summary>
        /// True only while setData has not yet succeeded or failed. After an abort, no further
        /// initialization is requested.
        /// </summary>
        public bool isNeedInit() {
            return !isInit && !isAbort;
        }

        public void setData(string name1st, string name2st, string avatarUrl, int sex) {
            if (string.IsNullOrEmpty(name1st)
                    || string.IsNullOrEmpty(name2st)
                    || string.IsNullOrEmpty(avatarUrl)
                    || !(avatarUrl.StartsWith("http://") || avatarUrl.StartsWith("https://"))
                    || (string.Empty == name1st.Trim()) || (string.Empty == name2st.Trim())) {
                isAbort = true;
                isInit = false;
                firstName = string.Empty;
                lastName = string.Empty;
                this.avatarUrl = string.Empty;
                this.sex = -1;
            }
            else {
                isAbort = false;
                isInit = true;
                firstName = name1st;
                lastName = name2st;
                this.avatarUrl = avatarUrl;
                this.sex = sex;
            }
        }
    }

    /// <summary>
    /// Местный кеш для запросов клиента на коллекционные цветы и уже отправленные запросы
    /// </summary>
    public class ListAskCollectionItems : IDataStruct {
        public List<Data> _requestsList = new List<Data>();

        public void serialize(ISaver saver) {
            saver.Add(ref _requestsList);
        }

// ----------------------------- public ---------------------------------

        public bool containsItem(uint itemId) {
            // Convenience overload that discards the found entry.
            Data item = null;
            return containsItem(itemId, out item);
        }

        /// <summary>
        /// Linear search returning the first entry whose itemId matches. item is null when nothing
        /// matches.
        /// </summary>
        public bool containsItem(uint itemId, out Data item) {
            item = _requestsList.Find(it => itemId == it.itemId);
            return null != item;
        }

        /// <summary>
        /// Adds only when no entry for itemId exists. It returns false for a duplicate and leaves
        /// the existing unlock time untouched.
        /// </summary>
        public bool addRequest(uint itemId, long timeUnlockNextRequest) {
            if(!containsItem(itemId)) {
                addRequestUnsafe(itemId, timeUnlockNextRequest);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Skips the duplicate check, so calling it directly can leave several entries with the
        /// same itemId. The contains and remove methods only see the first one.
        /// </summary>
        public void addRequestUnsafe(uint itemId, long timeUnlockNextRequest) {
            _requestsList.Add(new Data(itemId, timeUnlockNextRequest));
        }

        /// <summary>
        /// Out-of-range indexes, and any index on an empty list, are ignored silently.
        /// </summary>
        public void removeRequestByIndex(int index) {
            int lastItemIndex = _requestsList.Count;
            if ((0 < lastItemIndex) && (0 <= index) && (index < lastItemIndex)) {
                _removeRequestByIndexUnsafe(index);
            }
        }

        /// <summary>
        /// Removes only the first entry whose itemId matches. Because removal is swap-based, the
        /// entry moved into that slot is not rechecked.
        /// </summary>
        public void removeRequestByClientId(uint itemId) {
            int count = _requestsList.Count;
            if (0 < count) {
                for (int i = 0; i < count; ++i) {
                    if (itemId == _requestsList[i].itemId) {
                        _removeRequestByIndexUnsafe(i);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// timeUnlockNextRequest is read as DateTime.ToBinary data. Entries whose time has been
        /// reached are removed. long.MaxValue marks an entry that never expires and is always kept.
        /// Returns true when at least one entry was removed.
        /// </summary>
        public bool cleanup(DateTime currTime) {
            bool isRemoved = false;

            int itemsCount = _requestsList.Count;
            if (0 < itemsCount) {
                isRemoved = (_requestsList.RemoveAll(it=>it.timeUnlockNextRequest != long.MaxValue && currTime >= DateTime.FromBinary(it.timeUnlockNextRequest)) > 0);
            }

            return isRemoved;
        }

        /// <summary>
        /// Moves the last entry into the freed slot and drops the tail, so removal takes constant
        /// time but does not preserve order. For example, [A, B, C] minus index 0 becomes [C, B].
        /// The caller must have checked the index.
        /// </summary>
        private void _removeRequestByIndexUnsafe(int index) {
            int lastItemIndex = _requestsList.Count - 1;
            _requestsList[index] = _requestsList[lastItemIndex];
            _requestsList.RemoveAt(lastItemIndex);
        }

        public bool hasItems() {
            return (0 < _requestsList.Count);
        }

        public class Data : IDataStruct {
            public uint itemId;
            /// <summary>
            /// Holds a DateTime in ToBinary form, or long.MaxValue for no expiry, as cleanup
            /// interprets it.
            /// </summary>
            public long timeUnlockNextRequest;

            /// <summary> for reflection </summary>
            public Data() {}

            public Data(uint itemId, long timeUnlockNextRequest) {
                this.itemId = itemId;
                this.timeUnlockNextRequest = timeUnlockNextRequest;
            }
        
            public void serialize(ISaver saver) {
                saver.Add(ref itemId);
                saver.Add(ref timeUnlockNextRequest);
            }
        }

    }

    /// <summary>
    /// Данные запроса на приём коллекционного цветка
    /// </summary>
    public class AskCollectionItemData : IDataStruct {
        /// <summary>
        /// These defaults remain until copyFrom or deserialization replaces them.
        /// </summary>
        public uint itemId = uint.MaxValue;
        public int collectionTemplateId = -1;
        public int clientId = 0;

        public void serialize(ISaver saver) {
            saver.Add(ref itemId);
            saver.Add(ref collectionTemplateId);
            saver.Add(ref clientId);
        }

        /// <summary>
        /// Copies the three fields one by one. A null argument throws NullReferenceException.
        /// </summary>
        public void copyFrom(AskCollectionItemData data) {
            itemId = data.itemId;
            collectionTemplateId = data.collectionTemplateId;
            clientId = data.clientId;
        }
    }

    /// <summary>
    /// Данные запроса на коллекционный цветок
    /// </summary>
    public class AcceptCollectionItemData : IDataStruct {
        /// <summary>
        /// Pre-created so a fresh instance never holds a null askData.
        /// </summary>
        public AskCollectionItemData askData = new AskCollectionItemData();
        private int _type;

        public AcceptCollectionItemData() { /* for reflection */ }

        /// <summary>
        /// Backed by the int _type. The cast is not range-checked.
        /// </summary>
        public ExternalLinkEventType eventType {
            get { return (ExternalLinkEventType) _type; }
            set { _type = (int) value; }
        }

        public void serialize(ISaver saver) {
            saver.Add(ref askData);
            saver.Add(ref _type);
        }
    }

    /// <summary>
    /// Данные для создания коллекционного цветка.
    /// </summary>
    public class CreateCollectionItem : IDataStruct {
        public uint itemId = uint.MaxValue;
        public uint count;
        /// <summary>
        /// Holds the CreateItemResult enum as an int so it can pass through the saver.
        /// </summary>
        int _createItemResult;

        public ItemCollectionConsts.CreateItemResult createItemResult {
            get { return (ItemCollectionConsts.CreateItemResult) _createItemResult; }
            set { _createItemResult = (int) value; }
        }

        /// <summary>
        /// The wire order is itemId, result, count, which differs from the declaration order.
        /// </summary>
        public void serialize(ISaver saver) {
            saver.Add(ref itemId);
            saver.Add(ref _createItemResult);
            saver.Add(ref count);
        }

        /// <summary>
        /// Builds a new instance and copies all three fields, including the private result code,
        /// which the initializer can reach from inside the class.
        /// </summary>
        public CreateCollectionItem getCopy() {
            return new CreateCollectionItem {
                itemId = itemId,
                _createItemResult = _createItemResult,
                count = count,
            };
        }
    }

    public class DungeonRequestInfo : IDataStruct {

        public ulong fromPlayer;

        public uint nodeId;
        public uint armyId;
        public uint time;
        public string requestId;

        public void serialize(ISaver saver) {
            saver.Add(ref fromPlayer);
            saver.Add(ref nodeId);
            saver.Add(ref armyId);
            saver.Add(ref time);
            saver.Add(ref requestId);
        }

        /// <summary>
        /// Equal only when all five fields match. requestId is compared by string value. A null
        /// other throws NullReferenceException.
        /// </summary>
        public bool isEqual(DungeonRequestInfo other) {
            return fromPlayer == other.fromPlayer
                   && nodeId == other.nodeId
                   && armyId == other.armyId
                   && requestId == other.requestId
                   && time == other.time;
        }
    }

    [BsonIgnoreExtraElements]
    public class CounterDescription : IDataStruct {
        [BsonElement("name", Order=1)]
        public string name;
        [BsonElement("value", Order=2)]
        public long value;
        /// <summary>
        /// reason is excluded from the Mongo document but is still sent through ISaver, so it
        /// exists only in the binary form.
        /// </summary>
        [BsonIgnore]
        public byte reason;

        /// <summary> for reflection </summary>
        public CounterDescription() {}

        public CounterDescription(string name, long value, byte reason) {
            this.name = name;
            this.value = value;
            this.reason = reason;
        }

        /// <summary>
        /// The wire order is name, value, reason.
        /// </summary>
        public void serialize(ISaver saver) {
            saver.Add(ref name);
            saver.Add(ref value);
            saver.Add(ref reason);
        }
    }

    public class KontagentData : IDeserialisable {

        public Dictionary<string, string> dictionary = new Dictionary<string, string>();

        /// <summary>
        /// Shared by all instances and used only for load diagnostics.
        /// </summary>
        private static readonly Logger _log = Logger.get(typeof (KontagentData));

        private static string KD_ID = "id";
        private static string KD_VALUE = "value";

        /// <summary>
        /// Returns false and logs a warning when the path is null. Returns false and logs a fatal
        /// error when the storage file fails to load. Otherwise it fills the dictionary and returns
        /// true. Entries are added to the existing dictionary without clearing it first.
        /// </summary>
        public bool Load(string fileName) {
            CStorageFolder data = new CStorageFolder();

            if (null != fileName) {
                if (CStorageSerializer.loadFromFile(fileName, data, false, false)) {
                    Deserialize(data);
                }
                else {
                    _log.Fatal("Error loading file - '{0}'", fileName);
                    return false;
                }

                return true;
            }

            _log.Warn("Kontagent Data config path is null.");
            return false;
        }

        /// <summary>
        /// This type only reads. Writing it back is not supported and always throws.
        /// </summary>
        public void Serialize(CStorageFolder to, params object[] parameters) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Each child folder of prms supplies an "id" and a "value" string. Dictionary.Add throws
        /// ArgumentException on a repeated id, including ids already added by an earlier Load.
        /// </summary>
        public void Deserialize(CStorageFolder prms, params object[] parameters) {

            foreach (CStorageFolder folder in prms.Items) {
                //Ид
                string id = folder.GetItemAsString(KD_ID);

                //Значение
                string value = folder.GetItemAsString(KD_VALUE);

                dictionary.Add(id, value);
            }
        }
    }

    public class ResurrectHelper {

        /// <summary>
        /// Works out which lost units in unitsSklep can go back into the active army and what that
        /// costs. Each stack is measured on its own against the whole buffed leadership, not
        /// against what other stacks already use. Example: leadership 100 and unit cost 10 give
        /// room for 10; a stack of 6 with 7 lost units adds 4, costing 4 times resurrectCost in
        /// money plus one tier-based stamina charge. Returns true if any stack gets units. The
        /// outputs are zeroed and the list is created even when the result is false.
        /// </summary>
        public static bool calculateFitCurrentLeadershipCost([NotNull] HeroDescription hero, out List<ArmyStoreDescription> creaturesForResurrect, out uint moneyCost, out uint staminaCost) {
            bool isFit = false;
            moneyCost = staminaCost = (uint)0;
            creaturesForResurrect = new List<ArmyStoreDescription>();

            if (hero.activeArmyDescription != null && hero.activeArmyDescription.stacks != null) {
                // Leadership after the hero's impacts have been applied. This is the budget for
                // each stack.
                uint currentBuffedLeadership = hero.impacts.getBuffedLeadership(hero.leadership);

                foreach (StackDescription stack in hero.activeArmyDescription.stacks) {
                    uint creatureLeadershipCost = StackDescription.getCreatureLeadershipCost(stack.creature_id);
                    if (0u == creatureLeadershipCost) {
                        // несуществующий юнит
                        continue;
                    }

                    // Uses the upgraded unit description, given the hero's upgrades and equipment.
                    // Its leaderShipCost and resurrectCost may differ from the base cost checked
                    // above.
                    ArmyUnit creature = UpgradeUnitManager.getInstanceDescription(stack.creature_id, hero.listUpgradeCreatures, hero.equipment);

                    if (null == creature || 0u == creature.leaderShipCost) {
                        continue;
                    }

                    // The largest count this unit type could reach by itself within the
                    // leadership. A zero cost was already skipped, so the division is defined.
                    uint canPossessCount = currentBuffedLeadership/creature.leaderShipCost; 
                    // Если уже пр. то скип этот стэк.
                    if (stack.count >= canPossessCount) {
                        continue;
                    }

                    uint lostUnitCount = hero.unitsSklep.getCreatureCountByCreatureId(stack.creature_id);
                    if (0u < lostUnitCount && canPossessCount >= stack.count) {
                        // Never adds more than were lost, and never more than the headroom left
                        // above the current stack count.
                        uint addCreatureCount = Math.Min(canPossessCount - stack.count, lostUnitCount);

                        if(0 < addCreatureCount) {
                            ArmyStoreDescription storeItem = new ArmyStoreDescription(stack.creature_id, addCreatureCount);
                            creaturesForResurrect.Add(storeItem);

                            UnitTir tier = creature.tier;
                            // Stamina is charged once per resurrected stack by tier, not per
                            // creature. Money is charged per creature.
                            staminaCost += hero.getRessurectionStaminaCost(tier);
                            moneyCost += creature.resurrectCost * addCreatureCount;
                            isFit = true;
                        }
                    }
                }
            }

            return isFit;
        }
    }

    /// <summary>
    /// Данные по рунам игрока:
    /// содержимое магазина и активные панели.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class RunesData : ICopy, IDataStruct {
        public Panels activePanels = new Panels();
        public List<Item> store = new List<Item>();

        /// <summary>
        /// Item id of the power rune the player holds; uint.MaxValue when none is held now, and
        /// null while the player has never received one (the first one is free).
        /// </summary>
        [BsonIgnoreIfNull]
        public UInt32DataStruct powerRuneItemId;

        private Logger _log = Logger.get(typeof (RunesData));

        /// <summary>
        /// Adds a positive itemCount or removes a negative one. The count is first clamped into int
        /// range. Zero, or an empty-slot id, does nothing. Removing a rune that is not in the store
        /// only logs an error and returns false. For an existing entry the sum is computed in long
        /// and clamped: store 5 with change -8 gives 0 plus an error log. An entry whose count
        /// reaches 0 stays in the store.
        /// </summary>
        public bool addRemoveRuneFromStore(uint itemId, long itemCount, out Item item) {
            bool isChanged = false;
            item = null;

            if ((itemId != uint.MaxValue) && (0 != itemCount)) {
                int count = ((itemCount > int.MaxValue) ? int.MaxValue : ((itemCount < int.MinValue) ? int.MinValue : (int) itemCount));
                item = findRuneInStore(itemId);
                if (null == item) {
                    if (0 < itemCount) {
                        item = new Item(itemId, count);
                        store.Add(item);
                        isChanged = true;
                    } else {
                        _log.Error("RunesData.addRemoveRuneFromStore(): try remove runeId={0} removedCount={1}, rune not found in store",
                            itemId, itemCount);
                    }
                } else {
                    long tmp = item.count;
                    tmp += count;

                    if (tmp < 0) {
                        _log.Error("RunesData.addRemoveRuneFromStore(): try change runes count, id={0} changedCount={1} countInStore={2}",
                            itemId, itemCount, item.count);
                        item.count = 0;
                    } else if (tmp > int.MaxValue) {
                        item.count = int.MaxValue;
                    } else {
                        item.count = (int) tmp;
                    }

                    isChanged = true;
                }
            }

            return isChanged;
        }

        /// <summary>
        /// Searches only the panels, attack first, not the store.
        /// </summary>
        public Item findActiveRune(uint itemId) {
            return activePanels.findRune(itemId);
        }

        /// <summary>
        /// uint.MaxValue is the empty-slot id, so it never matches. A null store also yields null.
        /// </summary>
        public Item findRuneInStore(uint itemId) {
            Item item = null;

            if (null != store) {
                if (itemId != uint.MaxValue) {
                    item = store.Find(it => itemId == it.id);
                }
            }

            return item;
        }

        /// <summary>
        /// Empties both panels back into the store.
        /// </summary>
        public void returnRunesToStore() {
            _returnRunesToStore(activePanels.attackPanel);
            _returnRunesToStore(activePanels.castlePanel);
        }

        /// <summary>
        /// Each slot with a real id and a positive count is merged into the store by id. A copy is
        /// stored because the panel slot object is reset right afterwards. Every slot, including
        /// zero-count ones, then becomes empty (uint.MaxValue, 0). Panel sizes do not change.
        /// </summary>
        private void _returnRunesToStore(List<Item> list) {
            list.ForEach(it=>{
                if(it.id != uint.MaxValue) {
                    if(it.count > 0) {
                        Item itemInStore = findRuneInStore(it.id);
                        if(null == itemInStore) {
                            store.Add(new Item(it));
                        } else {
                            itemInStore.count += it.count;    
                        }
                    }                     
                }

                it.id = uint.MaxValue;
                it.count = 0;
            });
        }

        /// <summary>
        /// The wire order is panels, store, power rune. The power rune wrapper may be null.
        /// </summary>
        public void serialize(ISaver saver) {
            saver.Add(ref activePanels);
            saver.Add(ref store);
            saver.Add(ref powerRuneItemId);
        }

        /// <summary>
        /// Each part is copied through its own helper. A null powerRuneItemId stays null, which
        /// keeps its meaning of "never received". The copy gets its own logger from the field
        /// initializer.
        /// </summary>
        public ICopy getCopy() {
            return new RunesData {
                activePanels = (Panels)activePanels.getCopy(),
                store = Copy.Copy.getListCopy(store),
                powerRuneItemId = powerRuneItemId == null ? null : new UInt32DataStruct(powerRuneItemId.data)
            };
        }

        public class Item : ICopy, IDataStruct {
            /// <summary>
            /// uint.MaxValue with count 0 is an empty slot, as used throughout RunesData.
            /// </summary>
            public uint id = uint.MaxValue;
            public int count = 0;

            public Item() {}

            public Item(uint id, int count) {
                this.id = id;
                this.count = count;
            }

            public Item(Item item) {
                id = item.id;
                count = item.count;
            }

            public void serialize(ISaver saver) {
                saver.Add(ref id);
                saver.Add(ref count);
            }

            public ICopy getCopy() {
                return new Item(id, count);
            }
        }

        /// <summary>
        /// Each panel has a fixed number of slots. Runes are placed by changing slot contents, not
        /// by adding or removing list entries, and isValid enforces those sizes.
        /// </summary>
        public class Panels : ICopy, IDataStruct {
            public const int attackPanelItemsCount = 4;
            public List<Item> attackPanel = new List<Item>(attackPanelItemsCount);

            public const int castlePanelItemsCount = 4;
            public List<Item> castlePanel = new List<Item>(castlePanelItemsCount);

            /// <summary>
            /// Fills both panels with empty slots so every index exists from the start.
            /// </summary>
            public Panels() {
                for (int i = 0; i < attackPanelItemsCount; i++) {
                    attackPanel.Add(new Item());
                }

                for (int i = 0; i < castlePanelItemsCount; i++) {
                    castlePanel.Add(new Item());
                }
            }

            /// <summary>
            /// Valid only when both lists exist, each has exactly its fixed slot count, and
            /// _checkItems passes. This can be used to reject panels read from storage or the
            /// client.
            /// </summary>
            public static bool isValid(Panels panels) {
                return (null != panels) && (null != panels.attackPanel) && (attackPanelItemsCount == panels.attackPanel.Count) &&
                       (null != panels.castlePanel) && (castlePanelItemsCount == panels.castlePanel.Count) && panels._checkItems();
            }

            /// <summary>
            /// Spends one unit from each occupied castle slot with a positive count. The slot keeps
            /// its id even when the count reaches 0. Returns whether any slot changed.
            /// </summary>
            public bool removeCastleRuneBeforeBattle() {
                bool changed = false;
                castlePanel.ForEach(it=>{
                    if(it.id != uint.MaxValue) {
                        if(it.count > 0) {
                            --it.count;
                            changed = true;
                        }
                    }
                });

                return changed;
            }

            /// <summary>
            /// Returns the first attack-panel slot with the id, otherwise the first castle-panel
            /// slot. The empty id uint.MaxValue always gives null.
            /// </summary>
            public Item findRune(uint itemId) {
                Item item = null;

                if (itemId != uint.MaxValue) {
                    item = attackPanel.Find(it => itemId == it.id);
                    if (null == item) {
                        item = castlePanel.Find(it => itemId == it.id);
                    }
                }

                return item;
            }

            /// <summary>
            /// Subtracts up to count from the slot found by findRune, flooring at 0. A slot with 3
            /// and count 5 ends at 0. The slot keeps its id. Returns false when count is 0, the
            /// rune is not on a panel, or the slot is already empty.
            /// </summary>
            public bool removeRune(uint itemId, uint count, out Item outItem) {
                bool removed = false;
                outItem = null;

                if (0 < count) {
                    Item item = findRune(itemId);
                    if (null != item) {
                        if (0 < item.count) {
                            int cnt = (int)count;
                            if (item.count <= cnt) {
                                item.count = 0;
                            } else {
                                item.count -= cnt;
                            }

                            outItem = item;
                            removed = true;
                        }
                    }
                }

                return removed;
            }

            /// <summary>
            /// Puts both panels into one temporary list and pops slots off the end. Validation
            /// fails on a null slot, a negative count, or a real rune id that appears again among
            /// the slots not yet popped. So each rune id may sit in only one slot across both
            /// panels, while empty slots may repeat.
            /// </summary>
            private bool _checkItems() {
                List<Item> tmpItemsList = new List<Item>(attackPanelItemsCount + castlePanelItemsCount);

                attackPanel.ForEach(it => tmpItemsList.Add(it));
                castlePanel.ForEach(it => tmpItemsList.Add(it));

                Item item = null;
                while (_extractLastItem(tmpItemsList, out item)) {
                    if (null == item) {
                        return false;
                    }

                    if (0 > item.count) {
                        return false;
                    }

                    if (uint.MaxValue == item.id) {
                        continue;
                    }

                    if (null != tmpItemsList.Find(it => (null != it) && (it.id == item.id))) {
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// Removes and returns the last element. Returns false once the list is empty, which
            /// ends the loop in _checkItems.
            /// </summary>
            private bool _extractLastItem(List<Item> list, out Item item) {
                item = null;

                if (null != list && 0 != list.Count) {
                    int itemIndex = list.Count - 1;
                    item = list[itemIndex];
                    list.RemoveAt(itemIndex);

                    return true;
                }

                return false;
            }

            public void serialize(ISaver saver) {
                saver.Add(ref attackPanel);
                saver.Add(ref castlePanel);
            }

            /// <summary>
            /// Both slot lists are rebuilt with Copy.getListCopy. This initializer replaces the
            /// lists that the constructor just filled.
            /// </summary>
            public ICopy getCopy() {
                return new Panels {
                    attackPanel = Copy.Copy.getListCopy(attackPanel),
                    castlePanel = Copy.Copy.getListCopy(castlePanel)
                };
            }
        }
    }

    [BsonIgnoreExtraElements]
    public class RubyInfo : IDataStruct {
        /// <summary>
        /// DateTime.MinValue means the ruby has never been looted, so it is not present and can be
        /// looted right away.
        /// </summary>
        public RubyInfo() {
            lootLastTime = DateTime.MinValue.ToBinary();
        }

        /// <summary>
        /// The ruby is present for rubyLifeTime hours after the last loot. Example: a loot at 10:00
        /// with a lifetime of 2 is present until 12:00, exclusive.
        /// </summary>
        public bool isPresent(DateTime currTime) {
            double rubyLifeTime = _getBaseCoefficients().rubyLifeTime;
            return currTime < DateTime.FromBinary(lootLastTime).AddHours(rubyLifeTime);
        }

        /// <summary>
        /// Next loot time is the last loot plus lifetime plus cooldown hours. A lifetime of 2 with
        /// a cooldown of 22 after a 10:00 loot gives 10:00 the next day.
        /// </summary>
        public DateTime getLootNextTime() {
            double rubyLifeTime = _getBaseCoefficients().rubyLifeTime;
            double rubyCooldownTime = _getBaseCoefficients().rubyCooldownTime;
            return DateTime.FromBinary(lootLastTime).AddHours(rubyLifeTime + rubyCooldownTime);
        }

        /// <summary>
        /// Becomes negative once the ruby has expired. Callers get no clamp to zero.
        /// </summary>
        public TimeSpan getRemainLifeTime(DateTime currTime) {
            double rubyLifeTime = _getBaseCoefficients().rubyLifeTime;
            return DateTime.FromBinary(lootLastTime).AddHours(rubyLifeTime) - currTime;
        }

        public bool canLootRuby(DateTime currTime) {
            return currTime >= getLootNextTime();
        }

        public void serialize(ISaver saver) {
            saver.Add(ref lootLastTime);
        }

        /// <summary>
        /// Coefficients are fetched from the current session on every call rather than cached, so
        /// every timing method needs a session to exist.
        /// </summary>
        private Logic.BaseCoefficients _getBaseCoefficients() {
            return GameCore.getSession().baseCoefficients;
        }

        /// <summary>
        /// Stores a DateTime in ToBinary form. It is the only field serialized.
        /// </summary>
        public long lootLastTime;
    }

    public class APvpBattleResult : IDataStruct {
        /// <summary>
        /// Both sides default to the invalid object id until they are filled in.
        /// </summary>
        public ulong aggressor = Protocol.ObjectId.invalidId.value;
        public ulong defender = Protocol.ObjectId.invalidId.value;

        public bool isDefenderWin;
        public List<uint> usedDefenderRunes;

        public int defenderWarpoints; // Сколько получил защищающийся очков в бою.
        public int defenderClientId = -1; // ID соц. сети обороняющегося игрока.

        /// <summary>
        /// Elo change stored in thousandths, as an int, so it can travel through the saver.
        /// </summary>
        public int _defenderDeltaEloRating;

        public APvpBattleResult() {}

        /// <summary>
        /// Turns the stored thousandths back into a double: 12346 gives 12.346.
        /// </summary>
        public double getDefenderDeltaEloRating() {
            return (_defenderDeltaEloRating / 1000d);
        }

        /// <summary>
        /// Keeps three decimals: 12.3456 becomes 12346. Convert.ToInt32 rounds to the nearest
        /// value, ties to even, and throws OverflowException if the scaled value leaves int range.
        /// </summary>
        public void setDefenderDeltaEloRating(double deltaElo) {
            _defenderDeltaEloRating = Convert.ToInt32(deltaElo * 1000d);
        }

        /// <summary>
        /// uint.MaxValue means no sphere item, matching the empty-id convention used elsewhere.
        /// </summary>
        public uint sphereItemId = uint.MaxValue;
        public uint sphereItemCount;

        public int deltaGold = 0;
        public bool isAggrStolenGold = false; // Ворует ли у него золото нападающий

        /// <summary>
        /// All eleven fields are written in this order. Readers rely on it, so new fields should go
        /// at the end.
        /// </summary>
        public void serialize(ISaver saver) {
            saver.Add(ref aggressor);
            saver.Add(ref defender);
            saver.Add(ref isDefenderWin);
            saver.Add(ref usedDefenderRunes);
            saver.Add(ref defenderWarpoints);
            saver.Add(ref defenderClientId);
            saver.Add(ref _defenderDeltaEloRating);
            saver.Add(ref sphereItemId);
            saver.Add(ref sphereItemCount);
            saver.Add(ref deltaGold);
            saver.Add(ref isAggrStolenGold);
        }
    }

    public class PvpTopHeroes : ICopy, IDataStruct {

        /// <summary>
        /// Used only as the initial list capacity. Nothing here limits how many entries the list
        /// can hold.
        /// </summary>
        public const int topPlayersCount = 101;
        public List<PvpTopHeroEntry> topHeroes = new List<PvpTopHeroEntry>(topPlayersCount);

        public List<RatingTopValue> ratingTopValues = new List<RatingTopValue>();

        public PvpTopHeroes() {}

        /// <summary>
        /// Keeps references to the given lists without copying them, so later changes by the caller
        /// show up here.
        /// </summary>
        public PvpTopHeroes(List<PvpTopHeroEntry> topHeroes, List<RatingTopValue> ratingTopValues) {
            this.ratingTopValues = ratingTopValues;
            this.topHeroes = topHeroes;
        }

        /// <summary>
        /// Clears the lists in place, which also empties any list a caller passed to the
        /// constructor.
        /// </summary>
        public void clear() {
            topHeroes.Clear();
            ratingTopValues.Clear();
        }

        public void serialize(ISaver saver) {
            saver.Add(ref topHeroes);
            saver.Add(ref ratingTopValues);
        }

        /// <summary>
        /// Builds new lists with Copy.getListCopy, so the copy no longer shares list instances with
        /// this object.
        /// </summary>
        public ICopy getCopy() {
            return new PvpTopHeroes {
                ratingTopValues = Copy.Copy.getListCopy(ratingTopValues),
                topHeroes = Copy.Copy.getListCopy(topHeroes)
            };
        }
    }
}
