/*
 * A small invite dialog that either opens directly or lets the social network or game session send
 * friend invites. The static inviteFriends entry point decides which: while one of the three
 * invite tutorial steps is enabled it marks that step finished and shows the form, otherwise it
 * invites straight away. The form picks its texts and image from whether the social network
 * supports the X2 experience, a flag read once at construction. Any click closes the form; a click
 * on the yes button starts the invite, and the static Statistics_LogAction flag decides whether
 * one statistics event is sent about the choice.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Gui
{
    public class InviteFriendForm : Form
    {
        /// <summary>
        /// Static, so it is shared by every instance. It is cleared as soon as it is used, so each
        /// time it is set true at most one statistics event follows, from whichever click path
        /// reaches it first.
        /// </summary>
        public static bool Statistics_LogAction = false;

        public bool bYes = false;
        public const string TypeName = "InviteFriendForm";

        [Widget.BindWidget("yesButton")]
        private ButtonExWidget _yesButton;

        [Widget.BindWidget("title")]
        private RichTextWidget _titleText;

        [Widget.BindWidget("text")]
        private RichTextWidget _textText;

        [Widget.BindWidget("print")]
        private ImageWidget _printImage;

        private bool _isX2;

        public InviteFriendForm()
        {
            // Reset runs only when the object is exactly this class, not a subclass.
            if (GetType() == typeof(InviteFriendForm))
            {
                this.Reset();
            }

            SocialNetworkApi snApi = GameCore.getSocialNetworkApi();
            // Read once here rather than on each activation; a missing social network API counts
            // as no X2 support.
            _isX2 = snApi != null && snApi.IsSupportedExpX2();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public static Form inviteFriends()
        {
            // The steps are checked in order, so only the first enabled one (Invite1 before
            // Invite2 before Invite3) is marked finished per call.
            if (TutorialManager.Singleton.Enabled(TutorialPart.Invite1))
            {
                TutorialManager.Singleton.SetFinished(TutorialPart.Invite1);
            }
            else if (TutorialManager.Singleton.Enabled(TutorialPart.Invite2))
            {
                TutorialManager.Singleton.SetFinished(TutorialPart.Invite2);
            }
            else if (TutorialManager.Singleton.Enabled(TutorialPart.Invite3))
            {
                TutorialManager.Singleton.SetFinished(TutorialPart.Invite3);
            }
            else
            {
                // With no invite tutorial pending, the dialog is skipped entirely and callers get
                // null instead of a form.
                GameCore.getSession().inviteFriends();
                return null;
            }

            return show();
        }

        public static Form show()
        {
            InviteFriendForm form = Manager.Singleton.ActivateForm(TypeName, true) as InviteFriendForm;
            return form;
        }

        public void close()
        {
            Manager.Singleton.DeactivateForm(this);
        }

        public override void OnActivate()
        {
            base.OnActivate();

            _titleText.TextId = _isX2 ? "IFF_TitleTmpl" : "IFF_TitleNoX2Tmpl";
            _textText.TextId = _isX2 ? "IFF_TextTmpl" : "IFF_TextNoX2Tmpl";
            _printImage.Visible = _isX2;
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);

            switch (theEvent)
            {
                case ButtonEvent.Click:
                    {
                        SocialNetworkApi snApi = GameCore.getSocialNetworkApi();
                        Logic.LogicSession session = GameCore.getSession();
                        if (theButton == _yesButton)
                        {
                            // The network's own invite dialog is used only when an API exists and
                            // it does not support user-defined invites; with no API at all the
                            // session path below is taken.
                            if (snApi != null && !snApi.IsSupportedUserDefinedInvite())
                            {
                                snApi.InviteFriends(null, null,
                                    (System.Collections.Generic.List<string> result) =>
                                    {
                                        if (Statistics_LogAction)
                                        {
                                            Statistics_LogAction = false;

                                            string buttonId = "Ignore";
                                            // A first entry longer than two characters whose tail
                                            // from index 2 is not "0" counts as accepted: "r=3"
                                            // gives "3", so Accept; "r=0" gives Ignore, as do an
                                            // empty list and a two-character string.
                                            if (result != null && result.Count > 0 && result[0].Length > 2 && result[0].Substring(2) != "0")
                                            {
                                                buttonId = "Accept";
                                            }

                                            snApi.SendCustomEventStatisticsJS(buttonId, "Basic", "Share", "InviteFriends",
                                                null,
                                                session != null ? session.playerData.description.level.ToString() : null);
                                        }
                                        return;
                                    });
                            }
                            else
                            {
                                // The flag is passed on before it is cleared, so the session
                                // decides about logging on this path.
                                GameCore.getSession().inviteFriends(Statistics_LogAction);

								Statistics_LogAction = false;
                            }
                        }
                        else if (Statistics_LogAction && snApi != null)
                        {
                            Statistics_LogAction = false;

                            snApi.SendCustomEventStatisticsJS("Ignore", "Basic", "Share", "InviteFriends",
                                null,
                                session != null ? session.playerData.description.level.ToString() : null);
                        }

                        close();
                    }
                    break;
            }
        }
    }
}
