/*
 * Lists ability button states; MAX_VAL follows the last state, so it equals five.
 */
namespace Battle
{
    public enum AbilityBtnState
    {
        Active,
        Enable,
        Cooldown,
        DisableNotTarget,
        DisableFreez,
        MAX_VAL
    }
}
