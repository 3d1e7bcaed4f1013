/*
 * The clan member list. OnUpdateData hides the setup panel, clears the existing rows, and asks
 * ClanInfoManager for members; the callback adds one ClanInfoItemWidget per member, stacked
 * vertically. When a row is selected, onSelectItem deselects the other rows. It also decides from
 * the player's role whether to show the setup panel beside the selected row and which size of
 * settings form its button opens.
 */
using System.Collections.Generic;
using UnityEngine;
using Logic;
using Common;
using AI;
using Protocol;
using ZalsaRio.UnityClient;
using SharedTypes;

namespace Gui
{
    public class ClanInfoWidget : CustomWidget
    {
        #region init

        public new const string TypeName = "ClanInfoWidget";

        [Widget.BindWidget("panel")]
        protected PanelWidget _panel;
        [Widget.BindWidget("scroll")]
        protected ScrollBarWidget _scroll;
        [Widget.BindWidget("setupPanel")]
        protected Widget _setupPanel;
        [Widget.BindWidget("setup")]
        protected ButtonWidget _setup;

        /// <summary>
        /// The first data update passes false to updateData, and every later update passes true.
        /// </summary>
        bool _bQuickLoad = false;

        public ClanInfoWidget()
        {
            if ( GetType() == typeof(ClanInfoWidget) )
            {
                Reset();
            }
        }

        #endregion

        #region events

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
        }

        public override string GetTypeName() { return TypeName; }

        #endregion

        #region logic

        internal void onSelectItem( ClanInfoItemWidget clanInfoItemWidget )
        {
            // For every other row, this clears the selection; the else branch handles the row that
            // was just selected.
            _panel.ForEachChild(false, delegate(Widget widget)
            {
                ClanInfoItemWidget item = widget as ClanInfoItemWidget;
                if (item != null && item != clanInfoItemWidget)
                {
                    item.Selected = false;
                }
                else
                {
                    LogicSession session = GameCore.getSession();
                
                    ulong leaderHeroId = session.playerData.clanDescription.leaderHeroId;
                    ulong playerHeroId = session.playerData.description.heroId;
                    ulong itemHeroId = item.clanMember.iHeroId;

                    // The panel is shown when the leader views another member, or when anyone
                    // views their own row. A leader viewing another member gets the Big form; a
                    // player viewing their own row gets the Small form; a non-leader viewing
                    // someone else sees no panel.
                    bool bSetupPanelVisible = (leaderHeroId == playerHeroId && itemHeroId != playerHeroId);
                    bSetupPanelVisible |= (itemHeroId == playerHeroId);

                    ClanSettingsForm.FormMode formMode = ClanSettingsForm.FormMode.Small;

                    if (leaderHeroId == playerHeroId && leaderHeroId != itemHeroId)
                    {
                        formMode = ClanSettingsForm.FormMode.Big;
                    }

                    _setupPanel.Visible = bSetupPanelVisible; 
                    // Adding the row's anchor, the row's position and the panel's position places
                    // the setup panel beside the anchor inside this widget.
                    _setupPanel.Position = item.setupPanelItem.Position + item.Position + _panel.Position;
                    // The listener is assigned rather than added, so the button opens the form
                    // only for the most recently selected member.
                    _setup.Listener = delegate(ButtonWidget theWidget, ButtonEvent theEvent, object theParam)
                    {
                        if (theEvent == ButtonEvent.Click)
                        {
                            ClanSettingsForm.show(item.clanMember, formMode);
                        }
                    };
                }
            });
        }

        #endregion

        #region overrides

        public override void OnUpdateData()
        {
            base.OnUpdateData();

            _setupPanel.Visible = false;
            _setup.Listener = null;

            LogicSession session = GameCore.getSession();

            _panel.RemoveAllChilds();
            Clans.ClanInfoManager.instance.updateData(_bQuickLoad, delegate(List<Clans.ClanInfoManager.ClanMemberInfo> result)
            {
                int count = 0;

                foreach (Clans.ClanInfoManager.ClanMemberInfo member in result)
                {
                    ClanInfoItemWidget item = _panel.AddChild<ClanInfoItemWidget>(new ClanInfoItemWidget(member));
                    // Row i is placed at i times the row height; with 30-pixel rows, the third row
                    // sits at y = 60.
                    item.Position = new Geom2d.Vector(0, count * item.Height);
                    count++;
                }           
            });
            _bQuickLoad = true;
        }

        #endregion

    }
}
