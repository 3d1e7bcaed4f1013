/*
 * The clan leaderboard. On the first data update it requests the top list from the server, decodes
 * each entry's names, passes them through FoulFilter, and caches the entries sorted by rating from
 * highest to lowest; later updates rebuild the rows from this cache. _onUpdateData adds one row
 * per cached entry and selects the row for the player's own clan. If that clan is missing from the
 * list and the server reported a place for it, an extra row is appended below the others.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Logic;
using Common;
using AI;
using Protocol;

using ZalsaRio.UnityClient;

namespace Gui
{
    public class ClanTopWidget : CustomWidget
    {
        #region init

        public new const string TypeName = "ClanTopWidget";

        static readonly private Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ClanTopWidget));

        [Widget.BindWidget("panel")]
        protected PanelWidget _panel;

        public ClanTopWidget()
        {
            if ( GetType() == typeof(ClanTopWidget) )
            {
                Reset();
            }
        }

        #endregion

        #region events

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            // The data is invalidated each time the widget is attached, so the rows are rebuilt on
            // every attachment.
            InvalidateData();
        }

        public override string GetTypeName() { return TypeName; }

        #endregion

        #region logic

        public void onSelectItem(ClanTopItemWidget clanTopItemWidget)
        {
            _panel.ForEachChild(false, delegate(Widget widget)
            {
                ClanTopItemWidget item = widget as ClanTopItemWidget;
                if (item != null && item != clanTopItemWidget)
                {
                    item.Selected = false;
                }
            });
        }

        private List<CalnTopItem> _calnTopCollection = new List<CalnTopItem>();

        public class CalnTopItem : IComparable
        {
            /// <summary>
            /// The short name is wrapped in the clan prefix and suffix from the session's base
            /// coefficients. ulong.Parse throws on an id that is not numeric.
            /// </summary>
            public CalnTopItem(  string id, double rating, string fullName, string shortName )
            {
                this.id = id;
                this.rating = rating;
                this.fullName = fullName;

                BaseCoefficients baseCoefficients = GameCore.getSession().baseCoefficients;
                string sPrefix = baseCoefficients.clan_shortNamePrefix;
                string sSuffix = baseCoefficients.clan_shortNameSuffix;

                this.shortName = string.Format("{0}{1}{2}", sPrefix, shortName, sSuffix);

                iId = ulong.Parse(id);
            }
            #region IComparable implementation
            /// <summary>
            /// The comparison is reversed, so List.Sort puts the highest rating first; with ratings
            /// 500 and 800, the 800 entry comes first. Any object that is not a CalnTopItem
            /// compares as greater.
            /// </summary>
            int IComparable.CompareTo(object obj)
            {
                CalnTopItem other = obj as CalnTopItem;
                if (other != null)
                {
                    return other.rating.CompareTo(rating);
                }
                return 1;
            }
            #endregion

            public ulong iId { get; private set; }
            public string id { get; private set; }
            public double rating {get; private set;}
            public string fullName { get; private set; }
            public string shortName { get; private set; }
        }

        /// <summary>
        /// True only when the player has a clan and that clan was not found among the server's ids;
        /// it controls whether the extra row is appended.
        /// </summary>
        bool _bAddOurClan = false;
        int _selfClanPlaceInTheTop = 0;

        #endregion

        #region overrides

        public override void OnUpdateData()
        {
            base.OnUpdateData();

            LogicSession session = GameCore.getSession();

            _panel.RemoveAllChilds();

            // The server is asked only while the cache is empty, so an empty response leads to a
            // new request on the next update.
            if (_calnTopCollection.Count <= 0)
            {
                session.serverLocation.getClanTop(delegate(SharedTypes.ClanTop result, int status)
                {
                    // Any non-zero status leaves the panel empty, since its rows were already
                    // removed.
                    if (status == 0)
                    {
                        SharedTypes.ClanDescription ourClanDesc = session.playerData.clanDescription;
                        _bAddOurClan = ourClanDesc != null;
                        _calnTopCollection.Clear();

                        if (result != null && result.ids != null)
                        {
                            for (int i = 0; i < result.ids.Count; i++)
                            {
                                // Для показа в таблице и для сортировки последовательно разбираем запись рейтинга Клуба.
                                SharedTypes.ClanTop.Names clanNames = SharedTypes.ClanTop.Names.deserialiseFromString(result.names[i]);
                                
                                CalnTopItem item = new CalnTopItem(result.ids[i],
                                                                   result.ratings[i],
                                                                   clanNames != null ? FoulFilter.Instance.fixString(clanNames.fullName) : "none",
                                                                   clanNames != null ? FoulFilter.Instance.fixString(clanNames.shortName) : "none");
                                _calnTopCollection.Add(item);

                                // Определим, присутствует ли наш клуб в списке
                                if (_bAddOurClan && ourClanDesc.clanId == item.iId)
                                {
                                    _bAddOurClan = false;
                                }
                            }

                            // Stored only when ids were received; the extra row needs a positive
                            // place.
                            _selfClanPlaceInTheTop = result.selfClanPlaceInTheTop;
                        }
                        else
                        {
                            _bAddOurClan = false;
                        }

                        _calnTopCollection.Sort();
                        _onUpdateData( );
                    }
                });
            }
            else
            {
                _onUpdateData( );
            }
        }

        private void _onUpdateData()
        {
            LogicSession session = GameCore.getSession();
            SharedTypes.ClanDescription ourClan = session.playerData.clanDescription;

            int count = 0;
            ClanTopItemWidget selectItem = null;

            count = 0;
            for (; count < _calnTopCollection.Count; count++)
            {
                ClanTopItemWidget item = _panel.AddChild<ClanTopItemWidget>(new ClanTopItemWidget());
                item.Init(_calnTopCollection[count], count);
                item.Position = new Geom2d.Vector(0, count * item.Height);

                // Matching is done by numeric clan id, so the player's own row is selected after
                // the loop.
                if (ourClan != null && _calnTopCollection[count].iId == ourClan.clanId)
                {
                    selectItem = item;
                }
            }

            // The extra row is added only when the clan is absent from the list, has a positive
            // place, and no row was matched. Init adds one to the index, so a stored place of 57
            // is shown as 58.
            if (_bAddOurClan && ourClan != null && _selfClanPlaceInTheTop > 0 && selectItem == null)
            {
                CalnTopItem addedItem = new CalnTopItem( ourClan.clanId.ToString(),
                                                         ourClan.rating,
                                                         ourClan.name,
                                                         ourClan.chevron);

                ClanTopItemWidget item = _panel.AddChild<ClanTopItemWidget>(new ClanTopItemWidget());
                item.Init(addedItem, _selfClanPlaceInTheTop);
                item.Position = new Geom2d.Vector(0, item.Height * count);

                selectItem = item;
            }

            if (selectItem != null)
            {
                // Selecting the row notifies this widget through onSelectItem, which deselects
                // every other row.
                selectItem.Selected = true;
            }

        }

        #endregion

    }
}
