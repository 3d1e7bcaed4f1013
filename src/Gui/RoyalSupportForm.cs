/*
 * Shows up to three army units from a ShowRoyalSupportTask. OnBindWidget files child widgets named
 * itemSlotN and itemNameN into two arrays at index N. run then fills one slot and one name widget
 * per store item, in order. Either close button closes the form.
 */
using System;

using Gui;

using Common;

using DataStructs;

namespace Gui
{
    public sealed class RoyalSupportForm : Form
    {
        public new const string TypeName = "RoyalSupportForm";

        private const string ITEM_SLOT_WIDGET_PREFIX = "itemSlot";
        private const string ITEM_NAME_WIDGET_PREFIX = "itemName";

        [BindWidget("royalSupportFormCloseBtn")]
        private ButtonWidget _royalSupportFormCloseBtn;
        [BindWidget("royalSupportFormCloseBtn2")]
        private ButtonExWidget _royalSupportFormCloseBtn2;

        /// <summary>
        /// Sized 3, so bound widget names must end in 0, 1 or 2.
        /// </summary>
        private UnitInfoWidget[] _unitInfoWidgets = new UnitInfoWidget[3];
        private RichTextWidget[] _unitNameWidgets = new RichTextWidget[3];

        public RoyalSupportForm()
        {
            Reset();
        }

        public static RoyalSupportForm show()
        {
            RoyalSupportForm royalSupportForm = Manager.Singleton.ActivateForm(TypeName, true) as RoyalSupportForm;
            return royalSupportForm;
        }

        public void close()
        {
            Manager.Singleton.DeactivateForm(GetTypeName());
        }

        internal void run(Logic.ShowRoyalSupportTask task)
        {
            // i counts the filled slots; items after the third are skipped, though the loop keeps
            // running.
            int i = 0;
            foreach (var item in task.data.armyStore)

            {
                if (i < _unitInfoWidgets.GetLength(0))
                {
                    _unitInfoWidgets[i].initStoreItem(item.creature_id, (int)item.count,true,true,true);
                    // A text id is built from the creature id; for example, creature 12 gives
                    // "army_unit_12_name".
                    string tId = "army_unit_" + item.creature_id + "_name";
                    _unitNameWidgets[i].Format( tId);
                     _unitNameWidgets[i].Visible = true; 
                    i++;
                }


            }
        }

        public override void OnBindWidget(Widget theChild)
        {
            base.OnBindWidget(theChild);

            // For example, "itemSlot2" leaves "2", giving index 2. int.Parse throws a
            // FormatException when the suffix is not a number, and the as cast stores null for a
            // widget of the wrong type.
            if (theChild.Name.StartsWith(ITEM_SLOT_WIDGET_PREFIX))
            {
                string subName = theChild.Name.Substring(ITEM_SLOT_WIDGET_PREFIX.Length);
                int index = int.Parse(subName);
                _unitInfoWidgets[index] = theChild as UnitInfoWidget;
            }

            if (theChild.Name.StartsWith(ITEM_NAME_WIDGET_PREFIX))
            {
                string subName = theChild.Name.Substring(ITEM_NAME_WIDGET_PREFIX.Length);
                int index = int.Parse(subName);
                _unitNameWidgets[index] = theChild as RichTextWidget;
            }
        }



        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, System.Object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);

            switch (theEvent)
            {
                case ButtonEvent.Click:
                    // Both close buttons behave the same way.
                    if (theButton == _royalSupportFormCloseBtn)
                    {
                        close();
                    }
                    else if (theButton == _royalSupportFormCloseBtn2)
                    {
                        close();
                    }
                    break;
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }
    }
}
