/*
 * Adds a count line for an army unit to the shop content widget. After the base update, it works
 * out how many of the unit the hero's buffed leadership allows. It then finds how many the player
 * holds in the active or garrison army, in the units store, and in the unitsSklep reserve. The
 * text template depends on where the unit is found and whether that amount is below the cap. The
 * text receives the total held and the cap; without a unit the line is blanked and its fill
 * hidden.
 */
using DataStructs;
using SharedTypes;

namespace Gui
{
  public class NodeShopUnitContentWidget : NodeShopContentWidget
  {
    public const string TypeName = "nodeshop_unit_content_widget";
    [Widget.BindWidget("count")]
    protected RichTextWidget _countWidget;
    [Widget.BindWidget("countFill")]
    protected Widget _countFillWidget;

    public NodeShopUnitContentWidget()
    {
      if (!(this.GetType() == typeof (NodeShopUnitContentWidget)))
        return;
      this.Reset();
    }

    public override string GetTypeName()
    {
      return "nodeshop_unit_content_widget";
    }

    public override void update(string itemIcon, string price, ArmyUnit armyUnit)
    {
      base.update(itemIcon, price, armyUnit);
      if (armyUnit != null)
      {
        Logic.LogicSession session = GameCore.getSession();
        // Integer division: a buffed leadership of 1000 and a unit cost of 30 gives a cap of 33.
        uint num1 = session.playerData.description.impacts.getBuffedLeadership(session.playerData.description.leadership) / armyUnit.leaderShipCost;
        uint num2 = 0;
        uint num3 = 0;
        uint num4 = 0;
        // The active army is searched first and the garrison only when nothing matches there; only
        // the first matching stack is counted.
        SharedTypes.StackDescription stackDescription = session.playerData.description.activeArmyDescription.stacks.Find(sd => sd.creature_id == armyUnit.uid) ?? session.playerData.description.garrisonArmyDescription.stacks.Find(sd => sd.creature_id == armyUnit.uid);
        ArmyStoreDescription armyStoreDescription1 = session.playerData.description.unitsStore.reserve.Find(sd => sd.creature_id == armyUnit.uid);
        ArmyStoreDescription armyStoreDescription2 = session.playerData.description.unitsSklep.reserve.Find(sd => sd.creature_id == armyUnit.uid);
        if (stackDescription != null)
          num2 = stackDescription.count;
        if (armyStoreDescription1 != null)
          num3 = armyStoreDescription1.count;
        if (armyStoreDescription2 != null)
          num4 = armyStoreDescription2.count;
        // A stack is checked first, then a store entry, and otherwise the empty template is used.
        // Partial templates pick the Sklep form whenever a unitsSklep entry exists, even with a
        // count of 0. The stack-full form names the store only when its count is positive.
        if (stackDescription != null)
        {
          if (num2 < num1)
          {
            if (armyStoreDescription2 != null)
              this._countWidget.TextId = "NSH_CountStackPartSklep";
            else
              this._countWidget.TextId = "NSH_CountStackPartNoSklep";
          }
          else if (num3 > 0U)
            this._countWidget.TextId = "NSH_CountStackFullStore";
          else
            this._countWidget.TextId = "NSH_CountStackFullNoStore";
        }
        else if (armyStoreDescription1 != null)
        {
          if (num3 < num1)
          {
            if (armyStoreDescription2 != null)
              this._countWidget.TextId = "NSH_CountStorePartSklep";
            else
              this._countWidget.TextId = "NSH_CountStorePartNoSklep";
          }
          else
            this._countWidget.TextId = "NSH_CountStoreFull";
        }
        else
          this._countWidget.TextId = "NSH_CountEmpty";
        // The total adds all three sources even though the template looks at one. Example: 10 in
        // the stack, 5 in the store and 2 in unitsSklep shows 17 against a cap of 33.
        this._countWidget.Format(new object[2]
        {
          (object) (num2 + num3 + num4),
          (object) num1
        });
        this._countFillWidget.Visible = true;
      }
      else
      {
        this._countWidget.Text = string.Empty;
        this._countFillWidget.Visible = false;
      }
    }
  }
}
