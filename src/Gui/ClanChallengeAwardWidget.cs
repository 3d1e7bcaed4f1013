/*
 * An award slot for a clan challenge that shows an item icon, a single or stack border, the stack
 * count, an award-type frame and the range of winner places. setBaseItemId and setWinnersInterval
 * store their input and then call update, which sets widget visibility and texts and drops the
 * cached tooltip. The tooltip is built lazily through IToolTipOwner from the current item, using
 * the upgraded scroll ability when one exists.
 */
using Common;
using Common.Logger;
using Loot;
using RPG;

namespace Gui
{
    public sealed class ClanChallengeAwardWidget : CustomWidget, IToolTipOwner
    {
        public const string TypeName = "ClanChallengeAwardWidget";
        static readonly Logger _log = Common.Logger.Logger.get(typeof (ClanChallengeAwardWidget));

        [BindWidget("empty_back")] readonly ImageWidget _inventorySlotEmpty;
        [BindWidget("inventorySlotItem")] readonly ImageWidget _inventorySlotItem;
        [BindWidget("inventorySlotBorderSingle")] readonly ImageWidget _inventorySlotBorderSingle;
        [BindWidget("inventorySlotBorderStack")] readonly ImageWidget _inventorySlotBorderStack;
        [BindWidget("inventorySlotAwardBorder")] readonly ImageWidget _inventorySlotAwardBorder;
        [BindWidget("inventorySlotStackSize")] readonly RichTextWidget _inventorySlotStackSizeText;
        [BindWidget("inventorySlotAwardWinnersInterval")] readonly RichTextWidget _inventorySlotAwardWinnersIntervalText;

        ItemDesc _item;
        ulong _itemsInStackCount;
        string _winnersInterval;
        ToolTipData _toolTip;

        /// <summary>
        /// Bound from the layout attribute; the value picks the award frame texture, and the image
        /// is assigned only when the path changes.
        /// </summary>
        [BindAttribute("award_type")]
        private string _awardType
        {
            set
            {
                string image = string.Format("textures/interface/clans/challenge/award_{0}", value);
                if (!string.Equals(_inventorySlotAwardBorder.ImageId, image))
                {
                    _inventorySlotAwardBorder.ImageId = image;
                }
            }
        }

        /// <summary>
        /// uint.MaxValue is the "no item" marker used by the other properties and by setBaseItemId.
        /// </summary>
        private uint _baseItemId
        {
            get { return _item != null ? _item.baseItemId : uint.MaxValue; }
        }

        private bool _isHasItem
        {
            get { return _baseItemId != uint.MaxValue; }
        }

        private bool _isStackingAllowed
        {
            get { return _isHasItem && _item.isCanBeStacked; }
        }

        public ClanChallengeAwardWidget()
        {
            Reset();
        }

        /// <summary>
        /// Either bound being 0 clears the interval. Equal bounds show one number ("3"), otherwise
        /// a range ("1-3").
        /// </summary>
        public void setWinnersInterval(ulong first, ulong last)
        {
            if (first != 0 && last != 0)
            {
                _winnersInterval = first == last ? first.ToString() : first + "-" + last;
            }
            else
            {
                _winnersInterval = null;
            }
            update();
        }

        /// <summary>
        /// If the lookup fails, _item stays null and only an error is logged; the count and Name
        /// keep their old values. On success the widget's Name becomes the item uid.
        /// </summary>
        public void setBaseItemId(uint baseItemId, ulong count)
        {
            if (baseItemId != uint.MaxValue)
            {
                _item = GameCore.getSession().itemsCollection.getItemDefaults(baseItemId);
                if (_item == null)
                {
                    _log.ErrorA("Item id {0} not found", baseItemId);
                }
                else
                {
                    _itemsInStackCount = count;
                    Name = _item.uid.ToString();
                }
            }
            else
            {
                _item = null;
            }

            update();
        }

        /// <summary>
        /// Returns early when the pointer is already over the widget, so repeated enter events do
        /// not show the tooltip again.
        /// </summary>
        public override void MouseEnter()
        {
            if (IsMouseOver) return;

            base.MouseEnter();
            ToolTip.Show(this, form.ToolTipName, form.ToolTipDelay);
        }


        public override void MouseLeave()
        {
            base.MouseLeave();
            ToolTip.Hide(((IToolTipOwner)this).ToolTip.Form);
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        /// <summary>
        /// Clearing _toolTip first makes the next tooltip request rebuild it for the current item,
        /// even when there is no session.
        /// </summary>
        public void update()
        {
            _toolTip = null;

            Logic.LogicSession session = GameCore.getSession();
            if (session == null) return;
            bool isStackingAllowed = _isStackingAllowed;

            _setVisible(_inventorySlotEmpty, !_isHasItem);
            // The single border is used when the item cannot stack or the count is 0 or 1; the
            // stack border and count text appear only for stackable counts above 1.
            _setVisible(_inventorySlotBorderSingle, _isHasItem && (!isStackingAllowed || _itemsInStackCount <= 1));
            _setVisible(_inventorySlotBorderStack, _isHasItem && isStackingAllowed && _itemsInStackCount > 1);
            _setVisible(_inventorySlotStackSizeText, isStackingAllowed && _itemsInStackCount > 1);
            _setVisible(_inventorySlotItem, _isHasItem);
            _setVisible(_inventorySlotAwardWinnersIntervalText, _isHasItem);

            if (_isHasItem)
            {
                if (isStackingAllowed)
                {
                    // The count text is written for every stackable item, but it is visible only
                    // when the count is above 1.
                    _inventorySlotStackSizeText.Format(_itemsInStackCount);
                }
                string inventoryItemImageID = string.Empty;
                ItemDesc desc = session.itemsCollection.getItemDefaults(_baseItemId);
                if (desc != null && !string.IsNullOrEmpty(desc.icon))
                {
                    // The icon path loses its extension: an icon "items/a.png" becomes
                    // "textures/items/a". If desc has no icon, the image id is the empty string.
                    int dotIndex = desc.icon.IndexOf(".");
                    inventoryItemImageID = "textures/" + (dotIndex >= 0 ? desc.icon.Substring(0, dotIndex) : desc.icon);
                }
                _inventorySlotItem.ImageId = inventoryItemImageID;

                if (_winnersInterval != null)
                {
                    _inventorySlotAwardWinnersIntervalText.Text = _winnersInterval;
                }
                else
                {
                    // Undoes the visibility set just above when no interval is set.
                    _inventorySlotAwardWinnersIntervalText.Visible = false;
                }
            }
        }

        /// <summary>
        /// Tolerates layout bindings that were not found.
        /// </summary>
        private static void _setVisible(Widget widget, bool value)
        {
            if (widget != null)
            {
                widget.Visible = value;
            }
        }

        public string getToolTip()
        {
            return _item == null ? string.Empty :
                TextManager.Singleton.ParseAndFormat("InventoryForm_ItemTooltip", _item.name, _item.textDescription);
        }

        /// <summary>
        /// Built once per update cycle. For consumable scrolls the ability from UpgradeSpellManager
        /// wins over the base ability by id. The context resolver reads the _item field each time
        /// it runs, together with the ability captured when the tooltip was built.
        /// </summary>
        private ToolTipData toolTip
        {
            get
            {
                if (_toolTip == null)
                {
                    _toolTip = new ToolTipData();
                    if (_item != null)
                    {
                        _toolTip.Text = getToolTip();

                        AbilityBase ability = null;
                        if (_item.category == ItemDecl.ItemCategories.Consumable
                            && _item.type == ItemDecl.ItemTypes.Scroll)
                        {
                            AbilityBase a1 = AbilityBase.getAbilityById(_item.abilityToCast);
                            AbilityBase a2 =
                                UpgradeSpellManager.getInstanceAbilityByCurrentPlayerData(_item.abilityToCast);
                            ability = a2 ?? a1;
                        }

                        _toolTip.Context = new ContextKeyResolver((string theName, ref string theValue, ref bool theResult) =>
                            {
                                Common.ItemTooltipHelper.OnContextParam(_item, ability, null, null, theName,
                                    ref theValue, ref theResult);
                            });
                    }
                }
                return _toolTip;
            }
        }

        ToolTipData IToolTipOwner.ToolTip
        {
            get { return toolTip; }
        }

        bool IToolTipOwner.IsMouseOver
        {
            get { return IsMouseOver; }
        }
    }
}
