
/*
 * A translocating widget that also changes size with its show or hide state. It records its size
 * when attached to a parent. On each anchor update it restores that size, then offsets it by a
 * state-dependent fraction of SizeShift before the base anchor logic runs.
 */
namespace Gui
{
	public class ResizingWidget : TranslocateWidget
	{
		public const string TypeName = "resizing";

		[BindAttribute("size_shift")]
		private Geom2d.Vector _sizeShift = Geom2d.Vector.Empty;

		private Geom2d.Size _defaultSize = Geom2d.Size.Empty;

		public Geom2d.Vector SizeShift
		{
			get
			{
				return _sizeShift;
			}
			set
			{
				if (_sizeShift != value)
				{
					_sizeShift = value;
					Invalidate();
				}
			}
		}

		public ResizingWidget()
		{
			if (GetType() == typeof(ResizingWidget))
			{
				Reset();
			}
		}

		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
			_defaultSize = mRect.Size;
		}

		public override void UpdateAnchorState()
		{
			// Restoring the recorded size first stops the shift from piling up over repeated
			// updates.
			_defaultRect.Size = _defaultSize;
			_updateSize();
			base.UpdateAnchorState();
		}

		protected void _updateSize()
		{
			Geom2d.Vector shift = _sizeShift;
			// Any state not listed keeps the full positive shift.
			switch (State)
			{
				case TranslocateStates.Hided:
					shift = -_sizeShift;
					break;
				case TranslocateStates.Hiding:
					// With a shift of (20,10) and a TimeFactor of 0.25, the size changes by
					// (-5,-2.5).
					shift = -_sizeShift * TimeFactor;
					break;
				case TranslocateStates.Showed:
					shift = Geom2d.Vector.Empty;
					break;
				case TranslocateStates.Showing:
					shift = -_sizeShift * (1f - TimeFactor);
					break;
			}
			_defaultRect.Size = new Geom2d.Size(_defaultRect.Size.Width + shift.X, _defaultRect.Size.Height + shift.Y);
		}
	}
}
