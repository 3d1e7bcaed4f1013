/*
 * Buy dialog on a movable form whose widgets are matched by name. The close, ok and cancel buttons
 * deactivate the form that holds them, and max_button moves scrollbar scroll0 to its end. Numbered
 * scrollbars and edit fields copy their values into text widgets with matching numbers: scrollN
 * writes to textN and textN+1, and editN writes to textN.
 */
using System;

namespace Gui
{
    /// <summary>
    /// Обычная форма, но перемещаемая мышью за свой заголовок
    /// </summary>
    public class BuyForm : MoveForm
    {
        public const string TypeName = "BuyForm";

        public BuyForm()
        {
            if (this.GetType()==typeof(BuyForm))
                Reset();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        /// <summary>
        /// No fields of its own, so copying is left to the base, and this is returned for Clone.
        /// </summary>
        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);
            return this;
        }

        public override Widget Clone()
        {
            BuyForm aNew = new BuyForm();
            return aNew.Copy(this);
        }

        public override void  OnBindWidget(Widget theChild)
        {
            base.OnBindWidget(theChild);
            if ( theChild is EditWidget )
            {
                (theChild as EditWidget).Listener = new EditListener(OnEditEvent);
            }
        }

        public override void  OnButtonEvent(
            ButtonWidget            theButton,
            ButtonEvent             theEvent,
            object                  theParam)
        {
            // Only clicks are handled; other button events return at once.
            if ( theEvent != ButtonEvent.Click )
                return;
            if ( theButton.Name == "close_button" ||
                theButton.Name == "ok_button" ||
                theButton.Name == "cancel_button" )
            {
                // Deactivates the button's parent form by its name, which may differ from
                // TypeName.
                Gui.Manager.Singleton.DeactivateForm(theButton.Parent.Name);
            }
            if ( theButton.Name == "max_button" )
            {
                ScrollBarWidget aScroll = FindWidget("scroll0") as ScrollBarWidget;
                if ( aScroll != null )
                    aScroll.SetPos(aScroll.MaxScrollPos);
            }
        }

        public override void  OnScrollEvent(
            ScrollBarWidget         theSlider,
            ScrollBarEvent          theEvent,
            object                  theParam)
        {
            base.OnScrollEvent(theSlider,theEvent,theParam);

            if (theSlider.Name.StartsWith("scroll"))
            {
                // Substring(6) drops "scroll". For scroll0 with a max of 10 at position 3, text0
                // shows 7 (what is left) and text1 shows 3. A non-numeric suffix makes
                // Convert.ToInt32 throw.
                int num = Convert.ToInt32(theSlider.Name.Substring(6));
                Widget aWdg = FindWidget(String.Format("text{0}", num));
                if (aWdg != null)
                {
                    (aWdg as RichTextWidget).Text = String.Format("{0}", theSlider.MaxScrollPos - theSlider.ScrollPos);
                }
                aWdg = FindWidget(String.Format("text{0}", num + 1));
                if (aWdg != null)
                {
                    (aWdg as RichTextWidget).Text = String.Format("{0}", theSlider.ScrollPos);
                }
            }
        }

        protected bool OnEditEvent(EditWidget theEdit, EditEvent theEvent, object theParam)
        {
            if (theEvent == EditEvent.Changed && theEdit.Name.StartsWith("edit"))
            {
                // Substring(4) drops "edit", so edit2 copies its text into text2 on each change.
                int num = Convert.ToInt32(theEdit.Name.Substring(4));
                Widget aWdg = FindWidget(String.Format("text{0}", num));
                if (aWdg != null)
                {
                    (aWdg as RichTextWidget).Text = theEdit.Text;
                }
            }
            // Returns true whatever the event.
            return true;
        }
    }
}
