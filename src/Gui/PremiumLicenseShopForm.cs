/*
 * Shows the three-tier premium license shop, with bronze, silver and gold buy buttons, on top of
 * the shared base dialog that fills the bonus labels. Activate creates the dialog through the form
 * manager on first use and keeps it in the static Form property. Every call to Activate then runs
 * update, and close clears Form so the next Activate builds a fresh instance. OnActivate wires
 * each button to buy a session shop item and sends an "Enter" statistics event. update sets prices
 * and sale badges, and OnBindWidget and OnContextParam supply price data to rich-text widgets and
 * template parameters.
 */
using UnityEngine;

using Common;
using Logic;

namespace Gui
{
    public sealed class PremiumLicenseShopForm : PremiumLicenseShopFormBase
    {
        /// <summary>
        /// Key handed to Manager.ActivateForm and returned by GetTypeName, so the manager creates
        /// and identifies this form by it.
        /// </summary>
        public const string TypeName = "premium_license_shop";

        /// <summary>
        /// Bound by widget name and possibly null when the layout lacks a button, so every use is
        /// guarded; the same three names are matched in OnBindWidget's switch.
        /// </summary>
        [Widget.BindWidget("buy_button_bronze")]
        private ButtonExWidget _buyBronzeButton;
        [Widget.BindWidget("buy_button_silver")]
        private ButtonExWidget _buySilverButton;
        [Widget.BindWidget("buy_button_gold")]
        private ButtonExWidget _buyGoldButton;

        /// <summary>
        /// Sale badges written in update without a null check once the matching button and grade
        /// item exist, so a layout with a buy button needs its badge too or update throws.
        /// </summary>
        [Widget.BindWidget("buy_button_bronze_sale")]
        protected Widget _buyButtonBronzeSale;
        [Widget.BindWidget("buy_button_silver_sale")]
        protected Widget _buyButtonSilverSale;
        [Widget.BindWidget("buy_button_gold_sale")]
        protected Widget _buyButtonGoldSale;

        // singletone
        public static PremiumLicenseShopForm Form { get; private set; }

        /// <summary>
        /// Reuses the existing instance when Form is set, and calls update on every activation so
        /// prices and discounts reflect the current session. The cast assumes the manager returns
        /// this class for TypeName.
        /// </summary>
        public static PremiumLicenseShopForm Activate()
        {
            if (null == Form)
            {
                Form = (PremiumLicenseShopForm)Manager.Singleton.ActivateForm(PremiumLicenseShopForm.TypeName, true);
            }

            Form.update();

            return Form;
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        /// <summary>
        /// Returns early when there is no session, which skips both the button wiring and the
        /// statistics event. The listeners capture this logicSession, so later clicks act on the
        /// session that was current at activation.
        /// </summary>
        public override void OnActivate()
        {
            base.OnActivate();

            LogicSession logicSession = GameCore.getSession();
            if (logicSession == null) return;

            if (_buyBronzeButton != null)
            {
                _buyBronzeButton.Listener += delegate(ButtonWidget b, ButtonEvent e, object p)
                {
                    if (e == ButtonEvent.Click)
                    {
                        // Records on the shared static that the purchase came from the
                        // three-option dialog; it is set before tryBuy and stays until another
                        // dialog overwrites it.
                        PremiumLicenseShopFormBase.PurchaseFormType = PremiumLicenseFormType.ThreeOptions;
                        // Buttons buy by list index 0, 1 and 2, while update matches items by
                        // grade, so which item a button buys depends on the order of
                        // premiumLicenseShop.items.
                        logicSession.premiumLicenseShop.items[0].tryBuy();
                    }
                };
            }
            if (_buySilverButton != null)
            {
                _buySilverButton.Listener += delegate(ButtonWidget b, ButtonEvent e, object p)
                {
                    if (e == ButtonEvent.Click)
                    {
                        PremiumLicenseShopFormBase.PurchaseFormType = PremiumLicenseFormType.ThreeOptions;
                        logicSession.premiumLicenseShop.items[1].tryBuy();
                    }
                };
            }
            if (_buyGoldButton != null)
            {
                _buyGoldButton.Listener += delegate(ButtonWidget b, ButtonEvent e, object p)
                {
                    if (e == ButtonEvent.Click)
                    {
                        PremiumLicenseShopFormBase.PurchaseFormType = PremiumLicenseFormType.ThreeOptions;
                        logicSession.premiumLicenseShop.items[2].tryBuy();
                    }
                };
            }

            // Level stays 0 when player data or its description is missing, and is sent as a
            // decimal string, e.g. level 12 becomes "12".
            uint playerLevel = 0;
            if (logicSession.playerData != null && logicSession.playerData.description != null)
            {
                playerLevel = logicSession.playerData.description.level;
            }

            SocialNetworkApi socialNetworkApi = GameCore.getSocialNetworkApi();
            if (null != socialNetworkApi)
            {
                // The "SubscriptionWithOptions" label tells this dialog apart from the special
                // form, which sends "SubscriptionWithoutOptions".
                socialNetworkApi.SendCustomEventStatisticsJS("Enter", "SubscriptionWithOptions", "Dialog", null, null, playerLevel.ToString());
            }
        }

        /// <summary>
        /// The bonus labels always show the gold item's license, whichever tier the player looks
        /// at; if no gold item exists, Find returns null and updateLicenseFeatures returns without
        /// changing the labels.
        /// </summary>
        public void update()
        {
            var logicSession = GameCore.getSession();
            if (logicSession == null) return;

            updateLicenseFeatures(logicSession.premiumLicenseShop.items.Find((Logic.PremiumLicenseShop.Item item) =>
            {
                return item.grade == Logic.PremiumLicenseShop.Item.Grade.Gold;
            }));

            if (_buyBronzeButton != null)
            {
                Logic.PremiumLicenseShop.Item licenseItem = logicSession.premiumLicenseShop.items.Find((Logic.PremiumLicenseShop.Item item) =>
                {
                    return item.grade == Logic.PremiumLicenseShop.Item.Grade.Bronze;
                });
                if (licenseItem != null)
                {
                    // Shows the credits-based price icon with actualPrice, the amount charged
                    // after any discount; a grade with no item leaves its button unformatted.
                    _buyBronzeButton.Format(
                        ShopHelper.getPriceIconId(licenseItem.purchaseInfo.credits, true),
                        licenseItem.purchaseInfo.actualPrice);

                    // The badge is hidden whenever ShopHelper.haveDiscount reports no discount, so
                    // it also switches off again on a later update.
                    _buyButtonBronzeSale.Visible = ShopHelper.haveDiscount(licenseItem.purchaseInfo);
                }
            }

            if (_buySilverButton != null)
            {
                Logic.PremiumLicenseShop.Item licenseItem = logicSession.premiumLicenseShop.items.Find((Logic.PremiumLicenseShop.Item item) =>
                {
                    return item.grade == Logic.PremiumLicenseShop.Item.Grade.Silver;
                });
                if (licenseItem != null)
                {
                    _buySilverButton.Format(
                        ShopHelper.getPriceIconId(licenseItem.purchaseInfo.credits, true),
                        licenseItem.purchaseInfo.actualPrice);

                    _buyButtonSilverSale.Visible = ShopHelper.haveDiscount(licenseItem.purchaseInfo);
                }
            }

            if (_buyGoldButton != null)
            {
                Logic.PremiumLicenseShop.Item licenseItem = logicSession.premiumLicenseShop.items.Find((Logic.PremiumLicenseShop.Item item) =>
                {
                    return item.grade == Logic.PremiumLicenseShop.Item.Grade.Gold;
                });
                if (licenseItem != null)
                {
                    _buyGoldButton.Format(
                        ShopHelper.getPriceIconId(licenseItem.purchaseInfo.credits, true),
                        licenseItem.purchaseInfo.actualPrice);

                    _buyButtonGoldSale.Visible = ShopHelper.haveDiscount(licenseItem.purchaseInfo);
                }
            }
        }

        public override void close()
        {
            // Base deactivation runs first; clearing Form afterwards makes the next Activate
            // create a new dialog instead of reusing a closed one.
            base.close();
            Form = null;
        }

        // widgets
        public override void OnBindWidget(Widget theChild)
        {
            // Runs for each bound child; only rich-text children are handled, and any of them
            // whose grandparent is a buy button gets a price context for that button's grade.
            base.OnBindWidget(theChild);

            var priceWidget = theChild as RichTextWidget;

            if (null != priceWidget)
            {
                // Price text sits two levels below its button, so the rich-text widget's
                // Parent.Parent is tested; the first Parent is dereferenced without a check.
                var buttonWidget = priceWidget.Parent.Parent as ButtonWidget;

                if (null != buttonWidget)
                {
                    // A button name outside the three cases leaves grade at None, and the Find
                    // below then looks for an item whose grade is None.
                    Logic.PremiumLicenseShop.Item.Grade grade = Logic.PremiumLicenseShop.Item.Grade.None;
                    switch (buttonWidget.Name)
                    {
                        case "buy_button_bronze": grade = Logic.PremiumLicenseShop.Item.Grade.Bronze; break;
                        case "buy_button_silver": grade = Logic.PremiumLicenseShop.Item.Grade.Silver; break;
                        case "buy_button_gold": grade = Logic.PremiumLicenseShop.Item.Grade.Gold; break;
                    }
                    // Unlike update, the session is not checked for null here. Null list entries
                    // are logged and skipped rather than dereferenced.
                    Logic.PremiumLicenseShop.Item shopItem = GameCore.getSession().premiumLicenseShop.items.Find((Logic.PremiumLicenseShop.Item item) =>
                    {
                        if (null == item)
                        {
                            Debug.LogError("GameCore.getSession().premiumLicenseShop.items item is NULL");
                            return false;
                        }

                        return item.grade == grade;
                    });

                    if (null != shopItem)
                    {
                        Common.Context priceLabelContext = new Common.PremiumShopItemContext(shopItem.purchaseInfo);
                        // Adding the context lets the price text resolve its parameters from this
                        // item's purchase info.
                        priceWidget.Context += priceLabelContext;
                    }
                }
            }
        }

        public override void OnContextParam(System.String theName, ref System.String theValue, ref System.Boolean theResult)
        {
            // The three full_price_* names are claimed with an empty value, which becomes the
            // undiscounted price only when the item has a discount. For example, price 500
            // discounted to actualPrice 400 gives "500", and with no discount it stays "".
            base.OnContextParam(theName, ref theValue, ref theResult);

            Logic.PremiumLicenseShop.Item.Grade grade = Logic.PremiumLicenseShop.Item.Grade.None;
            switch (theName)
            {
                case "full_price_bronze":
                    grade = Logic.PremiumLicenseShop.Item.Grade.Bronze;
                    theResult = true;
                    theValue = System.String.Empty;
                    break;

                case "full_price_gold":
                    grade = Logic.PremiumLicenseShop.Item.Grade.Gold;
                    theResult = true;
                    theValue = System.String.Empty;
                    break;

                case "full_price_silver":
                    grade = Logic.PremiumLicenseShop.Item.Grade.Silver;
                    theResult = true;
                    theValue = System.String.Empty;
                    break;
            }

            // This lookup runs for every parameter name; for names outside the switch, grade is
            // None and theResult is left as the base call set it.
            Logic.PremiumLicenseShop.Item shopItem = GameCore.getSession().premiumLicenseShop.items.Find((Logic.PremiumLicenseShop.Item item) =>
            {
                return item.grade == grade;
            });

            if (null != shopItem && ShopHelper.haveDiscount(shopItem.purchaseInfo))
            {
                theValue = shopItem.purchaseInfo.price.ToString();
            }
        }
    }
}
