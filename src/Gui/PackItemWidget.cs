/*
 * Shows one pack item as its icon, its localised name with a count, and a tooltip. SetItem builds
 * the icon path and formats the name. For scrolls it resolves the ability, preferring the player's
 * instance over the base template. It then installs the tooltip template and a context resolver
 * bound to that item and ability. Hovering forces the tooltip form named by the tooltip_form
 * attribute open after tooltip_delay, and leaving hides it.
 */
using Common.Logger;
using Loot;
using RPG;
using System;

namespace Gui
{
  public class PackItemWidget : CustomWidget, IToolTipOwner
  {
    public const string TypeName = "PackItemWidget";
    private const string _template_ItemTooltip = "PS_ItemTooltip";
    private const string _template_ScrollTooltip = "SH_ScrollTooltip";
    [Widget.BindWidget("icon")]
    protected ImageWidget _icon;
    /// <summary>
    /// Filled from the tooltip_form layout attribute; it names the form shown and hidden on hover.
    /// </summary>
    [Widget.BindAttribute("tooltip_form")]
    protected string _toolTipName = string.Empty;
    [Widget.BindWidget("name")]
    protected RichTextWidget _name;
    protected ToolTipData mToolTip = new ToolTipData();
    [Widget.BindAttribute("tooltip_delay")]
    protected float _toolTipDelay = 0.5f;
    private static Logger _log = Logger.@get(typeof (PackItemWidget));
    private static readonly string _itemImagesFolder = "textures/";

    public PackItemWidget()
    {
      if (!(this.GetType() == typeof (PackItemWidget)))
        return;
      this.Reset();
    }

    public override string GetTypeName()
    {
      return "PackItemWidget";
    }

    public ToolTipData ToolTip
    {
      get
      {
        return this.mToolTip;
      }
    }

    public void SetItem(Loot.ItemDesc item, uint count)
    {
      // The part from the first dot on is cut off and the result goes under the textures folder.
      // An icon name without a dot is used whole.
      int dotIndex = item.icon.IndexOf(".");
      // Example: an icon of "sword.png" becomes "textures/sword".
      this._icon.ImageId = PackItemWidget._itemImagesFolder + (dotIndex >= 0 ? item.icon.Substring(0, dotIndex) : item.icon);
      this._name.Format(new object[2]
      {
        (object) Common.TextManager.Singleton.GetText(item.name),
        (object) count.ToString()
      });
      AbilityBase ability = (AbilityBase) null;
      if (item.type == Loot.ItemDecl.ItemTypes.Scroll)
      {
        // Only when the template exists is the player's instance tried. A missing instance keeps
        // the template and logs an error; a missing template leaves the ability null.
        ability = AbilityBase.getAbilityById(item.abilityToCast);
        if (ability == null)
        {
          PackItemWidget._log.Error("Can't get ability template by id={0}.", (object) item.abilityToCast);
        }
        else
        {
          AbilityBase instanceAbilityByCurrentPlayerData = UpgradeSpellManager.getInstanceAbilityByCurrentPlayerData(item.abilityToCast);
          if (instanceAbilityByCurrentPlayerData != null)
            ability = instanceAbilityByCurrentPlayerData;
          else
            PackItemWidget._log.Error("Can't get instance spell by ability id={0}.", (object) item.abilityToCast);
        }
      }
      string str = "PS_ItemTooltip";
      // Scrolls get the scroll template even when ability lookup failed.
      if (item.type == Loot.ItemDecl.ItemTypes.Scroll)
        str = "SH_ScrollTooltip";
      this.mToolTip.TextId = str;
      // The lambda captures this call's item and ability, so each SetItem replaces the resolver
      // and the tooltip follows the last item set.
      this.mToolTip.Context = new Common.ContextKeyResolver((string theName, ref string theValue, ref bool theResult) => Common.ItemTooltipHelper.OnContextParam(item, ability, (SharedTypes.ItemForCredits2) null, (Runes.Rune) null, theName, ref theValue, ref theResult));
    }

    public override void MouseEnter()
    {
      // When IsMouseOver is already true this returns early, so a repeated enter does not force
      // the tooltip again.
      if (this.IsMouseOver)
        return;
      base.MouseEnter();
      this._showTooltip();
    }

    public override void MouseLeave()
    {
      base.MouseLeave();
      this._hideTooltip();
    }

    private void _hideTooltip()
    {
      Gui.ToolTip.Hide(this._toolTipName);
    }

    private void _showTooltip()
    {
      Gui.ToolTip.ForceShow((Widget) this, this._toolTipName, this._toolTipDelay);
    }

    /// <summary>
    /// The explicit interface member reports the widget's own hover state.
    /// </summary>
    bool IToolTipOwner.IsMouseOver
    {
      get
      {
        return this.IsMouseOver;
      }
    }
  }
}
