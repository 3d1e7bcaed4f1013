/*
 * Shows one loot entry, either an item or an army unit, as an icon with a chance badge and, for
 * rewards, a count, and builds its tooltip on hover. Callers fill it through either setItem
 * overload. That overload looks up the item or unit, stores the chance and calls update. update
 * draws nothing until OnAddedToParent has run, so data set earlier is drawn when the widget is
 * attached. The raw chance is bucketed into the Chance enum from session probability thresholds,
 * and that bucket picks both the badge image and the chance text. Mouse input goes to an optional
 * listener, while MouseEnter and MouseLeave also show and hide the tooltip.
 */
namespace Gui
{
	using System;
	using Common;
	using Loot;
	using RPG;
	using UnityEngine;
	
	public class LootItemWidget : CustomWidget, IToolTipOwner
	{
		public const string TypeName = "lootItemWidget";
		
		/// <summary>
		/// Buckets for a loot chance. _setChanceType maps the raw chance into one of these, and the
		/// two lookup tables below turn a bucket into an icon prefix and a text id.
		/// </summary>
		public enum Chance
		{
			VeryLow,
			Low,
			Moderate,
			High,
			VeryHigh
		}
		
		private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(LootItemWidget));
		
		protected ToolTipData _toolTip = new ToolTipData();
		
		public ToolTipData ToolTip
		{
			get
			{
				return _toolTip;
			}
		}
		
		[Widget.BindAttribute("tooltip_form")]
		protected string _toolTipName = string.Empty;
		
		[Widget.BindAttribute("tooltip")]
		protected string _toolTipText
		{
			get
			{
				return _toolTip.TextId;
			}
			set
			{
				_toolTip.TextId = value;
			}
		}
		
		[Widget.BindAttribute("tooltip_delay")]
		protected float _toolTipDelay = 0.5f;
		
		public string ToolTipName
		{
			get
			{
				return _toolTipName;
			}
			set
			{
				_toolTipName = value;
			}
		}
		
		public float ToolTipDelay
		{
			get
			{
				return _toolTipDelay;
			}
			set
			{
				_toolTipDelay = value;
			}
		}

		private Loot.ItemDesc _item;
		private DataStructs.ArmyUnit _unit;
		/// <summary>
		/// Quantity range copied from the loot table record. It is read only when _scaleType is 0,
		/// to append the amount line to the army selector tooltip.
		/// </summary>
		private int _minCount;
		private int _maxCount;

		[Widget.BindWidget("countBack")]
		private FillWidget _countBack;

		[Widget.BindWidget("lootCount")]
		private RichTextWidget _counterText;

		[Widget.BindWidget("itemImg")]
		private ImageWidget _itemImage;

		[Widget.BindWidget("chanceImg")]
		private ImageWidget _chanceIcon;
		
		private static readonly string _amountOfItemsTemplate = "AS_AmountTmpl1";
		private static readonly string _amountOfItemsTemplateRange = "AS_AmountTmpl2";

		private static readonly string _amountTmpl = "AS_Amount";
		private static readonly string _byChanceTemplate = "AS_LootByChance";
		private static readonly string _byWeightTemplate = "AS_LootByWeight";
		private static readonly string _scrollTooltipTemplate = "SH_ScrollTooltip";
		private static readonly string _itemTooltipTemplate = "SH_ItemTooltip";
		
		private static readonly string _uiImagesFolder = "textures/interface/loot/";
		private static readonly string _unitImagesFolder = "textures/units_avatars/";
		private static readonly string _itemImagesFolder = "textures/";
		
		private static readonly string _chanceIconClover = "clover";
		private static readonly string _chanceIconHorseshoe = "horseshoe";

		/// <summary>
		/// Joined with the clover or horseshoe suffix in _getChanceImageName, so Moderate by chance
		/// becomes "moderate_chance_clover".
		/// </summary>
		private static readonly System.Collections.Generic.Dictionary<Chance, string> _chanceIconPrefixes =
			new System.Collections.Generic.Dictionary<Chance, string>
		{
			{Chance.VeryLow, "very_low_chance_"},
			{Chance.Low, "low_chance_"},
			{Chance.Moderate, "moderate_chance_"},
			{Chance.High, "high_chance_"},
			{Chance.VeryHigh, "very_high_chance_"}
		};

		/// <summary>
		/// Text ids for each chance bucket, passed into the by-chance and by-weight tooltip
		/// templates.
		/// </summary>
		private static readonly System.Collections.Generic.Dictionary<Chance, string> _chanceTemplates =
			new System.Collections.Generic.Dictionary<Chance, string>
		{
			{Chance.VeryLow, "AP_VeryLow"},
			{Chance.Low, "AP_Low"},
			{Chance.Moderate, "AP_Moderate"},
			{Chance.High, "AP_High"},
			{Chance.VeryHigh, "AP_VeryHigh"}
		};

		public Chance chanceType { get; private set; }
		public ulong Count { get; private set; }
		public bool isByChance { get; private set; }
		public bool isReward { get; private set; }
		public bool isUnit { get; private set; }

		private float _chance;
		/// <summary>
		/// Setting the chance also recomputes chanceType, so the bucket always follows the last
		/// value set.
		/// </summary>
		public float chance
		{
			get
			{
				return _chance;
			}
			private set
			{
				_chance = value;
				_setChanceType();
			}
		}

		public LootItemWidget()
		{
			// Reset runs only when the instance is exactly this class, not a derived one.
			if (GetType() == typeof(LootItemWidget))
				Reset();
		}

		/// <summary>
		/// Set once the widget is attached; update returns early until then.
		/// </summary>
		private bool _lsInitialized;

		public delegate void LootItemListener(LootItemWidget theWidget,
			LootItemEvent theEvent, object theParam1, object theParam2, object theParam3);
		public enum LootItemEvent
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

		protected LootItemListener _listener;
		public LootItemListener Listener
		{
			get
			{
				return _listener;
			}
			set
			{
				_listener = value;
			}
		}

		private Logic.LogicSession _session = GameCore.getSession();
		/// <summary>
		/// Stays -1 until the record overload of setItem sets it; only the value 0 adds the amount
		/// line to the tooltip.
		/// </summary>
		private int _scaleType = -1;

		/// <summary>
		/// uint.MaxValue stands for no item, which is what isHasItem tests. Unit entries keep _item
		/// null and so report no item.
		/// </summary>
		public uint baseItemId
		{
			get
			{
				return (_item != null) ? _item.baseItemId : uint.MaxValue;
			}
		}

		public bool isHasItem
		{
			get
			{
				return uint.MaxValue != baseItemId;
			}
		}

		/// <summary>
		/// Stores the display flags, looks up the unit by creature id or the item by id, and
		/// redraws. For a non-unit, an itemId of uint.MaxValue leaves _item null, so no image is
		/// shown. A chance above 1 is only logged, not clamped.
		/// </summary>
		public void setItem(float chance, uint itemId, bool isUnit, bool isReward,
			bool _isByChance, ulong count)
		{
			Count = count;
			isByChance = _isByChance;
			this.chance = chance;
			this.isUnit = isUnit;
			this.isReward = isReward;
			if (chance > 1.0)
				_log.Error("Loot item chance {0} is more than 100%", chance * 100f);
			// _item is cleared first so a failed or skipped lookup never leaves the previous item
			// in place.
			_item = null;
			if (isUnit)
			{
				_unit = DataStructs.ArmyUnit.getDescByCreatureId(itemId);

				if (_unit == null)
				{
					_log.Error("Can't get creature by id {0}.", itemId);
					// An unknown unit returns before update, so the widget is not redrawn for this
					// call.
					return;
				}
			}
			else if (itemId != uint.MaxValue)
			{
				_item = _session.itemsCollection.getItemDefaults(itemId);
				if (_item == null)
					_log.ErrorA("Item id {0} not found", itemId);
			}
			update();
		}

		/// <summary>
		/// Copies the count range and scale type from the loot table record before delegating. The
		/// count passed on is 0, so in reward mode the counter stays hidden.
		/// </summary>
		public void setItem(float chance, SharedTypes.LootTableRecSimple item,
			bool isReward, bool isByChance, int scaleType)
		{
			_maxCount = item.maxCount;
			_minCount = item.minCount;
			_scaleType = scaleType;
			setItem(chance, item.id, item.isUnit, isReward, isByChance, 0);
		}

		/// <summary>
		/// Returns an empty string when nothing resolved, and update then hides the image.
		/// </summary>
		private string _getLootImage()
		{
			if (isUnit)
				return _getUnitImage();
			return _getItemImage();
		}

		private string _getItemImage()
		{
			if (_item == null || string.IsNullOrEmpty(_item.icon))
				return string.Empty;
			// Drops the extension, e.g. "sword.png" becomes "textures/sword". An icon without
			// a dot is used whole.
			int dotIndex = _item.icon.IndexOf(".");
			return _itemImagesFolder + (dotIndex >= 0 ? _item.icon.Substring(0, dotIndex) : _item.icon);
		}

		private string _getUnitImage()
		{
			if (_unit == null)
				return string.Empty;
			return _unitImagesFolder + _unit.icon;
		}

		public bool IsMouseOver { get { return _isMouseOverTooltipOwner; } }

		public override void OnAddedToParent()
		{
			base.OnAddedToParent();

			_lsInitialized = true;
			update();
		}

		public override void MouseMove(Geom2d.Vector thePos)
		{
			base.MouseMove(thePos);
			if (_listener != null)
				_listener(this, LootItemEvent.MouseMove, thePos, null, null);
		}

		public override void MouseDrag(Geom2d.Vector thePos)
		{
			base.MouseDrag(thePos);
			if (_listener != null)
				_listener(this, LootItemEvent.MouseDrag, thePos, null, null);
		}

		public override void MouseButtonDown(KeyCode theKey, Geom2d.Vector thePos)
		{
			base.MouseButtonDown(theKey, thePos);
			// Down and up go to the listener only while the widget is enabled and under the
			// cursor. MouseDown passes the key and position, MouseUp only the position.
			if (mWorldEnabled && _listener != null && mIsMouseOver)
				_listener(this, LootItemEvent.MouseDown, theKey, thePos, null);
		}

		public override void MouseButtonUp(KeyCode theKey, Geom2d.Vector thePos)
		{
			base.MouseButtonUp(theKey, thePos);
			if (mWorldEnabled && _listener != null && mIsMouseOver)
				_listener(this, LootItemEvent.MouseUp, thePos, null, null);
		}

		public override void MouseWheel(float theValue)
		{
			base.MouseWheel(theValue);
			if (_listener != null)
				_listener(this, LootItemEvent.MouseWheel, theValue, null, null);
		}

		public override void MouseButtonClick(KeyCode theKey, Geom2d.Vector thePos,
			int theClickCount)
		{
			base.MouseButtonClick(theKey, thePos, theClickCount);
			// Click passes the key, position and click count as the three parameters.
			if (_listener != null)
				_listener(this, LootItemEvent.MouseClick, theKey, thePos, theClickCount);
		}

		public override void MouseEnter()
		{
			base.MouseEnter();
			if (_listener != null)
				_listener(this, LootItemEvent.MouseEnter, null, null, null);
			_showTooltip();
		}

		private bool _isMouseOverTooltipOwner = false;

		public override void MouseLeave()
		{
			base.MouseLeave();
			if (_listener != null)
			{
				_listener(this, LootItemEvent.MouseLeave, null, null, null);
			}

			_hideTooltip();
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		/// <summary>
		/// Refreshes the icon and the chance badge. In reward mode the badge is hidden, and the
		/// count background and text show only when Count is above 1, so a single item has no
		/// number. Outside reward mode the visibility of those three widgets is not changed here.
		/// The badge image id is set in both modes.
		/// </summary>
		public void update()
		{
			if (!_lsInitialized)
				return;

			var image = _getLootImage();
			var isImageValid = !string.IsNullOrEmpty(image);
			_itemImage.Visible = isImageValid;
			_itemImage.ImageId = image;

			if (isReward)
			{
				_chanceIcon.Visible = false;
				_countBack.Visible = Count > 1;
				_counterText.Visible = Count > 1;
				_counterText.Format(Count.ToString());
			}

			_chanceIcon.ImageId = _uiImagesFolder + _getChanceImageName();
		}

		protected Geom2d.Vector _tooltipPosition = new Geom2d.Vector(0, 0);
		public Geom2d.Vector TooltipPosition
		{
			get
			{
				return _tooltipPosition;
			}
			
			set
			{
				_tooltipPosition = value;
			}
		}

		protected bool _fixedTooltipPosition = false;
		public bool FixedTooltipPosition
		{
			get
			{
				return _fixedTooltipPosition;
			}
			set
			{
				_fixedTooltipPosition = value;
			}
		}

		private void _hideTooltip()
		{
			_isMouseOverTooltipOwner = false;
			Gui.ToolTip.Hide(ToolTipName);
		}

		private void _showTooltip()
		{
			// The flag keeps repeated MouseEnter calls from rebuilding and reshowing the tooltip
			// until MouseLeave clears it in _hideTooltip.
			if (_isMouseOverTooltipOwner)
				return;
			_isMouseOverTooltipOwner = true;
			// Non-reward entries get a plain text tooltip. Rewards get a template whose parameters
			// are resolved through a context callback.
			if (!isReward)
			{
				_prepareArmySelectorTooltip();
			}
			else
			{
				_prepareBattleResultTooltip();
			}
			Gui.ToolTip.Show(this, _toolTipName, _toolTipDelay);
		}

		/// <summary>
		/// Builds the reward tooltip only for items; unit rewards leave the tooltip as it was.
		/// Scrolls use the scroll template and prefer the ability as upgraded for the current
		/// player, falling back to the base ability.
		/// </summary>
		private void _prepareBattleResultTooltip()
		{
			if (_item != null)
			{
				var template = string.Empty;
				AbilityBase ability = null;
				if (_item.type == Loot.ItemDecl.ItemTypes.Scroll)
				{
					template = _scrollTooltipTemplate;
					var baseAbility = RPG.AbilityBase.getAbilityById(_item.abilityToCast);
					var upgradeAbility = RPG.UpgradeSpellManager.getInstanceAbilityByCurrentPlayerData(_item.abilityToCast);
					ability = (null != upgradeAbility) ? upgradeAbility : baseAbility;
	
					if (ability == null || ability == baseAbility)
						_log.Error("Can't get ability instance by id {0}", _item.abilityToCast);
				}
				else
				{
					template = _itemTooltipTemplate;
				}
				// The callback captures the item and the chosen ability, so each named parameter
				// in the template is looked up through ItemTooltipHelper.
				ToolTip.Context = (string aName, ref string aValue, ref bool aResult) => {
					_onContextParam(_item, ability, aName, ref aValue, ref aResult);
				};
				ToolTip.TextId = template;
			}
		}

		/// <summary>
		/// By-chance entries pass the item name, badge image name and chance text. By-weight
		/// entries leave out the image name.
		/// </summary>
		private void _prepareArmySelectorTooltip()
		{
			_toolTip.Text = isByChance ?
				Common.TextManager.Singleton.ParseAndFormat(_byChanceTemplate, _getItemName(), _getChanceImageName(), _getChanceTemplate())
				: Common.TextManager.Singleton.ParseAndFormat(_byWeightTemplate, _getItemName(), _getChanceTemplate());
			// Scale type 0 appends the amount. For example, min 1 and max 3 use the range template
			// with 1 and 3, while min and max both 2 use the single-amount template with 2.
			if (_scaleType == 0)
			{
				_toolTip.Text += (_minCount != _maxCount)
					? Common.TextManager.Singleton.ParseAndFormat(_amountOfItemsTemplateRange, _amountTmpl, _minCount, _maxCount)
					: Common.TextManager.Singleton.ParseAndFormat(_amountOfItemsTemplate, _amountTmpl, _minCount);
			}
		}

		/// <summary>
		/// Returns the localized name of the unit or item, or an empty string when the name
		/// parameter is not resolved.
		/// </summary>
		private string _getItemName()
		{
			var name = string.Empty;
			if (isUnit)
			{
				if (_unit != null)
				{
					var resolved = false;
					Helper.GetUnitContextParam(_unit, "unit_name", ref name, ref resolved, false, null, true);
					if (!resolved)
						return string.Empty;
				}
			}
			else if (_item != null)
			{
				AbilityBase ability = null;
				// For scrolls the ability is the base one unless the player's upgrade list yields
				// an upgraded instance. The name lookup then uses that ability.
				if (_item.type == Loot.ItemDecl.ItemTypes.Scroll)
				{
					ability = RPG.AbilityBase.getAbilityById(_item.abilityToCast);
					if (ability == null)
					{
						_log.Error("Can't get ability template by id={0}.", _item.abilityToCast);
						// Clearing the hover flag lets the next MouseEnter prepare and show the
						// tooltip again instead of returning early.
						_isMouseOverTooltipOwner = false;
					}
	
					if (null != _session && null != _session.playerData && null != _session.playerData.description && null != _session.playerData.description.listUpgradeSpells)
					{
						uint level, masteryLevel;
						var upgradedAbility = RPG.UpgradeSpellManager.getInstanceAbilityByUpgradeData(_item.abilityToCast, _session.playerData.description.listUpgradeSpells, out level, out masteryLevel, uint.MaxValue);
						if (null != upgradedAbility)
						{
							ability = upgradedAbility;
						}
						else
						{
							_log.Error("Can't get instance spell by ability id={0}.", _item.abilityToCast);
							_isMouseOverTooltipOwner = false;
						}
					}
				}
				var resolved = false;
				Common.ItemTooltipHelper.OnContextParam(_item, ability, null, null, "item_name", ref name, ref resolved);
				if (!resolved)
					return string.Empty;
			}
			return name;
		}

		/// <summary>
		/// Checks thresholds from lowest to highest and takes the first bucket whose threshold is
		/// at least the chance, so a chance equal to a threshold falls in the lower bucket. A
		/// chance above veryHighProbability matches nothing, and chanceType keeps its previous
		/// value.
		/// </summary>
		private void _setChanceType()
		{
			if (chance <= _session.baseCoefficients.veryLowProbability)
				chanceType = Chance.VeryLow;
			else if (chance <= _session.baseCoefficients.lowProbability)
				chanceType = Chance.Low;
			else if (chance <= _session.baseCoefficients.moderateProbability)
				chanceType = Chance.Moderate;
			else if (chance <= _session.baseCoefficients.highProbability)
				chanceType = Chance.High;
			else if (chance <= _session.baseCoefficients.veryHighProbability)
				chanceType = Chance.VeryHigh;
		}

		private string _getChanceImageName()
		{
			string prefix = string.Empty;
			LootItemWidget._chanceIconPrefixes.TryGetValue(chanceType, out prefix);
			return prefix + (isByChance ? _chanceIconClover : _chanceIconHorseshoe);
		}

		private string _getChanceTemplate()
		{
			string template = string.Empty;
			LootItemWidget._chanceTemplates.TryGetValue(chanceType, out template);
			return template;
		}

		/// <summary>
		/// Static and internal, so it can be used without a widget instance. It forwards to
		/// ItemTooltipHelper.OnContextParam with the two middle arguments null.
		/// </summary>
		internal static void _onContextParam(Loot.ItemDesc itemDesc, RPG.AbilityBase ability, string theName, ref string theValue, ref bool theResult) {
			Common.ItemTooltipHelper.OnContextParam(itemDesc, ability, null, null, theName, ref theValue, ref theResult);
		}
	}
}
