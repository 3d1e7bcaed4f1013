/*
 * Guides the player through starting patrol mode by blinking one control at a time. Each expected
 * form callback advances `_currStage`: the patrol button, then the time selector, then the start
 * button, then the OK button of the message box that follows. If the patrol button is disabled, a
 * warning message task is queued and start fails. Closing the remembered confirmation box stops
 * the script, as does the patrol process form appearing. The stop statistic is sent only when that
 * box is closed with OK.
 */
using Gui;
using Logic;

namespace Goto
{
    public class Patrol : ScriptBase
    {
        /// <summary>
        /// Stages advance in declaration order. Each callback acts only when the current stage
        /// matches, so events that arrive out of order change nothing.
        /// </summary>
        private enum Stage
        {
            Unknown,
            WaitShowPatrolStartForm,
            WaitSelectPatrolTime,
            WaitClickStartPatrol,
            WaitCloseInfoMessage,
        }

        private Stage _currStage;
        /// <summary>
        /// Set only when the start button has been clicked, so `onCloseMessageBox` can ignore the
        /// closing of any other box.
        /// </summary>
        private InfoMessageForm _confirmForm;

        protected Patrol(CQuest quest, CQuestStage questStage)
            : base(ScriptType.Patrol, quest, questStage)
        {
        }

        public static Patrol create(CQuest quest, CQuestStage questStage)
        {
            return new Patrol(quest, questStage);
        }

        protected override bool _tryStart()
        {
            var adventurePanel = _session.location.form;
            // Returning false makes `ScriptBase.start` log an error and leaves the script not
            // running, with no start statistic sent.
            if (adventurePanel.patrolModeBtnIsDisabled())
            {
                var infoTask = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
                infoTask.setTitle("MT_Warning");
                infoTask.setText("PMS_PatrolNotAvailable_Quest");
                _session.addTask(infoTask);
                return false;
            }

            _blinkingWidget.beginBlink(adventurePanel.patrolBlinker);
            _currStage = Stage.WaitShowPatrolStartForm;
            return true;
        }

        public override void onShowPatrolStartForm(PatrolModeStartForm form)
        {
            base.onShowPatrolStartForm(form);
            if (_currStage == Stage.WaitShowPatrolStartForm)
            {
                _blinkingWidget.reset();
                _blinkingWidget.beginBlink(form.timeSelectBlinker);
                _currStage = Stage.WaitSelectPatrolTime;
            }
        }

        public override void onPatrolTimeSelected(PatrolModeStartForm form)
        {
            base.onPatrolTimeSelected(form);
            if (_currStage == Stage.WaitSelectPatrolTime)
            {
                _blinkingWidget.reset();
                _blinkingWidget.beginBlink(form.startBlinker);
                _currStage = Stage.WaitClickStartPatrol;
            }
        }

        public override void onShowMessageBox(InfoMessageForm msgBox)
        {
            base.onShowMessageBox(msgBox);
            // Any message box shown while waiting for the start click is taken as the patrol
            // confirmation.
            if (_currStage == Stage.WaitClickStartPatrol)
            {
                _blinkingWidget.reset();
                _confirmForm = msgBox;
                _blinkingWidget.beginBlink(msgBox.getOkButton());
                _currStage = Stage.WaitCloseInfoMessage;
            }
        }

        public override void onCloseMessageBox(InfoMessageForm msgBox, InfoMessageForm.InfoButton button)
        {
            base.onCloseMessageBox(msgBox, button);
            // A close with any button ends the hint. Only OK counts as completed for statistics.
            if (_currStage == Stage.WaitCloseInfoMessage && msgBox == _confirmForm)
            {
                if (button == InfoMessageForm.InfoButton.OK)
                {
                    _sendStatistic(false);
                }
                stop();
            }
        }

        /// <summary>
        /// Stops regardless of the current stage, so reaching the patrol process form by any path
        /// ends the hint.
        /// </summary>
        public override void onShowPatrolProcessForm()
        {
            base.onShowPatrolProcessForm();
            stop();
        }

        /// <summary>
        /// Called by `ScriptBase.stop` before `_clear`, which also resets the blinking widget.
        /// </summary>
        protected override void _onStop()
        {
            _currStage = Stage.Unknown;
            _confirmForm = null;
        }
    }
}
