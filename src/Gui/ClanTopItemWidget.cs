/*
 * One row in the clan ranking table. Init stores the display strings and requests a data update.
 * OnUpdateData then formats the place, alias, name and rating, using a selected style when the row
 * is selected and a plain style otherwise. Setting Selected also reformats the text and notifies
 * the nearest ClanTopWidget ancestor so that the other rows are deselected.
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
    public class ClanTopItemWidget : CustomWidget
    {
        #region init

        public new const string TypeName = "ClanTopItemWidget";

        protected bool _bSelected = false;
        protected ClanTopWidget _clanTopWidget = null;

        [Widget.BindWidget("place")]
        protected RichTextWidget _place;
        [Widget.BindWidget("alias")]
        protected RichTextWidget _alias;
        [Widget.BindWidget("clan")]
        protected RichTextWidget _clan;
        [Widget.BindWidget("rating")]
        protected RichTextWidget _rating;
        [Widget.BindWidget("selected")]
        protected ImageWidget _selected;

        string _sPlace = string.Empty;
        string _sAlias = string.Empty;
        string _sName  = string.Empty;
        string _sRating = string.Empty;

        public ClanTopItemWidget()
        {
            if (GetType() == typeof(ClanTopItemWidget))
            {
                Reset();
            }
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
                // Selecting notifies the table first. The text is then reformatted so the style
                // switches between the selected and the simple key.
                if (_bSelected != value)
                {
                    _bSelected = value;

                    if (clanTopWidget != null && value)
                        clanTopWidget.onSelectItem(this);

                    _selected.Visible = value;
                    _updateText();
                }
            }
        }

        public ClanTopWidget clanTopWidget
        {
            get
            {
                // The parent chain, starting with this widget, is searched and the first
                // ClanTopWidget found is cached; a failed search repeats on the next access.
                if (_clanTopWidget == null)
                {
                    for (Widget aParent = this; aParent != null; aParent = aParent.Parent)
                    {
                        ClanTopWidget aClanTopWidget = aParent as ClanTopWidget;
                        if (aClanTopWidget != null)
                        {
                            _clanTopWidget = aClanTopWidget;
                            break;
                        }
                    }
                }
                return _clanTopWidget;
            }
        }

        #endregion

        #region events

        public void Init(ClanTopWidget.CalnTopItem clanTop, int iIndex)
        {
            // The index is zero-based and shown as one higher, so index 0 shows "1". The rating is
            // truncated by the int cast, so 1234.9 shows "1234".
            _sPlace = (iIndex + 1).ToString();
            _sAlias = clanTop.shortName;
            _sName = clanTop.fullName;
            _sRating = ((int)clanTop.rating).ToString();

            InvalidateData();
        }

        /// <summary>
        /// All four fields share one style key, so the whole row changes style together.
        /// </summary>
        void _updateText()
        {
            _place.Format(_bSelected ? "CTIW_Selected" : "CTIW_Simple", _sPlace );
            _alias.Format(_bSelected ? "CTIW_Selected" : "CTIW_Simple", _sAlias );
            _clan.Format(_bSelected ? "CTIW_Selected" : "CTIW_Simple", _sName );
            _rating.Format(_bSelected ? "CTIW_Selected" : "CTIW_Simple", _sRating );
        }

        public override string GetTypeName() { return TypeName; }

        #endregion

        #region overrides

        public override void OnUpdateData()
        {
            base.OnUpdateData();

            _updateText();
        }

        #endregion

    }
}
