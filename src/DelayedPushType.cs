/// <summary>
/// Lists two kinds of delayed push, stamina and patrol, starting at zero.
/// </summary>
public enum DelayedPushType
{
    DPT_STAMINA,
    DPT_PATROL,
}
