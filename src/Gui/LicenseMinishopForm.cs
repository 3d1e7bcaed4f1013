using Common;
using Loot;
using Shared.GlobalImpacts;
using SharedTypes;

namespace Gui
{
    /// <summary>
    /// Показать маленький магазин по покупке лицензий за реал
    /// </summary>
    public sealed class LicenseMinishopForm : MinishopGoodsForRealForm
    {
        /// <summary>
        /// A minishop for buying licenses with real money. It plugs _findLicence into the base
        /// form's onFindItems filter, so only license items pass, and show can narrow that to a
        /// single impact type. The chosen type is kept in a static field set before activation, so
        /// it is shared by every instance and the filter reads the value from the last show call.
        /// ImpactUnknown means any license, and _form is cleared on deactivation.
        /// </summary>
        public const string TypeName = "LicenseMinishopForm";

        private static GlobalImpactsIds _licenseType;
        private static LicenseMinishopForm _form;

        public LicenseMinishopForm()
        {
            // The filter is installed before Reset so it is already set when the base form starts
            // working.
            onFindItems = _findLicence;
            Reset();
        }

        public static LicenseMinishopForm show()
        {
            // ImpactUnknown switches off the type filter, so all licenses are offered.
            _licenseType = GlobalImpactsIds.ImpactUnknown;

            _form = Manager.Singleton.ActivateForm(TypeName, true) as LicenseMinishopForm;
            return _form;
        }

        public static LicenseMinishopForm show(GlobalImpactsIds licenseType)
        {
            _licenseType = licenseType;

            _form = Manager.Singleton.ActivateForm(TypeName, true) as LicenseMinishopForm;
            return _form;
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            _form = null;
        }

        private bool _findLicence(ItemDesc desc, bool findAvaliableOnly)
        {
            // Non-license items are rejected before their value is read as an impact id.
            if (desc.type != ItemDecl.ItemTypes.License)
            {
                return false;
            }

            GlobalImpactsIds impactType = SharedTypes.GlobalImpacts.GlobalImpactDescription.getImpactType(desc.value);

            // An item passes when no type was asked for or its value maps to the requested impact;
            // findAvaliableOnly is not used.
            return _licenseType == GlobalImpactsIds.ImpactUnknown ||
                   _licenseType == impactType;
        }

        // собранная информация по айтему
        public class LicenseShopItem : MinishopForRealItemWidget.IShopItemDesc
        {
			/// <summary>
			/// Adapts a license item to the shop item interface, taking name and icon from the item
			/// and leaving tooltips and effect text empty.
			/// </summary>
			public ulong itemsCount           { get; set; }
            public string buyItemBtnTooltip   { get { return string.Empty; } }
            public string useItemBtnTooltip   { get { return string.Empty; } }

            public string itemNameText        { get; set; }
            public string itemEffectDescText  { get; set; }
            /// <summary>
            /// A zero count gives no count text instead of showing 0.
            /// </summary>
            public string itemCountText       { get { return itemsCount > 0 ? TextManager.Singleton.ParseAndFormat("MS_ItemsCount", itemsCount) : string.Empty; } }
            public string itemDescIcon        { get { return itemDesc.icon; } }
            public bool   isHaveItem          { get; set; }

            public SharedTypes.ItemForCredits2 creditsInfo { get; set; }
            public Loot.ItemDesc itemDesc { get; set; }
            public MinishopForRealItemWidget shopItemWidget { get; set; }

            public LicenseShopItem(ItemDesc itemDesc)
            {
                this.itemDesc = itemDesc;
                itemNameText = itemDesc.name;
                itemEffectDescText = string.Empty;
            }

            private void _OnContextParam(string theName, ref string theValue, ref bool theResult)
            {
                Common.ItemTooltipHelper.OnContextParam(itemDesc, null, this.creditsInfo, null, theName, ref theValue, ref theResult);
            }
        }
    }
}
