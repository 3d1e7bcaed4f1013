/*
 * Lists the battle sides from zero; MAX_VAL equals their count, three.
 */
namespace Battle1
{
    public enum SideType
    {
        // (1) атакующий
        AGGRESSOR = 0,

        // (2) защищающийся
        DEFENDER = 1,

        // (3) нейтральный
        NEUTRAL = 2,
        MAX_VAL
    }
}
