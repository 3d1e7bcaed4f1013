/*
 * Shows a window describing an enemy army on the adventure map and lets the player start a battle
 * against it, buy off its cooldown, resurrect their own creatures or invite friends. Show
 * activates a single static instance through the form manager and calls init, which reads the
 * node's army description and fills the enemy, loot, resurrection and cooldown sections. While
 * active, the form listens to the session's hero and army change events and refreshes the same
 * sections from them. Deactivation drops those subscriptions and clears the static instance, so
 * the next Show builds a new one. Button clicks route to the try methods, which may open shop
 * forms or queue session tasks.
 */
using System.Collections.Generic;
using System;
using Logic;
using SharedTypes;
using System.IO;
using Common.Logger;

namespace Gui
{
    public class ArmyInfoForm : Form
    {
        private static readonly Logger _Log = Logger.get(typeof(ArmyInfoForm));

        /// <summary>
        /// Session captured when the form object is created. Later calls go through this reference,
        /// and init, _updateInvites and _tryStartBattle return early while it is null.
        /// </summary>
        private LogicSession _session = GameCore.getSession();

        public const string TypeName = "ArmyInfoForm";
        public enum Mode
        {
            PvE,
            MatchMaking
        }

        /// <summary>
        /// Folder for enemy avatars; init appends the army template's icon name to it.
        /// </summary>
        private static string avatarsPath = @"textures/units_avatars/";
        /// <summary>
        /// Backing field of Form: the single active instance, set by Show and cleared in
        /// OnDeactivate.
        /// </summary>
        private static ArmyInfoForm _form = null;

        //widgets
        [BindWidget("imgBackground")] protected ImageWidget _imgBackground;        
        [BindWidget("globalCloseBtn")] protected ButtonWidget _btnClose;
        [BindWidget("btnResurrectArmy")] protected ButtonWidget _btnResurrectArmy;
        [BindWidget("btnArmyManager")] protected ButtonWidget _btnArmyManager;
        [BindWidget("txtRecoveryPrice")] protected RichTextWidget _txtRecoveryPrice;
        [BindWidget("txtEmenyName")] protected RichTextWidget _txtEmenyName;
        [BindWidget("txtEmenyLevelValue")] protected RichTextWidget _txtEmenyLevelValue;
        [BindWidget("txtEmenyLevelText")] protected RichTextWidget _txtEmenyLevelText;
        [BindWidget("imgEnemyAvatar")] protected ImageWidget _imgEnemyAvatar;
        [BindWidget("imgEnemyAvatarPlank")] protected ImageWidget _imgEnemyAvatarPlank;
        [BindWidget("wgtEnemyArmyInfo")] protected Widget _wgtEnemy;
        [BindWidget("wgtPlayerArmyInfo")] protected ArmyPlayerInfoWidget _wgtPlayerArmyInfo;
        [BindWidget("txtLootTitle")] protected RichTextWidget _txtLootTitle;
        [BindWidget("wgtLoot")] protected Widget _wgtLoot;
        [BindWidget("inviteBtn")] protected ButtonWidget _inviteButton;
        [BindWidget("inviteBand")] protected ImageWidget _inviteBand;
        [BindWidget("doubledExp")] protected RichTextWidget _doubledExp;
        [BindWidget("doubledExpBand")] protected ImageWidget _doubledExpBand;
        [BindWidget("waitFriends")] protected AnimationWidget _waitFriends;

        [BindWidget("btnStartBattle")] protected ButtonWidget _btnStartBattle;
        [BindWidget("btnBuyBattle")] protected ButtonWidget _btnBuyBattle;
        [BindWidget("txtWaitTime")] protected RichTextWidget _txtWaitTime;

        /// <summary>
        /// Battle session id of the shown army, passed to sendStartBattleWithArmy when a battle
        /// starts.
        /// </summary>
        private uint _sessionId;
        private bool _isDungeon;
        private uint _startBattleStaminaCost;
        /// <summary>
        /// Whether the social network supports doubled experience. init recomputes it, and it gates
        /// the invite button.
        /// </summary>
        private bool _isX2 = true;

        /// <summary>
        /// Dungeon army id; stays uint.MaxValue unless init receives dungeon data.
        /// </summary>
        private uint _dungeonArmyID = uint.MaxValue;

        /// <summary>
        /// Only _updateDungeonState can clear this. When it is false, the start button opens the
        /// dungeon friends form instead of starting a battle.
        /// </summary>
        private bool _isCanStartBattle = true;
        /// <summary>
        /// Remaining cooldown. It holds TimeSpan.MinValue until _checkCooldownArmy first runs, and
        /// zero once a check finds no cooldown pending.
        /// </summary>
        private TimeSpan _cooldownWait = TimeSpan.MinValue;

        private ArmyDescription enemyArmyDesc;
        private NodeArmyDescription nodeArmyDesc;
        private HeroDungeonInfo dungeonArmyInfo;

        /// <summary>
        /// How often, in session counts, the invite dialog may appear; 5 unless the binding sets
        /// another value.
        /// </summary>
        [BindAttribute("invite_friends_frequency")] private int _inviteFriendsFrequency = 5;

        public ArmyInfoForm()
        {
            // Reset runs only for this exact type, so derived form classes do not get it from this
            // constructor.
            if (GetType() == typeof(ArmyInfoForm))
            {
                Reset();
            }
        }

        public static ArmyInfoForm Form
        {
            get { return _form; }
            private set { _form = value; }
        }

        /// <summary>
        /// Template id of the shown army; UInt32.MaxValue before one is shown.
        /// </summary>
        public uint getArmyId()
        {
            return enemyArmyDesc != null ? enemyArmyDesc.armyId : UInt32.MaxValue;
        }

        public ButtonWidget getStartBattleButton()
        {
            return _btnStartBattle;
        }

        public override string GetTypeName()
        {
            return TypeName;
        }



        private void _initBack()
        {
            // The image name is the current node's background file name without folder or
            // extension, placed in the adventure backgrounds folder; e.g. a background of
            // "maps/forest.png" becomes "textures/interface/adventure/backgrounds/forest".
            string backgroundName = string.Format("textures/interface/adventure/backgrounds/{0}", Path.GetFileNameWithoutExtension(Location.instance.currentNode.background));
            _imgBackground.ImageId = backgroundName;
        }

        /// <summary>
        /// Costs from the last _updateRessurectCost call; _tryRessurectArmy compares them with the
        /// hero's money and stamina.
        /// </summary>
        private uint _ressurectMoneyCost = 0;
        private uint _ressurectStaminaCost = 0;
        /// <summary>
        /// Kept so that _unlockUI restores the resurrect button to its cost-based state instead of
        /// simply enabling it.
        /// </summary>
        private bool _isRessurectAviable = false;
        /// <summary>
        /// Created in OnActivate and passed to the minishop forms, so a purchase there can retry
        /// the resurrection.
        /// </summary>
        private ResurectArmyAction _ressurectAction;

        /// <summary>
        /// Fills the form from one map army. It returns early, leaving the widgets as they were,
        /// when the session or data is null, or when the army description or its template is
        /// missing.
        /// </summary>
        public void init(ArmyNodeWidget.ArmyData armyData)
        {
            if (_session == null || armyData == null)
                return;
            // Set before _updateDungeonState, which makes no changes for non-dungeon armies.
            _isDungeon = armyData.armyType == ArmyNodeWidget.ArmyData.ArmyType.Dungeon;

            _initBack();
            
            SocialNetworkApi api = GameCore.getSocialNetworkApi();
            _isX2 = (api != null) && (api.IsSupportedExpX2());

            nodeArmyDesc = armyData.armyDesc;
            enemyArmyDesc = nodeArmyDesc.army;
            if( enemyArmyDesc == null)
            {
                UnityEngine.Debug.LogError("\nNot found EnemyArmyDescriptor!");
                return;
            }
            _sessionId = enemyArmyDesc.armySessionId;
            ArmyTemplate armyTemplate = _session.armiesContainer.getArmy(enemyArmyDesc.armyId);
            if(armyTemplate == null)
            {
                UnityEngine.Debug.LogError("\nNot found army template:" + enemyArmyDesc.armyId);
                return;
            }
            _txtEmenyLevelValue.Format(Helper.getArmyLevel(enemyArmyDesc));
            _txtEmenyName.Format(armyTemplate.name);
            _imgEnemyAvatar.ImageId = avatarsPath + armyTemplate.icon;
            _updateRelativePower();

            string plankPath = "textures/interface/army_info/army_ramk_";
            // The plank frame name depends on the army type, and unknown types fall back to the
            // simple frame. Only the dungeon branch also loads dungeon state.
            switch (armyData.armyType)
            {
                case ArmyNodeWidget.ArmyData.ArmyType.Dungeon:
                    plankPath += "dungeon"; 
                    _dungeonArmyID = armyData.dungeonArmyInfo.armyId;
                    _updateDungeonState();
                    break;
                case ArmyNodeWidget.ArmyData.ArmyType.Normal:
                    plankPath += "simple"; 
                    break;
                case ArmyNodeWidget.ArmyData.ArmyType.Quest:
                    plankPath += "quest";
                    break;
                case ArmyNodeWidget.ArmyData.ArmyType.DailyQuest:
                    plankPath += "daily";
                    break;
                case ArmyNodeWidget.ArmyData.ArmyType.StoryQuest:
                    plankPath += "queststory";
                    break;
                default:
                    plankPath += "simple";
                    break;

            }
            _imgEnemyAvatarPlank.ImageId = plankPath;
            _fillEnemy(enemyArmyDesc);
            _fillLoot(enemyArmyDesc);
            // The cooldown update runs last because, when no cooldown is pending, it rewrites the
            // start button's text parameter, tooltip and enabled state.
            _updateRessurectCost();
            _updateArmyCooldown();
        }

        /// <summary>
        /// The label text compares the enemy army's weight with the weight of the player's active
        /// army. It is rerun on hero updates because the player's army may change.
        /// </summary>
        private void _updateRelativePower()
        {
            _txtEmenyLevelText.Format(Helper.getArmyWeightTextLabel(Helper.getArmyWeight(enemyArmyDesc),
                Helper.getArmyWeight(_session.playerData.description.activeArmyDescription)));
        }

        /// <summary>
        /// Handler for the session's heroDescUpdated event, subscribed in OnActivate. It also
        /// re-enables buttons that were locked during a resurrection request.
        /// </summary>
        public void onUpdateHeroDescription()
        {
            _updatePlayerArmy();
            _unlockUI();
            _updateRessurectCost();
            _updateArmyCooldown();
            _updateRelativePower();
        }

        #region EnemyInfo

        private void _fillEnemy(ArmyDescription desc)
        {
            ArmyEnemyInfoWidget enemyInfo = null;
            LogicSession session = GameCore.getSession();
            if (session != null)
            {
                enemyInfo = new ArmyEnemyInfoWidget();
                // Enemy stacks are shown only if the player holds the army inspector license and
                // the tutorial is not running.
                enemyInfo.setShowStacks(session.playerData.checkLicense(Shared.GlobalImpacts.GlobalImpactsIds.GlobalLicenseArmyInspector) && !TutorialManager.Singleton.Started);
                enemyInfo.setNpcData(desc);
                // The previous enemy widget is removed, so repeated init calls replace it rather
                // than add another.
                _wgtEnemy.RemoveAllChilds();
                _wgtEnemy.AddChild(enemyInfo);
            }
        }

        private void _fillLoot(ArmyDescription desc)
        {
            // Cleared first so that re-initialisation does not duplicate loot items. With no loot,
            // the title is hidden and nothing is added.
            _wgtLoot.RemoveAllChilds();

            List<LootTableSimple> loot = desc.loot;
            if (loot == null || loot.Count == 0)
            {
                _txtLootTitle.Visible = false;
                return;
            }
            _txtLootTitle.Visible = true;
            SizerWidget sizer = SizerWidget.addAlignedRow(_wgtLoot, delegate(SizerWidget sizer2)
            {
                _addLootItems(sizer2, loot);
            });
            sizer.setMouseVisibleRecursive(false);
        }

        private void _addLootItems(SizerWidget sizer, List<LootTableSimple> loot)
        {
            if (TutorialManager.Singleton.Started)
                return;
            foreach (LootTableSimple table in loot)
            {
                // Each item's chance is its group's chance divided by the table total. A
                // probability table uses 100, so a chance of 25 gives 0.25. Otherwise the total is
                // the sum of the group chances, so groups of 30 and 10 give 0.75 and 0.25. A total
                // of zero leaves the chances undivided.
                float total = 0;
                if( table.isProbability == true )
                {
                    total = 100 ;
                }
                else
                {
                    foreach (LootTableItemsSimple itemList in table.chances)
                    {
                        total += itemList.chance;
                    }
                }
                // Every item in a group gets the group's chance, so a group of two items yields
                // two widgets with the same value.
                foreach (LootTableItemsSimple itemList in table.chances)
                {
                    foreach (LootTableRecSimple it in itemList.items)
                    {
                        float chance = itemList.chance;
                        if (total > 0)
                            chance /= total;
                        LootItemWidget lootItem = new LootItemWidget();
                        lootItem.setItem(chance, it,false,table.isProbability,table.countScaleBy);
                        // Each item's mouse events are forwarded to the form through
                        // OnLootItemEvent.
                        lootItem.Listener += OnLootItemEvent;
                        sizer.AddChild(lootItem).SetFlexible(false);
                    }
                }
            }
        }

        /// <summary>
        /// Relays a loot item's mouse events to this form's own mouse handlers. The parameters are
        /// cast to a key code, a position and, for clicks, an integer, so the item must send those
        /// types.
        /// </summary>
        public void OnLootItemEvent(LootItemWidget theWidget, LootItemWidget.LootItemEvent theEvent, object theParam1, object theParam2, object theParam3)
        {
            switch (theEvent)
            {
                case LootItemWidget.LootItemEvent.MouseEnter:
                    MouseEnter();
                    break;
                case LootItemWidget.LootItemEvent.MouseLeave:
                    MouseLeave();
                    break;
                case LootItemWidget.LootItemEvent.MouseDown:
                    MouseButtonDown((UnityEngine.KeyCode)theParam1, (Geom2d.Vector)theParam2);
                    break;
                case LootItemWidget.LootItemEvent.MouseClick:
                    MouseButtonClick((UnityEngine.KeyCode)theParam1, (Geom2d.Vector)theParam2, (Int32)theParam3);
                    break;
            }
        }
        #endregion

        #region invites

        /// <summary>
        /// Static entry for refreshing the invite widgets; it does nothing while no form is shown.
        /// </summary>
        public static void updateInvites()
        {
            if (_form != null)
                _form._updateInvites();
        }

        private void _updateInvites()
        {
            if (_session == null)
                return;
            // Visibility is chained. The invite button needs doubled-experience support and no
            // running tutorial. Under it, the invite band shows when no doubled rewards remain and
            // the doubled-experience band when some do; e.g. a count of 3 shows that band and,
            // unless the session is waiting for friends, the number 3.
            _inviteButton.Visible = _isX2 && !TutorialManager.Singleton.Started;
            _inviteBand.Visible = _inviteButton.Visible && _session.playerData.description.doubledRewardCount == 0;
            _doubledExpBand.Visible = _inviteButton.Visible && _session.playerData.description.doubledRewardCount > 0;
            _doubledExp.Visible = _doubledExpBand.Visible && !_session.waitForFriends;
            _doubledExp.Format(_session.playerData.description.doubledRewardCount);
            // The waiting animation is started or stopped to match the session flag, independent
            // of the invite button.
            _waitFriends.Visible = _session.waitForFriends;
            if (_waitFriends.Visible)
                _waitFriends.Start();
            else
                _waitFriends.Stop();
        }
        #endregion

        private void _updateDungeonState()
        {
            // Looked up by node id and dungeon army id. Non-dungeon armies or missing info leave
            // the start button and _isCanStartBattle unchanged.
            dungeonArmyInfo = _session.playerData.dungeonManager.getDungeonInfo(nodeArmyDesc.nodeId, _dungeonArmyID);
            if (dungeonArmyInfo == null || !_isDungeon)
                return;
            _isCanStartBattle = dungeonArmyInfo.canStartBattle();
            if (_isCanStartBattle)
            {
                _btnStartBattle.TextId = "AIF_StartBattle";
                _btnStartBattle.Format(_startBattleStaminaCost);
            }
            else
            {
                // When the dungeon cannot start a battle yet, the button text changes, and
                // _tryStartBattle opens the dungeon friends form instead.
                _btnStartBattle.TextId = "AIF_ExpandArmy";
            }
        }

        /// <summary>
        /// Recalculates the money and stamina needed to resurrect creatures up to the current
        /// leadership, then updates the price text, button and tooltip. It returns true when either
        /// cost is above zero, meaning there is something to resurrect.
        /// </summary>
        private bool _updateRessurectCost()
        {
            List<ArmyStoreDescription> ressurectList;
            ResurrectHelper.calculateFitCurrentLeadershipCost(_session.playerData.description, out ressurectList, out _ressurectMoneyCost, out _ressurectStaminaCost);
            _txtRecoveryPrice.Format(_ressurectMoneyCost, _ressurectStaminaCost);
            bool result = false;
            if (_ressurectMoneyCost > 0 || _ressurectStaminaCost > 0)
            {
                _isRessurectAviable = _btnResurrectArmy.Enabled = true;
                _btnResurrectArmy.ToolTip.Format("AIF_ResurrectToolTipText");
                result = true;
            }
            else
            {
                _isRessurectAviable = _btnResurrectArmy.Enabled = false;
                _btnResurrectArmy.ToolTip.Format("AIF_ResurrectEmptyToolTipText");
            }
            _txtRecoveryPrice.Visible = result;
            return result;
        }

        /// <summary>
        /// Returns true while the node army's cooldown, stored as DateTime binary data, is later
        /// than server time, and stores the remaining span. The buy button is enabled only if the
        /// cooldown reset shop item exists, in which case it shows that item's price icon and
        /// price.
        /// </summary>
        private bool _checkCooldownArmy()
        {
            DateTime now = _session.serverTime;
            DateTime cooldown = DateTime.FromBinary(nodeArmyDesc.cooldownTime);

            if (cooldown > now)
            {
                _cooldownWait = cooldown.Subtract(now);
                SharedTypes.ItemForCredits2 shopItem = Logic.ShopHelper.getPremiumShopItem((uint)GameCore.getSession().baseCoefficients.armyResetCooldownItemId);
                if (shopItem == null)
                {                    
                    _btnBuyBattle.TextId = "AIF_BattleLockedByCooldown";
                    _btnBuyBattle.Enabled = false;
                }
                else
                {
                    _btnBuyBattle.Format("AIF_BuyBattleImage", Logic.ShopHelper.getPriceIconId(shopItem.credits, true), shopItem.actualPrice);
                    _btnBuyBattle.Enabled = true;
                }
                return true;
            }
            // No cooldown is pending, so the wait is set to zero.
            _cooldownWait = new TimeSpan(0, 0, 0, 0, 0);
            return false;
        }

        /// <summary>
        /// Switches between cooldown mode (wait text and buy button) and battle mode (start
        /// button). It returns true in cooldown mode, which _tryUnlockArmy uses as its
        /// precondition. Invites are refreshed first on every call.
        /// </summary>
        private bool _updateArmyCooldown()
        {
            _updateInvites();
            if (_checkCooldownArmy())
            {
                _parseWaitTime();
                _txtWaitTime.Visible = _btnBuyBattle.Visible = true;
                _btnStartBattle.Visible = false;
                return true;
            }
            else
            {
                _btnStartBattle.Format(nodeArmyDesc.stamina);
                _txtWaitTime.Visible = _btnBuyBattle.Visible = false;
                _btnStartBattle.Visible = true;
                if (_session.isEmptyArmy())
                    _btnStartBattle.ToolTip.TextId = "AS_StartBattleNoArmyTip";
                else
                {
                    _btnStartBattle.ToolTip.TextId = "AS_StartBattlePVETip";
                    _btnStartBattle.ToolTip.Format(nodeArmyDesc.stamina);
                }
                // Start stays disabled while a start request is pending or the player's army is
                // empty.
                _btnStartBattle.Enabled = !_session.waitingForStartBattle && !_session.isEmptyArmy();
                return false;
            }
        }

        /// <summary>
        /// Chooses a text by the size of the wait and passes only the whole components it needs.
        /// For example, 90 minutes picks the over-one-hour text with 1 hour and 30 minutes. 2 days
        /// 5 hours picks the over-one-day text with 2, 5 and the minutes. 30 seconds picks the
        /// under-a-minute text with no values.
        /// </summary>
        private void _parseWaitTime()
        {
            if (_cooldownWait.TotalMinutes < 1)
            {
                _txtWaitTime.TextId = "AIF_WaitTime_LessMinute";
            }
            else if (_cooldownWait.TotalMinutes >= 1 && _cooldownWait.TotalHours < 1)
            {

                _txtWaitTime.TextId = "AIF_WaitTime_WithInAnHour";
                _txtWaitTime.Format(_cooldownWait.Minutes);
            }
            else if (_cooldownWait.TotalHours >= 1 && _cooldownWait.TotalDays < 1)
            {
                _txtWaitTime.TextId = "AIF_WaitTime_MoreOneHour";
                _txtWaitTime.Format(_cooldownWait.Hours, _cooldownWait.Minutes);
            }
            else if (_cooldownWait.TotalDays >= 1)
            {
                _txtWaitTime.TextId = "AIF_WaitTime_MoreOneDay";
                _txtWaitTime.Format(_cooldownWait.Days, _cooldownWait.Hours, _cooldownWait.Minutes);
            }
        }

        private void _updatePlayerArmy()
        {
            _wgtPlayerArmyInfo.InvalidateData();
        }

        /// <summary>
        /// Opens the form for an army. If a form is already shown, it is closed and Show is called
        /// again with the same data, so the army appears in a newly activated form. A null result
        /// from the manager is only logged.
        /// </summary>
        public static void Show(ArmyNodeWidget.ArmyData armyData)
        {
            if (armyData == null)
                return;
            if (_form == null)
            {
                _form = Manager.Singleton.ActivateForm(TypeName, true) as ArmyInfoForm;
                if (_form != null)
                {
                    _form.init(armyData);
                    Goto.GotoManager.instance.onShowArmyInfoForm(_form);
                }
                else
                {
                    _Log.Error("ArmyInfoForm: create falture!");
                }
            }
            else
            {
                close();
                Show(armyData);
            }
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        { 
            // Base handling runs first. Only clicks are handled here, and the clicked widget is
            // matched by identity.
            base.OnButtonEvent(theButton, theEvent, theParam);
            if (theEvent == ButtonEvent.Click)
            {
                if (_btnClose == theButton)
                {
                    close();
                }
                else if(_inviteButton == theButton)
                {
                    InviteFriendForm.inviteFriends();   
                }
                else if(_btnStartBattle == theButton)
                {
                    // The Goto manager is notified before the start attempt, even when that
                    // attempt does nothing.
                    Goto.GotoManager.instance.onClickStartBattleArmyInfoForm();
                    _tryStartBattle();
                }
                else if (_btnBuyBattle == theButton)
                {
                    _tryUnlockArmy();
                }
                else if (_btnArmyManager == theButton)
                {
                   if ((null != Location.instance) && (null != Location.instance.form))
                   {
                       Location.instance.form.onArmyManagerButtonClick();    
                    } 
                }
                else if (_btnResurrectArmy == theButton)
                {
                    _tryRessurectArmy();
                }
            }
        }

        /// <summary>
        /// Costs are recomputed first, and nothing happens when there is nothing to resurrect.
        /// Money is checked before stamina. A shortfall opens the matching minishop with
        /// _ressurectAction, which calls this method again. Otherwise the buttons are locked and
        /// the request waits for the server callback.
        /// </summary>
        private void _tryRessurectArmy()
        {
            if (_updateRessurectCost())
            {
                HeroDescription desc = _session.playerData.description;
                if (desc.money < _ressurectMoneyCost)
                    GameMoneyMinishopForm.show(_ressurectAction);
                else if (desc.stamina < _ressurectStaminaCost)
                    StaminaMinishopForm.show(null, _ressurectAction);
                else
                {
                    _lockUI();
                    _session.serverLocation.resurrectCreaturesFitCurrentLeadership(OnRessurectCallback);
                }
            }
        }

        /// <summary>
        /// Acts only while a cooldown is pending. It queues a trade task carrying the reset item,
        /// its shop offer and the army's global node and template ids. It returns silently if the
        /// shop item is missing and logs an error if the item defaults are missing.
        /// </summary>
        private void _tryUnlockArmy()
        {
            if (_updateArmyCooldown())
            {
                uint armyTemplateId = enemyArmyDesc.armyId;
                // The global node id is built from the location uid and the current node uid.
                uint globalNodeId = Logic.PlayerPersistentData.getGlobalNodeId(_session.location.uid, _session.location.currentNode.uid);

                SharedTypes.ItemForCredits2 shopItem = Logic.ShopHelper.getPremiumShopItem((uint)GameCore.getSession().baseCoefficients.armyResetCooldownItemId);
                if (shopItem == null)
                    return;

                Loot.ItemDesc itemDesc = GameCore.getSession().itemsCollection.getItemDefaults((uint)GameCore.getSession().baseCoefficients.armyResetCooldownItemId);
                if (itemDesc == null)
                {
                    _Log.Error("OnResetNodeArmyCallback error: itemDesc == null!");
                    return;
                }

                ArmyCooldownTradeTask task = new ArmyCooldownTradeTask();
                GameCore.getSession().addTask(task);
                task.itemDesc = itemDesc;
                task.shopItem = shopItem;
                task.globalNodeId = globalNodeId;
                task.armyTemplateId = armyTemplateId;
            }
        }

        private void _lockUI()
        {
            _btnClose.Enabled = false;
            _btnArmyManager.Enabled = false;
            _btnStartBattle.Enabled = false;
            _btnBuyBattle.Enabled = false;
            _btnResurrectArmy.Enabled = false;
        }

        /// <summary>
        /// The resurrect button follows the last cost check instead of being enabled outright.
        /// </summary>
        private void _unlockUI()
        {
            _btnClose.Enabled = true;
            _btnArmyManager.Enabled = true;
            _btnStartBattle.Enabled = true;
            _btnBuyBattle.Enabled = true;
            _btnResurrectArmy.Enabled = _isRessurectAviable;
        }
        /// <summary>
        /// A result other than 1 unlocks the buttons here. For result 1 they stay locked here, and
        /// onUpdateHeroDescription is the other place that unlocks them.
        /// </summary>
        private void OnRessurectCallback(int result, int status)
        {
            if (result != 1)
            {
                _unlockUI();
            }
        }

        /// <summary>
        /// Does nothing without a network or a session. A startable battle is sent and the form
        /// closed. A dungeon that cannot start opens the friends form, and other cases do nothing.
        /// </summary>
        private void _tryStartBattle()
        {
            if (!global::Tablet.isNetworkAviable)
                return;
            if (_session == null) return;
            if (_isCanStartBattle)
            {
                _session.sendStartBattleWithArmy(_sessionId, true, _isDungeon);
                close();
            }
            else if (_isDungeon)
            {
                DungeonFriendsForm.Show(dungeonArmyInfo);
            }
        }

        /// <summary>
        /// Handler for armiesChanged. It picks the dungeon or normal list to match this army and
        /// finds the entry with the same node id and army template id. It then re-runs init with
        /// that entry; a missing list or entry is only logged.
        /// </summary>
        public void OnArmyChanged(List<NodeArmyDescription> normalArmies, List<NodeArmyDescription> dungeonArmies)
        {
            var armies = _isDungeon ? dungeonArmies : normalArmies;

            if (armies != null)
            {
                var changedArmyDesc = armies.Find(army => army.nodeId == nodeArmyDesc.nodeId && army.army.armyId == nodeArmyDesc.army.armyId);
                if (changedArmyDesc != null)
                {
                    ArmyNodeWidget.ArmyData newArmyData = new ArmyNodeWidget.ArmyData(changedArmyDesc);
                    init(newArmyData);
                }
                else
                {
                    _Log.Error("Failed to find updated NodeArmyDescription for army {0}.", nodeArmyDesc.army.armyId);
                }
            }
            else
            {
                _Log.Error("NodeArmyDescription for army {0} does not exist any more.", nodeArmyDesc.army.armyId);
            }
        }

        private void _subscribeOnArmyChange()
        {
            _session.armiesChanged += OnArmyChanged;
        }

        private void _unsubscribeOnArmyChange()
        {
            _session.armiesChanged -= OnArmyChanged;
        }

        /// <summary>
        /// Deactivates the current static instance through the form manager.
        /// </summary>
        public static void close()
        {
            Manager.Singleton.DeactivateForm(_form);
        }
        /// <summary>
        /// Subscriptions made here are undone in OnDeactivate. The resurrection action is rebuilt
        /// on each activation.
        /// </summary>
        public override void OnActivate()
        {
            base.OnActivate();
            _session.heroDescUpdated += onUpdateHeroDescription;
            _ressurectAction = new ResurectArmyAction(
                delegate(ResurectArmyAction q)
                {
                    _tryRessurectArmy();
                });
            _subscribeOnArmyChange();
            _tryShowInviteFriendDialog();
        }

       

        public override void OnDeactivate()
        {
            _session.heroDescUpdated -= onUpdateHeroDescription;
            _unsubscribeOnArmyChange();
            // Clearing the static instance lets Show create a new form next time and makes
            // updateInvites do nothing.
            _form = null;
            base.OnDeactivate();
        }

        /// <summary>
        /// Static, so the invite dialog is queued at most once across all form instances; nothing
        /// in this class resets it.
        /// </summary>
        private static bool _WasInviteFriendDialogShowed = false;

        public void _tryShowInviteFriendDialog()
        {
            if (_WasInviteFriendDialogShowed)
                return;
            // The dialog is shown only when the stored session count is a multiple of the
            // frequency; e.g. with 5, on counts 0, 5, 10 and 15.
            if (GameSettings.GetIntOption(GameSettings.Options.SESSIONS_COUNT) % _inviteFriendsFrequency != 0)
                return;
            SocialNetworkApi api = GameCore.getSocialNetworkApi();
            if (api == null || !(api.IsSupportedInvite()))
                return;
            GameCore.getSession().addTask(new ShowInviteFriendMsgTask());
            _WasInviteFriendDialogShowed = true;
        }
    }
}
