/*
 * Lets the player move creatures between a reserve store, a graveyard store called Sklep, and a
 * five-slot list of stacks for either the active army or the garrison. It supports drag and drop,
 * double click and count dialogs. updateData compares the session's hero description with local
 * copies, refreshes those copies and rebuilds the tab buttons, the store panel and the stack
 * panel. Every edit changes the local copies first, redraws with updateData(false), then sends the
 * result to the session and raises _updateCounter so that the echoed description update is
 * skipped. Static fields keep the selection, scroll positions, store history and the open instance
 * across openings.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Common;
using DataStructs;
using Geom2d;
using Gui.Interfaces;
using Logic;
using SharedTypes;
using UnityEngine;

namespace Gui
{
	/// <summary>
	/// Only one instance is open at a time, held in the static _form. The mouse subscription hides
	/// the unit info on clicks outside it, and the drag-drop ruler decides which StoreUnitWidget
	/// can be dragged and where it may land.
	/// </summary>
	public class ArmyManagerForm : Form, IMouseEventsSubscriber, IDragDropRuler
	{
		/// <summary>
		/// Selects which five-slot stack list is shown and edited: the active army or the garrison.
		/// </summary>
		public enum ArmyType
		{
			Army,
			Garrison
		}

		/// <summary>
		/// Selects between the reserve copies and the Sklep copies; Unknown makes every getter
		/// below return null.
		/// </summary>
		private enum StoreContainer
		{
			Unknown,
			ReserveStore,
			Sklep
		}

		/// <summary>
		/// Called by CloseForm with true, and only while the form is active.
		/// </summary>
		public delegate void onCloseAction(bool close);

		public new const string TypeName = "ArmyManagerForm";

		public const string PLAYER_VAR_DONT_SHOW_GRAVEYARD_HELP = "showGraveyardHelp";

		private const bool _bInverseOrder = false;

		private const bool _bShowInfoForUnknownUnits = true;

		protected static Common.Logger.Logger _Log = Common.Logger.Logger.@get(typeof(ArmyManagerForm));

		/// <summary>
		/// Stays true until the first full updateData pass; only on that pass can a pending new
		/// unit choose the store tab by its race.
		/// </summary>
		private bool _firstView = true;

		private bool _bCanDrag = true;

		/// <summary>
		/// While true, dropping a store unit on a stack fills the stack to its maximum without
		/// opening the count dialog.
		/// </summary>
		private bool _bAutoFullStack = true;

		private bool _bDragging;

		/// <summary>
		/// While false, OnUpdate keeps _bCanDrag at true, so Shift has no effect on dragging.
		/// </summary>
		private bool _bShiftDeactivateDrag;

		/// <summary>
		/// Set by _setStacksUnits around its two stack writes. The updateData calls made between
		/// them then leave the store panel alone until both stacks are final.
		/// </summary>
		private bool freezeUpdateStore;

		private MouseListener _mouseListener;

		private const string _ico_path = "textures/interface/army_manager/buster_ico_";

		private const string storeTabPrefix = "store_tab_";

		private const string storeTabTooltipPrefix = "AM_StoreTab_ToolTip_";

		[Gui.Widget.BindWidget("unitsStorePanel")]
		protected PanelWidget _storePanel;

		[Gui.Widget.BindWidget("armyPanel")]
		protected PanelWidget _armyPanel;

		[Gui.Widget.BindWidget("unitsStoreScroll")]
		protected ScrollBarWidget _storeScroll;

		[Gui.Widget.BindWidget("graveyard")]
		protected ButtonExWidget _graveyardBtn;

		[Gui.Widget.BindWidget("textForLockUnit")]
		protected RichTextWidget _textForLockUnit;

		[Gui.Widget.BindWidget("army_tab")]
		protected ButtonWidget _armyTabBtn;

		[Gui.Widget.BindWidget("garrison_tab")]
		protected ButtonWidget _garrisonTabBtn;

		[Gui.Widget.BindWidget("store_tab_")]
		protected ButtonWidget _storeTabTemplateBtn;

		[Gui.Widget.BindWidget("army_unit_info")]
		protected ArmyUnitInfoWidget _unitInfoWidget;

		private Dictionary<int, ButtonExWidget> _store_tabs = new Dictionary<int, ButtonExWidget>();

		/// <summary>
		/// Key of the graveyard tab in _store_tabs and _scrollPos. Race tabs use the race value as
		/// their key, so this value must differ from every race, or Dictionary.Add throws in
		/// _addTabButton.
		/// </summary>
		private int _graveyardTabId = 100;

		protected LogicSession _session = GameCore.getSession();

		/// <summary>
		/// Lookup copy of the session reserve, keyed by creature id. _checkStoreDifference removes
		/// entries from it, so it is valid again only after _fillTempData refills it.
		/// </summary>
		private Dictionary<uint, ArmyStoreDescription> _creaturesStoreDict = new Dictionary<uint, ArmyStoreDescription>();

		/// <summary>
		/// The same entry objects as _creaturesStoreDict, kept in session order for the history
		/// snapshot.
		/// </summary>
		private List<ArmyStoreDescription> _creaturesStoreList = new List<ArmyStoreDescription>();

		/// <summary>
		/// Lookup copy of the session Sklep reserve, shown on the graveyard tab; it empties during
		/// checks just as _creaturesStoreDict does.
		/// </summary>
		private Dictionary<uint, ArmyStoreDescription> _creaturesSklepDict = new Dictionary<uint, ArmyStoreDescription>();

		private List<ArmyStoreDescription> _creaturesSklepList = new List<ArmyStoreDescription>();

		/// <summary>
		/// Local five-slot army stacks, edited by drag and drop before _sendArmyUpdate sends them.
		/// </summary>
		protected List<StackDescription> _armyStacks = new List<StackDescription>();

		protected List<StackDescription> _garrissonStacks = new List<StackDescription>();

		private bool _lastGraveyardShown;

		/// <summary>
		/// Buffed leadership cached by _fillTempData; a change in this value alone is enough to
		/// make _checkDifference report a difference.
		/// </summary>
		private uint _leadershipPlayer;

		/// <summary>
		/// Number of sends still waiting for their echo. updateData(true) decrements it and redraws
		/// only when it reaches zero.
		/// </summary>
		protected uint _updateCounter;

		private UnitCountForm _unitCountForm;

		private onCloseAction _onCloseAction;

		/// <summary>
		/// Static, so the chosen store tab survives a close. A value of -1 makes the next
		/// updateData fall back to tab 0 with a forced clean.
		/// </summary>
		private static int _selStoreTab = -1;

		/// <summary>
		/// Creature uid selected in the store panel; 0 means no selection.
		/// </summary>
		private static uint _selStoreUid = 0u;

		/// <summary>
		/// Index of the selected army slot; uint.MaxValue means no selection.
		/// </summary>
		private static uint _selArmyStackId = uint.MaxValue;

		/// <summary>
		/// Scroll offset per tab key. _fillStore reads it and OnScrollEvent writes it.
		/// </summary>
		private static Dictionary<int, int> _scrollPos = new Dictionary<int, int>();

		/// <summary>
		/// Snapshot of the reserve taken by _saveHistUnits after each local edit and on deactivate.
		/// </summary>
		private static List<ArmyStoreDescription> _creaturesStoreListHistory = new List<ArmyStoreDescription>();

		private static List<ArmyStoreDescription> _creaturesSklepListHistory = new List<ArmyStoreDescription>();

		/// <summary>
		/// Static, so only the first _checkDifference in the process takes the initial history
		/// snapshot.
		/// </summary>
		private static bool _bFirstDiff = true;

		/// <summary>
		/// Creature id of a newly gained unit. It is highlighted and its info is opened once, and
		/// uint.MaxValue means none.
		/// </summary>
		private static uint _lastNewUnit = uint.MaxValue;

		private static ArmyManagerForm _form = null;

		private static ArmyType _armyType = ArmyType.Army;

		MouseListener IMouseEventsSubscriber.Listener
		{
			get
			{
				return _mouseListener;
			}
			set
			{
				_mouseListener = value;
			}
		}

		/// <summary>
		/// A click anywhere goes through _tryHideUnitInfo, which hides the info panel unless the
		/// click falls inside it.
		/// </summary>
		void IMouseEventsSubscriber.MouseButtonDown(KeyCode theKey, Vector theWorldPos)
		{
			_tryHideUnitInfo(theWorldPos);
		}

		void IMouseEventsSubscriber.MouseButtonUp(KeyCode theKey, Vector theWorldPos)
		{
		}

		void IMouseEventsSubscriber.MouseButtonClick(KeyCode theKey, Vector theWorldPos, int theClickCount)
		{
		}

		/// <summary>
		/// True from Show until OnDeactivate clears _form.
		/// </summary>
		public static bool isShow
		{
			get
			{
				return _form != null;
			}
		}

		public static ArmyManagerForm Form
		{
			get
			{
				return _form;
			}
			private set
			{
				_form = value;
			}
		}

		public ArmyUnitInfoWidget unitInfoWidget
		{
			get
			{
				return _unitInfoWidget;
			}
		}

		public ButtonExWidget graveyardBtn
		{
			get
			{
				return _graveyardBtn;
			}
		}

		/// <summary>
		/// The unit widgets of the store tab now shown.
		/// </summary>
		public IEnumerable<StoreUnitWidget> unitWidgets
		{
			get
			{
				List<StoreUnitWidget> list = new List<StoreUnitWidget>();
				// Walks only direct children, so only the unit cells of the store panel are
				// returned.
				_storePanel.ForEachChild(false, delegate(Widget child)
				{
					StoreUnitWidget unitWidget = child as StoreUnitWidget;
					if (unitWidget != null)
					{
						list.Add(unitWidget);
					}
				});
				return list;
			}
		}

		/// <summary>
		/// The store tab the form opens on next time, unless a new unit picks its own race tab.
		/// </summary>
		public static void selectTabForNextShow(int tabIndex)
		{
			_selStoreTab = tabIndex;
		}

		public ArmyType armyType
		{
			get
			{
				return _armyType;
			}
			// The backing field is static, so a newly shown form starts on the last type until
			// Show assigns it.
			protected set
			{
				if (_armyType != value)
				{
					_armyType = value;
				}
			}
		}

		/// <summary>
		/// Reset runs only when the instance is exactly this class, not a subclass.
		/// </summary>
		public ArmyManagerForm()
		{
			if (GetType() == typeof(ArmyManagerForm))
			{
				Reset();
			}
		}

		public static ArmyManagerForm Show(ArmyType iType)
		{
			return Show(iType, null);
		}

		/// <summary>
		/// Acts as a toggle: it opens the form when none is open; otherwise it closes the open one
		/// and returns null. armyType is set before _init because _init reaches _fillStacks, which
		/// reads it.
		/// </summary>
		public static ArmyManagerForm Show(ArmyType iType, onCloseAction action)
		{
			if (_form == null)
			{
				_form = Manager.Singleton.ActivateForm("ArmyManagerForm", true) as ArmyManagerForm;
				_form.armyType = iType;
				_form._init();
				_form._onCloseAction = action;
				Goto.GotoManager.instance.onShowArmyManagerForm(_form);
				return _form;
			}
			_form.Close();
			return null;
		}

		public override string GetTypeName()
		{
			return "ArmyManagerForm";
		}

		/// <summary>
		/// Subscribes the three handlers that OnDeactivate removes again.
		/// </summary>
		public override void OnActivate()
		{
			base.OnActivate();
			DragManager.Singleton.Listener += OnDragManagerEvent;
			_session.heroDescUpdated += _onUpdateHeroDescription;
			_unitInfoWidget.onVisibleEvent += _onVisibleUnitInfoWidget;
		}

		/// <summary>
		/// Goes through the difference check, so updates that only echo this form's own sends are
		/// skipped.
		/// </summary>
		private void _onUpdateHeroDescription()
		{
			updateData(true);
		}

		private string _delabelizate(string tag, params object[] list)
		{
			return TextManager.Singleton.ParseAndFormat(tag, list);
		}

		/// <summary>
		/// Both lists must hold five entries before anything else, because _checkArmyStacks and
		/// _fillTempData index slots 0 to 4. Controls come next, so that the tabs exist before the
		/// first updateData.
		/// </summary>
		protected void _init()
		{
			for (int i = 0; i < 5; i++)
			{
				_armyStacks.Add(new StackDescription());
			}
			for (int j = 0; j < 5; j++)
			{
				_garrissonStacks.Add(new StackDescription());
			}
			_initControls();
			updateData(true);
			Invalidate();
		}

		/// <summary>
		/// With bCheckDifference the counter is spent first: a counter of 2 drops to 1 and returns,
		/// and the next call drops to 0 and then runs _checkDifference. Without it, the form
		/// redraws from its local copies without reading the session again.
		/// </summary>
		public void updateData(bool bCheckDifference)
		{
			if (_session == null)
			{
				return;
			}
			if (_session.playerData.description == null)
			{
				_Log.ErrorA("Hero description is null in {0}", MethodBase.GetCurrentMethod().Name);
				return;
			}
			if (bCheckDifference)
			{
				if (_updateCounter != 0)
				{
					_updateCounter--;
				}
				if (_updateCounter != 0 || !_checkDifference())
				{
					return;
				}
			}
			_showTabs();
			_checkGraveyard();
			bool flag = false;
			// No tab chosen, or the graveyard tab was in use and Sklep is now empty: fall back to
			// tab 0, clear the store selection, and force a clean rebuild.
			if (_selStoreTab < 0 || (_lastGraveyardShown && !_graveyardBtn.Enabled))
			{
				_selStoreTab = 0;
				_selStoreUid = 0u;
				flag = true;
			}
			// A pending new unit moves the form to its race tab, but only on the first pass after
			// opening.
			if (_firstView && _lastNewUnit != uint.MaxValue)
			{
				ArmyUnit newUnit = getNewUnit();
				if (newUnit != null)
				{
					_selStoreTab = (int)newUnit.race;
				}
			}
			// Must run before _graveyardBtn.Enabled is recorded, so that the check above compares
			// against this pass on the next call.
			_firstView = false;
			_lastGraveyardShown = _graveyardBtn.Enabled;
			// Both tabs are redrawn with updateForce, so the same tab is rebuilt as well.
			_selectStoreTab(_selStoreTab, updateForce: true, flag);
			_selectArmyTab(armyType, updateForce: true, flag);
			_checkSelectedUnitInfo();
			Gui.Manager.Singleton.InvalidateLayout();
			// The rebuild replaces the widgets that a drag or the count dialog refers to, so both
			// are ended here.
			DragManager.Singleton.Stop();
			UnitCountForm.Close();
			// The garrison tab is offered only when the hero level reaches minPvPLevel; the level
			// is widened to long for the comparison.
			_garrisonTabBtn.Visible = (long)GameCore.getSession().playerData.description.level >= BattleLogic1.BattleLogic.getBaseCoefficients().minPvPLevel;
		}

		/// <summary>
		/// In resurrection mode, the info panel stays visible only while its creature still has a
		/// positive count in the Sklep list.
		/// </summary>
		private void _checkSelectedUnitInfo()
		{
			if (!_unitInfoWidget.isResurrectionMode)
			{
				return;
			}
			bool flag = false;
			List<ArmyStoreDescription> list = _getStoreList(StoreContainer.Sklep);
			if (list != null && list.Count > 0)
			{
				foreach (ArmyStoreDescription item in list)
				{
					if (item.creature_id == _unitInfoWidget.unitDescription.uid && item.count > 0)
					{
						flag = true;
						break;
					}
				}
			}
			_unitInfoWidget.Visible = flag;
		}

		/// <summary>
		/// Lays race tabs out left to right from the position of the first tab enumerated, with a
		/// 2-pixel gap. For example, with width 40 the tabs sit at x0, x0+42 and x0+84. The
		/// graveyard tab keeps its own position.
		/// </summary>
		private void _showTabs()
		{
			bool flag = true;
			Vector position = default(Vector);
			int num = 0;
			foreach (KeyValuePair<int, ButtonExWidget> store_tab in _store_tabs)
			{
				if (flag)
				{
					flag = false;
					position = store_tab.Value.Position;
				}
				// _isEmptyRace returns false, so every race tab is visible.
				store_tab.Value.Visible = store_tab.Key == _graveyardTabId || !_isEmptyRace((Units.UnitRace)store_tab.Key);
				if (store_tab.Value.Visible && store_tab.Key != _graveyardTabId)
				{
					store_tab.Value.Position = position;
					store_tab.Value.X += num * (store_tab.Value.Width + 2);
					num++;
				}
			}
		}

		/// <summary>
		/// Every comparison runs before _fillTempData, because that call overwrites the copies
		/// being compared. The local copies are refreshed whether or not a difference was found.
		/// </summary>
		private bool _checkDifference()
		{
			if (_session == null)
			{
				return true;
			}
			bool dif = _leadershipPlayer != _session.playerData.description.impacts.getBuffedLeadership(_session.playerData.description.leadership);
			dif |= _checkArmyStacks();
			dif |= _checkStoreDifference(_creaturesStoreDict, _session.playerData.description.unitsStore.reserve);
			dif |= _checkStoreDifference(_creaturesSklepDict, _session.playerData.description.unitsSklep.reserve);
			_fillTempData();
			// The first check in the process stores the initial store history.
			if (_bFirstDiff)
			{
				_saveHistUnits();
				_bFirstDiff = false;
			}
			return dif;
		}

		private bool _checkArmyStacks()
		{
			if (_checkArmyStacks(ArmyType.Army))
			{
				return true;
			}
			if (_checkArmyStacks(ArmyType.Garrison))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Compares slots 0 to 4 by creature id and count, so both lists need at least five
		/// entries.
		/// </summary>
		private bool _checkArmyStacks(ArmyType iType)
		{
			List<StackDescription> list = _getArmyStacks(iType);
			List<StackDescription> list2 = _getArmySourceData(iType);
			for (int i = 0; i < 5; i++)
			{
				StackDescription stackDescription = list2[i];
				StackDescription stackDescription2 = list[i];
				if (stackDescription.creature_id != stackDescription2.creature_id || stackDescription.count != stackDescription2.count)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Matched entries are removed from _dict as they are checked, so the dictionary must be
		/// refilled afterwards. Example: dict {A:3, B:1} and source [A:3, B:2] gives true at B,
		/// because the counts differ.
		/// </summary>
		private bool _checkStoreDifference(Dictionary<uint, ArmyStoreDescription> _dict, List<ArmyStoreDescription> source)
		{
			if (source.Count != _dict.Count)
			{
				return true;
			}
			foreach (ArmyStoreDescription item in source)
			{
				ArmyStoreDescription value;
				if (!_dict.TryGetValue(item.creature_id, out value))
				{
					return true;
				}
				if (value.count != item.count)
				{
					return true;
				}
				_dict.Remove(item.creature_id);
			}
			if (_dict.Count > 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the session's own lists, not the local copies; any other value gives null.
		/// </summary>
		protected List<StackDescription> _getArmySourceData(ArmyType iType)
		{
			List<StackDescription> result = null;
			switch (iType)
			{
			case ArmyType.Army:
				result = _session.playerData.description.activeArmyDescription.stacks;
				break;
			case ArmyType.Garrison:
				result = _session.playerData.description.garrisonArmyDescription.stacks;
				break;
			}
			return result;
		}

		public override void KeyDown(KeyCode key)
		{
			if (!TutorialManager.Singleton.Started)
			{
				base.KeyDown(key);
			}
		}

		protected List<StackDescription> _getArmyStacks(ArmyType iType)
		{
			List<StackDescription> result = null;
			switch (iType)
			{
			case ArmyType.Army:
				result = _armyStacks;
				break;
			case ArmyType.Garrison:
				result = _garrissonStacks;
				break;
			}
			return result;
		}

		/// <summary>
		/// Rebuilds every local copy from the session. Each reserve entry becomes a new
		/// ArmyStoreDescription held by both the dict and the list, so a count change made through
		/// one is seen by the other. When a creature id repeats, the dict keeps the last entry.
		/// </summary>
		private void _fillTempData()
		{
			_leadershipPlayer = _session.playerData.description.impacts.getBuffedLeadership(_session.playerData.description.leadership);
			List<StackDescription> list = _getArmySourceData(ArmyType.Army);
			for (int i = 0; i < 5; i++)
			{
				_armyStacks[i] = list[i];
			}
			list = _getArmySourceData(ArmyType.Garrison);
			for (int j = 0; j < 5; j++)
			{
				_garrissonStacks[j] = list[j];
			}
			_creaturesStoreDict.Clear();
			_creaturesStoreList.Clear();
			foreach (ArmyStoreDescription item in _session.playerData.description.unitsStore.reserve)
			{
				ArmyStoreDescription armyStoreDescription = new ArmyStoreDescription(item);
				_creaturesStoreDict[armyStoreDescription.creature_id] = armyStoreDescription;
				_creaturesStoreList.Add(armyStoreDescription);
			}
			_creaturesSklepDict.Clear();
			_creaturesSklepList.Clear();
			foreach (ArmyStoreDescription item2 in _session.playerData.description.unitsSklep.reserve)
			{
				ArmyStoreDescription armyStoreDescription2 = new ArmyStoreDescription(item2);
				_creaturesSklepDict[armyStoreDescription2.creature_id] = armyStoreDescription2;
				_creaturesSklepList.Add(armyStoreDescription2);
			}
		}

		/// <summary>
		/// Rebuilds the five Big slot widgets. Slot i sits at startPos + i*(width+deltaPos), with
		/// defaults 8 and 11. With a width of 100 that gives 8, 119, 230 and so on. The slot tier
		/// comes from the base coefficients, and the remembered _selArmyStackId is selected again.
		/// </summary>
		private void _fillStacks()
		{
			_armyPanel.RemoveAllChilds();
			_armyPanel.InvalidateBound();
			_armyPanel.OnUpdateBound();
			if (_session == null)
			{
				return;
			}
			int num = 0;
			List<StackDescription> armyStacks = _getArmyStacks(armyType);
			int num2 = 8;
			int num3 = 11;
			string value = string.Empty;
			// int.Parse throws if the panel attribute is not a plain integer.
			if (_armyPanel.GetAttribute("startPos", ref value))
			{
				num2 = int.Parse(value);
			}
			if (_armyPanel.GetAttribute("deltaPos", ref value))
			{
				num3 = int.Parse(value);
			}
			for (int i = 0; i < 5; i++)
			{
				uint creature_id = armyStacks[i].creature_id;
				uint count = armyStacks[i].count;
				StoreUnitWidget storeUnitWidget = new StoreUnitWidget(StoreUnitWidget.SizeType.Big);
				storeUnitWidget.showUpgrades = true;
				storeUnitWidget.showRuleButtons = true;
				storeUnitWidget.externalInfoWidget = _unitInfoWidget;
				int width = storeUnitWidget.Width;
				storeUnitWidget.Position = new Vector(num2 + num * (width + num3), storeUnitWidget.Position.y);
				storeUnitWidget.initStackItem(this, creature_id, count, _session.baseCoefficients.getTierByStack(i, _session.playerData.isAllTiers), (uint)i, _leadershipPlayer, unitButtonClick, unitSelect);
				storeUnitWidget.Name = i.ToString();
				storeUnitWidget.NeedShowFullInfo = true;
				_armyPanel.AddChild(storeUnitWidget);
				num++;
				if (_selArmyStackId == i)
				{
					storeUnitWidget.Select = true;
				}
			}
			// Store cells check whether they can be dragged against the newly built stacks.
			_onArmyTypeUpdate();
		}

		/// <summary>
		/// Race tabs whose cells already exist are updated in place. A forced clean, a change of
		/// tab or the graveyard tab empties the panel, and the graveyard is rebuilt every time.
		/// </summary>
		private void _fillStore(int tabIndex, bool bForceClean)
		{
			if (_session == null)
			{
				return;
			}
			if (freezeUpdateStore)
			{
				return;
			}
			if (bForceClean || tabIndex != _selStoreTab || tabIndex == _graveyardTabId)
			{
				_storePanel.RemoveAllChilds();
				_selStoreTab = -1;
			}
			// _selStoreTab stays -1 while the panel is refilled and is set to the tab only once
			// filling is done.
			int index = tabIndex;
			if (tabIndex != _graveyardTabId)
			{
				Dictionary<int, Dictionary<int, uint>> raceStoreData = _session.playerData.getRaceStoreData(index);
				_fillRaceStore(raceStoreData);
			}
			else
			{
				_fillUnsortedStore(bGraveyard: true, Units.UnitTir.MAX_VAL);
			}
			_storePanel.InvalidateBound();
			_storePanel.UpdateState();
			_selStoreTab = tabIndex;
			// _scrollPos must hold a key for every tab id, including the graveyard; it is filled
			// in _createScrollsData, and an unknown tab id would throw here.
			_storePanel.Origin = new Vector(0, -_scrollPos[_selStoreTab]);
			Manager.Singleton.SetFocus(_storePanel);
			// The new-unit highlight is used by this fill and then cleared.
			clearNewUnit();
		}

		protected void GotFocusHandler(object theSender, object theData)
		{
			Manager.Singleton.SetFocus(_storePanel);
		}

		/// <summary>
		/// Posts a command instead of setting focus directly, so focus moves to the store panel
		/// when the command runs.
		/// </summary>
		public override void GotFocus()
		{
			CommandManager.Singleton.Post(new Command(GotFocusHandler, this, null));
		}

		/// <summary>
		/// Lists entries in list order and packs cells with no gaps. Entries with a count of zero
		/// get no cell and do not use up a position.
		/// </summary>
		private void _fillUnsortedStore(bool bGraveyard, Units.UnitTir unitTir)
		{
			StoreContainer store = (!bGraveyard) ? StoreContainer.ReserveStore : StoreContainer.Sklep;
			List<ArmyStoreDescription> list = _getStoreList(store);
			if (list == null)
			{
				return;
			}
			uint num = 0u;
			int num2 = -1;
			for (int i = 0; i < list.Count; i++)
			{
				bool flag = false;
				int num3 = (!flag) ? i : (list.Count - (i + 1));
				ArmyStoreDescription armyStoreDescription = list[num3];
				if (armyStoreDescription != null)
				{
					num = armyStoreDescription.count;
					if (num != 0)
					{
						num2++;
						_addStoreUnitWidgetUnsorted(Units.UnitTir.MAX_VAL, num2, armyStoreDescription.creature_id, num, bGraveyard, locked: false);
					}
				}
			}
		}

		/// <summary>
		/// Columns = panel width / cell width. Example: panel 300, cell 60 gives 5 columns, so
		/// posIndex 7 lands at x 120 in row 1. The panel must be at least one cell wide, or the
		/// modulo divides by zero.
		/// </summary>
		private void _addStoreUnitWidgetUnsorted(Units.UnitTir tier, int posIndex, uint uid, uint count, bool bGraveyard, bool locked)
		{
			StoreUnitWidget storeUnitWidget = new StoreUnitWidget(StoreUnitWidget.SizeType.Small);
			storeUnitWidget.showUpgrades = true;
			storeUnitWidget.showRuleButtons = true;
			storeUnitWidget.externalInfoWidget = _unitInfoWidget;
			int num = storeUnitWidget.Height;
			int num2 = storeUnitWidget.Width;
			int num3 = _storePanel.Width / storeUnitWidget.Width;
			int x = posIndex % num3 * num2;
			int y = posIndex / num3 * num;
			storeUnitWidget.Position = new Vector(x, y);
			_initStoreUnitWidget(uid, count, tier, storeUnitWidget, bGraveyard, locked);
			_storePanel.AddChild(storeUnitWidget);
		}

		/// <summary>
		/// When startShift is set, the row is centred. Example: panel 300, cell 60, maxRowCount 3
		/// gives an offset of (300-180)/2 = 60.
		/// </summary>
		private void _addStoreUnitWidget(Units.UnitTir tier, int i, int j, bool startShift, int maxRowCount, uint uid, uint count, bool bGraveyard, bool locked)
		{
			StoreUnitWidget storeUnitWidget = new StoreUnitWidget(StoreUnitWidget.SizeType.Small);
			storeUnitWidget.showUpgrades = true;
			storeUnitWidget.showRuleButtons = true;
			storeUnitWidget.externalInfoWidget = _unitInfoWidget;
			storeUnitWidget.onSendLockIconType = _onGetLockIconType;
			int num = storeUnitWidget.Height;
			int num2 = storeUnitWidget.Width;
			int num3 = 0;
			if (startShift)
			{
				num3 = (_storePanel.Width - storeUnitWidget.Width * maxRowCount) / 2;
			}
			int x = num3 + j * num2;
			int y = i * num;
			storeUnitWidget.Position = new Vector(x, y);
			_initStoreUnitWidget(uid, count, tier, storeUnitWidget, bGraveyard, locked);
			_storePanel.AddChild(storeUnitWidget);
		}

		/// <summary>
		/// Graveyard cells get the resurrect action and hide the garrison icon. The tooltip names
		/// both stamina and gold when the stamina cost for the cell's tier is above zero, and gold
		/// only otherwise.
		/// </summary>
		private void _initStoreUnitWidget(uint uid, uint count, Units.UnitTir tier, StoreUnitWidget item, bool bGraveyard, bool locked)
		{
			item.initStoreItem(this, uid, count, tier, unitButtonClick, unitSelect, locked);
			item.NeedShowFullInfo = true;
			item.showGarrisonIcon = !bGraveyard;
			if (bGraveyard)
			{
				item.NeedShowAction = true;
				ArmyUnit descByCreatureId = ArmyUnit.getDescByCreatureId(uid);
				uint ressurectionStaminaCost = _session.playerData.description.getRessurectionStaminaCost(item.unitTier);
				if (ressurectionStaminaCost > 0)
				{
					item.ActionToolTip = TextManager.Singleton.ParseAndFormat("AM_ResurrectToolTip", ressurectionStaminaCost, descByCreatureId.resurrectCost);
				}
				else
				{
					item.ActionToolTip = TextManager.Singleton.ParseAndFormat("AM_ResurrectGoldToolTip", descByCreatureId.resurrectCost);
				}
			}
			_trySelectStoreUnit(uid, item);
		}

		/// <summary>
		/// A cell is selected when it is the new unit or the remembered store uid. Only the new
		/// unit also opens its info.
		/// </summary>
		private static void _trySelectStoreUnit(uint uid, StoreUnitWidget item)
		{
			bool flag = false;
			if (_lastNewUnit == uid || _selStoreUid == uid)
			{
				flag = true;
				if (_lastNewUnit == uid)
				{
					item.showInfo();
				}
			}
			item.Select = flag;
		}

		/// <summary>
		/// Row 0 holds tier T3 and each lower tier takes the next row, down to value 0. When the
		/// panel already has cells, only their counts and locks are updated.
		/// </summary>
		private void _fillRaceStore(Dictionary<int, Dictionary<int, uint>> raceStore)
		{
			bool updateOnly = _storePanel.ChildCount > 0;
			int row = 0;
			for (Units.UnitTir unitTir = Units.UnitTir.T3; (int)unitTir >= 0; unitTir--)
			{
				_fillRaceTierUnits(unitTir, raceStore, row, updateOnly);
				row++;
			}
		}

		/// <summary>
		/// The tier map goes from column slot to creature uid. Columns = highest slot + 1, and
		/// missing slots become empty cells. Example: slots {0, 2} give three cells with slot 1
		/// empty. A uid with no reserve entry is shown locked with a count of 0.
		/// </summary>
		private bool _fillRaceTierUnits(Units.UnitTir tier, Dictionary<int, Dictionary<int, uint>> raceStore, int row, bool updateOnly)
		{
			if (raceStore == null)
			{
				return false;
			}
			Dictionary<int, uint> value;
			if (!raceStore.TryGetValue((int)tier, out value))
			{
				return false;
			}
			// Starting at -1 makes a tier with no slots give 0 columns.
			int num = -1;
			foreach (KeyValuePair<int, uint> item2 in value)
			{
				num = Math.Max(item2.Key, num);
			}
			num++;
			for (int i = 0; i < num; i++)
			{
				uint value2 = uint.MaxValue;
				uint count = 0u;
				bool flag = true;
				bool locked = false;
				if (value.TryGetValue(i, out value2))
				{
					ArmyStoreDescription unitByUid = _getStoreUnitByUid(value2, StoreContainer.ReserveStore);
					if (unitByUid != null)
					{
						count = unitByUid.count;
					}
					else
					{
						flag = true;
						locked = true;
					}
				}
				else
				{
					value2 = uint.MaxValue;
				}
				// Update mode matches cells by creature uid and never adds or moves cells.
				if (!updateOnly)
				{
					_addStoreUnitWidget(tier, row, i, startShift: true, num, flag ? value2 : uint.MaxValue, count, bGraveyard: false, locked);
					continue;
				}
				LinkedListNode<Widget> firstChild = _storePanel.FirstChild;
				while (firstChild != null)
				{
					StoreUnitWidget storeUnitWidget = firstChild.Value as StoreUnitWidget;
					if (storeUnitWidget != null && value2 == storeUnitWidget.creatureUid)
					{
						storeUnitWidget.updateStoreItem(count, locked);
						_trySelectStoreUnit(value2, storeUnitWidget);
						break;
					}
					firstChild = firstChild.Next;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns null when there is no session, the container is Unknown, or the uid is absent.
		/// </summary>
		private ArmyStoreDescription _getStoreUnitByUid(uint uid, StoreContainer store)
		{
			if (_session == null)
			{
				return null;
			}
			Dictionary<uint, ArmyStoreDescription> dictionary = _getStoreDict(store);
			if (dictionary == null)
			{
				return null;
			}
			return getUnitByUid(uid, dictionary);
		}

		/// <summary>
		/// True when the current count differs from the history snapshot or the unit is missing
		/// from it. Units with no current entry give false.
		/// </summary>
		private bool _hasStoreHistChanged(uint uid, StoreContainer store)
		{
			if (_session == null)
			{
				return false;
			}
			ArmyStoreDescription unitByUid = _getStoreUnitByUid(uid, store);
			if (unitByUid == null)
			{
				return false;
			}
			List<ArmyStoreDescription> list = _getStoreHist(store);
			if (list == null)
			{
				return false;
			}
			return _hasUnitHistChanged(uid, list, unitByUid);
		}

		private static ArmyStoreDescription getUnitByUid(uint uid, Dictionary<uint, ArmyStoreDescription> desc)
		{
			ArmyStoreDescription value;
			desc.TryGetValue(uid, out value);
			return value;
		}

		/// <summary>
		/// Scans history for the same creature id; it returns false only when that entry exists
		/// with an equal count.
		/// </summary>
		private bool _hasUnitHistChanged(uint uid, List<ArmyStoreDescription> descList, ArmyStoreDescription desc)
		{
			foreach (ArmyStoreDescription desc2 in descList)
			{
				if (desc2.creature_id == desc.creature_id)
				{
					if (desc2.count == desc.count)
					{
						return false;
					}
					break;
				}
			}
			return true;
		}

		private Dictionary<uint, ArmyStoreDescription> _getStoreDict(StoreContainer store)
		{
			Dictionary<uint, ArmyStoreDescription> result = null;
			switch (store)
			{
			case StoreContainer.ReserveStore:
				result = _creaturesStoreDict;
				break;
			case StoreContainer.Sklep:
				result = _creaturesSklepDict;
				break;
			}
			return result;
		}

		private List<ArmyStoreDescription> _getStoreHist(StoreContainer store)
		{
			List<ArmyStoreDescription> result = null;
			switch (store)
			{
			case StoreContainer.ReserveStore:
				result = _creaturesStoreListHistory;
				break;
			case StoreContainer.Sklep:
				result = _creaturesSklepListHistory;
				break;
			}
			return result;
		}

		private List<ArmyStoreDescription> _getStoreList(StoreContainer store)
		{
			List<ArmyStoreDescription> result = null;
			switch (store)
			{
			case StoreContainer.ReserveStore:
				result = _creaturesStoreList;
				break;
			case StoreContainer.Sklep:
				result = _creaturesSklepList;
				break;
			}
			return result;
		}

		/// <summary>
		/// Tabs must exist before scroll data, because the scroll entries are keyed by tab id.
		/// </summary>
		private void _initControls()
		{
			_createStoreTabs();
			_createScrollsData();
			_textForLockUnit.Visible = false;
		}

		/// <summary>
		/// Race tabs are cloned in ascending race order, and the graveyard button is registered
		/// last under _graveyardTabId.
		/// </summary>
		private void _createStoreTabs()
		{
			List<int> unitRaces = _session.playerData.getUnitRaces();
			unitRaces.Sort();
			if (unitRaces != null)
			{
				foreach (int item in unitRaces)
				{
					_createStoreTab(item);
				}
			}
			_addTabButton(_graveyardTabId, _graveyardBtn);
		}

		private bool _isEmptyRace(Units.UnitRace race)
		{
			return false;
		}

		private void _createScrollsData()
		{
			// _scrollPos is static, so it keeps positions across openings; only tab ids that have
			// no entry yet are added.
			foreach (KeyValuePair<int, ButtonExWidget> store_tab in _store_tabs)
			{
				if (_scrollPos.ContainsKey(store_tab.Key))
				{
					continue;
				}
				_scrollPos.Add(store_tab.Key, 0);
			}
		}

		/// <summary>
		/// Each race tab is a clone of the bound template, added to the template's parent; nothing
		/// is created when the template is not bound.
		/// </summary>
		private void _createStoreTab(int tabId)
		{
			if (_storeTabTemplateBtn != null)
			{
				ButtonExWidget buttonExWidget = _storeTabTemplateBtn.Clone() as ButtonExWidget;
				_storeTabTemplateBtn.Parent.AddChild(buttonExWidget);
				_addTabButton(tabId, buttonExWidget);
			}
		}

		/// <summary>
		/// The name "store_tab_" + id is parsed back in OnButtonEvent, and the icon path and
		/// tooltip id use the same id. Tabs stay hidden until _showTabs, and a repeated id throws
		/// from Dictionary.Add.
		/// </summary>
		private void _addTabButton(int tabId, ButtonExWidget tabBtn)
		{
			tabBtn.Name = storeTabPrefix + tabId;
			tabBtn.Visible = false;
			tabBtn.IconId = "textures/interface/army_manager/buster_ico_" + tabId;
			if (_graveyardTabId == tabId)
			{
				tabBtn.Icon.Cols = 4u;
			}
			tabBtn.ToolTip.TextId = "AM_StoreTab_ToolTip_" + tabId;
			_store_tabs.Add(tabId, tabBtn);
		}

		/// <summary>
		/// Every button event also goes to the info widget, after the form has handled it.
		/// </summary>
		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);
			if (theEvent == ButtonEvent.Click)
			{
				if (theButton.Name == "globalCloseBtn" || theButton.Name == "closeBtn2")
				{
					Close();
				}
				else if (theButton.Name.StartsWith("store_tab_"))
				{
					// The tab id is the text after the prefix; Convert.ToInt32 throws if that text
					// is not a number.
					int tabIndex = System.Convert.ToInt32(theButton.Name.Substring("store_tab_".Length));
					// Changing tab clears the remembered store selection.
					_selStoreUid = 0u;
					_selectStoreTab(tabIndex, updateForce: false, bForceClean: false);
					if (tabIndex == _graveyardTabId)
						Goto.GotoManager.instance.onShowGraveyardTab(this);
				}
				else if (theButton == _armyTabBtn)
				{
					_selectArmyTab(ArmyType.Army, updateForce: false, bForceClean: false);
				}
				else if (theButton == _garrisonTabBtn)
				{
					_selectArmyTab(ArmyType.Garrison, updateForce: false, bForceClean: false);
				}
			}
			if (_unitInfoWidget != null)
			{
				_unitInfoWidget.OnButtonEvent(theButton, theEvent, theParam);
			}
		}

		public override void OnScrollEvent(ScrollBarWidget theScrollBar, ScrollBarEvent theEvent, object theParam)
		{
			base.OnScrollEvent(theScrollBar, theEvent, theParam);
			if (theEvent == ScrollBarEvent.Change && theScrollBar == _storeScroll && _selStoreTab >= 0)
			{
				// Remembers the offset per tab so that _fillStore can restore it.
				_scrollPos[_selStoreTab] = theScrollBar.ScrollPos;
			}
		}

		/// <summary>
		/// In Shift mode, pressing Shift stops any drag and blocks new ones until Shift is
		/// released.
		/// </summary>
		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);
			if (_bShiftDeactivateDrag)
			{
				if (_bCanDrag)
				{
					if (Input.GetKeyDown(KeyCode.RightShift) || Input.GetKeyDown(KeyCode.LeftShift))
					{
						DragManager.Singleton.Stop();
						_bCanDrag = false;
					}
				}
				else if (Input.GetKeyUp(KeyCode.RightShift) || Input.GetKeyUp(KeyCode.LeftShift))
				{
					_bCanDrag = true;
				}
			}
			else
			{
				_bCanDrag = true;
			}
		}

		/// <summary>
		/// A garrison must keep at least one filled stack. With slot counts [5,0,0,0,0] there is
		/// one filled stack, so dragging a stack out is refused with a message. Graveyard cells and
		/// empty store or stack cells cannot be dragged.
		/// </summary>
		public bool canStartDrag(StoreUnitWidget Widget)
		{
			if (Widget.storeCount > 0 && armyType == ArmyType.Garrison && Widget.mode == StoreUnitWidget.Mode.Stack)
			{
				int num = 0;
				List<StackDescription> armyStacks = _getArmyStacks(armyType);
				foreach (StackDescription item in armyStacks)
				{
					if (item.count > 0)
					{
						num++;
					}
				}
				if (num <= 1)
				{
					InfoMessageForm infoMessageForm = InfoMessageForm.show();
					infoMessageForm.setText("AM_DragMessage1");
					infoMessageForm.init(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess, null, null);
					infoMessageForm.setTitle("AM_DragMessageTitle");
					return false;
				}
			}
			if (Widget.mode == StoreUnitWidget.Mode.Sklep)
			{
				if (_selStoreTab == _graveyardTabId || Widget.storeCount <= 0)
				{
					return false;
				}
			}
			if (Widget.mode == StoreUnitWidget.Mode.Stack && Widget.creatureUid == uint.MaxValue)
			{
				return false;
			}
			return _bCanDrag && Widget.canDrag;
		}

		/// <summary>
		/// On Start, every cell in both panels gets AllowDrop from _canDrop; on Cancel or Drop it
		/// is cleared again.
		/// </summary>
		public void OnDragManagerEvent(DragEvent theEvent, object theData)
		{
			StoreUnitWidget storeUnitWidget = theData as StoreUnitWidget;
			switch (theEvent)
			{
			case DragEvent.Start:
				_setAllowDrop(_storePanel, storeUnitWidget, bSet: true);
				_setAllowDrop(_armyPanel, storeUnitWidget, bSet: true);
				break;
			case DragEvent.Cancel:
			case DragEvent.Drop:
				_setAllowDrop(_storePanel, storeUnitWidget, bSet: false);
				_setAllowDrop(_armyPanel, storeUnitWidget, bSet: false);
				break;
			}
		}

		/// <summary>
		/// Each child is used as a StoreUnitWidget without a null check, so both panels must hold
		/// only such cells.
		/// </summary>
		private void _setAllowDrop(PanelWidget panel, StoreUnitWidget dragWidget, bool bSet)
		{
			LinkedListNode<Widget> linkedListNode = panel.FirstChild;
			while (linkedListNode != null)
			{
				StoreUnitWidget storeUnitWidget = linkedListNode.Value as StoreUnitWidget;
				storeUnitWidget.AllowDrop = ((!bSet) ? false : _canDrop(dragWidget, storeUnitWidget));
				linkedListNode = linkedListNode.Next;
			}
		}

		/// <summary>
		/// The store accepts only stacks being returned. A store unit whose creature already sits
		/// in a stack may land only on that same stack; every other case goes through the tier
		/// check.
		/// </summary>
		private bool _canDrop(StoreUnitWidget dragWidget, StoreUnitWidget targetWidget)
		{
			if (targetWidget.mode == StoreUnitWidget.Mode.Sklep)
			{
				return dragWidget.mode == StoreUnitWidget.Mode.Stack;
			}
			if (dragWidget.mode == StoreUnitWidget.Mode.Sklep && targetWidget.mode == StoreUnitWidget.Mode.Stack)
			{
				LinkedListNode<Widget> linkedListNode = _armyPanel.FirstChild;
				bool flag = false;
				while (linkedListNode != null)
				{
					StoreUnitWidget storeUnitWidget = linkedListNode.Value as StoreUnitWidget;
					if (storeUnitWidget.creatureUid == dragWidget.creatureUid)
					{
						flag = true;
						break;
					}
					linkedListNode = linkedListNode.Next;
				}
				if (flag)
				{
					return dragWidget.creatureUid == targetWidget.creatureUid;
				}
			}
			return _checkStackTier(dragWidget, targetWidget);
		}

		/// <summary>
		/// The target slot's tier must be at least the dragged unit's tier: slot 2 takes a unit of
		/// tier 1 or 2. When two different stacks are swapped, the source slot must also hold the
		/// target's unit, unless the target is empty.
		/// </summary>
		private bool _checkStackTier(StoreUnitWidget dragWidget, StoreUnitWidget targetWidget)
		{
			if (dragWidget.creatureUid == uint.MaxValue)
			{
				return false;
			}
			bool flag = targetWidget.stackTier >= dragWidget.unitTier;
			bool flag2 = targetWidget.creatureUid == uint.MaxValue || dragWidget.stackTier >= targetWidget.unitTier;
			if (targetWidget.mode == StoreUnitWidget.Mode.Stack && dragWidget.mode == StoreUnitWidget.Mode.Stack && targetWidget.creatureUid != dragWidget.creatureUid)
			{
				return flag && flag2;
			}
			return flag;
		}

		/// <summary>
		/// Army slots that accept the drop are highlighted for the length of the drag.
		/// </summary>
		public void startDragging(IDragDropElement dragWidget)
		{
			if (canStartDrag(dragWidget as StoreUnitWidget) && !_bDragging && DragManager.Singleton.Start(dragWidget, dragWidget, (dragWidget as StoreUnitWidget)._iconWidget.ImageId, (dragWidget as StoreUnitWidget)._iconWidget.Size, true))
			{
				_bDragging = true;
				for (LinkedListNode<Widget> linkedListNode = _armyPanel.FirstChild; linkedListNode != null; linkedListNode = linkedListNode.Next)
				{
					StoreUnitWidget storeUnitWidget = linkedListNode.Value as StoreUnitWidget;
					if (storeUnitWidget != null)
					{
						storeUnitWidget.Select = storeUnitWidget.AllowDrop;
					}
				}
			}
		}

		public bool isDragging()
		{
			return _bDragging;
		}

		/// <summary>
		/// Highlights are cleared first. A failed drop reselects the source. Otherwise the pair of
		/// modes decides the action: stack to store empties the stack, store to stack fills it, and
		/// stack to stack swaps or splits.
		/// </summary>
		public void onDragResult(IDragDropElement targetWidget, bool bDrop, object theData)
		{
			if (!_bDragging)
			{
				return;
			}
			_bDragging = false;
			for (LinkedListNode<Widget> linkedListNode = _armyPanel.FirstChild; linkedListNode != null; linkedListNode = linkedListNode.Next)
			{
				StoreUnitWidget storeUnitWidget = linkedListNode.Value as StoreUnitWidget;
				if (storeUnitWidget != null)
				{
					storeUnitWidget.Select = false;
				}
			}
			StoreUnitWidget storeUnitWidget2 = theData as StoreUnitWidget;
			if (!bDrop || storeUnitWidget2 == null || targetWidget == null)
			{
				if (storeUnitWidget2 != null)
				{
					storeUnitWidget2.Select = true;
				}
			}
			else if (storeUnitWidget2.mode == StoreUnitWidget.Mode.Stack && (targetWidget as StoreUnitWidget).mode == StoreUnitWidget.Mode.Sklep)
			{
				_removeUnitsFromStack(storeUnitWidget2.stackId, sendUpdate: true);
			}
			else if ((targetWidget as StoreUnitWidget).mode == StoreUnitWidget.Mode.Stack && storeUnitWidget2.mode == StoreUnitWidget.Mode.Sklep)
			{
				_tryAddUnitToStack(targetWidget as StoreUnitWidget, storeUnitWidget2);
			}
			else if ((targetWidget as StoreUnitWidget).mode == StoreUnitWidget.Mode.Stack && storeUnitWidget2.mode == StoreUnitWidget.Mode.Stack)
			{
				_trySwitchStacs(targetWidget as StoreUnitWidget, storeUnitWidget2);
			}
		}

		/// <summary>
		/// Different creatures, or an empty target, swap their contents. For the same creature, the
		/// exchange dialog is opened with a per-stack maximum of leadership / cost; for example,
		/// 100 / 8 gives 12. The dialog gets the lower slot first and is skipped when both stacks
		/// already hold the maximum.
		/// </summary>
		private void _trySwitchStacs(StoreUnitWidget targetWidget, StoreUnitWidget sourceWidget)
		{
			if (targetWidget.stackId == sourceWidget.stackId || sourceWidget.creatureUid == uint.MaxValue)
			{
				return;
			}
			uint stackId = targetWidget.stackId;
			uint stackId2 = sourceWidget.stackId;
			uint creatureUid = targetWidget.creatureUid;
			uint creatureUid2 = sourceWidget.creatureUid;
			uint storeCount = targetWidget.storeCount;
			uint storeCount2 = sourceWidget.storeCount;
			if (targetWidget.creatureUid != sourceWidget.creatureUid && targetWidget.creatureUid != uint.MaxValue)
			{
				_setStacksUnits(stackId, creatureUid2, storeCount2, stackId2, creatureUid, storeCount, bSetZero: false);
				return;
			}
			if (targetWidget.creatureUid != sourceWidget.creatureUid && targetWidget.creatureUid == uint.MaxValue)
			{
				_setStacksUnits(stackId, creatureUid2, storeCount2, stackId2, creatureUid, storeCount, bSetZero: false);
				return;
			}
			uint num = 0u;
			uint buffedLeadership = _session.playerData.description.impacts.getBuffedLeadership(_session.playerData.description.leadership);
			num = buffedLeadership / sourceWidget.unitDesc.leaderShipCost;
			if (num == storeCount && num == storeCount2)
			{
				return;
			}
			_unitCountForm = UnitCountForm.Show();
			_unitCountForm.Listener = unitCountListener;
			_unitCountForm.setExchangeData(creatureUid2, UnitCountForm.ObjectType.Unit, num, (stackId >= stackId2) ? stackId2 : stackId, (stackId >= stackId2) ? storeCount2 : storeCount, (stackId >= stackId2) ? stackId : stackId2, (stackId >= stackId2) ? storeCount : storeCount2, true);
		}

		/// <summary>
		/// Both slots are emptied into the reserve and then filled from it, so counts can move
		/// between them. A single send follows, and the store panel is frozen until then.
		/// </summary>
		private void _setStacksUnits(uint stackId1, uint creatureUid1, uint count1, uint stackId2, uint creatureUid2, uint count2, bool bSetZero)
		{
			freezeUpdateStore = true;
			_removeUnitsFromStack(stackId1, sendUpdate: false);
			_removeUnitsFromStack(stackId2, sendUpdate: false);
			_setStackUnitCount(stackId1, creatureUid1, count1, bSetZero, sendUpdate: false);
			_setStackUnitCount(stackId2, creatureUid2, count2, bSetZero, sendUpdate: false);
			_setUnitWidgetSelection(_armyPanel, stackId1, isIndex: true, state: true);
			_sendArmyUpdate();
			freezeUpdateStore = false;
		}

		/// <summary>
		/// Moves the whole Sklep count of the creature to the reserve locally, without sending.
		/// Raising the counter skips the next description update.
		/// </summary>
		public void _internalResurrectFromSklepAfterBuy(uint creatureUid)
		{
			ArmyStoreDescription unitByUid = _getStoreUnitByUid(creatureUid, StoreContainer.Sklep);
			if (unitByUid != null)
			{
				uint count = unitByUid.count;
				if (count != 0 && _setResurrectFromSklep(creatureUid, count, sendUpdate: false))
				{
					_updateCounter++;
				}
			}
		}

		/// <summary>
		/// Example: Sklep holds 5 and 3 are resurrected, so Sklep keeps 2 and the reserve gains 3.
		/// At zero, the entry leaves both Sklep containers and its graveyard cell disappears.
		/// History is saved before the redraw.
		/// </summary>
		private bool _setResurrectFromSklep(uint creatureUid, uint count, bool sendUpdate)
		{
			if (_session == null || creatureUid == uint.MaxValue)
			{
				return false;
			}
			ArmyStoreDescription unitByUid = _getStoreUnitByUid(creatureUid, StoreContainer.Sklep);
			if (unitByUid == null)
			{
				_Log.ErrorA("Unit {0} in sklep not found", creatureUid);
				return false;
			}
			if (unitByUid.count < count)
			{
				_Log.ErrorA("Incorrect resurrected count");
				return false;
			}
			unitByUid.count -= count;
			if (unitByUid.count == 0)
			{
				_creaturesSklepDict.Remove(creatureUid);
				List<ArmyStoreDescription> list = _getStoreList(StoreContainer.Sklep);
				foreach (ArmyStoreDescription item in list)
				{
					if (item.creature_id == unitByUid.creature_id)
					{
						list.Remove(item);
						break;
					}
				}
			}
			ArmyStoreDescription armyStoreDescription = _getStoreUnitByUid(creatureUid, StoreContainer.ReserveStore);
			if (armyStoreDescription == null)
			{
				armyStoreDescription = new ArmyStoreDescription(creatureUid, count);
				_addUnitToStore(armyStoreDescription);
			}
			else
			{
				armyStoreDescription.count += count;
			}
			_saveHistUnits();
			updateData(bCheckDifference: false);
			if (sendUpdate)
			{
				_resurrectCreatures(creatureUid, count);
			}
			return true;
		}

		/// <summary>
		/// Sends a single-entry list and counts one pending echo.
		/// </summary>
		private void _resurrectCreatures(uint creatureUid, uint count)
		{
			List<ArmyStoreDescription> list = new List<ArmyStoreDescription>();
			list.Add(new ArmyStoreDescription(creatureUid, count));
			_session.armyManager.onResurrectCreatures(list);
			_updateCounter++;
		}

		/// <summary>
		/// The count is leadership / unit cost, capped at reserve count + the target's current
		/// count of the same creature. Example: 100 / 8 = 12, with reserve 5 and target holding 4
		/// gives min(12, 9) = 9. Nothing happens when this equals the current count or is 0.
		/// </summary>
		private void _tryAddUnitToStack(StoreUnitWidget targetWidget, StoreUnitWidget storeWidget)
		{
			uint num = 0u;
			uint num2 = 0u;
			if (targetWidget.creatureUid == storeWidget.creatureUid)
			{
				num = targetWidget.storeCount;
			}
			uint buffedLeadership = _session.playerData.description.impacts.getBuffedLeadership(_session.playerData.description.leadership);
			num2 = buffedLeadership / storeWidget.unitDesc.leaderShipCost;
			if (buffedLeadership < storeWidget.unitDesc.leaderShipCost)
			{
				InfoMessageTask task = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
				task.setTitle("MT_Info");
				task.setText("AM_NotEnoughLeadership");
				_session.addTask(task);
				return;
			}
			ArmyStoreDescription storeUnit = _getStoreUnitByUid(storeWidget.creatureUid, StoreContainer.ReserveStore);
			if (storeUnit == null)
			{
				num2 = 0u;
			}
			else
			{
				num2 = Math.Min(num2, storeUnit.count + num);
			}
			if (num2 <= 0 || num == num2)
			{
				return;
			}
			if (!_bAutoFullStack)
			{
				_unitCountForm = UnitCountForm.Show();
				_unitCountForm.Listener = unitCountListener;
				_unitCountForm.setCountData(storeWidget.creatureUid, UnitCountForm.ObjectType.Unit, num2, targetWidget.stackId, num);
				return;
			}
			// Before the target is filled, other slots holding the same creature are emptied into
			// the reserve.
			for (LinkedListNode<Widget> linkedListNode = _armyPanel.FirstChild; linkedListNode != null; linkedListNode = linkedListNode.Next)
			{
				StoreUnitWidget storeUnitWidget = linkedListNode.Value as StoreUnitWidget;
				if (storeUnitWidget.creatureUid == storeWidget.creatureUid && storeUnitWidget.stackId != targetWidget.stackId)
				{
					_removeUnitsFromStack(storeUnitWidget.stackId, sendUpdate: false);
				}
			}
			_setStackUnitCount(targetWidget.stackId, storeWidget.creatureUid, num2, bSetZero: false, sendUpdate: true);
		}

		/// <summary>
		/// Returns early when the slot already holds this creature and count. Otherwise the slot's
		/// units go back to the reserve, every slot with that creature is cleared, and the new
		/// stack is taken from the reserve.
		/// </summary>
		private void _setStackUnitCount(uint stackId, uint creatureUid, uint setCount, bool bSetZero, bool sendUpdate)
		{
			if (_session == null || creatureUid == uint.MaxValue)
			{
				return;
			}
			ArmyStoreDescription armyStoreDescription;
			bool flag = false;
			List<StackDescription> armyStacks = _getArmyStacks(armyType);
			for (int i = 0; i < 5; i++)
			{
				StackDescription sd = armyStacks[i];
				if (i != stackId)
				{
					continue;
				}
				if (sd.creature_id == creatureUid && sd.count == setCount)
				{
					return;
				}
				armyStoreDescription = _getStoreUnitByUid(sd.creature_id, StoreContainer.ReserveStore);
				// An empty slot has id uint.MaxValue, which _addUnitToStore ignores, so no reserve
				// entry is made for it.
				if (armyStoreDescription == null)
				{
					armyStoreDescription = new ArmyStoreDescription(sd);
					_addUnitToStore(armyStoreDescription);
				}
				else
				{
					armyStoreDescription.count += sd.count;
				}
				armyStacks.ForEach(delegate(StackDescription item)
				{
					if (item.creature_id == sd.creature_id)
					{
						item.creature_id = uint.MaxValue;
						item.count = 0u;
					}
				});
				flag = true;
				break;
			}
			// A count of zero writes a stack only when bSetZero is set.
			if (setCount > 0 || (bSetZero && setCount == 0))
			{
				StackDescription stack = new StackDescription(creatureUid, setCount);
				armyStoreDescription = _getStoreUnitByUid(creatureUid, StoreContainer.ReserveStore);
				if (armyStoreDescription == null)
				{
					_Log.ErrorA("Unit store not found: {0}", creatureUid);
					return;
				}
				if (armyStoreDescription.count < stack.count)
				{
					_Log.ErrorA("Unsuffutient units count in store: {0}", creatureUid);
					return;
				}
				armyStoreDescription.count -= stack.count;
				armyStacks[(int)stackId] = stack;
				flag = true;
			}
			if (flag)
			{
				_selStoreUid = 0u;
				_saveHistUnits();
				updateData(bCheckDifference: false);
				if (sendUpdate)
				{
					_setUnitWidgetSelection(_armyPanel, stackId, isIndex: true, state: true);
					_sendArmyUpdate();
				}
			}
		}

		/// <summary>
		/// Keeps the first entry for an id and ignores null entries and uint.MaxValue.
		/// </summary>
		private void _addUnitToStore(ArmyStoreDescription store)
		{
			if (store != null && store.creature_id != uint.MaxValue)
			{
				ArmyStoreDescription value;
				if (!_creaturesStoreDict.TryGetValue(store.creature_id, out value))
				{
					_creaturesStoreDict[store.creature_id] = store;
				}
			}
		}

		public void setMouseOver(IDragDropElement mouseOver)
		{
		}

		/// <summary>
		/// Each tab label is built from a colour key (active, disabled or inactive) and its name
		/// key, and only the selected tab is shown pressed.
		/// </summary>
		private void _selectStoreTab(int tabIndex, bool updateForce, bool bForceClean)
		{
			if (_selStoreTab != tabIndex || updateForce)
			{
				foreach (KeyValuePair<int, ButtonExWidget> store_tab in _store_tabs)
				{
					store_tab.Value.OnUpdateState();
					string text = store_tab.Value.Text = _delabelizate("AM_TabName", (store_tab.Key != tabIndex) ? ((store_tab.Value.state == ButtonState.Disable) ? "TabColorDisabled" : "TabColorInactive") : "TabColorActive", "AM_Store_Tab_" + store_tab.Key);
					store_tab.Value.Pressed = ((store_tab.Key != tabIndex) ? false : true);
				}
				_fillStore(tabIndex, bForceClean);
				_onArmyTypeUpdate();
			}
		}

		/// <summary>
		/// armyType is assigned before _fillStacks because _fillStacks reads it.
		/// </summary>
		private void _selectArmyTab(ArmyType iType, bool updateForce, bool bForceClean)
		{
			if (armyType != iType || updateForce)
			{
				_armyTabBtn.Text = _delabelizate("AM_TabName", "TabColorActive", "AM_Army_Tab");
				_armyTabBtn.Pressed = false;
				_garrisonTabBtn.Text = _delabelizate("AM_TabName", "TabColorActive", "AM_Garrison_Tab");
				_garrisonTabBtn.Pressed = false;
				switch (iType)
				{
				case ArmyType.Army:
					_armyTabBtn.Pressed = true;
					break;
				case ArmyType.Garrison:
					_garrisonTabBtn.Pressed = true;
					break;
				}
				armyType = iType;
				_fillStacks();
			}
		}

		public static void CloseForm()
		{
			bool obj = true;
			if (_form != null && _form.isActive && _form._onCloseAction != null)
			{
				_form._onCloseAction(obj);
			}
			Manager.Singleton.DeactivateForm((Form)_form);
		}

		/// <summary>
		/// The selection is reset here while the tab and scroll positions are kept. _form is
		/// cleared before base.OnDeactivate, so isShow is false from this point on.
		/// </summary>
		public override void OnDeactivate()
		{
			_unitInfoWidget.onVisibleEvent -= _onVisibleUnitInfoWidget;
			_session.heroDescUpdated -= _onUpdateHeroDescription;
			_saveHistUnits();
			DragManager.Singleton.Listener -= OnDragManagerEvent;
			_selArmyStackId = uint.MaxValue;
			_selStoreUid = 0u;
			UnitCountForm.Close();
			_form = null;
			base.OnDeactivate();
		}

		/// <summary>
		/// Copies the open form's reserve and Sklep lists, skipping uint.MaxValue ids; without an
		/// open form the history is left as it was.
		/// </summary>
		private static void _saveHistUnits()
		{
			if (_form != null)
			{
				_creaturesStoreListHistory.Clear();
				_creaturesSklepListHistory.Clear();
				foreach (ArmyStoreDescription creaturesStore in _form._creaturesStoreList)
				{
					if (creaturesStore.creature_id != uint.MaxValue)
					{
						_creaturesStoreListHistory.Add(new ArmyStoreDescription(creaturesStore));
					}
				}
				foreach (ArmyStoreDescription creaturesSklep in _form._creaturesSklepList)
				{
					if (creaturesSklep.creature_id != uint.MaxValue)
					{
						_creaturesSklepListHistory.Add(new ArmyStoreDescription(creaturesSklep));
					}
				}
			}
		}

		public void Close()
		{
			CloseForm();
		}

		/// <summary>
		/// uint.MaxValue gives null without a log entry; an unknown id is logged and gives null.
		/// </summary>
		public static ArmyUnit getUnitDescription(uint uid)
		{
			if (uid == uint.MaxValue)
			{
				return null;
			}
			ArmyUnit descByCreatureId = ArmyUnit.getDescByCreatureId(uid);
			if (descByCreatureId == null)
			{
				_Log.ErrorA("Army description id {0} not found", uid);
			}
			return descByCreatureId;
		}

		/// <summary>
		/// Deselect events are ignored. A selection in one panel clears the other panel, records
		/// the uid or slot index in the static fields, and scrolls the cell into view.
		/// </summary>
		private void unitSelect(StoreUnitWidget widget, bool bSelected)
		{
			if (!bSelected)
			{
				return;
			}
			PanelWidget panelWidget;
			if (widget.mode == StoreUnitWidget.Mode.Sklep)
			{
				panelWidget = _storePanel;
				_clearSelection(_armyPanel);
			}
			else
			{
				panelWidget = _armyPanel;
				_clearSelection(_storePanel);
			}
			for (LinkedListNode<Widget> linkedListNode = panelWidget.FirstChild; linkedListNode != null; linkedListNode = linkedListNode.Next)
			{
				StoreUnitWidget storeUnitWidget = linkedListNode.Value as StoreUnitWidget;
				if (widget == storeUnitWidget)
				{
					if (widget.mode == StoreUnitWidget.Mode.Sklep)
					{
						_selStoreUid = widget.creatureUid;
						_selArmyStackId = uint.MaxValue;
					}
					else
					{
						_selArmyStackId = widget.stackId;
						_selStoreUid = 0u;
					}
					panelWidget.EnsureVisible(storeUnitWidget);
				}
				storeUnitWidget.Select = (widget == storeUnitWidget);
			}
			Goto.GotoManager.instance.onSelectArmyManagerUnit(this, widget);
		}

		private void _clearSelection(PanelWidget panel)
		{
			_setUnitWidgetSelection(panel, uint.MaxValue, isIndex: false, state: false);
		}

		/// <summary>
		/// Matches by creature uid, or, when isIndex is set, by child position; the position counts
		/// every child. uint.MaxValue deselects everything. When a selection is asked for but
		/// nothing matches, the info panel is hidden.
		/// </summary>
		private void _setUnitWidgetSelection(PanelWidget panel, uint uid, bool isIndex, bool state)
		{
			LinkedListNode<Widget> firstChild = panel.FirstChild;
			bool flag = false;
			int num = 0;
			while (firstChild != null)
			{
				StoreUnitWidget storeUnitWidget = firstChild.Value as StoreUnitWidget;
				if (storeUnitWidget != null)
				{
					bool select = false;
					if (uid != uint.MaxValue)
					{
						if (!isIndex && storeUnitWidget.creatureUid == uid)
						{
							select = state;
							flag = true;
							_selArmyStackId = uint.MaxValue;
							_selStoreUid = uid;
						}
						else if (isIndex && num == uid && uid != uint.MaxValue)
						{
							select = state;
							flag = true;
							_selArmyStackId = uid;
							_selStoreUid = 0u;
						}
					}
					storeUnitWidget.Select = select;
				}
				firstChild = firstChild.Next;
				num++;
			}
			if (state && !flag)
			{
				_unitInfoWidget.Visible = false;
			}
		}

		/// <summary>
		/// A left double click on a filled army slot that may be dragged returns it to the reserve.
		/// With Shift mode off, the drag-state part of the condition is always met.
		/// </summary>
		private void unitButtonClick(StoreUnitWidget widget, KeyCode theKey, Vector thePos, int theClickCount)
		{
			if (theClickCount >= 2 && widget.creatureUid != uint.MaxValue && canStartDrag(widget) && ((!_bDragging && !_bCanDrag) || !_bShiftDeactivateDrag) && theKey == KeyCode.Mouse0 && widget.mode == StoreUnitWidget.Mode.Stack)
			{
				_selArmyStackId = uint.MaxValue;
				_removeUnitsFromStack(widget.stackId, sendUpdate: true);
			}
		}

		/// <summary>
		/// Does nothing while the form is closed.
		/// </summary>
		public static void tryResurrectFromSklep(uint creatureUid)
		{
			if (_form != null)
			{
				_form._tryResurrectFromSklep(creatureUid);
			}
		}

		/// <summary>
		/// Amount = money / cost, capped at the Sklep count. Example: 1000 / 300 = 3 with 2 in
		/// Sklep gives 2. A cost of 0 shows an error, no money opens the purchase prompt, and too
		/// little stamina opens the stamina shop; otherwise the buy dialog opens.
		/// </summary>
		private void _tryResurrectFromSklep(uint creatureUid)
		{
			if (_session == null)
			{
				return;
			}
			ArmyStoreDescription unitByUid = _getStoreUnitByUid(creatureUid, StoreContainer.Sklep);
			if (unitByUid != null && unitByUid.count != 0)
			{
				ArmyUnit unitDescription = getUnitDescription(creatureUid);
				if (unitDescription != null)
				{
					uint num = 0u;
					uint resurrectCost = unitDescription.resurrectCost;
					if (resurrectCost == 0)
					{
						InfoMessageTask task = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
						task.setTitle("MT_Error");
						task.setText("MT_CostNotSetRes");
						_session.addTask(task);
						return;
					}
					uint ressurectionStaminaCost = _session.playerData.description.getRessurectionStaminaCost(unitDescription.tier);
					uint val = (uint)_session.playerData.description.GetMoney(MoneyType.Money);
					num = val / resurrectCost;
					if (num == 0)
					{
						_session.buyMoneyMessage(unitDescription.name, true, MoneyType.Money);
					}
					else
					{
						num = Math.Min(unitByUid.count, num);
						if (ressurectionStaminaCost > (uint)_session.playerData.description.stamina)
						{
							StaminaMinishopForm.show("MT_NotEnoughStaminaForResurrection", (IMinishopAction)null);
						}
						else
						{
							_unitCountForm = UnitCountForm.Show();
							_unitCountForm.Listener = unitCountListener;
							_unitCountForm.setBuyData(creatureUid, UnitCountForm.ObjectType.Unit, num, num, resurrectCost, ressurectionStaminaCost, UnitCountForm.BuyType.Resurrect);
						}
					}
				}
			}
		}

		/// <summary>
		/// A slot with no creature, or an id of uint.MaxValue, is ignored. The slot count goes back
		/// to the reserve, and every slot with that creature is cleared. setUid stays uint.MaxValue
		/// when a new reserve entry had to be made, so the selection call then deselects
		/// everything.
		/// </summary>
		private void _removeUnitsFromStack(uint stackId, bool sendUpdate)
		{
			if (_session == null || stackId == uint.MaxValue)
			{
				return;
			}
			bool flag = false;
			uint setUid = uint.MaxValue;
			List<StackDescription> armyStacks = _getArmyStacks(armyType);
			for (int i = 0; i < 5; i++)
			{
				StackDescription sd = armyStacks[i];
				if (sd.creature_id == uint.MaxValue || i != stackId)
				{
					continue;
				}
				ArmyStoreDescription armyStoreDescription = _getStoreUnitByUid(sd.creature_id, StoreContainer.ReserveStore);
				if (armyStoreDescription == null)
				{
					armyStoreDescription = new ArmyStoreDescription(sd);
					_addUnitToStore(armyStoreDescription);
				}
				else
				{
					armyStoreDescription.count += sd.count;
					setUid = armyStoreDescription.creature_id;
				}
				armyStacks.ForEach(delegate(StackDescription it)
				{
					if (it.creature_id == sd.creature_id)
					{
						it.creature_id = uint.MaxValue;
						it.count = 0u;
					}
				});
				flag = true;
				break;
			}
			if (flag)
			{
				_saveHistUnits();
				updateData(bCheckDifference: false);
				if (sendUpdate)
				{
					_setUnitWidgetSelection(_storePanel, setUid, isIndex: false, state: true);
					_sendArmyUpdate();
				}
			}
		}

		protected void _sendArmyUpdate()
		{
			if (_session != null)
			{
				// The boolean tells the session whether the list is the active army rather than
				// the garrison.
				_session.sendUpdateArmyStacks(_getArmyStacks(armyType), armyType == ArmyType.Army);
				_updateCounter++;
			}
		}

		/// <summary>
		/// Reacts only when the current dialog deactivates, and detaches first. Changes are applied
		/// only on OK, as chosen by the dialog mode.
		/// </summary>
		private void unitCountListener(Form theForm, FormEvent theEvent, object theParam)
		{
			if (theForm == _unitCountForm && theEvent == FormEvent.Deactivate)
			{
				_unitCountForm.Listener = null;
				if (_unitCountForm.isOk)
				{
					if (_unitCountForm.mode == UnitCountForm.Mode.Count)
					{
						_setStackUnitCount(_unitCountForm.stackId1, _unitCountForm.Uid, _unitCountForm.count1, bSetZero: false, sendUpdate: true);
					}
					else if (_unitCountForm.mode == UnitCountForm.Mode.Exchange)
					{
						_setStacksUnits(_unitCountForm.stackId1, _unitCountForm.Uid, _unitCountForm.count1, _unitCountForm.stackId2, _unitCountForm.Uid, _unitCountForm.count2, bSetZero: false);
					}
					else if (_unitCountForm.mode == UnitCountForm.Mode.Buy)
					{
						_setResurrectFromSklep(_unitCountForm.Uid, _unitCountForm.count1, sendUpdate: true);
					}
				}
				_unitCountForm = null;
			}
		}

		public void onAction(IDragDropElement widget)
		{
			// Resurrection starts only from a filled Sklep cell on the graveyard tab.
			if ((widget as StoreUnitWidget).creatureUid != uint.MaxValue && (widget as StoreUnitWidget).mode == StoreUnitWidget.Mode.Sklep && _selStoreTab == _graveyardTabId)
			{
				_tryResurrectFromSklep((widget as StoreUnitWidget).creatureUid);
			}
		}

		/// <summary>
		/// Each child is cast without a null check, so both panels must hold only StoreUnitWidgets.
		/// </summary>
		internal void updateUnitWidgets()
		{
			LinkedListNode<Widget> linkedListNode = _storePanel.FirstChild;
			while (linkedListNode != null)
			{
				StoreUnitWidget storeUnitWidget = linkedListNode.Value as StoreUnitWidget;
				storeUnitWidget.updateInternalState();
				linkedListNode = linkedListNode.Next;
			}
			linkedListNode = _armyPanel.FirstChild;
			while (linkedListNode != null)
			{
				StoreUnitWidget storeUnitWidget2 = linkedListNode.Value as StoreUnitWidget;
				storeUnitWidget2.updateInternalState();
				linkedListNode = linkedListNode.Next;
			}
		}

		private void _checkGraveyard()
		{
			List<ArmyStoreDescription> list = _getStoreList(StoreContainer.Sklep);
			// Any Sklep entry enables the button, even an entry whose count is 0.
			_graveyardBtn.Enabled = (list != null && list.Count > 0);
		}

		/// <summary>
		/// Set from outside; the next updateData on the first view jumps to the unit's race tab,
		/// and _fillStore clears it.
		/// </summary>
		public static void setNewUnit(uint unitId)
		{
			_lastNewUnit = unitId;
		}

		public static bool hasNewUnit()
		{
			return _lastNewUnit != uint.MaxValue;
		}

		public static void clearNewUnit()
		{
			_lastNewUnit = uint.MaxValue;
		}

		public static ArmyUnit getNewUnit()
		{
			if (_lastNewUnit == uint.MaxValue)
			{
				return null;
			}
			return ArmyUnit.getDescByCreatureId(_lastNewUnit);
		}

		public override void OnContextParam(string theName, ref string theValue, ref bool theResult)
		{
			base.OnContextParam(theName, ref theValue, ref theResult);
			if (_unitInfoWidget != null)
			{
				_unitInfoWidget.OnContextParam(theName, ref theValue, ref theResult);
			}
		}

		/// <summary>
		/// Store cells check whether they can be dragged against the other list: the garrison while
		/// the army is edited, and the army while the garrison is edited.
		/// </summary>
		protected void _onArmyTypeUpdate()
		{
			List<StackDescription> armySource = null;
			switch (armyType)
			{
			case ArmyType.Army:
				armySource = _session.playerData.description.garrisonArmyDescription.stacks;
				break;
			case ArmyType.Garrison:
				armySource = _session.playerData.description.activeArmyDescription.stacks;
				break;
			}
			_storePanel.ForEachChild(recursive: false, delegate(Widget widget)
			{
				StoreUnitWidget storeUnitWidget = widget as StoreUnitWidget;
				if (storeUnitWidget != null)
				{
					storeUnitWidget.checkCanDrag(armySource);
				}
			});
		}

		/// <summary>
		/// Any change in the info panel's visibility hides the lock text.
		/// </summary>
		private void _onVisibleUnitInfoWidget(bool visible)
		{
			_textForLockUnit.Visible = false;
		}

		private void _onGetLockIconType(StoreUnitWidget.LockIconType lockIconType)
		{
			string textId = string.Empty;
			bool visible = false;
			// Army and Garrison each show their text; any other value clears the text and hides
			// it.
			switch (lockIconType)
			{
			case StoreUnitWidget.LockIconType.Army:
				textId = "AM_Unit_LockForGarrison_Text";
				visible = true;
				break;
			case StoreUnitWidget.LockIconType.Garrison:
				textId = "AM_Unit_LockForArmy_Text";
				visible = true;
				break;
			}
			_textForLockUnit.TextId = textId;
			_textForLockUnit.Visible = visible;
		}

		/// <summary>
		/// A click inside the visible info panel changes nothing. Otherwise the panel is hidden and
		/// every cell is told to hide its info.
		/// </summary>
		private void _tryHideUnitInfo(Vector theWorldPos)
		{
			if (_unitInfoWidget != null && _unitInfoWidget.Visible)
			{
				if (((UnityEngine.Rect)_unitInfoWidget.WorldRect).Contains((UnityEngine.Vector2)theWorldPos))
				{
					return;
				}
				_unitInfoWidget.Visible = false;
			}
			unSelectChildItems();
		}

		public void unSelectChildItems()
		{
			_storePanel.ForEachChild(recursive: false, delegate(Widget ctrl)
			{
				StoreUnitWidget storeUnitWidget2 = ctrl as StoreUnitWidget;
				if (storeUnitWidget2 != null)
				{
					storeUnitWidget2.OnHideUnitInfo();
				}
			});
			_armyPanel.ForEachChild(recursive: false, delegate(Widget ctrl)
			{
				StoreUnitWidget storeUnitWidget = ctrl as StoreUnitWidget;
				if (storeUnitWidget != null)
				{
					storeUnitWidget.OnHideUnitInfo();
				}
			});
		}
	}
}
