/*
 * Holds per-line layout records. While tokens are processed, a Line collects placers for its glyph
 * and image rects and grows its width, height and baseline as content arrives. Vertical placement
 * is deferred to the placers because a later, taller glyph or image can still raise the line's
 * height and baseline. When the paragraph emits its lines, each placer receives the final top,
 * baseline and bottom positions. LineMetrics measures these positions from the line's top.
 */
using System.Collections.Generic;
using Geom2d;

namespace Gui
{
    public partial class FormattedText
    {
        /// <summary>
        /// Size info of a line or of a substring
        /// </summary>
        private struct LineMetrics
        {
            public int mWidth;
            public int mHeight;
            /// <summary>
            /// Distance from the line's top down to its baseline; the paragraph adds it to the
            /// line's top to get the baseline y.
            /// </summary>
            public int mBaseLinePos;

            public LineMetrics(int nWidth, int nHeight, int nBaseLinePos)
            {
                mWidth = nWidth;
                mHeight = nHeight;
                mBaseLinePos = nBaseLinePos;
            }
        };

        /// <summary>
        /// Represents single line
        /// </summary>
        private class Line
        {
            #region Placer classes
            /// <summary>
            /// Defers the vertical position of one rect until the finished line's top, baseline and
            /// bottom are known.
            /// </summary>
            public abstract class Placer
            {
                protected Graphics.ImageRect image;
                public abstract Graphics.ImageRect Place(int topLine, int baseLine, int bottomLine);

                public Placer(Graphics.ImageRect img)
                {
                    image = img;
                }
            };
            public class TextPlacer : Placer
            {
                public TextPlacer(Graphics.ImageRect img) : base(img) { }
                /// <summary>
                /// Glyph rects are built with y relative to the baseline, so only the baseline y is
                /// added.
                /// </summary>
                public override Graphics.ImageRect Place(int topLine, int baseLine, int bottomLine)
                {
                    Graphics.ImageRect img = image;
                    img.OffsetY(baseLine);
                    return img;
                }
            };
            public class ImagePlacer : Placer
            {
                private int mHeight;
                public ImagePlacer(Graphics.ImageRect image, int height) : base(image)
                {
                    mHeight = height;
                }

                /// <summary>
                /// Centers the image between top and bottom; for top 10, bottom 40 and height 20 it
                /// is offset by 10 + (30 - 20) / 2 = 15.
                /// </summary>
                public override Graphics.ImageRect Place(int topLine, int baseLine, int bottomLine)
                {
                    Graphics.ImageRect img = image;
                    img.OffsetY(topLine + (bottomLine - topLine - mHeight) / 2);
                    return img;
                }

                public int Height { get { return mHeight; } }
            };
            #endregion //Placer classes

            /// <summary>
            /// Width, height and baseline of the whole line, raised by each word, image or line
            /// break added to it.
            /// </summary>
            public LineMetrics                          mSize;
            /// <summary>
            /// Placers in the order they were added, left to right.
            /// </summary>
            public List<Placer>                         mSequence = new List<Placer>();    //Image rects
            public List<Geom2d.Size>                    mSizesList = new List<Geom2d.Size>(); //Size of substring at the [i] position
            /// <summary>
            /// Added below the line's height when the paragraph advances to the next line.
            /// </summary>
            public int                                  mLineSpacing;              //Vertical extent after line
            /// <summary>
            /// Pending whitespace width; the next word or image adds it to mSize.mWidth and resets
            /// it, while a line break or a wrap discards it.
            /// </summary>
            public int                                  mWhiteSpace;               //Space before next substring
            public Graphics.HorzAlign                   mAlign = Graphics.HorzAlign.left;

            public Line() { }
            /// <summary>
            /// The clone gets new lists that hold the same Placer objects; Placer is a class, so
            /// those objects are shared by reference.
            /// </summary>
            public Line Clone()
            {
                Line rRes = new Line();
                rRes.mSize = mSize;
                rRes.mLineSpacing = mLineSpacing;
                rRes.mWhiteSpace = mWhiteSpace;
                rRes.mAlign = mAlign;
                if (mSequence != null)
                {
                    rRes.mSequence = new List<Placer>();
                    rRes.mSizesList = new List<Geom2d.Size>();

                    rRes.mSequence.AddRange(mSequence);
                    rRes.mSizesList.AddRange(mSizesList);
                }
                else
                {
                    rRes.mSequence = null;
                    rRes.mSizesList = null;
                }
                return rRes;
            }
        };
    }
}
