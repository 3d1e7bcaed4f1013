/// <summary>
/// Callback given the timer limit by ref, so it can change it.
/// </summary>
public delegate void countdownTimerDelegate(ref float limit);
