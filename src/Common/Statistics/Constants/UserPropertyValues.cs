/*
 * Holds the value none, used for the ban_reason user property when no restriction applies.
 */
namespace Common.Statistics.Constants
{
    public static class UserPropertyValues
    {
        public const string NO_BAN = "none";
    }
}
