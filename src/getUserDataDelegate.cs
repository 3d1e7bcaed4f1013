/// <summary>
/// Callback that receives one SocialNetworkUserData object for a user.
/// </summary>
public delegate void getUserDataDelegate(SocialNetworkUserData userData);
