using System;

namespace Shared.FSA {
    /// <summary>
    /// FiniteStateMachine Base Class
    /// </summary>
    public class FiniteStateAutomaton
    {

        /// <summary>
        /// 初始化状态机
        /// </summary>
        /// <param name="setOwner">FSA 所有者/类</param>
        public FiniteStateAutomaton(object setOwner)
        {
            owner = setOwner;
        }

        private static readonly Common.Logger.Logger _logger = Common.Logger.Logger.get(typeof(FiniteStateAutomaton));

        public object owner { get; private set; }

        /// <summary>
        /// 是否已经运行过
        /// </summary>
        public bool isWasRun { get; private set; }

        private StateBase _curState = null;
        /// <summary>
        /// 当前状态
        /// </summary>
        public StateBase curState
        {
            get { return _curState; }
            set { _curState = value; }
        }

        /// <summary>
        /// 消息是否完成
        /// </summary>
        public bool isFinished { get { return isWasRun && null == _curState; } }

        /// <summary>
        /// 改变状态
        /// 只允许用作 内外部 强制干预改变状态
        /// </summary>
        /// <param name="state">新的进入状态</param>
        public void setState(StateBase state)
        {
            // Callback order is fixed. The old state's onStateFinishing and the new state's
            // onStateStarting both run while curState still points at the old state. After the
            // swap, the old state's onStateFinished and the new state's onStateStarted see the new
            // state as current. isWasRun is set first, so even setState(null) on a fresh machine
            // makes isFinished true.
            isWasRun = true;
            if (_curState != null) {
                _curState.onStateFinishing(this);
            }
            if (state != null) {
                state.onStateStarting(this);
            }
            StateBase oldState = _curState;
            _curState = state;
            if (oldState != null) {
                oldState.onStateFinished(this);
                oldState = null;
            }
            if (_curState != null) {
                _curState.onStateStarted(this);
            }
        }

        /// <summary>
        /// 使用状态
        /// 使当前状态工作
        /// </summary>
        public void step()
        {
            // Once the current state is null, step does nothing, so it can be called after the
            // machine has finished.
            if (_curState != null) {
                StateResult result = _curState.onStateWorking(this);
                _passCodeReturned(result);
            }
        }

        /// <summary>
        /// Get current state name
        /// </summary>
        /// <returns></returns>
        public string getStateString()
        {
            if (_curState != null) {
                return _curState.getStateName();
            }

            // Returns null when no state is running, including after the machine has finished.
            return null;
        }

        private bool _checkErrorReturned(StateBase state, StateResult result)
        {
            if (result.returnCode == StateResult.Code.InternalError) {
                _logger.Error("State internal error");
                // A null state gets only the generic line. Otherwise the named line is written as
                // well.
                if (state != null) {
                    _logger.Error("State '{0}' internal error", state.getStateName());
                }
                return true;
            }
            return false;
        }

        private void _passCodeReturned(StateResult result)
        {
            // An InternalError result is logged and then ends the machine the same way Terminate
            // does. KeepCurrentState and InvalidStateId leave the current state in place.
            if (!_checkErrorReturned(_curState, result)) {
                if (result.returnCode == StateResult.Code.Terminate) {
                    setState(null);
                } else if (result.returnCode == StateResult.Code.RunNewState) {
                    StateBase state = result.runNewState;
                    // Params are applied before setState so that onStateStarting and
                    // onStateStarted already see them. A RunNewState result with a null state and
                    // no params ends the machine like Terminate.
                    if (result.newStateParams != null) {
                        state.initParams(result.newStateParams);
                    }
                    setState(state);
                }
            } else {
                setState(null);
            }
        }
    }

    /// <summary>
    /// state 基类, 封闭状态的生命周期
    /// </summary>
    public abstract class StateBase
    {

        /// <summary>
        /// 状态工作, 每次Step都会调用自己的状态工作, 而不会调用状态的生命周期函数
        /// </summary>
        /// <param name="fsa"></param>
        /// <returns></returns>
        public abstract StateResult onStateWorking(FiniteStateAutomaton fsa);

        /// <summary>
        /// 取得状态的显示名字
        /// </summary>
        /// <returns></returns>
        public abstract string getStateName();


        protected StateBase() { }

        /// <summary>
        /// 初始化状态的参数, Required需要手动调用 
        /// 可选的
        /// </summary>
        /// <param name="stateParams"></param>
        public virtual void initParams(System.Object stateParams) { }

        /// <summary>
        /// 状态开始时回调 可选的
        /// </summary>
        public virtual void onStateStarting(FiniteStateAutomaton fsa) { }

        /// <summary>
        /// 状态开始时回调 可选的
        /// </summary>
        public virtual void onStateStarted(FiniteStateAutomaton fsa) { }

        /// <summary>
        /// 状态结束之前回调 可选的
        /// </summary>
        public virtual void onStateFinishing(FiniteStateAutomaton fsa) { }

        /// <summary>
        /// 状态结束时回调 可选的
        /// </summary>
        public virtual void onStateFinished(FiniteStateAutomaton fsa) { }

        /// <summary>
        /// 状态切走时回调 可选的
        /// </summary>
        public virtual void onStateSuspended(FiniteStateAutomaton fsa) { }

        /// <summary>
        /// 状态被切回时回调 可选的
        /// </summary>
        public virtual void onStateResumed(FiniteStateAutomaton fsa) { }


    }

    /// <summary>
    /// 状态的Step的返回
    /// </summary>
    public struct StateResult
    {
        public enum Code
        {
            InvalidStateId = -1,

            /// <summary>
            /// 状态内部错误
            /// </summary>
            InternalError = 0,

            /// <summary>
            /// 保持当前Step
            /// </summary>
            KeepCurrentState = 1,

            /// <summary>
            /// 状态正常结束
            /// </summary>
            Terminate = 2,

            /// <summary>
            /// 下一个状态
            /// 取得下一个状态ID
            /// </summary>
            RunNewState = 3
        }

        /// <summary>
        /// These are safe to share because the struct is copied on every return.
        /// </summary>
        public static readonly StateResult Terminate = new StateResult(Code.Terminate);
        public static readonly StateResult KeepCurrentState = new StateResult(Code.KeepCurrentState);

        /// <summary>
        /// Step处理结果
        /// </summary>
        public Code returnCode;

        /// <summary>
        /// 转入的新状态
        /// </summary>
        public StateBase runNewState;

        /// <summary>
        /// 转入新状态的参数
        /// </summary>
        public object newStateParams;

        /// <summary>
        /// 克隆
        /// </summary>
        /// <param name="rhs"></param>
        public StateResult(StateResult rhs)
        {
            // MemberwiseClone makes a shallow copy, so runNewState and newStateParams refer to the
            // same objects as in rhs.
            this = (StateResult) rhs.MemberwiseClone();
        }

        /// <summary>
        /// 构造简单的 结束状态 和 保持当前状态 的状态转换
        /// </summary>
        /// <param name="_returnCode"></param>
        public StateResult(Code _returnCode)
        {
            // A bare code cannot carry a target state, so RunNewState is rejected here. The other
            // constructors do not check the code.
            if (_returnCode == Code.RunNewState) {
                throw new ArgumentException();
            }
            returnCode = _returnCode;
            runNewState = null;
            newStateParams = null;
        }

        /// <summary>
        /// 构造 切换到新的状态 状态转换
        /// </summary>
        /// <param name="runNewState"></param>
        public StateResult(Code _returnCode, StateBase runNewState)
        {
            returnCode = _returnCode;
            this.runNewState = runNewState;
            newStateParams = null;
        }

        /// <summary>
        /// 构造 切换到新的状态 状态转换
        /// </summary>
        /// <param name="runNewState"></param>
        public StateResult(Code _returnCode, StateBase runNewState, object _newStateParams)
        {
            returnCode = _returnCode;
            this.runNewState = runNewState;
            newStateParams = _newStateParams;
        }
    }

}
