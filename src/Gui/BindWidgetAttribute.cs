using System;

namespace Gui
{
    /// <summary>
    /// The custom attribute for binding elements of the widget. The attribute can be applied to 
    /// a data member of the type that could be assigned with an instance of <see cref="WidgetGroup"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public sealed class BindWidgetAttribute : BindingAttribute
    {
        /// <summary>
        /// A null or empty key is accepted here, but WidgetBindings skips it with an error when it
        /// reads the type.
        /// </summary>
        public BindWidgetAttribute(string bindingKey)
        {
            BindingKey = bindingKey;
        }
    }
}
