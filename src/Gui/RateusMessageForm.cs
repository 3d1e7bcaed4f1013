/*
 * Shows a rate-the-app prompt at most once per run, tracking the player's answer in a static
 * status and in the PlayerPrefs flags "rate_setnever" and "rate_setcomplete". CheckRateUs restores
 * the status from those flags. tryShow refuses when the form is already showing, the player was
 * already asked, the status rules it out, or the hero is below level 5; otherwise it activates the
 * form and calls init to make all three buttons visible. Every button click goes through close,
 * which marks the run as asked; Yes and Never also persist their flag.
 */
using Gui;
using UnityEngine;

namespace Gui
{
    public sealed class RateusMessageForm : Form
	{
		private const string _resFolder = "textures/interface/InfoMessageForm/";

        public new const string TypeName = "RateusMessageForm";
        public enum InfoButton{
            YES,
            NO,
            NEVER,
        }

        public enum RateStatus{
            NOT_RATING, // не разу не спрашивали
            COMPLETE,    // уже оценили
            SET_NEVER,   // не хочет в любом случаем
            WAIT_USER,   // диалог висит
        };

        [BindWidget("yesButton")]
        private ButtonExWidget    _yesButton;
        [BindWidget("noButton")]
        private ButtonExWidget    _noButton;

        [BindWidget("neverButton")]
        private ButtonExWidget    _neverButton;

        private static RateStatus _rateStatus = RateStatus.NOT_RATING;
        /// <summary>
        /// Chosen once at static initialisation from VideoChip.isAmazon: the Amazon store link or
        /// the market: scheme link.
        /// </summary>
        private static string marketUrl = VideoChip.isAmazon? "http://www.amazon.com/gp/mas/dl/android?p=com.teltavik.kbl" : "market://details?id=com.teltavik.kbl";
        private static bool isRateAskThisSession = false; //true - уже спрашивали сегодня
        /// <summary>
        /// Set by tryShow just before activation and cleared only by close; while true, further
        /// tryShow calls return at once.
        /// </summary>
        private static bool isRateShow = false;

		public RateusMessageForm()
		{
			// Reset runs only when the object is exactly this type, not a derived one.
			if (this.GetType() == typeof(RateusMessageForm))
            {
				this.Reset();
			}
		}

		public override string GetTypeName()
		{
			return TypeName;
		}
        public static RateStatus rateStatus{
            get{
                return _rateStatus;
            }
            set{
                _rateStatus = value;
            }
        }

        // проверить состояние окна оценки
        public static void CheckRateUs(bool onAppFocus = false)
        {
            // On app focus only a WAIT_USER status is re-read; any other status is left untouched.
            if (onAppFocus && rateStatus != RateStatus.WAIT_USER)
                return;


            // COMPLETE is never overwritten here. The complete flag is read second, so it wins
            // when both flags are "true". Either flag also marks the run as asked, which turns
            // isNeedRate false and blocks tryShow.
            if (rateStatus != RateStatus.COMPLETE)
            {
                string is_rate_q = PlayerPrefs.GetString("rate_setnever", "false");
                if (is_rate_q == "true")
                {
                    rateStatus = RateStatus.SET_NEVER;
                    isRateAskThisSession = true;
                }

                is_rate_q = PlayerPrefs.GetString("rate_setcomplete", "false");
                if (is_rate_q == "true")
                {
                    rateStatus = RateStatus.COMPLETE;
                    isRateAskThisSession = true;
                }
            }


        }

        public static bool isNeedRate{
            get{
                return !isRateAskThisSession;
            }
        }


        // пытаемся показать окно
        public static void tryShow(bool forcesCall = false)
        {
            // если окно уже отображается
            if(isRateShow)
                return;

            // если сегодня уже спрашивали
            if (isRateAskThisSession)
                return;

            // если уже нажал вотзидву или оценивает
            if (rateStatus == RateStatus.COMPLETE || rateStatus == RateStatus.WAIT_USER)
                return;

            // если нажал неить то дождемся момента когда больше не спрашивают
            if (rateStatus == RateStatus.SET_NEVER && !forcesCall)
                return;

            // если чел ваще еще не дорос то форма нах
            Logic.LogicSession session = GameCore.getSession();
            // Needs a live session and a hero of level 5 or more; at level 4 the method returns
            // without showing anything.
            if (session == null)
                return;

            SharedTypes.HeroDescription heroDescr = session.playerData.description;
            if (heroDescr.level<5)
                return;

            isRateShow = true;
            Manager.Singleton.DeactivateForm(TypeName);

            RateusMessageForm form = Manager.Singleton.ActivateForm(TypeName, true) as RateusMessageForm;
            if (form != null) {
				form.init();
			} else {
                UnityEngine.Debug.LogError("\nRateusMessageForm: create falture!");
			}
        }

	    public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
            base.OnButtonEvent(theButton, theEvent, theParam);

            if (theEvent == ButtonEvent.Click)
            {
                // No only closes, so the stored flags stay as they were and the prompt can appear
                // again in a later run.
                if (_noButton == theButton)
                {
                    close();
                }
                else
                {
                    // выйти
                    if (_yesButton == theButton)
                    {
                        close();
                        // Saved before the store opens, so the next CheckRateUs reads COMPLETE.
                        PlayerPrefs.SetString("rate_setcomplete", "true");
                        PlayerPrefs.Save();
                        Application.OpenURL(marketUrl);
                    }
                    else if (_neverButton == theButton)
                    {
                        close();
                        // SET_NEVER is kept in memory and persisted; after this, tryShow shows the
                        // prompt only when forcesCall is true.
                        rateStatus = RateStatus.SET_NEVER;

                        //сегодня уже спросили не спрашивать в ближайшее время
                        PlayerPrefs.SetString("rate_setnever", "true");
                        PlayerPrefs.Save();
                    }
                }

            }
        }

        public void init()
        {
            if (_yesButton != null)
                _yesButton.Visible = true;
            if (_noButton != null)
                _noButton.Visible = true;
            if (_neverButton != null)
                _neverButton.Visible = true;
        }

        /// <summary>
        /// Each button ends here, so whatever was chosen, tryShow does nothing more for the rest of
        /// this run.
        /// </summary>
        public void close()
        {
            isRateShow = false;
            isRateAskThisSession = true;
            Manager.Singleton.DeactivateForm(this);
        }

	}
}
