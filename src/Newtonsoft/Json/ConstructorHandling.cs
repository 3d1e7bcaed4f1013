/*
 * Chooses between the default constructor lookup and also allowing a non-public default
 * constructor, with Default as 0.
 */
namespace Newtonsoft.Json
{
    public enum ConstructorHandling
    {
        Default = 0,
        AllowNonPublicDefaultConstructor = 1
    }
}
