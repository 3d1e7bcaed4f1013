/// <summary>
/// Callback that receives the result of publishing a level as the string json_result.
/// </summary>
public delegate void publishLevelDelegate(string json_result);
