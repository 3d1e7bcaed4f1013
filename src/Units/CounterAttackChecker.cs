/*
 * Tracks one stack's counterattack ability and whether it may still be used. The once-per-round
 * limit is reset by newRound, spent by use, and overwritten by synchro.
 */
using Battle1;
using RPG;




namespace Units
{
    //======================================================
    public class CounterAttackChecker
    {
        //===============================================

        bool _canUseCounterattack = true;

        //----------------------------------------

        public CounterAttackChecker() {
            this.counterAttack = null;
        }


        public bool cntAttkIsPresent {
            get { return (null != this.counterAttack) ? true : false; }
        }

        public RPG.CounterattackAbility counterAttack { get; private set; }

        /// <summary>
        /// False when there is no counterattack, and always true when the ability is not
        /// oncePerRound. Otherwise it returns the flag that use clears and newRound sets.
        /// </summary>
        public bool canUseCounterattack {
            get {
                bool res = false;
                if (this.cntAttkIsPresent) {
                    if (this.counterAttack.oncePerRound)
                        res = _canUseCounterattack;
                    else
                        res = true;
                }
                return res;
            }
        }

        public void setCounterAttack(CounterattackAbility ability) {
            this.counterAttack = ability;
        }

        public void newRound() {
            _canUseCounterattack = true;
        }
        public void use() {
            // Only once-per-round abilities spend the flag, so all other counterattacks stay
            // usable.
            if (this.cntAttkIsPresent && this.counterAttack.oncePerRound)
                _canUseCounterattack = false;
        }

        /// <summary>
        /// Overwrites the flag directly, even for abilities that are not once per round.
        /// </summary>
        public void synchro(bool canUseCounterattack) {
            _canUseCounterattack = canUseCounterattack;
        }
    }
}
