/*
 * Queues control immunity effects for a stack and later hands them to the stack's affected
 * abilities in one batch. addToWaitList turns an ability id into an ImmuneControlEffect and stores
 * it, addImmuneEffects flushes the queue, and setLock blocks queuing while it is set.
 */
using Battle1;
using RPG;
using System.Collections.Generic;
using Log = Common.Logger.Logger;




namespace Units
{
    public class ControlImmune
    {
        static readonly Log _log = Log.get(typeof(ControlImmune));


        UnitStackBase _parent;
        bool _lock = false;

        List<ImmuneControlEffect> _list = new List<ImmuneControlEffect>();

        //-------------------------------------------

        public ControlImmune(UnitStackBase parent) {
            _parent = parent;
        }

        public void addToWaitList(uint abilityId) {
            // While locked, requests are dropped, not deferred until unlock.
            if (_lock)
                return;

            AbilityBase ab = AbilityBase.getAbilityById(abilityId);
            if (null == ab) {
                _log.Error("Can't get ability by id = {0}", abilityId);
                return;
            }

            // Only FakeControlImmune abilities can be queued; any other id is logged and ignored.
            FakeControlImmune fake = ab as FakeControlImmune;
            if (null == fake) {
                _log.Error("Can't cast ability id={0} to 'FakeControlImmune'.", abilityId);
                return;
            }

            ImmuneControlEffect eff = new ImmuneControlEffect(fake, _parent);
            _list.Add(eff);
        }

        public void addImmuneEffects() {
            // The queue of a dead stack is discarded without applying anything.
            if (_parent.isDead) {
                _list.Clear();
                return;
            }

            int listCount = _list.Count;
            if (listCount > 0) {
                for (int i = 0; i < listCount; ++i) {
                    // addEffect routes each effect to a container by its ability class.
                    _parent.affectedAbilities.addEffect(_list[i]);
                }
                _list.Clear();
            }
        }

        //----------------------------------------
        public void setLock(bool flag) {
            _lock = flag;
        }
    }
}
