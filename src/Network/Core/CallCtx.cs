/*
 * Holds what is needed to answer one incoming remote call: the endpoint it arrived on, the node to
 * reply to, the call number and the method id. A handler calls one setRetValue overload once. Each
 * overload converts its value (unsigned to the signed type of the same width, Guid to string,
 * lists and structs to serializer arrays), and _setRetValue sends it through the responding node,
 * then clears the endpoint so a second call is logged as a repeat. Because CallCtx is a struct,
 * the cleared endpoint and the cached node live only in the copy the method ran on, which is why
 * LEntityBase.call receives it by ref.
 */
using System;
using System.Collections.Generic;
using Network.Core.RClasses;
using Network.Core.BinSaver;
using System.Diagnostics;
using Common.Logger;

namespace Network.Core
{
    public struct CallCtx
    {
        public byte methodId { get { return _methodId; } }
        
        public int responseNodeId
        {
            get { return _responseNodeId; }
        }

        internal CallCtx(IEndPoint endPoint, int responseNode, int callNumber, byte methodId)
        {
            _node = null;
            _endPoint = endPoint;
            _responseNodeId = responseNode;
            _callNumber = callNumber;
            _noReturn = false;
            _methodId = methodId;
        }

        public override string ToString()
        {
            return string.Format("RespNode:{0};Method:{1};CallNumber:{2}", _responseNodeId, _methodId, _callNumber);
        }

        /// <summary>
        /// Resolves the node lazily and caches it in this copy. A failed lookup logs and returns
        /// null, and the lookup is tried again on the next call.
        /// </summary>
        public Node getNode()
        {
            if (_node == null)
            {
                if (_endPoint == null)
                {
                    _log.ErrorA("Call Context is invalid. _endPoint is null");
                    return null;
                }
                _node = _endPoint.getNodeById(_responseNodeId);
                if (_node == null)
                {
                    _log.Error("Can't find node {0}", _responseNodeId);
                }       
            }
            return _node;
        }

        /// <summary>
        /// Replies to node.remoteNodeId with _callNumber so the caller can match the response to
        /// its request. When the endpoint is disconnected, the value is dropped with only a debug
        /// log.
        /// </summary>
        private void _sendRetValue(object ret)
        {
            if (_endPoint.connected)
            {
                Node node = getNode();
                if (node != null)
                {
                    node.sendResponse(ret, node.remoteNodeId, _callNumber);
                }
                else
                {
                    _log.Error("CallCtx {0} can't find node {1} for send response", this, _responseNodeId);
                }
            }
            else
            {
                if (_log.IsDebugEnabled)
                {
                    _log.Debug("CallCtx {0} has disconnected endpoint. ret val ignored", this);
                }
            }
        }

        /// <summary>
        /// Marked Conditional("DEBUG"), so in other builds calls to this method, together with
        /// their argument evaluation, are removed.
        /// </summary>
        [Conditional("DEBUG")]
        public void setRetType(System.Type t)
        {
            _log.Assert(null != t, "Type of CallCtx must not be null");
        }
        [Conditional("DEBUG")]
        public void _checkType(object retValue)
        {
        }

        private void _clearCtx()
        {
            _endPoint = null;
        }

        /// <summary>
        /// _noReturn is checked first, so a context marked no-return never sends. A non-null
        /// endpoint means no answer has gone out yet; a default-constructed context also has a null
        /// endpoint and lands in the repeat-call error.
        /// </summary>
        private void _setRetValue(object ret)
        {
            if (_noReturn) // to avoid exception
            {
                _log.ErrorA("CallCtx for method {0} don't accept return value", methodId);
                return;
            }
            if (_log.IsDebugEnabled)
            {
                _log.Debug("CallCtx {0} got ret value {1}", this, ret);
            }
            if (_endPoint != null)
            {
                _sendRetValue(ret);
                _clearCtx();
            }
            else
            {
                _log.ErrorA("Repeating call to setRetValue for CallCtx {0} detected", this);
            }
        }

        //internal using only - RObj and any native objects
        internal void setRetValue(object v)
        {
            _setRetValue(v);
        }

        public void setNoReturn()
        {
            _noReturn = true;
        }

        /// <summary>
        /// Sends the serializer's null marker rather than a C# null reference.
        /// </summary>
        public void setNullRetValue()
        {
            _setRetValue(StructSerializer.writeNull());
        }

        public void setRetValue(int v)
        {
            _setRetValue(v);
        }
        /// <summary>
        /// The cast keeps the bit pattern: uint.MaxValue goes out as -1, and the receiver must
        /// reinterpret it. The ushort, sbyte and ulong overloads below work the same way; for
        /// example, sbyte -1 is sent as byte 255.
        /// </summary>
        public void setRetValue(uint v)
        {
            _setRetValue((int)v);
        }

        public void setRetValue(float v)
        {
            _setRetValue(v);
        }
        public void setRetValue(double v)
        {
            _setRetValue(v);
        }
        public void setRetValue(string v)
        {
            _setRetValue(v);
        }
        public void setRetValue(bool v)
        {
            _setRetValue(v);
        }
        public void setRetValue(short v)
        {
            _setRetValue(v);
        }
        public void setRetValue(ushort v)
        {
            _setRetValue((short)v);
        }
        public void setRetValue(byte v)
        {
            _setRetValue(v);
        }
        public void setRetValue(sbyte v)
        {
            _setRetValue((byte)v);
        }
        public void setRetValue(long v)
        {
            _setRetValue(v);
        }
        public void setRetValue(ulong v)
        {
            _setRetValue((long)v);
        }
        public void setRetValue(System.Guid v)
        {
            _setRetValue(v.ToString());
        }

        #region arrays of primitive types
        
        public void setRetValue(List<int> v)
        {
            _setRetValue( ListSerializer.toArray(v) );
        }
        public void setRetValue(List<uint> v)
        {
            _setRetValue( ListSerializer.toArray(v) );
        }
        public void setRetValue(List<float> v)
        {
            _setRetValue(ListSerializer.toArray(v));
        }
        public void setRetValue(List<double> v)
        {
            _setRetValue(ListSerializer.toArray(v));
        }
        public void setRetValue(List<string> v)
        {
            _setRetValue(ListSerializer.toArray(v));
        }
        public void setRetValue(List<bool> v)
        {
            _setRetValue(ListSerializer.toArray(v));
        }
        public void setRetValue(List<short> v)
        {
            _setRetValue(ListSerializer.toArray(v));
        }
        public void setRetValue(List<ushort> v)
        {
            _setRetValue(ListSerializer.toArray(v));
        }
        public void setRetValue(List<byte> v)
        {
            _setRetValue(ListSerializer.toArray(v));
        }
        public void setRetValue(List<sbyte> v)
        {
            _setRetValue(ListSerializer.toArray(v));
        }
        public void setRetValue(List<long> v)
        {
            _setRetValue(ListSerializer.toArray(v));
        }
        public void setRetValue(List<ulong> v)
        {
            _setRetValue(ListSerializer.toArray(v));
        }
        #endregion

        #region arrays of complex types

        public void setRetValue<T>(List<T> v) where T : IDataStruct, new()
        {
            _setRetValue(ListSerializer.toArray(v));
        }

        public void setRetValue(IDataStruct v)
        {
            _setRetValue(StructSerializer.toArray(ref v));
        }
        public void setRetValue(REntityBase v)
        {
            _setRetValue(RObjSerializer.toArray(v));
        }

        #endregion

        Node _node;
        IEndPoint _endPoint;
        private int _responseNodeId;
        private int _callNumber;
        private byte _methodId;
        private bool _noReturn;

        static Logger _log = Logger.get(typeof(CallCtx));
    }
}
