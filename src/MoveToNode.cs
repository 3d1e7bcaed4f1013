using Logic;

/// <summary>
/// Given to the stamina minishop opened when stamina is short for a move: when the shop closes,
/// the move to the node is tried again, without opening the shop a second time.
/// </summary>
public class MoveToNode : IMinishopAction
{
    private readonly uint _nodeUid;

    public MoveToNode(uint nodeUid)
    {
        _nodeUid = nodeUid;
    }

    public void run()
    {
        if (Location.instance != null)
            Location.instance._nodeSelect(_nodeUid, false);
    }
}
