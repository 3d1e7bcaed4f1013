namespace Battle
{
    public enum CellHighlightType
    {
        AvailableTarget,
        ForMove,
        ForAOE,
        None,
    };

    /// <summary>
    /// Tells how a command joins execution: at once, after the current one, or queued.
    /// </summary>
    public enum CmdExecType
    {
        Force,
        AfterCurr,
        InQueue
    };

    /// <summary>
    /// Per its own note, the mouse over self priority applies only during movement.
    /// </summary>
    public enum OutLineStackType
    {
        None,
        Self,
        MouseOverSelf, // Приоритет выделеня Mouse over self действует только при движении 
        Enemy,
    }
}
