// Stand-in for the Unity engine's WWW and WWWForm: http(s) requests on a background task and file:// reads; yieldable in coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { m_fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }

        public Hashtable headers
        {
            get { return new Hashtable { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }

        public byte[] data
        {
            get
            {
                var sb = new StringBuilder();
                foreach (var f in m_fields)
                {
                    if (sb.Length > 0) sb.Append('&');
                    sb.Append(WWW.EscapeURL(f.Key)).Append('=').Append(WWW.EscapeURL(f.Value));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
    }

    public sealed class WWW : IDisposable
    {
        static readonly HttpClient s_http = new HttpClient();

        readonly string m_url;
        volatile bool m_done;
        byte[] m_bytes = new byte[0];
        string m_error;
        Texture2D m_texture;
        AssetBundle m_assetBundle;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

        WWW(string url, byte[] postData, Hashtable headers)
        {
            m_url = url;
            Task.Run(() => Fetch(postData, headers));
        }

        async Task Fetch(byte[] postData, Hashtable headers)
        {
            try
            {
                if (m_url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                    m_bytes = File.ReadAllBytes(new Uri(m_url).LocalPath);
                else if (!new Uri(m_url).IsLoopback)
                    m_error = "Cannot resolve destination host";   // this machine has no network but itself: no request leaves it
                else
                {
                    var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, m_url);
                    if (postData != null)
                    {
                        request.Content = new ByteArrayContent(postData);
                        foreach (DictionaryEntry h in headers)
                            request.Content.Headers.TryAddWithoutValidation((string)h.Key, (string)h.Value);
                    }
                    using (var response = await s_http.SendAsync(request).ConfigureAwait(false))
                    {
                        m_bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        if (!response.IsSuccessStatusCode)
                            m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                m_error = e.InnerException != null ? e.InnerException.Message : e.Message;
            }
            m_done = true;
        }

        public bool isDone { get { return m_done; } }
        /// <summary>
        /// Jumps straight from 0 to 1 when the fetch ends, whereas Unity reports fractional
        /// download progress in between.
        /// </summary>
        public float progress { get { return m_done ? 1f : 0f; } }
        public string error { get { return m_done ? m_error : null; } }
        public byte[] bytes { get { return m_done ? m_bytes : new byte[0]; } }
        public string text { get { return m_done ? Decode(m_bytes) : ""; } }
        public ThreadPriority threadPriority { get; set; }

        public Texture2D texture
        {
            get
            {
                // Unity decodes the downloaded image into pixels; this texture stays blank, sized
                // only from a PNG header, and one read before isDone is cached at 8x8.
                if (m_texture == null)
                    m_texture = BlankTexture(bytes);
                return m_texture;
            }
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (m_assetBundle == null && m_done && m_error == null)
                {
                    m_assetBundle = new AssetBundle();
                    // Unity loads the bundle from the downloaded bytes; here its assets come from
                    // PlayerLoop.AssetBundleRequested, asked by the URL's file name.
                    string name = Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(new Uri(m_url).AbsolutePath));
                    Object[] assets = PlayerLoop.AssetBundleRequested == null ? null : PlayerLoop.AssetBundleRequested(name);
                    foreach (Object asset in assets ?? new Object[0])
                        m_assetBundle.assets[asset.name] = asset;
                }
                return m_assetBundle;
            }
        }

        /// <summary>
        /// Does nothing, whereas Unity's Dispose aborts a download still in progress.
        /// </summary>
        public void Dispose() { }

        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
        public static string UnEscapeURL(string s) { return WebUtility.UrlDecode(s); }

        /// <summary>
        /// The version is ignored and nothing is cached; Unity keeps downloaded asset bundles in
        /// its cache by version.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }

        // UTF-8 text without a leading byte order mark.
        internal static string Decode(byte[] data)
        {
            int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
            return Encoding.UTF8.GetString(data, skip, data.Length - skip);
        }

        // A blank texture, sized as the PNG image in data when it is one (else 8x8).
        internal static Texture2D BlankTexture(byte[] data)
        {
            int w = 8, h = 8;
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
            {
                w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            }
            return new Texture2D(w, h);
        }
    }

    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
}
