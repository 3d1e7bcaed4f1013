/*
 * Shows a PvE challenge panel for the army selected in ArmyInfoForm, with the challenge's level
 * range, its bronze, silver and gold awards, a rating table and a start-battle button. A static
 * field holds the open instance; Show opens the form when none is open and closes it otherwise,
 * and OnDeactivate clears the field. On activation updateData looks up the challenge for the army,
 * sets the awards and title, and on the first fill rebuilds the table. The table is built
 * asynchronously: _fillFriendStats sends friend ids to the server in batches of FRIEND_LIMIT,
 * FriendsCallback appends each reply and calls _fillFriendStats again, and once every batch has
 * been requested _fillRatingTable merges the player's own stats, friends' records and the ladder
 * top into the widget.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Logic;
using Protocol;
using SharedTypes;
using AI;
using Common;
using Action = System.Action;

namespace Gui
{
    public class PVEChallenegeForm : Form
    {
        public const string TypeName = "PVEChallenegeForm";

        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(PVEChallenegeForm));
        /// <summary>
        /// Captured when the form is constructed; _fillRatingTable fetches the session again from
        /// GameCore instead of using this field.
        /// </summary>
        private Logic.LogicSession _session = GameCore.getSession();
		
        public PVEChallenegeForm()
        {
            if (GetType() == typeof(PVEChallenegeForm))
                Reset();
        }

        /// <summary>
        /// Holds the single open instance, or null after OnDeactivate.
        /// </summary>
        public static PVEChallenegeForm Form
        {
            get { return _form; }
            private set { _form = value; }
        }

        private static PVEChallenegeForm _form = null;

        [BindWidget("pve_rating_table")] 
        private PVERatingTableWidget _ratingTable = null;
        [BindWidget("title")] private RichTextWidget _title = null;
        [BindWidget("globalCloseBtn")] private ButtonWidget _closeFormBtn = null;
        [BindWidget("startBtn")] private ButtonWidget _btnStartBattle = null;

        [BindWidget("bronzeAward")] private readonly ClanChallengeAwardWidget _bronzeAward;
        [BindWidget("silverAward")] private readonly ClanChallengeAwardWidget _silverAward;
        [BindWidget("goldAward")] private readonly ClanChallengeAwardWidget _goldAward;

        /// <summary>
        /// Toggles: with no open form it activates one and returns it; with one open it closes it
        /// and returns null.
        /// </summary>
        static internal PVEChallenegeForm Show()
        {
            if (_form == null)
            {
                _form = Manager.Singleton.ActivateForm(PVEChallenegeForm.TypeName, true) as PVEChallenegeForm;
                return _form;
            }
            else if (_form != null)
            {
                Close();
            }
            return null;
        }

        /// <summary>
        /// Largest number of friend ids sent in one ladder request.
        /// </summary>
        private const int FRIEND_LIMIT = 30;
        private SharedTypes.PveChallenge _challenge = null;
	
        private Dictionary<ObjectId, SimpleHeroDescription> _friends = null;
        private List<PveChallengeLadderRecord> _friendsRecords = null;

        /// <summary>
        /// Start of the next friend batch; reset to 0 once all batches are done.
        /// </summary>
        private int _friendIndex = 0;

        public override void OnDeactivate()
        {
            // Clearing the static field lets the next Show activate a fresh form instead of
            // closing.
            _form = null;
            base.OnDeactivate();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void OnActivate()
        {
            base.OnActivate();

            _init();
        }

        private void _init()
        {
            if (_session == null)
                return;

            updateData(true);
        }

        public void updateData(bool bFirst)
        {
            // ArmyInfoForm.Form must be open here, since it is dereferenced without a check; if no
            // challenge matches the army, _challenge becomes null and all awards are cleared.
            _challenge = _session.pveChallenges.FirstOrDefault(c => c.armyId == ArmyInfoForm.Form.getArmyId());

            _updateAwards();
            _fillInfo(bFirst);
        }

        private void _updateAwards()
        {
            if (_challenge == null)
            {
                _setAward(_bronzeAward, null);
                _setAward(_silverAward, null);
                _setAward(_goldAward, null);
            }
            else
            {
                _setAward(_bronzeAward, _challenge.bronzeAward);
                _setAward(_silverAward, _challenge.silverAward);
                _setAward(_goldAward, _challenge.goldAward);
            }
        }

        private void _setAward(ClanChallengeAwardWidget itemSlot,
            IEnumerable<SharedTypes.ClanPvPChallenge.Subchallenge.AwardDescription> award)
        {
            // Only the first award description of each tier is shown; an empty or null list shows
            // uint.MaxValue with a count of 0.
            var d = (award == null) ? null : award.FirstOrDefault();
            if (d == null)
            {
                itemSlot.setBaseItemId(uint.MaxValue, 0);
            }
            else
            {
                itemSlot.setBaseItemId(d.itemId, d.count);
            }
        }

        private void _fillInfo(bool bFirst)
        {
            if (_challenge != null)
            {
                // The title takes the minimum and maximum player level as its two format
                // arguments.
                _title.Format(_challenge.minPlayerLevel, _challenge.maxPlayerLevel);
            }
            update(bFirst);
        }

        /// <summary>
        /// Deactivation triggers OnDeactivate, which resets the static field.
        /// </summary>
        static internal void Close()
        {
            Manager.Singleton.DeactivateForm(Form);
        }

        private void update(bool bFirst)
        {
            SharedTypes.HeroDescription desc = null;

            if (_session != null && _session.playerData != null && _session.playerData.description != null)
            {
                desc = _session.playerData.description;
            }

            // The table is rebuilt only on the first fill and only when the player description
            // exists; later calls with false only refresh the start button.
            if (desc != null && bFirst)
            {
                _updateRatingTable();
            }

            // Start is enabled only with a session, no battle start pending and a non-empty army.
            _btnStartBattle.Enabled = _session != null && !_session.waitingForStartBattle && !_session.isEmptyArmy();
        }

        private void _updateRatingTable()
        {
            // Returns early only when both the session and ArmyInfoForm.Form are null.
            if (_session == null && ArmyInfoForm.Form == null)
            {
                return;
            }

            // Clearing both fields makes _fillFriendStats reload the friend cache and
            // FriendsCallback start a new record list.
            _friendsRecords = null;
            _friends = null;

            // Вывод таблици по френдам
            _fillFriendStats();
        }

        /// <summary>
        /// Inclusive range; with no challenge every friend is excluded.
        /// </summary>
        private bool _availableForLevel(uint lvl)
        {
            if (_challenge == null)
                return false;

            return lvl >= _challenge.minPlayerLevel && lvl <= _challenge.maxPlayerLevel;
        }
		
        private Dictionary<ObjectId, SimpleHeroDescription> _getFakeFriends()
        {
            ulong First = 7056730;

            var friends = new Dictionary<ObjectId, SimpleHeroDescription>();

            for ( ulong i = 0; i < 20; ++i )
            {
                friends[new ObjectId(First + i)] = new SimpleHeroDescription();
            }

            return friends;
        } 

        /// <summary>
        /// Each call does one step: with no friends it fills the table from the ladder right away;
        /// with an unfinished batch it sends a request and returns; when the index has passed the
        /// friend count it fills the table.
        /// </summary>
        private void _fillFriendStats()
        {
            if (_friends == null)
            {
                _friends = GameCore.getFriendsBarCache().getAllFriends();
            }

            if (_friends == null
                || _friends.Count < 1)
            {
                _fillRatingTable(_getLadder());
            }
            else if (_friendIndex >= _friends.Count)
            {
                _friendIndex = 0;
                if (_session == null 
                    && ArmyInfoForm.Form == null)
                {
                    return;
                }
                _fillRatingTable(_getLadder());

            }
            else if (_friends.Count > 0
                     && _friendIndex < _friends.Count)
            {
                // With 45 friends, index 0 gives 0+30<45, so 30 ids; index 30 gives 60<45 false,
                // so 45-30=15 ids; the next call sees 60>=45 and fills the table.
                int pickSize = ((_friendIndex + FRIEND_LIMIT) < _friends.Count) ? FRIEND_LIMIT : (_friends.Count - _friendIndex);
                // The reply arrives in FriendsCallback, which continues the loop.
                GameCore.getSession().serverLocation.getPveLadderRecordsByCharacterIds(ArmyInfoForm.Form.getArmyId(),
                    _friends.Select(pair => pair.Key.value).ToList().GetRange(_friendIndex, pickSize),
                    FriendsCallback);
                // The index grows by the full limit even after a short final batch, so it passes
                // the count and the next call takes the fill branch.
                _friendIndex += FRIEND_LIMIT;
            }
        }

        private PveChallengeLadder _getLadder()
        {
            SharedTypes.PveChallengeLadder ladder = null;
            if (_challenge != null
                && _session.pveLadders != null)
            {
                // TryGetValue leaves the ladder null when the challenge has no entry, and
                // _fillRatingTable then uses an empty ladder.
                _session.pveLadders.TryGetValue(_challenge._id, out ladder);
            }
            return ladder;
        }

        private void _fillRatingTable(SharedTypes.PveChallengeLadder pveTop100)
        {
            if (pveTop100 == null)
            {
                pveTop100 = new PveChallengeLadder();
            }

            var session = GameCore.getSession();
            if (session == null)
            {
                return;
            }

            SharedTypes.HeroDescription myHero = session.playerData.description;

            SharedTypes.PveChallengeStat myStats = null;
            if (ArmyInfoForm.Form != null)
            {
                myStats = myHero.listPveChallengesStat.findData(ArmyInfoForm.Form.getArmyId());
            }

            // Because && binds tighter than ||, stats are replaced by empty ones when they are
            // missing, or when a challenge exists and the stats' endTime differs from the
            // challenge's.
            if (myStats == null
                || _challenge != null && myStats.endTime != _challenge.endTime)
            {
                myStats = new SharedTypes.PveChallengeStat();
            }

            // The count of ladder top entries goes to the widget, which styles the position text
            // only for rows below this index.
            _ratingTable.mainGroupSize = (uint) pveTop100.top.Count;
            // The table always starts with the player's own row, even with zero results.
            _ratingTable.entries = new List<PveChallengeLadderRecord>()
            {
                //Мой результат
                new PveChallengeLadderRecord()
                {
                    heroId = myHero.heroId,
                    heroLevel = myHero.level,
                    heroName = myHero.name,
                    maxWavesDefeated = myStats.maxWinWave,
                    numWavesDefeated = myStats.numWinWaves,
                    time = myStats.lastWinTime,
                }
            };


            if (_friends != null)
            {
                // Френды
                foreach (var friend in _friends.Values.Where(f => _availableForLevel(f.level)))
                {
                    if (friend.heroId == myHero.heroId) continue;

                    SharedTypes.PveChallengeLadderRecord friendStat = _friendsRecords.Find(delegate(PveChallengeLadderRecord record)
                    {
                        return record.heroId == friend.heroId.value;
                    }) ?? new PveChallengeLadderRecord();

                    _ratingTable.entries.Add(new PveChallengeLadderRecord()
                    {
                        heroId = friend.heroId.value,
                        heroLevel = friend.level,
                        heroName = friend.SaferHeroName,
                        maxWavesDefeated = friendStat.maxWavesDefeated,
                        numWavesDefeated = friendStat.numWavesDefeated,
                        time = friendStat.time,
                    });
                }
            }

		
            // Топ 100
            foreach (SharedTypes.PveChallengeLadderRecord record in pveTop100.top)
            {
                if (record.heroId == myHero.heroId)
                    continue;

                // The player and every friend are skipped here, so friends already added are not
                // listed twice and out-of-range friends stay out of the table.
                if (_friends != null &&
                    _friends.ContainsKey(new ObjectId(record.heroId)))
                    continue;

                _ratingTable.entries.Add(record);
            }
		
            // The widget sorts again in OnUpdateData with the same comparison.
            _ratingTable.entries.Sort(PveChallengeLadderRecord.Sort);

            _ratingTable.UpdateData(UpdateOptions.Force);
            _ratingTable.UpdateState(UpdateOptions.Force);
            // Scrolling runs after the forced data update has created the rows it searches.
            _ratingTable.ScrollToPlayer(myHero.heroId);
        }

        /// <summary>
        /// The status is not checked; every reply is appended and the batch loop continues.
        /// </summary>
        void FriendsCallback(List<PveChallengeLadderRecord> result, int status)
        {
            if (_friendsRecords == null)
            {
                _friendsRecords = new List<PveChallengeLadderRecord>();
            }

            _friendsRecords.AddRange(result);	
            _fillFriendStats();
        }

        public override void OnButtonEvent( ButtonWidget theButton, ButtonEvent theEvent, object theParam )
        {
            base.OnButtonEvent( theButton, theEvent, theParam );

            if ( theEvent == ButtonEvent.Click )
            {
                if ( theButton == _closeFormBtn )
                {
                    Close();
                }
                else if (theButton == _btnStartBattle && ArmyInfoForm.Form != null)
                {
                    // Start is forwarded as a click on ArmyInfoForm's own start button before this
                    // panel closes.
                    ArmyInfoForm.Form.OnButtonEvent(ArmyInfoForm.Form.getStartBattleButton(), ButtonEvent.Click, null);
                    Close();
                }
            }
        }

    }
}
