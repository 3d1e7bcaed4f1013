/*
 * Reads and writes one value on a target object passed as object.
 */
namespace Newtonsoft.Json.Serialization
{
    public interface IValueProvider
    {
        void SetValue(object target, object value);
        object GetValue(object target);
    }
}
