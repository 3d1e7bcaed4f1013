/*
 * Draws an arrow image that bobs back and forth along a diagonal. OnUpdateState mirrors the image
 * rectangle to point the arrow toward one of four corners, and OnUpdate offsets the widget from a
 * remembered start position by a sine wave. Every position setter records the start position,
 * while the animation writes through base.Position, so the motion keeps swinging around the last
 * position set from outside.
 */
using System;

namespace Gui
{
    public class ArrowWidget : ImageWidget
    {
        public new const string TypeName = "arrow";

        /// <summary>
        /// The period uses the same units as the update delta. The amplitude is half of the total
        /// swing, since the offset runs from zero to twice its value.
        /// </summary>
        [BindAttribute("period")]
        float _period = 1.0f;
        [BindAttribute("amplitude")]
        float _amplitude = 1.0f;
       
		protected ArrowWidgetDirections			mDirection;
        protected float                         mTime;
        protected Geom2d.Vector                 mStartPosition = Geom2d.Vector.Empty;

        public override Geom2d.Rect Rect
        {
            get
            {
                return base.Rect;
            }
            set
            {
                mStartPosition = value.Position;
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
                mStartPosition = value;
                base.Position = value;
            }
        }
        
        public override int X
        {
            get
            {
                return base.X;
            }
            set
            {
                mStartPosition.X = value;
                base.X = value;
            }
        }
        
        public override int Y
        {
            get
            {
                return base.Y;
            }
            set
            {
                mStartPosition.Y = value;
                base.Y = value;
            }
        }

		public ArrowWidgetDirections Direction
		{
			get{return mDirection;}
			// Changing the direction invalidates the widget, because the direction decides both
			// the mirroring and the signs of the offset.
			set{mDirection=value;Invalidate();}
		}

		public ArrowWidget()
        {
            if (base.GetType() == typeof(ArrowWidget)) 
            {
                Reset();
            }
        }
        
        public override string GetTypeName() { return TypeName; }

		public override Widget Copy(Widget theWidget)
        {
            // Copies period, amplitude, direction and animation time, but not the start position.
            base.Copy(theWidget);
            ArrowWidget aImage = theWidget as ArrowWidget;
            if (null != aImage)
            {
                _period = aImage._period;
                _amplitude = aImage._amplitude;

				mDirection = aImage.mDirection;
				mTime = aImage.mTime;
            }
            return this;
        }
        
        public override void Reset()
        {
            _period = 1.0f;
            _amplitude = 1.0f;

			mDirection = ArrowWidgetDirections.top_left;
            mTime = 0;
            mStartPosition = Geom2d.Vector.Empty;

            base.Reset();
        }
        
        public override Widget Clone() { return new ArrowWidget().Copy(this) ; }

        public override void OnUpdateState()
        {
            base.OnUpdateState();

            if (mImage.IsValid)
            {
                switch (mDirection)
                {
                    case ArrowWidgetDirections.top_left:
                        break;
                    case ArrowWidgetDirections.top_right:
                        // A negative width or height with the origin moved to the far edge mirrors
                        // the image in place: X 10 and width 20 become X 30 and width −20.
                        // top_left keeps the image as drawn, top_right flips it horizontally,
                        // bottom_left flips it vertically and bottom_right flips it both ways.
                        mImageRect.X += mImageRect.Width;
                        mImageRect.Width *= -1;
                        break;

                    case ArrowWidgetDirections.bottom_right:
                        mImageRect.X += mImageRect.Width;
                        mImageRect.Width *= -1;
                        mImageRect.Y += mImageRect.Height;
                        mImageRect.Height *= -1;
                        break;

                    case ArrowWidgetDirections.bottom_left:
                        mImageRect.Y += mImageRect.Height;
                        mImageRect.Height *= -1;
                        break;
                }
            }
        }

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);

            // Nothing moves while the widget is hidden or the amplitude is zero, and time does not
            // advance then.
            if (!WorldVisible || _amplitude == 0)
                return;

            mTime += theDelta;

            // Keeps the time within one period: with period 1, a time of 2.3 wraps to 0.3.
            if (mTime > _period)
            {
                mTime -= ((int)(mTime / _period) * _period);
            }
            
            // The displacement runs from 0 to twice the amplitude: with amplitude 5 and period 1
            // it is 5 at time 0, 10 at 0.25 and 0 at 0.75, truncated to whole units.
            int aDisplacement = (int)((_amplitude) * (1f + UnityEngine.Mathf.Sin(2f * (float)Math.PI * mTime / _period)));
            
            Geom2d.Vector aPositionVector = Geom2d.Vector.Empty;
            // The same displacement applies on both axes, with signs chosen by direction: top_left
            // adds it on both axes, bottom_right subtracts it on both.
            switch (mDirection)
            {
                case ArrowWidgetDirections.top_left:
                    aPositionVector.Set(aDisplacement, aDisplacement);
                    break;
                    
                case ArrowWidgetDirections.top_right:
                    aPositionVector.Set(-aDisplacement, aDisplacement);
                    break;
                    
                case ArrowWidgetDirections.bottom_right:
                    aPositionVector.Set(-aDisplacement, -aDisplacement);
                    break;

                case ArrowWidgetDirections.bottom_left:
                    aPositionVector.Set(aDisplacement, -aDisplacement);
                    break;
            }
            
            // Writing base.Position skips this class's setter, so the animation never overwrites
            // the start position.
            base.Position = mStartPosition + aPositionVector;
        } 
    }
}
