/*
 * A button whose visible content is a horizontal sizer holding an optional inner widget, which the
 * widget factory creates by name from the internal_widget attribute. The sizer is nudged by the
 * press offset on entering and leaving the pressed state, so the content appears pressed.
 */
using System;

using UnityEngine;

namespace Gui
{
    public class ButtonComplexWidget : ButtonWidget
    {
        public const string TypeName = "button_complex";


        public ButtonComplexWidget()
        {
            if (this.GetType() == typeof(ButtonComplexWidget))
                Reset();

            // The sizer is added once, here, so it exists before any internal_widget value is
            // applied.
            AddChild(_contentSizer);
        }


        public SizerWidget contentSizer
        {
            get { return _contentSizer; }
        }

        [Widget.BindAttribute("internal_widget")]
        public string internalWidgetName
        {
            get { return _internalWidgetName; }
            set
            {
                // Assigning the same name again does nothing; a new non-empty name creates a
                // widget through the factory and adds it to the sizer.
                if (_internalWidgetName != value)
                {
                    _internalWidgetName = value;
                    if (false == string.IsNullOrEmpty(_internalWidgetName))
                    {
                        _internalWidget = Factory.Singleton.CreateWidget(_internalWidgetName);
                        if (null != _internalWidget)
                        {
                            _contentSizer.AddChild(_internalWidget).SetFlexible(false);
                        }
                    }
                }
            }
        }

        public Widget internalWidget
        {
            get { return _internalWidget; }
        }


        public override string GetTypeName()
        {
            return TypeName;
        }

        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);

            var complexWidget = theWidget as ButtonComplexWidget;
            if (null != complexWidget)
            {
                // Copying goes through the setter, so the copy gets its own newly created inner
                // widget rather than sharing one.
                internalWidgetName = complexWidget.internalWidgetName;
            }

            return this;
        }


        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            if (_internalWidget != null)
            {
                _contentSizer.setClipRecursive(Clip);
            }
        }

        public override void OnUpdateState()
        {
            ButtonState buttonState = GetState();
            // The offset is added only on a change into Pressed and removed only on a change out
            // of it, so the content moves once per press and returns to its place afterwards.
            if (ButtonState.Pressed == buttonState && mState != ButtonState.Pressed)
            {
                _contentSizer.X += mPressOffset.x;
                _contentSizer.Y += mPressOffset.y;
            }
            if (ButtonState.Pressed != buttonState && mState == ButtonState.Pressed)
            {
                _contentSizer.X -= mPressOffset.x;
                _contentSizer.Y -= mPressOffset.y;
            }

            // Stops the content from taking mouse input itself.
            _contentSizer.setMouseVisibleRecursive(false);
            base.OnUpdateState();
        }

        internal void setSizeByContent()
        {
            this.Size = _contentSizer.Size;
            // Extra height equal to the press offset leaves room for the shifted content. Example:
            // 100x30 content with offset (2,3) gives a button of 100x33.
            this.Height += mPressOffset.Y;
        }

        private SizerWidget _contentSizer = new SizerWidget(SizerWidget.Type.Horizontal);
        private Widget _internalWidget;
        private string _internalWidgetName = string.Empty;
    }
}
