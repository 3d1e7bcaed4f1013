/*
 * A named string value for quest logic, copied field by field and serialized as name, then value.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class LogicVar : IDataStruct
    {
        public string name;
        public string value; // it's Value in fact but for backward compatibility...

        public LogicVar()
        {
            
        }

        public LogicVar(LogicVar from)
        {
            from.copyTo(this);
        }

        /// <summary>
        /// Strings are immutable, so copying the references gives an independent copy.
        /// </summary>
        public void copyTo(LogicVar to)
        {
            to.name = this.name;
            to.value = this.value;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref name);
            saver.Add(ref value);
        }
    }
}
