/*
 * Blocking form that covers the screen: Show activates the one registered BlockerForm, gives it
 * the manager's ScaledRect and asks for a new layout. Close deactivates it by type name.
 */
using Gui;

namespace Gui
{
    public class BlockerForm : Form
    {
        public const string TypeName = "BlockerForm";

        public BlockerForm()
        {
            // Reset runs here only for an exact BlockerForm; a derived type skips it in this
            // constructor.
            if( this.GetType()==typeof(BlockerForm) )
                Reset();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public static new BlockerForm Show()
        {
            BlockerForm aForm = Manager.Singleton.ActivateForm(TypeName) as BlockerForm;
            // If activation does not give a BlockerForm, null is returned and no rect or layout
            // change is made.
            if( aForm == null )
                return aForm;
            aForm.Rect = Manager.Singleton.ScaledRect;
            aForm.UpdateState();
            Manager.Singleton.InvalidateLayout();

            return aForm;
        }

        internal static void Close()
        {
            Manager.Singleton.DeactivateForm(TypeName);
        }
    } ;
}
