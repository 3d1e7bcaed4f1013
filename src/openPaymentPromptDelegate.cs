/*
 * Callback for the payment prompt that receives only a bool result.
 */
using Common;

public delegate void openPaymentPromptDelegate(bool result);
