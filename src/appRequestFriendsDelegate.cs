/*
 * Callback that receives a list of string ids named snIds.
 */
using System.Collections.Generic;

public delegate void appRequestFriendsDelegate(List<string> snIds);
