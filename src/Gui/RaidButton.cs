/*
 * Keeps a raid button's enabled state and tooltip in step with the player's level, movement,
 * battle wait and rating penalty timer. tryUpdateState throttles updateState to every 0.33
 * seconds; updateState picks a state and _setState enables the button only for Enable. Tooltip
 * texts are prepared in the constructor and indexed by the State enum.
 */
namespace Gui
{
    using Logic;

    using System;

    public class RaidButton
        {
            const float _updateQuant = 0.33f;

            /// <summary>
            /// Starts at MAXVAL so the first update applies a real state.
            /// </summary>
            State _currSate = State.MAXVAL;
            ButtonWidget _button;
            uint _minLevel;
            LogicSession _session;
            string[] _tooltipTexts;
            /// <summary>
            /// Starts at Epsilon so the first tryUpdateState with a non-negative delta runs
            /// updateState at once.
            /// </summary>
            float _remainUpdateTime = float.Epsilon;

            public RaidButton(ButtonWidget widget, string platformSuffics)
            {
                _button = widget;
                _session = GameCore.getSession();
                _minLevel = _session.baseCoefficients.aPvPStartLevel;
                // Sized for the three real states; MAXVAL has no text.
                _tooltipTexts = new string[3];

                string tooltipText = "AP_Raid_Tooltip_Disable_" + platformSuffics;
                tooltipText = Common.TextManager.Singleton.ParseAndFormat(tooltipText, _minLevel);
                _tooltipTexts[(int)State.DidableByLevel] = tooltipText;

                // Stored as a text id rather than text; the countdown is formatted into it on each
                // update.
                _tooltipTexts[(int)State.DisableByPenalty] = "AS_StartBattlePVPTip_Locked"; // state text applied in update

                tooltipText = Common.TextManager.Singleton.GetText("AP_Raid_Tooltip_" + platformSuffics);
                _tooltipTexts[(int)State.Enable] = tooltipText;
            }

            public bool buttonEnabled { get { return _button.Enabled; } }

            public bool isButton(ButtonWidget widget) { return widget == _button; }

            public void tryUpdateState(float dTime)
            {
                _remainUpdateTime -= dTime;
                if (_remainUpdateTime <= float.Epsilon)
                    updateState();
            }

            public void updateState()
            {
                _remainUpdateTime = _updateQuant;
                // Besides the level, the button also needs the player not moving and not waiting
                // for a battle to start.
                bool isPlayerLevelSuitable = !Location.instance.isMoving && !_session.waitingForStartBattle && _session.playerData.description.level >= _minLevel;
                if (isPlayerLevelSuitable)
                {
                    TimeSpan timeRemain = Helper.getTimeRemainToAccessRaitingAsyncPvp(_session, true);

                    // The penalty branch runs on every update so the remaining time in the tooltip
                    // stays current; the other branches act only when the state changes.
                    if (timeRemain > TimeSpan.Zero)
                    {
                        State currState = State.DisableByPenalty;
                        _button.ToolTip.TextId = _tooltipTexts[(int)currState];
                        _button.ToolTip.Format(Common.TimeFormat.round(timeRemain));
                        _setState(currState);
                    }
                    else if (_currSate != State.Enable)
                    {
                        State currState = State.Enable;
                        _button.ToolTip.Text = _tooltipTexts[(int)currState];
                        _setState(currState);
                    }
                }
                else if (_currSate != State.DidableByLevel)
                {
                    State currState = State.DidableByLevel;
                    _button.ToolTip.Text = _tooltipTexts[(int)currState];
                    _setState(currState);
                }
            }

            private void _setState(State state)
            {
                _currSate = state;
                _button.Enabled = State.Enable == state;
            }

            private enum State
            {
                DidableByLevel,
                DisableByPenalty,
                Enable,
                MAXVAL,
            }
        }
}
