/*
 * Client-side proxy for one remote entity. Each public request method first checks that the object
 * is still alive. It then packs its arguments into a byte-keyed dictionary: unsigned ids are cast
 * to int or long, and structs and lists become byte arrays. The dictionary goes to rCall, or to
 * rCallWithRet with a fixed numeric method id. Replies to rCallWithRet calls come back through
 * processResponse, which switches on the same id, casts the stored callback to its delegate type,
 * decodes the return value and invokes the callback with status 0. commit and the private change
 * senders push raw byte payloads under ids 225 and 226. Once isDestroyed is true, outgoing calls
 * are dropped with an error log and incoming replies with a debug log.
 */
using System;
using System.Collections.Generic;
using Network.Core;
using Network.Core.BinSaver;
using Network.Core.RClasses;
using Protocol;
using SharedTypes;

namespace AI
{
  /// <summary>
  /// The numeric id in each request method must match the case in processResponse that casts the
  /// callback back, so a method id and its delegate type have to change together. Identity towards
  /// the base class comes only from the md5 and typeId overrides below.
  /// </summary>
  public sealed class RAILocation : REntityBase
  {
    /// <summary>
    /// Opaque constant returned by the md5 override; it is paired with _typeId and nothing in this
    /// class reads or compares it.
    /// </summary>
    public const string MD5 = "6ed058554978e8ef429600a4d9f3b38b";
    /// <summary>
    /// Returned by the typeId override; together with MD5 it is the only per-type identity this
    /// class hands to REntityBase.
    /// </summary>
    public const int _typeId = 571049280;

    /// <summary>
    /// Static so that one logger serves every instance and the static logInvoke helper as well as
    /// the instance methods.
    /// </summary>
    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(RAILocation));

    /// <summary>
    /// Reused buffer for commit. It stays null until the first commit, which creates it, and later
    /// commits clear it before reading its bytes, so no earlier payload leaks into a new one.
    /// </summary>
    private ManagedWriter _tinyWriter;

    /// <summary>
    /// Hands network and pars straight to the base constructor; this class adds no state of its own
    /// at construction.
    /// </summary>
    public RAILocation(NetworkBase network, int[] pars)
      : base(network, pars)
    {
    }

    /// <summary>
    /// Called by the garbage collector on the finalizer thread, not on the thread that issues
    /// requests, and forwards to _destroy.
    /// </summary>
    ~RAILocation()
    {
      _destroy();
    }

    /// <summary>
    /// Lets base-class code read the MD5 constant through a virtual member instead of the static
    /// field.
    /// </summary>
    public override string md5
    {
      get { return MD5; }
    }

    /// <summary>
    /// Exposes _typeId through the virtual property so base code can identify the concrete proxy
    /// type.
    /// </summary>
    public override int typeId
    {
      get { return _typeId; }
    }

    /// <summary>
    /// Guard at the top of every public request method, commit and both change senders. When
    /// isDestroyed is set it logs an error naming the object and returns true, so the caller
    /// returns before touching the network. Otherwise it returns false with no side effect.
    /// </summary>
    private bool reportIfDestroyed()
    {
      if (!isDestroyed)
        return false;
      _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
      return true;
    }

    /// <summary>
    /// This overload takes a network and data, reads neither, and returns true. It is distinct from
    /// the byte[]-only _applyChanges below, which actually sends.
    /// </summary>
    private bool _applyChanges(NetworkBase network, byte[] data)
    {
      return true;
    }

    /// <summary>
    /// Lazily creates _tinyWriter on the first call and clears it on later ones. It then passes
    /// GetByteData to _commitChanges, which sends under method id 225 with key 0.
    /// </summary>
    public void commit()
    {
      // Checked before the writer is created or cleared, so a destroyed object neither allocates
      // nor sends.
      if (reportIfDestroyed())
        return;
      if (_tinyWriter == null)
        _tinyWriter = new ManagedWriter();
      else
        _tinyWriter.Clear();
      _commitChanges(_tinyWriter.GetByteData());
    }

    /// <summary>
    /// Method id 0; the reply is expected as a string (processResponse case 0). armyTemplate is
    /// cast to int, and in the default unchecked context large values wrap: 3000000000 arrives as
    /// -1294967296, while 5 stays 5.
    /// </summary>
    public void getDungeonTradeContext(uint armyTemplate, int friendsCount, getDungeonTradeContextCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      // Keys are numbered from 1 in argument order; the same layout is used by every request
      // method except __debugPing.
      var pars = new Dictionary<byte, object>(3);
      pars.Add(1, (int)armyTemplate);
      pars.Add(2, friendsCount);
      // Passes this and the callback under id 0. The matching processResponse case casts the
      // stored callback to getDungeonTradeContextCallbackFunc, so passing a null callback would
      // fail there when its Target is read.
      rCallWithRet(0, pars, this, callback);
    }

    /// <summary>
    /// Method id 1 with a bool reply. defender is cast from ulong to long, so values above
    /// long.MaxValue wrap to negatives: 18446744073709551615 is sent as -1.
    /// </summary>
    public void startApvpBattleRequest(ulong defender, bool fromPool, startApvpBattleRequestCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(3);
      pars.Add(1, (long)defender);
      pars.Add(2, fromPool);
      rCallWithRet(1, pars, this, callback);
    }

    /// <summary>
    /// Method id 2 via rCall, so no callback is stored and processResponse has no case for it; a
    /// reply carrying id 2 would land in the default branch and be reported as bad.
    /// </summary>
    public void tryToMoveToVertex(uint destVertex)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(2);
      pars.Add(1, (int)destVertex);
      rCall(2, pars);
    }

    /// <summary>
    /// Method id 3, fire-and-forget with four entries under keys 1 to 4. objectTo is reduced to its
    /// value field cast to long, and strData is added as given, including null.
    /// </summary>
    public void sendMessage(int messageId, ObjectId objectTo, string strData, int data)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(5);
      pars.Add(1, messageId);
      pars.Add(2, (long)objectTo.value);
      pars.Add(3, strData);
      pars.Add(4, data);
      rCall(3, pars);
    }

    /// <summary>
    /// Method id 4. The panels struct is passed by ref to StructSerializer and sent as a byte array
    /// under key 1. The reply is an int that tryGetUInt reinterprets as uint.
    /// </summary>
    public void changeActiveRuneRequest(RunesData.Panels newPanelsState, uint requestId, changeActiveRuneRequestCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(3);
      pars.Add(1, StructSerializer.toArray<RunesData.Panels>(ref newPanelsState));
      pars.Add(2, (int)requestId);
      rCallWithRet(4, pars, this, callback);
    }

    /// <summary>
    /// Method id 5, no reply. position goes out unchanged and scrollItemId is cast to int, so ids
    /// above int.MaxValue arrive negative.
    /// </summary>
    public void setScrollOnHotSpellsPanel(int position, uint scrollItemId)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(3);
      pars.Add(1, position);
      pars.Add(2, (int)scrollItemId);
      rCall(5, pars);
    }

    /// <summary>
    /// Method id 6. The whole player list becomes one byte array under key 1 via ListSerializer,
    /// and extLinkId follows under key 2. The reply is read as a uint.
    /// </summary>
    public void setDungeonSendedRequestsPlayers(List<string> players, string extLinkId, setDungeonSendedRequestsPlayersCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(3);
      pars.Add(1, ListSerializer.toArray(players));
      pars.Add(2, extLinkId);
      rCallWithRet(6, pars, this, callback);
    }

    /// <summary>
    /// Method id 7; with no arguments it reuses RMethodParams.DictionaryEmpty instead of allocating
    /// a dictionary.
    /// </summary>
    public void patrolModeEndRequest()
    {
      if (reportIfDestroyed())
        return;
      rCall(7, RMethodParams.DictionaryEmpty);
    }

    /// <summary>
    /// Method id 8 with a bool reply; playerFrom is cast to long and time to int, the same layout
    /// acceptGiftFromPlayer uses under id 50.
    /// </summary>
    public void acceptDungeonRequest(ulong playerFrom, uint time, acceptDungeonRequestCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(3);
      pars.Add(1, (long)playerFrom);
      pars.Add(2, (int)time);
      rCallWithRet(8, pars, this, callback);
    }

    /// <summary>
    /// Method id 9; the reply must be a byte array that processResponse decodes into PvpTopHeroes.
    /// </summary>
    public void getPvpTop(getPvpTopCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      rCallWithRet(9, RMethodParams.DictionaryEmpty, this, callback);
    }

    /// <summary>
    /// Method id 10; slotId and itemId are both cast to int under keys 1 and 2, and the reply is a
    /// bool.
    /// </summary>
    public void wearInventoryItem(uint slotId, uint itemId, wearInventoryItemCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(3);
      pars.Add(1, (int)slotId);
      pars.Add(2, (int)itemId);
      rCallWithRet(10, pars, this, callback);
    }

    /// <summary>
    /// Method id 11, no arguments and no reply handling.
    /// </summary>
    public void clientCancelsPvPBattleRequest()
    {
      if (reportIfDestroyed())
        return;
      rCall(11, RMethodParams.DictionaryEmpty);
    }

    /// <summary>
    /// Method id 12; creatureId is cast to int, and the reply is a string like the other
    /// trade-context requests.
    /// </summary>
    public void getUnitResurrectionTradeContext(uint creatureId, getUnitResurrectionTradeContextCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(2);
      pars.Add(1, (int)creatureId);
      rCallWithRet(12, pars, this, callback);
    }

    /// <summary>
    /// Method id 13, fire-and-forget; the int list is flattened into one byte array entry.
    /// </summary>
    public void setFirstCollectedItems(List<int> newTemplates)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(2);
      pars.Add(1, ListSerializer.toArray(newTemplates));
      rCall(13, pars);
    }

    /// <summary>
    /// Method id 14 with an int reply; targetHeroId is cast from ulong to long.
    /// </summary>
    public void increaseToALeader(ulong targetHeroId, increaseToALeaderCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(2);
      pars.Add(1, (long)targetHeroId);
      rCallWithRet(14, pars, this, callback);
    }

    /// <summary>
    /// Method id 15 with an int reply; both ulong ids are cast to long under keys 1 and 2.
    /// </summary>
    public void inviteClanAnswer(ulong clanId, ulong inviterHeroId, inviteClanAnswerCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(3);
      pars.Add(1, (long)clanId);
      pars.Add(2, (long)inviterHeroId);
      rCallWithRet(15, pars, this, callback);
    }

    /// <summary>
    /// Method id 16; newMessage is sent as given and the reply is an int.
    /// </summary>
    public void changeMsgOfTheDay(string newMessage, changeMsgOfTheDayCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(2);
      pars.Add(1, newMessage);
      rCallWithRet(16, pars, this, callback);
    }

    /// <summary>
    /// Method id 17; the reply is a byte array decoded into CreateCollectionItem.
    /// </summary>
    public void createCollectionItemRequest(int collectionTemplateId, createCollectionItemRequestCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(2);
      pars.Add(1, collectionTemplateId);
      rCallWithRet(17, pars, this, callback);
    }

    /// <summary>
    /// Method id 18; the reply is decoded into BattleHeroDescription.
    /// </summary>
    public void getApvpOpponent(getApvpOpponentCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      rCallWithRet(18, RMethodParams.DictionaryEmpty, this, callback);
    }

    /// <summary>
    /// Method id 19. The reply is decoded into ClanTradeContext, the same result type as ids 45 and
    /// 64, but each id keeps its own delegate type.
    /// </summary>
    public void getCreateClanTradeContext(string fullName, string shortName, getCreateClanTradeContextCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(3);
      pars.Add(1, fullName);
      pars.Add(2, shortName);
      rCallWithRet(19, pars, this, callback);
    }

    /// <summary>
    /// Method id 20, fire-and-forget with a signed player id sent unchanged.
    /// </summary>
    public void sendGiftToPlayer(int targetPlayerId)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(2);
      pars.Add(1, targetPlayerId);
      rCall(20, pars);
    }

    /// <summary>
    /// Method id 21 with a string reply.
    /// </summary>
    public void getSimpleExternalLink(int eventType, getSimpleExternalLinkCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(2);
      pars.Add(1, eventType);
      rCallWithRet(21, pars, this, callback);
    }

    /// <summary>
    /// Method id 22, no arguments and no reply handling.
    /// </summary>
    public void clearOTOState()
    {
      if (reportIfDestroyed())
        return;
      rCall(22, RMethodParams.DictionaryEmpty);
    }

    /// <summary>
    /// Method id 23. The struct is serialized by ref into a byte array, and the reply is
    /// deserialized back into the same ArmyStoreDescription type.
    /// </summary>
    public void restoreCreatureRequest(ArmyStoreDescription data, restoreCreatureRequestCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(2);
      pars.Add(1, StructSerializer.toArray<ArmyStoreDescription>(ref data));
      rCallWithRet(23, pars, this, callback);
    }

    /// <summary>
    /// Method id 24 with an int reply and no arguments.
    /// </summary>
    public void dissolveClan(dissolveClanCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      rCallWithRet(24, RMethodParams.DictionaryEmpty, this, callback);
    }

    /// <summary>
    /// Method id 25, fire-and-forget; the command string is sent as given under key 1.
    /// </summary>
    public void test_ExecuteCheatCommand(string command)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(2);
      pars.Add(1, command);
      rCall(25, pars);
    }

    /// <summary>
    /// Method id 26; only heroId.value is sent, cast to long.
    /// </summary>
    public void tryStartBattleWithPlayer(ObjectId heroId)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(2);
      pars.Add(1, (long)heroId.value);
      rCall(26, pars);
    }

    /// <summary>
    /// Method id 27 with a string reply and no arguments.
    /// </summary>
    public void staminaAskFriendRequest(staminaAskFriendRequestCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      rCallWithRet(27, RMethodParams.DictionaryEmpty, this, callback);
    }

    /// <summary>
    /// Method id 28 with an int reply; targetHeroId is cast to long.
    /// </summary>
    public void decreaseToASolder(ulong targetHeroId, decreaseToASolderCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(2);
      pars.Add(1, (long)targetHeroId);
      rCallWithRet(28, pars, this, callback);
    }

    /// <summary>
    /// Method id 29; both ids are cast to int, and the reply is a string.
    /// </summary>
    public void getResetNodeArmyCooldownTradeContext(uint globalNodeId, uint armyTemplateId, getResetNodeArmyCooldownTradeContextCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(3);
      pars.Add(1, (int)globalNodeId);
      pars.Add(2, (int)armyTemplateId);
      rCallWithRet(29, pars, this, callback);
    }

    /// <summary>
    /// Method id 30, fire-and-forget with four entries under keys 1 to 4: three strings as given,
    /// then sex.
    /// </summary>
    public void setTutorialFriendData(string name1st, string name2st, string avatarUrl, int sex)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(5);
      pars.Add(1, name1st);
      pars.Add(2, name2st);
      pars.Add(3, avatarUrl);
      pars.Add(4, sex);
      rCall(30, pars);
    }

    /// <summary>
    /// Method id 31; the reply is decoded into UpgradeCreatureResult.
    /// </summary>
    public void upgradeCreatureRequest(uint creatureId, upgradeCreatureRequestCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(2);
      pars.Add(1, (int)creatureId);
      rCallWithRet(31, pars, this, callback);
    }

    /// <summary>
    /// Method id 32 with a bool reply.
    /// </summary>
    public void acceptAllDungeonRequests(acceptAllDungeonRequestsCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      rCallWithRet(32, RMethodParams.DictionaryEmpty, this, callback);
    }

    /// <summary>
    /// Method id 33, no reply handling; itemId and count are each cast to int.
    /// </summary>
    public void sellEquipmentItem(uint itemId, uint count)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(3);
      pars.Add(1, (int)itemId);
      pars.Add(2, (int)count);
      rCall(33, pars);
    }

    /// <summary>
    /// Method id 34, fire-and-forget; abilityId is cast to int.
    /// </summary>
    public void upgradeSpellRequest(uint abilityId)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(2);
      pars.Add(1, (int)abilityId);
      rCall(34, pars);
    }

    /// <summary>
    /// Method id 35 with three entries: itemId cast to int, then tradeType and count unchanged. The
    /// reply is a string.
    /// </summary>
    public void getItemMallTradeContext(uint itemId, int tradeType, int count, getItemMallTradeContextCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(4);
      pars.Add(1, (int)itemId);
      pars.Add(2, tradeType);
      pars.Add(3, count);
      rCallWithRet(35, pars, this, callback);
    }

    /// <summary>
    /// Method id 36 with a string reply.
    /// </summary>
    public void getUnlockNodeKeyTradeContext(uint globalNodeId, getUnlockNodeKeyTradeContextCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(2);
      pars.Add(1, (int)globalNodeId);
      rCallWithRet(36, pars, this, callback);
    }

    /// <summary>
    /// Method id 37; the reply is decoded into ClanTop.
    /// </summary>
    public void getClanTop(getClanTopCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      rCallWithRet(37, RMethodParams.DictionaryEmpty, this, callback);
    }

    /// <summary>
    /// Method id 38. It is the only request whose argument goes under key 0, and it reuses
    /// PingStructDebug for both the outgoing struct and the decoded reply.
    /// </summary>
    public void __debugPing(PingStructDebug pingInfo, __debugPingCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(1);
      pars.Add(0, StructSerializer.toArray<PingStructDebug>(ref pingInfo));
      rCallWithRet(38, pars, this, callback);
    }

    /// <summary>
    /// Method id 39 with an int reply.
    /// </summary>
    public void inviteClanRequest(ulong targetHeroId, inviteClanRequestCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(2);
      pars.Add(1, (long)targetHeroId);
      rCallWithRet(39, pars, this, callback);
    }

    /// <summary>
    /// Method id 40, no arguments and no reply handling.
    /// </summary>
    public void sendSubscriptionCompleted()
    {
      if (reportIfDestroyed())
        return;
      rCall(40, RMethodParams.DictionaryEmpty);
    }

    /// <summary>
    /// Method id 41 with an int reply; targetHeroId is cast to long.
    /// </summary>
    public void increaseToAOfficer(ulong targetHeroId, increaseToAOfficerCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(2);
      pars.Add(1, (long)targetHeroId);
      rCallWithRet(41, pars, this, callback);
    }

    /// <summary>
    /// Method id 42, fire-and-forget. length is a uint cast to int here, whereas patrolStartRequest
    /// under id 71 sends a byte.
    /// </summary>
    public void patrolModeStartRequest(uint length)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(2);
      pars.Add(1, (int)length);
      rCall(42, pars);
    }

    /// <summary>
    /// Method id 43, no arguments.
    /// </summary>
    public void leavePvPPool()
    {
      if (reportIfDestroyed())
        return;
      rCall(43, RMethodParams.DictionaryEmpty);
    }

    /// <summary>
    /// Method id 44 with an int reply.
    /// </summary>
    public void leaveClan(leaveClanCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      rCallWithRet(44, RMethodParams.DictionaryEmpty, this, callback);
    }

    /// <summary>
    /// Method id 45. The arguments mirror getCreateClanTradeContext, and the reply is also a
    /// ClanTradeContext.
    /// </summary>
    public void getRenameClanTradeContext(string fullName, string shortName, getRenameClanTradeContextCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(3);
      pars.Add(1, fullName);
      pars.Add(2, shortName);
      rCallWithRet(45, pars, this, callback);
    }

    /// <summary>
    /// Method id 46; the reply is decoded into RePickApvpOpponentContext.
    /// </summary>
    public void getRePickApvpOpponentTradeContext(getRePickApvpOpponentTradeContextCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      rCallWithRet(46, RMethodParams.DictionaryEmpty, this, callback);
    }

    /// <summary>
    /// Method id 47; the reply is decoded into ClanInfo.
    /// </summary>
    public void getClanInfo(getClanInfoCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      rCallWithRet(47, RMethodParams.DictionaryEmpty, this, callback);
    }

    /// <summary>
    /// Method id 48; armyTemplate is cast to int, and the reply is a string.
    /// </summary>
    public void getDungeonRequestLinkId(uint armyTemplate, getDungeonRequestLinkIdCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(2);
      pars.Add(1, (int)armyTemplate);
      rCallWithRet(48, pars, this, callback);
    }

    /// <summary>
    /// Method id 49; itemId is cast to int while collectionTemplateId is already signed. The reply
    /// is a string.
    /// </summary>
    public void askCollectionComponentRequest(uint itemId, int collectionTemplateId, askCollectionComponentRequestCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(3);
      pars.Add(1, (int)itemId);
      pars.Add(2, collectionTemplateId);
      rCallWithRet(49, pars, this, callback);
    }

    /// <summary>
    /// Method id 50, fire-and-forget, packing playerFrom as long and time as int.
    /// </summary>
    public void acceptGiftFromPlayer(ulong playerFrom, uint time)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(3);
      pars.Add(1, (long)playerFrom);
      pars.Add(2, (int)time);
      rCall(50, pars);
    }

    /// <summary>
    /// Method id 51 with a string reply.
    /// </summary>
    public void getUnitUpgradeTradeContext(uint creatureId, getUnitUpgradeTradeContextCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(2);
      pars.Add(1, (int)creatureId);
      rCallWithRet(51, pars, this, callback);
    }

    /// <summary>
    /// Method id 52, no reply handling.
    /// </summary>
    public void useInventoryItem(uint itemId)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(2);
      pars.Add(1, (int)itemId);
      rCall(52, pars);
    }

    /// <summary>
    /// Method id 53; the reply is decoded into TryJoinPvPPoolResult.
    /// </summary>
    public void tryJoinPvPPool(tryJoinPvPPoolCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      rCallWithRet(53, RMethodParams.DictionaryEmpty, this, callback);
    }

    /// <summary>
    /// Method id 54; giftID is cast to int, and the reply is a string.
    /// </summary>
    public void getShareRewardLinkId(uint giftID, getShareRewardLinkIdCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(2);
      pars.Add(1, (int)giftID);
      rCallWithRet(54, pars, this, callback);
    }

    /// <summary>
    /// Method id 55 with an int reply.
    /// </summary>
    public void resurrectCreaturesFitCurrentLeadership(resurrectCreaturesFitCurrentLeadershipCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      rCallWithRet(55, RMethodParams.DictionaryEmpty, this, callback);
    }

    /// <summary>
    /// Method id 56 with an int reply; memberHeroId is cast to long.
    /// </summary>
    public void kickClanMember(ulong memberHeroId, kickClanMemberCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(2);
      pars.Add(1, (long)memberHeroId);
      rCallWithRet(56, pars, this, callback);
    }

    /// <summary>
    /// Method id 57 with a bool reply; unlike the hero ids, playerId is a uint and is cast to int,
    /// not long.
    /// </summary>
    public void acceptFriendRequest(uint playerId, acceptFriendRequestCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(2);
      pars.Add(1, (int)playerId);
      rCallWithRet(57, pars, this, callback);
    }

    /// <summary>
    /// Method id 58 with a bool reply.
    /// </summary>
    public void acceptAllFriendRequest(acceptAllFriendRequestCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      rCallWithRet(58, RMethodParams.DictionaryEmpty, this, callback);
    }

    /// <summary>
    /// Method id 59 with a bool reply.
    /// </summary>
    public void rejectFriendRequest(uint playerId, rejectFriendRequestCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(2);
      pars.Add(1, (int)playerId);
      rCallWithRet(59, pars, this, callback);
    }

    /// <summary>
    /// Method id 60 with a bool reply.
    /// </summary>
    public void rejectAllFriendRequest(rejectAllFriendRequestCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      rCallWithRet(60, RMethodParams.DictionaryEmpty, this, callback);
    }

    /// <summary>
    /// Method id 61, fire-and-forget with four entries: clientId, nickName, the gag flag and
    /// gagTime, all sent as given.
    /// </summary>
    public void changeGag(int clientId, string nickName, bool gag, int gagTime)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(5);
      pars.Add(1, clientId);
      pars.Add(2, nickName);
      pars.Add(3, gag);
      pars.Add(4, gagTime);
      rCall(61, pars);
    }

    /// <summary>
    /// Method id 62. The DonateItemData list becomes one byte array, and the reply is an int.
    /// </summary>
    public void donateItems(List<DonateItemData> items, donateItemsCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(2);
      pars.Add(1, ListSerializer.toArray(items));
      rCallWithRet(62, pars, this, callback);
    }

    /// <summary>
    /// Method id 63. It has the same argument packing as donateItems, but its own id and delegate
    /// type.
    /// </summary>
    public void donateItemsForClanCurrency(List<DonateItemData> items, donateItemsForClanCurrencyCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(2);
      pars.Add(1, ListSerializer.toArray(items));
      rCallWithRet(63, pars, this, callback);
    }

    /// <summary>
    /// Method id 64; the reply is decoded into ClanTradeContext.
    /// </summary>
    public void getBuyClanPointsTradeContext(int count, getBuyClanPointsTradeContextCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(2);
      pars.Add(1, count);
      rCallWithRet(64, pars, this, callback);
    }

    /// <summary>
    /// Method id 65 with a string reply.
    /// </summary>
    public void getBuyPowerRuneTradeContext(getBuyPowerRuneTradeContextCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      rCallWithRet(65, RMethodParams.DictionaryEmpty, this, callback);
    }

    /// <summary>
    /// Method id 66; the reply is decoded into ClanHeroNames.
    /// </summary>
    public void getClanHeroNames(getClanHeroNamesCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      rCallWithRet(66, RMethodParams.DictionaryEmpty, this, callback);
    }

    /// <summary>
    /// Method id 67. armyId is cast to int and the ulong list is serialized whole. The reply is a
    /// byte array holding a list of PveChallengeLadderRecord.
    /// </summary>
    public void getPveLadderRecordsByCharacterIds(uint armyId, List<ulong> characterIds, getPveLadderRecordsByCharacterIdsCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(3);
      pars.Add(1, (int)armyId);
      pars.Add(2, ListSerializer.toArray(characterIds));
      rCallWithRet(67, pars, this, callback);
    }

    /// <summary>
    /// Method id 68, with the same layout as id 67 but a PvpCompetitionLadderRecord list in the
    /// reply.
    /// </summary>
    public void getPvpCompetitionRecordsByCharacterIds(uint competitionId, List<ulong> characterIds, getPvpCompetitionRecordsByCharacterIdsCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(3);
      pars.Add(1, (int)competitionId);
      pars.Add(2, ListSerializer.toArray(characterIds));
      rCallWithRet(68, pars, this, callback);
    }

    /// <summary>
    /// Method id 69, fire-and-forget with the context string under key 1.
    /// </summary>
    public void getVideoReward(string context)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(2);
      pars.Add(1, context);
      rCall(69, pars);
    }

    /// <summary>
    /// Method id 70 with a bool reply and no arguments.
    /// </summary>
    public void givePowerRuneFirstTime(givePowerRuneFirstTimeCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      rCallWithRet(70, RMethodParams.DictionaryEmpty, this, callback);
    }

    /// <summary>
    /// Method id 71. length is added as a boxed byte without a cast, and the reply is an int.
    /// </summary>
    public void patrolStartRequest(byte length, bool isVideo, patrolStartRequestCallbackFunc callback)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(3);
      pars.Add(1, length);
      pars.Add(2, isVideo);
      rCallWithRet(71, pars, this, callback);
    }

    /// <summary>
    /// Sends raw bytes under key 0 with method id 226, outside the 0–71 range used by the named
    /// methods.
    /// </summary>
    private void _applyChanges(byte[] data)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(1);
      pars.Add(0, data);
      rCall(226, pars);
    }

    /// <summary>
    /// Sends data as the single key 0 entry under method id 225. commit is its only caller here.
    /// </summary>
    private void _commitChanges(byte[] data)
    {
      if (reportIfDestroyed())
        return;
      var pars = new Dictionary<byte, object>(1);
      pars.Add(0, data);
      rCall(225, pars);
    }

    /// <summary>
    /// Returns true only when the delegate's Target implements IMayCancelCallback and reports
    /// isCancelCallback. Delegates bound to static methods have a null Target and are never
    /// cancelled. The callback itself must not be null because its Target is read.
    /// </summary>
    private bool isCallbackCancelled(Delegate callback, short methodId, object retValue)
    {
      // as yields null for targets of any other type, which the next line turns into false.
      var mayCancel = callback.Target as IMayCancelCallback;
      if (mayCancel == null || !mayCancel.isCancelCallback)
        return false;
      // The debug check avoids building the argument array and the ObjToLogText conversion when
      // debug logging is off.
      if (_log.IsDebugEnabled)
        _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", new object[] { callback.Target, callback.Method, methodId, ObjToLogText.Get(retValue) });
      return true;
    }

    /// <summary>
    /// Static because it needs only the shared logger. It logs the callback's runtime type name and
    /// the decoded value right before each invocation.
    /// </summary>
    private static void logInvoke(Delegate callback, object value)
    {
      if (_log.IsDebugEnabled)
        _log.Debug("Invoking callback of type '{0}', value='{1}'", new object[] { callback.GetType().FullName, value });
    }

    /// <summary>
    /// Shared failure path for every decode error: it logs the method name and reports the node to
    /// network. Each caller returns straight after, so a callback never sees a reply it could not
    /// decode.
    /// </summary>
    private void onBadResponse(string methodName, Node responsedNode)
    {
      _log.ErrorA("Calling AILocation." + methodName + ". Unexpected type of data in processResponce");
      network.onBadRCallProcessResponse(responsedNode);
    }

    /// <summary>
    /// A null retValue and any non-string both yield false, so a null reply counts as bad rather
    /// than reaching the callback.
    /// </summary>
    private static bool tryGetString(object retValue, out string value)
    {
      value = retValue as string;
      return value != null;
    }

    /// <summary>
    /// Needs a boxed bool exactly; any other boxed type, such as an int 1, fails and leaves value
    /// false.
    /// </summary>
    private static bool tryGetBool(object retValue, out bool value)
    {
      if (retValue is bool)
      {
        value = (bool)retValue;
        return true;
      }
      value = false;
      return false;
    }

    /// <summary>
    /// Unboxing needs the exact type, so a boxed long or short fails here even when its number fits
    /// in an int.
    /// </summary>
    private static bool tryGetInt(object retValue, out int value)
    {
      if (retValue is int)
      {
        value = (int)retValue;
        return true;
      }
      value = 0;
      return false;
    }

    /// <summary>
    /// Accepts only a boxed int and reinterprets its bits, matching the request side that sends
    /// uint arguments as int. -1 becomes 4294967295 and 7 stays 7; a boxed uint fails.
    /// </summary>
    private static bool tryGetUInt(object retValue, out uint value)
    {
      if (retValue is int)
      {
        value = (uint)(int)retValue;
        return true;
      }
      value = 0u;
      return false;
    }

    /// <summary>
    /// Routes a reply to its callback by method id. Each case casts the callback, stops silently if
    /// it is cancelled, decodes retValue, and on failure reports through onBadResponse. On success
    /// it logs and invokes the callback with status 0.
    /// </summary>
    public override void processResponse(Node responsedNode, short methodId, object retValue, object callback)
    {
      // Destroyed objects drop replies with only a debug log, unlike requests, which log an error;
      // the callback is not invoked.
      if (isDestroyed)
      {
        if (_log.IsDebugEnabled)
          _log.Debug("Object '" + ToString() + "' has been destroyed already", new object[0]);
        return;
      }
      // Only ids sent through rCallWithRet have a case. Fire-and-forget ids such as 2, 3 and 5
      // fall through to default.
      switch (methodId)
      {
        case 0:
        {
          // A direct cast, so a callback of any other delegate type throws InvalidCastException
          // here before any check runs.
          var cb = (getDungeonTradeContextCallbackFunc)callback;
          // Cancellation is checked before retValue is validated, so a cancelled callback never
          // triggers onBadResponse even for a malformed reply.
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          string value;
          if (!tryGetString(retValue, out value))
          {
            onBadResponse("getDungeonTradeContext", responsedNode);
            return;
          }
          logInvoke(cb, value);
          // Status is always 0 here; decode failures go to onBadResponse instead of reaching the
          // callback with another status.
          cb(value, 0);
          break;
        }
        case 1:
        {
          var cb = (startApvpBattleRequestCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          bool value;
          if (!tryGetBool(retValue, out value))
          {
            onBadResponse("startApvpBattleRequest", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 4:
        {
          var cb = (changeActiveRuneRequestCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          uint value;
          // tryGetUInt, not tryGetInt: the wire carries an int that this callback receives as
          // uint.
          if (!tryGetUInt(retValue, out value))
          {
            onBadResponse("changeActiveRuneRequest", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 6:
        {
          var cb = (setDungeonSendedRequestsPlayersCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          uint value;
          if (!tryGetUInt(retValue, out value))
          {
            onBadResponse("setDungeonSendedRequestsPlayers", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 8:
        {
          var cb = (acceptDungeonRequestCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          bool value;
          if (!tryGetBool(retValue, out value))
          {
            onBadResponse("acceptDungeonRequest", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 9:
        {
          var cb = (getPvpTopCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          // The value starts as null so that it is definitely assigned on the path where retValue
          // is not a byte array.
          PvpTopHeroes value = null;
          // ok first records whether the reply is a byte array. The deserializer then overwrites
          // it with its own success flag, so a wrong type and a failed decode both end in
          // onBadResponse.
          bool ok = retValue is byte[];
          if (ok)
            value = StructDeserializer.fromArray<PvpTopHeroes>(network, (byte[])retValue, out ok);
          if (!ok)
          {
            onBadResponse("getPvpTop", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 10:
        {
          var cb = (wearInventoryItemCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          bool value;
          if (!tryGetBool(retValue, out value))
          {
            onBadResponse("wearInventoryItem", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 12:
        {
          var cb = (getUnitResurrectionTradeContextCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          string value;
          if (!tryGetString(retValue, out value))
          {
            onBadResponse("getUnitResurrectionTradeContext", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 14:
        {
          var cb = (increaseToALeaderCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          int value;
          if (!tryGetInt(retValue, out value))
          {
            onBadResponse("increaseToALeader", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 15:
        {
          var cb = (inviteClanAnswerCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          int value;
          if (!tryGetInt(retValue, out value))
          {
            onBadResponse("inviteClanAnswer", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 16:
        {
          var cb = (changeMsgOfTheDayCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          int value;
          if (!tryGetInt(retValue, out value))
          {
            onBadResponse("changeMsgOfTheDay", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 17:
        {
          var cb = (createCollectionItemRequestCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          CreateCollectionItem value = null;
          bool ok = retValue is byte[];
          if (ok)
            value = StructDeserializer.fromArray<CreateCollectionItem>(network, (byte[])retValue, out ok);
          if (!ok)
          {
            onBadResponse("createCollectionItemRequest", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 18:
        {
          var cb = (getApvpOpponentCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          BattleHeroDescription value = null;
          bool ok = retValue is byte[];
          if (ok)
            value = StructDeserializer.fromArray<BattleHeroDescription>(network, (byte[])retValue, out ok);
          if (!ok)
          {
            onBadResponse("getApvpOpponent", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 19:
        {
          var cb = (getCreateClanTradeContextCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          // Ids 19, 45 and 64 all decode into ClanTradeContext but cast to different delegate
          // types, so the id alone picks the callback type.
          ClanTradeContext value = null;
          bool ok = retValue is byte[];
          if (ok)
            value = StructDeserializer.fromArray<ClanTradeContext>(network, (byte[])retValue, out ok);
          if (!ok)
          {
            onBadResponse("getCreateClanTradeContext", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        // Same string pattern as case 0; a null string reply is rejected by tryGetString.
        case 21:
        {
          var cb = (getSimpleExternalLinkCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          string value;
          if (!tryGetString(retValue, out value))
          {
            onBadResponse("getSimpleExternalLink", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 23:
        {
          var cb = (restoreCreatureRequestCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          // Decodes into the same struct type that restoreCreatureRequest serialized for the
          // request.
          ArmyStoreDescription value = null;
          bool ok = retValue is byte[];
          if (ok)
            value = StructDeserializer.fromArray<ArmyStoreDescription>(network, (byte[])retValue, out ok);
          if (!ok)
          {
            onBadResponse("restoreCreatureRequest", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 24:
        {
          var cb = (dissolveClanCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          int value;
          if (!tryGetInt(retValue, out value))
          {
            onBadResponse("dissolveClan", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 27:
        {
          var cb = (staminaAskFriendRequestCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          string value;
          if (!tryGetString(retValue, out value))
          {
            onBadResponse("staminaAskFriendRequest", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 28:
        {
          var cb = (decreaseToASolderCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          int value;
          if (!tryGetInt(retValue, out value))
          {
            onBadResponse("decreaseToASolder", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 29:
        {
          var cb = (getResetNodeArmyCooldownTradeContextCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          string value;
          if (!tryGetString(retValue, out value))
          {
            onBadResponse("getResetNodeArmyCooldownTradeContext", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 31:
        {
          var cb = (upgradeCreatureRequestCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          UpgradeCreatureResult value = null;
          bool ok = retValue is byte[];
          if (ok)
            value = StructDeserializer.fromArray<UpgradeCreatureResult>(network, (byte[])retValue, out ok);
          if (!ok)
          {
            onBadResponse("upgradeCreatureRequest", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        // Bool replies must arrive as a boxed bool; an int 0 or 1 would be reported as a bad
        // response.
        case 32:
        {
          var cb = (acceptAllDungeonRequestsCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          bool value;
          if (!tryGetBool(retValue, out value))
          {
            onBadResponse("acceptAllDungeonRequests", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 35:
        {
          var cb = (getItemMallTradeContextCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          string value;
          if (!tryGetString(retValue, out value))
          {
            onBadResponse("getItemMallTradeContext", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 36:
        {
          var cb = (getUnlockNodeKeyTradeContextCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          string value;
          if (!tryGetString(retValue, out value))
          {
            onBadResponse("getUnlockNodeKeyTradeContext", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 37:
        {
          var cb = (getClanTopCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          ClanTop value = null;
          bool ok = retValue is byte[];
          if (ok)
            value = StructDeserializer.fromArray<ClanTop>(network, (byte[])retValue, out ok);
          if (!ok)
          {
            onBadResponse("getClanTop", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 38:
        {
          var cb = (__debugPingCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          // The reply is decoded into the same PingStructDebug type that __debugPing sent.
          PingStructDebug value = null;
          bool ok = retValue is byte[];
          if (ok)
            value = StructDeserializer.fromArray<PingStructDebug>(network, (byte[])retValue, out ok);
          if (!ok)
          {
            onBadResponse("__debugPing", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 39:
        {
          var cb = (inviteClanRequestCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          int value;
          if (!tryGetInt(retValue, out value))
          {
            onBadResponse("inviteClanRequest", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 41:
        {
          var cb = (increaseToAOfficerCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          int value;
          if (!tryGetInt(retValue, out value))
          {
            onBadResponse("increaseToAOfficer", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 44:
        {
          var cb = (leaveClanCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          int value;
          if (!tryGetInt(retValue, out value))
          {
            onBadResponse("leaveClan", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 45:
        {
          var cb = (getRenameClanTradeContextCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          ClanTradeContext value = null;
          bool ok = retValue is byte[];
          if (ok)
            value = StructDeserializer.fromArray<ClanTradeContext>(network, (byte[])retValue, out ok);
          if (!ok)
          {
            onBadResponse("getRenameClanTradeContext", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 46:
        {
          var cb = (getRePickApvpOpponentTradeContextCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          RePickApvpOpponentContext value = null;
          bool ok = retValue is byte[];
          if (ok)
            value = StructDeserializer.fromArray<RePickApvpOpponentContext>(network, (byte[])retValue, out ok);
          if (!ok)
          {
            onBadResponse("getRePickApvpOpponentTradeContext", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 47:
        {
          var cb = (getClanInfoCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          ClanInfo value = null;
          bool ok = retValue is byte[];
          if (ok)
            value = StructDeserializer.fromArray<ClanInfo>(network, (byte[])retValue, out ok);
          if (!ok)
          {
            onBadResponse("getClanInfo", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 48:
        {
          var cb = (getDungeonRequestLinkIdCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          string value;
          if (!tryGetString(retValue, out value))
          {
            onBadResponse("getDungeonRequestLinkId", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 49:
        {
          var cb = (askCollectionComponentRequestCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          string value;
          if (!tryGetString(retValue, out value))
          {
            onBadResponse("askCollectionComponentRequest", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 51:
        {
          var cb = (getUnitUpgradeTradeContextCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          string value;
          if (!tryGetString(retValue, out value))
          {
            onBadResponse("getUnitUpgradeTradeContext", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 53:
        {
          var cb = (tryJoinPvPPoolCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          // Same byte-array-then-deserialize pattern, decoding into TryJoinPvPPoolResult.
          TryJoinPvPPoolResult value = null;
          bool ok = retValue is byte[];
          if (ok)
            value = StructDeserializer.fromArray<TryJoinPvPPoolResult>(network, (byte[])retValue, out ok);
          if (!ok)
          {
            onBadResponse("tryJoinPvPPool", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 54:
        {
          var cb = (getShareRewardLinkIdCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          string value;
          if (!tryGetString(retValue, out value))
          {
            onBadResponse("getShareRewardLinkId", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 55:
        {
          var cb = (resurrectCreaturesFitCurrentLeadershipCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          int value;
          if (!tryGetInt(retValue, out value))
          {
            onBadResponse("resurrectCreaturesFitCurrentLeadership", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 56:
        {
          var cb = (kickClanMemberCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          int value;
          if (!tryGetInt(retValue, out value))
          {
            onBadResponse("kickClanMember", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 57:
        {
          var cb = (acceptFriendRequestCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          bool value;
          if (!tryGetBool(retValue, out value))
          {
            onBadResponse("acceptFriendRequest", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 58:
        {
          var cb = (acceptAllFriendRequestCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          bool value;
          if (!tryGetBool(retValue, out value))
          {
            onBadResponse("acceptAllFriendRequest", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 59:
        {
          var cb = (rejectFriendRequestCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          bool value;
          if (!tryGetBool(retValue, out value))
          {
            onBadResponse("rejectFriendRequest", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 60:
        {
          var cb = (rejectAllFriendRequestCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          bool value;
          if (!tryGetBool(retValue, out value))
          {
            onBadResponse("rejectAllFriendRequest", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 62:
        {
          var cb = (donateItemsCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          int value;
          if (!tryGetInt(retValue, out value))
          {
            onBadResponse("donateItems", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 63:
        {
          var cb = (donateItemsForClanCurrencyCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          int value;
          if (!tryGetInt(retValue, out value))
          {
            onBadResponse("donateItemsForClanCurrency", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 64:
        {
          var cb = (getBuyClanPointsTradeContextCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          ClanTradeContext value = null;
          bool ok = retValue is byte[];
          if (ok)
            value = StructDeserializer.fromArray<ClanTradeContext>(network, (byte[])retValue, out ok);
          if (!ok)
          {
            onBadResponse("getBuyClanPointsTradeContext", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 65:
        {
          var cb = (getBuyPowerRuneTradeContextCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          string value;
          if (!tryGetString(retValue, out value))
          {
            onBadResponse("getBuyPowerRuneTradeContext", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 66:
        {
          var cb = (getClanHeroNamesCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          ClanHeroNames value = null;
          bool ok = retValue is byte[];
          if (ok)
            value = StructDeserializer.fromArray<ClanHeroNames>(network, (byte[])retValue, out ok);
          if (!ok)
          {
            onBadResponse("getClanHeroNames", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 67:
        {
          var cb = (getPveLadderRecordsByCharacterIdsCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          // List replies use ListDeserializer.fromArray_IDataStruct rather than
          // StructDeserializer, but the ok flag is handled the same way.
          List<PveChallengeLadderRecord> value = null;
          bool ok = retValue is byte[];
          if (ok)
            value = ListDeserializer.fromArray_IDataStruct<PveChallengeLadderRecord>(network, (byte[])retValue, out ok);
          if (!ok)
          {
            onBadResponse("getPveLadderRecordsByCharacterIds", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 68:
        {
          var cb = (getPvpCompetitionRecordsByCharacterIdsCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          // Same list decoding as case 67, producing PvpCompetitionLadderRecord entries.
          List<PvpCompetitionLadderRecord> value = null;
          bool ok = retValue is byte[];
          if (ok)
            value = ListDeserializer.fromArray_IDataStruct<PvpCompetitionLadderRecord>(network, (byte[])retValue, out ok);
          if (!ok)
          {
            onBadResponse("getPvpCompetitionRecordsByCharacterIds", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        case 70:
        {
          var cb = (givePowerRuneFirstTimeCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          bool value;
          if (!tryGetBool(retValue, out value))
          {
            onBadResponse("givePowerRuneFirstTime", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        // Last request id with a reply; ids 225 and 226 are sent with rCall and have no case.
        case 71:
        {
          var cb = (patrolStartRequestCallbackFunc)callback;
          if (isCallbackCancelled(cb, methodId, retValue))
            break;
          int value;
          // patrolStartRequest sends a byte but expects an int back.
          if (!tryGetInt(retValue, out value))
          {
            onBadResponse("patrolStartRequest", responsedNode);
            return;
          }
          logInvoke(cb, value);
          cb(value, 0);
          break;
        }
        // Reached for unknown ids and for replies to fire-and-forget ids. The callback is neither
        // cast nor invoked.
        default:
          // Logged as an error regardless of debug level, then reported to network like a decode
          // failure.
          _log.ErrorA("Bad methodId={0} in processResponce", new object[] { methodId });
          network.onBadRCallProcessResponse(responsedNode);
          break;
      }
    }

    /// <summary>
    /// Static factory taking the constructor's parameters and returning the new proxy typed as
    /// REntityBase.
    /// </summary>
    public static REntityBase remoteEntityFactoryFunc(NetworkBase network, int[] pars)
    {
      var ret = new RAILocation(network, pars);
      return ret;
    }

    /// <summary>
    /// Every callback receives the decoded result and an int status, and processResponse always
    /// passes 0 as status.
    /// </summary>
    public delegate void __debugPingCallbackFunc(PingStructDebug result, int status);
    public delegate void acceptAllDungeonRequestsCallbackFunc(bool result, int status);
    public delegate void acceptDungeonRequestCallbackFunc(bool result, int status);
    public delegate void askCollectionComponentRequestCallbackFunc(string result, int status);
    /// <summary>
    /// The result is a uint produced by tryGetUInt from an int on the wire.
    /// </summary>
    public delegate void changeActiveRuneRequestCallbackFunc(uint result, int status);
    public delegate void changeMsgOfTheDayCallbackFunc(int result, int status);
    public delegate void createCollectionItemRequestCallbackFunc(CreateCollectionItem result, int status);
    public delegate void decreaseToASolderCallbackFunc(int result, int status);
    public delegate void dissolveClanCallbackFunc(int result, int status);
    public delegate void getApvpOpponentCallbackFunc(BattleHeroDescription result, int status);
    public delegate void getClanInfoCallbackFunc(ClanInfo result, int status);
    public delegate void getClanTopCallbackFunc(ClanTop result, int status);
    public delegate void getCreateClanTradeContextCallbackFunc(ClanTradeContext result, int status);
    public delegate void getDungeonRequestLinkIdCallbackFunc(string result, int status);
    public delegate void getDungeonTradeContextCallbackFunc(string result, int status);
    public delegate void getItemMallTradeContextCallbackFunc(string result, int status);
    public delegate void getPvpTopCallbackFunc(PvpTopHeroes result, int status);
    public delegate void getRePickApvpOpponentTradeContextCallbackFunc(RePickApvpOpponentContext result, int status);
    public delegate void getRenameClanTradeContextCallbackFunc(ClanTradeContext result, int status);
    public delegate void getResetNodeArmyCooldownTradeContextCallbackFunc(string result, int status);
    public delegate void getShareRewardLinkIdCallbackFunc(string result, int status);
    public delegate void getSimpleExternalLinkCallbackFunc(string result, int status);
    public delegate void getUnitResurrectionTradeContextCallbackFunc(string result, int status);
    public delegate void getUnitUpgradeTradeContextCallbackFunc(string result, int status);
    public delegate void getUnlockNodeKeyTradeContextCallbackFunc(string result, int status);
    public delegate void increaseToALeaderCallbackFunc(int result, int status);
    public delegate void increaseToAOfficerCallbackFunc(int result, int status);
    public delegate void inviteClanAnswerCallbackFunc(int result, int status);
    public delegate void inviteClanRequestCallbackFunc(int result, int status);
    public delegate void kickClanMemberCallbackFunc(int result, int status);
    public delegate void leaveClanCallbackFunc(int result, int status);
    public delegate void restoreCreatureRequestCallbackFunc(ArmyStoreDescription result, int status);
    public delegate void resurrectCreaturesFitCurrentLeadershipCallbackFunc(int result, int status);
    /// <summary>
    /// Also receives a uint reinterpreted from a wire int, like changeActiveRuneRequest.
    /// </summary>
    public delegate void setDungeonSendedRequestsPlayersCallbackFunc(uint result, int status);
    public delegate void staminaAskFriendRequestCallbackFunc(string result, int status);
    public delegate void startApvpBattleRequestCallbackFunc(bool result, int status);
    public delegate void tryJoinPvPPoolCallbackFunc(TryJoinPvPPoolResult result, int status);
    public delegate void upgradeCreatureRequestCallbackFunc(UpgradeCreatureResult result, int status);
    public delegate void wearInventoryItemCallbackFunc(bool result, int status);
    public delegate void acceptFriendRequestCallbackFunc(bool result, int status);
    public delegate void acceptAllFriendRequestCallbackFunc(bool result, int status);
    public delegate void rejectFriendRequestCallbackFunc(bool result, int status);
    public delegate void rejectAllFriendRequestCallbackFunc(bool result, int status);
    public delegate void donateItemsCallbackFunc(int result, int status);
    public delegate void donateItemsForClanCurrencyCallbackFunc(int result, int status);
    public delegate void getBuyClanPointsTradeContextCallbackFunc(ClanTradeContext result, int status);
    public delegate void getBuyPowerRuneTradeContextCallbackFunc(string result, int status);
    public delegate void getClanHeroNamesCallbackFunc(ClanHeroNames result, int status);
    /// <summary>
    /// The result list comes from ListDeserializer; on a decode failure this delegate is not called
    /// at all.
    /// </summary>
    public delegate void getPveLadderRecordsByCharacterIdsCallbackFunc(List<PveChallengeLadderRecord> result, int status);
    public delegate void getPvpCompetitionRecordsByCharacterIdsCallbackFunc(List<PvpCompetitionLadderRecord> result, int status);
    public delegate void givePowerRuneFirstTimeCallbackFunc(bool result, int status);
    /// <summary>
    /// The result is a signed int read by tryGetInt, even though the request sent a byte.
    /// </summary>
    public delegate void patrolStartRequestCallbackFunc(int result, int status);
  }
}
