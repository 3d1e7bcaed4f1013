/*
 * Runs a modal count picker: the user sets a number with a scroll bar in Count, Exchange, Buy,
 * Revive or Sell mode. Show activates the single instance, stores it in _form and clears isOk. The
 * caller then calls one set*Data method, which records the inputs, shows the matching panels, sets
 * the scroll range and notifies the Goto manager that the dialog opened. Scroll changes update
 * count1 and count2 and the labels. The OK button sets isOk, and OnDeactivate reports isOk back to
 * the Goto manager and clears _form.
 */
using Common.Logger;
using Logic;
using SharedTypes;
using System;

namespace Gui
{
	public class UnitCountForm : Form
	{
		private const string _resItemsFolder = "textures/";
		private const string _resUnitsFolder = "textures/units/";
        private static Logger _log = Logger.get(typeof(UnitCountForm));

        private uint _minCount;
		/// <summary>
		/// Lower bound of the scroll range in every mode except Exchange, which computes its own.
		/// </summary>
		private uint _defMinCount = 1u;

		public enum Mode
		{
			Unknown,
			Count,
			Exchange,
			Revive,
			Buy,
			Sell
		}

		public enum BuyType
		{
			Unknown = -1,
			Resurrect = 0,
			Money,
			Gold,
			Crystal
		}

		public enum ObjectType
		{
			Unknown = -1,
			Unit,
			ItemUnit,
			Item
		}

        /// <summary>
        /// Indexed by (int)BuyType: Resurrect (0) and Money (1) both map to the money image tag.
        /// Unknown (-1) is never used as an index because callers check for it first.
        /// </summary>
        public static string[] _currencyTag = new string[] { "UCF_MoneyImageName", "UCF_MoneyImageName", "UCF_RealImageName", "UCF_CrystalImageName" };

        new public const string TypeName = "UnitCountForm";

        private uint				_price;
		private uint				_priceStamina;

		[BindWidget("iconUnit")]
        private ImageWidget			_iconUnit;

		[BindWidget("iconUnitPanel")]
        private Widget _iconUnitPanel;

		[BindWidget("iconUnitFill")]
        private FillWidget _iconUnitFill;

		[BindWidget("iconUnitCount")]
        private RichTextWidget _iconUnitCount;

		[BindWidget("iconItem")]
        private ImageWidget			_iconItem;

		[BindWidget("iconItemPanel")]
        private Widget _iconItemPanel;

		[BindWidget("countMode")]
        private Widget _countModeWidget;

		[BindWidget("exchangeMode")]
        private Widget _exchangeModeWidget;

		[BindWidget("buyMode")]
        private Widget _buyModeWidget;

		[BindWidget("title")]
        private RichTextWidget _titleWidget;

		[BindWidget("count")]
        private RichTextWidget _countWidget;

		[BindWidget("count1")]
        private RichTextWidget _count1Widget;

		[BindWidget("count2")]
        private RichTextWidget _count2Widget;

		[BindWidget("countR")]
        private RichTextWidget _countRWidget;

		[BindWidget("costR")]
        private RichTextWidget _costRWidget;

		[BindWidget("costTitle")]
        private RichTextWidget _costTitleWidget;

		[BindWidget("price")]
        private RichTextWidget _priceInfoWidget;

		[BindWidget("priceTitle")]
        private RichTextWidget _priceTitleWidget;

		[BindWidget("minCount")]
        private RichTextWidget _minCountWidget;

		[BindWidget("limit")]
        private RichTextWidget _limitWidget;

		[BindWidget("countScroll")]
        private ScrollBarWidget _countScrollWidget;

		[BindWidget("limitR")]
        private RichTextWidget _limitRWidget;

		[BindWidget("allBtn")]
        private ButtonExWidget _allBtnWidget;

		/// <summary>
		/// Counts as they were when the data was set. _isChanged compares against them in Exchange
		/// mode.
		/// </summary>
		private uint				_count1Orig;
		private uint				_count2Orig;

		public UnitCountForm()
		{
			if (GetType() == typeof(UnitCountForm))
				Reset();
		}

		public Mode mode
		{
			get;
			private set;
		}

		public BuyType buyType
		{
			get;
			private set;
		}

		public ObjectType objType
		{
			get;
			private set;
		}

		public uint Uid
		{
			get;
			private set;
		}

		public uint limitCount
		{
			get;
			private set;
		}

		public uint stackId1
		{
			get;
			private set;
		}

		public uint stackId2
		{
			get;
			private set;
		}

		public uint count1
		{
			get;
			private set;
		}

		public uint count2
		{
			get;
			private set;
		}

		public bool isOk
		{
			get;
			private set;
		}

		/// <summary>
		/// Only one dialog can be active at a time. It is set by Show and cleared in OnDeactivate.
		/// </summary>
		private static UnitCountForm _form;

		internal static UnitCountForm Show()
		{
			// Returns null without touching the previous state when activation fails.
			_form = Manager.Singleton.ActivateForm(TypeName, true) as UnitCountForm;
            if (_form == null)
                return null;

			_form._init();

			return _form;
		}

		public static void Close()
		{
			if (_form != null)
				Manager.Singleton.DeactivateForm(_form);
		}

		public override void OnDeactivate()
		{
			// The result is reported before _form is cleared. isOk is false unless OK was pressed
			// and _isChanged returned true.
			Goto.GotoManager.instance.onCloseSelectCountDialog(isOk);
			_form = null;
			base.OnDeactivate();
		}

		private void _clear()
		{
			isOk = false;
		}

		protected void _init()
		{
			_clear();
		}

		public void setSellResourcesData(uint uid, ObjectType type, uint limit, uint count, uint price)
		{
			_minCount = _defMinCount;
			// The starting count is raised to at least 1, matching the scroll minimum. Revive and
			// Buy pass their count through unchanged.
			count = Math.Max(_defMinCount, count);
			_price = price;
			_setDataInternal(Mode.Sell, uid, type, limit, uint.MaxValue, count, uint.MaxValue, 0, false, BuyType.Money);
		}

		public void setCountData(uint uid, ObjectType objType, uint limitCount, uint stackId, uint count)
		{
			_minCount = _defMinCount;
			count = Math.Max(_defMinCount, count);
            _setDataInternal(Mode.Count, uid, objType, limitCount, stackId, count, uint.MaxValue, 0, false, BuyType.Unknown);
		}

        public void setReviveData(uint uid, ObjectType objType, uint limitCount, uint count, uint price, uint priceStamina, BuyType _buyType)
        {
			_minCount = _defMinCount;
			_price = price;
			_priceStamina = priceStamina;
			_setDataInternal(Mode.Revive, uid, objType, limitCount, uint.MaxValue, count, uint.MaxValue, 0, false, _buyType);
        }

        public void setBuyData(uint uid, ObjectType objType, uint limitCount, uint count, uint price, uint priceStamina, BuyType _buyType)
        {
			_minCount = _defMinCount;
			_price = price;
			_priceStamina = priceStamina;
			_setDataInternal(Mode.Buy, uid, objType, limitCount, uint.MaxValue, count, uint.MaxValue, 0, false, _buyType);
        }

        public void setExchangeData(uint uid, ObjectType objType, uint limitCount, uint stackId1, uint count1, uint stackId2, uint count2, bool switchCount)
		{
			// _minCount is not set here because Exchange mode computes its own minimum.
			_setDataInternal(Mode.Exchange, uid, objType, limitCount, stackId1, count1, stackId2, count2, switchCount, BuyType.Unknown);
		}

        /// <summary>
        /// Order matters: fields are stored first, _showInfo reads them, then the scroll range is
        /// set, and _setCounts and _updateText read the scroll position.
        /// </summary>
        private void _setDataInternal(Mode mode, uint uid, ObjectType objType, uint limitCount, uint stackId1, uint count1, uint stackId2, uint count2, bool switchCount, BuyType buyType)
        {
			this.mode = mode;
            this.buyType = buyType;
			this.objType = objType;
			Uid = uid;
			this.limitCount = limitCount;
			this.stackId1 = stackId1;
			this.stackId2 = stackId2;
			this.count1 = count1;
			this.count2 = count2;
			_count1Orig = count1;
			_count2Orig = count2;
			_showInfo();
			
			_countModeWidget.Visible = mode == Mode.Count;
			_exchangeModeWidget.Visible = mode == Mode.Exchange;
			_buyModeWidget.Visible = mode == Mode.Buy || mode == Mode.Revive || mode == Mode.Sell;
			_allBtnWidget.Visible = mode == Mode.Count || mode == Mode.Buy || mode == Mode.Revive || mode == Mode.Sell;

			int sMinCount = (int)_minCount;
			int sMaxCount = (int)limitCount;
			int sCurrCount = (int)count1;

			if (mode == Mode.Count)
			{
				_minCountWidget.Format(_minCount);
				_limitWidget.Format(limitCount);
			}
			else if (mode == Mode.Buy || mode == Mode.Revive || mode == Mode.Sell)
			{
				_priceInfoWidget.Format(Helper.GetFormattedMoneyString(_price));
				_limitRWidget.Format(limitCount);

                if (buyType != BuyType.Unknown)
                {
                    string aCurrencyTag = _currencyTag[(int)buyType];
                    _priceTitleWidget.Format(aCurrencyTag);
                    _costTitleWidget.Format(aCurrencyTag);
                }
			}
			else if (mode == Mode.Exchange)
			{
				int aCount1 = (int)count1;
				int aCount2 = (int)count2;

				// When switchCount is set, the slider starts at the second stack's count instead
				// of the first.
				if (switchCount)
				{
					int aCount = aCount2;
					aCount2 = aCount1;
					aCount1 = aCount;
				}								
				
				// The range keeps both stacks within limitCount and keeps their sum fixed.
				// Example: counts 30 and 50 with limit 60 give total 80, min 20, max 60 and start
				// 30.
				sMinCount = aCount1 + aCount2 - (int)limitCount;
				sMinCount = sMinCount < 0 ? 0 : sMinCount;
				sMaxCount = Math.Min((int)limitCount, aCount1 + aCount2);
				sCurrCount = aCount1;
			}
			
			_countScrollWidget.MinScrollPos = sMinCount;
			_countScrollWidget.MaxScrollPos = sMaxCount;
			_countScrollWidget.ScrollPos = sCurrCount;

			_setCounts();

			_countScrollWidget.Invalidate();

			_updateText();
			Goto.GotoManager.instance.onShowSelectCountDialog(this);
		}

		/// <summary>
		/// Sets the title and icon for the object. When a descriptor or creature id is missing, it
		/// returns early and leaves the title unformatted.
		/// </summary>
		private void _showInfo()
		{
            if (mode == Mode.Buy || mode == Mode.Revive || mode == Mode.Sell)
            {
                if (mode == Mode.Revive)
                    _titleWidget.TextId = "UCF_TitleRevive";
                else if (mode == Mode.Sell)
                    _titleWidget.TextId = "UCF_TitleSell";
                else 
                switch (buyType)
                {
                    // A battle resurrect with a stamina price formats its cost into the title. For
                    // this buy type the name is not formatted into the title afterwards.
                    case BuyType.Resurrect:
                        // Special head title for revive from battle
                        if (_priceStamina > 0)
                        {
                            _titleWidget.TextId = "UCF_TitleResurrect";
                            _titleWidget.Format("UCF_ResurrectCostText", "UCF_StaminaImageName", _priceStamina);
                        }
                        else
                        {
                            _titleWidget.TextId = "UCF_TitleResurrectSimple";
                        }
                        break;

                    case BuyType.Money:
                    case BuyType.Gold:
                    case BuyType.Crystal:
                    default:
                        _titleWidget.TextId = "UCF_TitleBuy";
                        break;
                }
            }
            else
            {
                _titleWidget.TextId = "UCF_TitleMove";
            }

			_iconUnitPanel.Visible = objType == ObjectType.Unit || objType == ObjectType.ItemUnit;
			_iconItemPanel.Visible = objType == ObjectType.Item;
			_iconUnitCount.Visible = false;
			_iconUnitFill.Visible = false;
			string sName = string.Empty;

			if (objType == ObjectType.Unit)
			{
				DataStructs.ArmyUnit aDef = DataStructs.ArmyUnit.getDescByCreatureId(Uid);
				if (aDef == null)
				{
					_log.ErrorA("Army description id {0} not found", Uid);
					return;
				}

				_iconUnit.ImageId = _resUnitsFolder + aDef.icon;
				sName = aDef.name;
			}
			else if (objType == ObjectType.ItemUnit || objType == ObjectType.Item)
			{
				Loot.ItemDesc iDef = GameCore.getSession().itemsCollection.getItemDefaults(Uid);
				if (iDef == null)
				{
					_log.ErrorA("Item description {0} not found", Uid);
					return;
				}

				if (objType == ObjectType.Item)
				{
					string icon = iDef.icon;
					// The file extension is removed from the icon name. A name without a dot is
					// used whole.
					int dotIndex = icon.IndexOf(".");
					icon = dotIndex >= 0 ? icon.Substring(0, dotIndex) : icon;
					_iconItem.ImageId = _resItemsFolder + icon;
					sName = iDef.name;
				}
				else if (objType == ObjectType.ItemUnit)
				{
					// UInt32.MaxValue is the no-creature result, and it ends setup before any unit
					// icon or name is set.
					uint aUid = iDef.tryGetCreatureUid(true);

					if(aUid == UInt32.MaxValue)
						return;

					DataStructs.ArmyUnit aDef = DataStructs.ArmyUnit.getDescByCreatureId(aUid);
					if (aDef == null)
					{
						_log.ErrorA("Army description id {0} not found", aUid);
						return;
					}

					_iconUnit.ImageId = _resUnitsFolder + aDef.icon;
					sName = aDef.name;

					if (mode == Mode.Buy)
					{
						LogicSession aSession = GameCore.getSession();
						// Number of units the player's buffed leadership can field. Example:
						// leadership 1200 and a unit cost of 40 give 30.
						uint aCost = aSession.playerData.description.impacts.getBuffedLeadership(aSession.playerData.description.leadership) / (uint)aDef.leaderShipCost;

						uint inStock=0, inStore=0, inSKlep=0;

                        // Looks for the unit in the active army, the store reserve and the
                        // unitsSklep reserve. The text id is chosen by the first place found and
                        // by whether its count falls below aCost.
                        SharedTypes.StackDescription aStack = aSession.playerData.description.activeArmyDescription.stacks.Find(sd => sd.creature_id == aDef.uid);
                        SharedTypes.ArmyStoreDescription aStore = aSession.playerData.description.unitsStore.reserve.Find(sd => sd.creature_id == aDef.uid);
                        SharedTypes.ArmyStoreDescription aSklep = aSession.playerData.description.unitsSklep.reserve.Find(sd => sd.creature_id == aDef.uid);

						if (aStack != null) inStock = aStack.count;
						if (aStore != null) inStore = aStore.count;
						if (aSklep != null) inSKlep = aSklep.count;
						
						if (aStack != null)
						{
							if (inStock < aCost)
								_iconUnitCount.TextId = (aSklep != null) ? "NSH_CountStackPartSklep" : "NSH_CountStackPartNoSklep";
                            else if (inStore > 0)
                                _iconUnitCount.TextId = "NSH_CountStackFullStore";
							else
								_iconUnitCount.TextId = "NSH_CountStackFullNoStore";
						}
						else if (aStore != null)
						{
							if(inStore < aCost)
								_iconUnitCount.TextId = (aSklep != null) ? "NSH_CountStorePartSklep" : "NSH_CountStorePartNoSklep";
                            else
							    _iconUnitCount.TextId = "NSH_CountStoreFull";
							
						}
						else
						{
							_iconUnitCount.TextId = "NSH_CountEmpty";
						}

						// Shows the total held in all three places against aCost.
						_iconUnitCount.Format(inStock + inStore + inSKlep, aCost);
						_iconUnitCount.Visible = true;
						_iconUnitFill.Visible = true;
					}
				}
			}

			if (buyType != BuyType.Resurrect)
				_titleWidget.Format(sName);
		}

		private Widget _getWidget(string name)
		{
			Widget aWidget = FindWidget(name);
			if (aWidget == null)
				_log.ErrorA("Widget {0} not found in {1}", name, TypeName);

			return aWidget;
		}

		/// <summary>
		/// Count-like modes track only count1. Exchange recomputes both counts so their sum stays
		/// fixed.
		/// </summary>
		public override void OnScrollEvent(ScrollBarWidget theScrollBar, ScrollBarEvent theEvent, object theParam)
		{
			base.OnScrollEvent(theScrollBar, theEvent, theParam);

			if (theScrollBar == _countScrollWidget)
			{
				if (theEvent == ScrollBarEvent.Change)
				{
					if (mode == Mode.Count || mode == Mode.Buy || mode == Mode.Revive || mode == Mode.Sell)
					{
						count1 = (uint)_countScrollWidget.ScrollPos;
					}
					else if (mode == Mode.Exchange)
					{
						_setCounts();
					}

					_updateText();
				}
			}
		}

		/// <summary>
		/// count2 is the mirror of the position inside the range. With min 20 and max 60, position
		/// 30 gives count2 = 60 + 20 - 30 = 50, so count1 + count2 stays 80.
		/// </summary>
		private void _setCounts()
		{
			count1 = (uint)_countScrollWidget.ScrollPos;
			count2 = (uint)(_countScrollWidget.MaxScrollPos + _countScrollWidget.MinScrollPos - _countScrollWidget.ScrollPos);
		}
		
		private void _updateText()
		{
			if (mode == Mode.Count)
			{
				_countWidget.Format(count1);
				// The All button is disabled once the count reaches limitCount.
				_allBtnWidget.Enabled = count1 < limitCount;
			}
			if (mode == Mode.Buy || mode == Mode.Revive || mode == Mode.Sell)
			{
				// The total cost is count1 times the unit price. Example: 4 at 25 gives 100.
				_costRWidget.Format(Helper.GetFormattedMoneyString(count1 * _price));
				_countRWidget.Format(count1);
				_allBtnWidget.Enabled = count1 < limitCount;
			}
			else if (mode == Mode.Exchange)
			{
				_count1Widget.Format(count1);
				_count2Widget.Format(count2);
			}
		}

		/// <summary>
		/// In Exchange mode OK counts only if a stack moved. Every other mode treats OK as a
		/// change.
		/// </summary>
		private bool _isChanged()
		{
			if (mode == Mode.Exchange)
				return _count1Orig != count1 || _count2Orig != count2;

			return true;
		}

		public ButtonWidget getOkButton()
		{
			return FindWidget("okBtn") as ButtonWidget;
		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);
			if (theEvent == ButtonEvent.Click)
			{
				if (theButton.Name == "globalCloseBtn" ||
					theButton.Name == "closeBtn2" ||
					theButton.Name == "okBtn")
				{
					// isOk is set before Close so OnDeactivate reports it.
					if (theButton.Name == "okBtn")
						isOk = _isChanged();

					Close();
				}

				if (theButton.Name == "allBtn")
				{
					// Moves the slider to limitCount, the top of the range in the count-like
					// modes.
					_countScrollWidget.SetPos((int)limitCount);
				}
			}
		}
	}
}
