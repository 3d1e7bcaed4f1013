/*
 * The buy button for a creature sold in the shop, with a unit info tooltip. init stores the buy
 * callback and disables the button. change resolves the item to a creature uid and builds the
 * player's upgraded instance of that creature from the upgrade list and the equipment. It then
 * passes the image, the price and that creature to the inner unit content widget and sets whether
 * the button is enabled. Over the button, mouse enter opens the unit tooltip form for the
 * creature, mouse leave hides it, and a click calls the callback. IToolTipOwner exposes a tooltip
 * whose parameters resolve from the same creature.
 */
using Common.Logger;
using DataStructs;
using DataStructs.UpgradeUnit;
using Loot;
using System;

namespace Gui
{
  public class NodeShopUnitWidget : CustomWidget, IToolTipOwner
  {
    public const string TypeName = "nodeshop_unit_widget";
    [Widget.BindWidget("button")]
    protected ButtonComplexWidget _buyButtonWidget;
    /// <summary>
    /// Set by init and invoked with no arguments on each buy-button click.
    /// </summary>
    private System.Action _buyEventHandler;
    private Loot.ItemDesc _itemDesc;
    /// <summary>
    /// The resolved creature instance; null when there is no item or resolution failed, which also
    /// suppresses the hover tooltip.
    /// </summary>
    private ArmyUnit _creatureDesc;
    private ToolTipData _toolTipData = new ToolTipData();
    private static readonly Logger _log = Logger.@get(typeof (NodeShopUnitWidget));

    ToolTipData IToolTipOwner.ToolTip
    {
      get
      {
        return this._toolTipData;
      }
    }

    bool IToolTipOwner.IsMouseOver
    {
      get
      {
        // The widget counts as hovered only while the mouse is over an enabled buy button.
        if (this._buyButtonWidget.IsMouseOver)
          return this._buyButtonWidget.Enabled;
        return false;
      }
    }

    public NodeShopUnitWidget()
    {
      if (this.GetType() == typeof (NodeShopUnitWidget))
        this.Reset();
      // Unlike Reset, the context is set for every instance, subclasses included.
      this._toolTipData.Context = new Common.ContextKeyResolver(this._onContextParam);
    }

    public override string GetTypeName()
    {
      return "nodeshop_unit_widget";
    }

    private void _onContextParam(string theName, ref string theValue, ref bool theResult)
    {
      Helper.GetUnitContextParam(this._creatureDesc, theName, ref theValue, ref theResult, false, null, false);
    }

    public override void OnAddedToParent()
    {
      base.OnAddedToParent();
      this._buyButtonWidget.Listener += new ButtonListener(this.onButtonEvent);
    }

    public void onButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
    {
      // Events from other buttons are dropped; click, enter and leave from the buy button are each
      // handled.
      if (theButton != this._buyButtonWidget)
        return;
      switch (theEvent)
      {
        case ButtonEvent.Click:
          this._buyEventHandler();
          break;
        case ButtonEvent.MouseEnter:
          // The tooltip form opens only once a creature has been resolved, with a 0.5 delay.
          if (this._creatureDesc == null)
            break;
          (ToolTip.ForceShow((Widget) this, UnitInfoTooltipForm.TypeName, 0.5f) as UnitInfoTooltipForm).setUnitDescription(this._creatureDesc, null, null, true, false, false);
          break;
        case ButtonEvent.MouseLeave:
          ToolTip.Hide(UnitInfoTooltipForm.TypeName);
          break;
      }
    }

    public override void OnChildRemoved(Widget theWidget)
    {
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
      // With no item the creature is cleared, so the content widget blanks its count line below.
      if (itemDesc == null)
      {
        this._creatureDesc = (ArmyUnit) null;
      }
      else
      {
        uint creatureUidFromScroll = this._itemDesc.tryGetCreatureUid(true);
        // uint.MaxValue is the value compared here to mean the item yields no creature id.
        if (creatureUidFromScroll == uint.MaxValue)
        {
          NodeShopUnitWidget._log.Error("NodeShopUnitWidget.change(): can't get creatureId from item description, itemId={0}", (object) itemDesc.uid);
          this._creatureDesc = (ArmyUnit) null;
          // This early return skips the content update and the enabled flag, so the button keeps
          // its earlier state; _itemDesc already points at the new item, so getBuyButton matches
          // it.
          return;
        }
        SharedTypes.UpgradeUnitDataList upgradeUnitDataList = GameCore.getSession().playerData.description.listUpgradeCreatures;
        SharedTypes.HeroEquipment equipment = GameCore.getSession().playerData.description.equipment;
        this._creatureDesc = UpgradeUnitManager.getInstanceDescription(creatureUidFromScroll, upgradeUnitDataList, equipment);
        if (this._creatureDesc == null)
        {
          NodeShopUnitWidget._log.Error("NodeShopUnitWidget.change(): can't get instance creature description, creatureId={0}, itemId={1}", (object) creatureUidFromScroll, (object) itemDesc.uid);
          this._creatureDesc = (ArmyUnit) null;
          // Same early return as above: the content and enabled state from before stay in place.
          return;
        }
      }
      NodeShopUnitContentWidget internalWidget = this._buyButtonWidget.internalWidget as NodeShopUnitContentWidget;
      if (internalWidget != null)
        internalWidget.update(image, description, this._creatureDesc);
      this._buyButtonWidget.Enabled = enableFlag;
    }
  }
}
