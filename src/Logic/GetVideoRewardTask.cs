/*
 * Runs a rewarded-video trade: preparation reports whether a video is available, execution shows
 * the rewarded video under the "dungeon" placement, and a successful view first fetches a dungeon
 * trade context for armyId and count, then claims the video reward with that context.
 */
using AI;
using Common.Logger;
using Common.Monetization;
using System;

namespace Logic {
    public sealed class GetVideoRewardTask : TradeTask {
        static Logger _log = Logger.get(typeof(GetVideoRewardTask));

        public GetVideoRewardTask() {
            base.isSilent = true;
        }

        public uint armyId { get; set; }

        protected override void _prepare(Action<bool> callback) {
            // A zero count is rejected by throwing, so the callback is never reached in that case.
            if (base.count == 0) {
                throw new NotImplementedException("Reward count selection for video rewards is not implemented!");
            }

            bool success = false;
            success = Tablet.IronsourceManager.VideoIsAvailable;

            if (callback != null) {
                callback(success);
            }
        }

        protected override void _execute(Action<bool> callback) {
            // The end listener is registered before the video is shown, so the result reaches
            // OnVideoEnd.
            Tablet.IronsourceManager.VideoEndListener = new Common.Monetization.IronsourceManager.VideoEndListenerDelegate(OnVideoEnd);
            IronSource.Agent.showRewardedVideo("dungeon");
        }

        void OnVideoEnd(bool success) {
            // A failed view, or a session without a server location, ends the task with no reward
            // request.
            if (!success || GameCore.getSession().serverLocation == null) {
                return;
            }

            GameCore.getSession().serverLocation.getDungeonTradeContext(armyId, (int) base.count, new RAILocation.getDungeonTradeContextCallbackFunc((string context, int status) => {
                // The location is checked again because it may be gone by the time the context
                // arrives.
                if (GameCore.getSession().serverLocation != null) {
                    GameCore.getSession().serverLocation.getVideoReward(context);
                }
            }));
        }
    }
}
