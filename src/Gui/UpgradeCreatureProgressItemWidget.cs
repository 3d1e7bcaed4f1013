/*
 * One crown in the upgrade progress grid, whose image depends on a four-value state. setData only
 * records the owning progress widget, which supplies the image id for each state; the state setter
 * then applies the matching image. The parent must therefore be set before state is assigned.
 */
namespace Gui
{
	public class UpgradeCreatureProgressItemWidget : CustomWidget, IToolTipOwner
	{
        public UpgradeCreatureProgressItemWidget()
		{
            if (GetType() == typeof(UpgradeCreatureProgressItemWidget))
				Reset();
        }

        public enum State
        {
            Lock,
            Upgraded,
            Available,
            Current
        }

        public State state
        {
            get { return _state; }
            set
            {
                // The image is refreshed on the first assignment and whenever the state changes.
                if (!_stateAssigned || value != _state)
                {
                    _stateAssigned = true;
                    _state = value;
                    // Invalidate and the image update run only on the first assignment or an
                    // actual change, so assigning the same state again does nothing.
                    Invalidate();
                    _onUpdateState();
                }
            }
        }

        public ToolTipData ToolTip { get { return _toolTipData; } }
        bool IToolTipOwner.IsMouseOver { get { return IsMouseOver; } }

		public override string GetTypeName()
		{
			return TypeName;
		}

        public override void OnRemovedFromParent()
        {
            base.OnRemovedFromParent();
            this.Visible = false;
        }

		public void                         setData(int upgradeLevel, ToolTipForm tooltipForm, UpgradeCreatureProgressWidget parent)
        {
            _parent = parent;
        }

        void _getTooltipContext(string theName, ref string theValue, ref bool theResult)
        {
        }

		void                                _onUpdateState()
		{
			if (_imageWidget != null)
			{
                // The locked image is the fallback, used for State.Lock and for any value the
                // switch does not list.
                string imgId = _parent.crownImageIdLocked;

                switch (state)
                {
                    case State.Available:
                        imgId = _parent.crownImageIdAvailable;
                        break;   
                    case State.Current:
                        imgId = _parent.crownImageIdCurrent;
                        break;   
                    case State.Upgraded:
                        imgId = _parent.crownImageIdUpgraded;
                        break;   
                }

                _imageWidget.ImageId = imgId;    
			}
		}

        public const string TypeName = "UpgradeCreatureProgressItemWidget";

		[BindWidget("image")]
        protected ImageWidget   _imageWidget;
        [BindWidget("tooltip")]
        protected HintAreaWidget  _hintAreaWidget;

        State                   _state;
        /// <summary>
        /// Separates a never-assigned state from Lock, the enum's default value, so a first
        /// assignment of Lock still sets an image.
        /// </summary>
        bool                    _stateAssigned;
        UpgradeCreatureProgressWidget _parent;

        ToolTipData             _toolTipData = new ToolTipData();
	}
}
