/*
 * Shows queued text messages as a stack of rich-text lines. Each line fades in, and once the top
 * line has shown for the view time it fades out while every line slides up by its height. The top
 * line is then removed, and the next waiting message gets a widget. setText queues text but
 * creates widgets only for the first visibleItems+1 messages. CalcPosition runs from OnUpdate each
 * frame, and once with zero delta when the widget is added to a parent; it advances the timer, the
 * slide and each line's alpha. A linked container drops its first entry as each slide starts, and
 * freezing or an empty queue stops all motion.
 */
using System.Collections.Generic;

using UnityEngine;


namespace Gui
{
    public class MessageInformerWidget : CustomWidget
    {
        public new const string TypeName = "message_informer";

        /// <summary>
        /// Number of lines shown at full alpha. One extra line below them also gets a widget, but
        /// stays transparent until a slide begins.
        /// </summary>
        [Widget.BindAttribute("visible_items")]
        protected int mVisibleItems = 3;
        [Widget.BindAttribute("view_time")]
        protected float mViewTime = 3f;
        /// <summary>
        /// Seconds a line takes to go from transparent to full alpha.
        /// </summary>
        [Widget.BindAttribute("uncloacking_time")]
        protected float mUncloackingTime = 1f;
        /// <summary>
        /// When true, a slide moves slide_speed pixels per second over the top line's height. When
        /// false, every slide lasts slide_time seconds.
        /// </summary>
        [Widget.BindAttribute("slide_constant_speed")]
        protected bool mSlideConstantSpeed = true;
        [Widget.BindAttribute("slide_speed")]
        protected float mSlideSpeed = 18f;
        [Widget.BindAttribute("slide_time")]
        protected float mSlideTime = 1f;
        /// <summary>
        /// Upper alpha for every line; both the fade-in and the fade-out scale from this value.
        /// </summary>
        protected float mBaseAlpha = 1f;

        /// <summary>
        /// _messages holds every queued text, including those still without widgets, while
        /// _lineInfo holds only the created widgets in the same order, so index 0 of both is the
        /// top line.
        /// </summary>
        List<string> _messages = new List<string>();
        List<MessageLineInfo> _lineInfo = new List<MessageLineInfo>();
        bool _isEmpty = true;
        Common.MessageInformerContainer _msgContainer = null;
        bool _isFreeze = false;
        /// <summary>
        /// _slideProgress is the fraction (0 to 1) of the top line's height already scrolled away.
        /// _waitTime is the number of seconds since the current top line started its view time.
        /// </summary>
        float _slideProgress = 0f;
        float _waitTime = 0f;
        /// <summary>
        /// Height of the top line, captured while it slides. Every line is offset by this value,
        /// not by its own height.
        /// </summary>
        int _textHeight = 0;

        public MessageInformerWidget()
        {
            // Reset runs here only when the object is exactly this type, not a subclass.
            if (GetType() == typeof(MessageInformerWidget))
                Reset();
        }

        public int visibleItems
        {
            get { return mVisibleItems; }
            set { mVisibleItems = value; }
        }

        public float viewTime
        {
            get { return mViewTime; }
            set { mViewTime = value; }
        }

        public float uncloackingTime
        {
            get { return mUncloackingTime; }
            set { mUncloackingTime = value; }
        }

        public bool slideConstantSpeed
        {
            get { return mSlideConstantSpeed; }
            set { mSlideConstantSpeed = value; }
        }

        public float slideSpeed
        {
            get { return mSlideSpeed; }
            set { mSlideSpeed = value; }
        }

        public float slideTime
        {
            get { return mSlideTime; }
            set { mSlideTime = value; }
        }

        public float setBaseAlpha
        {
            get { return mBaseAlpha; }
            set { mBaseAlpha = value; }
        }

        public bool isFreeze
        {
            set {_isFreeze = value;  }
            get { return _isFreeze; }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            // A zero delta places the existing lines without advancing any timer.
            CalcPosition(0);
        }

        public void initMessages(Common.MessageInformerContainer container)
        {
            _msgContainer = container;
            // The container gets this informer before its current lines are fed through setText,
            // which applies the normal widget cap.
            _msgContainer.setInformer(this);
            foreach (string line in _msgContainer.getContent())
                setText(line);
        }

        public void setText(string text)
        {
            _messages.Add(text);
            _isEmpty = false;

            // Example with visibleItems 3: the first four messages get widgets, and the fifth and
            // later ones wait in _messages until a completed slide frees a slot.
            if (_messages.Count > visibleItems + 1)
                return;
            _setTextWidget(text);
        }

        private void _setTextWidget(string text)
        {
            // Each line spans the informer's full width, is centred, and is sized to its own text
            // height. It starts fully transparent, so only CalcPosition makes it appear.
            RichTextWidget textWidget = new RichTextWidget();
            textWidget.Width = Width;
            textWidget.FontId = string.Empty;
            textWidget.TextHorzAlign = Graphics.HorzAlign.center;
            textWidget.TextVertAlign = Graphics.VertAlign.center;
            textWidget.Text = text;
            textWidget.Height = textWidget.GetActualSize().height;

            Color textColor = Color.white;
            textColor.a = 0f;
            textWidget.TextOverlayColor = textColor;
            this.AddChild(textWidget);

            MessageLineInfo widgetInfo = new MessageLineInfo(textWidget, textWidget.Height, 0f);
            _lineInfo.Add(widgetInfo);
        }

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);
            CalcPosition(theDelta);
        }

        private void CalcPosition(float theDelta)
        {
            if (_isEmpty || _isFreeze)
                return;

            float oldSlide = _slideProgress;
            _waitTime += theDelta;
            // The slide fraction grows from the time past viewTime. At constant speed 18 px/s with
            // a 36-pixel top line, 1 s past gives 0.5. Otherwise 1 s past with slideTime 2 also
            // gives 0.5.
            if (_waitTime >= mViewTime)
            {
                MessageLineInfo widgetInfo = _lineInfo[0];
                _textHeight = widgetInfo.textHeight;

                if (mSlideConstantSpeed)
                    _slideProgress = (_waitTime - mViewTime) * mSlideSpeed / _textHeight;
                else
                    _slideProgress = (_waitTime - mViewTime) / mSlideTime;
            }

            // The step from 0 to a positive slide happens once per slide, because _slideProgress
            // only returns to 0 when the slide completes. So the container loses exactly one entry
            // per line.
            if (oldSlide == 0 && _slideProgress > 0)
                _msgContainer.removeFirst();

            // On completion the timers reset and the top message and its widget are removed.
            // Example with visibleItems 3 and 6 queued: 5 remain with 3 widgets, so _messages[3]
            // gets the fourth widget at the bottom.
            if (_slideProgress >= 1)
            {
                _waitTime = 0f;
                _slideProgress = 0f;

                _messages.RemoveAt(0);
                MessageLineInfo widgetInfo = _lineInfo[0];
                _lineInfo.RemoveAt(0);
                RemoveChild(widgetInfo.textWidget);

                _isEmpty = _messages.Count == 0;

                if (_messages.Count >= visibleItems + 1)
                    _setTextWidget(_messages[visibleItems]);
            }

            bool slide = _slideProgress > 0;
            int textHeight = 0, yPos = 0;

            for (int i = 0; i < _lineInfo.Count; i++)
            {
                MessageLineInfo widgetInfo = _lineInfo[i];
                RichTextWidget textWidget = widgetInfo.textWidget;
                textHeight = widgetInfo.textHeight;

                // All lines shift up by the same whole number of pixels. For example, progress 0.5
                // on a 36-pixel top line moves each line up 18, with a fixed extra 1-pixel offset.
                textWidget.Y = yPos - ((int)(_slideProgress * _textHeight)) + 1;
                yPos += textHeight;

                float alpha = mBaseAlpha;
                // During a slide the top line's alpha falls linearly from base alpha to 0.
                if (i == 0 && slide)
                    alpha = (float)(alpha * (1f - _slideProgress));
                else
                {
                    // The line beyond visibleItems advances its fade-in only while a slide is
                    // running. The fade-in time is clamped so it never exceeds mUncloackingTime.
                    if (i < visibleItems || slide)
                    {
                        widgetInfo.uncloackTime += theDelta;
                        if (widgetInfo.uncloackTime > mUncloackingTime)
                            widgetInfo.uncloackTime = mUncloackingTime;
                    }
                    // For example, 0.5 s into a 1 s fade-in gives half the base alpha.
                    alpha = alpha * widgetInfo.uncloackTime  / mUncloackingTime;
                }
                Color textColor = Color.white;
                textColor.a = alpha;

                widgetInfo.textWidget.TextOverlayColor = textColor;
            }
        }

        /// <summary>
        /// Pairs a line widget with its height at creation and the seconds of fade-in accumulated
        /// so far. Only the fade-in time changes after construction.
        /// </summary>
        public class MessageLineInfo
        {
            public MessageLineInfo(RichTextWidget textWidget, int textHeight, float uncloackTime)
            {
                this.textWidget = textWidget;
                this.textHeight = textHeight;
                this.uncloackTime = uncloackTime;
            }
            public RichTextWidget textWidget {get; private set;}
            public int textHeight {get; private set;}
            public float uncloackTime { get; set; }
        }
    }
}
