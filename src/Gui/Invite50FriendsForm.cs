/*
 * Lets the player pick up to a capped number of social-network friends, either to invite them to
 * the game or to send them a dungeon request. One instance is kept in SingletonForm: the static
 * Show overloads create or reuse it and set the mode and cap, and OnDeactivate clears it. Friends
 * are fetched asynchronously, filtered by mode, then listed. Clicks move items between the
 * available and selected lists, the checkbox moves many at once, and the text field filters by
 * name. The invite button sends the request through the social network API and closes the form.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Common;
using Common.Logger;
using SharedTypes;

namespace Gui
{
    public class Invite50FriendsForm : Form
    {
        /// <summary>
        /// Order matters: each value's number indexes _forms, so Invite maps to the first form name
        /// and Dungeon to the second, and Unknown has no name.
        /// </summary>
        public enum Mode
        {
            Invite,
            Dungeon,
            Unknown
        }

        [Widget.BindWidget("inviteButton")]
        private ButtonWidget _inviteButton = null;

        [Widget.BindWidget("waitFriends")]
        private AnimationWidget _waitFriends = null;

        [Widget.BindWidget("friendsList")]
        private ListViewWidget _friendsList = null;

        [Widget.BindWidget("selectedFriendsList")]
        private ListViewWidget _selectedFriendsList = null;

        [Widget.BindWidget("select50CheckBox")]
        private CheckboxExWidget _select50CheckBox = null;

        [Widget.BindWidget("filterEdit")]
        private EditWidget _filterEdit = null;

        [Widget.BindWidget("titleInfo")]
        private RichTextWidget _titleInfo = null;

        [Widget.BindWidget("titleInfoImg")]
        private ImageWidget _titleInfoImage = null;

        [Widget.BindWidget("filledPlank")]
        private Widget _filledPlank = null;

        [Widget.BindWidget("selectAllWidget")]
        private Widget _selectAllWidget = null;

        [Widget.BindWidget("filledPlank_InviteText")]
        private RichTextWidget _filledPlankInviteText = null;

        public static Invite50FriendsForm SingletonForm = null;

        /// <summary>
        /// Stays Unknown when the constructor gets a name that is not in _forms.
        /// </summary>
        private Mode _mode = Mode.Unknown;
        private string _eventKey;
        private Logic.LogicSession _session = GameCore.getSession();

        private static Logger _log = Logger.@get(typeof(Invite50FriendsForm));

        /// <summary>
        /// WaitForData is true while a friends request is in flight. isDownloadedData marks that an
        /// answer arrived, even an empty one, so a fetch is neither doubled nor repeated.
        /// </summary>
        protected bool WaitForData = false;
        protected bool isDownloadedData = false;
        protected string eventData = null;
        protected bool _logUserAction = false;
        /// <summary>
        /// The effective selection cap, recomputed whenever the list is filled as the smaller of
        /// MaxUsersLimit and the number of visible friends.
        /// </summary>
        protected int max_users = 50;
        /// <summary>
        /// Social-network ids kept out of the list; the Show overloads append to it and nothing
        /// here clears it.
        /// </summary>
        internal List<string> restrictedFriends = new List<string>();
        private List<SocialNetworkUserData> _allFriends = new List<SocialNetworkUserData>();

        /// <summary>
        /// Form names indexed by Mode; the constructor, isSupportedForm and GetTypeName all rely on
        /// this order.
        /// </summary>
        private static string[] _forms = new string[] { "Invite50FriendsForm", "Dungeon50RequestForm" }; 

        /// <summary>
        /// Maps the form name to a mode by its index in _forms, so an unknown name leaves
        /// Mode.Unknown. Reset runs only for this exact type, not for subclasses.
        /// </summary>
        public Invite50FriendsForm(string formName)
        {
            for (int i = 0; i < _forms.Length; i++)
            {
                if (_forms[i] == formName)
                {
                    _mode = (Mode) i;
                    break;
                }
            }

            if (GetType() == typeof(Invite50FriendsForm))
                Reset();

            isDownloadedData = false;
        }

        public ButtonWidget getInviteButton()
        {
            return _inviteButton;
        }

        /// <summary>
        /// Leaves the mode Unknown until a Show overload sets it.
        /// </summary>
        public Invite50FriendsForm()
        {
            if (GetType() == typeof(Invite50FriendsForm))
                Reset();

            isDownloadedData = false;
        }

        protected static readonly int FB_max_users = 50;
        /// <summary>
        /// The cap passed in by Show, never above FB_max_users.
        /// </summary>
        public int MaxUsersLimit { get; protected set; }

        /// <summary>
        /// Show() forces Invite mode and the full cap, so the hidden ids are added only after the
        /// form exists.
        /// </summary>
        internal static Invite50FriendsForm Show(List<string> hiddenFriends)
        {
            Show();
            SingletonForm.restrictedFriends.AddRange(hiddenFriends);
            SingletonForm._mode = Mode.Invite;

            return SingletonForm;
        }

        /// <summary>
        /// Reuses the live instance if there is one; otherwise ActivateForm creates it under the
        /// Invite form name.
        /// </summary>
        internal static Invite50FriendsForm Show()
        {
            if (SingletonForm == null)
                SingletonForm = Manager.Singleton.ActivateForm(GetTypeName(Mode.Invite)) as Invite50FriendsForm;

            SingletonForm.isDownloadedData = false;
            SingletonForm._mode = Mode.Invite;
            SingletonForm.MaxUsersLimit = FB_max_users;

            return SingletonForm;
        }

        /// <summary>
        /// The cap is clamped: maxUsers 30 gives 30 and maxUsers 80 gives 50. _updateData is called
        /// here because a reused form gets no new OnActivate.
        /// </summary>
        internal static Invite50FriendsForm Show(List<string> hiddenFriends, Mode mode, string key,
            string data, int maxUsers)
        {
            if (SingletonForm == null)
                SingletonForm = Manager.Singleton.ActivateForm(GetTypeName(mode)) as Invite50FriendsForm;

            if (hiddenFriends != null) SingletonForm.restrictedFriends.AddRange(hiddenFriends);
            SingletonForm._eventKey = key;

            SingletonForm.isDownloadedData = false;
            SingletonForm._mode = mode;
            SingletonForm.eventData = data;
            SingletonForm.MaxUsersLimit = Math.Min(maxUsers, FB_max_users);
            SingletonForm._updateData();

            return SingletonForm;
        }

        /// <summary>
        /// Only invite mode reads this flag, both on close and after the invite prompt.
        /// </summary>
        internal static Invite50FriendsForm Show(bool logUserAction)
        {
            Invite50FriendsForm f = Show();
            f._logUserAction = logUserAction;
            return f;
        }

        public static bool isSupportedForm(string formName)
        {
            for (int i = 0; i < _forms.Length; i++)
            {
                if (_forms[i] == formName)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns an empty string for Unknown.
        /// </summary>
        public override string GetTypeName()
        {
            return GetTypeName(_mode);
        }

        public static string GetTypeName(Mode mode)
        {
            if (mode == Mode.Unknown) return string.Empty;
            return _forms[(int) mode];
        }

        public override void OnActivate()
        {
            base.OnActivate();
            _friendsList.Listener += OnFriendsListListener;
            _filterEdit.Listener += OnFilterEditChangeListener;

            // Centers the title text inside its box, then places the icon 6 units beyond the X of
            // the text rectangle's Pt01. Example: a box 300 wide with text 200 wide moves the text
            // right by 50.
            if (_titleInfoImage != null && _titleInfo != null) {
                Geom2d.Size textSize = _titleInfo.GetActualSize();
                _titleInfo.Position = new Geom2d.Vector(_titleInfo.Position.X + (_titleInfo.Size.Width - textSize.Width) / 2, _titleInfo.Position.Y);
                _titleInfo.SetActualSize();
                _titleInfoImage.Position = new Geom2d.Vector(_titleInfo.Rect.Pt01.X + 6, _titleInfoImage.Position.Y);
            }

            // Runs after the listeners are attached, so each activation either fills the list or
            // starts a fetch.
            _init();
            Manager.Singleton.SetFocus(_friendsList);
        }

        protected void _init()
        {
            if (_session == null)
            {
                return;
            }

            _updateData();
        }

        /// <summary>
        /// The entry point for filling the form: it runs on activation, from Show, and again from
        /// the fetch callbacks once data arrives.
        /// </summary>
        private void _updateData()
        {
            if (_mode == Mode.Invite)
            {
                _fillFriends();
            }
            else
            {
                // A cap of zero or less means no more requests can be sent, so the filled plank is
                // shown and no friends are loaded.
                if (MaxUsersLimit <= 0)
                {
                    _filledPlankInviteText.TextId = "IF_DungeonsFilled";
                    _filledPlank.Visible = true;
                }
                else
                {
                    // The plank text is chosen now but shown only when the selection reaches the
                    // cap; a cap below 50 uses the dungeon text.
                    if (MaxUsersLimit < FB_max_users)
                        _filledPlankInviteText.TextId = "IF_DungeonsFilled";
                    else
                        _filledPlankInviteText.TextId = "IF_FriendsFilled";

                    _filledPlank.Visible = false;
                    _fillDungeonFriend();
                }
            }
            updateGUIState();
        }

        /// <summary>
        /// Works in two phases: the first call starts one fetch and returns. The callback stores
        /// the friends and calls _updateData, which comes back here to build the list.
        /// </summary>
        private void _fillDungeonFriend()
        {
            // Fetches only when nothing is cached, no request is pending and none has finished; an
            // empty answer still sets isDownloadedData, so it is not fetched again.
            if (_allFriends.Count == 0 && !WaitForData && !isDownloadedData)
            {
                SocialNetworkApi sn = GameCore.getSocialNetworkApi();
                if (sn != null)
                {
                    WaitForData = true;
                    _waitFriends.Start();
                    sn.GetUserFriendsData(delegate(List<SocialNetworkUserData> allFriends)
                    {
                        _log.Info(string.Format("Invite 50 friends: got {0} friends from social network.",
                            allFriends.Count));
                        _allFriends.Clear();

                        // Dungeon mode drops only the hidden friends; players who already use the
                        // app stay in the list.
                        if (restrictedFriends != null)
                            allFriends.RemoveAll(t => restrictedFriends.Contains(t.sn_uid));

                        _allFriends.AddRange(allFriends);

                        WaitForData = false;
                        isDownloadedData = true;

                        _updateData();
                    });
                }
            }
            else
            {
                // Items are added only to an empty list, so repeated calls add no duplicates.
                // Example: cap 50 with 12 visible friends sets max_users to 12, so selecting all
                // 12 fills the selection.
                if (_friendsList.GetItemCount() == 0 && _allFriends.Count > 0)
                {
                    List<SocialNetworkUserData> allVisible = _allFriends.FindAll(x => !restrictedFriends.Contains(x.sn_uid));
                    max_users = Math.Min(MaxUsersLimit, allVisible.Count);

                    foreach (SocialNetworkUserData user in allVisible)
                    {
                        FriendListItemWidget item = new FriendListItemWidget(string.Format("{0} {1}", user.first_name, user.last_name), user.sn_uid);
                        item.Listener = OnFriendsItemListener;
                        item.Name = string.Format("friend_item_{0}_", user.client_id);
                        _friendsList.AddItem(item, false);
                    }

                    _friendsList.ResizeAllItemToMaxWidth();
                    _friendsList.InvalidateBound();
                    _friendsList.UpdateState();
                }

                int count = _friendsList.GetItemCount();
                // The label uses the "50" text only when there are at least as many friends as the
                // cap, and either text is formatted with the cap. The select-all row needs at
                // least two friends.
                _select50CheckBox.Text = _delabelizate((count >= MaxUsersLimit) ? "IF_SelectAll50" : "IF_SelectAll", MaxUsersLimit);
                _selectAllWidget.Visible = count > 1;
            }
        }

        /// <summary>
        /// The same two-phase fill as _fillDungeonFriend, differing only in which friends the
        /// callback drops.
        /// </summary>
        private void _fillFriends()
        {
            if (_allFriends.Count == 0 && !WaitForData && !isDownloadedData)
            {
                SocialNetworkApi sn = GameCore.getSocialNetworkApi();
                if (sn != null)
                {
                    WaitForData = true;
                    _waitFriends.Start();
                    sn.GetUserFriendsData(delegate(List<SocialNetworkUserData> allFriends) {
                        _log.Info(string.Format("Invite 50 friends: got {0} friends from social network.", allFriends.Count));
                        _allFriends.Clear();

                        // Invites drop friends who already use the app and friends the friends bar
                        // cache lists as already invited.
                        allFriends.RemoveAll(t => t.app_user);
                        allFriends.RemoveAll(t => GameCore.getFriendsBarCache().GetInvitedFriends().Contains(t.sn_uid));
                        _allFriends.AddRange(allFriends);

                        WaitForData = false;
                        isDownloadedData = true;
                        
                        _updateData();
                    });
                }
            }
            else
            {
                if (_friendsList.GetItemCount() == 0 && _allFriends.Count > 0)
                {
                    List<SocialNetworkUserData> allVisible = _allFriends.FindAll(x => !restrictedFriends.Contains(x.sn_uid));
                    max_users = Math.Min(MaxUsersLimit, allVisible.Count);

                    foreach (SocialNetworkUserData user in allVisible)
                    {
                        FriendListItemWidget item = new FriendListItemWidget(string.Format("{0} {1}", user.first_name, user.last_name), user.sn_uid);
                        item.Listener = OnFriendsItemListener;
                        item.Name = string.Format("friend_item_{0}_", user.client_id);
                        _friendsList.AddItem(item, false);
                    }

                    _friendsList.ResizeAllItemToMaxWidth();
                    _friendsList.InvalidateBound();
                    _friendsList.UpdateState();
                }

                int count = _friendsList.GetItemCount();
                _select50CheckBox.Text = _delabelizate((count >= MaxUsersLimit) ? "IF_SelectAll50" : "IF_SelectAll", MaxUsersLimit);
                _selectAllWidget.Visible = count > 1;
            }
        }

        public void OnFriendsListListener(ListViewWidget theWidget, ListViewEvent theEvent, ListViewItemWidget theItem, object param)
        {
        }

        /// <summary>
        /// The first press on an item only selects it; a press on an item that is already selected
        /// moves it to the other list.
        /// </summary>
        public void OnFriendsItemListener(ListViewItemWidget theWidget, ListViewItemEvent theEvent, object theParam)
        {
            if (theEvent == ListViewItemEvent.MouseDown)
            {
                FriendListItemWidget item = theWidget as FriendListItemWidget;
                if (item != null)
                {
                    if (!item.Selected)
                    {
                        item.Selected = true;
                        return;
                    }

                    if (item.Parent == _friendsList)
                    {
                        // A press past the cap does nothing. When the selection reaches max_users,
                        // the checkbox is ticked, bullets are turned off in the remaining list and
                        // the plank is shown.
                        if (_selectedFriendsList.GetItemCount() < max_users)
                        {
                            moveItemToSelectedList(item, true);
                            Manager.Singleton.SetFocus(_friendsList);

                            if (_selectedFriendsList.GetItemCount() == max_users)
                            {
                                _select50CheckBox.Checked = true;
                                toggleBulletsInFriendsList(false);
                                _filledPlank.Visible = true;
                            }
                            _inviteButton.Enabled = true;
                            _inviteButton.UpdateState();
                        }
                    }
                    else
                    {
                        if (item.Parent == _selectedFriendsList)
                        {
                            moveItemToAllFriendsList(item, true);
                            Manager.Singleton.SetFocus(_selectedFriendsList);
                            // Removing any friend from a full selection unticks the checkbox and
                            // restores the bullets, since the selection is no longer full.
                            if (_select50CheckBox.Checked)
                            {
                                _select50CheckBox.Checked = false;
                                toggleBulletsInFriendsList(true);
                                _filledPlank.Visible = false;
                            }
                            // The invite button is disabled only once the selection is empty.
                            if (_selectedFriendsList.GetItemCount() == 0)
                            {
                                _inviteButton.Enabled = false;
                                _inviteButton.UpdateState();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Casts every child of the friends list to FriendListItemWidget.
        /// </summary>
        private void toggleBulletsInFriendsList(bool flag)
        {
            _friendsList.ForEachChild(false, delegate(Widget x)
            {
                FriendListItemWidget friendsItemWidget = x as FriendListItemWidget;
                friendsItemWidget.isBulletEnabled = flag;
            });
        }

        protected void moveItemToSelectedList(FriendListItemWidget item, bool immediate)
        {
            _friendsList.RemoveItem(item);
            item.isBulletVisible = false;

            _selectedFriendsList.AddItem(item, immediate);
        }

        /// <summary>
        /// The current filter is applied again, so a returned friend stays hidden if its name does
        /// not match.
        /// </summary>
        protected void moveItemToAllFriendsList(FriendListItemWidget item, bool immediate)
        {
            _selectedFriendsList.RemoveItem(item);
            item.isBulletVisible = true;
            item.Visible = checkFriendItemVisible(item);

            _friendsList.AddItem(item, immediate);
        }

        protected void updateListView(ListViewWidget widget)
        {
            widget.ResizeAllItemToMaxWidth();
            widget.InvalidateBound();
            widget.UpdateState();
        }

        /// <summary>
        /// Called after fetches and button clicks to bring the invite button and the spinner in
        /// line with the current state.
        /// </summary>
        public void updateGUIState()
        {
            if (_session == null)
            {
                return;
            }

            _inviteButton.Enabled = _selectedFriendsList.GetItemCount() > 0;

            _waitFriends.Visible = WaitForData;

            if (_waitFriends.Visible)
                _waitFriends.Start();
            else
                _waitFriends.Stop();

            if (_friendsList != null)
                _friendsList.Invalidate();
        }

        public override void KeyDown(KeyCode key)
        {
            if (key == KeyCode.Escape)
                _onClickGlobalCloseBtn();
        }

        /// <summary>
        /// In dungeon mode, closing tells DungeonFriendsForm to stop waiting for requests. In
        /// invite mode it may log an "Ignore" statistic with the player level.
        /// </summary>
        private void _onClickGlobalCloseBtn()
        {
            if (_mode == Mode.Dungeon)
            {
                DungeonFriendsForm.stopWaitForRequests();
                DungeonFriendsForm.updateGuiState();
            }
            else
            {
                if (_logUserAction)
                {
                    SocialNetworkApi sn = GameCore.getSocialNetworkApi();
                    if (sn != null)
                    {
                        sn.SendCustomEventStatisticsJS("Ignore", "Basic", "Share", "InviteFriends", null,
                            _session != null ? _session.playerData.description.level.ToString() : null);
                    }
                }
            }
            Close();
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, System.Object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);

            if (theEvent == ButtonEvent.Click)
            {
                if (theButton.Name == "globalCloseBtn")
                {
                    _onClickGlobalCloseBtn();
                }
                else
                {
                    // Sends the request for the current mode, then closes at once; results arrive
                    // later through the callbacks.
                    if (theButton == _inviteButton)
                    {
                        if (_mode == Mode.Dungeon)
                        {
                            _tryDungeonRequest();
                        }
                        else
                        {
                            _tryInviteFriends();
                        }
                        Close();
                    }
                }
                updateGUIState();
            }
        }

        public override void OnCheckboxEvent(CheckboxWidget theCheckBox, CheckboxEvent theEvent)
        {
            base.OnCheckboxEvent(theCheckBox, theEvent);
            if (theEvent == CheckboxEvent.Changed)
            {
                // Unticking moves every selected friend back, taking the first child each time
                // until the selected list is empty.
                if (!_select50CheckBox.Checked)
                {
                    while (_selectedFriendsList.FirstChild != null)
                    {
                        FriendListItemWidget selectedFriend = _selectedFriendsList.FirstChild.Value as FriendListItemWidget;
                        if (selectedFriend != null)
                        {
                            moveItemToAllFriendsList(selectedFriend, false);
                        }
                    }
                    toggleBulletsInFriendsList(true);

                    updateListView(_friendsList);

                    _inviteButton.Enabled = false;
                    _inviteButton.UpdateState();

                    _filledPlank.Visible = false;
                    _filledPlank.UpdateState();
                }
                else
                {
                    // Ticking walks the available list, saving the next node first because moving
                    // an item unlinks the current one. Only items visible under the filter are
                    // moved, and only up to MaxUsersLimit.
                    LinkedListNode<Widget> ch = _friendsList.FirstChild;
                    while (ch != null && _selectedFriendsList.GetItemCount() < MaxUsersLimit)
                    {
                        LinkedListNode<Widget> nextCh = ch.Next;

                        FriendListItemWidget availableFriend = ch.Value as FriendListItemWidget;
                        if (availableFriend != null && availableFriend.Visible)
                        {
                            moveItemToSelectedList(availableFriend, false);
                        }

                        ch = nextCh;
                    }

                    int selectedCount = _selectedFriendsList.GetItemCount();
                    // If fewer than max_users were moved, the box is unticked again but the moved
                    // friends stay selected. Example: 12 friends with a filter showing 5 moves 5,
                    // and since 5 < 12 the box unticks.
                    if (selectedCount >= max_users)
                    {
                        toggleBulletsInFriendsList(false);

                        _filledPlank.Visible = true;
                        _filledPlank.UpdateState();
                    }
                    else
                    {
                        _select50CheckBox.Checked = false;
                        _select50CheckBox.UpdateState();
                    }
                    if (selectedCount > 0)
                    {
                        _inviteButton.Enabled = true;
                        _inviteButton.UpdateState();
                    }

                    updateListView(_selectedFriendsList);
                }
            }
        }

        protected bool OnFilterEditChangeListener(EditWidget theEdit, EditEvent theEvent, object theParam)
        {
            if (theEvent == EditEvent.Changed)
            {
                // An empty filter shows everyone; otherwise each item is tested by
                // checkFriendItemVisible.
                if (string.IsNullOrEmpty(theEdit.Text))
                {
                    _friendsList.ForEachChild(false, delegate(Widget x) { x.Visible = true; });
                }
                else
                {
                    _friendsList.ForEachChild(false, delegate(Widget x)
                    {
                        x.Visible = checkFriendItemVisible((FriendListItemWidget) x);
                    });
                }
                updateListView(_friendsList);
            }
            return true;
        }

        /// <summary>
        /// Case-insensitive substring match on the friend name; for example the filter "ann"
        /// matches "Joanna".
        /// </summary>
        protected bool checkFriendItemVisible(FriendListItemWidget itm)
        {
            if (string.IsNullOrEmpty(_filterEdit.Text))
            return true;
        
            return itm.FriendName.IndexOf(_filterEdit.Text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Returns the selected ids in list order, or null when nothing is selected.
        /// </summary>
        protected List<string> GetSelectedFriendsIds()
        {
            if (_selectedFriendsList.GetItemCount() > 0)
            {
                List<string> res = new List<string>();
                _selectedFriendsList.ForEachChild(false, delegate(Widget x)
                {
                    FriendListItemWidget friend = x as FriendListItemWidget;
                    if (friend != null)
                    {
                        res.Add(friend.SocNetworkId);
                    }
                });
                return res;
            }
            return null;
        }

        private void _tryDungeonRequest()
        {
            string title = TextManager.Singleton.ParseAndFormat("DF_RequestTitle");
            string body = TextManager.Singleton.ParseAndFormat("DF_RequestMessage");

            SocialNetworkApi snApi = GameCore.getSocialNetworkApi();
            if (snApi != null)
            {
                List<string> friends = GetSelectedFriendsIds();

                // The event data comes from Show. When it is empty, the request still goes out
                // with an empty string and an error naming the current node is logged.
                string evtData = string.Empty;

                if (SingletonForm.eventData != null)
                    evtData = SingletonForm.eventData;

                if (string.IsNullOrEmpty(evtData))
                {
                    _log.Error("DungeonRequest: no extra data for dungeon in node [" + _session.playerData.description.currentNodeId + 
                        (Location.instance != null && Location.instance.currentNode != null ? "=> " + TextManager.Singleton.GetText(Location.instance.currentNode.label) : string.Empty) + "]");
                }

                // A false return from the prompt is treated like a cancellation, so
                // DungeonFriendsForm stops waiting.
                if (!snApi.OpenAppRequestsPrompt("Dungeon", _eventKey, friends, title, body, evtData, delegate(bool inviteCompleted, List<string> users)
                {
                    if (inviteCompleted)
                    {
                        _log.Info("Requested for dungeon {0}", friends.Count);
                        // On completion the server records the requested friends under this event
                        // key, and its callback then sends extra statistics.
                        _session.serverLocation.setDungeonSendedRequestsPlayers(friends, _eventKey, 
                            delegate(uint timestamp, int status) {
                                // Дополняем статистику
                                if (timestamp > 0)
                                {
                                    // Statistics need at least two comma-separated fields in the
                                    // event data; the first two are sent as st2 and st3.
                                    string[] strData = evtData.Split(',');
                                    if (strData.Length >= 2)
                                    {
                                        // The tag is the hero id shifted left by 32 plus the
                                        // server timestamp, written as 16 uppercase hex digits.
                                        // The users returned by the prompt are joined with commas.
                                        UInt64 uniqueId = (_session.playerData.description.heroId << 32);
                                        uniqueId += timestamp;

                                        string uniqueTag = uniqueId.ToString("X16");
                                        string userList = string.Empty;
                                        if (users != null && users.Count > 0)
                                        {
                                            userList = users[0];
                                            for (int i = 1; i < users.Count; ++i)
                                                userList += "," + users[i].ToString();
                                        }

                                        snApi.SendStatisticsInfo("InviteSent", "Dungeon", new List<PostParamPair>
                                        {
                                            new PostParamPair("sender", _session.playerData.description.heroId.ToString()),
                                            new PostParamPair("st2", strData[0]),
                                            new PostParamPair("st3", strData[1]),
                                            new PostParamPair("uniqueTag", uniqueTag),
                                            new PostParamPair("users", userList),
                                        }, null);
                                    }
                                }
                        });
                    }
                    else
                    {
                        _log.Info("Dungeon request friends: invite cancelled or failed.");
                        DungeonFriendsForm.stopWaitForRequests();
                        DungeonFriendsForm.updateGuiState();
                    }
                }))
                {
                    DungeonFriendsForm.stopWaitForRequests();
                    DungeonFriendsForm.updateGuiState();
                }
            }
        }

        private void _tryInviteFriends()
        {
            SocialNetworkApi sn = GameCore.getSocialNetworkApi();
            if (sn != null)
            {
                string title = TextManager.Singleton.GetText("IF_FB_InviteTitle");
                string body = TextManager.Singleton.GetText("IF_FB_InviteText");

                List<string> friends = GetSelectedFriendsIds();
                sn.OpenAppRequestsPrompt("Invite", null, friends, title, body, null, delegate(bool inviteCompleted, List<string> users)
                {
                    string userUiEventName = "Ignore";
                    if (inviteCompleted)
                    {
                        _log.Info("Invite 50 friends: friends successfully invited.");

                        // Marks the session as waiting for invited friends, then asks the API to
                        // check the invites that were sent.
                        _session.waitForFriends = true;

                        sn.CheckInvites(friends, delegate(string users1)
                        {
                            _log.Info("Invite 50 friends: check invites completed.");
                        });

                        userUiEventName = "Accept";
                    }
                    else
                    {
                        _log.Info("Invite 50 friends: invite cancelled or failed.");
                    }
                    
                    // Logs "Accept" or "Ignore" only when Show(true) requested it.
                    if (_logUserAction)
                    {
                        sn.SendCustomEventStatisticsJS(userUiEventName, "Basic", "Share", "InviteFriends", null,
                            _session != null ? _session.playerData.description.level.ToString() : null);
                    }
                });
            }
        }

        private string _delabelizate(string tag, params object[] list)
        {
            return TextManager.Singleton.ParseAndFormat(tag, list);
        }

        /// <summary>
        /// Static: it deactivates whichever instance SingletonForm currently holds.
        /// </summary>
        internal static void Close()
        {
            Manager.Singleton.DeactivateForm(SingletonForm);
        }

        private static void _Clear()
        {
            SingletonForm = null;
        }

        /// <summary>
        /// Clearing SingletonForm here makes the next Show create a fresh form.
        /// </summary>
        public override void OnDeactivate()
        {
            _Clear();
            base.OnDeactivate();
        }

        /// <summary>
        /// Static helpers that do nothing when no form is open.
        /// </summary>
        internal static void updateGuiState()
        {
            if (SingletonForm != null)
                SingletonForm.updateGUIState();
        }

        internal static void updateData()
        {
            if (SingletonForm != null)
                SingletonForm._updateData();
        }
    }
}
