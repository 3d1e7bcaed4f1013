/*
 * Trade task that starts patrol mode in exchange for a rewarded video, without a trade context.
 * Preparation reports whether a video is available, and execution sets the video-end listener and
 * starts the video. On a successful end it sends a patrol start request for the stored length with
 * the video flag set. A waiting form stays up until the reply arrives, and the reply also closes
 * the patrol start form.
 */
using SharedTypes;
using Common.Logger;

namespace Logic
{
    // Покупка за видео без контекста
    public sealed class GetPatrolVideoRewardTask : TradeTask
    {
        private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(GetPatrolVideoRewardTask));

        private readonly PatrolModeLength _patrolModeLength;

        public GetPatrolVideoRewardTask(PatrolModeLength patrolModeLength)
        {
            isSilent = true;
            _patrolModeLength = patrolModeLength;
        }

        protected override void _prepare(System.Action<bool> callback)
        {
            bool result = false;

            result = Tablet.IronsourceManager.VideoIsAvailable;

            if (callback != null)
                callback(result);
        }

        protected override void _execute(System.Action<bool> callback)
        {
            Tablet.IronsourceManager.VideoEndListener = OnVideoEnd;
            IronSource.Agent.showRewardedVideo("patrol"); // Запуск видео
        }

        private void OnVideoEnd(bool success)
        {
            if (!success || GameCore.getSession().serverLocation == null) return;
            
            var isVideo = true;

            Gui.WaitingForm.Activate();

            GameCore.getSession().serverLocation.patrolStartRequest((byte)_patrolModeLength, isVideo, (result, status) =>
            {
                Gui.PatrolModeStartForm.Close();
                Gui.WaitingForm.Deactivate();
                // A reply with status 0 but a result other than 1 is logged as a patrol error
                // code.
                if (status == 0 && result != 1)
                    _log.Error("OnVideoEnd(): error request, code = {0}", (PatrolModeErrorCode)result);
            });
        }

    }
}
