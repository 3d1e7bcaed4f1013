/*
 * Drives the shared part of kill-type guidance. It finds an army widget on the current location
 * that belongs to the quest, blinks its button and eases the camera to it. It then waits for the
 * army info form of the target army, blinks its start-battle button, and finishes when battle
 * starts. The private Stage field moves through WaitShowArmyNodeWidget, WaitMoveCamera,
 * WaitShowArmyInfoForm and WaitClickStartBattle, advanced by the ScriptBase event overrides.
 * Subclasses decide which widget counts through _checkWidget and may replace the finishing step
 * via _onFinishedScript.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Logic;
using Common;
using Common.Logger;
using Gui;

namespace Goto
{
    /// <summary>
    /// Идем в любую локацию, атакуем некоторую армию.
    /// </summary>
    public abstract class KillSomeone : ScriptBase
    {
        static readonly private Logger _log = Logger.get(typeof(KillSomeone));

        /// <summary>
        /// Номера этапов сценария
        /// </summary>        
        private enum Stage
        {
            Unknown = 0,
            WaitShowArmyNodeWidget,
            WaitMoveCamera,
            WaitShowArmyInfoForm,
            WaitClickStartBattle,            
        }

        private Stage _currStage = Stage.Unknown;

        /// <summary>
        /// Target army, compared with the army info form's id; reset to uint.MaxValue on stop.
        /// </summary>
        protected uint _armyId = uint.MaxValue;

        /// <summary>
        /// armyId == uint.MaxValue для отсутствия привязки к конкретной армии
        /// </summary>
        protected KillSomeone(ScriptType scriptType, Logic.CQuest quest, Logic.CQuestStage questStage, uint armyId) :
            base(scriptType, quest, questStage)
        {
            _currStage = Stage.Unknown;
            _armyId = armyId;
        }

        /// <summary>
        /// Clears the stage and target so a stopped instance keeps neither.
        /// </summary>
        protected override void _onStop()
        {
            _currStage = Stage.Unknown;
            _armyId = uint.MaxValue;
        }

        /// <summary>
        /// Fails only when there is no current node. Otherwise it either waits for the widget to
        /// appear or acts on it at once.
        /// </summary>
        protected override bool _tryStart()
        {
            NodeDescription node = _session.location.currentNode;
            if (node == null)
            {
                return false;
            }

            ArmyNodeWidget armyNodeW = _findArmyNodeWidget();
            if (armyNodeW == null)
            {
                _currStage = Stage.WaitShowArmyNodeWidget;
                return true;
            }
            else
            {
                _onFoundArmyNodeWidget(armyNodeW);
            }

            return true;
        }

        /// <summary>
        /// Stops the script if the army button is hidden. When the widget is found again while the
        /// camera is still moving, only the blink is renewed and the easing is not restarted.
        /// </summary>
        private void _onFoundArmyNodeWidget(ArmyNodeWidget anw)
        {
            _blinkingWidget.reset();

            ButtonWidget btn = anw.getArmyButton();
            if (btn.Visible == true)
            {
                _blinkingWidget.beginBlink(btn);

                if (_currStage != Stage.WaitMoveCamera)
                {
                    _beginMoveCameraToWidget(anw);
                }
            }
            else
            {
                stop();
            }
        }
        
        private void _beginMoveCameraToWidget(ArmyNodeWidget widget)
        {
            _currStage = Stage.WaitMoveCamera;
            // The stage advances to WaitShowArmyInfoForm only in the easing completion callback.
            // Until then, sub-node updates can still re-find the widget.
            this._easingMoveCamera(widget.ObjectTransform.position, () =>
            {
                _currStage = Stage.WaitShowArmyInfoForm;                
            });
        }

        public override void onShowArmyInfoForm(ArmyInfoForm form)
        {
            base.onShowArmyInfoForm(form);

            // Ignores forms for other armies, and forms that appear before the camera has
            // finished. A missing or hidden start button stops the script.
            if (_currStage == Stage.WaitShowArmyInfoForm && form.getArmyId() == _armyId)
            {
                _blinkingWidget.reset();
                ButtonWidget btn = form.getStartBattleButton();
                if (btn != null && btn.Visible == true)
                {
                    _blinkingWidget.beginBlink(btn);
                    _currStage = Stage.WaitClickStartBattle;
                    return;
                }                    

                stop();
            }
        }

        public override void onClickStartBattleArmyInfoForm()
        {
            base.onClickStartBattleArmyInfoForm();

            // Runs whatever the current stage is.
            _onFinishedScript();
        }

        public override void onUpdateSubNodes()
        {
            base.onUpdateSubNodes();
        
            // Searches again only while the widget is still being sought or approached; later
            // stages ignore sub-node updates.
            if (_currStage == Stage.WaitShowArmyNodeWidget || _currStage == Stage.WaitMoveCamera)
            {
                ArmyNodeWidget nw = _findArmyNodeWidget();
                if (nw != null)
                {
                    _onFoundArmyNodeWidget(nw);
                }
            }
        }

        protected virtual void _onFinishedScript()
        {
            _sendStatistic(false);
            stop();
        }

        /// <summary>
        /// _predicate filters the location's sub-nodes first, then the subclass's _checkWidget
        /// chooses among them. The first match in enumeration order wins.
        /// </summary>
        protected ArmyNodeWidget _findArmyNodeWidget()
        {
            IEnumerable<SubNodeBehaviour> snbs = _session.location.getSubNodes(_predicate);
            foreach (SubNodeBehaviour snb in snbs)
            {
                ArmyNodeWidget anw = (ArmyNodeWidget)snb.widget;
                if (_checkWidget(anw) == true)
                {
                    return anw;
                }
            }

            return null;
        }

        /// <summary>
        /// Accepts only visible army widgets whose cooldown has ended (cooldownEnd not after
        /// serverTime) and whose army lists this quest's UID. Any missing piece of data rejects the
        /// widget.
        /// </summary>
        private bool _predicate(SubNodeBehaviour snb)
        {
            bool ok = false;
            if (null == snb || null == snb.widget || false == (snb.widget is ArmyNodeWidget))
            {
                return false;
            }

            ArmyNodeWidget anw = (ArmyNodeWidget)snb.widget;
            
            if (anw == null || anw.data == null || anw.data.armyDesc == null)
            {
                return false;
            }

            if (anw.Visible == false || anw.data.cooldownEnd > _session.serverTime)
            {
                return false;
            }

            if (anw.data.armyDesc.army == null || anw.data.armyDesc.army.quests == null)
            {
                return false;
            }

            ok = (anw.data.armyDesc.army.quests.IndexOf(_quest.UID) >= 0);              
            return ok;
        }

        protected abstract bool _checkWidget(ArmyNodeWidget anw);
    }
}
