/*
 * Builds and animates a loot label that flies across an arena form. The static create method lays
 * out the icon, background and name and attaches the widget to the form. A mouse-checker HIDE
 * event moves the widget from Freeze to Linear. OnUpdate then sets up a straight path toward the
 * form's collection notifier, or toward the screen's top-right corner, and moves the widget along
 * it. Once lifeTimeLinear has passed, the widget hides its parts, removes itself from the form and
 * stops updating.
 */
using System;
using Battle1;
using BattleClientProtocol;
using UnityEngine;

namespace Gui
{
    public class ArenaFlyLootWidget : JointWidget
    {
        public const string TypeName = "ArenaFlyLootWidget";

        public enum Stage
        {
            Parabolic = 0,
            Freeze,
            Linear
        }

        public Stage stage { get; set; }
        public float lifeTimeLinear { get; set; }
        public BattleLootInfo.Item lootItem { get; set; }
        public bool needNotifyWorkshop { get; set; }

        [Widget.BindWidget("icon")]
        protected ImageWidget _icon = null;
        [Widget.BindWidget("name")]
        protected RichTextWidget _name = null;
        [Widget.BindWidget("back")]
        protected ImageWidget _back = null;
        [Widget.BindWidget("mouse_checker")]
        protected HintAreaWidget _mouseChecker = null;

        public ArenaFlyLootWidget() 
        {
            // Reset runs only when the exact type is ArenaFlyLootWidget, not for derived classes.
            if (GetType() == typeof(ArenaFlyLootWidget))
            {
                Reset();
            }

            stage = Stage.Parabolic;
        }

        /// <summary>
        /// Linear-flight state. OnUpdate sets it once when the stage becomes Linear, and _isStoped
        /// blocks all later updates.
        /// </summary>
        private bool _isStartedLinear = false;
        private Vector2 _linearDir = new Vector2();
        private float _elapsedLinearTime = float.Epsilon;
        private float _linearLen = float.Epsilon;
        private Vector2 _linearStartPos = new Vector2();
        private ArenaForm _parentForm = null;
        private bool _isStoped = false;

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            // The handler is added here and removed in OnRemovedFromParent, so it stays subscribed
            // only while the widget has a parent.
            _mouseChecker.Listener += onMouseEnter;
        }

        public override void OnRemovedFromParent()
        {
            base.OnRemovedFromParent();

            if (_mouseChecker != null)
            {
                _mouseChecker.Listener -= onMouseEnter;
            }
        }

        public static ArenaFlyLootWidget create(BattleLootInfo.Item item, ArenaForm form)
        {
            ArenaFlyLootWidget widget = null;
            // Returns null when either the form or the item is null.
            if (form != null && item != null)
            {
                string defaultIconName = null;
                string defaultName = null;
                FlyLootManager.getLootItemData(item.id, out defaultIconName, out defaultName);

                widget = new ArenaFlyLootWidget();
                // The widget is added to the form before its bound child widgets are used, and the
                // form is kept for later removal.
                form.AddChild(widget);

                widget._icon.ImageId = defaultIconName;
                RichTextWidget name = widget._name;
                // A count above one formats the name through a template with the count; otherwise
                // the name is used as a text id.
                if (item.count > 1)
                {
                    name.Text = Common.TextManager.Singleton.ParseAndFormat("ArenaFlyLoot_WarpointsTemplate", 
                        defaultName, item.count);
                }
                else
                {
                    name.TextId = defaultName;
                }
                name.Size = name.GetActualSize();
                ImageWidget back = widget._back;
                // The background sits centered on top with the name centered below. For example, a
                // name 120 wide and 20 high with an 80x80 background gives a 120x100 widget, the
                // background at (20,0) and the name at (0,80).
                int width = Math.Max(name.Width, back.Width);
                int height = back.Height + name.Height;
                widget.Size = new Geom2d.Size(width, height);

                back.Position = new Geom2d.Vector(width / 2 - back.Width / 2, 0);
                name.Position = new Geom2d.Vector(width / 2 - name.Width / 2, back.Height);
                widget._parentForm = form;
            }
            return widget;
        }

        public void onMouseEnter(HintAreaWidget theWidget, HintAreaEvent theEvent, object theParam1, object theParam2, object theParam3)
        {
            if (theWidget == _mouseChecker)
            {
                // Only a HIDE event during Freeze starts the flight; Parabolic and Linear are left
                // unchanged.
                if (theEvent == HintAreaEvent.HIDE)
                {
                    if (this.stage == Stage.Freeze)
                    {
                        this.stage = Stage.Linear;
                    }
                }
            }
        }

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);

            if (_isStoped)
            {
                return;
            }

            if (_isStartedLinear)
            {
                _elapsedLinearTime += theDelta;
                // Past the lifetime, the widget hides its parts, leaves the form and sets
                // _isStoped, so this branch does not run again.
                if (_elapsedLinearTime > lifeTimeLinear)
                {
                    if (_back != null)
                    {
                        _back.Visible = false;
                    }
                    if (_icon != null)
                    {
                        _icon.Visible = false;
                    }
                    if (_name != null)
                    {
                        _name.Visible = false;
                    }

                    if (_parentForm != null)
                    {
                        _parentForm.RemoveChild(this);
                    }

                    _isStartedLinear = false;
                    _isStoped = true;
                }

                // Linear interpolation: if the path is 200 long, lifeTimeLinear is 0.5 and 0.25
                // has elapsed, the widget sits 100 units from the start along _linearDir.
                float dirOffset = _elapsedLinearTime / this.lifeTimeLinear * _linearLen;
                Vector2 pos = _linearDir * dirOffset + _linearStartPos;
                Position = new Geom2d.Vector(Convert.ToInt32(pos.x), Convert.ToInt32(pos.y));
            }
            else
            {
                // Only the Linear stage does anything here. It runs once, because setting
                // _isStartedLinear sends later frames to the branch above.
                switch(this.stage)
                {
                    case Stage.Linear:
                        {
                            _name.Visible = false;
                            _isStartedLinear = true;
                            // The path starts at the widget's current position and points at the
                            // finish position. The name is hidden for the flight.
                            _linearStartPos = new Vector2(Position.X, Position.Y);
                            Vector2 finishPos = this._getLinearFinishPos();
                            var dir = finishPos - _linearStartPos;
                            _linearLen = dir.magnitude;
                            _linearDir = dir.normalized;
                            _elapsedLinearTime = float.Epsilon;
                            
                            if (needNotifyWorkshop)
                            {
                                WorkshopNotifierWidget.Notify(lootItem, true, null);
                            }
                            
                            break;
                        }
                }
            }
        }

       private Vector2 _getLinearFinishPos()
        {
            Vector2 result = new Vector2();
            // The target is the top-left point of the collection notifier's parent world
            // rectangle. Without it, the target is the top-right corner of the scaled screen.
            if (_parentForm != null && _parentForm.collectionNotifier != null &&
                _parentForm.collectionNotifier.Parent != null)
            {
                result = _parentForm.collectionNotifier.Parent.WorldRect.Pt01;
            }
            else
            {
                result.x = Gui.Manager.Singleton.ScaledSize.width;
                result.y = 0;
            }
            
            return result;
        }
    }
}
