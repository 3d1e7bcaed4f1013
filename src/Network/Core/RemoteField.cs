namespace Network.Core
{
    using System;

    /// <summary>
    /// The remote field.
    /// Аттрибут для полей и свойств.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RemoteField : Attribute
    {
    } // class RemoteField  
}
