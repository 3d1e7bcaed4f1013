using System;

using UnityEngine;

namespace Gui
{
	/// <summary>
	/// Makes widgets "blinking" for player to drag attention to them.
	/// </summary>
	public abstract class BlinkStrategy
	{
		protected bool _started;

		/// <summary>
		/// Occurs before <see cref="start"/> starts a blinker.
		/// </summary>
		public Action onStarting;
		/// <summary>
		/// Occurs when <see cref="stop"/> stops a blinker.
		/// </summary>
		public Action onStopped;

		/// <summary>
		/// Starts a blinking.
		/// </summary>
		public virtual void start()
		{
			if (_started)
			{
				return;
			}

			// onStarting runs before startImpl, and _started is set only after startImpl returns,
			// so an exception in startImpl leaves the strategy stopped.
			if (onStarting != null)
			{
				onStarting();
			}
			startImpl();
			_started = true;
		}

		/// <summary>
		/// Stops a blinking.
		/// </summary>
		public virtual void stop()
		{
			if (!_started)
			{
				return;
			}

			// onStopped fires after _started is cleared, so a handler may call start again.
			stopImpl();
			_started = false;
			if (onStopped != null)
			{
				onStopped();
			}
		}

		/// <summary>
		/// Control method for a strategy function. Call <b>every</b> frame for
		/// unobtrusive visual effects flow.
		/// </summary>
		/// <param name="delta">Time elapsed since last frame render in seconds.</param>
		public abstract void update(float delta);

		/// <summary>
		/// Starts a blinking.
		/// </summary>
		protected abstract void startImpl();
		/// <summary>
		/// Stops a blinking.
		/// </summary>
		protected abstract void stopImpl();
	}
}
