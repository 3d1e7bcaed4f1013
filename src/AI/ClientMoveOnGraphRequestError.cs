/*
 * Lists the reasons a client request to move an object on a graph can fail; the first reason is
 * zero, the enum default.
 */
namespace AI
{
    public enum ClientMoveOnGraphRequestError
    {
        SourceVertexIsNotDefined = 0,
        VertexIndexIsOutOfRange,
        SourceVertexIsNotPassable,
        DestVertexIsNotValid,
        PathIsNotPassable,
        ObjectIsOnMove,
        NotRightNow,
        NotEnoughStamina
    }

}
