using Units;

namespace Gui
{
    /// <summary>
    /// Battle tooltip of a pawn stack: its name, description, count and health.
    /// </summary>
    public class PawnInfoTooltipForm : ToolTipForm
    {
        public new const string TypeName = "PawnInfoTooltipForm";

        [Widget.BindWidget("name")]
        protected RichTextWidget _name;

        [Widget.BindWidget("description")]
        protected RichTextWidget _description;

        [Widget.BindWidget("count")]
        protected RichTextWidget _count;

        [Widget.BindWidget("health")]
        protected RichTextWidget _health;

        public PawnInfoTooltipForm()
        {
            if (GetType() == typeof(PawnInfoTooltipForm))
                Reset();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        /// <summary>
        /// Fills the tooltip from the stack; a null stack or one without a description hides the
        /// texts.
        /// </summary>
        public void initTooltip(UnitStackBase stack)
        {
            DataStructs.ArmyUnit desc = stack != null && stack.unitBase != null ? stack.unitBase.unitDescription : null;
            bool known = desc != null;
            _name.Visible = known;
            _description.Visible = known;
            _count.Visible = known;
            _health.Visible = known;
            if (!known)
                return;

            _name.Format(desc.name);
            _description.Format(desc.description);
            _count.Format(stack.currCount);
            _health.Format(stack.currHealth);
        }
    }
}
