/// <summary>
/// Callback that receives the result of publishing wins as the string json_result.
/// </summary>
public delegate void publishWinsDelegate(string json_result);
