/*
 * One row in the clan member list. It is built from a member record, and InvalidateData leads to
 * OnUpdateData, which fills in the truncated hero name, a colour-coded weekly contribution, the
 * level, a leader or officer icon, and rating values supplied through the rating text's context.
 * Clicking the row sets Selected, which reports the selection to the nearest ClanInfoWidget
 * ancestor; that list then deselects the other rows and positions its setup panel next to this
 * row.
 */
using UnityEngine;
using Logic;
using Common;
using AI;
using Protocol;
using ZalsaRio.UnityClient;
using SharedTypes;

namespace Gui
{
    public class ClanInfoItemWidget : CustomWidget
    {
        #region init

        public new const string TypeName = "ClanInfoItemWidget";
        /// <summary>
        /// Longer names are cut to this many characters and "..." is appended, so a 30-character
        /// name becomes 28 characters.
        /// </summary>
        public const int NameLength = 25;

        protected bool _bSelected = false;
        protected ClanInfoWidget _clanInfoWidget = null;
        
        [Widget.BindWidget("nameImage")]
        protected ImageWidget _nameImage;
        [Widget.BindWidget("name")]
        protected RichTextWidget _name;
        [Widget.BindWidget("ratingImage")]
        protected ImageWidget _ratingImage;
        [Widget.BindWidget("rating")]
        protected RichTextWidget _rating;
        [Widget.BindWidget("level")]
        protected RichTextWidget _level;
        [Widget.BindWidget("contributionShare")]
        protected RichTextWidget _contributionShare;
        [Widget.BindWidget("settings")]
        protected ImageWidget _settings;
        [Widget.BindWidget("selected")]
        protected ImageWidget _selected;

        public ClanInfoItemWidget()
        {
            if ( GetType() == typeof(ClanInfoItemWidget) )
            {
                Reset();
            }
        }

        public ClanInfoItemWidget(Clans.ClanInfoManager.ClanMemberInfo clanMember)
        {
            // The member is stored before InvalidateData, so the data update that follows has a
            // record to read.
            this.clanMember = clanMember;
            if (GetType() == typeof(ClanInfoItemWidget))
            {
                Reset();
            }
            InvalidateData();
        }

        #endregion

        #region properties

        public bool Selected
        {
            get
            {
                return _bSelected;
            }
            set
            {
                // Only a real change does anything. Only selecting notifies the list; when the
                // list then deselects other rows, they enter this setter with false and do not
                // notify again, so there is no loop.
                if (_bSelected != value)
                {
                    _bSelected = value;

                    if (clanInfoWidget != null && value)
                        clanInfoWidget.onSelectItem(this);

                    _selected.Visible = _bSelected;
                }
            }
        }

        public ClanInfoWidget clanInfoWidget
        {
            get
            {
                // The parent chain, starting with this widget, is searched until a ClanInfoWidget
                // is found. The result is cached, but a failed search leaves null and is repeated
                // on the next access.
                if (_clanInfoWidget == null)
                {
                    for (Widget aParent = this; aParent != null; aParent = aParent.Parent)
                    {
                        ClanInfoWidget aClanInfoWidget = aParent as ClanInfoWidget;
                        if (aClanInfoWidget != null)
                        {
                            _clanInfoWidget = aClanInfoWidget;
                            break;
                        }
                    }
                }
                return _clanInfoWidget;
            }
        }

        #endregion

        #region events
        public override string GetTypeName() { return TypeName; }

        [Widget.BindWidget("setupPanelItem")]
        public Widget setupPanelItem { get; private set; }

        public Clans.ClanInfoManager.ClanMemberInfo clanMember { get; private set; }

        #endregion

        #region overrides

        public override void MouseButtonClick(KeyCode theKey, Geom2d.Vector thePos, int theClickCount)
        {
            base.MouseButtonClick(theKey, thePos, theClickCount);
            Selected = true;
        }

        public override void OnUpdateData()
        {
            base.OnUpdateData();

            if (clanMember == null)
                return;

             LogicSession session = GameCore.getSession();

            string sHeroName = clanMember.sHeroName;
            if (sHeroName.Length > NameLength)
            {
                sHeroName = sHeroName.Substring(0, NameLength) + "...";
            }

            _name.Format(sHeroName);
            // The style key follows the sign of the weekly rating: zero is black, positive is
            // green and negative is red. The value is shown with one decimal place, so -1.5 is
            // shown as "-1.5" in red.
            _contributionShare.Format(clanMember.fWeekRating == 0 ? "CIIW_contributionShareBlack" :
                clanMember.fWeekRating > 0 ? "CIIW_contributionShareGreen" : "CIIW_contributionShareRed",
                       clanMember.fWeekRating.ToString("0.0"));

            _level.Format(clanMember.iLevel.ToString());

            // The leader icon needs a loaded clan description and a matching hero id; otherwise
            // only officers get an icon, and other members keep the image they already had.
            if ( session.playerData.clanDescription != null && clanMember.iHeroId == GameCore.getSession().playerData.clanDescription.leaderHeroId )
            {
                _nameImage.ImageId = "textures/interface/clans/view/ic_leader";
            }
            else if (clanMember.iMemberType == ClanDescription.ClanMember.MemberType.OFFICER)
            {
                _nameImage.ImageId = "textures/interface/clans/view/ic_officer";
            }

            // The handler answers only the ELO rating and legion index keys, both taken from this
            // member's rating. Any other key is left unresolved by this handler.
            _rating.Context += delegate(string key, ref string value, ref bool result)
            {
                switch (key)
                {
                    case "hero.elo_rating":
                        value = clanMember.iRating.ToString();
                        result = true;
                        break;
                    case "hero.legion_index":
                        value = GameCore.getSession().ratingsManagerData.getLegion(clanMember.iRating).ToString();
                        result = true;
                        break;
                }
            };
        }

        #endregion
    }
}
