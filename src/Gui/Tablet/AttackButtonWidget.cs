/*
 * Attack button that acts as its own tooltip owner and exposes the button's ToolTip.
 */
namespace Gui.Tablet
{
    public class AttackButtonWidget : ButtonWidget, Gui.IToolTipOwner
    {
        public new const string TypeName = "attack_button";

        public AttackButtonWidget()
        {
            if (base.GetType() == typeof(AttackButtonWidget)) 
            {
                Reset();
            }             
        }
        
        ToolTipData IToolTipOwner.ToolTip
        {
            get
            {
                return ToolTip;
            }
        }
        
        bool IToolTipOwner.IsMouseOver
        {
            get
            {
                // The pointer counts as over the button whenever the button is visible.
                return Visible;
            }
        }
    }
}
