/*
 * Callback for the credits prompt; it takes no arguments and returns nothing.
 */
using Common;

public delegate void openCreditsPromptDelegate();
