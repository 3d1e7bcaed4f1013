/*
 * A scrolling panel that stacks chat message widgets one under another, insets its own rectangle
 * by a margin and keeps the view pinned to the bottom when it was already scrolled to the end.
 * Adding or removing a child re-stacks every message child from the top. UpdateAnchorState
 * restores the rectangle saved on the previous pass before anchoring, so the margin is taken off
 * once per pass instead of piling up. A click on the panel moves input focus to the widget handed
 * in through SetTextWidget.
 */
using Geom2d;

namespace Gui
{
    public class ChatPanelWidget : PanelWidget,Interfaces.IMouseEventsSubscriber
    {
        public new const string TypeName = "chat_panel";
        private Widget _TextWidget= null;
        private Interfaces.MouseListener _listener;

        Interfaces.MouseListener Interfaces.IMouseEventsSubscriber.Listener { get { return _listener; } set { _listener = value; } }

        void Interfaces.IMouseEventsSubscriber.MouseButtonDown(UnityEngine.KeyCode theKey, Vector theWorldPos)
        {
            
        }
        void Interfaces.IMouseEventsSubscriber.MouseButtonUp(UnityEngine.KeyCode theKey, Vector theWorldPos)
        {
        }
        /// <summary>
        /// A click with any key or click count hands focus to the text widget; before SetTextWidget
        /// is called the click is ignored.
        /// </summary>
        void Interfaces.IMouseEventsSubscriber.MouseButtonClick(UnityEngine.KeyCode theKey, Vector theWorldPos, int theClickCount)
        {
            if(_TextWidget != null)
                Manager.Singleton.SetFocus(_TextWidget);
        }

        [Widget.Bind("margin")]
		protected Rect mMargin = Rect.Empty;

        [Widget.Bind("marginMin")]
		public Rect marginMin;

        [Widget.Bind("marginMax")]
        public Rect marginMax;

		public Rect Margin
		{
			get
			{ 
				return mMargin;
			}
			
			set
			{ 
				if (mMargin!=value)
				{
					// Invalidate runs only on a real change, so assigning an equal rectangle
					// causes no relayout.
					Invalidate(); 
					mMargin = value;
				}
			}
		}

		public ChatPanelWidget()
		{
            // Reset runs only for this exact type; a subclass constructor has to call it itself.
            if (GetType() == typeof(ChatPanelWidget))
			    Reset();
		}

        public void SetTextWidget(Widget textWidget)
        {
            _TextWidget = textWidget;
        }

        private Rect? defaultRect;

		public override void UpdateAnchorState()
		{
            // Restoring the unmargined rect first keeps the margin from being subtracted again
            // each pass. Example: width 300 with margin X 10 and Width 5 gives 285 on every pass,
            // not 285 and then 270.
            if (!defaultRect.HasValue)
            {
                defaultRect = mRect;
            }
            this.mRect = defaultRect.Value;
			base.UpdateAnchorState();
            
            // Saved after anchoring but before the margin is applied, so the next pass starts from
            // the anchored, unmargined rect.
            defaultRect = this.mRect;
			if (mMargin != Rect.Empty)
			{
				mRect.X+=mMargin.X;
				mRect.Y+=mMargin.Y;
				// Margin.Width and Margin.Height act as right and bottom insets, not as a size.
				mRect.Width-=mMargin.X+mMargin.Width;
				mRect.Height-=mMargin.Y+mMargin.Height;
			}
            // Every message widget gets the new width.
            foreach (Widget item in mChilds)
            {
                if(item is ChatMessageWidget)
                {
                    item.Width = Width;
                }
            }
		}

        public override void OnChildAdded(Widget theWidget)
        {
            base.OnChildAdded(theWidget);
            updateChildPositions();
        }

        public override void OnChildRemoved(Widget theWidget)
        {
            base.OnChildRemoved(theWidget);
            updateChildPositions();
        }

        public void onBeginShowChildButtons(ChatMessageWidget msgWidget)
        {
            ForEachChild(false, (widget)=>
            {
                ChatMessageWidget child = widget as ChatMessageWidget;
                if(child != null)
                {
                    child.hideButtons();
                }
            });

            msgWidget.showButtons();
        }

        public void updateChildPositions()
        {

            ChatMessageWidget lastChild = null;
            ForEachChild(false, (widget) =>
            {
                ChatMessageWidget child = widget as ChatMessageWidget;
                if (child != null)
                {
                    // Each message sits right under the previous one. Example: heights 20 and 35
                    // put the third message at Y 55.
                    if (lastChild == null)
                    {
                        child.Position = new Geom2d.Vector(0,0);
                    }
                    else
                    {
                        child.Position = new Geom2d.Vector(0, lastChild.Position.Y + lastChild.Height);
                    }
                    lastChild = child;
                }
            });
        }

		public override void OnUpdateBound()
		{
            // Read before base.OnUpdateBound, which recomputes the bound that the maximum scroll
            // position depends on.
            bool bFitToBottom = VertScrollBar.ScrollPos == VertScrollBar.MaxScrollPos;
			base.OnUpdateBound();
            if (bFitToBottom)
            {
                if (Bound.Height > Height)
                {
                    // Content taller than the panel gets a negative Y origin that shows its bottom
                    // edge. Example: bound 500 and height 200 give Y -300. Shorter content stays
                    // at the top.
                    Origin = new Vector(Origin.X, Height - Bound.Height);
                }
                else
                {
                    Origin = new Vector(Origin.X, 0);
                }
            }
		}
	}
}
