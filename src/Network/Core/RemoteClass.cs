namespace Network.Core
{
    using System;

    /// <summary>
    /// Необходимо для класса, от которого наследуем сущности, и к наследникам
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class RemoteClass : Attribute
    {
    } // class RemoteClass 
}
