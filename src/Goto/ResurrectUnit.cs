/*
 * Walks the player through resurrecting a unit: the army manager button, the graveyard tab, the
 * first unit in the list, the resurrect button, then OK in the count dialog. Each step resets the
 * current blink, highlights the next control and advances `_currStage`; callbacks for other stages
 * are ignored. The script stops early if the graveyard button is disabled or the graveyard list is
 * empty. It also stops if the resurrect button is clicked out of turn. Closing the count dialog
 * ends it, and the stop statistic is sent only on OK.
 */
using Gui;
using Logic;

namespace Goto
{
    public class ResurrectUnit : ScriptBase
    {
        /// <summary>
        /// Declaration order differs from the real flow: `WaitClickResurrectUnitButton` comes
        /// before `WaitShowSelectCountDialog`. Stages are only compared for equality, so the enum
        /// order has no effect.
        /// </summary>
        private enum Stage
        {
            Unknown,
            WaitShowArmyManager,
            WaitShowGraveyardTab,
            WaitSelectUnit,
            WaitShowSelectCountDialog,
            WaitClickResurrectUnitButton,
            WaitCloseSelectCountDialog,
        }

        private Stage _currStage;

        protected ResurrectUnit(CQuest quest, CQuestStage questStage)
            : base(ScriptType.Resurrect, quest, questStage)
        {
        }

        public static ResurrectUnit create(CQuest quest, CQuestStage questStage)
        {
            return new ResurrectUnit(quest, questStage);
        }

        protected override bool _tryStart()
        {
            _blinkingWidget.beginBlink(_session.location.form.armyManagerBlinker);
            _currStage = Stage.WaitShowArmyManager;
            return true;
        }

        public override void onShowArmyManagerForm(ArmyManagerForm form)
        {
            base.onShowArmyManagerForm(form);
            if (_currStage == Stage.WaitShowArmyManager)
            {
                _blinkingWidget.reset();
                // A disabled graveyard button leaves no way to reach dead units, so the hint ends
                // at once.
                if (!form.graveyardBtn.Enabled)
                {
                    stop();
                }
                else if (form.graveyardBtn.Pressed)
                {
                    // The tab is already open, so no tab-show event will come. The stage is set
                    // first so that the direct call to `onShowGraveyardTab` passes its stage
                    // check.
                    _currStage = Stage.WaitShowGraveyardTab;
                    onShowGraveyardTab(form);
                }
                else
                {
                    _blinkingWidget.beginBlink(form.graveyardBtn);
                    _currStage = Stage.WaitShowGraveyardTab;
                }
            }
        }

        public override void onShowGraveyardTab(ArmyManagerForm form)
        {
            base.onShowGraveyardTab(form);
            if (_currStage == Stage.WaitShowGraveyardTab)
            {
                _blinkingWidget.reset();
                // Only the first unit widget is highlighted. An empty list means there is nothing
                // to resurrect, and the script stops.
                var unitWidget = System.Linq.Enumerable.FirstOrDefault(form.unitWidgets);
                if (unitWidget == null)
                {
                    stop();
                }
                else
                {
                    _blinkingWidget.beginBlink(unitWidget);
                    _currStage = Stage.WaitSelectUnit;
                }
            }
        }

        public override void onSelectArmyManagerUnit(ArmyManagerForm form, StoreUnitWidget widget)
        {
            base.onSelectArmyManagerUnit(form, widget);
            // Only a store unit whose offered action is resurrect moves the hint on;
            // other selections keep the unit blinking.
            if (_currStage == Stage.WaitSelectUnit && widget.mode == StoreUnitWidget.Mode.Store
                && form.unitInfoWidget.CurrentActionType == StoreUnitWidget.ActionType.Resurrect)
            {
                _blinkingWidget.reset();
                _blinkingWidget.beginBlink(form.unitInfoWidget.resurrectBlinker);
                _currStage = Stage.WaitClickResurrectUnitButton;
            }
        }

        public override void onClickResurrectUnitButton()
        {
            base.onClickResurrectUnitButton();
            // Unlike the other callbacks, a click outside the expected stage stops the script
            // instead of being ignored.
            if (_currStage == Stage.WaitClickResurrectUnitButton)
            {
                _blinkingWidget.reset();
                // Nothing blinks during this stage; the next highlight waits for the count dialog
                // to appear.
                _currStage = Stage.WaitShowSelectCountDialog;
            }
            else
            {
                stop();
            }
        }

        public override void onShowSelectCountDialog(UnitCountForm form)
        {
            base.onShowSelectCountDialog(form);
            if (_currStage == Stage.WaitShowSelectCountDialog)
            {
                _blinkingWidget.reset();
                _blinkingWidget.beginBlink(form.getOkButton());
                _currStage = Stage.WaitCloseSelectCountDialog;
            }
        }

        public override void onCloseSelectCountDialog(bool okClicked)
        {
            base.onCloseSelectCountDialog(okClicked);
            if (_currStage == Stage.WaitCloseSelectCountDialog)
            {
                // Cancel still stops the script, but only OK counts as completed for statistics.
                if (okClicked)
                {
                    _sendStatistic(false);
                }
                stop();
            }
        }

        protected override void _onStop()
        {
            _currStage = Stage.Unknown;
        }
    }
}
