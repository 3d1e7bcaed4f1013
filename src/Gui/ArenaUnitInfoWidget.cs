/*
 * Panel describing one unit stack: health, count, avatar and slots of buff icons, with a unit
 * tooltip on hover. OnBindWidget sorts UnitBuffInfoWidget children by name prefix, "paa_" into the
 * positive slots and "naa_" into the negative ones, in the order they are bound. Update stores the
 * stack, hides all icons and refills them from the stack's affected abilities, then refreshes
 * health, count and face. If a tooltip form is open, Update reopens it with the new data.
 * onHintAreaEvent, subscribed in OnAddedToParent, shows the tooltip on mouse enter and hides it on
 * leave.
 */
using Battle1;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Gui
{
	public class ArenaUnitInfoWidget : CustomWidget
	{
		public new const string TypeName = "arena_unit_info";
		/// <summary>
		/// The prefix is joined to the unit description's icon to form the face ImageId.
		/// </summary>
		public const string _avatarPath = "textures/units_avatars/";
		
		[Widget.BindWidget("health")]
		protected ProgressWidget mHealthBar;
		[Widget.BindWidget("count")]
		protected RichTextWidget mCountText;
		[Widget.BindWidget("face")]
		protected ImageWidget mFaceImage;
		[Widget.BindWidget("tooltip_area")]
		protected HintAreaWidget mHintArea; 

		protected Battle.UnitStack mUnitStack = null;
		protected DataStructs.ArmyUnit mUnitDesc = null;
		
		/// <summary>
		/// 16 is only the initial capacity; the lists grow if more slots are bound.
		/// </summary>
		protected List<UnitBuffInfoWidget> mPositives = new List<UnitBuffInfoWidget>(16);
		protected List<UnitBuffInfoWidget> mNegatives = new List<UnitBuffInfoWidget>(16);
		
		[Widget.Bind("tooltip_delay")]
		protected float mUnitToolTipDelay = 0.5f;
		
		public ArenaUnitInfoWidget()
		{
			if (GetType() == typeof(ArenaUnitInfoWidget))
				Reset();
		}
		
		public override string GetTypeName()
		{
			return TypeName;
		}
		
		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);
			
			ArenaUnitInfoWidget source = theWidget as ArenaUnitInfoWidget;
			if (source != null)
			{
			}

			return this;
		}
		
		public override void Reset()
		{
			mHealthBar = null;
			mCountText = null;
			mFaceImage = null;
			
			// The slot lists are emptied so icons collected by OnBindWidget do not carry over into
			// a reset widget.
			mPositives.Clear();
			mNegatives.Clear();
			
			mUnitStack = null;
			mUnitDesc = null;
			
			base.Reset();
		}

		public override Widget Clone()
		{
			return new ArenaUnitInfoWidget().Copy(this);
		}
		
		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
			
			// mCountText and mHintArea are used without null checks, so both must be bound; the
			// count starts blank.
			mCountText.Format(String.Empty);
			mHintArea.Listener += onHintAreaEvent;
		}
		
		public override void OnBindWidget(Widget theChild)
		{
			// Children of other types, or with other prefixes, are ignored; a slot's index follows
			// the order in which OnBindWidget is called.
			if (theChild.Name.StartsWith("paa_"))
			{
				UnitBuffInfoWidget positive = theChild as UnitBuffInfoWidget;
				
				if (positive != null)
				{
					mPositives.Add(positive);
				}
			}
			else if (theChild.Name.StartsWith("naa_"))
			{
				UnitBuffInfoWidget negative = theChild as UnitBuffInfoWidget;
				
				if (negative != null)
				{
					mNegatives.Add(negative);
				}
			}
		}
		
		public void onHintAreaEvent(HintAreaWidget theWidget, HintAreaEvent theEvent, object theParam1, object theParam2, object theParam3)
		{
			if (theWidget == mHintArea)
			{
				switch (theEvent)
				{
					case HintAreaEvent.MouseEnter:
						{
							// No tooltip appears until Update has supplied a stack with a
							// description.
							if (mUnitStack == null || mUnitDesc == null)
								break;
							
						    UnitInfoTooltipForm aForm = ToolTip.ForceShow(theWidget, UnitInfoTooltipForm.TypeName, mUnitToolTipDelay) as UnitInfoTooltipForm;
							if(aForm != null)
							    aForm.setUnitDescription(mUnitDesc, mUnitStack.unitStackBase.affectedAbilities, mUnitStack, true, false, false);
						}
						break;
						
					case HintAreaEvent.MouseLeave:
						ToolTip.Hide(theWidget.ToolTip.Form);
						break;
				}
			}
		}
		
		public void Update(Battle.UnitStack theUnit, bool theHelthBarVisibile)
		{
			mUnitStack = theUnit;
			// The description is taken from the stack so the tooltip handler can check it without
			// reaching through the stack.
			if (mUnitStack != null)
				mUnitDesc = mUnitStack.unitStackBase.unitBase.unitDescription;
			else
				mUnitDesc = null;
			
			// All icons are hidden first so slots beyond the current number of effects stay
			// hidden.
			HideAfectedAbilities();
			UpdateAffectedAbilities(mUnitStack.unitStackBase.affectedAbilities);
			
			if (mHealthBar != null)
			{
				// Float casts keep the fraction from truncating, e.g. 45 of 90 gives 0.5.
				mHealthBar.Value			= (float)mUnitStack.unitStackBase.currHealth/ (float)mUnitStack.unitStackBase.unitBase.maxHealth;
                mHealthBar.Visible			= theHelthBarVisibile;
			}
			
			if (mCountText != null)
			{
				mCountText.Format(mUnitStack.unitStackBase.currCount);
			}
			
			if (mFaceImage != null && mUnitStack.unitStackBase.unitBase.unitDescription != null)
			{
				mFaceImage.ImageId = _avatarPath + mUnitStack.unitStackBase.unitBase.unitDescription.icon;
			}
			
			// Only a tooltip form that currently exists is refreshed: it is hidden, then shown
			// again with the new stack's data.
			if (mHintArea != null && mHintArea.ToolTip.Form != null)
			{
				ToolTip.Hide(mHintArea.ToolTip.Form);
				
				if (mUnitStack != null && mUnitDesc != null)
				{
					UnitInfoTooltipForm aForm = ToolTip.ForceShow(mHintArea, UnitInfoTooltipForm.TypeName, mUnitToolTipDelay) as UnitInfoTooltipForm;
					if(aForm != null)
					    aForm.setUnitDescription(mUnitDesc, mUnitStack.unitStackBase.affectedAbilities, mUnitStack, true, false, false);
				}
			}
		}
		
		public void HideAfectedAbilities()
		{
			mPositives.ForEach(delegate(UnitBuffInfoWidget ubiw) { ubiw.Visible = false; });
			mNegatives.ForEach(delegate(UnitBuffInfoWidget ubiw) { ubiw.Visible = false; });
		}
		
		public void UpdateAffectedAbilities(Units.AffectedAbilities data)
		{
			// Separate counters fill each slot list in order; effects beyond the available slots
			// are dropped, so three positive effects with two "paa_" slots show only the first
			// two.
			int aPositiveIndex = 0,
				aNegativeIndex = 0;
		
			data.enumAll_readonly(delegate(BaseEffect be)
			{
				UnitBuffInfoWidget ubiw = null;
                if (be.ability.isPositive)
				{
				    if (aPositiveIndex < mPositives.Count)
					    ubiw = mPositives[aPositiveIndex++];
				}
				else
				{
				    if (aNegativeIndex < mNegatives.Count)
					    ubiw = mNegatives[aNegativeIndex++];
				}
				
				if (ubiw != null)
					ubiw.setAffectedAbility(be);
			});
		}
	}
} // namespace Gui
