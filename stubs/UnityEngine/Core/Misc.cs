// Stand-in for small parts of the Unity engine: script attributes, SendMessageOptions, HideFlags, Profiler and the on-screen keyboard.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    // The engine adds the required components before the one carrying this attribute.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        /// <summary>
        /// The menu name is dropped here; Unity keeps it in componentMenu.
        /// </summary>
        public AddComponentMenu(string menuName) { }
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true)]
    public abstract class PropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute
    {
        /// <summary>
        /// The header text is dropped here; Unity keeps it in its header field.
        /// </summary>
        public HeaderAttribute(string header) { }
    }

    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 4, NotEditable = 8, HideAndDontSave = 13 }

    public sealed class Profiler
    {
        public static bool enabled { get; set; }
        /// <summary>
        /// Empty here; Unity records a named sample while the profiler runs.
        /// </summary>
        public static void BeginSample(string name) { }
        public static void EndSample() { }
        /// <summary>
        /// Always 0 here; Unity reports the object's memory use in development players.
        /// </summary>
        public static int GetRuntimeMemorySize(Object o) { return 0; }
    }

    // No on-screen keyboard on this player: the keyboard opens hidden and is never done.
    public sealed class TouchScreenKeyboard
    {
        TouchScreenKeyboard(string text) { this.text = text; }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType) { return new TouchScreenKeyboard(text); }

        public string text { get; set; }
        public bool active { get; set; }
        public bool done { get { return false; } }
    }

    public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }
}
