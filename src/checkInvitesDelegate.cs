/// <summary>
/// Callback for checking invites that gets its result as the string json_result.
/// </summary>
public delegate void checkInvitesDelegate(string json_result);
