/// <summary>
/// Callback that receives the result of a call as the string json_result.
/// </summary>
public delegate void callPHPDelegate(string json_result);
