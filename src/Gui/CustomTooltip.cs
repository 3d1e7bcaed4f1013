/*
 * Places a tooltip form beside an owner widget and fills it with the widgets collected in content.
 * show activates the tool form, adds each non-null content widget to its sizer, and then sets the
 * origin by the quadrant of the screen that holds the owner's center. hide deactivates the form by
 * name.
 */
using System.Collections.Generic;

namespace Gui
{
    public class CustomTooltip
    {
        private Widget _owner;
        private List<Widget> _content;

        public Widget owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        /// <summary>
        /// Created on first read, so callers can add widgets without setting the list.
        /// </summary>
        public List<Widget> content { get { if (_content == null) _content = new List<Widget>(); return _content; } private set { _content = value; } }

        public void show()
        {
            if (content == null || owner == null) return;

            CustomTooltipForm tooltip = Gui.Manager.Singleton.ActivateToolForm("CustomTooltipForm") as CustomTooltipForm;
            if (tooltip == null) return;

            tooltip.setContent((Gui.SizerWidget sizer) =>
            {
                foreach (Gui.Widget widget in content)
                {
                    if (widget != null) sizer.AddChild(widget);
                }
            });

            Geom2d.Vector center = Manager.Singleton.ScaledRect.Center;
            Geom2d.Vector ownerCenter = owner.WorldPosition + owner.LocalRect.Center;
            // The tooltip opens toward the screen center: an owner at or past center X moves the
            // origin back by tooltip width, and one at or past center Y moves it back by tooltip
            // height, with a different owner corner chosen as the anchor in each of the four
            // cases.
            if (ownerCenter.X >= center.X)
            {
                if (ownerCenter.Y >= center.Y)
                {
                    tooltip.Origin = new Geom2d.Vector(owner.WorldRect.Pt01.X - tooltip.Width, owner.WorldRect.Pt01.Y - tooltip.Height);
                }
                else
                {
                    tooltip.Origin = new Geom2d.Vector(owner.WorldRect.Pt11.X - tooltip.Width, owner.WorldRect.Pt11.Y);
                }
            }
            else
            {
                if (ownerCenter.Y >= center.Y)
                {
                    tooltip.Origin = new Geom2d.Vector(owner.WorldRect.Pt00.X, owner.WorldRect.Pt00.Y - tooltip.Height);
                }
                else
                {
                    tooltip.Origin = new Geom2d.Vector(owner.WorldRect.Pt10.X, owner.WorldRect.Pt10.Y);
                }
            }
        }

        public void hide()
        {
            Gui.Manager.Singleton.DeactivateForm("CustomTooltipForm");
        }
    }
}
