/*
 * Lets a type load from and save to a CStorageFolder, given extra arguments.
 */
namespace Storage
{
  public interface IDeserialisable
  {
    void Deserialize(CStorageFolder from, params object[] parameters);

    void Serialize(CStorageFolder to, params object[] parameters);
  }
}
