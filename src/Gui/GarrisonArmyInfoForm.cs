/*
 * Shows one asynchronous PvP opponent before a raid: avatar, name, level, legion rating, expected
 * resource and experience loot and enemy army. It also lets the player resurrect their army,
 * repick the opponent or start the battle. Show keeps a single instance in a static field, and
 * _setEnemy stores the enemy and calls InvalidateData, which leads to OnUpdateData filling every
 * widget from the enemy and session data. While the form is active it listens for hero-description
 * updates, stored server events and runebook panel updates, and OnDeactivate removes these
 * handlers and clears the static instance. Resurrection recomputes the cost, sends the player to a
 * shop form when money or stamina is short, or else locks the buttons and asks the server; the
 * buttons unlock on a failed callback or on the next hero-description update.
 */
namespace Gui {
    using System;
    using System.Collections.Generic;
    using Common;
    using Graphics;
    using Logic;

    //-----------------------------------------------------
    public sealed class GarrisonArmyInfoForm : Form {
        public const string TypeName = "GarrisonArmyInfoForm";
        /// <summary>
        /// Longest enemy name shown unchanged; a 25-character name is cut to its first 20
        /// characters followed by "...".
        /// </summary>
        private const int _nameLength = 20;

        [BindWidget("globalCloseBtn")]
        private ButtonWidget _btnClose;

        [BindWidget("info_button")]
        private ButtonWidget _infoButton;

        [BindWidget("repick_button")]
        private ButtonExWidget _repickButton;

        [BindWidget("btnArmyManager")]
        private ButtonWidget _btnArmyManager;
        [BindWidget("btnResurrectArmy")]
        private ButtonWidget _btnResurrectArmy;
        [BindWidget("wgtPlayerRating")]
        private RichTextWidget _wgtPlayerRating;
        [BindWidget("wgtPlayerRatingTooltip")]
        private HintAreaWidget _wgtPlayerRatingTooltip;
        [BindWidget("txtRecoveryPrice")]
        private RichTextWidget _txtRecoveryPrice;
        [BindWidget("txtEmenyName")]
        private RichTextWidget _txtEmenyName;
        [BindWidget("txtEmenyLevelValue")]
        private RichTextWidget _txtEmenyLevelValue;
        [BindWidget("txtEnemyRating")]
        private RichTextWidget _txtEmenyRating;
        [BindWidget("txtEnemyRatingTooltip")]
        private HintAreaWidget _txtEnemyRatingTooltip;

        [BindWidget("btnBook")]
        private ButtonWidget _btnBook;

        [BindWidget("btnStartBattle")]
        public ButtonWidget startBattleButton { get; private set; }

        [BindWidget("wgtEnemyArmyInfo")]
        private Widget _wgtEnemy;

        [BindWidget("imgEnemyAvatar")]
        private ImageWidget _imgEnemyAvatar;

        [BindWidget("res_count")]
        private RichTextWidget _resLoot;

        [BindWidget("exp_count")]
        private RichTextWidget _expLoot;

        [BindWidget("inviteBtn")]
        protected ButtonWidget _inviteButton;

        [BindWidget("inviteBand")]
        protected ImageWidget _inviteBand;

        [BindWidget("doubledExp")]
        protected RichTextWidget _doubledExp;

        [BindWidget("doubledExpBand")]
        protected ImageWidget _doubledExpBand;

        [BindWidget("waitFriends")]
        protected AnimationWidget _waitFriends;

        /// <summary>
        /// Taken once when the instance is constructed; every later session access in instance
        /// methods goes through this field.
        /// </summary>
        private Logic.LogicSession _session = GameCore.getSession();
        private SharedTypes.BattleHeroDescription _enemy;
        private Logic.ResurectArmyAction _ressurectAction;
        private uint _ressurectMoneyCost;
        private uint _ressurectStaminaCost;
        /// <summary>
        /// Last availability result from _updateRessurectCost, so _unlockUI restores the resurrect
        /// button to that state instead of enabling it unconditionally.
        /// </summary>
        private bool _isRessurectAviable = false;

        /// <summary>
        /// The one shown instance: set by Show, cleared in OnDeactivate, and exposed read-only
        /// through Form.
        /// </summary>
        private static GarrisonArmyInfoForm _form = null;

        /// <summary>
        /// Quick rune widgets found while binding; they are re-initialized whenever the runebook
        /// panel reports an update.
        /// </summary>
        private List<QuickRuneItemWidget> _quickRuneCollection = new List<QuickRuneItemWidget>();

        /// <summary>
        /// Created on the first _fillEnemy call and added to _wgtEnemy only then; later refreshes
        /// reuse it instead of adding another child.
        /// </summary>
        private ArmyEnemyInfoWidget _armyEnemyInfoWidget = null;

        public GarrisonArmyInfoForm() {
            Reset();
        }

        public static GarrisonArmyInfoForm Form { get { return _form; } private set { _form = value; } }

        public override string GetTypeName() { return TypeName; }

        private void _setEnemy(SharedTypes.BattleHeroDescription enemy) {
            _enemy = enemy;

            // The avatar loads asynchronously; its callback dismisses the waiting form and sets
            // the image, while the data refresh below runs at once without waiting for it.
            GameCore.getSocialNetworkApi().LoadAvatar(_enemy.avatar, _enemy.sex, delegate(object o, Graphics.Image t) {
                WaitingForm.Deactivate();
                _imgEnemyAvatar.Image = t;
            }, true, null);

            InvalidateData();
        }

        public override void OnActivate() {
            base.OnActivate();

            // prepare ressurect army action
            _ressurectAction = new ResurectArmyAction(q => _tryRessurectArmy());

            // Each subscription here has a matching removal in OnDeactivate; removing a new Action
            // built from the same method still works because delegate equality compares target and
            // method.
            _session.heroDescUpdated += new Action(onUpdateHeroDescription);
            _session.storedEventRecieved += _OnStoredEvent;


            RunebookManager.instance.onUpdatePanelListener += onUpdatePanelListener;
        }

        public override void OnDeactivate() {
            base.OnDeactivate();

            _session.heroDescUpdated -= new Action(onUpdateHeroDescription);
            _session.storedEventRecieved -= _OnStoredEvent;

            RunebookManager.instance.onUpdatePanelListener -= onUpdatePanelListener;

            _form = null;
        }

        public override void OnBindWidget(Widget theChild) {
            base.OnBindWidget(theChild);
            // Only QuickRuneItemWidget children are initialized and tracked; other bound children
            // are left to the base class.
            var temp = theChild as QuickRuneItemWidget;
            if(temp != null) {
                temp.Init();
                _quickRuneCollection.Add(temp);
            }

        }

        /// <summary>
        /// Returns a resolver for rating tooltip keys. KEY_HERO_RATING_NEXT gives the first
        /// threshold in legionRatingNeed, in list order, that exceeds the rating, or "0" if none
        /// does: with thresholds 1000, 1500, 2000 a rating of 1200 gives "1500" and 2100 gives "0".
        /// KEY_HERO_RATING_TOOLTIP picks the l2 text when the rating is above the last threshold,
        /// else l1, and formats it with a nested resolver that fills the next threshold the same
        /// way. KEY_HERO_RATING_LEGION gives the localized legion name. Any other key leaves value
        /// and result unchanged.
        /// </summary>
        public Common.ContextKeyResolver _getContextRating(double eloRating) {
            Common.ContextKeyResolver referance = (string key, ref string value, ref bool result) => {
                if(key == InspectionContext.KEY_HERO_RATING_NEXT) {
                    value = "0";
                    result = true;
                    var ratingsManagerData = GameCore.getSession().ratingsManagerData;
                    foreach(int item in ratingsManagerData.legionRatingNeed) {
                        if(eloRating < item) {
                            value = item.ToString();
                            break;
                        }
                    }
                }
                else if(key == InspectionContext.KEY_HERO_RATING_TOOLTIP) {
                    var m = GameCore.getSession().ratingsManagerData;
                    // Reads the last entry, so this key needs legionRatingNeed to hold at least
                    // one threshold.
                    value = m.legionRatingNeed[m.legionRatingNeed.Count - 1] < eloRating
                        ? "elo_rating.tooltip.l2" : "elo_rating.tooltip.l1";
                    result = true;
                    value = Common.TextManager.Singleton.ParseAndFormat(value,
                            ((string key1, ref string value1, ref bool result1) => {
                                if(key1 == InspectionContext.KEY_HERO_RATING_NEXT) {
                                    value1 = "0";
                                    result1 = true;
                                    foreach(int item in m.legionRatingNeed) {
                                        if(eloRating < item) {
                                            value1 = item.ToString();
                                            break;
                                        }
                                    }
                                }
                            })
                        );
                }
                else if(key == InspectionContext.KEY_HERO_RATING_LEGION) {
                    result = true;
                    var m = GameCore.getSession().ratingsManagerData;
                    value = Common.TextManager.Singleton.ParseAndFormat(
                        string.Format("AS_PvP_Legion_{0}", m.getLegion(eloRating))
                    );
                }
            };
            return referance;
        }
        //---------------------------------------------------------------------
        public override void OnUpdateData() {
            // Depends on _enemy, which _setEnemy assigns before it invalidates the data.
            _fillEnemy(_enemy.garrisonArmyDescription);
            _updateDoubleExpGizmo();
            _updateRessurectCost();
            _txtEmenyLevelValue.Format(_enemy.level);

            string name = _enemy.name;
            if(name.Length > _nameLength) {
                name = string.Format("{0}...", name.Substring(0, _nameLength));
            }
            _txtEmenyName.Format(name);
            _txtEmenyRating.Format(
                _session.ratingsManagerData.getLegion(_enemy.pvpHeroInfo.eloRating),
                Math.Round(_enemy.pvpHeroInfo.eloRating)
            );

            // Shows the minimum resource count for the player's level against the enemy's level.
            _resLoot.Format(
                BattleReward.FactoryResource.getResources_tmp(_session.playerData.description.level,
                    _enemy.level).minCount.ToString());

            // Experience loot is the winner's reward, computed from a new battle description built
            // from the player's description, the enemy, the enemy army's monster leadership and
            // whether the player's own garrison stacks share one race.
            double monterLeadership = _enemy.garrisonArmyDescription.getArmyMonsterLeadership();
            bool theSameRace = SharedTypes.ArmyDescription.isTheSameRace(_session.playerData.description.garrisonArmyDescription.stacks);

            _expLoot.Format(BattleReward.Experience.forWinner(
                new SharedTypes.BattleHeroDescription(_session.playerData.description),
                _enemy, monterLeadership, true, theSameRace).ToString());

            // The player's rating is narrowed to float before the legion lookup and the rounded
            // display, and the same legion also goes into the repick button context.
            float myEloRating = (float)_session.playerData.description.pvpHeroInfo.eloRating;
            int myLegion = _session.ratingsManagerData.getLegion(myEloRating);
            _wgtPlayerRating.Format(
                myLegion,
                Math.Round((double)myEloRating)
            );

            // The stamina cost is shown as the absolute value of the per-battle coefficient, so
            // the label shows a positive amount even if the coefficient is stored as negative.
            startBattleButton.Format(
                Math.Abs(_session.baseCoefficients.staminaPerAsyncPvPBattle)
            );

            // repick button
            var lot = _session.playerData.itemsForCredits.getLotDataByItemId(
                _session.baseCoefficients.rePickApvpOpponentItemId);

            // The lot can be null when the configured repick item has no credit lot; the button is
            // then disabled but still gets a context.
            _repickButton.Context = new Common.PremiumShopItemContext(lot, myLegion);
            _repickButton.Enabled = lot != null;
            _repickButton.InvalidateText();

            // inspectors
            _wgtPlayerRatingTooltip.ToolTip.Context += _getContextRating(myEloRating);
            // Each tooltip gets a resolver bound to its own rating: the player's above, the
            // enemy's here.
            _txtEnemyRatingTooltip.ToolTip.Context += _getContextRating(_enemy.pvpHeroInfo.eloRating);
        }

        //---------------------------------------------------------------------
        public override void OnButtonEvent(ButtonWidget button,
            ButtonEvent buttonEvent, object eventParam)
        {
            base.OnButtonEvent(button, buttonEvent, eventParam);
            // Only clicks are handled, and the target is matched by widget identity.
            if(buttonEvent == ButtonEvent.Click)
            {
                if (button == _btnClose) {
                    close();
                }
                else if (button == _btnArmyManager) {
                    ArmyManagerForm.Show(ArmyManagerForm.ArmyType.Army);
                }
                else if (button == _btnResurrectArmy) {
                    _onResurrectArmy();
                }
                else if(button == _btnBook) {
                    SpellbookForm.Show(SpellbookForm.BookTabs.Runebook);
                }
                else if(button == _infoButton) {
                    HelpRaidForm.Show();
                }
                else if(button == _repickButton) {
                    var session = GameCore.getSession();
                    RepickOpponentTradeTask task = new RepickOpponentTradeTask();
                    // The repick purchase is keyed by the player's current legion, and its shop
                    // lot and item description both come from the configured repick item id. On
                    // completion a waiting form is shown, which stays until some later code
                    // deactivates it.
                    task.featureKey = session.ratingsManagerData.getLegion(session.playerData.description.pvpHeroInfo.eloRating);
                    task.shopItem = session.playerData.itemsForCredits.getLotDataByItemId(session.baseCoefficients.rePickApvpOpponentItemId);
                    task.itemDesc = session.itemsConstructor.getBaseItemDesc(session.baseCoefficients.rePickApvpOpponentItemId);
                    task.stateChanged += newState => {
                        if(newState == TradeTask.State.Completed) {
                            WaitingForm.Activate(TextManager.Singleton.GetText("raid.updating_label"));
                        }
                    };
                    session.addTask(task);
                }
                else if(button == startBattleButton) {
                    // After the raid is started, the session's cached async-PvP opponent is
                    // discarded.
                    Castle.CastleHelper.raidEnemyCastle(_enemy.heroId, true);
                    GameCore.getSession().aPvpCache.Discard();
                }
                else if(button == _inviteButton) {
                    InviteFriendForm.inviteFriends();
                }
            }
        }

        /// <summary>
        /// An opponent reset loads a new enemy into this form, and an invite event refreshes only
        /// the double-experience widgets; other event types are ignored.
        /// </summary>
        private void _OnStoredEvent(Protocol.PlayerRuntimeEventsData storedEvent) {
            switch(storedEvent.msgType) {
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_RESET_APVP_OPPONENT:
                    _updateOpponent();
                    break;
                case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_INVITE_TO_GAME:
                    _updateDoubleExpGizmo();
                    break;
            }
        }

        /// <summary>
        /// Shows a waiting form and asks the session cache for an opponent. On a non-null result it
        /// dismisses the form and passes the opponent on; on null it dismisses the form and queues
        /// an OK-only message that no opponent was found, without calling onGetOpponent.
        /// </summary>
        public static void GetOpponent(System.Action<SharedTypes.BattleHeroDescription> onGetOpponent) {
            WaitingForm.Activate(TextManager.Singleton.GetText("raid.updating_label"));

            GameCore.getSession().aPvpCache.GetOpponent( opponent => {
                if(opponent != null) {
                    WaitingForm.Deactivate();
                    onGetOpponent.Invoke(opponent);
                }
                else {
                    WaitingForm.Deactivate();
                    var task = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
                    task.setTitle("Raid.FailedToFindOpponentMessage.Title");
                    task.setText("Raid.FailedToFindOpponentMessage.Text");
                    GameCore.getSession().addTask(task);
                }
            });
        }

        private void _updateOpponent() {
            GetOpponent(_setEnemy);
        }

        /// <summary>
        /// The invite button shows only when the social network supports doubled experience and no
        /// tutorial is running. With it visible, a doubled-reward count of 0 shows the invite band
        /// and any higher count shows the doubled band, whose counter hides while waiting for
        /// friends. The waiting animation runs exactly while waiting for friends.
        /// </summary>
        private void _updateDoubleExpGizmo() {

            _inviteButton.Visible = GameCore.getSocialNetworkApi().IsSupportedExpX2() && !TutorialManager.Singleton.Started;
            _inviteBand.Visible = _inviteButton.Visible && _session.playerData.description.doubledRewardCount == 0;
            _doubledExpBand.Visible = _inviteButton.Visible && _session.playerData.description.doubledRewardCount > 0;
            _doubledExp.Visible = _doubledExpBand.Visible && !_session.waitForFriends;
            _doubledExp.Format(_session.playerData.description.doubledRewardCount);
            _waitFriends.Visible = _session.waitForFriends;
            if(_waitFriends.Visible) {
                _waitFriends.Start();
            }
            else {
                _waitFriends.Stop();
            }
        }

        //---------------------------------------------------------------------
        public void close() { Manager.Singleton.DeactivateForm(this); }
        //---------------------------------------------------------------------

        private void _onResurrectArmy() {
            _tryRessurectArmy();
        }

        /// <summary>
        /// Acts as a toggle. With no instance it activates the form and sets its enemy, if the
        /// activated form is of this type. With an instance already present it closes it and leaves
        /// its enemy unchanged. It returns whatever the static field holds afterwards.
        /// </summary>
        public static GarrisonArmyInfoForm Show(SharedTypes.BattleHeroDescription enemy) {
            if(_form == null) {
                _form = Manager.Singleton.ActivateForm(TypeName, true) as GarrisonArmyInfoForm;
                if(_form != null) {
                    _form._setEnemy(enemy);
                }
            }
            else {
                _form.close();
            }
            return _form;
        }

        /// <summary>
        /// Used during the server resurrection request so the player cannot close, change the army,
        /// start a battle or resend the request.
        /// </summary>
        private void _lockUI() {
            _btnClose.Enabled = false;
            _btnArmyManager.Enabled = false;
            startBattleButton.Enabled = false;
            _btnResurrectArmy.Enabled = false;
        }

        private void _unlockUI() {
            _btnClose.Enabled = true;
            _btnArmyManager.Enabled = true;
            startBattleButton.Enabled = true;
            // Re-enables the resurrect button only if the last cost check found something to
            // resurrect.
            _btnResurrectArmy.Enabled = _isRessurectAviable;
        }

        #region callbacks

        /// <summary>
        /// Also ends a resurrection that the server accepted: the buttons unlock, the cost is
        /// recomputed from the new description and the whole form refreshes.
        /// </summary>
        public void onUpdateHeroDescription() {
            _unlockUI();
            _updateRessurectCost();
            InvalidateData();
        }

        /// <summary>
        /// Re-initializes every tracked quick rune widget when the runebook panel changes.
        /// </summary>
        private void onUpdatePanelListener(RunebookManager manager) {
            foreach(var item in _quickRuneCollection) {
                item.Init();
            }
        }

        /// <summary>
        /// Does nothing when there is no session. Enemy stacks are shown only if the player holds
        /// the army-inspector license and no tutorial is running.
        /// </summary>
        private void _fillEnemy(SharedTypes.ArmyDescription desc) {
            ArmyEnemyInfoWidget armyEnemyInfoWidget = null;

            if(_session != null) {
                armyEnemyInfoWidget = _armyEnemyInfoWidget ?? new ArmyEnemyInfoWidget();

                bool showStacks = _session.playerData.checkLicense(Shared.GlobalImpacts.GlobalImpactsIds.GlobalLicenseArmyInspector) 
                    && !TutorialManager.Singleton.Started;
                armyEnemyInfoWidget.setShowStacks(showStacks);

                armyEnemyInfoWidget.setNpcData(desc, 5);
                if(_armyEnemyInfoWidget == null) {
                    _wgtEnemy.AddChild(armyEnemyInfoWidget);
                    _armyEnemyInfoWidget = armyEnemyInfoWidget;
                }
            }
        }

        /// <summary>
        /// Only the low byte of result counts: anything but 1 unlocks the buttons at once, while 1
        /// keeps them locked until onUpdateHeroDescription runs. status is not read.
        /// </summary>
        private void OnRessurectCallback(int result, int status) {
            if((byte)result != 1) {
                _unlockUI();
                return;
            }
        }
        //---------------------------------------------------------------------
        private void _tryRessurectArmy() {
            // Recomputes the costs first and stops when both are zero, since there is nothing to
            // resurrect.
            if (!_updateRessurectCost()) {
                return;
            }

            var hero = _session.playerData.description;

            // Money is checked before stamina, so a player short of both sees the money shop
            // first. Both shops get _ressurectAction, whose callback runs this method again.
            if((long)_ressurectMoneyCost > hero.money) {
                GameMoneyMinishopForm.show(_ressurectAction);
            }
            else if((long)_ressurectStaminaCost > hero.stamina) {
                StaminaMinishopForm.show(null, _ressurectAction);
            }
            else {
                _lockUI();
                _session.serverLocation.resurrectCreaturesFitCurrentLeadership(OnRessurectCallback);
            }
        }

        /// <summary>
        /// Fills the cost fields, shows the price and sets the button and its tooltip. With costs
        /// of 0 money and 3 stamina, the button is enabled, the normal tooltip shows, the price is
        /// visible and the result is true; with both costs 0, the button is disabled, the empty
        /// tooltip shows, the price is hidden and the result is false.
        /// </summary>
        private bool _updateRessurectCost() {
            List<SharedTypes.ArmyStoreDescription> data;
            SharedTypes.ResurrectHelper.calculateFitCurrentLeadershipCost(_session.playerData.description, out data, out _ressurectMoneyCost, out _ressurectStaminaCost);

            _txtRecoveryPrice.Format(_ressurectMoneyCost, _ressurectStaminaCost);

            var canBeRessurected = false;

            if(_ressurectMoneyCost > 0 || _ressurectStaminaCost > 0) {
                _btnResurrectArmy.Enabled = _isRessurectAviable = true;
                _btnResurrectArmy.ToolTip.Format("AIF_ResurrectToolTipText");

                canBeRessurected = true;
            }
            else {
                _btnResurrectArmy.Enabled = _isRessurectAviable = false;
                _btnResurrectArmy.ToolTip.Format("AIF_ResurrectEmptyToolTipText");
            }
            _txtRecoveryPrice.Visible = canBeRessurected;
            return canBeRessurected;
        }

        #endregion
    } // class
}
