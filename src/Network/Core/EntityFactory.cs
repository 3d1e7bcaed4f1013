/*
 * Handles the service method ids that act on local entities. GET_RINTERFACE finds a named local
 * entity and returns its serialized remote reference. CREATE_ROBJ builds a local object from a
 * type id, an entity id and a payload. LINK records a remote node on an entity and the entity on
 * that node. UNLINK passes to the network. Only GET_RINTERFACE returns data; every other case, and
 * every failure, returns null.
 */
using System;
using System.Collections.Generic;
using Network.Types;
using Common.Logger;

namespace Network.Core
{
	/// <summary>
	/// access layer for L-side only
	/// </summary>
	public class EntityFactory
	{
		static readonly Logger _log = Logger.get(typeof (EntityFactory));

		public EntityFactory(NetworkBase parent)
		{
			this._networkBase = parent;
		}

		public object call(short methodId, Dictionary<byte,object> data)
		{
			switch ((MethodIds)methodId)
			{
				case MethodIds.GET_RINTERFACE:
					#region
					// Expects the object name under key 0, as a string; any other type throws
					// InvalidCastException.
					string name = (string)data[0];
					if (_log.IsDebugEnabled) _log.Debug("get interface of obj={0}", name);
					LEntityBase obj = _networkBase.getNamedLEntity(name);
					if (obj == null)
					{
						_log.Warn("Can't find object with name {0}", name);
						return null;
					}
					if (_log.IsDebugEnabled) _log.Debug("Object with name {0} found", name);
					return Network.Core.RClasses.REntityInfo.serializeRObj(obj.id, _networkBase.thisServerNodeId, obj.typeId);
					#endregion
				case MethodIds.CREATE_ROBJ:
					#region
					int typeId = (int) data[0];
					// The entity id is read from data starting at key 1, and the creation payload
					// is taken from key 2.
					EntityId id = new EntityId(data, 1);// из-за EntityId.fromUInt
					if (_log.IsDebugEnabled) _log.Debug("create object of typeId={0}, entityId={1}", typeId, id);
					Dictionary<byte, object> rpcData = (Dictionary<byte, object>)data[2];
					LEntityBase i = _networkBase.createLObject(typeId, id, rpcData);
					if (i == null)
					{
						_log.ErrorA("Can't create L-object with typeId {0}", typeId);
						return null;
					}
					#endregion
					break;
				case MethodIds.LINK:
					#region
					id = new EntityId(data, 0);
					int nodeId = (int) data[1];
					if (_log.IsDebugEnabled) _log.Debug("Got LINK command for EntityId = {0} from node {1}", id, nodeId);
					LEntityBase obj2 = _networkBase.getLocalEntity(id);
					if (obj2 != null)
					{
						Node node = _networkBase.getNodeById(nodeId);
						if (node == null)
						{
							_log.Warn("Can't link object {0} to node {1}. node not found", obj2.id, nodeId);
							return null;
						}
						// Both sides are updated: the entity records the node, and the node keeps
						// the entity. If the entity is missing, an error is logged and nothing is
						// linked.
						obj2.addRemoteNode(nodeId);
						node.addLEntity(obj2);
					}
					else
					{
						_log.Error("LEntity {0} not found. LINK failed", id);
					}
					#endregion
					break;
				case MethodIds.UNLINK:
					#region
					id = new EntityId(data, 0);
					nodeId = (int) data[1];
					// An invalid id is rejected here before the network is asked to unlink
					// anything.
					if(id == EntityId.invalidId)
					{
						_log.Warn("Got unling for invalid entity id");
						return null;
					}
					_networkBase.unlinkLEntity(id, nodeId);
					#endregion
					break;
				default:
					_log.ErrorA("Unknown method id {0} ", methodId);
					return null;
			}
			return null; // no return data
		}
		NetworkBase _networkBase;
	}
}
