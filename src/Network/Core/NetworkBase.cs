/*
 * Routes remote method calls between nodes. Incoming calls and responses are wrapped as tasks and
 * run later on the thread that drives service. There they reach a local entity or the shared
 * entity factory, or are matched to a pending response waiter by call number. NetworkBase keeps
 * tables of local entities, remote entity infos, nodes and per-type factories, and builds entity
 * ids from a running counter plus this node's id. Waiters are staged, merged, aged and expired
 * inside service, which then frees queued remote entity infos and finally runs the task queue, in
 * that order. Held or named objects get a link to a local pseudo-node, which keeps their local
 * entity registered until that link is dropped.
 */
using System;
using System.Text;
using Network.Core;
using Network.Core.Shared;
using Network.Core.RClasses;
using Network.Types;
using Common.Logger;
using System.Reflection;
using System.Collections.Generic;
using System.Threading;

namespace Network.Core {
	/// <summary>
	/// Delivers the outcome of a remote call to a user callback: processResponse for a reply,
	/// processAbort when service expires a waiter. isDestroyed is checked by the callers before
	/// either path, so a destroyed processor gets neither.
	/// </summary>
	public abstract class IResponseProcessor {
		public abstract bool isDestroyed{get;}

		public abstract void processResponse (Node responsedNode, short methodId, object retValue, object callback);

		private static Logger _log = Logger.get(typeof(IResponseProcessor));

		/// <summary>
		/// Calls a two-parameter user callback with a first argument that is null unless the check
		/// below replaces it, and the abort reason as the second. Service passes -1 when the node
		/// was destroyed and -2 on timeout. A target that reports isCancelCallback is skipped
		/// silently, and any other parameter count is logged and never invoked.
		/// </summary>
		public void
		processAbort (Delegate cb, int reason) {
			IMayCancelCallback cancelable_cb = cb.Target as IMayCancelCallback;
			if (cancelable_cb != null && cancelable_cb.isCancelCallback) {
				return;			
			}
		
			MethodInfo mi = cb.Method;
			ParameterInfo[] pi = mi.GetParameters ();
		
			if (pi.GetLength (0) != 2) {
				_log.ErrorA ("Callback has invalid parameters count");
				return;
			}

			ParameterInfo retValueParameter = pi [0];
			object arg = null;
			if (retValueParameter.GetType ().IsValueType) {
				arg = retValueParameter.DefaultValue;
			}
			// DynamicInvoke surfaces a callback's exception wrapped in TargetInvocationException.
			// It is caught and logged here, so one failing callback does not break the waiter loop
			// in service.
			try {
				cb.DynamicInvoke (arg, reason);
			} catch (Exception e) {
				_log.Error ("Failed to call ret value callback with error", e);
			}
		}
	}
}

namespace Network.Core {
	/// <summary>
	/// Static handlers run from the task queue after onRCall or onRCallResponse has deferred them,
	/// so they execute on the service thread.
	/// </summary>
	internal class MethodCall {
		private static Logger _log = Logger.get(typeof(MethodCall));

		/// <summary>
		/// Dispatches a call to a registered local entity, passing a CallCtx that carries the
		/// endpoint, reply node, call number and method id. A non-null return goes to setRetValue;
		/// a null return leaves the context untouched here. An unknown entity id drops the call and
		/// sends no reply.
		/// </summary>
		internal static void
		lCall (NetworkBase network, 
			        IEndPoint endPoint, 
			        EntityId entityId, 
			        int responseNodeId, 
			        byte methodId, 
			        Dictionary<byte, object> data, int callNumber) {
			LEntityBase entity = network.getLocalEntity (entityId);
			if (entity == null) {
				_log.Warn ("LEntity not found. LCall dropped");
				return;			
			}

			CallCtx callCtx = new CallCtx (endPoint, responseNodeId, callNumber, methodId);
			object ret = entity.call (network, data, ref callCtx);
			if (ret != null) {
				callCtx.setRetValue (ret);
			}
		}

		/// <summary>
		/// Handles calls aimed at the zero entity through the shared EntityFactory. A non-null
		/// result is sent back on the node named by responseNodeId and tagged with callNumber, so
		/// the caller can match it. A null result sends nothing.
		/// </summary>
		internal static void
		lCall (EntityFactory  _entityFactory, IEndPoint endPoint, int responseNodeId, byte methodId, Dictionary<byte, object> data, int callNumber) {
			object ret = _entityFactory.call (methodId, data);
			if (ret != null) {					
				Node responseNode = endPoint.getNodeById (responseNodeId);
				if (responseNode != null) {
					responseNode.sendResponse (ret, responseNode.remoteNodeId, callNumber);
				} else {
					_log.Error ("Can't find node {0} for send response", responseNodeId);
				}
			}
		}

		internal static void
		handleResponse (NetworkBase network, int targetNodeId, int callNumber, object response) {
			ResponseWaiter rw = network.getResponseWaiter (callNumber);
			if (rw != null) {
				// On a client node the reply must come from the node the call was made to. A
				// mismatch is reported and returns early without removing the waiter, so that
				// waiter only leaves later through expiry in service.
				if (rw.node.isClient && rw.node.remoteNodeId != targetNodeId) {
					MethodCall._log.Warn ("Invalid rcall response from node {0}", targetNodeId);
					network.onBadRCallProcessResponse (rw.node);
					return;
				}
				if (!rw.responseProccessor.isDestroyed) {
					rw.responseProccessor.processResponse (rw.node, rw.methodId, response, rw.userCallback);
				} else {
					if (_log.IsDebugEnabled) {
						_log.Debug ("ResponseWaiter {0} found but it is not alive", rw.responseProccessor);
					}
				}
				// The waiter is removed whether or not its processor was alive. A second response
				// with the same call number then finds nothing and is dropped by the else branch.
				network.removeResponseWaiter (callNumber);			
			} else {
				if (_log.IsDebugEnabled) {
					_log.Debug ("Response Waiter for call {0} not found. Response dropped", callNumber);
				}
			}
		}
	}
}

namespace Network.Core {
	public abstract class NetworkBase {
		/// <summary>
		/// Pre-increments the counter, so the first call gets 1 and the next 2. No lock is taken.
		/// </summary>
		public System.Int32 getNextCallNumber () {
			return _callNumber += 1;
		}

		public Dictionary<EntityId, LEntityBase> lEntities {
			get {
				return _lEntities;
			}
		}

		public Dictionary<EntityId, REntityInfo> rEntities {
			get {
				return _rEntities;
			}
		}

		/// <summary>
		/// Stays -1 until set. _getREntityId logs an error for -1 but still builds ids with it.
		/// </summary>
		public int thisServerNodeId {
			get {
				return _thisServerNodeId;
			}
			set {
				_thisServerNodeId = value;
			}
		}

		public TaskQueue taskQueue {
			get {
				return _taskQueue;
			}
		}

		public readonly VersionCheck versionCheck = new VersionCheck();


		public abstract bool requestNode (string serviceName, onGetNode callback);

		protected abstract NodeRequest _requestNodeByNumber (int nodeId);

		public abstract void onBadLCall (int clientNodeId, int clientId);

		public abstract void onBadRCallProcessResponse (Node responsedNode);

		/// <summary>
		/// Initial per-quant task limit passed to the TaskQueue below; _setTaskPerQuant changes it
		/// later.
		/// </summary>
		public const int DEFAULT_TASK_PER_QUANT = 1000;

		protected abstract Logger _log{ get; }

		private int _callNumber = 0;

		protected NetworkBase () {
			_entityFactory = new EntityFactory (this);						
		}

		/// <summary>
		/// A single counter feeds _getREntityId. Local entity ids and ids from createREntity(int,
		/// Node) therefore come from the same sequence.
		/// </summary>
		protected int _rEntitiesCount = 0;

		protected Dictionary<EntityId, LEntityBase> _lEntities = new Dictionary<EntityId, LEntityBase> ();
		protected Dictionary<EntityId, REntityInfo> _rEntities = new Dictionary<EntityId, REntityInfo> ();

		protected INetworkListener _networkListener;

		protected EntityFactory _entityFactory;

		/// <summary>
		/// Pairs a call number with its waiter while the pair is staged for the next service merge.
		/// </summary>
		protected struct ResponseWaiter4Add {
			internal int callId;
			internal ResponseWaiter waiter;
		}

		/// <summary>
		/// Waiters are never inserted straight into _responseWaiters during a tick. New ones queue
		/// in the add list, and expired ones are collected in the remove list, because service
		/// enumerates the dictionary and changing it mid-loop would throw.
		/// </summary>
		private List<ResponseWaiter4Add> _responseWaiters4Add = new List<ResponseWaiter4Add> (100);
		private List<int> _responseWaiters4Remove = new List<int> (64);
		private Dictionary<int, ResponseWaiter> _responseWaiters = new Dictionary<int, ResponseWaiter> ();

		internal void
		addResponseWaiter (int callNumber, ResponseWaiter rw) {
			// This check only logs. Before the first service call threadId is -1, which no managed
			// thread id equals, so any add made earlier is logged as coming from another thread.
			if (threadId != Thread.CurrentThread.ManagedThreadId) {
				_log.ErrorA ("Adding from another thread. Thread id {0}, Managed thread id {1}", threadId, Thread.CurrentThread.ManagedThreadId);
			}
			// A call number already in the table is replaced at once. A new one is only staged, so
			// getResponseWaiter cannot see it until the next service merges it.
			if (_responseWaiters.ContainsKey (callNumber)) {
				_log.Warn ("waiter for call {0} already exists", callNumber);
				_responseWaiters [callNumber] = rw;
			} else {
				_responseWaiters4Add.Add (new ResponseWaiter4Add{ callId = callNumber, waiter = rw });
			}
		}

		/// <summary>
		/// Looks only in the merged table and returns null for a call number that is absent or
		/// still staged.
		/// </summary>
		internal ResponseWaiter
		getResponseWaiter (int callNumber) {
			ResponseWaiter rw = null;		
			if (!_responseWaiters.TryGetValue (callNumber, out rw)) {
				if (_log.IsDebugEnabled) {
					_log.Debug ("Can't find response waiter for call {0}", callNumber);
				}
			}
			return rw;
		}

		internal void
		removeResponseWaiter (int callNumber) {
			// Removes straight from the dictionary. That is only sound outside the waiter loop in
			// service; handleResponse runs from processTasks, after that loop has finished.
			if (threadId != Thread.CurrentThread.ManagedThreadId) {
				_log.ErrorA ("Removing from another thread");
			}
			_responseWaiters.Remove (callNumber);
		}

		/// <summary>
		/// Shared with other threads through onDisposeREntity. Both that method and _freeREntities
		/// lock this list.
		/// </summary>
		private List<REntityInfo> _rentyFreeList = new List<REntityInfo> (16);
		/// <summary>
		/// Detaches the info from its host node, if it has one, and drops it from the remote entity
		/// table.
		/// </summary>
		internal void
		disposeREntity (REntityInfo entityInfo) {
			if (entityInfo.hostNode != null) {
				entityInfo.hostNode.removeREntity (entityInfo);
			}
			_rEntities.Remove (entityInfo.entityId);
		}

		/// <summary>
		/// Resolves the id first and takes the entity off the sending node's list. It then drops
		/// that node's link by reference, which may remove and destroy the entity. The link is
		/// dropped even when the node is no longer known.
		/// </summary>
		internal void
		unlinkLEntity (EntityId entityId, int remoteNodeId) {
			LEntityBase le = getLocalEntity (entityId);
			if (_log.IsDebugEnabled) {
				_log.Debug ("Got UNLINK command for EntityId = {0} from node {1}", entityId, remoteNodeId);
			}
			if (le != null) {
				Node rn = getNodeById (remoteNodeId);
				if (rn != null) {
					rn.removeLEntity (le);
				} else {
					_log.Error ("unlinking LEntity. Node {0} not found", remoteNodeId);
				}
				unlinkLEntity (le, remoteNodeId);
		
			} else {
				_log.Warn ("unlinkLEntity: Can't find entity with id {0}", entityId);
			}
			
		}

		internal void
		unlinkLEntity (LEntityBase le, int remoteNodeId) {
			// When removeRemoteNode reports true, the entity leaves the local table and its
			// factory's destroy is called. Its id is then set to invalidId.
			if (le.removeRemoteNode (remoteNodeId)) {
				if (_log.IsDebugEnabled) {
					_log.Debug ("No more links to LEntity {0}. It is ready for remove", le.id);
				}
				
				_lEntities.Remove (le.id);
				ILocalEntityFactory lf = le.factory;
				if (lf != null) {
					_log.Info ("Local Entity factory found. Destroy object for LEntity {0} of type {1}", le.id, le.GetType ());
					lf.destroy (le);
				} else {
					if (_log.IsDebugEnabled) {
						_log.Debug ("Local Entity factory for obj {0} not found.", le.id);
					}
				}
				// If a factory's create later hands back this same object, the invalid id makes
				// _holdObject or getRemotePtr register it again under a fresh id.
				le.id = EntityId.invalidId;
			}
		}

		internal void
		destroyNode (Node node) {
			// Removes the node by its remote id only; its entities are not touched here.
			_nodes.Remove (node.remoteNodeId);
		}

		private int _thisServerNodeId = -1;
		private TaskQueue _taskQueue = new TaskQueue (DEFAULT_TASK_PER_QUANT);

		/// <summary>
		/// The managed thread id of the first service call. addResponseWaiter and
		/// removeResponseWaiter compare against it, and reset puts it back to -1.
		/// </summary>
		private int threadId = -1;

		/// <summary>
		/// Pseudo node id linked to held or registered objects. The local entity keeps at least
		/// this link until releaseObject drops it.
		/// </summary>
		private const int LOCAL_NODE = -2;

		protected void
		_setTaskPerQuant (int tasksPerQuant) {
			_taskQueue.setTasksPerQuant (tasksPerQuant);
		}

		#region Named objects

		/// <summary>
		/// Name-to-entity pairs from registerObject. Names are not checked for duplicates.
		/// </summary>
		private List<NamedLEntity> _lObjects = new List<NamedLEntity> ();

		private struct NamedLEntity {
			public string name;
			public LEntityBase entity;
		}

		/// <summary>
		/// Linear search with ordinal string comparison. With duplicate names the first registered
		/// wins, and an unknown name returns null.
		/// </summary>
		internal LEntityBase getNamedLEntity (string objName) {
			int index = _lObjects.FindIndex (delegate(NamedLEntity nle) {
				return nle.name == objName;

			});
			if (index == -1) {
				return null;
			}
			return _lObjects [index].entity;
		}

		#endregion

		#region HeldObjects

		/// <summary>
		/// Struct key, so the dictionary compares field values: two keys match when obj is equal by
		/// its Equals and typeId is the same.
		/// </summary>
		private struct HoldedObjKey {
			public object obj;
			public int typeId;
		}

		private Dictionary<HoldedObjKey, LEntityBase> _heldObjects = new Dictionary<HoldedObjKey, LEntityBase> ();

		#endregion

		/// <summary>
		/// Local factories keyed by type id. registerType fills it and reset clears it.
		/// </summary>
		protected Dictionary<int, ILocalEntityFactory> _ltypesFactories = new Dictionary<int, ILocalEntityFactory> ();
		protected Dictionary<int, Network.Core.RClasses.RemoteEntityFactory> _rentitiesFactories = new Dictionary<int, Network.Core.RClasses.RemoteEntityFactory> ();
		/// <summary>
		/// Keyed by each node's remote node id, which is also the key destroyNode removes.
		/// </summary>
		protected Dictionary<int, Node> _nodes = new Dictionary<int, Node> ();

		public Node
		getNodeById (int nodeId) {
			Node node = null;
			if (_nodes.TryGetValue (nodeId, out node)) {
				return node;
			}
			return null;
		}

		public virtual void
		service (double dt, double time) {	
			// Binds the owning thread on the first call after construction or reset.
			if (threadId == -1) {
				threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
			}

			if (_responseWaiters4Add.Count > 0) {
				// Later staged entries for the same call number overwrite earlier ones.
				foreach (ResponseWaiter4Add w4a in _responseWaiters4Add) {
					_responseWaiters [w4a.callId] = w4a.waiter;
				}
				_responseWaiters4Add.Clear ();
			}
	
			foreach (KeyValuePair<int, ResponseWaiter> ekv in _responseWaiters) {
				ResponseWaiter rw = ekv.Value;
				// Each waiter ages by the dt passed in.
				rw.liveTime += dt;

				// With dt = 0.5 per call, a waiter's liveTime reaches 600 on its 1200th service
				// but only passes it on the 1201st, at 600.5. A destroyed node expires the waiter
				// at once with reason -1; a timeout gives -2.
				bool isExpired = rw.liveTime > 600d || rw.node.isDestroyed;
				int abortReason = rw.node.isDestroyed ? -1 : -2;

				if (rw.responseProccessor.isDestroyed || isExpired) {
					_responseWaiters4Remove.Add (ekv.Key);
				}
				// Aborts are only delivered to live processors. A waiter whose processor died is
				// just removed, without any callback.
				if (isExpired && !rw.responseProccessor.isDestroyed) {
					rw.responseProccessor.processAbort (rw.userCallback, abortReason);
				}
			}
			if (_responseWaiters4Remove.Count > 0) {
				if (_log.IsDebugEnabled) {
					_log.Debug ("Removing response waiters on server node {0}", thisServerNodeId);
				}
			
				// Removal happens after the loop because the dictionary cannot change while it is
				// enumerated.
				foreach (int callId in _responseWaiters4Remove) {
					_responseWaiters.Remove (callId);	
				}
				if (_log.IsDebugEnabled) {
					_log.Debug ("Removing response waiters finished on server node {0}", thisServerNodeId);
				}
				_responseWaiters4Remove.Clear ();
			}

			// Queued infos are freed before tasks run, and tasks run last. Responses handled in
			// this tick therefore already see waiters merged in this tick.
			_freeREntities ();

		
			_taskQueue.processTasks ();
		}

		private void _freeREntities () {

			// The count is read once under the lock. Infos queued by onDisposeREntity from other
			// threads are disposed here, on the service thread.
			lock (_rentyFreeList) {
				for (int i = 0, cnt = _rentyFreeList.Count; i < cnt; i++) {
					REntityInfo ei = _rentyFreeList [i];
					ei.Dispose ();
				}
				_rentyFreeList.Clear ();
			}
		}

		public virtual void
		closeConnection () {}

		public virtual void
		reset () {
			if (_log.IsDebugEnabled) {
				_log.Debug ("NetworkBase stoping");
			}
			_taskQueue.stop ();
			// Destroys nodes from a copy, so the loop survives if node destroy removes entries
			// from _nodes.
			Dictionary<int, Node> nodes = new Dictionary<int, Node> (_nodes);
			foreach (Node n in nodes.Values) {
				n.destroy ();
			}
			nodes.Clear ();
			nodes = null;

			// Remote entity factories, staged waiters, the id counter and the call number counter
			// are not cleared here. Factories from registerRType therefore persist across a reset,
			// while registerType factories must be added again.
			_responseWaiters.Clear ();
			_lObjects.Clear ();
			_heldObjects.Clear ();
			_lEntities.Clear ();
			_rEntities.Clear ();
			_ltypesFactories.Clear ();
			_rentyFreeList.Clear ();

		
			// Lets the next service call rebind the owning thread.
			threadId = -1;

			if (_log.IsDebugEnabled) {
				_log.Debug ("NetworkBase stoped");
			}
		}

		protected void
		_enqueueTask (ThreadTask task) {
			_taskQueue.enqueueTask (task);
		}

		public virtual void
		onRCall (IEndPoint endPoint, EntityId entityId, byte methodId, Dictionary<byte, object> data, int targetNodeId, int responseNodeId, int callNumber) {

			// Zero-entity calls go to the EntityFactory path and all others go to a local entity.
			// Both are only queued here, so the actual call happens during processTasks on the
			// service thread.
			if (entityId.isZeroEntity) {
				if (_log.IsDebugEnabled) {
					_log.Debug ("RCall to zero entity method={0} from node={1} on node={2}", methodId, responseNodeId, thisServerNodeId);
				}
				_enqueueTask (new ThreadTask (() => {
					MethodCall.lCall (_entityFactory, endPoint, responseNodeId, methodId, data, callNumber);
				})					
				);
			} else {
				_enqueueTask (new ThreadTask (() => {
					MethodCall.lCall (this, endPoint, entityId, responseNodeId, methodId, data, callNumber);
				})					
				);
			}
		}

		public virtual void
		onRCallResponse (int targetNodeId, int callNumber, object response) {
			// Matching the response to its waiter is deferred to the task queue for the same
			// reason.
			_enqueueTask (new ThreadTask (() => {
				MethodCall.handleResponse (this, targetNodeId, callNumber, response);
			})					
			);
		}

		/// <summary>
		/// Registers the object. Object may be linked remotely without binding on the server side.
		/// </summary>
		/// <returns><c>true</c>, if object was registered, <c>false</c> otherwise.</returns>
		/// <param name="obj">Object.</param>
		/// <param name="typeId">Type identifier.</param>
		/// <param name="name">Name.</param>
		public bool
		registerObject (object obj, int typeId, string name) {
			if (obj == null) {
				throw new NullReferenceException ("registerObject(object obj, int typeId, string name) obj - is null");
			}

			// A missing factory makes _holdObject return null. Then nothing is added to the named
			// list and false is returned.
			LEntityBase lentity = _holdObject (obj, typeId);
			if (lentity == null) {
				return false;
			}
		
			// The entity is linked to LOCAL_NODE but not stored in _heldObjects, so releaseObject
			// cannot unlink it and it stays registered until reset.
			_lObjects.Add (new NamedLEntity{ name = name, entity = lentity });
		
			if (_log.IsDebugEnabled) {
				_log.Debug ("Object of type {0} registered with id {1}", typeId, lentity.id);
			}
			return true;
		}

		/// <summary>
		/// Holds the object until releaseObject is called.
		/// </summary>
		/// <returns><c>true</c>, if object was held, <c>false</c> otherwise.</returns>
		/// <param name="obj">Object.</param>
		/// <param name="typeId">Type identifier.</param>
		public bool
		holdObject (object obj, int typeId) {
			if (_log.IsDebugEnabled) {
				_log.Debug ("Holding object {0} of type {1}", obj, typeId);
			}
			LEntityBase lentity = null;

			// The key pairs the object with the type id. The same object held under two type ids
			// therefore gets two separate local entities.
			HoldedObjKey key = new HoldedObjKey {
				obj = obj,
				typeId = typeId
			};
			// A repeated hold returns true without adding a second LOCAL_NODE link. One
			// releaseObject therefore undoes any number of holds.
			if (_heldObjects.TryGetValue (key, out lentity) && lentity.typeId == typeId) {
				_log.Warn ("Object {0} is already held for tyep {1}", obj, typeId);
				return true;
			}
			lentity = _holdObject (obj, typeId);
			if (lentity == null) {
				_log.Error ("Can't hold object {0} of type {1}", obj, typeId);
				return false;
			}
			_heldObjects.Add (key, lentity);

			if (_log.IsDebugEnabled) {
				_log.Debug ("Object {0} of type {1} is held", obj, typeId);
			}
			return true;
		}

		/// <summary>
		/// Releases object. 
		/// </summary>
		/// <param name="obj">Object.</param>
		/// <param name="type">Type.</param>
		public void
		releaseObject (object obj, int type) {
			if (_log.IsDebugEnabled) {
				_log.Debug ("Releasing object {0}", obj);
			}
			LEntityBase lentity = null;
			HoldedObjKey key = new HoldedObjKey { 
				obj = obj,
				typeId = type
			};
			if (_heldObjects.TryGetValue (key, out lentity)) {
				// Drops the LOCAL_NODE link added by _holdObject. If no other node links the
				// entity, unlinkLEntity removes it and calls its factory's destroy.
				unlinkLEntity (lentity, LOCAL_NODE);

				if (_log.IsDebugEnabled) {
					_log.Debug ("LEntityBase {0} of type {1} is linked from LOCAL_NODE", lentity.id, lentity.GetType ());
				}

				_heldObjects.Remove (key);
				_log.Info ("Object {0} for type {1} released", obj, type);
			} else {
				_log.Warn ("Object {0} for type {1} isn't held or was already released", obj, type);
			}
		}

		/// <summary>
		/// Holds the object. Mark it as held for not allocating new LEntityBase for each invocation. Also, when we
		/// link LEntity with LOCAL_NODE node. We guarantee,that destroy factory method would not be called until we
		/// releaseObject.
		/// </summary>
		/// <returns>The object.</returns>
		/// <param name="obj">Object.</param>
		/// <param name="typeId">Type identifier.</param>
		private LEntityBase
		_holdObject (object obj, int typeId) {
			ILocalEntityFactory lf = _getLocalEntityFactory (typeId);
			if (lf == null) {
				_log.Error ("Can't hold object of type {0}. Factory not found", typeId);
				return null;
			}
     
			// A created entity that still has an invalid id gets a factory, a new id and a place
			// in the local table. One that already has a valid id is reused as it is.
			LEntityBase lentity = lf.create (obj, typeId);
			if (lentity.id.isInvalidId) {
				_initLEntity (lentity, lf);
			}
			// Adds the local pseudo-node link that keeps the entity from being destroyed by remote
			// unlinks alone.
			lentity.addRemoteNode (LOCAL_NODE);
			if (_log.IsDebugEnabled) {
				_log.Debug ("LEntityBase {0} of type {1} is unlinked to LOCAL_NODE", lentity.id, lentity.GetType ());
			}
			
			return lentity;
		
		}

		/// <summary>
		/// Assigns the factory, a new id from _getREntityId and a local-table entry. Dictionary.Add
		/// throws if that id is already present.
		/// </summary>
		private void
		_initLEntity (LEntityBase lobj, ILocalEntityFactory lf) {
			lobj.factory = lf;
			lobj.id = _getREntityId ();
			_lEntities.Add (lobj.id, lobj);

			if (_log.IsDebugEnabled) {
				_log.Debug ("lobj has invalid id. set new {0}", lobj.id);
			}
		}

		/// <summary>
		/// Creates remote pointer to holded object (remotely). 
		/// </summary>
		/// <returns>The remote ptr.</returns>
		/// <param name="obj">Object.</param>
		/// <param name="typeId">Type identifier.</param>
		public REntityBase
		getRemotePtr (int typeId, object obj) {
			if (_log.IsDebugEnabled) {
				_log.Debug ("Creating local RObject for type {0}", typeId);
			}
			LEntityBase lentity = null;

			HoldedObjKey key = new HoldedObjKey {
				obj = obj,
				typeId = typeId
			};
		
			// A held object reuses its entity. Otherwise a fresh local entity is created that is
			// neither held nor linked to LOCAL_NODE.
			if (!_heldObjects.TryGetValue (key, out lentity)) {
				if (_log.IsDebugEnabled) {
					_log.Debug ("Creating new local entity for type {0} and obj {1}", typeId, obj);
				}

				ILocalEntityFactory lf = _getLocalEntityFactory (typeId);
				if (lf == null) {
					_log.Error ("Creating Local RObject failed");

					return null;
				}
     
				lentity = lf.create (obj, typeId);
				if (lentity.id.isInvalidId) {
					_initLEntity (lentity, lf);
				}
			} else {
				if (_log.IsDebugEnabled) {
					_log.Debug ("Held local entity {0} for type {1} and obj {2} found", lentity.id, typeId, obj);
				}
			}
			RemoteEntityFactory rf = null;
			// The remote factory receives the four ints createREntity also expects: the id's low
			// and high parts, the host node id (here this node) and the type id.
			if (_rentitiesFactories.TryGetValue (typeId, out rf)) {
				int[] rEntityParams = new int[] {
					lentity.id.entityIdLow,
					lentity.id.entityIdHigh,
					thisServerNodeId,
					typeId
				};
				REntityBase rentity = rf (this, rEntityParams);
				if (_log.IsDebugEnabled) {
					_log.Debug ("Local RObject {0} for type {1} created", rentity.entityId, typeId);
				}
				return rentity;
			} else {
				// The local entity created above stays registered in the local table even though
				// null is returned.
				_log.ErrorA ("Can't find Remote Entity Factory for type {0}", typeId);
				return null;
			}
		}

		/// <summary>
		/// Creates LObject.
		/// <remarks>
		///   if lobject has already created for such node and type, returns it.
		/// </remarks>
		/// </summary>
		/// <returns>The L object.</returns>
		/// <param name="typeId">Type identifier.</param>
		/// <param name="entityId">Entity identifier.</param>
		/// <param name="data">Data.</param>
		public LEntityBase createLObject (int typeId, EntityId entityId, Dictionary<byte, object> data) {
			ILocalEntityFactory lf = _getLocalEntityFactory (typeId);
			if (lf == null) {
				return null;
			}
			

			// For these entities the low part of the id names the node that created them, and that
			// node must already be known here.
			Node node = this.getNodeById (entityId.entityIdLow);
			
			if (node == null) {
				_log.ErrorA ("Can't find node {0} for entity {1}", entityId.entityIdLow, entityId);
				return null;
			}

			LEntityBase lentity = null;
			// An existing entity with this id is returned as is, without another remote link or
			// node registration.
			if (lEntities.TryGetValue (entityId, out lentity)) {
				if (_log.IsDebugEnabled) {
					_log.Debug ("Reusing L-object id={0} of type={1}", entityId, typeId);
				}
			} else {
				lentity = lf.create (typeId, data);
				
				if (lentity != null) {
					lentity.factory = lf;
					lentity.id = entityId;
				
					// The creating node's link keeps the entity alive until that node sends an
					// unlink.
					lentity.addRemoteNode (entityId.entityIdLow);
					node.addLEntity (lentity);
				
					_lEntities.Add (lentity.id, lentity);
				}
			
			}

			if (lentity == null) {
				_log.Warn ("Can't create LEntityBase for type {0}", typeId);
			}

			return lentity;
		}

		public void registerType (int id, ILocalEntityFactory factory) {
			// Dictionary.Add throws on a type id that is already registered.
			_ltypesFactories.Add (id, factory);
		}

		/// <summary>
		/// A second registration never replaces the first. The same delegate is only noted in the
		/// debug log, while a different one is logged as an error and ignored.
		/// </summary>
		public void registerRType (int id, RemoteEntityFactory factory) {
			RemoteEntityFactory oldFactory;
			_rentitiesFactories.TryGetValue (id, out oldFactory);
			if (oldFactory != null) {
				if (oldFactory == factory) {
					if (_log.IsDebugEnabled) {
						_log.Debug ("Registering the same RObj with id={0} twice", id);
					}
				} else {
					_log.ErrorA ("Registering the same RObj with id={0} twice, but factory object do not match previous record", id);
				}
			} else {
				_rentitiesFactories.Add (id, factory);
			}
		}

		/// <summary>
		/// Combines the pre-incremented counter with this node's id. With node id 5 and the counter
		/// at 0, the id is built from 1 and 5, and the next from 2 and 5.
		/// </summary>
		EntityId _getREntityId () {
			if (thisServerNodeId == -1) {
				_log.ErrorA ("NodeId was not initialized yet");
			}
			return new EntityId (++_rEntitiesCount, thisServerNodeId);
		}

		public void setNetworkListener (INetworkListener listener) {
			_networkListener = listener;
		}

		/// <summary>
		/// Remote Call of method of REntity 
		/// </summary>
		/// <param name='info'>
		/// Entity info to identify remote object
		/// </param>
		/// <param name='methodId'>
		/// Method identifier
		/// </param>
		/// <param name='data'>
		/// Data.
		/// </param>
		/// <param name='responseProc'>
		/// Response proc.
		/// </param>
		/// <param name='userCallback'>
		/// User callback.
		/// </param>
		public void
		rCallWithRet (REntityInfo info, byte methodId, Dictionary<byte, object> data, IResponseProcessor responseProc, Delegate userCallback) {
			// Uses the host node when the info has one. Otherwise it attaches the info to a known
			// node and calls again, or asks for the node and queues both the info and the call on
			// the request.
			if (info.hostNode != null) {
				info.hostNode.makeRCall (info.entityId, methodId, data, responseProc, userCallback);
			} else {
				if (_log.IsDebugEnabled) {
					_log.Debug ("REntityInfo does not contains node");
				}
			
				Node node = getNodeById (info.nodeId);
				if (node != null) {
					if (_log.IsDebugEnabled) {
						_log.Debug ("Node {0} found. Add REntity to it", info.nodeId);
					}
				
					node.addREntity (info);
					rCallWithRet (info, methodId, data, responseProc, userCallback);
				} else {
					if (_log.IsDebugEnabled) {
						_log.Debug ("Node {0} not found. Request it", info.nodeId);
					}
				
					NodeRequest req = _requestNodeByNumber (info.nodeId);
					if (req != null) {
						req.addREntity (info);
						if (_log.IsDebugEnabled) {
							_log.Debug ("REntity {0} attached to node request {1}", info.entityId, req);
						}
					} else {
						// With no request object the call is dropped, and no abort reaches
						// userCallback.
						_log.FatalA ("Can't allocate node request for node {0}. Fail to add rentity {1}", info.nodeId, info.entityId);
						return;
					}
				
					req.makeRCall (info.entityId, methodId, data, responseProc, userCallback);
				}
			}
		}

		public REntityBase
		createREntity (System.Object robjArray) {
			// An empty byte array is accepted as "no entity" and yields null. A valid input is an
			// int array of exactly four values; other lengths return null without a log.
			if (robjArray is byte[] && ((byte[])robjArray).Length == 0) {
				return null;
			}
			int[] A = robjArray as int[];
			if (A == null) {
				_log.Error ("Bad parameter in method createREntity - {0}", robjArray);
				return null;
			}
			if (A.Length != 4) {
				return null;
			}
			EntityId entityId = REntityInfo.getEntityId (A);
			// A live existing proxy with this id is returned instead of creating another.
			REntityBase rentity = _getExistingREntity (entityId);
			if (rentity != null) {
				return rentity;
			}

			RemoteEntityFactory rentityFactory = null;
			int rentityType = REntityInfo.getREntityType (A);
			if (!_rentitiesFactories.TryGetValue (rentityType, out rentityFactory)) {
				_log.ErrorA ("Can't find Remote Entity Factory for type {0}", A [3]);
				return null;
			}

			int hostNodeId = REntityInfo.getHostNodeId (A);
			if (_log.IsDebugEnabled) {
				_log.Debug ("Factory for RType {0} found. Trying to find node {1}", rentityType, hostNodeId);
			}
	
			Node node = this.getNodeById (hostNodeId); 
			// A missing host node does not stop creation; the entity is then stored in the remote
			// table without being attached to any node.
			if (node == null) {
				if (_log.IsDebugEnabled)
					_log.Debug ("HostNode {0} doesn't present", hostNodeId);
			}
			if (_log.IsDebugEnabled) {
				if (node != null) {
					if (_log.IsDebugEnabled) {
						_log.Debug ("Trying to create REntity {0} of type {1} for node {2}", entityId, node, rentityType);
					}
				} else {
					if (_log.IsDebugEnabled) {
						_log.Debug ("Trying to create REntity {0} of type {1} for node {2}", entityId, hostNodeId, rentityType);
					}
				}
			}
			
			// The assert checks that the existing-entity lookup above left no entry under this id.
			_log.Assert (!rEntities.ContainsKey (entityId), "rEntities already contains entity with id {0}", entityId);	
			
			rentity = rentityFactory (this, A);
			if (rentity != null) {
				if (_log.IsDebugEnabled) {
					_log.Debug ("REntity {0} of type {1} created", entityId, rentityType);
				}
				if (node != null) {
					node.addREntity (rentity.rInfo);
				}
				rEntities.Add (entityId, rentity.rInfo);
			} else {
				_log.Error ("Failed to create rentity {0} of type {1}", entityId, rentityType);
			}

			return rentity;
		}

		/// <summary>
		/// Returns the stored proxy only while its weak reference is alive and it is not destroyed.
		/// A stale entry is disposed and null is returned.
		/// </summary>
		private REntityBase _getExistingREntity (EntityId eid) {
			REntityInfo rentityInfo = null; 
			if (rEntities.TryGetValue (eid, out rentityInfo)) {
				if (_log.IsDebugEnabled) {
					_log.Debug ("REntity {0} already exists on node {1}. Return existing pointer", 
					                          eid, thisServerNodeId);
				}
				REntityBase rentity = rentityInfo.entity;
				if ((rentityInfo.wentity.IsAlive && !rentity.isDestroyed)) {
					return rentity;
				} else {
					REntityInfo.dispose (rentityInfo);
				}
			}
			return null;
		}

		/// <summary>
		/// Builds a proxy for an entity hosted on the given node, under an id from this node's
		/// counter. The proxy is added to the remote table but not to the node's list.
		/// </summary>
		internal REntityBase
		createREntity (int type, Node node) {
			RemoteEntityFactory factory = null;
			if (_rentitiesFactories.TryGetValue (type, out factory)) {
				EntityId rentityId = _getREntityId ();
				int[] rparams = new int[] {rentityId.entityIdLow,
				        rentityId.entityIdHigh,
				        node.remoteNodeId,
				        type
				};

				REntityBase rentity = factory (this, rparams);
				if (rentity != null) {
					rEntities.Add (rentityId, rentity.rInfo);
				}
				return rentity;
			} else {
				_log.Error ("Can't find Remote Entity Factory for type {0}", type);
			}
			return null;
		}

		internal LEntityBase
		getLocalEntity (EntityId entityId) {
			// Invalid and zero ids are refused before the lookup. Zero-entity calls are served by
			// the EntityFactory path in onRCall.
			if (entityId.isInvalidId || entityId == EntityId.zeroEntity) {
				_log.ErrorA ("Try to get entity for invalid entity id {0}", entityId);
				return null;
			}
			LEntityBase le = null;
			if (!_lEntities.TryGetValue (entityId, out le)) {
				_log.Error ("Can't find local entity with id {0}", entityId);
				return null;
			}
			return le;
		}

		/// <summary>
		/// Returns null when the type was never registered. Every caller here checks for that.
		/// </summary>
		private ILocalEntityFactory
		_getLocalEntityFactory (int typeId) {
			ILocalEntityFactory lf;
			if (!_ltypesFactories.TryGetValue (typeId, out lf)) {
				_log.ErrorA ("Can't find factory for typeid {0}", typeId);
			}
			return lf;
		}

		/// <summary>
		/// May be called from any thread. The info is only queued here and is disposed on the next
		/// service.
		/// </summary>
		internal void
		onDisposeREntity (REntityInfo rEntityInfo) {
			lock (_rentyFreeList) {
				_rentyFreeList.Add (rEntityInfo);
			}
		}

		/// <summary>
		/// Writes counts for the main tables, then the task queue's own state. No lock is taken,
		/// including for the free list.
		/// </summary>
		protected void
		dumpState (ref StringBuilder builder) {
			builder.AppendLine ("-----------NetworkBase state begin-------------");
			builder.AppendLine ();
			builder.AppendFormat ("server node: {0}", _thisServerNodeId);
			builder.AppendLine ();
			builder.AppendFormat ("_lEntities.Count: {0}", _lEntities.Count);
			builder.AppendLine ();
			builder.AppendFormat ("_rEntities.Count: {0}", _rEntities.Count);
			builder.AppendLine ();
			builder.AppendFormat ("_responseWaiters4Add.Count: {0}", _responseWaiters4Add.Count);
			builder.AppendLine ();
			builder.AppendFormat ("_responseWaiters4Remove.Count: {0}", _responseWaiters4Remove.Count);
			builder.AppendLine ();
			builder.AppendFormat ("_responseWaiters.Count: {0}", _responseWaiters.Count);
			builder.AppendLine ();
			builder.AppendFormat ("_rentyFreeList.Count: {0}", _rentyFreeList.Count);
			builder.AppendLine ();
			builder.AppendFormat ("_lObjects.Count: {0}", _lObjects.Count);
			builder.AppendLine ();
			builder.AppendFormat ("_heldObjects.Count: {0}", _heldObjects.Count);
			builder.AppendLine ();
			builder.AppendFormat ("_nodes.Count: {0}", _nodes.Count);
			builder.AppendLine ();
			_taskQueue.dumpState (ref builder);
			builder.AppendLine ("-----------NetworkBase state end-------------");
		}
	}
}
