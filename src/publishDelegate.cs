/// <summary>
/// Callback that receives the result of a publish as the string json_result.
/// </summary>
public delegate void publishDelegate(string json_result);
