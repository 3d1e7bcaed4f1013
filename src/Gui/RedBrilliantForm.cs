/*
 * Offer dialog that lists up to five red brilliant purchase options, cheapest first, with a
 * countdown of the offer's remaining life. show activates the form and sends an "Enter" statistics
 * event. OnActivate dismisses the waiting form and rebuilds the buttons through _init. OnUpdate
 * refreshes the countdown about once a second and closes the form once the offer is no longer
 * present. A click on a built button buys the offer held by its RedBrilliantFormBtn child, while
 * the close button sends "Leave" and runs the optional callback through close.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Gui
{
    public class RedBrilliantForm : Form
    {
        public new const string TypeName = "RedBrilliantForm";
        /// <summary>
        /// Set to true on every purchase click; nothing here sets it back to false.
        /// </summary>
        public static bool PurchaseMadeFromThisForm = false;

        [BindWidget("globalCloseBtn")]
        protected ButtonWidget _closeBtn;
        [BindWidget("buttonPanel")]
        protected Widget _buttonPanel;
        [BindWidget("timeLeft")]
        protected RichTextWidget _timeLeft;
        [BindWidget("koreaText")]
        private Widget mKoreaText;

        /// <summary>
        /// Stays at MinValue until _init or the first timed refresh in OnUpdate.
        /// </summary>
        protected System.TimeSpan _timer = System.TimeSpan.MinValue;

        /// <summary>
        /// _session is filled by show only when the social network API is present, so the "Leave"
        /// event needs both fields to be non-null.
        /// </summary>
        protected Logic.LogicSession _session;
        protected SocialNetworkApi _sn_api;

        private System.Action _onClose;

        public RedBrilliantForm()
        {
            if (this.GetType() == typeof(RedBrilliantForm))
            {
                this.Reset();
            }
        }
        public override string GetTypeName()
        {
            return TypeName;
        }
        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);
            if (theEvent == ButtonEvent.Click)
            {
                if (theButton == _closeBtn)
                {
                    if (_sn_api != null && _session != null)
                    {
                        _sn_api.SendCustomEventStatisticsJS("Leave", "RedBrilliantOffer", "Dialog", null, null, _session.playerData.description.level.ToString());
                    }
                    close();
                }
                // Buttons built in _init are ButtonComplexWidget; all their descendants are
                // walked, and each RedBrilliantFormBtn starts a purchase with the offer it holds.
                if (theButton is ButtonComplexWidget)
                {
                    theButton.ForEachChild(true, delegate(Widget widget)
                    {
                        if (widget is Gui.RedBrilliantFormBtn)
                        {
                            Gui.RedBrilliantFormBtn rbFormBtn = widget as Gui.RedBrilliantFormBtn;
                            PurchaseMadeFromThisForm = true;
                            Gui.CrystalMinishopForm.purchaseRedBrilliant(rbFormBtn.currentCrystalForReal);
                        }
                    });
                }
            }
        }

        public override void OnActivate()
        {
            // The buttons are rebuilt on every activation, after the waiting form is dismissed.
            WaitingForm.Deactivate();
            base.OnActivate();
            _init();
        }

        public static RedBrilliantForm show(System.Action onClose)
        {
            RedBrilliantForm bnp_form = show();
            if (bnp_form != null)
            {
                // The callback is stored only when a form was created, and close runs it.
                bnp_form._onClose = onClose;
            }
            return bnp_form;
        }

        public static RedBrilliantForm show()
        {
            RedBrilliantForm bnp_form = Manager.Singleton.ActivateForm(TypeName, true) as RedBrilliantForm;

            // The "Enter" event is sent only when both the API and a session are available; it
            // carries the hero level as text.
            bnp_form._sn_api = GameCore.getSocialNetworkApi();
            if (bnp_form._sn_api != null)
            {
                bnp_form._session = GameCore.getSession();
                if (bnp_form._session != null)
                {
                    bnp_form._sn_api.SendCustomEventStatisticsJS("Enter", "RedBrilliantOffer", "Dialog", null, null, bnp_form._session.playerData.description.level.ToString());
                }
            }
               

            return bnp_form;
        }
        public void close()
        {
            // The form is deactivated by type name before the callback runs.
            Manager.Singleton.DeactivateForm(GetTypeName());
            if (_onClose != null)
                _onClose();
        }

        /// <summary>
        /// Accumulated frame time. A refresh happens once it passes 1 second and then resets to
        /// zero; for example, deltas of 0.6 and 0.6 trigger it at 1.2, and the extra 0.2 is
        /// dropped.
        /// </summary>
        float timeCounter = 0f;

        /// <summary>
        /// Starts true and is updated from rubyInfo.isPresent on each refresh; once false, every
        /// later update calls close.
        /// </summary>
        bool bActivated = true;

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);
            timeCounter += theDelta;

            if (bActivated && timeCounter > 1f)
            {
                Logic.LogicSession session = GameCore.getSession();
                _timer = session.playerData.description.rubyInfo.getRemainLifeTime(session.serverTime);
                // Only a positive remaining time is written, so after expiry the label keeps its
                // last value.
                if(_timer.Ticks > 0)
                {
                    // The ticks are turned into a DateTime so HH:mm:ss can be used. 1 h 2 min 3 s
                    // shows "01:02:03", but whole days are dropped: 25 h shows "01:00:00".
                    _timeLeft.Format(string.Format("{0:HH:mm:ss}", new System.DateTime(_timer.Ticks)));
                }
                timeCounter = 0f;

                bActivated = session.playerData.description.rubyInfo.isPresent(GameCore.getSession().serverTime);
            }
            
            if(!bActivated)
                close();
        }

        protected void _init()
        {
            Logic.LogicSession session = GameCore.getSession();

            _timer = session.playerData.description.rubyInfo.getRemainLifeTime(GameCore.getSession().serverTime);
            // Negative remaining time is clamped to 0 because the DateTime constructor throws on
            // negative ticks.
            _timeLeft.Format(string.Format("{0:HH:mm:ss}", new System.DateTime(System.Math.Max(0L, _timer.Ticks))));
            // The panel is cleared first, so a repeated activation does not add the buttons twice.
            _buttonPanel.RemoveAllChilds();

            int audentOffset = 0;
            int maxButtonsInLine = 5;
            // The offers are copied into a new list, so sorting by socCurrencyPrice in ascending
            // order leaves the session's list untouched.
            List<SharedTypes.CrystalForReal> byRowType = new List<SharedTypes.CrystalForReal>(session.playerData.itemsForCredits.crystalForRedBrilliant);
            
            System.Comparison<SharedTypes.CrystalForReal> comp = (SharedTypes.CrystalForReal a, SharedTypes.CrystalForReal b) =>
            {
                if (a.socCurrencyPrice < b.socCurrencyPrice)
                    return -1;
                else if (a.socCurrencyPrice > b.socCurrencyPrice)
                    return 1;
                return 0;
            };
            byRowType.Sort(comp);

            foreach (var cfr in byRowType)
            {
                // A per-iteration copy that the child delegate below captures.
                var cfrBlock = cfr;
                // Stops at five buttons; thanks to the sort these are the five cheapest offers.
                if (_buttonPanel.ChildCount >= maxButtonsInLine)
                {
                    break;
                }
               
                Geom2d.Vector newPos = Geom2d.Vector.Empty;
                // Each later button starts at the right edge of the previous child plus the gap.
                if (_buttonPanel.ChildCount > 0)
                    newPos = new Geom2d.Vector(_buttonPanel.LastChild.Value.Position.X + _buttonPanel.LastChild.Value.Width + audentOffset, 0);

                ButtonComplexWidget rbButton = new ButtonComplexWidget();
                
                rbButton.ImageId = "textures/interface/red_brilliant/btn";
                rbButton.ImageRows = 1;
                rbButton.ImageCols = 4;
                rbButton.internalWidgetName = "RedBrilliantFormBtn";
                _buttonPanel.AddChild(rbButton);

                //trick for rule "0,0" for image
                rbButton.Rect = rbButton.Image.GetFrameRect(0);

                // The gap is computed once from the first button. With a panel of 600 and buttons
                // of 100, 500 < 600 gives (600 - 500) / 6 = 16 by integer division, so the buttons
                // sit at x = 16, 132, 248, 364 and 480.
                if (audentOffset == 0)
                {
                    audentOffset = rbButton.Width * maxButtonsInLine;
                    if(audentOffset < _buttonPanel.Width)
                    {
                        audentOffset = _buttonPanel.Width - audentOffset;
                        audentOffset /= maxButtonsInLine + 1;
                    }
                }

                // The first button is placed one gap in from the left edge.
                if(newPos == Geom2d.Vector.Empty)
                    newPos = new Geom2d.Vector(audentOffset, 0);

                rbButton.Position = newPos;

                // Each RedBrilliantFormBtn gets this offer; the click handler later reads it back
                // as currentCrystalForReal.
                rbButton.ForEachChild(true, delegate(Widget widget)
                {
                    RedBrilliantFormBtn rbFormBtn = widget as RedBrilliantFormBtn;
                    if (rbFormBtn != null)
                        rbFormBtn.updateData(cfrBlock);
                });
            }


            if (mKoreaText != null)
            {
                // The Korean notice is visible only when the game language is "ko".
                mKoreaText.Visible = (GameCore.gameLanguage == "ko");
            }
        }
    }
}
