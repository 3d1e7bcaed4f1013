/*
 * A resolver gets a key and can set both value and result through ref.
 */
namespace Common
{
    public delegate void ContextKeyResolver( string key, ref string value, ref bool result );
}
