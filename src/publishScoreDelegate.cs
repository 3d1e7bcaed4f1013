/// <summary>
/// Callback that receives the result of publishing a score as the string json_result.
/// </summary>
public delegate void publishScoreDelegate(string json_result);
