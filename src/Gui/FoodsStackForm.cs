/*
 * Asks the player to spend a tier-based number of item 1000115 on a creature and reports the
 * answer through a callback. show sets the creature id, runs _init and only then stores the
 * callback. _init subscribes _updateWidgetState to inventory updates so counts and buttons
 * refresh, and close removes that subscription before deactivating. Ok is enabled only when enough
 * of the item is held; otherwise a buy button can queue a premium-shop purchase, guarded by the
 * shared WorkshopForm.IsLocked flag. The form spends nothing itself; the callback reads Result and
 * unitDesc.
 */
using System;
using Common;
using Common.Statistics.Helpers;
using Common.Logger;
using Gui;
using Graphics;
using Loot;
using Logic;
using UnityEngine;
using RPG;
using Action = System.Action;

namespace Gui
{
    public class FoodsStackForm : Form
    {
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(FoodsStackForm));

        public const string TypeName = "BuyingByFoodForm";

        /// <summary>
        /// Returned by GetTypeName and used by close to deactivate the form by name; show resets it
        /// to TypeName.
        /// </summary>
        string _currentTypeName = TypeName;

        public enum Results
        {
            Ok,
            Cancel
        }

        [BindWidget("titleText")]
        protected RichTextWidget _titleText;

        [BindWidget("priceText")]
        protected RichTextWidget _priveText;

        [BindWidget("globalCloseBtn")]
        protected ButtonWidget _closeBtn;

        [BindWidget("yes_button")]
        protected ButtonWidget _okBtn;

        [BindWidget("no_button")]
        protected ButtonWidget _cancelBtn;

        [BindWidget("buyingCount")]
        protected RichTextWidget _buyingCount;

        [BindWidget("unit_avatar")]
        protected ImageWidget _unitAvatar;

        [BindWidget("buy_button")]
        protected ButtonExWidget _buyButton;

        [BindWidget("getters_area")]
        protected AnchorWidget _gettersArea;

        [BindWidget("getters_back")]
        protected ImageWidget _gettersBack;

        /// <summary>
        /// Invoked with Results.Cancel or Results.Ok; when null, the buttons only close the form.
        /// </summary>
        protected Action<FoodsStackForm> _actionResult = null;


        DataStructs.ArmyUnit m_unitDesc;
        private uint _creatureId;
        private float _morality;

        /// <summary>
        /// Stays Cancel until ok is clicked.
        /// </summary>
        private Results _result = Results.Cancel;


        LogicSession _session;

        public DataStructs.ArmyUnit unitDesc { get { return m_unitDesc; } }

        public Results Result { get { return _result; } }

        public const string resUnitsFolder = "textures/units/";

        public FoodsStackForm()
        {
            if (GetType() == typeof(FoodsStackForm))
            {
                Reset();
            }
        }

        public override string GetTypeName()
        {
            return _currentTypeName;
        }

        /// <summary>
        /// Returns null without initialising anything when the activated form is not a
        /// FoodsStackForm.
        /// </summary>
        public static FoodsStackForm show(uint creatureId, Action<FoodsStackForm> action)
        {
            FoodsStackForm form = Manager.Singleton.ActivateForm(TypeName, true) as FoodsStackForm;
            if (form != null)
            {
                form._currentTypeName = TypeName;
                form._creatureId = creatureId;
                form._init();
                form._actionResult = action;
            }
            return form;
        }

        void _updateWidgetState()
        {
            var ls = GameCore.getSession();
            var unitId = string.Empty;

            _morality = ls.playerData.description.listMoralCreatures.getCreatureMoral(_creatureId, (float)ls.playerData.description.impacts.maxMoralAbsModifier);
            m_unitDesc = DataStructs.ArmyUnit.getDescByCreatureId(_creatureId);
            if (m_unitDesc != null)
                unitId = resUnitsFolder + m_unitDesc.icon;
            _priveText.TextId = "AM_FSF_Price";
            _titleText.TextId = "AM_FSF_TitleText";
            _unitAvatar.ImageId = unitId;
            // Without a unit description there is no tier to price, so the rest is skipped.
            if (m_unitDesc == null)
                return;
            // The price depends only on the unit tier. For example, a need of 5 with 3 held shows
            // the buy button (unless the workshop is locked) and disables ok; with 5 held the buy
            // button is hidden and ok is enabled.
            var needCount = Logic.BaseCoefficients.getFeedCreatureMoralCostByTier(m_unitDesc.tier);
            _buyingCount.Text = needCount.ToString();
            var userCount = ls.playerData.inventoryHelper.countItems(1000115);
            _buyButton.Visible = needCount > userCount && !WorkshopForm.IsLocked;
            _okBtn.Enabled = needCount <= userCount;
            _buyButton.Listener += delegate (ButtonWidget widget, ButtonEvent buttonEvent, object param)
            {
                switch (buttonEvent)
                {
                    case ButtonEvent.Click:
                        _tryBuyItem();
                        break;
                }
            };
            // The buy button and its backdrop are detached from wherever the layout put them and
            // re-added below, so the getters area ends up holding only the backdrop and a sizer
            // wrapping the button.
            _buyButton.DetachSelf();
            _gettersBack.DetachSelf();
            var onLeft = false;
            _gettersArea.RemoveChilds(widget => true, false);
            // onLeft is always false here, so the sizer is BottomRight, anchored right and centred
            // vertically.
            var sizer = new SizerWidget(onLeft ? SizerWidget.Type.TopLeft : SizerWidget.Type.BottomRight)
            {
                HorzAnchor = onLeft ? WidgetHorzAnchor.Left : WidgetHorzAnchor.Right,
                VertAnchor = WidgetVertAnchor.Center
            };
            sizer.AddChild(_buyButton);
            _buyButton.Format(2);
            // Icon and tooltip are filled in only when the layout left them empty.
            if (string.IsNullOrEmpty(_buyButton.IconId))
                _buyButton.IconId = Logic.ShopHelper.getPriceIconId(true);
            if (string.IsNullOrEmpty(_buyButton.ToolTip.Text))
                _buyButton.ToolTip.Text = Common.TextManager.Singleton.GetText("WS_BuyButtonEnabledTooltip");

            // The tooltip context resolves its placeholders from the description of item 1000115.
            var foodItem = ls.itemsCollection.dictItemDefaults[1000115];
            _buyButton.ToolTip.Context = delegate (string key, ref string val, ref bool res)
            {
                ItemTooltipHelper.OnContextParam(foodItem, null, null, null, key, ref val, ref res);
            };
            _gettersArea.AddChild(_gettersBack);
            _gettersArea.AddChild(sizer);
            // Clipping is turned off so the re-added widgets are not cut at their parents' bounds.
            _gettersArea.ForEachChild(true, widget => widget.Clip = false);
        }

        protected void _init()
        {
            _session = GameCore.getSession();
            _updateWidgetState();
            // The widgets are filled before the session check; the subscription is made only when
            // a session exists.
            if (_session == null)
                return;
            _session.playerData.inventoryHelper.subscribeOnInventoryUpdated(_updateWidgetState);
        }


        void _tryBuyItem()
        {
            // A purchase is refused while the shared flag is set. The flag is set before the task
            // is queued and cleared when the task reaches Canceled, Completed or Failed.
            if (WorkshopForm.IsLocked)
                return;
            if (_session == null)
                return;
            var itemDesc = _session.itemsCollection.getItemDefaults(1000115);
            var shopItem = ShopHelper.getPremiumShopItem(1000115);
            // Without defaults or a premium shop entry for the item, nothing is queued and the
            // lock is left untouched.
            if (null == itemDesc || null == shopItem)
                return;
            WorkshopForm.IsLocked = true;
            var task = new SimpleItemMallTradeTask();
            task.itemDesc = itemDesc;
            task.shopItem = shopItem;
            task.stateChanged += newState =>
            {
                switch (newState)
                {
                    case TradeTask.State.Canceled:
                    case TradeTask.State.Completed:
                    case TradeTask.State.Failed:
                        WorkshopForm.IsLocked = false;
                        break;
                }
            };
            _session.addTask(task);
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);

            if (theEvent == ButtonEvent.Click)
            {
                // The global close and no buttons both report Cancel before closing.
                if (theButton == _closeBtn || theButton == _cancelBtn)
                {
                    if (_actionResult != null)
                    {
                        _result = Results.Cancel;
                        _actionResult(this);
                    }
                    close();
                }
                else if (theButton == _okBtn)
                {
                    _onBuy();
                }
            }
        }
        /// <summary>
        /// Removes the subscription made in _init, using the _session stored there.
        /// </summary>
        public void close()
        {
            _session.playerData.inventoryHelper.usubscribeFromInventoryUpdated(_updateWidgetState);
            Manager.Singleton.DeactivateForm(GetTypeName());
        }

        protected void _onBuy()
        {
            // Result is set before the callback runs so the callback can read Ok; the form then
            // closes.
            if (_actionResult != null)
            {
                _result = Results.Ok;
                _actionResult(this);
            }
            close();
        }

    }
}
