/*
 * Drives a single inventory tab button. Setting isActive to a new value requests a refresh, which
 * runs on the next OnUpdate, and raises activated when the tab becomes active. A button click
 * activates the tab only when something has subscribed to activated. The tooltip and label are
 * fetched through text keys built from the widget's Name.
 */
using System;

namespace Gui
{
    public class InventoryTabWidget : CustomWidget, ICustomTab<InventoryTabWidget>
    {
        public const string TypeName = "inventory_tab";

		[BindWidget("button")]
		protected FixedButtonExWidget _tabButton;
        
        public InventoryTabWidget()
		{
			if (GetType() == typeof(InventoryTabWidget))
			{
				Reset();
			}
		}

        public event Action<InventoryTabWidget> activated;

		private bool _needUpdate = false;

        private bool _isActive;

		public bool isActive
		{
			get { return _isActive; }
            set
            {
                // The refresh is deferred, so requesting it before the field changes is fine;
                // update reads the new value later.
                if (_isActive != value)
                {
                    requestUpdate();
                    _isActive = value;

                    if (_isActive && activated != null)
                        activated(this);
                }
            }
		}

		public override string GetTypeName()
        {
            return TypeName;
        }

		public override void OnAddedToParent()
		{
			base.OnAddedToParent();

			_tabButton.Listener += ButtonListener;
            
			initialize();
			update();
		}

		protected void ButtonListener(ButtonWidget theWidget, ButtonEvent theEvent, object theParam)
		{
			// Without subscribers a click is ignored, and the tab doesn't become active.
			if (theEvent == ButtonEvent.Click && activated != null)
				isActive = true;
		}

		public override void OnUpdate(float delta)
		{
			base.OnUpdate(delta);

			if (!_needUpdate)
				return;

			_needUpdate = false;

			update();
		}

		public void initialize()
		{
			// Text keys are built from Name, so a tab named "weapons" reads IF_TabToolTip_weapons
			// and IF_TabName_weapons.
			_tabButton.ToolTip.Text = Common.TextManager.Singleton.ParseAndFormat("IF_TabToolTip_" + Name);
            _tabButton.Text = Common.TextManager.Singleton.GetText("IF_TabName_" + Name);
		}

		public void requestUpdate()
        {
            _needUpdate = true;
        }

		public void update()
        {
            var session = GameCore.getSession();
            if (session == null)
            {
                return;
            }

            _tabButton.Pressed = isActive;
        }
	}
}
