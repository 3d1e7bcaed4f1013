/*
 * Shows a horizontal, scrollable bar of friend slots in one of two modes. Outside a battle (no
 * Arena), it lists the player and app-user friends from the friends-bar cache, with an optional
 * invite slot and an online-only filter, and it refreshes every minute. Inside a battle, it lists
 * friends whose spells can be cast and tracks each one's ability state. Init and OnAddedToParent
 * may come in either order, and OnInitedAndBinded runs once both have happened. Each data path
 * filters and sorts _items into _appusers, clamps _curOffset and ends in UpdateFriendsWidgets,
 * which fills the fixed slot widgets from _appusers starting at _curOffset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common;
using Gui.Interfaces;
using Logic;
using BattleLogic1;
using Protocol;

using UnityEngine;

namespace Gui
{
	public class FriendsWidget : CustomWidget , ITouchScrollWidget
	{
		public const string TypeName = "friends";
        
        private const int FriendNameMaxLength = 10;
		/// <summary>
		/// Seconds between automatic friend list refreshes outside battle.
		/// </summary>
		private const float FriendUpdateCountdown = 60f;

		/// <summary>
		/// Init sets _isInited and OnAddedToParent sets _isBinded; OnInitedAndBinded needs both to
		/// be true.
		/// </summary>
		private bool _isInited;
		private bool _isBinded;

        /// <summary>
        /// Null outside battle. A non-null arena switches the widget to spell mode, and many
        /// branches below test it.
        /// </summary>
        private Arena _arena;
		private SocialNetworkApi _snApi;

		[BindWidget("background")] protected ImageWidget _mBackground;
		[BindWidget("banners")] protected Widget _mBannersWidget;

		[BindWidget("contents")] protected Widget _mContentsWidget;
		[BindWidget("contents_right")] protected Widget _mContentsWidget_Right;

        [BindWidget("left_1")] protected ButtonWidget _mLeft1;
        [BindWidget("left_5")] protected ButtonWidget _mLeft5;
		[BindWidget("online")] protected CheckboxWidget _mOnline;
        [BindWidget("spell_counter")] protected ImageWidget _mSpellCounter;
        [BindWidget("spell_counts")] protected ImageWidget _mSpellCounts;
        [BindWidget("spell_counter_hint")] protected HintAreaWidget _mSpellHint;
        [BindWidget("right_1")] protected ButtonWidget _mRight1;
		[BindWidget("right_5")] protected ButtonWidget _mRight5;

		[BindWidget("items")] protected Widget _mItemsWidget;

		/// <summary>
		/// Holds one slot widget per visible position. _initFriendItems rebuilds it whenever the
		/// slot count changes.
		/// </summary>
		protected FriendItemWidget[] _mItems;

		/// <summary>
		/// Online-only filter, persisted under "friends_online" as 1 or 0.
		/// </summary>
		private bool _online;
		
		/// <summary>
		/// _minOffset is set to 0 and _maxOffset to _appusers.Count. _curOffset is the _appusers
		/// index shown in the first friend slot, and the clamps keep it within [_minOffset,
		/// _maxOffset - _skipCount], with 0 winning when the list is shorter than the slots.
		/// </summary>
		private int _minOffset;
		private int _maxOffset;
		private int _curOffset;
		/// <summary>
		/// Index of the User entry within _appusers, as found by UpdatePanelCacheData. It keeps its
		/// last value when no such entry exists.
		/// </summary>
		private int _userOffset;
		
		/// <summary>
		/// Raw list from the cache or from battle spell data. _appusers is the filtered and sorted
		/// view that is actually drawn.
		/// </summary>
		private List<FriendsBarItem> _items;
		private bool _mIsRequested;
		/// <summary>
		/// Seconds left until the next automatic refresh.
		/// </summary>
		public float _update_countdown = FriendUpdateCountdown;
		private List<FriendsBarItem> _appusers = new List<FriendsBarItem>();
		
		/// <summary>
		/// Number of slots that show friends: iItemCount, minus one when the invite takes slot 0.
		/// It is also the page size for left_5 and right_5; for example, 6 slots with an invite
		/// give 5.
		/// </summary>
		private int _skipCount;
		
		private bool _showInvite;
        protected Geom2d.Vector _ItemStartPos = Geom2d.Vector.Empty;
        protected Geom2d.Vector _ItemDeltaPos = Geom2d.Vector.Empty;
        private int _iItemCount;
        /// <summary>
        /// Width of everything except the items area, measured after the first build. Later widths
        /// subtract it to find how many slots fit.
        /// </summary>
        private int _iDefaultWidth;
        /// <summary>
        /// Prevents a second repeat-scroll coroutine from starting while one runs.
        /// </summary>
        private bool _isScrollWhilePressedRunning;
        /// <summary>
        /// Horizontal drag accumulated since the last one-slot step.
        /// </summary>
        private int _iTouchScroll = 0;
		// =====================================================================================
		// Constructor(s)
		// =====================================================================================
		public FriendsWidget()
		{
			// Reset runs here only for an exact FriendsWidget; subclass instances skip it in this
			// constructor.
			if (GetType() == typeof(FriendsWidget))
			{
				Reset();
			}
		}
        
		// =====================================================================================
		// ITouchScroll
		// =====================================================================================

		void ITouchScrollWidget.OnTouchScroll(Geom2d.Vector thePosDelta) 
		{
			if (_mItemsWidget.ChildCount <= 0)
			{
				return;
			}
			// The first child's width is the drag distance needed to move by one slot.
			FriendItemWidget item = (_mItemsWidget.FirstChild.Value as FriendItemWidget);
			// Example: with an item width of 90, deltas of 40, 40 and 20 reach 100, which exceeds
			// 90, so the offset steps forward by one and the total restarts at zero. A positive
			// drag moves toward later entries and a negative one toward earlier ones, using the
			// same clamps as the right_1 and left_1 buttons.
			_iTouchScroll += thePosDelta.X;
			if (_iTouchScroll > 0 && _iTouchScroll > item.Width)
			{
				_iTouchScroll = 0;
				_curOffset = Mathf.Max(_minOffset, Mathf.Min(_maxOffset - _skipCount, _curOffset + 1));
			}
			else if (_iTouchScroll < 0 && _iTouchScroll < -item.Width)
			{
				_iTouchScroll = 0;
				_curOffset = Mathf.Max(_minOffset, _curOffset - 1);
			}
			else
			{
				// A drag shorter than one slot moves nothing, so there is no redraw.
				return;
			}
			UpdateFriendsWidgets();
		}
		// =====================================================================================
		// Properties
		// =====================================================================================

		public bool isInited
		{
			get { return _isInited; }
		}

		public bool isBinded
		{
			get { return _isBinded; }
		}

		public bool showInvite
		{
			get { return _showInvite; }
			// Recomputing here and in the iItemCount setter keeps _skipCount consistent whichever
			// of the two is set last.
			set { _skipCount = _iItemCount - (value ? 1 : 0); _showInvite = value; }
		}
		[BindAttribute("items_count")]
        public int iItemCount 
        {
            get { return _iItemCount; }
            set { _skipCount = value - (_showInvite ? 1 : 0); _iItemCount = value; }
        }
        [BindAttribute("item_start_pos")]
        public Geom2d.Vector ItemStartPos
        {
            get { return _ItemStartPos; }
            set { _ItemStartPos = value; }
        }
        [BindAttribute("item_delta_pos")]
        public Geom2d.Vector ItemDeltaPos
        {
            get { return _ItemDeltaPos; }
            set { _ItemDeltaPos = value; }
        }
		// =====================================================================================
		// Methods
		// =====================================================================================
		public override string GetTypeName()
		{
			return TypeName;
		}

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            _mLeft1.Listener += OnButtonEvent;
            _mRight1.Listener += OnButtonEvent;
            _mLeft5.Listener += OnButtonEvent; 
            _mRight5.Listener += OnButtonEvent;
			_mOnline.Listener += OnCheckboxEvent;
            // This first build runs while _iDefaultWidth is still 0, so it uses the bound
            // items_count instead of deriving the count from the width.
            _initFriendItems();
            // Measuring the fixed part now lets later Width changes derive the slot count.
            _iDefaultWidth = Width - _mItemsWidget.Width;

            _isBinded = true;
			_online = PlayerPrefs.GetInt("friends_online", 0) == 1;
			_mOnline.Checked = _online;
			// If Init already ran, setup finishes here; otherwise Init will finish it.
			if (isInited)
			{
				OnInitedAndBinded();
			}
        }

        private void _initFriendItems()
        {
            _mItemsWidget.RemoveAllChilds();
            // Example: a Width of 700, an _iDefaultWidth of 100 and an item step of 96 give 600 /
            // 96 = 6 slots by integer division. Setting iItemCount also recomputes _skipCount.
            if (_iDefaultWidth != 0)
            {
                int itemsWidth = Width - _iDefaultWidth;
                iItemCount = itemsWidth / ItemDeltaPos.X;
            }
            _mItems = new FriendItemWidget[iItemCount];
            for (int i = 0; i != _mItems.Length; ++i)
            {
                FriendItemWidget item = new FriendItemWidget();
                // Slots sit at the start position plus i steps, and the items area is then resized
                // to fit exactly.
                item.Position = ItemStartPos + ItemDeltaPos * i;
                _mItemsWidget.AddChild(item);
                _mItems[i] = item;
            }
            _mItemsWidget.Width = iItemCount * ItemDeltaPos.X;
        }

		public void OnButtonEvent(ButtonWidget button, ButtonEvent buttonEvent, object param)
		{
			// Buttons are ignored before Init.
			if (!_isInited)
			{
				return;
			}
			switch (buttonEvent)
			{
				case ButtonEvent.Click:
					switch (button.Name)
					{
						case "left_1":
							_curOffset = Mathf.Max(_minOffset, _curOffset - 1);
							break;
						case "left_5":
							// left_5 and right_5 page by a full set of friend slots (_skipCount).
							// Right moves are capped at _maxOffset - _skipCount so the last page
							// stays full, and Max then restores 0 for short lists. Example: with
							// 20 friends and 5 slots, right_5 from 12 gives min(15, 17) = 15.
							_curOffset = Mathf.Max(_minOffset, _curOffset - _skipCount);
							break;
						case "right_1":
							_curOffset = Mathf.Max(_minOffset, Mathf.Min(_maxOffset - _skipCount, _curOffset + 1));
							break;
						case "right_5":
							_curOffset = Mathf.Max(_minOffset, Mathf.Min(_maxOffset - _skipCount, _curOffset + _skipCount));
							break;
					}
					UpdateFriendsWidgets();
					break;
				case ButtonEvent.MouseEnter:
				case ButtonEvent.MouseMove:
					if (!_isScrollWhilePressedRunning)
					{
						// Hovering or moving over a scroll button starts auto-repeat, which the
						// flag limits to one coroutine.
						GameCore.instance.StartCoroutine(_scrollWhilePressed(button));
					}
					break;
			}
		}
		private IEnumerator _scrollWhilePressed(ButtonWidget button)
		{
			// While the same button stays the touched widget, this fires a synthetic Click every
			// third of a second, starting one third of a second after the coroutine begins.
			// Clearing the flag at the end lets a later hover start a new one.
			_isScrollWhilePressedRunning = true;
			float baseTime = Time.time;
			while (button == Manager.Singleton.touchedWidget)
			{
				float currentTime = Time.time;
				if (currentTime - baseTime >= 1f / 3f)
				{
					baseTime = currentTime;
					OnButtonEvent(button, ButtonEvent.Click, null);
				}
				yield return null;
			}
			_isScrollWhilePressedRunning = false;
		}
		
		/// <summary>
		/// Sets the online-only filter as a click on its checkbox does.
		/// </summary>
		public void showOnlineFriendsOnly(bool onlineOnly)
		{
			// Does nothing while the checkbox field is null.
			if (_mOnline == null)
				return;
			_mOnline.Checked = onlineOnly;
			OnCheckboxEvent(_mOnline, CheckboxEvent.Changed);
		}

		public void OnCheckboxEvent(CheckboxWidget theButton, CheckboxEvent theEvent)
		{
			if (!_isInited)
            {
				return;
            }
			switch (theEvent)
			{
				case CheckboxEvent.Changed:
					if (theButton.Name == "online")
					{
						_online = theButton.Checked;
						PlayerPrefs.SetInt("friends_online", _online ? 1 : 0);
						PlayerPrefs.Save();
						// An offset of -1 tells UpdatePanelCacheData to re-center on the player's
						// own entry after refiltering.
						_curOffset = -1;
						UpdatePanelCacheData();
						
					}
					return;
			}
		}

		public override void OnUpdate(float theDelta)
		{
			if (!_isInited)
            {
				return;
            }
			base.OnUpdate(theDelta);
			// The periodic refresh runs only outside battle. Adding the period back, rather than
			// resetting it, keeps the overshoot; for example, -0.2 becomes 59.8.
			if (_arena == null)
			{
				_update_countdown -= theDelta;
				if (_update_countdown < 0.0f)
				{
                    _update_countdown += FriendUpdateCountdown;
					RequestUpdateData();	
				}
			}
		}

		public void Init(Arena arena)
		{
			// Init may run before or after OnAddedToParent, and whichever comes second calls
			// OnInitedAndBinded.
			_arena = arena;

			_isInited = true;

			if (isBinded)
			{
				OnInitedAndBinded();
			}
		}

		private void OnInitedAndBinded()
		{
			_snApi = GameCore.getSocialNetworkApi();
			// In battle, this registers with the spell manager, swaps the online checkbox for the
			// spell counters and draws from the current items. In the lobby, it decides on the
			// invite slot and fetches the list.
			if (_arena != null)
            {
                _arena.friendSpellManager.setFriendWidget(this);
                _mOnline.Visible = false;
				_mSpellCounter.Visible = true;
				_mSpellCounts.Visible = true;
                _mSpellHint.Visible = true;
                UpdateFriendsWidgets();
            }
			else
			{
				// The invite slot appears only outside battle, when the final tutorial part is not
				// enabled and the social network API supports invites.
				showInvite = !TutorialManager.Singleton.Enabled(TutorialPart.FinalPart) && _arena == null && _snApi != null && _snApi.IsSupportedInvite();
				RequestData();
			}
		}

        public void onItemMouseEnter(FriendItemWidget friendItem)
        {
            // Clears the hover state on every other slot so that only one slot shows it.
            for (int i = 0; i != iItemCount; ++i)
            {
                FriendItemWidget item = _mItems[i];
                if (item != null && item != friendItem)
                {
                    item.onMouseLeave();
                }
            }
        }

		private void UpdateFriendsUserTexture(FriendsBarItem item)
		{
			// Hands UpdateFriendsWidgets to the item's texture update so the bar can redraw with
			// the loaded picture.
			item.UpdateTexture(UpdateFriendsWidgets);
		}


		public void UpdateFriendsWidgets()
		{
			if (!_isInited)
			{
				return;
			}
			if (_arena != null)
            {
				// In battle with no spell friends, the offline plank and banners replace the
				// slots.
				if (_items == null || _items.Count == 0)
				{
					_mBackground.ImageId = "textures/interface/friends/plank_offline";
					_mBannersWidget.Visible = true;
					_mContentsWidget.Visible = false;
					_mItemsWidget.Visible = false;
					var cache = GameCore.getFriendsBarCache();
					_mContentsWidget_Right.Visible = false;
					return;
				}
			}
			
			_mBackground.ImageId = "textures/interface/friends/plank";
            _mBannersWidget.Visible = false;
            _mContentsWidget.Visible = true;
            _mItemsWidget.Visible = true;
            _mContentsWidget_Right.Visible = true;
			// Recomputed on every redraw, which also refreshes _skipCount through the setter.
			showInvite = !TutorialManager.Singleton.Enabled(TutorialPart.FinalPart) && _arena == null && _snApi != null && _snApi.IsSupportedInvite();
			for (int i = 0; i != iItemCount; ++i)
			{
                // Slot i shows _appusers[_curOffset + i], or _curOffset + i - 1 when slot 0 is the
                // invite. For example, an offset of 3 with the invite maps slots 1..5 to entries
                // 3..7. Indices at or past _maxOffset become empty slots.
                int index = _curOffset + (showInvite ? i - 1 : i);
				if (i == 0 && showInvite && _arena == null)
				{
					FriendsBarItem item = null;
					_mItems[i].UpdateWidget(item, FriendItemWidget.State.Invite);
				}
			   	else if (_arena == null && _appusers.Count > 0 && index < _maxOffset)
				{
                    FriendsBarItem item = _appusers[index];
                    
					// Textures load lazily, only for entries that reach a visible slot.
					if (item.mTexture == null)
                    {
						UpdateFriendsUserTexture(item);
                    }
					
					_mItems[i].UpdateWidget(item, FriendItemWidget.State.Normal);

				}
				else if (_appusers.Count > 0 && index < _maxOffset)
				{
					FriendsBarItem item = _appusers[index];
                    
					if (item.mTexture == null)
                    {
						UpdateFriendsUserTexture(item);
                    }
					
					_mItems[i].UpdateWidget(item, FriendItemWidget.State.SpellNormal);
				}
				else if (_arena == null)
				{
					_mItems[i].UpdateWidget(null, FriendItemWidget.State.Empty);	
				}
				else
				{
					_mItems[i].UpdateWidget(null, FriendItemWidget.State.SpellEmpty);
				}
			}
		}

		private void SetPanelCacheData()
		{
			// Lobby only; the list here is the full one returned by the cache.
			if (_arena != null)
            {
				return;
            }
			Debug.Log("Set Panel Cache Data");
			_appusers.Clear();
		    if (_items != null)
		    {
		        foreach (FriendsBarItem item in _items)
		        {
		            // The player's own User entry is always kept, app users only when the filter
		            // is off or they are online, and Friend entries never appear.
		            switch (item.mStatus)
		            {
		                case FriendsBarItem.ItemStatus.User:
		                    _appusers.Add(item);
		                    break;
		                case FriendsBarItem.ItemStatus.AppUser:
		                    if (_online == false || item.mOnline == true)
		                        _appusers.Add(item);
		                    break;
		                case FriendsBarItem.ItemStatus.Friend:
		                    break;
		            }
		        }
		    }
		    else
		    {
				Debug.Log("Cache Data is Null");
		    }
		    // Sorts by ascending level. At equal level, online entries come first, because
		    // comparing item2 to item1 reverses the bool order in which true sorts after false.
		    _appusers.Sort((item1, item2) =>
		                 {
                            int res = item1.mLevel.CompareTo(item2.mLevel);
                            if (res == 0)
                            {
                                res = item2.mOnline.CompareTo(item1.mOnline);
                            }
                            return res;

						});
			// Starts the view two entries before the player's own entry. Example: with the user at
			// index 7, 20 entries and 5 friend slots, the offset is min(15, 5) = 5. With no User
			// entry, FindIndex gives -1 and the clamp yields 0.
			int userIndex = _appusers.FindIndex(item => item.mStatus.Equals(FriendsBarItem.ItemStatus.User));
			_minOffset = 0;
			_maxOffset = _appusers.Count;
            _curOffset = Mathf.Max(_minOffset, Mathf.Min(_maxOffset - _skipCount, userIndex - 2));
			UpdateFriendsWidgets();
		}

		public void rfcRequestFriendsCallback(List<FriendsBarItem> items)
		{
			// Called by the cache when its friend list arrives. It replaces the list and rebuilds
			// the lobby view.
			_items = items;
			UpdateGiftsState();
			SetPanelCacheData();
		}
		
		public void RequestData()
		{
			// Only the first call fetches; nothing in this class clears the flag.
			if (!_mIsRequested)
            {
                _mIsRequested = true;

				FriendsBarCache cache = GameCore.getFriendsBarCache();
				if (cache != null)
				{
					// The cache returns its current list at once and also keeps the callback for
					// later data.
					_items = cache.RequestFriends(rfcRequestFriendsCallback);
				}
				
				// In battle there is no immediate build, because the battle items come from spell
				// data.
				if (_arena == null)
				{
					UpdateGiftsState();
					SetPanelCacheData();
				}
			}
		}

		private void UpdatePanelCacheData()
		{
			// Rebuilds _appusers from _items as SetPanelCacheData does, but works in both modes
			// and keeps _curOffset unless it is negative.
			_appusers.Clear();
			
			if (_items == null)
				return;
				
			foreach (FriendsBarItem item in _items)
			{
				switch (item.mStatus)
				{
					case FriendsBarItem.ItemStatus.User:
						// In battle, the player's own entry is left out and every app-user entry
						// is kept regardless of the online filter. Sorting applies only in the
						// lobby, so the battle order follows _items.
						if (_arena == null)
						{
							_appusers.Add(item);
						}
						break;
					case FriendsBarItem.ItemStatus.AppUser:
						if (_arena == null)
						{
							if (_online == false || item.mOnline == true)
							{
								_appusers.Add(item);
							}
						}
						else
						{
							_appusers.Add(item);
						}
						break;
					case FriendsBarItem.ItemStatus.Friend:
						break;
				}
			}
			if (_arena == null)
			{
				_appusers.Sort((item1, item2) =>
				                 {
							int res = item1.mLevel.CompareTo(item2.mLevel);
							if (res == 0)
							{ 
								res = item2.mOnline.CompareTo(item1.mOnline);
							}
				            return res;	

						});
			}
			_minOffset = 0;

			_maxOffset = _appusers.Count;
            // A negative offset asks to re-center on the User entry. The loop keeps the last
            // matching index, and _userOffset keeps its previous value when there is no match.
            if (_curOffset < 0)
		    {
		        foreach (FriendsBarItem item in _appusers)
		        {
		            if (item.mStatus == FriendsBarItem.ItemStatus.User)
		            {
		                _userOffset = _appusers.IndexOf(item);
		            }
		        }
		        _curOffset = _userOffset - 2;
		    }
		    // Min against the last full page comes first, then Max to 0 for short lists. Example:
		    // with 3 entries and 5 slots, min(-2, x) is -2, and max gives 0.
		    _curOffset = Mathf.Max(_minOffset, Mathf.Min(_maxOffset - _skipCount, _curOffset));
			UpdateFriendsWidgets();
		}

		public void rfcRequestFriendsUpdateCallback(List<FriendsBarItem> items)
        {
			// The cache's answer to a periodic update. It restarts the countdown so the next
			// automatic refresh comes a full minute after this reply.
			_items = items;
			UpdateGiftsState();
			UpdatePanelCacheData();
            _update_countdown = FriendUpdateCountdown;
        }

		public void RequestUpdateData()
		{
            FriendsBarCache cache = GameCore.getFriendsBarCache();
            if (cache != null)
            {
                // Results arrive through rfcRequestFriendsUpdateCallback.
                cache.RequestFriendsUpdate(rfcRequestFriendsUpdateCallback);
            }
            else
            {
                // Without a cache, this sends a count request through the session and redraws from
                // the current _items.
                LogicSession session = GameCore.getSession();
                if (session != null)
                {
                    session.sendFriendsCount(29);
                }
                UpdateGiftsState();	
                UpdatePanelCacheData();
            }

		}

        internal void UpdateGiftsState()
        {
            // Nothing happens without a list, a session or player data. Otherwise each item has
            // its sending flag cleared and its pending gift looked up by client id.
            if (_items != null)
            {
                LogicSession session = GameCore.getSession();
                if (session != null)
                {
                    PlayerPersistentData playerData = session.playerData;
                    if (playerData != null)
                    {
                        foreach (FriendsBarItem item in _items)
                        {
                            item.mSendingGift = false;
                            item.mHasGift = playerData.giftsManager.hasGiftForPlayer(item.mClientId);
                        }
                    }
                    else
                    {
                        Debug.Log("Player Data is Null");
                    }
                }		
                
                
            }
        }

		/// <summary>
		/// Only Active and Enabled map to clickable states. Any other ability state, or a heroId
		/// that is not in the list, gives Disable. _items must be non-null.
		/// </summary>
		public Battle.FriendSpellManager.ButtonState getState(ObjectId heroId)
		{
			foreach (FriendsBarItem item in _items)
			{
				if (item.heroId == heroId)
				{
					if (item.mState == FriendsBarItem.AbilityState.Active)
    					return Battle.FriendSpellManager.ButtonState.Active;
    				
    				if (item.mState == FriendsBarItem.AbilityState.Enabled)
    					return Battle.FriendSpellManager.ButtonState.Enable;
					
					if (item.mState == FriendsBarItem.AbilityState.Disabled)
    					return Battle.FriendSpellManager.ButtonState.Disable;
					
					if (item.mState == FriendsBarItem.AbilityState.Used)
    					return Battle.FriendSpellManager.ButtonState.Disable;

					if (item.mState == FriendsBarItem.AbilityState.UsedAllBattle)
    					return Battle.FriendSpellManager.ButtonState.Disable;

					if (item.mState == FriendsBarItem.AbilityState.UsedDay)
    					return Battle.FriendSpellManager.ButtonState.Disable;

					if (item.mState == FriendsBarItem.AbilityState.Friend)
    					return Battle.FriendSpellManager.ButtonState.Disable;

					if (item.mState == FriendsBarItem.AbilityState.Cooldown)
    					return Battle.FriendSpellManager.ButtonState.Disable;

					if (item.mState == FriendsBarItem.AbilityState.EnemyTurn)
    					return Battle.FriendSpellManager.ButtonState.Disable;
				}
			}
			return Battle.FriendSpellManager.ButtonState.Disable;
		}
		public void updateSpellsState(bool isMyTurn, FriendSpells spellsInfo, ObjectId enemyHeroId)
		{
            // сначала необходимо:
            // - подгрузить аватары друзей
            // - инициализировать список друзей из информации о способностях
            if (_initFriendSpellsState == InitFriendSpellsState.NotInit)
            {
                // With no spells there is nothing to look up, so the state goes straight to Ready
                // and the existing _items stay.
                if (spellsInfo.spellsList == null || spellsInfo.spellsList.Count == 0)
                {
                    _initFriendSpellsState = InitFriendSpellsState.Ready;
                }
                else
                {
                    // Builds a placeholder AppUser item for each spell holder, carrying only the
                    // online flag and the hero id. SetSpellsInfoCallback fills in names, levels
                    // and pictures.
                    List<ulong> heroIds = new List<ulong>();

                    _items = new List<FriendsBarItem>();
                    spellsInfo.spellsList.ForEach(sd =>
                            {
                                heroIds.Add(sd.heroId.value);
                                FriendsBarItem item = new FriendsBarItem(string.Empty, -1, FriendsBarItem.ItemStatus.AppUser,
                                                                        string.Empty, string.Empty, string.Empty, 0, true, 
                                                                        false, false, (uint)0, 0, string.Empty, 
                                                                        SharedTypes.DEVICE_TYPE.DEVICE_TYPE_WEBPLAYER, 0);
                                item.mSpellOnline = sd.online;
                                item.setHeroId(sd.heroId);
                                _items.Add(item);
                            });

                    // While the state is Wait, ability states are still computed below, but the
                    // panel is not redrawn until the hero info arrives.
                    _initFriendSpellsState = InitFriendSpellsState.Wait;
                    GameCore.getSession().neighbourManager.getInfoByHeroId(heroIds, SetSpellsInfoCallback);
                }
            }

            _updateSpellsState(isMyTurn, spellsInfo, enemyHeroId);

            if (_initFriendSpellsState == InitFriendSpellsState.Ready)
                UpdatePanelCacheData();
        }

        public void SetSpellsInfoCallback(List<Protocol.SimpleHeroDescription> result, int status)
        {
            // On an error status, this logs and returns, leaving the placeholders and the Wait
            // state in place.
            if (status != 0)
            {
			    Debug.LogError(string.Format("Callback {0} called with error status {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, status));
			    return;
            }
            int i = 0;
            // The index advances only when an item is kept, because RemoveAt shifts the next item
            // into position i.
            while (i < _items.Count)
            {
                FriendsBarItem it = _items[i];
                SimpleHeroDescription info = result.Find(d => d.heroId == it.heroId);
                if (info == null)
                {
                    _items.RemoveAt(i);
                }
                else
                {
                    it.mSocNetId = info.socNetworkId;
			        it.mClientId = info.clientId;
                    // The title text is looked up by appending the hero's title to a fixed key
                    // prefix.
                    it.mTitle = TextManager.Singleton.GetText("AS_PvP_Title_" + info.title);
			        it.mName = info.name;
			        it.mClanChevron = info.clanChevron;
                    it.mSex = info.sex;
				    it.mLevel = info.level;
                    it.mPhoto = info.avatar;
                    it.mLastDeviceType = info.lastDeviceType;
                    it.mLastDeviceSubType = info.lastDeviceSubType;
                    i++;
                }
            }

            // From here on, each updateSpellsState call redraws the panel.
            _initFriendSpellsState = InitFriendSpellsState.Ready;
            UpdatePanelCacheData();
        }

        private void SetFriendsSpellCount(uint spellCount)
        {
			// Walks up the parent chain to the nearest ArenaForm and reports the count there;
			// nothing happens when there is none.
			for (Widget parent = Parent; parent != null; parent = parent.Parent)
			{
				if (parent is ArenaForm)
				{
					ArenaForm parentForm = parent as ArenaForm;
					parentForm.onFriendsSpellCount(spellCount);
					return;
				}
			}
		}

        private void _updateSpellsState(bool isMyTurn, FriendSpells spellsInfo, ObjectId enemyHeroId)
        {
			if (_items == null || _items.Count == 0)
				return;
			
            // The counter image frame equals the number of spells left. This and the form update
            // run even when the spell list is empty.
            _mSpellCounts.ImageFrame = spellsInfo.spellsLeft;
            SetFriendsSpellCount(spellsInfo.spellsLeft);

           	if (spellsInfo.spellsList == null || spellsInfo.spellsList.Count == 0)
				return;
        	
			foreach (FriendsBarItem item in _items)
			{
				item.mAbility = null;
				// A friend without a spell in this update defaults to UsedDay with no ability.
				item.mState = FriendsBarItem.AbilityState.UsedDay;
				FriendSpells.SpellData spellData = spellsInfo.spellsList.Find(sd => sd.heroId == item.heroId);
				if (spellData != null && spellData.spellInstance != null)
				{
					item.mAbility = spellData.spellInstance;
                    // During the starting cooldown, every friend with a spell shows Cooldown.
                    if (spellsInfo.inStartCooldown)
                    {
                        item.mState = FriendsBarItem.AbilityState.Cooldown;
                    }
                    else
                    {
                        // Reads _arena.bl, so this path needs an arena. In async PvP against a
                        // fake player, the enemy id is masked before it is compared with the
                        // friend's hero id.
                        bool checkEnemy = enemyHeroId == spellData.heroId;
                        bool isPvpWithFriendsMode = _arena.bl.isRatedPvp || _arena.bl.isFriendPvp || _arena.bl.isAsyncPvp;
                        if (_arena.bl.isAsyncPvp && enemyHeroId.isFakePlayer)
                        {
                            ulong enemyId = enemyHeroId.value;
                            enemyId &= 0xFFFFFFFDFFFFFFFF;
                            checkEnemy = enemyId == spellData.heroId.value;
                        }
                        // Conditions are checked in order. The friend being the current PvP
                        // opponent gives Friend; an already used spell gives Used; no spells left
                        // gives UsedAllBattle. Otherwise, on the player's own turn the state is
                        // Disabled or Enabled depending on whether a spell was used this round,
                        // and on the other turn it is EnemyTurn. Example: own turn, 2 spells left,
                        // spell unused and none used this round gives Enabled.
                        item.mState = (isPvpWithFriendsMode && checkEnemy) 
                                        ? FriendsBarItem.AbilityState.Friend :
                                          (spellData.alreadyUse
                                              ? FriendsBarItem.AbilityState.Used :
                                              (spellsInfo.spellsLeft == 0
                                                  ? FriendsBarItem.AbilityState.UsedAllBattle :
                                                  (isMyTurn ?
                                                        (spellsInfo.alreadyUseInThisRound ?
                                                            FriendsBarItem.AbilityState.Disabled :
                                                            FriendsBarItem.AbilityState.Enabled) :
                                                        FriendsBarItem.AbilityState.EnemyTurn)));
                    }
				}
			}
		}
		public void setState(Battle.FriendSpellManager.ButtonState state, ObjectId heroId)
		{
			foreach (FriendsBarItem item in _items)
			{
				if (item.heroId == heroId)
				{
					// Only the first item with a matching hero id changes, and the panel redraws
					// even when none matches.
					if (state == Battle.FriendSpellManager.ButtonState.Active)
						item.mState = FriendsBarItem.AbilityState.Active;
					else if (state == Battle.FriendSpellManager.ButtonState.Enable)
						item.mState = FriendsBarItem.AbilityState.Enabled;
					else if (state == Battle.FriendSpellManager.ButtonState.Disable)
						item.mState = FriendsBarItem.AbilityState.Disabled;
					break;
				}
			}
			UpdatePanelCacheData();
		}
		public ObjectId findActiveStateHeroId()
		{
			ObjectId objId = ObjectId.invalidId;
			// Returns invalidId when no friend is Active.
			FriendsBarItem activeItem = _items.Find(fbi => FriendsBarItem.AbilityState.Active == fbi.mState);
			if (activeItem != null)
			{
				objId = activeItem.heroId;
			}
			return objId;
		}
        public override int Width
        {
            get
            {
                return base.Width;
            }
            set
            {
                bool resized = false;
                // Slots are rebuilt only on an actual width change. The offset is then clamped to
                // the new page size and the bar redrawn.
                if (value != base.Width)
                {
                    resized = true;
                }
                base.Width = value;
                if (resized)
                {
                    _initFriendItems();
                    _curOffset = Mathf.Max(_minOffset, _curOffset);
                    _curOffset = Mathf.Max(_minOffset, Mathf.Min(_maxOffset - _skipCount, _curOffset));
                    UpdateFriendsWidgets();
                }
            }
        }

		/// <summary>
		/// Moves from NotInit to Wait while hero info is pending and then to Ready, or straight to
		/// Ready when the first spell list is empty.
		/// </summary>
		enum InitFriendSpellsState { NotInit, Wait, Ready }
		private InitFriendSpellsState _initFriendSpellsState = InitFriendSpellsState.NotInit;
	}
}
