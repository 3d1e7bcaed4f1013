/*
 * Guides the player to defeat one specific army, whose id comes from a quest counter. It reuses
 * KillSomeone's find-blink-attack flow and matches widgets by army id. For quest UID 807060333 the
 * script does not end when battle starts. Instead it steps through its own stages: it blinks the
 * dungeon invite button, then the first invitable friend, then the invite button again, and
 * finishes when the invite is clicked. An unexpected form, friend or missing button along the way
 * stops the script.
 */
using System;
using Common;
using Common.Logger;
using Logic;
using Gui;

namespace Goto
{
    public class KillArmy : KillSomeone
    {
        /// <summary>
        /// Номера этапов сценария
        /// </summary>        
        private enum Stage
        {
            Unknown = 0,
            WaitShowDungeonFriendsForm,
            WaitShowInvite50FriendsForm,
            WaitClickInviteFriend,
            WaitClickSelectFriend,
        }

        static readonly private Logger _log = Logger.get(typeof(KillArmy));

        /// <summary>
        /// Follow-up step, kept apart from KillSomeone's private Stage, which drives the attack
        /// part. It stays Unknown until _onFinishedScript starts the follow-up.
        /// </summary>
        private Stage _currStage = Stage.Unknown;

        /// <summary>
        /// Name of the highlighted friend, compared on click to check that the player picked that
        /// entry.
        /// </summary>
        private string _friendName = string.Empty;

        protected KillArmy(Logic.CQuest quest, Logic.CQuestStage questStage, uint armyId) : 
            base (ScriptType.KilledArmy, quest, questStage, armyId)
        { 
        }

        /// <summary>
        /// Установить _armyId
        /// </summary>		
        static public KillArmy create(Logic.CQuest quest, Logic.CQuestStage questStage, Logic.CCounter counter)
        {
            // The army id is extracted from the counter name and 0 counts as failure. The null
            // result then leaves GotoManager's current script in place.
            uint aid = Logic.CCounter.extractCounterID(counter.name);
            if (aid == 0)
            {
                _log.Error("KillArmy.create(): Can't extract army id from counter name='{0}', questId={1}", counter.name, quest.UID);
                return null;
            }
            
            return new KillArmy(quest, questStage, aid);
        }

        protected override bool _checkWidget(ArmyNodeWidget anw)
        {
            // Only a widget for exactly this counter's army counts.
            return _armyId == anw.data.armyId;
        }

        protected override void _onFinishedScript()
        {
            // обрабатывается квест #13 в котором нужно победить особую армию, а затем пригласить любого друга в подземелье
            if (_quest.UID == 807060333)
            {
                // Instead of stopping, clears the army blink and waits for the dungeon friends
                // form.
                _blinkingWidget.reset();
                _currStage = Stage.WaitShowDungeonFriendsForm;
                return;        
            }

            _sendStatistic(false);
            stop();
        }

        public override void onShowDungeonFriendsForm(Gui.DungeonFriendsForm form)
        {
            base.onShowDungeonFriendsForm(form);

            // A null form, or a call outside the follow-up, is ignored without stopping the
            // script.
            if (form == null)
            {
                return;
            }

            if (_currStage != Stage.WaitShowDungeonFriendsForm)
            {
                return;
            }

            ButtonWidget btn = form.getInviteButton();
            if (btn == null || btn.Visible == false || btn.Enabled == false)
            {
                stop();
                return;
            }

            _blinkingWidget.beginBlink(btn);
            _currStage = Stage.WaitShowInvite50FriendsForm;            
        }

        public override void onGetFirstInviteDungeonFriend(FriendListItemWidget widget)
        {
            base.onGetFirstInviteDungeonFriend(widget);

            if (_currStage != Stage.WaitShowInvite50FriendsForm)
            {
                return;
            }

            if (widget == null)
            {
                InfoMessageTask task = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
                task.setTitle("MT_Warning");
                task.setText("IF_GotoScriptDungeonFriendNotFound");
                _session.addTask(task);
                stop();
                return;
            }

            // Moves the blink from the invite button to the friend entry.
            _blinkingWidget.reset();
            _blinkingWidget.beginBlink(widget);
            _friendName = widget.FriendName;
            _currStage = Stage.WaitClickSelectFriend;
        }

        public override void onClickFriendListItemWidget(Invite50FriendsForm form, FriendListItemWidget widget)
        {
            base.onClickFriendListItemWidget(form, widget);

            if (form == null || widget == null)
            {
                stop();
                return;
            }

            if (_currStage != Stage.WaitClickSelectFriend)
            {
                stop();
                return;
            }

            // Clicking a different friend, or a form without an invite button, aborts the
            // guidance.
            if (_friendName.Equals(widget.FriendName) == false || form.getInviteButton() == null)
            {
                stop();
                return;
            }

            _blinkingWidget.reset();
            _blinkingWidget.beginBlink(form.getInviteButton());
            _currStage = Stage.WaitClickInviteFriend;
        }

        public override void onClickInviteDungeonFriend()
        {
            // There is no stage check here: any invite click while the script is running ends it
            // with a statistic.
            base.onClickInviteDungeonFriend();
            _sendStatistic(false);
            stop();
        }        
    }
}
