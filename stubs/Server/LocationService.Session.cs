// The session area's RAILocation handlers: the patrol's start (patrolModeStartRequest from PatrolModeStartForm,
// patrolStartRequest from the video offer), granted only under a running premium account licence of the hero, as
// PatrolModeStartForm checks it (GlobalImpacts.licenseIsPresent); without one the start is refused. The patrol's end
// (patrolModeEndRequest from PatrolModeProcessForm's buttons) closes the client's patrol, an abort when the hero's patrol
// still runs (HeroDescription.isInPatrolMode).
using System;
using Shared.GlobalImpacts;
using SharedTypes;

namespace GameServer
{
    public partial class LocationService
    {
        partial void registerSession()
        {
            on(42, "patrolModeStartRequest", args =>
            {
                uint length = (uint)(int)args[1];
                if (_patrolStart(length) == PatrolModeErrorCode.Ok)
                    player.client.patrolModeStart(length);
                else
                    player.client.patrolModeInvalidStartRequest();
                return null;
            });
            on(7, "patrolModeEndRequest", args =>
            {
                bool running = player.describe().isInPatrolMode();
                ServerHost.Log("patrol end: " + (running ? "the hero's patrol is aborted" : "no patrol of the hero runs"));
                player.client.patrolModeExit(running);
                return null;
            });
            on(71, "patrolStartRequest", args =>
            {
                PatrolModeErrorCode result = _patrolStart((byte)args[1]);
                if (result == PatrolModeErrorCode.Ok)
                    player.client.patrolModeStart((byte)args[1]);
                return (int)result;
            });
        }

        private PatrolModeErrorCode _patrolStart(uint length)
        {
            GlobalImpacts.GlobalImpactDescription licence;
            if (!GlobalImpacts.licenseIsPresent(player.describe().licenses, GlobalImpactsIds.GlobalLicensePremiumAccount, out licence))
            {
                ServerHost.Log("patrol start refused: no running premium account licence");
                return PatrolModeErrorCode.PatrolNotStarted;
            }
            if (length == 0 || !Enum.IsDefined(typeof(PatrolModeLength), (int)length))
                return PatrolModeErrorCode.IncorrectPatrolLength;
            return PatrolModeErrorCode.Ok;
        }
    }
}
