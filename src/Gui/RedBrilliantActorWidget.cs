/*
 * Shows a countdown for the player's ruby item on an actor panel and opens `RedBrilliantForm` when
 * a child button is clicked. About once a second, `OnUpdate` recomputes the remaining time from
 * the session's ruby info and server time, and refreshes the `isPresent` flag. Once that flag is
 * false, it walks up its parents to the first `ActorsPanelWidget` and asks it to rebuild its
 * actors.
 */
using System;
using UnityEngine;
using Common;

namespace Gui
{
    public class RedBrilliantActorWidget : ActorWidget
    {
        public const string TypeName = "RedBrilliantActor";
        private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof (RedBrilliantActorWidget));

        [BindWidget("timeLeft")]
        protected RichTextWidget _timeLeft = null;
        protected SharedTypes.RubyInfo _rubyInfo = null;
        /// <summary>
        /// Remaining ruby life; starts from the constructor's `RubyInfo` and is later refreshed
        /// from the session's player data.
        /// </summary>
        protected TimeSpan _timer = TimeSpan.MinValue;
        /// <summary>
        /// Seconds since the last refresh; reset to zero after each refresh.
        /// </summary>
        private float timeCounter = 0.0f;
        /// <summary>
        /// Stays true while the ruby is present; once it is false, the per-second refresh stops and
        /// the panel rebuild runs.
        /// </summary>
        private bool bActivated = true;

        public RedBrilliantActorWidget(SharedTypes.RubyInfo actorData)
            : base()
        {
            _rubyInfo = actorData;
            _timer = _rubyInfo.getRemainLifeTime(GameCore.getSession().serverTime);
            // `Reset` is called here only for this exact type, not for subclasses.
            if (this.GetType() == typeof(RedBrilliantActorWidget))
                Reset();
        }

        public override string GetTypeName()
        {
            return RedBrilliantActorWidget.TypeName;
        }

        public override void update()
        {
            
        }

        public override void OnBindWidget(Widget theChild)
        {
            base.OnBindWidget(theChild);

            // Every `ButtonWidget` child bound to this widget opens the form on a click; other
            // button events are ignored.
            if (theChild is ButtonWidget)
            {
                ButtonWidget btn = theChild as ButtonWidget;
                btn.Listener += (ButtonWidget theWidget, ButtonEvent theEvent, object theParam) =>
                {
                    if (theEvent == ButtonEvent.Click)
                    {
                        RedBrilliantForm.show();
                    }
                };
            }
        }


        protected override void initialize()
        {
        }


        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);
            timeCounter += theDelta;
            // Refreshes only after more than one second has built up, not every frame.
            if (bActivated && timeCounter > 1.0f)
            {
                Logic.LogicSession session = GameCore.getSession();
                _timer = session.playerData.description.rubyInfo.getRemainLifeTime(session.serverTime);
                if (_timer.Ticks > 0)
                    _timeLeft.Text = String.Format("{0:HH:mm:ss}", new DateTime(_timer.Ticks));
                timeCounter = 0.0f;
                bActivated = session.playerData.description.rubyInfo.isPresent(GameCore.getSession().serverTime);
            }
            //refresh
            if (!bActivated)
            {
                Widget parent = this;
                while (parent != null)
                {
                    // Stops at the nearest `ActorsPanelWidget` ancestor; if there is none, nothing
                    // is refreshed.
                    if (parent as ActorsPanelWidget != null)
                    {
                        (parent as ActorsPanelWidget).setActors();
                        break;
                    }
                    parent = parent.Parent;
                }
            }
        }

        /// <summary>
        /// Actor data with neutral defaults: uid 0, invalid quest type and state, no cooldown, and
        /// `nodeId` set to `uint.MaxValue`.
        /// </summary>
        public class RedBrilliantActorData : ActorWidget.Data
        {
            public RedBrilliantActorData()
            {
                this.actorUid = 0;
                this.questType = ActorWidget.Data.QuestType.Invalid;
                this.questState = ActorWidget.Data.QuestState.Invalid;
                this.cooldown = 0;
                this.nodeId = uint.MaxValue;
            }
        }
    }
}
