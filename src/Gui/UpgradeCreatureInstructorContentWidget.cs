/*
 * Shows the cost and success chance of a unit's next upgrade inside an instructor button. setData
 * stores the premium flag and the unit. OnUpdateState then either hides cost and chance and shows
 * a not-available text, or fills them in. The premium price comes from the shop lot for the unit's
 * tier, taking the feature price for level+1, and the chance is fixed at 100. The normal path asks
 * UpgradeUnitManager for the owned and needed upgrade items, the chance and the soul crystals.
 * Counts and chance are coloured through text tags: chance is red, yellow or green by threshold,
 * and items are red or green depending on whether enough are owned.
 */
using Logic;
using Common;
using SharedTypes;
using RPG;

namespace Gui
{
	public class UpgradeCreatureInstructorContentWidget : CustomWidget
	{
        public UpgradeCreatureInstructorContentWidget()
		{
            if (GetType() == typeof(UpgradeCreatureInstructorContentWidget))
				Reset();
        }

        /// <summary>
        /// Chance thresholds in percent: 80 and above is green, 50 to 79 is yellow, below 50 is
        /// red.
        /// </summary>
        const int                           minChaceValueGreen  = 80;
        const int                           minChaceValueYellow = 50;
        

        public override string GetTypeName()
        {
            return TypeName;
        }

		public void                         setData(bool isPremium, DataStructs.ArmyUnit creatureDesc)
        {
            _isPremium = isPremium;
            _creatureDesc = creatureDesc;
        }

        public override void OnUpdateState()
        {
            base.OnUpdateState();

			// Nothing is updated until setData has supplied a unit and all three text widgets are
			// bound.
			if (_creatureDesc == null ||  _costTxtWidget == null || _chanceTxtWidget == null || _actionTxtWidget == null)
				return;

            if (DataStructs.UpgradeUnit.UpgradeUnitManager.isFoundNextUpgrade((int) _creatureDesc.upgradeLevel, _creatureDesc.uid))
            {
                _costTxtWidget.Visible  = true;
                _chanceTxtWidget.Visible= true;
                _actionTxtWidget.TextId = "UCInstrContent_BeginLearn";

                if (_isPremium)
                {
                    uint itemId = BaseCoefficients.getUpgradeCreatureItemIdByTier(_creatureDesc.tier);
                    ItemForCredits2 lotItem06 = GameCore.getSession().playerData.itemsForCredits.getLotDataByItemId(itemId);
                    // The price stays 0 when the lot, or its feature price for the next level, is
                    // missing.
                    int price = 0;
                    if (lotItem06 != null)
                    {
                        // Feature prices are indexed by the target level; for example, a unit at
                        // level 2 is priced with entry 3.
                        FeatureTablePriceItem feature = lotItem06.getFeaturePriceItem((int) _creatureDesc.upgradeLevel + 1);
                        if (feature != null)
                        {
                            price       = feature.actualPrice;
                        }
                    }

                    // Premium upgrades always show a chance of 100, which falls in the green band.
                    int chace    = 100;

                    _costTxtWidget.Format("UCInstrContent_CostCrystal", price);
                    _chanceTxtWidget.Format(_getChanceColor(chace), chace);
                }
                else
                {
                    ulong upgrResItemCount  = 0;
                    ulong needUpgrResCount  = 0;
                    int   chace             = 0;
                    ulong currSoulCrystals  = 0;
                    ulong needSoulCrystals  = 0;

                    HeroDescription desc    = GameCore.getSession().playerData.description;
                    DataStructs.UpgradeUnit.UpgradeUnitManager.verifyEnoughUpgRes(
                            _creatureDesc.uid, 
                            (int) _creatureDesc.upgradeLevel,
                            _creatureDesc.tier,
                            desc, 
                            out upgrResItemCount, 
                            out needUpgrResCount, 
                            out chace, 
                            out currSoulCrystals,
                            out needSoulCrystals);

                    string upgrResColored = _getBooksCountColor(upgrResItemCount, needUpgrResCount);

                    // Format receives the colour tag, the owned and needed item counts, and the
                    // needed soul crystals.
                    _costTxtWidget.Format("UCInstrContent_CostBooks", upgrResColored, upgrResItemCount, needUpgrResCount, needSoulCrystals);
                    _chanceTxtWidget.Format(_getChanceColor(chace), chace);
                }
            }
            else 
            {
                _costTxtWidget.Visible  = false;
                _chanceTxtWidget.Visible= false;
                _actionTxtWidget.TextId = "UCInstrContent_LearnNotAvailable";
            }
        }

        string _getBooksCountColor(ulong currCount, ulong needCount)
		{
            string result = "[UU_Color_Red]";
            // Equal counts already count as enough: 3 of 3 is green, while 2 of 3 is red.
            if (currCount >= needCount)
            {
                result = "[UU_Color_Green]";
            }

			return result;
		}

        /// <summary>
        /// For example, 80 is green, 79 and 50 are yellow, and 49 is red.
        /// </summary>
        string _getChanceColor(int chaceValue)
        {
            string result = "[UU_Color_Red]";
            if (chaceValue >= minChaceValueGreen)
            {
                result = "[UU_Color_Green]";
            }
            else if (chaceValue >= minChaceValueYellow)
            {
                result = "[UU_Color_Yellow]";
            }

            return result;
        }

        public const string TypeName = "UpgradeCreatureInstructorContentWidget";

		[BindWidget("cost")]
		protected RichTextWidget     _costTxtWidget;
        [BindWidget("chance")]
        protected RichTextWidget     _chanceTxtWidget;
        [BindWidget("action")]
        protected RichTextWidget     _actionTxtWidget;
        
        DataStructs.ArmyUnit         _creatureDesc = null;
        bool                         _isPremium = false;
    }
}
