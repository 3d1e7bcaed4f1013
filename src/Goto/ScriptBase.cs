/*
 * Abstract base for the quest hint scripts. It holds the quest, quest stage and session, owns a
 * `BlinkingWidget` that highlights one control, and declares empty virtual UI callbacks that
 * subclasses override for the events they track. `start` asks the subclass's `_tryStart`; on
 * success it marks the script running and sends a start statistic. `logicFrame` is meant to be
 * called each frame: it counts down the blink timeout, which stops the script when it expires,
 * then calls the overridable `logicQuant`. `stop` runs the subclass's `_onStop` and then clears
 * the quest references and the blink.
 */
using Common.Logger;
using Gui;
using Logic;
using UnityEngine;

namespace Goto
{
    public abstract class ScriptBase
    {
        /// <summary>
        /// Tracks one `IBlinker` at a time. `beginBlink` does not clear the previous widget's flag,
        /// so subclasses call `reset` first when moving the highlight to a new control.
        /// </summary>
        protected class BlinkingWidget
        {
            private IBlinker _blinkedWidget;
            private ScriptBase _script;
            /// <summary>
            /// `float.Epsilon` serves as the "no time left" value; `logicQuant` treats anything at
            /// or below it as expired.
            /// </summary>
            private float _remainBlinkTime = float.Epsilon;

            public BlinkingWidget(ScriptBase script)
            {
                _script = script;
                reset();
            }

            public void beginBlink(IBlinker widget)
            {
                // A null widget only clears the current blink. Subclasses can therefore pass a
                // control that may be missing without checking it first.
                if (widget == null)
                {
                    reset();
                }
                else
                {
                    _blinkedWidget = widget;
                    _blinkedWidget.blinking = true;
                    // The timeout is read again on every `beginBlink`, so each step gets the full
                    // time. For example, a timeout of 10 with frames of 0.5 expires after 20
                    // frames.
                    _remainBlinkTime = GameCore.getSession().baseCoefficients.questHintTimeout;
                }
            }

            public void reset()
            {
                _remainBlinkTime = float.Epsilon;
                if (_blinkedWidget != null)
                {
                    _blinkedWidget.blinking = false;
                    _blinkedWidget = null;
                }
            }

            public void logicQuant(float dTime)
            {
                // The countdown runs only while the widget's blinking flag is true. If other code
                // turns the flag off, the remaining time is kept but does not decrease.
                if (_blinkedWidget != null && _blinkedWidget.blinking)
                {
                    _remainBlinkTime -= dTime;
                    if (_remainBlinkTime <= float.Epsilon)
                    {
                        // The blink is reset before the script is notified, and `onBlinkTimeout`
                        // then stops the whole script.
                        reset();
                        if (_script != null)
                        {
                            _script.onBlinkTimeout();
                        }
                    }
                }
            }

            public bool isEqualWidget(IBlinker widget)
            {
                // Reference comparison; returns true for null only when nothing is blinking.
                return (widget == _blinkedWidget);
            }
        }

        private static readonly Logger _log = Logger.get(typeof(ScriptBase));

        public readonly ScriptType scriptType;

        public bool isRunning
        {
            get { return _bRun; }
        }

        protected CQuestStage _questStage;
        protected CQuest _quest;
        /// <summary>
        /// Set only by `start` when `_tryStart` succeeds, and cleared by `stop`.
        /// </summary>
        private bool _bRun = false;

        protected BlinkingWidget _blinkingWidget;

        protected LogicSession _session;

        protected abstract void _onStop();
        protected abstract bool _tryStart();

        /// <summary>
        /// Invalid arguments are logged but construction still completes. The session is captured
        /// once here and reused by subclasses.
        /// </summary>
        protected ScriptBase(ScriptType scriptType, CQuest quest, CQuestStage questStage)
        {
            if (scriptType == ScriptType.Unknown)
            {
                _log.Error(".ctor(): 'scriptType == Unknown'");
            }
            if (quest == null)
            {
                _log.Error(".ctor(): 'quest' is null");
            }
            if (questStage == null)
            {
                _log.Error(".ctor(): 'questStage' is null");
            }

            // Created before anything else so that subclasses can use `_blinkingWidget` as soon as
            // the base constructor returns.
            _blinkingWidget = new BlinkingWidget(this);

            this.scriptType = scriptType;
            _quest = quest;
            _questStage = questStage;

            _session = GameCore.getSession();
        }

        /// <summary>
        /// `_onStop` runs while `_quest` and `_questStage` are still set. `_clear` then nulls them,
        /// so code that runs after `stop` must not rely on them.
        /// </summary>
        public void stop()
        {
            _bRun = false;
            _onStop();
            _clear();
        }

        public void start()
        {
            // On failure the running flag stays false and no statistic is sent.
            if (_tryStart())
            {
                _bRun = true;
                _sendStatistic(true);
            }
            else
            {
                _log.Error("start(): can't start script for questId={0}, questStageId={1}", _quest.UID, _questStage.uid);
            }
        }

        public void onBlinkTimeout()
        {
            stop();
        }

        /// <summary>
        /// The blink countdown runs first, so a timeout in this frame stops the script before the
        /// subclass's `logicQuant` is called.
        /// </summary>
        public void logicFrame(float dTime)
        {
            if (_blinkingWidget != null)
            {
                _blinkingWidget.logicQuant(dTime);
            }
            logicQuant(dTime);
        }

#region Callbacks
    #region CQuest.Watcher.Callbacks
        /// <summary>
        /// The default declines to start a new script for any counter; subclasses override it to
        /// opt in.
        /// </summary>
        public virtual bool needStartNewScript(CCounter counter)
        {
            return false;
        }
    #endregion
    #region AdventureForm.UpdateListener.Callbacks
        public virtual void onUpdateActorsPanel()
        {
        }
    #endregion
    #region TaskManager.MessageBox.Proxy
        public virtual void onShowMessageBox(InfoMessageForm msgBox)
        {
        }

        public virtual void logicQuant(float dTime)
        {
        }
    #endregion
    #region ActorsPanelWidget.ButtonWatcher
        public virtual void onClickActorButton(uint actorId)
        {
        }
    #endregion
    #region InfoMessageForm.ButtonClickListener
        public virtual void onCloseMessageBox(InfoMessageForm msgBox, InfoMessageForm.InfoButton button)
        {
        }
    #endregion
    #region ArmyListViewWidget.ButtonClickListener
        public virtual void onUpdateSubNodes()
        {
        }
    #endregion
    #region ArmyInfoForm.BattleStartListener
        public virtual void onShowArmyInfoForm(ArmyInfoForm form)
        {
        }

        public virtual void onClickStartBattleArmyInfoForm()
        {
        }
    #endregion
    #region NodeShopForm.Listener
        public virtual void onShowNodeShopForm(NodeShopForm form)
        {
        }

        public virtual void onSelectNodeShopButton()
        {
        }

        public virtual void onSelectNodeShopItem(uint itemId)
        {
        }
    #endregion
    #region UnitCountForm.UnitCountListener
        public virtual void onShowSelectCountDialog(UnitCountForm form)
        {
        }

        public virtual void onCloseSelectCountDialog(bool okClicked)
        {
        }
    #endregion
    #region DungeonFriendsForm.DungeonFriendslistener
        public virtual void onShowDungeonFriendsForm(DungeonFriendsForm form)
        {
        }

        public virtual void onGetFirstInviteDungeonFriend(FriendListItemWidget widget)
        {
        }
    #endregion
    #region ArmyManagerForm.Listener
        public virtual void onShowArmyManagerForm(ArmyManagerForm form)
        {
        }

        public virtual void onShowGraveyardTab(ArmyManagerForm form)
        {
        }

        public virtual void onShowTavernTab(ArmyManagerForm form)
        {
        }

        public virtual void onSelectArmyManagerUnit(ArmyManagerForm form, StoreUnitWidget widget)
        {
        }
    #endregion
    #region UpgradeCreatureForm.Listener
        public virtual void onShowUpgradeCreatureForm(UpgradeCreatureForm form)
        {
        }

        public virtual void onUpgradeCreature(uint creatureId)
        {
        }
    #endregion
    #region SpellbookForm.Listener
        public virtual void onShowSpellbookForm(SpellbookForm form)
        {
        }

        public virtual void onShowUpgradeSpellForm(UpgradeSpellForm form)
        {
        }

        public virtual void onUpgradeSpell()
        {
        }
    #endregion
    #region Invite50FriendsForm.Listener
        public virtual void onClickFriendListItemWidget(Invite50FriendsForm form, FriendListItemWidget widget)
        {
        }

        public virtual void onClickInviteDungeonFriend()
        {
        }
    #endregion
    #region PatrolModeStartForm.Listener
        public virtual void onShowPatrolStartForm(PatrolModeStartForm form)
        {
        }

        public virtual void onPatrolTimeSelected(PatrolModeStartForm form)
        {
        }

        public virtual void onShowPatrolProcessForm()
        {
        }
    #endregion
    #region ArmySelectorForm.Listener
        public virtual void onShowDuelStartForm(ArmySelectorForm form)
        {
        }

        public virtual void onClickStartDuel()
        {
        }
    #endregion
    #region ArakListWidget.Listener
        public virtual void onShowFriendBoard()
        {
        }

        public virtual void onMouseEnterFriendBoardFriend(FriendItemWidget friend)
        {
        }

        public virtual void onClickSendGift()
        {
        }

        public virtual void onClickFriendBoardInvite()
        {
        }
    #endregion
    #region ArmyManagerForm.Listener
        public virtual void onClickResurrectUnitButton()
        {
        }
    #endregion
#endregion Callbacks

        /// <summary>
        /// Resetting the blink turns off the highlight on whatever control was still flashing.
        /// </summary>
        private void _clear()
        {
            _bRun = false;
            _quest = null;
            _questStage = null;
            _blinkingWidget.reset();
        }

        protected void _easingMoveCamera(Vector3 pos, System.Action callback)
        {
            // Without a camera mover the callback is invoked immediately, so the caller's
            // continuation still runs, only without the camera move.
            if (null == _session.location.adventureCameraMove)
            {
                _log.Error("ScriptBase._easingMoveCamera(): AdventureCameraMove not found.");
                if (callback != null)
                {
                    callback();
                }
            }
            else
            {
                _session.location.adventureCameraMove.easingMoveTo(Easing.Type.InOutCubic, pos, callback);
            }
        }

        protected void _sendStatistic(bool state)
        {
            var socialNetworkApi = GameCore.getSocialNetworkApi();
            if (null != socialNetworkApi)
            {
                // true sends a "Start" event and false sends "Stop", both labelled with the script
                // type name. Nothing is sent when no social network API is available.
                string action = state ? "Start" : "Stop";
                socialNetworkApi.SendCustomEventStatisticsJS(action, "TutorialNew", "GotoHelper", scriptType.ToString(), null, null);
            }
        }
    }
}
