using System;

namespace Gui
{
    /// <summary>
    /// Abstract base class for binding attributes.
    /// </summary>
    public abstract class BindingAttribute : Attribute
    {
        /// <summary>
        /// Gets the key of binding attribute with which the attribute will be binded.
        /// </summary>
        public string BindingKey { get; protected set; }

        /// <summary>
        /// Protected, so only derived attributes exist, and they set BindingKey in their
        /// constructors.
        /// </summary>
        protected BindingAttribute() {}
    }
}
