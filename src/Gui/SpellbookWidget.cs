/*
 * Builds a paged spellbook view from the session's scroll items and keeps a row-limited hot-spell
 * panel in step with the player's data and the server. OnBindWidget picks up child widgets by name
 * and places them in fixed-size slot lists that Reset pre-fills with nulls, so Reset must run
 * before binding. Init and updateItems turn each visible scroll into a ScrollDataInfo, sort the
 * scrolls by spellbook position and append them to SpellbookPage objects of up to 16 entries.
 * _showSpellbookPage then copies one page into the slot widgets and stores that page number in the
 * session for its category. Clicking a spellbook scroll puts it into the first free unlocked hot
 * slot, or takes it out if it is already there, and each change goes to the server before the page
 * is redrawn.
 */
using System.Collections.Generic;

namespace Gui 
{
	public class SpellbookWidget : CustomWidget, IDragDropScroll
	{
		public const string TypeName = "SpellbookWidget";

		public const string ITEMS_FOLDER = "items/";
		
		private const string PAGE_BTN_ALL = "allScrollsBtn";
		private const string PAGE_BTN_ORDER = "orderScrollsBtn";
		private const string PAGE_BTN_DISTORTION = "distortionScrollsBtn";
		private const string PAGE_BTN_CHAOS = "chaosScrollsBtn";
		
		private const string PREIV_PAGE_BUTTON = "preivPageBtn";
		private const string NEXT_PAGE_BUTTON = "nextPageBtn";

		public const string QUICK_SCROLL_PREFIX = "quickScroll";

		public const string QUICK_SCROLL_PANEL_PREFIX = "hotscrollsPanel";

		/// <summary>
		/// Number of slot widgets on a page and the count at which a page is full; the slots bind
		/// as scrollSlot0 to scrollSlot15.
		/// </summary>
		private const int MAX_SLOTS_PER_PAGE_COUNT = 16;
		
		/// <summary>
		/// Hot slots bind as quickScroll0 to quickScroll11, and each hot slot widget is given a
		/// one-based slotIndex.
		/// </summary>
		private const int QUICK_SCROLLS_COUNT = 12;

		private static Common.Logger.Logger _log = Common.Logger.Logger.get( typeof(SpellbookWidget) );
		
		public RPG.SpellbookCategory activeCategory
		{
			get { return _activeCategory; }
		}
		
		public const RPG.SpellbookCategory DEFAULT_SCROLL_CATEGORY = RPG.SpellbookCategory.All;

		/// <summary>
		/// Holds the pages of every category; a page is identified by its category and zero-based
		/// pageNumber, not by its position in this list.
		/// </summary>
		private List<SpellbookPage> _pages = new List<SpellbookPage>();
		
		/// <summary>
		/// Slot widgets indexed by their position on a page; an entry stays null until a child with
		/// the matching name binds.
		/// </summary>
		private List<SpellbookScrollWidget> _spellbookItems = new List<SpellbookScrollWidget>( MAX_SLOTS_PER_PAGE_COUNT );
		public List<SpellbookScrollWidget> spellbookItems { get { return _spellbookItems; } }
		private List<SpellbookQuickScrollWidget> _quickScrolls = new List<SpellbookQuickScrollWidget>( QUICK_SCROLLS_COUNT );
		/// <summary>
		/// Panels are appended as they bind, so their number isn't fixed; the capacity is only a
		/// starting size.
		/// </summary>
		private List<ImageWidget> _quickScrollPanels = new List<ImageWidget>(MAX_SLOTS_PER_PAGE_COUNT);
		
		/// <summary>
		/// One entry per bound category button, used to keep the active category's button pressed
		/// and the others released.
		/// </summary>
		private List<CategoryButton> _categoryButtons = new List<CategoryButton>(4);
		
		private SpellbookPage _currentPage;
		
		private RPG.SpellbookCategory _activeCategory = RPG.SpellbookCategory.All;
		
		private ButtonWidget _btnPreivPage;
		private ButtonWidget _btnNextPage;
		
		[Widget.BindWidget( "spellInfoTitle" )]
		protected RichTextWidget _spellInfoTitle;
		
		[Widget.BindWidget( "spellInfoContent" )]
		protected RichTextWidget _spellInfoContent;
		
		/// <summary>
		/// startDragging stores an element here only when none is stored, so a second drag is
		/// refused until onDragResult clears it.
		/// </summary>
		private IDragOnSpellbook _dragScroll;

		public SpellbookWidget()
		{
			// Reset runs here only when the object is exactly a SpellbookWidget, not a derived
			// type.
			if ( GetType() == typeof(SpellbookWidget) )
				Reset();
		}
		
		/// <summary>
		/// Each call appends nulls, so the lists hold the expected 16 and 12 entries only if Reset
		/// runs once; OnBindWidget fills them by index.
		/// </summary>
		public override void Reset ()
		{
			for (int i = 0; i < MAX_SLOTS_PER_PAGE_COUNT; ++i)
				_spellbookItems.Add(null);
			
			for (int i = 0; i < QUICK_SCROLLS_COUNT; ++i)
				_quickScrolls.Add(null);
			
			base.Reset();
		}
		
		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
			
			// Reset DML
			DragManager.Singleton.Listener = OnDragManagerEvent;
			
			// Id 0 shows item 0's text if the collection has defaults for it, otherwise the
			// default title with empty content.
			_updateSpellInfo(0);
		}
		
		public override void OnRemovedFromParent()
		{
			base.OnRemovedFromParent();
			
			// Clear DML
			DragManager.Singleton.Listener = null;
		}
		
		/// <summary>
		/// _clear has an empty body, so existing pages stay; updateItems is the path that drops the
		/// All pages before rebuilding.
		/// </summary>
		public void Init()
		{
			_clear();
			_populateSpellbook();
		}
		
		protected void _clear()
		{
		}
		
		
		/// <summary>
		/// Returns without changes when there is no session, player data or spellbook. A scroll the
		/// spellbook knows uses that record; any other scroll gets a new description with a zero
		/// count, so it still gets a place on a page.
		/// </summary>
		protected void _populateSpellbook()
		{
			var session = GameCore.getSession();
			if ( session == null )
				return;
			
			var playerData = session.playerData;
			if ( playerData == null || playerData.description == null || playerData.description.spellbook == null )
				return;
			
			List<ScrollDataInfo> scrollDatas = new List<ScrollDataInfo>( session.scrollItems.Count );
			foreach ( var itemDesc in session.scrollItems )
			{
				var spellbookScrollDesc = playerData.description.spellbook.findScroll(itemDesc.uid);
				
				ScrollDataInfo scrollData = null;
				
				if ( spellbookScrollDesc != null )
				{
					scrollData = new ScrollDataInfo( spellbookScrollDesc );
				}
				else
				{
					spellbookScrollDesc = new SharedTypes.InventoryItemDescription( itemDesc.uid, 0ul );
					scrollData = new ScrollDataInfo( spellbookScrollDesc );
				}
				
				// Scrolls with no ability, or whose category is Hide, are left off every page.
				if ( scrollData != null && scrollData.ability != null && scrollData.ability.spellbookCategory != RPG.SpellbookCategory.Hide )
				{
					scrollDatas.Add( scrollData );
				}
			}
			
			// Ascending by the ability's spellbookPosition; List.Sort is not stable, so scrolls
			// with equal positions can come out in any order.
			scrollDatas.Sort( delegate (ScrollDataInfo lhs, ScrollDataInfo rhs) { return lhs.ability.spellbookPosition.CompareTo(rhs.ability.spellbookPosition); } );
			
			// Every scroll is added, 16 a page. A scroll whose slot widget on its page failed to
			// bind is logged and skipped.
			for ( int i = 0; i < scrollDatas.Count; ++i )
			{
				// i % 16 is the slot this scroll will take on its page; for example, scroll index
				// 17 checks slot 1, the second place on the second page.
				SpellbookScrollWidget scrollWidget = _spellbookItems[i % MAX_SLOTS_PER_PAGE_COUNT];
				
				if ( scrollWidget != null )
				{
					var scrollData = scrollDatas[i];
					
					// Every scroll is filed under All; no other category gets pages here, so
					// selecting another category finds no page and leaves the slots empty.
					_addScrollToSpellbookPage( scrollData, RPG.SpellbookCategory.All );
				}
				else
				{
					_log.Warn( "Spellbook slot {0} is null", i );
				}
			}
			
			// true loads each hot slot's scroll from the saved hotSpells list.
			_showQuickScrolls( true );
			_showSpellbookPage(RPG.SpellbookCategory.All);
		}
		
		/// <summary>
		/// Shows only the panels for the current row count and hides the hot slots in rows above
		/// it; visible slots at or past hotSpellsSlots show a lock. With usePersistentData false,
		/// only visibility and locks are refreshed and the widgets keep their scroll ids. Slot
		/// visibility is left unchanged when hotSpells is null.
		/// </summary>
		private void _showQuickScrolls(bool usePersistentData)
		{
			Logic.LogicSession session = GameCore.getSession();
			
			if (session == null)
				return;
			
			Logic.PlayerPersistentData playerData = session.playerData;
			if (playerData == null || playerData.description == null)
				return;
			
			foreach (var panel in _quickScrollPanels)
			{
				// With 2 rows the prefix is hotscrollsPanel2R; the trailing R keeps
				// hotscrollsPanel1R from matching names such as hotscrollsPanel10R.
				var prefix = SpellbookWidget.QUICK_SCROLL_PANEL_PREFIX + playerData.description.hotSpellsRows + "R";
				panel.Visible = panel.Name.StartsWith(prefix);
			}
			
			SharedTypes.HotSpells hotSpells = playerData.description.hotSpells;
			if (hotSpells != null)
			{
				for (int i = 0; i < _quickScrolls.Count; ++i)
				{
					SpellbookQuickScrollWidget scrollWidget = _quickScrolls[i];
					
					if (scrollWidget != null)
					{
						var scrollRow = SpellbookQuickScrollWidget.getScrollRow(i);
						
						// A slot stays visible while its row number is at most hotSpellsRows.
						if (scrollRow > playerData.description.hotSpellsRows)
						{
							scrollWidget.Visible = false;
							continue;
						}
						
						scrollWidget.Visible = true;
						// With 8 unlocked slots, for example, indexes 8 to 11 show the lock.
						scrollWidget.showLockImage(playerData.description.hotSpellsSlots <= i);
						// The bound check covers a saved list shorter than the 12 widgets; a
						// widget with no saved entry keeps its current scroll.
						if (usePersistentData && i < hotSpells.scrolls.Count)
							scrollWidget.setScroll(hotSpells.scrolls[i], false);
					}
				}
			}
		}
		
		/// <summary>
		/// Appends to the highest-numbered page of the category. If the category has no page yet,
		/// page 0 is created; if the last page already holds 16, a page numbered one higher is
		/// created. For example, the 33rd scroll finds page 1 full and opens page 2.
		/// </summary>
		private void _addScrollToSpellbookPage(ScrollDataInfo scrollInfo, RPG.SpellbookCategory scrollCategory)
		{
			SpellbookPage scrollPage = _getLastPage(scrollCategory);
			
			if (scrollPage == null)
			{
				scrollPage = new SpellbookPage(scrollCategory, 0);
				
				_pages.Add(scrollPage);
			}
			else if (scrollPage.pageScrolls.Count >= SpellbookWidget.MAX_SLOTS_PER_PAGE_COUNT)
			{
				scrollPage = new SpellbookPage(scrollCategory, scrollPage.pageNumber + 1);
				
				_pages.Add(scrollPage);
			}
			
			scrollPage.pageScrolls.Add(scrollInfo);
		}
		
		/// <summary>
		/// Reopens a category at the page last shown for it in this session, or at page 0.
		/// </summary>
		private void _showSpellbookPage(RPG.SpellbookCategory scrollCategory)
		{
			var pageNumber = _getPageNumberOnCategoryOpen(scrollCategory);
			_showSpellbookPage(scrollCategory, pageNumber);
		}
		
		/// <summary>
		/// The requested number is stored as the category's recent page before the code checks that
		/// the page exists. If it doesn't exist, the view falls back to page 0 of the category, or
		/// to an empty view when the category has no pages.
		/// </summary>
		private void _showSpellbookPage(RPG.SpellbookCategory category, int pageNumber)
		{
			_activeCategory = category;
			
			var session = GameCore.getSession();
			
			if (session.spellbookRecentlyOpenPages.ContainsKey(_activeCategory))
			{
				session.spellbookRecentlyOpenPages[_activeCategory] = pageNumber;
			}
			else
			{
				session.spellbookRecentlyOpenPages.Add(_activeCategory, pageNumber);
			}
			
			SpellbookPage scrollPage = _findPage(_activeCategory, pageNumber);
			
			if (scrollPage == null)
			{
				// try get first page
				scrollPage = _findPage( _activeCategory, 0 );
			}
			
			_showSpellbookPage(scrollPage);

            foreach (var catBtn in _categoryButtons)
            {
                if (catBtn.categoty == _activeCategory)
                {
                    catBtn.button.Pressed = true;
                }
                else if (catBtn.button.Pressed)
                {
                    catBtn.button.Pressed = false;
                }
            }
		}
		
		/// <summary>
		/// Maps the active category to a text id for the form title; a category not listed, such as
		/// Hide, passes null.
		/// </summary>
		public void setFormTitle()
		{
			string spellbookHint = null;
			
			switch ( _activeCategory )
			{
				case RPG.SpellbookCategory.All :
						spellbookHint = "SpellbookCategoryAll";
					break;
				case RPG.SpellbookCategory.Order :
					 	spellbookHint = "SpellbookCategoryBuff";
					break;
				case RPG.SpellbookCategory.Distortion :
					 	spellbookHint = "SpellbookCategoryDamage";
					break;
				case RPG.SpellbookCategory.Chaos :
				 		spellbookHint = "SpellbookCategoryDebuff";
					break;
				case RPG.SpellbookCategory.FreqUsed :
						spellbookHint = "SpellbookCategoryFreqUsed";
					break;
			}
			
			SpellbookForm.setFormTitle( spellbookHint );
		}
		
		/// <summary>
		/// Clears every bound slot and hides both page buttons first, so a null page leaves an
		/// empty view with no navigation. Previous shows for any page above 0, and next shows only
		/// when page+1 exists in the same category.
		/// </summary>
		private void _showSpellbookPage(SpellbookPage sp)
		{
			foreach ( SpellbookScrollWidget widgetIn in _spellbookItems )
			{
				if ( widgetIn != null )
				{
					widgetIn.clear();
				}
			}
			
			if ( _btnPreivPage != null )
				_btnPreivPage.Visible = false;
			
			if ( _btnNextPage != null )
				_btnNextPage.Visible = false;
			
			_currentPage = sp;
			
			if ( sp == null ) return;
			
			if ( _btnPreivPage != null && sp.pageNumber > 0 )
				_btnPreivPage.Visible = true;
			
			if ( _btnNextPage != null && _findPage(sp.scrollCategory, sp.pageNumber + 1) != null )
				_btnNextPage.Visible = true;
			
			for ( int i = 0; i < _spellbookItems.Count; ++i )
			{
				if ( i >= sp.pageScrolls.Count )
					break;
				
				SpellbookScrollWidget widgetIn = _spellbookItems[i];
				// The selection flag is refreshed from the hot slots before the slot widget
				// receives the entry.
				sp.pageScrolls[i].isScrollSelected = isScrollSelected(sp.pageScrolls[i].itemDesc.baseItemId);
				widgetIn.scrollDataInfo = sp.pageScrolls[i];
			}
		}

		public override string GetTypeName()
		{
			return TypeName;
		}
		
		/// <summary>
		/// Every bound button gets OnButtonEvent as its listener, and then the child's name decides
		/// its role. The else-if chain gives each child a single role. A slot or hot-slot child
		/// fills only a null entry whose index matches its exact name, so a second child with the
		/// same name is ignored.
		/// </summary>
		public override void OnBindWidget(Widget theChild)
		{
			base.OnBindWidget(theChild);
			
			
			if ( theChild is ButtonWidget )
				(theChild as ButtonWidget).Listener += OnButtonEvent;
			
			
			if ( theChild.Name.StartsWith("scrollSlot") )
			{
				for ( int i = 0; i < _spellbookItems.Count; ++i )
				{
					if ( _spellbookItems[i] == null && theChild.Name == "scrollSlot" + i )
					{
						_spellbookItems[i] = theChild as SpellbookScrollWidget;
						_spellbookItems[i].setOwner(this);
						break;
					}
				}
			}
			
			else if ( theChild.Name.StartsWith(QUICK_SCROLL_PREFIX) )
			{
				for ( int i = 0; i < _quickScrolls.Count; ++i )
				{
					if ( _quickScrolls[i] == null && theChild.Name == QUICK_SCROLL_PREFIX + i )
					{
						_quickScrolls[i] = theChild as SpellbookQuickScrollWidget;
						_quickScrolls[i].setOwner(this);
						// One-based: quickScroll0 gets slotIndex 1.
						_quickScrolls[i].slotIndex = i + 1;
						break;
					}
				}
			}
			
			else if (theChild.Name.StartsWith(QUICK_SCROLL_PANEL_PREFIX))
			{
				var widget = theChild as ImageWidget;
				
				if (widget != null)
				{
					_quickScrollPanels.Add(widget);
				}
			}
			
			else if ( PREIV_PAGE_BUTTON == theChild.Name )
			{
				_btnPreivPage = theChild as ButtonWidget;
			}
			else if ( NEXT_PAGE_BUTTON == theChild.Name )
			{
				_btnNextPage = theChild as ButtonWidget;
			}
			
			else if ( theChild is ButtonWidget )
			{
				var button = (ButtonWidget)theChild;
				
				if (PAGE_BTN_ALL == theChild.Name)
				{
					_categoryButtons.Add(new CategoryButton(button, RPG.SpellbookCategory.All));
				}
				else if (PAGE_BTN_ORDER == theChild.Name)
				{
					_categoryButtons.Add(new CategoryButton(button, RPG.SpellbookCategory.Order));
				}
				else if (PAGE_BTN_DISTORTION == theChild.Name)
				{
					_categoryButtons.Add(new CategoryButton(button, RPG.SpellbookCategory.Distortion));
				}
				else if (PAGE_BTN_CHAOS == theChild.Name)
				{
					_categoryButtons.Add(new CategoryButton(button, RPG.SpellbookCategory.Chaos));
				}
			}

		}

		/// <summary>
		/// Handles only Click. The previous button never goes below page 0. Next asks for page+1,
		/// and _showSpellbookPage falls back to page 0 when that page is missing; the next button
		/// is visible only when page+1 exists.
		/// </summary>
		public void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			if ( theEvent == ButtonEvent.Click )
			{
				switch ( theButton.Name )
				{
					case PAGE_BTN_ALL:
						_showSpellbookPage( RPG.SpellbookCategory.All );
						break;
						
					case PAGE_BTN_ORDER:
						_showSpellbookPage( RPG.SpellbookCategory.Order );
						break;
						
					case PAGE_BTN_DISTORTION:
						_showSpellbookPage( RPG.SpellbookCategory.Distortion );
						break;
						
					case PAGE_BTN_CHAOS:
						_showSpellbookPage( RPG.SpellbookCategory.Chaos );
						break;
						
					case PREIV_PAGE_BUTTON:
					{
						if ( _currentPage != null && _currentPage.pageNumber > 0)
							_showSpellbookPage( _currentPage.scrollCategory, _currentPage.pageNumber - 1 );
					}
						break;
					
					case NEXT_PAGE_BUTTON:
					{
						if ( _currentPage != null )
							_showSpellbookPage( _currentPage.scrollCategory, _currentPage.pageNumber + 1 );
					}
						break;
				}
			}
		}

		/// <summary>
		/// Empty slots are ignored, and any other click shows the scroll's info. A scroll with a
		/// zero count stops there. A scroll already in a hot slot is taken out through
		/// onQuickScrollWidgetClick. Otherwise it goes into the first unlocked slot holding
		/// uint.MaxValue, the empty-slot id, and the page is redrawn to refresh the selection
		/// marks.
		/// </summary>
		public void onScrollWidgetClick(SpellbookScrollWidget widget)
		{
			if (widget == null)
				return;
			
			if (!widget.isHasItem)
				return;
			
			_updateSpellInfo(widget.scrollItemId);

            if (widget.scrollDataInfo.iiDesc.count == 0ul)
            {
                return;
            }
			
			if ( widget.scrollDataInfo != null )
			{
				SpellbookQuickScrollWidget qsw = _quickScrolls.Find(qs => qs != null && widget.scrollItemId == qs.scrollItemId );
				if ( qsw != null )
				{
					onQuickScrollWidgetClick(qsw);
					return;
				}
			}
			
			var hasInsetToQuickPanel = false;
			
			var session = GameCore.getSession();
			var heroDescription = session.playerData.description;
			
			// Only the first hotSpellsSlots indexes are tried, so locked slots are skipped here;
			// when no slot is free, the widget plays its no-effect animation.
			for (int i = 0; i < heroDescription.hotSpellsSlots; ++i)
			{
				if (_quickScrolls != null && _quickScrolls.Count > i)
				{
					var scrollSlot = _quickScrolls[i];
					if (scrollSlot.scrollItemId == uint.MaxValue)
					{
						setScrollToQuickPanel(widget, scrollSlot);
						hasInsetToQuickPanel = true;
						break;
					}
				}
			}
			
			if (!hasInsetToQuickPanel)
			{
				widget.runClickHasNoEffectAnimation();
			}
			else
			{
				_showSpellbookPage(_currentPage);
			}
		}
		
		/// <summary>
		/// Empties a filled hot slot: the server is told the slot is empty and the widget is set to
		/// uint.MaxValue.
		/// </summary>
		public void onQuickScrollWidgetClick(SpellbookQuickScrollWidget widget)
		{
			if (widget == null || !widget.isHasItem)
				return;
			
			removeScrollFromQuickPanel(widget);
			
			widget.setScroll(uint.MaxValue, true);
		}
	
		#region Work
		
		/// <summary>
		/// Returns the category's page with the highest pageNumber, or null when the category has
		/// no pages.
		/// </summary>
		private SpellbookPage _getLastPage(RPG.SpellbookCategory scrollCategory)
		{
			SpellbookPage result = null;
			
			foreach (var pageIn in _pages)
			{
				if (pageIn.scrollCategory == scrollCategory)
				{
					if (result == null || result.pageNumber < pageIn.pageNumber)
					{
						result = pageIn;
					}
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// Returns the first page that matches both the category and the number, or null.
		/// </summary>
		private SpellbookPage _findPage(RPG.SpellbookCategory scrollCategory, int pageNumber)
		{
			var result = _pages.Find(sp => sp.scrollCategory == scrollCategory && sp.pageNumber == pageNumber);
			return result;
		}
		
		/// <summary>
		/// Returns the page last stored for the category by _showSpellbookPage, or 0 when none is
		/// stored; this method doesn't check that the page still exists.
		/// </summary>
		private int _getPageNumberOnCategoryOpen(RPG.SpellbookCategory scrollCategory)
		{
			var session = GameCore.getSession();
			int resultPage;
			if (session.spellbookRecentlyOpenPages.TryGetValue(scrollCategory, out resultPage))
				return resultPage;
			
			return 0;
		}
		
		private bool _isCanStartDrag(IDragOnSpellbook ssw)
		{
			return false;
		}
		
		private void _updateAllowDropProps()
		{
		}
		
		private static RPG.SpellbookCategory _getQuickSlotCategory(int quickSlotIndex)
		{
			return RPG.SpellbookCategory.All;
		}
		
		public static RPG.SpellbookCategory getScrollCategory(RPG.AbilityBase ab)
		{
			return ab.spellbookCategory;
		}
		
		#endregion
		
		#region DML
		
		public void OnDragManagerEvent(DragEvent theEvent, object theData)
		{
		}
		
		/// <summary>
		/// The scroll is stored only when setHotSpell on the player description accepts it; the
		/// widget then shows the scroll and the server gets the index and the scroll id. The index
		/// is the zero-based position in _quickScrolls, not the one-based slotIndex. Visibility and
		/// locks are refreshed even when nothing was stored, without reloading the saved list, so
		/// the widget keeps its new id.
		/// </summary>
		public void setScrollToQuickPanel(SpellbookScrollWidget sourceScroll, SpellbookQuickScrollWidget targetQuickScroll)
		{
			if (sourceScroll == null || targetQuickScroll == null)
				return;
			
			var index = _quickScrolls.IndexOf(targetQuickScroll);
			
			if (index >= 0)
			{
				var session = GameCore.getSession();
				if (session != null)
				{
                    var playerData = session.playerData;
                    if (playerData != null && playerData.description != null
                        && playerData.description.hotSpells != null
                        && playerData.description.setHotSpell(sourceScroll.scrollItemId, (uint)index))
                    {
                        targetQuickScroll.setScroll(sourceScroll.scrollItemId, true);
                        session.serverLocation.setScrollOnHotSpellsPanel(index, sourceScroll.scrollItemId);
                    }
				}
			}
			
			_showQuickScrolls(false);
			_updateAllowDropProps();
		}
		
		/// <summary>
		/// Sends uint.MaxValue for this slot to the server, clears the widget, then redraws the
		/// page so the scroll's selection mark goes away. This method itself calls nothing on the
		/// player description.
		/// </summary>
		public void removeScrollFromQuickPanel(SpellbookQuickScrollWidget quickScroll)
		{
			if (quickScroll == null || !quickScroll.isHasItem)
				return;
			
			var session = GameCore.getSession();
			var index = _quickScrolls.IndexOf(quickScroll);
			
			session.serverLocation.setScrollOnHotSpellsPanel(index, uint.MaxValue);
			quickScroll.setScroll(uint.MaxValue, true);
			
			_showSpellbookPage(_currentPage);
		}
		
		/// <summary>
		/// uint.MaxValue is the empty-slot id, so it never counts as selected.
		/// </summary>
		public bool isScrollSelected(uint scrollId)
		{
			if (scrollId == uint.MaxValue || _quickScrolls == null)
				return false;
			
			var result = _quickScrolls.Find(qsWidget => qsWidget != null && scrollId == qsWidget.scrollItemId );
			return result != null;
		}
		
		/// <summary>
		/// Only the slots of the page now shown are searched; a matching slot gets its own entry
		/// assigned again so that the property setter runs once more.
		/// </summary>
		public void upgradeSpell(uint abilityId, uint level)
		{
			var scrollWidget = _spellbookItems.Find(ssw => ssw.scrollAbility != null && ssw.scrollAbility.id == abilityId);
			if (scrollWidget != null)
			{
				scrollWidget.scrollDataInfo = scrollWidget.scrollDataInfo;
			}
		}

		/// <summary>
		/// The "All" pages are dropped before the rebuild, so each scroll is paged again once.
		/// </summary>
		public void updateItems()
		{
			_pages.RemoveAll( sp => sp.scrollCategory == RPG.SpellbookCategory.All );
			_populateSpellbook();
		}
		
		/// <summary>
		/// The list capacity is 32, but _addScrollToSpellbookPage stops filling a page at 16
		/// entries.
		/// </summary>
		private class SpellbookPage
		{
			public readonly RPG.SpellbookCategory scrollCategory;
			public readonly int pageNumber;
			public List<ScrollDataInfo> pageScrolls = new List<ScrollDataInfo>(MAX_SLOTS_PER_PAGE_COUNT * 2);
			
			public SpellbookPage(RPG.SpellbookCategory scrollCategory, int pageNumber)
			{
				this.scrollCategory = scrollCategory;
				this.pageNumber = pageNumber;
			}
		}
		
		private class ScrollUsageInfo
		{
			public readonly uint scrollItemId;
			public uint timesUsed;
			
			public ScrollUsageInfo(uint scrollItemId, uint timesUsed)
			{
				this.scrollItemId = scrollItemId;
				this.timesUsed = timesUsed;
			}
		}
		
		/// <summary>
		/// Looks up the item defaults and the ability through the session. isPlayerKnowsScroll is
		/// true when the count is above zero or when the spellbook has the item id. Without a
		/// session, every field except iiDesc keeps its default. ability is null when no defaults
		/// are found, and _populateSpellbook leaves such entries out.
		/// </summary>
		public class ScrollDataInfo
		{
			public readonly SharedTypes.InventoryItemDescription iiDesc;
			public readonly Loot.ItemDesc itemDesc;
			public readonly RPG.AbilityBase ability;
			public readonly bool isPlayerKnowsScroll;
			public bool isScrollSelected;
			
			public ScrollDataInfo(SharedTypes.InventoryItemDescription iiDesc)
			{
				this.iiDesc = iiDesc;
				
				var session = GameCore.getSession();
				
				if (session != null)
				{
					itemDesc = session.itemsCollection.getItemDefaults(this.iiDesc.itemId);
					
					if (itemDesc != null)
					{
						this.ability = RPG.AbilityBase.getAbilityById(itemDesc.abilityToCast);
					}
					
					if (iiDesc.count > 0ul)
					{
						isPlayerKnowsScroll = true;
					}
					
					var desc = session.playerData.description;
					
					if (desc.spellbook.findScroll(iiDesc.itemId) != null)
					{
						isPlayerKnowsScroll = true;
					}
				}
			}
		}
		
		/// <summary>
		/// Supplies what startDragging passes to DragManager.Start: the drag image name and size,
		/// along with the scroll id.
		/// </summary>
		public interface IDragOnSpellbook : IDragDropElement
		{
			Geom2d.Size dragImageSize { get; }
			string dragImageName { get; }
			uint scrollItemId { get; }
		}
		
		/// <summary>
		/// Pairs a bound button with the category it opens.
		/// </summary>
		private struct CategoryButton
		{
			public readonly ButtonWidget button;
			
			public readonly RPG.SpellbookCategory categoty;
			
			public CategoryButton(ButtonWidget button, RPG.SpellbookCategory categoty)
			{
				this.button = button;
				this.categoty = categoty;
			}
		}
		
		public void setMouseOver(IDragOnSpellbook mouseOver)
		{
		}

		/// <summary>
		/// A drag starts only when none is stored, _isCanStartDrag approves it and
		/// DragManager.Start succeeds; the element is passed as both the source and the data.
		/// </summary>
		public void startDragging(IDragOnSpellbook dragWidget)
		{
			if (dragWidget != null && _isCanStartDrag(dragWidget) && _dragScroll == null && DragManager.Singleton.Start(dragWidget, dragWidget, dragWidget.dragImageName, dragWidget.dragImageSize, true))
			{
				this._dragScroll = dragWidget;
				this._updateAllowDropProps();
			}
		}

		/// <summary>
		/// Clears the stored drag whatever the outcome, so the next startDragging can proceed.
		/// </summary>
		public void onDragResult(object targetWidget, bool bDrop, object theData)
		{
			_dragScroll = null;
		}
		
		#endregion

		/// <summary>
		/// Shows an item's name and description; an id without defaults shows the default title id
		/// with empty content.
		/// </summary>
		private void _updateSpellInfo( uint iItemId )
		{
			var session = GameCore.getSession();
			var itemDef = session.itemsCollection.getItemDefaults( iItemId );
			
			if ( itemDef != null )
			{
				_spellInfoTitle.Format(itemDef.name);
				_spellInfoContent.Format(itemDef.textDescription);
			}
			else
			{
				_spellInfoTitle.Format("SpellbookSPSpellInfoTitleDefault");
				_spellInfoContent.Format(string.Empty);
			}
		}
	}
}
