/*
 * Drives a status bar for the player's premium license, switching between a premium look and a
 * normal look and counting down the time left. OnUpdateData fetches the license through
 * PremiumLicenseHelper, gives it to the tooltips and timer label as a LicenseContext, and then
 * runs OnTick at once. OnTick works out the state from the license expiry and the server clock on
 * every tick. It restyles the bar only when that state changes, but it updates the timer text, the
 * glow effects and the progress fill each time. The widget listens to the shop button and to the
 * session's hero-description updates while it is attached to a parent.
 */
using System;

using Common;

namespace Gui
{
    public sealed class PremiumLicenseBarWidget: CustomWidget
    {
        //---
        public enum State
        {
            /// <summary>
            /// Used only as the starting value. The computed state is always Premium or Normal, so
            /// the first tick always counts as a change and restyles every bound widget.
            /// </summary>
            Invalid = -1,
            /// <summary>
            /// The numeric values double as image frame indices: Premium shows frame 0 and Normal
            /// shows frame 1.
            /// </summary>
            Premium = 0,
            Normal  = 1
        }
        public const string TypeName = "premium_license_bar";
        
        //---
        [Widget.BindWidget("back_image")]
        private ImageWidget _backImage = null;
        [Widget.BindWidget("progress_widget")]
        private ProgressWidget _progressWidget = null;
        [Widget.BindWidget("progress_tooltip")]
        private HintAreaWidget _progressTooltip = null;
        [Widget.BindWidget("caption_label")]
        private RichTextWidget _captionLabel = null;
        [Widget.BindWidget("gizmo_image")]
        private ImageWidget _gizmoImage = null;
        [Widget.BindWidget("gizmo_tooltip")]
        private HintAreaWidget _gizmoTooltip = null;
        [Widget.BindWidget("gizmo_glow")]
        private MaterialDrawerWidget _gizmoGlowEffect = null;
        [Widget.BindWidget("shop_button")]
        private ButtonWidget _shopButton = null;
        [Widget.BindWidget("timer_widget")]
        private ImageWidget _timerWidget = null;
        [Widget.BindWidget("timer_label")]
        private RichTextWidget _timerLabel = null;
        [Widget.BindWidget("timer_glow")]
        private MaterialDrawerWidget _timerGlowEffect = null;
        
        //---
        private SharedTypes.GlobalImpacts.GlobalImpactDescription _premiumLicense = null;
        /// <summary>
        /// Holds the state from the last tick so that the restyling in OnTick runs only when the
        /// state flips.
        /// </summary>
        private State                                             _state          = State.Invalid;
        
        //---
        public PremiumLicenseBarWidget() : base()
        {
            Reset();
        }
        
        //---
        public override string GetTypeName()
        {
            return TypeName;
        }
        
        //---
        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            
            if(_shopButton != null)
            {
                _shopButton.Listener += new ButtonListener(_onBuyButtonEvent);
            }

            Logic.LogicSession session = GameCore.getSession();
            if(session != null)
            {
                session.heroDescUpdated += new Action(_onHeroDescriptionUpdated);
            }
        }
        
        //---
        public override void OnRemovedFromParent()
        {
            base.OnRemovedFromParent();
            
            Logic.LogicSession session = GameCore.getSession();
            if(session != null)
            {
                // A new delegate built from the same target and method compares equal, so this
                // removes the handler that OnAddedToParent added.
                session.heroDescUpdated -= new Action(_onHeroDescriptionUpdated);
            }
        }
        
        //---
        public override void OnTick()
        {
            State state = _state;
            // The license counts as premium only while its expiry, in Unix seconds, lies after the
            // current server time. A missing license makes the state Normal.
            _state = (_premiumLicense != null && _premiumLicense.expDateTime > ZENRAVIA.Server.Times.TimeManager.getUnixTime() ? State.Premium : State.Normal);
            if(state != _state)
            {
                if(_backImage != null)
                {
                    _backImage.ImageFrame = (uint)_state;
                }
                if(_gizmoImage != null)
                {
                    _gizmoImage.ImageFrame = (uint)_state;
                }
                if(_gizmoTooltip != null)
                {
                    _gizmoTooltip.ToolTip.TextId = (_state == State.Premium ? "pls_gizmo_tooltip" : "pls_gizmo_tooltip_no_aura");
                }
                if(_captionLabel != null)
                {
                    _captionLabel.Text = TextManager.Singleton.GetText(_state == State.Premium ? "pls_royal_aura" : "pls_no_aura");
                }
                
                if(_progressWidget != null)
                {
                    _progressWidget.Visible = (_state == State.Premium);
                }
                if (_timerWidget != null)
                {
                    _timerWidget.Visible = (_state == State.Premium);
                }
            }
            
            // Both values are zero when the state is Normal. In the Premium state _premiumLicense
            // is known to be non-null, so reading it here is safe.
            int totalSeconds = (_state == State.Premium ? _premiumLicense.expDateTime - _premiumLicense.startTime : 0);
            int remainSeconds = (_state == State.Premium ? _premiumLicense.expDateTime - ZENRAVIA.Server.Times.TimeManager.getUnixTime() : 0);

            //---
            if (_state == State.Premium && _timerWidget != null && _timerWidget.Visible && _timerLabel != null)
            {
                // The label switches to the short format once less than one day (86400 seconds) is
                // left.
                _timerLabel.TextId = (remainSeconds < 86400 ? "pls_timer_short" : "pls_timer_long");
                // The label is invalidated every tick so that its text, which is formatted against
                // the LicenseContext, shows the current remaining time.
                _timerLabel.InvalidateText();
            }

            //---
            Logic.LogicSession session = GameCore.getSession();
            // The glows loop only while a premium license has less time left than the session's
            // first-reminder threshold. In every other case, including no session, they are
            // stopped.
            if(_state == State.Premium && session != null && remainSeconds < session.baseCoefficients.premiumLicenseOfferFirstRemindTime)
            {
                if(_gizmoGlowEffect != null && !_gizmoGlowEffect.IsPlaying)
                {
                   // IsPlaying is checked first so the animation is not restarted on every tick.
                   _gizmoGlowEffect.StartAnimation(-1);
                }
                if (_timerGlowEffect != null && !_timerGlowEffect.IsPlaying)
                {
                    _timerGlowEffect.StartAnimation(-1);
                }
            }
            else
            {
                if(_gizmoGlowEffect != null && _gizmoGlowEffect.IsPlaying)
                {
                   _gizmoGlowEffect.StopAnimation();
                }
                if (_timerGlowEffect != null && _timerGlowEffect.IsPlaying)
                {
                    _timerGlowEffect.StopAnimation();
                }
            }
            
            //---
            if(_progressWidget != null && _progressWidget.Visible)
            {
                if(_state == State.Premium)
                {
                    // The fill is the fraction of the license period still remaining. For example,
                    // 1296000 seconds left of a 2592000-second period gives 0.5. A zero-length
                    // period gives 0.
                    _progressWidget.Value = (totalSeconds > 0 ? (float)remainSeconds / (float)totalSeconds : 0.0f);
                }
                else if(_progressWidget.Value != 1.0f)
                {
                    // This only writes when the value differs, so the bar is not set again on
                    // every tick.
                    _progressWidget.Value = 1.0f;
                }
            }
            if(_progressTooltip != null)
            {
                _progressTooltip.ToolTip.TextId = (_state == State.Premium ? "pls_bar_progress_tooltip" : "pls_bar_progress_tooltip_no_aura");
            }
        }
        
        //---
        public override void OnUpdateData()
        {
            base.OnUpdateData();

            //---
            _premiumLicense = PremiumLicenseHelper.FindPremium();

            //---
            if(_progressTooltip != null)
            {
                _progressTooltip.ToolTip.Context = new LicenseContext(_premiumLicense);
            }
            if(_gizmoTooltip != null)
            {
                _gizmoTooltip.ToolTip.Context = new LicenseContext(_premiumLicense);
            }
            if (_timerLabel != null)
            {
                _timerLabel.Context = new LicenseContext(_premiumLicense);
            }

            //---
            OnTick();
        }
        
        //---
        public void _onHeroDescriptionUpdated()
        {
            // Any change to the hero description requests a data refresh, and with it a fresh
            // license lookup.
            InvalidateData();
        }
        
        //---
        public void _onBuyButtonEvent(ButtonWidget button, ButtonEvent buttonEvent, object eventParam)
        {
            if(buttonEvent == ButtonEvent.Click)
            {
                PremiumLicenseShopForm.Activate();
            }
        }
    }
}
