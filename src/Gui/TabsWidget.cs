/*
 * Keeps a list of tab widgets and a horizontal, centered row that lays them out. When a tab raises
 * activated, that tab becomes the active one, every other tab has its isActive flag brought in
 * line, and tabActivated is raised. Adding, removing or activating tabs only sets a dirty flag;
 * the row is rebuilt on the next OnUpdate, or at once when the widget is added to a parent.
 */
using System;
using System.Collections.Generic;
using Common;
using Gui;
using Graphics;
using Geom2d;

namespace Gui
{
    public class TabsWidget<T> : AnchorWidget where T: Widget, ICustomTab<T>, new()
    {
		public event Action<T> tabActivated;

        public TabsWidget()
        {
            if (this.GetType() == typeof(TabsWidget<T>))
                this.Reset();
        }

        protected List<T>	_tabs = new List<T>();
		
		/// <summary>
		/// Dirty flag set by requestUpdate and cleared in OnUpdate before the rebuild, so several
		/// changes in one frame lead to a single rebuild.
		/// </summary>
		bool _needUpdate = false;
		
		protected T	_activeTab = null;
        

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            update();
        }

        public override void OnUpdate(float delta)
        {
            base.OnUpdate(delta);

			if( false == _needUpdate )
				return;
			
			_needUpdate = false;
			update();
        }


        public virtual T addTab(T tab)
		{
            if(tab != null)
            {
				// Subscribing here routes each tab's own activation through _onTabActivated, so a
				// tab clicked directly is handled the same as one activated through activateTab.
				tab.activated += _onTabActivated;
				_tabs.Add(tab);
				requestUpdate();
			}
			return tab;
		}

		private void _onTabActivated(T activatedTab)
		{
			_activeTab = activatedTab;
			foreach(T tab in _tabs)
			{
				// Only tabs whose flag disagrees with being the active one are toggled, so the
				// setter runs only on a real change. Example: A is active and B is activated; A
				// flips to false, B flips to true, and other tabs are untouched.
				if( null != tab && tab.isActive != ( tab == _activeTab ) )
					tab.isActive = !tab.isActive;
			}

			if(null != tabActivated)
				tabActivated( activatedTab );
			
			requestUpdate();
		}
		
		public virtual T activateTab(Predicate<T> predicate)
		{
			var tab = findTab( predicate );
			if(null != tab)
				_onTabActivated(tab);
			return tab;
		}

        public virtual T getActiveTab()
        {
            return _activeTab;
        }
		
		public virtual T findTab(Predicate<T> predicate)
		{
			if( _tabs == null || predicate == null )
				return null;
			
			// List.Find returns the first match in insertion order, or null when no tab matches.
			return _tabs.Find((T tab) => predicate(tab) );
		}
		
		public virtual void removeTab(Predicate<T> predicate)
		{
			var tab = findTab(predicate);
			if(null != tab)
			{
				_tabs.Remove(tab);
				requestUpdate();
			}
		}
		
		public virtual void removeAllTabs()
		{
			_tabs.Clear();
			requestUpdate();
		}
	
		public virtual void requestUpdate()
		{
			_needUpdate = true;
		}

        //method which is make layout
        public virtual void update()
        {
            var sizer = new SizerWidget(SizerWidget.Type.Horizontal);
            sizer.HorzAnchor = WidgetHorzAnchor.Center;
            sizer.VertAnchor = WidgetVertAnchor.Center;
            sizer.Name = "TabsSizer";
			foreach(T tab in _tabs)
			{
				if(tab != null)
				{
					// Each tab is detached from whatever holds it, such as the previous row,
					// before it joins the new sizer.
					tab.DetachSelf();
					sizer.AddChild(tab);
				}
			}

            Size = sizer.Size;
			
			// Every existing child, including the previous sizer, is removed before the new sizer
			// is added, so only one row exists at a time.
			RemoveChilds((Widget child)=>{return true;}, true);
            AddChild(sizer);
			ForEachChild(true, (child) => {child.Clip = false;});
            Clip = false;
        }

    } // class TabsWidget

} // namespace Gui
