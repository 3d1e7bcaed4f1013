/*
 * Holds the string keys for per-user properties. Several keys are shorter than their identifiers,
 * so lookups by stored key must use the value; for example, PLAYER_LEVEL is stored as u_level.
 */
namespace Common.Statistics.Constants
{
    public static class UserPropertyNames
    {
        public const string USER_ID = "user_id";
        public const string NODE_ID = "node_id";
        public const string PLAYER_LEVEL = "u_level";
        public const string GOLD = "t_gold";
        public const string CRYSTALS = "t_crystal";
        public const string RATING = "t_rating";
        public const string LEADERSHIP = "t_leadership";
        public const string EXPERIENCE = "t_exp";
        public const string KING_AURA_LEFT = "roau_h_left";
        public const string FIRST_LOGIN_TIME = "first_login";
        public const string FIRST_PAYMENT_TIME = "first_payment";
        public const string TUTORIAL_COMPLETED = "is_tutorial_completed";
        public const string IS_TEST = "is_test";
        /// <summary>
        /// Values for this key are kept in step with RestrictionReason, and
        /// UserPropertyValues.NO_BAN covers the case with no ban.
        /// </summary>
        public const string BAN_REASON = "ban_reason";
        public const string VERSIONS = "versions";
        public const string LAST_PAYMENT_TIME = "last_payment";
    }
}
