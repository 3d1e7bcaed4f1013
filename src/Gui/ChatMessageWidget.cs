/*
 * One chat line with hover buttons for private chat, duel and clan invite. Hovering tells the
 * parent ChatPanelWidget, which may call showButtons or hideButtons. The widget re-measures its
 * text height whenever its width changes and asks the panel to reposition its children when it is
 * invalid. OnUpdateData enables the clan invite button from the clan permission check.
 */
using System;


using Geom2d;
using Logic;
using UnityEngine;

namespace Gui
{
    public class ChatMessageWidget : CustomWidget
    {
        public const string TypeName = "chat_message";

        public ChatMessageWidget()
        {
            if (GetType() == typeof(ChatMessageWidget))
                Reset();
        }
        
        public ChatMessageWidget(ChatItem chatItem)
        {
            if (GetType() == typeof(ChatMessageWidget))
                Reset();

            _chatItem = chatItem;
            // The bound widget is expected to exist once Reset has run, since its text is set
            // directly.
            _messageText.Text = _chatItem.Text.ToString();
        }

        #region BindWidget

        [Widget.BindWidget("messageText")]
        protected RichTextWidget _messageText;

        [Widget.BindWidget("privateMessageButton")]
        protected ButtonWidget _privateMessageButton;

        [Widget.BindWidget("duelButton")]
        protected ButtonWidget _duelButton;

        [Widget.BindWidget("clanInvateButton")]
        protected ButtonWidget _clanInvateButton;

        [Widget.BindWidget("mouseHunter")]
        protected HintAreaWidget _mouseHunter;

        #endregion

        protected ChatItem _chatItem;

        public ChatItem ChatItem
        {
            get { return _chatItem; }
        }

        public RichTextWidget MessageTextWidget
        {
            get { return _messageText; }
        }

        #region Widget

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            _privateMessageButton.Listener += this.OnButtonEvent;
            _duelButton.Listener += this.OnButtonEvent;
            _clanInvateButton.Listener += this.OnButtonEvent;
            _mouseHunter.Listener += this.HintAreaListener;

            // The message takes the full width of its parent; OnUpdateState then computes the
            // height.
            Width = Parent.Width;
        }


        public void HintAreaListener(HintAreaWidget theWidget, HintAreaEvent theEvent, object theParam1, object theParam2, object theParam3)
        {
            if (theWidget == _mouseHunter)
            {
                switch (theEvent)
                {
                    case HintAreaEvent.Enter:
                        {
                            ChatPanelWidget pw = this.Parent as ChatPanelWidget;
                            if (pw != null)
                            {
                                // Only Enter is handled, and only when the parent is a
                                // ChatPanelWidget.
                                pw.onBeginShowChildButtons(this);
                            }
                        }
                        break;
                    case HintAreaEvent.Leave:
                       
                        break;
                }
            }
        }

        public void hideButtons()
        {
            _privateMessageButton.Visible = false;
            _duelButton.Visible = false;
            _clanInvateButton.Visible = false;
        }

        public void showButtons()
        {
            // Buttons appear only for messages from another player: PlayerId -1 and the local
            // player's own client id both show nothing.
            if (_chatItem.PlayerId != -1 
                && _chatItem.PlayerId != GameCore.getSession().playerData.description.clientId)
            {
                _privateMessageButton.Visible = true;
                _duelButton.Visible = true;
                // The invite button starts hidden and is shown only to the clan leader or to a
                // member whose type is OFFICER.
                _clanInvateButton.Visible = false;
                LogicSession session = GameCore.getSession();
                SharedTypes.ClanDescription clanDesc = session.playerData.clanDescription;
                if (clanDesc != null)
                {
                    if (clanDesc.leaderHeroId == session.playerData.description.heroId)
                    {
                        _clanInvateButton.Visible = true;
                    }
                    else if (clanDesc.members != null)
                    {
                        foreach (SharedTypes.ClanDescription.ClanMember member in clanDesc.members)
                        {
                            if (member.heroId == session.playerData.description.heroId)
                            {
                                if (member.memberType == SharedTypes.ClanDescription.ClanMember.MemberType.OFFICER)
                                {
                                    _clanInvateButton.Visible = true;
                                }
                                break;
                            }
                        }
                    }
                }
                
            }
        }
        
        public void OnButtonEvent(ButtonWidget theWidget,ButtonEvent theEvent,System.Object theParam)
        {
            if (theEvent == ButtonEvent.Click)
            {
                if (_privateMessageButton == theWidget)
                {
                    if (_chatItem.PlayerId != -1)
                    {
                        GameCore.getNetworkClient().startChatWithFriend(_chatItem.PlayerId);
                    }
                }
                else if (_duelButton == theWidget)
                {
                    // A HeroId of 0xFFFFFFFF disables both the duel and the invite actions.
                    if (_chatItem.HeroId != 0xFFFFFFFF)
                    {
                        GameCore.getSession().tryStartBattleWithHero(new Protocol.ObjectId(_chatItem.HeroId));
                    }
                }
                else if (_clanInvateButton == theWidget)
                {
                    if (_chatItem.HeroId != 0xFFFFFFFF)
                    {
                        Clans.ClanInviteManager.instance().sendInvite(_chatItem.HeroId, _chatItem.Nick);
                    }
                }
            }
        }

        private int iLastWidth = 0;
        public override void OnUpdateState()
        {
            base.OnUpdateState();

            // The text is re-measured only when the width changes. The widget's height follows the
            // wrapped text, so a narrower width gives a taller message.
            if (iLastWidth != Width)
            {
                _messageText.Size = _messageText.GetActualSize(Width);
                Size = new Geom2d.Size(Width, _messageText.Size.Height);
                iLastWidth = Width;
            }

            // Changes in this line's size shift the lines around it, so the panel lays its
            // children out again.
            if (mInvalid)
            {
                ChatPanelWidget pw = this.Parent as ChatPanelWidget;
                if (pw != null)
                {
                    pw.updateChildPositions();
                }
            }
        }


        public override void OnUpdateData()
        {
            base.OnUpdateData();

            LogicSession session = GameCore.getSession();
            SharedTypes.ClanDescription clanDesc = session.playerData.clanDescription;
            if (clanDesc == null)
            {
                _clanInvateButton.Enabled = false;
            }
            else
            {
                // Invite needs clan permission and an empty Chevron on the chat item.
                _clanInvateButton.Enabled
                    = clanDesc.checkPermission(SharedTypes.ClanDescription.ClanAction.InviteInClan, session.playerData.description.heroId)
                    && string.IsNullOrEmpty(_chatItem.Chevron)
                    ; 
            }
        }

        #endregion
    }
}
