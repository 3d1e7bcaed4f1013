/// <summary>
/// Message ids of LogicSession.sendMessage for talking with a quest actor (Gui/ActorWidget.cs); the
/// other ids are in Protocol.Command. The number is this client's own choice, free among the ids in
/// use (1 chat, 2 valor medal, 3 and 4 message box replies, 6 battle), and the server must use the
/// same one.
/// </summary>
public static class StageInteract
{
    public const int talkToActor = 0;
}
