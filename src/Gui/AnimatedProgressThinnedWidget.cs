/*
 * A progress-bar widget variant that reports its own type name and clones into a new instance of
 * this class. It calls Reset only when constructed as exactly this class, not as a subclass.
 */
namespace Gui
{
    public class AnimatedProgressThinnedWidget : AnimatedProgressWidget
    {
        public new const string TypeName = "animatedProgressThinned";

        public AnimatedProgressThinnedWidget()
        {
            if (GetType() == typeof(AnimatedProgressThinnedWidget))
                Reset();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override Widget Clone()
        {
            return new AnimatedProgressThinnedWidget().Copy(this);
        }
    }
}
