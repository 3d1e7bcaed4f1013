/*
 * Builds inventory tooltip strings for license items that carry a global impact, looking the
 * impact up through the current logic session. One method formats the impact's duration; the other
 * reports that the player already holds a matching license and appends the remaining-time text.
 * Both return null when there is no session, when the item is not a license, or when there is
 * nothing to show, so callers can treat null as "no extra line".
 */
using System;
using Shared.GlobalImpacts;
using Loot;
using GMDecl = SharedTypes.GlobalImpacts.GlobalImpactDescription;


namespace Common
{
    public static class GlobalImpactsHelper
    {
        static Logger.Logger _log = Logger.Logger.get(typeof(GlobalImpactsHelper));

        public static string addImpactDurationString(ItemDesc item)
        {
            Logic.LogicSession session = GameCore.getSession();
            if (session == null || item == null)
                return null;

            if (item.type != ItemDecl.ItemTypes.License)
                return null;

            // The item's value serves as the global impact id, and the cast expects the lookup to
            // return a GlobalImpactBase.
            GlobalImpactBase gi_base = (GlobalImpactBase)session.globalImpacts.getGlobalImpact(item.value);
            if (gi_base == null)
            {
                _log.Error("Can't find definition of global impact id={0}", item.value);
                return null;
            }

            // The duration is in minutes: 90 becomes a TimeSpan of 1h30m before rounding and
            // formatting, and zero means no duration line is shown.
            int duration = gi_base.getDuration(item.value);
    
			if( duration != 0 )
				return TextManager.Singleton.ParseAndFormat("InventoryForm_ImpactItemDuration", new object[] { TimeFormat.round(new TimeSpan(0, duration, 0)) });

            return null;
        }

        public static string impactAlreadyActivatedString(ItemDesc item)
        {
            Logic.LogicSession session = GameCore.getSession();
            if (session == null || session.playerData == null ||
                session.playerData.description == null || item == null)
                return null;

            if (item.type != ItemDecl.ItemTypes.License)
                return null;

            GlobalImpactsIds gi_id = GMDecl.getImpactType(item.value);
            GMDecl gm_desc = null;

            // gm_desc is filled only when the player's licenses already include this impact type,
            // and it is then used to fetch the time-left text.
            if (SharedTypes.GlobalImpacts.licenseIsPresent(session.playerData.description.licenses, gi_id, out gm_desc))
            {
                GlobalImpactBase gi_base = (GlobalImpactBase)session.globalImpacts.getGlobalImpact(item.value);
                string gm_value = null;
                bool begin_attack_phase = false;

                // Fills gm_value with the "impact_time_left" text and sets begin_attack_phase; the
                // already-activated line is returned only when that flag comes back true.
                Helper.GetGlobalImpactContextParam(gm_desc, gi_base, item, "impact_time_left", ref gm_value, ref begin_attack_phase);
                if (begin_attack_phase)
                    return TextManager.Singleton.GetText("InventoryForm_ImpactItemAlreadyActivated") + gm_value;
            }

            return null;
        }
    }
}
