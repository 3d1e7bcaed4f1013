/*
 * Guides the player into a duel: _tryStart blinks the adventure panel's duel button, showing the
 * duel start form moves the blink to its start button, and clicking start sends a statistic and
 * stops the guide. When the duel button is disabled, start is refused and a warning message task
 * is queued instead. Stage gates each handler, and _onStop resets it to Unknown.
 */
namespace Goto
{
    using Gui;
    using Logic;

    public class Duel : ScriptBase
    {
        private Stage _currStage;

        /// <summary>
        /// Registers under ScriptType.PvpTotalBattles.
        /// </summary>
        protected Duel(CQuest quest, CQuestStage questStage) : base(ScriptType.PvpTotalBattles, quest, questStage)
        {
        }

        public static Duel create(CQuest quest, CQuestStage questStage)
        {
            return new Duel(quest, questStage);
        }

        public override void onClickStartDuel()
        {
            base.onClickStartDuel();
            // Only counts once the start form was shown.
            if (this._currStage == Stage.WaitClickStartDuel)
            {
                this._sendStatistic(false);
                this.stop();
            }
        }

        public override void onShowDuelStartForm(ArmySelectorForm form)
        {
            base.onShowDuelStartForm(form);
            if (this._currStage == Stage.WaitShowDuelStartForm)
            {
                this._blinkingWidget.reset();
                this._blinkingWidget.beginBlink(form.startBlinker);
                this._currStage = Stage.WaitClickStartDuel;
            }
        }

        protected override void _onStop()
        {
            this._currStage = Stage.Unknown;
        }

        protected override bool _tryStart()
        {
            AdventurePanel form = this._session.location.form;
            // Returning false reports the start as refused, after queuing an OK-only warning built
            // from the two localization keys.
            if (form.duelBtnIsDisabled())
            {
                InfoMessageTask task = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
                task.setTitle("MT_Warning");
                task.setText("AP_DuelNotAvailable_Quest");
                this._session.addTask(task);
                return false;
            }
            this._blinkingWidget.beginBlink(form.duelBlinker);
            this._currStage = Stage.WaitShowDuelStartForm;
            return true;
        }

        private enum Stage
        {
            Unknown,
            WaitShowDuelStartForm,
            WaitClickStartDuel
        }
    }
}
