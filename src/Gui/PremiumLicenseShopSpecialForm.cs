/*
 * Shows a purchase dialog for one license item chosen by the caller rather than the three fixed
 * tiers. Activate creates or reuses the singleton, stores the item and refreshes the bonus labels
 * and price. OnActivate wires the single buy button and sends a "SubscriptionWithoutOptions"
 * statistics event.
 */
using UnityEngine;

using Common;
using Logic;

namespace Gui
{
    public sealed class PremiumLicenseShopSpecialForm : PremiumLicenseShopFormBase
    {
        public const string TypeName = "premium_license_shop_special";

        [Widget.BindWidget("buy_button")]
        private ButtonExWidget _buyButton;
        [Widget.BindWidget("price_label")]
        private RichTextWidget _priceLabel;

        /// <summary>
        /// Read at click time by the buy listener, so a click buys whichever item the latest
        /// Activate stored.
        /// </summary>
        public PremiumLicenseShop.Item shopItem { get; set; }       // license to purchase

        // singletone
        public static PremiumLicenseShopSpecialForm Form { get; private set; }

        public static PremiumLicenseShopSpecialForm Activate(PremiumLicenseShop.Item shopItem)
        {
            if (null == Form)
            {
                Form = (PremiumLicenseShopSpecialForm)Manager.Singleton.ActivateForm(PremiumLicenseShopSpecialForm.TypeName, true);
            }

            // Replaced on every call, so activating again with a different item retargets the open
            // dialog before update runs.
            Form.shopItem = shopItem;
            Form.update();

            return Form;
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void OnActivate()
        {
            base.OnActivate();

            LogicSession logicSession = GameCore.getSession();
            if (logicSession == null) return;

            if (_buyButton != null)
            {
                _buyButton.Listener += delegate(ButtonWidget b, ButtonEvent e, object p)
                {
                    if (e == ButtonEvent.Click)
                    {
                        PremiumLicenseShopFormBase.PurchaseFormType = PremiumLicenseFormType.SpecialOption;
                        // Marks the purchase as coming from the single-option dialog before
                        // buying.
                        shopItem.tryBuy();
                    }
                };
            }

            uint playerLevel = 0;
            if (logicSession.playerData != null && logicSession.playerData.description != null)
            {
                playerLevel = logicSession.playerData.description.level;
            }

            SocialNetworkApi socialNetworkApi = GameCore.getSocialNetworkApi();
            if (null != socialNetworkApi)
            {
                socialNetworkApi.SendCustomEventStatisticsJS("Enter", "SubscriptionWithoutOptions", "Dialog", null, null, playerLevel.ToString());
            }
        }

        public void update()
        {
            var logicSession = GameCore.getSession();
            if (logicSession == null) return;

            // Bonus labels come from this item, not the gold tier as in the three-option form;
            // shopItem is dereferenced below without a null check.
            updateLicenseFeatures(shopItem);

            if (_priceLabel != null)
            {
                var actualPrice = shopItem.purchaseInfo.actualPrice;
                // The text id is built from the grade name in lower case, e.g. Grade.Gold gives
                // "pls_price_gold".
                _priceLabel.TextId = "pls_price_" + shopItem.grade.ToString().ToLower();
                // Passes false to getPriceIconId where the three-option form passes true, so the
                // icon choice differs between the two dialogs.
                _priceLabel.Format(ShopHelper.getPriceIconId(shopItem.purchaseInfo.credits, false), actualPrice);
            }
        }

        public override void close()
        {
            // Clearing Form after the base close makes the next Activate create a new dialog.
            base.close();
            Form = null;
        }
    }
}
