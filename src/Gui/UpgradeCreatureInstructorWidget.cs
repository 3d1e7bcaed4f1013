/*
 * Wraps an instructor button whose premium mode comes from the ispremium user attribute. setData
 * reads that attribute and passes the flag and the unit to the button's inner widget when it is an
 * UpgradeCreatureInstructorContentWidget. It then picks the premium or normal tooltip text for the
 * button.
 */
using Logic;
using Common;

namespace Gui
{
	public class UpgradeCreatureInstructorWidget : CustomWidget
	{
        public UpgradeCreatureInstructorWidget()
		{
            isPremium = false;
            if (GetType() == typeof(UpgradeCreatureInstructorWidget))
				Reset();
        }

        public const string                 TypeName = "UpgradeCreatureInstructorWidget";
        public const string                 premiumAttrName = "ispremium";
		private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(UpgradeCreatureInstructorWidget));

        public bool isPremium {get; private set;}

		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public void                         setData(DataStructs.ArmyUnit creatureDesc)
        {
            // isPremium is re-read on each setData call, so it stays false until the first one.
            isPremium = GetUserAttributeHelper.getAsBoolean(this, premiumAttrName);

            UpgradeCreatureInstructorContentWidget content = button.internalWidget as UpgradeCreatureInstructorContentWidget;
            if (content != null)
            {
                content.setData(isPremium, creatureDesc); 
            }            

            if (isPremium)
            {
                button.ToolTip.TextId = "UCInstr_BeginLearnToolPremium";
            }
            else
            {
                button.ToolTip.TextId = "UCInstr_BeginLearnToolNormal";
            }
        }
        
        
        [BindWidget("button")]
        public  ButtonComplexWidget button { get; private set; }
    }
}
