/*
 * Turns incoming battle-server calls, each a method id plus a dictionary of parameters keyed 0, 1
 * and 2, into typed calls on an IBattleClient handler. The handler arrives through the constructor
 * or setLocalObject, and typeId, id and localObjType override the LEntityBase members that
 * describe this object. call switches on the method id. Each branch checks the exact parameter
 * count, then reads each key in order, checks its boxed type and decodes byte arrays with
 * StructDeserializer or ListDeserializer, and calls the handler only when every read succeeds.
 * Every exit returns null, whether the call failed or succeeded.
 */
using System;
using System.Collections.Generic;
using Network.Core;
using Network.Core.RClasses;
using SharedTypes;
using BattleClientProtocol;
using Common.Logger;

namespace ZalsaRio.UnityClient
{
	/// <summary>
	/// Receives the battle server's calls (ids of RIBattleClient) and hands each one, with its
	/// parameters checked and decoded, to the IBattleClient set as the local object.
	/// </summary>
	public sealed class LIBattleClient : LEntityBase
	{
	
		/// <summary>
		/// Fixed identifier returned by typeId for this L-class; RIBattleClient carries the same
		/// one.
		/// </summary>
		public const int _typeId = 90405915;
		
		/// <summary>
		/// One logger is shared by all instances. The IsDebugEnabled checks in call keep the
		/// per-call Debug formatting, which includes the decoded structures, from running when
		/// debug output is off.
		/// </summary>
		private static readonly Logger _log = Logger.get(typeof(LIBattleClient));
		/// <summary>
		/// This is the handler that every branch of call invokes. It is null after the
		/// parameterless constructor until setLocalObject assigns it. call dereferences it without
		/// a null check, so it must be set before the first incoming call.
		/// </summary>
		private IBattleClient _localObject = null;
		/// <summary>
		/// Starts as EntityId.invalidId and changes only through the id setter.
		/// </summary>
		private Network.Types.EntityId _id = Network.Types.EntityId.invalidId;
		
		/// <summary>
		/// Fixed to IBattleClient and returned by localObjType. It matches the interface that
		/// setLocalObject casts to.
		/// </summary>
		private readonly Type _localObjType = typeof(IBattleClient);
	
		/// <summary>
		/// Leaves the handler null, so setLocalObject has to supply it before any call arrives.
		/// </summary>
		public LIBattleClient()
		{
		}
		
		/// <summary>
		/// Stores the handler directly with no null check. Passing null leaves the object in the
		/// same state as the parameterless constructor.
		/// </summary>
		public LIBattleClient(IBattleClient obj)
		{
			_localObject = obj;
		}
	
		/// <summary>
		/// Returns the constant _typeId, so every LIBattleClient instance reports the same type id.
		/// </summary>
		public override int typeId
		{
			get
			{
				return _typeId;
			}
		}
		
		/// <summary>
		/// Exposes the current handler. It is null until a constructor or setLocalObject sets it,
		/// and null again after setLocalObject receives something that is not an IBattleClient.
		/// </summary>
		public IBattleClient localObject
		{
			get
			{
				return _localObject;
			}
		}
		
		/// <summary>
		/// A plain get/set over _id with no validation. Any EntityId is accepted, invalidId
		/// included.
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
		
		public override Type localObjType
		{
			get
			{
				return _localObjType;
			}
		}
		
		public override void setLocalObject(object obj)
		{
			// The 'as' cast yields null for a null argument or for an object of any other type.
			// That null overwrites any handler set earlier, so a wrong argument here unsets a
			// working handler rather than keeping it.
			_localObject = obj as IBattleClient;
			// The error is only logged. Nothing is thrown, and _localObject stays null until a
			// later setLocalObject call passes a real IBattleClient.
			if (_localObject == null)
				_log.ErrorA("Bad localObject for L-object {0}", obj == null ? "null" : obj);
		}
		
		/// <summary>
		/// Takes the network and the raw change bytes. In cases 225 and 226 its bool result decides
		/// both whether _commitChanges runs and whether the call is reported as bad.
		/// </summary>
		private bool _applyChanges(NetworkBase network, byte[] data) {
			bool lastHope = true;
			
			return lastHope;
		}
		
		/// <summary>
		/// Dispatches one incoming server call by callCtx.methodId to the matching IBattleClient
		/// method, with the parameter keys and types RIBattleClient sends: count check, then
		/// per-key type check and decode, then the handler call. Any mismatch logs, reports via
		/// network.onBadLCall and returns null without touching the handler. All calls are
		/// one-way.
		/// </summary>
		public override object call(NetworkBase network, Dictionary<byte, object> data, ref CallCtx callCtx) 
		{
			// Handler methods use ids 0 to 25, and ids 225 and 226 carry raw change data; every
			// other id falls to default. For example, methodId 1 with a byte array under key 0 and
			// a float under key 1 decodes a DeltaWorld and a ping, then calls
			// startBattleMode(delta, ping).
			switch (callCtx.methodId)
			{
				case 0: // skipTurn
				{
					// Runs first in the branch, so it is called on every path, including the count
					// and type rejections below.
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					// The count is compared before any lookup. skipTurn data with two entries is
					// rejected here. One entry under key 5 passes this check but then fails at
					// TryGetValue(0).
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LIBattleClient.skipTurn. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						// When the context has no node, -1 is passed as the client id.
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					// Stays true only while every parameter reads cleanly. Setting it false sends
					// control to the Jump0 label, past the debug log and the handler call.
					bool lastHope = true;
					
					UInt32 stackId = 0;
					object stackId_object = null;
					// The id arrives boxed as Int32 and is converted to UInt32. In C#'s default
					// unchecked context a boxed -1 becomes 4294967295. A boxed UInt32 or Int64
					// fails the 'is Int32' test, and the call is rejected rather than converted.
					if (data.TryGetValue(0, out stackId_object) && stackId_object != null && stackId_object is Int32) { 
						stackId = (UInt32)(Int32)stackId_object;
					} else {
						lastHope = false;
						goto Jump0;
					}
					
					// Formats the arguments only when debug output is enabled.
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LIBattleClient.skipTurn({0})", stackId);
					
					// Reached only after every parameter has been read. A null _localObject makes
					// this line throw NullReferenceException instead of going through the bad-call
					// report.
					_localObject.skipTurn( stackId);
					
					// Two paths reach this label: success after the handler call, with lastHope
					// still true, and each failed read, with lastHope false.
					Jump0: ;
					if (!lastHope)
					{
						// One message covers a missing key, a null value and a wrong boxed type.
						// It does not say which parameter failed.
						_log.ErrorA("Calling LIBattleClient.skipTurn. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					// Leaves the switch for the shared return null at the end of the method.
					break;
				} //method 0 skipTurn

				case 1: // startBattleMode
				{
					callCtx.setNoReturn();
					
					// startBattleMode expects two entries, keys 0 and 1. Three entries, even with
					// correct values at 0 and 1, are rejected here.
					int expectedParamsCount = 2;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LIBattleClient.startBattleMode. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					DeltaWorld delta = null;
					object delta_object = null;
					// A byte array is required. StructDeserializer.fromArray builds the DeltaWorld
					// from it and reports success through its out argument, which overwrites
					// lastHope directly.
					if (data.TryGetValue(0, out delta_object) && delta_object != null && delta_object is Byte[])
					{
						delta = StructDeserializer.fromArray<DeltaWorld>(network, (Byte[])delta_object, out lastHope);
						// A failed decode jumps past the ping read and the handler, so the handler
						// never sees a half-decoded delta.
						if (!lastHope) goto Jump1;
					} else { lastHope = false; goto Jump1; }
					
					Single ping = 0f;
					object ping_object = null;
					// The ping must be boxed exactly as Single. A boxed Double such as 0.05 fails
					// the type test and is rejected rather than narrowed.
					if (data.TryGetValue(1, out ping_object) && ping_object != null && ping_object is Single) { 
						ping = (Single)ping_object;
					} else {
						lastHope = false;
						goto Jump1;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LIBattleClient.startBattleMode({0}, {1})", delta, ping);
					
					// Receives the decoded world delta and the ping in key order: 0, then 1.
					_localObject.startBattleMode( delta, ping);
					
					Jump1: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LIBattleClient.startBattleMode. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 1 startBattleMode

				case 2: // nextStep
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LIBattleClient.nextStep. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					DeltaWorld delta = null;
					object delta_object = null;
					// Uses the same byte-array decode of DeltaWorld as startBattleMode, but reads
					// only key 0 and no ping.
					if (data.TryGetValue(0, out delta_object) && delta_object != null && delta_object is Byte[])
					{
						delta = StructDeserializer.fromArray<DeltaWorld>(network, (Byte[])delta_object, out lastHope);
						if (!lastHope) goto Jump2;
					} else { lastHope = false; goto Jump2; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LIBattleClient.nextStep({0})", delta);
					
					// The handler is called once per accepted nextStep message, with the delta
					// exactly as fromArray produced it.
					_localObject.nextStep( delta);
					
					Jump2: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LIBattleClient.nextStep. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 2 nextStep

				case 3: // synchroStartBattleTime
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 2;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LIBattleClient.synchroStartBattleTime. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					Single time = 0f;
					object time_object = null;
					// Both time (key 0) and ping (key 1) must be boxed Single. The first one that
					// is not jumps straight to Jump3 without reading the other.
					if (data.TryGetValue(0, out time_object) && time_object != null && time_object is Single) { 
						time = (Single)time_object;
					} else {
						lastHope = false;
						goto Jump3;
					}
					
					Single ping = 0f;
					object ping_object = null;
					if (data.TryGetValue(1, out ping_object) && ping_object != null && ping_object is Single) { 
						ping = (Single)ping_object;
					} else {
						lastHope = false;
						goto Jump3;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LIBattleClient.synchroStartBattleTime({0}, {1})", time, ping);
					
					// Receives time and ping as raw floats, with no range check. Negative or zero
					// values pass through unchanged.
					_localObject.synchroStartBattleTime( time, ping);
					
					Jump3: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LIBattleClient.synchroStartBattleTime. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 3 synchroStartBattleTime

				case 4: // actionNotmovedAttack
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LIBattleClient.actionNotmovedAttack. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					ActionNotmovedAttack action = null;
					object action_object = null;
					// The attack arrives as serialized bytes under key 0 and is decoded into an
					// ActionNotmovedAttack. A non-byte-array value, such as a pre-built object, is
					// rejected.
					if (data.TryGetValue(0, out action_object) && action_object != null && action_object is Byte[])
					{
						action = StructDeserializer.fromArray<ActionNotmovedAttack>(network, (Byte[])action_object, out lastHope);
						if (!lastHope) goto Jump4;
					} else { lastHope = false; goto Jump4; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LIBattleClient.actionNotmovedAttack({0})", action);
					
					// Invoked only with a successfully decoded action.
					_localObject.actionNotmovedAttack( action);
					
					Jump4: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LIBattleClient.actionNotmovedAttack. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 4 actionNotmovedAttack

				case 5: // battleFinish
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LIBattleClient.battleFinish. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					BattleResult battleResult = null;
					object battleResult_object = null;
					// The battle result is decoded from bytes in the same way. A decode failure
					// reports a bad call and battleFinish is never reached.
					if (data.TryGetValue(0, out battleResult_object) && battleResult_object != null && battleResult_object is Byte[])
					{
						battleResult = StructDeserializer.fromArray<BattleResult>(network, (Byte[])battleResult_object, out lastHope);
						if (!lastHope) goto Jump5;
					} else { lastHope = false; goto Jump5; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LIBattleClient.battleFinish({0})", battleResult);
					
					// Hands over the decoded result. This branch does no other state change.
					_localObject.battleFinish( battleResult);
					
					Jump5: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LIBattleClient.battleFinish. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 5 battleFinish

				case 6: // actionUseSpell
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LIBattleClient.actionUseSpell. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					ActionUseSpell action = null;
					object action_object = null;
					// ActionUseSpell decodes through the same generic fromArray. Only the type
					// argument differs from the other action branches.
					if (data.TryGetValue(0, out action_object) && action_object != null && action_object is Byte[])
					{
						action = StructDeserializer.fromArray<ActionUseSpell>(network, (Byte[])action_object, out lastHope);
						if (!lastHope) goto Jump6;
					} else { lastHope = false; goto Jump6; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LIBattleClient.actionUseSpell({0})", action);
					
					// Called only when key 0 decoded cleanly.
					_localObject.actionUseSpell( action);
					
					Jump6: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LIBattleClient.actionUseSpell. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 6 actionUseSpell

				case 7: // actionMovedAttack
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LIBattleClient.actionMovedAttack. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					ActionMovedAttack action = null;
					object action_object = null;
					// ActionMovedAttack follows the same byte-array-then-decode rule as the other
					// action parameters.
					if (data.TryGetValue(0, out action_object) && action_object != null && action_object is Byte[])
					{
						action = StructDeserializer.fromArray<ActionMovedAttack>(network, (Byte[])action_object, out lastHope);
						if (!lastHope) goto Jump7;
					} else { lastHope = false; goto Jump7; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LIBattleClient.actionMovedAttack({0})", action);
					
					// Called with the decoded moved-attack action.
					_localObject.actionMovedAttack( action);
					
					Jump7: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LIBattleClient.actionMovedAttack. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 7 actionMovedAttack

				case 8: // initBattle
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 2;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LIBattleClient.initBattle. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					InitBattleData initBattleData = null;
					object initBattleData_object = null;
					// Key 0 holds the serialized InitBattleData. It is decoded before key 1 is
					// looked at, so a bad key 0 never reads the flag.
					if (data.TryGetValue(0, out initBattleData_object) && initBattleData_object != null && initBattleData_object is Byte[])
					{
						initBattleData = StructDeserializer.fromArray<InitBattleData>(network, (Byte[])initBattleData_object, out lastHope);
						if (!lastHope) goto Jump8;
					} else { lastHope = false; goto Jump8; }
					
					Boolean isRestoredBattle = false;
					object isRestoredBattle_object = null;
					// isRestoredBattle must be a boxed Boolean. An Int32 1 or 0 is rejected, not
					// treated as true or false.
					if (data.TryGetValue(1, out isRestoredBattle_object) && isRestoredBattle_object != null && isRestoredBattle_object is Boolean) { 
						isRestoredBattle = (Boolean)isRestoredBattle_object;
					} else {
						lastHope = false;
						goto Jump8;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LIBattleClient.initBattle({0}, {1})", initBattleData, isRestoredBattle);
					
					// Receives the decoded init data together with the restore flag.
					_localObject.initBattle( initBattleData, isRestoredBattle);
					
					Jump8: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LIBattleClient.initBattle. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 8 initBattle

				case 9: // battleNotStarted
				{
					callCtx.setNoReturn();
					
					// With zero expected parameters there is no lastHope and no jump label. Only
					// the count check can reject, so a single stray entry makes the call bad.
					int expectedParamsCount = 0;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LIBattleClient.battleNotStarted. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LIBattleClient.battleNotStarted()");
					
					// Called for every battleNotStarted message that arrives with an empty
					// dictionary.
					_localObject.battleNotStarted();
					
				
					break;
				} //method 9 battleNotStarted

				case 10: // setHotSpellCount
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 2;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LIBattleClient.setHotSpellCount. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					UInt32 itemId = 0;
					object itemId_object = null;
					// itemId goes through the same Int32-to-UInt32 conversion as stackId in
					// skipTurn.
					if (data.TryGetValue(0, out itemId_object) && itemId_object != null && itemId_object is Int32) { 
						itemId = (UInt32)(Int32)itemId_object;
					} else {
						lastHope = false;
						goto Jump10;
					}
					
					UInt32 count = 0;
					object count_object = null;
					// count uses the same conversion, so a boxed -5 arrives at the handler as
					// 4294967291.
					if (data.TryGetValue(1, out count_object) && count_object != null && count_object is Int32) { 
						count = (UInt32)(Int32)count_object;
					} else {
						lastHope = false;
						goto Jump10;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LIBattleClient.setHotSpellCount({0}, {1})", itemId, count);
					
					// Receives itemId and count in key order: 0, then 1.
					_localObject.setHotSpellCount( itemId, count);
					
					Jump10: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LIBattleClient.setHotSpellCount. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 10 setHotSpellCount

				case 11: // resetTutorialMode
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LIBattleClient.resetTutorialMode. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					TurnInfo turnInfo = null;
					object turnInfo_object = null;
					// TurnInfo is decoded from the bytes under key 0. Any decode failure skips
					// resetTutorialMode.
					if (data.TryGetValue(0, out turnInfo_object) && turnInfo_object != null && turnInfo_object is Byte[])
					{
						turnInfo = StructDeserializer.fromArray<TurnInfo>(network, (Byte[])turnInfo_object, out lastHope);
						if (!lastHope) goto Jump11;
					} else { lastHope = false; goto Jump11; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LIBattleClient.resetTutorialMode({0})", turnInfo);
					
					// Called with the decoded turn info.
					_localObject.resetTutorialMode( turnInfo);
					
					Jump11: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LIBattleClient.resetTutorialMode. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 11 resetTutorialMode

				case 12: // pingRequest
				{
					callCtx.setNoReturn();
					
					// Takes no parameters, so any entry in the dictionary rejects the ping
					// request.
					int expectedParamsCount = 0;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LIBattleClient.pingRequest. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LIBattleClient.pingRequest()");
					
					// The handler runs on every well-formed request. This branch sends nothing
					// back, because the call is marked no-return.
					_localObject.pingRequest();
					
				
					break;
				} //method 12 pingRequest

				case 13: // notifyPostponementStep
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LIBattleClient.notifyPostponementStep. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					UInt32 unitId = 0;
					object unitId_object = null;
					// unitId follows the same Int32-to-UInt32 rule as skipTurn's stackId.
					if (data.TryGetValue(0, out unitId_object) && unitId_object != null && unitId_object is Int32) { 
						unitId = (UInt32)(Int32)unitId_object;
					} else {
						lastHope = false;
						goto Jump13;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LIBattleClient.notifyPostponementStep({0})", unitId);
					
					// Called with the converted unit id.
					_localObject.notifyPostponementStep( unitId);
					
					Jump13: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LIBattleClient.notifyPostponementStep. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 13 notifyPostponementStep

				case 14: // onEndTurnTime
				{
					callCtx.setNoReturn();
					
					// Zero parameters, the same as battleNotStarted and pingRequest.
					int expectedParamsCount = 0;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LIBattleClient.onEndTurnTime. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LIBattleClient.onEndTurnTime()");
					
					// Invoked with no arguments whenever the dictionary is empty.
					_localObject.onEndTurnTime();
					
				
					break;
				} //method 14 onEndTurnTime

				case 15: // actionUseFriendSpell
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LIBattleClient.actionUseFriendSpell. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					ActionUseFriendSpell action = null;
					object action_object = null;
					// The friend spell action decodes from bytes under key 0, with the same
					// failure path as the other actions.
					if (data.TryGetValue(0, out action_object) && action_object != null && action_object is Byte[])
					{
						action = StructDeserializer.fromArray<ActionUseFriendSpell>(network, (Byte[])action_object, out lastHope);
						if (!lastHope) goto Jump15;
					} else { lastHope = false; goto Jump15; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LIBattleClient.actionUseFriendSpell({0})", action);
					
					// Called with the decoded friend spell action.
					_localObject.actionUseFriendSpell( action);
					
					Jump15: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LIBattleClient.actionUseFriendSpell. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 15 actionUseFriendSpell

				case 16: // setNewPredictionMode
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LIBattleClient.setNewPredictionMode. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					Boolean newValue = false;
					object newValue_object = null;
					// newValue must be a boxed Boolean, the same rule as isRestoredBattle in
					// initBattle.
					if (data.TryGetValue(0, out newValue_object) && newValue_object != null && newValue_object is Boolean) { 
						newValue = (Boolean)newValue_object;
					} else {
						lastHope = false;
						goto Jump16;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LIBattleClient.setNewPredictionMode({0})", newValue);
					
					// The flag is passed on unchanged.
					_localObject.setNewPredictionMode( newValue);
					
					Jump16: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LIBattleClient.setNewPredictionMode. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 16 setNewPredictionMode

				case 17: // setUnitNewRpgParams
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LIBattleClient.setUnitNewRpgParams. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					// Named data_ because data already names the incoming dictionary in this
					// method.
					DeltaUnitRpgParams data_ = null;
					object data_object = null;
					if (data.TryGetValue(0, out data_object) && data_object != null && data_object is Byte[])
					{
						data_ = StructDeserializer.fromArray<DeltaUnitRpgParams>(network, (Byte[])data_object, out lastHope);
						if (!lastHope) goto Jump17;
					} else { lastHope = false; goto Jump17; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LIBattleClient.setUnitNewRpgParams({0})", data_);
					
					// Receives the decoded per-unit parameter delta.
					_localObject.setUnitNewRpgParams( data_);
					
					Jump17: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LIBattleClient.setUnitNewRpgParams. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 17 setUnitNewRpgParams

				case 18: // actionMove
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LIBattleClient.actionMove. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					ActionMove actionMove = null;
					object actionMove_object = null;
					// The move action is decoded from the byte array under key 0.
					if (data.TryGetValue(0, out actionMove_object) && actionMove_object != null && actionMove_object is Byte[])
					{
						actionMove = StructDeserializer.fromArray<ActionMove>(network, (Byte[])actionMove_object, out lastHope);
						if (!lastHope) goto Jump18;
					} else { lastHope = false; goto Jump18; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LIBattleClient.actionMove({0})", actionMove);
					
					// Called with the decoded move.
					_localObject.actionMove( actionMove);
					
					Jump18: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LIBattleClient.actionMove. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 18 actionMove

				case 19: // onEndAnimation
				{
					callCtx.setNoReturn();
					
					// Zero parameters. An empty dictionary is the only accepted form.
					int expectedParamsCount = 0;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LIBattleClient.onEndAnimation. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LIBattleClient.onEndAnimation()");
					
					// Called with no arguments once the count check passes.
					_localObject.onEndAnimation();
					
				
					break;
				} //method 19 onEndAnimation

				case 20: // recoveryBattle
				{
					callCtx.setNoReturn();
					
					// The only branch with three parameters: key 0 is a byte-array DeltaWorld, and
					// keys 1 and 2 are Single values.
					int expectedParamsCount = 3;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LIBattleClient.recoveryBattle. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					DeltaWorld delta = null;
					object delta_object = null;
					if (data.TryGetValue(0, out delta_object) && delta_object != null && delta_object is Byte[])
					{
						delta = StructDeserializer.fromArray<DeltaWorld>(network, (Byte[])delta_object, out lastHope);
						if (!lastHope) goto Jump20;
					} else { lastHope = false; goto Jump20; }
					
					Single ping = 0f;
					object ping_object = null;
					// ping at key 1 has the same exact-Single rule as in startBattleMode.
					if (data.TryGetValue(1, out ping_object) && ping_object != null && ping_object is Single) { 
						ping = (Single)ping_object;
					} else {
						lastHope = false;
						goto Jump20;
					}
					
					Single commonBtlTime = 0f;
					object commonBtlTime_object = null;
					// commonBtlTime is read last. A bad ping at key 1 jumps past this read,
					// leaving it at 0f.
					if (data.TryGetValue(2, out commonBtlTime_object) && commonBtlTime_object != null && commonBtlTime_object is Single) { 
						commonBtlTime = (Single)commonBtlTime_object;
					} else {
						lastHope = false;
						goto Jump20;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LIBattleClient.recoveryBattle({0}, {1}, {2})", delta, ping, commonBtlTime);
					
					// Receives all three values in key order: delta, ping, common battle time.
					_localObject.recoveryBattle( delta, ping, commonBtlTime);
					
					Jump20: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LIBattleClient.recoveryBattle. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 20 recoveryBattle

				case 21: // newRound
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LIBattleClient.newRound. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					Int32 roundNum = 0;
					object roundNum_object = null;
					if (data.TryGetValue(0, out roundNum_object) && roundNum_object != null && roundNum_object is Int32) { 
						// Unlike the UInt32 ids elsewhere, roundNum stays Int32, so negative
						// values reach newRound unchanged.
						roundNum = (Int32)roundNum_object;
					} else {
						lastHope = false;
						goto Jump21;
					}
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LIBattleClient.newRound({0})", roundNum);
					
					// Called with the round number.
					_localObject.newRound( roundNum);
					
					Jump21: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LIBattleClient.newRound. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 21 newRound

				case 22: // setSpellCooldown
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LIBattleClient.setSpellCooldown. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					CooldownsData spellCooldown = null;
					object spellCooldown_object = null;
					// The cooldown data is decoded from bytes into CooldownsData, with the usual
					// failure jump.
					if (data.TryGetValue(0, out spellCooldown_object) && spellCooldown_object != null && spellCooldown_object is Byte[])
					{
						spellCooldown = StructDeserializer.fromArray<CooldownsData>(network, (Byte[])spellCooldown_object, out lastHope);
						if (!lastHope) goto Jump22;
					} else { lastHope = false; goto Jump22; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LIBattleClient.setSpellCooldown({0})", spellCooldown);
					
					// Called with the decoded cooldowns.
					_localObject.setSpellCooldown( spellCooldown);
					
					Jump22: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LIBattleClient.setSpellCooldown. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 22 setSpellCooldown

				case 23: // setWorldSnapshot
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LIBattleClient.setWorldSnapshot. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					WorldSnapshot worldSnapshot = null;
					object worldSnapshot_object = null;
					// The snapshot is decoded in the same way as the deltas, but into
					// WorldSnapshot.
					if (data.TryGetValue(0, out worldSnapshot_object) && worldSnapshot_object != null && worldSnapshot_object is Byte[])
					{
						worldSnapshot = StructDeserializer.fromArray<WorldSnapshot>(network, (Byte[])worldSnapshot_object, out lastHope);
						if (!lastHope) goto Jump23;
					} else { lastHope = false; goto Jump23; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LIBattleClient.setWorldSnapshot({0})", worldSnapshot);
					
					// Called with the decoded snapshot.
					_localObject.setWorldSnapshot( worldSnapshot);
					
					Jump23: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LIBattleClient.setWorldSnapshot. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 23 setWorldSnapshot

				case 24: // changedParams
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LIBattleClient.changedParams. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					ChangedStackParams prms = null;
					object prms_object = null;
					// ChangedStackParams is decoded from key 0 into prms.
					if (data.TryGetValue(0, out prms_object) && prms_object != null && prms_object is Byte[])
					{
						prms = StructDeserializer.fromArray<ChangedStackParams>(network, (Byte[])prms_object, out lastHope);
						if (!lastHope) goto Jump24;
					} else { lastHope = false; goto Jump24; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LIBattleClient.changedParams({0})", prms);
					
					// Called with the decoded parameters.
					_localObject.changedParams( prms);
					
					Jump24: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LIBattleClient.changedParams. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 24 changedParams

				case 25: // setScrollsUsageInfo
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LIBattleClient.setScrollsUsageInfo. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					List<SpellbookDescription.ScrollUsageInfo> list = null;
					object list_object = null;
					if (data.TryGetValue(0, out list_object) && list_object != null && list_object is Byte[])
					{
						// This is the one list parameter. It goes through
						// ListDeserializer.fromArray_IDataStruct instead of StructDeserializer,
						// yielding a List of ScrollUsageInfo and the same success flag through
						// lastHope.
						list = ListDeserializer.fromArray_IDataStruct<SpellbookDescription.ScrollUsageInfo>(network, (Byte[])list_object, out lastHope);
						if (!lastHope) goto Jump25;
					} else { lastHope = false; goto Jump25; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LIBattleClient.setScrollsUsageInfo({0})", list);
					
					// Receives the decoded list.
					_localObject.setScrollsUsageInfo( list);
					
					Jump25: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LIBattleClient.setScrollsUsageInfo. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 25 setScrollsUsageInfo

				// Ids 226 and 225 do not map to IBattleClient methods. Each takes one raw byte
				// array and handles it inside this object through _applyChanges and
				// _commitChanges.
				case 226: // _applyChanges
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LIBattleClient._applyChanges. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
					
					bool lastHope = true;
					
					byte[] changeData = null;
					object changeData_object = null;
					if (data.TryGetValue(0, out changeData_object) && changeData_object != null && changeData_object is Byte[])
					{
						// The bytes are kept as received, with no decoding step here.
						changeData = (Byte[])changeData_object;
					} else { lastHope = false; goto Jump226; }
					
					if(_log.IsDebugEnabled)
						_log.Debug("LCall: LIBattleClient._applyChanges({0})", changeData);
					
					// lastHope is overwritten by _applyChanges' result, so a false result ends in
					// the same error report as a type mismatch. _commitChanges runs only after a
					// true result.
					lastHope = _applyChanges(network, changeData);
					if (lastHope)
						_commitChanges(changeData);
					
					Jump226: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LIBattleClient._applyChanges. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 226 _applyChanges

				// Runs the same steps as case 226: read one byte array, apply it, and commit only
				// when the apply step returns true.
				case 225: // _commitChanges
				{
					callCtx.setNoReturn();
					
					int expectedParamsCount = 1;
					if (data.Count != expectedParamsCount)
					{
						_log.ErrorA("Calling LIBattleClient._commitChanges. Incoming params count {0} not corresponds to expect count {1}", data.Count, expectedParamsCount);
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
						_log.Debug("LCall: LIBattleClient._commitChanges({0})", changeData);
					
					// The result again gates both the commit and the bad-call report below.
					lastHope = _applyChanges(network, changeData);
					if (lastHope)
						_commitChanges(changeData);
					
					Jump225: ;
					if (!lastHope)
					{
						_log.ErrorA("Calling LIBattleClient._commitChanges. Unexpected type of data in Dictionary<byte, object>");
						network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
						return null;
					}
				
					break;
				} //method 225 _commitChanges

				// Catches every id without a case, such as 26 to 224 or anything above 226. The id
				// is logged as text, and the sender is reported with -1 when there is no node.
				default:
				{
					_log.ErrorA("Bad methodId={0} in L-class's 'call' method", callCtx.methodId.ToString());
					network.onBadLCall(callCtx.responseNodeId, callCtx.getNode()!=null?callCtx.getNode().clientId:-1);
					return null;
				}
			}
			
			// Every successful branch ends here, and since all calls are no-return, success yields
			// null just as every failure does.
			return null; 
		}
	
	}

}
