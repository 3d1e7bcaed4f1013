/*
 * Builds a ranked table of heroes, one row per entry, from the `entries` and `groups` lists set by
 * the caller. `OnUpdateData` clears the old rows, sorts both lists in place, and adds an
 * `EntryWidget` per entry. Each row gets a position label, a name, a legion and a rating, with
 * text keys chosen by whether the hero is the local player, a friend or someone else. Each row's
 * tooltip resolves its rating keys on demand from the session's legion thresholds.
 * `ScrollToPlayer` finds a row by hero id and scrolls so that row sits in the middle of the view.
 */
using System;
using System.Collections.Generic;

namespace Gui
{
    public sealed class RatingTableWidget : ContainerWidget
    {
        public const string TypeName = "rating_table";

        public RatingTableWidget()
        {
            Reset();
        }

        /// <summary>
        /// Count of leading rows, after sorting, that show their exact 1-based place; rows past it
        /// show a group label from `groups` instead.
        /// </summary>
        public uint mainGroupSize
        {
            get; set;
        }

        /// <summary>
        /// Rows to show; `OnUpdateData` sorts this list in place, so the caller's list order
        /// changes too.
        /// </summary>
        public List<SharedTypes.PvpTopHeroEntry> entries
        {
            get; set;
        }

        /// <summary>
        /// Rating thresholds with a display number each; `OnUpdateData` sorts this list in place,
        /// highest rating first.
        /// </summary>
        public List<SharedTypes.RatingTopValue> groups
        {
            get; set;
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void Reset()
        {
            // Set before `base.Reset` runs, so rows are stacked as a column.
            ContainerType = Gui.ContainerType.Column;
            
            base.Reset();
        }

        public override void OnUpdateData()
        {
            base.OnUpdateData();
            // Rows are rebuilt from scratch on every data update, so each row and its tooltip
            // handler exist only once.
            RemoveAllChilds();

            // With either list unset, the table is left empty.
            if (null == entries || null == groups)
                return;

            // Negating the comparison gives descending rating order, so the `Find` below meets the
            // highest threshold first.
            groups.Sort((SharedTypes.RatingTopValue lhs, SharedTypes.RatingTopValue rhs) => {return -lhs.rating.CompareTo(rhs.rating);});
            entries.Sort((SharedTypes.PvpTopHeroEntry lhs, SharedTypes.PvpTopHeroEntry rhs) =>
                {
                    // Rating outweighs id because its sign is doubled. For ratings 1500 vs 1400,
                    // the result is -2 plus or minus 1, still negative, so the 1500 hero comes
                    // first. Equal ratings fall back to descending `heroId`.
                    return Math.Sign(rhs.heroRating.CompareTo(lhs.heroRating)) * 2 + Math.Sign(rhs.heroId.CompareTo(lhs.heroId));
                });

            for (int index = 0; index < entries.Count; ++index)
            {
                var entry  = entries[index];
                // The enum value 0, 1 or 2 is appended to text keys below, e.g. a friend's name
                // uses `AS_Rating_Table_Name_1`.
                var type   = _GetEntryType(entry.heroId);
                var widget = AddChild<EntryWidget>(new EntryWidget(entry.heroId));

                // `index` is zero-based, so with `mainGroupSize` 3 the first three rows show 1, 2
                // and 3.
                if (index < mainGroupSize)
                {
                    widget.ratingPositon.Text = Common.TextManager.Singleton.ParseAndFormat("AS_Rating_Table_Position_" + (int)type, new object[] {(index + 1).ToString()});
                }
                else
                {
                    // Picks the first, and so highest, threshold the rating reaches. With groups
                    // at 2000 and 1800 and a rating of 1900, the 1800 group is chosen and its
                    // `number` is shown. A rating below every threshold falls to the plain ranked
                    // text.
                    var group = groups.Find((ratingGroup) => { return entry.heroRating >= ratingGroup.rating;});
                    if (group != null)
                        widget.ratingPositon.Text = Common.TextManager.Singleton.ParseAndFormat("AS_Rating_Table_Top", new object[] {group.number.ToString()});
                    else
                        widget.ratingPositon.Text = Common.TextManager.Singleton.GetText("AS_Rating_Table_Ranked");
                }

                {
                    string name = entry.heroName;
                    // Names over 20 characters are cut to 20 and given "...", so a shown name is
                    // at most 23 characters.
                    if (name.Length > PlayerNameLimit)
                    {
                        name = name.Substring(0, PlayerNameLimit);
                        name += "...";
                    }

                    widget.playerName.Text = Common.TextManager.Singleton.ParseAndFormat("AS_Rating_Table_Name_" + (int)type, new object[] {name});
                }

                // The legion index from `getLegion` picks the `AS_PvP_Legion_` text key, which is
                // then passed as the argument of the type-specific legion template.
                widget.playerLegion.Text = Common.TextManager.Singleton.ParseAndFormat(
                    "AS_Rating_Table_Legion_" + (int)type,
                    new object[] {Common.TextManager.Singleton.GetText("AS_PvP_Legion_" + GameCore.getSession().ratingsManagerData.getLegion(entry.heroRating).ToString())}
                );
                widget.playerRating.Text = Common.TextManager.Singleton.ParseAndFormat(
                    "AS_Rating_Table_Rating_" + (int)type,
                    new object[] { GameCore.getSession().ratingsManagerData.getLegion(entry.heroRating), Math.Round(entry.heroRating).ToString() }
                );
                // Shades every second row, starting with the second (odd indexes).
                widget.fill.Visible = (index % 2) == 1;

                // Captures `entry`, so each row's tooltip answers for its own hero. Keys not
                // listed here are left untouched.
                widget.ratingTooltip.ToolTip.Context += (string key, ref string value, ref bool result) => 
                {
                    if ("hero.rating_next" == key)
                    {
                        value  = "0";
                        result = true;

                        var session = GameCore.getSession();

                        // Reports the first value in `legionRatingNeed`, in list order, that is
                        // above the hero's rating; if none is, the value stays "0".
                        foreach (int legionNextRating in session.ratingsManagerData.legionRatingNeed)
                        {
                            if (entry.heroRating < legionNextRating)
                            {
                                value = legionNextRating.ToString();
                                break;
                            }
                        }
                    }
                    else if ("hero.rating_tooltip" == key)
                    {
                        var ratingsData = GameCore.getSession().ratingsManagerData;

                        // Chooses the second tooltip text only when the rating exceeds the last
                        // threshold in `legionRatingNeed`.
                        value  = ratingsData.legionRatingNeed[ratingsData.legionRatingNeed.Count - 1] < entry.heroRating ? "elo_rating.tooltip.l2" : "elo_rating.tooltip.l1";
                        result = true;
                        // The chosen tooltip text is formatted with its own resolver, which
                        // answers `hero.rating_next` by the same first-higher-threshold scan.
                        value  = Common.TextManager.Singleton.ParseAndFormat(value, new Common.ContextKeyResolver((string innerKey, ref string innerValue, ref bool innerResult) =>
                        {
                            if ("hero.rating_next" == innerKey)
                            {
                                innerValue  = "0";
                                innerResult = true;

                                foreach (int legionNextRating in ratingsData.legionRatingNeed)
                                {
                                    if (entry.heroRating < legionNextRating)
                                    {
                                        innerValue = legionNextRating.ToString();
                                        break;
                                    }
                                }
                            }
                        }));
                    }
                    else if ("hero.rating_legion" == key)
                    {
                        result = true;

                        var ratingsData = GameCore.getSession().ratingsManagerData;
                        // Resolves the hero's legion name from the `AS_PvP_Legion_<n>` key.
                        value = Common.TextManager.Singleton.ParseAndFormat(string.Format("AS_PvP_Legion_{0}", ratingsData.getLegion(entry.heroRating)));
                    }
                };
            }
        }

        public void ScrollToPlayer(ulong heroId)
        {
            // Matches the row whose stored `heroId` equals the given one; when no row matches,
            // nothing scrolls.
            EntryWidget entry = FindWidget<EntryWidget>((EntryWidget candidate) => {return candidate.heroId == heroId;});

            // The offset is the row's top, plus half the row's height, minus half the table's
            // height. For a row at y 500, 40 high, in a 400-high table, that gives 500 - 200 + 20
            // = 320, and `Scroll` receives its negation.
            if (null != entry)
                Scroll(-(entry.Position - new Geom2d.Vector(0, Height/2) + new Geom2d.Vector(0, entry.Height/2)));
        }

        /// <summary>
        /// Row kind; its numeric value (Me 0, Friend 1, Other 2) is appended to the row's text
        /// keys.
        /// </summary>
        private enum EntryType
        {
            Me,
            Friend,
            Other,
        }

        private const int PlayerNameLimit = 20;

        /// <summary>
        /// The local player takes priority. A hero is a Friend only when the friends cache holds
        /// its id.
        /// </summary>
        private EntryType _GetEntryType(ulong entryHeroId)
        {
            if (entryHeroId == GameCore.getSession().playerData.description.heroId)
                return EntryType.Me;
            else if (GameCore.getFriendsBarCache().getAllFriends().ContainsKey(new Protocol.ObjectId(entryHeroId)))
                return EntryType.Friend;

            return EntryType.Other;
        }

        /// <summary>
        /// One table row; the `BindWidget` names tie its properties to child widgets of those
        /// names.
        /// </summary>
        private sealed class EntryWidget : CustomWidget
        {
            public const string TypeName = "rating_table.entry";

            [BindWidget("Fill")]
            public Widget fill
            {
                get; private set;
            }

            [BindWidget("Number")]
            public RichTextWidget ratingPositon
            {
                get; private set;
            }

            [BindWidget("Name")]
            public RichTextWidget playerName
            {
                get; private set;
            }

            [BindWidget("Legion")]
            public RichTextWidget playerLegion
            {
                get; private set;
            }

            [BindWidget("Rating")]
            public RichTextWidget playerRating
            {
                get; private set;
            }

            [BindWidget("ratingTooltip")]
            public HintAreaWidget ratingTooltip
            {
                get; private set;
            }

            public ulong heroId
            {
                get; private set;
            }

            public EntryWidget(ulong heroId)
            {
                // Stored before `Reset` so the id is already set when the row is built;
                // `ScrollToPlayer` matches rows by it.
                this.heroId = heroId;

                Reset();
            }

            public override string GetTypeName()
            {
                return TypeName;
            }
        }
    }
}
