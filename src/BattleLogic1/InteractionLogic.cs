using Battle1;
using Common.Logger;
using RPG;
using SharedTypes;
using Units;
using UnityEngine;

namespace BattleLogic1
{
    // --------------------------------
    public class InteractionLogic
    {
        // --------------------------------
        public InteractionLogic() {}
    }
}
