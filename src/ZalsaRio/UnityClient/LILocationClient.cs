/*
 * Routes remote calls to a local ILocationClient object. The call method reads callCtx.methodId,
 * unpacks the positional arguments from a byte-keyed dictionary and invokes the matching method on
 * _localObject. The target comes from the constructor or setLocalObject, and id is set from
 * outside through its setter. Most cases follow the same sequence: mark the context as returning
 * nothing, check the argument count, then read each key from 0 upward, converting or deserializing
 * as it goes. A count mismatch, a missing key, a wrong boxed type or a failed deserialization logs
 * an error, reports the call through network.onBadLCall and returns null, and the local object is
 * not called. getChatClient and getExtraConnectionParameters differ: they return a serialized
 * result instead.
 */
using System;
using System.Collections.Generic;
using Network.Core;
using Network.Core.RClasses;
using SharedTypes;
using Common.Logger;

namespace ZalsaRio.UnityClient
{
	/// <summary>
	/// Derives from LEntityBase and overrides its typeId, id, localObjType, setLocalObject and call
	/// members. Each instance holds exactly one local target and one entity id. The call switch is
	/// the only code here that reaches the target.
	/// </summary>
	public sealed class LILocationClient : LEntityBase
	{
	
		/// <summary>
		/// Fixed identifier for this L-class, handed out unchanged by the typeId property. Because
		/// it is a const, code that reads it directly gets the value copied in at compile time.
		/// </summary>
		public const int _typeId = 1258931760;
		
		/// <summary>
		/// Static and shared by every instance. It carries the error logs for rejected calls and
		/// the debug traces, which are written only when debug level is on.
		/// </summary>
		private static readonly Logger _log = Logger.get(typeof(LILocationClient));
		/// <summary>
		/// Target of every dispatch for method ids 0 through 54. It stays null after the
		/// parameterless constructor until setLocalObject assigns it, so it must be set before such
		/// calls arrive.
		/// </summary>
		private ILocationClient _localObject = null;
		/// <summary>
		/// Starts as EntityId.invalidId and changes only through the id setter. Nothing in this
		/// class reads it except the id getter.
		/// </summary>
		private Network.Types.EntityId _id = Network.Types.EntityId.invalidId;
		
		/// <summary>
		/// Always the ILocationClient type, exposed through localObjType. The field is readonly, so
		/// it cannot differ between instances or over an instance's lifetime.
		/// </summary>
		private readonly Type _localObjType = typeof(ILocationClient);
	
		/// <summary>
		/// Leaves _localObject null, so setLocalObject has to run before call can reach any local
		/// method.
		/// </summary>
		public LILocationClient()
		{
		}
		
		/// <summary>
		/// Stores the given object as the dispatch target without any null check or logging, unlike
		/// setLocalObject.
		/// </summary>
		public LILocationClient(ILocationClient obj)
		{
			_localObject = obj;
		}
	
		
		/// <summary>
		/// Returns the constant _typeId, so every instance reports the same value.
		/// </summary>
		public override int typeId
		{
			get
			{
				return _typeId;
			}
		}
		
		/// <summary>
		/// Returns the current target as it stands. The value is null before any assignment, and
		/// also after setLocalObject received a null or an object of the wrong type.
		/// </summary>
		public ILocationClient localObject
		{
			get
			{
				return _localObject;
			}
		}
		
		/// <summary>
		/// Plain read and write of _id. The setter performs no validation, so any EntityId,
		/// including invalidId, is accepted.
		/// </summary>
		public override Network.Types.EntityId id
		{
			get
			{
				return _id;
			}
			set
			{
				_id = value;
			}
		}
		
		/// <summary>
		/// Reports the interface type that setLocalObject expects its argument to implement.
		/// </summary>
		public override Type localObjType
		{
			get
			{
				return _localObjType;
			}
		}
		
		/// <summary>
		/// Accepts an untyped object so the base class can assign targets without knowing the
		/// interface.
		/// </summary>
		public override void setLocalObject(object obj)
		{
			// The 'as' conversion yields null for an object that does not implement
			// ILocationClient. A wrong-typed argument therefore replaces any earlier target with
			// null rather than keeping it.
			_localObject = obj as ILocationClient;
			// Fires both for a null argument and for a wrong-typed one. The log shows the text
			// "null" in the first case and the object itself in the second.
			if (_localObject == null)
				_log.ErrorA("Bad localObject for L-object {0}", obj == null ? "null" : obj);
		}
		
		private bool _applyChanges(NetworkBase network, byte[] data) {
			bool lastHope = true;
			
			return lastHope;
		}
		
		/// <summary>
		/// Each key in data is a zero-based argument position, and its value is the boxed or
		/// serialized argument. The returned object is null for every call that returns nothing and
		/// for every rejected call. For the two value-returning methods it is the serialized
		/// result.
		/// </summary>
		public override object call(NetworkBase network, Dictionary<byte, object> data, ref CallCtx callCtx) 
		{
			// Known ids are 0 through 54 plus 225 and 226. Any other value reaches the default
			// branch and is reported as a bad call.
			switch (callCtx.methodId)
			{
				// onSetValorMedal expects key 0 as a boxed Int32 faction id and key 1 as a boxed
				// Boolean. Both are read before the local call.
				case 0: // onSetValorMedal
				{
					// Runs before any validation. The context is therefore marked as having no
					// return value even when the call is then rejected and null comes back.
					callCtx.setNoReturn();
					
					// The count must match exactly. Example: a dictionary holding keys 0, 1 and 2
					// has 3 entries, not 2, so it is rejected here before any key is read.
					int expectedParamsCount = 2;
					// Passing the count alone does not prove the keys are right. A dictionary with
					// keys 0 and 5 has 2 entries and passes this test, but then fails the lookup
					// for key 1 below.
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.onSetValorMedal. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						// The client id passed on is taken from the context's node when one
						// exists; when getNode() returns null, -1 is sent instead.
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					// Stays true unless a key is missing, holds the wrong boxed type, or a
					// deserializer reports failure. The check after the Jump label reads it to
					// decide between the normal path and the error path.
					bool lastHope = true;
					
					UInt32 factionId = 0;
					object factionId_object = null;
					// The 'is Int32' test guards the unboxing. A boxed value can only be unboxed
					// to its exact type, so a boxed UInt32 or Int64 would fail this test instead
					// of throwing. The second cast then reinterprets the bits. Example: in an
					// unchecked context, -1 becomes 4294967295.
					if (data.TryGetValue(0, out factionId_object) && factionId_object != null && factionId_object is Int32) { 
						factionId = (UInt32)(Int32)factionId_object;
					} else {
						lastHope = false;
						// Skips the debug log and the local call entirely. Control lands on the
						// label, where the cleared flag takes the error branch.
						goto Jump0;
					}
					
					bool inBattleResult = false;
					object inBattleResult_object = null;
					if (data.TryGetValue(1, out inBattleResult_object) && inBattleResult_object != null && inBattleResult_object is Boolean) { 
						inBattleResult = (Boolean)inBattleResult_object;
					} else {
						lastHope = false;
						goto Jump0;
					}
					
					// The guard avoids building the formatted argument text when debug logging is
					// off.
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.onSetValorMedal({0}, {1})", factionId, inBattleResult);
					
					// Reached only when every argument was found with the expected type, so the
					// local method never receives a partially parsed set of arguments.
					_localObject.onSetValorMedal( factionId, inBattleResult);
					
					// Shared landing point for both the success path and every failed argument in
					// this case. The flag alone separates the two outcomes.
					Jump0: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.onSetValorMedal. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					// Leaves the switch and falls through to the final 'return null', which is the
					// result of every call that returns nothing.
					break;
				} //method 0 onSetValorMedal

				// initHeroNodesMedal takes two byte arrays: key 0 decodes into a List<UInt32>, and
				// key 1 decodes into a List<CountLimitPair>.
				case 1: // initHeroNodesMedal
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 2;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.initHeroNodesMedal. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					List<UInt32> heroNodesWithMedalsIds = null;
					object heroNodesWithMedalsIds_object = null;
					if (data.TryGetValue(0, out heroNodesWithMedalsIds_object) && heroNodesWithMedalsIds_object != null && heroNodesWithMedalsIds_object is Byte[])
					{
						// The deserializer's out parameter overwrites lastHope. If it reports
						// false, control jumps out before the second list is read, and the call is
						// rejected even though the boxed type was correct.
						heroNodesWithMedalsIds = ListDeserializer.fromArray_UInt32(network, (Byte[])heroNodesWithMedalsIds_object, out lastHope);
						if (!lastHope) goto Jump1;
					} else { lastHope = false; goto Jump1; }
					
					List<CountLimitPair> countLimitPairs = null;
					object countLimitPairs_object = null;
					if (data.TryGetValue(1, out countLimitPairs_object) && countLimitPairs_object != null && countLimitPairs_object is Byte[])
					{
						// The same out-flag rule applies here. Either list failing alone is enough
						// to reject the whole call.
						countLimitPairs = ListDeserializer.fromArray_IDataStruct<CountLimitPair>(network, (Byte[])countLimitPairs_object, out lastHope);
						if (!lastHope) goto Jump1;
					} else { lastHope = false; goto Jump1; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.initHeroNodesMedal({0}, {1})", heroNodesWithMedalsIds, countLimitPairs);
					
					_localObject.initHeroNodesMedal( heroNodesWithMedalsIds, countLimitPairs);
					
					Jump1: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.initHeroNodesMedal. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 1 initHeroNodesMedal

				// onAddHistoryQuest expects one byte array at key 0, which StructDeserializer
				// turns into an ArchiveQuest. A false out flag from the deserializer rejects the
				// call.
				case 2: // onAddHistoryQuest
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.onAddHistoryQuest. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					ArchiveQuest quest = null;
					object quest_object = null;
					if (data.TryGetValue(0, out quest_object) && quest_object != null && quest_object is Byte[])
					{
						quest = StructDeserializer.fromArray<ArchiveQuest>(network, (Byte[])quest_object, out lastHope);
						if (!lastHope) goto Jump2;
					} else { lastHope = false; goto Jump2; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.onAddHistoryQuest({0})", quest);
					
					_localObject.onAddHistoryQuest( quest);
					
					Jump2: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.onAddHistoryQuest. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 2 onAddHistoryQuest

				// specificClanOperationComplete passes key 0 through as a signed Int32. There is
				// no unsigned conversion here, so negative context ids reach the local object
				// unchanged.
				case 3: // specificClanOperationComplete
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.specificClanOperationComplete. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					int contextId = 0;
					object contextId_object = null;
					if (data.TryGetValue(0, out contextId_object) && contextId_object != null && contextId_object is Int32) { 
						contextId = (Int32)contextId_object;
					} else {
						lastHope = false;
						goto Jump3;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.specificClanOperationComplete({0})", contextId);
					
					_localObject.specificClanOperationComplete( contextId);
					
					Jump3: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.specificClanOperationComplete. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 3 specificClanOperationComplete

				// setManagers requires six entries. Keys 0 through 4 are turned into remote entity
				// handles by network.createREntity, and key 5 must be a String.
				case 4: // setManagers
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 6;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.setManagers. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					ZENRAVIA.Server.Location.Neighbours.RINeighbourManager neighboursManager = null;
					object neighboursManager_object = null;
					// Every non-null value satisfies 'is Object', so for remote-entity arguments
					// the only check made here is that the key is present and not null. The
					// value's content is left to createREntity.
					if (data.TryGetValue(0, out neighboursManager_object) && neighboursManager_object != null && neighboursManager_object is Object)
					{
						// This is an explicit cast. If createREntity returns an object of an
						// unrelated type, an InvalidCastException is thrown rather than the
						// lastHope path being taken. A null result casts to null without error.
						neighboursManager = (ZENRAVIA.Server.Location.Neighbours.RINeighbourManager)network.createREntity(neighboursManager_object);
					} else { lastHope = false; goto Jump4; }
					
					ZENRAVIA.Server.Location.ArmyManager.RIArmyManager armyManager = null;
					object armyManager_object = null;
					if (data.TryGetValue(1, out armyManager_object) && armyManager_object != null && armyManager_object is Object)
					{
						armyManager = (ZENRAVIA.Server.Location.ArmyManager.RIArmyManager)network.createREntity(armyManager_object);
					} else { lastHope = false; goto Jump4; }
					
					ZENRAVIA.Server.Location.CastleManager.RICastleManager castleManager = null;
					object castleManager_object = null;
					if (data.TryGetValue(2, out castleManager_object) && castleManager_object != null && castleManager_object is Object)
					{
						castleManager = (ZENRAVIA.Server.Location.CastleManager.RICastleManager)network.createREntity(castleManager_object);
					} else { lastHope = false; goto Jump4; }
					
					AI.RICustomSettings customSettings = null;
					object customSettings_object = null;
					if (data.TryGetValue(3, out customSettings_object) && customSettings_object != null && customSettings_object is Object)
					{
						customSettings = (AI.RICustomSettings)network.createREntity(customSettings_object);
					} else { lastHope = false; goto Jump4; }
					
					ZENRAVIA.Server.Location.RIChatService chatService = null;
					object chatService_object = null;
					if (data.TryGetValue(4, out chatService_object) && chatService_object != null && chatService_object is Object)
					{
						chatService = (ZENRAVIA.Server.Location.RIChatService)network.createREntity(chatService_object);
					} else { lastHope = false; goto Jump4; }
					
					String chatRejectRegexp = null;
					object chatRejectRegexp_object = null;
					// The string must be boxed as String; the code performs no conversion from
					// other types. An empty string passes, because only null is rejected.
					if (data.TryGetValue(5, out chatRejectRegexp_object) && chatRejectRegexp_object != null && chatRejectRegexp_object is String) { 
						chatRejectRegexp = (String)chatRejectRegexp_object;
					} else {
						lastHope = false;
						goto Jump4;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.setManagers({0}, {1}, {2}, {3}, {4}, {5})", neighboursManager, armyManager, castleManager, customSettings, chatService, chatRejectRegexp);
					
					_localObject.setManagers( neighboursManager, armyManager, castleManager, customSettings, chatService, chatRejectRegexp);
					
					Jump4: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.setManagers. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 4 setManagers

				// onStartBattle resolves key 0 into a remote battle instance through
				// createREntity, and requires key 1 as a boxed Boolean.
				case 5: // onStartBattle
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 2;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.onStartBattle. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					ZENRAVIA.Server.Battle.RBattleInstance battleInstance = null;
					object battleInstance_object = null;
					if (data.TryGetValue(0, out battleInstance_object) && battleInstance_object != null && battleInstance_object is Object)
					{
						battleInstance = (ZENRAVIA.Server.Battle.RBattleInstance)network.createREntity(battleInstance_object);
					} else { lastHope = false; goto Jump5; }
					
					bool inTimer = false;
					object inTimer_object = null;
					if (data.TryGetValue(1, out inTimer_object) && inTimer_object != null && inTimer_object is Boolean) { 
						inTimer = (Boolean)inTimer_object;
					} else {
						lastHope = false;
						goto Jump5;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.onStartBattle({0}, {1})", battleInstance, inTimer);
					
					_localObject.onStartBattle( battleInstance, inTimer);
					
					Jump5: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.onStartBattle. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 5 onStartBattle

				// onShowMessageBox reads four keys in order: text as String, two Boolean flags,
				// and a signed Int32 box id. A failure at any key stops the reading and skips the
				// call.
				case 6: // onShowMessageBox
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 4;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.onShowMessageBox. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					String text = null;
					object text_object = null;
					if (data.TryGetValue(0, out text_object) && text_object != null && text_object is String) { 
						text = (String)text_object;
					} else {
						lastHope = false;
						goto Jump6;
					}
					
					bool hasOk = false;
					object hasOk_object = null;
					if (data.TryGetValue(1, out hasOk_object) && hasOk_object != null && hasOk_object is Boolean) { 
						hasOk = (Boolean)hasOk_object;
					} else {
						lastHope = false;
						goto Jump6;
					}
					
					bool hasCancel = false;
					object hasCancel_object = null;
					if (data.TryGetValue(2, out hasCancel_object) && hasCancel_object != null && hasCancel_object is Boolean) { 
						hasCancel = (Boolean)hasCancel_object;
					} else {
						lastHope = false;
						goto Jump6;
					}
					
					int boxId = 0;
					object boxId_object = null;
					if (data.TryGetValue(3, out boxId_object) && boxId_object != null && boxId_object is Int32) { 
						boxId = (Int32)boxId_object;
					} else {
						lastHope = false;
						goto Jump6;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.onShowMessageBox({0}, {1}, {2}, {3})", text, hasOk, hasCancel, boxId);
					
					_localObject.onShowMessageBox( text, hasOk, hasCancel, boxId);
					
					Jump6: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.onShowMessageBox. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 6 onShowMessageBox

				// onBattleInviteRequestCanceled builds a Protocol.ObjectId from a boxed Int64 at
				// key 0, and reads a signed Int32 request id at key 1.
				case 7: // onBattleInviteRequestCanceled
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 2;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.onBattleInviteRequestCanceled. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					// Initialised with the default constructor so the variable is definitely
					// assigned even on the path that jumps away; that default value is never
					// passed on.
					Protocol.ObjectId srcClanId = new Protocol.ObjectId();
					object srcClanId_object = null;
					if (data.TryGetValue(0, out srcClanId_object) && srcClanId_object != null && srcClanId_object is Int64) { 
						// The Int64 is unboxed exactly, then reinterpreted as UInt64. Example: in
						// an unchecked context, a boxed -2 becomes 18446744073709551614 before
						// being wrapped in ObjectId.
						srcClanId = new Protocol.ObjectId((UInt64)(Int64)srcClanId_object);
					} else {
						lastHope = false;
						goto Jump7;
					}
					
					int requestId = 0;
					object requestId_object = null;
					if (data.TryGetValue(1, out requestId_object) && requestId_object != null && requestId_object is Int32) { 
						requestId = (Int32)requestId_object;
					} else {
						lastHope = false;
						goto Jump7;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.onBattleInviteRequestCanceled({0}, {1})", srcClanId, requestId);
					
					_localObject.onBattleInviteRequestCanceled( srcClanId, requestId);
					
					Jump7: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.onBattleInviteRequestCanceled. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 7 onBattleInviteRequestCanceled

				// serverTimeSync forwards key 0 as a signed Int32. The value is not adjusted here;
				// any unit or epoch is whatever the sender used.
				case 8: // serverTimeSync
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.serverTimeSync. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					int currentTime = 0;
					object currentTime_object = null;
					if (data.TryGetValue(0, out currentTime_object) && currentTime_object != null && currentTime_object is Int32) { 
						currentTime = (Int32)currentTime_object;
					} else {
						lastHope = false;
						goto Jump8;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.serverTimeSync({0})", currentTime);
					
					_localObject.serverTimeSync( currentTime);
					
					Jump8: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.serverTimeSync. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 8 serverTimeSync

				// OnSetDungeons deserializes key 0 into HeroDungeons. A non-byte-array value or a
				// failed deserialization both end in the same error branch.
				case 9: // OnSetDungeons
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.OnSetDungeons. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					HeroDungeons dungeons = null;
					object dungeons_object = null;
					if (data.TryGetValue(0, out dungeons_object) && dungeons_object != null && dungeons_object is Byte[])
					{
						dungeons = StructDeserializer.fromArray<HeroDungeons>(network, (Byte[])dungeons_object, out lastHope);
						if (!lastHope) goto Jump9;
					} else { lastHope = false; goto Jump9; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.OnSetDungeons({0})", dungeons);
					
					_localObject.OnSetDungeons( dungeons);
					
					Jump9: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.OnSetDungeons. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 9 OnSetDungeons

				// patrolModeInitAsFinishState takes no arguments. Neither the count nor the keys
				// of data are checked, so any dictionary contents are ignored and the call goes
				// straight to the local object.
				case 10: // patrolModeInitAsFinishState
				{
					callCtx.setNoReturn();
					
					bool lastHope = true;
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.patrolModeInitAsFinishState()");
					
					_localObject.patrolModeInitAsFinishState();
					
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.patrolModeInitAsFinishState. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 10 patrolModeInitAsFinishState

				// onSetRatingsManagerData expects exactly one byte array at key 0, decoded as a
				// RatingsManagerData struct.
				case 11: // onSetRatingsManagerData
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.onSetRatingsManagerData. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					RatingsManagerData ratingsManagerData = null;
					object ratingsManagerData_object = null;
					if (data.TryGetValue(0, out ratingsManagerData_object) && ratingsManagerData_object != null && ratingsManagerData_object is Byte[])
					{
						ratingsManagerData = StructDeserializer.fromArray<RatingsManagerData>(network, (Byte[])ratingsManagerData_object, out lastHope);
						if (!lastHope) goto Jump10;
					} else { lastHope = false; goto Jump10; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.onSetRatingsManagerData({0})", ratingsManagerData);
					
					_localObject.onSetRatingsManagerData( ratingsManagerData);
					
					Jump10: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.onSetRatingsManagerData. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 11 onSetRatingsManagerData

				// onShowChat decodes key 0 into a ChatDataDescription. Key 1 is read as a signed
				// Int32 and passed on unchanged as expireAt.
				case 12: // onShowChat
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 2;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.onShowChat. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					ChatDataDescription desc = null;
					object desc_object = null;
					if (data.TryGetValue(0, out desc_object) && desc_object != null && desc_object is Byte[])
					{
						desc = StructDeserializer.fromArray<ChatDataDescription>(network, (Byte[])desc_object, out lastHope);
						if (!lastHope) goto Jump11;
					} else { lastHope = false; goto Jump11; }
					
					int expireAt = 0;
					object expireAt_object = null;
					if (data.TryGetValue(1, out expireAt_object) && expireAt_object != null && expireAt_object is Int32) { 
						expireAt = (Int32)expireAt_object;
					} else {
						lastHope = false;
						goto Jump11;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.onShowChat({0}, {1})", desc, expireAt);
					
					_localObject.onShowChat( desc, expireAt);
					
					Jump11: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.onShowChat. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 12 onShowChat

				// getChatClient does not call setNoReturn and does not check data, so any
				// arguments sent with it are ignored. It is one of the two cases that return a
				// value.
				case 13: // getChatClient
				{
					RIChatClient returnValue_13 = null;
					
					bool lastHope = true;
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.getChatClient()");
					
					// The local object's result is kept as is, including null. The debug line
					// below prints the text "null" in that case, rather than calling ToString on a
					// null reference.
					returnValue_13 = _localObject.getChatClient();
					
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.getChatClient. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("Returned value is " + (returnValue_13==null?"null":returnValue_13.ToString()));
				
					// Returns straight out of call with the RObjSerializer result, so the final
					// 'return null' is never reached for this method.
					return RObjSerializer.toArray(returnValue_13);
				} //method 13 getChatClient

				// onBoosterOpened needs six Int32 values at keys 0 through 5. Each one is
				// reinterpreted as UInt32, so, for example, a boxed -5 arrives as 4294967291.
				case 14: // onBoosterOpened
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 6;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.onBoosterOpened. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					UInt32 head = 0;
					object head_object = null;
					if (data.TryGetValue(0, out head_object) && head_object != null && head_object is Int32) { 
						head = (UInt32)(Int32)head_object;
					} else {
						lastHope = false;
						goto Jump14;
					}
					
					UInt32 catches = 0;
					object catches_object = null;
					// Each key is read in turn and the first failure jumps away, so later keys are
					// never inspected. Example: if key 1 holds an Int64, keys 2 to 5 are not read,
					// and the single logged error does not name which key failed.
					if (data.TryGetValue(1, out catches_object) && catches_object != null && catches_object is Int32) { 
						catches = (UInt32)(Int32)catches_object;
					} else {
						lastHope = false;
						goto Jump14;
					}
					
					UInt32 courage = 0;
					object courage_object = null;
					if (data.TryGetValue(2, out courage_object) && courage_object != null && courage_object is Int32) { 
						courage = (UInt32)(Int32)courage_object;
					} else {
						lastHope = false;
						goto Jump14;
					}
					
					UInt32 comp = 0;
					object comp_object = null;
					if (data.TryGetValue(3, out comp_object) && comp_object != null && comp_object is Int32) { 
						comp = (UInt32)(Int32)comp_object;
					} else {
						lastHope = false;
						goto Jump14;
					}
					
					UInt32 cause = 0;
					object cause_object = null;
					if (data.TryGetValue(4, out cause_object) && cause_object != null && cause_object is Int32) { 
						cause = (UInt32)(Int32)cause_object;
					} else {
						lastHope = false;
						goto Jump14;
					}
					
					UInt32 desire = 0;
					object desire_object = null;
					if (data.TryGetValue(5, out desire_object) && desire_object != null && desire_object is Int32) { 
						desire = (UInt32)(Int32)desire_object;
					} else {
						lastHope = false;
						goto Jump14;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.onBoosterOpened({0}, {1}, {2}, {3}, {4}, {5})", head, catches, courage, comp, cause, desire);
					
					_localObject.onBoosterOpened( head, catches, courage, comp, cause, desire);
					
					Jump14: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.onBoosterOpened. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 14 onBoosterOpened

				// onExecuteScript requires two Strings at keys 0 and 1, which are passed on
				// unchanged. Nothing here parses or checks the contents of the second string.
				case 15: // onExecuteScript
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 2;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.onExecuteScript. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					String functionName = null;
					object functionName_object = null;
					if (data.TryGetValue(0, out functionName_object) && functionName_object != null && functionName_object is String) { 
						functionName = (String)functionName_object;
					} else {
						lastHope = false;
						goto Jump15;
					}
					
					String paramJson = null;
					object paramJson_object = null;
					if (data.TryGetValue(1, out paramJson_object) && paramJson_object != null && paramJson_object is String) { 
						paramJson = (String)paramJson_object;
					} else {
						lastHope = false;
						goto Jump15;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.onExecuteScript({0}, {1})", functionName, paramJson);
					
					_localObject.onExecuteScript( functionName, paramJson);
					
					Jump15: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.onExecuteScript. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 15 onExecuteScript

				// onSetItemsForCredits decodes key 0 into ItemForCreditList2 through
				// StructDeserializer and passes the result to the local object.
				case 16: // onSetItemsForCredits
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.onSetItemsForCredits. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					ItemForCreditList2 res = null;
					object res_object = null;
					if (data.TryGetValue(0, out res_object) && res_object != null && res_object is Byte[])
					{
						res = StructDeserializer.fromArray<ItemForCreditList2>(network, (Byte[])res_object, out lastHope);
						if (!lastHope) goto Jump16;
					} else { lastHope = false; goto Jump16; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.onSetItemsForCredits({0})", res);
					
					_localObject.onSetItemsForCredits( res);
					
					Jump16: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.onSetItemsForCredits. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 16 onSetItemsForCredits

				// patrolModeEvent keeps its node id as a signed Int32. Cases 27, 29, 37, 52 and 54
				// instead convert their node ids to UInt32.
				case 17: // patrolModeEvent
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.patrolModeEvent. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					int nodeId = 0;
					object nodeId_object = null;
					if (data.TryGetValue(0, out nodeId_object) && nodeId_object != null && nodeId_object is Int32) { 
						nodeId = (Int32)nodeId_object;
					} else {
						lastHope = false;
						goto Jump17;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.patrolModeEvent({0})", nodeId);
					
					_localObject.patrolModeEvent( nodeId);
					
					Jump17: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.patrolModeEvent. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 17 patrolModeEvent

				// moveOnGraphError forwards a signed Int32 status from key 0. Its values are
				// interpreted by the local object, not here.
				case 18: // moveOnGraphError
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.moveOnGraphError. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					int status = 0;
					object status_object = null;
					if (data.TryGetValue(0, out status_object) && status_object != null && status_object is Int32) { 
						status = (Int32)status_object;
					} else {
						lastHope = false;
						goto Jump18;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.moveOnGraphError({0})", status);
					
					_localObject.moveOnGraphError( status);
					
					Jump18: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.moveOnGraphError. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 18 moveOnGraphError

				// OnSetCastleInfo decodes key 0 as HeroCastleData. Its variable is named cdata
				// because the dictionary parameter already uses the name data.
				case 19: // OnSetCastleInfo
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.OnSetCastleInfo. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					HeroCastleData cdata = null;
					object cdata_object = null;
					if (data.TryGetValue(0, out cdata_object) && cdata_object != null && cdata_object is Byte[])
					{
						cdata = StructDeserializer.fromArray<HeroCastleData>(network, (Byte[])cdata_object, out lastHope);
						if (!lastHope) goto Jump19;
					} else { lastHope = false; goto Jump19; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.OnSetCastleInfo({0})", cdata);
					
					_localObject.OnSetCastleInfo( cdata);
					
					Jump19: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.OnSetCastleInfo. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 19 OnSetCastleInfo

				// setSpecificStates decodes key 0 with ListDeserializer.fromArray_IDataStruct into
				// a List<ActorLogicState>.
				case 20: // setSpecificStates
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.setSpecificStates. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					List<ActorLogicState> states = null;
					object states_object = null;
					if (data.TryGetValue(0, out states_object) && states_object != null && states_object is Byte[])
					{
						states = ListDeserializer.fromArray_IDataStruct<ActorLogicState>(network, (Byte[])states_object, out lastHope);
						if (!lastHope) goto Jump20;
					} else { lastHope = false; goto Jump20; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.setSpecificStates({0})", states);
					
					_localObject.setSpecificStates( states);
					
					Jump20: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.setSpecificStates. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 20 setSpecificStates

				// setHeroNodesVisible uses the UInt32 list decoder on key 0. This is the same
				// decoder used for the first argument of initHeroNodesMedal.
				case 21: // setHeroNodesVisible
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.setHeroNodesVisible. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					List<UInt32> ids = null;
					object ids_object = null;
					if (data.TryGetValue(0, out ids_object) && ids_object != null && ids_object is Byte[])
					{
						ids = ListDeserializer.fromArray_UInt32(network, (Byte[])ids_object, out lastHope);
						if (!lastHope) goto Jump21;
					} else { lastHope = false; goto Jump21; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.setHeroNodesVisible({0})", ids);
					
					_localObject.setHeroNodesVisible( ids);
					
					Jump21: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.setHeroNodesVisible. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 21 setHeroNodesVisible

				// OnSetCollectionInfo decodes key 0 into HeroCollection and calls the local object
				// only if the deserializer reports success.
				case 22: // OnSetCollectionInfo
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.OnSetCollectionInfo. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					HeroCollection collection = null;
					object collection_object = null;
					if (data.TryGetValue(0, out collection_object) && collection_object != null && collection_object is Byte[])
					{
						collection = StructDeserializer.fromArray<HeroCollection>(network, (Byte[])collection_object, out lastHope);
						if (!lastHope) goto Jump22;
					} else { lastHope = false; goto Jump22; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.OnSetCollectionInfo({0})", collection);
					
					_localObject.OnSetCollectionInfo( collection);
					
					Jump22: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.OnSetCollectionInfo. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 22 OnSetCollectionInfo

				// onAddNewQuest decodes an ActiveQuestDescription from key 0. onUpdateQuest,
				// method 39, reads the same type in the same way.
				case 23: // onAddNewQuest
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.onAddNewQuest. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					ActiveQuestDescription quest = null;
					object quest_object = null;
					if (data.TryGetValue(0, out quest_object) && quest_object != null && quest_object is Byte[])
					{
						quest = StructDeserializer.fromArray<ActiveQuestDescription>(network, (Byte[])quest_object, out lastHope);
						if (!lastHope) goto Jump23;
					} else { lastHope = false; goto Jump23; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.onAddNewQuest({0})", quest);
					
					_localObject.onAddNewQuest( quest);
					
					Jump23: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.onAddNewQuest. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 23 onAddNewQuest

				// playerInited takes a boxed Int64 at key 0 and wraps it in Protocol.ObjectId
				// after reinterpreting it as UInt64, just as the clan ids are handled in methods 7
				// and 43.
				case 24: // playerInited
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.playerInited. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					Protocol.ObjectId id = new Protocol.ObjectId();
					object id_object = null;
					if (data.TryGetValue(0, out id_object) && id_object != null && id_object is Int64) { 
						id = new Protocol.ObjectId((UInt64)(Int64)id_object);
					} else {
						lastHope = false;
						goto Jump24;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.playerInited({0})", id);
					
					_localObject.playerInited( id);
					
					Jump24: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.playerInited. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 24 playerInited

				// setHeroDescription decodes key 0 into HeroDescription. A decode failure is
				// logged with the same "unexpected type" message as a wrong boxed type.
				case 25: // setHeroDescription
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.setHeroDescription. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					HeroDescription heroData = null;
					object heroData_object = null;
					if (data.TryGetValue(0, out heroData_object) && heroData_object != null && heroData_object is Byte[])
					{
						heroData = StructDeserializer.fromArray<HeroDescription>(network, (Byte[])heroData_object, out lastHope);
						if (!lastHope) goto Jump25;
					} else { lastHope = false; goto Jump25; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.setHeroDescription({0})", heroData);
					
					_localObject.setHeroDescription( heroData);
					
					Jump25: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.setHeroDescription. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 25 setHeroDescription

				// onPopStoredEvents decodes key 0 into Protocol.PlayerRuntimeEventsDataList and
				// passes it to the local object in one call.
				case 26: // onPopStoredEvents
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.onPopStoredEvents. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					Protocol.PlayerRuntimeEventsDataList events = null;
					object events_object = null;
					if (data.TryGetValue(0, out events_object) && events_object != null && events_object is Byte[])
					{
						events = StructDeserializer.fromArray<Protocol.PlayerRuntimeEventsDataList>(network, (Byte[])events_object, out lastHope);
						if (!lastHope) goto Jump26;
					} else { lastHope = false; goto Jump26; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.onPopStoredEvents({0})", events);
					
					_localObject.onPopStoredEvents( events);
					
					Jump26: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.onPopStoredEvents. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 26 onPopStoredEvents

				// moveObjectOnGraph requires eight entries. Keys 0 and 1 are Int32 values made
				// unsigned, keys 2 and 3 are Doubles, keys 4 and 5 are Int64 values, and keys 6
				// and 7 are Booleans.
				case 27: // moveObjectOnGraph
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 8;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.moveObjectOnGraph. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					UInt32 ownerId = 0;
					object ownerId_object = null;
					if (data.TryGetValue(0, out ownerId_object) && ownerId_object != null && ownerId_object is Int32) { 
						ownerId = (UInt32)(Int32)ownerId_object;
					} else {
						lastHope = false;
						goto Jump27;
					}
					
					UInt32 nodeId = 0;
					object nodeId_object = null;
					if (data.TryGetValue(1, out nodeId_object) && nodeId_object != null && nodeId_object is Int32) { 
						nodeId = (UInt32)(Int32)nodeId_object;
					} else {
						lastHope = false;
						goto Jump27;
					}
					
					double s_t = 0;
					object s_t_object = null;
					// The value must be boxed as Double exactly. A boxed Single or Int32 fails
					// this test, and the whole call is rejected instead of being widened.
					if (data.TryGetValue(2, out s_t_object) && s_t_object != null && s_t_object is Double) { 
						s_t = (Double)s_t_object;
					} else {
						lastHope = false;
						goto Jump27;
					}
					
					double e_t = 0;
					object e_t_object = null;
					if (data.TryGetValue(3, out e_t_object) && e_t_object != null && e_t_object is Double) { 
						e_t = (Double)e_t_object;
					} else {
						lastHope = false;
						goto Jump27;
					}
					
					long id1 = 0;
					object id1_object = null;
					// Unlike the ObjectId cases, this Int64 stays signed and is passed on as a
					// plain long.
					if (data.TryGetValue(4, out id1_object) && id1_object != null && id1_object is Int64) { 
						id1 = (Int64)id1_object;
					} else {
						lastHope = false;
						goto Jump27;
					}
					
					long id2 = 0;
					object id2_object = null;
					if (data.TryGetValue(5, out id2_object) && id2_object != null && id2_object is Int64) { 
						id2 = (Int64)id2_object;
					} else {
						lastHope = false;
						goto Jump27;
					}
					
					bool inverted = false;
					object inverted_object = null;
					if (data.TryGetValue(6, out inverted_object) && inverted_object != null && inverted_object is Boolean) { 
						inverted = (Boolean)inverted_object;
					} else {
						lastHope = false;
						goto Jump27;
					}
					
					bool canRevertZero = false;
					object canRevertZero_object = null;
					if (data.TryGetValue(7, out canRevertZero_object) && canRevertZero_object != null && canRevertZero_object is Boolean) { 
						canRevertZero = (Boolean)canRevertZero_object;
					} else {
						lastHope = false;
						goto Jump27;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.moveObjectOnGraph({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7})", ownerId, nodeId, s_t, e_t, id1, id2, inverted, canRevertZero);
					
					_localObject.moveObjectOnGraph( ownerId, nodeId, s_t, e_t, id1, id2, inverted, canRevertZero);
					
					Jump27: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.moveObjectOnGraph. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 27 moveObjectOnGraph

				// onSetValorMedalVictoriesCount decodes a single CountLimitPair with
				// StructDeserializer, whereas initHeroNodesMedal decodes a list of them.
				case 28: // onSetValorMedalVictoriesCount
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.onSetValorMedalVictoriesCount. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					CountLimitPair item = null;
					object item_object = null;
					if (data.TryGetValue(0, out item_object) && item_object != null && item_object is Byte[])
					{
						item = StructDeserializer.fromArray<CountLimitPair>(network, (Byte[])item_object, out lastHope);
						if (!lastHope) goto Jump28;
					} else { lastHope = false; goto Jump28; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.onSetValorMedalVictoriesCount({0})", item);
					
					_localObject.onSetValorMedalVictoriesCount( item);
					
					Jump28: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.onSetValorMedalVictoriesCount. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 28 onSetValorMedalVictoriesCount

				// setPlayerNodeId converts the Int32 at key 0 to UInt32 and reads key 1 as a
				// Boolean.
				case 29: // setPlayerNodeId
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 2;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.setPlayerNodeId. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					UInt32 nodeId = 0;
					object nodeId_object = null;
					if (data.TryGetValue(0, out nodeId_object) && nodeId_object != null && nodeId_object is Int32) { 
						nodeId = (UInt32)(Int32)nodeId_object;
					} else {
						lastHope = false;
						goto Jump29;
					}
					
					bool justCreated = false;
					object justCreated_object = null;
					if (data.TryGetValue(1, out justCreated_object) && justCreated_object != null && justCreated_object is Boolean) { 
						justCreated = (Boolean)justCreated_object;
					} else {
						lastHope = false;
						goto Jump29;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.setPlayerNodeId({0}, {1})", nodeId, justCreated);
					
					_localObject.setPlayerNodeId( nodeId, justCreated);
					
					Jump29: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.setPlayerNodeId. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 29 setPlayerNodeId

				// onSetNodeShoplInfo decodes key 0 into LocationNodesShopInfo. The method name is
				// used as it appears in the local interface call.
				case 30: // onSetNodeShoplInfo
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.onSetNodeShoplInfo. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					LocationNodesShopInfo info = null;
					object info_object = null;
					if (data.TryGetValue(0, out info_object) && info_object != null && info_object is Byte[])
					{
						info = StructDeserializer.fromArray<LocationNodesShopInfo>(network, (Byte[])info_object, out lastHope);
						if (!lastHope) goto Jump30;
					} else { lastHope = false; goto Jump30; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.onSetNodeShoplInfo({0})", info);
					
					_localObject.onSetNodeShoplInfo( info);
					
					Jump30: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.onSetNodeShoplInfo. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 30 onSetNodeShoplInfo

				// patrolModeInitStateToIndex passes a signed Int32 index from key 0. No range is
				// checked here, so negative or large values go through.
				case 31: // patrolModeInitStateToIndex
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.patrolModeInitStateToIndex. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					int stateIndex = 0;
					object stateIndex_object = null;
					if (data.TryGetValue(0, out stateIndex_object) && stateIndex_object != null && stateIndex_object is Int32) { 
						stateIndex = (Int32)stateIndex_object;
					} else {
						lastHope = false;
						goto Jump31;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.patrolModeInitStateToIndex({0})", stateIndex);
					
					_localObject.patrolModeInitStateToIndex( stateIndex);
					
					Jump31: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.patrolModeInitStateToIndex. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 31 patrolModeInitStateToIndex

				// patrolModeInvalidStartRequest takes no arguments. As in method 10, data is never
				// examined before the local call.
				case 32: // patrolModeInvalidStartRequest
				{
					callCtx.setNoReturn();
					
					bool lastHope = true;
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.patrolModeInvalidStartRequest()");
					
					_localObject.patrolModeInvalidStartRequest();
					
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.patrolModeInvalidStartRequest. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 32 patrolModeInvalidStartRequest

				// onInitQuestData decodes key 0 as QuestsInitData and passes it on only when
				// decoding succeeds.
				case 33: // onInitQuestData
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.onInitQuestData. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					QuestsInitData initData = null;
					object initData_object = null;
					if (data.TryGetValue(0, out initData_object) && initData_object != null && initData_object is Byte[])
					{
						initData = StructDeserializer.fromArray<QuestsInitData>(network, (Byte[])initData_object, out lastHope);
						if (!lastHope) goto Jump33;
					} else { lastHope = false; goto Jump33; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.onInitQuestData({0})", initData);
					
					_localObject.onInitQuestData( initData);
					
					Jump33: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.onInitQuestData. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 33 onInitQuestData

				// patrolModeExit reads one Boolean at key 0. A boxed integer such as 0 or 1 is not
				// accepted in its place.
				case 34: // patrolModeExit
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.patrolModeExit. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					bool isFinishState = false;
					object isFinishState_object = null;
					if (data.TryGetValue(0, out isFinishState_object) && isFinishState_object != null && isFinishState_object is Boolean) { 
						isFinishState = (Boolean)isFinishState_object;
					} else {
						lastHope = false;
						goto Jump34;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.patrolModeExit({0})", isFinishState);
					
					_localObject.patrolModeExit( isFinishState);
					
					Jump34: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.patrolModeExit. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 34 patrolModeExit

				// onFinishBattle decodes key 0 into a BattleResult struct and passes it to the
				// local object.
				case 35: // onFinishBattle
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.onFinishBattle. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					BattleResult battleResult = null;
					object battleResult_object = null;
					if (data.TryGetValue(0, out battleResult_object) && battleResult_object != null && battleResult_object is Byte[])
					{
						battleResult = StructDeserializer.fromArray<BattleResult>(network, (Byte[])battleResult_object, out lastHope);
						if (!lastHope) goto Jump35;
					} else { lastHope = false; goto Jump35; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.onFinishBattle({0})", battleResult);
					
					_localObject.onFinishBattle( battleResult);
					
					Jump35: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.onFinishBattle. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 35 onFinishBattle

				// onUpdateQuestCounter decodes key 0 as RemoteQuestsCounterDesc, using the same
				// one-argument struct pattern as the quest updates.
				case 36: // onUpdateQuestCounter
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.onUpdateQuestCounter. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					RemoteQuestsCounterDesc desc = null;
					object desc_object = null;
					if (data.TryGetValue(0, out desc_object) && desc_object != null && desc_object is Byte[])
					{
						desc = StructDeserializer.fromArray<RemoteQuestsCounterDesc>(network, (Byte[])desc_object, out lastHope);
						if (!lastHope) goto Jump36;
					} else { lastHope = false; goto Jump36; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.onUpdateQuestCounter({0})", desc);
					
					_localObject.onUpdateQuestCounter( desc);
					
					Jump36: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.onUpdateQuestCounter. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 36 onUpdateQuestCounter

				// onSetNodeArmies reads a UInt32 node id at key 0 and two lists of
				// NodeArmyDescription at keys 1 and 2. The local object receives them in that
				// order.
				case 37: // onSetNodeArmies
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 3;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.onSetNodeArmies. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					UInt32 nodeId = 0;
					object nodeId_object = null;
					if (data.TryGetValue(0, out nodeId_object) && nodeId_object != null && nodeId_object is Int32) { 
						nodeId = (UInt32)(Int32)nodeId_object;
					} else {
						lastHope = false;
						goto Jump37;
					}
					
					List<NodeArmyDescription> armies = null;
					object armies_object = null;
					if (data.TryGetValue(1, out armies_object) && armies_object != null && armies_object is Byte[])
					{
						// The out flag from this first list decoder is checked before key 2 is
						// read. A bad armies list therefore rejects the call without decoding the
						// dead-armies list.
						armies = ListDeserializer.fromArray_IDataStruct<NodeArmyDescription>(network, (Byte[])armies_object, out lastHope);
						if (!lastHope) goto Jump37;
					} else { lastHope = false; goto Jump37; }
					
					List<NodeArmyDescription> dead_armies = null;
					object dead_armies_object = null;
					if (data.TryGetValue(2, out dead_armies_object) && dead_armies_object != null && dead_armies_object is Byte[])
					{
						dead_armies = ListDeserializer.fromArray_IDataStruct<NodeArmyDescription>(network, (Byte[])dead_armies_object, out lastHope);
						if (!lastHope) goto Jump37;
					} else { lastHope = false; goto Jump37; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.onSetNodeArmies({0}, {1}, {2})", nodeId, armies, dead_armies);
					
					_localObject.onSetNodeArmies( nodeId, armies, dead_armies);
					
					Jump37: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.onSetNodeArmies. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 37 onSetNodeArmies

				// onSetValorMedalReward decodes key 0 into ValorMedalReward and reads key 1 as a
				// signed Int32 credit amount.
				case 38: // onSetValorMedalReward
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 2;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.onSetValorMedalReward. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					ValorMedalReward reward = null;
					object reward_object = null;
					if (data.TryGetValue(0, out reward_object) && reward_object != null && reward_object is Byte[])
					{
						reward = StructDeserializer.fromArray<ValorMedalReward>(network, (Byte[])reward_object, out lastHope);
						if (!lastHope) goto Jump38;
					} else { lastHope = false; goto Jump38; }
					
					int credits = 0;
					object credits_object = null;
					if (data.TryGetValue(1, out credits_object) && credits_object != null && credits_object is Int32) { 
						credits = (Int32)credits_object;
					} else {
						lastHope = false;
						goto Jump38;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.onSetValorMedalReward({0}, {1})", reward, credits);
					
					_localObject.onSetValorMedalReward( reward, credits);
					
					Jump38: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.onSetValorMedalReward. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 38 onSetValorMedalReward

				// onUpdateQuest repeats the decoding used in method 23, but calls onUpdateQuest on
				// the local object instead.
				case 39: // onUpdateQuest
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.onUpdateQuest. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					ActiveQuestDescription quest = null;
					object quest_object = null;
					if (data.TryGetValue(0, out quest_object) && quest_object != null && quest_object is Byte[])
					{
						quest = StructDeserializer.fromArray<ActiveQuestDescription>(network, (Byte[])quest_object, out lastHope);
						if (!lastHope) goto Jump39;
					} else { lastHope = false; goto Jump39; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.onUpdateQuest({0})", quest);
					
					_localObject.onUpdateQuest( quest);
					
					Jump39: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.onUpdateQuest. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 39 onUpdateQuest

				// enterToLocation turns key 0 into a remote location handle through createREntity
				// and reads key 1 as a signed Int32 state index.
				case 40: // enterToLocation
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 2;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.enterToLocation. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					AI.RAILocation location = null;
					object location_object = null;
					if (data.TryGetValue(0, out location_object) && location_object != null && location_object is Object)
					{
						location = (AI.RAILocation)network.createREntity(location_object);
					} else { lastHope = false; goto Jump40; }
					
					int stateIndex = 0;
					object stateIndex_object = null;
					if (data.TryGetValue(1, out stateIndex_object) && stateIndex_object != null && stateIndex_object is Int32) { 
						stateIndex = (Int32)stateIndex_object;
					} else {
						lastHope = false;
						goto Jump40;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.enterToLocation({0}, {1})", location, stateIndex);
					
					_localObject.enterToLocation( location, stateIndex);
					
					Jump40: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.enterToLocation. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 40 enterToLocation

				// setHeroNodesActivity decodes key 0 with the struct-list decoder into
				// EntityFlags, and key 1 with the UInt32 list decoder. No check is made here that
				// the two lists are the same length.
				case 41: // setHeroNodesActivity
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 2;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.setHeroNodesActivity. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					List<EntityFlags> flags = null;
					object flags_object = null;
					if (data.TryGetValue(0, out flags_object) && flags_object != null && flags_object is Byte[])
					{
						flags = ListDeserializer.fromArray_IDataStruct<EntityFlags>(network, (Byte[])flags_object, out lastHope);
						if (!lastHope) goto Jump41;
					} else { lastHope = false; goto Jump41; }
					
					List<UInt32> ids = null;
					object ids_object = null;
					if (data.TryGetValue(1, out ids_object) && ids_object != null && ids_object is Byte[])
					{
						ids = ListDeserializer.fromArray_UInt32(network, (Byte[])ids_object, out lastHope);
						if (!lastHope) goto Jump41;
					} else { lastHope = false; goto Jump41; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.setHeroNodesActivity({0}, {1})", flags, ids);
					
					_localObject.setHeroNodesActivity( flags, ids);
					
					Jump41: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.setHeroNodesActivity. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 41 setHeroNodesActivity

				// OnSetGiftResult decodes key 0 into GiftOperationResult for the local object.
				case 42: // OnSetGiftResult
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.OnSetGiftResult. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					GiftOperationResult result = null;
					object result_object = null;
					if (data.TryGetValue(0, out result_object) && result_object != null && result_object is Byte[])
					{
						result = StructDeserializer.fromArray<GiftOperationResult>(network, (Byte[])result_object, out lastHope);
						if (!lastHope) goto Jump42;
					} else { lastHope = false; goto Jump42; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.OnSetGiftResult({0})", result);
					
					_localObject.OnSetGiftResult( result);
					
					Jump42: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.OnSetGiftResult. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 42 OnSetGiftResult

				// onBattleInviteRequest reads the same two keys in the same way as method 7, and
				// calls onBattleInviteRequest instead.
				case 43: // onBattleInviteRequest
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 2;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.onBattleInviteRequest. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					Protocol.ObjectId srcClanId = new Protocol.ObjectId();
					object srcClanId_object = null;
					if (data.TryGetValue(0, out srcClanId_object) && srcClanId_object != null && srcClanId_object is Int64) { 
						srcClanId = new Protocol.ObjectId((UInt64)(Int64)srcClanId_object);
					} else {
						lastHope = false;
						goto Jump43;
					}
					
					int requestId = 0;
					object requestId_object = null;
					if (data.TryGetValue(1, out requestId_object) && requestId_object != null && requestId_object is Int32) { 
						requestId = (Int32)requestId_object;
					} else {
						lastHope = false;
						goto Jump43;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.onBattleInviteRequest({0}, {1})", srcClanId, requestId);
					
					_localObject.onBattleInviteRequest( srcClanId, requestId);
					
					Jump43: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.onBattleInviteRequest. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 43 onBattleInviteRequest

				// patrolModeCheatShow decodes key 0 into PatrolModeData and forwards it.
				case 44: // patrolModeCheatShow
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.patrolModeCheatShow. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					PatrolModeData patrolData = null;
					object patrolData_object = null;
					if (data.TryGetValue(0, out patrolData_object) && patrolData_object != null && patrolData_object is Byte[])
					{
						patrolData = StructDeserializer.fromArray<PatrolModeData>(network, (Byte[])patrolData_object, out lastHope);
						if (!lastHope) goto Jump44;
					} else { lastHope = false; goto Jump44; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.patrolModeCheatShow({0})", patrolData);
					
					_localObject.patrolModeCheatShow( patrolData);
					
					Jump44: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.patrolModeCheatShow. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 44 patrolModeCheatShow

				// onStartBattleFailed passes a signed Int32 reason code from key 0. Its meaning is
				// left to the local object.
				case 45: // onStartBattleFailed
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.onStartBattleFailed. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					int reason = 0;
					object reason_object = null;
					if (data.TryGetValue(0, out reason_object) && reason_object != null && reason_object is Int32) { 
						reason = (Int32)reason_object;
					} else {
						lastHope = false;
						goto Jump45;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.onStartBattleFailed({0})", reason);
					
					_localObject.onStartBattleFailed( reason);
					
					Jump45: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.onStartBattleFailed. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 45 onStartBattleFailed

				// getExtraConnectionParameters, like getChatClient, skips setNoReturn and ignores
				// data. Its result is serialized as a struct.
				case 46: // getExtraConnectionParameters
				{
					ExtraConnectionParams returnValue_46 = null;
					
					bool lastHope = true;
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.getExtraConnectionParameters()");
					
					returnValue_46 = _localObject.getExtraConnectionParameters();
					
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.getExtraConnectionParameters. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("Returned value is " + (returnValue_46==null?"null":returnValue_46.ToString()));
				
					// The result is passed by ref to StructSerializer.toArray, and whatever byte
					// data it produces is the return value of call.
					return StructSerializer.toArray<ExtraConnectionParams>(ref returnValue_46);
				} //method 46 getExtraConnectionParameters

				// OnSetInvites decodes key 0 with the string-list decoder into a List<String>.
				case 47: // OnSetInvites
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.OnSetInvites. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					List<String> invites = null;
					object invites_object = null;
					if (data.TryGetValue(0, out invites_object) && invites_object != null && invites_object is Byte[])
					{
						invites = ListDeserializer.fromArray_String(network, (Byte[])invites_object, out lastHope);
						if (!lastHope) goto Jump47;
					} else { lastHope = false; goto Jump47; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.OnSetInvites({0})", invites);
					
					_localObject.OnSetInvites( invites);
					
					Jump47: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.OnSetInvites. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 47 OnSetInvites

				// updateClanDescription decodes key 0 as a ClanDescription struct.
				case 48: // updateClanDescription
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.updateClanDescription. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					ClanDescription desc = null;
					object desc_object = null;
					if (data.TryGetValue(0, out desc_object) && desc_object != null && desc_object is Byte[])
					{
						desc = StructDeserializer.fromArray<ClanDescription>(network, (Byte[])desc_object, out lastHope);
						if (!lastHope) goto Jump48;
					} else { lastHope = false; goto Jump48; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.updateClanDescription({0})", desc);
					
					_localObject.updateClanDescription( desc);
					
					Jump48: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.updateClanDescription. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 48 updateClanDescription

				// onPurchaseResult decodes key 0 into TradeSessionResultData and passes it to the
				// local object.
				case 49: // onPurchaseResult
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.onPurchaseResult. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					TradeSessionResultData sessionResult = null;
					object sessionResult_object = null;
					if (data.TryGetValue(0, out sessionResult_object) && sessionResult_object != null && sessionResult_object is Byte[])
					{
						sessionResult = StructDeserializer.fromArray<TradeSessionResultData>(network, (Byte[])sessionResult_object, out lastHope);
						if (!lastHope) goto Jump49;
					} else { lastHope = false; goto Jump49; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.onPurchaseResult({0})", sessionResult);
					
					_localObject.onPurchaseResult( sessionResult);
					
					Jump49: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.onPurchaseResult. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 49 onPurchaseResult

				// upgradeSpellAnswer keeps the error code at key 0 as a signed Int32, but converts
				// the spell key type and level at keys 1 and 2 to UInt32.
				case 50: // upgradeSpellAnswer
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 3;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.upgradeSpellAnswer. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					int err = 0;
					object err_object = null;
					if (data.TryGetValue(0, out err_object) && err_object != null && err_object is Int32) { 
						err = (Int32)err_object;
					} else {
						lastHope = false;
						goto Jump50;
					}
					
					UInt32 spellKeyType = 0;
					object spellKeyType_object = null;
					if (data.TryGetValue(1, out spellKeyType_object) && spellKeyType_object != null && spellKeyType_object is Int32) { 
						spellKeyType = (UInt32)(Int32)spellKeyType_object;
					} else {
						lastHope = false;
						goto Jump50;
					}
					
					UInt32 lvl = 0;
					object lvl_object = null;
					if (data.TryGetValue(2, out lvl_object) && lvl_object != null && lvl_object is Int32) { 
						lvl = (UInt32)(Int32)lvl_object;
					} else {
						lastHope = false;
						goto Jump50;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.upgradeSpellAnswer({0}, {1}, {2})", err, spellKeyType, lvl);
					
					_localObject.upgradeSpellAnswer( err, spellKeyType, lvl);
					
					Jump50: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.upgradeSpellAnswer. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 50 upgradeSpellAnswer

				// setCurrentEvent decodes key 0 into a List<TextEventInfoSimple> with the
				// struct-list decoder.
				case 51: // setCurrentEvent
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.setCurrentEvent. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					List<TextEventInfoSimple> desc = null;
					object desc_object = null;
					if (data.TryGetValue(0, out desc_object) && desc_object != null && desc_object is Byte[])
					{
						desc = ListDeserializer.fromArray_IDataStruct<TextEventInfoSimple>(network, (Byte[])desc_object, out lastHope);
						if (!lastHope) goto Jump51;
					} else { lastHope = false; goto Jump51; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.setCurrentEvent({0})", desc);
					
					_localObject.setCurrentEvent( desc);
					
					Jump51: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.setCurrentEvent. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 51 setCurrentEvent

				// patrolModeStop reads a signed Int64 route id, a Boolean success flag and a node
				// id that is made unsigned. A failure at any key stops the call.
				case 52: // patrolModeStop
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 3;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.patrolModeStop. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					long routeId = 0;
					object routeId_object = null;
					if (data.TryGetValue(0, out routeId_object) && routeId_object != null && routeId_object is Int64) { 
						routeId = (Int64)routeId_object;
					} else {
						lastHope = false;
						goto Jump52;
					}
					
					bool isSuccessed = false;
					object isSuccessed_object = null;
					if (data.TryGetValue(1, out isSuccessed_object) && isSuccessed_object != null && isSuccessed_object is Boolean) { 
						isSuccessed = (Boolean)isSuccessed_object;
					} else {
						lastHope = false;
						goto Jump52;
					}
					
					UInt32 nodeId = 0;
					object nodeId_object = null;
					if (data.TryGetValue(2, out nodeId_object) && nodeId_object != null && nodeId_object is Int32) { 
						nodeId = (UInt32)(Int32)nodeId_object;
					} else {
						lastHope = false;
						goto Jump52;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.patrolModeStop({0}, {1}, {2})", routeId, isSuccessed, nodeId);
					
					_localObject.patrolModeStop( routeId, isSuccessed, nodeId);
					
					Jump52: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.patrolModeStop. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 52 patrolModeStop

				// setStaminaIncrementTimer decodes key 0 into StaminaIncrementTimer.
				case 53: // setStaminaIncrementTimer
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.setStaminaIncrementTimer. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					StaminaIncrementTimer staminaTimer = null;
					object staminaTimer_object = null;
					if (data.TryGetValue(0, out staminaTimer_object) && staminaTimer_object != null && staminaTimer_object is Byte[])
					{
						staminaTimer = StructDeserializer.fromArray<StaminaIncrementTimer>(network, (Byte[])staminaTimer_object, out lastHope);
						if (!lastHope) goto Jump53;
					} else { lastHope = false; goto Jump53; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.setStaminaIncrementTimer({0})", staminaTimer);
					
					_localObject.setStaminaIncrementTimer( staminaTimer);
					
					Jump53: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.setStaminaIncrementTimer. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 53 setStaminaIncrementTimer

				// patrolModeStart converts the Int32 at key 0 to a UInt32 node id. Example: a
				// boxed 7 arrives as 7u.
				case 54: // patrolModeStart
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient.patrolModeStart. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					UInt32 nodeId = 0;
					object nodeId_object = null;
					if (data.TryGetValue(0, out nodeId_object) && nodeId_object != null && nodeId_object is Int32) { 
						nodeId = (UInt32)(Int32)nodeId_object;
					} else {
						lastHope = false;
						goto Jump54;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient.patrolModeStart({0})", nodeId);
					
					_localObject.patrolModeStart( nodeId);
					
					Jump54: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient.patrolModeStart. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 54 patrolModeStart

				// Id 226 takes one byte array at key 0. The array is passed on raw and is not
				// deserialized.
				case 226: // _applyChanges
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient._applyChanges. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					byte[] changeData = null;
					object changeData_object = null;
					if (data.TryGetValue(0, out changeData_object) && changeData_object != null && changeData_object is Byte[])
					{
						changeData = (Byte[])changeData_object;
					} else { lastHope = false; goto Jump226; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient._applyChanges({0})", changeData);
					
					// The flag is replaced by _applyChanges' result, and _commitChanges runs only
					// when that result is true. A false result skips the commit and leads to the
					// shared error branch.
					lastHope = _applyChanges(network, changeData);
					if (lastHope)
						_commitChanges(changeData);
					
					Jump226: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient._applyChanges. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 226 _applyChanges

				// Id 225 follows the same steps as id 226: one raw byte array at key 0 goes to
				// _applyChanges, and _commitChanges runs only on a true result.
				case 225: // _commitChanges
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LILocationClient._commitChanges. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					byte[] changeData = null;
					object changeData_object = null;
					if (data.TryGetValue(0, out changeData_object) && changeData_object != null && changeData_object is Byte[])
					{
						changeData = (Byte[])changeData_object;
					} else { lastHope = false; goto Jump225; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LILocationClient._commitChanges({0})", changeData);
					
					lastHope = _applyChanges(network, changeData);
					if (lastHope)
						_commitChanges(changeData);
					
					Jump225: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LILocationClient._commitChanges. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 225 _commitChanges

				// Handles any id not listed above. Nothing is called on the local object; the bad
				// id is logged, reported through onBadLCall, and null is returned.
				default:
				{
					_log.ErrorA("Bad methodId={0} in L-class's 'call' method", callCtx.methodId.ToString());
					network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
					return null;
				}
			}
			
			
			// Reached after every successful call that returns nothing. The caller gets the same
			// null as for a rejected call, so it cannot tell the two apart from the return value
			// alone.
			return null; 
		}
	
	}

}
