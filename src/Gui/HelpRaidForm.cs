/*
 * Displays raid help whose text blocks grow to fit their content and push later content down.
 * Children carrying a "shiftIndex" attribute are recorded with that index, rich text in one list
 * and other widgets in another. On each state update, any text shorter than its actual content is
 * resized to fit, and every recorded widget with a higher index moves down by the height added.
 * After such a change the form is invalidated and the next update is skipped.
 */
namespace Gui
{
    using Common;
    using System.Collections.Generic;

    public class HelpRaidForm : Form
    {
        private bool _bIgnoreNextUpdate;
        public const string TypeName = "HelpRaidForm";
        private List<KeyValuePair<uint, RichTextWidget>> _textCollection = new List<KeyValuePair<uint, RichTextWidget>>();
        private List<KeyValuePair<uint, Widget>> _widgetCollection = new List<KeyValuePair<uint, Widget>>();

        public HelpRaidForm()
        {
            // Reset runs only for this exact type, so a derived form does not run it from this
            // constructor.
            if (base.GetType() == typeof(HelpRaidForm))
            {
                this.Reset();
            }
        }

        public void close()
        {
            Manager.Singleton.DeactivateForm(this.GetTypeName());
        }

        public override string GetTypeName()
        {
            return "HelpRaidForm";
        }

        public override void OnBindWidget(Widget theChild)
        {
            RichTextWidget textWidget;
            base.OnBindWidget(theChild);
            string s = string.Empty;
            // The attribute must parse as an unsigned integer, or uint.Parse throws while binding;
            // equal indices are allowed.
            if (theChild.GetAttribute("shiftIndex", ref s))
            {
                if ((textWidget = theChild as RichTextWidget) != null)
                {
                    this._textCollection.Add(new KeyValuePair<uint, RichTextWidget>(uint.Parse(s), textWidget));
                }
                else
                {
                    this._widgetCollection.Add(new KeyValuePair<uint, Widget>(uint.Parse(s), theChild));
                }
            }
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);
            if ((theEvent == ButtonEvent.Click) && (theButton.Name == "globalCloseBtn"))
            {
                this.close();
            }
        }

        public override void OnUpdateState()
        {
            base.OnUpdateState();
            // Skips one pass after a resize so the invalidated layout can settle before sizes are
            // measured again.
            if (this._bIgnoreNextUpdate)
            {
                this._bIgnoreNextUpdate = false;
            }
            else
            {
                foreach (KeyValuePair<uint, RichTextWidget> pair in this._textCollection)
                {
                    Geom2d.Size actualSize = pair.Value.GetActualSize();
                    pair.Value.Invalidate();
                    if (pair.Value.Height < actualSize.Height)
                    {
                        this._bIgnoreNextUpdate = true;
                        this.Invalidate();
                        // With a height of 40 and a content height of 70, the shift is 30: this
                        // text grows to 70, and every recorded widget with a higher index moves
                        // down 30, while equal or lower indices stay put.
                        int shift = actualSize.Height - pair.Value.Height;
                        pair.Value.Size = new Geom2d.Size(pair.Value.Size.Width, actualSize.Height);
                        using (List<KeyValuePair<uint, RichTextWidget>>.Enumerator textEnumerator = this._textCollection.GetEnumerator())
                        {
                            while (textEnumerator.MoveNext())
                            {
                                KeyValuePair<uint, RichTextWidget> current = textEnumerator.Current;
                                if (current.Key > pair.Key)
                                {
                                    current.Value.Position = new Geom2d.Vector(current.Value.Position.X, current.Value.Position.Y + shift);
                                }
                            }
                        }
                        using (List<KeyValuePair<uint, Widget>>.Enumerator widgetEnumerator = this._widgetCollection.GetEnumerator())
                        {
                            while (widgetEnumerator.MoveNext())
                            {
                                KeyValuePair<uint, Widget> current = widgetEnumerator.Current;
                                if (current.Key > pair.Key)
                                {
                                    current.Value.Position = new Geom2d.Vector(current.Value.Position.X, current.Value.Position.Y + shift);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null if the activated form is not a HelpRaidForm.
        /// </summary>
        public static HelpRaidForm Show()
        {
            return (Manager.Singleton.ActivateForm("HelpRaidForm", true) as HelpRaidForm);
        }
    }
}
