/*
 * Trade task that claims a dungeon reward for watching a rewarded video. Preparation reports
 * whether a video is available, and execution registers a video-end listener and starts the video.
 * When the video ends successfully, a dungeon trade context for armyId and count is requested and
 * then used to claim the reward.
 */
using AI;

namespace Logic
{
    //Трейдтаск, получающий награду за просмотр видео в процессе друвойда
    public sealed class GetDungeonFriendVideoRewardTask : TradeTask
    {
        private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(GetDungeonFriendVideoRewardTask));

        //Идентификатор призового отряда повелителя подземелий
        public uint armyId { get; set; }

        public GetDungeonFriendVideoRewardTask()
        {
            isSilent = true;
        }

        protected override void _prepare(System.Action<bool> callback)
        {
            // A zero count is rejected with an exception, so count must be set before preparation.
            if (count == 0) throw new System.NotImplementedException("Reward count selection for video rewards is not implemented!");

            bool result = false;

            result = Tablet.IronsourceManager.VideoIsAvailable;

            if (callback != null)
                callback(result);
        }

        protected override void _execute(System.Action<bool> callback)
        {
            Tablet.IronsourceManager.VideoEndListener = OnVideoEnd;
            IronSource.Agent.showRewardedVideo("dungeon"); // Запуск видео
        }

        private void OnVideoEnd(bool success)
        {
            // Nothing is requested if the video did not succeed or the server location is gone.
            if (!success || GameCore.getSession().serverLocation == null) return;

            // Запрос контекста для получения всех необходимых параметров для покупки предмета
            GameCore.getSession().serverLocation.getDungeonTradeContext(armyId, (int)count, (context, status) =>
            {
                // Checked again because the location may be gone by the time the reply arrives.
                if (GameCore.getSession().serverLocation != null)
                    GameCore.getSession().serverLocation.getVideoReward(context);
            });

        }
    }
}
