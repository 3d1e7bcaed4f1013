/*
 * Shows one army unit as a cell in the army manager, with its icon, a tier border, a count plank,
 * a selection frame, an upgrade marker, a sale marker and lock icons. The init methods all go
 * through _init, which loads the unit's description from the session. _fillUnitInfo then picks the
 * icon and border index, and _updateWidgets writes them to the bound child widgets. _updateWidgets
 * does nothing until OnAddedToParent has set _bControlsInited, so state set before attaching is
 * drawn on attach. Mouse events and the per-frame touch handling in OnUpdate drive selection, the
 * full info form, the external info widget and dragging through an IDragDropRuler.
 */
using System;
using System.Collections.Generic;
using Common;
using Gui.Interfaces;
using UnityEngine;

namespace Gui
{
	/// <summary>
	/// A cell that can be dragged and dropped, owns a tooltip, takes mouse events and can blink its
	/// selection frame.
	/// </summary>
	public class StoreUnitWidget : CustomWidget, IDragDropElement, IToolTipOwner, IMouseEventsSubscriber, IBlinker
		{
		#region enum

		/// <summary>
		/// Mode decides behaviour: Shop cells stay enabled at a zero count, Stack cells take the
		/// border tier from the description, and only Store cells show the unknown-unit tooltip.
		/// </summary>
		public enum Mode
			{
			Unknown = -1,
			Store = 0,
			Stack,
			Shop,
			// The army manager's name for Store: the units of its store and graveyard tabs.
			Sklep = Store,
			}

		/// <summary>
		/// The value is an index into _forms and, through borderSize, the default row of
		/// _imgBorder.
		/// </summary>
		public enum SizeType
			{
			Unknown = -1,
			Big = 0,
			Small,
			}

		/// <summary>
		/// Reported through onSendLockIconType, based on which lock icon control is visible.
		/// </summary>
		public enum LockIconType
			{
			None,
			Army,
			Garrison
			}

		public enum StoreUnitEvent
			{
			MouseEnter = 0,
			MouseLeave,
			}

		/// <summary>
		/// The action the unit info panel offers for the selected unit.
		/// </summary>
		public enum ActionType
			{
			Upgrade,
			Resurrect,
			}

		#endregion

		/// <summary>
		/// Raised from MouseButtonClick with the same key, position and click count.
		/// </summary>
		public delegate void mouseButtonClick(StoreUnitWidget widget, KeyCode theKey, Geom2d.Vector thePos, int theClickCount);
		public delegate void selectEvent(StoreUnitWidget widget, bool bSelected);

		static private Common.Logger.Logger			_log					= Common.Logger.Logger.get(typeof(StoreUnitWidget));

		public const string							TypeName				= "store_unit";
		/// <summary>
		/// The position of each name equals its SizeType value, and _preConstructWidget relies on
		/// this when it maps a form name to a size.
		/// </summary>
		static private string[]						_forms					= {"store_unit_big", "store_unit_small"};

		private const string						_resFormFolder			= "textures/interface/army_manager/";
		/// <summary>
		/// Backgrounds for cells without a description, indexed by stack tier; an out-of-range tier
		/// falls back to index 0.
		/// </summary>
		static private string[]						_iconBack				= {"unit_back_tir1", "unit_back_tir2", "unit_back_tir3"};
		/// <summary>
		/// Rows are picked by borderSize and columns by _borderId, which is the tier value plus 1;
		/// for example, tier value 0 gives the second entry, "unit_border_t1". The last column of
		/// each row is the coming-soon border.
		/// </summary>
		static private string[][]					_imgBorder				= {new string[]{"unit_border", "unit_border_t1", "unit_border_t2", "unit_border_t3", "unit_border_small_coming_soon"},
																			   new string[]{"unit_border_small", "unit_border_t1_small", "unit_border_t2_small", "unit_border_t3_small", "unit_border_small_coming_soon"}};
		/// <summary>
		/// Indexed by the same _borderId as _imgBorder but has one fewer entry, so _borderId must
		/// stay within 0..3.
		/// </summary>
		static private string[]						_imgCountPlank			= {"unit_border_pl", "unit_border_t1pl", "unit_border_t2pl", "unit_border_t3pl"};
		public const string							resUnitsFolder			= "textures/units/";
		/// <summary>
		/// Three icons per class in tier order; the index is class * 3 + tier, so class value 2
		/// with tier value 1 gives index 7, "unit_icon_defender_t2".
		/// </summary>
		static private string[]						_unitIcons				= {"unit_icon_gunner_t1", "unit_icon_gunner_t2", "unit_icon_gunner_t3",
																			   "unit_icon_warrior_t1", "unit_icon_warrior_t2", "unit_icon_warrior_t3",
																			   "unit_icon_defender_t1", "unit_icon_defender_t2", "unit_icon_defender_t3",
																			   "unit_icon_mage_t1", "unit_icon_mage_t2", "unit_icon_mage_t3",
																			   "unit_icon_support_t1", "unit_icon_support_t2", "unit_icon_support_t3"};

		#region ToolTip variables
		protected ToolTipData						mToolTip				= new ToolTipData();
		[BindAttribute("tooltip_form")]
		protected string							mToolTipName			= string.Empty;
		[BindAttribute("tooltip_delay")]
		protected float								mToolTipDelay			= 0.3f; // 3е на увеличение тулитипа подразделения
		/// <summary>
		/// When FixedTooltipPosition is set, _showTooltip adds this offset to the centre of the
		/// root rectangle.
		/// </summary>
		protected Geom2d.Vector						mTooltipPosition		= new Geom2d.Vector (0, 0);
		#endregion

		#region members
		/// <summary>
		/// When set, this replaces the size-derived row used for _imgBorder.
		/// </summary>
		public System.Nullable<int>					_borderSize				= null;
		bool										_showUpgrades			= true;
		bool										_showRuleButtons		= true;
		private	bool								_mouseOverWidget		= false;
		private bool								_locked					= false;
		private bool								_isComingSoon			= false;
		private bool								_showGarrisonIcon		= false;
		public bool									FixedTooltipPosition;
		/// <summary>
		/// Only read in _updateFullInfoState.
		/// </summary>
		public bool									NeedShowFullInfo;
		/// <summary>
		/// When set, this hides the sale marker and the upgrade marker and lets the action button
		/// show.
		/// </summary>
		public bool									NeedShowAction;
		public string								ActionToolTip			= string.Empty;
		/// <summary>
		/// _init adds handlers to these with += instead of replacing them.
		/// </summary>
		public mouseButtonClick						clickListener			= null;
		public selectEvent							selectListener			= null;
		private bool								_bAllowDrop				= false;

		/// <summary>
		/// Cleared in Reset and when the widget is removed from its parent.
		/// </summary>
		public Action<LockIconType> onSendLockIconType { get; set; }
		#endregion

		#region Construct

		/// <summary>
		/// Reset runs here only when the runtime type is exactly StoreUnitWidget; for a derived
		/// type this constructor leaves it out.
		/// </summary>
		public StoreUnitWidget(string formName)
			{
			_createBlinker();
			_preConstructWidget(formName);
			if (this.GetType() == typeof(StoreUnitWidget))
				Reset();
			}

		public StoreUnitWidget(SizeType _size)
			{
			_createBlinker();
			_preConstructWidget(_size);
			if (this.GetType() == typeof(StoreUnitWidget))
				Reset();
			}

		/// <summary>
		/// Returns the cell to an empty state: a uid and stack id of uint.MaxValue, Mode.Unknown,
		/// tier MAX_VAL, and no ruler or listeners.
		/// </summary>
		public override void Reset()
			{
			base.Reset();
			onSendLockIconType	= null;

			showBackInfo = true;
			infinitShopCount = false;

			_init(null, uint.MaxValue, Mode.Unknown, uint.MaxValue, Units.UnitTir.MAX_VAL, uint.MaxValue, 0, null, null);
			}

		/// <summary>
		/// Accepts exactly one argument, either a form name or a SizeType. A name not found in
		/// _forms leaves size unchanged; for example, "store_unit_small" matches index 1 and gives
		/// Small.
		/// </summary>
		public void _preConstructWidget(params object[] list)
			{
			if (list == null || list.Length != 1)
				return;

			object o = list[0];
			if (o.GetType() == typeof(string))
				{
				string	s = (string)o;
				for (int i = 0; i < _forms.Length; ++i)
					{
					if (_forms[i] == s)
						{
						size = (SizeType)i;
						break;
						}
					}
				}
			else
			if (o.GetType() == typeof(SizeType))
				size = (SizeType)o;
			}

		public override string GetTypeName()
			{
			return GetTypeName(size);
			}

			/// <summary>
			/// Returns an empty string for Unknown; otherwise returns the form name at the size's
			/// index.
			/// </summary>
			public static string GetTypeName(SizeType _size)
			{
			if (_size == SizeType.Unknown)
				return (string.Empty);
			return (_forms[(int)_size]);
			}

		public static bool isSupportedForm(string formName)
			{
			for (int i = 0; i < _forms.Length; ++i)
				{
				if (_forms[i] == formName)
					return (true);
				}
			return (false);
			}

		/// <summary>
		/// A shop cell gets no ruler and no listeners, so it cannot be dragged and raises no click
		/// events.
		/// </summary>
		internal void	initShopItem(uint _creatureUid, uint _shopCount)
			{
			_init(null, _creatureUid, Mode.Shop, _shopCount, Units.UnitTir.MAX_VAL, uint.MaxValue, 0, null, null);
			}

		public void initStoreItem(IDragDropRuler _ruler, uint _creatureUid, uint _storeCount, Units.UnitTir _stackTir, StoreUnitWidget.mouseButtonClick unitButtonClick, StoreUnitWidget.selectEvent unitSelect, bool locked)
			{
			// Set before _init, because _fillUnitInfo and _updateWidgets read the lock state.
			_locked = locked;
			_init(_ruler, _creatureUid, Mode.Store, _storeCount, _stackTir, uint.MaxValue, 0, unitButtonClick, unitSelect);
			}

		public void initStackItem(IDragDropRuler _ruler, uint _creatureUid, uint _storeCount, Units.UnitTir _stackTir, uint _stackId, uint _leadershipLimit, StoreUnitWidget.mouseButtonClick unitButtonClick, StoreUnitWidget.selectEvent unitSelect)
			{
			_init(_ruler, _creatureUid, Mode.Stack, _storeCount, _stackTir, _stackId, _leadershipLimit, unitButtonClick, unitSelect);
			}

		/// <summary>
		/// unitTier first takes the passed tier and is replaced only if a description loads. A
		/// leadership limit of 100 with a cost of 15 gives limitCount 6 (integer division); with
		/// storeCount 4, leadership is 60. Without a session, this returns after storing the fields
		/// and leaves the description and widgets as they were.
		/// </summary>
		private void _init(IDragDropRuler _ruler, uint _creatureUid, Mode _mode, uint _storeCount, Units.UnitTir _stackTir, uint _stackId, uint _leadershipLimit, StoreUnitWidget.mouseButtonClick unitButtonClick, StoreUnitWidget.selectEvent unitSelect)
			{
			creatureUid		= _creatureUid;
			mode			= _mode;
			storeCount		= _storeCount;
			stackTier		= _stackTir;
			unitTier		= stackTier;
			leadership		= 0;
			limitCount		= uint.MaxValue;
			stackId			= _stackId;
			canDrag			= true;
			this._ruler		= _ruler;

			if (unitButtonClick != null)
				clickListener += unitButtonClick;
			if (unitSelect != null)
				selectListener += unitSelect;

			// _session is read once, when the widget is constructed.
			if (_session == null)
				return;

			if (creatureUid != uint.MaxValue)
				_loadUnitDescription(creatureUid);

			// With a limit of 0, limitCount stays uint.MaxValue, and _updateWidgets then uses the
			// store count text instead of count/limit.
			if (_leadershipLimit > 0 && unitDesc != null)
				{
				limitCount = _leadershipLimit / unitDesc.leaderShipCost;
				leadership = unitDesc.leaderShipCost * storeCount;
				}

			// A tier of MAX_VAL means the caller gave no stack tier, so the description's tier is
			// used instead.
			if (stackTier == Units.UnitTir.MAX_VAL)
				stackTier = unitTier;

			_fillUnitInfo();
			}

		#endregion

		#region public methods

		/// <summary>
		/// Refreshes the count and lock state without reloading the description.
		/// </summary>
		public void		updateStoreItem(uint _storeCount, bool locked)
			{
			storeCount = _storeCount;
			_locked = locked;
			_fillUnitInfo();
			}

		#endregion

		#region fields
		Logic.LogicSession							_session				= GameCore.getSession();

		public DataStructs.ArmyUnit unitDesc				{ get; private set; }
		public uint									creatureUid				{ get; private set; }
		public uint									stackId					{ get; private set; }
		public Mode									mode					{ get; private set; }
		public SizeType								size					{ get; private set; }
		public uint									storeCount				{ get; private set; }
		public uint									limitCount				{ get; private set; }
		public Units.UnitTir						unitTier				{ get; private set; }
		public Units.UnitTir						stackTier				{ get; private set; }
		public uint									leadership				{ get; private set; }

		public bool									showBackInfo			{ get; set; }
		public bool									infinitShopCount		{ get; set; }
		#endregion

		#region IDragDropElement
		
		private	IDragDropRuler						_ruler					= null;

		public bool AllowDrop														{ get { return(_bAllowDrop); } set { _bAllowDrop = value; } }
		
		#endregion

		#region properties

		/// <summary>
		/// The setter redraws the frame only when the value changes and does not notify
		/// selectListener; _setSelectionInternal does that.
		/// </summary>
		public bool Select
			{
			get { return(_bSelected); }
			set
				{
				if (_bSelected != value)
					{
					_bSelected = value;
					_updateSelectionWidget();
					}
				}
			}

		#region ToolTip

		protected string	mToolTipText
			{
			get { return mToolTip.TextId; }
			set { mToolTip.TextId = value; }
			}

		public string		ToolTipName
			{
			get { return mToolTipName; }
			set { mToolTipName = value; }
			}

		public float		ToolTipDelay
			{
			get { return mToolTipDelay; }
			set { mToolTipDelay = value; }
			}
		
		#endregion

		[BindAttribute("borderSize")]
		public int borderSize { get { return (_borderSize.HasValue) ? (_borderSize.Value) : ((int)size); } set { _borderSize = value; } }

		/// <summary>
		/// Takes effect at once for the upgrade marker, and in _loadUnitDescription the next time
		/// the description loads.
		/// </summary>
		public bool showUpgrades { get { return _showUpgrades; } set { _showUpgrades = value; _updateUpgradeState(); } }

		public bool showRuleButtons { get { return _showRuleButtons; } set { _showRuleButtons = value; } }

		public bool showGarrisonIcon { get { return _showGarrisonIcon; } set { _showGarrisonIcon = value; _updateIcon(); } }
		#endregion

		public ToolTipData ToolTip { get { return(mToolTip); } }
		public Geom2d.Vector TooltipPosition { get { return(mTooltipPosition); } set { mTooltipPosition = value; } }

		#region Adding/removing widget
		/// <summary>
		/// Subscribes to the child buttons and sets _bControlsInited before redrawing; until this
		/// runs, _updateWidgets and _updateUpgradeState return early.
		/// </summary>
		public override void OnAddedToParent()
			{
			base.OnAddedToParent();
			_info.Listener						+= OnButtonEvent;
			_infoButton.Listener				+= OnButtonEvent;
			_actionButton.Listener				+= OnButtonEvent;
			_bControlsInited						= true;
			_fillUnitInfo();
			}

		public override void OnRemovedFromParent()
			{
			base.OnRemovedFromParent();
			onSendLockIconType	= null;
			}
		#endregion

		#region protected methods
		/// <summary>
		/// The player's upgrade list is passed only when showUpgrades is set, and equipment only
		/// when the player description exists. If the lookup fails, unitDesc becomes null while
		/// unitTier and Name keep their old values.
		/// </summary>
		private void _loadUnitDescription(uint uid)
			{
			SharedTypes.UpgradeUnitDataList upgradeUnitList = null;

			if ( _showUpgrades)
				{
				if (_session.playerData != null && _session.playerData.description != null)
					{
					upgradeUnitList = _session.playerData.description.listUpgradeCreatures;
					}
				}

			// Before the hero's description has come there is no equipment to apply.
			unitDesc = DataStructs.UpgradeUnit.UpgradeUnitManager.getInstanceDescription(uid, upgradeUnitList, _session.playerData != null && _session.playerData.description != null ? _session.playerData.description.equipment : null);
			if (unitDesc == null)
				{
				_log.ErrorA("Army description id {0} not found", uid);
				return;
				}
			unitTier = unitDesc.tier;
			Name = unitDesc.shortcut;
			}

		/// <summary>
		/// For a cell without a description, the background comes from the stack tier. For a known
		/// unit, the cell is enabled in Shop mode or when the count is not zero, and Stack cells
		/// take the border tier from the description.
		/// </summary>
		private void	_fillUnitInfo()
			{
			string	icon = string.Empty;

			_bEnable			= true;
			_borderId			= 0;
			int icoTir			= (int)stackTier;
			if (unitDesc == null) //Неизвестный юнит
				{
				if (icoTir < 0 || icoTir >= _iconBack.Length)
					icoTir = 0;
				icon = _resFormFolder + _iconBack[icoTir];
				}
			else
				{
				_bEnable = mode == Mode.Shop || storeCount != 0;

				icon = resUnitsFolder + unitDesc.icon;
				if (mode == Mode.Stack)
					icoTir = (int)unitTier;
				}

			// The sale marker is hidden first, so it stays hidden when there is no credits list.
			if (_saleGizmo != null)
				_saleGizmo.Visible = false;
							
			if (_session != null && _session.playerData != null && _session.playerData.itemsForCredits != null)
				{
				if (_saleGizmo != null)
					{
					SharedTypes.ItemForCredits2 item = _session.playerData.itemsForCredits.getCreatureCorrespondedItemForClients(creatureUid);
						// The marker shows only for a credit item whose tag2 equals 2, and never
						// while the action button mode is on.
						_saleGizmo.Visible = !NeedShowAction && item != null && item.tag2 == 2;
					}

				// A locked unit with no matching credit item is drawn as coming soon. This value
				// is recomputed only when the credits list exists.
				_isComingSoon = _locked && _session.playerData.itemsForCredits.getCreatureCorrespondedItemForClients(creatureUid) == null;
				}

			// For example, a tier value of 2 gives _borderId 3, the last tier border.
			_borderId = icoTir + 1;
			_updateWidgets(icon);
			}

		/// <summary>
		/// Images are set first, then visibility. The coming-soon branch runs last so it overrides
		/// the icon, border, plank and overlays. _updateActionState is called after
		/// _updateFullInfoState because it hides the upgrade markers that _updateFullInfoState has
		/// just shown again.
		/// </summary>
		private void	_updateWidgets(string icon)
			{
			// Пока нет контролов, мы не начали
			if (_bControlsInited == false)
				return;
			
			_iconWidget.ImageId			= icon;
			_border.ImageId				= _resFormFolder + _imgBorder[borderSize][_borderId];
			_count_plank.ImageId		= _resFormFolder + _imgCountPlank[_borderId];

			_updateSelectionWidget();

			// The dark overlay covers disabled cells, known units that are locked, and units that
			// cannot be dragged.
			_disable.Visible			= !_bEnable || (_bEnable && unitDesc != null && _locked) || !canDrag;
			_question.Visible			= false;
			// The count is hidden only for shop cells with an unlimited count, and also for locked
			// units.
			_count.Visible				= mode != Mode.Shop || (mode == Mode.Shop && !infinitShopCount);
			_count.Visible				&= !_locked;
			_count_plank.Visible		= mode != Mode.Shop || (mode == Mode.Shop && !infinitShopCount);
			_count_plank.Visible		&= unitDesc != null;
			_stackInfo.Visible			= unitDesc == null;

			if (unitDesc != null)
				{
				string	txt;
				// A stack cell with a leadership limit shows "count/limit"; every other cell shows
				// only the count.
				if (limitCount != uint.MaxValue)
					txt = TextManager.Singleton.ParseAndFormat("AM_UnitStackCount", storeCount, limitCount);
				else
					txt = TextManager.Singleton.ParseAndFormat("AM_UnitStoreCount", storeCount);

				_count.Text			= txt;

				string	icoName		= _unitIcons[(int)unitDesc.unitClass * 3 + (int)unitTier];
				_info.ImageId		= _resFormFolder + icoName;
				if (!_locked)
					_info.ToolTip.TextId = "AM_Unit_Class_Name_" + unitDesc.unitClass.ToString();
				}
			else
			if (showBackInfo)
				{
				string	tierInfo = string.Empty;

				// Lists one tier name per line, up to the stack tier; for example, tier value 2
				// gives three lines, AM_Tier_Name_1 to AM_Tier_Name_3.
				if (mode == Mode.Stack)
					{
					for (int i = 0; i <= (int)stackTier; i++)
						{
						if (i > 0)
							tierInfo += "\n";
						tierInfo += Common.TextManager.Singleton.ParseAndFormat("AM_Tier_Name_" + (i + 1));
						}
					}
				_stackInfo.Text = tierInfo;
				}

			if (_isComingSoon == true)
				{
				_iconWidget.Visible		= false;
				// Uses the last column of the border row, the coming-soon frame.
				_border.ImageId			= _resFormFolder + _imgBorder[(int)borderSize][_imgBorder[borderSize].Length - 1];
				_count_plank.Visible	= false;
				_disable.Visible		= false;
				_question.Visible		= false;
				_info.Visible			= false;
				}

			_updateFullInfoState();
			_updateActionState();
			}

		private void _updateSelectionWidget()
			{
			if (_selector == null)
				return;
			// A coming-soon cell never shows the selection frame.
			_selector.Visible			= (_bSelected && !_isComingSoon);
			}

		#region IBlinker
		private HighlightBlinker					_blinker;

		/// <summary>
		/// A blinking unit shows its selection frame on every highlight; off restores the frame of
		/// the real selection.
		/// </summary>
		private void _createBlinker()
			{
			_blinker = new HighlightBlinker(on =>
				{
				if (on && _selector != null)
					_selector.Visible = true;
				else
					_updateSelectionWidget();
				});
			}

		/// <summary>
		/// _blinker is advanced each frame from OnUpdate.
		/// </summary>
		public bool blinking
			{
			get { return _blinker.blinking; }
			set { _blinker.blinking = value; }
			}

		public BlinkStrategy blinkStrategy
			{
			get { return _blinker.blinkStrategy; }
			set { _blinker.blinkStrategy = value; }
			}

		public BlinkStrategy makeDefaultBlinkStrategy()
			{
			return _blinker.makeDefaultBlinkStrategy();
			}
		#endregion

		private Widget _getWidget(string name)
			{
			Widget widget = FindWidget(name);
			if (widget == null)
				_log.ErrorA("Widget {0} not found in {1}", name, TypeName);
			return widget;
			}
		#endregion

		#region Internal states updating

		/// <summary>
		/// Reloads the description by uid so that new upgrades or equipment apply, then refreshes
		/// only the upgrade markers and not the rest of the cell.
		/// </summary>
		public void updateInternalState()
			{
			if (unitDesc != null)
				_loadUnitDescription(unitDesc.uid);
			_updateUpgradeState();
			}

		/// <summary>
		/// Looks up the upgrade level one above the current one. If it exists, upgrading is active
		/// and is ready when its cost is at most the player's money; if it does not exist, the
		/// tooltip says all upgrades are done. The marker shows only at a level above 0, and its
		/// frame is the level minus 1, so level 2 shows frame 1.
		/// </summary>
		private void _updateUpgradeState()
			{
			if ( _bControlsInited == false)
				return;
			_upgradeImage.Visible = false;
			_upgradeActive.Visible = false;

			if ( unitDesc == null || _locked == true || _showUpgrades == false)
				return;

			string tooltip = string.Empty;
			bool readyToUpgrade = false, bActive = false;
			DataStructs.UpgradeUnit.UpgradeUnitDescription upgrDesc = DataStructs.UpgradeUnit.UpgradeUnitManager.getUpgrDescByCreatureId(unitDesc.uid);

			if ( upgrDesc != null && upgrDesc.getUpgradesCount() != 0)
				{
				DataStructs.UpgradeUnit.UpgradeDescOneLevel upgrLevel = upgrDesc.getUpgradeDescByLevel( (int)unitDesc.upgradeLevel + 1);
				if (upgrLevel != null)
					{
					if (upgrLevel.level > (long)unitDesc.upgradeLevel)
						{
						bActive = true;
						long money = GameCore.getSession().playerData.description.GetMoney(SharedTypes.MoneyType.Money);
						if ( upgrLevel.cost <= money)
							readyToUpgrade = true;

						tooltip = Logic.UpgradeUnitHelper.getTooltipString(upgrLevel, Logic.UpgradeUnitState.Active, unitDesc);
						}
					} 
				else
					{
					tooltip = Logic.UpgradeUnitHelper.getTooltipString(null, Logic.UpgradeUnitState.AllUpgradesComplete, unitDesc);
					}
				}

			_upgradeImage.Visible = unitDesc.upgradeLevel > 0 && !NeedShowAction;
			_upgradeActive.Visible = _upgradeImage.Visible && bActive && readyToUpgrade;
			_upgradeTooltip.Visible = _upgradeImage.Visible;
			_upgradeTooltip.ToolTip.Text = tooltip;

			if ( unitDesc.upgradeLevel > 0)
				_upgradeImage.ImageFrame = unitDesc.upgradeLevel - 1;
			}
		#endregion

		#region Widget events

		/// <summary>
		/// Selects the cell and notifies selectListener on every press.
		/// </summary>
		public override void		MouseButtonDown(KeyCode theKey, Geom2d.Vector thePos)
			{
			base.MouseButtonDown(theKey, thePos);

			Audio.SoundManager.Singleton.PlaySound("button_click");
			_setSelectionInternal(true);
			_updateFullInfoState();
			_updateActionState();
		    // A finger's press (passed on as the left button) is no mouse click: its long press opens the full info.
		    _bClickedWidget = Input.touchCount == 0;

			// Dragging starts from the press only while the tutorial runs; otherwise it starts
			// from touch movement in OnUpdate.
			if ( _ruler != null && TutorialManager.Singleton.Started == true)
				_ruler.startDragging(this);
			}
		
		/// <summary>
		/// Clears the selection without notifying selectListener.
		/// </summary>
		public void OnHideUnitInfo()
		{
			_bSelected = false;
			_updateSelectionWidget();
		}

		public override void		MouseButtonClick(KeyCode theKey, Geom2d.Vector thePos, int theClickCount)
			{
			base.MouseButtonClick(theKey, thePos, theClickCount);
			if (clickListener != null)
				clickListener(this, theKey, thePos, theClickCount);
			_updateFullInfoState();
			_updateActionState();
			}

		public override void		MouseDrag(Geom2d.Vector thePos)
			{
			base.MouseMove(thePos);
			}

		/// <summary>
		/// The flag stops repeated enter events from re-running the logic. Unknown or locked units
		/// show only the unknown tooltip, and while a drag is in progress nothing is refreshed.
		/// </summary>
		public override void		MouseEnter()
			{
			base.MouseEnter();

			if (_mouseOverWidget)
				return;
			_mouseOverWidget = true;

			if ( _ruler != null )
				_ruler.setMouseOver(this);

			if (unitDesc == null || _locked == true)
				{
				_showUnknownTooltip();
				return;
				}

			if ( _ruler != null && _ruler.isDragging() == true)
				{
				return;
				}

			_updateFullInfoState();
			_updateActionState();
			}

		/// <summary>
		/// Shows only for a single touch and when there is no external info widget. In fixed mode,
		/// with a 1024x768 root rectangle and an offset of (10, -20), the tooltip goes to (522,
		/// 364).
		/// </summary>
		private void _showTooltip()
			{
			if (Input.touches.Length != 1)
				return;
			if (externalInfoWidget != null)
				return;

			UnitInfoTooltipForm frm = null;

			if (FixedTooltipPosition == true)
				{
				Geom2d.Vector	tooltipPos = new Geom2d.Vector(Root.WorldRect.Width, Root.WorldRect.Height);

				tooltipPos.X /= 2;
				tooltipPos.Y /= 2;
				tooltipPos = tooltipPos + TooltipPosition;

				frm = Gui.ToolTip.ForceShow((IToolTipOwner)this, tooltipPos, ToolTipName, ToolTipDelay) as UnitInfoTooltipForm;
				}
			else
				{
				frm = Gui.ToolTip.ForceShow((Widget)this, ToolTipName, ToolTipDelay) as UnitInfoTooltipForm;
				}
			frm.setUnitDescription(unitDesc, null, null, _showUpgrades, false, false);
			}

		private bool		_bInfoShown				= false;
		public void		showInfo()
			{
			_showInfo(true);
			}
		private void		_hideInfo()
			{
			_showInfo(false);
			}

		/// <summary>
		/// If there is no description or the cell is coming soon, showing is undone and the widget
		/// is hidden again.
		/// </summary>
		private void		_showInfo(bool bShow)
			{
			if (externalInfoWidget == null)
				return;
			externalInfoWidget.Visible = bShow;
			_bInfoShown = bShow;

			if (_bInfoShown)
				{
				if (unitDesc != null && !_isComingSoon)
					externalInfoWidget.setUnitDescription(unitDesc, null, null, _showUpgrades, _showRuleButtons, _locked, NeedShowAction);
				else
					{
					_bInfoShown = false;
					externalInfoWidget.Visible = false;
					}
				}
			}

		/// <summary>
		/// Shows only in Store mode, using a generic tooltip form.
		/// </summary>
		private void		_showUnknownTooltip()
			{
			if (mode == Mode.Store)
				{
				ToolTip.TextId = "AM_Unknown_UnitToolTip";
				Gui.ToolTip.ForceShow((Widget)this, "ToolTip2Form", ToolTipDelay);
				}
			}

		public override void		MouseLeave()
			{
			// Skip when mouse moved to children
			if (Manager.Singleton.OverWidget != null && Manager.Singleton.OverWidget.Parent != null &&
				Manager.Singleton.OverWidget.Parent == this)
				return;

			base.MouseLeave();

			if ( _ruler != null)
				_ruler.setMouseOver(null);

			_mouseOverWidget = false;

			_updateFullInfoState();
			_updateActionState();

			// Hides both the unknown-unit tooltip and the unit tooltip, whichever is open.
			Gui.ToolTip.Hide("ToolTip2Form");
			Gui.ToolTip.Hide(ToolTipName);
			}

		/// <summary>
		/// Drop and cancel both go to the ruler, with a flag that tells them apart.
		/// </summary>
		public virtual void OnDragDrop(object theData)
			{
			if (_ruler == null)
				return;
			_ruler.onDragResult(this, true, theData);
			}

		public virtual void OnDragCancel(object theData)
			{
			if (_ruler == null)
				return;
			_ruler.onDragResult(this, false, theData);
			}

		/// <summary>
		/// A click on the info button opens the full info form and listens for it to close. On
		/// MouseLeave from any child, the code checks whether the pointer is back on this cell and
		/// hides the tooltip only if it is not.
		/// </summary>
		public void						OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, System.Object theParam)
			{
			if (theButton == _infoButton)
				{
				switch (theEvent)
					{
					case ButtonEvent.Click:
						{
						_mouseOverWidget = false;
						_updateFullInfoState();

						var formInfo = UnitFullInfoForm.Show(unitDesc);
						formInfo.Listener += _formListener;

						_setSelectionInternal(true);
						break;
						}
					case ButtonEvent.MouseLeave:
						{
						_mouseOverWidget = Manager.Singleton.OverWidget == this;

						// Если мышь выходит на дочерний элемнт 
						if (_mouseOverWidget == false)
							Gui.ToolTip.Hide(ToolTipName);

						_updateFullInfoState();
						_updateActionState();
						break;
						}
					}
				}

			if (theButton == _actionButton)
				{
				switch (theEvent)
					{
					case ButtonEvent.Click:
						{
						if ( _ruler != null)
							_ruler.onAction(this);
						_setSelectionInternal(true);
						break;
						}
					case ButtonEvent.MouseLeave:
						{
						_mouseOverWidget = Manager.Singleton.OverWidget == this;

						// Если мышь выходит на дочерний элемнт 
						if (_mouseOverWidget == false)
							Gui.ToolTip.Hide(ToolTipName);

						_updateFullInfoState();
						_updateActionState();
						break;
						}
					}
				}

			if (theButton == _info)
				{
				switch (theEvent)
					{
					case ButtonEvent.MouseLeave:
						{
						_mouseOverWidget = Manager.Singleton.OverWidget == this;

						// Если мышь выходит на дочерний элемнт 
						if (_mouseOverWidget == false)
							Gui.ToolTip.Hide(ToolTipName);

						_updateFullInfoState();
						_updateActionState();
						break;
						}
					}
				}

			}

		/// <summary>
		/// Notifies selectListener even when the selection did not change.
		/// </summary>
		private void _setSelectionInternal(bool select)
			{
			Select = select;

			if(selectListener != null)
				selectListener(this, Select);
			}

		/// <summary>
		/// When the full info form or the upgrade form closes, the upgrade markers here and in the
		/// external widget are refreshed, focus goes back to the parent, and the army manager
		/// redraws all unit widgets, because an upgrade can change them.
		/// </summary>
		public void _formListener(Form theForm, FormEvent theEvent, System.Object theParam)
			{
			if (theForm.GetTypeName() == UnitFullInfoForm.TypeName || theForm.GetTypeName() == "UpgradeCreatureForm")
				{
				if (theEvent == FormEvent.Deactivate)
					{
					_updateUpgradeState();
					if(externalInfoWidget != null)
						externalInfoWidget.updateUpgradeState();
					Manager.Singleton.SetFocus(Parent);
					ArmyManagerForm manager = Root as ArmyManagerForm;
					if (manager != null)
						manager.updateUnitWidgets();
					}
				}
			}

		/// <summary>
		/// Ends by refreshing the upgrade markers, so each caller of this method also redraws them.
		/// </summary>
		void _updateFullInfoState()
			{
			bool visible = NeedShowFullInfo;

			visible		&= unitDesc != null && unitDesc.uid != 16777215u;
			visible		&= !_locked;
			visible		&= _mouseOverWidget;
			visible		&= _ruler == null ? true : !_ruler.isDragging();
			visible		&= !TutorialManager.Singleton.Started;

			_infoButton.Visible = false;
			_updateUpgradeState();
			}

		void _updateActionState()
			{
			bool visible = NeedShowAction;

			visible		&= unitDesc != null && unitDesc.uid != 16777215u;
			visible		&= !_locked;
			visible		&= visible;
			visible		&= _ruler == null ? true : !_ruler.isDragging();

			_actionButton.ToolTip.Text = ActionToolTip;
			// The action button is never shown while an external info widget is attached.
			_actionButton.Visible = externalInfoWidget == null && visible;

			if (visible)
				{
				_infoButton.Visible = false;
				_upgradeImage.Visible = false;
				_upgradeActive.Visible = false;
				}
			}

		/// <summary>
		/// Handles a single touch only; with no touch or several touches, it clears _bClickedWidget
		/// and returns.
		/// </summary>
		public override void OnUpdate(float theDelta)
			{
			base.OnUpdate(theDelta);
			_blinker.update(theDelta);

			if (Input.touches.Length != 1)
				{
				_bClickedWidget = false;
				return;
				}

			bool bDrag = DragManager.Singleton.IsDrag;
			bool bThisDrag = bDrag && DragManager.Singleton.DragData.Equals(this);

			Touch touch = Input.touches[0];
			// Flips y, because Unity's touch origin is the bottom-left corner while the GUI uses
			// the top-left.
			Geom2d.Vector		curPos = new Geom2d.Vector((int)touch.position.x, (int)(Screen.height - touch.position.y));

			// The cell being dragged keeps handling the touch even when the finger has left it.
			if (bThisDrag == false && Manager.Singleton.HitTestWidget(this, curPos) == false)
				return;

			// The timer adds time before the switch runs, so a Began phase resets it to 0 straight
			// after adding.
			if (WorldClippingRect.Contains10(curPos * Manager.Singleton.ScaleFactor) == true)
				_fUnitFullInfoTimer += theDelta;

			switch (touch.phase)
				{
				case TouchPhase.Began:
					{
					_fUnitFullInfoTimer = 0;
					if (WorldClippingRect.Contains10(curPos * Manager.Singleton.ScaleFactor) == true)
						{
						_beginWidget = this;
						_bDragBegin = false;
						_aBeginPos = curPos;
						_setSelectionInternal(true);
						showInfo();
						}
					break;
					}
				case TouchPhase.Canceled:
				case TouchPhase.Ended:
					{
					// Dropping onto this cell itself, or onto an element that refuses drops, stops
					// the drag without a drop.
					if (bThisDrag == true)
						{
						if (Manager.Singleton.OverWidget == this)
							DragManager.Singleton.Stop();
						else
							{
							IDragDropElement element = Manager.Singleton.OverWidget as IDragDropElement;
							if (element != null && element.AllowDrop == true)
								{
								DragManager.Singleton.Drop(element);
								}
							else
								DragManager.Singleton.Stop();
							}
						}
					_beginWidget = null;
					_bClickedWidget = false;
					_bDragBegin = false;
					break;
					}
				case TouchPhase.Stationary:
					{
					// Long tap
					if (WorldClippingRect.Contains10(curPos * Manager.Singleton.ScaleFactor) == true &&
					    unitDesc != null && _locked == false && _beginWidget == this &&
						_bClickedWidget == false && TutorialManager.Singleton.Started == false &&
						_fUnitFullInfoTimer > _fUnitFullInfoLimit && _bDragBegin == false)
						{
						_mouseOverWidget = false;
						_updateFullInfoState();

						var formInfo = UnitFullInfoForm.Show(unitDesc);
						formInfo.Listener += _formListener;

						_setSelectionInternal(true);
						}
					break;
					}
				case TouchPhase.Moved:
					{
					if (_beginWidget == this && _bDragBegin == false)
						{
						Geom2d.Vector		dir = _aBeginPos - curPos;
						// Dragging starts once the finger moves more than a quarter of the width;
						// for example, a width of 120 gives 30 pixels.
						if (dir.Magnitude() > (Width >> 2) && _ruler != null)
							{
							_ruler.startDragging(this);
							_bDragBegin = true;
							}
						}
					break;
					}
				}
			}

		/// <summary>
		/// Seconds the touch has been held inside the cell; it resets when a touch begins.
		/// </summary>
		float		_fUnitFullInfoTimer		= 0;				// Таймер на показ информации о юните
		/// <summary>
		/// The hold time in seconds before a long tap opens the full info form.
		/// </summary>
		float		_fUnitFullInfoLimit		= 0.6f;				// Таймер на показ информации о юните

		#endregion

		#region Army Icon
		public bool canDrag
			{
			get;
			protected set;
			}

		/// <summary>
		/// Only while the garrison icon is shown, a unit whose creature appears in armySource
		/// cannot be dragged. The icons and the cell are then redrawn so the overlay shows this.
		/// </summary>
		public void checkCanDrag(List<SharedTypes.StackDescription> armySource)
			{
			canDrag = true;
			if (_showGarrisonIcon == true)
				{
				foreach (SharedTypes.StackDescription s in armySource)
					{
					if (s.creature_id == creatureUid)
						{
						canDrag = false;
						break;
						}
					}
				}

			_updateIcon();
			_fillUnitInfo();
			}

		/// <summary>
		/// In the army view, the garrison icon marks the unit; in the garrison view, the army icon
		/// does. Outside an ArmyManagerForm, the icons are left as they are.
		/// </summary>
		protected void _updateIcon()
			{
			if (_garrisonIconCtrl == null || _armyIconCtrl == null || _lockTooltip == null)
				return;

			if (_showGarrisonIcon == false)
				{
				_armyIconCtrl.Visible = false;
				_garrisonIconCtrl.Visible = false;
				_lockTooltip.Visible = false;
				return;
				}

			ArmyManagerForm manager = Root as ArmyManagerForm;
			if (manager != null)
				{
				switch (manager.armyType)
					{
					case ArmyManagerForm.ArmyType.Army:
						{
						_garrisonIconCtrl.Visible = !canDrag;
						_armyIconCtrl.Visible = false;
						_lockTooltip.ToolTip.TextId = "AM_Unit_LockForArmy_Tooltip";
						_lockTooltip.Visible = !canDrag;
						break;
						}
					case ArmyManagerForm.ArmyType.Garrison:
						{
						_garrisonIconCtrl.Visible = false;
						_armyIconCtrl.Visible = !canDrag;
						_lockTooltip.ToolTip.TextId = "AM_Unit_LockForGarrison_Tooltip";
						_lockTooltip.Visible = !canDrag;
						break;
						}
					}
				}
			}

		/// <summary>
		/// If both icons were visible, Garrison would be reported.
		/// </summary>
		private void _trySendLockIconType()
			{
			if (onSendLockIconType != null)
				{
				LockIconType type = LockIconType.None;

				if (_garrisonIconCtrl != null && _garrisonIconCtrl.Visible)
					{
					type = LockIconType.Garrison;
					}
				else if (_armyIconCtrl != null && _armyIconCtrl.Visible)
					{
					type = LockIconType.Army;
					}

				onSendLockIconType(type);
				}
			}

		bool IToolTipOwner.IsMouseOver
			{
			get { return(IsMouseOver); }
			}

		#endregion

		#region IMouseEventsSubscriber
		MouseListener IMouseEventsSubscriber.Listener { get; set; }

		/// <summary>
		/// A press shows the external info and reports the lock icon type; button up and click do
		/// nothing.
		/// </summary>
		void IMouseEventsSubscriber.MouseButtonDown(KeyCode theKey, Geom2d.Vector theWorldPos)
			{
			showInfo();
			_trySendLockIconType();
			}

		void IMouseEventsSubscriber.MouseButtonUp(KeyCode theKey, Geom2d.Vector theWorldPos){}
		void IMouseEventsSubscriber.MouseButtonClick(KeyCode theKey, Geom2d.Vector theWorldPos, int theClickCount){}
		#endregion
	
		#region controls
		/// <summary>
		/// Each field is bound to the child widget with the given name in the cell's form.
		/// </summary>
		[BindWidget("icon")]
		public ImageWidget			_iconWidget;
		[BindWidget("lock_tooltip")]
		protected HintAreaWidget	_lockTooltip = null;
		[BindWidget("border")]
		protected ImageWidget		_border;
		[BindWidget("count_plank")]
		protected ImageWidget		_count_plank;
		[BindWidget("selector")]
		protected ImageWidget		_selector;
		[BindWidget("disable")]
		protected ImageWidget		_disable;

		[BindWidget("count")]
		protected RichTextWidget		_count;
		[BindWidget("stackInfo")]
		protected RichTextWidget		_stackInfo;
		[BindWidget("upgrade")]		
		protected ImageWidget		_upgradeImage;
		[BindWidget("upgrade_tooltip")]
		protected HintAreaWidget	_upgradeTooltip;
		[BindWidget("upgrade_active")]
		protected ImageWidget		_upgradeActive;
		[BindWidget("question")]	
		protected ImageWidget		_question;

		[BindWidget("garrisonIconCtrl")]
		protected Widget			_garrisonIconCtrl;
		[BindWidget("armyIconCtrl")]
		protected Widget			_armyIconCtrl;

		[BindWidget("info")]		
		protected ButtonWidget		_info;
		[BindWidget("info_button")]
		protected ButtonWidget		_infoButton;
		[BindWidget("action_button")]
		protected ButtonWidget		_actionButton;

		[BindWidget("sale_gizmo")]
		protected ImageWidget		_saleGizmo;
		#endregion
		
		/// <summary>
		/// When set, this widget shows the unit info instead of a tooltip and hides the action
		/// button.
		/// </summary>
		public					ArmyUnitInfoWidget	externalInfoWidget			= null;

		/// <summary>
		/// Recomputed by _fillUnitInfo.
		/// </summary>
		bool					_bEnable					= false;
		bool					_bSelected					= false;
		/// <summary>
		/// The tier index plus 1, used as the column into _imgBorder and _imgCountPlank.
		/// </summary>
		int						_borderId					= 0;
		bool					_bControlsInited			= false;
		/// <summary>
		/// Where the touch started, used to measure the drag distance.
		/// </summary>
		Geom2d.Vector			_aBeginPos;
		bool					_bClickedWidget				= false;
		/// <summary>
		/// The cell where the current touch began; a long tap and a drag start only on that cell.
		/// </summary>
		Widget					_beginWidget				= null;
		bool					_bDragBegin					= false;
		}
}
