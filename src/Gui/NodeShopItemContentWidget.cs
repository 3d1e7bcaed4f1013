/*
 * Item variant of the shop content widget; only the reported type name differs, and all layout and
 * update logic is inherited.
 */
namespace Gui
{
  public class NodeShopItemContentWidget : NodeShopContentWidget
  {
    public const string TypeName = "nodeshop_item_content_widget";

    public NodeShopItemContentWidget()
    {
      if (!(this.GetType() == typeof (NodeShopItemContentWidget)))
        return;
      this.Reset();
    }

    public override string GetTypeName()
    {
      return "nodeshop_item_content_widget";
    }
  }
}
