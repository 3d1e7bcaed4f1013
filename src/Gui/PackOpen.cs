/*
 * Shows the contents of a pack item in one of two layouts, picked by how many items it holds. Show
 * chooses the small or big form by content count and keeps it in a static field. It fills the
 * title, places one PackItemWidget per known content item in a two-column grid, then stores the
 * close callback. Either the apply or the close button deactivates the form, and OnDeactivate then
 * clears the static field and runs the callback once.
 */
using System;
using Loot;
using Common;
using Logic;
using Gui;

namespace Gui
{
    public class PackOpen : Form
    {
        /// <summary>
        /// Values double as indexes into _forms; Unknown lies past the array and maps to an empty
        /// type name.
        /// </summary>
        public enum Mode
        {
            Small = 0,
            Big = 1,

            Unknown,
        };
        public delegate void OnClose();

        public const string TypeName = "PackOpen";
        private Mode _mode = Mode.Unknown;
        private static string[] _forms = new string[]
        {
            "PackOpen",
            "PackOpenBig",	
        };

        public PackOpen()
        {
            // Reset runs only for this exact type, not for subclasses.
            if (GetType() == typeof(PackOpen))
                Reset();
        }
        public PackOpen(string formName)
        {
            if (GetType() == typeof(PackOpen))
                Reset();
            // A name not found in _forms leaves the mode Unknown.
            for (int i = 0; i < _forms.Length; ++i)
            {
                if (_forms[i] == formName)
                {
                    _mode = (Mode)i;
                    break;
                }
            }
        }

        public override string GetTypeName()
        {
            return GetTypeName(_mode);
        }
        public static string GetTypeName(Mode mode)
        {
            if (mode == Mode.Unknown)
                return String.Empty;

            return _forms[(int)mode];
        }
        public static bool isSupportedForm(string formName)
        {
            for (int i = 0; i < _forms.Length; ++i)
            {
                if (_forms[i] == formName)
                {
                    return true;
                }
            }
            return false;
        }

        public override Widget Copy(Widget theWidget)
        {
            // This type adds nothing to copy beyond what the base copies.
            base.Copy(theWidget);
            PackOpen t = theWidget as PackOpen;
            if (t != null)
            {
            }
            return this;
        }
        public override void Reset()
        {
            // The title binding is cleared before the base reset.
            mTitleWidget = null;
            base.Reset();
        }
        public override Widget Clone()
        {
            return (new PackOpen()).Copy(this);
        }

        //
        // "Static" stuff
        //

        private static PackOpen mForm;

        [BindWidget("items")]
        protected Widget mItems;
        [BindWidget("title")]
        protected RichTextWidget mTitleWidget;
        [BindWidget("btnApply")]
        protected ButtonWidget mBtnApply;
        [BindWidget("globalCloseBtn")]
        protected ButtonWidget mBtnClose;

        public OnClose onCloseCallback = null;

        public static bool Active()
        {
            // True only when a form exists and is visible.
            return (mForm != null) && mForm.Visible;
        }

        private static void _Clear()
        {
            mForm = null;
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            _Clear();

            // Runs at most once per Show, because the callback is cleared after the call.
            if (onCloseCallback != null)
            {
                onCloseCallback();
                onCloseCallback = null;
            }
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            if (theEvent == ButtonEvent.Click)
            {
                if  (theButton == mBtnClose ||
                     theButton == mBtnApply
                    )
                {
                    Close();
                }
            }
            base.OnButtonEvent(theButton, theEvent, theParam);
        }

        public static PackOpen Show(ItemDesc itemDesc, OnClose callback)
        {
            // More than four contents selects the big layout: 5 items give Big, 4 give Small.
            Mode mode = (itemDesc.itemContents.Count > 4) ? Mode.Big : Mode.Small;
            mForm = Manager.Singleton.ActivateForm(GetTypeName(mode), true) as PackOpen;
            if (mForm != null)
            {
                if (mForm.mTitleWidget != null)
                    mForm.mTitleWidget.Format(TextManager.Singleton.GetText(itemDesc.name));

                LogicSession session = GameCore.getSession();
                if (mForm.mItems != null && session != null)
                {
                    int itemCount = itemDesc.itemContents.Count;
                    int pass = 0;
                    foreach (ItemDesc.ItemContent itm in itemDesc.itemContents)
                    {
                        ItemDesc desc = session.itemsCollection.getItemDefaults(itm.uid);
                        if (desc != null)
                        {
                            PackItemWidget packItem = new PackItemWidget();
                            // Two columns: even passes sit at x 0 and odd ones at one item width;
                            // an even pass that is also the last item is centred at half a width.
                            int x = 0;
                            if (pass % 2 == 0 && pass == itemCount-1)
                                x = packItem.Width / 2;
                            else
                                x = packItem.Width * (pass % 2);

                            // Rows are spread evenly by splitting the free height into
                            // itemHeightPairs + 1 equal gaps. Example with 3 items, item height
                            // 100 and container 500: 2 rows, free 300, gap 100. Row 0 sits at y
                            // 100, and row 1 at 200 + 100 = 300, where the third item is centred.
                            int itemHeightPairs = (itemCount + 1) / 2;
                            int yPassIndex = pass/2;
                            
                            int spacePixels = (mForm.mItems.Height - (packItem.Height * itemHeightPairs)) * (yPassIndex + 1) / (itemHeightPairs + 1);
                            int y = spacePixels + packItem.Height * yPassIndex;

                            packItem.Position = new Geom2d.Vector(x, y);
                            mForm.mItems.AddChild(packItem);
                            packItem.SetItem(desc, itm.count);

                            pass++;
                        }
                    }
                }
                
                // The state refresh and layout invalidation come after all children are added.
                mForm.UpdateState();

                mForm.onCloseCallback = callback;
                Manager.Singleton.InvalidateLayout();
            }
            return mForm;
        }
        internal static void Close()
        {
            // Deactivates the current static form; OnDeactivate then clears mForm and runs the
            // callback.
            Manager.Singleton.DeactivateForm(mForm);
        }
    }
}
