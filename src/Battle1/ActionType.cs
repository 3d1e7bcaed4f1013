namespace Battle1
{
    /// <summary>
    /// Move is implicitly zero; the rest are pinned, so keep Move first.
    /// </summary>
    public enum ActionType
    {
        // движение
        Move,

        // use ability
        AbilityUsing = 1,

        // use spell from spell book
        SpellBookUsing = 2,

        // использование заклинания союзника
        FriendSpell = 3,
        MAX_VAL
    }
}
