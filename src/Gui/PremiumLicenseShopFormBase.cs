/*
 * Shared base for the premium license purchase dialogs. Its close button and any key press close
 * the dialog, and updateLicenseFeatures fills five bonus labels and their tooltips from a shop
 * item's license. The static PurchaseFormType records which kind of dialog last started a
 * purchase; subclasses set it just before tryBuy. close deactivates the form through the manager,
 * and subclasses override it to clear their singleton after calling the base.
 */
using UnityEngine;

using Common;
using Logic;

namespace Gui
{
    public abstract class PremiumLicenseShopFormBase : Form
    {
        public enum PremiumLicenseFormType
        {
            /// <summary>
            /// Value until a subclass's buy button sets another kind.
            /// </summary>
            None,
            ThreeOptions,
            SpecialOption
        }

        /// <summary>
        /// One value for the whole process, shared by all dialog instances and never reset in these
        /// forms.
        /// </summary>
        public static PremiumLicenseFormType PurchaseFormType = PremiumLicenseFormType.None;

        /// <summary>
        /// All widgets here are optional and each write below checks for null, so a layout may omit
        /// any label or tooltip.
        /// </summary>
        [Widget.BindWidget("globalCloseBtn")]
        protected ButtonWidget _closeButton;

        [Widget.BindWidget("gold_bonus_label")]
        protected RichTextWidget _goldBonusText;
        [Widget.BindWidget("gold_bonus_tooltip")]
        protected HintAreaWidget _goldBonusTooltip;

        [Widget.BindWidget("wp_bonus_label")]
        protected RichTextWidget _wpBonusText;
        [Widget.BindWidget("wp_bonus_tooltip")]
        protected HintAreaWidget _wpBonusTooltip;

        [Widget.BindWidget("leadership_bonus_label")]
        protected RichTextWidget _leadershipBonusText;
        [Widget.BindWidget("leadership_bonus_tooltip")]
        protected HintAreaWidget _leadershipBonusTooltip;

        [Widget.BindWidget("resources_bonus_label")]
        protected RichTextWidget _resourcesBonusText;
        [Widget.BindWidget("resources_bonus_tooltip")]
        protected HintAreaWidget _resourcesBonusTooltip;

        [Widget.BindWidget("stamina_bonus_label")]
        protected RichTextWidget _staminaBonusText;
        [Widget.BindWidget("stamina_bonus_tooltip")]
        protected HintAreaWidget _staminaBonusTooltip;

        public override void OnActivate()
        {
            base.OnActivate();

            if (_closeButton != null)
            {
                // Wired in OnActivate, so subclasses must call base.OnActivate for the close
                // button to work.
                _closeButton.Listener += delegate(ButtonWidget b, ButtonEvent e, object p)
                {
                    if (e == ButtonEvent.Click)
                    {
                        close();
                    }
                };
            }
        }

        public override void KeyDown(KeyCode key)
        {
            // Any key closes the dialog, not only Escape, because the key code is not inspected.
            close();
        }

        public virtual void updateLicenseFeatures(Logic.PremiumLicenseShop.Item shopItem)
        {
            // A null item leaves every label and tooltip with its previous text.
            if (shopItem == null) return;

            // gold
            int goldBonusPercent = (int)(shopItem.license.getMoneyBattleBonusRelModifer(shopItem.item.value) * 100);
            if (_goldBonusText != null)
            {
                _goldBonusText.Text = TextManager.Singleton.ParseAndFormat("pls_gold_bonus", goldBonusPercent);
            }
            if (_goldBonusTooltip != null)
            {
                _goldBonusTooltip.ToolTip.Text = TextManager.Singleton.ParseAndFormat("pls_gold_bonus_tooltip", goldBonusPercent);
            }

            // war points
            int wpBonusPercent = (int)(shopItem.license.getWarPointsBattleBonusRelModifer(shopItem.item.value) * 100);
            if (_wpBonusText != null)
            {
                _wpBonusText.Text = TextManager.Singleton.ParseAndFormat("pls_wp_bonus", wpBonusPercent);
            }
            if (_wpBonusTooltip != null)
            {
                _wpBonusTooltip.ToolTip.Text = TextManager.Singleton.ParseAndFormat("pls_wp_bonus_tooltip", wpBonusPercent);
            }

            // leadership
            int leadershipBonusPercent = (int)(shopItem.license.getLeadershipRelModifer(shopItem.item.value) * 100);
            if (_leadershipBonusText != null)
            {
                _leadershipBonusText.Text = TextManager.Singleton.ParseAndFormat("pls_leadership_bonus", leadershipBonusPercent);
            }
            if (_leadershipBonusTooltip != null)
            {
                _leadershipBonusTooltip.ToolTip.Text = TextManager.Singleton.ParseAndFormat("pls_leadership_bonus_tooltip", leadershipBonusPercent);
            }

            // rare resources
            int resourcesBonusPercent = (int)(shopItem.license.getRareCreaturesLootCnahceRelModifier(shopItem.item.value) * 100);
            if (_resourcesBonusText != null)
            {
                _resourcesBonusText.Text = TextManager.Singleton.ParseAndFormat("pls_resources_bonus", resourcesBonusPercent);
            }
            if (_resourcesBonusTooltip != null)
            {
                _resourcesBonusTooltip.ToolTip.Text = TextManager.Singleton.ParseAndFormat("pls_resources_bonus_tooltip", resourcesBonusPercent);
            }

            // stamina
            int staminaBonus = shopItem.license.getStaminaAbsModifier(shopItem.item.value);
            if (_staminaBonusText != null)
            {
                _staminaBonusText.Text = TextManager.Singleton.ParseAndFormat("pls_stamina_bonus", staminaBonus);
            }
            if (_staminaBonusTooltip != null)
            {
                _staminaBonusTooltip.ToolTip.Text = TextManager.Singleton.ParseAndFormat("pls_stamina_bonus_tooltip", staminaBonus);
            }
        }

        public virtual void close()
        {
            // Virtual so subclasses can clear their static Form after deactivation; the close
            // button and KeyDown both go through this override.
            Manager.Singleton.DeactivateForm(this);
        }
    }
}
