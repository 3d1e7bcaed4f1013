/*
 * Keeps the player's own social-network profile, the friends bar items and a cache of hero
 * descriptions, filling them through chained asynchronous callbacks. A full load runs in this
 * order: RequestFriends, snGetUserDataCallback, nmGetUserDataCallback,
 * snGetUserFriendsDataCallback, snGetUserAppFriendsIdCallback, then nmGetInGameFriendsCallback
 * once per batch until the id list is empty. At that point the temporary item list becomes the
 * current one. RequestFriendsUpdate refreshes the current items in batches of ten. Separately,
 * getSimpleHeroDesc queues lookups that updateTimer sends and expires, and every description
 * received passes through onSetSimpleHeroDescription into the friend or non-friend cache.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Protocol;
using ZENRAVIA.Server.Location.Neighbours;
using Common;

public class FriendsBarCache : MonoBehaviour
{
    /// <summary>
    /// Age limit in seconds for entries in _dictOfUnknownSHD, compared against Unix server time; an
    /// entry stored at T is dropped once server time passes T+300.
    /// </summary>
    private const int _enemySHDTimeout = 300;

    /// <summary>
    /// Raised when nmGetUserDataCallback ends, when a full load completes and when an update chain
    /// completes; Reset removes all subscribers.
    /// </summary>
    private event onFriendsInfoUpdatedFunc _onFriendsInfoUpdated;
    public delegate void onFriendsInfoUpdatedFunc(FriendsBarCache sender);

    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(FriendsBarCache));

    /// <summary>
    /// While non-null a full load is in progress: RequestFriends returns null and
    /// RequestFriendsUpdate returns false. It is cleared on an error status or when the load
    /// completes.
    /// </summary>
    private requestFriendsDelegate _callback;
    /// <summary>
    /// While non-null an update chain is running and further RequestFriendsUpdate calls return
    /// false; nmFriendsUpdateCallback clears it on error or at the end.
    /// </summary>
    private requestFriendsUpdateDelegate _callbackUpdate;

    /// <summary>
    /// The list handed to callers. A completed load replaces it with _temporaryFriendItems rather
    /// than editing it in place.
    /// </summary>
    private List<FriendsBarItem> _currentFriendItems = new List<FriendsBarItem>();
    /// <summary>
    /// Built by SetItemsData while a load runs and swapped into _currentFriendItems at completion.
    /// </summary>
    private List<FriendsBarItem> _temporaryFriendItems = new List<FriendsBarItem>();
    /// <summary>
    /// Last app-user count sent to the session; the count is sent again only when it changes.
    /// </summary>
    private int _friendsCount;

    /// <summary>
    /// Descriptions stored with forceFriend true, or replacing an existing friend entry; nothing
    /// here expires them.
    /// </summary>
    private Dictionary<ObjectId, SimpleHeroDescription> _dictOfFriendsSHD = new Dictionary<ObjectId, SimpleHeroDescription>();
    /// <summary>
    /// Descriptions of non-friends, stamped with server time and removed by
    /// _updateUnknownSHDTimeouts.
    /// </summary>
    private Dictionary<ObjectId, TimeoutSHD> _dictOfUnknownSHD = new Dictionary<ObjectId, TimeoutSHD>();
    /// <summary>
    /// Pending lookups, at most one per clientId and forceFriend pair, answered by
    /// _callHeroDescRequests.
    /// </summary>
    private List<heroDescRequestCallback> _heroDescRequests = new List<heroDescRequestCallback>();

    public class TimeoutSHD
    {
        /// <summary>
        /// Unix server time in seconds when the entry was stored.
        /// </summary>
        public int time;
        public SimpleHeroDescription shd;
    }

    public void SubscribeOnFriendsInfoUpdated(onFriendsInfoUpdatedFunc callback)
    {
        _onFriendsInfoUpdated += callback;
    }

    public void UnsubscribeOnFriendsInfoUpdated(onFriendsInfoUpdatedFunc callback)
    {
        _onFriendsInfoUpdated -= callback;
    }

    /// <summary>
    /// The item lists are replaced, not cleared, so a list a caller already holds keeps its
    /// contents. Pending hero requests, the online set, the friends count and the invited list are
    /// left as they are.
    /// </summary>
    public void Reset()
    {
        _currentFriendItems = new List<FriendsBarItem>();
        _temporaryFriendItems = new List<FriendsBarItem>();        
        _dictOfFriendsSHD.Clear();
        _dictOfUnknownSHD.Clear();
        _callback = null;
        _callbackUpdate = null;
        _onFriendsInfoUpdated = null;
    }

    /// <summary>
    /// Returns null while a load is running. Otherwise it returns the current items at once, which
    /// may be empty on the first call, and the new list later arrives through the callback. Setting
    /// _callbackUpdate to null means a running update chain finishes without calling its callback.
    /// </summary>
    public List<FriendsBarItem> RequestFriends(requestFriendsDelegate callback)
    {
        if (_callback != null)
            return null;

        _temporaryFriendItems.Clear();
        _callback = callback;
        _callbackUpdate = null;

        var socialNetworkApi = GameCore.getSocialNetworkApi();
        // The chain only starts when an API exists and is initialised; without one the fallback
        // below runs in its place.
        if (socialNetworkApi != null && socialNetworkApi.Inited())
        {
            socialNetworkApi.GetUserData(snGetUserDataCallback);
        } 
        else
        {
            var friendIds = new List<string>();
            var friendUserData = new List<SocialNetworkUserData>();
            // This fixed list of eighteen ids fills _snFriendsData and is fed straight into the
            // app-friends step. The user-data steps are skipped, so _snUserData is not set by this
            // path.
            List<string> cachedFriendIds = new List<string>{ "snid_100000001", "snid_100000002", "snid_100000003", "snid_100000004", "snid_100000005", "snid_100000006", "snid_100000007",
                "snid_100000008", "snid_100000009", "snid_100000010", "snid_100000011", "snid_100000012", "snid_100000013", "snid_100000014", "snid_100000015", "snid_100000016", "snid_100000017",
                "snid_100000018"};
            foreach (var fId in cachedFriendIds)
            {
                friendIds.Add(fId);
                friendUserData.Add(new SocialNetworkUserData(fId));
            }

            _snFriendsData = friendUserData;
            snGetUserAppFriendsIdCallback(friendIds);
            return _currentFriendItems;
        }

        // Reached only on the API path; the items are returned as they are while the new load
        // continues in the background.
        foreach (FriendsBarItem item in _currentFriendItems)
        {
            item.mLoading = false;
        }
        return _currentFriendItems;
    }

    /// <summary>
    /// Returns null rather than an empty list when no friend descriptions are stored.
    /// </summary>
    public List<ulong> getFriendsIds()
    {
        if (_dictOfFriendsSHD.Count == 0)
            return null;

        var result = new List<ulong>(_dictOfFriendsSHD.Count);
        foreach (ObjectId ids in _dictOfFriendsSHD.Keys)
        {
            result.Add(ids.value);
        }

        return result;
    }


    public Dictionary<ObjectId, SimpleHeroDescription> getAllFriends()
    {        
        return _dictOfFriendsSHD;
    }

    public List<SimpleHeroDescription> getOnlineNodeFriends(uint globalNodeId, int playerClientId)
    {
        List<SimpleHeroDescription> result = null;

        foreach (KeyValuePair<ObjectId, SimpleHeroDescription> pair in _dictOfFriendsSHD)
        {
            // Excludes the player's own client id, offline friends and friends on another node. A
            // match also needs a bar item in either list, so friends cached but absent from the
            // bar are skipped. The method returns null when nothing matches.
            if (pair.Value.clientId != playerClientId && pair.Value.isOnline && pair.Value.nodeId == globalNodeId)
            {
                var item = findFriendBarItem(pair.Value.clientId);
                if (item == null)
                    continue;

                if (result == null)
                    result = new List<SimpleHeroDescription>();

                result.Add(pair.Value);
            }
        }

        return result;
    }

    /// <summary>
    /// Throttled to once per second of Time.time. Expiry and sending of queued lookups happen only
    /// here, so the owner must keep calling it.
    /// </summary>
    public void updateTimer()
    {
        double time = Time.time;
        if (time - _lastUpdateTime < 1)
            return;
        _lastUpdateTime = time;

        _updateUnknownSHDTimeouts();
        _sendHeroDescRequests();
    }

    /// <summary>
    /// Uses two passes because the dictionary can't be changed while it is being enumerated. The
    /// first pass marks expired entries by nulling shd and counts the survivors, and the second
    /// copies the survivors into a new dictionary of that size. The method does nothing without a
    /// session.
    /// </summary>
    private void _updateUnknownSHDTimeouts()
    {
        var session = GameCore.getSession();
        if (session == null)
            return;

        var serverTime = session.serverTime;
        int serverTimeUnix = ZENRAVIA.Server.Times.TimeManager.convertDateTimeToUnixTime(serverTime);

        bool shrink = false;
        int newSize = _dictOfUnknownSHD.Count;
        foreach (KeyValuePair<ObjectId, TimeoutSHD> pair in _dictOfUnknownSHD)
        {
            if (serverTimeUnix - pair.Value.time > _enemySHDTimeout)
            {
                pair.Value.shd = null;

                shrink = true;
                --newSize;
            }
        }

        if (shrink)
        {
            var newDictionary = new Dictionary<ObjectId, TimeoutSHD>(newSize);
            foreach (KeyValuePair<ObjectId, TimeoutSHD> pair in _dictOfUnknownSHD)
            {
                if (pair.Value.shd == null)
                    continue;

                newDictionary.Add(pair.Key, pair.Value);
            }

            _dictOfUnknownSHD = newDictionary;
        }
    }

    /// <summary>
    /// A non-null friend entry wins; otherwise the non-friend cache is checked. Returns null when
    /// the hero is in neither.
    /// </summary>
    public SimpleHeroDescription findSimpleHeroDesc(ObjectId heroId)
    {
        SimpleHeroDescription result = null;
        if (!_dictOfFriendsSHD.TryGetValue(heroId, out result) || result == null)
        {
            TimeoutSHD timeoutShd = null;
            if (_dictOfUnknownSHD.TryGetValue(heroId, out timeoutShd) && timeoutShd != null)
            {
                result = timeoutShd.shd;
            }
        }

        return result;
    }

    /// <summary>
    /// Answers every queued request for clientId whatever its forceFriend flag, stores the
    /// description with that request's flag, then removes the request. i is advanced only when
    /// nothing was removed, because RemoveAt shifts the next item into slot i.
    /// </summary>
    private void _callHeroDescRequests(ObjectId clientId, SimpleHeroDescription desc)
    {
        if (_heroDescRequests == null || _heroDescRequests.Count == 0)
            return;

        for (int i = 0; i < _heroDescRequests.Count; )
        {
            heroDescRequestCallback requests = _heroDescRequests[i];
            if (requests.clientId == clientId)
            {
                requests.call(desc);
                if (desc != null)
                    onSetSimpleHeroDescription(desc, requests.forceFriend);

                _heroDescRequests.RemoveAt(i);
            }
            else
                ++i;
        }
    }

    /// <summary>
    /// A new callback for a pending clientId and forceFriend pair joins that request, even one
    /// already sent, and fires when its reply arrives.
    /// </summary>
    private void _addHeroDescRequest(ObjectId clientId, bool forceFriend, requestHeroDescription callback)
    {
        bool find = false;
        foreach (heroDescRequestCallback requests in _heroDescRequests)
        {
            if (requests.clientId == clientId && requests.forceFriend == forceFriend)
            {
                find = true;
                requests.addCallback(clientId, forceFriend, callback);
                break;
            }
        }
        if (!find)
        {
            var newRequest = new heroDescRequestCallback(clientId, forceFriend, callback);
            _heroDescRequests.Add(newRequest);
        }
    }

    /// <summary>
    /// Takes only requests not yet sent and marks them active so later ticks don't resend them.
    /// Client ids are de-duplicated because one client may have two requests with different
    /// forceFriend. They are sent in packets of 25, so 60 unique ids go out as 25, 25 and 10.
    /// </summary>
    private void _sendHeroDescRequests()
    {
        if (_heroDescRequests == null || _heroDescRequests.Count == 0)
            return;

        var list = _heroDescRequests.FindAll(delegate(heroDescRequestCallback request) { return !request.bActiveRequest; });
        if (list == null || list.Count == 0)
            return;

        var players = new List<uint>();
        foreach (heroDescRequestCallback request in list)
        {
            request.bActiveRequest = true;

            bool find = false;
            foreach (uint clientId in players)
            {
                if (clientId == (uint)request.clientId.value)
                {
                    find = true;
                }
            }
            if (!find)
                players.Add((uint)request.clientId.value);
        }

        const int packetSize = 25;
        while (players.Count > 0)
        {
            int size = players.Count > packetSize ? packetSize : players.Count;
            var values = players.GetRange(0, size);
            players.RemoveRange(0, size);
            _sendHeroDescRequest(values);
        }
    }

    /// <summary>
    /// Each returned description answers its client id and is removed from players. Ids left over
    /// are answered with null, so their callbacks get false. A bad status is only logged, and any
    /// result is still processed.
    /// </summary>
    private void _sendHeroDescRequest(List<uint> players)
    {
        GameCore.getSession().neighbourManager.getInfoByClientId(players,
            delegate(List<SimpleHeroDescription> result, int status)
            {
                if (status != 0 || result == null)
                {
                    _log.Error("Problem while call getInfoByPlayerId");
                }
                if (result != null)
                {
                    foreach (SimpleHeroDescription shd in result)
                    {
                        _callHeroDescRequests(new ObjectId((ulong)shd.clientId), shd);
                        players.Remove((uint)shd.clientId);
                    }
                }

                foreach (uint clientId in players)
                {
                    _callHeroDescRequests(new ObjectId(clientId), null);
                }
            }
        );
    }

    public void getSimpleHeroDesc(ObjectId clientId, requestHeroDescription callback)
    {
        getSimpleHeroDesc(clientId, false, callback);
    }

    /// <summary>
    /// A cached description is delivered synchronously with true; otherwise the lookup is queued
    /// and answered after a later updateTimer tick.
    /// </summary>
    public void getSimpleHeroDesc(ObjectId clientId, bool forceFriend, requestHeroDescription callback)
    {
        SimpleHeroDescription desc = findSimpleHeroDesc(clientId);
        if (desc != null)
        {
            callback(true, desc);
            return;
        }
        _addHeroDescRequest(clientId, forceFriend, callback);
    }

    public FriendsBarItem findFriendBarItem(int clientId)
    {
        FriendsBarItem result = null;

        // The current items are searched first and the temporary list second, so items built
        // during an unfinished load are also found.
        if (result == null)
            result = _getFriendBarItem(clientId, _currentFriendItems);
        if (result == null)
            result = _getFriendBarItem(clientId, _temporaryFriendItems);

        return result;
    }

    private FriendsBarItem _getFriendBarItem(int clientId, List<FriendsBarItem> list)
    {
        FriendsBarItem result = null;

        if (list != null)
        {
            result = list.Find(delegate(FriendsBarItem fbi) { return fbi.mClientId == clientId; });
        }

        return result;
    }

    /// <summary>
    /// Rebuilt from snud.online when a full load completes and kept in step by
    /// nmFriendsUpdateCallback.
    /// </summary>
    private HashSet<int> _setOfNeighboursOnline = new HashSet<int>();
    public bool isNeighbourOnline(int clientId)
    {
        return _setOfNeighboursOnline.Contains(clientId);
    }


    /// <summary>
    /// The player's own profile during a full load; set to null when the load completes.
    /// </summary>
    private SocialNetworkUserData _snUserData;
    /// <summary>
    /// Friend profiles during a full load, matched by sn_uid to server results; set to null when
    /// the load completes.
    /// </summary>
    private List<SocialNetworkUserData> _snFriendsData;
    /// <summary>
    /// App-friend ids still to be queried; each batch is removed from the front before it is sent.
    /// </summary>
    private List<string> _userAppFriends;

    /// <summary>
    /// Time.time of the last updateTimer pass that was not throttled.
    /// </summary>
    private double _lastUpdateTime;

    //Update friends
    public bool RequestFriendsUpdate(requestFriendsUpdateDelegate callbackUpdate)
    {
        // An update is refused during a full load as well as during another update.
        if (_callback != null)
            return false;

        if (_callbackUpdate != null)
            return false;

        _callbackUpdate = callbackUpdate;

        // Snapshot of the social-network ids of the current items; the callback chain consumes it.
        _updateUserAppFriends = new List<string>();

        foreach (FriendsBarItem item in _currentFriendItems)
        {
            _updateUserAppFriends.Add(item.mSocNetId);
        }

        //This is for simple API because server can send not more then 10 ids at once
        var portion = Mathf.Min(10, _updateUserAppFriends.Count);
        // With 23 items, this call sends 10 ids and the callback sends 10 and then 3. The
        // following callback finds the list empty and finishes.
        var updatePortion = _updateUserAppFriends.GetRange(0, portion);
        _updateUserAppFriends.RemoveRange(0, portion);

        GameCore.getSession().neighbourManager.getInfoBySocNetworkIds(updatePortion, nmFriendsUpdateCallback);

        return true;
    }

    /// <summary>
    /// On a non-zero status the chain stops and _callbackUpdate is cleared, so a later update
    /// request is accepted again.
    /// </summary>
    public void nmFriendsUpdateCallback(List<SimpleHeroDescription> result, int status)
    {
        if (status != 0)
        {
            UnityEngine.Debug.LogError(string.Format("Callback {0} called with error status {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, status));
            _callbackUpdate = null;
            return;
        }

        if (result != null)
        {
            foreach (SimpleHeroDescription shd in result)
            {
                // Items are matched by social-network id; a description with no matching item is
                // still stored below as a friend.
                FriendsBarItem item = _currentFriendItems.Find(delegate(FriendsBarItem fbi) { return shd.socNetworkId == fbi.mSocNetId; });

                if (item != null)
                {
                    item.mOnline = shd.isOnline;
                    item.mInBattle = shd.isInBattle;
                    item.mInPatrolMode = shd.isInPatrolMode;
                    item.mLevel = shd.level;
                    item.mLastDeviceType = shd.lastDeviceType;
                    item.mLastDeviceSubType = shd.lastDeviceSubType;
                    item.mClanChevron = shd.clanChevron;
                    if (item.mOnline)
                    {
                        _setOfNeighboursOnline.Add(item.mClientId);
                    }
                    else
                    {
                        _setOfNeighboursOnline.Remove(item.mClientId);
                    }
                }

                onSetSimpleHeroDescription(shd, true);
            }
        }

        if (_updateUserAppFriends.Count > 0)
        {
            //This is for simple API because server can send not more then 10 ids at once
            var portion = Mathf.Min(10, _updateUserAppFriends.Count);
            var updatePortion = _updateUserAppFriends.GetRange(0, portion);
            _updateUserAppFriends.RemoveRange(0, portion);

            GameCore.getSession().neighbourManager.getInfoBySocNetworkIds(updatePortion, nmFriendsUpdateCallback);
        }
        else
        {
            // Runs only after the last batch, so the callback and the event see every batch
            // applied.
            if (_callbackUpdate != null)
                _callbackUpdate(_currentFriendItems);

            _callbackUpdate = null;

            if (_onFriendsInfoUpdated != null)
                _onFriendsInfoUpdated(this);
        }
    }

    //Callbacks
    public void snGetUserDataCallback(SocialNetworkUserData userData)
    {
        UnityEngine.Debug.Log("snGetUserDataCallback");

        // Kept so nmGetUserDataCallback can check the server's answer against sn_uid.
        _snUserData = userData;

        List<string> socNetIds = new List<string>();
        socNetIds.Add(userData.sn_uid);

        GameCore.getSession().neighbourManager.getInfoBySocNetworkIds(socNetIds, nmGetUserDataCallback);
    }

    public void nmGetUserDataCallback(List<SimpleHeroDescription> result, int status)
    {
        UnityEngine.Debug.Log("nmGetUserDataCallback");

        if (status != 0)
        {
            UnityEngine.Debug.LogError(string.Format("Callback {0} called with error status {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, status));
            _callback = null;
            return;
        }

        // The answer is used only if it is exactly one description for this user; anything else
        // leaves the profile without server data.
        if (result.Count == 1 && result[0].socNetworkId == _snUserData.sn_uid)
        {
            _snUserData.client_id = result[0].clientId;
            _snUserData.sex = result[0].sex;
            _snUserData.online = result[0].isOnline;
            _snUserData.inBattle = result[0].isInBattle;
            _snUserData.clanchevron = result[0].clanChevron;
            _snUserData.inPatrolMode = result[0].isInPatrolMode;
            _snUserData.app_user = true;
            _snUserData.level = result[0].level;
            _snUserData.eloRating = result[0].eloRating;
            // An empty server name or avatar keeps the social-network value.
            _snUserData.first_name = string.IsNullOrEmpty(result[0].name) ? _snUserData.first_name : result[0].name;
            _snUserData.photo = string.IsNullOrEmpty(result[0].avatar) ? _snUserData.photo : result[0].avatar;
            _snUserData.lastDeviceType = result[0].lastDeviceType;
            _snUserData.lastDeviceSubType = result[0].lastDeviceSubType;

            _applySimpleHeroDesc(_snUserData, result[0]);
        }


        // This happens only when no items exist yet. SetItemsData builds from the data set at this
        // point and the callback receives the temporary list. _callback stays set, so it is called
        // again with the full list at completion.
        if (_currentFriendItems == null || _currentFriendItems.Count == 0)
        {
            SetItemsData();

            if (_callback != null)
                _callback(_temporaryFriendItems);
        }

        var socialNetworkApi = GameCore.getSocialNetworkApi();
        if (socialNetworkApi != null)
        {
            socialNetworkApi.GetUserFriendsData(snGetUserFriendsDataCallback);
        }

        if (_onFriendsInfoUpdated != null)
            _onFriendsInfoUpdated(this);
    }

    public void snGetUserFriendsDataCallback(List<SocialNetworkUserData> userFriendsData)
    {
        UnityEngine.Debug.Log("snGetUserFriendsDataCallback, userCount: " + userFriendsData.Count + "\n");
        // Every friend starts as a non-app user; nmGetInGameFriendsCallback sets app_user again
        // for those the server returns.
        _snFriendsData = userFriendsData;

        foreach (SocialNetworkUserData userData in _snFriendsData)
        {
            userData.app_user = false;
        }

        var socialNetworkApi = GameCore.getSocialNetworkApi();
        if (socialNetworkApi != null)
        {
            socialNetworkApi.GetUserAppFriendsId(snGetUserAppFriendsIdCallback);
        }
    }

    private bool _userAppFriendsFirst5;
    private List<string> _updateUserAppFriends;

    public void snGetUserAppFriendsIdCallback(List<string> userAppFriends)
    {
        UnityEngine.Debug.Log("snGetUserAppFriendsIdCallback, userCount: " +  userAppFriends.Count + "\n");
        _userAppFriends = userAppFriends;

        // The first query takes at most 5 ids and the later ones 25 each. With 33 ids the batches
        // are 5, 25 and 3.
        var portion = Mathf.Min(5, _userAppFriends.Count);
        var quickUpdatePortion = _userAppFriends.GetRange(0, portion);
        _userAppFriends.RemoveRange(0, portion);

        // Tells nmGetInGameFriendsCallback to publish a partial item list after this first batch.
        _userAppFriendsFirst5 = true;
        GameCore.getSession().neighbourManager.getInfoBySocNetworkIds(quickUpdatePortion, nmGetInGameFriendsCallback);
    }


    public void nmGetInGameFriendsCallback(List<SimpleHeroDescription> result, int status)
    {        
        UnityEngine.Debug.Log("nmGetInGameFriendsCallback");

        if (status != 0)
        {
            UnityEngine.Debug.LogError(string.Format("Callback {0} called with error status {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, status));
            _callback = null;
            return;
        }

        if (result != null)
        {
            foreach (SimpleHeroDescription shd in result)
            {
                // Server results are matched to friends by social-network id; results with no
                // match are ignored.
                SocialNetworkUserData snud = _snFriendsData.Find(delegate(SocialNetworkUserData item) { return shd.socNetworkId == item.sn_uid; });

                if (snud != null)
                {
                    snud.client_id = shd.clientId;
                    snud.sex = shd.sex;
                    snud.online = shd.isOnline;
                    snud.inBattle = shd.isInBattle;
                    snud.inPatrolMode = shd.isInPatrolMode;
                    snud.app_user = true;
                    snud.level = shd.level;
                    snud.eloRating = shd.eloRating;
                    snud.first_name = string.IsNullOrEmpty(shd.name) ? snud.first_name : shd.name;
                    snud.clanchevron = shd.clanChevron;
                    snud.photo = string.IsNullOrEmpty(shd.avatar) ? snud.photo : shd.avatar;
                    snud.lastDeviceType = shd.lastDeviceType;
                    snud.lastDeviceSubType = shd.lastDeviceSubType;

                    _applySimpleHeroDesc(snud, shd);
                }
            }
        }

        if (_userAppFriends.Count > 0)
        {
            // Only after the first batch, and only when more remain, are the temporary items built
            // early so findFriendBarItem can see them before the load ends.
            if (_userAppFriendsFirst5)
            {
                _userAppFriendsFirst5 = false;
                SetItemsData();
            }

            var portion = Mathf.Min(25, _userAppFriends.Count);
            var nextPortion = _userAppFriends.GetRange(0, portion);
            _userAppFriends.RemoveRange(0, portion);

            GameCore.getSession().neighbourManager.getInfoBySocNetworkIds(nextPortion, nmGetInGameFriendsCallback);
        }
        else
        {
            // Reached once no ids remain. App users are counted and the online set is rebuilt from
            // every friend profile.
            int friendsCount = 0;
            _setOfNeighboursOnline.Clear();
            foreach (SocialNetworkUserData snud in _snFriendsData)
            {
                if (snud.online)
                    _setOfNeighboursOnline.Add(snud.client_id);
                if(snud.app_user)
                {
                    ++friendsCount;
                }
            }
            if(_friendsCount != friendsCount)
            {
                Debug.Log("Friends = " + friendsCount);

                _friendsCount = friendsCount;
                var session = GameCore.getSession();
                if (session != null)
                {
                    session.sendFriendsCount(friendsCount);
                }
                else
                {
                    Debug.LogError("Session is NULL!!! Ahtung!!!");
                }
            }

            _userAppFriendsFirst5 = false;
            SetItemsData();

            // The swap happens after SetItemsData, and a fresh temporary list is created so later
            // loads don't change the list now exposed.
            _currentFriendItems = _temporaryFriendItems;
            _temporaryFriendItems = new List<FriendsBarItem>();

            if (_callback != null)
                _callback(_currentFriendItems);

            // Clearing _callback lets the next RequestFriends start a new load.
            _snUserData = null;
            _snFriendsData = null;
            _callback = null;

            if (_onFriendsInfoUpdated != null)
                _onFriendsInfoUpdated(this);
        }
    }

    /// <summary>
    /// Rebuilds the temporary list from scratch. The player's own item is always marked online with
    /// status User, and friends become AppUser only when app_user is set.
    /// </summary>
    private void SetItemsData()
    {
        Debug.Log("Set Items Data");

        _temporaryFriendItems.Clear();

        if (_snUserData != null)
        {
            _temporaryFriendItems.Add(new FriendsBarItem(_snUserData.sn_uid, _snUserData.client_id, FriendsBarItem.ItemStatus.User, _snUserData.last_name, _snUserData.first_name,
                _snUserData.clanchevron, _snUserData.sex, true, _snUserData.inBattle, _snUserData.inPatrolMode, _snUserData.level, _snUserData.eloRating, _snUserData.photo, _snUserData.lastDeviceType, _snUserData.lastDeviceSubType));
        }
        else
        {
            Debug.Log("User is None");
        }

        if (_snFriendsData != null)
        {
            foreach (SocialNetworkUserData snud in _snFriendsData)
            {
                _temporaryFriendItems.Add(new FriendsBarItem(snud.sn_uid, snud.client_id, snud.app_user ? FriendsBarItem.ItemStatus.AppUser : FriendsBarItem.ItemStatus.User, snud.last_name, snud.first_name,
                    snud.clanchevron, snud.sex, snud.online, snud.inBattle, snud.inPatrolMode, snud.level, snud.eloRating, snud.photo, snud.lastDeviceType, snud.lastDeviceSubType));
            }
        }
        else
        {
            Debug.Log("Friends is None");
        }
    }

    private void OnApplicationQuit()
    {
        // Stops any coroutines started on this component when the application quits.
        StopAllCoroutines();
    }

    /// <summary>
    /// last_name receives localized text looked up by a key built from a prefix and shd.title, or
    /// an empty string without a session. The description is then always stored as a friend.
    /// </summary>
    private void _applySimpleHeroDesc(SocialNetworkUserData snUserData, SimpleHeroDescription shd)
    {
        var session = GameCore.getSession();
        if (session != null)
        {
            var title = TextManager.Singleton.GetText("AS_PvP_Title_" + shd.title);
            snUserData.last_name = title;
        }
        else
        {
            snUserData.last_name = String.Empty;
        }
        onSetSimpleHeroDescription(shd, true);
    }

    /// <summary>
    /// Null input is ignored. With forceFriend the description is stored as a friend. Without it,
    /// an existing friend entry is still refreshed, and anyone else goes into the timed non-friend
    /// cache.
    /// </summary>
    public void onSetSimpleHeroDescription(SimpleHeroDescription shd, bool forceFriend)
    {
        if (shd == null)
            return;

        // Removing first means the Add below can't fail on a duplicate key, and a hero who becomes
        // a friend leaves the non-friend cache.
        _dictOfUnknownSHD.Remove(shd.heroId);

        if (forceFriend)
        {
            if (_dictOfFriendsSHD.ContainsKey(shd.heroId))
            {
                _dictOfFriendsSHD[shd.heroId] = shd;
            }
            else
            {
                _dictOfFriendsSHD.Add(shd.heroId, shd);
            }
        }
        else
        {
            if (_dictOfFriendsSHD.ContainsKey(shd.heroId))
            {
                _dictOfFriendsSHD[shd.heroId] = shd;
            }
            else
            {
                // Unlike the other session uses here, this path doesn't check the session for
                // null.
                var session = GameCore.getSession();
                var serverTime = session.serverTime;
                int serverTimeUnix = ZENRAVIA.Server.Times.TimeManager.convertDateTimeToUnixTime(serverTime);
                var timeoutShd = new TimeoutSHD();
                timeoutShd.shd = shd;
                timeoutShd.time = serverTimeUnix;
                _dictOfUnknownSHD.Add(shd.heroId, timeoutShd);
            }
        }

    }

    /// <summary>
    /// Returns null until SetInvitedFriends has supplied a list.
    /// </summary>
    public List<string> GetInvitedFriends()
    {
        return _invitedFriends;
    }

    /// <summary>
    /// Takes the given list itself, so later additions also appear in the caller's list.
    /// </summary>
    internal void SetInvitedFriends(List<string> invites)
    {
        _invitedFriends = invites;
    }

    internal void addInvitedFriends(List<String> socNetworkIds)
    {
        if (socNetworkIds == null || socNetworkIds.Count == 0)
            return;

        foreach (String socNetworkId in socNetworkIds)
        {
            _addInvitedFriend(socNetworkId);
        }
    }

    /// <summary>
    /// Null or empty ids are skipped, and nothing is added while no list is set. IndexOf keeps each
    /// id at most once.
    /// </summary>
    private void _addInvitedFriend(String socNetworkId)
    {
        if (String.IsNullOrEmpty(socNetworkId))
            return;

        if (_invitedFriends != null && _invitedFriends.IndexOf(socNetworkId) < 0)
        {
            _invitedFriends.Add(socNetworkId);
        }
    }

    /// <summary>
    /// One pending lookup: the client id, the flag passed on to onSetSimpleHeroDescription, whether
    /// it has been sent, and every callback waiting on it.
    /// </summary>
    private class heroDescRequestCallback
    {
        public ObjectId clientId = ObjectId.invalidId;
        public bool forceFriend;
        public bool bActiveRequest;
        public List<requestHeroDescription> callbackList = new List<requestHeroDescription>();

        public heroDescRequestCallback(ObjectId clientId, bool forceFriend, requestHeroDescription callback)
        {
            this.clientId = clientId;
            this.callbackList = new List<requestHeroDescription>();
            this.callbackList.Add(callback);
            this.forceFriend = forceFriend;
        }

        public void addCallback(ObjectId clientId, bool forceFriend, requestHeroDescription callback)
        {
            if (clientId == ObjectId.invalidId)
                return;

            // Callbacks are added only for the same client id and flag, and only to a request that
            // already has at least one callback.
            if (this.clientId != clientId || this.forceFriend != forceFriend || callbackList.Count == 0)
                return;

            callbackList.Add(callback);
        }

        /// <summary>
        /// Each callback gets true only when a description arrived; null entries are skipped.
        /// </summary>
        public void call(SimpleHeroDescription desc)
        {
            foreach (requestHeroDescription request in callbackList)
            {
                if (request != null)
                    request(desc != null, desc);
            }
        }
    }

    List<String> _invitedFriends;
}
