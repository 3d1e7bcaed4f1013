/*
 * A button whose text blinks between an active and a non-active color while Animated is set and
 * the button is in its normal state. Time builds up in OnUpdate, and a color swap happens each
 * time the elapsed time crosses an interval boundary.
 */
using Common;
using UnityEngine;

namespace Gui
{
	public class AnimatedButtonWidget : ButtonWidget
	{
		#region Constants
		public const string TypeName				= "animated_button";
		#endregion
		
		#region Master Factories
		#endregion
		
		#region Protected variables
		// Animation variables
		protected bool mAnimated					= false;
		protected float mTime						= 0;
		protected uint mAnimatedFrame				= 0;
		/// <summary>
		/// Reset overrides this default with 1 second.
		/// </summary>
		protected float mAnimationInterval			= 0.7f;
		protected Color mActiveColor				= new Color();
		protected Color mNonActiveColor				= new Color();
		#endregion
		
		#region Constructor
		public AnimatedButtonWidget()
		{
			if(this.GetType() == typeof(AnimatedButtonWidget))
			{
				this.Reset();
			}
		}
		#endregion
		
		#region Properties
		[Widget.BindAttribute("animation_interval")]
		public float AnimationInterval
		{
			get { return mAnimationInterval; }
			set { mAnimationInterval = value; }
		}
		
		[Widget.BindAttribute("active_color")]
		public Color ActiveColor
		{
			get { return mActiveColor; }
			// Setting the active color also applies it to the text at once.
			set { mActiveColor = value; this.TextColor = mActiveColor; }
		}
		
		[Widget.BindAttribute("non_active_color")]
		public Color NonActiveColor
		{
			get { return mNonActiveColor; }
			set { mNonActiveColor = value; }
		}
		
		public bool Animated
		{
			get { return this.mAnimated; }
			set 
			{ 
				this.mAnimated = value; 
				// Turning animation off restarts the timer but leaves the current text color and
				// frame as they are.
				if(!this.mAnimated)
				{
					this.mTime		= 0;
				}
			}
		}
		#endregion
		
		#region Overriden methods
		public override string GetTypeName() 
		{
			return TypeName;
		}
		
		public override Widget Copy(Widget theWidget) 
		{
			// Only base state is copied; the animation settings are not taken from the source.
			base.Copy (theWidget);
			
			AnimatedButtonWidget widget	= theWidget as AnimatedButtonWidget;
			if(widget != null)
			{
			}
			
			return this;
		}
		
		public override void Reset()
		{
			base.Reset ();
			
			// Resets the interval to 1 second and shows the active color.
			this.AnimationInterval	= 1;
			
			this.mAnimated			= false;
			this.mAnimatedFrame		= 0;
			this.mTime				= 0;
			
			this.TextColor			= mActiveColor;
		}
		
		public override Widget Clone()
		{
			return new AnimatedButtonWidget().Copy(this);
		}
		
		public override void OnUpdate (float theDelta)
		{
			base.OnUpdate (theDelta);
			
			if(this.Animated)
			{
				// Time builds up even while the button is not in its normal state.
				this.mTime += theDelta;
				
				if(this.mState == ButtonState.Normal)
				{
					// Frame is floor(time / interval) mod 2; with an interval of 1, a time of 2.3
					// gives frame 0 and 3.1 gives frame 1.
					uint frame	= (uint)(this.mTime/this.mAnimationInterval)%2;
					if(frame != this.mAnimatedFrame)
					{
						// Swaps to the other color; any text color that is not the non-active one
						// becomes the non-active one.
						this.TextColor			= this.TextColor == this.mNonActiveColor ? this.mActiveColor : this.mNonActiveColor;
						this.mAnimatedFrame		= frame;
						this.Invalidate();
					}
				}
			}
		}
		#endregion
	}
}
