/*
 * Builds a combined version hash. begin starts collecting, addInterface appends each interface's
 * MD5 string in call order, and end hashes the concatenation. If nothing was added,
 * versionHashCode is left null.
 */
using System;
using System.Text;
using UnityEngine;

namespace Network.Core.Shared
{
    using Network.Shared;

    public class VersionCheck
    {
        public VersionCheck()
        {
        }

        public string versionHashCode
        {
            get;
            private set;
        }

        public bool isBegan
        {
            get { return null != this._interfaceHashCodes; }
        }

        public void begin()
        {
            this._interfaceHashCodes = new System.Text.StringBuilder(1024);
            this.versionHashCode = null;
        }

        public void end()
        {
            if (this._interfaceHashCodes == null || this._interfaceHashCodes.Length == 0)
            {
                this.versionHashCode = null;
            }
            else
            {
                this.versionHashCode = MD5Helper.msdnGetMd5Hash(this._interfaceHashCodes.ToString());
            }
            this._interfaceHashCodes = null;
        }

        /// <summary>
        /// Valid only between begin and end; outside that window the builder is null and this
        /// throws NullReferenceException.
        /// </summary>
        public void addInterface(System.Type rObjType, string rObjMD5)
        {
            this._interfaceHashCodes.Append(rObjMD5);
        }

        private StringBuilder _interfaceHashCodes;
    }
}
