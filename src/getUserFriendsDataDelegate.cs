/*
 * Callback that receives a list of SocialNetworkUserData objects for the user's friends.
 */
using System.Collections.Generic;

public delegate void getUserFriendsDataDelegate(List<SocialNetworkUserData> userFriendsData);
