/*
 * A checkbox whose content is a horizontal sizer placed to the right of the checkbox image. Its
 * reported size is the sizer size plus the image frame: the frame width is added for left or right
 * alignment, and the frame height for centred alignment with top or bottom vertical alignment.
 * signForChildEvents has to be called once the children exist. It routes their hint areas' mouse
 * enter, leave and up events into this checkbox's own mouse handlers, because the sizer content is
 * made mouse-invisible.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace Gui
{
    public class CheckBoxComplexWidget : CheckboxWidget
    {

        #region init

        public new const string TypeName = "CheckBoxComplexWidget";

        SizerWidget _contentSizer = new SizerWidget(SizerWidget.Type.Horizontal);

        public CheckBoxComplexWidget()
        {
            // Reset runs only when the exact type is being constructed; a derived type skips this
            // call.
            if (GetType() == typeof(CheckBoxComplexWidget))
            {
                Reset();
            }
            AddChild(_contentSizer);
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public SizerWidget contentSizer
        {
            get
            {
                return _contentSizer;
            }
        }

        #endregion

        #region overrides

         /// <summary>
         /// Example: a 100x20 sizer with a 16x16 frame and left alignment gives 116x20. Centre with
         /// middle alignment adds nothing, and with no valid image the result is the sizer size
         /// alone.
         /// </summary>
         public override Geom2d.Size GetActualSize()
         {
             Geom2d.Size contentSizerSize = _contentSizer.GetActualSize();

             if (mImage.IsValid)
             {
                 Geom2d.Rect frameRect = mImage.GetFrameRect(0);

                 switch(mHorzAlign)
                 {
                     case Graphics.HorzAlign.left:
                     case Graphics.HorzAlign.right:
                         {
                             contentSizerSize.Width += frameRect.Width;
                             break;
                         }
                     case Graphics.HorzAlign.center:
                         switch (mVertAlign)
                         {
                             case Graphics.VertAlign.top:
                             case Graphics.VertAlign.bottom:
                                 {
                                     contentSizerSize.Height += frameRect.Height;
                                     break;
                                 }
                         }
                         break;
                 }
             }

             return contentSizerSize;
         }

         public void signForChildEvents()
        {
            ForEachChild(true, _signForChildEvents);
        }

        /// <summary>
        /// Only children whose type name is "hint_area" and that really are HintAreaWidget get the
        /// listener; all other children are passed over.
        /// </summary>
        void _signForChildEvents(Widget theWidget)
        {
            switch (theWidget.GetTypeName())
            {
                case "hint_area":
                    HintAreaWidget hintWdg = theWidget as HintAreaWidget;
                    if (hintWdg != null)
                        hintWdg.Listener += new HintAreaListener(OnHintAreaEvent);
                    break;
            }
        }

        public override void OnUpdateState()
        {
            base.OnUpdateState();

            if (!mImage.IsValid)
                return;

            Geom2d.Rect aRect = mImage.GetFrameRect(0);

            // Places the content immediately after the first image frame and hides it from the
            // mouse, so clicks reach the checkbox or the hint areas instead of the content.
            _contentSizer.Position = new Geom2d.Vector(aRect.Width, 0);
            _contentSizer.setMouseVisibleRecursive(false);
        }
        #endregion

        #region listeners

        public void OnHintAreaEvent(HintAreaWidget theWidget, HintAreaEvent theEvent, object theParam1, object theParam2, object theParam3)
        {
            switch (theEvent)
            {
                case HintAreaEvent.MouseEnter: MouseEnter(); break;
                case HintAreaEvent.MouseLeave: MouseLeave(); break;
                // The event parameters are unboxed as KeyCode and Geom2d.Vector; a sender passing
                // other types would cause an InvalidCastException here.
                case HintAreaEvent.MouseUp: MouseButtonUp((KeyCode)theParam1, (Geom2d.Vector)theParam2); break;
            }
        }
        #endregion
    }
}
