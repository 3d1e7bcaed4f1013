namespace Battle1
{
    /// <summary>
    /// Описывает режим, в котором находится бой
    /// </summary>
    public enum BattleMode
    {
        /// <summary>
        /// Zero means no mode chosen yet, the default of the enum.
        /// </summary>
        NotSet = 0,
        Pve,
        FriendPvp,
        MmPvp,
        AsyncPvp
    }
}
