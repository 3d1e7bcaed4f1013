/*
 * Marks a custom widget type with its own type name, running Reset only when constructed as this
 * exact class.
 */
namespace Gui
{
    public class SimpleCustomWidget : CustomWidget
    {
        new public const string TypeName = "simpleCustomWidget";

        public SimpleCustomWidget(string theAlias)
            : base(theAlias)
        {
            if (GetType() == typeof(SimpleCustomWidget))
                Reset();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }
    }
}
