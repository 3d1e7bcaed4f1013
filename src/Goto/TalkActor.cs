/*
 * Points the player at a quest actor's button in the actors panel and ends when that button is
 * clicked. `create` looks the actor up by id in the session and returns null if it is not found.
 * `_tryStart` blinks the actor's slot immediately if the panel already shows it. Otherwise the
 * script waits and retries on each actors panel update. Once blinking, a click on that actor's
 * button stops the script.
 */
using Common.Logger;
using Gui;
using Logic;

namespace Goto
{
    public class TalkActor : ScriptBase
    {
        private enum Stage
        {
            Unknown,
            WaitUpdateActorsPanel,
            WaitClickActorButton,
        }

        private static readonly Logger _log = Logger.get(typeof(TalkActor));

        private Stage _currStage;
        /// <summary>
        /// Resolved once in `create` and cleared by `_onStop`; the callbacks compare clicks against
        /// its uid.
        /// </summary>
        private CActor _targetActor;

        protected TalkActor(CQuest quest, CQuestStage questStage, CActor actor)
            : base(ScriptType.TalkActor, quest, questStage)
        {
            _targetActor = actor;
            _currStage = Stage.Unknown;
        }

        public static TalkActor create(CQuest quest, CQuestStage questStage, uint actorId)
        {
            var session = GameCore.getSession();
            var actor = session.actorsContainer.getActor(actorId);
            if (actor == null)
            {
                _log.Error("TalkActor.create(): Can't find actorId={0} for questId={1}, questStageId={2}", actorId, quest.UID, questStage.uid);
                return null;
            }

            var ta = new TalkActor(quest, questStage, actor);
            return ta;
        }

        protected override void _onStop()
        {
            _targetActor = null;
            _currStage = Stage.Unknown;
        }

        protected override bool _tryStart()
        {
            ActorsPanelWidget.ActorSlot slot = null;

            // Starting always succeeds, even when the actor is not yet in the panel; the script
            // then waits for `onUpdateActorsPanel`.
            if (_getActorSlotInActorsPanel(_targetActor.uid, out slot))
            {
                _onGetTargetActor(slot);
            }
            else
            {
                _currStage = Stage.WaitUpdateActorsPanel;
            }
            return true;
        }

        public override void onUpdateActorsPanel()
        {
            base.onUpdateActorsPanel();
            if (_currStage == Stage.WaitUpdateActorsPanel)
            {
                ActorsPanelWidget.ActorSlot slot = null;
                // If the actor is still missing, the stage stays unchanged and the next panel
                // update tries again.
                if (_getActorSlotInActorsPanel(_targetActor.uid, out slot))
                {
                    _onGetTargetActor(slot);
                }
            }
        }

        public override void onClickActorButton(uint actorId)
        {
            base.onClickActorButton(actorId);
            // Clicks on other actors, or clicks made before the button blinks, are ignored.
            if (_currStage == Stage.WaitClickActorButton && actorId == _targetActor.uid)
            {
                stop();
            }
        }

        private static bool _getActorSlotInActorsPanel(uint actorId, out ActorsPanelWidget.ActorSlot slot)
        {
            slot = null;

            var actorsPanelWidget = ActorsPanelWidget.currentActorsPanelWidget;
            if (actorsPanelWidget != null)
            {
                slot = actorsPanelWidget.findSlotByActorId(actorId);
            }
            // Returns false both when no actors panel exists and when the panel has no slot for
            // this actor.
            return (null != slot);
        }

        private void _onGetTargetActor(ActorsPanelWidget.ActorSlot slot)
        {
            _blinkingWidget.beginBlink(slot.actorWidget.actorButton);
            _currStage = Stage.WaitClickActorButton;
        }
    }
}
