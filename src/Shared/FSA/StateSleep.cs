/*
 * A state that ends itself once a set number of seconds has passed since the automaton started it,
 * and returns KeepCurrentState on every earlier step.
 */
using System;

namespace Shared.FSA {
    public class StateSleep : StateBase {
        protected const string STATE_NAME = "Sleep";
        protected TimeSpan _sleepTime;
        protected DateTime _sleepBeginTime;

        public StateSleep() {
        }

        public StateSleep(StateParams stateParams) {
            initParams(stateParams);
        }

        public override void initParams(object stateParams) {
            if (stateParams != null) {
                StateParams param = stateParams as StateParams;
                // Seconds become whole milliseconds, so 1.5 gives 1500 ms; without params the time
                // stays zero and the first step terminates.
                _sleepTime = new TimeSpan(0, 0, 0, 0, (int) (param.sleepTime * 1000));
            }
        }

        public override void onStateStarted(FiniteStateAutomaton sm) {
            // Set when the state starts, so the wait counts from the state switch, not from
            // construction.
            _sleepBeginTime = DateTime.Now;
        }

        public override StateResult onStateWorking(FiniteStateAutomaton sm) {
            if (DateTime.Now - _sleepBeginTime >= _sleepTime) {
                return StateResult.Terminate;
            } else {
                return StateResult.KeepCurrentState;
            }
        }

        public override string getStateName() {
            // Shows whole seconds only: 1.5 s reads "Sleep 1s".
            return "Sleep " + (int) (_sleepTime.TotalSeconds) + "s";
        }

        public class StateParams {
            public readonly double sleepTime;

            /// <param name="sleepTime">单位为秒</param>
            public StateParams(double sleepTime) {
                this.sleepTime = sleepTime;
            }
        }


    }

}
