/*
 * Remembers one ability together with a stack id; reset sets them to null and 0, which is also the
 * state after construction.
 */
using RPG;

namespace Battle
{
  public class LastActiveAbilityBeforeMove
  {
    uint        _stackId;
    AbilityBase _ability;

    public LastActiveAbilityBeforeMove()
    {
      reset();
    }

    public uint stackId {
      get { return _stackId; }
    }

    public AbilityBase ability {
      get { return _ability; }
    }

    public void @set(AbilityBase ability, uint stackId)
    {
      _ability = ability;
      _stackId = stackId;
    }

    public void reset()
    {
      _stackId = 0;
      _ability = null;
    }
  }
}
