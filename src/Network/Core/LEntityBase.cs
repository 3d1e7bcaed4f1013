/*
 * Base for local entities that remote nodes can call. Subclasses supply the id, the type and the
 * call dispatch, while this base tracks which remote node ids are linked to the entity.
 * addRemoteNode rejects a node that is already linked, and removeRemoteNode tells the caller when
 * the last link is gone.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Common.Logger;
using Network.Core.BinSaver;
using Network.Types;

namespace Network.Core
{
	public abstract class LEntityBase
	{
		protected LEntityBase()
		{
		}

		public ILocalEntityFactory factory { get; set; }

		public void addRemoteNode(int nodeId)
		{
			if (_linkedNodes.Contains(nodeId))
			{
				_log.ErrorA("entity {0} type {1} is already connected to node {2}", id, GetType(), nodeId);
				return;
			}
			if (_log.IsDebugEnabled) _log.Debug("Node {0} linked to LEntity {1}, type {2}", nodeId, id, typeId);
			_linkedNodes.Add(nodeId);
		}

		/// <summary>
		/// Returns true only when the node was linked and its removal leaves no linked nodes. It
		/// returns false both for an unknown node and when other links remain.
		/// </summary>
		public bool removeRemoteNode(int nodeId)
		{
			if (!_linkedNodes.Remove(nodeId))
			{
				return false;
			}
			return _linkedNodes.Count == 0;
		}

		public abstract EntityId id { get; set; }
		public abstract int typeId { get; }
		public abstract Type localObjType { get; }
		
		public abstract object call(
			NetworkBase network, Dictionary<byte, object> data, ref CallCtx callCtx);

		public abstract void setLocalObject(object obj);

		/// <summary>
		/// The body is empty, so the data passed in is ignored.
		/// </summary>
		protected void _commitChanges(byte[] data)
		{
			
		}

		public override string ToString()
		{
			return string.Format("eid: {0}, type {1} ({2})", id, GetType(), typeId);
		}

		static Logger _log = Logger.get(typeof (LEntityBase));
		/// <summary>
		/// Holds each linked node id at most once; addRemoteNode enforces this.
		/// </summary>
		List<int> _linkedNodes = new List<int>(1); //doesn't need thread-safe now 
	}
}
