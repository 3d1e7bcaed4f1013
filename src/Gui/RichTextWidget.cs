using System;
using System.Collections.Generic;
using UnityEngine;
using Common;
using Geom2d;
using Graphics;
using Rect = Geom2d.Rect;
using Font = Graphics.Font;

namespace Gui
{
    /// <summary>
    /// Localised label. The text comes from a TextManager key (TextId), formatted with the last
    /// Format arguments and the Context, or is a literal (Text). It is laid out by FormattedText
    /// inside the widget rect less TextIndent into mLocalSequence, in local coordinates, which
    /// OnUpdateSequence moves to the world position.
    /// </summary>
    public class RichTextWidget : AnchorWidget
    {
        public new const string TypeName = "richtext";

        protected string mFontId = string.Empty;
        protected string mTextId = string.Empty;
        protected FormattedText mText = new FormattedText();
        protected RectIndent mTextIndent = RectIndent.Empty;
        protected Color mTextOverlayColor = Color.white;
        protected ContextKeyResolver mContext;
        protected object[] mFormatArgs;
        protected string mTemplate = string.Empty;
        protected bool mFormatted;
        protected List<ImageRect> mLocalSequence = new List<ImageRect>();

        public RichTextWidget()
        {
            if (this.GetType() == typeof(RichTextWidget))
                Reset();
        }

        #region Properties

        [Widget.Bind("font")]
        public string FontId
        {
            get { return mFontId; }
            set
            {
                mFontId = value ?? string.Empty;
                mText.DefaultFont = ResourceManager.Singleton.GetFont(mFontId);
                InvalidateText();
            }
        }

        public Font Font
        {
            get { return mText.DefaultFont; }
            set
            {
                mText.DefaultFont = value;
                InvalidateText();
            }
        }

        /// <summary>
        /// Text key. Setting it drops the arguments of an earlier Format and shows the key's text
        /// parsed with the current Context.
        /// </summary>
        [Widget.Bind("text")]
        public string TextId
        {
            get { return mTextId; }
            set
            {
                mTextId = value ?? string.Empty;
                mFormatArgs = null;
                mFormatted = true;
                mTemplate = TextManager.Singleton.GetText(mTextId);
                UpdateText();
            }
        }

        /// <summary>
        /// The shown text. Setting it forgets the text key and shows the string with its insets
        /// formatted (its "{key}" insets by the Context, or by its form's values).
        /// </summary>
        public string Text
        {
            get { FormatPending(); return mText.ToString(); }
            set
            {
                mTextId = string.Empty;
                mFormatArgs = null;
                mFormatted = true;
                mTemplate = value ?? string.Empty;
                UpdateText();
            }
        }

        /// <summary>
        /// Resolver of "{key}" insets; a new one takes effect on the next Format or InvalidateText.
        /// </summary>
        public ContextKeyResolver Context
        {
            get { return mContext; }
            set { mContext = value; }
        }

        [Widget.Bind("text_color")]
        public Color TextColor
        {
            get { return mText.DefaultColor; }
            set
            {
                if (mText.DefaultColor != value)
                {
                    mText.DefaultColor = value;
                    InvalidateText();
                }
            }
        }

        /// <summary>
        /// Each channel of the laid out text is limited to this colour and its alpha replaced by
        /// this alpha; white leaves the text as it is.
        /// </summary>
        public Color TextOverlayColor
        {
            get { return mTextOverlayColor; }
            set
            {
                if (mTextOverlayColor != value)
                {
                    mTextOverlayColor = value;
                    Invalidate();
                }
            }
        }

        [Widget.Bind("text_horz_align")]
        public HorzAlign TextHorzAlign
        {
            get { return mText.HAlign; }
            set
            {
                if (mText.HAlign != value)
                {
                    mText.HAlign = value;
                    InvalidateText();
                }
            }
        }

        [Widget.Bind("text_vert_align")]
        public VertAlign TextVertAlign
        {
            get { return mText.VAlign; }
            set
            {
                if (mText.VAlign != value)
                {
                    mText.VAlign = value;
                    InvalidateText();
                }
            }
        }

        [Widget.Bind("text_indent")]
        public RectIndent TextIndent
        {
            get { return mTextIndent; }
            set
            {
                if (mTextIndent != value)
                {
                    mTextIndent = value;
                    InvalidateText();
                }
            }
        }

        [Widget.Bind("wordwrap")]
        public bool WordWrap
        {
            get { return mText.WordWrap; }
            set
            {
                if (mText.WordWrap != value)
                {
                    mText.WordWrap = value;
                    InvalidateText();
                }
            }
        }

        [Widget.Bind("line_spacing")]
        public int LineSpacing
        {
            get { return mText.DefaultLineSpacing; }
            set
            {
                if (mText.DefaultLineSpacing != value)
                {
                    mText.DefaultLineSpacing = value;
                    InvalidateText();
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Formats the text key (or, with no key, the literal text) with theArgs for "[?]" and
        /// "[$]" insets and the Context for "{key}" insets. The arguments are kept for later
        /// InvalidateText calls.
        /// </summary>
        public void Format(params object[] theArgs)
        {
            mFormatArgs = theArgs;
            mFormatted = true;
            UpdateText();
        }

        /// <summary>
        /// Formats the text again (a changed Context shows its new values) and lays it out on the
        /// next state update.
        /// </summary>
        public void InvalidateText()
        {
            if (mFormatted)
                UpdateText();
            else
                Invalidate();
        }

        /// <summary>
        /// Fetches the text of the key, the fonts and images of the text again, for a changed
        /// language or reloaded resources.
        /// </summary>
        public void InvalidateTextHardcore()
        {
            if (!string.IsNullOrEmpty(mTextId))
                mTemplate = TextManager.Singleton.GetText(mTextId);
            if (!string.IsNullOrEmpty(mFontId))
                mText.DefaultFont = ResourceManager.Singleton.GetFont(mFontId);
            mText.Rebuild();
            InvalidateText();
        }

        /// <summary>
        /// Size of the laid out text at the current width less the text indent.
        /// </summary>
        public Size GetTextSize()
        {
            mText.Width = Width - mTextIndent.Left - mTextIndent.Right;
            return mText.GetTextSize();
        }

        /// <summary>
        /// Size the widget needs to show its text when lines are wrapped at optimalLineWidth
        /// (text indent included).
        /// </summary>
        public virtual Size GetActualSize(int optimalLineWidth)
        {
            FormatPending();
            mText.Width = optimalLineWidth - mTextIndent.Left - mTextIndent.Right;
            Size aSize = mText.GetTextSize();
            mText.Width = Width - mTextIndent.Left - mTextIndent.Right;
            return new Size(aSize.Width + mTextIndent.Left + mTextIndent.Right, aSize.Height + mTextIndent.Top + mTextIndent.Bottom);
        }

        // Its form's "{key}" values, once it is on a form: formatted when it is next measured or laid out, after the form
        // has taken its data.
        public override void OnAddedToForm()
        {
            base.OnAddedToForm();
            mFormContextPending = mContext == null && mFormatted && !string.IsNullOrEmpty(mTemplate) && mTemplate.IndexOf('{') >= 0;
            if (mFormContextPending)
                Invalidate();
        }

        protected bool mFormContextPending;

        void FormatPending()
        {
            if (mFormContextPending)
                UpdateText();
        }

        public override Size GetActualSize()
        {
            return GetActualSize(Width);
        }

        protected void UpdateText()
        {
            mFormContextPending = false;
            string aText = mTemplate;
            if (mFormatted && !string.IsNullOrEmpty(aText))
            {
                Stack<string> aIgnores = new Stack<string>();
                if (!string.IsNullOrEmpty(mTextId))
                    aIgnores.Push(mTextId);
                int aArgIndex = 0;
                // Without a context of its own, a text's "{key}" insets are its form's (Form.OnContextParam).
                ContextKeyResolver aContext = mContext ?? (form != null ? new ContextKeyResolver(form.OnContextParam) : null);
                aText = TextManager.Singleton.ParseAndFormat(aText, aIgnores, mFormatArgs, ref aArgIndex, aContext);
            }
            mText.SetText(aText);
            Invalidate();
        }

        #endregion

        #region IWidget implementation

        public override string GetTypeName() { return TypeName; }

        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);

            RichTextWidget aText = theWidget as RichTextWidget;
            if (aText != null)
            {
                mFontId = aText.mFontId;
                mTextId = aText.mTextId;
                mTemplate = aText.mTemplate;
                mFormatted = aText.mFormatted;
                mFormatArgs = aText.mFormatArgs;
                mContext = aText.mContext;
                mText.Clone(aText.mText);
                mTextIndent = aText.mTextIndent;
                mTextOverlayColor = aText.mTextOverlayColor;
            }
            return this;
        }

        public override void Reset()
        {
            base.Reset();

            mFontId = string.Empty;
            mTextId = string.Empty;
            mTemplate = string.Empty;
            mFormatted = false;
            mFormatArgs = null;
            mContext = null;
            mText.Clear();
            mTextIndent = RectIndent.Empty;
            mTextOverlayColor = Color.white;
            mLocalSequence.Clear();
        }

        public override Widget Clone()
        {
            return new RichTextWidget().Copy(this);
        }

        #endregion

        #region IWidgetEventHandler implementation

        /// <summary>
        /// Lays the text out after the rect is settled by the base update.
        /// </summary>
        public override void OnUpdateState()
        {
            base.OnUpdateState();
            FormatPending();

            mLocalSequence.Clear();
            if (mText.Length > mLocalSequence.Capacity)
                mLocalSequence.Capacity = mText.Length;
            mText.PushToSequence(mLocalSequence, LocalRect - mTextIndent);
            if (mTextOverlayColor != Color.white)
                Sequencer.OverlayColor(mLocalSequence, mTextOverlayColor);
        }

        public override void OnUpdateSequence()
        {
            if (mLocalSequence.Count > mSequence.Capacity)
                mSequence.Capacity = mLocalSequence.Count;
            Sequencer.Push(mSequence, mLocalSequence, mWorldPosition);

            base.OnUpdateSequence();
        }

        #endregion
    }
}
