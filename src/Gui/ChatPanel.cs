/*
 * Chat data is modelled in three types. ChatItem holds one message with its channel, text, nick,
 * chevron, player id and hero id. ChatChannel keeps its items in first-in, first-out order and has
 * a display colour. ChatTab groups channel ids in an ascending list with one active channel, and
 * mirrors its text and tooltip onto an optional button widget. Every lookup in ChatTab uses
 * BinarySearch, so the id list must stay sorted; AddChannel keeps it that way.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Common;
using AI;
using Logic;
using Graphics;
using Protocol;
using SharedTypes;

namespace Gui
{
    public class ChatItem
    {
        public ChatItem(uint theChannelId, string theText, string theNick, string theChevron, int thePlayerId, ulong theHeroId)
        {
            ChannelId = theChannelId;
            Text = theText;
            PlayerId = thePlayerId;
            Nick = theNick;
            Chevron = theChevron;
            HeroId = theHeroId;
        }
        public uint ChannelId { get { return mChannelId; } set { mChannelId = value; } }
        public string Text { get { return mText; } set { mText = value; } }
        public string Nick { get { return mNick; } set { mNick = value; } }
        public string Chevron { get { return mChevron; } set { mChevron = value; } }
        public int PlayerId { get { return mPlayerId; } set { mPlayerId = value; } }
        public ulong HeroId { get { return mHeroId; } set { mHeroId = value; } }
        protected uint mChannelId = ChatChannel.InvalidId;
        protected string mText = string.Empty;
        protected int mPlayerId = -1;
        protected string mNick = string.Empty;
        protected string mChevron = string.Empty;
        protected ulong mHeroId = uint.MaxValue; 
    }

    public class ChatChannel
    {
        public ChatChannel(uint theId) { mId = theId; }
        public Color Color { get { return mColor; } set { mColor = value; } }
        public int ItemCount { get { return mItems.Count; } }

        /// <summary>
        /// Enumerates items oldest first without removing them, so a channel can be walked with
        /// foreach.
        /// </summary>
        public Queue<ChatItem>.Enumerator GetEnumerator() { return mItems.GetEnumerator(); }
        /// <summary>
        /// Each new item is stamped with this channel's id, so callers never pass the channel id
        /// themselves.
        /// </summary>
        public ChatItem EnqueueItem(string theText, string theNick, string theChevron, int thePlayerId, ulong theHeroId)
        {
            ChatItem aChatItem = new ChatItem(mId, theText, theNick, theChevron, thePlayerId, theHeroId);

            mItems.Enqueue(aChatItem);
            return aChatItem;
        }
        /// <summary>
        /// Queue&lt;T&gt;.Dequeue throws InvalidOperationException when the queue is empty, so
        /// callers should check ItemCount first.
        /// </summary>
        public ChatItem DequeueItem() { return mItems.Dequeue(); }

        public const uint SYSTEM_CHANNEL    = 0;
        public const uint BATTLE_CHANNEL    = 1;
        public const uint CLAN_CHANNEL      = 2;
        public const uint GLOBAL_CHANNEL    = 3;
        public const uint BATTLE_LOG_CHANNEL = 4;
        public static readonly uint InvalidId = uint.MaxValue;

        protected Queue<ChatItem> mItems = new Queue<ChatItem>();
        protected Color mColor = Color.white;
        protected uint mId = InvalidId;
    }

    public class ChatTab
    {
        /// <summary>
        /// A tab built this way has no channels and its active id stays InvalidId until AddChannel
        /// is called.
        /// </summary>
        public ChatTab() { mChannelIds.Clear(); mWidget = null;  }
        /// <summary>
        /// A one-element list is sorted by definition, so this channel is searchable and becomes
        /// the active one straight away.
        /// </summary>
        public ChatTab(uint theChannelId, string theNameId)
        { 
            mChannelIds.Add(theChannelId);
            mActiveChannelId = theChannelId;
            mWidget = null;         
        }

        public List<uint> ChannelIds { get { return mChannelIds; } }
        public int ChannelCount { get { return mChannelIds.Count; } }
        public uint ActiveChannelId { 
            get { return mActiveChannelId; } 
            set 
            {
                // Ids the tab does not contain are ignored without error, so the active channel is
                // always one of the tab's channels or InvalidId.
                int anIndex = mChannelIds.BinarySearch(value);
                if (anIndex >= 0) { mActiveChannelId = value; }
            } 
        }

        /// <summary>
        /// The text is resolved through TextManager and copied to the widget only if one is
        /// attached; assigning Widget later does not copy the text or tooltip stored earlier.
        /// </summary>
        public string TextId { set { mText = TextManager.Singleton.GetText(value); if (mWidget != null) {mWidget.Text = mText;} } }
        public string Text { get { return mText; } set { mText = value; if (mWidget != null) {mWidget.Text = mText;} } }

        public string ToolTipText { get { return mToolTipText; } set { mToolTipText = value; if (mWidget != null) {mWidget.ToolTip.Text = mToolTipText;} } }
        public string ToolTipTextId { set { mToolTipText = TextManager.Singleton.GetText(value); if (mWidget != null) {mWidget.ToolTip.Text = mToolTipText;} } }

        public AnimatedButtonWidget Widget { get { return mWidget; } set  { mWidget = value; } }
        public bool AnimationEnabled { get { return mIsAnimated; } set { mIsAnimated = value; } }
        public bool HideEnabled { get { return mHideEnabled; } set { mHideEnabled = value; } }

        public bool AddChannel(uint theChannelId)
        {
            // A duplicate id returns false. A new id is appended and the list is then re-sorted so
            // that BinarySearch stays valid. The added id becomes active only when no channel was
            // active.
            if (mChannelIds.BinarySearch(theChannelId) >= 0) { return false; }
            mChannelIds.Add(theChannelId);
            mChannelIds.Sort();
            if (mActiveChannelId == ChatChannel.InvalidId) { mActiveChannelId = theChannelId; }
            return true;
        }
        public bool RemoveChannel(uint theChannelId)
        {
            int anIndex = mChannelIds.BinarySearch(theChannelId);
            if (anIndex < 0) { return false; }
            mChannelIds.RemoveAt(anIndex);
            if (theChannelId == mActiveChannelId) 
            { 
                // When the active channel is removed, the largest remaining id takes its place.
                // For example, with channels {0, 1, 3} and 1 active, removing 1 makes 3 active;
                // removing the last channel sets InvalidId.
                if (mChannelIds.Count > 0) { mActiveChannelId = mChannelIds[mChannelIds.Count - 1];}
                else { mActiveChannelId = ChatChannel.InvalidId; }
            }
            return true;
        }

        public bool ContainChannel(uint theChannelId) { return mChannelIds.BinarySearch(theChannelId) >= 0; }

        protected AnimatedButtonWidget mWidget = null;

        protected bool mHideEnabled = false;
        protected bool mIsAnimated = false;

        protected List<uint> mChannelIds = new List<uint>(1);
        protected string mText = string.Empty;
        protected string mToolTipText = string.Empty;
        protected uint mActiveChannelId = ChatChannel.InvalidId;
    }
}
