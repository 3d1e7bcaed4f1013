namespace Protocol
{
    /// <summary>
    /// Message ids of LogicSession.sendMessage. 3 + button (message box replies) and 6 (battle with
    /// a mob) are written as numbers by their callers.
    /// </summary>
    public static class Command
    {
        public const int CHAT = 1;
    }
}
