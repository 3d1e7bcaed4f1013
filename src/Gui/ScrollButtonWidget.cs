/*
 * A button that, on release, scrolls a panel it finds by name on its root form by one step per
 * axis, snapping the panel origin to a multiple of the step. It disables itself when the panel
 * cannot move further in the step's direction and redraws after each panel scroll.
 */
using Geom2d;

namespace Gui
{
	public class ScrollButtonWidget : ButtonWidget
	{
		public const string TypeName = "scroll_button";
		private PanelWidget _panel;
		[Bind("panel")] private string _panelName = string.Empty;
		[Bind("scroll_step")] private Vector _scrollStep = Vector.Empty;

		public ScrollButtonWidget()
		{
			if (GetType() == typeof(ScrollButtonWidget))
				Reset();
		}

		public PanelWidget panel
		{
			get
			{
				if (_panel == null && !string.IsNullOrEmpty(_panelName))
				{
					Form form = Root as Form;
					if (form != null)
					{
						// Assigning through the setter attaches the scroll listener; while no
						// match is found, the lookup repeats on each read.
						panel = form.FindWidget<PanelWidget>(p => p.Name == _panelName);
					}
				}
				return _panel;
			}
			set
			{
				if (_panel != null)
				{
					// Detaching from the old panel stops its scrolls from redrawing this button.
					_panel.panelListener -= _onPanelEvent;	
				}
				_panel = value;
				if (_panel != null)
				{
					_panel.panelListener += _onPanelEvent;
				}				
			}
		}

		public Vector scrollStep
		{
			get { return _scrollStep; }
			set { _scrollStep = value; }
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override void MouseButtonUp(UnityEngine.KeyCode key, Vector position)
		{
			base.MouseButtonUp(key, position);
			if (panel == null || scrollStep == Vector.Empty)
			{
				return;
			}
			Vector startPosition = Vector.Empty;
			if (scrollStep.X != 0)
			{
				// Step 10, origin -23: 23 % 10 = 3, so X = 10 - 3 = 7 and -7 goes to Scroll; step
				// -10 gives 0 - 3 = -3; an aligned origin gives the full step.
				startPosition.X = System.Math.Abs(panel.Origin.X % scrollStep.X);
				if (startPosition.X != 0)
				{
					startPosition.X = (scrollStep.X > 0 ? scrollStep.X : 0) - startPosition.X;
				}
				else 
				{
					startPosition.X = scrollStep.X;
				}
			}
			if (scrollStep.Y != 0)
			{
				startPosition.Y = System.Math.Abs(panel.Origin.Y % scrollStep.Y);
				if (startPosition.Y != 0)
				{
					startPosition.Y = (scrollStep.Y > 0 ? scrollStep.Y : 0) - startPosition.Y;
				}
				else
				{
					startPosition.Y = scrollStep.Y;
				}
			}
			panel.Scroll(-startPosition);
		}

		protected override ButtonState GetState()
		{
			if (panel == null || scrollStep == Vector.Empty)
			{
				return ButtonState.Disable;
			}
			ButtonState state = base.GetState();
			// Stays enabled only if some axis can still move: a negative step needs a negative
			// origin, and a positive step needs unscrolled content.
			if (state != ButtonState.Disable && 
				!(
					(scrollStep.X < 0 && panel.Origin.X < 0)
				|| (scrollStep.Y < 0 && panel.Origin.Y < 0)
				|| (scrollStep.X > 0 && -panel.Origin.X < panel.Bound.Width - panel.Width)
				|| (scrollStep.Y > 0 && -panel.Origin.Y < panel.Bound.Height - panel.Height)
				))
			{
				state = ButtonState.Disable;
			}
			return state;
		}

		void _onPanelEvent(PanelWidget panel, PanelEvent panelEvent, object eventParam)
		{
			// Only scroll events redraw the button, so its enabled state is recomputed then.
			if (panelEvent == PanelEvent.Scroll)
			{
				Invalidate();
			}
		}
	}

}
