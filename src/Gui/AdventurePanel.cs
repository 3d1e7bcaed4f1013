/*
 * Runs the main adventure screen form. It binds its named layout widgets, connects them to the
 * logic session, and keeps the command buttons' enabled state, tooltips and blink animations in
 * step with the player's data. OnActivate subscribes to session events and runs _init, which
 * configures widgets, chat and listeners; OnDeactivate removes those subscriptions again, so the
 * two calls must stay paired. updateServices is the shared refresh path, reached from
 * hero-description updates, GUI-state updates and updateWidgetsStates. Blink flags are stored in
 * static LogicSession fields, so they outlive the form and are re-applied when the hero
 * description refreshes. Each frame, OnUpdate polls hotkeys and lets the nested RaidButton recheck
 * itself at a throttled rate.
 */
namespace Gui
{
    using Graphics;
    using ZalsaRio.UnityClient;
    using Logic;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class AdventurePanel : Form
    {
        /// <summary>
        /// GetTypeName returns this value. _updateHotKeys compares the focused form's type name
        /// against it to tell whether this panel itself has focus.
        /// </summary>
        public const string TypeName = "AdventurePanel";
        private const string backPath = "textures/interface/adventure/backgrounds/";
        private static readonly Common.Logger.Logger _Log = Common.Logger.Logger.@get(typeof(AdventurePanel));
        /// <summary>
        /// Set once by _setPlayerFace. While it is non-null, _initPlayerAvatar does not request the
        /// avatar again.
        /// </summary>
        public Image playerAvatarImage;
        /// <summary>
        /// Filled in OnBindWidget with every child whose lower-cased name contains both "event" and
        /// "art". _init then shows only the ones that match the current session event.
        /// </summary>
        private List<Widget> _specialArt = new List<Widget>();
        [BindWidget("activeBuffsPanel")]
        private PanelWidget _activeBuffsPanel;
        [BindWidget("actors_panel")]
        public ActorsPanelWidget actorsPanel { get; private set; }
        [BindWidget("AdvPanel")]
        public AnchorWidget AdvPanel { get; private set; }
        [BindWidget("bagBtn")]
        private ButtonWidget _bagBtn;
        [BindWidget("armyManagerBtn")]
        private ButtonWidget _armyManagerBtn;
        [BindWidget("spellbookBtn")]
        private ButtonWidget _spellbookBtn;
        [BindWidget("spellbookBlink")]
        private AnimationWidget _spellbookBlink;
        [BindWidget("questJournalBtn")]
        private ButtonWidget _questJournalBtn;
        [BindWidget("workshopBtn")]
        private ButtonExWidget _workshopButton;
        [BindWidget("workshopBlink")]
        private AnimationWidget _workshopBlink;
        [BindWidget("premiumShopPanel")]
        private Widget _premiumShopPanel;
        [BindWidget("premiumShopBtn")]
        private ButtonWidget _premiumShopBtn;
        [BindWidget("duelPanel")]
        private Widget _duelPanel;
        [BindWidget("duelBtn")]
        private ButtonWidget _duelBtn;
        [BindWidget("clanPanel")]
        private Widget _clanPanel;
        [BindWidget("clanBtn")]
        private ButtonWidget _clanBtn;
        [BindWidget("patrolPanel")]
        private Widget _patrolPanel;
        [BindWidget("patrolBtn")]
        private ButtonWidget _patrolBtn;
        [BindWidget("mailPanel")]
        private Widget _mailPanel;
        [BindWidget("mailBtn")]
        private ButtonWidget _mailBtn;
        [BindWidget("raidPanel")]
        private Widget _raidPanel;
        /// <summary>
        /// This field has no BindWidget attribute. OnBindWidget creates it when a child named
        /// "raidBtn" is bound. OnUpdate, OnButtonEvent and updateServices dereference it, so the
        /// layout must contain that button.
        /// </summary>
        private RaidButton _raidButton;
        [BindWidget("movementForStaminaForm")]
        private MovementForStamina _movementForStaminaForm;
        [BindWidget("hero_info_bar")]
        public HeroInfoBarWidget heroInfoBar { get; private set; }
        /// <summary>
        /// Binding these three properties writes straight into static fields on SubNodeBehaviour,
        /// Player and NodeBehaviour. Those classes can then reach the z-anchor widgets without
        /// holding a reference to this panel.
        /// </summary>
        [BindWidget("subNodesZAnchor")]
        private Widget _SubNodesZAnchor { get { return SubNodeBehaviour.SubNodesZAnchor; } set { SubNodeBehaviour.SubNodesZAnchor = value; } }
        [BindWidget("playerZAnchor")]
        private Widget _playerZAnchor { get { return Player.playerZAnchor; } set { Player.playerZAnchor = value; } }
        [BindWidget("nodesZAnchor")]
        private Widget _nodesZAnchor { get { return NodeBehaviour.nodesZAnchor; } set { NodeBehaviour.nodesZAnchor = value; } }
        [BindWidget("ChatLog")]
        public ChatWidget chatWidget { get; private set; }
        [BindWidget("BottomPanel")]
        private Widget _bottomPanel;
        [BindWidget("FriendPanel")]
        protected AnchorWidget _friendPanel;
        [BindWidget("settingPanel")]
        private Gui.Customs.SettingsWidget _settings;
        [BindWidget("FriendHSButton")]
        protected CheckboxCompositeWidget _btnFriendHS;
        [BindWidget("FriendsPanel")]
        public FriendsWidget friendsPanel;
        [BindWidget("informer_widget")]
        public Gui.MessageInformerWidget informer;
        [BindWidget("NewUnitInfo")]
        private NewItemInfoWidget _newUnitInfo;
        [BindWidget("NewItemInfo")]
        private NewItemInfoWidget _newItemInfo;
        /// <summary>
        /// Assigned in _init from Location.instance. updateServices reads its currentNode, so
        /// refreshes depend on _init having run.
        /// </summary>
        private Location _location;
        /// <summary>
        /// Applied on every MouseEnter and MouseMove over the panel. Because it is public, other
        /// code can swap the cursor shown here.
        /// </summary>
        public string exCursorName = "kg_nopath";
        /// <summary>
        /// Captured once, when the form is constructed. Some methods guard against null, but
        /// updateHeroDescription, OnUpdateData, _updateDuelButtonState and patrolModeBtnIsDisabled
        /// dereference it directly.
        /// </summary>
        private LogicSession _session = GameCore.getSession();
        /// <summary>
        /// Advanced from OnUpdate. Its callback hides the friends toggle while the blink phase is
        /// on and shows it while the phase is off.
        /// </summary>
        private HighlightBlinker _friendsBarBlinker;

        /// <summary>
        /// The friends-bar blinker is created before Reset, so it already exists if the Reset path
        /// touches it.
        /// </summary>
        public AdventurePanel()
        {
            // The friends bar toggle flashes on and off while it blinks.
            _friendsBarBlinker = new HighlightBlinker(on => { if (_btnFriendHS != null) _btnFriendHS.Visible = !on; });
            // The exact-type check means a derived type's construction gets no Reset call from
            // this constructor.
            if (GetType() == typeof(AdventurePanel))
                Reset();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        /// <summary>
        /// The bound buttons serve directly as blinkers for other code. The friends bar instead
        /// uses the separate HighlightBlinker, because its effect is applied through a visibility
        /// callback.
        /// </summary>
        public IBlinker armyManagerBlinker { get { return _armyManagerBtn; } }

        public IBlinker spellbookBlinker { get { return _spellbookBtn; } }

        public IBlinker duelBlinker { get { return _duelBtn; } }

        public IBlinker patrolBlinker { get { return _patrolBtn; } }

        public IBlinker friendsBarBlinker { get { return _friendsBarBlinker; } }

        /// <summary>
        /// Duels are unavailable below the minimum PvP level, as _updateDuelButtonState decides.
        /// </summary>
        public bool duelBtnIsDisabled()
        {
            // A missing description counts as disabled. For example, level 4 against a minPvPLevel
            // of 5 gives 4 < 5, so the result is true.
            SharedTypes.HeroDescription desc = _session.playerData.description;
            return desc == null || desc.level < _session.baseCoefficients.minPvPLevel;
        }

        /// <summary>
        /// The friend board is visible while the bottom panel is shown or showing.
        /// </summary>
        public bool isFriendBoardVisible()
        {
            // If the bottom panel is not a TranslocateWidget, the cast yields null and the board
            // is reported as visible.
            TranslocateWidget widget = _bottomPanel as TranslocateWidget;
            return widget == null || widget.State == TranslocateStates.Showed || widget.State == TranslocateStates.Showing;
        }

        public override void OnActivate()
        {
            base.OnActivate();
			if(_session != null)
			{
	            // These three handlers are removed in OnDeactivate. Activating twice without a
	            // deactivation in between would attach each handler twice.
	            _session.updatingGuiState += _updateGuiState;
	            _session.itemMallUpdated += _updatePremiumShopButtonState;
                _session.heroDescUpdated += updateHeroDescription;
	        }
            // _init runs after the subscriptions and before SetDoneLoading, so loading is reported
            // finished only once the widgets are configured.
            _init();

            GameCore.SetDoneLoading();
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            // Undoes the option-change subscription and the manager listener that _init added, and
            // detaches this panel's chat widget from the chat client.
            GameSettings.UnsubscribeOnOptionChange(onOptionChange);
            NetworkClient client = GameCore.getNetworkClient();
            if (client != null)
                client.chatClient.setChatCtrl(null);
            Manager.Singleton.Listener -= OnManagerEvent;
            Audio.MusicManager.Singleton.Stop();

			if(_session != null)
			{
	            _session.updatingGuiState -= _updateGuiState;
	            _session.itemMallUpdated -= _updatePremiumShopButtonState;
	            _session.heroDescUpdated -= updateHeroDescription;
	        }
        }

        private void _init()
        {
            // On Amazon devices, any child widget carrying a "kindleRect" attribute gets its
            // rectangle replaced by the parsed value before the widgets are initialised.
            if (VideoChip.isAmazon)
            {
                ForEachChild(true, delegate(Widget widget)
                {
                    string rectText = string.Empty;
                    if (widget.GetAttribute("kindleRect", ref rectText))
                        widget.Rect = Geom2d.Rect.Parse(rectText);
                });
            }
            _initWidgets();
            // The form registers itself with the location. _location must be set before
            // updateHeroDescription below reaches updateServices, which reads
            // _location.currentNode.
            _location = Location.instance;
            _location.form = this;

            if(_session != null)
            {
                _session.eventProcessor.setActiveChatWidget(chatWidget);
            }
            
            // These buttons start hidden or disabled. updateHeroDescription recomputes them
            // through updateServices once a hero description exists.
            _premiumShopPanel.Visible = false;
            _premiumShopBtn.Enabled = false;
            _duelPanel.Visible = false;
            _duelBtn.Enabled = false;
            _workshopButton.Enabled = false;
            if(_session != null)
            {
                foreach(Widget w in _specialArt)
                {
                    // The match is case-insensitive on names. If the current event's name is "X",
                    // an art widget whose name contains "x" is shown. With EventType.None, every
                    // special art widget is hidden.
                    w.Visible = _session.currentEvent != SharedTypes.EventType.None && w.Name.ToLower().Contains(_session.currentEvent.ToString().ToLower());
                }
            }

            updateHeroDescription();

            Manager.Singleton.Listener += OnManagerEvent;

            Audio.MusicManager.Singleton.Play("music0");

            // Shows the new-unit and new-collection notices as they stand on entry.
            // showNewCollectionInfo also sets the workshop blink.
            showNewUnitInfo();
            showNewCollectionInfo();

            // During the final tutorial part, the bottom panel is forced hidden. The friends
            // toggle checkbox is then resynced so its checked state reflects the hidden panel.
            if (TutorialManager.Singleton.Enabled(TutorialPart.FinalPart))
            {
                UnityEngine.Debug.LogError("TutorialManager.Singleton.Started");

                TranslocateWidget widget = _bottomPanel as TranslocateWidget;
                if (widget != null)
                {
                    widget.forceHide();
                    _checkByChild(_btnFriendHS);
                }
            }
            // Entering the panel clears any held inventory state.
            if (_session != null && _session.playerData.inventoryHelper.isHolded)
            {
                _session.playerData.inventoryHelper.isHolded = false;
            }
            // Removed again in OnDeactivate through UnsubscribeOnOptionChange.
            GameSettings.SubscribeOnOptionChange(onOptionChange);
        }

        /// <summary>
        /// Called at the end of _updateGuiState. It shows the waiting form while a trade result is
        /// pending and dismisses it otherwise.
        /// </summary>
        private void _updateWaitingFormState()
        {
            if(_session == null)
            {
                return;
            }
            if (_session.waitingForTradeOperationResult)
                WaitingForm.Activate(Common.TextManager.Singleton.ParseAndFormat("WF_Buying"));
            else
                WaitingForm.Deactivate();
        }

        /// <summary>
        /// Forwards every manager event to the display-mode manager, so display-mode switches are
        /// handled while this panel is active.
        /// </summary>
        protected void OnManagerEvent(Manager theManager, ManagerEvent theEvent, object theParam0, object theParam1)
        {
            Common.DisplayModeChangeManager.OnManagerEvent(theManager, theEvent, theParam0, theParam1);
        }

        /// <summary>
        /// Enter and keypad Enter move focus to chat, and Escape opens the exit menu. Any other key
        /// goes to the settings widget first and then to the base KeyPress handler.
        /// </summary>
        public override void KeyDown(KeyCode keyCode)
        {
            switch (keyCode)
            {
                case KeyCode.Return:
                case KeyCode.KeypadEnter:
                    chatWidget.SetFocus();
                    break;
                case KeyCode.Escape:
                    global::Tablet.showExitGameMenu();
                    break;
                default:
                    if (_settings != null)
                        _settings.onFormKeyDown(keyCode);
                    base.KeyPress(keyCode);
                    break;
            }
        }

        /// <summary>
        /// Runs only with a session present. The clan tab is added only when the chat client
        /// reports that clan chat is available. The chat widget is registered as the client's chat
        /// control, and OnDeactivate clears it again.
        /// </summary>
        private void _initWidgets()
        {
            _movementForStaminaForm.owner = this;
            if(_session != null)
            {
                informer.initMessages(_session._informer);
            
                chatWidget.AddTabByIds("chat_tab_5", "chat_tab_tool_tip5", 0u);
                chatWidget.AddTabByIds("chat_tab_0", "chat_tab_tool_tip0", 3u);
                var networkClient = GameCore.getNetworkClient();
                if (networkClient != null && networkClient.chatClient != null)
                {
                    networkClient.chatClient.setChatCtrl(chatWidget);
                    if (networkClient.chatClient.IsClanChatAvailable())
                        chatWidget.AddTabByIds("chat_tab_2", "chat_tab_tool_tip2", 2u); // clan chat
                }

                chatWidget.SelectTab(0);
                _checkByChild(_btnFriendHS);
   	        }
        }

        /// <summary>
        /// Walks from the checkbox up through its parents to the first TranslocateWidget. The box
        /// is checked exactly when that panel's state is Hided. If no such ancestor exists, the
        /// checkbox is left unchanged.
        /// </summary>
        private void _checkByChild(CheckboxCompositeWidget compositeCheckBox)
        {
            if (compositeCheckBox == null)
                return;

            for (Widget child = compositeCheckBox; child != null; child = child.Parent)
            {
                TranslocateWidget tw = child as TranslocateWidget;
                if (tw != null)
                {
                    compositeCheckBox.Checked = (tw.State == TranslocateStates.Hided);
                    break;
                }
            }
        }
        
        public override void OnBindWidget(Widget child)
        {
            base.OnBindWidget(child);
            if (string.IsNullOrEmpty(child.Name))
                return;

            // If the bound "raidBtn" is not a ButtonWidget, the cast yields null and RaidButton is
            // built around a null button.
            if ("raidBtn" == child.Name)
            {
                var btn = child as ButtonWidget;
                _raidButton = new RaidButton(btn, _getPlatformSuffics());
            }
            else if (child.Name.ToLower().Contains("event") && child.Name.ToLower().Contains("art"))
                _specialArt.Add(child);
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);
            // Hovering the patrol button refreshes its state. This keeps the cooldown countdown in
            // its tooltip current when the tooltip appears.
            if (theEvent == ButtonEvent.MouseEnter &&
                theButton == _patrolBtn )
                _updatePatrolModeBtnState();

            // Only clicks trigger actions; the other button events stop here.
            if (theEvent != ButtonEvent.Click)
                return;

            if (theButton == _armyManagerBtn)
                onArmyManagerButtonClick();
            else if (theButton == _spellbookBtn)
                onBookOpen(SpellbookForm.BookTabs.Spellbook);
            else if (theButton == _bagBtn)
                onInventoryButtonClick(null);
            else if (theButton == _questJournalBtn)
                onJournalButtonClick();
            else if (theButton == _premiumShopBtn)
                onRoyalShopButtonClick();
            else if (theButton == _duelBtn)
                tryShowArmySelector();
            else if (theButton == _patrolBtn)
                onPatrolModeStartClick();
            else if (theButton == _mailBtn)
                onMailButtonClick();
            else if (theButton == _raidButton.button)
                onRaidButtonClick();
            else if (theButton == _workshopButton)
                onWorkshopButtonClick();
            else if (theButton == _clanBtn)
                ClanInfoForm.show();
            else if (theButton.Name.Equals("setting"))
            {
                if (_settings.Visible)
                    _settings.hide();
                else
                    _settings.show();
            }
        }

        /// <summary>
        /// Toggles the bottom panel, then sets the "FriendHSButton" checkbox from the new state:
        /// checked while Hided or Hiding, unchecked while Showed or Showing.
        /// </summary>
        private void OnFriendHSButtonClick()
        {
            if (_bottomPanel != null)
            {
                var translocateScript = _bottomPanel as TranslocateWidget;
                if (translocateScript != null)
                {
                    translocateScript.ActualTranslocate();
                    var buttonHideShow = FindWidget("FriendHSButton") as CheckboxWidget;
                    if (buttonHideShow != null)
                    {
                        switch (translocateScript.State)
                        {
                            case TranslocateStates.Hided:
                            case TranslocateStates.Hiding: buttonHideShow.Checked = true; break;

                            case TranslocateStates.Showed:
                            case TranslocateStates.Showing: buttonHideShow.Checked = false; break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stops the blink, opens the army manager, and hides the new-unit notice. The listener
        /// assignment replaces any listener already on the form and hides the notice again when
        /// that form deactivates.
        /// </summary>
        public void onArmyManagerButtonClick()
        {
            _armyManagerBlinking(false);

            ArmyManagerForm.Show(ArmyManagerForm.ArmyType.Army);
            if (ArmyManagerForm.Form != null)
            {
                hideNewUnitInfo();
                ArmyManagerForm.Form.Listener = delegate(Form theForm, FormEvent theEvent, object theParam)
                {
                    if (theEvent == FormEvent.Deactivate)
                        hideNewUnitInfo();
                };
            }
        }

        public void onBookOpen(SpellbookForm.BookTabs iType)
        {
            spellbookBlinking(false);

            SpellbookForm.Show(iType);
        }

        public void onInventoryButtonClick(Loot.ItemDesc itemToSelect)
        {
            _inventoryBlinking(false);

            InventoryForm.show(itemToSelect);
        }

        private void onMailButtonClick()
        {
            if (_mailBtn.Enabled)
                MailForm.Show();
        }

        /// <summary>
        /// Opens the army selector only when the duel button is enabled and the player is standing
        /// in a node.
        /// </summary>
        private void tryShowArmySelector()
        {
            if (_duelBtn == null || !_duelBtn.Enabled) 
                return;

            if (!Location.isPlayerInNode())
                return;

            ArmySelectorForm.Show();
        }

        /// <summary>
        /// Acts as a toggle. If no garrison form is open, it fetches an opponent and shows the form
        /// in the callback; otherwise it closes the open form.
        /// </summary>
        private void onRaidButtonClick()
        {
            if (_raidButton.button.Enabled)
            {
                if (GarrisonArmyInfoForm.Form == null)
                {
                    GarrisonArmyInfoForm.GetOpponent(hero =>
                    {
                        GarrisonArmyInfoForm.Show(hero);
                    });
                }
                else
                    GarrisonArmyInfoForm.Form.close();
            }
        }

        private void onJournalButtonClick()
        {
            _questJournalBlinking(false);

            QuestJournalForm.Show();
        }

        /// <summary>
        /// Follows the same pattern as the army manager. It stops the blink and opens the form,
        /// then hides the new-collection notice now and again whenever the workshop form
        /// deactivates.
        /// </summary>
        private void onWorkshopButtonClick()
        {
            if (!_workshopButton.Enabled)
                return;

            workshopBlinking(false);
            WorkshopForm.Show();
            if (WorkshopForm.Form != null)
            {
                hideNewCollectionInfo();
                WorkshopForm.Form.Listener = delegate(Form theForm, FormEvent theEvent, object theParam)
                {
                    if (theEvent == FormEvent.Deactivate)
                        hideNewCollectionInfo();
                };
            }
        }

        /// <summary>
        /// Requires the player to be in a node and patrol mode not to be disabled (no patrol data
        /// and a non-empty army).
        /// </summary>
        public void onPatrolModeStartClick()
        {
            if (!Location.isPlayerInNode())
                return;

            if(!patrolModeBtnIsDisabled())
                PatrolModeStartForm.Show();
        }

        private void onRoyalShopButtonClick()
        {
            PremiumShopForm.Show();
        }

        private void publishCallback(string json_result)
        {
            UnityEngine.Debug.Log(json_result);
        }

        public override void OnCheckboxEvent(CheckboxWidget theButton, CheckboxEvent theEvent)
        {
            base.OnCheckboxEvent(theButton, theEvent);

            if (theEvent != CheckboxEvent.Changed)
                return;

            // A name such as "checkbox3" parses to 3. A non-numeric suffix makes Convert.ToInt32
            // throw a FormatException. The "slots" panel is visible while the box is unchecked.
            if (theButton.Name.StartsWith("checkbox"))
            {
                var id = Convert.ToInt32(theButton.Name.Substring("checkbox".Length));
                var panel = FindWidget("slots");
                if (panel != null)
                    panel.Visible = !theButton.Checked;
            }

            // The "menu" checkbox shows "menu_panel" while it is checked.
            if (theButton.Name == "menu")
            {
                var panel = FindWidget("menu_panel");
                if (panel != null)
                    panel.Visible = theButton.Checked;
                return;
            }

            if (theButton.Name == "FriendHSButton")
            {
                OnFriendHSButtonClick();
                return;
            }
        }

        /// <summary>
        /// Runs every frame. It advances the friends-bar blink, polls hotkeys, and gives the raid
        /// button its throttled update. It also sets the adventure camera's scissor size to the
        /// friend panel's clipped height.
        /// </summary>
        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);
            _friendsBarBlinker.update(theDelta);
            _updateHotKeys();
            _raidButton.tryUpdateState(theDelta);
            var script = Location.instance.adventureCamera.GetComponent<MovableCamera>();
            if (script != null)
                script.SetScissorSize(_friendPanel.WorldClippingRect.Height);
        }

        public override void OnUpdateData()
        {
            base.OnUpdateData();
            // The clan button is enabled from the player's level against clan_minPlayerLevel. The
            // tooltip switches text id to match, and the minimum level is formatted into both
            // variants.
            _clanBtn.Enabled = _session.playerData.description.level >= _session.baseCoefficients.clan_minPlayerLevel;
            _clanBtn.ToolTip.TextId = _clanBtn.Enabled ? "AP_Clan_TooltipEnable" : "AP_Clan_TooltipDisable";
            _clanBtn.ToolTip.Format(_session.baseCoefficients.clan_minPlayerLevel);
        }


        public void updateWidgetsStates()
        {
            updateServices();
        }

        /// <summary>
        /// Looks up the node's game object by uid and refreshes its widget. It does nothing without
        /// a location or node description, or when no object is found.
        /// </summary>
        private void _updateNodeWidget(NodeDescription nodeDescription)
        {
            if (Location.instance == null || nodeDescription == null)
                return;

            NodeBehaviour node = Location.instance.getNodeGameObject(nodeDescription.uid);

            if (node != null)
            {
                node.UpdateNodeWidget();
            }
        }

        private void _updatePatrolModeBtnState()
        {
            _patrolPanel.Visible = true;
            // Patrol is enabled only when the player is not moving, no battle start is pending,
            // and patrolModeBtnIsDisabled is false. The tooltip is then chosen from the resulting
            // state.
            _patrolBtn.Enabled = !Location.instance.isMoving
                                && !_session.waitingForStartBattle
                                && !patrolModeBtnIsDisabled();
                                
            _updatePatrolTooltip(_patrolBtn.Enabled);
        }

        private void _updateWorkshopButtonState()
        {
            // Reads the equip-tutorial quest id from tutorial parameters. While the tutorial is
            // started, the workshop is enabled only once that quest is active or in history.
            // Outside the tutorial, only a pending battle start disables it.
            var tutorialLocalEquipQuestID = TutorialManager.Singleton.GetParam(TutorialPart.Equip, TutorialLocDescEnum.QuestId);
            uint localQuestId = Convert.ToUInt32(tutorialLocalEquipQuestID);
            _workshopButton.Enabled =
                                       !_session.waitingForStartBattle
                                       && (!TutorialManager.Singleton.Started ||
                                           (_session.playerData.getActiveQuestDesc(localQuestId) != null ||
                                            _session.playerData.getHistoryQuestDesc(localQuestId) != null));
        }

        private void _updatePatrolTooltip(bool enabled)
        {
            if (enabled)
                _patrolBtn.ToolTip.Format(GameCore.isDontNeedShowHotkey ? "AP_Patrol_Tooltip_Enabled_Tablets" : "AP_Patrol_Tooltip_Enabled");
            else
            {
                if (_session != null && _session.playerData != null && _session.playerData.description != null)
                {
                    SharedTypes.HeroDescription desc = _session.playerData.description;
                    if (desc.patrolModeData != null)
                    {
                        DateTime curServerTime = _session.serverTime;
                        // restTime is the patrol close time plus the cooldown in minutes, minus
                        // server time. For example, closed at 12:00 with a 10-minute cooldown and
                        // server time 12:03:30 gives 6:30, shown as "06:30".
                        TimeSpan restTime = DateTime.FromBinary(desc.patrolModeData.timeClosePatrol).AddMinutes(_session.baseCoefficients.patrolModeCooldown) - curServerTime;
                        string text = GameCore.isDontNeedShowHotkey ? "AP_Patrol_Tooltip_Disabled_Tablets" : "AP_Patrol_Tooltip_Disabled";
                        double restDelta;
                        string time = string.Empty;
                        // At 15 seconds or less, including a negative remainder, a fixed
                        // few-seconds text replaces the countdown.
                        if (restTime.TotalSeconds > 15d)
                            time = string.Format("{0:00}:{1:00}", restTime.Minutes, restTime.Seconds);
                        else
                            time = Common.TextManager.Singleton.GetText("MS_ButtonAskFriend_tooltip_disable_fewSeconds");

                        _patrolBtn.ToolTip.Format(text, time);
                    }
                    else if (desc.activeArmyDescription.isArmyEmpty)
                    {
                        _patrolBtn.ToolTip.Format(GameCore.isDontNeedShowHotkey ? "AP_Patrol_Tooltip_ArmyEmpty_Tablets" : "AP_Patrol_Tooltip_ArmyEmpty");
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns true when the description is missing, when patrol data is present, or when the
        /// active army is empty.
        /// </summary>
        public bool patrolModeBtnIsDisabled()
        {
            SharedTypes.HeroDescription desc = _session.playerData.description;
            if (desc != null)
                return desc.patrolModeData != null
                    || desc.activeArmyDescription.isArmyEmpty;
            else
                return true;
        }

        public override void MouseEnter()
        {
            base.MouseEnter();
            Gui.CursorManager.Singleton.SetCursor(exCursorName);
        }

        public override void MouseMove(Geom2d.Vector thePos)
        {
            base.MouseMove(thePos);
            Gui.CursorManager.Singleton.SetCursor(exCursorName);
        }

        /// <summary>
        /// Returns early until the session has a hero description. After that, it loads the avatar
        /// once, refreshes every service button, and re-applies the blink flags stored on
        /// LogicSession. An open patrol-start form is updated only while the hero is not in patrol
        /// mode.
        /// </summary>
        internal void updateHeroDescription()
        {
            SharedTypes.HeroDescription desc = _session.playerData.description;

            if (desc == null)
            {
                _Log.Debug("Hero description not inited yet");
                return;
            }

            _Log.Debug("Fill Hero description info");

            _initPlayerAvatar(desc);

            updateServices();

            _questJournalBlinking(LogicSession.questButtonBlinking);
            _inventoryBlinking(LogicSession.inventoryButtonBlinking);
            _armyManagerBlinking(LogicSession.armyManagerButtonBlinking);
            spellbookBlinking(LogicSession.spellbookButtonBlinking);
            workshopBlinking(LogicSession.workshopButtonBlinking);
            if (!desc.isInPatrolMode())
            {
                // Refreshes the patrol-start form only if it exists and is currently visible.
                PatrolModeStartForm form = Manager.Singleton.FindForm(PatrolModeStartForm.TypeName) as PatrolModeStartForm;
                if (form != null && form.Visible)
                    form.updateStateByLicense(desc);
            }

            InvalidateData();
        }

        public void StartLicenseEffect(uint impactId)
        {
            if (heroInfoBar != null)
                heroInfoBar.accentImpact(impactId);
        }

        /// <summary>
        /// Requests the avatar only once. Without a social network API, it calls the loaded
        /// callback with a null image, so playerAvatarImage stays null.
        /// </summary>
        private void _initPlayerAvatar(SharedTypes.HeroDescription desc)
        {
            if (playerAvatarImage != null)
                return;

            var socialNetwork = GameCore.getSocialNetworkApi();
            if (socialNetwork != null)
                socialNetwork.LoadAvatar(desc.avatar, desc.sex, _onPlayerFaceImageLoaded, true, null);
            else
                _onPlayerFaceImageLoaded(null, null);
        }

        private void _updateHotKeys()
        {
            Form currentForm = Manager.Singleton.GetFocusForm();

            // Hotkeys are suppressed while chat has focus, during patrol mode, while the invite
            // form has focus, or while the tutorial is started.
            if (Manager.Singleton.IsFocusedChild(chatWidget) || LocationClient.isPlayerInPatrolMode() 
                || Manager.Singleton.IsFocusedChild(Invite50FriendsForm.SingletonForm) || TutorialManager.Singleton.Started)
                return;

            // Each key acts only when the focused form is this panel or one of the related forms
            // listed for it. Pressing a key again while its own form is focused calls the same
            // handler again.
            if (Input.GetKeyDown(KeyCode.Space)
                && currentForm != null
                && (currentForm.GetTypeName() == TypeName
                || currentForm.GetTypeName() == ArmySelectorForm.TypeName))
                tryShowArmySelector();

            if (Input.GetKeyDown(KeyCode.A)
                && currentForm != null
                && (currentForm.GetTypeName() == TypeName
                || currentForm.GetTypeName() == ArmyManagerForm.TypeName
                || currentForm.GetTypeName() == ArmySelectorForm.TypeName
                || currentForm.GetTypeName() == GarrisonArmyInfoForm.TypeName
                || currentForm.GetTypeName() == ArmyInfoForm.TypeName))
                onArmyManagerButtonClick();
                
            if (Input.GetKeyDown(KeyCode.B)
                && currentForm != null
                && (currentForm.GetTypeName() == TypeName
                || currentForm.GetTypeName() == GarrisonArmyInfoForm.TypeName
                || currentForm.GetTypeName() == SpellbookForm.TypeName))
                onBookOpen(SpellbookForm.BookTabs.Spellbook);

            if (Input.GetKeyDown(KeyCode.I)
                && currentForm != null
                && (currentForm.GetTypeName() == TypeName
                || currentForm.GetTypeName() == InventoryForm.TypeName))
                onInventoryButtonClick(null);

            if (Input.GetKeyDown(KeyCode.W)
                && currentForm != null
                && (currentForm.GetTypeName() == TypeName
                || currentForm.GetTypeName() == WorkshopForm.TypeName))
                onWorkshopButtonClick();

            if (Input.GetKeyDown(KeyCode.J)
                && currentForm != null
                && (currentForm.GetTypeName() == TypeName
                || currentForm.GetTypeName() == QuestJournalForm.TypeName))
                onJournalButtonClick();

            // When this panel is focused, the mail key needs the mail panel to be visible, which
            // requires incoming mail. It also works while the mail form itself has focus.
            if (Input.GetKeyDown(KeyCode.M)
                && currentForm != null
                && ((currentForm.GetTypeName() == TypeName
                    && _mailPanel.Visible)
                || currentForm.GetTypeName() == MailForm.TypeName))
                onMailButtonClick();

            if (Input.GetKeyDown(KeyCode.P)
                && currentForm != null
                 && (currentForm.GetTypeName() == TypeName
                || currentForm.GetTypeName() == PatrolModeStartForm.TypeName))
                onPatrolModeStartClick();

            if(Input.GetKeyDown(KeyCode.R) 
                && currentForm != null
                && (currentForm.GetTypeName() == TypeName
                || currentForm.GetTypeName() == PremiumShopForm.TypeName))
                onRoyalShopButtonClick();

            if(Input.GetKeyDown(KeyCode.S) 
                && currentForm != null
                && (currentForm.GetTypeName() == TypeName
                || currentForm.GetTypeName() == NodeShopForm.TypeName))
            {
                // Opens the shop of the node the player currently stands in.
                onNodeShopButtonClick(Location.instance.currentNode);
            }

            if(Input.GetKeyDown(KeyCode.T)
                && currentForm != null
                && (currentForm.GetTypeName() == TypeName
                || currentForm.GetTypeName() == GarrisonArmyInfoForm.TypeName))
                onRaidButtonClick();
        }

        /// <summary>
        /// Builds a global node id from the location uid and the node uid. Nothing opens when that
        /// node's shop list is null or empty.
        /// </summary>
        public void onNodeShopButtonClick(NodeDescription node)
        {
            if (!Location.isPlayerInNode())
                return;

            uint globalNodeId = PlayerPersistentData.getGlobalNodeId(Location.instance.uid, node.uid);
            List<SharedTypes.NodeShopItemDescription> items = _session.playerData.getNodeShop(globalNodeId);
            if (items == null || items.Count == 0)
                return;

            NodeShopForm.Show(globalNodeId);
        }

        /// <summary>
        /// Storing the face also allows the level-up task to show.
        /// </summary>
        private void _setPlayerFace(Image image)
        {
            playerAvatarImage = image;
            ShowLeveUpTask.canShow = true;
        }

        private void _onPlayerFaceImageLoaded(object param, Image texture)
        {
            if (texture == null)
                UnityEngine.Debug.Log("Why texture is null ???");
            _setPlayerFace(texture);
        }

        internal void updateQuestsInfo(bool bActive)
        {
            // Re-applies the stored quest blink flag, which also refreshes the journal icon.
            _questJournalBlinking(LogicSession.questButtonBlinking);
        }

        protected void _questJournalBlinking(bool flag)
        {
            LogicSession.questButtonBlinking = flag;
            // The journal icon switches to its active image while the player has active quests.
            _questJournalBtn.ImageId = _session != null && _session.playerData.hasActiveQuests() ? "button_tasks_active_55x57" : "button_tasks_55x57";
            _setBlinking(flag, _questJournalBtn.FindWidget("journalBlink") as AnimationWidget);
        }

        /// <summary>
        /// The blink is suppressed while the inventory form exists, and the suppressed value is
        /// what gets stored. For example, a request of true with the form open stores false.
        /// </summary>
        public void _inventoryBlinking(bool flag)
        {
            flag = flag && (InventoryForm.Form == null);
            LogicSession.inventoryButtonBlinking = flag;
            _setBlinking(flag, _bagBtn.FindWidget("inventoryBlink") as AnimationWidget);
        }

        public void _armyManagerBlinking(bool flag)
        {
            flag = flag && (ArmyManagerForm.Form == null);
            LogicSession.armyManagerButtonBlinking = flag;
            _setBlinking(flag, _armyManagerBtn.FindWidget("armyManagerBlink") as AnimationWidget);
        }

        public void spellbookBlinking(bool flag)
        {
            flag = flag && (SpellbookForm.Form == null);
            LogicSession.spellbookButtonBlinking = flag;
            _setBlinking(flag, _spellbookBlink);
        }

        public void workshopBlinking(bool flag)
        {
            flag = flag && (WorkshopForm.Form == null);
            LogicSession.workshopButtonBlinking = flag;
            _setBlinking(flag, _workshopBlink);
        }

        /// <summary>
        /// Starts the animation only if it is not already playing and stops it only if it is
        /// playing, so repeated calls do not restart it. Nothing happens without a session or
        /// animation widget.
        /// </summary>
        void _setBlinking(bool flag, AnimationWidget aw)
        {
            if (_session == null 
                || aw == null)
                return;

            if (flag)
            {
                if (!aw.IsPlay)
                {
                    aw.Visible = true;
                    aw.Start();
                }
            }
            else if (aw.IsPlay)
            {
                aw.Visible = false;
                aw.Stop();
            }
        }

        /// <summary>
        /// Recomputes every service button from session state. It needs _raidButton from
        /// OnBindWidget and _location from _init.
        /// </summary>
        internal void updateServices()
        {
            updateMailBtn();
            _updatePremiumShopButtonState();
            _updateDuelButtonState();
            _updatePatrolModeBtnState();
            _updateWorkshopButtonState();
            _raidButton.updateState();
            _updateNodeWidget(_location.currentNode);
        }

        private void _updatePremiumShopButtonState()
        {
            _premiumShopPanel.Visible = true;
            // Enabled only when a credit-item list exists, it has at least one item, and no battle
            // start is pending.
            bool enable = _session != null && _session.playerData.itemsForCredits != null
                && _session.playerData.itemsForCredits.items.Count != 0
                && !_session.waitingForStartBattle;
            _premiumShopBtn.Enabled = enable;
        }

        private void _updateDuelButtonState()
        {
            // Enabled when the player is not moving, no battle start is pending, and the level is
            // at least minPvPLevel. The tooltip id gets a "PC" or "Tablet" suffix, and the
            // disabled variant is formatted with the minimum level.
            _duelPanel.Visible = true;
            int minPvPLevel = _session.baseCoefficients.minPvPLevel;
            _duelBtn.Enabled = !Location.instance.isMoving
                                    && !_session.waitingForStartBattle
                                    && _session.playerData.description.level >= minPvPLevel;

            string text = "AP_DuelTooltipEnable_";
            if (_duelBtn.Enabled)
                _duelBtn.ToolTip.TextId = text + _getPlatformSuffics();
            else
            {
                text = "AP_DuelTooltipDisable_";
                _duelBtn.ToolTip.TextId = text + _getPlatformSuffics();
                _duelBtn.ToolTip.Format(minPvPLevel);
            }
        }

        private string _getPlatformSuffics()
        {
            return GameCore.isDontNeedShowHotkey ? "Tablet" : "PC";
        }

        /// <summary>
        /// Runs on the session's updatingGuiState event. A pending battle start closes the army
        /// manager and disables the army, spellbook, bag and journal buttons. Every service button
        /// is then recomputed.
        /// </summary>
        public void _updateGuiState()
        {
            if (_session == null)
                return;

            if(_session.waitingForStartBattle)
            {
                ArmyManagerForm.CloseForm();
            }

            if (_session.location != null)
            {
                _session.location.updatePlayerWidget();
                _session.location.updateSubNodesGuiState();
            }
            _armyManagerBtn.Enabled = !_session.waitingForStartBattle;   
            if(_spellbookBtn != null)
                _spellbookBtn.Enabled = !_session.waitingForStartBattle;
            if(_bagBtn != null)
                _bagBtn.Enabled = !_session.waitingForStartBattle;
            _questJournalBtn.Enabled = !_session.waitingForStartBattle;

            updateServices();

            ArmySelectorForm.updateGuiState();
            DungeonFriendsForm.updateGuiState();
            _updateWaitingFormState();
        }

        /// <summary>
        /// The mail button is enabled whenever a session exists and no battle is pending. The panel
        /// shows only outside the final tutorial part and when at least one incoming source reports
        /// items.
        /// </summary>
        public bool updateMailBtn()
        {
            _mailBtn.Enabled = _session != null && !_session.waitingForStartBattle;
            _mailPanel.Visible = _session != null && !TutorialManager.Singleton.Enabled(TutorialPart.FinalPart)
                                 && (_session.playerData.giftsManager.hasIncomingGifts() 
                                || _session.playerData.dungeonManager.hasIncomingRequests()
                                || _session.playerData.dungeonManager.hasIncomingAccepts()
                                || _session.playerData.castleAttackLogManager.hasIncomingLogMessages()
                                || _session.playerData.inventoryHelper.hasIncomingCollectionAccepts());

            if (GameCore.isDontNeedShowHotkey)
                _mailBtn.ToolTip.TextId = _mailBtn.Enabled ? "AP_RoyalMailButtonEnabledTooltip_Tablets" : "AP_RoyalMailButtonDisabledTooltip_Tablets";
            else
                _mailBtn.ToolTip.TextId = _mailBtn.Enabled ? "AP_RoyalMailButtonEnabledTooltip" : "AP_RoyalMailButtonDisabledTooltip";

            RichTextWidget count = _mailPanel.FindWidget("messagesCount") as RichTextWidget;
            // Sums all five incoming sources. For example, 2 gifts plus 1 attack log gives a label
            // of "3" and a return value of true. A zero count blanks the label and returns false.
            int value = _session != null ? (_session.playerData.giftsManager.getIncomingGiftsCount()
                                            + _session.playerData.dungeonManager.getIncomingRequestsCount()
                                            + _session.playerData.dungeonManager.getAcceptsCount()
                                            + _session.playerData.castleAttackLogManager.getIncomingLogMessageCount()
                                            + _session.playerData.inventoryHelper.getAcceptCollectionRequestsCount())
                                            : 0;
            if (count != null)
                count.Format(value == 0 ? string.Empty : value.ToString());

            return value != 0;
        }

        public void hideMovementForStaminaForm()
        {
            if (_movementForStaminaForm != null)
                _movementForStaminaForm.Visible = false;
        }

        /// <summary>
        /// Showing the form and filling it happen together, so callers only need this one method to
        /// display movement cost.
        /// </summary>
        public void updateMovementForStaminaForm(double timeLeftSec, long staminaNeed, long staminaHave, bool isStaminaBoosted)
        {
            if (_movementForStaminaForm != null)
            {
                _movementForStaminaForm.Visible = true;
                _movementForStaminaForm.updateForm(timeLeftSec, staminaNeed, staminaHave, isStaminaBoosted);
            }
        }

        public void updateMovementDestNodeName(uint nodeId)
        {
            if (_movementForStaminaForm != null)
                _movementForStaminaForm.updateDestNodeName(nodeId);
        }

        /// <summary>
        /// Returns at once if an earlier handler already resolved the parameter. It answers
        /// "leadership" and "extraLeadership" from the hero description.
        /// </summary>
        public override void OnContextParam(string theName, ref string theValue, ref bool theResult)
        {
            if (theResult)
                return;

            SharedTypes.HeroDescription desc = _session.playerData.description;
            if (desc == null)
            {
                _Log.Debug("Hero description not inited yet");
                return;
            }

            if (theName == "leadership")
            {
                theValue = desc.leadership.ToString();
                theResult = true;
            }
            else if (theName == "extraLeadership")
            {
                uint extraLeadership = desc.impacts.getBuffedLeadership(desc.leadership);
                // The extra value is buffed leadership minus base leadership. For example, a base
                // of 100 buffed to 120 yields "20".
                extraLeadership = extraLeadership - desc.leadership;
                theValue = extraLeadership.ToString();
                theResult = true;
            }
        }

        public void InitFriendsWidget()
        {
            friendsPanel.Init(null);
        }

        internal void showNewUnitInfo()
        {
            if (_newUnitInfo == null)
                return;

            // The notice is visible when the army manager reports a new unit and is given that
            // unit.
            _newUnitInfo.Visible = ArmyManagerForm.hasNewUnit();
            _newUnitInfo.setUnit(ArmyManagerForm.getNewUnit());
        }

        internal void hideNewUnitInfo()
        {
            if (_newUnitInfo != null)
            {
                _newUnitInfo.Visible = false;
                _newUnitInfo.setUnit(null);
            }
        }

        internal void showNewCollectionInfo()
        {
            if (_newItemInfo == null)
                return;

            // The workshop blink follows whether a new collection item exists, alongside the
            // notice's visibility.
            var hasNew = WorkshopForm.hasNewCollectionItem();
            workshopBlinking(hasNew);

            _newItemInfo.Visible = hasNew;
            _newItemInfo.setItem(WorkshopForm.getNewCollectionItem());
        }

        internal void hideNewCollectionInfo()
        {
            if (_newItemInfo == null)
                return;

            _newItemInfo.Visible = false;
            _newItemInfo.setItem((Loot.ItemDesc)null);
        }

        /// <summary>
        /// Passes every option change to statistics, the settings widget and the display-mode
        /// manager. A full-screen change also refreshes the sub-node states of the session's
        /// location.
        /// </summary>
        private void onOptionChange(GameSettings.Options option, object newValue)
        {
            Common.Statistics.Statistics.OnGameSettingsEvent(option, newValue);
            _settings.onChangeSetting(option, newValue);
            Common.DisplayModeChangeManager.onChangeSetting(option, newValue);

            if (option == GameSettings.Options.FULL_SCREEN)
                _session.location.updateSubNodesStates();
        }

        /// <summary>
        /// Wraps the raid button with cached tooltip texts per state. Enable and level-disabled
        /// states are written only on a state change. The penalty state is rewritten on every
        /// update so its countdown stays current.
        /// </summary>
        private class RaidButton
        {
            /// <summary>
            /// Minimum interval in seconds between state checks driven by tryUpdateState.
            /// </summary>
            private const float _updateQuant = 0.33f;

            /// <summary>
            /// Starts at MAXVAL so that the first updateState writes whichever state applies.
            /// </summary>
            private State _currSate = State.MAXVAL;
            private uint _minLevel;
            private string[] _tooltipTexts;
            private LogicSession _session;
            /// <summary>
            /// Starts at float.Epsilon, so the first tryUpdateState with any positive frame time
            /// triggers an update immediately.
            /// </summary>
            private float _remainUpdateTime = float.Epsilon;

            public RaidButton(ButtonWidget widget, string platformSuffics)
            {
                button = widget;
                _session = GameCore.getSession();
                _minLevel = _session.baseCoefficients.aPvPStartLevel;
                // Indexed by the State values 0 to 2, so it is sized to the three real states.
                _tooltipTexts = new string[3];

                string key = "AP_Raid_Tooltip_Disable_" + platformSuffics;
                string text = Common.TextManager.Singleton.ParseAndFormat(key, _minLevel);
                _tooltipTexts[(int)State.DidableByLevel] = text;
                _tooltipTexts[(int)State.DisableByPenalty] = "AS_StartBattlePVPTip_Locked";
                key = "AP_Raid_Tooltip_" + platformSuffics;
                text = Common.TextManager.Singleton.GetText(key);
                _tooltipTexts[(int)State.Enable] = text;
            }

            public ButtonWidget button { get; private set; }

            /// <summary>
            /// With 0.016-second frames, about 21 frames pass before the 0.33-second quantum runs
            /// out and updateState runs.
            /// </summary>
            public void tryUpdateState(float dTime)
            {
                _remainUpdateTime -= dTime;
                if (_remainUpdateTime <= float.Epsilon)
                    updateState();
            }

            public void updateState()
            {
                _remainUpdateTime = _updateQuant;
                bool levelEnable = !Location.instance.isMoving && !_session.waitingForStartBattle
                                   && !(_session.playerData.description.level < _minLevel);
                if (levelEnable)
                {
                    // Raids need the player to be stationary, no battle start to be pending, and
                    // the level to be at least _minLevel. Only then is the async-PvP penalty
                    // checked.
                    TimeSpan penaltyTime = Helper.getTimeRemainToAccessRaitingAsyncPvp(_session, true);
                    if (penaltyTime > TimeSpan.Zero)
                    {
                        button.ToolTip.TextId = _tooltipTexts[(int)State.DisableByPenalty];
                        button.ToolTip.Format(Common.TimeFormat.round(penaltyTime));
                        button.Enabled = false;
                        _currSate = State.DisableByPenalty;
                    }
                    else if (_currSate != State.Enable)
                    {
                        button.ToolTip.Text = _tooltipTexts[(int)State.Enable];
                        button.Enabled = true;
                        _currSate = State.Enable;
                    }
                }
                else if (_currSate != State.DidableByLevel)
                {
                    button.ToolTip.Text = _tooltipTexts[(int)State.DidableByLevel];
                    button.Enabled = false;
                    _currSate = State.DidableByLevel;
                }
            }

            /// <summary>
            /// Values double as indexes into _tooltipTexts. MAXVAL marks that no state has been
            /// applied yet.
            /// </summary>
            private enum State
            {
                DidableByLevel = 0,
                DisableByPenalty,
                Enable,
                MAXVAL
            }
        }
    }
}
