/*
 * Wraps the buy button for one shop item. init stores the buy callback and disables the button.
 * change then records the item, picks the tooltip template, passes the image and price text to the
 * button's inner content widget, and sets whether the button is enabled. Clicks on the button call
 * the stored callback. Tooltip parameters are resolved on demand from the current item and, for
 * scrolls, from the player's instance of its ability.
 */
using Common.Logger;
using Loot;
using RPG;
using System;

namespace Gui
{
  public class NodeShopItemWidget : CustomWidget
  {
    public const string TypeName = "nodeshop_item_widget";
    [Widget.BindWidget("button")]
    protected ButtonComplexWidget _buyButtonWidget;
    /// <summary>
    /// Set by init and invoked with no arguments on each click of the buy button.
    /// </summary>
    private System.Action _buyEventHandler;
    private Loot.ItemDesc _itemDesc;
    /// <summary>
    /// The player's instance of the scroll's ability; null for non-scroll items, for no item, or
    /// when the lookup fails.
    /// </summary>
    private AbilityBase _scrollAbility;
    private static readonly Logger _log = Logger.@get(typeof (NodeShopItemWidget));

    public NodeShopItemWidget()
    {
      if (!(this.GetType() == typeof (NodeShopItemWidget)))
        return;
      this.Reset();
    }

    public override string GetTypeName()
    {
      return "nodeshop_item_widget";
    }

    public override void OnAddedToParent()
    {
      base.OnAddedToParent();
      // OnChildRemoved removes this again, which works because a new ButtonListener over the same
      // method and target compares equal.
      this._buyButtonWidget.Listener += new ButtonListener(this.onButtonEvent);
      this._buyButtonWidget.ToolTip.TextId = "SH_ItemTooltip";
      // The resolver reads _itemDesc and _scrollAbility when the tooltip asks for them, so it
      // always reflects the last change call.
      this._buyButtonWidget.ToolTip.Context = new Common.ContextKeyResolver(this._onContextParam);
    }

    private void _onContextParam(string theName, ref string theValue, ref bool theResult)
    {
      Common.ItemTooltipHelper.OnContextParam(this._itemDesc, this._scrollAbility, (SharedTypes.ItemForCredits2) null, (Runes.Rune) null, theName, ref theValue, ref theResult);
    }

    public void onButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
    {
      // Only clicks on this widget's own buy button trigger a purchase; hover and other events are
      // ignored.
      if (theEvent != ButtonEvent.Click || theButton != this._buyButtonWidget)
        return;
      this._buyEventHandler();
    }

    public override void OnChildRemoved(Widget theWidget)
    {
      // This runs when any child is removed, not only the button, and also drops the buy callback.
      this._buyEventHandler = (System.Action) null;
      if (this._buyButtonWidget != null)
        this._buyButtonWidget.Listener -= new ButtonListener(this.onButtonEvent);
      base.OnChildRemoved(theWidget);
    }

    /// <summary>
    /// The buy button while this widget offers the item with this id, else null.
    /// </summary>
    public ButtonWidget getBuyButton(uint itemId)
    {
      return this._itemDesc != null && this._itemDesc.uid == itemId ? this._buyButtonWidget : null;
    }

    public void init(System.Action buyEventHandler)
    {
      this._buyEventHandler = buyEventHandler;
      this._buyButtonWidget.Enabled = false;
    }

    public void change(string image, string description, bool enableFlag, Loot.ItemDesc itemDesc)
    {
      this._itemDesc = itemDesc;
      // With no item the tooltip text is cleared, but the content widget and the enabled state are
      // still updated below.
      if (this._itemDesc == null)
      {
        this._buyButtonWidget.ToolTip.TextId = string.Empty;
        this._scrollAbility = (AbilityBase) null;
      }
      else if (this._itemDesc.type == Loot.ItemDecl.ItemTypes.Scroll)
      {
        this._buyButtonWidget.ToolTip.TextId = "SH_ScrollTooltip";
        // On failure the tooltip falls back to the plain item template, the error is logged, and
        // _scrollAbility stays null.
        this._scrollAbility = UpgradeSpellManager.getInstanceAbilityByCurrentPlayerData(itemDesc.abilityToCast);
        if (this._scrollAbility == null)
        {
          this._buyButtonWidget.ToolTip.TextId = "SH_ItemTooltip";
          NodeShopItemWidget._log.Error("NodeShopItemWidget.change(): can't get instance ability from scroll, itemId={0}, abilityId={1}", new object[2]
          {
            (object) this._itemDesc.uid,
            (object) itemDesc.abilityToCast
          });
        }
      }
      else
      {
        this._buyButtonWidget.ToolTip.TextId = "SH_ItemTooltip";
        this._scrollAbility = (AbilityBase) null;
      }
      // The description is passed as the price text and no army unit is given; if the inner widget
      // is some other type, image and description are not shown.
      NodeShopItemContentWidget internalWidget = this._buyButtonWidget.internalWidget as NodeShopItemContentWidget;
      if (internalWidget != null)
        internalWidget.update(image, description, (DataStructs.ArmyUnit) null);
      this._buyButtonWidget.Enabled = enableFlag;
    }
  }
}
