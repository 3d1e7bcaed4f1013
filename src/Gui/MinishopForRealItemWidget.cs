/*
 * Shop slot built around one complex button whose inner widget is a
 * MinishopForRealItemContentWidget. Setting shopItemDesc, or any updatingGuiState event from the
 * logic session, recomputes the owned and lock flags. It then swaps the button background, decides
 * whether the button can be pressed, and passes the state on to the content widget. Clicks reach
 * the owner as buy or use depending on ownership, and mouse enter and leave show and hide a
 * tooltip filled from the item and its price. The session subscription made in OnAddedToParent is
 * removed again in OnRelease.
 */
using Common;
using Logic;
using Loot;
using Runes;
using UnityEngine;
using RPG;
using SharedTypes;


namespace Gui
{
    public sealed class MinishopForRealItemWidget : CustomWidget, IToolTipOwner
    {
        public new const string TypeName = "minishopForRealItemWidget";

        /// <summary>
        /// Data a slot displays: texts, icon path, ownership, price info and item description, plus
        /// a reference to a slot widget.
        /// </summary>
        public interface IShopItemDesc
        {
            ulong itemsCount { get; set; }

            string buyItemBtnTooltip { get; }
            string useItemBtnTooltip { get; }
            string itemNameText { get; }
            string itemEffectDescText { get; }
            string itemCountText { get; }
            string itemDescIcon { get; }

            bool isHaveItem { get; set; }
            ItemForCredits2 creditsInfo { get; set; }
            ItemDesc itemDesc { get; set; }
            MinishopForRealItemWidget shopItemWidget { get; set; }
        }

        /// <summary>
        /// Receives buy and use clicks. If null, clicks do nothing.
        /// </summary>
        public MinishopForRealWidget owner;
        /// <summary>
        /// Tooltip text ids. The locked one is used only when the item is locked and not owned.
        /// </summary>
        private const string _template_Tooltip = "MS_TooltipText";
        private const string _template_LockedTooltip = "PS_ItemUnavaliableTooltip";

        #region Widget bindings
        [Widget.BindWidget("buyItemButton")]
        private ButtonComplexWidget _buyItemButton = null;
        #endregion

        #region Private members

        /// <summary>
        /// Both flags keep their last values when shopItemDesc is null. The lock flag also keeps
        /// its last value when the description has no price info.
        /// </summary>
        bool mItemLocked;
        bool isHaveItem;
        private IShopItemDesc _shopItemDesc = null;

        #endregion

        #region IToolTipOwner members

        /// <summary>
        /// True from a show until a hide, so repeated MouseEnter events do not open a second
        /// tooltip.
        /// </summary>
        private bool _mIsMouseOverTooltipOwner = false;
        private ToolTipData mToolTip = new ToolTipData();
        private string mToolTipName = string.Empty;
        /// задержка перед показом тултипа
        private float mToolTipDelay = 0.3f;

        #endregion

        public MinishopForRealItemWidget()
        {
            if (GetType() == typeof(MinishopForRealItemWidget))
                Reset();
        }

        public IShopItemDesc shopItemDesc
        {
            get { return _shopItemDesc; }
            set 
            { 
                _shopItemDesc = value;
                // Every assignment refreshes the slot at once. Assigning null passes null to the
                // content widget, which blanks its texts.
                updateShopSlot();
            }
        }

        #region IToolTipOwner implementation

        public bool IsMouseOver
        {
            get { return _mIsMouseOverTooltipOwner; }
        }

        public ToolTipData ToolTip
        {
            get
            {
                return mToolTip;
            }
        }


        public string ToolTipName
        {
            get
            {
                return mToolTipName;
            }
            set { mToolTipName = value; }
        }

        public float ToolTipDelay
        {
            get { return mToolTipDelay; }
            set { mToolTipDelay = value; }
        }

        #endregion

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            // Button events are wired here. The session update subscription is made only when a
            // session exists at this moment.
            _buyItemButton.Listener += OnButtonEvent;
            LogicSession logic = GameCore.getSession();
            if (logic != null)
                logic.updatingGuiState += updateShopSlot;
        }

        public override void OnRelease()
        {
           
            LogicSession logic = GameCore.getSession();
            if (logic != null)
                logic.updatingGuiState -= updateShopSlot;

            base.OnRelease();
        }

        public void updateShopSlot()
        {
            LogicSession logic = GameCore.getSession();

            if (shopItemDesc != null)
            {
                isHaveItem = shopItemDesc.isHaveItem;
                // Having price info clears the lock flag.
                if (shopItemDesc.creditsInfo != null)
                {
                    mItemLocked = false;
                }

            }

            // Owned items get the "have" background. The image is treated as a sheet of 4 columns
            // by 1 row.
            _buyItemButton.ImageId = isHaveItem ? "textures/interface/shop/bg_item_big_have_btn" : "textures/interface/shop/bg_item_big_btn";
            _buyItemButton.Image.Cols = 4;
            _buyItemButton.Image.Rows = 1;
            // && binds tighter than ||, so an owned item is always enabled. An unowned item must
            // be unlocked and have no trade result pending.
            _buyItemButton.Enabled = (isHaveItem || !mItemLocked && !logic.waitingForTradeOperationResult);

            // The content widget gets the same flags, so its lock, price and count elements match
            // the button.
            if (getContentWidget() != null)
                getContentWidget().updateShopSlot(shopItemDesc, isHaveItem, mItemLocked);
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public void OnButtonEvent(ButtonWidget theButton, Gui.ButtonEvent theEvent, object theParam)
        {
            switch (theEvent)
            {
                // Click on an unowned item asks the owner to buy it; click on an owned item asks
                // the owner to use it.
                case (ButtonEvent.Click):
                    if (!isHaveItem)
                    {
                        if (owner != null)
                            owner.onBuyItemClick(this);
                    }
                    else
                    {
                        if (owner != null)
                            owner.onUseItemClick(this);
                    }
                    break;
                case (ButtonEvent.MouseEnter):
                    if (mItemLocked && !isHaveItem)
                        _showTooltip(_template_LockedTooltip);
                    else
                        _showTooltip(_template_Tooltip);
                    break;
                case (ButtonEvent.MouseLeave):
                    // A hide runs only if this slot opened the tooltip.
                    if (_mIsMouseOverTooltipOwner)
                        _hideTooltip();
                    break;
            }
        }

        private void _hideTooltip()
        {
            _mIsMouseOverTooltipOwner = false;
            Gui.ToolTip.Hide(mToolTipName);
        }

        private void _showTooltip(string template)
        {
            // A tooltip this slot already opened is not shown again.
            if (_mIsMouseOverTooltipOwner)
                return;

            _mIsMouseOverTooltipOwner = true;

            // The context callback and text id are set before showing, so the tooltip resolves its
            // parameters from the current item. The returned form is centred horizontally and
            // invalidated to redraw with these settings.
            mToolTip.Context = _OnContextParam;
            mToolTip.TextId = template;
            ToolTipForm toolTip = Gui.ToolTip.Show(this, mToolTipName, mToolTipDelay);
            toolTip.HorzAlign = Graphics.HorzAlign.center;
            toolTip.Invalidate();
        }
        private void _OnContextParam(string theName, ref string theValue, ref bool theResult)
        {
            if (shopItemDesc != null)
            {
                ItemTooltipHelper.OnContextParam(shopItemDesc.itemDesc, null, 
                    shopItemDesc.creditsInfo, null, theName, ref theValue, ref theResult);
            }
        }

        public MinishopForRealItemContentWidget getContentWidget()
        {
            // Null when the button is missing or its inner widget is another type; updateShopSlot
            // then skips the content update.
            return _buyItemButton != null ? _buyItemButton.internalWidget as MinishopForRealItemContentWidget : null;
        }
    }

}
