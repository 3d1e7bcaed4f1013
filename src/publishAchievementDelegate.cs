/// <summary>
/// Callback that receives the result of publishing an achievement as the string json_result.
/// </summary>
public delegate void publishAchievementDelegate(string json_result);
