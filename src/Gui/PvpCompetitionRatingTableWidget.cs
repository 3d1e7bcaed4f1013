/*
 * A column of rating rows for a PvP competition ladder, rebuilt from entries on each OnUpdateData.
 * Entries are sorted in place by points, battles and ELO, all descending. Each row's position and
 * name texts are styled by whether the hero is the player, a friend or someone else.
 * ScrollToPlayer finds a row by hero id and scrolls so that row sits mid-height.
 */
using System;
using System.Collections.Generic;
using Geom2d;

namespace Gui
{
  public class PvpCompetitionRatingTableWidget : ContainerWidget
  {
    public const string TypeName = "pvp_competition_rating_table";

    private const int playerNameLimit = 20;

    public PvpCompetitionRatingTableWidget()
    {
      Reset();
    }

    /// <summary>
    /// Rows before this index get type-styled position texts.
    /// </summary>
    public uint mainGroupSize { get; set; }

    public List<SharedTypes.PvpCompetitionLadderRecord> entries { get; set; }

    /// <summary>
    /// Rows from mainGroupSize up to this index show a plain position number; later rows show "-".
    /// </summary>
    public int topCount { get; set; }

    public override string GetTypeName()
    {
      return TypeName;
    }

    /// <summary>
    /// The container type is set before base.Reset.
    /// </summary>
    public override void Reset()
    {
      ContainerType = ContainerType.Column;
      base.Reset();
    }

    /// <summary>
    /// Offset -(rowPos - Height/2 + rowHeight/2). For example, a 400-high table, a row at y 1000
    /// and a row height of 40 give (0, -820).
    /// </summary>
    public void ScrollToPlayer(ulong heroId)
    {
      EntryWidget widget = this.FindWidget<EntryWidget>((entry) => entry.heroId == heroId);
      if (widget != null)
      {
        Scroll(-(widget.Position - new Vector(0, Height / 2) + new Vector(0, widget.Height / 2)));
      }
    }

    #region private

    /// <summary>
    /// A row that keeps its hero id so ScrollToPlayer can find it.
    /// </summary>
    sealed class EntryWidget : CustomWidget
    {
      public const string TypeName = "pvp_competition_rating_table.entry";

      public EntryWidget(ulong heroId)
      {
        this.heroId = heroId;
        Reset();
      }

      public ulong heroId { get; private set; }

      [BindWidget("Fill")]
      public Widget fill { get; private set; }

      [BindWidget("Number")]
      public RichTextWidget ratingPositon { get; private set; }

      [BindWidget("Level")]
      public RichTextWidget playerLevel { get; private set; }

      [BindWidget("Name")]
      public RichTextWidget playerName { get; private set; }

      [BindWidget("Points")]
      public RichTextWidget points { get; private set; }

      [BindWidget("Battles")]
      public RichTextWidget battles { get; private set; }

      [BindWidget("ELO")]
      public RichTextWidget elo { get; private set; }

      public override string GetTypeName()
      {
        return TypeName;
      }
    }

    private enum EntryType
    {
      Me,
      Friend,
      Other
    }

    /// <summary>
    /// The player's own hero is checked before the friends cache.
    /// </summary>
    private EntryType _GetEntryType(ulong entryHeroId)
    {
      if (entryHeroId == GameCore.getSession().playerData.description.heroId)
      {
        return EntryType.Me;
      }

      if (GameCore.getFriendsBarCache().getAllFriends().ContainsKey(new Protocol.ObjectId(entryHeroId)))
      {
        return EntryType.Friend;
      }

      return EntryType.Other;
    }

    /// <summary>
    /// All rows are removed and recreated on each call. Sort reorders the caller's list.
    /// </summary>
    public override void OnUpdateData()
    {
      base.OnUpdateData();

      RemoveAllChilds();

      if (entries == null) return;

      entries.Sort(Comparison);

      for (int i = 0; i < entries.Count; i++)
      {
        SharedTypes.PvpCompetitionLadderRecord entry = entries[i];
        EntryType type = _GetEntryType(entry.heroId);

        EntryWidget widget = AddChild(new EntryWidget(entry.heroId));

        // Rows inside the main group get a styled position text here, which the topCount branch
        // below leaves in place.
        if (i < mainGroupSize)
        {
          // The enum value is appended to the text id: Me gives 0, Friend 1 and Other 2.
          widget.ratingPositon.Text = Common.TextManager.Singleton.ParseAndFormat("AS_Rating_Table_Position_" + (int)type, new object[] { (i + 1).ToString() });
        }

        // Names over 20 characters are cut to 20 and get "..." appended; a null transliteration
        // shows "-".
        var playerName = Common.Translit.translit(entry.SaferHeroName) ?? "-";
        if (playerName.Length > playerNameLimit)
        {
          playerName = playerName.Substring(0, playerNameLimit);
          playerName += "...";
        }

        widget.playerName.Text = Common.TextManager.Singleton.ParseAndFormat("AS_Rating_Table_Name_" + (int)type, new object[] { playerName });

        // Fill is visible on odd rows for alternate shading.
        widget.fill.Visible = i % 2 == 1;

        if (i >= mainGroupSize && i < topCount)
        {
          // место в рейтинге 
          widget.ratingPositon.Text = (i + 1).ToString();
        }
        else if (i >= mainGroupSize)
        {
          widget.ratingPositon.Text = "-";
        }

        widget.playerLevel.Text = entry.heroLevel.ToString();

        widget.points.Text = entry.points.ToString();

        widget.battles.Text = entry.battles.ToString();

        widget.elo.Text = entry.elo.ToString();
      }
    }

    /// <summary>
    /// Nulls sort last. Otherwise higher points come first, then more battles, then higher ELO; for
    /// example 50 points beats 40, and at 50 each, 12 battles comes before 9.
    /// </summary>
    int Comparison(SharedTypes.PvpCompetitionLadderRecord l1, SharedTypes.PvpCompetitionLadderRecord l2)
    {
      if (l1 == l2) return 0;
      if (l1 == null) return 1;
      if (l2 == null) return -1;

      if (l1.points != l2.points)
        return l2.points > l1.points ? 1 : -1;

      if (l1.battles != l2.battles)
        return l2.battles - l1.battles;

      if (l1.elo == l2.elo) return 0;

      return l2.elo > l1.elo ? 1 : -1;
    }

    #endregion
  }
}
