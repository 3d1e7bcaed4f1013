/*
 * Holds the single technical event name, user_props_inited, as a compile-time string constant.
 */
namespace Common.Statistics.Constants
{
    public static class TechEventNames
    {
        public const string USER_PROPS_INITED = "user_props_inited";
    }
}
