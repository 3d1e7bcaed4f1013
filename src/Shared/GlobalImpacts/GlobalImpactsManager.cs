/*
 * Declares the delegate type for a parameterless factory returning a GlobalImpactBase.
 */
using Shared;
using Common;
using Storage;

namespace Shared.GlobalImpacts
{
  public delegate GlobalImpactBase GlobalImpactInstance();
}
