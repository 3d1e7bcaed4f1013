/*
 * Renders one row of an aura list, either an aura's icon with its localized name or, in buy mode,
 * a "no auras" message and a button that opens the premium shop on its goods tab. The mode and
 * aura properties only store values; update() applies them to the bound child widgets, so it must
 * run after either changes. Hover events reach the icon only in aura mode.
 */
using UnityEngine;

namespace Gui
{
    public sealed class AuraListItem : CustomWidget
    {
        public const string TypeName = "aura_list_item";

        [BindWidget("aura_icon")]
        private ActiveImpactIconWidget _icon;
        [BindWidget("aura_name")]
        private RichTextWidget _text;
        [BindWidget("no_auras_text")]
        private RichTextWidget _noAurasText;
        [BindWidget("buy_auras_button_back")]
        private ImageWidget _buyButtonBackImage;
        [BindWidget("buy_auras_button")]
        private ButtonWidget _buyButton;

        public SharedTypes.GlobalImpacts.GlobalImpactDescription aura { get; set; }

        public enum Mode
        {
            AuraInfo,
            BuyButton,
        }

        /// <summary>
        /// Defaults to AuraInfo, the enum's first value, until set.
        /// </summary>
        public AuraListItem.Mode mode { get; set; }

        public AuraListItem()
            : base()
        {
            Reset();
            // The click listener is attached once per construction, and only if the buy button is
            // already bound at this point.
            _resetButtons();
        }

        public AuraListItem(AuraListItem.Mode mode, SharedTypes.GlobalImpacts.GlobalImpactDescription aura)
            : this()
        {
            // The parameterless constructor runs first, so Reset and listener setup happen before
            // mode and aura are stored.
            this.mode = mode;
            this.aura = aura;
        }

        private void _resetButtons()
        {
            if (_buyButton != null)
            {
                _buyButton.Listener += new ButtonListener((b, e, p) =>
                    {
                        if (e == ButtonEvent.Click)
                        {
                            var form = PremiumShopForm.Show();
                            // Show can return null, in which case no tab is selected.
                            if (form != null) form.selectTab(PremiumShopForm.Tab.Goods);
                        }
                    });
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void MouseEnter()
        {
            base.MouseEnter();
            if (mode == Mode.AuraInfo && _icon != null )
                _icon.MouseEnter();
        }

        public override void MouseLeave()
        {
            base.MouseLeave();
            if (mode == Mode.AuraInfo && _icon != null)
                _icon.MouseLeave();
        }

        public void update()
        {
            if (_buyButtonBackImage != null)
                _buyButtonBackImage.Visible = mode == Mode.BuyButton;

            if (_noAurasText != null)
                _noAurasText.Visible = mode == Mode.BuyButton;

            if (_icon != null)
            {
                _icon.Visible = mode == Mode.AuraInfo;
                // A null aura leaves the icon's previous description in place rather than clearing
                // it.
                if (aura != null)
                    _icon.impactDesc = aura;
            }
            
            if (_text != null)
            {
                _text.Visible = mode == Mode.AuraInfo;
                if (aura != null)
                {
                    Loot.ItemDesc desc = null;
                    // TryGetValue leaves desc null for an impact id with no item entry, so the
                    // text keeps its old value.
                    GameCore.getSession().impactItems.TryGetValue(aura.impactId, out desc);
                    if (desc != null && _text != null)
                        _text.Text = Common.TextManager.Singleton.GetText(desc.name);
                }
            }
        }
    }
}
