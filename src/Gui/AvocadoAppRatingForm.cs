namespace Gui
{

	/// <summary>
	/// This form shows the app rating dialog
	/// </summary>
	public sealed class AvocadoAppRatingForm : Form
	{
		// имя формы
		public const string TypeName = "AvocadoAppRating";

		// время последнего показа формы
		public static int lastShowTime { get; private set; }

		// форма
		public static AvocadoAppRatingForm form { get; private set; }

		public AvocadoAppRatingForm()
		{
			Reset();
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		// открытие формы
		public static void show()
		{
			if (form == null)
			{
				// Opens only when the popup is not already shown, so lastShowTime is not changed
				// by repeated calls.
				form = (AvocadoAppRatingForm)Gui.Manager.Singleton.ActivateForm(TypeName, false);
				lastShowTime = ZENRAVIA.Server.Times.TimeManager.getUnixTime();
			}
		}

		// закрытие формы
		public static void hide()
		{
			if (form != null)
			{
				Gui.Manager.Singleton.DeactivateForm(form);
				form = null;
			}
		}

		// показать форму на какоето время
		public static void showFor(int seconds)
		{
			// Runs on GameCore's coroutine host, so it does not depend on this form staying alive.
			// The hide call closes any popup that is open by then.
			GameCore.instance.StartCoroutine(_showForCoroutine(seconds));
		}
		static System.Collections.IEnumerator _showForCoroutine(int seconds)
		{
			show();
			yield return new UnityEngine.WaitForSeconds(seconds);
			hide();
		}

	}
}
