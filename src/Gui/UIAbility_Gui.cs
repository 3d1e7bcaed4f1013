/*
 * Declares the listener an ability widget reports mouse and press events through, with an extra
 * object parameter, plus the states such a widget can show.
 */
namespace Gui
{ 
    #region delegates

    public delegate void AbilityListener( AbilityWidget theWidget, AbilityEvent theEvent, object theParam );

    #endregion // delegates

    #region types

    public enum AbilityEvent
    {
        MouseEnter,
        MouseLeave,
        MouseMove,
        MouseDrag,
        MouseDown,
        MouseUp,
        MouseWheel,
        DownTick,
        Press
    }

    /// <summary>
    /// Normal is zero, the default state.
    /// </summary>
    public enum AbilityState
    {
        Normal,
        Active,
        Pressed,
        WeakFrozen,
        Frozen,
        Disable
    }

    #endregion // types
}
