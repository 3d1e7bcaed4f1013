/*
 * Shows the hero's resources, experience and active buffs in a bar, and flashes a particle effect
 * when a shown value changes. When the widget is attached it subscribes InvalidateData to the
 * session's heroDescUpdated event, and it unsubscribes when detached. OnUpdateData moves the last
 * hero description into a "previous" slot and reads the current one, then compares the two to
 * decide which effects to start. The buff stack is rebuilt from scratch on every update.
 * accentImpact lets outside code move the license effect over one buff icon and play it.
 */
using System.Collections.Generic;
using System.Linq;
using Logic;
using UnityEngine;
using Loot;
using Shared;
using SharedTypes;
using Shared.GlobalImpacts;

namespace Gui
{
	public sealed class HeroInfoBarWidget : CustomWidget
	{
		public const string TypeName = "hero_info_bar";
			
		/// <summary>
		/// Any bound child may be null when the layout lacks it, so each use below checks for null
		/// first.
		/// </summary>
		[BindWidget("experience_bar")]						public ExperienceProgressBar	    experienceBar			{ get; private set; }
		[BindWidget("stamina_bar")]                         public StaminaProgressBarEx 	    staminaBar				{ get; private set; }
		[BindWidget("warpoints_label")]                     public RichTextWidget			    warpointsLabel			{ get; private set; }
		[BindWidget("warpoints_effect")]					public ParticleEmitterWidget	    warpointsEffect			{ get; private set; }
		[BindWidget("money_label")]							public RichTextWidget			    moneyLabel				{ get; private set; }
		[BindWidget("add_money_button")]					public ButtonWidget				    addMoneyButton			{ get; private set; }
		[BindWidget("money_effect")]						public ParticleEmitterWidget	    moneyEffect				{ get; private set; }
		[BindWidget("leadership_label")]					public RichTextWidget			    leadershipLabel			{ get; private set; }
		[BindWidget("leadership_effect")]					public ParticleEmitterWidget	    leadershipEffect		{ get; private set; }
		[BindWidget("crystals_label")]                      public RichTextWidget           	crystalsLabel  			{ get; private set; }
		[BindWidget("add_crystals_button")]                 public ButtonWidget             	addCrystalsButton       { get; private set; }
		[BindWidget("crystals_effect")]                     public ParticleEmitterWidget    	crystalsEffect			{ get; private set; }
		[BindWidget("active_buffs_panel")]					public StackWidget				    heroImpactsStack		{ get; private set; }
		[BindWidget("license_effect")]						public ParticleEmitterWidget	    heroImpactsEffect		{ get; private set; }
		
		public HeroInfoBarWidget()
		{
			// Reset also wires the two shop buttons through _resetButtons.
			Reset();
		}
		
		public override string GetTypeName()
		{
			return TypeName;
		}
		
		public override void Reset()
		{
			base.Reset();
			_resetButtons();
		}
		
		/// <summary>
		/// Listeners are assigned with = rather than +=, so calling Reset again replaces the
		/// handlers instead of stacking them.
		/// </summary>
		private void _resetButtons()
		{
			if (addCrystalsButton != null)
			{
				addCrystalsButton.Listener = (theWidget, theEvent, theParameter) =>
				{
					if (theEvent == ButtonEvent.Click)
						CrystalMinishopForm.show();
				};
			}
			if (addMoneyButton != null)
			{
				addMoneyButton.Listener = (theWidget, theEvent, theParameter) =>
				{
					if (theEvent == ButtonEvent.Click)
						GameMoneyMinishopForm.show();
				};
			}
		}

		public override void OnAddedToParent()
		{
			base.OnAddedToParent();

			// This subscription must stay paired with the unsubscribe in OnRemovedFromParent, or a
			// detached widget would keep being invalidated by the session.
			GameCore.getSession().heroDescUpdated += InvalidateData;
		}

		public override void OnRemovedFromParent()
		{
			base.OnRemovedFromParent();

			GameCore.getSession().heroDescUpdated -= InvalidateData;
		}

		/// <summary>
		/// Snapshots used for change detection; on the first update _prevHeroData is still null, so
		/// no effect starts.
		/// </summary>
		private HeroDescription _prevHeroData = null;
		private HeroDescription _currHeroData = null;

		public override void OnUpdateData()
		{
			base.OnUpdateData();

			// The shift must happen before the new description is read, or the previous and
			// current snapshots would be the same object.
			_prevHeroData = _currHeroData;
			_currHeroData = GameCore.getSession().playerData.description;

			// One context is shared by all four labels, and each label re-renders from it when
			// InvalidateText is called.
			Common.HeroContext heroContext = new Common.HeroContext(_currHeroData);
			
			if (leadershipLabel != null)
			{
				leadershipLabel.Context = heroContext;
				leadershipLabel.InvalidateText();

				if (leadershipEffect != null && _currHeroData != null && _prevHeroData != null)
				{
					// Leadership is compared after getBuffedLeadership is applied, so a change
					// that comes only from impacts, with the same base value, still starts the
					// effect.
					var newLeadership = _currHeroData.impacts.getBuffedLeadership(_currHeroData.leadership);
					var prevLeadership = _prevHeroData.impacts.getBuffedLeadership(_prevHeroData.leadership);
					if (newLeadership != prevLeadership)
						leadershipEffect.StartEffectEx();
				}
			}
			
			if (warpointsLabel != null)
			{
				warpointsLabel.Context = heroContext;
				warpointsLabel.InvalidateText();
				if (warpointsEffect != null && _currHeroData != null && _prevHeroData != null && _currHeroData.warPoints != _prevHeroData.warPoints)
					warpointsEffect.StartEffectEx();
			}
			
			if (moneyLabel != null)
			{
				moneyLabel.Context = heroContext;
				moneyLabel.InvalidateText();
				// Only the Money balance is compared here; a crystal change is handled by the
				// separate block below.
				if (moneyEffect != null && _currHeroData != null && _prevHeroData != null && _currHeroData.GetMoney(MoneyType.Money) != _prevHeroData.GetMoney(MoneyType.Money))
					moneyEffect.StartEffectEx();
			}
			if (crystalsLabel != null)
			{
				crystalsLabel.Context = heroContext;
				crystalsLabel.InvalidateText();
				if (crystalsEffect != null && _currHeroData != null && _prevHeroData != null && _currHeroData.GetMoney(MoneyType.Crystal) != _prevHeroData.GetMoney(MoneyType.Crystal))
					crystalsEffect.StartEffectEx();
			}

			if (_currHeroData != null)
			{
				if (experienceBar != null)
				{
					experienceBar.updateExperienceProgress(_currHeroData.Exp, _currHeroData.level, _currHeroData.getNextLvlExp());
				}

				if (heroImpactsStack != null)
				{
					// The stack is cleared and refilled on each update, so icons never carry over
					// from an older description.
					heroImpactsStack.RemoveAllChilds();

                    // Buffs and licenses are merged into one list, with its capacity sized to
                    // their combined count.
                    List<SharedTypes.GlobalImpacts.GlobalImpactDescription> sortedBuffsAndLicenses = new List<SharedTypes.GlobalImpacts.GlobalImpactDescription>(_currHeroData.global_buffs.Count + _currHeroData.licenses.Count);
                    sortedBuffsAndLicenses.AddRange(_currHeroData.global_buffs);
                    sortedBuffsAndLicenses.AddRange(_currHeroData.licenses);
                    // The lambda's parameters are swapped, so it compares the second item to the
                    // first and sorts by startTime in descending order; with start times 5 and 9,
                    // the item at 9 comes first.
                    sortedBuffsAndLicenses.Sort((rhs,lhs) => lhs.startTime.CompareTo(rhs.startTime));

				    for (int i = 0; i < sortedBuffsAndLicenses.Count; i++)
                    {
				        // Impacts that the session's catalog doesn't know, or that aren't flagged
				        // showInBuffsBar, are skipped, so the stack can hold fewer icons than the
				        // merged list.
				        Shared.GlobalImpacts.GlobalImpactBase impactBase = GameCore.getSession().globalImpacts.getGlobalImpact(sortedBuffsAndLicenses[i].impactId);
                        if (impactBase == null || !impactBase.showInBuffsBar)
                            continue;

                        var impact = heroImpactsStack.AddChild<ActiveImpactIconWidget>(new ActiveImpactIconWidget());
                        impact.impactDesc = sortedBuffsAndLicenses[i];
                    }
				}
			}
		}

		/// <summary>
		/// Does nothing when the icon for impactId isn't in the stack or either widget is missing;
		/// otherwise it uses the first matching icon.
		/// </summary>
		public void accentImpact(uint impactId)
		{
			if (heroImpactsStack != null && heroImpactsEffect != null)
			{
				ActiveImpactIconWidget impactIcon = heroImpactsStack.FindWidget<ActiveImpactIconWidget>(w => (w.impactDesc != null && w.impactDesc.impactId == impactId));
				if (impactIcon != null)
				{
					// Adds the gap between the two world-rect centres to the effect's position, so
					// its centre lands on the icon's centre before it plays.
					heroImpactsEffect.Position += (impactIcon.WorldRect.Center - heroImpactsEffect.WorldRect.Center);
					heroImpactsEffect.StartEffectEx();
				}

			}
		}
	}
}
