/*
 * Boolean replicated field: a pending client value goes out as one byte, and a server update is
 * compared with the stored server value, raising the event when they differ.
 */
namespace Network.Core
{
    using Network.Core.BinSaver;

    /// <summary>
    /// The r field boolean.
    /// </summary>
    public class RFieldBoolean : RFieldOfPrimitiveType<bool>
    {
        public override int sizeofBufferData
        {
            get
            {
                // The base applyChanges reads only when at least this many unread bytes remain.
                return 1;
            }
        }

        protected override void _addToTinyWriter()
        {
            this._tinyWriter.AddBoolean(this._clientValue.Value);
        }

        protected override bool _readAndInvoke(Reader reader, out bool value)
        {
            value = false;
            reader.Add(ref value);

            // Fires before the base class stores the new value, so handlers still see the old
            // serverValue through the sender.
            if (value != this.serverValue && this.onServerValueChangedEvent != null)
            {
                this.onServerValueChangedEvent(this);
            }

            return true;
        }

        public event onServerValueChanged onServerValueChangedEvent;
        public delegate void onServerValueChanged(RFieldBoolean sender);
    }
}
