using System;

namespace Gui
{
	/// <summary>
	/// Blinker over a widget that shows a highlight when on and hides it when off (the default
	/// strategy toggles the two). The owner calls update every frame.
	/// </summary>
	public class HighlightBlinker : IBlinker
	{
		private bool _blinking;
		private BlinkStrategy _blinkStrategy;
		private Action<bool> _highlight;

		/// <param name="highlight">Shows (true) or hides (false) the highlight.</param>
		public HighlightBlinker(Action<bool> highlight)
		{
			_highlight = highlight;
		}

		public bool blinking
		{
			get { return _blinking; }
			set
			{
				if (_blinking == value)
				{
					return;
				}
				_blinking = value;
				if (value)
				{
					this.startBlink();
				}
				else
				{
					this.stopBlink();
				}
			}
		}

		public BlinkStrategy blinkStrategy
		{
			get { return _blinkStrategy; }
			set { _blinkStrategy = value; }
		}

		public BlinkStrategy makeDefaultBlinkStrategy()
		{
			GenericToggleBlinkStrategy strategy = new GenericToggleBlinkStrategy();
			strategy.highlightAction = () => _highlight(true);
			strategy.nohighlightAction = () => _highlight(false);
			return strategy;
		}

		public void update(float delta)
		{
			if (_blinkStrategy != null)
			{
				_blinkStrategy.update(delta);
			}
		}
	}
}
