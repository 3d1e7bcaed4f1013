/*
 * Reuses HelpRaidForm unchanged under its own type name, so Show activates this subclass.
 */
using UnityEngine;
using Graphics;
using Common;
using Loot;
using Logic;
using SharedTypes;
using RPG;

namespace Gui
{
    public class HelpClanProgressForm : HelpRaidForm
    {
        public const string TypeName = "HelpClanProgressForm";

        public HelpClanProgressForm()
        {
            // Reset runs only when the object is exactly this class.
            if (GetType() == typeof(HelpClanProgressForm))
            {
                Reset();
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public static HelpClanProgressForm Show()
        {
            var form = Manager.Singleton.ActivateForm(TypeName, true) as HelpClanProgressForm;
            return form;
        }
    }
}
