/*
 * Generic delegate that builds an object from a params argument array; T appears in no parameter
 * or return type.
 */
namespace Newtonsoft.Json.Serialization
{
    public delegate object ObjectConstructor<T>(params object[] args);
}
