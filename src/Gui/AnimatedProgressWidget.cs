/*
 * Animates a progress bar's value toward a target over successive frames rather than jumping to
 * it. The first SetValue call snaps through the base class and records the result as mNextValue.
 * Later calls store a target clamped to 0..1, and OnUpdate steps mValue toward it by theDelta
 * times the velocity. Particle emitters found by name in the parent accompany the motion. The
 * animation effect runs from a rising SetValue until arrival, and UpdateIndicator keeps it centred
 * on the indicator. The end effect fires when a rising animation lands, if ShowEndEffect allows.
 * ResetValue moves instantly.
 */
using System;
using UnityEngine;

namespace Gui
{
	public class AnimatedProgressWidget : ProgressWidget
	{
		public new const string TypeName = "animatedProgress";
		
		/// <summary>
		/// -1 marks that no value has been set yet; the first SetValue then snaps, and OnUpdate and
		/// isAnimated stay idle.
		/// </summary>
		protected float mNextValue = -1;
		/// <summary>
		/// Gates the end effect on arrival; it carries no Bind attribute, so only code changes it,
		/// and Reset restores true.
		/// </summary>
		protected bool mShowEndEffect = true;
		protected float mAnimationVelocity = 0.1f;
		protected string mAnimationEffectName = String.Empty;
		protected string mEffectName = String.Empty;
		
		private ParticleEmitterWidget mAnimationEffect;
		private ParticleEmitterWidget mEffect;
		
		public AnimatedProgressWidget()
		{
			// Reset runs from this constructor only when the object is exactly this type.
			if (GetType() == typeof(AnimatedProgressWidget))
				Reset();
		}
		
		public bool ShowEndEffect
		{
			get 
			{
				return mShowEndEffect;
			}
			set 
			{
				mShowEndEffect = value;
			}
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
			
			// Copies velocity and effect names only; the target and emitter references are not
			// copied, so a clone starts idle and resolves emitters when added to a parent.
			AnimatedProgressWidget source = theWidget as AnimatedProgressWidget;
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
			mShowEndEffect = true;
			mAnimationEffectName = String.Empty;
			mEffectName = String.Empty;
			
			mAnimationEffect = null;
			mEffect = null;
		}

		public override Widget Clone()
		{
			return new AnimatedProgressWidget().Copy(this);
		}
		
		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
			
			// A name matching no ParticleEmitterWidget leaves the field null and that effect is
			// skipped.
			mAnimationEffect = Parent.FindWidget(mAnimationEffectName) as ParticleEmitterWidget;
			mEffect = Parent.FindWidget(mEffectName) as ParticleEmitterWidget;
			
			Invalidate();
		}
		
		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);
			
			// Example: value 0.6, target 0.52, velocity 0.1, delta 0.5 gives a step of 0.05; the
			// first frame moves down to 0.55, the next sees distance 0.03 within the step and
			// snaps to 0.52, stopping the animation effect without firing the end effect.
			if (mNextValue != -1.0f && mNextValue != mValue)
			{
				float distance = mNextValue - mValue;
				float velocity = theDelta * mAnimationVelocity;
				// Snapping once the step covers the remaining distance prevents overshoot past the
				// target.
				if (velocity >= Mathf.Abs(distance))
				{
					mValue = mNextValue;
					
					if (mAnimationEffect != null)
						mAnimationEffect.StopEffect();
					
					// The end effect needs both ShowEndEffect and an increase; decreases never
					// trigger it.
					if (mShowEndEffect && distance > 0.0f)
					{
						// The emitter is searched again when none is cached but a name exists, or
						// when EffectName no longer matches the cached emitter's name.
						if (mEffect == null ? mEffectName.Length != 0 : mEffectName != mEffect.Name)
							mEffect = Parent.FindWidget(mEffectName) as ParticleEmitterWidget;
						
						if (mEffect != null)
							mEffect.StartEffectEx();
					}
				}
				else
				{
					// Mathf.Sign picks the direction, so one step handles both filling and
					// draining.
					mValue += Mathf.Sign(distance) * velocity;
				}
				
				Invalidate();
			}
		}
		
		public override void SetValue(float theValue)
		{
			// Setting the same target again returns early, so a running animation effect is not
			// restarted.
			if (mNextValue == theValue)
				return;
			
			if (mNextValue == -1)
			{
				base.SetValue(theValue);
				mNextValue = mValue;
			}
			else
			{
				// The target is clamped to 0..1, so 1.4 becomes 1.
				mNextValue = Mathf.Clamp(theValue, 0.0f, 1.0f);
				// Only a rising target starts the animation effect, with the same re-lookup rule
				// as the end effect.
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
		/// Sets the value immediately and aligns the target with it, cancelling any pending
		/// animation.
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
				// Subtracting half the emitter's size (Width >> 1, e.g. 32 for width 64) centres
				// it on the indicator position.
				mAnimationEffect.X = Position.X + mIndicatorPosition.X - (mAnimationEffect.Width >> 1);
				mAnimationEffect.Y = Position.Y + mIndicatorPosition.Y - (mAnimationEffect.Height >> 1);
			}
		}
		
		public bool isAnimated()
		{
			// True while a target exists and the value has not reached it.
			return mNextValue != -1 && mNextValue != mValue;
		}
	}
} // namespace Gui
