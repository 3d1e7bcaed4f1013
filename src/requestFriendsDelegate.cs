/*
 * Declares two callbacks with the same signature, each receiving a list of friends bar items.
 */
using System.Collections.Generic;
using Common;

public delegate void requestFriendsDelegate(List<FriendsBarItem> items);
public delegate void requestFriendsUpdateDelegate(List<FriendsBarItem> items);
