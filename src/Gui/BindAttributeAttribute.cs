using System;

namespace Gui
{
    /// <summary>
    /// The custom attribute for binding values to data members. The bound value is parsed
    /// from a string into the member's type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public sealed class BindAttributeAttribute : BindingAttribute
    {
        /// <summary>
        /// A null or empty key is accepted here; AttributeBindings skips it with an error.
        /// </summary>
        public BindAttributeAttribute(string bindingKey)
        {
            BindingKey = bindingKey;
        }
    }
}
