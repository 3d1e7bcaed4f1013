/*
 * A chat window that keeps per-channel message histories, shows them through tabs that each cover
 * a set of channels, and reads an edit line for sending messages and slash commands. Incoming
 * items go through GetChannel and AddItemChatLog into one shared list, and InvalidateLog flags the
 * log so that the next OnUpdateState rebuilds the panel's message widgets for the active tab. Tabs
 * live in a visible list and a hidden list, and UpdateTabs maps a window of visible tabs, starting
 * at mTabOffset, onto the fixed pool of tab widgets collected in OnBindWidget. A hide panel
 * switches between a small and a big view, and the widget's width follows an orienting widget
 * found by name.
 */
using System;
using System.Collections.Generic;
using Geom2d;

namespace Gui
{
	public class ChatWidget : CustomWidget	
	{
		public new const string TypeName = "chat";
		/// <summary>
		/// Maximum number of items kept per channel. Reset sets it to 64, and AddItemChatLog drops
		/// the oldest items of a channel beyond it.
		/// </summary>
		[Widget.Bind("history_length")]
		protected int mChannelHistoryLength = 0;

		/// <summary>
		/// Name of a widget that is looked up in the nearest enclosing Form; its position bounds
		/// this widget's width in OnUpdateState.
		/// </summary>
		[Widget.Bind("orienting_point")]
		protected string mOrientingPoint = string.Empty;

		/// <summary>
		/// Upper width limit for the distance to the orienting widget; zero turns the limit off.
		/// </summary>
		[Widget.Bind("orienting_max")]
		protected int mOrientingMax = 0;

		/// <summary>
		/// Lower width limit; below it the layout switches to mMinRect. Zero turns it off.
		/// </summary>
		[Widget.Bind("orienting_min")]
		protected int mOrientingMin = 0;

		/// <summary>
		/// Rectangle used instead of mDefaultRect when there is too little room; OnAddedToParent
		/// overwrites its Y.
		/// </summary>
		[Widget.Bind("orienting_min_rect")]
		protected Rect mMinRect = Rect.Empty;

        /// <summary>
        /// True while the small view is shown. It starts true and is kept in step with the hide
        /// panel's state.
        /// </summary>
        public bool isHidden { get; private set; }

		/// <summary>
		/// Index in mTabs of the tab shown in the first tab widget.
		/// </summary>
		protected int mTabOffset = 0;
        /// <summary>
        /// While true, OnUpdateState leaves the edit line's width alone in the clamped-width cases.
        /// </summary>
        protected bool _bIsHackWidth = false;

		/// represents default rect
		protected Rect mDefaultRect = Rect.Empty;

        /// represents buffer of input commands (each command ends with \n character)
        protected Queue<string> mBuffer = new Queue<string>();

		/// represents current buffer position during viewing of buffered commands with Up/Down keys
		protected int mBufferIndex = 0;

		/// represents that log is marked as invalid
		protected bool mInvalidLog = false;

        /// keeps chat item list
        protected List<ChatItem> mItems = new List<ChatItem>();

        /// keeps chat channels by their id
        protected Dictionary<uint, ChatChannel> mChannels = new Dictionary<uint, ChatChannel>();

        /// keeps tab widgets
        protected List<TabWidget> mTabWidgets = new List<TabWidget>();

        /// keeps tabs
        protected List<ChatTab> mTabs = new List<ChatTab>();
        /// <summary>
        /// Tabs taken out of view but kept, so that a new item or a selection on their channel can
        /// bring them back through ShowHiddenTab.
        /// </summary>
        protected List<ChatTab> mHideTabs = new List<ChatTab>();

		/// keeps channel widgets (checkbox controls)
		protected List<CheckboxWidget> mChannelWidgets = new List<CheckboxWidget>();

		/// keeps listener
		protected ChatListener mListener;

        [Widget.BindWidget("hide")]
        public ActiveCheckboxWidget HideButton { get; private set; }

		[Widget.BindWidget("edit")]
		protected EditWidget mEdit;

		[Widget.BindWidget("chat_panel")]
		protected ChatPanelWidget mPanel;

		[Widget.BindWidget("left_tab")]
		protected ButtonWidget mLeftTabButton;

		[Widget.BindWidget("right_tab")]
		protected ButtonWidget mRightTabButton;

        [Widget.BindWidget("chat_big")]
        protected Widget mBigChatWidget;
        [Widget.BindWidget("chat_small")]
        protected Widget mSmallChatWidget;

        [Widget.BindWidget("hidePanel")]
        protected TranslocateWidget _hidePanel;

		/// <summary>
		/// Resolved in OnUpdateState from mOrientingPoint, then cached.
		/// </summary>
		protected Widget mOrientingWidget;
		protected ChatTab mActiveTab;

        /// <summary>
        /// The tab the panel was last built for; UpdateLog discards every message widget when this
        /// differs from mActiveTab.
        /// </summary>
        protected ChatTab mLastUpdatedActiveTab;

        /// <summary>
        /// Set when the hide panel moves; OnUpdate retries _updateChatPanelMargin each update until
        /// it succeeds.
        /// </summary>
        private bool _bTranslocate;

        public int ChannelHistoryLength
        {
            get { return mChannelHistoryLength; }
            set { mChannelHistoryLength = value; }
        }
        /// <summary>
        /// Returns ChatChannel.InvalidId when no tab is active.
        /// </summary>
        public uint AcitveChannelId
        {
            get
            {
                if (mActiveTab == null)
                {
                    return ChatChannel.InvalidId;
                }
                return mActiveTab.ActiveChannelId;
            }
        }
		public ChatListener Listener
		{
			get
            { 
				return mListener;
			}
			
			set
            { 
				mListener = value;
			}
		}

        private RichTextWidget _textWidget = null;
        /// <summary>
        /// Built on first use by cloning the message text widget of a throwaway ChatMessageWidget,
        /// then cached.
        /// </summary>
        public RichTextWidget RichTextWidget
        {
            get
            {
                if(_textWidget == null)
                {
                    ChatMessageWidget msgWidget = new ChatMessageWidget();
                    _textWidget = msgWidget.MessageTextWidget.Clone() as RichTextWidget;
                }
                return _textWidget;
            }
        }
		public ChatWidget()
		{
            isHidden = true;
			// Reset runs only for this exact type, leaving subclasses to call it.
			if (GetType() ==  typeof(ChatWidget))
				Reset();
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		/// copies widget
		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);
			ChatWidget widget = theWidget as ChatWidget;
			// Only the history length is copied on top of what the base copy does.
			if (widget != null)
			{
				mChannelHistoryLength = widget.ChannelHistoryLength;					
			}
			return this;
		}

		public override void Reset()
		{
			mChannelHistoryLength = 64;
			base.Reset();
		}

		/// clones widget
		public override Widget Clone()
		{
			return new ChatWidget().Copy(this);
		}	

		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
            // Runs when the widget is attached: wires up the panel, edit line and focus target,
            // starts in the small view, and records the current rect as the default.
            mPanel.UpdateState();
            mPanel.VertScrollBar.ButtonSpeed = 10;
            mPanel.panelListener += OnPanelEvent;
            mPanel.SetTextWidget(mEdit);

            mBigChatWidget.Visible = false;
            mSmallChatWidget.Visible = true;

            HideButton.Checked = true;

			mEdit.Listener += OnEditEvent;

			// mDefaultRect is the base rectangle that every width recalculation in OnUpdateState
			// starts from.
			mDefaultRect = Rect;

            _bIsHackWidth = true;

            // _bIsHackWidth was set to true on the line above, so this always takes the first
            // value.
            mMinRect.Y = _bIsHackWidth ? 205 : 226;
			// Asks OnUpdate to apply the panel margin that matches the hide panel's state.
			_bTranslocate = true;
			
			this.UpdateTabs();
            // True makes OnUpdate wait one more update before it runs UpdateState.
            _bUpdateState = true;
            if (_hidePanel != null)
            {
                // Syncs the view with a hide panel that may already be settled or moving; a move
                // in progress counts as its target state.
                switch(_hidePanel.State)
                {
                    case TranslocateStates.Hided:
                    case TranslocateStates.Hiding:
                        mSmallChatWidget.Visible = true;
                        mBigChatWidget.Visible = false;
                        HideButton.Checked = true;
                        isHidden = true;
                        break;
                    case TranslocateStates.Showed:
                    case TranslocateStates.Showing:
                        mSmallChatWidget.Visible = false;
                        mBigChatWidget.Visible = true;
                        HideButton.Checked = false;
                        isHidden = false;
                        break;
                }
            }
		}

		public override void OnBindWidget(Widget theChild)
		{
			base.OnBindWidget(theChild);
			// Every bound button and checkbox, including the tab scroll buttons and the hide
			// checkbox, is routed to the shared handlers.
			if (theChild is ButtonWidget)
			{
				ButtonWidget button = theChild as ButtonWidget;
				button.Listener += OnButtonEvent;
			}
			if (theChild is CheckboxWidget)
			{
                CheckboxWidget checkbox = theChild as CheckboxWidget;
                checkbox.Listener += OnCheckboxEvent;
			}
            // A TabWidget whose name starts with "tab" joins the pool of tab widgets in bind order
            // and stays hidden until UpdateTabs gives it a tab.
            if (theChild.Name.StartsWith("tab"))
            {
                TabWidget tab = theChild as TabWidget;
                if (tab == null)
                    return;
                mTabWidgets.Add(tab);
                tab.Visible = false;
                return;
            }
            // A checkbox's position in mChannelWidgets is the channel id it toggles; see
            // OnCheckboxEvent and UpdateChannelWidgets.
            if (theChild.Name.StartsWith("channel"))
            {
                CheckboxWidget check = theChild as CheckboxWidget;
                if (check != null)
                {
                    mChannelWidgets.Add(check);
                }
                return;
            }
		}
        /// <summary>
        /// Three states: true waits one update, false runs Invalidate and UpdateState on the next
        /// update, and null means nothing is pending.
        /// </summary>
        private bool? _bUpdateState;
        private Rect? _lastOrientingRect;

		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate (theDelta);

            // Trace: OnAddedToParent sets true, the first update flips it to false, and the second
            // update refreshes the state and clears it to null.
            if (_bUpdateState.HasValue)
            {
                if (!_bUpdateState.Value)
                {
                    Invalidate();
                    UpdateState();
                    _bUpdateState = null;
                }
                else
                {
                    _bUpdateState = false;
                }
            }
			
			if (mOrientingWidget != null)
			{
                bool bRectChanged = false;
                // The first sighting of the orienting widget, or any change to its world rect,
                // forces a relayout.
                if (_lastOrientingRect.HasValue)
                {
                    if (_lastOrientingRect.Value != mOrientingWidget.WorldRect)
                    {
                        bRectChanged = true;
                    }
                }
                else
                {
                    bRectChanged = true;
                }
                if (bRectChanged)
                {
                    _lastOrientingRect = mOrientingWidget.WorldRect;
                    Invalidate();
                }
			}

			if (_bTranslocate)
			{
				// Cleared only once the margin has been applied; while the hide panel is moving
				// the flag stays set and the call repeats next update.
				_bTranslocate = !this._updateChatPanelMargin();
			}
		}
		
		/// <summary>
		/// Returns false while the hide panel is moving. Once it has settled, applies marginMin
		/// when hidden or marginMax when shown, rebuilds the log and state, and scrolls to the
		/// bottom.
		/// </summary>
		protected bool _updateChatPanelMargin()
		{
			Rect margin;
			switch(_hidePanel.State)
			{
				case TranslocateStates.Hided:
					margin = this.mPanel.marginMin;
					break;
				case TranslocateStates.Showed:
					margin = this.mPanel.marginMax;
					break;
				default:
					return false;
			}
			this.mPanel.Margin = margin;
			InvalidateLog();
			UpdateState();
			// Scrolls to the newest message after the margin change.
			mPanel.VertScrollBar.ScrollPos = mPanel.VertScrollBar.MaxScrollPos;
			return true;
		}

		public override void OnUpdateState()
		{
			base.OnUpdateState();

			// The log is rebuilt here rather than in InvalidateLog, so several changes in one
			// frame lead to a single rebuild.
			if (mInvalidLog)
			{
				mInvalidLog = false;
				UpdateLog();
			}
            
            if (isHidden)
            {
                mSmallChatWidget.Invalidate();
            }
            else
            {
                mBigChatWidget.Invalidate();
            }
            // Only the nearest Form up the parent chain is searched. While the name is not found,
            // the lookup and the error log repeat on every state update.
            if (mOrientingPoint != null && mOrientingWidget == null)
            {
                for (Widget w = this; w != null; w = w.Parent)
                {
                    Form form = w as Form;
                    if (form != null)
                    {
                        Widget orientingWidget = form.FindWidget (mOrientingPoint);
                        if (orientingWidget != null)
                        {
                            mOrientingWidget = orientingWidget;
                        }
                        break;
                    }
                }
                if (mOrientingWidget == null)
                {
                    UnityEngine.Debug.LogError(string.Format("OrientingWidget({0}) not found", mOrientingPoint));
                }
            }
			if (mOrientingWidget != null)
			{
				Vector oldHidePanelShift = _hidePanel.Shift;
				// The first shift seen is kept as the base, and later passes restore it, so the
				// min-rect adjustment below starts from the base instead of stacking.
				if (!_translocateVector.HasValue && _hidePanel != null)
				{
					_translocateVector = _hidePanel.Shift;
				}
                else if(_translocateVector.HasValue)
                {
				    _hidePanel.Shift = _translocateVector.Value;
                }
				Rect r = mDefaultRect;
				// Width is the horizontal distance from this widget to the orienting widget,
				// limited by the orienting bounds.
				if (mOrientingWidget.WorldPosition != Vector.Empty)
				{
					int width = mOrientingWidget.WorldPosition.X - WorldPosition.X;
					// Example: mOrientingMax 400 and a distance of 450 give a width of 400.
					if (mOrientingMax != 0 && width > mOrientingMax)
					{
						r.Width = mOrientingMax;
                        if (!_bIsHackWidth)
                        {
                            mEdit.Width = r.Width;
                        }
					}
					else if (mOrientingMin != 0 && width < mOrientingMin)
					{
                        // With too little room the layout switches to mMinRect and measures to the
                        // orienting widget's right edge instead, clamped between the limits.
                        // Example: min 200, distance 150 and orienting width 120 give 270,
                        // provided the max is at least 270.
                        if (!_bIsHackWidth)
                        {
                            mEdit.Width = width;
                        }
						r = mMinRect;
						
						width = mOrientingWidget.WorldPosition.X + mOrientingWidget.Width - WorldPosition.X;
						if (mOrientingMax != 0 && width > mOrientingMax)
						   width = mOrientingMax;
						else if (width < mOrientingMin)
							width = mOrientingMin;
						r.Width = width;
					    
						if (_translocateVector.HasValue && _hidePanel != null)
						{
							// Moves the hide panel's shift down from the saved base by mMinRect.Y
							// minus mDefaultRect.Y.
							Vector v = _translocateVector.Value;
							v.Y += mMinRect.Y-mDefaultRect.Y;
							_hidePanel.Shift = v;
						}
					}
					else
					{
						// Between the limits, the width follows the distance exactly and the edit
						// line matches it.
						r.Width = width;
                        mEdit.Width = r.Width;
					}
					// Any change of rect flags the log, so the messages are laid out again on the
					// next state update.
					if (this.Rect != r) 
					{ 
						InvalidateLog();
					}
                    

					Rect = r;

                    // Emptying the panel means the next UpdateLog has no widgets to keep and
                    // creates one for each visible item.
                    if (mInvalid)
					{
						mPanel.RemoveAllChilds();
					}
					// A shift change recorded on the previous pass causes one more invalidate, so
					// the layout settles over two passes.
					if (_bShiftChanged)
					{
						this.Invalidate();
					}
					// Recorded for the next pass by comparing with the shift captured on entry.
					_bShiftChanged = _hidePanel.Shift != oldHidePanelShift;
				}
			}
		}
		private bool _bShiftChanged = false;
		private Vector? _translocateVector = null;

		/// marks log as invalid
		public void InvalidateLog()
		{
			mInvalidLog = true;
			Invalidate();			
		}

		/// handles button event
		public void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			switch (theEvent)
			{
				case ButtonEvent.Click:
					// UpdateTabs sets each tab widget's Tag to its tab's channel id, and an empty
					// slot has a null Tag, so clicks on empty slots do nothing.
					if (theButton.Name.StartsWith("tab"))
					{
						if (theButton.Tag != null)
						{
							this.SelectTab((uint)theButton.Tag);
						}
					}
                    else if (theButton.Name.StartsWith("close_tab"))
                    {
                        // Close buttons carry the same channel id, and the tab is moved to the
                        // hidden list.
                        if (theButton.Tag != null)
                        {
                            this.HideTab((uint)theButton.Tag);
                        }
                    }
					else if (theButton == mLeftTabButton)
					{
						if (mTabOffset > 0)
						{
							--mTabOffset;
							UpdateTabs();
						}
					}
					else if (theButton == mRightTabButton)
					{
						// Scrolls the tab window one step right; UpdateTabs then caps the offset
						// at mTabs.Count - mTabWidgets.Count.
						if (mTabOffset < mTabs.Count - mTabWidgets.Count+1)
						{
							++mTabOffset;
							UpdateTabs();
						}
					}
					break;

				default:
					break;
			}
		}

		/// handles edit event
		protected bool OnEditEvent(EditWidget theEdit, EditEvent theEvent, object theParam)
		{
			// Only the bound edit line is handled, and every path returns true.
			if (theEdit != mEdit) 
			{ 
				return true;
			}
			if (theEvent == EditEvent.Key)
			{
				// For key events the parameter is the key code boxed as an int.
				UnityEngine.KeyCode keyCode = (UnityEngine.KeyCode)(int)theParam;
				if (keyCode == UnityEngine.KeyCode.Return || keyCode == UnityEngine.KeyCode.KeypadEnter)
				{
                    // Enter while hidden opens the big view directly, without moving the hide
                    // panel.
                    if (isHidden)
                    {
                        mSmallChatWidget.Visible = false;
                        mBigChatWidget.Visible = true;
                        HideButton.Checked = false;
                        HideButton.Active = false;
                        isHidden = false;
                    }
                    if (mActiveTab!= null && mActiveTab.ActiveChannelId < 0 && mActiveTab.ChannelCount > 0)
                    {
                        mActiveTab.ActiveChannelId = mActiveTab.ChannelIds[mActiveTab.ChannelCount - 1]; 
                    }
					// Text that is only whitespace is neither sent nor buffered, but the edit line
					// is still cleared below.
					string text = mEdit.Text.Trim();
					if (text.Length > 0)
					{
						// The item is shown locally only when a listener sets handled to true; the
						// untrimmed text is both passed on and shown.
						if (mActiveTab != null && mActiveTab.ActiveChannelId >= 0)
						{
							bool handled = false;
							if (mListener != null)
							{
								mListener(this, ChatEvent.AddItem, mEdit.Text, ref handled);
							}
							if (handled)
							{
								AddItem(mActiveTab.ActiveChannelId, mEdit.Text);
							}
						}
						
						// Commands: "/addtab text tooltip id", "/removetab id", "/channel id
						// color". A command with a non-numeric id is ignored.
						if (mEdit.Text.StartsWith("/"))
						{
							// Splits on single separators, so repeated spaces give empty
							// arguments. Example: "/addtab News Latest 5" adds a tab with text
							// News and tooltip Latest for channel 5.
							string[] args = mEdit.Text.Split(new char[] { ' ', '\n', '\t' });
							string cmd = args[0].Substring(1);
							uint channelId;
							
							if (cmd == "addtab" && args.Length >= 4 && uint.TryParse(args[3], out channelId))
							{
								AddTab(args[1], args[2], channelId);
							}
							if (cmd == "removetab" && args.Length >= 2 && uint.TryParse(args[1], out channelId))
							{
								RemoveTab(channelId);
							}
							if (cmd == "channel" && args.Length >= 3 && uint.TryParse(args[1], out channelId))
							{
								ChatChannel channel = GetChannel(channelId);
								if (channel != null)
								{
									channel.Color = Common.Convert.ToColor(args[2]);
									InvalidateLog();
								}
							}
						}
						
						// Keeps at most the 20 newest lines, dropping the oldest. An index of -1
						// means no line is being recalled.
						mBuffer.Enqueue(mEdit.Text);
						if (mBuffer.Count > 20)
						{
							mBuffer.Dequeue();
						}
						mBufferIndex = -1;
					}
					mEdit.Text=string.Empty;
				}
				
				// Recall with the Up key works only in debug builds, while Down is always handled.
				if (UnityEngine.Debug.isDebugBuild)
				{
					if (keyCode == UnityEngine.KeyCode.UpArrow)
					{
						// Index 0 is the newest line: the enumerator skips Count - index - 1
						// entries from the oldest. Example: with 3 lines, the first Up gives index
						// 0, skips 2 and shows the newest.
						if (mBufferIndex < mBuffer.Count - 1)
						{
							++mBufferIndex;
							int q = mBuffer.Count - mBufferIndex - 1;
							Queue<string>.Enumerator e = mBuffer.GetEnumerator();
							e.MoveNext();
							for (int i = 0; i < q; ++i)
							{
								e.MoveNext();
							}
							mEdit.Text=e.Current;
						}
					}
				}
				if (keyCode == UnityEngine.KeyCode.DownArrow)
				{
					// Down moves toward newer lines and stops at index 0, the newest; it never
					// clears the field.
					if (mBufferIndex > 0)
					{
						--mBufferIndex;
						int q = mBuffer.Count - mBufferIndex - 1;
						Queue<string>.Enumerator e = mBuffer.GetEnumerator();
						e.MoveNext();
						for (int i = 0; i < q; ++i)
						{
							e.MoveNext();
						}
						mEdit.Text=e.Current;
					}
				}
			}
			return true;
		}

		/// handles checkbox event
		public void OnCheckboxEvent(CheckboxWidget theButton, CheckboxEvent theEvent)
		{
			switch (theEvent)
			{
				case CheckboxEvent.Changed:
					// The checkbox's list index is taken as the channel id. Toggling adds or
					// removes that channel on the active tab and makes it the tab's active
					// channel.
					if (theButton.Name.StartsWith("channel"))
					{
						if (mActiveTab != null)
						{
							uint channelId = (uint)mChannelWidgets.IndexOf(theButton);
							if (channelId != ChatChannel.InvalidId)
							{
								if (theButton.Checked)
								{
									mActiveTab.AddChannel(channelId);
								}
								else
								{
									mActiveTab.RemoveChannel(channelId);
								}
								mActiveTab.ActiveChannelId = channelId;
								UpdateChannelWidgets();
								InvalidateLog();
							}
							else
							{
								break;
							}
						}
						else
						{
							break;
						}
					}
                    // Changing the hide checkbox runs ToggleHide.
                    if (theButton.Name == "hide")
                    {
                        ToggleHide();
                    }
					break;

				default:
					break;
			}
		}

        void ToggleHide()
        {
            // ActualTranslocate starts the move, and the button then follows the panel's resulting
            // state, with a move in progress counting as its target.
            if (_hidePanel != null)
            {
                _hidePanel.ActualTranslocate();
                _bTranslocate = true;
                switch (_hidePanel.State)
                {
                    case TranslocateStates.Hided:
                    case TranslocateStates.Hiding:
                        HideButton.Checked = true;
                        break;
                    case TranslocateStates.Showed:
                    case TranslocateStates.Showing:
                        HideButton.Checked = false;
                        break;
                }
            }
            // Without a hide panel, the view simply follows the button's current checked state.
            if (HideButton.Checked)
            {
                mSmallChatWidget.Visible = true;
                mBigChatWidget.Visible = false;
                isHidden = true;
            }
            else
            {
                mSmallChatWidget.Visible = false;
                mBigChatWidget.Visible = true;
                // Opening the big view clears the button's Active mark, which the AddItem
                // overloads set while the chat is hidden.
                HideButton.Active = false;
                isHidden = false;
            }
        }

        public void Show(bool theShow)
        {
            // Toggles only when the current state differs from the request: Show(true) while
            // hidden opens the view, and Show(false) while shown hides it.
            if (isHidden == theShow)
            {
                ToggleHide();
            }
        }

        private ChatTab ShowHiddenTab(uint theChannelId)
        {
            // Matches hidden tabs by active channel id. A found tab moves back to the visible
            // list, is selected, and the network chat client, when present, is told it is no
            // longer hidden. Returns null when no hidden tab matches.
            ChatTab tab = mHideTabs.Find((ChatTab theTab) => { return theTab.ActiveChannelId == theChannelId; });
            if (tab != null)
            {
                mTabs.Add(tab);
                mHideTabs.Remove(tab);

                UpdateTabs();
                SelectTab(theChannelId);

                // Done after SelectTab, because UpdateTabs is what binds tab.Widget, which is used
                // here to fit the text.
                string showStr = Helper.getEllipsisWidgetText((RichTextWidget)tab.Widget, tab.Text, false, 0, 22);
                tab.Text = showStr;

                var client = GameCore.getNetworkClient();
                if(client != null)
                {
                    client.chatClient.setHiddenTab(theChannelId, false);
                }
            }
            return tab;
        }

		/// adds chat item
        public void AddItemChatLog(uint theChannelId, string theText, string theNick, string theChevron, int? thePlayerId, ulong? heroId)
        {
            ChatChannel channel = GetChannel(theChannelId);
            // A missing player id becomes -1 and a missing hero id becomes uint.MaxValue.
            ChatItem item = channel.EnqueueItem(theText, theNick, theChevron, thePlayerId.HasValue ? thePlayerId.Value : -1, heroId.HasValue ? heroId.Value : uint.MaxValue);
            mItems.Add(item);
            // Trims only this channel's oldest items and removes them from the shared list too.
            // Example: with a history length of 64, a 65th item drops one.
            while (channel.ItemCount > mChannelHistoryLength)
            {
                mItems.Remove(channel.DequeueItem());
            }
            InvalidateLog();
        }

        public void AddItem(uint theChannelId, string theText,string theNick, string theChevron, int? thePlayerId, ulong? heroId)
		{
            // A new item first brings back a hidden tab, and a non-active tab for the channel
            // starts its animation.
            ShowHiddenTab(theChannelId);
			
			ChatTab tab = GetTab(theChannelId);
            if (tab != null && tab != mActiveTab)
			{
				tab.AnimationEnabled = true;
			}

            AddItemChatLog(theChannelId,theText,theNick,theChevron,thePlayerId,heroId);

            // While hidden, the hide button is set Active; ToggleHide and the Enter key clear it
            // when the big view opens.
            if (isHidden)
			{
				HideButton.Active = true;
			}

			UpdateTabs();
		}

		/// adds simple item
		public void AddItem(uint theChannelId, string theText)
        {
            AddItem(theChannelId, theText, string.Empty, string.Empty, null, null);
		}

        public void AddHistoryItem(uint theChannelId, string theText)
        {
            AddHistoryItem(theChannelId, theText, string.Empty, string.Empty, null, null);
        }
        /// <summary>
        /// History items restore a hidden tab and enter the log, but skip the tab animation, the
        /// hide-button mark and UpdateTabs.
        /// </summary>
        public void AddHistoryItem(uint theChannelId, string theText, string theNick, string theChevron, int? thePlayerId, ulong? heroId)
        {
            ShowHiddenTab(theChannelId);
            AddItemChatLog( theChannelId, theText, theNick, theChevron, thePlayerId, heroId);
        }
		/// adds item
		public void AddItem(uint theChannelId, string theText, bool theAddTime)
		{
            ShowHiddenTab(theChannelId);


            ChatTab tab = GetTab(theChannelId);
            if (tab != null && tab != mActiveTab)
			{
				tab.AnimationEnabled = true;
			}

			// Prefixes the local time as two-digit hours and minutes. Example: 9:05 turns "hi"
			// into "09:05 hi".
			theText = string.Format("{0:00}:{1:00} {2}", System.DateTime.Now.Hour, System.DateTime.Now.Minute, theText);
            AddItemChatLog(theChannelId, theText, string.Empty, string.Empty, null, null);

            if (isHidden)
			{
				HideButton.Active = true;
			}
			UpdateTabs();
		}


		/// removes all items
		public void RemoveAllItems()
		{
			// Channels are dropped as well, so GetChannel creates fresh empty ones later; tabs are
			// left untouched.
			mItems.Clear();
			mChannels.Clear();
			InvalidateLog();
		}

		/// updates log
		public void UpdateLog()
		{
            List<ChatItem> haveAdded = new List<ChatItem>();
            // Switching tabs discards every message widget. On the same tab, widgets whose item is
            // still in mItems are kept and the rest are removed, so only new items get new
            // widgets.
            if (mLastUpdatedActiveTab != mActiveTab)
            {
                mPanel.RemoveAllChilds();
            }
            else
            {
                mPanel.RemoveChilds((Widget widget) =>
                    {
                        ChatMessageWidget child = widget as ChatMessageWidget;
                        if (child != null && child.ChatItem != null && mItems.Contains(child.ChatItem))
                        {
                            haveAdded.Add(child.ChatItem);
                            return false;
                        }

                        return true;
                    }, false);
            }

            // Items are walked in mItems order, so new widgets are appended after the kept ones
            // and stacked by the panel's updateChildPositions.
            foreach (ChatItem item in mItems)
            {
                // With no active tab, no item is shown.
                if (mActiveTab == null || !mActiveTab.ContainChannel(item.ChannelId))
                {
                    continue;
                }

                ChatChannel channel = GetChannel(item.ChannelId);
                if (channel != null && !haveAdded.Contains(item))
                {
                    ChatMessageWidget msgWidget = new ChatMessageWidget(item);
                    mPanel.AddChild(msgWidget);
                }
            }
            mLastUpdatedActiveTab = mActiveTab;
		}

		/// adds tab
		public void AddTabByIds(string theTextId, string theToolTipTextId, uint theChannelId)
		{
			// Text and tooltip are given as ids, and the tab's close button is hidden.
			ChatTab tab = new ChatTab();
			tab.AddChannel(theChannelId);
			tab.TextId = theTextId;
			tab.ToolTipTextId = theToolTipTextId;
            tab.HideEnabled = false;
			mTabs.Add(tab);
			UpdateTabs();	
			this.SelectTab(theChannelId);
		}

		/// adds tab
		public void AddTab(string theText, string theToolTipText, uint theChannelId)
		{
			// A closable tab. Its text is shortened after SelectTab, once UpdateTabs has bound the
			// tab to a widget.
			ChatTab tab = new ChatTab();
			tab.AddChannel(theChannelId);
            tab.HideEnabled = true;
			mTabs.Add(tab);
			UpdateTabs();
			this.SelectTab(theChannelId);
			tab.ToolTipText = theToolTipText;
            string showStr = Helper.getEllipsisWidgetText((RichTextWidget)tab.Widget, theText, false, 0, 22);
			tab.Text=showStr;
		}

		/// adds tab
		public void AddHiddenTab(string theText, string theToolTipText, uint theChannelId)
		{
			// Goes straight into the hidden list; no widget is updated and nothing is selected.
			ChatTab tab = new ChatTab();
			tab.AddChannel(theChannelId);
            tab.HideEnabled = true;
			mHideTabs.Add(tab);
			tab.ToolTipText = theToolTipText;
			tab.Text=theText;
		}

		/// removes tab with specified channel
		public bool RemoveTab(uint theChannelId)
		{
			// Visible tabs are searched first, then hidden ones; returns false only when neither
			// list holds the channel. Removing a hidden tab needs no UpdateTabs.
			ChatTab tab = GetTab(theChannelId);
            if (tab == null)
            {
               tab = mHideTabs.Find((ChatTab theTab) => { return theTab.ActiveChannelId == theChannelId; });
               if (tab == null)
                    return false;
               mHideTabs.Remove(tab);
               return true;
            }
            mTabs.Remove(tab);
			// Clearing the active tab lets UpdateTabs choose the first tab in the visible window.
			if (tab == mActiveTab)
			{
				mActiveTab = null;
			}
			UpdateTabs();
			return true;
		}

        void HideTab(uint theChannelId)
        {
            // Unlike RemoveTab, the tab is kept in mHideTabs, and the network chat client is told
            // it is hidden.
            ChatTab tab = GetTab(theChannelId);
            if (tab == null)
                return;
            mHideTabs.Add(tab);
            mTabs.Remove(tab);
            if (tab == mActiveTab)
            {
                mActiveTab = null;
            }
            UpdateTabs();

            var client = GameCore.getNetworkClient();
            if (client != null)
            {
                client.chatClient.setHiddenTab(theChannelId, true);
            }

            InvalidateLog();
        }

		/// returns index of tab with specified id
		public ChatTab GetTab(uint theChannelId)
		{
			// Matches on a tab's active channel, not on every channel the tab contains.
			return mTabs.Find((ChatTab theTab)=>{ return (theTab.ActiveChannelId == theChannelId); });
		}

		/// removes all tabs
		public void RemoveAllTabs() 
		{
			// Hidden tabs are kept.
			mTabs.Clear();
			UpdateTabs();
			mActiveTab = null;
		}
		
		/// selects tab with specified id and makes it current (active)
		public bool SelectTab(uint theChannelId)
		{
            // A hidden tab for the channel is restored first, so hidden tabs can be selected too.
            ShowHiddenTab(theChannelId);
			
			int index = mTabs.FindIndex((ChatTab theTab)=>{ return (theTab.ActiveChannelId == theChannelId); });
			if (index < 0)
			{
				return false;
			}
			ChatTab tab = mTabs[index];
			tab.AnimationEnabled = false;
			mActiveTab = tab;			
			// Scrolls just enough to bring the tab into view. Example: 3 tab widgets, offset 0 and
			// index 5 give min(max(0, 3), 5) = 3, so the widgets show tabs 3 to 5.
			mTabOffset = System.Math.Min(System.Math.Max(mTabOffset, index - mTabWidgets.Count + 1), index);
			UpdateTabs();
			InvalidateLog();
			return true;
		}

		/// updates all tab widgets
		public void UpdateTabs()
		{
			// The offset is capped at mTabs.Count - mTabWidgets.Count when that value is not
			// negative, then raised to at least 0.
			int maxOffset = mTabs.Count - mTabWidgets.Count;
			if (maxOffset >= 0)
			{
				if (mTabOffset > maxOffset)
				{
					mTabOffset = maxOffset;
				}
			}
			if (mTabOffset < 0)
			{
				mTabOffset = 0;
			}
			
			int count = mTabs.Count;
			for (int i = 0; i < count; ++i)
			{
				// Every tab is unbound first; only the tabs in the visible window get a widget
				// back below.
				mTabs[i].Widget = null;
			}

			count = mTabWidgets.Count;
			for (int i = 0; i < count; ++i)
			{
				TabWidget widget = mTabWidgets[i];
				int j = i + mTabOffset;
				if (j < mTabs.Count)
				{
					ChatTab tab = mTabs[j];
					// With no active tab, the first tab shown in the window becomes active.
					if (mActiveTab == null)
					{
						mActiveTab = tab;					
					}
					widget.Visible = true;
					widget.Pressed = (tab == mActiveTab);
					if (mActiveTab == tab)
					{
						widget.TextColor = widget.ActiveColor;
					}
					else
					{
						widget.TextColor = widget.NonActiveColor;
					}
					widget.Animated = tab.AnimationEnabled;
					// Both this Tag and the close button's Tag carry the channel id that
					// OnButtonEvent reads back.
					widget.Tag = tab.ActiveChannelId;
					widget.Text = tab.Text;
					widget.ToolTip.Text = tab.ToolTipText;
					widget.CloseButton.Tag = tab.ActiveChannelId;
					widget.CloseButton.Visible = tab.HideEnabled;
					tab.Widget = widget;
				}
				else
				{
					// Unused widgets are hidden and get a null Tag, so clicks on them are ignored.
					widget.Visible = false;
					widget.Tag = null;
				}
			}
			UpdateChannelWidgets();
			UpdateTabScrollButton();
		}

		/// updates tab scroll button visibility
		public void UpdateTabScrollButton()
		{
            // Both arrows appear only when there are more tabs than tab widgets.
            mRightTabButton.Visible = mLeftTabButton.Visible = mTabs.Count - mTabWidgets.Count > 0;
			mLeftTabButton.Enabled = mTabOffset > 0;
			mRightTabButton.Enabled = mTabOffset < mTabs.Count - mTabWidgets.Count;
		}

		/// updates all channels widgets
		public void UpdateChannelWidgets()
		{
			int count = mChannelWidgets.Count;
			for (int i = 0; i < count; ++i)
			{
				CheckboxWidget widget = mChannelWidgets[i];
				// Checkbox i is checked when the active tab contains channel i.
				widget.Checked = (mActiveTab != null && mActiveTab.ContainChannel((uint)i));
			}
		}

		/// returns chat at with specified id if it exists or creates new chat item
		public ChatChannel GetChannel(uint theId)
		{
			// Never returns null: an unknown id creates and stores a new channel.
			ChatChannel channel = null;
			if (mChannels.TryGetValue(theId, out channel))
			{
				return channel;
			}
			channel = new ChatChannel(theId);
			mChannels.Add(theId, channel);
			return channel;
		}

		public void SetFocus()
		{
            // When hidden, the view is opened first; while it is hiding, focus is refused.
            if (_hidePanel.State == TranslocateStates.Hided)
            {
                ToggleHide();
            }
            else if(_hidePanel.State == TranslocateStates.Hiding)
            {
                return;
            }
			Manager.Singleton.SetFocus(mEdit);
		}
		
		public void OnPanelEvent(PanelWidget theWidget, PanelEvent theEvent, object theParam)
		{
			// Only key presses that carry a key-code parameter are acted on.
			if (theWidget == null)
				return;
			if (theParam == null)
				return;
			switch (theEvent)
			{
				case PanelEvent.KeyPressed:
				{
					KeyPress((UnityEngine.KeyCode)(int)theParam);
					break;
				}
				default:
					break;
			}
		}

		public override void KeyPress (UnityEngine.KeyCode keyCode)
		{
			// Enter on the panel moves focus to the edit line through SetFocus.
			if (keyCode == UnityEngine.KeyCode.Return || keyCode == UnityEngine.KeyCode.KeypadEnter)
			{
				SetFocus();
			}
		}

        public bool HitCheckEx(Vector thePos)
        {
            bool bRet = false;
            // True when any mouse-visible child's world rect passes Contains10 for the point and
            // neither that child nor any of its ancestors is hidden.
            ForEachChild(true, (Widget w) =>
            {
                if (w.MouseVisible)
                {
                    if (w.WorldRect.Contains10(thePos))
                    {
                        Widget p = w;
                        while (p != null)
                        {
                            if (!p.Visible)
                            {
                                break;
                            }
                            p = p.Parent;
                        }
                        if (p == null)
                        {
                            bRet = true;
                        }
                    }
                }
            });
            return bRet;
        }
    }
}
