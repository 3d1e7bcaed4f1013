/*
 * Drives the creature upgrade window. init loads an ArmyUnit description into an info widget and
 * two instructor panels. A click on an instructor's button starts either a premium upgrade through
 * a trade task or a normal upgrade through a server request. Progress is tracked by four static
 * wait flags that outlive the form instance; while any of them is set, clicks are ignored and
 * buttons are disabled. An upgrade answer ends in _processUpgradeVisual, which shows the result
 * and then reloads the creature description and calls init again.
 */
using Common;
using Common.Logger;
using Geom2d;
using SharedTypes;
using DataStructs.UpgradeUnit;
using Loot;
using Logic;

namespace Gui
{
    /// <summary>
    /// Класс окна улучшения крипов
    /// </summary>
    public class UpgradeCreatureForm : Form
    {
        /// <summary>
        /// Name used to activate the form through Manager in show, and returned by GetTypeName.
        /// </summary>
        public const string TypeName = "UpgradeCreatureForm";

        /// <summary>
        /// Seconds a failed result stays on screen; OnUpdate counts _remainTimeShowUpgradeResult
        /// down from this value.
        /// </summary>
        public const float timeShowUpgradeResult = 2f;

        #region Проперти
        private static readonly Logger _log = Logger.@get(typeof(UpgradeCreatureForm));

        /// <summary>
        /// Set just before a trade task or server request is issued and cleared when its answer
        /// arrives.
        /// </summary>
        private static bool _waitCompleteUpdateRequest = false;
        /// <summary>
        /// Set when the server reported success but the hero description does not yet carry the new
        /// level; onUpdateHeroDescription clears it.
        /// </summary>
        private static bool _waitUpdateHeroDescription = false;
        /// <summary>
        /// Set while a failed result is shown; OnUpdate clears it when the countdown ends.
        /// </summary>
        private static bool _waitShowUpgradeResultFail = false;
        /// <summary>
        /// Set while a successful result is shown; cleared in the crown scroll completion callback.
        /// </summary>
        private static bool _waitShowUpgradeResultSuccess = false;

        /// <summary>
        /// True while any stage of an upgrade is pending. OnButtonEvent drops clicks and
        /// updateButtonsState disables every button while it holds.
        /// </summary>
        public static bool waitCompleteUpgradeOperation
        {
            get
            {
                return UpgradeCreatureForm._waitCompleteUpdateRequest ||
                       UpgradeCreatureForm._waitUpdateHeroDescription ||
                       UpgradeCreatureForm._waitShowUpgradeResultFail ||
                       UpgradeCreatureForm._waitShowUpgradeResultSuccess;
            }
        }

        /// <summary>
        /// Assigned by show and cleared in OnDeactivate, so isShown tells whether the window is
        /// open.
        /// </summary>
        public static UpgradeCreatureForm theForm { get; private set; }

        public static bool isShown
        {
            get
            {
                return null != theForm;
            }
        }

        public UpgradeCreatureInstructorWidget instructorLeftWidget
        {
            get { return _instructorLeftWidget; }
        }

        #endregion

        #region Bind Widget

        [Widget.BindWidget("globalCloseBtn")]
        private ButtonWidget _closeButtonWidget;

        [Widget.BindWidget("name_instructor_left")]
        protected RichTextWidget _instructorNameLeftWidget;

        [Widget.BindWidget("instructor_left")]
        private UpgradeCreatureInstructorWidget _instructorLeftWidget;

        [Widget.BindWidget("info")]
        private UpgradeCreatureInfoWidget _infoWidget;

        [Widget.BindWidget("name_instructor_right")]
        protected RichTextWidget _instructorNameRightWidget;

        [Widget.BindWidget("instructor_right")]
        private UpgradeCreatureInstructorWidget _instructorRightWidget;

        #endregion

        #region Variables

        /// <summary>
        /// Description of the creature being upgraded. It is null until init runs and is replaced
        /// with fresh data after each upgrade result.
        /// </summary>
        private DataStructs.ArmyUnit _creatureDesc;

        /// <summary>
        /// Last seen value of waitCompleteUpgradeOperation, kept so OnUpdate reacts only when that
        /// value changes.
        /// </summary>
        private bool _prevWaitState;
        private float _remainTimeShowUpgradeResult = float.Epsilon;
        #endregion

        #region Methods

        public UpgradeCreatureForm()
        {
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        /// <summary>
        /// The subscription made here is removed in OnDeactivate with the same handler, so a closed
        /// form stops receiving hero updates.
        /// </summary>
        public override void OnActivate()
        {
            base.OnActivate();

            // подпишемся на события
            GameCore.getSession().heroDescUpdated += this.onUpdateHeroDescription;
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();

            // отпишемся от событий
            GameCore.getSession().heroDescUpdated -= this.onUpdateHeroDescription;

            // Clearing the static reference makes isShown false, so a later hide does not
            // deactivate this form again.
            UpgradeCreatureForm.theForm = null;
        }

        //-------------------------------------------------------------------------------
        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);

            if (theEvent == ButtonEvent.Click)
            {
                // Every click, including one on the close button, is dropped while an upgrade
                // stage is pending.
                if (UpgradeCreatureForm.waitCompleteUpgradeOperation)
                {
                    return;
                }

                if (theButton == _closeButtonWidget)
                {
                    UpgradeCreatureForm.hide();
                }
                else if (theButton == _instructorLeftWidget.button)
                {
                    this._onClickBtnBeginLearn(_instructorLeftWidget);
                }
                else if (theButton == _instructorRightWidget.button)
                {
                    this._onClickBtnBeginLearn(_instructorRightWidget);
                }
            } // if (theEvent == ButtonEvent.Click)
        }  // OnButtonEvent()

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);

            // Only the failure display is timed here; the success display ends through the crown
            // scroll callback. With the 2 second limit and frames of about 0.0167 seconds, the
            // flag clears after roughly 120 updates.
            if (UpgradeCreatureForm._waitShowUpgradeResultFail)
            {
                this._remainTimeShowUpgradeResult -= theDelta;
                if (this._remainTimeShowUpgradeResult <= float.Epsilon)
                {
                    UpgradeCreatureForm._waitShowUpgradeResultFail = false;
                    this._onFinishShowUpgradeResult();
                }
            }

            // Buttons are refreshed only on a transition. Turning true plays the info effect, and
            // turning false re-enables the buttons once every flag is clear.
            if (this._prevWaitState != UpgradeCreatureForm.waitCompleteUpgradeOperation)
            {
                this._prevWaitState = UpgradeCreatureForm.waitCompleteUpgradeOperation;
                this.updateButtonsState();

                if (this._prevWaitState)
                {
                    this._infoWidget.playEffect();
                }
            }
        }  // OnUpdate()

        #endregion

        #region Public Methods

        /// <summary>
        /// Called after show and again from _onFinishShowUpgradeResult with fresh data. When no
        /// next upgrade level exists, both instructor panels are hidden.
        /// </summary>
        public void init(DataStructs.ArmyUnit creatureDesc)
        {
            this._creatureDesc = creatureDesc;

            this._infoWidget.setData(creatureDesc);
            this._instructorLeftWidget.setData(creatureDesc);
            this._instructorRightWidget.setData(creatureDesc);

            if (!UpgradeUnitManager.isFoundNextUpgrade((int)this._creatureDesc.upgradeLevel, this._creatureDesc.uid))
            {
                this._instructorLeftWidget.Visible = false;
                this._instructorRightWidget.Visible = false;
            }

            this.Invalidate();

            this.UpdateState();
            this.updateButtonsState();
        }

        #endregion

        #region Protected and Private Methods

        /// <summary>
        /// Sets the instructor captions from fixed text ids and refreshes the buttons. This can run
        /// before init, which updateButtonsState tolerates.
        /// </summary>
        public override void OnUpdateState()
        {
            base.OnUpdateState();

            if (this._instructorNameLeftWidget != null)
            {
                this._instructorNameLeftWidget.Format("UCInstrContent_NameCaptain");
            }

            if (this._instructorNameRightWidget != null)
            {
                this._instructorNameRightWidget.Format("UCInstrContent_NameGeneral");
            }

            this.updateButtonsState();
        }

        private void updateButtonsState()
        {
            // Returns early until the widgets are bound and init has stored a description.
            if (this._closeButtonWidget == null ||
                this._instructorLeftWidget == null ||
                this._instructorRightWidget == null ||
                this._creatureDesc == null)
            {
                return;
            }

            if (UpgradeCreatureForm.waitCompleteUpgradeOperation)
            {
                this._closeButtonWidget.Enabled = false;
                this._instructorLeftWidget.button.Enabled = false;
                this._instructorRightWidget.button.Enabled = false;
            }
            else
            {
                this._closeButtonWidget.Enabled = true;

                // The instructor buttons stay disabled when the creature has no further upgrade
                // level.
                var enabled = UpgradeUnitManager.isFoundNextUpgrade((int)this._creatureDesc.upgradeLevel, this._creatureDesc.uid);
                this._instructorLeftWidget.button.Enabled = enabled;
                this._instructorRightWidget.button.Enabled = enabled;
            }
        }

        public static UpgradeCreatureForm show()
        {
            // Closing any open instance first keeps a single form. Its OnDeactivate clears theForm
            // before the new form is stored.
            UpgradeCreatureForm.hide();
            // The as cast leaves theForm null if the activated form is of another type.
            theForm = Manager.Singleton.ActivateForm(UpgradeCreatureForm.TypeName) as UpgradeCreatureForm;
            Goto.GotoManager.instance.onShowUpgradeCreatureForm(theForm);
            return theForm;
        }

        public static void hide()
        {
            if (UpgradeCreatureForm.isShown)
            {
                Manager.Singleton.DeactivateForm(theForm);
            }
        }

        /// <summary>
        /// Runs on every hero description update from the session. A pending success completes only
        /// when the hero's stored level is exactly one above the form's. For example, if the form
        /// holds level 2 and the hero now reports 3, the success visual starts; a report of 2 keeps
        /// waiting.
        /// </summary>
        public void onUpdateHeroDescription()
        {
            HeroDescription hDescription = GameCore.getSession().playerData.description;
            if (UpgradeCreatureForm._waitUpdateHeroDescription && hDescription != null && this._creatureDesc != null)
            {
                uint heroUpgradeLvl = hDescription.listUpgradeCreatures.getCreatureUpgradeLevel(this._creatureDesc.uid);
                if (this._creatureDesc.upgradeLevel + 1 == heroUpgradeLvl)
                {
                    UpgradeCreatureForm._waitUpdateHeroDescription = false;

                    this._processUpgradeVisual(true);
                }
            }

            // The left instructor widget is force-refreshed whenever TacticBookMinishopForm is
            // open, whether or not an upgrade is pending.
            if (TacticBookMinishopForm.isShown())
            {
                _instructorLeftWidget.UpdateState(Widget.UpdateOptions.Force);
            }
        }

        /// <summary>
        /// Запускает отображение визуального представления процесса улучшения.
        /// Если улучшение не успешно, то по истечении времени показа результата данные формы будут обновлены.
        /// </summary>
        /// <param name="isSuccess">Флаг успешного/неудачного улучшения</param>
        private void _processUpgradeVisual(bool isSuccess)
        {
            this._infoWidget.stopEffect(true);
            this._infoWidget.showUpgradeResult(isSuccess);

            string soundname = string.Empty;
            if (isSuccess)
            {
                soundname = "sounds/interface/if_upgrade_creature_success";
                // The success flag holds until startScrollCrowns calls back, so input stays
                // blocked for the whole crown animation.
                UpgradeCreatureForm._waitShowUpgradeResultSuccess = true;
                this._infoWidget.startScrollCrowns(() => 
                {
                    UpgradeCreatureForm._waitShowUpgradeResultSuccess = false;
                    this._onFinishShowUpgradeResult();
                });
            }
            else
            {
                soundname = "sounds/interface/if_upgrade_creature_fail";
                UpgradeCreatureForm._waitShowUpgradeResultFail = true;
                // Starts the countdown that OnUpdate uses to end the failure display.
                this._remainTimeShowUpgradeResult = timeShowUpgradeResult;
            }

            Audio.SoundManager.Singleton.PlaySound(soundname);
        }

        /// <summary>
        /// Hides the result and rebuilds the creature description from the hero's current upgrade
        /// list and equipment. It then re-runs init so the panels, their visibility and the buttons
        /// reflect the new level.
        /// </summary>
        private void _onFinishShowUpgradeResult()
        {
            this._infoWidget.hideUpgradeResult();

            HeroDescription hDescription = GameCore.getSession().playerData.description;
            this._creatureDesc = UpgradeUnitManager.getInstanceDescription(this._creatureDesc.uid, hDescription.listUpgradeCreatures, hDescription.equipment);

            this.init(this._creatureDesc);
        }

        //-------------------------------------------------------------------------------
        private void _onClickBtnBeginLearn(UpgradeCreatureInstructorWidget widget)
        {
            if (UpgradeUnitManager.isFoundNextUpgrade((int)this._creatureDesc.upgradeLevel, this._creatureDesc.uid))
            {
                if (widget.isPremium)
                {
                    this._tryPremiumUpgrade();
                }
                else
                {
                    this._tryNormalUpgrade();
                }
            }
        }  // _onClickBtnBeginLearn()

        /// <summary>
        /// Looks up the upgrade item for the creature's tier and its credit lot, then queues a
        /// trade task for level upgradeLevel + 1. The wait flag is set before queuing so further
        /// clicks are ignored.
        /// </summary>
        private void _tryPremiumUpgrade()
        {
            uint itemBaseId = BaseCoefficients.getUpgradeCreatureItemIdByTier(this._creatureDesc.tier);

            ItemForCredits2 itemDesc = GameCore.getSession().playerData.itemsForCredits.getLotDataByItemId(itemBaseId);
            ItemDesc baseItemDesc = GameCore.getSession().itemsConstructor.getBaseItemDesc(itemBaseId);

            UpgradeCreatureForm._waitCompleteUpdateRequest = true;

            CreatureUpgradeTradeTask.addTask(baseItemDesc, itemDesc, this._creatureDesc.uid, this._creatureDesc.upgradeLevel + 1, (state) => 
                {
                    UpgradeCreatureResult result = null;
                    // Completed maps to a successful result at the next level, and Canceled or
                    // Failed to a failed result at the current level. Any other state leaves
                    // result null, so the wait flag stays set until a later call reports one of
                    // those states.
                    switch (state)
                    {
                        case TradeTask.State.Completed:
                            result = new UpgradeCreatureResult(this._creatureDesc.uid, this._creatureDesc.upgradeLevel + 1, true);
                            break;
                        case TradeTask.State.Canceled:
                        case TradeTask.State.Failed:
                            result = new UpgradeCreatureResult(this._creatureDesc.uid, this._creatureDesc.upgradeLevel, false);
                            break;
                    }

                    if (result != null)
                    {
                        UpgradeCreatureForm._waitCompleteUpdateRequest = false;
                        this._handlerUpdateOperationAnswer(result);
                    }
                });
        }  // _tryPremiumUpgrade()

        /// <summary>
        /// verifyEnoughUpgRes fills in the current, required, added and total amounts and a time
        /// value. With enough resources, a timeSec under 100 asks for confirmation first; otherwise
        /// the request is sent at once. Without enough, a current value below the required one
        /// opens the tactic book shop, and a current value below the total opens the money shop.
        /// </summary>
        private void _tryNormalUpgrade()
		{
            // The id is copied so the confirmation callback sends the request for the creature
            // selected at click time.
            uint creatureId = this._creatureDesc.uid;
            HeroDescription hDescription = GameCore.getSession().playerData.description;

            ulong curValue = 0, reqValue = 0, addValue = 0, summValue = 0;
            int timeSec = 0;
            if (UpgradeUnitManager.verifyEnoughUpgRes(creatureId, (int)this._creatureDesc.upgradeLevel, this._creatureDesc.tier,
                    hDescription, out curValue, out reqValue, out timeSec, out addValue, out summValue))
            {
                if (timeSec < 100)
                {
                    InfoMessageTask imTask = new InfoMessageTask(InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Princess,
                                                    (btn) =>
                                                    {
                                                        if (btn == InfoMessageForm.InfoButton.Yes)
                                                        {
                                                            // Only a Yes answer sets the wait flag and sends the
                                                            // request; any other button leaves the form idle.
                                                            UpgradeCreatureForm._waitCompleteUpdateRequest = true;
                                                            GameCore.getSession().serverLocation.upgradeCreatureRequest(creatureId, this._upgradeCreatureAnswerCallback);
                                                        }
                                                    }
                                                );
                    (GameCore.getSession()).addTask(imTask);
                    imTask.setTitle("MT_Warning");
                    imTask.setText("UCMSG_UpgradeConfirm", summValue, reqValue, timeSec);  // потрачено, необходимо и времени
                }
                else
                {
                    UpgradeCreatureForm._waitCompleteUpdateRequest = true;
                    GameCore.getSession().serverLocation.upgradeCreatureRequest(creatureId, this._upgradeCreatureAnswerCallback);	
                }
			}	
			else if (curValue < reqValue)
			{                
				TacticBookMinishopForm.show();				
			}
			else if (curValue < summValue)
			{                
                GameMoneyMinishopForm.show();
			}
		}  // _tryNormalUpgrade()

        /// <summary>
        /// Clears the request flag before anything else. Status 0 with a result continues to
        /// _handlerUpdateOperationAnswer; a null result or a nonzero status is logged and the form
        /// is hidden.
        /// </summary>
        private void _upgradeCreatureAnswerCallback(SharedTypes.UpgradeCreatureResult result, int status)
        {
            UpgradeCreatureForm._waitCompleteUpdateRequest = false;
            if (0 == status)
            {
                if (null == result)
                {
                    _log.Error("UpgradeCrearureForm._upgradeCreatureAnswerCallback(): Call 'upgradeCreatureRequest' return null result");
                    UpgradeCreatureForm.hide();
                }
                else
                {
                    this._handlerUpdateOperationAnswer(result);
                }
            }
            else
            {
                _log.Error("UpgradeCrearureForm._upgradeCreatureAnswerCallback(): Problem while call 'upgradeCreatureRequest'");
                UpgradeCreatureForm.hide();
            }
        }  // _upgradeCreatureAnswerCallback()

        private void _handlerUpdateOperationAnswer(UpgradeCreatureResult data)
        {
            // A result for a different creature closes the form.
            if (data.creatureId == this._creatureDesc.uid)
            {
                if (data.isOk)
                {
                    Goto.GotoManager.instance.onUpgradeCreature(data.creatureId);
                    HeroDescription hDescription = GameCore.getSession().playerData.description;
                    uint heroUpgradeLvl = hDescription.listUpgradeCreatures.getCreatureUpgradeLevel(data.creatureId);
                    // The hero data may already carry the new level, and then the success visual
                    // runs now. Otherwise _waitUpdateHeroDescription defers it to
                    // onUpdateHeroDescription.
                    if ((long)heroUpgradeLvl == data.newUpgradeLevel)
                    {
                        this._processUpgradeVisual(true);
                    }
                    else
                    {
                        UpgradeCreatureForm._waitUpdateHeroDescription = true;
                    }
                }
                else
                {
                    // A failed result shows the failure visual directly, with no wait for hero
                    // data.
                    this._processUpgradeVisual(false);
                }
            }
            else
            {
                _log.Error("UpgradeCrearureForm._handlerUpdateOperationAnswer(): Get unknown upgrade result");
                UpgradeCreatureForm.hide();
            }
        }  // _handlerUpdateOperationAnswer()

        #endregion
    }  // class UpgradeCreatureForm
}
