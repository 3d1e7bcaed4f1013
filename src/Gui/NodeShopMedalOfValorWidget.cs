/*
 * Shows the player's progress toward a node's valor medal as a progress bar, a text line and an
 * info button. setInfo hides the widget unless a current location exists, the node carries valor
 * medal info, and the player data has victory info for that node. Otherwise it builds the reward
 * from the node's money and unit rewards and fills the bar. Once the medal has been earned the bar
 * is full, the text says so, and the button is hidden. Clicking the button queues a task that
 * shows the reward and the progress.
 */
using Logic;
using SharedTypes;

namespace Gui
{
  public class NodeShopMedalOfValorWidget : CustomWidget
  {
    public const string TypeName = "medal_of_valor_widget";
    [Widget.BindWidget("button")]
    protected ButtonWidget _buttonWidget;
    [Widget.BindWidget("progress")]
    protected ProgressWidget _progressWidget;
    [Widget.BindWidget("description")]
    protected RichTextWidget _textWidget;
    /// <summary>
    /// The count and limit of victories at this node, taken from the player data; null keeps the
    /// widget hidden.
    /// </summary>
    private CountLimitPair _valorInfo;
    private ValorMedalReward _rewardValorMedal;

    public NodeShopMedalOfValorWidget()
    {
      if (!(this.GetType() == typeof (NodeShopMedalOfValorWidget)))
        return;
      this.Reset();
    }

    public override string GetTypeName()
    {
      return "medal_of_valor_widget";
    }

    public override void OnAddedToParent()
    {
      base.OnAddedToParent();
      this._buttonWidget.Listener += new ButtonListener(this.onButtonEvent);
    }

    public override void OnChildRemoved(Widget theWidget)
    {
      if (this._buttonWidget != null)
        this._buttonWidget.Listener -= new ButtonListener(this.onButtonEvent);
      base.OnChildRemoved(theWidget);
    }

    public void onButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
    {
      if (theEvent != ButtonEvent.Click || theButton != this._buttonWidget)
        return;
      this._onShowValorMedalInfo();
    }

    public void setInfo(Logic.NodeDescription node)
    {
      // Hiding here leaves _valorInfo and _rewardValorMedal from any earlier call in place.
      if (Location.instance == null || node == null || node.valorMedalInfo == null)
      {
        this._hide();
      }
      else
      {
        this._valorInfo = GameCore.getSession().playerData.getValorNodeVictoriesInfo(Location.instance.uid, node.uid);
        if (this._valorInfo == null)
        {
          this._hide();
        }
        else
        {
          this._rewardValorMedal = new ValorMedalReward();
          this._rewardValorMedal.nodId = node.getUid();
          this._rewardValorMedal.money = node.valorMedalInfo.moneyRewardForValorMedal;
          this._rewardValorMedal.units = node.valorMedalInfo.getRemoteUnitsReward();
          this.Visible = true;
          float num = 1f;
          string str = "NSH_InfoMedalOfValorTooltip_lock";
          // The defaults are the locked tooltip and a disabled button; only the not-yet-earned
          // branch enables the button and switches the tooltip.
          this._buttonWidget.Enabled = false;
          if (GameCore.getSession().playerData.isValorNode(Location.instance.uid, node.uid))
          {
            num = 1f;
            this._textWidget.TextId = "NSH_MedalOfValorReceivedText";
            this._buttonWidget.Visible = false;
          }
          else
          {
            // Float division, so 3 victories out of a limit of 5 fills the bar to 0.6.
            num = (float) this._valorInfo.count / (float) this._valorInfo.limit;
            str = "NSH_InfoMedalOfValorTooltip";
            this._buttonWidget.Enabled = true;
            this._buttonWidget.Visible = true;
            this._textWidget.TextId = "NSH_MedalOfValorText";
            this._textWidget.Format(new object[2]
            {
              (object) this._valorInfo.count,
              (object) this._valorInfo.limit
            });
          }
          this._progressWidget.Value = num;
          this._buttonWidget.ToolTip.TextId = str;
        }
      }
    }

    private void _hide()
    {
      this.Visible = false;
    }

    private void _onShowValorMedalInfo()
    {
      // This guards against a click arriving before setInfo has found valor data.
      if (this._valorInfo == null || this._rewardValorMedal == null)
      {
        this._hide();
      }
      else
      {
        GameCore.getSession().addTask(new ShowValorMedalTask(this._rewardValorMedal, this._valorInfo, -1));
      }
    }
  }
}
