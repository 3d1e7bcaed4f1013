/*
 * Shows one quick-scroll slot, used in the top-right quick area, the Spellbook and the upgrade
 * spell modal. It holds a base item id, with uint.MaxValue meaning empty. It resolves that id
 * through the session's item data and upgrade list into an ability, which supplies the icon and
 * tooltip values. Scroll count, cooldown, lock and selection are shown through child widgets bound
 * by name. Drag start and drag outcome are forwarded to the owner given to setOwner, which also
 * switches the lock image variant and tooltip text for spellbook mode. While attached to a parent,
 * the widget listens for hero description updates and re-resolves its scroll on each one.
 */
using System;
using Common;
using Geom2d;
using Logic;
using Loot;
using UnityEngine;

namespace Gui
{
	/// <summary>
	/// This widget used for:<BR/>
	/// 1) quick scrolls area in the right top corner of screen<BR/>
	/// 2) quick scrolls in the Spellbook<BR/>
	/// 3) upgrade spell modal <BR/>
	/// </summary>
	public sealed class SpellbookQuickScrollWidget : CustomWidget, IDragDropElement, IToolTipOwner, SpellbookWidget.IDragOnSpellbook
	{
		/// <summary>
		/// Tooltip form name used both to show and to hide the tooltip, so the two calls stay
		/// paired.
		/// </summary>
		private const string ABILITY_TOOLTIP_FORM = "ToolTip2Form";
		public const string TypeName = "quickScrollWidget";
		public const string SPELL_ICONS_FOLDER = "abilities/";
		public const string SPELL_ICON_FILE_SUFFIX = "_pic";

		[Widget.BindWidget("quickScrollImage")]
		private ImageWidget _scrollImage;

		[Widget.BindWidget("canDragHereImage")]
		private ImageWidget _imageCanDragHere;

		[Widget.BindWidget("lockImage")]
		private ImageWidget _imageLockEnabled;

		[Widget.BindWidget("lockImageDisabled")]
		private ImageWidget _imageLockDisabled;

		[Widget.BindWidget("scrollCooldownForeground")]
		private ImageWidget _scrollCooldownForeground;

		[Widget.BindWidget("scrollCooldownText")]
		private RichTextWidget _scrollCooldownText;

		[Widget.BindWidget("animSelected")]
		private AnimationWidget _animationSelected;

		[Widget.BindWidget("hotscrollScrollAddedAnim")]
		private AnimationWidget _hotscrollScrollAddedAnim;

		[Widget.BindWidget("scrollsCount")]
		private RichTextWidget _scrollsCountText;

		/// <summary>
		/// Last non-empty icon path passed to _setImageName, returned as the drag image; an empty
		/// icon leaves the previous value in place.
		/// </summary>
		private string _imageName;
		/// <summary>
		/// Drag and drop receiver set by setOwner; while it is null, drag start and drag results
		/// are ignored.
		/// </summary>
		private IDragDropScroll _ruler;

		private bool _isAllowDrop;
		private bool _isSelected;
		/// <summary>
		/// True when setOwner received a non-null owner; it picks the lock image variant and the
		/// tooltip text.
		/// </summary>
		private bool _isSpellbookMode;
		private bool _isLockOn;

		public delegate void SpellbookQuickScrollWidgetListener(SpellbookQuickScrollWidget sender);
		private SpellbookQuickScrollWidgetListener _myListener;

		/// <summary>
		/// Keeps repeated MouseEnter calls from showing the tooltip again until MouseLeave clears
		/// it.
		/// </summary>
		private bool _mouseOverWidget;

		/// <summary>
		/// When set and reporting an override for this scroll, its count replaces the spellbook
		/// count in scrollsCount.
		/// </summary>
		public HotScrollsWidget hotScrollsPanel;

		/// <summary>
		/// When true and the cooldown is positive, hovering shows the battle-start cooldown tooltip
		/// instead of the default one.
		/// </summary>
		public bool cooldownOnBattleStart;
		private int _scrollCooldown;

		/// <summary>
		/// uint.MaxValue marks an empty slot; isHasItem compares against it.
		/// </summary>
		private uint _scrollItemId = uint.MaxValue;

		#region Tooltips

		private ToolTipData _toolTipData = new ToolTipData();
		private string _toolTipName = string.Empty;

		[Widget.Bind("tooltip_delay")]
		private float _toolTipDelay = 0.5f;

		#endregion

		public SpellbookQuickScrollWidget(string theAlias) : base(theAlias)
		{
			Reset();
			// -1 means no hotkey slot, so OnContextParam leaves "hotkey_info" unresolved.
			slotIndex = -1;
			setDefaultTooltip();
		}

		#region IDragObject

		/// <summary>
		/// This element was Dropped in some place.
		/// </summary>
		void IDragDropElement.OnDragDrop(object theData)
		{
			// Reports a completed drop (true) to the owner, passing through the drop data.
			if (_ruler != null)
				_ruler.onDragResult(this, true, theData);
		}

		/// <summary>
		/// This element's drag action was canceled.
		/// </summary>
		void IDragDropElement.OnDragCancel(object theData)
		{
			if (_ruler != null)
				_ruler.onDragResult(this, false, theData);
		}

		#endregion

		/// <summary>
		/// Basic item id in Base.LootTableDesc
		/// </summary>
		public uint scrollItemId
		{
			get { return _scrollItemId; }
			set { _scrollItemId = value; }
		}

		public bool isHasItem
		{
			get
			{
				return uint.MaxValue != scrollItemId;
			}
		}

		public RPG.AbilityBase scrollAbility
		{
			get; private set;
		}

		#region IDraggable implementation

		/// <summary>
		/// Return the name of the image that will be used for drag and drop
		/// </summary>
		public string dragImageName
		{
			get { return this._imageName; }
		}

		/// <summary>
		/// Return the size of the image
		/// </summary>
		public Size dragImageSize
		{
			get { return SpellbookScrollWidget.DRAG_IMAGE_SIZE; }
		}

		#endregion

		public bool isLockOn
		{
			get { return _isLockOn; }
		}

		public bool isSelected
		{
			get { return this._isSelected; }
			set
			{
				// The animation is started only on a false-to-true change and stopped only on
				// true-to-false, so setting the same value again does not restart it.
				if (!this._isSelected && value && this._animationSelected != null)
				{
					this._animationSelected.Visible = true;
					this._animationSelected.Start();
				}
				if (this._isSelected && !value && this._animationSelected != null)
				{
					this._animationSelected.Stop();
					this._animationSelected.Visible = false;
				}
				this._isSelected = value;
			}
		}

		public ulong scrollsCount
		{
			get
			{
				// Stays 0 when the slot is empty, there is no session, or the spellbook has no
				// entry for this id.
				ulong count = 0;
				if (isHasItem)
				{
					uint overrideEmpty;
					// if hotscrollpanel is in spellbook and it has this scroll in override list - we get "override count"
					if (this.hotScrollsPanel != null && this.hotScrollsPanel.isOverrideScrollsCount(this.scrollItemId, out overrideEmpty))
						count = overrideEmpty;
					else
					{
						LogicSession session = GameCore.getSession();
						if (session != null)
						{
							SharedTypes.HeroDescription heroDesc = session.playerData.description;
							SharedTypes.InventoryItemDescription iiDesc = heroDesc.spellbook.findScroll(scrollItemId);

							if (iiDesc != null)
								count = iiDesc.count;
						}
					}
				}
				return count;
			}
		}

		/// <summary>
		/// Scroll cooldown. Used only if hotScrollsWidget is on startbattle dialog
		/// </summary>
		public int scrollCooldown
		{
			get { return this._scrollCooldown; }
			set
			{
				// Negative input clamps to 0; for example -3 is stored as 0 and hides both the
				// overlay and the text, while 2 shows them with "2".
				_scrollCooldown = Math.Max(0, value);
				if (_scrollCooldownForeground != null)
					_scrollCooldownForeground.Visible = (0 < _scrollCooldown);
				if (_scrollCooldownText != null)
				{
					_scrollCooldownText.Visible = (0 < _scrollCooldown);
					if (_scrollCooldownText.Visible)
						_scrollCooldownText.Text = scrollCooldown.ToString();
				}
			}
		}

		/// <summary>
		/// Index in HotScrollWidget's list
		/// </summary>
		public int slotIndex { get; set; }

		public SpellbookQuickScrollWidgetListener Listener
		{
			get { return _myListener; }
			set { _myListener = value; }
		}

		#region Accept methods

		public override void OnAddedToParent()
		{
			base.OnAddedToParent();

			LogicSession session = GameCore.getSession();
			if(session != null)
			{
				// Subscribed here and removed in OnRelease, so each refresh goes through
				// onUpdateHeroDescription only while attached.
				session.heroDescUpdated += onUpdateHeroDescription;
			}
		}

		public override void OnRelease()
		{
			LogicSession session = GameCore.getSession();
			if (session != null)
			{
				session.heroDescUpdated -= onUpdateHeroDescription;
			}
			base.OnRelease();
		}

		public void setOwner(SpellbookWidget owner)
		{
			// Mode is set before showLockImage re-runs so the current lock state moves to the
			// correct image variant.
			_isSpellbookMode = (null != owner);
			showLockImage(_isLockOn);
			_ruler = owner;
		}

		public void setDefaultTooltip()
		{
			// The tooltip's parameters are resolved through OnContextParam of this widget.
			DigitsFormat df = new DigitsFormat(OnContextParam);
			this.ToolTip.TextId = "AbilityNormalRangeUnlimitedTemplate";
			this.ToolTip.Context = df.OnContextParam;
		}

		public void setScrollBookTooltip()
		{
			DigitsFormat df = new DigitsFormat(OnContextParam);
			this.ToolTip.Context = df.OnContextParam;
			this.ToolTip.TextId = "SpellbookScrollTooltip";
		}

		public void setBattleStartCooldownTooltip()
		{
			// Only the text id changes; the context set by an earlier tooltip setter stays in use.
			this.ToolTip.TextId = "SpellbookQuickScrollStartBattle";
		}

		/// <summary>
		/// Get grid position
		/// </summary>
		/// <param name="index"></param>
		/// <returns>Column count</returns>
		public static int getScrollColumn(int index)
		{
			// Six columns per row, 0-based; index 13 gives column 1.
			return index % 6;
		}

		/// <summary>
		/// Get grid position
		/// </summary>
		/// <param name="index"></param>
		/// <returns>Row index</returns>
		public static int getScrollRow(int index)
		{
			// Rows are 1-based; index 13 gives row 1 + 13 / 6 = 3.
			return 1 + index / 6;
		}

		public void setScroll(uint baseItemId, bool allowAnim)
		{
			var session = GameCore.getSession();
			// The added animation plays only when allowed and the id actually changes;
			// onUpdateHeroDescription passes false so refreshes do not replay it.
			if (allowAnim && scrollItemId != baseItemId)
				runScrollAddedAnim();
			
			this.scrollItemId = baseItemId;
			// Cleared first so a failed lookup below leaves no ability and the icon is emptied.
			this.scrollAbility = null;
			if (session != null && session.playerData != null && session.playerData.description != null && session.playerData.description.listUpgradeSpells != null)
			{
                ItemDesc itemDesc = session.itemsCollection.getItemDefaults(this.scrollItemId);
                if(itemDesc != null)
                {
                    ArenaForm af = Manager.Singleton.FindForm("ArenaForm") as ArenaForm;
                    // With an open ArenaForm that has an arena, its PVP level cap limits the
                    // upgrade level used; otherwise uint.MaxValue applies no cap.
                    uint maxLevelPvp = (af != null && af.arena != null) ? af.arena.bl.maxLevelForPvp : UInt32.MaxValue;
                    uint curLevel, maxLevel;
                    this.scrollAbility = RPG.UpgradeSpellManager.getInstanceAbilityByUpgradeData(itemDesc.abilityToCast, session.playerData.description.listUpgradeSpells, out curLevel, out maxLevel, maxLevelPvp);
                }
			}

			// ========================= If we find new image - we change icon
			if (this._scrollImage != null && session != null)
			{
				// The icon follows the resolved ability; with none, the image is removed.
				RPG.AbilityBase ability = scrollAbility;
				if (ability != null)
				{
					this._setImageName(ability.iconPath);
				}
				else
				{
					_scrollImage.Image = null;
				}
			}
			
			// An emptied slot hides the added animation.
			if(!isHasItem && _hotscrollScrollAddedAnim != null)
			{
				_hotscrollScrollAddedAnim.Visible = false;
			}

			this.CursorName = this.isHasItem ? "kg_take" : "kg_nopath";
			
		}// ======= End of Set Scroll

		public void runScrollAddedAnim()
		{
			if (_hotscrollScrollAddedAnim != null)
			{
				_hotscrollScrollAddedAnim.Visible = true;
				_hotscrollScrollAddedAnim.Start();
			}
		}

		public void onUpdateHeroDescription()
		{
			// Re-resolves the ability against the updated upgrade list without animation; empty
			// slots are skipped.
			if (isHasItem)
				this.setScroll(scrollItemId, false);
		}

		public void updateScrollsCountText()
		{
			if (_scrollsCountText != null)
				_scrollsCountText.Text = scrollsCount.ToString();
		}

		public void showLockImage(bool isVisible)
		{
			// _isLockOn ends true only if a lock image is actually visible, so with neither image
			// bound it stays false even when isVisible is true.
			bool lockChanged = false;

			if (_imageLockDisabled != null)
			{
				// Outside the spellbook the disabled variant is shown; inside it the enabled one.
				_imageLockDisabled.Visible = isVisible && !_isSpellbookMode;
				lockChanged = lockChanged || _imageLockDisabled.Visible;
			}

			if (_imageLockEnabled != null)
			{
				_imageLockEnabled.Visible = isVisible && _isSpellbookMode;
				lockChanged = lockChanged || _imageLockEnabled.Visible;
			}

			_isLockOn = lockChanged;
		}
		#endregion

		public override void MouseEnter()
		{
			base.MouseEnter();
			if (_mouseOverWidget)
			{
				return;
			}
			_mouseOverWidget = true;

			if(isHasItem)
			{
				_showTooltip();
			}
			
		}

		public override void MouseLeave()
		{
			base.MouseLeave();
			_mouseOverWidget = false;
			if(isHasItem)
			{
				_hideTooltip();
			}
		}

		public override void MouseButtonClick(KeyCode theKey, Vector thePos, int theClickCount)
		{
			base.MouseButtonClick(theKey, thePos, theClickCount);
			// The listener runs for any mouse button; the spellbook notification only runs when
			// the owner is a SpellbookWidget.
			if (_myListener != null) _myListener(this);

			// This is only in spellbook
			SpellbookWidget parent = _ruler as SpellbookWidget;
			if (parent != null)
				parent.onQuickScrollWidgetClick(this);
		}

		public override void MouseButtonDown(KeyCode theKey, Vector thePos)
		{
			base.MouseButtonDown(theKey, thePos);

			// Only the left button starts a drag.
			if (theKey == KeyCode.Mouse0 &&
				_ruler != null)
			{
				_ruler.startDragging(this);
			}
		}
		public override string GetTypeName()
		{
			return TypeName;
		}

		#region Tooltip stuff

		public void OnContextParam(string theName, ref string theValue, ref bool theResult)
		{
			// Acts only if no earlier handler resolved the name and the slot has a resolved
			// ability.
			if (!theResult && isHasItem && scrollAbility != null)
			{
				switch (theName)
				{
					case "hotkey_info":
						if (slotIndex >= 0)
						{ 
							// The hotkey text id is built from the slot index; slotIndex 2 gives
							// "SpellbookQuickScrollHotkey_Scroll2".
							theValue = TextManager.Singleton.ParseAndFormat("SpellbookQuickScrollHotkeyInfo_Tablets", new object[]{"SpellbookQuickScrollHotkey_Scroll" + slotIndex});
							theResult = true;
						}
						break;
				}

				if (!theResult)
				{
					// Names not handled above fall back to the shared ability parameters.
					Helper.GetAbilityContextParam(scrollAbility, theName, ref theValue, ref theResult);
				}
			}
		}

		private void _hideTooltip()
		{
			Gui.ToolTip.Hide(ABILITY_TOOLTIP_FORM);
		}

		private void _showTooltip()
		{
			// Tooltip choice order: spellbook text first, then battle-start cooldown, then the
			// default.
			if(_isSpellbookMode)
			{
				this.setScrollBookTooltip();
			}
			else if( cooldownOnBattleStart && 0 < scrollCooldown )
				setBattleStartCooldownTooltip();
			else
			{
				setDefaultTooltip();
			}
			Gui.ToolTip.ForceShow(this, ABILITY_TOOLTIP_FORM, _toolTipDelay);
		}

		#endregion

		private void _setImageName(string abilityIcon)
		{
			if (this._scrollImage != null)
			{
				if(!string.IsNullOrEmpty(abilityIcon))
				{
					_imageName = abilityIcon;
					_scrollImage.ImageId = _imageName;
				}
				else
				{ 
					_scrollImage.ImageId = string.Empty;
				}
			}
		}




		#region IToolTipOwner
		public ToolTipData ToolTip { get { return _toolTipData; } }
		#endregion

		#region IDragDropElement
		/// <summary>
		/// Also shows or hides the drop-target highlight image.
		/// </summary>
		public bool AllowDrop
		{
			get { return _isAllowDrop; }
			set
			{
				_isAllowDrop = value;
				if (_imageCanDragHere != null)
					_imageCanDragHere.Visible = _isAllowDrop;
			}
		}
		#endregion

		bool IToolTipOwner.IsMouseOver { get { return IsMouseOver; } }
	}

}
