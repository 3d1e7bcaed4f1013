namespace Protocol
{
    /// <summary>
    /// Message ids of LogicSession.sendMessage, beside those of Command.
    /// </summary>
    public static class MessageTypes
    {
        public const int ValorMedalSelectUnit = 2;
    }
}
