/*
 * Dialog for buying a chosen quantity of one shop lot. show stores the lot, and _init fills in the
 * unit price, price icons, the player's gold and crystal balances, and the item's image and
 * description. A drum widget changes the count, which never goes below 1, and the total shown is
 * the unit price times the count. Buy either reports Yes to _actionResult, when set, or queues a
 * SimpleItemMallTradeTask for the count. Closing reports No to the same callback.
 */
using System;
using System.Text;

using SharedTypes;
using Loot;
using Runes;
using Graphics;
using Common;

namespace Gui
{
    public class BuyingByCrystalForm : Form
    {
        public const string TypeName = "BuyingByCrystalForm";

        [Widget.BindWidget("titleImage")]
        protected ImageWidget _titleImage;

        [Widget.BindWidget("titleText")]
        protected RichTextWidget _titleText;

        [Widget.BindWidget("titleContent")]
        protected RichTextWidget _titleContent;

        [Widget.BindWidget("globalCloseBtn")]
        protected ButtonWidget _closeBtn;

        [Widget.BindWidget("buyBtn")]
        protected ButtonWidget _buyBtn;

        [Widget.BindWidget("titlePriceIcon")]
        protected ImageWidget _titlePriceIcon;

        [Widget.BindWidget("titlePrice")]
        protected RichTextWidget _titlePrice;

        [Widget.BindWidget("goldImage")]
        protected ImageWidget _goldImage;

        [Widget.BindWidget("userGold")]
        protected RichTextWidget _userGold;

        [Widget.BindWidget("crystalImage")]
        protected ImageWidget _crystalImage;

        [Widget.BindWidget("userCrystal")]
        protected RichTextWidget _userCrystal;

        [Widget.BindWidget("buyingCount")]
        protected RichTextWidget _buyingCount;

        [Widget.BindWidget("endPriceImage")]
        protected ImageWidget _endPriceImage;
        
        [Widget.BindWidget("endPrice")]
        protected RichTextWidget _endPrice;

        [Widget.BindWidget("btnTextFormater")]
        protected TextFormaterWidget _btnTextFormater;

        protected DrumWidget _movingDrum;

        protected ItemForCredits2 _itemForCredits2;
        protected ItemDesc _itemDesc;

        /// <summary>
        /// When set, the form only reports the player's choice (Result) to it and the caller buys.
        /// </summary>
        protected Action<BuyingByCrystalForm> _actionResult = null;

        public BuyingByCrystalFormResult Result { get; protected set; }

        /// <summary>
        /// Backing field of iCurrentValue. Writing it directly skips the total and formatter update
        /// done in the setter.
        /// </summary>
        public uint _iCurrentValue = 0;

        public BuyingByCrystalForm()
        {
            if (this.GetType() == typeof(BuyingByCrystalForm))
                Reset();
        }

        /// <summary>
        /// Binding goes through this setter, so the drum listener is subscribed once for each new
        /// drum instance.
        /// </summary>
        [Widget.BindWidget("movingDrum")]
        protected DrumWidget movingDrum
        {
            set
            {
                if (value != _movingDrum)
                {
                    _movingDrum = value;
                    _movingDrum.Listener += new DrumWidget.DrumListener(_movingDrum_Listener);
                }
            }

            get
            {
                return _movingDrum;
            }
        }

        public uint iCurrentValue
        {
            protected set
            {
                // Setting the same value does nothing. Starting at 0 makes the first _init call
                // with 1 format the total.
                if (_iCurrentValue != value)
                {
                    _iCurrentValue = value;
                    
                    // Total = unit price × count; for example, price 15 and count 3 show 45.
                    _endPrice.Format(_itemForCredits2.actualPrice*_iCurrentValue);

                    _btnTextFormater.revertDefaults();
                }
            }

            get
            {
                return _iCurrentValue;
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public static BuyingByCrystalForm show(ItemForCredits2 itemForCredits2)
        {
            BuyingByCrystalForm _theForm = Manager.Singleton.ActivateForm(TypeName, true) as BuyingByCrystalForm;
            if (_theForm != null)
            {
                _theForm._itemForCredits2 = itemForCredits2;
                _theForm._init();
            }

            return _theForm;
        }

        public override void OnButtonEvent(
            ButtonWidget theButton,
            ButtonEvent theEvent,
            object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);
            switch (theEvent)
            {
                case ButtonEvent.Click:
                    {
                        if (theButton == _closeBtn)
                        {
                            Result = BuyingByCrystalFormResult.No;
                            if (_actionResult != null)
                                _actionResult(this);
                            close();
                        }
                        else if (theButton == _buyBtn)
                        {
                            _onBuy();
                        }
                    } break;
            }
        }

        /// <summary>
        /// The count starts at iStartValue, which is 1 by default.
        /// </summary>
        protected void _init(uint iStartValue = 1)
        {
            _buyBtn.Invalidate();

            Logic.LogicSession session = GameCore.getSession();
            HeroDescription playerDescription = session.playerData.description;

            string priceImageName = null;
            int actualPriceValue = 0;

            if (_itemForCredits2 != null)
            {
                // The price icon follows the lot's currency flag. With no lot, the gold icon and a
                // price of 0 are used.
                priceImageName = Logic.ShopHelper.getPriceIconId(_itemForCredits2.credits);
                actualPriceValue = _itemForCredits2.actualPrice;
                
                // _itemDesc stays as it was if the lot's item id has no defaults.
                if(session.itemsCollection.dictItemDefaults.ContainsKey(_itemForCredits2.itemId))
                    _itemDesc = session.itemsCollection.dictItemDefaults[_itemForCredits2.itemId];
                
            }
            else
            {
                priceImageName = Logic.ShopHelper.getPriceIconId(false);
                actualPriceValue = 0;
            }

            // The count is set before the labels below, so _buyingCount formats the new value.
            iCurrentValue = iStartValue;

            _titlePriceIcon.ImageId = priceImageName;
            _goldImage.ImageId = Logic.ShopHelper.getPriceIconId(false);
            _crystalImage.ImageId = Logic.ShopHelper.getPriceIconId(true);
            _endPriceImage.ImageId = priceImageName;

            _titlePrice.Format(actualPriceValue);
            // Balances are cast to uint and formatted as money strings.
            _userGold.Format(Helper.GetFormattedMoneyString((uint)playerDescription.GetMoney(MoneyType.Money)));
            _userCrystal.Format(Helper.GetFormattedMoneyString((uint)playerDescription.GetMoney(MoneyType.Crystal)));

            _buyingCount.Format(iCurrentValue);

            if (_itemDesc != null)
            {
                string imageName = _itemDesc.icon;
                // A rune's book image takes the place of the item icon. The extension is removed
                // and "textures/" added, so "icons/sword.png" becomes "textures/icons/sword".
                Rune rune = RuneManager.instance.getRuneInstance(_itemDesc.value);
                if (rune != null)
                {
                    imageName = rune.runeBookImageName;
                }
                int dotIndex = imageName.LastIndexOf(".");
                _titleImage.ImageId = "textures/" + (dotIndex >= 0 ? imageName.Substring(0, dotIndex) : imageName);
                _titleText.Format(_itemDesc.name);
                _titleContent.Format(_itemDesc.textDescription);
                // Placeholders in the description are resolved through ItemTooltipHelper with this
                // item and rune.
                _titleContent.Context = delegate(
                                    string      key,
                                    ref string  value,
                                    ref bool    result)
                {
                    ItemTooltipHelper.OnContextParam(
                        _itemDesc,
                        null,
                        null,
                        rune,
                        key,
                        ref value,
                        ref result);
                };
            }
        }

        private void _movingDrum_Listener(DrumWidget theWidget, DrumEvent theEvent, object theParam)
        {
            // The drum sends an int step. From a count of 1, a step of -3 gives -2, which
            // _updateValue raises to 1.
            int num = (int)theParam;
            _updateValue((int)iCurrentValue + num);
        }

        protected virtual void _updateValue(int iValue)
        {
            // Values below 1 become 1, so the uint cast never sees a negative number.
            iCurrentValue = (uint)(iValue > 1 ? iValue : 1);
            _buyingCount.Format(iCurrentValue);
        }

        public void close()
        {
            Manager.Singleton.DeactivateForm(GetTypeName());
        }

        protected void _onBuy()
        {
            // Result is set before the callback runs, so the callback can read Yes.
            Result = BuyingByCrystalFormResult.Yes;
            if (_actionResult != null)
            {
                _actionResult(this);
                close();
                return;
            }
            Logic.SimpleItemMallTradeTask _task = new Logic.SimpleItemMallTradeTask();
            GameCore.getSession().addTask(_task);

            _task.itemDesc = _itemDesc;
            _task.shopItem = _itemForCredits2;
            // The task buys the current count of the lot, paid at its actual price.
            _task.count = (uint)iCurrentValue;

            close();
        }
    }
}
