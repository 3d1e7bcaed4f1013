/*
 * Extension methods that start or stop an IBlinker's strategy, creating its default strategy on
 * first start.
 */
using Gui;

namespace Gui
{
	public static class BlinkerExtensions
	{
		#region Public methods
		/// <summary>
		/// Starts the blinking.
		/// </summary>
		public static void startBlink(this IBlinker blinker)
		{
			if (blinker.blinkStrategy == null)
			{
				blinker.blinkStrategy = blinker.makeDefaultBlinkStrategy();
			}
			blinker.blinkStrategy.start();
		}
		/// <summary>
		/// Stops the blinking.
		/// </summary>
		public static void stopBlink(this IBlinker blinker)
		{
			// With no strategy assigned there is nothing to stop, and no default strategy is
			// created here.
			if (blinker.blinkStrategy == null)
			{
				return;
			}
			blinker.blinkStrategy.stop();
		}
		#endregion
	}
}
