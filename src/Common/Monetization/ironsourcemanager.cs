using System;
using UnityEngine;
using Common.Logger;

namespace Common.Monetization
{
    public class IronsourceManager
    {
        public bool VideoIsAvailable { get;private set; }

        public delegate void VideoEndListenerDelegate(bool success);

        private VideoEndListenerDelegate mVideoEndListener;

		private static readonly Logger.Logger _log = Logger.Logger.get(typeof(IronsourceManager));
		
		public IronsourceManager(){}

        public VideoEndListenerDelegate VideoEndListener
        {
            get { return mVideoEndListener; }
            // Assigning a new listener first ends any pending one with false, so an earlier caller
            // is never left waiting and never gets the reward.
            set
            {
                if(mVideoEndListener != null)
                    OnVideoEnd(false);
                mVideoEndListener = value;
            }
        }

        private static string ApiKey
        {
            // Used as the ironSource app key in Init.
            get { return "YOUR_IRONSOURCE_APP_KEY"; }
        }

        public void Init()
        {
			_log.Warn("[videocase] Ironsource manager init");
			
			// Any failure here is logged and Init returns before subscribing to events, so
			// VideoIsAvailable stays false and no listener is ever called.
			try{
            IronSourceConfig.Instance.setClientSideCallbacks(true);
            
			string id = ApiKey;
			
			IronSource.Agent.init (id,IronSourceAdUnits.REWARDED_VIDEO);
            var ironsourceGo = GameObject.Find("IronSourceEvents");

            // GameObject.Find returns null when no object has this name, and AddComponent then
            // throws inside the try.
            ironsourceGo.AddComponent<IronSourceEvents>();
			}
			catch(Exception ex){
				_log.Fatal(ex.ToString());
				return;
			}

            IronSourceEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
            IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
            IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
            IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += VideoAvailabilityChangedEvent;
            IronSourceEvents.onRewardedVideoAdStartedEvent += VideoStartEvent;
            IronSourceEvents.onRewardedVideoAdEndedEvent += VideoEndEvent;
            IronSourceEvents.onRewardedVideoAdShowFailedEvent += RewardedVideoAdShowFailedEvent;

            VideoIsAvailable = IronSource.Agent.isRewardedVideoAvailable();

			_log.Info("Ironsource manager inited.");
        }
		
		/// <summary>
		/// Removes exactly the handlers Init added; calling it without a successful Init has no
		/// effect.
		/// </summary>
		public void Shutdown(){
			
			IronSourceEvents.onRewardedVideoAdOpenedEvent -= RewardedVideoAdOpenedEvent;
            IronSourceEvents.onRewardedVideoAdRewardedEvent -= RewardedVideoAdRewardedEvent;
            IronSourceEvents.onRewardedVideoAdClosedEvent -= RewardedVideoAdClosedEvent;
            IronSourceEvents.onRewardedVideoAvailabilityChangedEvent -= VideoAvailabilityChangedEvent;
            IronSourceEvents.onRewardedVideoAdStartedEvent -= VideoStartEvent;
            IronSourceEvents.onRewardedVideoAdEndedEvent -= VideoEndEvent;
            IronSourceEvents.onRewardedVideoAdShowFailedEvent -= RewardedVideoAdShowFailedEvent;
		}

        void RewardedVideoAdShowFailedEvent (IronSourceError error)
        {
			_log.Error("RewardedVideoAdShowFailedEvent : {0}", error+"");
            OnVideoEnd(false);
        }

        /// <summary>
        /// Invoked when the video ad finishes playing.
        /// </summary>
        void VideoEndEvent ()
        {
			_log.Info("VideoEndEvent");
        }

        /// <summary>
        /// Invoked when the Rewarded Video ad view has started playing.
        /// </summary>
        void VideoStartEvent ()
        {
			_log.Info("VideoStartEvent");
        }

        /// <summary>
        /// Invoked when there is a change in the ad availability status.
        /// </summary>
        /// <value><c>true</c> if available; otherwise, <c>false</c>.</value>
        void VideoAvailabilityChangedEvent (bool available)
        {
            VideoIsAvailable = available;

			_log.Info("VideoAvailabilityChangedEvent {0}", available);
        }

        /// <summary>
        /// Invoked when the user completely closes the Rewarded Video ad view.
        ///
        /// </summary>
        void RewardedVideoAdClosedEvent ()
        {
			_log.Info("RewardedVideoAdClosedEvent");
            // Close and the rewarded event come in either order, so close ends nothing: the listener
            // waits for the reward; after a view closed unrewarded it gets false when the next
            // listener is set.
        }

        /// <summary>
        /// Invoked when the user has watched the Rewarded Video ad and should be rewarded.
        /// The placement indicates which CtA placement this ad is associated with
        /// - Parameter: placmentInfo: include the reward name and amount
        /// </summary>
        void RewardedVideoAdRewardedEvent (IronSourcePlacement placement)
        {
			_log.Info("RewardedVideoAdRewardedEvent: {0}", placement+"");
            OnVideoEnd(true);
        }

        void RewardedVideoAdOpenedEvent ()
        {
			_log.Info("RewardedVideoAdOpenedEvent");
        }


        public void Validate()
        {
            IronSource.Agent.validateIntegration ();
        }

        /// <summary>
        /// Calls the listener at most once, then clears it, so a later end event with the opposite
        /// result is ignored.
        /// </summary>
        private void OnVideoEnd(bool giveReward)
        {
            VideoEndListenerDelegate listener = mVideoEndListener;
            mVideoEndListener = null;
            if (listener != null)
            {
                listener(giveReward);
            }
        }


    }
}
