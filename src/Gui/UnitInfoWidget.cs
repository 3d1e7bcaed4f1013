/*
 * Displays one army unit as an avatar icon with a count label, an optional upgrade badge and a
 * stack-size image, and passes mouse input on to a listener. An initStoreItem overload or
 * initPVPBatleResultItem records the unit id and a formatted count through _init, which loads the
 * unit description from the game session when there is one. Filling the child widgets waits until
 * OnAddedToParent sets _bControlsInited, so data stored before the widget is attached is applied
 * at that point. On mouse enter a tooltip is shown, either as a full unit form or as a short
 * gradation text, and it is hidden again on mouse leave.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Gui
{
	public class UnitInfoWidget: CustomWidget, IToolTipOwner
	{
		/// <summary>
		/// Set by _init; MouseEnter shows a tooltip only when this is true and a unit description
		/// was found.
		/// </summary>
		protected bool mShowToolTip = false;
		/// <summary>
		/// When true, _fillUnitInfo replaces the count text with a colored store count over the
		/// number of units the hero's leadership can hire.
		/// </summary>
		protected bool mShowColoredCount = false;
		/// <summary>
		/// Raw count from initStoreItem; -1 is shown as question marks in the colored count.
		/// </summary>
		protected int mStoreCount;
		/// <summary>
		/// Chooses the short text tooltip built from the count gradation instead of the full unit
		/// tooltip form.
		/// </summary>
		protected bool mShowGradationToolTip = false;
		/// <summary>
		/// When true, the tooltip is placed at the root widget's world position plus
		/// TooltipPosition instead of using ForceShow's own placement.
		/// </summary>
		protected bool mFixedTooltipPosition = false;

		/// <summary>
		/// Every value except Unknown is used as an index into _aliasForms, so the order must match
		/// that array.
		/// </summary>
		public enum SizeType
		{
			Unknown = -1,
			Big = 0,
			Small = 1,
			Medium = 2
		}

		public enum UnitInfoEvent
		{
			MouseEnter,
			MouseLeave,
			MouseMove,
			MouseDrag,
			MouseDown,
			MouseUp,
			MouseWheel,
			MouseClick
		}

		/// <summary>
		/// The three object parameters depend on the event: position for MouseMove and MouseDrag,
		/// key and position for MouseDown, key, position and click count for MouseClick, and the
		/// wheel value for MouseWheel.
		/// </summary>
		public delegate void UnitInfoListener(
			UnitInfoWidget theWidget, 
			UnitInfoEvent theEvent, 
			System.Object theParam1, 
			System.Object theParam2, 
			System.Object theParam3);

		private const string _resAvatarFolder = "textures/units_avatars/";
		private const string _resUnitsFolder = "textures/units/";
		private const string _toolTipTextId = "AS_GradationToolTipTmpl";

		private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(UnitInfoWidget));
		/// <summary>
		/// Maps a count gradation to a text id for the gradation tooltip; _getCount indexes it with
		/// unitsCount, and the dictionary indexer throws KeyNotFoundException for a value that is
		/// not in the map.
		/// </summary>
		private static readonly Dictionary<Protocol.UnitsCountGradation, string> _unitCounts = new Dictionary<Protocol.UnitsCountGradation, string>()
		{
			{ Protocol.UnitsCountGradation.FEW_UNITS_IN_STACK, "AS_CountFew" }, 
			{ Protocol.UnitsCountGradation.LITTLE_UNITS_IN_STACK, "AS_CountLittle" },
			{ Protocol.UnitsCountGradation.GROUP_UNITS_IN_STACK, "AS_CountGroup" },
			{ Protocol.UnitsCountGradation.MANY_UNITS_IN_STACK, "AS_CountMany" },
			{ Protocol.UnitsCountGradation.HORDE_UNITS_IN_STACK, "AS_CountHorde" },
			{ Protocol.UnitsCountGradation.UNKNOWN_COUNT_IN_STACK, string.Empty }
		};

		public ToolTipData ToolTip { get { return mToolTip; } }
		protected ToolTipData mToolTip = new ToolTipData();

		public string ToolTipName { get { return mToolTipName; } set { mToolTipName = value; } }
		[Widget.BindAttribute("tooltip_form")]
		protected string mToolTipName = string.Empty;

		public float ToolTipDelay { get { return mToolTipDelay; } set { mToolTipDelay = value; } }
		[Widget.BindAttribute("tooltip_delay")]
		protected float mToolTipDelay = 0.5f;

		public Geom2d.Vector TooltipPosition { get { return mTooltipPosition; } set { mTooltipPosition = value; } }
		protected Geom2d.Vector mTooltipPosition = new Geom2d.Vector(0, 0);

		public bool FixedTooltipPosition
		{
			get { return mFixedTooltipPosition; }
			set { mFixedTooltipPosition = value; }
		}

		public UnitInfoListener Listener { get { return _Listener; } set { _Listener = value; } }
		protected UnitInfoListener _Listener;
		public uint creatureUid { get; private set; }
		public string storeCount { get; private set; }
		public uint unitsCount { get; private set; }
		public bool isPlayerUnit { get; private set; }
		public bool showUpgrade { get; private set; }
		public SizeType size { get; private set; }


		/// <summary>
		/// The size is taken from the form alias, and Reset runs here only when the object is
		/// exactly UnitInfoWidget, not a derived type.
		/// </summary>
		public UnitInfoWidget(string aliasForm)
			: base(aliasForm)
		{
			_setSizeByAlias();
			if(GetType() == typeof(UnitInfoWidget))
				Reset();
		}

		/// <summary>
		/// Sets Alias to the form name for the given size, for example Small gives unit_info_small.
		/// </summary>
		public UnitInfoWidget(SizeType _size)
		{
			size = _size;
			Alias = _getAliasName();
			if(GetType() == typeof(UnitInfoWidget))
				Reset();
		}

		/// <summary>
		/// uint.MaxValue as the creature id means an empty slot, so _init drops unitDesc and the
		/// disabled avatar is shown.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			_init(uint.MaxValue, String.Empty, false, false, false);
		}

		private static string[] _aliasForms = new string[] 
			{
				"unit_info_big", 
				"unit_info_small", 
				"unit_info_medium"
			};
		/// <summary>
		/// Uses the index of the alias in _aliasForms as the size; an alias that matches no entry
		/// leaves size unchanged.
		/// </summary>
		private void _setSizeByAlias()
		{
			if(String.IsNullOrEmpty(Alias))
				return;

			for(int i = 0; i < _aliasForms.Length; ++i)
			{
				if(_aliasForms[i] == Alias)
				{
					size = (SizeType)i;
					break;
				}
			}
		}
		
		public const string TypeName = "unit_info";

		public override string GetTypeName()
		{
			return TypeName;
		}

		/// <summary>
		/// Inverse of _setSizeByAlias; Unknown gives an empty alias.
		/// </summary>
		private string _getAliasName()
		{
			if(size == SizeType.Unknown)
				return String.Empty;

			return _aliasForms[(int)size];
		}

		[Widget.BindWidget("avatarIcon")]
		protected ImageWidget _avatarIcon;

		[Widget.BindWidget("stackSize")]
		protected ImageWidget _stacksImage;

		[Widget.BindWidget("count")]
		protected RichTextWidget _count;

		[Widget.BindWidget("avatar")]
		protected Widget _avatar;
		[Widget.BindWidget("avatar_dis")]
		protected Widget _avatarDis;

		[Widget.BindWidget("upgrade")]
		protected ImageWidget _upgrade;

		/// <summary>
		/// Set in OnAddedToParent; until then _fillUnitInfo does not touch the bound child widgets.
		/// </summary>
		private bool _bControlsInited = false;

		public void initStoreItem(uint _creatureUid, int _storeCount, bool _showToolTip, bool _isPlayerUnit, bool _showUpgrade)
		{
			initStoreItem(_creatureUid, _storeCount, _showToolTip, _isPlayerUnit, true, false, _showUpgrade);
		}

		/// <summary>
		/// The colored-count flag stays set for later init calls.
		/// </summary>
		public void initStoreItem(uint _creatureUid, int _storeCount, bool _showToolTip, bool _isPlayerUnit, bool _showUpgrade, bool _isColoredCount)
		{
			mShowColoredCount = _isColoredCount;
			initStoreItem(_creatureUid, _storeCount, _showToolTip, _isPlayerUnit, true, false, _showUpgrade);
		}

		/// <summary>
		/// In gradation mode _storeCount is a gradation value: it picks the stack image frame and,
		/// through unitsCount, the tooltip text. A count of -1 is shown as question marks, and with
		/// _isShowCount false the label is a single space.
		/// </summary>
		public void initStoreItem(uint _creatureUid, int _storeCount, bool _showToolTip, 
			bool _isPlayerUnit, bool _isShowCount, bool _isGradation, bool _showUpgrade)
		{
			mShowGradationToolTip = _isGradation;
            unitsCount = (uint)_storeCount;

			string countValue = " ";
			mStoreCount = _storeCount;
			if(_isShowCount)
				countValue = Common.TextManager.Singleton.ParseAndFormat("AM_UnitStoreCount", _storeCount != -1 ? _storeCount.ToString() : "???");

			if(_isGradation) 
			{
				_stacksImage.Visible = true;
				// The frame is the value minus one, so a value of 3 selects frame 2.
				_stacksImage.ImageFrame = (uint)(_storeCount - 1);
			}

			_init(_creatureUid, countValue, _showToolTip, _isPlayerUnit, _showUpgrade);
		}

		/// <summary>
		/// The colored-count and gradation flags keep whatever earlier calls set.
		/// </summary>
		public void initPVPBatleResultItem(uint _creatureUid, uint _defeatCount, uint _startCount,
			bool _showToolTip, bool _isPlayerUnit, bool _showUpgrade)
		{
			string count = Common.TextManager.Singleton.ParseAndFormat("AM_PVPBatleResultItem", _defeatCount, _startCount);
			_init(_creatureUid, count, _showToolTip, _isPlayerUnit, _showUpgrade);
		}
		
		/// <summary>
		/// The display state is stored first so it survives a missing session; with no session
		/// nothing is loaded and mouse visibility is left unchanged.
		/// </summary>
		private void _init(uint _creatureUid, string _storeCount, bool _showToolTip, bool _isPlayerUnit, bool _showUpgrade)
		{
			//запоминаем результаты
			creatureUid = _creatureUid;
			storeCount = _storeCount;
			mShowToolTip = _showToolTip;
			isPlayerUnit = _isPlayerUnit;
			showUpgrade = _showUpgrade;

			//грузим данные
			if(_session == null)
				return;

			// uint.MaxValue marks an empty slot.
			if(creatureUid != uint.MaxValue)
			{
				_loadUnitDescription(creatureUid);
			}
			else
			{
				unitDesc = null;
				_fillUnitInfo();
			}

			MouseVisible = _showToolTip;
			Invalidate();
		}

		public DataStructs.ArmyUnit unitDesc { get; private set; }

		//экземпляр игровой сессии
		private Logic.LogicSession _session = GameCore.getSession();

		//обработчик добавления в интерфейсную форму
		public override void OnAddedToParent()
		{
			// From here on _fillUnitInfo may use the child widgets, so any data stored before
			// attachment is applied now.
			base.OnAddedToParent();

			_bControlsInited = true;
			_fillUnitInfo();
		}

		//соберем всё описание юнита
		private void _loadUnitDescription(uint uid)
		{
			// Player upgrades are applied only to the player's own units; in every case equipment
			// is read from the player description.
			SharedTypes.UpgradeUnitDataList userGrades = null;

			if(isPlayerUnit && _session.playerData != null && _session.playerData.description != null)
				userGrades = _session.playerData.description.listUpgradeCreatures;

			unitDesc = DataStructs.UpgradeUnit.UpgradeUnitManager.getInstanceDescription(uid,
					userGrades,
					_session.playerData.description.equipment);

			// When the lookup fails the display is not refreshed, so the previous avatar and count
			// stay visible.
			if(unitDesc == null)
			{
				_log.ErrorA("Army description id {0} not found", new object[] { uid });
				return;
			}

			_fillUnitInfo();
			Invalidate();
		}

		//устанавливает найденные параметры отображения юнита
		private void _fillUnitInfo()
		{
			// Before attachment this returns early; OnAddedToParent calls it again.
			if(!_bControlsInited)
				return;

			// Exactly one of the avatar and its disabled variant is visible.
			_avatar.Visible = (unitDesc != null);
			_avatarDis.Visible = (unitDesc == null);

			//если юнита нашли
			if(unitDesc != null)
			{
				// Big uses the avatar folder, while Small, Medium and Unknown use the units
				// folder.
				if(size == SizeType.Big)
				{
					_avatarIcon.ImageId = _resAvatarFolder + unitDesc.icon;
				}
				else if(size == SizeType.Small)
				{
					_avatarIcon.ImageId = _resUnitsFolder + unitDesc.icon;
				}
				else
				{
					_avatarIcon.ImageId = _resUnitsFolder + unitDesc.icon;
				}

				//цветное имя количества юнитов
				if(mShowColoredCount)
				{
					// Example: buffed leadership 100 and leaderShipCost 7 give 14 units for hire.
					// A store count of 10 is below that, so the text is red when the reserve
					// already holds this creature and yellow otherwise; a count of 14 or more
					// stays white.
					SharedTypes.HeroDescription heroDesc = _session.playerData.description;
					uint leadership = heroDesc.impacts.getBuffedLeadership(heroDesc.leadership);
					uint unitsMaxForHire = leadership / unitDesc.leaderShipCost;

					//есть юниты в слободке
					uint unitsInSlob = heroDesc.unitsSklep.getCreatureCountByCreatureId(unitDesc.uid);

					//нельзя купить в слободку
					string countColor = "AM_UnitStoreCountWhite";
					//массовый перезалив
					if(mStoreCount < unitsMaxForHire)
					{
						if(unitsInSlob > 0)
							countColor = "AM_UnitStoreCountRed";
						else
							countColor = "AM_UnitStoreCountYellow";
					}
					
					string maybeQuetionMark = mStoreCount != -1 ? mStoreCount.ToString() : "???";
					storeCount = Common.TextManager.Singleton.ParseAndFormat(countColor, maybeQuetionMark, "/"+unitsMaxForHire);
				}

				// Without colored mode this is the text formatted in initStoreItem or
				// initPVPBatleResultItem.
				_count.Text = storeCount;
			}

			// Runs even without a unit description, so the upgrade badge is hidden for empty
			// slots.
			_updateUpgradeState();
			UpdateState();
		}

		public override void MouseMove(Geom2d.Vector thePos)
		{
			base.MouseMove(thePos);
			if(_Listener != null)
				_Listener(this, UnitInfoEvent.MouseMove, thePos, null, null);
		}

		public override void MouseDrag(Geom2d.Vector thePos)
		{
			base.MouseDrag(thePos);
			if(_Listener != null)
				_Listener(this, UnitInfoEvent.MouseDrag, thePos, null, null);
		}

		public override void MouseButtonDown(KeyCode theKey, Geom2d.Vector thePos)
		{
			base.MouseButtonDown(theKey, thePos);
			// Down and up reach the listener only while the widget is enabled in the world and
			// under the cursor; MouseUp passes the position as its first parameter, not the key.
			if(mWorldEnabled && _Listener != null && mIsMouseOver)
				_Listener(this, UnitInfoEvent.MouseDown, theKey, thePos, null);
		}

		public override void MouseButtonUp(KeyCode theKey, Geom2d.Vector thePos)
		{
			base.MouseButtonUp(theKey, thePos);
			if(mWorldEnabled && _Listener != null && mIsMouseOver)
				_Listener(this, UnitInfoEvent.MouseUp, thePos, null, null);
		}

		public override void MouseWheel(float theValue)
		{
			base.MouseWheel(theValue);
			if(_Listener != null)
				_Listener(this, UnitInfoEvent.MouseWheel, theValue, null, null);
		}

		public override void MouseButtonClick(KeyCode theKey, Geom2d.Vector thePos, int theClickCount)
		{
			base.MouseButtonClick(theKey, thePos, theClickCount);
			if(_Listener != null)
				_Listener(this, UnitInfoEvent.MouseClick, theKey, thePos, theClickCount);
		}

		public override void MouseEnter()
		{
			base.MouseEnter();
            
			if(_Listener != null)
				_Listener(this, UnitInfoEvent.MouseEnter, null, null, null);
			// у гильдийцев могут отсутствовать данные по юнитам
			if (unitDesc == null)
				return;
			if (mShowToolTip)
				_showToolTip();
		}

		protected void _showToolTip()
		{
			// Full form mode: the shown tooltip is cast to UnitInfoTooltipForm and filled with the
			// unit description.
			if(!mShowGradationToolTip)
			{
				UnitInfoTooltipForm form = null;
				if(FixedTooltipPosition)
				{
					// Fixed placement is relative to the root, for example a root at (100, 50)
					// with TooltipPosition (10, -20) gives (110, 30).
					Geom2d.Vector rootPosition = Root.WorldPosition;
					rootPosition += TooltipPosition;
					form = Gui.ToolTip.ForceShow(this, rootPosition, ToolTipName, ToolTipDelay) as UnitInfoTooltipForm;
				}
				else
				{
					form = Gui.ToolTip.ForceShow(this, ToolTipName, ToolTipDelay) as UnitInfoTooltipForm;
				}
				form.setUnitDescription(unitDesc, null, null, isPlayerUnit, false, false);
			}
			else 
			{
				// Gradation mode changes ToolTipName for good, so _hideToolTip later hides this
				// same form.
				ToolTip.Text = Common.TextManager.Singleton.ParseAndFormat(_toolTipTextId, _getCreatureName(), _getCount());
				ToolTipName = "ToolTip2Form";
				Gui.ToolTip.Show(this, ToolTipName, ToolTipDelay);
			}
		}

		/// <summary>
		/// Returns the unit_name parameter that Helper resolves, or empty text when it reports
		/// failure.
		/// </summary>
		protected string _getCreatureName()
		{
			bool unitResult = false;
			string unitName = String.Empty;
			Helper.GetUnitContextParam(unitDesc, "unit_name", ref unitName, ref unitResult, false, null, false);
			
			if(!unitResult)
				return String.Empty;
			return unitName;
		}

		/// <summary>
		/// unitsCount holds the gradation value that initStoreItem stored.
		/// </summary>
		protected string _getCount()
		{
			return _unitCounts[((Protocol.UnitsCountGradation)unitsCount)];
		}

		protected virtual void _hideToolTip()
		{
			Gui.ToolTip.Hide(ToolTipName);
		}

		//покидаем виджет мыши
		public override void MouseLeave()
		{
			base.MouseLeave();
			if(_Listener != null)
				_Listener(this, UnitInfoEvent.MouseLeave, null, null, null);

			// Hidden every time, even if no tooltip was shown.
			_hideToolTip();
		}

		/// <summary>
		/// Level 0 hides the badge, and a positive level picks frame level minus one, for example
		/// level 2 shows frame 1.
		/// </summary>
		private void _updateUpgradeState()
		{
			if(_upgrade == null)
				return;

			_upgrade.Visible = showUpgrade && unitDesc != null && unitDesc.upgradeLevel != 0;

			if(!showUpgrade || unitDesc == null)
				return;

			if(unitDesc.upgradeLevel > 0)
				_upgrade.ImageFrame = unitDesc.upgradeLevel - 1;
		}

		#region IToolTipOwner

		/// <summary>
		/// Exposes the widget's hover state through the IToolTipOwner interface.
		/// </summary>
		bool IToolTipOwner.IsMouseOver { get { return IsMouseOver; } }

		#endregion // IToolTipOwner
	}
}
