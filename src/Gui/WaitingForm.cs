using Logic;
using UnityEngine;

namespace Gui
{
	/// This form shows text panel and looped animation while
	/// server's response not got.
	///  
	/// This form is singleton. It means that only one instance of this form can be active
	/// at any point of time. This following methods help us to work with his instance:
	///  - Activate
	///  - Activate with delay parameter
	///  - Activate with text parameter
	///  - Deactivate
	public class WaitingForm : Gui.Form
	{
		// Widgets.
		[Gui.Widget.BindWidget("text")]
		public RichTextWidget textWidget { get; private set; }
		/// <summary>
		/// Set only when this class activates the form, and cleared only when deactivation
		/// succeeds.
		/// </summary>
		public static WaitingForm instance { get; private set; }
		public const string TypeName = "waiting_form";
		private static int _showToken;

		public WaitingForm()
		{
			if (this.GetType() == typeof(WaitingForm) )
				this.Reset();
		}

		/// <summary>
		/// Key input, Escape included, is swallowed, so the player cannot dismiss the wait screen.
		/// </summary>
		public override void KeyDown(KeyCode key)
		{
			// Do nothing.
		}

		/// <summary>
		/// Hides the form right away and shows it after the delay, so short waits stay invisible.
		/// </summary>
		private static System.Collections.IEnumerator _ShowAfterCoroutine(float dalay)
		{
			int token = ++_showToken;
			instance.Visible = false;
			yield return new WaitForSeconds(dalay);
			if (token == _showToken && instance != null)
				instance.Visible = true;
		}

		public static WaitingForm Activate()
		{
			return Activate(string.Empty, 0f);
		}

		public static WaitingForm Activate(float delay)
		{
			return Activate(string.Empty, delay);
		}

		public static WaitingForm Activate(string text)
		{
			return Activate(text, 0f);
		}

		public static WaitingForm Activate(string text, float delay)
		{
			// Repeated calls reuse the open instance and only replace the text; the delay applies
			// only on first activation.
			bool justActivated = instance == null;

			if (justActivated)
				instance = (WaitingForm)Manager.Singleton.ActivateForm(TypeName, true);

			instance.textWidget.Text = text;

			if(justActivated && delay > 0)
				GameCore.instance.StartCoroutine(_ShowAfterCoroutine(delay));

			return instance;
		}

		public static void Deactivate()
		{
			// If deactivation fails, the instance is kept, so a later Activate call reuses it.
			if (instance != null && Manager.Singleton.DeactivateForm(instance))
			{
				_showToken++;
				instance = null;
			}
		}
	}
}
