/*
 * Guides the player through upgrading one creature by blinking one widget at a time and advancing
 * a Stage value as UI callbacks arrive. _tryStart opens the army manager on tab 0 and blinks its
 * button. Showing that form blinks the widget for creatureUpgradeId, and selecting it with the
 * Upgrade action blinks the upgrade button. Showing the upgrade dialog blinks the instructor
 * button, and upgrading that creature sends a statistic and stops. Each handler calls its base
 * first and acts only in its matching stage, so out-of-order events are ignored, and _onStop
 * resets the stage to Unknown.
 */
namespace Goto
{
    using Common;
    using Gui;
    using Logic;
    using System.Linq;

    public class CreatureUpgrade : ScriptBase
    {
        /// <summary>
        /// Unknown until _tryStart runs and again after _onStop; no handler acts in that state.
        /// </summary>
        private Stage _currStage;
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(CreatureUpgrade));

        protected CreatureUpgrade(CQuest quest, CQuestStage questStage) : base(ScriptType.CreatureUpgrade, quest, questStage)
        {
        }

        public static CreatureUpgrade create(CQuest quest, CQuestStage questStage)
        {
            return new CreatureUpgrade(quest, questStage);
        }

        public override void onSelectArmyManagerUnit(ArmyManagerForm form, StoreUnitWidget widget)
        {
            base.onSelectArmyManagerUnit(form, widget);
            // All three must hold: the right stage, the guided creature and the Upgrade action, so
            // selecting it under another action leaves the guide waiting.
            if ((this._currStage == Stage.WaitSelectCreature) && ((widget.creatureUid == Consts.creatureUpgradeId) && (form.unitInfoWidget.CurrentActionType == StoreUnitWidget.ActionType.Upgrade)))
            {
                this._blinkingWidget.reset();
                this._blinkingWidget.beginBlink(form.unitInfoWidget.upgradeBlinker);
                this._currStage = Stage.WaitShowUpgradeCreatureDialog;
            }
            // Runs after the check above, so once waiting for the upgrade dialog, picking another
            // creature or switching to another action than Upgrade ends the guide.
            if ((this._currStage == Stage.WaitShowUpgradeCreatureDialog) && ((widget.creatureUid != Consts.creatureUpgradeId) || (form.unitInfoWidget.CurrentActionType != StoreUnitWidget.ActionType.Upgrade)))
            {
                this.stop();
            }
        }

        public override void onShowArmyManagerForm(ArmyManagerForm form)
        {
            base.onShowArmyManagerForm(form);
            if (this._currStage == Stage.WaitShowArmyManager)
            {
                this._blinkingWidget.reset();
                // FirstOrDefault gives null when no listed unit has the guided id.
                StoreUnitWidget widget = form.unitWidgets.FirstOrDefault<StoreUnitWidget>(unitWidget => unitWidget.creatureUid == Consts.creatureUpgradeId);
                if (widget == null)
                {
                    _log.Error("Goto.CreatureUpgrade: creature widget did not found, creature id = {0}", new object[] { Consts.creatureUpgradeId });
                    // Without the widget there is nothing to blink next, so the guide ends.
                    this.stop();
                }
                else
                {
                    this._blinkingWidget.beginBlink(widget);
                    this._currStage = Stage.WaitSelectCreature;
                }
            }
        }

        public override void onShowUpgradeCreatureForm(UpgradeCreatureForm form)
        {
            base.onShowUpgradeCreatureForm(form);
            if (this._currStage == Stage.WaitShowUpgradeCreatureDialog)
            {
                this._blinkingWidget.reset();
                this._blinkingWidget.beginBlink(form.instructorLeftWidget.button);
                this._currStage = Stage.WaitUpgradeCreature;
            }
        }

        public override void onUpgradeCreature(uint creatureId)
        {
            base.onUpgradeCreature(creatureId);
            // Upgrades of other creatures, or upgrades before the dialog step, do not finish the
            // guide.
            if ((this._currStage == Stage.WaitUpgradeCreature) && (creatureId == Consts.creatureUpgradeId))
            {
                this._sendStatistic(false);
                this.stop();
            }
        }

        protected override void _onStop()
        {
            this._currStage = Stage.Unknown;
        }

        protected override bool _tryStart()
        {
            ArmyManagerForm.selectTabForNextShow(0);
            this._blinkingWidget.beginBlink(this._session.location.form.armyManagerBlinker);
            this._currStage = Stage.WaitShowArmyManager;
            // Start is never refused here.
            return true;
        }

        private enum Stage
        {
            Unknown,
            WaitShowArmyManager,
            WaitSelectCreature,
            WaitShowUpgradeCreatureDialog,
            WaitUpgradeCreature
        }
    }
}
