/*
 * Icon widget that bobs vertically around a remembered start position, showing an item or army
 * unit picture. Setting the position in any way records a new start point. OnUpdate writes
 * base.Position directly, so the bobbing offset never becomes the start point. The period and
 * amplitude settings are copied by Copy and set back to 1 by Reset.
 */
using System;

using Logic;
using Loot;
using UnityEngine;
using SharedTypes;

namespace Gui
{
    public class NewItemInfoWidget : CustomWidget
    {
        public new const string TypeName = "NewItemInfoWidget";

        #region Widget bindings

        [Widget.BindWidget("icon")]
        protected ImageWidget _iconImage = null;

        #endregion

        #region Private members

        /// <summary>
        /// Seconds into the current bobbing period.
        /// </summary>
        private float _time = 0;
        private const string _resAvatarFolder = "textures/units_avatars/"; 

        /// <summary>
        /// The point the icon bobs around, updated by every position setter.
        /// </summary>
        private Geom2d.Vector _startPosition = Geom2d.Vector.Empty;

        #endregion

        #region Protected members

        [Widget.BindAttribute("period")]
        protected float _period = 1;
        [Widget.BindAttribute("amplitude"), ]
        protected float _amplitude = 1;

        #endregion

        public NewItemInfoWidget()
        {
            if (GetType() == typeof(NewItemInfoWidget))
                Reset();
        }

        #region Properties

        /// <summary>
        /// This and the Position, X and Y overrides record the new origin before moving, so later
        /// bobbing centres on it.
        /// </summary>
        public override Geom2d.Rect Rect
        {
            get
            {
                return base.Rect;
            }
            set
            {
                _startPosition = value.Position;
                base.Rect = value;
            }
        }

        public override Geom2d.Vector Position
        {
            get
            {
                return base.Position;
            }
            set
            {
                _startPosition = value;
                base.Position = value;
            }
        }

        public override int X
        {
            set
            {
                _startPosition.X = value;
                base.X = value;
            }
			
            get
            {
                return base.X;
            }
        }

        public override int Y
        {
            set
            {
                _startPosition.Y = value;
                base.Y = value;
            }
			
            get
            {
                return base.Y;
            }
        }

        #endregion

        #region NewsWidget protocol

        #region TypeName

        public override string GetTypeName()
        {
            return TypeName;
        }

        #endregion

        #region AddWidget protocol

        public override Widget Copy(Widget widget)
        {
            // Only the base state and the two bobbing settings are copied. The start position and
            // elapsed time are not.
            base.Copy(widget);

            var copyWidget = widget as NewItemInfoWidget;

            if (copyWidget != null)
            {
                _period = copyWidget._period;
                _amplitude = copyWidget._amplitude;
            }

            return this;
        }

        public override void Reset()
        {
            base.Reset();
            _startPosition = Geom2d.Vector.Empty;
            _period = 1;
            _amplitude = 1;
        }

        public override Widget Clone()
        {
            return new NewItemInfoWidget().Copy(this);
        }

        #endregion

        #endregion

        #region Widget methods

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            // The position at attach time becomes the centre of the bobbing.
            _startPosition = Position;
        }

        public override void OnUpdate(float delta)
        {
            // When hidden or with zero amplitude, the animation pauses and the icon stays at its
            // last offset.
            if (!WorldVisible || _amplitude == 0)
                return;

            _time += delta;
            // Wraps the time into one period. For example, with period 1 a time of 2.3 becomes
            // 0.3.
            if (_time > _period)
                _time -= (int)(_time/_period) * _period;

            // The vertical offset is minus the whole part of amplitude times a sine of the phase.
            // For example, amplitude 10, period 1 and time 0.25 give sin 1 and an offset of -10.
            base.Position = _startPosition + new Geom2d.Vector(0, -(int)(_amplitude * Mathf.Sin(2 * Mathf.PI * _time / _period)));
        }

        #endregion

        #region Public methods

        public void setItem(ItemDesc item)
        {
            if (item == null)
                return;

            // The path is "textures/" plus the icon text before its first dot, so
            // "items/sword.png" becomes "textures/items/sword". An icon with no dot gives just
            // "textures/".
            _iconImage.ImageId = string.Format("textures/{0}", 
                item.icon.Substring(0, Math.Max(item.icon.IndexOf("."), 0)));
        }

        public void setItem(uint itemId)
        {
            LogicSession logic = GameCore.getSession();
            if (logic == null)
                return;

            // Looks up the item's defaults by id. If no session exists, nothing changes.
            setItem(logic.itemsCollection.getItemDefaults(itemId));
        }

        internal void setUnit(DataStructs.ArmyUnit armyUnit)
        {
            if (_iconImage == null)
                return;

            // A null unit hides the icon. Otherwise the image path is the avatar folder plus the
            // unit's icon.
            _iconImage.Visible = armyUnit != null;
            if (armyUnit != null)
            {
                _iconImage.ImageId = _resAvatarFolder + armyUnit.icon;
            }
        }

        #endregion
    } // class NewItemInfoWidget

} // namespace Gui
