/*
 * Answers placeholder keys for one license global impact: the time remaining, split into parts or
 * as totals, and the impact's bonus modifiers. Relative modifiers are given as whole percents.
 * resolve needs an active session whose globalImpacts returns an impact for the description's id;
 * otherwise it returns with result unchanged. The time left is computed once per call from the
 * expiry and the current Unix time.
 */
using System;
using DataStructs;
using ZENRAVIA.Server.Times;
using Logic;
using Shared.GlobalImpacts.GlobalBuffs;

namespace Common
{
  public class LicenseContext : Context
  {
    private SharedTypes.GlobalImpacts.GlobalImpactDescription _impactDesc;

    public LicenseContext(SharedTypes.GlobalImpacts.GlobalImpactDescription impactDesc)
    {
      _impactDesc = impactDesc;
    }

    public override void resolve(string key, ref string value, ref bool result)
    {
      if (result || _impactDesc == null)
        return;

      LogicSession session = GameCore.getSession();
      if (null == session)
        return;

      var impact = session.globalImpacts.getGlobalImpact(_impactDesc.impactId);
      if (impact == null)
        return;

      // Adding 59 seconds rounds any partial minute up. 1 second left becomes 60, which shows 1
      // minute. 61 seconds become 120, which show 2 minutes.
      TimeSpan timeLeft = TimeSpan.FromSeconds(_impactDesc.expDateTime - TimeManager.getUnixTime() + 59);

      // Relative modifiers are fractions scaled to percents. The int cast truncates, so 0.25 gives
      // 25 and 0.125 gives 12.
      const double percentMul = 100d;

      switch(key)
      {
        case "days_left":
          value = timeLeft.Days.ToString();
          result = true;
          break;
        case "hours_left":
          value = timeLeft.Hours.ToString();
          result = true;
          break;
        case "minutes_left":
          value = timeLeft.Minutes.ToString("00");
          result = true;
          break;
        case "total_days_left":
          // Totals are doubles, so these keys can show fractional digits. The "00" format on
          // total_minutes rounds to a whole number of at least two digits.
          value = timeLeft.TotalDays.ToString();
          result = true;
          break;
        case "total_hours_left":
          value = timeLeft.TotalHours.ToString();
          result = true;
          break;
        case "total_minutes_left":
          value = timeLeft.TotalMinutes.ToString("00");
          result = true;
          break;

        case "rel_gold_mod":
          value = ((int)(impact.getMoneyBattleBonusRelModifer(_impactDesc.impactId) * percentMul)).ToString();
          result = true;
          break;

        case "rel_exp_mod":
          value = ((int)(impact.getExpBattleBonusRelModifer(_impactDesc.impactId) * percentMul)).ToString();
          result = true;
          break;

        case "rel_wp_mod":
          value = ((int)(impact.getWarPointsBattleBonusRelModifer(_impactDesc.impactId) * percentMul)).ToString();
          result = true;
          break;

        case "rel_leadership_mod":
          value = ((int)(impact.getLeadershipRelModifer(_impactDesc.impactId) * percentMul)).ToString();
          result = true;
          break;

        case "rel_resources_mod":
          // Only LicensePremiumAccount impacts answer this key. For any other license result stays
          // false, so a later context may resolve it.
          if (impact is LicensePremiumAccount)
          {
            value = ((int)(((LicensePremiumAccount)impact).getRareCreaturesLootCnahceRelModifier(_impactDesc.impactId) * percentMul)).ToString();
            result = true;
          }
          break;

        case "abs_stamina_mod":
          // This is an absolute amount, so it is not scaled by percentMul.
          value = impact.getStaminaAbsModifier(_impactDesc.impactId).ToString();
          result = true;
          break;
      }
    }
  }
}
