/*
 * Callback for inviting friends that receives a list of string ids.
 */
using System.Collections.Generic;

public delegate void inviteFriendsDelegate(List<string> snIds);
