/*
 * Sends analytics events as HTTP GET query strings to two endpoints at once: one under the
 * per-application key and one under the shared "All" key, each with its own test-mode flag that
 * chooses its host. The public methods each build or extend a list of key/value pairs for one
 * event type and pass it to SendEvent. SendEvent adds the sender's social network id,
 * base64-encodes any "data" value, joins the pairs into a query string, shortens some key names
 * and queues one request per endpoint through GameCore. Keys and flags persist in PlayerPrefs: the
 * constructor reads them back, and Init replaces and saves them. The methods modify the list the
 * caller passes in.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;

using UnityEngine;
using Jayrock.Json;

namespace Common.Statistics.Standalone
{
    class Kontagent
    {
        /// <summary>
        /// Each test-mode flag makes its endpoint use the test host instead of the live one; the
        /// constructor replaces these initial values with what PlayerPrefs holds.
        /// </summary>
        private bool _bTestModeEnabled = true;
        private bool _bAllTestModeEnabled = true;

        /// <summary>
        /// The API keys go into each URL path right after the host; the constructor overwrites
        /// these literals with the saved PlayerPrefs values.
        /// </summary>
        private string _sApiKey = "YOUR_KONTAGENT_API_KEY";
        private string _sAllApiKey = "YOUR_KONTAGENT_ALL_API_KEY";

        private float PageRequestInterval = 30f;
        /// <summary>
        /// Short path segment sent for each event type; SendEvent throws ArgumentException for any
        /// type that has no entry here.
        /// </summary>
        protected Dictionary<EventType, string> eventApiNames = new Dictionary<EventType, string>() 
        {
            { EventType.ApplicationAdded, "apa" }, { EventType.CustomEvent, "evt" },
            { EventType.InviteResponse, "inr" }, { EventType.InviteSent, "ins" },
            { EventType.PageRequest, "pgr" }, { EventType.RevenueTracking, "mtu" },
            { EventType.UserInformation, "cpu" }, { EventType.StreamPost, "pst" },
            { EventType.GoalCount, "gci" }
        };


        /// <summary>
        /// Host for the per-application key; _AllkontagentUrl picks the host for the shared key the
        /// same way, from its own flag.
        /// </summary>
        private string _kontagentUrl
        {
            get
            {
                if (_bTestModeEnabled)
                    return "http://test-server.kontagent.com/api/v1/";
                else
                    return "http://api.geo.kontagent.net/api/v1/";
            }
        }

        private string _AllkontagentUrl
        {
            get
            {
                if (_bAllTestModeEnabled)
                    return "http://test-server.kontagent.com/api/v1/";
                else
                    return "http://api.geo.kontagent.net/api/v1/";
            }
        }

        public static readonly Kontagent Singleton = new Kontagent();

        /// <summary>
        /// PlayerPrefs.GetInt returns 0 for a missing key, so both test modes read as off until
        /// Init has saved them once.
        /// </summary>
        protected Kontagent()
        {
            _sApiKey = PlayerPrefs.GetString("_sApiKey");
            _bTestModeEnabled = (PlayerPrefs.GetInt("_bTestModeEnabled") == 1)? true : false;
            _sAllApiKey = PlayerPrefs.GetString("_sAllApiKey");
            _bAllTestModeEnabled = (PlayerPrefs.GetInt("_bAllTestModeEnabled") == 1) ? true : false;
        }

        /// <summary>
        /// The new settings apply to the next SendEvent right away and are saved, so a later
        /// construction reads them back from PlayerPrefs.
        /// </summary>
        public void Init(string apiKey, bool testMode, string allApiKey, bool allTestMode)
        {
            _sApiKey = apiKey;
            _bTestModeEnabled = testMode;

            _sAllApiKey = allApiKey;
            _bAllTestModeEnabled = allTestMode;
            
            PlayerPrefs.SetString("_sApiKey", _sApiKey);
            PlayerPrefs.SetInt("_bTestModeEnabled", _bTestModeEnabled ? 1 : 0);
            PlayerPrefs.SetString("_sAllApiKey", _sAllApiKey);
            PlayerPrefs.SetInt("_bAllTestModeEnabled", _bAllTestModeEnabled ? 1 : 0);

            PlayerPrefs.Save();
        }

        /// <summary>
        /// Each subtype is added as st1, st2 or st3 only when it is non-empty; the two-argument
        /// overload then adds the name and sends, throwing if eventName is empty.
        /// </summary>
        public void CustomEvent(string eventName, string subtype1, string subtype2, string subtype3, List<PostParamPair> data)
        {
            if (data == null)
                data = new List<PostParamPair>();

            if (!string.IsNullOrEmpty(subtype1))
                data.Add(new PostParamPair("st1", subtype1));

            if (!string.IsNullOrEmpty(subtype2))
                data.Add(new PostParamPair("st2", subtype2));

            if (!string.IsNullOrEmpty(subtype3))
                data.Add(new PostParamPair("st3", subtype3));

            CustomEvent(eventName, data);
        }

        public void UserInformation()
        {
            SocialNetworkApi.SocialNetworkId id = GameCore.socialNetworkID;
            switch (id)
            {
                case SocialNetworkApi.SocialNetworkId.SocialNetworkFacebook:
                    // Starts the tracking coroutine on GameCore.instance and passes it a callback
                    // built from UserInformation; the signature of the delegate decides which
                    // overload it binds to.
                    GameCore.instance.StartCoroutine(
                        FacebookApi.TrackUserInfo(new FacebookApi.TrackUserInfoCallback(UserInformation)));
                    break;
                // Guest users send nothing.
                case SocialNetworkApi.SocialNetworkId.SocialNetworkGuest:
                    break;
                default:
                    Tablet.LogError("Kontagent.TrackUserInfo -- UNKNOWN SOCIAL NETWORK! snID = " + id);
                    break;
            }
        }

        /// <summary>
        /// Both tags are optional: each is added as "u" or "su" only when non-empty.
        /// </summary>
        public void ApplicationAdded(string uniqueTrackingTag, string shortUniqueTrackingTag, List<PostParamPair> data)
        {
            if (data == null)
                data = new List<PostParamPair>();

            if (!string.IsNullOrEmpty(uniqueTrackingTag))
                data.Add(new PostParamPair("u", uniqueTrackingTag));

            if (!string.IsNullOrEmpty(shortUniqueTrackingTag))
                data.Add(new PostParamPair("su", shortUniqueTrackingTag));

            SendEvent(EventType.ApplicationAdded, data);
        }

        public void CustomEvent(string eventName, List<PostParamPair> data)
        {
            if (string.IsNullOrEmpty(eventName))
                throw new ArgumentNullException("eventName", "Send CustomEvent: EventName cannot be null or empty!");

            if (data == null)
                data = new List<PostParamPair>();

            // The event name always travels as "n", after any pairs the caller supplied.
            data.Add(new PostParamPair("n", eventName));

            SendEvent(EventType.CustomEvent, data);
        }

        protected IEnumerator PageRequest(List<PostParamPair> data, float RepeatAfterSeconds)
        {
            // The first send happens one frame after the coroutine starts. It then repeats every
            // RepeatAfterSeconds until the coroutine is stopped. Each send gets a copy of the list,
            // so the pairs it appends do not pile up in the list from round to round.
            yield return null;
            while (true)
            {
                PageRequest(data == null ? null : new List<PostParamPair>(data));
                yield return new UnityEngine.WaitForSeconds(RepeatAfterSeconds);
            }
        }

        /// <summary>
        /// Each call appends its own "ts" and "data" pairs to the given list, which is why the
        /// repeating coroutine passes a fresh copy each round.
        /// </summary>
        public void PageRequest(List<PostParamPair> data)
        {
            if (data == null)
                data = new List<PostParamPair>();

            // "ts" is whole seconds since 1972-01-01 UTC; Convert.ToInt32 rounds the double, so
            // 90.6 seconds gives "91".
            data.Add(new PostParamPair("ts", System.Convert.ToInt32(DateTime.UtcNow.Subtract(new DateTime(1972, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString()));
            JsonObject jsonData = null;

            // If building the JSON throws, the error is logged, no "data" pair is added and the
            // event is still sent.
            try
            {
                jsonData = new JsonObject();
                jsonData.Add("name", Uri.EscapeDataString(Tablet.snUserName));
            }
            catch (Exception err)
            {
                Debug.LogError("Unable to create/modify JSON object: " + err.Message);
                Debug.LogError(err.StackTrace);
            }

            if (jsonData != null)
            {
                string strData = jsonData.ToString();
                // The raw JSON text goes in here; SendEvent base64-encodes it because its key is
                // "data".
                data.Add(new PostParamPair("data", strData));
            }

            SendEvent(EventType.PageRequest, data);
        }

        public void UserInformation(List<PostParamPair> data)
        {
            if (data == null)
                data = new List<PostParamPair>();

            SendEvent(EventType.UserInformation, data);
        }

        public void InviteSent(string recipients, List<PostParamPair> data)
        {
            if (string.IsNullOrEmpty(recipients))
                throw new ArgumentNullException("recipients", "Send InviteSent: recipients cannot be empty or null.");

            if (data == null)
                data = new List<PostParamPair>();

            // Recipients are escaped with Uri.EscapeDataString before they are added as "r".
            data.Add(new PostParamPair("r", Uri.EscapeDataString(recipients)));

            SendEvent(EventType.InviteSent, data);
        }

        public void InviteSent(List<string> recipients, List<PostParamPair> data)
        {
            if (recipients == null || recipients.Count == 0)
                throw new ArgumentNullException("recipients", "Send InviteSent: recipients cannot be empty or null.");

            // ["a","b","c"] joins to "a,b,c"; the string overload then escapes it to "a%2Cb%2Cc".
            string recipientsStr = recipients.Aggregate((res, inst) => res + "," + inst);
            InviteSent(recipientsStr, data);
        }

        public void InviteResponse(string uniqueTrackingTag, List<PostParamPair> data)
        {
            if (data == null)
                data = new List<PostParamPair>();

            // "r" here is the current user's own id, and "i" is always "1"; the tag is added only
            // when non-empty.
            data.Add(new PostParamPair("r", Statistics.SocialNetworkUserId));
            data.Add(new PostParamPair("i", "1"));

            if (!string.IsNullOrEmpty(uniqueTrackingTag))
                data.Add(new PostParamPair("u", uniqueTrackingTag));

            SendEvent(EventType.InviteResponse, data);
        }

        public void StreamPost(string uniqueTrackingTag, List<PostParamPair> data)
        {
            if (data == null)
                data = new List<PostParamPair>();

            // "u" is added even when the tag is null or empty, but SendEvent drops pairs with
            // empty values, so the key is then left out.
            data.Add(new PostParamPair("u", uniqueTrackingTag));
            data.Add(new PostParamPair("tu", "stream"));

            SendEvent(EventType.StreamPost, data);
        }

        public void GoalCount(List<PostParamPair> data)
        {
            if (data == null)
                data = new List<PostParamPair>();

            SendEvent(EventType.GoalCount, data);
        }

        /// <summary>
        /// A payment, with its value in cents as "v".
        /// </summary>
        public void TrackRevenue(string value)
        {
            // A null or empty value makes SendEvent drop "v", so the event goes out without an
            // amount.
            List<PostParamPair> data = new List<PostParamPair>();
            data.Add(new PostParamPair("v", value));
            SendEvent(EventType.RevenueTracking, data);
        }

        protected void SendEvent(EventType eType, List<PostParamPair> data)
        {
            // "s" is appended before the type check, so the caller's list gains it even when the
            // exception is thrown.
            data.Add(new PostParamPair("s", Statistics.SocialNetworkUserId));

            if (!eventApiNames.ContainsKey(eType))
                throw new ArgumentException("SendEvent: Event type must be member of [EventType] enum.");

            string sData = string.Empty;
            // Pairs with a null or empty value are skipped; each kept pair adds "key=value&", so
            // the pairs n=win and s=42 give "n=win&s=42&", trailing '&' included.
            foreach (PostParamPair param in data)
            {
                if (param.key.Equals("data", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The value is replaced by the base64 of its UTF-8 bytes and written back into
                    // the pair object, so the caller's pair now holds the encoded text.
                    param.value = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(param.value));
                }

                if (!string.IsNullOrEmpty(param.value))
                    sData += param.key + "=" + param.value + "&";
            }

            // EVENT SENDING
            string url = _kontagentUrl + _sApiKey + "/" + eventApiNames[eType] + "/?" + sData;
            // Both URLs share the same query string and event segment; only the host and the key
            // differ.
            string urlAll = _AllkontagentUrl + _sAllApiKey + "/" + eventApiNames[eType] + "/?" + sData;

            // Long key names are shortened after the URL is built. "&value=" and "&level=" only
            // match after an '&', so "…/?n=x&value=5&" becomes "…/?n=x&v=5&", while such a key in
            // first position is left as it is.
            url =url.Replace("subtype1=", "st1=").Replace("subtype2=", "st2=").Replace("subtype3=", "st3=")
                .Replace("&value=", "&v=").Replace("&level=", "&l=");
            urlAll = urlAll.Replace("subtype1=", "st1=").Replace("subtype2=", "st2=").Replace("subtype3=", "st3=")
                .Replace("&value=", "&v=").Replace("&level=", "&l=");

            Tablet.LogDebug("Kontagent.SendEvent [" + eType.ToString() + "] url params: " + sData);
            
            // One request per endpoint is handed to GameCore; this method does not wait for either
            // result.
            GameCore.instance.sendTabletStatisticCoroutine(url);
            GameCore.instance.sendTabletStatisticCoroutine(urlAll);
        }

        public string getUniqueTrackingTag()
        {
            // Seconds since DateTime's year-1 origin are written as 16 hex digits, and
            // Substring(8) keeps the low 8, i.e. the low 32 bits of the count.
            string strTS = System.Convert.ToInt64(new TimeSpan(System.DateTime.UtcNow.Ticks).TotalSeconds).ToString("x16").Substring(8);

            Logic.LogicSession session = GameCore.getSession();
            if (session != null)
            {
                // The hero id is cut to 16 bits and padded to 8 hex digits, so hero 26 gives
                // "0000001a"; the tag is therefore 16 hex characters.
                string strHero = ((ushort)session.playerData.description.heroId).ToString("x8");
                return strHero + strTS;
            }
            // Returns null when there is no session, so no tag can be built.
            return null;
        }

        public static IEnumerator RequestUrlEnumerator(string sUrl)
        {
            // Waits one frame, then issues the WWW request and waits for it to finish before
            // logging either the response text or the error.
            yield return null;
            WWW recv = new WWW(sUrl);
            yield return recv;

            if (string.IsNullOrEmpty(recv.error))
            {
                Tablet.LogInfo("Kontagent send statistic answer: " + recv.text);
            }
            else
            {
                Tablet.LogWarning("Kontagent send statistic error:" + recv.error);
            }
            yield return null;
        }
    }
}
