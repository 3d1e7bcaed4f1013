/*
 * 64-bit integer replicated field, same flow as the boolean field: a pending client value is
 * written as eight bytes, and server updates are announced before being stored.
 */
namespace Network.Core
{
    using Network.Core.BinSaver;

    /// <summary>
    /// The r field int 64.
    /// </summary>
    public class RFieldInt64 : RFieldOfPrimitiveType<long>
    {
        public override int sizeofBufferData
        {
            get
            {
                return 8; // sizeof(long)
            }
        }

        protected override void _addToTinyWriter()
        {
            // Only reached when a client value is set, so Value cannot throw here.
            this._tinyWriter.AddInt64(this._clientValue.Value);
        }

        protected override bool _readAndInvoke(Reader reader, out long value)
        {
            value = 0L;
            reader.Add(ref value);

            if (value != this.serverValue && this.onServerValueChangedEvent != null)
            {
                this.onServerValueChangedEvent(this);
            }

            // Always reports success, so applyChanges stores every value read.
            return true;
        }

        public event onServerValueChanged onServerValueChangedEvent;
        public delegate void onServerValueChanged(RFieldInt64 sender);
    }
}
