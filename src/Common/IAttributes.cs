/*
 * Base for objects that expose string attributes by index and by name. The name-based overloads
 * resolve the name through GetAttributeIndex and forward to the index-based ones, so a subclass
 * overrides the index-based members, GetAttributeIndex and the count to make the whole set work.
 * Every default here reports failure, null, -1 or zero.
 */
namespace Common
{
    public class IAttributes
    {
        virtual public bool SetAttribute(int _index, string _value)
        {
            return false;
        }

        virtual public bool SetAttribute(string _name, string _value)
        {
            // A null value is rejected before the name lookup, so index setters never get null
            // through this overload.
            if (_value == null)
            {
                return false;
            }

            int index = GetAttributeIndex(_name);

            // A negative index means the name is unknown; the base GetAttributeIndex always
            // returns -1, so without an override every name lookup fails.
            if (index < 0)
            {
                return false;
            }

            return SetAttribute(index, _value);
        }

        virtual public bool GetAttribute(int _index, ref string _value)
        {
            return false;
        }

        virtual public bool GetAttribute(string _name, ref string _value)
        {
            // There is no null check here, and _value is left untouched when the lookup fails.
            int index = GetAttributeIndex(_name);

            if (index < 0)
            {
                return false;
            }

            return GetAttribute(index, ref _value);
        }

        virtual public string GetAttribute(int _index)
        {
            return null;
        }

        virtual public string GetAttributeName(int _index)
        {
            return null;
        }

        virtual public int GetAttributeIndex(string _name)
        {
            return -1;
        }

        virtual public bool IsDefaultAttribute(int _index)
        {
            return false;
        }

        virtual public int GetAttrubuteCount()
        {
            return 0;
        }
    }
}
