/*
 * Shows the details window for a PvP competition tied to an army node: the competition's texts,
 * banner and avatar, the loot the enemy army can drop, the player's army, a resurrect-army price
 * and a start-battle button. One instance is kept in the static _form. Show activates it through
 * the form manager and passes the node's army data to init, and OnDeactivate clears the slot
 * again. While active, the form listens to the session's hero-description and armies-changed
 * events, which refresh the resurrect cost and buttons or re-run init with fresh army data.
 * updateGUIState, also run periodically from OnUpdate, sets the start button from the army state
 * and the time left before rated async PvP opens.
 */
using UnityEngine;
using System.Collections.Generic;
using Logic;
using System.Linq;
using Common;
using TimeFormat = Common.TimeFormat;
using Protocol;

namespace Gui {
    public class PvPCompetitionForm : Form {
        private static readonly Common.Logger.Logger _Log = Common.Logger.Logger.@get(typeof(PvPCompetitionForm));

        public const string TypeName = "PvPCompetitionForm";

        public static string avatarsPath = "textures/units_avatars/";

        /// <summary>
        /// The currently active instance, set by Show and cleared in OnDeactivate; Show checks it
        /// to decide between opening a new form and closing and reopening.
        /// </summary>
        private static PvPCompetitionForm _form = null;

        [BindWidget("globalCloseBtn")]
        protected ButtonWidget _btnClose;

        [BindWidget("btnResurrectArmy")]
        protected ButtonWidget _btnResurrectArmy;

        [BindWidget("btnArmyManager")]
        protected ButtonWidget _btnArmyManager;

        [BindWidget("txtRecoveryPrice")]
        protected RichTextWidget _txtRecoveryPrice;

        [BindWidget("txtEmenyName")]
        protected RichTextWidget _txtEmenyName;

        [BindWidget("txtEmenyLevelValue")]
        protected RichTextWidget _txtCompetitionText;

        [BindWidget("txtEmenyLevelText")]
        protected RichTextWidget _txtCompetitionCondition;

        [BindWidget("imgEnemyAvatar")]
        protected ImageWidget _imgEnemyAvatar;

        [BindWidget("imgEnemyAvatarPlank")]
        protected ImageWidget _imgEnemyAvatarPlank;

        [BindWidget("imgMiniBanner")]
        protected ImageWidget _imgMiniBanner;

        [BindWidget("txt1stMode")]
        protected RichTextWidget _txt1stModeText;

        [BindWidget("wgtPlayerArmyInfo")]
        protected ArmyPlayerInfoWidget _wgtPlayerArmyInfo;

        [BindWidget("txtLootTitle")]
        protected RichTextWidget _txtLootTitle;

        [BindWidget("wgtLoot")]
        protected Widget _wgtLoot;

        [BindWidget("btnStartBattle")]
        protected ButtonWidget _btnStartBattle;

        [BindWidget("btnLeader")]
        protected ButtonWidget _btnLeaderBoard;

        private uint _sessionId;

        /// <summary>
        /// The first competition for the shown army that the player's description reports as
        /// actual; null when none matched, in which case GetCompetitionId and _tryStartBattle fall
        /// back to uint.MaxValue.
        /// </summary>
        private SharedTypes.PvpCompetition _competition;

        /// <summary>
        /// The node army shown by the form; OnArmyChanged uses its nodeId and armyId to find the
        /// refreshed entry.
        /// </summary>
        private SharedTypes.NodeArmyDescription nodeArmyDesc;

        /// <summary>
        /// Filled through the out parameter in _updateRessurectCost and compared with the player's
        /// money in _tryRessurectArmy.
        /// </summary>
        private uint _ressurectMoneyCost;
        /// <summary>
        /// Mirrors whether the last computed cost was above zero, so _unlockUI only re-enables the
        /// resurrect button when there is something to pay for.
        /// </summary>
        private bool _isRessurectAviable;

        private LogicSession _session = GameCore.getSession();

        /// <summary>
        /// Created in OnActivate and handed to the money minishop, so that resurrection is
        /// attempted again from there.
        /// </summary>
        private ResurectArmyAction _ressurectAction;

        private bool _isCanStartBattle = true;

        /// <summary>
        /// Item ids already added during the current loot fill, so an item listed in several rules
        /// or chance groups gets one widget.
        /// </summary>
        private List<uint> _lootBlackList = new List<uint>();

        /// <summary>
        /// Seconds left until OnUpdate next calls updateGUIState; starting at float.Epsilon makes
        /// the first OnUpdate with a positive delta refresh at once.
        /// </summary>
        private float _updateStartButtonRemainTime = float.Epsilon;
        //------------------------------------------------------------------------------
        public PvPCompetitionForm() {
            // Reset runs only for this exact type, so derived forms do not get it from this
            // constructor.
            if (GetType() == typeof(PvPCompetitionForm))
                Reset();
        }
        //------------------------------------------------------------------------------        
        public static PvPCompetitionForm Form {
            get { return _form; }
            private set { _form = value; }
        }

        //------------------------------------------------------------------------------
        public override string GetTypeName() {
            return TypeName;
        }

        //------------------------------------------------------------------------------
        public ButtonWidget getStartBattleButton() {
            return _btnStartBattle;
        }
        //------------------------------------------------------------------------------
        public void init(ArmyNodeWidget.ArmyData armyData) {
            // _competition is overwritten, possibly with null, before the later checks, so an
            // early return after that point leaves the form without a competition while the
            // widgets keep their previous contents.
            if (null == _session || null == (armyData)) {
                return;
            }
            uint armyId = armyData.armyDesc.army.armyId;

            var comps = _session.pvpCompetitions.Where((c) => c.armyId == armyId);
            if (null == comps) {
                return;
            }

            // If several competitions for this army are actual, list order decides which one is
            // shown.
            _competition = comps.FirstOrDefault((c) => {
                return _session.playerData.description.IsPvpCompetitionActual(c);
            });
            if (null == _competition) {
                return;
            }

            _sessionId = armyData.armyDesc.army.armySessionId;

            nodeArmyDesc = armyData.armyDesc;
            SharedTypes.ArmyDescription armyDesc = nodeArmyDesc.army;

            if (null == armyDesc) {
                Debug.LogError("\nNot found EnemyArmyDescriptor!");
                return;
            }

            var armyTemplate = _session.armiesContainer.getArmy(armyDesc.armyId);
            if (null == armyTemplate) {
                Debug.LogError("\nNot found army template:"+armyDesc.armyId);
                return;
            }

            _btnLeaderBoard.Visible = true;

            _txtCompetitionText.Text = TextManager.Singleton.ParseAndFormat("PVPCF_CompetitionText");

            // The type name is the suffix for the text keys and the banner path; for example
            // NoRunesNoArmor gives "for_honor", so the keys PVPCF_CompetitionType_for_honor and
            // PVPCF_CompetitionMode_for_honor and the image minibanner_for_honor are used.
            var competitionTypeName = GetCompetitionTypeName(_competition.CompetitionType);
            _txtCompetitionCondition.Text = TextManager.Singleton.ParseAndFormat("PVPCF_CompetitionType_" + competitionTypeName);

            _txt1stModeText.Visible = true;
            _txt1stModeText.Text = TextManager.Singleton.ParseAndFormat("PVPCF_CompetitionMode_" + competitionTypeName);

            _imgMiniBanner.ImageId = "textures/interface/competitions/minibanner_" + competitionTypeName;

            // Competition armies get a per-type avatar, such as avatarsPath +
            // "competitions_blitzkrieg" for LeadershipCapped; any other army type uses the icon of
            // its army template.
            if (armyData.armyType == ArmyNodeWidget.ArmyData.ArmyType.Competition)
                _imgEnemyAvatar.ImageId = avatarsPath + "competitions_" + competitionTypeName;
            else
                _imgEnemyAvatar.ImageId = avatarsPath + armyTemplate.icon;

            string imgname = "textures/interface/army_info/army_ramk_";
            switch (armyData.armyType) {
                case ArmyNodeWidget.ArmyData.ArmyType.Competition:
                    imgname += "challenge";
                    break;
                default:
                    imgname += "simple";
                    break;
            }
            _imgEnemyAvatarPlank.ImageId = imgname;

            // Loot is filled first; then the cost is computed, which sets the resurrect button;
            // then updateGUIState sets the start button.
            _fillLoot(armyDesc);

            _updateRessurectCost();

            updateGUIState();
        }
        //------------------------------------------------------------------------------
        public void onUpdateHeroDescription() {
            // Runs on the session's heroDescUpdated event. Buttons locked by _tryRessurectArmy are
            // enabled again here when OnRessurectCallback leaves them locked, and the price is
            // recomputed from the new description.
            _updatePlayerArmy();
            _unlockUI();
            _updateRessurectCost();
            updateGUIState();
        }
        //------------------------------------------------------------------------------
        private void _fillLoot(SharedTypes.ArmyDescription desc) {
            // _lootBlackList is cleared together with the loot area, so each refill, including
            // those from OnArmyChanged, can show every item id again.
            _wgtLoot.RemoveAllChilds();
            _lootBlackList.Clear();

            List<SharedTypes.LootTableSimple> loot = desc.loot;
            // With no loot rules, the title is hidden and no row is created.
            if (null == loot || 0 == loot.Count) {
                _txtLootTitle.Visible = false;
                return;
            } else {
                _txtLootTitle.Visible = true;
            }

            SizerWidget sizer = SizerWidget.addAlignedRow(_wgtLoot,
                (sizer2) => {
                    _addLootItems(sizer2, loot);
                }
            );

            sizer.setMouseVisibleRecursive(false);
        }
        //------------------------------------------------------------------------------
        private void _addLootItems(SizerWidget sizer, List<SharedTypes.LootTableSimple> loot) {
            // During the tutorial no loot widgets are added, although the title above stays
            // visible.
            if (TutorialManager.Singleton.Started) return;

            foreach (SharedTypes.LootTableSimple oneRule in loot) {
                // Divisor that turns a raw chance into a fraction: for a percentage rule a chance
                // of 25 becomes 0.25; otherwise, with group chances 2 and 3 the sum is 5, and an
                // item in the group with chance 2 gets 0.4.
                float commonChances = 0.0f;

                //если вероятности не заданы в процентах, то считаем это вохможность выпадения предметов
                //Иначе - число предметов, которые можно получить с этого задания
                if (oneRule.isProbability)
                    commonChances = 100.0f;
                else
                    foreach (SharedTypes.LootTableItemsSimple oneItem in oneRule.chances)
                        commonChances += oneItem.chance;

                foreach (SharedTypes.LootTableItemsSimple oneItem in oneRule.chances) {
                    foreach (SharedTypes.LootTableRecSimple oneObject in oneItem.items) {
                        // Besides ids already shown, one fixed item id is never listed.
                        if (_lootBlackList.Contains(oneObject.id) || oneObject.id == 383138644u)
                            continue;

                        _lootBlackList.Add(oneObject.id);

                        float realChance = oneItem.chance;
                        // When the chances of a rule sum to zero, the raw chance is passed on
                        // unchanged instead of dividing by zero.
                        if (commonChances > 0)
                            realChance /= commonChances;

                        LootItemWidget w = new LootItemWidget();
                        w.setItem(realChance, oneObject, false, oneRule.isProbability, oneRule.countScaleBy);
                        // Each loot widget forwards its mouse events to OnLootItemEvent.
                        w.Listener += OnLootItemEvent;
                        sizer.AddChild(w).SetFlexible(false);
                    }
                }
            }
        }
        //------------------------------------------------------------------------------
        public void OnLootItemEvent(LootItemWidget theWidget, LootItemWidget.LootItemEvent theEvent, object theParam1, object theParam2, object theParam3) {
            // Feeds mouse events from loot widgets into the form's own mouse handlers. The loosely
            // typed parameters are cast back: the first to a KeyCode, the second to a position
            // vector, and for clicks the third to an int.
            switch (theEvent) {
                case LootItemWidget.LootItemEvent.MouseEnter:
                    MouseEnter();
                    break;

                case LootItemWidget.LootItemEvent.MouseLeave:
                    MouseLeave();
                    break;

                case LootItemWidget.LootItemEvent.MouseDown:
                    MouseButtonDown((KeyCode)theParam1, (Geom2d.Vector)theParam2);
                    break;

                case LootItemWidget.LootItemEvent.MouseClick:
                    MouseButtonClick((KeyCode)theParam1, (Geom2d.Vector)theParam2, (int)theParam3);
                    break;
            }
        }
        //------------------------------------------------------------------------------
        private void _updatePlayerArmy() {
            _wgtPlayerArmyInfo.InvalidateData();
        }
        //------------------------------------------------------------------------------
        public new static void Show(ArmyNodeWidget.ArmyData armyData) {
            if (armyData == null)
                return;

            // When a form is already open, it is closed and Show runs again; the second pass
            // expects OnDeactivate to have set _form back to null.
            if (_form == null) {
                var f = Manager.Singleton.ActivateForm(TypeName, true) as PvPCompetitionForm;
                _form = f;

                // A failed or mismatched activation leaves _form null and only logs an error.
                if (f != null) {
                    f.init(armyData);
                } else {
                    _Log.Error("PvPCompetitionForm: create falture!");
                }
            } else {
                close();

                Show(armyData);
            }
        }
        //------------------------------------------------------------------------------
        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam) {
            // updateGUIState runs after every click, including clicks that close the form.
            base.OnButtonEvent(theButton, theEvent, theParam);

            if (ButtonEvent.Click == theEvent) {
                if (_btnClose == theButton) {
                    close();
                } else if (theButton == _btnLeaderBoard) {
                    PvPCompetitionLeaderboardForm.Show();
                } else if (theButton == _btnStartBattle) {
                    _tryStartBattle();

                } else if (theButton == _btnArmyManager) {
                    // The army manager is opened through the location's form; without one the
                    // click does nothing.
                    if(null != Location.instance && Location.instance.form != null) {
                        Location.instance.form.onArmyManagerButtonClick();
                    }

                } else if (theButton == _btnResurrectArmy) {
                    _tryRessurectArmy();
                }
                updateGUIState();
            }
        }
        //------------------------------------------------------------------------------
        private void _lockUI() {
            // Disables every action button while a resurrection request is outstanding, so it
            // cannot be sent twice.
            _btnClose.Enabled = false;
            _btnArmyManager.Enabled = false;
            _btnStartBattle.Enabled = false;
            _btnResurrectArmy.Enabled = false;
        }
        //------------------------------------------------------------------------------
        private void _unlockUI() {
            _btnClose.Enabled = true;
            _btnArmyManager.Enabled = true;
            _btnStartBattle.Enabled = true;
            _btnResurrectArmy.Enabled = _isRessurectAviable;
        }
        //------------------------------------------------------------------------------
        private void _tryRessurectArmy() {
            // The cost is recomputed first, and a zero cost does nothing. When money is short, the
            // minishop opens with _ressurectAction; otherwise the UI is locked and the request is
            // sent.
            if (_updateRessurectCost()) {
                SharedTypes.HeroDescription player_desc = _session.playerData.description;
                if (player_desc.money < _ressurectMoneyCost) {
                    GameMoneyMinishopForm.show(_ressurectAction);
                } else {
                    _lockUI();
                    _session.serverLocation.resurrectCreaturesFitCurrentLeadership(OnRessurectCallback);
                }
            }
        }
        //------------------------------------------------------------------------------
        private void OnRessurectCallback(int result, int status) {
            // Only result 1 keeps the UI locked, waiting for the hero-description update to unlock
            // it; any other result unlocks it at once.
            switch(result) {
                case 1:
                    break;

                default:
                    _unlockUI();
                    break;
            }
        }
        //------------------------------------------------------------------------------
        private bool _updateRessurectCost() {
            List<SharedTypes.ArmyStoreDescription> storeArmiesDesc;
            uint staminaCost;
            // Writes the cost straight into _ressurectMoneyCost. The store army list and the
            // stamina cost are computed but not used.
            SharedTypes.ResurrectHelper.calculateFitCurrentLeadershipCost(_session.playerData.description, out storeArmiesDesc, out _ressurectMoneyCost, out staminaCost);
            
            _txtRecoveryPrice.Format(_ressurectMoneyCost);

            bool show = false;
            // A cost of 0 disables the button, sets the empty tooltip and hides the price, and the
            // false return makes _tryRessurectArmy do nothing.
            if (_ressurectMoneyCost > 0) {
                _btnResurrectArmy.Enabled = _isRessurectAviable = true;
                _btnResurrectArmy.ToolTip.Format("AIF_ResurrectToolTipText");
                show = true;
            } else {
                _btnResurrectArmy.Enabled = _isRessurectAviable = false;
                _btnResurrectArmy.ToolTip.Format("AIF_ResurrectEmptyToolTipText");
            }

            _txtRecoveryPrice.Visible = show;

            return show;
        }

        private void _tryStartBattle() {
            // Without network or session the click is ignored and the form stays open.
            if (!global::Tablet.isNetworkAviable) {
                return;
            }

            if (null == _session) {
                return;
            }

            _session.sendStartBattleWithPlayer(_competition == null ? uint.MaxValue : _competition._id);
            close();
        }
        #region Army changed

        /// <summary>
        /// Handles the session's armiesChanged event while the form is active; dungeon armies are
        /// not looked at. A matching node army re-runs init with fresh data, which refills loot and
        /// recomputes the cost. When it is missing, this form and any open leaderboard are closed.
        /// A null list is only logged.
        /// </summary>
        public void OnArmyChanged(List<SharedTypes.NodeArmyDescription> normalArmies, List<SharedTypes.NodeArmyDescription> dungeonArmies) {
            if (nodeArmyDesc == null)
                return;
            if (normalArmies != null) {
                var matac = normalArmies.Find(army => army.nodeId == nodeArmyDesc.nodeId && army.army.armyId == nodeArmyDesc.army.armyId);
                if (matac != null)
                    init(new ArmyNodeWidget.ArmyData(matac));
                else {
                    _Log.Error("Competition was disabled (ended) for army {0}.", nodeArmyDesc.army.armyId);
                    if (Form != null)
                        close();
                    if (PvPCompetitionLeaderboardForm.Form != null)
                        PvPCompetitionLeaderboardForm.Close();
                }
            } else
                _Log.Error("NodeArmyDescription for army {0} does not exist any more.", nodeArmyDesc.army.armyId);
        }

        private void _subscribeOnCompetitionChange() {
            _session.armiesChanged += OnArmyChanged;
        }

        private void _unsubscribeOncompetitionChange() {
            _session.armiesChanged -= OnArmyChanged;
        }

        #endregion

        /// <summary>
        /// Deactivates whatever instance _form holds at the time of the call.
        /// </summary>
        public static void close() {
            Manager.Singleton.DeactivateForm(_form);
        }

        //------------------------------------------------------------------------------
        public override void KeyDown(KeyCode key) {
            // Keyboard input is not passed on while the tutorial runs.
            if (!TutorialManager.Singleton.Started) {
                base.KeyDown(key);
            }
        }

        //------------------------------------------------------------------------------
        public override void OnActivate() {
            base.OnActivate();
            // The handler added here is removed in OnDeactivate with a new delegate; this works
            // because delegates that wrap the same method on the same instance are equal.
            _session.heroDescUpdated += new System.Action(onUpdateHeroDescription);
            _ressurectAction = new ResurectArmyAction((_) => {
                _tryRessurectArmy();
            });

            _subscribeOnCompetitionChange();   
        }

        //------------------------------------------------------------------------------
        public override void OnDeactivate() {
            _session.heroDescUpdated -= new System.Action(onUpdateHeroDescription);

            _unsubscribeOncompetitionChange();

            // Clearing the slot lets the next Show create a fresh form.
            _form = null;
            base.OnDeactivate();
        }

        //------------------------------------------------------------------------------
        public override void OnUpdate(float theDelta) {
            _updateStartButtonRemainTime -= theDelta;
            if (_updateStartButtonRemainTime < float.Epsilon) {
                // The countdown is reloaded from ArmySelectorForm's interval, so the start button
                // refreshes once per interval rather than every frame.
                _updateStartButtonRemainTime = ArmySelectorForm._deltaUpdateStartButtonstate;
                updateGUIState();
            }
        }

        public void updateGUIState() {
            if (null == _session) {
                return;
            }

            // The start button starts out disabled and is enabled only when an army exists and the
            // remaining wait is within ArmySelectorForm's threshold.
            _btnStartBattle.Enabled = false;
            if (_session.isEmptyArmy()) {
                _btnStartBattle.ToolTip.TextId = "AS_StartBattleNoArmyTip";
            } else {
                System.TimeSpan timeToAccess = Helper.getTimeRemainToAccessRaitingAsyncPvp(_session, false);
                if(timeToAccess <= ArmySelectorForm._smallestTimeForCompareAccessRatingPvpBattle) {
                    _btnStartBattle.ToolTip.TextId = "AS_StartBattlePVPTip";
                    _btnStartBattle.Enabled = true;
                    _btnStartBattle.TextId = "AS_StartBattleButton";
                } else {
                    _btnStartBattle.ToolTip.TextId = "AS_StartBattlePVPTip_Locked";
                    _btnStartBattle.ToolTip.Format(TimeFormat.round(timeToAccess));
                    _btnStartBattle.TextId = "AS_WaitForBattleButton";
                    // Only the minutes and seconds components are shown, for example 2 minutes 5
                    // seconds gives "02:05"; a remaining 1:02:05 also shows as "02:05".
                    _btnStartBattle.Format(timeToAccess.Minutes.ToString("D2") + ":" + timeToAccess.Seconds.ToString("D2"));
                }
            }
        }

        public SharedTypes.PvpCompetition GetCompetition() {
            return _competition;
        }

        public uint GetCompetitionId() {
            uint compId = uint.MaxValue;
            if (_competition != null)
                compId = _competition._id;
            return compId;
        }

        /// <summary>
        /// Maps a competition condition to the lowercase suffix used by init for text keys and
        /// image paths; Unknown gives "none" and any unmapped value gives an empty string.
        /// </summary>
        public static string GetCompetitionTypeName(SharedTypes.PvpCompetition.Condition type) {
            switch (type) {
                case SharedTypes.PvpCompetition.Condition.Unknown:
                    return "none";
                case SharedTypes.PvpCompetition.Condition.Grossmeister:
                    return "grossmeister";
                case SharedTypes.PvpCompetition.Condition.LeadershipCapped:
                    return "blitzkrieg";
                case SharedTypes.PvpCompetition.Condition.NoArmor:
                    return "no_armor";
                case SharedTypes.PvpCompetition.Condition.NoRunes:
                    return "no_runes";
                case SharedTypes.PvpCompetition.Condition.NoRunesNoArmor:
                    return "for_honor";
                case SharedTypes.PvpCompetition.Condition.NoLicenses:
                    return "no_licenses";
                default:
                    return string.Empty;
            }
        }
    }
}
