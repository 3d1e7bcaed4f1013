/*
 * A paging bar with a text label between a left arrow and a right arrow. init stores the scroll
 * handler, hides both arrows, pins the right arrow to the widget's right edge, widens the text to
 * span between the arrows, and sets the text and the tooltips. A right-arrow click passes Next to
 * the handler and a left-arrow click passes Prev. The ScrollState property decides which arrows
 * are shown and enabled.
 */
using Geom2d;
using Logic;

namespace Gui
{
  public class NodeShopScrollWidget : CustomWidget
  {
    public const string TypeName = "nodeshop_scroll_widget";
    public const string customTextAttribute = "scrolltext";
    /// <summary>
    /// Starts at Middle without applying it; init's switch to Hide differs from Middle, so that
    /// first assignment takes effect.
    /// </summary>
    private NodeShopManager.ScrollState _scrollState = NodeShopManager.ScrollState.Middle;
    private NodeShopManager.ScrollDelegate _scrollEventHandler;
    [Widget.BindWidget("text")]
    protected RichTextWidget _textWidget;
    [Widget.BindWidget("left_button")]
    protected ButtonWidget _leftButtonWidget;
    [Widget.BindWidget("right_button")]
    protected ButtonWidget _rigthButtonWidget;

    public NodeShopScrollWidget()
    {
      // init copies whatever ScrollText holds at that moment into the text widget, so it has to be
      // set before init.
      this.ScrollText = string.Empty;
      if (!(this.GetType() == typeof (NodeShopScrollWidget)))
        return;
      this.Reset();
    }

    public string ScrollText { get; set; }

    public NodeShopManager.ScrollState ScrollState
    {
      get
      {
        return this._scrollState;
      }
      set
      {
        // Assigning the current state does nothing, so it never reapplies button visibility or
        // enabled flags.
        if (this._scrollState == value)
          return;
        this._scrollState = value;
        this._updateScrollState();
      }
    }

    public override string GetTypeName()
    {
      return "nodeshop_scroll_widget";
    }

    public override void OnAddedToParent()
    {
      base.OnAddedToParent();
      this._leftButtonWidget.Listener += new ButtonListener(this.onButtonEvent);
      this._rigthButtonWidget.Listener += new ButtonListener(this.onButtonEvent);
    }

    public void onButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
    {
      if (theEvent != ButtonEvent.Click)
        return;
      // Next comes only from the right arrow and Prev only from the left; clicks from any other
      // button are ignored.
      if (theButton == this._rigthButtonWidget)
        this._scrollEventHandler(NodeShopManager.ScrollDirection.Next);
      else if (theButton == this._leftButtonWidget)
        this._scrollEventHandler(NodeShopManager.ScrollDirection.Prev);
    }

    public override void OnChildRemoved(Widget theWidget)
    {
      // Runs when any child is removed; it drops the handler and unhooks both arrows.
      this._scrollEventHandler = (NodeShopManager.ScrollDelegate) null;
      if (this._rigthButtonWidget != null)
        this._rigthButtonWidget.Listener -= new ButtonListener(this.onButtonEvent);
      if (this._leftButtonWidget != null)
        this._leftButtonWidget.Listener -= new ButtonListener(this.onButtonEvent);
      base.OnChildRemoved(theWidget);
    }

    public void init(NodeShopManager.ScrollDelegate scrollEventHandler, string leftTooltip, string rigthTooltip)
    {
      this._scrollEventHandler = scrollEventHandler;
      this.ScrollState = NodeShopManager.ScrollState.Hide;
      // Example: a widget 300 wide with arrows 40 wide puts the right arrow at x 260 and makes the
      // text 260 − 40 = 220 wide; the text's own x is left as laid out.
      this._rigthButtonWidget.Position = new Geom2d.Vector(this.Width - this._rigthButtonWidget.Width, this._rigthButtonWidget.Y);
      this._textWidget.Width = this._rigthButtonWidget.Position.X - this._leftButtonWidget.Width;
      this._textWidget.TextId = this.ScrollText;
      this._leftButtonWidget.ToolTip.TextId = leftTooltip;
      this._rigthButtonWidget.ToolTip.TextId = rigthTooltip;
    }

    private void _updateScrollState()
    {
      // At Begin only the left arrow is disabled, at End only the right arrow, and at Middle both
      // work; Hide and any other value hide and disable both.
      switch (this._scrollState)
      {
        case NodeShopManager.ScrollState.Begin:
          this._leftButtonWidget.Visible = true;
          this._leftButtonWidget.Enabled = false;
          this._rigthButtonWidget.Visible = true;
          this._rigthButtonWidget.Enabled = true;
          break;
        case NodeShopManager.ScrollState.Middle:
          this._leftButtonWidget.Visible = true;
          this._leftButtonWidget.Enabled = true;
          this._rigthButtonWidget.Visible = true;
          this._rigthButtonWidget.Enabled = true;
          break;
        case NodeShopManager.ScrollState.End:
          this._leftButtonWidget.Visible = true;
          this._leftButtonWidget.Enabled = true;
          this._rigthButtonWidget.Visible = true;
          this._rigthButtonWidget.Enabled = false;
          break;
        default:
          this._leftButtonWidget.Visible = false;
          this._leftButtonWidget.Enabled = false;
          this._rigthButtonWidget.Visible = false;
          this._rigthButtonWidget.Enabled = false;
          break;
      }
    }
  }
}
