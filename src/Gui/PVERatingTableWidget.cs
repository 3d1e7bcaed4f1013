/*
 * Renders PvE ladder records as a column of EntryWidget rows. The owner sets entries and
 * mainGroupSize, and OnUpdateData then clears all rows, sorts the entries and builds one row per
 * record. Each row gets a position, name, level, wave counts and the time since the last win. Text
 * keys end in the row's EntryType number, so the player, friends and other players can be styled
 * differently. ScrollToPlayer finds a row by hero id once the rows exist.
 */
using System;
using System.Collections.Generic;
using Protocol;
using SharedTypes;
using ZENRAVIA.Server.Times;
using Common;

namespace Gui
{
    //Виджет таблицы лучших игроков режима PvE
    public class PVERatingTableWidget : ContainerWidget
    {
        public const string TypeName = "pve_rating_table";

        //ограничение на длину строки с именем
        private const int playerNameLimit = 20;

        public PVERatingTableWidget()
        {
            Reset();
        }

        /// <summary>
        /// Rows with an index below this get the styled position text; with 3, rows 0 to 2 show
        /// styled "1" to "3" and row 3 shows plain "4".
        /// </summary>
        public uint mainGroupSize { get; set; }

        public List<SharedTypes.PveChallengeLadderRecord> entries { get; set; }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void Reset()
        {
            ContainerType = ContainerType.Column;
            base.Reset();
        }

        //скролл до определённого игрока в списке
        public void ScrollToPlayer(ulong heroId)
        {
            var targetEntry = FindWidget<EntryWidget>(entry => (entry.heroId == heroId));
            if (targetEntry != null)
            {
                // Scrolls by minus (row position minus half the table height plus half the row
                // height); with a table 400 high and a row 40 high at y 1000, the vector is -(0,
                // 820).
                this.Scroll(-((targetEntry.Position - new Geom2d.Vector(0, Height / 2)) +
                              new Geom2d.Vector(0, targetEntry.Height / 2)));
            }
        }

        private void _formatTextTime(TimeSpan time, RichTextWidget textWidget)
        {
            // Up to 60 minutes only the minute part is shown, up to 24 hours hours and minutes,
            // beyond that days and hours; 90 minutes gives "1" and "30", and 3 days 5 hours gives
            // "3" and "5".
            if (time <= TimeSpan.FromMinutes(60))
                textWidget.Text = TextManager.Singleton.ParseAndFormat("PMS_TimeMin", new object[] { time.Minutes });
            else if (time <= TimeSpan.FromHours(24))
                textWidget.Text = TextManager.Singleton.ParseAndFormat("PMS_TimeHoursMin", new object[] { time.Hours, time.Minutes });
            else
                textWidget.Text = TextManager.Singleton.ParseAndFormat("PMS_TimeDayHours", new object[] { time.Days, time.Hours });
        }

        /// <summary>
        /// The integer value of each member is appended to the text keys, so its order picks the
        /// style.
        /// </summary>
        private enum EntryType
        {
            //мой игрок(0)
            Me,
            //игроки из друзей(1)
            Friend,
            //остальные игроки(2)
            Other
        }

        private EntryType _GetEntryType(UInt64 entryHeroId)
        {
            // Checked for every row, first against the player's hero id, then against the friend
            // cache.
            if (entryHeroId == GameCore.getSession().playerData.description.heroId)
                return EntryType.Me;

            if (GameCore.getFriendsBarCache().getAllFriends().ContainsKey(new ObjectId(entryHeroId)))
                return EntryType.Friend;

            return EntryType.Other;
        }

        public override void OnUpdateData()
        {
            base.OnUpdateData();
            RemoveAllChilds();
            if (entries == null)
            {
                return;
            }
            //сортировка данных таблицы
            entries.Sort(PveChallengeLadderRecord.Sort); 

            for (int i = 0; i < entries.Count; i++)
            {
                PveChallengeLadderRecord entry = entries[i];

                EntryType entryType = _GetEntryType(entry.heroId);

                EntryWidget ewidget = AddChild(new EntryWidget(entry.heroId));

                // Rows inside the main group get a styled position; later rows get the plain number
                // below.
                if (i < mainGroupSize)
                {
                    ewidget.ratingPositon.Text = TextManager.Singleton.ParseAndFormat(
                        "AS_Rating_Table_Position_" + (int)entryType, new[] { (i + 1).ToString() });
                }

                // A null transliteration shows "-"; a 25-character name is cut to its first 20
                // characters plus "...".
                string entryName = Translit.translit(entry.SaferHeroName) ?? "-";
                if (entryName.Length > playerNameLimit)
                {
                    entryName = entryName.Substring(0, playerNameLimit);
                    entryName += "...";
                }
                ewidget.playerName.Text = TextManager.Singleton.ParseAndFormat(
                    "AS_Rating_Table_Name_" + (int)entryType, new[] {entryName});

                // Odd rows show the fill, which gives alternating stripes.
                ewidget.fill.Visible = (i%2) == 1;
                // Rows past the main group are numbered as plain text by their sorted position.
                if (i >= mainGroupSize)
                    ewidget.ratingPositon.Text = (i + 1).ToString();
                ewidget.playerLevel.Text = entry.heroLevel.ToString();
                // With no maximum wave the defeated count shows "0" whatever numWavesDefeated
                // holds.
                ewidget.waveNumber.Text = entry.maxWavesDefeated > 0 ? entry.numWavesDefeated.ToString() : "0";
                ewidget.waveCount.Text = entry.maxWavesDefeated.ToString();
                if (entry.maxWavesDefeated < 1)
                {
                    ewidget.lastKill.Text = "-";
                }
                else
                {
                    // Elapsed time from the Unix timestamp of the last win up to the current UTC
                    // time.
                    TimeSpan time = DateTime.UtcNow - TimeManager.getDateTimeFromUnixTime(entry.time);
                    _formatTextTime(time, ewidget.lastKill);
                }
            }


        }

        /// <summary>
        /// A row that keeps its hero id so ScrollToPlayer can find it.
        /// </summary>
        private sealed class EntryWidget : CustomWidget
        {
            public const string TypeName = "pve_rating_table.entry";

            public EntryWidget(UInt64 heroId)
            {
                this.heroId = heroId;
                Reset();
            }

            [BindWidget("Fill")]
            public Widget fill { get; private set; }

            [BindWidget("Number")]
            public RichTextWidget ratingPositon { get; private set; }

            [BindWidget("Level")]
            public RichTextWidget playerLevel { get; private set; }

            [BindWidget("Name")]
            public RichTextWidget playerName { get; private set; }

            [BindWidget("WaveNumber")]
            public RichTextWidget waveNumber { get; private set; }

            [BindWidget("WaveCount")]
            public RichTextWidget waveCount { get; private set; }

            [BindWidget("LastKill")]
            public RichTextWidget lastKill { get; private set; }

            public ulong heroId { get; private set; }

            public override string GetTypeName()
            {
                return TypeName;
            }
        }
    }
}
