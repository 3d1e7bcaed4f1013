/*
 * Tracks the mail rewards shown to the player as they move from Incoming to Accepting to Accepted.
 * Each hero description update compares that list with the reward ids the server still offers.
 * Vanished incoming entries are dropped, accepting entries whose id vanished become accepted, and
 * newly offered rewards are added as incoming. Accepting one reward or all rewards asks the
 * session to accept them and records whether a server operation is pending. Changes raise the
 * subscriber event so listeners can refresh.
 */
using Gui;
using SharedTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Logic
{
    public class RewardsManager
    {
        /// <summary>
        /// Lifecycle of a shown reward: offered, then waiting for server confirmation, then
        /// confirmed and ready to be cleared by removeAcceptedRewards.
        /// </summary>
        public enum RewardState
        {
            Incoming,
            Accepting,
            Accepted
        }

        public delegate void onIncomingRewardInfoChangedFunc();

        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(MailForm));

        private LogicSession _session;

        private event onIncomingRewardInfoChangedFunc _onIncomingRewardInfoChanged;

        public readonly List<IncomingRewardInfo> rewardsToShow = new List<IncomingRewardInfo>();

        /// <summary>
        /// Set from the result of the accept call and cleared whenever a description update changes
        /// the list.
        /// </summary>
        public bool waitForServerOperation
        {
            get;
            private set;
        }

        public RewardsManager(LogicSession session)
        {
            _session = session;
            // Subscribes to hero description updates, which drive the reconciliation below.
            _session.heroDescUpdated += onUpdateHeroDescription;
        }

        // Добавляет подписчиков на событие GameCore.getSession()._onIncomingRewardInfoChanged.
        public void SubscribeOnIncomingRewardInfoChanged(onIncomingRewardInfoChangedFunc callback)
        {
            _onIncomingRewardInfoChanged += callback;
        }

        // Убирает подписчиков с события GameCore.getSession()._onIncomingRewardInfoChanged.
        public void UnsubscribeOnIncomingRewardInfoChanged(onIncomingRewardInfoChangedFunc callback)
        {
            _onIncomingRewardInfoChanged -= callback;
        }

        // Обработка пересчета статуса подарков.
        public void onUpdateHeroDescription()
        {
            bool changed = false;
            var description = _session.playerData.description;
            // Without reward info the list is left untouched.
            if (description.mailRewardsInfo == null) return;

            var availableIds = description.mailRewardsInfo.rewardIds;

            for (int i = 0; i < rewardsToShow.Count; ++i)
            {
                IncomingRewardInfo shownReward = rewardsToShow[i];
                if (shownReward.rewardState == RewardState.Incoming)
                {
                    bool found = availableIds.Contains(shownReward.rewardInfo._id);

                    if (!found)
                    {
                        rewardsToShow.RemoveAt(i);
                        changed = true; //нужно убрать удалившийся пункт из UI
                        // Steps back so the element that shifted into slot i is not skipped after
                        // the removal.
                        i--;
                    }
                }
                else if (shownReward.rewardState == RewardState.Accepting)
                {
                    if (!availableIds.Contains(shownReward.rewardInfo._id))
                    {
                        // An accepting reward whose id is no longer offered is treated as
                        // confirmed by the server.
                        shownReward.rewardState = RewardState.Accepted;
                        changed = true;
                    }
                }
            }

            List<MailReward> availableRewards = new List<MailReward>();

            if (GameCore.getSession().mailRewards != null)
            {
                // Only session mail rewards whose ids are still listed are candidates for adding.
                availableRewards = GameCore.getSession().mailRewards.Where(r => availableIds.Contains(r._id)).ToList();
            }

            foreach (SharedTypes.MailReward mailReward in availableRewards)
            {
                // Skips rewards already in the list in any state, so the same reward is not added
                // twice.
                var isShown = rewardsToShow.Find(shownReward => { return shownReward.rewardInfo._id == mailReward._id; }) != null;
                if (isShown) continue;

                rewardsToShow.Add(new IncomingRewardInfo(mailReward, RewardState.Incoming));
                changed = true;
            }

            // On any change, the pending server operation is treated as finished, subscribers are
            // notified and the location's mail button is refreshed.
            if (changed)
            {
                waitForServerOperation = false;

                if (_onIncomingRewardInfoChanged != null)
                    _onIncomingRewardInfoChanged();

                if (_session.location != null)
                    _session.location.form.updateMailBtn();
            }
        }

        // Попытка забрать подарок.
        public void tryAcceptReward(MailReward acceptedReward)
        {
            LogicSession session = GameCore.getSession();
            if (session == null || session.isInterfaceLocked)
                return;

            // Only an entry with the same id that is still Incoming can be accepted; otherwise
            // nothing happens.
            var openForm = rewardsToShow.Find(igi => { return igi.rewardInfo._id == acceptedReward._id && RewardState.Incoming == igi.rewardState; });

            if (openForm != null)
            {
                // The entry is marked Accepting before the call and goes back to Incoming if the
                // call returns false.
                openForm.rewardState = RewardState.Accepting;

                waitForServerOperation = session.acceptMailReward(acceptedReward._id);
                if (!waitForServerOperation)
                    openForm.rewardState = RewardState.Incoming;

                if (_onIncomingRewardInfoChanged != null)
                    _onIncomingRewardInfoChanged();
                // The statistic is sent even when the accept call returned false.
                _sendRewardStat(acceptedReward);
            }
        }

        private static void _sendRewardStat(MailReward acceptedReward)
        {
            if (acceptedReward != null)
                GameCore.getStatisticProvider().ReportMailRewardTaken(acceptedReward);
        }

        // Убирает из списка последние забранные подарки.
        public void removeAcceptedRewards()
        {
            rewardsToShow.RemoveAll(iri => RewardState.Accepted == iri.rewardState);
        }

        internal bool hasIncomingRewardMessages()
        {
            return rewardsToShow != null && getIncomingRewardsCount() > 0;
        }

        internal int getIncomingRewardsCount()
        {
            int now = ZENRAVIA.Server.Times.TimeManager.getUnixTime();
            // Counts Incoming entries whose startTime is at or before the current unix time, so
            // rewards scheduled for later are not counted.
            return rewardsToShow == null ? 0 : rewardsToShow.Where(x => x.rewardInfo.startTime <= now).ToList().Where(rewardInfo => rewardInfo.rewardState == RewardState.Incoming).Count();
        }

        internal void tryAcceptAllRewards()
        {
            LogicSession session = GameCore.getSession();
            if (session == null || session.isInterfaceLocked)
                return;

            // The maximum id value is sent to request every reward in one call; if the call
            // returns false, no entry changes state.
            waitForServerOperation = session.acceptMailReward(UInt32.MaxValue);
            if (!waitForServerOperation)
                return;

            // Only Incoming entries move to Accepting, and each one gets a statistic report.
            foreach (RewardsManager.IncomingRewardInfo iri in rewardsToShow)
            {
                if (RewardState.Incoming == iri.rewardState)
                {
                    iri.rewardState = RewardState.Accepting;
                    _sendRewardStat(iri.rewardInfo);
                }
            }

            if (_onIncomingRewardInfoChanged != null)
                _onIncomingRewardInfoChanged();
        }

        public class IncomingRewardInfo
        {
            public MailReward rewardInfo;
            public RewardState rewardState;

            public IncomingRewardInfo(MailReward rewardInfo, RewardState rewardState)
            {
                this.rewardInfo = rewardInfo;
                this.rewardState = rewardState;
            }

            /// <summary>
            /// Compares by reward id only and ignores state.
            /// </summary>
            public bool isEqual(IncomingRewardInfo other)
            {
                return rewardInfo._id == other.rewardInfo._id;
            }
        }
    }
}
