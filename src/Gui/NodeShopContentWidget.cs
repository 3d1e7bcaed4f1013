/*
 * Shows an item icon plus a money icon and price text inside an inner panel, and hides the panel
 * when neither an icon nor a price is given. The icon's image from the layout is captured when the
 * widget is added and restored on an empty update. After every update the money icon and the price
 * text are re-centred as one group inside the panel, keeping the gap between them that the layout
 * set. Subclasses extend update to use the army unit argument.
 */
using Geom2d;
using SharedTypes;

namespace Gui
{
  public class NodeShopContentWidget : CustomWidget
  {
    public const string TypeName = "nodeshop_content_widget";
    [Widget.BindWidget("icon")]
    protected ImageWidget _iconWidget;
    [Widget.BindWidget("internal")]
    protected Widget _internalWidget;
    [Widget.BindWidget("money_icon")]
    protected ImageWidget _moneyIconWidget;
    [Widget.BindWidget("price_txt")]
    protected RichTextWidget _priceTxtWidget;
    /// <summary>
    /// Captured in OnAddedToParent and restored when update gets an empty icon and price; stays
    /// empty if update runs before the widget is added.
    /// </summary>
    private string _itemIconBack = string.Empty;

    public NodeShopContentWidget()
    {
      // Reset runs here only for this exact class; the subclasses shown call it from their own
      // constructors.
      if (!(this.GetType() == typeof (NodeShopContentWidget)))
        return;
      this.Reset();
    }

    public override string GetTypeName()
    {
      return "nodeshop_content_widget";
    }

    public override void OnAddedToParent()
    {
      base.OnAddedToParent();
      this._itemIconBack = this._iconWidget.ImageId;
    }

    public virtual void update(string itemIcon, string price, DataStructs.ArmyUnit armyUnit)
    {
      // Both must be empty to hide the panel; a price with an empty icon still shows the panel and
      // sets that empty icon id.
      if (string.IsNullOrEmpty(itemIcon) && string.IsNullOrEmpty(price))
      {
        this._internalWidget.Visible = false;
        this._iconWidget.ImageId = this._itemIconBack;
      }
      else
      {
        this._internalWidget.Visible = true;
        this._iconWidget.ImageId = itemIcon;
        this._priceTxtWidget.Format(new object[1]
        {
          (object) price
        });
      }
      this._updateRect();
    }

    private void _updateRect()
    {
      Geom2d.Vector position1 = this._moneyIconWidget.Position;
      Geom2d.Size size1 = this._moneyIconWidget.Size;
      Geom2d.Vector position2 = this._priceTxtWidget.Position;
      Geom2d.Size actualSize = this._priceTxtWidget.GetActualSize(999);
      // val1 is the layout gap between the money icon's right edge and the price text's left edge,
      // and it is kept on every relayout.
      int val1 = position2.X - (position1.X + size1.Width);
      int num = size1.Width + val1 + actualSize.Width;
      // Example: panel width 200, money icon 20 wide, gap 4, text 56 wide gives a group of 80, so
      // x = 60 and the text starts at 84; the text is also centred vertically against the icon's
      // height, and integer division rounds toward zero.
      int x = (this._internalWidget.Width - num) / 2;
      Geom2d.Vector vector1 = new Geom2d.Vector(x, position1.Y);
      Geom2d.Vector vector2 = new Geom2d.Vector(x + size1.Width + val1, vector1.Y + (size1.Height - actualSize.Height) / 2);
      this._moneyIconWidget.Position = vector1;
      this._priceTxtWidget.Position = vector2;
      this._priceTxtWidget.Size = actualSize;
    }
  }
}
