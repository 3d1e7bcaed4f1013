/*
 * Battle bar holding a health bar, a count, a side-coloured background and an optional add-in
 * panel. OnAddedToParent records the health bar's offset from the background. _updateSize then
 * lays them out: with the add-in visible, the widget takes the add-in's width and centres
 * background and bar across it; otherwise it shrinks to the bar's width with the background at the
 * origin. Update fills the parts from a unit stack, and OnUpdate toggles the add-in through
 * ArenaShowTooltipCheker.CheckShowPopup and then lays out again.
 */
using UnityEngine;

namespace Gui
{
	public class ArenaUnitBarWidget : JointWidget
	{
		public new const string TypeName = "arena_unit_bar";
		
		[Widget.BindWidget("health")]
		protected ProgressWidget mHealthBar;
		[Widget.BindWidget("count")]
		protected RichTextWidget mCountText;
		[Widget.BindWidget("back")]
		protected ImageWidget mBackImage;
        [Widget.BindWidget("addin_info")]
        protected AddinArenaUnitBarWidget _addinArenaUnitBarWidget;

		/// <summary>
		/// Captured once in OnAddedToParent and reused by each layout, so the bar keeps its place
		/// relative to the background wherever both are moved.
		/// </summary>
		private Geom2d.Vector _hpBarOffset = new Geom2d.Vector();

		public ArenaUnitBarWidget()
		{
			if (GetType() == typeof(ArenaUnitBarWidget))
				Reset();
		}
		
		public override string GetTypeName()
		{
			return TypeName;
		}
		
		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);
			
			ArenaUnitBarWidget source = theWidget as ArenaUnitBarWidget;
			if (source != null)
			{
			}

			return this;
		}
		
		public override void Reset()
		{
			base.Reset();
		}

		public override Widget Clone()
		{
			return new ArenaUnitBarWidget().Copy(this);
		}
		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
			
			// Requires both widgets to be bound, and reads their positions before any _updateSize
			// call has moved them.
			_hpBarOffset = mHealthBar.Position - mBackImage.Position;
		}


        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);

            if (_addinArenaUnitBarWidget != null)
            {
                bool visible = ArenaShowTooltipCheker.CheckShowPopup();
                if (_addinArenaUnitBarWidget.Visible != visible)
                {
                    _addinArenaUnitBarWidget.setVisible(visible);
                    // The layout depends on add-in visibility, so a toggle must resize.
                    _updateSize();
                }
            }
        }

        public void Update(Battle.UnitStack theUnit, bool theSide, bool theHelthBarVisibile, int theOrder)
		{
			Visible					= !theUnit.unitStackBase.isDead && theHelthBarVisibile;
			
			if (mHealthBar != null)
			{
				mHealthBar.Value			= (float)theUnit.unitStackBase.currHealth/ (float)theUnit.unitStackBase.unitBase.maxHealth;
			}

			if (mCountText != null)
			{
				mCountText.Format(theUnit.unitStackBase.currCount);
			}

			if (mBackImage != null)
			{
				// Frame 1 is used when theSide is true and frame 2 when it is false.
				mBackImage.ImageFrame = theSide ? 1u : 2u;
			}

            if (_addinArenaUnitBarWidget != null)
            {
                _addinArenaUnitBarWidget.update(theUnit, theOrder);
            }
            _updateSize();
		}
        
        private void _updateSize()
        {
            Geom2d.Size size = new Geom2d.Size();

            // If any of the three parts is missing, Size becomes a freshly constructed
            // Geom2d.Size.
            if (mHealthBar != null && mBackImage != null && _addinArenaUnitBarWidget != null)
            {
                // Height always comes from the add-in's Rect.pt11.y, whether or not the add-in is
                // visible.
                size.height = _addinArenaUnitBarWidget.Rect.pt11.y;
                if (_addinArenaUnitBarWidget.Visible)
                {
                    size.width = _addinArenaUnitBarWidget.Rect.pt11.x;

                    int hpSize = _hpBarOffset.X + mHealthBar.Width;
                    // Example: offset X 4 and bar width 60 give hpSize 64; an add-in 100 wide
                    // gives x = 50 - 32 = 18, so the background sits at 18 and the bar at 22.
                    int x = (size.width / 2) - (hpSize / 2);
                    mBackImage.Position = new Geom2d.Vector(x, 0);
                    mHealthBar.Position = new Geom2d.Vector(x + _hpBarOffset.X, _hpBarOffset.Y);
                }
                else
                {
                    // Without the add-in, the width is just the offset plus the bar, and positions
                    // return to their recorded layout.
                    size.width = _hpBarOffset.X + mHealthBar.Width;
                    mBackImage.Position = new Geom2d.Vector();
                    mHealthBar.Position = _hpBarOffset;
                }
            }

            Size = size;
        }
	}
} // namespace Gui
