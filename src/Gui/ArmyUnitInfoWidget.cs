/*
 * Displays one army unit's info panel: active and passive ability icons, upgrade level, current
 * effects split into a positive row and a negative row, and the buy, upgrade and resurrect
 * buttons. setUnitDescription fills everything from a unit description. While the widget is
 * attached to a parent, session events for hero description updates, GUI state updates and trade
 * results re-run the price, ability, upgrade and resurrection refreshes. The price sits in an
 * ArmyUnitInfoBuyButtonContentWidget inside the buy button and is fed through initShopItem and
 * setEnable. Clicks open the upgrade form or queue trade tasks on the session; a resurrection
 * purchase sets a flag so that the next successful trade result asks the ArmyManagerForm root to
 * finish the resurrection.
 */
using System;
using Logic;

namespace Gui
{
    public class ArmyUnitInfoWidget : CustomWidget
    {
        public new const string TypeName = "ArmyUnitInfoWidget";

        /// <summary>
        /// Text id given to the small counter label drawn over each effect icon.
        /// </summary>
        private const string _remainingTemplateCounter = "RemainingCount"; 

        DataStructs.ArmyUnit _unitDesc;
        Battle.UnitStack _unitStack;
        RPG.AbilityBase _defaultAbility;

        [BindWidget("back")]
        FrameWidget _backFrame;
        [BindWidget("back_fill")]
        FillWidget _backFill;

        [BindWidget("abilities_panel")]
        Widget _abilitiesPanel;

        [BindWidget("features_panel")]
        Widget _featuresPanel;

        [BindWidget("affects_panel")]
        Widget _affectsPanel;
        [BindWidget("affects_label")]
        Widget _affectsLabel;

        [BindWidget("affects_positive")]
        Widget _affectsPositivePanel;
        [BindWidget("affects_negative")]
        Widget _affectsNegativePanel;

        [BindWidget("affects_positive_image")]
        ImageWidget _affectsPositiveImage;
        [BindWidget("affects_negative_image")]
        ImageWidget _affectsNegativeImage;

        [BindWidget("upgrades_panel")]
        Widget _upgradesPanel;
        [BindWidget("upgrades_levels")]
        RichTextWidget _upgradesLevels;

        [BindWidget("rule_buttons")]
        Widget _rule_buttons;
        [BindWidget("btnBuy")]
        ButtonComplexWidget _btnBuy;
        [BindWidget("btnBuy_plug")]
        ImageWidget _btnBuy_plugImage;    
        [BindWidget("btnUpdrade")]
        ButtonWidget _btnUpgrade;
        [BindWidget("dis_upg_label")]
        RichTextWidget _disableUpgradeTxt;
        [BindWidget("btnUpdradeEffect")]
        MaterialDrawerWidget _btnUpdradeEffect;        
        [BindWidget("btnResurrect")]
        ButtonWidget _btnResurrect;
		[BindWidget("sale_gizmo")]
		protected ImageWidget _saleGizmo;

        /// <summary>
        /// Each flag is set once its section's panel height has been added, so repeated
        /// setUnitDescription calls grow the widget at most once per section.
        /// </summary>
        bool _ugradesShowned = false;
        bool _affectedAbilitiesShowned = false;
        bool _ruleButtonsShowned = false;

        bool _isLocked = false;
        bool _ressurectionMode = false;
        bool _canBuy = false;

        /// <summary>
        /// Tracks whether the upgrade button glow is running, so _updateUpgradeEffect does not
        /// restart it on every refresh.
        /// </summary>
        bool _effectVisible = false;
        /// <summary>
        /// Set when a resurrection purchase is queued; waitForTradeResult consumes it on the next
        /// successful trade.
        /// </summary>
        bool needUpdateResurrection = false;
        
        /// <summary>
        /// Taken once when the widget is built and may be null, hence the null checks before
        /// subscribing and trading.
        /// </summary>
        Logic.LogicSession _session = GameCore.getSession();
        static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ArmyUnitInfoWidget));

        public DataStructs.ArmyUnit unitDescription
        {
            get
            {
                return _unitDesc;
            }
        }

        public bool isResurrectionMode
        {
            get
            {
                return _ressurectionMode;
            }
        }

        public StoreUnitWidget.ActionType CurrentActionType
        {
            // Anything other than resurrection mode counts as the upgrade action.
            get { return _ressurectionMode ? StoreUnitWidget.ActionType.Resurrect : StoreUnitWidget.ActionType.Upgrade; }
        }

        public IBlinker upgradeBlinker { get { return _btnUpgrade; } }

        public IBlinker resurrectBlinker { get { return _btnResurrect; } }

        /// <summary>
        /// Hides the base property rather than overriding it, so only assignments made through this
        /// type run the extra steps. Hiding the widget stops the upgrade glow and clears
        /// _effectVisible, so the glow can start again when _updateUpgradeEffect runs after the
        /// widget is shown.
        /// </summary>
        public bool Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                base.Visible = value;
                if(!value 
                    && _btnUpdradeEffect != null)
                {
                    _effectVisible = false;
                    _btnUpdradeEffect.StopAnimation();
                }
                
                if(onVisibleEvent != null)
                {
                    onVisibleEvent(value);
                }
            }
        }
        public Action<bool> onVisibleEvent
        {
            get;
            set;
        }

        public ArmyUnitInfoWidget()
        {
            if (base.GetType() == typeof(ArmyUnitInfoWidget)) 
            {
                Reset();
            }
            this.onVisibleEvent = null;
        }

        public override string GetTypeName() { return TypeName; }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            // The same handlers are detached in OnRemovedFromParent, so the widget reacts to
            // session events only while it is in the widget tree.
            if(_session != null)
            {
                _session.heroDescUpdated += _onUpdateHeroDescription;
                _session.updatingGuiState += _setItemPrice;
                _session.tradeOperationResultSet += waitForTradeResult;
            }
        }
        public override void OnRemovedFromParent()
        {
            base.OnRemovedFromParent();
            if (_session != null)
            {
                _session.heroDescUpdated -= _onUpdateHeroDescription;
                _session.updatingGuiState -= _setItemPrice;
                _session.tradeOperationResultSet -= waitForTradeResult;
            }

        }
        public void updateTradeState()
        {
            if(_session == null
                || _btnBuy == null)
            {
                return;
            }
            // Either the buy button or its placeholder image is visible, never both. The price
            // content is also drawn disabled while the session waits for a trade result.
            _btnBuy.Visible = _canBuy;
            _btnBuy_plugImage.Visible = !_canBuy;
            var btnWidget = _btnBuy.internalWidget as ArmyUnitInfoBuyButtonContentWidget;
            if (btnWidget != null)
            {
                btnWidget.setEnable(_canBuy && !_session.waitingForTradeOperationResult);
            }
        }

        internal void setUnitDescription(DataStructs.ArmyUnit unitDesc, Units.AffectedAbilities data, 
            Battle.UnitStack unitStack,  bool showUpgrades, bool showRuleButtons, bool isLocked,  bool ressurectionMode)
        {
            // The panels are cleared and the flags stored before the data check, so an empty
            // description still leaves the ability panels empty and logs an error.
            _abilitiesPanel.RemoveAllChilds();
            _featuresPanel.RemoveAllChilds();
            _rule_buttons.Visible = showRuleButtons;
            _isLocked = isLocked;
            _ressurectionMode = ressurectionMode;
            
            _unitStack = unitStack;
            _unitDesc = unitDesc;
            if (_unitDesc == null
                || _unitDesc.abilities == null
                || _unitDesc.abilities.Count == 0)
            {
                _log.ErrorA("Empty unit data");
                return;
            }
            // Price and resurrection text are set before the default ability check, so they update
            // even when that ability is missing.
            _setItemPrice();
            _setResurrection();
            // The first ability serves as the default for OnContextParam lookups.
            _defaultAbility = _unitDesc.getInstanceAbilityByIndex(0);
            if (_defaultAbility == null)
            {
                _log.ErrorA("Empty default ability data");
                return;
            }
            _fillAbilities();
            if (showUpgrades)
            {
                if (!_ugradesShowned)
                {
                    _ugradesShowned = true;
                    // When rule buttons are shown, the height is left alone and the back fill is
                    // sized from the frame further down instead.
                    if (!showRuleButtons)
                    {
                        var delta = _upgradesPanel.Height;
                        this.Height += delta;
                        _backFrame.Height += delta;
                        _backFill.Height += delta;
                    }
                }
                _upgradesPanel.Visible = true;
                _fillUpgrades();
            }

            // With no effects the affects panel is hidden, but any height added for it earlier is
            // kept.
            if (data != null && data.getCountAffected() > 0)
            {
                if (!_affectedAbilitiesShowned)
                {
                    _affectedAbilitiesShowned = true;
                    if (!showRuleButtons)
                    {
                        var delta = _affectsPanel.Height;
                        this.Height += delta;
                        _backFrame.Height += delta;
                        _backFill.Height += delta;
                    }
                }
                _affectsPanel.Visible = true;
                _fillAffectedAbilities(data);
            }
            else
            {
                _affectsPanel.Visible = false;
            }

            if (showRuleButtons && !_ruleButtonsShowned)
            {
                _ruleButtonsShowned = true;
                // The back fill is fitted inside the frame with the same margin at top and bottom:
                // a frame height of 300 and a fill Y of 4 give a fill height of 292.
                _backFill.Height = _backFrame.Height - 2 * _backFill.Y;
            }
            setNeedUpdateContent();
            _updateUpgradeEffect();
        }

        void _updateUpgradeEffect()
        {
            // The glow plays only while this widget, the rule buttons and the upgrade button are
            // visible and the button is enabled. Any running animation is stopped before a new one
            // starts.
            if (Visible
                && _rule_buttons.Visible
                && _btnUpgrade.Visible
                && _btnUpgrade.Enabled)
            {
                if (!_effectVisible)
                {
                    _btnUpdradeEffect.StopAnimation();
                    _btnUpdradeEffect.StartAnimation(100);
                    _effectVisible = true;
                }
            }
            else
            {
                _btnUpdradeEffect.StopAnimation();
                _effectVisible = false;
            }
        }

        void _setResurrection()
        {
            if (_unitDesc == null)
            {
                return;
            }
            _btnResurrect.Visible = _ressurectionMode;
            var creatureTier = _unitDesc.tier;
            // The stamina cost comes from the player description by creature tier; the money cost
            // comes from the unit.
            var costStamina = GameCore.getSession().playerData.description.getRessurectionStaminaCost(creatureTier);
            var costMoney = _unitDesc.resurrectCost;
            
            // A stamina cost takes priority over money; when both are zero the button keeps its
            // previous text.
            if(costStamina > 0)
            {
                _btnResurrect.Format("AM_ResurrectStamina", costStamina);
            }
            else if(costMoney > 0)
            {
                _btnResurrect.Format("AM_ResurrectMoney", costMoney);
            }
        }

        void setNeedUpdateContent()
        {
            // The predicate matches every rich text widget, so each one below this widget has its
            // text invalidated before the widget itself.
            foreach(var t in this.FindWidgets<RichTextWidget>((w) => true))
            {
                t.InvalidateText();
            }
            this.Invalidate();
        }

        void _onUpdateHeroDescription()
        {
            // A locked unit becomes unlocked once the player's unit store reports that it holds
            // the creature; the count output is not used here.
            if(_isLocked
                && _unitDesc != null
               && _session.playerData.description != null
               && _session.playerData.description.unitsStore != null)
            {
                uint hasCount = 0;
                _isLocked = ! _session.playerData.description.unitsStore.getCreatureCountWithCheck(_unitDesc.uid, out hasCount);
            }
            _setItemPrice();
            if (_unitDesc != null)
            {
                _fillAbilities();
            }
            // _fillUpgrades and _setResurrection check _unitDesc themselves, so only
            // _fillAbilities needs the guard above.
            _fillUpgrades();
            _setResurrection();
        }
        void _setItemPrice()
        {
            // _canBuy is cleared first so every early exit leaves the unit not buyable. The first
            // two exits also skip updateTradeState, leaving the buttons as they were.
            _canBuy = false;
            if (_btnBuy == null)
            {
                return;
            }
            if (_unitDesc == null)
            { 
                return; 
            }
            var btnWidget = _btnBuy.internalWidget as ArmyUnitInfoBuyButtonContentWidget;

            if (btnWidget == null)
            {
                // Without the price content widget, the outer buy button is disabled.
                _btnBuy.Enabled = false;
                return;
            }

			if(_saleGizmo != null)
			{
				// The sale marker starts hidden. It is shown only for a buyable shop item whose
				// tag2 equals 2, and never in resurrection mode.
				_saleGizmo.Visible = false;
			}
			
            if (_session != null
                && _session.playerData != null
                && _session.playerData.itemsForCredits != null
                && _session.playerData.itemsForCredits.items != null)
            {
                var item = _session.playerData.itemsForCredits.getCreatureCorrespondedItemForClients(_unitDesc.uid);

                // The resurrect item is looked up by unit tier and may be null; in resurrection
                // mode the content widget then shows a zero price and disables itself.
                var resurrectItemId = _session.baseCoefficients.getCrystalResurrectItem(_unitDesc.tier);
                var resurrectItem = _session.playerData.itemsForCredits.getLotDataByItemId(resurrectItemId);

                if (item != null)
                {
                    _canBuy = true;
                    // The button always prices a single unit.
                    btnWidget.initShopItem(item, resurrectItem, 1, _isLocked, _ressurectionMode );
					if(_saleGizmo != null)
					{
						_saleGizmo.Visible = !_ressurectionMode && _canBuy && item.tag2 == 2;
					}
                }
            }
            // Only a found shop item makes the unit buyable; updateTradeState then switches the
            // buy button and placeholder to match.
            btnWidget.Visible = _canBuy;
            updateTradeState();
        }

        void _fillUpgrades()
        {
            if (_unitDesc == null
                || _upgradesLevels == null) 
            { 
                return; 
            }
            // A locked unit keeps its upgrade button disabled.
            _btnUpgrade.Enabled = !_isLocked;
            var uud = DataStructs.UpgradeUnit.UpgradeUnitManager.getUpgrDescByCreatureId(_unitDesc.uid);
            // A creature with no upgrade description counts as having zero upgrades.
            var count = uud == null ? 0 : uud.getUpgradesCount();
            var level = (int)_unitDesc.upgradeLevel;

            _upgradesLevels.Format(level, count);
            _setUpgradeBtnRuler(uud, count);
        }

        void _setUpgradeBtnRuler(DataStructs.UpgradeUnit.UpgradeUnitDescription uud, int totalUpgradesCount)
        {
            // Outside resurrection mode, the button shows while the level is below the total, for
            // example at level 2 of 3. At level 3 of 3, or with no upgrades, the explanatory text
            // shows instead, using the max text or the none text.
            _btnUpgrade.Visible = (!_ressurectionMode && (long)_unitDesc.upgradeLevel < totalUpgradesCount && totalUpgradesCount > 0);
            _disableUpgradeTxt.Visible = (!_ressurectionMode && !_btnUpgrade.Visible);

            if (totalUpgradesCount == 0)
            {
                _disableUpgradeTxt.Format("UUF_NoneUpgradeText");
            }
            else if ((long)_unitDesc.upgradeLevel == totalUpgradesCount)
            {
                _disableUpgradeTxt.Format("UUF_MaxUpgradeText");
            }
            string tooltip = string.Empty;
            // The tooltip describes the next level when one above the current level exists. If the
            // next level cannot be found, it uses the all-upgrades-complete tooltip. Locked units
            // and units without upgrades get an empty tooltip.
            if (!_isLocked && totalUpgradesCount > 0)
            {
                var lvlUp = uud.getUpgradeDescByLevel((int)_unitDesc.upgradeLevel + 1);
                if (lvlUp != null)
                {
                    if (lvlUp.level > (long)_unitDesc.upgradeLevel)
                    {
                        tooltip = Logic.UpgradeUnitHelper.getTooltipString(lvlUp, Logic.UpgradeUnitState.Active, _unitDesc);                        
                    }
                }
                else
                {
                    tooltip = Logic.UpgradeUnitHelper.getTooltipString(null, Logic.UpgradeUnitState.AllUpgradesComplete, _unitDesc);
                }
            }
            _btnUpgrade.ToolTip.Text = tooltip;
            Invalidate();
        }

        void _fillAbilities()
        {
            // d is the gap between neighbouring icons.
            int d = 2;
            int size = 0;
            int index = 0;
            int activeAbilityIndex = -1;
            int passiveAbilityIndex = -1;

            _abilitiesPanel.RemoveAllChilds();
            _featuresPanel.RemoveAllChilds();

            Widget currentPanel = null;

            // Abilities are walked from last to first. Active ones go to the abilities panel and
            // passive ones to the features panel, each with its own running index; any other
            // ability is skipped.
            for (int i = _unitDesc.abilities.Count - 1; i >= 0; i--)
            {
                var ability = _unitDesc.getInstanceAbilityByIndex(i);

                if (UnitFullInfoForm._canShowActiveAbility(ability))
                {
                    currentPanel = _abilitiesPanel;
                    size = _abilitiesPanel.Height;
                    activeAbilityIndex++;
                    index = activeAbilityIndex;
                }
                else if (UnitFullInfoForm._canShowPassiveAbility(ability))
                {
                    currentPanel = _featuresPanel;
                    size = _featuresPanel.Height;
                    passiveAbilityIndex++;
                    index = passiveAbilityIndex;
                }
                else
                {
                    continue;
                }

                var abilityImage = new ImageWidget();
                abilityImage.Height = size;
                abilityImage.Width = size;

                currentPanel.AddChild(abilityImage);

                // A hint area with the same size and position as the icon carries the tooltip.
                var hint = new HintAreaWidget();
                hint.Height = size;
                hint.Width = size;

                currentPanel.AddChild(hint);

                // Icons are laid out right to left from the panel's right edge: with width 200,
                // size 30 and gap 2, index 0 sits at 170 and index 1 at 138. As a result the last
                // ability in the list ends up rightmost.
                var p1 = new Geom2d.Vector(currentPanel.Width - ((index + 1) * size + index * d), 0);
                abilityImage.Position = p1;
                hint.Position = p1;
                // This fallback icon stays when the ability is null or has no icon path.
                string imageId = "textures/abilities/invalidicon";
                if (ability != null)
                {
                    if (ability.isActive)
                    {
                        // Active abilities use the normal template when shots are unlimited and
                        // the limited-shot template otherwise; passive ones use the passive
                        // template.
                        hint.ToolTip.TextId = ability.isUnlimitedShotCount ? UnitFullInfoForm.abilityNormalTemplate : UnitFullInfoForm.abilityNormalLimitedShotTemplate;
                    }
                    else
                    {
                        hint.ToolTip.TextId = UnitFullInfoForm.abilityPassiveTemplate;
                    }

                    // Tooltip context lookups go through the ability's context, wrapped by a
                    // digits formatter.
                    var b2 = new AbilityButtonContext();
                    b2.ability = ability;
                    var b3 = new Common.DigitsFormat(b2.OnContextParam);
                    hint.ToolTip.Context = new Common.ContextKeyResolver(b3.OnContextParam);
                    if (!string.IsNullOrEmpty(ability.iconPath))
                    {
                        imageId = ability.iconPath;
                    }
                }
                abilityImage.ImageId = imageId;
            }
        }

        void _fillAffectedAbilities(Units.AffectedAbilities data)
        {
            if (data != null)
            {
                int aPositiveIndex = 0;
                int aNegativeIndex = 0;
                int maxSmallAmout = 5;
                int countInEachLine = 4;
                int countAffectedMaxAbilities = 7;

                // The first pass only counts positive and negative effects, to size the rows.
                data.enumAll_readonly((be) => 
                    {
                        var a = be.ability;
                        if (a.isPositive)
                        {
                            aPositiveIndex++;
                        }
                        else
                        {
                            aNegativeIndex++;
                        }
                    }
                );

                var maxCount = Math.Max(aPositiveIndex, aNegativeIndex);
                // Slots per row are at least 4 and at most 7: counts of 2 and 3 give 4, a count of
                // 5 gives 5, and a count of 9 gives 7.
                var xIndex = (maxCount <= countInEachLine) ? 
                    countInEachLine : ((maxCount > countAffectedMaxAbilities) ? countAffectedMaxAbilities : maxCount);
                // The label is shown only when the larger row holds fewer than 5 effects.
                _affectsLabel.Visible = maxCount < maxSmallAmout;
                _affectsPositivePanel.RemoveAllChilds();
                _affectsNegativePanel.RemoveAllChilds();
                var delta = 2;
                // Each row gets xIndex empty dark slots, laid out right to left in the same way as
                // the icons.
                for (int i = 0; i < xIndex; i++) 
                {
                    var widget = new FillWidget();
                    widget.Height = _affectsPositivePanel.Height;
                    widget.Width = widget.Height;
                    widget.Color = Common.Convert.ToColor("AA333333");
                    widget.Position = new Geom2d.Vector(_affectsPositivePanel.Width - ((i + 1) * widget.Width + i * delta), 0);
                    _affectsPositivePanel.AddChild(widget);

                    widget = new FillWidget();
                    widget.Height = _affectsNegativePanel.Height;
                    widget.Width = widget.Height;
                    widget.Color = Common.Convert.ToColor("AA333333");
                    widget.Position = new Geom2d.Vector(_affectsNegativePanel.Width - ((i + 1) * widget.Width + i * delta), 0);
                    _affectsNegativePanel.AddChild(widget); 
                }

                // Both counters restart at the slot count and count down. The first effect of each
                // sign therefore takes the leftmost slot and later ones move rightward: with 4
                // slots they take indices 3, 2, 1, 0. iIndex keeps the slot count for placing the
                // sign images.
                var iIndex = aNegativeIndex = aPositiveIndex = xIndex;
                int index = 0;
                
                data.enumAll_readonly((be) =>
                    {
                        var a = be.ability;
                        Widget vp;
                        if (a.isPositive)
                        {
                            vp = _affectsPositivePanel;
                            aPositiveIndex--;
                            index = aPositiveIndex;
                        }
                        else
                        {
                            vp = _affectsNegativePanel;
                            aNegativeIndex--;
                            index = aNegativeIndex;
                        }

                        var abilityImage = new ImageWidget();
                        abilityImage.Height = vp.Height;
                        abilityImage.Width = abilityImage.Height;
                        abilityImage.Position = new Geom2d.Vector(vp.Width - ((index + 1) * abilityImage.Width + index * delta), 0);
                        abilityImage.ImageId = a.iconPath;
                        var remainingCounter = new RichTextWidget();
                        remainingCounter.TextId = _remainingTemplateCounter;
                        remainingCounter.FontId = string.Empty;
                        // The counter shows a number only when more than one remains. It is
                        // measured with an optimal line width of 999, then pinned to the icon's
                        // bottom-right corner.
                        remainingCounter.Format(be.remain > 1 ? be.remain.ToString() : string.Empty);
                        remainingCounter.Position = new Geom2d.Vector(0, 0);
                        remainingCounter.Size = remainingCounter.GetActualSize(optimalLineWidth: 999);
                        remainingCounter.Position = new Geom2d.Vector(abilityImage.Width - remainingCounter.Width ,abilityImage.Height - remainingCounter.Height);
                        
                        abilityImage.AddChild(remainingCounter);

                        vp.AddChild(abilityImage);
                    }
                );
                // With fewer than 7 slots, each sign image moves to sit 5 units left of the
                // leftmost slot: panel width 200, height 20, 4 slots, gap 2 and image width 16
                // give x = 200 − (80 + 6 + 21) = 93.
                if (iIndex < countAffectedMaxAbilities)
                {
                    var xp = _affectsPositivePanel.Width - (iIndex * _affectsPositivePanel.Height + (iIndex - 1) * delta + (_affectsPositiveImage.Width + 5));
                    _affectsPositiveImage.Position = new Geom2d.Vector(xp, _affectsNegativeImage.Position.Y);
                    xp = _affectsNegativePanel.Width - (iIndex * _affectsPositivePanel.Height + (iIndex - 1) * delta + (_affectsNegativeImage.Width + 5));
                    _affectsNegativeImage.Position = new Geom2d.Vector(xp, _affectsNegativeImage.Position.Y);
                }
            }
        }

        public void OnContextParam(string theName, ref string theValue, ref bool theResult)
        {
            // No lookup happens until a description with a default ability has been set, and a
            // name that is already resolved is left alone.
            if (_unitDesc == null
                || _defaultAbility == null)
            {
                return;
            }
            if (theResult)
            {
                return;
            }
            // Unit parameters are tried first, with a flag telling whether a unit stack exists;
            // then the default ability's parameters.
            Helper.GetUnitContextParam(_unitDesc, theName, ref theValue, ref theResult, null == _unitStack, _unitStack, false);
            if (theResult)
            {
                return;
            }
            Helper.GetAbilityContextParam(_defaultAbility, theName, ref theValue, ref theResult);
            if (theResult)
            {
                return;
            }
            // The name is marked resolved even when neither helper matched, so theValue stays as
            // it was received.
            theResult = true;
        }

        public void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            if (theEvent == ButtonEvent.Click)
            {
                if (theButton == _btnUpgrade)
                {
                    // The form is not opened while an upgrade operation is still pending; the
                    // listener refreshes this widget when the form deactivates.
                    if(!UpgradeCreatureForm.waitCompleteUpgradeOperation)
                    {
                        var form = UpgradeCreatureForm.show();
                        if (form != null)
                        {
                            form.init(_unitDesc);
                            form.Listener += _formListener;
                        }
                    }                
                }
                else if (theButton == _btnResurrect)
                {
                    // The goto manager is notified before ArmyManagerForm is asked to resurrect
                    // the unit by its uid.
                    Goto.GotoManager.instance.onClickResurrectUnitButton();
                    ArmyManagerForm.tryResurrectFromSklep(_unitDesc.uid);
                }
                else if (theButton == _btnBuy)
                {
                    if(!_canBuy)
                    {
                        return;
                    }
                    var btnWidget = _btnBuy.internalWidget as ArmyUnitInfoBuyButtonContentWidget;
                    if(btnWidget == null)
                    {
                        return;
                    }
                    if (_session != null)
                    {
                        // Either purchase path, resurrection included, runs only if a base item
                        // description exists for the unit's shop item.
                        var itemDesc = _session.itemsConstructor.getBaseItemDesc(btnWidget.shopItem.itemId);
                        
                        if (itemDesc != null)
                        {
                            if(_ressurectionMode)
                            {
                                if (btnWidget.resurrectItem != null)
                                {
                                    var resurrectItemDesc = _session.itemsConstructor.getBaseItemDesc(btnWidget.resurrectItem.itemId);
                                    _tryBuyResurrect(btnWidget.resurrectItem, resurrectItemDesc, _unitDesc.uid);
                                }                                
                            }
                            else
                            {
                                // The trade task is added to the session before its item fields
                                // are filled in.
                                var p = new Logic.SimpleItemMallTradeTask();
                                GameCore.getSession().addTask(p);
                                p.itemDesc = itemDesc;
                                p.shopItem = btnWidget.shopItem;
                            }
                        }
                    }
                }
            }
        }

        void _tryBuyResurrect(SharedTypes.ItemForCredits2 shopItem, Loot.ItemDesc itemDesc, uint creatureId)
        {
            // The task is registered with the session first and then given its item, shop entry
            // and creature id.
            var task = new Logic.RessurectionTradeTask();
            GameCore.getSession().addTask(task);
            task.itemDesc = itemDesc;
            task.shopItem = shopItem;
            task.creatureId = creatureId;
            needUpdateResurrection = true;
        }

        public void waitForTradeResult(bool result)
        {
            // Only a success with a pending resurrection purchase acts. A failed result leaves the
            // flag set, and clearing the flag first makes the completion run once.
            if(result 
                && needUpdateResurrection)
            {
                needUpdateResurrection = false;
                if (_unitDesc != null)
                {
                    // The completion needs the root form to be an ArmyManagerForm; otherwise
                    // nothing happens.
                    var armyManager = Root as ArmyManagerForm;
                    if (armyManager != null)
                    {
                        armyManager._internalResurrectFromSklepAfterBuy(_unitDesc.uid);
                    }
                }
            }
        }

        public void _formListener(Form theForm, FormEvent theEvent, object theParam)
        {
            // Only the upgrade form's deactivation is handled, matched by its type name. After the
            // unit data is reloaded, focus returns to the parent and the army manager refreshes
            // its unit widgets.
            if (theForm.GetTypeName() == "UpgradeCreatureForm")
            {
                if (theEvent == FormEvent.Deactivate)
                {
                    updateUpgradeState();
                    Manager.Singleton.SetFocus(Parent);
                    var manager = (Root as ArmyManagerForm);
                    if(manager != null)
                    {
                        manager.updateUnitWidgets();
                    }
                }
            }
        }

        public void updateUpgradeState()
        {
            if (_unitDesc == null)
            {
                return;
            }
            var a = _unitDesc.uid;

            var upgradeCreatures = GameCore.getSession().playerData.description.listUpgradeCreatures;
            // Rebuilds the unit's description with the player's current upgrades and equipment. If
            // none is found, the old description stays and an error is logged.
            var unitDesc = DataStructs.UpgradeUnit.UpgradeUnitManager.getInstanceDescription(a, upgradeCreatures, GameCore.getSession().playerData.description.equipment);

            if (unitDesc == null)
            {
                _log.ErrorA("Army description id {0} not found", a);
                return;
            }
            _unitDesc = unitDesc;
            _fillAbilities();
            _fillUpgrades();
            setNeedUpdateContent();
            _updateUpgradeEffect();
        }

    }
    }
