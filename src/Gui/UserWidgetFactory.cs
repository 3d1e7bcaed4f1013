/*
 * Maps a type name read from layout data to a new widget instance for the GUI system. CreateWidget
 * first tries exact names in a switch. When none matches, it falls through to an ordered chain of
 * equality, prefix and predicate tests in the default branch. The first test that passes returns a
 * fresh object, and null comes back when nothing matches. CreateForm never builds anything. A few
 * constructors receive the alias or the type name itself, so one widget class can serve more than
 * one name.
 */
namespace Gui
{
    // entry point for construct user widgets
    public class UserWidgetFactory : IFactory
    {
        /// <summary>
        /// The class keeps no fields, so every caller can share this one instance.
        /// </summary>
        public static readonly UserWidgetFactory Singleton = new UserWidgetFactory();

        //------------------------------------------------------------
        // IFactory
        public Form CreateForm(string theTypeName, string theAlias)
        {
            // Forms are never built here: every call returns null whatever the name.
            return null;
        }

        //------------------------------------------------------------
        // IFactory
        public Widget CreateWidget(string theTypeName, string theAlias)
        {
            // Matching is exact and case-sensitive: "Tab" would not hit the "tab" case and would
            // fall to the default branch. Every case label must be a compile-time constant, which
            // is why the TypeName fields used below are const strings.
            switch (theTypeName)
            {
            //--------------------------------------------------------
            // FORMS SECTION
            //--------------------------------------------------------
            case "simpleCustomWidget":                 return new SimpleCustomWidget(theAlias);
            // SimpleCustomWidget above is the only switch case that receives the alias; this and
            // the other cases take no argument.
            case "close":                              return new CloseWidget();

            //--------------------------------------------------------
            // WIDGETS SECTION
            //--------------------------------------------------------
            case "ClanInfoForm.tab"                                         : return new ClanInfoForm.TabWidget();
            // Nested types of ClanInfoForm are reached by dotted names, such as this one and the
            // line above.
            case "ClanInfoForm.tabs"                                        : return new ClanInfoForm.TabsWidget();
            case "TextEventActor"                                           : return new TextEventActorWidget();
            case "rating_table"                                             : return new RatingTableWidget();
            case "chat_message"                                             : return new ChatMessageWidget();
            case "hero_info_bar"                                            : return new HeroInfoBarWidget();
            case "wrap"                                                     : return new WrapWidget();
            case "stack"                                                    : return new StackWidget();
            case "actor_accent_arrow"                                       : return new ActorAccentArrowWidget();
            case "moving"                                                   : return new MovingWidget();
            case "scroll_button"                                            : return new ScrollButtonWidget();
            case "aura_list_item"                                           : return new AuraListItem();
            case "fixed_button"                                             : return new FixedButtonExWidget();
            case "movementForStamina"                                       : return new MovementForStamina();
            case "staminaProgressBar"                                       : return new StaminaProgressBar();
            case "staminaProgressBarEx"                                     : return new StaminaProgressBarEx();
            case "experienceProgressBar"                                    : return new ExperienceProgressBar();
            // This name and the next one both yield the same MinishopForRealItemWidget type.
            case "MinishopGoodsForRealForm"                                 : return new MinishopForRealItemWidget();
            case "minishopForRealItemWidget"                                : return new MinishopForRealItemWidget();
            case "minishopForRealItemContent"                               : return new MinishopForRealItemContentWidget();
            case "inventorySlotWidget"                                      : return new InventorySlotWidget();
            case "lootItemWidget"                                           : return new LootItemWidget();
            case "boosterCreatureSmall"                                     : return new BoosterCreatureSmall();
            case "boosterCreatureBig"                                       : return new BoosterCreatureBig();
            case "lotteryBoxItem"                                           : return new LotteryBoxItemWidget();
            case "MapNodeWiget"                                             : return new MapNodeWiget();
            // Label taken from the widget's own const "upgradeSpellStarWidget", so the name
            // matched here and the name the widget reports are one string.
            case UpgradeSpellStarWidget.TypeName                            : return new UpgradeSpellStarWidget();
            case "tab"                                                      : return new TabWidget();
            case "active_checkbox"                                          : return new ActiveCheckboxWidget();
            case "message_informer"                                         : return new MessageInformerWidget();
            case "MailMessageWidget"                                        : return new GiftMessageWidget();
            case "FriendBuyWidget"                                          : return new FriendBuyWidget();
            case "FriendListItemWidget"                                     : return new FriendListItemWidget();
            case "inventory_tabs"                                           : return new InventoryTabsWidget();
            case "inventory_tab"                                            : return new InventoryTabWidget();
            case "workshop_tab"                                             : return new WorkshopTabWidget();
            case "workshop_tabs"                                            : return new WorkshopTabsWidget();
            case "WorkshopCollectionWidget"                                 : return new WorkshopCollectionWidget();
            case "WorkshopCollectionComponentWidget"                        : return new WorkshopCollectionComponentWidget();
            // Same const pattern; WorkshopCollectionWidget also builds this type directly with
            // new, without going through the factory.
            case WorkshopCollectionResultWidget.TypeName                    : return new WorkshopCollectionResultWidget();
            case "CrystalMiniShopRow"                                       : return new CrystalMiniShopRowWidget();
            case "WorkshopNotifierWidget"                                   : return new WorkshopNotifierWidget();
            case "WorkshopNotifierItemWidget"                               : return new WorkshopNotifierItemWidget();
            case "NewItemInfoWidget"                                        : return new NewItemInfoWidget();
            case "dragDropCatcher"                                          : return new DragDropCatcherWidget();
            case "ArenaFlyLootWidget"                                       : return new ArenaFlyLootWidget();
            case "PackItemWidget"                                           : return new PackItemWidget();
            case "TutorialGiftWidget"                                       : return new TutorialGiftWidget();
            case "button_complex"                                           : return new ButtonComplexWidget();
            case "SpecialOfferBuyButtonContentWidget"                       : return new SpecialOfferBuyButtonContentWidget();
            case "SpecialOfferShopItemButtonContentWidget"                  : return new SpecialOfferShopItemButtonContentWidget();
            case "SpecialOfferAbilityWidget"                                : return new SpecialOfferAbilityWidget();
            case "ArmyUnitInfoBuyButtonContentWidget"                       : return new ArmyUnitInfoBuyButtonContentWidget();
            case "actors_row"                                               : return new ActorsPanelWidget();
            case "FriendInfoWidget"                                         : return new FriendInfoWidget();
            case "nodeshop_item_widget"                                     : return new NodeShopItemWidget();
            case "medal_of_valor_widget"                                    : return new NodeShopMedalOfValorWidget();
            case "nodeshop_scroll_widget"                                   : return new NodeShopScrollWidget();
            case "nodeshop_unit_widget"                                     : return new NodeShopUnitWidget();
            case "nodeshop_unit_content_widget"                             : return new NodeShopUnitContentWidget();
            case "nodeshop_item_content_widget"                             : return new NodeShopItemContentWidget();
            case "nodeshop_content_widget"                                  : return new NodeShopContentWidget();
            case "friend_item"                                              : return new FriendItemWidget();
            case "friend_item_content"                                      : return new FriendItemContentWidget();
            case "PlayerPawnWidget"                                         : return new PlayerPawnWidget();
            case "PlayerPawnJointWidget"                                    : return new PlayerPawnJointWidget();
            // Both valor medal widgets use their const TypeName, which their GetTypeName also
            // returns.
            case ValorMedalRewardWidget.TypeName                            : return new ValorMedalRewardWidget();
            case ValorMedalRewardContentWidget.TypeName                     : return new ValorMedalRewardContentWidget();
            case "rotatedrichtext"                                          : return new RotatedRichTextWidget();
            case "UpgradeCreatureInstructorWidget"                          : return new UpgradeCreatureInstructorWidget();
            case "UpgradeCreatureInstructorContentWidget"                   : return new UpgradeCreatureInstructorContentWidget();
            case "UpgradeCreatureInfoWidget"                                : return new UpgradeCreatureInfoWidget();
            case "UpgradeCreatureProgressWidget"                            : return new UpgradeCreatureProgressWidget();
            case "UpgradeCreatureProgressItemWidget"                        : return new UpgradeCreatureProgressItemWidget();
            case "UpgradeCreatureDescriptionWidget"                         : return new UpgradeCreatureDescriptionWidget();
            case "premium_license_bar"                                      : return new PremiumLicenseBarWidget();
            case "parallax_panel"                                           : return new ParallaxPanelWidget();
            // Layer is a nested type of ParallaxPanelWidget, named with a dotted suffix.
            case "parallax_panel.layer"                                     : return new ParallaxPanelWidget.Layer();

            case "bonus_info_widget"                                        : return new BonusInfoWidget();
            case "BonusInfoRowWidget"                                       : return new BonusInfoRowWidget();
            case "arena_fly_ruby"                                           : return new ArenaFlyRubyWidget();
            case "BuyingByCrystalFormBtn"                                   : return new BuyingByCrystalFormBtn();
            case "RunebookWidgetBuyBtn"                                     : return new RunebookWidgetBuyBtn();
            case "TextFormater"                                             : return new TextFormaterWidget();
            case "RedBrilliantFormBtn"                                      : return new RedBrilliantFormBtn();
            case "ClanInfoItemWidget"                                       : return new ClanInfoItemWidget();
            case "ClanInfoWidget"                                           : return new ClanInfoWidget();
            case "ClanTopWidget"                                            : return new ClanTopWidget();
            // Reached only when no case label matched. The tests here run in order and the first
            // match wins, so a name that passes an earlier test never reaches a later one.
            default:
                // These plain equality tests act like extra case labels, except that they are
                // checked only after every switch case has failed.
                if (theTypeName == "test_item")                                return new TestItemWidget();
                if (theTypeName == "chameleon_progress")                       return new ChameleonProgressWidget();
                if (theTypeName == "animatedProgress")                         return new AnimatedProgressWidget();
                if (theTypeName == "animatedChameleonProgress")                return new AnimatedChameleonProgressWidget();
                // The predicate decides which names StoreUnitWidget accepts, and the name is
                // passed on so that one class can serve several of them.
                if (StoreUnitWidget.isSupportedForm(theTypeName))           return new StoreUnitWidget(theTypeName);
                if (theTypeName == "ability")                                  return new AbilityWidget();
                if (theTypeName == "chat")                                     return new ChatWidget();
                if (theTypeName == "SpellbookWidget")                          return new SpellbookWidget();
                if (theTypeName == "RunebookWidget")                           return new RunebookWidget();
                if (theTypeName == "runeItemWidget")                           return new RuneItemWidget();
                // This constructor takes the alias, as unit_info below does.
                if (theTypeName == "quickRuneItemWidget")                      return new QuickRuneItemWidget(theAlias);
                if (theTypeName == "chat_panel")                               return new ChatPanelWidget();
                if (theTypeName == "inventory_panel")                          return new InventoryPanelWidget();
                if (theTypeName == "arena_unit_bar")                           return new ArenaUnitBarWidget();
                if (theTypeName == "arena_unit_order")                         return new ArenaUnitOrderWidget();
                if (theTypeName == "fly_text_emitter")                         return new FlyTextEmitterWidget();
                if (theTypeName == "fly_text")                                 return new FlyTextWidget();
                if (theTypeName == "arrow")                                    return new ArrowWidget();
                if (theTypeName == "arena_unit_info")                          return new ArenaUnitInfoWidget();
                // Prefix test: any remaining name that begins with "friends", such as
                // "friendsList", gives a FriendsWidget. The comparison is case-sensitive, and
                // "FriendInfoWidget" and "friend_item" were already handled above.
                if (theTypeName.StartsWith("friends"))                         return new FriendsWidget();
                // Placed after the friends prefix test; "unit_info" does not start with "friends",
                // so the order does not change its result.
                if (theTypeName == "unit_info")                                return new UnitInfoWidget(theAlias);
                // Names such as "quickScrollWidget…" do not begin with "scrollWidget", so they
                // fail this test and reach the next line.
                if (theTypeName.StartsWith("scrollWidget"))                    return new SpellbookScrollWidget();
                if (theTypeName.StartsWith("quickScrollWidget"))               return new SpellbookQuickScrollWidget(theAlias);
                // Each hot scroll prefix maps to its own class by its trailing digit; a name like
                // "hotScrollWidget12" would still match this first line.
                if (theTypeName.StartsWith("hotScrollWidget1"))                return new HotScrollsWidget1();
                if (theTypeName.StartsWith("hotScrollWidget2"))                return new HotScrollsWidget2();
                if (theTypeName.StartsWith("hotScrollWidget3"))                return new HotScrollsWidget3();
                if (theTypeName.StartsWith("unitBuffInfoWidget"))              return new UnitBuffInfoWidget();
                // The exact names from here on are tested only after every prefix and predicate
                // test above has failed.
                if (theTypeName == "ShopItemPremiumWidget")                    return new ShopItemPremiumWidget();
                if (theTypeName == "ShopItemPremiumContentWidget")             return new ShopItemPremiumContentWidget();
                if (theTypeName == "ArmyEnemyInfoWidget")                      return new ArmyEnemyInfoWidget();
                if (theTypeName == "ArmyPlayerInfoWidget")                     return new ArmyPlayerInfoWidget();
                if (theTypeName == "QuestListItemWidget")                      return new QuestListItemWidget();
                if (theTypeName == "PatrolModeListVeiwItem")                   return new PatrolModeListVeiwItem();
                if (theTypeName == "particle_emmiter")                         return new ParticleEmitterWidget();
                if (theTypeName == "addin_unit_bar_info")                      return new AddinArenaUnitBarWidget();
                if (theTypeName == "minishopForRealWidget")                    return new MinishopForRealWidget();
                // As with StoreUnitWidget, the predicate picks the names and the constructor
                // receives the name.
                if (UnitsInTreatmentWidget.isSupportedForm(theTypeName))       return new UnitsInTreatmentWidget(theTypeName);
                if (theTypeName == "impact_icon")                              return new ActiveImpactIconWidget();
                if (theTypeName == "ArenaPawnBarWidget")                       return new ArenaPawnBarWidget();
                if (ArmyNodeWidget.IsSupportedTypeName(theTypeName))           return new ArmyNodeWidget(theTypeName);
                if (theTypeName == "roll_crowns_progress")                     return new RollCrownsProgressWidget();
                if (theTypeName == "roll_crown_item")                          return new RollCrownItemWidget();
                // Null tells the caller that this factory has no widget for the name.
                return null; // default value
            }
        } // CreateWidget()
    } // class UserWidgetFactory
} // namespace Gui
