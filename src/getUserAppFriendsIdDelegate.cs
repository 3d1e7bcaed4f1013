/*
 * Callback that receives a list of string ids of the user's app friends.
 */
using System.Collections.Generic;

public delegate void getUserAppFriendsIdDelegate(List<string> userAppFriendsId);
