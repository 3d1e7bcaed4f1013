/*
 * Shows one scroll cell of the spellbook grid. Assigning scrollDataInfo resolves, in one pass, the
 * base item id, ability, upgrade levels, name, count, icon, highlight, cursor, upgrade button and
 * star panels. Scrolls the player does not know get a placeholder image and no name or count. Star
 * panels are collected in OnBindWidget by name, their images are indexed in OnAddedToParent, and
 * setUpgradeLevel shows one set. Clicks, drag start, mouse-over and drag results go to the
 * SpellbookWidget passed to setOwner. The upgrade button opens UpgradeSpellForm, and both tooltips
 * take their values from the context parameter handlers.
 */
using System;
using System.Collections.Generic;
using Common;
using Geom2d;
using Logic;
using UnityEngine;

namespace Gui
{
	/// <summary>
	/// This is scrollWidget from SpellbookWidget.
	/// </summary>
	public sealed class SpellbookScrollWidget : CustomWidget, IDragDropElement, IToolTipOwner, SpellbookWidget.IDragOnSpellbook
	{
		/// <summary>
		/// Logs a scroll whose image cannot be found while assigning scrollDataInfo.
		/// </summary>
		private static Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(SpellbookScrollWidget));
#pragma warning disable 0626
		#region Consts
		public const string TypeName = "scrollWidget";
		/// <summary>
		/// Drag image size, also returned by the quick scroll widget.
		/// </summary>
		public readonly static Size DRAG_IMAGE_SIZE = new Size(30, 30);
		public const string SCROLL_SLOT_PREFIX = "scrollSlot";
		public const string SCROLLS_FOLDER = "spells/";
		public const string SCROLL_FILE_SUFFIX = "";

		/// <summary>
		/// Image shown for scrolls the player does not know yet.
		/// </summary>
		public const string UNKNOWN_SCROLL_IMAGE_PATH = "runes/unknown_rune.png";
		#endregion

		[Widget.BindWidget("cursorNoPanel")]
		private PanelWidget _cursorNoPanel;
		[Widget.BindWidget("cursorYesPanel")]
		private PanelWidget _cursorYesPanel;

		[Widget.BindWidget("scrollSlotAbName")]
		private RichTextWidget _abilityNameText;
		[Widget.BindWidget("scrollSlotCount")]
		private RichTextWidget _scrollsCountText;
		[Widget.BindWidget("scrollSlotImage")]
		private ImageWidget _scrollImageImage;
		[Widget.BindWidget("noScrollsLeftImage")]
		private ImageWidget _noScrollsLeftImage;
		[Widget.BindWidget("scrollHighlight")]
		private ImageWidget _scrollHighlightImage;
		[Widget.BindWidget("scrollUpgradeButton")]
		private ButtonExWidget _scrollUpgradeButton;
		[Widget.BindWidget("hotPanelIsFullAnim")]
		private AnimationWidget _hotPanelIsFullAnim;

		#region Variables
		private SpellbookWidget _owner;
		private IDragDropScroll _ruler;
		/// <summary>
		/// Star sets registered by OnBindWidget, one per matching panel.
		/// </summary>
		private List<SpellbookScrollWidget.ScrollUpgradeStars> _upgradeStars = new List<SpellbookScrollWidget.ScrollUpgradeStars>();
		
		private bool _mouseOverWidget;

		private SpellbookWidget.ScrollDataInfo _scrollDataInfo;
		/// <summary>
		/// uint.MaxValue means no item; isHasItem compares against it.
		/// </summary>
		private uint _baseItemId = uint.MaxValue;
		#endregion

		#region ToolTips
		private ToolTipData _toolTipData = new ToolTipData();
		
		#region Tooltip params
		[Widget.Bind("tooltip_delay")]
		private float _toolTipDelay = 0.5f;
#endregion
		#endregion
#pragma warning restore 0626

		public SpellbookScrollWidget()
		{
			Reset();
			// Unlike the quick scroll widget, the tooltip text id here is fixed at construction.
			DigitsFormat df = new DigitsFormat(OnContextParam);
			this.ToolTip.TextId = "SpellbookScrollTooltip";
			this.ToolTip.Context = df.OnContextParam;
		}

		/// <summary>
		/// This is really BASIC item id
		/// </summary>
		public uint scrollItemId { get { return this._baseItemId; } }
		public IBlinker scrollUpgradeBlinker { get { return _scrollUpgradeButton; } }

		public uint currentUpgradeLevel { get; private set; }
		public uint maxUpgradeLevel { get; private set; }

		public bool isHasItem
		{
			get
			{
				// An unknown scroll counts as empty even when a valid id is set.
				bool result = (null != this.scrollDataInfo && this.scrollDataInfo.isPlayerKnowsScroll) && (uint.MaxValue != this._baseItemId);
				return result;
			}
		}

		public RPG.AbilityBase scrollAbility { get; private set; }

		public string abilityName
		{
			get
			{
				return scrollAbility == null ? string.Empty : scrollAbility.getNameTag();
			}
		}

		public string imageName { get; private set; }


		public string imageId { get { return _scrollImageImage == null ? null : _scrollImageImage.ImageId; } }
		public Size imageSize { get { return _scrollImageImage == null ? Size.Empty : _scrollImageImage.Size; } }
		#region IDraggable implementation

		/// <summary>
		/// Return the name of the image that will be used for drag and drop
		/// </summary>
		public string dragImageName
		{
			get
			{
				// The "_pic" suffix selects the smaller basic icon; "textures/x" becomes
				// "textures/x_pic", and an empty name stays empty.
				return string.IsNullOrEmpty(this.imageName)? string.Empty : this.imageName + "_pic"; // Dragged element is smaller because it is the basic icon
			}
		}

		/// <summary>
		/// Return the size of the image
		/// </summary>
		public Size dragImageSize
		{
			get { return SpellbookScrollWidget.DRAG_IMAGE_SIZE; }
		}
		#endregion

		

		public SpellbookWidget.ScrollDataInfo scrollDataInfo
		{
			get { return _scrollDataInfo; }
			set
			{
				// The ability is cleared first so any failed lookup below leaves it null.
				this.scrollAbility = null;
				LogicSession session = GameCore.getSession();
				bool isSelected = false;
				// Missing data, session, player data or hero description all lead to the empty
				// state.
				if (null == value ||
					null == session ||
					null == session.playerData ||
					null == session.playerData.description)
				{
					this.setBaseItemId(uint.MaxValue);
					this.setAbilityNameText(string.Empty);
					this.setScrollCountText(0);
					this.setImageName(null);
				}
				else
				{
					// The new data is stored only further down, so isHasItem inside setBaseItemId
					// still reads the previous _scrollDataInfo.
					this.setBaseItemId(value.itemDesc.baseItemId);
					Loot.ItemDesc itemDesc = session.itemsCollection.getItemDefaults(value.itemDesc.baseItemId);
					if (itemDesc!=null)
					{
					    uint curLevel, maxLevel;
						// uint.MaxValue here places no PVP cap on the resolved upgrade level.
						this.scrollAbility = RPG.UpgradeSpellManager.getInstanceAbilityByUpgradeData(itemDesc.abilityToCast, session.playerData.description.listUpgradeSpells, out curLevel, out maxLevel, uint.MaxValue);
						currentUpgradeLevel = curLevel;
						this.maxUpgradeLevel = maxLevel;
						if (this.scrollAbility != null)
						{
							if (value.isPlayerKnowsScroll)
								this.setAbilityNameText(TextManager.Singleton.GetText(this.scrollAbility.getNameTag()));
							if (value.isPlayerKnowsScroll)
								this.setScrollCountText(value.iiDesc.count);
							if (!value.isPlayerKnowsScroll)
								this.setImageName(UNKNOWN_SCROLL_IMAGE_PATH);
							else if (itemDesc != null)
							{
								this.setImageName(this.scrollAbility.scrollIconInSpellBook);
								// A count of 0 keeps the highlight off even if the scroll is
								// marked selected; a positive count hides the no-scrolls image and
								// uses the selection flag.
								if (value.iiDesc.count <= 0)
								{
									isSelected = false;
								}
								else
								{
									_noScrollsLeftImage.Visible = false;
									isSelected = value.isScrollSelected;
								}
							}
							else
							{
								this.setImageName(null);
								_log.Error("Can't find image for scroll id={0}", value.itemDesc.baseItemId);
							}
						}
					}
				}
				// Stored before the highlight and cursor updates, because _updateCursor reads
				// _scrollDataInfo.
				this._scrollDataInfo = value;
				this.setHightlight(isSelected);
				this._updateCursor();
				var hideAllStars = true;
				// Hidden by default and shown only for known scrolls below their max level; 1 of 3
				// shows it, 3 of 3 hides it.
				_scrollUpgradeButton.Visible = false;
				if(null != _scrollDataInfo && null != _scrollDataInfo.ability && _scrollDataInfo.isPlayerKnowsScroll)
				{
					// A max level of 0 means no upgrades, so every star panel stays hidden.
					if(0 < maxUpgradeLevel)
					{
						setUpgradeLevel(currentUpgradeLevel, maxUpgradeLevel);
						hideAllStars = false;
					}
					if(null != scrollAbility)
					{
						_scrollUpgradeButton.Visible = currentUpgradeLevel < maxUpgradeLevel && maxUpgradeLevel > 0;
					}
					else
					{
						_scrollUpgradeButton.Visible = false;
					}
				}
				
				// When stars are not hidden, setUpgradeLevel has already made exactly one set
				// visible, so nothing is changed here.
				_upgradeStars.ForEach((sus) => {if(null!=sus && null != sus.panel){sus.panel.Visible = !hideAllStars;}});
			}
		}//========================================= End of ScrollDataInfo

		public void setOwner(SpellbookWidget owner)
		{
			_owner = owner;
			_ruler = owner;
		}

		public void clear()
		{
			// The setter with null resets the id, text and image; the lines below blank the text
			// and drop the image directly.
			this.scrollDataInfo = null;
			if (_abilityNameText != null)
				_abilityNameText.Format(string.Empty);
			if (_scrollsCountText != null)
				_scrollsCountText.Format(string.Empty);
			if (_scrollImageImage != null)
				_scrollImageImage.Image = null;
		}

		#region Accept methods

		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
			// Hooked up after binding, because the upgrade button is a bound child.
			_scrollUpgradeButton.Listener += onUpgradeButtonClick;
			_scrollUpgradeButton.ToolTip.Context = onUpgradeButtonContextParam;

			// Star images are indexed here, after OnBindWidget has registered the panels.
			_upgradeStars.ForEach((sus) => {
				sus.setupImages();
			});
		}

		public void setImageName(string baseItemIcon)
		{
			if (this._scrollImageImage != null)
			{
				if(!string.IsNullOrEmpty(baseItemIcon))
				{
					// Everything from the first dot on is dropped: "runes/unknown_rune.png"
					// becomes "textures/runes/unknown_rune". A dot at position 0 keeps the whole
					// string.
					int pos = baseItemIcon.IndexOf(".");
					string strIconPath = (pos>0 ? baseItemIcon.Substring(0, pos) : baseItemIcon) + SCROLL_FILE_SUFFIX;
					this.imageName = "textures/" + strIconPath;
					_scrollImageImage.ImageId = this.imageName;
				}
				else
				{
					this.imageName = string.Empty;
					_scrollImageImage.ImageId = string.Empty;
				}
			}
		}

		public void setHightlight(bool value)
		{
			if (_scrollHighlightImage != null)
				_scrollHighlightImage.Visible = value;
		}

		/// <summary>
		/// The first set is taken, then replaced by any set with no more stars than maxUpgrade and
		/// more than the current choice; with 3- and 5-star sets in that order, max 4 picks 3 and
		/// max 5 picks 5.
		/// </summary>
		public void setUpgradeLevel(uint currentUpgrade, uint maxUpgrade)
		{
			// Find better fitting set of stars to show
			ScrollUpgradeStars usableStarSet = null;
			foreach(var s in _upgradeStars)
			{
				// use it if not used yet or if it has no more stars than max upgrade but more than previously found set
				if( null == usableStarSet
				   || (s.starsCount <= maxUpgrade && s.starsCount > usableStarSet.starsCount) )
				{
					usableStarSet = s;
				}
			}
			// Make all out of range, use for right range
			_upgradeStars.ForEach((sus) => { sus.panel.Visible = (sus == usableStarSet);	});

			if (usableStarSet != null)
			{
				usableStarSet.updateImages(currentUpgrade);
			}
		}

		public void runClickHasNoEffectAnimation()
		{
			if(_hotPanelIsFullAnim != null)
			{
				_hotPanelIsFullAnim.Visible = true;
				_hotPanelIsFullAnim.Start();
			}
		}

		/// <summary>
		/// One panel of star images, indexed by the number at the end of each image's name.
		/// </summary>
		public class ScrollUpgradeStars
		{
			public const string IMAGE_STAR_EMPTY = "textures/interface/spellbook/spellbook_star_empty";
			public const string IMAGE_STAR_FULL = "textures/interface/spellbook/spellbook_star_full";

			public List<ImageWidget> images = new List<ImageWidget>();
			
			public ScrollUpgradeStars(PanelWidget panel)
			{
				this.panel = panel;
			}

			public int starsCount
			{
				get { return images.Count; }
			}
			public PanelWidget panel { 
				get; private set;
			}

			public void setupImages()
			{
				for (LinkedListNode<Widget> child = this.panel.FirstChild; child != null; child = child.Next)
				{
					ImageWidget img = child.Value as ImageWidget;
					if (null != img)
					{
						// The suffix after the last '_' is a 1-based slot number, so "star_2" goes
						// to index 1; gaps are padded with null, so starsCount equals the highest
						// number found. A non-numeric suffix makes Convert.ToInt32 throw.
						int number = System.Convert.ToInt32(img.Name.Substring(img.Name.LastIndexOf('_') + 1)) - 1;
						// fill all previous slots with nulls (SHOULD NEVER HAPPEN)
						while (number >= images.Count)
							images.Add(null);
						// and add current slot yet (SHOULD NEVER HAPPEN)
						images[number] = img;
					}
				}
			}

			public void updateImages(uint uShowCount)
			{
				int showCount = (int)uShowCount;
				// The first showCount images are full and the rest empty; 2 of 5 fills indices 0
				// and 1 and empties 2 to 4. A count above the image total fills all of them.
				for (int i = 0; i < showCount && i < images.Count; ++i)
				{
					ImageWidget img = images[i];
					if (img != null)
						img.ImageId = IMAGE_STAR_FULL;
				}
				for (int i = showCount; i < images.Count; ++i)
				{
					ImageWidget img = images[i];
					if (img != null)
						img.ImageId = IMAGE_STAR_EMPTY;
				}
			}
		}

		public override void OnBindWidget(Widget theChild)
		{
			base.OnBindWidget(theChild);

			switch(theChild.Name)
			{
				// Only these two panel names register star sets.
				case "scrollUpgrade3Panel":
				case "scrollUpgrade5Panel":
					var upradeStarsPanel = theChild as PanelWidget;
					if (null != upradeStarsPanel)
						_upgradeStars.Add(new ScrollUpgradeStars(upradeStarsPanel));
					break;
			}
		}

		#endregion
		public void setBaseItemId(uint itemId)
		{
			this._baseItemId = itemId;
			// Without an item, the image and name are blanked at once.
			if (!this.isHasItem)
			{
				this.setImageName(string.Empty);
				this.setAbilityNameText(string.Empty);
			}
		}

		private void _updateCursor()
		{
			// The "yes" cursor is used only with a known item and a positive count; both cursor
			// names come from the bound panels.
			CursorName = isHasItem && _scrollDataInfo.iiDesc.count > 0 ? _cursorYesPanel.CursorName : _cursorNoPanel.CursorName;
		}

		public void setAbilityNameText(string value)
		{
			if (_abilityNameText != null)
				_abilityNameText.Format(value ?? string.Empty);
		}

		public void setScrollCountText(ulong count)
		{
			if (_scrollsCountText != null)
			{
				if (count > 0)
					_scrollsCountText.Format(count);
				else
					_scrollsCountText.Format(0);
			}
		}
		public override void MouseButtonDown(KeyCode theKey, Vector thePos)
		{
			base.MouseButtonDown(theKey, thePos);

			if (theKey == KeyCode.Mouse0 &&
				_ruler != null)
			{
				_ruler.startDragging(this);
			}
		}

		public override void MouseButtonClick(KeyCode theKey, Vector thePos, int theClickCount)
		{
			base.MouseButtonClick(theKey, thePos, theClickCount);

			// Only a left click notifies the owner; dragging starts separately in MouseButtonDown.
			if (theKey == KeyCode.Mouse0 && this._owner != null)
				_owner.onScrollWidgetClick(this);
		}

		public void onUpgradeButtonClick(ButtonWidget theWidget, ButtonEvent theEvent, object theParam)
		{
			switch (theEvent)
			{
				case ButtonEvent.Click:
					// Events from other buttons, and clicks while the cell is empty, are ignored.
					if (theWidget == _scrollUpgradeButton && isHasItem)
					{
						var form = UpgradeSpellForm.Show();
						if (null != form)
						{
							var itemDesc = GameCore.getSession().itemsCollection.getItemDefaults(scrollDataInfo.itemDesc.baseItemId);
							var imagePath = string.Empty;
							if (null != itemDesc)
							{
								if (!string.IsNullOrEmpty(itemDesc.icon))
								{
									// Same extension stripping as setImageName. If the item
									// defaults are missing, the form opens without upgrade data.
									int pos = itemDesc.icon.IndexOf(".");
									string strIconName = (pos > 0 ? itemDesc.icon.Substring(0, pos) : itemDesc.icon) + "";
									imagePath = "textures/" + strIconName;
								}
								form.setUpgradeData(scrollDataInfo.ability.id, imagePath, abilityName);
							}
						}
					}
					break;
			}
		}

		public override void MouseEnter()
		{
			base.MouseEnter();

			if (_ruler != null)
			{
				_ruler.setMouseOver(this);
			}
			if(_mouseOverWidget)
			{
				return;
			}
			_mouseOverWidget = true;

			if(isHasItem && null != _scrollDataInfo && _scrollDataInfo.isPlayerKnowsScroll)
			{
				_showTooltip();
			}
		}

		public override void MouseLeave()
		{
			base.MouseLeave();

			if (_ruler != null)
			{
				_ruler.setMouseOver(null);
			}
			_mouseOverWidget = false;
			if (isHasItem)
			{
				_hideTooltip();
			}
		}

		public void OnContextParam(string theName, ref string theValue, ref bool theResult)
		{
			RPG.UpgradeSpellData scrollData = null;
			if (null != _scrollDataInfo && null != _scrollDataInfo.ability)
				scrollData = RPG.UpgradeSpellManager.getDataForAbility(_scrollDataInfo.ability.id);
			// Upgrade data for the current level feeds "scroll_current_upgrade_desc".
			var currentUpgradeData = null != scrollData ? scrollData.getUpgradeDataByLevel(currentUpgradeLevel) : null;
			if(!theResult && isHasItem)
			{
				switch(theName)
				{
					case "scroll_upgrade_level":
						// For example, current 0 of 3 gives the no-upgrades text, 2 of 3 gives the
						// info text with 2 and 3, and max 0 gives an empty string.
						if (0 == currentUpgradeLevel && 0 < maxUpgradeLevel)
							theValue = TextManager.Singleton.GetText("SpellbookScrollNoUpgradesTooltip");
						else if (0 < maxUpgradeLevel)
							theValue = TextManager.Singleton.ParseAndFormat("SpellbookScrollUpgradeInfoTooltip", currentUpgradeLevel, maxUpgradeLevel);
						else {
							theValue = string.Empty;
						}
						theResult = true;
						break;
					case "scroll_current_upgrade_desc":
						theValue = null != currentUpgradeData? UpgradeSpellForm.getUpgradeParamDescr(currentUpgradeData) : string.Empty;
						theResult = true;
						break;
				}
			}
			if (!theResult && isHasItem)
			{
				// Names not resolved above fall back to the shared ability parameters.
				var ability = scrollAbility;
				if (ability != null)
				{
					Helper.GetAbilityContextParam(ability, theName, ref theValue, ref theResult);
				}
			}
		}

		public void onUpgradeButtonContextParam(string theName, ref string theValue, ref bool theResult)
		{
			// The upgrade button's tooltip describes the next level.
			if(null == _scrollDataInfo || null == _scrollDataInfo.ability)
			{
				return;
			}

			var upgradeData = RPG.UpgradeSpellManager.getDataForAbility(_scrollDataInfo.ability.id);
			var nextLevelUpgradeData = null != upgradeData ? upgradeData.getUpgradeDataByLevel(currentUpgradeLevel + 1) : null;
			switch (theName)
			{
				case "scroll_upgrade_level":
					// Clamped to the max, so 3 of 3 shows "3".
					theValue = Math.Min(currentUpgradeLevel + 1, maxUpgradeLevel).ToString();
					theResult = true;
					break;
				case "scroll_upgrade_desc":
					theValue = UpgradeSpellForm.getUpgradeParamDescr(nextLevelUpgradeData);
					theResult = true;
					break;
				case "scroll_upgrade_cost":
					// The cost is 0 when there is no data for the next level.
					theValue = (null != nextLevelUpgradeData? nextLevelUpgradeData.cost : 0ul).ToString();
					theResult = true;
					break;
			}
		}

		private void _hideTooltip()
		{
			Gui.ToolTip.Hide("ToolTip2Form");
		}

		/// <summary>
		/// This is for Spellbook(SpellbookWidget) Only.
		/// </summary>
		private void _showTooltip()
		{
			// Uses the same form name as _hideTooltip so the two stay paired.
			Gui.ToolTip.ForceShow(this, "ToolTip2Form", _toolTipDelay);
		}

		public override string GetTypeName()
		{
			return SpellbookScrollWidget.TypeName;
		}
		
		#region IDragDropElement
		/// <summary>
		/// Scroll cells never accept drops, and the setter ignores its value.
		/// </summary>
		public bool AllowDrop { get { return false; } set {} }
		#endregion

		#region IDragObject

		public void OnDragDrop(object theData)
		{
			// Reports a completed drop (true) to the owner; OnDragCancel reports false.
			if (_ruler != null)
				_ruler.onDragResult(this, true, theData);
		}

		public void OnDragCancel(object theData)
		{
			if (_ruler != null)
				_ruler.onDragResult(this, false, theData);
		}

		public ToolTipData ToolTip { get { return _toolTipData; } }
		bool IToolTipOwner.IsMouseOver { get { return IsMouseOver; } }

		#endregion
	}

}
