/*
 * Icon for one battle effect on a unit. It shows the ability's icon, a tooltip built from a shared
 * template, and the number of rounds left. setAffectedAbility reads the effect's remaining rounds
 * and passes them to setAbility, which fills the icon and the tooltip context.
 */
using UnityEngine;
using RPG;
using Gui;
using Common.Logger;

namespace Gui
{
    public class UnitBuffInfoWidget : CustomWidget
    {
        private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(UnitBuffInfoWidget));

        public const string TypeName = "unitBuffInfoWidget";

        private static readonly Geom2d.Vector PADDING = new Geom2d.Vector(2, 2);

        [BindWidget("btnBackground")]
        protected ButtonWidget _btnBackground = null;
        [BindWidget("txtRoundsLeft")]
        protected RichTextWidget _txtRoundsLeftText = null;

        public UnitBuffInfoWidget()
        {
            if (GetType() == typeof(UnitBuffInfoWidget))
            {
                Reset();
            }
        }

        public void setAffectedAbility(Battle1.BaseEffect be)
        {
            int remainRounds = be.remain;
            this.setAbility(be.ability, remainRounds);
            if (null != this._txtRoundsLeftText)
            {
                // One round or fewer shows no number. Example: a remaining count of 3 shows "3",
                // while 1 or 0 shows an empty text.
                if (remainRounds <= 1)
                {
                    this._txtRoundsLeftText.Format(string.Empty);
                }
                else
                {
                    this._txtRoundsLeftText.Format(remainRounds);
                }
            }
        }

        public void setAbility(AbilityBase ability , int remainTime)
        {
            // A null ability hides the widget and leaves the icon and tooltip as they were.
            this.Visible = (null != ability);
            if (null != this._btnBackground && null != ability)
            {
                this._btnBackground.ImageId = ability.iconPath;
                AbilityButtonContext context = new AbilityButtonContext();
                context.ability = ability;
                context.remainTime = remainTime;
                // The tooltip uses UnitFullInfoForm's buff template, and its placeholder lookups
                // go through a DigitsFormat built on this ability context's callback, so values
                // come from this ability and its remaining time.
                this._btnBackground.ToolTip.TextId = UnitFullInfoForm.abilityBuffTemplate;
                Common.DigitsFormat digitsFormat = new Common.DigitsFormat(context.OnContextParam);
                this._btnBackground.ToolTip.Context = digitsFormat.OnContextParam;
            }
        }

        public override string GetTypeName() { return TypeName; }
    }
}
