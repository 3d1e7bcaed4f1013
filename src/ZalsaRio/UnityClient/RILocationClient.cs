/*
 * Sends location events and data from this client to a remote peer as numbered remote calls, and
 * routes the replies of the two calls that return values back to caller callbacks. Each method
 * that sends a call first checks isDestroyed; it then packs its arguments into a dictionary keyed
 * by argument position and passes that dictionary, with a fixed method id, to the base class's
 * rCall or rCallWithRet. Before sending, RObjSerializer converts remote objects, StructSerializer
 * converts structured values, ListSerializer converts lists, and unsigned integers are cast to
 * int. getChatClient (id 13) and getExtraConnectionParameters (id 46) register a callback, and
 * processResponse later matches the reply's method id, converts the returned value and invokes
 * that callback. commit sends a byte buffer through call id 225.
 */
using System;
using System.Collections.Generic;


using Protocol;
using AI;
using SharedTypes;
using Node = Network.Core.Node;
using ZENRAVIA.Server.Battle;
using ZENRAVIA.Server.Location.Neighbours;
using ZENRAVIA.Server.Location.ArmyManager;
using ZENRAVIA.Server.Location.CastleManager;
using Network.Core.RClasses;
using Network.Core.BinSaver;
using Network.Core;


namespace ZalsaRio.UnityClient {
/**
* Unity RPC client of RILocationServer
*/
public sealed class RILocationClient: Network.Core.RClasses.REntityBase {

    /// <summary>
    /// Passes the network and the integer parameter array straight to REntityBase. Apart from the
    /// writer that commit reuses, this class keeps no state of its own.
    /// </summary>
    public RILocationClient(Network.Core.NetworkBase network, int[] pars)
        : base(network, pars)
    {
    }

    /// error logger
    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(RILocationClient));

    #region RClassEntityBase
    /// md5 of interface description file
    public const string MD5 = "58e0be067415622908806771d0069ec5";
    /// <summary>
    /// Returns the MD5 constant, so code that works through REntityBase sees the same value as code
    /// that reads RILocationClient.MD5 directly.
    /// </summary>
    public override string md5
    {
        get { return MD5; }
    }

    /// entity type id
    public const int _typeId = 1258931760;

    /// entity type id
    public override int typeId
    {
        // Returns the _typeId constant through the base-class property, so both ways of reading
        // the type id give the same number.
        get { return _typeId; }
    }
    #endregion

    /// <summary>
    /// Runs when the garbage collector finalizes an unreferenced instance, on the finalizer thread
    /// rather than the caller's thread, and hands the teardown to _destroy.
    /// </summary>
    ~RILocationClient()
    {
        _destroy();
    }

    #region RILocationClient methods

    #region commitChanges
    /// <summary>
    /// Left null until the first commit creates it, then reused by later commits so that each
    /// commit does not allocate a new writer.
    /// </summary>
    private ManagedWriter _tinyWriter = null;

    public void commit()
    {
        // A destroyed entity logs an error and sends nothing. commit returns void, so the caller
        // cannot tell from the result that nothing was sent.
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already"); return;
        }
        // Lazy creation: the first commit builds the writer, and every later commit takes the else
        // branch and clears it instead.
        if (_tinyWriter == null)
        {
            _tinyWriter = new ManagedWriter();
        }
        else
        {
            // Clear empties the reused writer, so bytes left from an earlier commit are not sent
            // again.
            _tinyWriter.Clear();
        }
        // Sends the writer's current bytes through _commitChanges, which issues remote call 225.
        // No bytes are written between creating or clearing the writer and this read.
        _commitChanges(_tinyWriter.GetByteData());
    }

    /**
     Generated from:
     [RCall(226)]
     private bool _applyChanges(Byte[] data);
    */
    private bool _applyChanges(Network.Core.NetworkBase network, byte[] data)
    {
        // This overload, which takes the network, returns true without reading data or the
        // network. The overload taking only the byte array is the one that sends call 226.
        bool result = true;
        return result;
    }
    #endregion

    /**
     Generated from :
     [RCall(0)]
     public void onSetValorMedal(UInt32 nodeId, Boolean bSet)
    */
    public void onSetValorMedal(uint nodeId, System.Boolean bSet)
    {
        // The same guard appears in every sending method. Once the entity is destroyed, the call
        // is logged as an error and dropped before any dictionary is built or rCall is reached.
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        // The dictionary keys are argument positions in declaration order, and its capacity equals
        // the argument count, here 2, so it never needs to grow.
        var parameters = new System.Collections.Generic.Dictionary<byte, object>(2);
        // The uint node id is cast to int. In an unchecked context, values above int.MaxValue
        // wrap: 3000000000 is sent as -1294967296, which has the same 32-bit pattern and reads
        // back as the original uint.
        parameters.Add((byte)0, (int)nodeId);
        parameters.Add((byte)1, bSet);

        // The byte method id picks the remote method. The public calls in this class use ids 0
        // through 54, one each, and the number matches the RCall id in each method's header
        // comment.
        this.rCall((byte)0 , parameters);
    }

    /**
     Generated from :
     [RCall(1)]
     public void initHeroNodesMedal(List<System.UInt32> nodes, List<SharedTypes.CountLimitPair> nodesVictories)
    */
    public void initHeroNodesMedal(System.Collections.Generic.List<System.UInt32> nodes, System.Collections.Generic.List<SharedTypes.CountLimitPair> nodesVictories)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(2);
        // ListSerializer turns each list into an array before sending. The two lists are separate
        // arguments, and nothing here checks that they have the same length.
        parameters.Add((byte)0, ListSerializer.toArray(nodes));
        parameters.Add((byte)1, ListSerializer.toArray(nodesVictories));

        this.rCall((byte)1 , parameters);
    }

    /**
     Generated from :
     [RCall(2)]
     public void onAddHistoryQuest(SharedTypes.ArchiveQuest history)
    */
    public void onAddHistoryQuest(SharedTypes.ArchiveQuest history)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(1);
        // StructSerializer.toArray takes its argument by ref. The reference points at this
        // method's own parameter variable, not at the caller's variable.
        parameters.Add((byte)0, StructSerializer.toArray(ref history));

        this.rCall((byte)2 , parameters);
    }

    /**
     Generated from :
     [RCall(3)]
     public void specificClanOperationComplete(Int32 errorCode)
    */
    public void specificClanOperationComplete(int errorCode)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(1);
        // The error code is sent unchanged, and this class does not interpret its value.
        parameters.Add((byte)0, errorCode);

        this.rCall((byte)3 , parameters);
    }

    /**
     Generated from :
     [RCall(4)]
     public void setManagers(KBA.Server.Location.Neighbours.RINeighbourManager neighbourManager, KBA.Server.Location.ArmyManager.RIArmyManager armyManager, KBA.Server.Location.CastleManager.RICastleManager castleManager, AI.RICustomSettings settings, KBA.Server.Location.RIChatService chatService, System.String serverVersionHash)
    */
    public void setManagers(ZENRAVIA.Server.Location.Neighbours.RINeighbourManager neighbourManager, ZENRAVIA.Server.Location.ArmyManager.RIArmyManager armyManager, ZENRAVIA.Server.Location.CastleManager.RICastleManager castleManager, AI.RICustomSettings settings, ZENRAVIA.Server.Location.RIChatService chatService, System.String serverVersionHash)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(6);
        // Each remote-object argument at keys 0 to 4 goes through RObjSerializer.toArray. The
        // version hash string at key 5 is stored as given.
        parameters.Add((byte)0, RObjSerializer.toArray(neighbourManager));
        parameters.Add((byte)1, RObjSerializer.toArray(armyManager));
        parameters.Add((byte)2, RObjSerializer.toArray(castleManager));
        parameters.Add((byte)3, RObjSerializer.toArray(settings));
        parameters.Add((byte)4, RObjSerializer.toArray(chatService));
        parameters.Add((byte)5, serverVersionHash);

        // Sends six parameters under id 4. Keys 0 to 5 follow the parameter list, so reordering
        // the parameters would change what each key carries.
        this.rCall((byte)4 , parameters);
    }

    /**
     Generated from :
     [RCall(5)]
     public void onStartBattle(KBA.Server.Battle.RBattleInstance battle, Boolean showCountdownTimer)
    */
    public void onStartBattle(ZENRAVIA.Server.Battle.RBattleInstance battle, System.Boolean showCountdownTimer)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(2);
        // The battle object is serialized as a remote object, while the countdown flag at key 1 is
        // stored as a plain bool.
        parameters.Add((byte)0, RObjSerializer.toArray(battle));
        parameters.Add((byte)1, showCountdownTimer);

        this.rCall((byte)5 , parameters);
    }

    /**
     Generated from :
     [RCall(6)]
     public void onShowMessageBox(System.String label, Boolean isQuestion, Boolean isUseTemplate, Int32 mbId)
    */
    public void onShowMessageBox(string label, System.Boolean isQuestion, System.Boolean isUseTemplate, int mbId)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        // Capacity 4 matches the four arguments. The string and both booleans go in unconverted,
        // and mbId stays an int at key 3.
        var parameters = new System.Collections.Generic.Dictionary<byte, object>(4);
        parameters.Add((byte)0, label);
        parameters.Add((byte)1, isQuestion);
        parameters.Add((byte)2, isUseTemplate);
        parameters.Add((byte)3, mbId);

        this.rCall((byte)6 , parameters);
    }

    /**
     Generated from :
     [RCall(7)]
     public void onBattleInviteRequestCanceled(Protocol.ObjectId agressor, Int32 errorCode)
    */
    public void onBattleInviteRequestCanceled(Protocol.ObjectId agressor, int errorCode)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(2);
        // Only the ObjectId's value is sent, cast to long, so the receiver gets a plain 64-bit
        // number at key 0 rather than an ObjectId.
        parameters.Add((byte)0, (long)agressor.value);
        parameters.Add((byte)1, errorCode);

        this.rCall((byte)7 , parameters);
    }

    /**
     Generated from :
     [RCall(8)]
     public void serverTimeSync(Int32 serverUnixTime)
    */
    public void serverTimeSync(int serverUnixTime)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(1);
        // The Unix time is sent as the given signed 32-bit int, with no conversion.
        parameters.Add((byte)0, serverUnixTime);

        this.rCall((byte)8 , parameters);
    }

    /**
     Generated from :
     [RCall(9)]
     public void OnSetDungeons(SharedTypes.HeroDungeons dungeons)
    */
    public void OnSetDungeons(SharedTypes.HeroDungeons dungeons)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(1);
        // The dungeon data is flattened by StructSerializer, like the other structured arguments,
        // before it is stored at key 0.
        parameters.Add((byte)0, StructSerializer.toArray(ref dungeons));

        this.rCall((byte)9 , parameters);
    }

    /**
     Generated from :
     [RCall(10)]
     public void patrolModeInitAsFinishState()
    */
    public void patrolModeInitAsFinishState()
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        // A call with no arguments passes the shared RMethodParams.DictionaryEmpty instead of
        // allocating a new dictionary. Every argument-less call in this class passes that same
        // dictionary.
        this.rCall((byte)10 , RMethodParams.DictionaryEmpty);
    }

    /**
     Generated from :
     [RCall(11)]
     public void onSetRatingsManagerData(SharedTypes.RatingsManagerData data)
    */
    public void onSetRatingsManagerData(SharedTypes.RatingsManagerData data)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(1);
        // The ratings data is converted by StructSerializer, taken by ref through the local
        // parameter, before sending.
        parameters.Add((byte)0, StructSerializer.toArray(ref data));

        this.rCall((byte)11 , parameters);
    }

    /**
     Generated from :
     [RCall(12)]
     public void onShowChat(SharedTypes.ChatDataDescription chatContent, Int32 chatId)
    */
    public void onShowChat(SharedTypes.ChatDataDescription chatContent, int chatId)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(2);
        // The chat content goes through StructSerializer, while chatId at key 1 stays a plain int.
        parameters.Add((byte)0, StructSerializer.toArray(ref chatContent));
        parameters.Add((byte)1, chatId);

        this.rCall((byte)12 , parameters);
    }

    /**
     Generated from :
     [RCall(13)]
     public void getChatClient(RILocationClient.getChatClientCallbackFunc callback)
    */
    public void getChatClient(RILocationClient.getChatClientCallbackFunc callback)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        // Unlike rCall, rCallWithRet also passes this entity and the callback. The reply comes
        // back through processResponse case 13, which hands the callback an RIChatClient.
        this.rCallWithRet((byte)13,
            RMethodParams.DictionaryEmpty,
            this, callback
        );
    }

    /**
     Generated from :
     [RCall(14)]
     public void onBoosterOpened(UInt32 creature_id1, UInt32 count1, UInt32 creature_id2, UInt32 count2, UInt32 creature_id3, UInt32 count3)
    */
    public void onBoosterOpened(uint creature_id1, uint count1, uint creature_id2, uint count2, uint creature_id3, uint count3)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        // All six uint values are cast to int, with creature ids and counts alternating in keys 0
        // to 5: id1, count1, id2, count2, id3, count3.
        var parameters = new System.Collections.Generic.Dictionary<byte, object>(6);
        parameters.Add((byte)0, (int)creature_id1);
        parameters.Add((byte)1, (int)count1);
        parameters.Add((byte)2, (int)creature_id2);
        parameters.Add((byte)3, (int)count2);
        parameters.Add((byte)4, (int)creature_id3);
        parameters.Add((byte)5, (int)count3);

        this.rCall((byte)14 , parameters);
    }

    /**
     Generated from :
     [RCall(15)]
     public void onExecuteScript(System.String name, System.String param)
    */
    public void onExecuteScript(string name, string param)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(2);
        // Both strings are stored as given, and a null name or param goes into the dictionary
        // unchanged.
        parameters.Add((byte)0, name);
        parameters.Add((byte)1, param);

        this.rCall((byte)15 , parameters);
    }

    /**
     Generated from :
     [RCall(16)]
     public void onSetItemsForCredits(SharedTypes.ItemForCreditList2 malls)
    */
    public void onSetItemsForCredits(SharedTypes.ItemForCreditList2 malls)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(1);
        // The item list structure is converted with StructSerializer, not ListSerializer, because
        // its declared type is a single value rather than a List.
        parameters.Add((byte)0, StructSerializer.toArray(ref malls));

        this.rCall((byte)16 , parameters);
    }

    /**
     Generated from :
     [RCall(17)]
     public void patrolModeEvent(Int32 index)
    */
    public void patrolModeEvent(int index)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(1);
        // The index is sent as a signed int, and no range check is made here.
        parameters.Add((byte)0, index);

        this.rCall((byte)17 , parameters);
    }

    /**
     Generated from :
     [RCall(18)]
     public void moveOnGraphError(Int32 moveError)
    */
    public void moveOnGraphError(int moveError)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(1);
        // The move error code is sent unchanged at key 0.
        parameters.Add((byte)0, moveError);

        this.rCall((byte)18 , parameters);
    }

    /**
     Generated from :
     [RCall(19)]
     public void OnSetCastleInfo(SharedTypes.HeroCastleData castle)
    */
    public void OnSetCastleInfo(SharedTypes.HeroCastleData castle)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(1);
        // The castle data is serialized through StructSerializer by ref, like the other single
        // structured arguments.
        parameters.Add((byte)0, StructSerializer.toArray(ref castle));

        this.rCall((byte)19 , parameters);
    }

    /**
     Generated from :
     [RCall(20)]
     public void setSpecificStates(List<SharedTypes.ActorLogicState> states)
    */
    public void setSpecificStates(System.Collections.Generic.List<SharedTypes.ActorLogicState> states)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(1);
        // The list of states becomes an array through ListSerializer before it is sent under id
        // 20.
        parameters.Add((byte)0, ListSerializer.toArray(states));

        this.rCall((byte)20 , parameters);
    }

    /**
     Generated from :
     [RCall(21)]
     public void setHeroNodesVisible(List<System.UInt32> nodes)
    */
    public void setHeroNodesVisible(System.Collections.Generic.List<System.UInt32> nodes)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(1);
        // The visible node ids stay uint elements inside the list. Only scalar uint arguments
        // elsewhere are cast to int, while list contents are left to ListSerializer.
        parameters.Add((byte)0, ListSerializer.toArray(nodes));

        this.rCall((byte)21 , parameters);
    }

    /**
     Generated from :
     [RCall(22)]
     public void OnSetCollectionInfo(SharedTypes.HeroCollection collectionInfo)
    */
    public void OnSetCollectionInfo(SharedTypes.HeroCollection collectionInfo)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(1);
        // The collection info is converted with StructSerializer before it is stored at key 0.
        parameters.Add((byte)0, StructSerializer.toArray(ref collectionInfo));

        this.rCall((byte)22 , parameters);
    }

    /**
     Generated from :
     [RCall(23)]
     public void onAddNewQuest(SharedTypes.ActiveQuestDescription quest)
    */
    public void onAddNewQuest(SharedTypes.ActiveQuestDescription quest)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(1);
        // Call 23 and call 39 both send an ActiveQuestDescription in the same way and differ only
        // in method id.
        parameters.Add((byte)0, StructSerializer.toArray(ref quest));

        this.rCall((byte)23 , parameters);
    }

    /**
     Generated from :
     [RCall(24)]
     public void playerInited(Protocol.ObjectId playerId)
    */
    public void playerInited(Protocol.ObjectId playerId)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(1);
        // The player id is reduced to its value as a long, the same conversion that the battle
        // invite calls apply to agressor.
        parameters.Add((byte)0, (long)playerId.value);

        this.rCall((byte)24 , parameters);
    }

    /**
     Generated from :
     [RCall(25)]
     public void setHeroDescription(SharedTypes.HeroDescription description)
    */
    public void setHeroDescription(SharedTypes.HeroDescription description)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(1);
        // The hero description is converted through StructSerializer and sent under id 25.
        parameters.Add((byte)0, StructSerializer.toArray(ref description));

        this.rCall((byte)25 , parameters);
    }

    /**
     Generated from :
     [RCall(26)]
     public void onPopStoredEvents(Protocol.PlayerRuntimeEventsDataList events)
    */
    public void onPopStoredEvents(Protocol.PlayerRuntimeEventsDataList events)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(1);
        // The events list type is a single structured value here, so it goes through
        // StructSerializer.
        parameters.Add((byte)0, StructSerializer.toArray(ref events));

        this.rCall((byte)26 , parameters);
    }

    /**
     Generated from :
     [RCall(27)]
     public void moveObjectOnGraph(UInt32 startNodeId, UInt32 destNodeId, Double consumedMoveTime, Double totalMoveTime, Int64 staminaNeed, Int64 staminaHave, Boolean isPathRestore, Boolean isStaminaBoosted)
    */
    public void moveObjectOnGraph(uint startNodeId, uint destNodeId, double consumedMoveTime, double totalMoveTime, long staminaNeed, long staminaHave, System.Boolean isPathRestore, System.Boolean isStaminaBoosted)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(8);
        // Eight mixed-type parameters: the node ids become int, the move times stay double, the
        // stamina values stay long and the two flags stay bool, so only the uint ids need
        // conversion.
        parameters.Add((byte)0, (int)startNodeId);
        parameters.Add((byte)1, (int)destNodeId);
        parameters.Add((byte)2, consumedMoveTime);
        parameters.Add((byte)3, totalMoveTime);
        parameters.Add((byte)4, staminaNeed);
        parameters.Add((byte)5, staminaHave);
        parameters.Add((byte)6, isPathRestore);
        parameters.Add((byte)7, isStaminaBoosted);

        this.rCall((byte)27 , parameters);
    }

    /**
     Generated from :
     [RCall(28)]
     public void onSetValorMedalVictoriesCount(SharedTypes.CountLimitPair victoriesCount)
    */
    public void onSetValorMedalVictoriesCount(SharedTypes.CountLimitPair victoriesCount)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(1);
        // The victories count pair is converted by StructSerializer. The same pair type appears
        // inside the list sent by initHeroNodesMedal, where ListSerializer converts it instead.
        parameters.Add((byte)0, StructSerializer.toArray(ref victoriesCount));

        this.rCall((byte)28 , parameters);
    }

    /**
     Generated from :
     [RCall(29)]
     public void setPlayerNodeId(UInt32 nodeId, Boolean bForceMovedFromLocked)
    */
    public void setPlayerNodeId(uint nodeId, System.Boolean bForceMovedFromLocked)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(2);
        // The node id is cast to int as in onSetValorMedal, and the force flag follows at key 1.
        parameters.Add((byte)0, (int)nodeId);
        parameters.Add((byte)1, bForceMovedFromLocked);

        this.rCall((byte)29 , parameters);
    }

    /**
     Generated from :
     [RCall(30)]
     public void onSetNodeShoplInfo(SharedTypes.LocationNodesShopInfo mallInfo)
    */
    public void onSetNodeShoplInfo(SharedTypes.LocationNodesShopInfo mallInfo)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(1);
        // The shop info is serialized with StructSerializer and sent under id 30.
        parameters.Add((byte)0, StructSerializer.toArray(ref mallInfo));

        this.rCall((byte)30 , parameters);
    }

    /**
     Generated from :
     [RCall(31)]
     public void patrolModeInitStateToIndex(Int32 index)
    */
    public void patrolModeInitStateToIndex(int index)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(1);
        // Sends the same single-int shape as patrolModeEvent, and only the method id, 31 rather
        // than 17, tells them apart.
        parameters.Add((byte)0, index);

        this.rCall((byte)31 , parameters);
    }

    /**
     Generated from :
     [RCall(32)]
     public void patrolModeInvalidStartRequest()
    */
    public void patrolModeInvalidStartRequest()
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        // Like call 10, this call carries no arguments and reuses the shared empty dictionary.
        this.rCall((byte)32 , RMethodParams.DictionaryEmpty);
    }

    /**
     Generated from :
     [RCall(33)]
     public void onInitQuestData(SharedTypes.QuestsInitData questinitData)
    */
    public void onInitQuestData(SharedTypes.QuestsInitData questinitData)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(1);
        // The quest init data is converted through StructSerializer before sending.
        parameters.Add((byte)0, StructSerializer.toArray(ref questinitData));

        this.rCall((byte)33 , parameters);
    }

    /**
     Generated from :
     [RCall(34)]
     public void patrolModeExit(Boolean abort)
    */
    public void patrolModeExit(System.Boolean abort)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(1);
        // The abort flag is the only argument and is stored as a bool.
        parameters.Add((byte)0, abort);

        this.rCall((byte)34 , parameters);
    }

    /**
     Generated from :
     [RCall(35)]
     public void onFinishBattle(SharedTypes.BattleResult battleResult)
    */
    public void onFinishBattle(SharedTypes.BattleResult battleResult)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(1);
        // The battle result is converted by StructSerializer and sent under id 35.
        parameters.Add((byte)0, StructSerializer.toArray(ref battleResult));

        this.rCall((byte)35 , parameters);
    }

    /**
     Generated from :
     [RCall(36)]
     public void onUpdateQuestCounter(SharedTypes.RemoteQuestsCounterDesc counter)
    */
    public void onUpdateQuestCounter(SharedTypes.RemoteQuestsCounterDesc counter)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(1);
        // The quest counter goes through StructSerializer by ref.
        parameters.Add((byte)0, StructSerializer.toArray(ref counter));

        this.rCall((byte)36 , parameters);
    }

    /**
     Generated from :
     [RCall(37)]
     public void onSetNodeArmies(UInt32 nodeId, List<SharedTypes.NodeArmyDescription> activeArmies, List<SharedTypes.NodeArmyDescription> dungeonArmies)
    */
    public void onSetNodeArmies(uint nodeId, System.Collections.Generic.List<SharedTypes.NodeArmyDescription> activeArmies, System.Collections.Generic.List<SharedTypes.NodeArmyDescription> dungeonArmies)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(3);
        // The node id is cast to int, and the two army lists are converted separately by
        // ListSerializer at keys 1 and 2.
        parameters.Add((byte)0, (int)nodeId);
        parameters.Add((byte)1, ListSerializer.toArray(activeArmies));
        parameters.Add((byte)2, ListSerializer.toArray(dungeonArmies));

        this.rCall((byte)37 , parameters);
    }

    /**
     Generated from :
     [RCall(38)]
     public void onSetValorMedalReward(SharedTypes.ValorMedalReward reward, Int32 sessionId)
    */
    public void onSetValorMedalReward(SharedTypes.ValorMedalReward reward, int sessionId)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(2);
        // The reward is serialized as a structured value, and sessionId stays an int at key 1.
        parameters.Add((byte)0, StructSerializer.toArray(ref reward));
        parameters.Add((byte)1, sessionId);

        this.rCall((byte)38 , parameters);
    }

    /**
     Generated from :
     [RCall(39)]
     public void onUpdateQuest(SharedTypes.ActiveQuestDescription quest)
    */
    public void onUpdateQuest(SharedTypes.ActiveQuestDescription quest)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(1);
        // Shares its argument type and conversion with onAddNewQuest, but the method id 39 makes
        // it a separate remote method.
        parameters.Add((byte)0, StructSerializer.toArray(ref quest));

        this.rCall((byte)39 , parameters);
    }

    /**
     Generated from :
     [RCall(40)]
     public void enterToLocation(AI.RAILocation location, Int32 locationId)
    */
    public void enterToLocation(AI.RAILocation location, int locationId)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(2);
        // The location is serialized as a remote object with RObjSerializer, and the numeric
        // locationId is sent alongside it at key 1.
        parameters.Add((byte)0, RObjSerializer.toArray(location));
        parameters.Add((byte)1, locationId);

        this.rCall((byte)40 , parameters);
    }

    /**
     Generated from :
     [RCall(41)]
     public void setHeroNodesActivity(List<SharedTypes.EntityFlags> nodesDisabled, List<System.UInt32> nodesActive)
    */
    public void setHeroNodesActivity(System.Collections.Generic.List<SharedTypes.EntityFlags> nodesDisabled, System.Collections.Generic.List<System.UInt32> nodesActive)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(2);
        // Both lists are converted by ListSerializer: one holds EntityFlags values and the other
        // uint node ids.
        parameters.Add((byte)0, ListSerializer.toArray(nodesDisabled));
        parameters.Add((byte)1, ListSerializer.toArray(nodesActive));

        this.rCall((byte)41 , parameters);
    }

    /**
     Generated from :
     [RCall(42)]
     public void OnSetGiftResult(SharedTypes.GiftOperationResult result)
    */
    public void OnSetGiftResult(SharedTypes.GiftOperationResult result)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(1);
        // The gift result is converted through StructSerializer and sent under id 42.
        parameters.Add((byte)0, StructSerializer.toArray(ref result));

        this.rCall((byte)42 , parameters);
    }

    /**
     Generated from :
     [RCall(43)]
     public void onBattleInviteRequest(Protocol.ObjectId agressor, Int32 requestId)
    */
    public void onBattleInviteRequest(Protocol.ObjectId agressor, int requestId)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(2);
        // The ObjectId becomes its long value as in onBattleInviteRequestCanceled, and the request
        // id follows at key 1.
        parameters.Add((byte)0, (long)agressor.value);
        parameters.Add((byte)1, requestId);

        this.rCall((byte)43 , parameters);
    }

    /**
     Generated from :
     [RCall(44)]
     public void patrolModeCheatShow(SharedTypes.PatrolModeData data)
    */
    public void patrolModeCheatShow(SharedTypes.PatrolModeData data)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(1);
        // The patrol data is flattened by StructSerializer before sending under id 44.
        parameters.Add((byte)0, StructSerializer.toArray(ref data));

        this.rCall((byte)44 , parameters);
    }

    /**
     Generated from :
     [RCall(45)]
     public void onStartBattleFailed(Int32 errorCode)
    */
    public void onStartBattleFailed(int errorCode)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(1);
        // The error code is sent unchanged, in the same shape as specificClanOperationComplete but
        // under id 45.
        parameters.Add((byte)0, errorCode);

        this.rCall((byte)45 , parameters);
    }

    /**
     Generated from :
     [RCall(46)]
     public void getExtraConnectionParameters(RILocationClient.getExtraConnectionParametersCallbackFunc callback)
    */
    public void getExtraConnectionParameters(RILocationClient.getExtraConnectionParametersCallbackFunc callback)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        // This is the second call that expects a reply. processResponse case 46 deserializes an
        // ExtraConnectionParams from bytes and passes it to this callback.
        this.rCallWithRet((byte)46,
            RMethodParams.DictionaryEmpty,
            this, callback
        );
    }

    /**
     Generated from :
     [RCall(47)]
     public void OnSetInvites(List<System.String> invites)
    */
    public void OnSetInvites(System.Collections.Generic.List<System.String> invites)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(1);
        // The list of strings is converted to an array through ListSerializer.
        parameters.Add((byte)0, ListSerializer.toArray(invites));

        this.rCall((byte)47 , parameters);
    }

    /**
     Generated from :
     [RCall(48)]
     public void updateClanDescription(SharedTypes.ClanDescription description)
    */
    public void updateClanDescription(SharedTypes.ClanDescription description)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(1);
        // The clan description goes through StructSerializer and is sent under id 48.
        parameters.Add((byte)0, StructSerializer.toArray(ref description));

        this.rCall((byte)48 , parameters);
    }

    /**
     Generated from :
     [RCall(49)]
     public void onPurchaseResult(SharedTypes.TradeSessionResultData result)
    */
    public void onPurchaseResult(SharedTypes.TradeSessionResultData result)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(1);
        // The trade session result is converted by StructSerializer before sending.
        parameters.Add((byte)0, StructSerializer.toArray(ref result));

        this.rCall((byte)49 , parameters);
    }

    /**
     Generated from :
     [RCall(50)]
     public void upgradeSpellAnswer(Int32 result, System.UInt32 abilityId, System.UInt32 level)
    */
    public void upgradeSpellAnswer(int result, System.UInt32 abilityId, System.UInt32 level)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(3);
        // The result code stays an int, while the uint ability id and level are cast to int, so
        // values above int.MaxValue wrap to negatives.
        parameters.Add((byte)0, result);
        parameters.Add((byte)1, (int)abilityId);
        parameters.Add((byte)2, (int)level);

        this.rCall((byte)50 , parameters);
    }

    /**
     Generated from :
     [RCall(51)]
     public void setCurrentEvent(List<SharedTypes.TextEventInfoSimple> curentEvents)
    */
    public void setCurrentEvent(System.Collections.Generic.List<SharedTypes.TextEventInfoSimple> curentEvents)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(1);
        // The events list is converted with ListSerializer and sent under id 51.
        parameters.Add((byte)0, ListSerializer.toArray(curentEvents));

        this.rCall((byte)51 , parameters);
    }

    /**
     Generated from :
     [RCall(52)]
     public void patrolModeStop(Int64 finishTime, Boolean doubleReward, System.UInt32 nomey)
    */
    public void patrolModeStop(long finishTime, System.Boolean doubleReward, System.UInt32 nomey)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(3);
        // finishTime stays a long, the flag stays a bool, and the uint at key 2 is cast to int.
        parameters.Add((byte)0, finishTime);
        parameters.Add((byte)1, doubleReward);
        parameters.Add((byte)2, (int)nomey);

        this.rCall((byte)52 , parameters);
    }

    /**
     Generated from :
     [RCall(53)]
     public void setStaminaIncrementTimer(SharedTypes.StaminaIncrementTimer staminaIncTimer)
    */
    public void setStaminaIncrementTimer(SharedTypes.StaminaIncrementTimer staminaIncTimer)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(1);
        // The timer value is converted through StructSerializer and sent under id 53.
        parameters.Add((byte)0, StructSerializer.toArray(ref staminaIncTimer));

        this.rCall((byte)53 , parameters);
    }

    /**
     Generated from :
     [RCall(54)]
     public void patrolModeStart(System.UInt32 length)
    */
    public void patrolModeStart(uint length)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new System.Collections.Generic.Dictionary<byte, object>(1);
        // The uint length is cast to int, so for example 4294967295 is sent as -1.
        parameters.Add((byte)0, (int)length);

        this.rCall((byte)54 , parameters);
    }

    #endregion

    #region HackMethods
    /**
     Generated from:
     [RCall(226)]
     private bool _applyChanges(Byte[] data);
    */
    private void _applyChanges(byte[] data)
    {
        // This has the same destroyed guard as the public calls and sends the raw bytes under id
        // 226. It is a separate overload from the _applyChanges that takes the network.
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new Dictionary<Byte, Object>(1);
        // The literal 0 is converted to the byte key, and the byte array is stored as is without
        // any serializer.
        parameters.Add(0, data);

        this.rCall(226, parameters);
    }
    #endregion

    #region HackMethods
    /**
     Generated from:
     [RCall(225)]
     private bool _commitChanges(Byte[] data);
    */
    private void _commitChanges(byte[] data)
    {
        if (isDestroyed)
        {
            _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
            return;
        }

        var parameters = new Dictionary<Byte, Object>(1);
        parameters.Add(0, data);

        // Sends the bytes under id 225. This is the path that commit uses.
        this.rCall(225, parameters);
    }
#endregion

#region processRespoce
    public override void processResponse(Node responsedNode, short methodId, object retValue, object callback)
    {
        // A reply that arrives after destruction is dropped and logged only at debug level, unlike
        // the sending methods, which log an error.
        if (isDestroyed)
        {
            if (_log.IsDebugEnabled)
            {
                _log.Debug("Object '" + ToString() + "' has been destroyed already");
            }
            return;
        }
        // Only ids 13 and 46 are handled because only getChatClient and
        // getExtraConnectionParameters use rCallWithRet. Any other id falls to default.
        switch(methodId)
        {
            case 13:
            #region getChatClient

            {
                // Casts the stored callback to the delegate type of call 13. This relies on the
                // callback registered with id 13 having been a getChatClientCallbackFunc.
                getChatClientCallbackFunc tcallback = (getChatClientCallbackFunc)callback;
                // If the delegate's target object implements IMayCancelCallback and its
                // isCancelCallback is true, the reply is discarded and the callback never runs.
                IMayCancelCallback mayCancelCallback = tcallback.Target as IMayCancelCallback;
                if (mayCancelCallback != null && mayCancelCallback.isCancelCallback)
                {
                    if (_log.IsDebugEnabled)
                    {
                        _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true"
                            , tcallback.Target, tcallback.Method, methodId, ObjToLogText.Get(retValue));
                    }
                }
                else
                {
                    bool passed = true;
                    RIChatClient result = null;
                    // A non-null reply is turned into a remote entity by network.createREntity and
                    // cast to RIChatClient. A null reply counts as a failure.
                    if (retValue != null)
                        result = (RIChatClient)network.createREntity(retValue);
                    else
                        passed = false;

                    if (passed)
                    {
                        if (_log.IsDebugEnabled)
                        {
                            _log.Debug("Invoking callback of type '{0}', value='{1}'", tcallback.GetType().FullName, result);
                        }
                        // On success the status argument is always 0. On failure the callback is
                        // not invoked at all.
                        tcallback(result, 0);
                    }
                    if (!passed)
                    {
                        _log.ErrorA("Calling ILocationClient.getChatClient. Unexpected type of data in processResponce");
                        // Reports the node that sent the unusable reply to the network. The return
                        // that follows ends processing just as the break would.
                        network.onBadRCallProcessResponse(responsedNode);
                        return;
                    }
                }
            }

            #endregion
            break;

            case 46:
            #region getExtraConnectionParameters

            {
                // Applies the same cancellation check as case 13, but casts the callback to the
                // delegate type for call 46.
                getExtraConnectionParametersCallbackFunc tcallback = (getExtraConnectionParametersCallbackFunc)callback;
                IMayCancelCallback mayCancelCallback = tcallback.Target as IMayCancelCallback;
                if (mayCancelCallback != null && mayCancelCallback.isCancelCallback)
                {
                    if (_log.IsDebugEnabled)
                    {
                        _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true"
                            , tcallback.Target, tcallback.Method, methodId, ObjToLogText.Get(retValue));
                    }
                }
                else
                {
                    bool passed = true;
                    SharedTypes.ExtraConnectionParams result = null;
                    // The reply must be a byte array. Anything else, including null, fails without
                    // reaching the deserializer.
                    if (retValue != null && retValue is Byte[])
                    {
                        // fromArray sets passed through its out parameter, so a byte array that
                        // does not deserialize also leads to the failure branch.
                        result = StructDeserializer.fromArray<SharedTypes.ExtraConnectionParams>(this.network, (Byte[])retValue, out passed);
                    }
                    else
                        passed = false;

                    if (passed)
                    {
                        if (_log.IsDebugEnabled)
                        {
                            _log.Debug("Invoking callback of type '{0}', value='{1}'", tcallback.GetType().FullName, result);
                        }
                        tcallback(result, 0);
                    }
                    if (!passed)
                    {
                        _log.ErrorA("Calling ILocationClient.getExtraConnectionParameters. Unexpected type of data in processResponce");
                        network.onBadRCallProcessResponse(responsedNode);
                        return;
                    }
                }
            }

            #endregion
            break;

            default:
                // An id with no matching case is logged as an error and reported to the network as
                // a bad response from that node.
                _log.ErrorA("Bad methodId={0} in processResponce", methodId);
                network.onBadRCallProcessResponse(responsedNode);
                break;
        }
    }
#endregion

    // Factory function for REntityBase
    public static Network.Core.RClasses.REntityBase remoteEntityFactoryFunc(Network.Core.NetworkBase network, int[] pars)
    {
        // Takes the same parameters as the constructor, so it can stand in wherever a factory
        // returning REntityBase is expected. Each call creates a new instance.
        RILocationClient res = new RILocationClient(network, pars);
        return res;
    }

    #region Callbacks forward declaration

    /// <summary>
    /// Receives the RIChatClient returned by call 13. processResponse passes status 0 whenever it
    /// invokes this delegate.
    /// </summary>
    public delegate void getChatClientCallbackFunc(RIChatClient result, /*System.Int32*/ int status);

    /// <summary>
    /// Receives the deserialized ExtraConnectionParams from call 46, also with status 0. It is not
    /// called if deserialization fails.
    /// </summary>
    public delegate void getExtraConnectionParametersCallbackFunc(SharedTypes.ExtraConnectionParams result, /*System.Int32*/ int status);
    #endregion
}
}
