/*
 * A form shown while a battle is starting, opened and closed through the form manager by its type
 * name.
 */
using UnityEngine;

namespace Gui
{
	public class StartingBattleForm : Form
	{
		public const string TypeName = "StartingBattleForm";
		
		public StartingBattleForm()
		{
			if (GetType() == typeof(StartingBattleForm))
			{
				Reset();
			}
		}
		
		public override string GetTypeName()
		{
			return TypeName;
		}
		
		public static StartingBattleForm Show()
		{
			var form = Gui.Manager.Singleton.ActivateForm(TypeName, true) as StartingBattleForm;
			return form;
		}
		
		public static void Close()
		{
			Gui.Manager.Singleton.DeactivateForm(TypeName);
		}
		
		public override void KeyDown(KeyCode key)
		{
			// Escape never reaches the base handler, so it cannot act on this form; other keys are
			// passed on.
			if (key != KeyCode.Escape)
				base.KeyDown(key);
		}
	}
}
