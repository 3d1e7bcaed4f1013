/*
 * Exposes an unsigned 32-bit identifier through a single getUid method.
 */
namespace Storage
{
  public interface IUid
  {
    uint getUid();
  }
}
