/*
 * Abstract attribute base carrying a string key that only subclasses may assign.
 */
using UnityEngine;
using System;

public abstract class BindingAttribute : System.Attribute {
    public string bindingKey {
        get; protected set;
    }

    protected BindingAttribute() { }
}
