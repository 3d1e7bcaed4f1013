using System;

using UnityEngine;

namespace Gui
{
	/// <summary>
	/// Basic toggle strategy that simply calls delegate methods.
	/// </summary>
	internal class GenericToggleBlinkStrategy : ToggleBlinkStrategy
	{
		//###############################################################################################################
		#region Data
		//###############################################################################################################

		/// <summary>
		/// Callback for hightlight action.
		/// </summary>
		public Action highlightAction;
		/// <summary>
		/// Callback for nohightlight action.
		/// </summary>
		public Action nohighlightAction;

		#endregion

		//###############################################################################################################
		#region Private methods
		//###############################################################################################################

		/// <summary>
		/// Performs a highlight.
		/// </summary>
		protected override void highlightImpl()
		{
			// A null callback is skipped, but ToggleBlinkStrategy still flips its highlighted
			// flag, so the state advances as if the action ran.
			if (highlightAction != null)
			{
				highlightAction();
			}
		}

		/// <summary>
		/// Performs a nohightlight.
		/// </summary>
		protected override void nohighlightImpl()
		{
			// Also reached from stop when the last toggle left the widget highlighted.
			if (nohighlightAction != null)
			{
				nohighlightAction();
			}
		}

		#endregion
	}
}
