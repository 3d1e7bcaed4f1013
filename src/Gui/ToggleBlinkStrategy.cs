using UnityEngine;

namespace Gui
{
	/// <summary>
	/// Abstract base class for system that perfors <see cref="highlightImpl"/> and <see cref="nohighlightImpl"/>
	/// methods in cycle, so widgets seem to blink.
	/// </summary>
	public abstract class ToggleBlinkStrategy : BlinkStrategy
	{
		//###############################################################################################################
		#region Data
		//###############################################################################################################

		private bool _highlighted = false;
		/// <summary>
		/// Seconds accumulated since the last toggle; reset on start and after every toggle.
		/// </summary>
		private float _timer = 0.0f;

		/// <summary>
		/// Time between toggles in seconds.
		/// </summary>
		public float period = 0.3f;

		#endregion

		//###############################################################################################################
		#region BlinkStrategy overriden implementation
		//###############################################################################################################

		protected override void startImpl()
		{
			// Only the timer is reset, because stop has already turned any highlight off.
			_timer = 0;
		}

		protected override void stopImpl()
		{
			// Stop always leaves the widget unhighlighted, using one extra toggle if needed.
			if (_highlighted)
			{
				toggle();
			}
		}

		public override void update(float delta)
		{
			// Safe to call every frame, even before start; nothing toggles until start has run.
			if (!_started)
			{
				return;
			}
			_timer += delta;
			// At most one toggle per frame, and any overshoot is discarded: with period 0.3 and
			// deltas of 0.2, the toggle comes on the second frame (0.4) and counting restarts from
			// 0.
			if (_timer >= period)
			{
				toggle();
				_timer = 0.0f;
			}
		}

		#endregion

		//###############################################################################################################
		#region Protected methods
		//###############################################################################################################

		/// <summary>
		/// Performs highlight and nohightlight.
		/// </summary>
		protected void toggle()
		{
			// The flag flips after toggleImpl, so an override still sees the state from before the
			// toggle.
			var prev = _highlighted;
			toggleImpl();
			_highlighted = !prev;
		}

		/// <summary>
		/// Implementation of toggle. Calls <see cref="highlightImpl"/> or <see cref="nohighlightImpl"/>.
		/// </summary>
		protected virtual void toggleImpl()
		{
			if (_highlighted)
			{
				nohighlightImpl();
			}
			else
			{
				highlightImpl();
			}
		}

		/// <summary>
		/// Performs highlight once.
		/// </summary>
		protected void highlight()
		{
			highlightImpl();
			_highlighted = true;
		}

		/// <summary>
		/// Performs nohightlight once.
		/// </summary>
		protected void nohighlight()
		{
			nohighlightImpl();
			_highlighted = false;
		}

		#endregion

		//###############################################################################################################
		#region Abstract methods for derived classes to be implemented
		//###############################################################################################################

		/// <summary>
		/// Performs a highlight.
		/// </summary>
		protected abstract void highlightImpl();

		/// <summary>
		/// Performs a nohightlight.
		/// </summary>
		protected abstract void nohighlightImpl();

		#endregion
	}
}
