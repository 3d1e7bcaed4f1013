/*
 * Value types that describe formatting while markup is laid out: TextFormat holds font, color,
 * line spacing and strike-through, and WrapFormat holds the word-wrap flag, wrap width and
 * alignment. Tags change local copies of these as text is processed, and the Equal methods decide
 * whether a paragraph's start format really changed and its layout must be rebuilt.
 */
using UnityEngine;
using Geom2d;
using Graphics;

namespace Gui
{
    public partial class FormattedText
    {
        #region TextFormat
        public struct StrikeInfo
        {
            public bool Enabled { get; set; }
            public int Height { get; set; }
            public bool UseCustomColor { get; set; }
            public Color Color { get; set; }

            /// <summary>
            /// Fields are compared only where they affect output: two disabled strikes are equal
            /// whatever their height or color, and Color is compared only when both use a custom
            /// color. For example, (Enabled=false, Height=2) equals (Enabled=false, Height=5).
            /// </summary>
            public static bool Equal(StrikeInfo inf1, StrikeInfo inf2)
            {
                if (inf1.Enabled != inf2.Enabled)
                    return false;

                if (inf1.Enabled)
                {
                    if (inf1.Height != inf2.Height)
                        return false;

                    if (inf1.UseCustomColor != inf2.UseCustomColor)
                        return false;

                    if (inf1.UseCustomColor && inf1.Color != inf2.Color)
                        return false;
                }
                return true;
            }

            public override string ToString()
            {
                return "(Enabled=" + Enabled + " Height=" + Height + " UseCColor=" + UseCustomColor + " CColor=" + Color + ")";
            }
        };

        public struct TextFormat
        {
            public Graphics.Font Font { get; set; }
            public Color Color { get; set; }
            public int LineSpacing { get; set; }
            /// <summary>
            /// A field rather than a property, so code holding a TextFormat by ref can set its
            /// members in place, as in textFormat.Strike.Enabled = true; a struct returned by a
            /// property getter can't be modified that way.
            /// </summary>
            public StrikeInfo Strike;

            public bool Equal(TextFormat format)
            {
                // Font is compared with ==, so two different font objects with the same settings
                // count as different.
                return Font == format.Font && Color == format.Color && LineSpacing == format.LineSpacing && StrikeInfo.Equal(Strike, format.Strike);
            }

            public override string ToString()
            {
                return "TextFormat {" + "Font = " + Font.ToString() + "; " + "Color = " + Color.ToString() + "; " + "Strike = " + Strike.ToString() + "; " + "LineSpacing = " + LineSpacing.ToString() + ";}";
            }
        };

        public struct WrapFormat
        {
            public bool WordWrap { get; set; }
            private int mWidth;
            public int Width
            {
                get { return mWidth; }
                // Values below 1 are clamped, so 0 or -5 both store 1. A default-constructed
                // WrapFormat still reports 0 until Width is set, because the setter never ran.
                set { mWidth = Mathf.Max(value, 1); }
            }
            public HorzAlign HAlign { get; set; }
            public VertAlign VAlign { get; set; }

            public bool Equal(WrapFormat format)
            {
                return WordWrap == format.WordWrap && Width == format.Width && HAlign == format.HAlign && VAlign == format.VAlign;
            }

            public override string ToString()
            {
                return "TextFormat {" + "WordWrap = " + WordWrap.ToString() + "; " + "Width = " + Width.ToString() + "; " + "HAlign = " + HAlign.ToString() + "; " + "VAlign = " + VAlign.ToString() + ";}";
            }
        };

        #endregion //TextFormat
    }
}
