/*
 * Fills a small tooltip that lists the effects on a unit stack. setUnitDescription adds a vertical
 * sizer to the panel with one horizontal line per effect. Each line holds a positive or negative
 * arrow, the ability icon with its remaining count in the corner, and the ability name. The panel
 * is then set to the sizer's height, the back and the form grow by it, and the hint moves down by
 * it.
 */
using System;
using Geom2d;
using Battle;
using Units;
using RPG;

namespace Gui
{
  public class UnitInfoSmallTooltipForm : ToolTipForm
  {
    public const string TypeName = "UnitInfoSmallTooltipForm";
    
    #region Pac logic
    [BindWidget("panel")]
    protected Widget mPanel = null;
    
    [BindWidget("back")]
    protected Widget mBack = null;
    
    [BindWidget("hint")]
    protected Widget mHint = null;
    #endregion

    public UnitInfoSmallTooltipForm()
    {
      if(this.GetType() == typeof(UnitInfoSmallTooltipForm))
        Reset();
    }
    
    public override string GetTypeName()
    {
      return TypeName;
    }
    
    internal void setUnitDescription(UnitStackBase us)
    {
      if(mPanel != null && us != null && us.affectedAbilities != null)
      {
        AffectedAbilities data = us.affectedAbilities;
        var mainSizer = new SizerWidget(SizerWidget.Type.Vertical, this).SetMaxWidth(mPanel.Width);
        mPanel.AddChild(mainSizer);
        data.enumAll_readonly(delegate (Battle1.BaseEffect BE)
        {
          AbilityBase ability = BE.ability;
          // Pawn stacks skip effects of the Defence class.
          if(us.isPawn &&
             ability.classAbility == RPG.ClassAbility.Defence)
            return;
          
          var line = new SizerWidget(SizerWidget.Type.Horizontal, this).SetMaxWidth(mPanel.Width);
          line.AddSpacer(5);
          
          ImageWidget arrow = new ImageWidget();
        	arrow.Rect = new Geom2d.Rect(0, 4, 11, 13);
        	arrow.ImageId = ability.isPositive ? "textures/interface/common/up_arrow" : "textures/interface/common/down_arrow";
        	line.AddChild(arrow).SetFlexible(false);
        	line.AddSpacer(5);

          ImageWidget affect = new ImageWidget(); 
          affect.Rect = new Geom2d.Rect(0, 0, 20, 20);
        	affect.ImageId = ability.iconPath;
          RichTextWidget remaining = new RichTextWidget();
          remaining.TextId = "RemainingCount";
          remaining.FontId = string.Empty;
          // The count is shown only when it is above 1; a remaining value of 1 or less leaves the
          // text empty.
          remaining.Format((BE.remain > 1) ? BE.remain.ToString() : string.Empty);
          remaining.Position = new Geom2d.Vector(0, 0);
          remaining.Size = remaining.GetActualSize(999);
          // After measuring, the count moves to the icon's bottom-right corner: its position is
          // the icon size minus the text size.
          remaining.Position = new Vector(affect.Width - remaining.Width, affect.Height - remaining.Height);
          affect.AddChild(remaining);
          line.AddChild(affect).SetFlexible(false);
        	line.AddSpacer(5);

        	line.AddText(ability.isPositive ? "UnitInfoSmallAffectsPositive" : "UnitInfoSmallAffectsNegative", "abilityName_"+ability.id);
          
          mainSizer.AddChild(line);
          mainSizer.AddSpacer(6);
        });
        
        // The panel takes the sizer's height, while the back and the form grow by it and the hint
        // moves down by it. A 60 px list, for example, pushes the hint 60 px lower.
        mPanel.Height = mainSizer.Height;
        mBack.Height += mainSizer.Height;
      	Height += mainSizer.Height;
      	mHint.Y += mainSizer.Height;
      }
      // Invalidate runs even when the panel, the stack or its effect data is missing and nothing
      // was added.
      Invalidate();
    }
  }
}
