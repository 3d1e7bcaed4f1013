/*
 * A form that lists the items of a Steam DLC in a two-column grid and runs a given action on any
 * button click, or closes itself if there is none. show activates the form, stores the description
 * and action, and fills the panel; each item widget fills its own texts once added to the panel.
 * SteamDlcTask opens the form when the session is free and the static isActivated flag shows no
 * such form is open. The action it passes removes the task and so closes the form.
 */
using Common.Logger;
using Geom2d;
using Logic;
using SharedTypes;
using System;
using System.Linq;

namespace Gui
{
    using Common;

    using ItemDecl = Loot.ItemDecl;

    public class SteamDlcForm : Form
    {
        public const string TypeName = "SteamDlcForm";

        static readonly Logger _log = Common.Logger.Logger.get(typeof(SteamDlcForm));

        /// <summary>
        /// Runs on any button click in place of closing.
        /// </summary>
        protected Action _action;

        [BindWidget("panel")]
        protected PanelWidget _panel;

        private SteamDlc.DlcDescription _description;

        /// <summary>
        /// Static, so it shows whether any instance of this form is active; SteamDlcTask reads it.
        /// </summary>
        public static bool isActivated { get; private set; }

        /// <summary>
        /// Reset runs only for exactly this class.
        /// </summary>
        public SteamDlcForm()
        {
            if (GetType() == typeof(SteamDlcForm))
            {
                Reset();
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        /// <summary>
        /// Every click on any button is handled the same way.
        /// </summary>
        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);

            if (theEvent == ButtonEvent.Click)
            {
                if (_action != null)
                {
                    _action();
                }
                else
                {
                    close();
                }
            }
        }

        /// <summary>
        /// Activation is async and may not return a SteamDlcForm; in that case nothing is
        /// initialised and null is returned. Description and action must be set before _init.
        /// </summary>
        public static SteamDlcForm show(SteamDlc.DlcDescription description, Action action)
        {
            SteamDlcForm dlg = Manager.Singleton.ActivateForm(TypeName, /* async */ true) as SteamDlcForm;

            if (dlg != null)
            {
                dlg._description = description;
                dlg._action = action;
                dlg._init();
            }

            return dlg;
        }

        public void close()
        {
            Manager.Singleton.DeactivateForm(GetTypeName());
        }

        protected void _init()
        {
            if (_description == null)
            {
                _log.Error("SteamDlcForm init: description is null");
                return;
            }

            foreach (SteamDlc.DlcDescription.Item item in _description.items)
            {
                _addItem(item);
            }
        }

        /// <summary>
        /// The item index fills two columns row by row: n = 3 gives x = 1 and y = 1, and the
        /// spacing comes from the new widget's own size.
        /// </summary>
        private void _addItem(SteamDlc.DlcDescription.Item itemInfo)
        {
            int x = _panel.ChildCount % 2;
            int y = _panel.ChildCount >> 1;

            SteamDlcItemWidget widget = _panel.AddChild(new SteamDlcItemWidget(itemInfo));
            widget.Position = new Vector(widget.Width * x, widget.Height * y);
        }

        public override void OnActivate()
        {
            base.OnActivate();
            isActivated = true;
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            isActivated = false;
        }

        #region widget

        public class SteamDlcItemWidget : CustomWidget
        {
            public const string TypeName = "SteamDlcItem";

            [BindWidget("image")]
            protected ImageWidget _image;

            [BindWidget("count")]
            protected RichTextWidget _count;

            [BindWidget("content")]
            protected RichTextWidget _content;

            protected SteamDlc.DlcDescription.Item _itemInfo;

            public SteamDlcItemWidget()
            {
                if (this.GetType() == typeof(SteamDlcItemWidget))
                {
                    Reset();
                }
            }

            /// <summary>
            /// _itemInfo is set after Reset and read only once the widget is added to a parent.
            /// </summary>
            public SteamDlcItemWidget(SteamDlc.DlcDescription.Item itemInfo)
            {
                if (this.GetType() == typeof(SteamDlcItemWidget))
                {
                    Reset();
                }
                this._itemInfo = itemInfo;
            }

            public override string GetTypeName()
            {
                return TypeName;
            }

            /// <summary>
            /// Texts are filled here, after the widget is in the panel, not in the constructor.
            /// </summary>
            public override void OnAddedToParent()
            {
                base.OnAddedToParent();
                _init();
            }

            private void _init()
            {
                if (_itemInfo == null)
                {
                    return;
                }

                // Counts of 0 or 1 show no number.
                _count.Format(_itemInfo.count <= 1 ? string.Empty : _itemInfo.count.ToString());

                Loot.ItemDesc desc = null;
                // Items missing from the item table keep their default name and image.
                if (GameCore.getSession().itemsCollection.dictItemDefaults.TryGetValue(_itemInfo.id, out desc))
                {
                    _content.Format(desc.name);
                    _image.ImageId = string.Format("textures/{0}", desc.icon.Substring(0, Math.Max(desc.icon.IndexOf(".") ,0)));
                }
            }
        }

        #endregion
        public class SteamDlcTask : CommonTask
        {
            private SteamDlc.DlcDescription _description;
            private SteamDlcForm _form;

            public SteamDlcTask(SteamDlc.DlcDescription description)
            {
                _description = description;
            }

            /// <summary>
            /// Static, so every SteamDlcTask shares one executing flag.
            /// </summary>
            protected static bool _executing { get; set; }

            public override bool isExecuting
            {
                get { return _executing; }
                set { _executing = value; }
            }

            /// <summary>
            /// Declines while a battle is starting, while a task blocking scene loads runs, or
            /// while a SteamDlcForm is already active.
            /// </summary>
            public override bool canHandle()
            {
                if (!base.canHandle())
                {
                    return false;
                }

                if (GameCore.getSession().waitingForStartBattle)
                {
                    return false;
                }

                if (GameCore.getSession().hasExecutingTask(LogicTask.BLOCK_LOAD_SCENE))
                {
                    return false;
                }

                if (isActivated)
                {
                    return false;
                }

                return true;
            }

            public override bool handleTask()
            {
                if (base.handleTask())
                {
                    return true;
                }

                // The form's click action removes this task, and removeTask closes the form.
                this._form = SteamDlcForm.show(_description, () => { removeTask(); });
                return false;
            }

            /// <summary>
            /// _form is set only by handleTask.
            /// </summary>
            public override void removeTask()
            {
                this._form.close();
                base.removeTask();
            }
        }
    }
}
