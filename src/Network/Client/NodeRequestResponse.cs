/*
 * Unpacks a relay reply table for a node request into typed fields. The node id and service name
 * are read only when returnValue is zero, which is also the condition succeded reports.
 */
using System;
using System.Collections.Generic;

namespace Network.Client
{
    using Network.Core;

    public class NodeRequestResponse
    {
        public NodeRequestResponse(int returnValue, Dictionary<Byte, object> table)
        {
            this.returnValue = returnValue;
            // The boxed value under this key must be a short; unboxing it as another integer type
            // throws InvalidCastException.
            this.invocId = (short)table[(byte)62];
            if (returnValue == 0)
            {
                this.nodeId = (int)table[(byte)70];
                this.serviceName = (string)table[(byte)71];
            }
            this.isValid = true;
            this.values = table;
        }

        public int returnValue
        {
            get;
            private set;
        }

        public short invocId
        {
            get;
            private set;
        }

        public string serverIp
        {
            get;
            protected set;
        }

        public string serviceName
        {
            get;
            private set;
        }

        public int nodeId
        {
            get;
            private set;
        }

        public bool isValid
        {
            get;
            private set;
        }

        public bool succeded
        {
            get { return 0 == this.returnValue; }
        }

        public Dictionary<Byte, Object> values
        {
            get;
            private set;
        }

        /// <summary>
        /// Throws KeyNotFoundException if the table has no entry under this key.
        /// </summary>
        public string getDebugMessage()
        {
            return (string)values[(byte)1];
        }
    }
}
