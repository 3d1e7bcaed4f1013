/*
 * Wraps one player event for binary transfer: a message type, a creation timestamp, a sent flag
 * and a payload whose concrete class depends on the type. Writing sends the three header fields
 * and then lets the payload serialize itself. Reading takes the header back first, then asks the
 * static factory for an empty payload that matches the type just read, and fills it from the
 * remaining data. The factory's type-to-class table is therefore the contract both ends share, and
 * a type missing from it is read with no payload.
 */
using Network.Core.BinSaver;
using ZENRAVIA.Server.Times;

namespace Protocol
{
    public class PlayerRuntimeEventsData : IDataStruct
    {
        /// <summary>
        /// The event type is kept as a plain int so the saver can move it by ref; the msgType
        /// property casts it to and from the enum.
        /// </summary>
        int _msgType;
        
        public int time; //время создания эвента

        public bool read = false; //отправлялось ли событие на клиент. Добавлялось для исключения многократных рассылок.

        /// <summary>
        /// Payload object, set only by the typed constructor or by a read, and exposed read-only
        /// through messageData.
        /// </summary>
        IDataStruct _messageData;

        /// <summary>
        /// Builds an outgoing event: it stores the payload, records the type and stamps the current
        /// Unix time.
        /// </summary>
        public PlayerRuntimeEventsData(SharedTypes.EVENT_MESSAGE_TYPES type, IDataStruct data)
        {
            this._messageData = data;
            msgType = type;
            time = TimeManager.getUnixTime();
        }

        /// <summary>
        /// Empty shell for reading. The type stays at the enum value for zero and the payload stays
        /// null until serialize fills them; time is stamped now and then overwritten by the read.
        /// </summary>
        public PlayerRuntimeEventsData()
        {
            time = TimeManager.getUnixTime();
        }

        /// <summary>
        /// Enum view over _msgType. No range check is made, so any int read from the stream casts
        /// to an enum value, even one that is not defined.
        /// </summary>
        public SharedTypes.EVENT_MESSAGE_TYPES msgType
        {
            get { return (SharedTypes.EVENT_MESSAGE_TYPES)_msgType; }
            set { _msgType = (int)value; }
        }

        public IDataStruct messageData { get { return _messageData; } }

        /// <summary>
        /// Virtual so that derived events can extend the layout. The header order is type, time,
        /// then read flag; the type must come first because the read branch needs it to pick the
        /// payload class.
        /// </summary>
        public virtual void serialize(ISaver saver)
        {
            saver.Add(ref _msgType);
            saver.Add(ref time);
            saver.Add(ref read);

            // When writing, a null payload adds nothing after the header. A reader skips the
            // payload only for types the factory maps to null, so a null payload has to go with
            // such a type.
            if (!saver.isReader())
            {
                if (messageData != null)
                    messageData.serialize(saver);
            }
            else
            {
                // Replaces any existing payload with a fresh instance chosen by the type just
                // read. For example, MESSAGE_TYPE_MONEY_CHANGED gives an Int64DataStruct, which
                // then reads its own fields. A type the factory does not know returns null, and
                // the read ends after the header.
                _messageData = _create(msgType);
                if (_messageData != null) 
                _messageData.serialize(saver);
            }
        }

        /// <summary>
        /// Maps each event type to a new, empty payload of the class used to write it. Grouped
        /// cases share one payload class, and the same class can also appear in more than one
        /// group.
        /// </summary>
        static IDataStruct _create(SharedTypes.EVENT_MESSAGE_TYPES type)
        {
            switch (type)
            {
                // These fourteen event types, through ELO_RATING_CHANGED, all carry a single
                // 32-bit integer payload.
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_ITEM_USED:
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_PATROL_STARTED:
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_PATROL_FINISHED:
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_MOVE_TO_NODE:
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_PVP_TITLE_CHANGED:
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_PVP_LEGION_CHANGED:
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_GM_SET:
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_UNLOCK_NODE_ACCEPT:                            
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_NEW_UNIT:                
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CASTLE_STRUCTURE_BUILD_COMPLETE:
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CASTLE_UPGRADE_COMPLETE:
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CASTLE_STRUCTURE_UNLOCK_COMPLETE:
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CASTLE_STRUCTURE_PRODUCTION_COMPLETE:
                
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_ELO_RATING_CHANGED:
                    return new SharedTypes.Int32DataStruct();
                                
                // These two types carry a pair of 32-bit integers.
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_ARMY_COOLDOWN_RESET:
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CASTLE_STRUCTURE_UPGRADE_COMPLETE:
                    return new SharedTypes.Int32PairDataStruct();
                                
                // These ten types, hero removal among them, carry one signed 64-bit integer.
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_EXP_CHANGED:
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_LEADERSHIP_CHANGED:
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_STAMINA_CHANGED:
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_MONEY_CHANGED:
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CHARISMA_CHANGED:
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CRYSTAL_CHANGED:
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_SET_PENALTY_NEXT_MM_PVP:
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_FREE_CRYSTAL_CHANGED:
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_WARPOINTS_CHANGED:
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_HERO_REMOVE:
                    return new SharedTypes.Int64DataStruct();
                                
                                    
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_PURCHASE_FOR_REAL_MONEY:
                    return new SharedTypes.PurchaseForCreditsData();

                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_PURCHASE_FOR_VIRTUAL_MONEY:
                    return new SharedTypes.TryPurchaseItem();

                // Creature resurrection uses the same list payload as REINFORCEMENT below, so both
                // are read as a list of army store descriptions.
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_RESURRECT_CREATURES:
                    return new SharedTypes.ArmyStoreDescriptionList();

                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_INVENTORY_CHANGED:
                    return new SharedTypes.InvetoryChangeItemDescription();

                // Reputation and currency changes share one payload class.
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_REPUTATION_CHANGED:
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CURRENCY_CHANGED:
                    return new SharedTypes.FractionInfo();

                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_BOOSTER_OPENED:
                    return new SharedTypes.BoosterOpenedResult();
                
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_LOTTERY_BOX_OPENED:
                    return new SharedTypes.LotteryBoxOpenedResult();

                // Start, end and prolongation of an impact all carry the same description payload.
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_IMPACT_START:
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_IMPACT_END:
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_IMPACT_PROLONGATE:
                    return new SharedTypes.GlobalImpacts.GlobalImpactDescription();

                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_ACHIEVEMENT:
                    return new SharedTypes.AchievementData();

                // Adding and resurrecting a creature share the single-entry payload, while
                // RESURRECT_CREATURES above uses the list form.
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CREATURE_ADDED:
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CREATURE_RESURRECT:
                    return new SharedTypes.ArmyStoreDescription();

                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_STARTUP_NOTIFICATION:
                    return new SharedTypes.StartupNotification();

                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_HERO_LEVELUP:
                    return new SharedTypes.LevelUpData();

                // Both restriction kinds share one payload.
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_BAN_SET:
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_GAG_SET:
                    return new SharedTypes.Restrict();


                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_REINFORCEMENT:
                    return new SharedTypes.ArmyStoreDescriptionList();

                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_QUEST_END:
                    return new SharedTypes.QuestEndMessage(); 

                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CREATURE_UPGRADED:
                    return new SharedTypes.UpgradeUnitData();

                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_KING_REWARD:
                    return new SharedTypes.KingReward();

                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_ABILITY_UPGRADED:
                    return new SharedTypes.UpgradeSpellData();

                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_GIFT_RECEIVED:
                    return new SharedTypes.GiftFromPlayer();

                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_SUBSCRIPTION_COMPLETED:
                    return new SharedTypes.SubscriptionComplete();

                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_PROMO_CODE_ACTIVATED:
                    return new SharedTypes.PromoCodeActivationData();

                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_INVITE_TO_GAME:
                    return new SharedTypes.InviteToGame();

                // Link acceptance and the six clan events carry only a string.
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_EXTERNAL_LINK_ACCEPT:
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CLAN_DISSOLVE:
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CLAN_MEMBER_KICK:
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CLAN_CREATED:
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CLAN_ENTERED:
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CLAN_RENAMED:
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CLAN_LEAVE:
                    return new SharedTypes.StringDataStruct();

                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_DUNGEON_ACCEPT:
                    return new SharedTypes.HeroDungeonRequest();

                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_DUNGEON_COMPLETE:
                    return new SharedTypes.HeroDungeonSimpleInfo();

                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_DUNGEON_INVITE_COOLDOWN:
                    return new SharedTypes.HeroDungeonsCooldown();
                
                // Both gift kinds share one payload class.
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_EXTERNAL_LINK_GIFT:
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_DUNGEON_GIFT:
                    return new SharedTypes.ExternalLinkGiftData();

                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_EXTERNAL_LINK_ASK_FRIEND_STAMINA:
                    return new SharedTypes.ExternalLinkAskFriendStaminaData();

                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_COLLECTION_COMPONENT_REWARD_FOR_HELP:
                    return new SharedTypes.AcceptCollectionItemData();

                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_COLLECTION_COMPONENT_GIVE_ITEM:
                    return new SharedTypes.AskCollectionItemData();

                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_DUNGEON_REQUEST:
                    return new SharedTypes.DungeonRequestInfo();

                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_EQUIPMENT_ITEM_SOLD:
                    return new SharedTypes.EquipmentItemSoldData();

                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_REFLECTED_COMMON_COUNTER_CHANGE:
                    return new SharedTypes.CounterDescription();

                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CASTLE_UPDATE_DATA:
                    return new SharedTypes.CastleData();

                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CASTLE_ATTACK_LOG_UPDATE_DATA:
                    return new SharedTypes.HeroCastleAttackLog();

                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CASTLE_ATTACK_RESULT_EVENT:
                    return new SharedTypes.APvpBattleResult();

                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CASTLE_ATTACK_LOG_NEW_MESSAGE:
                    return new SharedTypes.HeroCastleAttackLogItem();

                // The only type here with an unsigned 64-bit payload; the other 64-bit types above
                // use the signed struct.
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_RESET_APVP_OPPONENT:
                    return new SharedTypes.UInt64DataStruct();

				case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_MEGAPHONE_CHAT_EVENT:
					return new SharedTypes.MegaphoneEvent();

				case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_INVITE_CLAN:
				    return new SharedTypes.InviteClanData();

				// Unlisted types, including any enum value not added here, yield null, so
				// serialize reads no payload for them. A new payload-carrying type must be added
				// here, or its payload bytes are left unread.
				default:
					return null;
            }
        }

    }
}
