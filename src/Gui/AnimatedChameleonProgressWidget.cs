/*
 * Animates a progress bar's value toward a target over successive frames instead of jumping
 * straight to it. The first SetValue call snaps through the base class and seeds mNextValue; later
 * calls store a target clamped to 0..1, and OnUpdate moves mValue toward it by theDelta times the
 * velocity each frame. Two particle emitters, looked up by name among the parent's widgets, follow
 * the animation. The animation effect starts when the target rises, is kept centred on the
 * indicator by UpdateIndicator, and stops on arrival. The end effect starts when a rising
 * animation lands. ResetValue jumps without animating.
 */
using System;
using UnityEngine;

namespace Gui
{
	public class AnimatedChameleonProgressWidget : ChameleonProgressWidget
	{
		public new const string TypeName = "animatedChameleonProgress";
		
		protected float mAnimationVelocity = 0.1f;
		/// <summary>
		/// -1 means no value has been set yet: SetValue treats the next call as a snap, and
		/// OnUpdate and isAnimated do nothing while it holds.
		/// </summary>
		protected float mNextValue = -1;
		protected string mAnimationEffectName = String.Empty;
		protected string mEffectName = String.Empty;
		
		private ParticleEmitterWidget mAnimationEffect;
		private ParticleEmitterWidget mEffect;
		
		public AnimatedChameleonProgressWidget()
		{
			// Reset runs here only when the object is exactly this type, not a subclass.
			if (GetType() == typeof(AnimatedChameleonProgressWidget))
				Reset();
		}
		
		[Widget.Bind("velocity")]
		public float AnimationVelocity
		{
			get 
			{
				return mAnimationVelocity;
			}
			set 
			{
				if (mAnimationVelocity != value)
				{
					mAnimationVelocity = value;
					Invalidate();
				}
			}
		}
		
		[Widget.Bind("animationEffect")]
		public string AnimationEffectName
		{
			get 
			{
				return mAnimationEffectName;
			}
			set 
			{
				if (mAnimationEffectName != value)
				{
					mAnimationEffectName = value;
					Invalidate();
				}
			}
		}
		
		[Widget.Bind("effect")]
		public string EffectName
		{
			get 
			{
				return mEffectName;
			}
			set 
			{
				if (mEffectName != value)
				{
					mEffectName = value;
					Invalidate();
				}
			}
		}
		
		public override string GetTypeName()
		{
			return TypeName;
		}
		
		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);
			
			// Only velocity and effect names are copied; the target and resolved emitters are not,
			// so a clone starts idle and finds its emitters in OnAddedToParent.
			AnimatedChameleonProgressWidget source = theWidget as AnimatedChameleonProgressWidget;
			if (source != null)
			{
				mAnimationVelocity = source.AnimationVelocity;
				mAnimationEffectName = source.mAnimationEffectName;
				mEffectName = source.mEffectName;
			}

			return this;
		}
		
		public override void Reset()
		{
			base.Reset();
			
			mAnimationVelocity = 0.1f;
			mNextValue = -1;
			mAnimationEffectName = String.Empty;
			mEffectName = String.Empty;
			
			mAnimationEffect = null;
			mEffect = null;
		}

		public override Widget Clone()
		{
			return new AnimatedChameleonProgressWidget().Copy(this);
		}
		
		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
			
			// A name that finds no widget, or finds one that is not a ParticleEmitterWidget,
			// leaves the field null, and the matching effect is then skipped.
			mAnimationEffect = Parent.FindWidget(mAnimationEffectName) as ParticleEmitterWidget;
			mEffect = Parent.FindWidget(mEffectName) as ParticleEmitterWidget;
			
			Invalidate();
		}
		
		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);
			
			// Example: value 0.2, target 0.27, velocity 0.1, delta 0.5 gives a step of 0.05; frame
			// one reaches 0.25, frame two sees distance 0.02 within the step and snaps to 0.27.
			if (mNextValue != -1.0f && mNextValue != mValue)
			{
				float distance = mNextValue - mValue;
				float velocity = theDelta * mAnimationVelocity;
				// Snapping when the step would reach or pass the target keeps the value from
				// overshooting and oscillating around it.
				if (velocity >= Mathf.Abs(distance))
				{
					mValue = mNextValue;
					
					if (mAnimationEffect != null)
						mAnimationEffect.StopEffect();
					
					// Only an increase fires the end effect; a falling bar just stops the
					// animation effect on arrival.
					if (distance > 0.0f)
					{
						// The emitter is looked up again if none is cached but a name is set, or
						// if EffectName was changed after the cached one was found.
						if (mEffect == null ? mEffectName.Length != 0 : mEffectName != mEffect.Name)
							mEffect = Parent.FindWidget(mEffectName) as ParticleEmitterWidget;
						
						if (mEffect != null)
							mEffect.StartEffectEx();
					}
				}
				else
				{
					// Sign gives the direction, so the same step both fills and drains the bar.
					mValue += Mathf.Sign(distance) * velocity;
				}
				
				Invalidate();
			}
		}
		
		public override void SetValue(float theValue)
		{
			// An unchanged target returns early, so the animation effect is not restarted.
			if (mNextValue == theValue)
				return;
			
			if (mNextValue == -1)
			{
				base.SetValue(theValue);
				mNextValue = mValue;
			}
			else
			{
				// Targets are clamped, e.g. 1.3 becomes 1 and -0.2 becomes 0.
				mNextValue = Mathf.Clamp(theValue, 0.0f, 1.0f);
				// The animation effect starts only for rising targets; a drop animates with no
				// effect.
				if (mNextValue > mValue)
				{
					if (mAnimationEffect == null ? mAnimationEffectName.Length != 0 : mAnimationEffectName != mAnimationEffect.Name)
						mAnimationEffect = Parent.FindWidget(mAnimationEffectName) as ParticleEmitterWidget;
					
					if (mAnimationEffect != null)
						mAnimationEffect.StartEffectEx();
				}
			}
		}
		
		/// <summary>
		/// Jumps straight to theValue and makes the target equal the result, so OnUpdate has
		/// nothing left to animate.
		/// </summary>
		public void ResetValue(float theValue)
		{
			base.SetValue(theValue);
			mNextValue = mValue;
		}
		
		public override void UpdateIndicator()
		{
			base.UpdateIndicator();
			
			if (mAnimationEffect != null)
			{
				// Width >> 1 is half the emitter's width, so a 40-pixel emitter is shifted 20 left
				// and ends up centred on the indicator point.
				mAnimationEffect.X = Position.X + mIndicatorPosition.X - (mAnimationEffect.Width >> 1);
				mAnimationEffect.Y = Position.Y + mIndicatorPosition.Y - (mAnimationEffect.Height >> 1);
			}
		}
		
		public bool isAnimated()
		{
			// True while a target is set and mValue has not yet reached it.
			return mNextValue != -1 && mNextValue != mValue;
		}
	}
} // namespace Gui
