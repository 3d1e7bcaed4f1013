/*
 * Collects image rects in the order they are added and keeps a bounding rectangle of them. Clear
 * resets both.
 */
using System.Collections.Generic;
using Geom2d;

namespace Gui
{
	internal class TextViewGroup
	{
		protected Rect mBound = Rect.Empty;
		protected List<Graphics.ImageRect> mSequence = new List<Graphics.ImageRect>();
		
		public Rect Bound
		{
			get { return mBound; }
		}
		
		public List<Graphics.ImageRect> Sequence
		{
			get { return mSequence; }
		}

		public void Add(Graphics.ImageRect theRect)
		{
			mSequence.Add (theRect);
			// The first rect becomes the bound directly, so it is never merged with Empty.
			if (mBound.IsEmpty)
				mBound = theRect;
			else
				mBound.Union(theRect);
		}

		public void Clear()
		{
			mSequence.Clear();
			mBound = Rect.Empty;
		}
	}
}
