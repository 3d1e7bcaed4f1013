/*
 * Byte-backed patrol result codes in which Ok is 1 and Unknown is 0, so an unset value reads as
 * Unknown, not as success.
 */
namespace SharedTypes
{
    public enum PatrolModeErrorCode : byte
    {
        Unknown = 0,
        Ok = 1,
        PatrolNotClose = 2,
        PatrolNotStarted = 3,
        IncorrectPatrolLength = 4,
        EmptyArmy = 5,
        FinishByAbort = 6
    }
}
