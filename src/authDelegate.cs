/*
 * Callback that receives its result as the string json_result.
 */
using Common;

public delegate void authDelegate(string json_result);
