/*
 * Hooks that write or read one reflected property of an object through a CStorageFolder, each
 * returning a bool.
 */
using System.Reflection;

namespace Storage
{
  public interface IStorageSerializable
  {
    bool serialize(PropertyInfo propInfo, CStorageFolder folder, object obj);
    bool deserialize(PropertyInfo propInfo, CStorageFolder folder, object obj);
  }
}
