namespace Common.Statistics.Constants
{
    /// <summary>
    /// Should be synced with ban_reason property values.
    /// </summary>
    public enum RestrictionReason
    {
        /// <summary>
        /// Numbers are explicit and tied to ban_reason values. Keep them fixed. An unset field
        /// reads as ServerMaintenance.
        /// </summary>
        ServerMaintenance = 0,
        InGameChatViolation = 1,
        Cheating = 2,
        BugUsage = 3,
        ObstructionOfOperationgSystem = 4,
        BillingViolation = 5,
        MultiAccounting = 6,
        UserGeneratedContent = 7,
        OtherReasons = 8
    }
}
