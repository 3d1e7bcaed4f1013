/*
 * Actor icon for a timed text event, such as a sale, tournament, holiday or advertisement. It
 * shows the event's icon and an optional countdown, and on click loads the event image before
 * opening TextEventForm. TextEventActorData wraps a TextEventInfoSimple and derives from it the
 * icon id, the localized time-left text, and the form's button text and action; its static
 * ImageLoader downloads images and caches them by URL. Each OnUpdate redraws the countdown, and
 * once the event is no longer current at server time, the widget asks the current
 * ActorsPanelWidget to rebuild its actors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Graphics;
using Geom2d;
using UnityEngine;
using RPG;
using Common;
using SharedTypes;

namespace Gui
{
    public class TextEventActorWidget : ActorWidget
    {
        /// <summary>
        /// Actor data for one text event; everything shown is read from the wrapped
        /// TextEventInfoSimple.
        /// </summary>
        public class TextEventActorData : ActorWidget.Data
        {
            public TextEventActorData(TextEventInfoSimple textEventInfoSimple)
            {
                // The inherited actor fields are given zero or Invalid values; only the event info
                // carries data.
                this.actorUid = 0;
                this.questType = QuestType.Invalid;
                this.questState = QuestState.Invalid;
                this.cooldown = 0;
                this.nodeId = uint.MaxValue;

                this._textEventInfoSimple = textEventInfoSimple;
            }
            protected TextEventInfoSimple _textEventInfoSimple;
            public TextEventInfoSimple textEventInfoSimple { get { return _textEventInfoSimple; } }

            /// <summary>
            /// Replaces the info in place, so any widget holding this instance sees the new values
            /// on its next update.
            /// </summary>
            public void updateData(TextEventInfoSimple textEventInfoSimple)
            {
                _textEventInfoSimple = textEventInfoSimple;
            }

            public bool isEquals(TextEventActorData obj)
            {
                // Two entries are the same event when their eventId values match, whatever else
                // differs.
                return (obj._textEventInfoSimple.eventId == this._textEventInfoSimple.eventId);
            }

            public bool isChanged(TextEventActorData obj)
            {
                // Returns true only when every listed field matches, so a true result means none
                // of these fields differ.
                return (obj._textEventInfoSimple.eventType == this._textEventInfoSimple.eventType
                    && obj._textEventInfoSimple.start == this._textEventInfoSimple.start
                    && obj._textEventInfoSimple.end == this._textEventInfoSimple.end
                    && obj._textEventInfoSimple.buttonType == this._textEventInfoSimple.buttonType
                    && obj._textEventInfoSimple.url == this._textEventInfoSimple.url
                    && obj._textEventInfoSimple.image == this._textEventInfoSimple.image
                    && obj._textEventInfoSimple.showTime == this._textEventInfoSimple.showTime
                    && obj._textEventInfoSimple.showOnGameStart == this._textEventInfoSimple.showOnGameStart
                    && obj._textEventInfoSimple.eventId == this._textEventInfoSimple.eventId);
            }

            public string timeLeft {
                get
                {
                    // The remaining time is the event end minus the session's server time, so it
                    // is computed fresh on each read.
                    var timeSpan = this._textEventInfoSimple.end - GameCore.getSession().serverTime;
                    string formatString = string.Empty;
                    List<object> args = new List<object>();
                    // Example: 1 day 5 h 30 min left uses the day key with (1, 5); 45 min 10 s
                    // uses the minutes key with (45, 10). After the end, Days and Hours are not
                    // positive, so the minutes branch receives negative values.
                    if (timeSpan.Days > 0)
                    {
                        formatString = "TEFT_TimeLeftDay";
                        args.Add(timeSpan.Days);
                        args.Add(timeSpan.Hours);
                    }
                    else if (timeSpan.Hours > 0)
                    {
                        formatString = "TEFT_TimeLeftHours";
                        args.Add(timeSpan.Hours);
                        args.Add(timeSpan.Minutes);
                    }
                    else
                    {
                        formatString = "TEFT_TimeLeftMinutes";
                        args.Add(timeSpan.Minutes);
                        args.Add(timeSpan.Seconds);
                    }

                    // The key and its two numbers go to TextManager, which resolves the key to its
                    // localized template and fills it in.
                    formatString = Common.TextManager.Singleton.ParseAndFormat(formatString, args.ToArray());
                    return formatString;
                }
            }

            public string actorImageId
            {
                get
                {
                    string iconName = string.Empty;
                    // Event types not listed here give an empty icon id.
                    switch (this._textEventInfoSimple.eventType)
                    {
                        case TextEventType.Sale:
                            iconName = "ic_sale";
                            break;
                        case TextEventType.Tournament:
                            iconName = "ic_tournament";
                            break;
                        case TextEventType.Christmas:
                            iconName = "ic_crismas";
                            break;
                        case TextEventType.Halloween:
                            iconName = "ic_helloween";
                            break;
                        case TextEventType.ValentinesDay:
                            iconName = "ic_valentine";
                            break;
                        case TextEventType.Advertisement:
                            iconName = "ic_message";
                            break;
                    }
                    return iconName;
                }
            }

            public string formPlankId
            {
                get
                {
                    // The game canvas prefix and the event's image name are joined; the result is
                    // both the download URL and the cache key used by clickSignal.
                    return GameCore.gameCanvas + this._textEventInfoSimple.image;
                }
            }

            public string formButtonText
            {
                get
                {
                    string formButtonTextString = string.Empty;
                    // Button types not listed here give empty button text.
                    switch (this._textEventInfoSimple.buttonType)
                    {
                        case TextEventButtonType.Ok:
                            formButtonTextString = "TEFT_ButtonActionOk";
                            break;
                        case TextEventButtonType.RoyalShop:
                            formButtonTextString = "TEFT_ButtonActionRoyalShop";
                            break;
                        case TextEventButtonType.SpecialOffer:
                            formButtonTextString = "TEFT_ButtonActionSpecialOffer";
                            break;
                        case TextEventButtonType.OpenUrl:
                            formButtonTextString = "TEFT_ButtonActionOpenUrl";
                            break;
                    }
                    return formButtonTextString;
                }
            }

            public Action formButtonAction
            {
                get
                {
                    // All four actions are built on each read, and one is chosen by button type;
                    // unknown types fall back to the do-nothing action.
                    var OkAction = new Action(() => { });
                    var ShopAction = new Action(() =>
                    {
                        PremiumShopForm.Show(_textEventInfoSimple.royalShopId);
                    });
                    var SpecialOfferAction = new Action(() =>
                    {
                        SpecialOfferForm.Show();
                    });
                    var OpenUrlAction = new Action(() =>
                    {
                        // The lambda reads the URL when it runs, not when it is built, so an
                        // updateData call in between changes where it opens.
                        Application.OpenURL(this._textEventInfoSimple.url);
                    });

                    switch (this._textEventInfoSimple.buttonType)
                    {
                        case TextEventButtonType.Ok:
                            return OkAction;
                        case TextEventButtonType.RoyalShop:
                            return ShopAction;
                        case TextEventButtonType.SpecialOffer:
                            return SpecialOfferAction;
                        case TextEventButtonType.OpenUrl:
                            return OpenUrlAction;
                    }
                    return OkAction;
                }
            }

            public bool showTimer
            {
                get
                {
                    return this._textEventInfoSimple.showTime;
                }
            }

            public bool showOnGameStart
            {
                get
                {
                    return this._textEventInfoSimple.showOnGameStart;
                }
            }

            /// <summary>
            /// Static, so one cache is shared by every actor data instance and kept for as long as
            /// the type is loaded.
            /// </summary>
            public static ImageLoader imageLoader = new ImageLoader();

            public class ImageLoader
            {
                public ImageLoader()
                {
                }

                /// <summary>
                /// Keyed by the requested URL even when the smaller variant was the one loaded.
                /// </summary>
                private Dictionary<string , Image> _cache = new Dictionary<string,Image>();

                public void load(string url , Action<Image> callback)
                {
                    // On a cache hit, the callback runs at once, inside this call; on a miss, it
                    // runs later from a coroutine on GameCore.instance.
                    if (this._cache.ContainsKey(url))
                    {
                        callback(this._cache[url]);
                    }
                    else
                    {
                        GameCore.instance.StartCoroutine(this._loadCoroutine(url, callback));
                    }
                }

                private IEnumerator _loadCoroutine(string url, Action<Image> callback)
                {
                    Image image = null;
                    string currentUrl = url;
                    {
                        // Yielding the WWW object suspends the coroutine until the download
                        // finishes; on error, image stays null.
                        var www = new WWW(currentUrl);
                        yield return www;
                        if (www.error == null)
                        {
                            image = new Image(www.texture);
                        }
                    }

                    // try to load small texture if large does not fit to the screen
                    if (image != null)
                    {
                        if (image.Height > UnityEngine.Screen.height || image.Width > Screen.width)
                        {
                            string[] split = currentUrl.Split(new char[] { '.' });
                            currentUrl = split[0];
                            for (uint i = 1; i < split.Length; ++i)
                            {
                                if (i + 1 == split.Length)
                                {
                                    currentUrl += "_small";
                                }
                                currentUrl += ".";
                                currentUrl += split[i];
                            }
                        }
                    }
                    // The chosen URL is written to the Unity error log whether or not it changed.
                    UnityEngine.Debug.LogError(currentUrl);

                    if (currentUrl != url)
                    {
                        // If the smaller download fails, image keeps the large image already
                        // loaded.
                        var www = new WWW(currentUrl);
                        yield return www;

                        if (www.error == null)
                        {
                            image = new Image(www.texture);
                        }
                    }

                    if (image != null)
                    {
                        // Two loads of the same URL can run at once, because the cache is only
                        // checked at the start; the first to finish fills the entry, and the later
                        // one does not overwrite it.
                        if (!_cache.ContainsKey(url))
                        {
                            _cache.Add(url, image);
                        }
                    }

                    // When both downloads fail, the callback receives null.
                    if (null != callback)
                    {
                        callback(image);
                    }
                }
            }
        }


        public new const string TypeName = "TextEventActor";

        private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(TextEventActorWidget));

        public TextEventActorWidget()
        {
            if (GetType() == typeof(TextEventActorWidget))
            {
                Reset();
            }
        }

        public TextEventActorWidget(TextEventActorData actorData) : base(actorData)
        {
            if (this.GetType() == typeof(TextEventActorWidget))
            {
                Reset();
            }
        }



        #region CONTENT

        public TextEventActorData EventData
        {
            get
            {
                // Returns null when no data is set, but throws when data of another type is set.
                TextEventActorData actorData = this.data as TextEventActorData;
                if (actorData == null && data != null)
                {
                    throw new Exception(string.Format("data not valid type ({0})", data.GetType()));
                }
                return actorData;
            }
        }

        #endregion //CONTENT


        #region WIDGETS

        [BindWidget("actorButton")]
        protected ButtonWidget _actorButton;
        [BindWidget("timeLeft")]
        protected RichTextWidget _timeLeft;
        [BindWidget("timer")]
        protected Widget _timer;

        #endregion //WIDGETS

        #region API

        public override string GetTypeName()
        {
            return TypeName;
        }


        public void update(TextEventActorData data)
        {
            this.EventData.updateData(data.textEventInfoSimple);
            this.update();
        }

        public override void update()
        {
            // The icon is refreshed on every update, while the layout below changes only when the
            // timer's visibility changes.
            this._actorButton.ImageId = this.EventData.actorImageId;

            // The bottom edge of the widget's own rect grows or shrinks by the timer's height, so
            // showing and then hiding the timer restores the size. Example: with height 40 and
            // timer height 20, showing it gives 60, and hiding it gives 40 again.
            if (this._timer.Visible != this.EventData.showTimer)
            {
                this._timer.Visible = this.EventData.showTimer;
                if (this._timer.Visible)
                {
                    this.mRect.pt11.y += this._timer.Rect.Height;
                }
                else
                {
                    this.mRect.pt11.y -= this._timer.Rect.Height;
                }
                // The rect was changed directly through mRect, so Invalidate is called to make the
                // new size take effect.
                this.Invalidate();
            }
            this._updateText();
        }



        protected override void initialize()
        {

        }

        protected void _updateText()
        {
            this._timeLeft.Format(
                this.EventData.timeLeft
                );
        }

        #endregion API

        #region WIDGET EVENTS

        /// <summary>
        /// Every bound ButtonWidget child gets the click listener and tooltip, not only the one
        /// bound as actorButton.
        /// </summary>
        public override void OnBindWidget(Widget theChild)
        {
            base.OnBindWidget(theChild);

            if (theChild is ButtonWidget)
            {
                ButtonWidget button = theChild as ButtonWidget;
                button.Listener += (ButtonWidget theWidget, ButtonEvent theEvent, object theParam) =>
                {
                    if (theEvent == ButtonEvent.Click)
                        this.clickSignal();
                };

                // A tooltip is set only if event data exists when the child is bound; event types
                // not listed leave the button's tooltip as it was.
                if (this.EventData != null)
                {
                    string tooltip = string.Empty;
                    switch (this.EventData.textEventInfoSimple.eventType)
                                        {
                                            case TextEventType.Sale:
                                                tooltip = "TEFT_Tooltip_Sale";
                                                break;
                                            case TextEventType.Tournament:
                                                tooltip = "TEFT_Tooltip_Tournament";
                                                break;
                                            case TextEventType.Christmas:
                                                tooltip = "TEFT_Tooltip_Christmas";
                                                break;
                                            case TextEventType.Halloween:
                                                tooltip = "TEFT_Tooltip_Halloween";
                                                break;
                                            case TextEventType.ValentinesDay:
                                                tooltip = "TEFT_Tooltip_ValentinesDay";
                                                break;
                                            case TextEventType.Advertisement:
                                                tooltip = "TEFT_Tooltip_Advertisement";
                                                break;
                                        }
                                        if (tooltip != string.Empty)
                                        {
                                            button.TooltipText = tooltip;
                                        }
                }
            }
        }

        public void clickSignal()
        {
            // The event image is loaded into the shared cache before the form opens; the form is
            // shown even when the load gives null.
            TextEventActorData.imageLoader.load(this.EventData.formPlankId, (image) =>
            {
                TextEventForm.show(this);
            });

        }

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);
            this._updateText();

            // While the event is not current, this request to rebuild the actors is repeated on
            // each update for as long as this widget keeps updating.
            if (!this.EventData.textEventInfoSimple.isActual(GameCore.getSession().serverTime))
            {
                if (ActorsPanelWidget.currentActorsPanelWidget != null)
                {
                    ActorsPanelWidget.currentActorsPanelWidget.setActors();
                }
            }
        }
        #endregion //WIDGET EVENTS

    }
}
