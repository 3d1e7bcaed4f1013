/*
 * Draws one star of the spell-upgrade progress row and supplies the text for its hover tooltip.
 * The owner calls setStar to pick the star's size and texture and to hand over the level data.
 * Once the widget is added to a parent, the tooltip's context resolver calls back into
 * OnContextParam, which reads that stored level data to fill the tooltip template's parameters.
 */
using Common;
using Geom2d;

namespace Gui
{
    // Виджет одной звёздочки на форме прокачки скрытого заклинания
    public sealed class UpgradeSpellStarWidget : CustomWidget
    {
        /// <summary>
        /// Key under which UserWidgetFactory builds this widget; GetTypeName returns the same
        /// string.
        /// </summary>
        public const string TypeName = "upgradeSpellStarWidget";

        public const string _starEmptyName = "textures/interface/upgradespell/str0_32x30";
        public const string _starFullName = "textures/interface/upgradespell/str1_32x30";
        public const string _starBigEnabledName = "textures/interface/upgradespell/strBig_42x38";
        public const string _starBigDisabledName = "textures/interface/upgradespell/strBig_Disabled";
        /// <summary>
        /// Pixel sizes of the two star kinds; setStar applies them in code rather than taking them
        /// from the layout.
        /// </summary>
        public const int _starWidth = 32;
        public const int _starHeight = 30;
        public const int _starBigWidth = 42;
        public const int _starBigHeight = 38;

        [Widget.BindWidget("starImage")]
        private ImageWidget _starImage;

        [Widget.BindWidget("starTooltip")]
        private HintAreaWidget _starTooltip;

        private RPG.UpgradeSpellData.OneLevel _upgrDesc;

        public UpgradeSpellStarWidget()
        {
            Reset();
        }

        /**
         * \param bool isBig                Это большая звездочка на последнем уровне (только на 3-ем уровне и только в других сообществах)?
         *                                  У большой звездочки размер отличается от обычных и размер этот фиксируется в коде, а не в формочке xml, как обычно
         * \param bool isEnabled            Огонек включен (Из него идет свет и он больше) или выключен (только контур)
         */
        public void setStar(
            bool isBig, 
            bool isEnabled, 
            RPG.UpgradeSpellData.OneLevel upgrDesc, 
            string tooltipTemplate
        )
        {
            // Example: isBig true gives 42x38, otherwise 32x30; each direct child and the widget
            // itself get that same size.
            Geom2d.Size starSize = isBig ? new Geom2d.Size(_starBigWidth, _starBigHeight) : new Geom2d.Size(_starWidth, _starHeight);
			
            // change size of all children
			for (var child = FirstChild; child != null; child = child.Next)
			child.Value.Size = starSize;
            Size = starSize;

            string starImageName = string.Empty;
            // Four textures chosen by two flags: big enabled, big disabled, small enabled (filled)
            // and small disabled (empty outline).
            if (isBig)
            {
                if (isEnabled)
                    starImageName = _starBigEnabledName;
                else
                    starImageName = _starBigDisabledName;
            }
            else
            {
                if (isEnabled)
                    starImageName = _starFullName;
                else
                    starImageName = _starEmptyName;
            }
            if (_starImage != null)
                _starImage.ImageId = starImageName;

            // Kept for OnContextParam, which reads it each time the tooltip resolves a parameter.
            _upgrDesc = upgrDesc;
            _starTooltip.ToolTip.TextId = tooltipTemplate;
        }
        
        ////////////////////////////////////////////////////////////////////////
        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            // Bound after attachment; from then on the tooltip asks this widget for each parameter
            // named in its template.
            _starTooltip.ToolTip.Context = new ContextKeyResolver(this.OnContextParam);
        }
        
        ////////////////////////////////////////////////////////////////////////
        public override string GetTypeName()
        {
            return UpgradeSpellStarWidget.TypeName;
        }

        ////////////////////////////////////////////////////////////////////////
        public void OnContextParam(string theName, ref string theValue, ref bool theResult)
        {
            // With no level data stored, both ref values are left untouched, so the parameter
            // stays unresolved.
            if (_upgrDesc == null)
                return;
            // Only three names are answered and any other name leaves theResult as it was.
            // Example: for "upgrspell_cost" with a cost of 150, the value becomes "150" and
            // theResult becomes true.
            switch (theName)
            {
            case "upgrspell_min_player_level":
                theValue = _upgrDesc.minLevel.ToString();
                theResult = true;
                break;
            case "upgrspell_description":
                theValue = UpgradeSpellForm.getUpgradeParamDescr(_upgrDesc);
                theResult = true;
                break;
            case "upgrspell_cost":
                theValue = _upgrDesc.cost.ToString();
                theResult = true;
                break;
            }
        }
    } // class UpgradeSpellStarWidget
}
