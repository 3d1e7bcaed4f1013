/*
 * Shows the leaderboard for the competition held by the open PvPCompetitionForm: award items and
 * place ranges for bronze, silver and gold, and a rating table. On activation it reads the
 * competition from that form and fills the awards, place ranges and title, and then the table.
 * Friends' records are requested from the server in batches of at most FRIEND_LIMIT ids; each
 * reply is appended and triggers the next request, and once every friend has been requested the
 * table is built from the player's own stat, the friends' records and the cached ladder top. The
 * start button mirrors the competition form's start button and forwards clicks to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Protocol;
using SharedTypes;

namespace Gui {
    public class PvPCompetitionLeaderboardForm : Form {
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(PvPCompetitionLeaderboardForm));

        public const string TypeName = "PvPCompetitionLeaderboardForm";

        /// <summary>
        /// Most friend ids sent in one records request; for example 70 friends are requested as 30,
        /// 30 and 10.
        /// </summary>
        private const int FRIEND_LIMIT = 30;

        private static PvPCompetitionLeaderboardForm _form = null;

        [BindWidget("pvp_competition_rating_table")]
        private PvpCompetitionRatingTableWidget _ratingTable;

        [BindWidget("title")]
        private RichTextWidget _title;

        [BindWidget("globalCloseBtn")]
        private ButtonWidget _closeFormBtn;

        [BindWidget("startBtn")]
        private ButtonWidget _btnStartBattle;

        [BindWidget("bronzeAward")]
        private readonly ClanChallengeAwardWidget _bronzeAward;

        [BindWidget("silverAward")]
        private readonly ClanChallengeAwardWidget _silverAward;

        [BindWidget("goldAward")]
        private readonly ClanChallengeAwardWidget _goldAward;

        private Logic.LogicSession _session = GameCore.getSession();

        /// <summary>
        /// Friends from the friends-bar cache, keyed by hero id; reset to null before a rebuild so
        /// they are read again.
        /// </summary>
        private Dictionary<ObjectId, SimpleHeroDescription> _friends;

        /// <summary>
        /// Friend records collected across batch replies; null until the first reply.
        /// </summary>
        private List<SharedTypes.PvpCompetitionLadderRecord> _friendsRecords;

        private SharedTypes.PvpCompetition _competition;

        /// <summary>
        /// Position in the friend list where the next batch starts; it goes past the count after
        /// the last batch, which ends the requests.
        /// </summary>
        private int _friendIndex;

        public PvPCompetitionLeaderboardForm() {
            if (GetType() == typeof(PvPCompetitionLeaderboardForm))
                Reset();
        }

        public static PvPCompetitionLeaderboardForm Form {
            get { return _form; }
            private set { _form = value; }
        }

        /// <summary>
        /// Works as a toggle: with no form open it activates one and returns it, which may be null;
        /// with a form open it closes that form and returns null.
        /// </summary>
        internal static PvPCompetitionLeaderboardForm Show() {
            if(_form == null) {
                var f = Manager.Singleton.ActivateForm(TypeName, true) as PvPCompetitionLeaderboardForm;
                _form = f;
                return f;
            }

            Close();
            return null;
        }

        public override void OnDeactivate() {
            _form = null;
            base.OnDeactivate();
        }

        public override string GetTypeName() {
            return TypeName;
        }

        public override void OnActivate() {
            base.OnActivate();

            _init();
        }

        private void _init() {
            if (null == _session) {
                return;
            }

            updateData(true);
        }

        public void updateData(bool bFirst) {
            // Reads the competition from PvPCompetitionForm.Form, so it expects that form to be
            // active.
            _competition = PvPCompetitionForm.Form.GetCompetition();

            _updateAwards();
            _updateWinnersInterval();
            _fillInfo(bFirst);
        }

        private void _updateAwards() {
            if (null == _competition) {
                _setAward(_bronzeAward, null);
                _setAward(_silverAward, null);
                _setAward(_goldAward, null);
            } else {
                _setAward(_bronzeAward, _competition.bronzeAward);
                _setAward(_silverAward, _competition.silverAward);
                _setAward(_goldAward, _competition.goldAward);
            }
        }

        private void _setAward(ClanChallengeAwardWidget itemSlot, IEnumerable<SharedTypes.ClanPvPChallenge.Subchallenge.AwardDescription> award) {
            // Only the first award description is shown; a null or empty list sets the slot to
            // item id uint.MaxValue with count 0.
            SharedTypes.ClanPvPChallenge.Subchallenge.AwardDescription awardItem = null == award ? null : award.FirstOrDefault();

            if (null == awardItem) {
                itemSlot.setBaseItemId(uint.MaxValue, 0);
            } else {
                itemSlot.setBaseItemId(awardItem.itemId, awardItem.count);
            }
        }

        private void _updateWinnersInterval() {
            if (null == _competition || null == _competition.terms) {
                // Without terms, places 1, 2 and 3 are used. With terms LastGoldPlace 1,
                // LastSilverPlace 3 and LastBronzePlace 10, gold covers 1–1, silver 2–3 and bronze
                // 4–10.
                _setWinnersInterval(_bronzeAward, 3, 3);
                _setWinnersInterval(_silverAward, 2, 2);
                _setWinnersInterval(_goldAward, 1, 1);
            } else {
                _setWinnersInterval(_bronzeAward, _competition.terms.LastSilverPlace + 1, _competition.terms.LastBronzePlace);
                _setWinnersInterval(_silverAward, _competition.terms.LastGoldPlace + 1, _competition.terms.LastSilverPlace);
                _setWinnersInterval(_goldAward, 1, _competition.terms.LastGoldPlace);
            }
        }

        private void _setWinnersInterval(ClanChallengeAwardWidget itemSlot, ulong firstPlace, ulong lastPlace) {
            // A zero bound on either side shows the range as 0–0; for example LastGoldPlace 0
            // gives gold 1–0, which becomes 0–0.
            if (firstPlace != 0 && lastPlace != 0)
                itemSlot.setWinnersInterval(firstPlace, lastPlace);
            else
                itemSlot.setWinnersInterval(0, 0);
        }

        private void _fillInfo(bool bFirst) {
            if (null != _competition) {
                _title.Format(_competition.minPlayerLevel, _competition.maxPlayerLevel);
            }

            update(bFirst);
        }

        #region Widget Events

        //------------------------------------------------------------------------------
        internal static void Close() {
            Manager.Singleton.DeactivateForm(_form);
        }
        #endregion

        private void update(bool bFirst) {
            SharedTypes.HeroDescription heroDesc = null;
            if (_session != null && _session.playerData != null && _session.playerData.description != null)
                heroDesc = _session.playerData.description;

            // The rating table is built only when bFirst is true; without it, only the start
            // button is updated.
            if (null != heroDesc && bFirst) {
                _updateRatingTable();
            }

            // The start button needs the competition form to exist with its own start button
            // enabled, no battle start pending, and a non-empty army.
            bool heroAccessToStart = null != PvPCompetitionForm.Form && PvPCompetitionForm.Form.getStartBattleButton().Enabled;
            _btnStartBattle.Enabled = null != _session && !_session.waitingForStartBattle && !_session.isEmptyArmy() && heroAccessToStart;
        }

        //------------------------------------------------------------------------------
        private void _updateRatingTable() {
            if (null == _session && null == PvPCompetitionForm.Form) {
                return;
            }

            _friendsRecords = null;
            _friends = null;
            _fillFriendStats();
        }

        //------------------------------------------------------------------------------
        private bool _availableForLevel(uint lvl) {
            if (null == _competition)
                return false;

            // Both level bounds are inclusive.
            return lvl >= _competition.minPlayerLevel && lvl <= _competition.maxPlayerLevel;
        }

        //------------------------------------------------------------------------------
        private Dictionary<ObjectId, SimpleHeroDescription> _getFakeFriends() {
            ulong id = 7056730;
            var result = new Dictionary<ObjectId, SimpleHeroDescription>();
            for (ulong it = 0; it < 20; ++it) {
                result[new ObjectId(id + it)] = new SimpleHeroDescription();
            }
            return result;
        }

        //------------------------------------------------------------------------------
        private void _fillFriendStats() {
            // With no friends the table is filled from the ladder alone. Once the index has passed
            // the friend count, it is reset and the table is filled with the collected records.
            // Otherwise the next batch is requested and FriendsCallback calls back here.
            if (null == _friends) {
                _friends = GameCore.getFriendsBarCache().getAllFriends();
            }

            if (null == _friends || _friends.Count < 1) {
                _fillRatingTable(_getLadder());
            } else if (_friendIndex >= _friends.Count) {
                _friendIndex = 0;
                if (null == _session && null == PvPCompetitionForm.Form) {
                    return;
                }
                _fillRatingTable(_getLadder());
                return;
            } else if (_friends.Count > 0 && _friendIndex < _friends.Count) {
                if (null == PvPCompetitionForm.Form) {
                    _friendIndex = 0;
                    return;
                }
                // The last batch takes what is left; with 70 friends and index 60 the count is 10.
                // Ids are taken in the dictionary's enumeration order.
                int count = (_friendIndex + FRIEND_LIMIT) < _friends.Count ? FRIEND_LIMIT : (_friends.Count - _friendIndex);
                GameCore.getSession().serverLocation.getPvpCompetitionRecordsByCharacterIds(PvPCompetitionForm.Form.GetCompetitionId(), _friends.Select((pair) => pair.Key.value).ToList().GetRange(_friendIndex, count), FriendsCallback);
                // The index grows by FRIEND_LIMIT even for a short batch, so after 60 + 30 = 90 it
                // is at least 70 and the next call fills the table.
                _friendIndex += FRIEND_LIMIT;
            }
        }

        //------------------------------------------------------------------------------
        private PvpCompetitionLadder _getLadder() {
            PvpCompetitionLadder competitionTop = null;
            // The ladder comes from the session cache keyed by competition id; a missing entry
            // yields null, which _fillRatingTable replaces with an empty ladder.
            if (_competition != null && _session.pvpCompetitonLadders != null)
                _session.pvpCompetitonLadders.TryGetValue(_competition._id, out competitionTop);

            return competitionTop;
        }

        //------------------------------------------------------------------------------
        private void _fillRatingTable(PvpCompetitionLadder competitionTop) {
            if (null == competitionTop)
                competitionTop = new PvpCompetitionLadder();
            
            Logic.LogicSession session = GameCore.getSession();
            if (null == session) {
                return;
            }

            // The player's entry comes first, built from their stat for this competition, or from
            // a default stat when none exists.
            SharedTypes.HeroDescription myHeroDesc = session.playerData.description;

            SharedTypes.PvpCompetitionStat myStat = null;
            if (PvPCompetitionForm.Form != null && PvPCompetitionForm.Form.GetCompetition() != null)
                myStat = myHeroDesc.listPvpCompetitionsStat.findData(PvPCompetitionForm.Form.GetCompetition()._id);
            if (null == myStat)
                myStat = new SharedTypes.PvpCompetitionStat();

            _ratingTable.mainGroupSize = (uint)competitionTop.top.Count;
            _ratingTable.entries = new List<SharedTypes.PvpCompetitionLadderRecord>();
            _ratingTable.entries.Add(new SharedTypes.PvpCompetitionLadderRecord { heroId = myHeroDesc.heroId, heroLevel = myHeroDesc.level, heroName = myHeroDesc.name, points = myStat.points, battles = myStat.battles, elo = myStat.elo });

            if (null != _friends && null != _friendsRecords)
                foreach (var friend in _friends.Values.Where((f) => _availableForLevel(f.level))) {
                    if (friend.heroId == myHeroDesc.heroId) continue;

                    SharedTypes.PvpCompetitionLadderRecord record = _friendsRecords.Find((r) => r.heroId == friend.heroId.value) ?? new SharedTypes.PvpCompetitionLadderRecord();
                    _ratingTable.entries.Add(new SharedTypes.PvpCompetitionLadderRecord { heroId = friend.heroId.value, heroLevel = friend.level, heroName = friend.SaferHeroName, points = record.points, battles = record.battles, elo = record.elo });
                }
            
            // Ladder records for the player or for any cached friend are skipped, including
            // friends left out above because of their level.
            foreach(var record in competitionTop.top) {
                if (record.heroId == myHeroDesc.heroId)
                    continue;
                if (null != _friends && _friends.ContainsKey(new Protocol.ObjectId(record.heroId)))
                    continue;

                _ratingTable.entries.Add(record);
            }
            _ratingTable.topCount = competitionTop.top.Count;


            _ratingTable.UpdateData(UpdateOptions.Force);
            _ratingTable.UpdateState(UpdateOptions.Force);
            // After a forced refresh the table scrolls to the player's own row.
            _ratingTable.ScrollToPlayer(myHeroDesc.heroId);
        }

        //------------------------------------------------------------------------------

        private void FriendsCallback(List<SharedTypes.PvpCompetitionLadderRecord> result, int status) {
            // Each reply is appended and _fillFriendStats is called again for the next batch or
            // the final fill; status is not checked.
            if (null == _friendsRecords) {
                _friendsRecords = new List<SharedTypes.PvpCompetitionLadderRecord>();
            }
            _friendsRecords.AddRange(result);
            _fillFriendStats();
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam) {
            base.OnButtonEvent(theButton, theEvent, theParam);
            if (ButtonEvent.Click == theEvent) {
                if (theButton == _closeFormBtn) {
                    Close();
                } else if (theButton == _btnStartBattle && PvPCompetitionForm.Form != null) {
                    // The click is passed on as a click on the competition form's start button, so
                    // that form's start logic runs, and then this form closes.
                    PvPCompetitionForm.Form.OnButtonEvent(PvPCompetitionForm.Form.getStartBattleButton(), ButtonEvent.Click, null);
                    Close();
                }
            }
        }
    }
}
