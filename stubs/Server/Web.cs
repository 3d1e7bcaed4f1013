// Stand-in for the game's web server (GameCore.gameCanvas), on this machine only: the guest sign-in callbacks
// (callback.ga.php), the market's calls (callback.php, answered as an unpaid store), the texts (l10n/<language>.xml,
// files under stubs/Server/web/), the asset bundles that BundleLoader knows and the events' plank images, as blank
// placeholders. Every answer is computed from the request and the hero's state; one line is logged for each request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Jayrock.Json;

namespace GameServer
{
    public class Web
    {
        private const string BundlesPath = "unityapp/assetbundles/";
        private const string BundleExtension = ".unity3d";

        private readonly string _prefix;
        private readonly Hero _hero;
        private readonly HashSet<string> _bundles = new HashSet<string>();
        private TcpListener _listener;
        private Thread _thread;

        /// <summary>The real-money purchases the market was asked for (callback.php request_item_id); none is ever paid.</summary>
        public int marketRequests { get; private set; }

        public Web(string canvasUrl, Hero hero)
        {
            Uri canvas = new Uri(canvasUrl);
            if (!canvas.IsLoopback)
                throw new ArgumentException("The web server answers on this machine only, not on " + canvasUrl);
            _prefix = canvasUrl.EndsWith("/") ? canvasUrl : canvasUrl + "/";
            _hero = hero;
            // The bundle names are the client's own: every BundleInfo that BundleLoader holds.
            foreach (FieldInfo field in typeof(BundleLoader).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
            {
                if (field.FieldType == typeof(BundleLoader.BundleInfo))
                    _bundles.Add(((BundleLoader.BundleInfo)field.GetValue(null)).mName);
            }
        }

        public static string Root
        {
            get { return Hero.dataFile("web"); }
        }

        public void Start()
        {
            Uri canvas = new Uri(_prefix);
            TcpListener listener = new TcpListener(IPAddress.Loopback, canvas.Port);
            listener.Start();
            _listener = listener;
            _thread = new Thread(() => _serve(listener)) { IsBackground = true, Name = "Web" };
            _thread.Start();
        }

        public void Stop()
        {
            if (_listener == null)
                return;
            _listener.Stop();
            _thread.Join();
            _listener = null;
            _thread = null;
        }

        private void _serve(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;     // closed by Stop
                }
                ThreadPool.QueueUserWorkItem(_ => _answer(client));
            }
        }

        /// <summary>One request on the connection (HTTP/1.1 with a Content-Length body), one answer, then it closes.</summary>
        private void _answer(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    string method, target;
                    byte[] content;
                    if (!_readRequest(stream, out method, out target, out content))
                        return;
                    string contentType;
                    int status;
                    byte[] body = _route(method, target, content, out status, out contentType);
                    string head = "HTTP/1.1 " + status + (status == 200 ? " OK" : " Not Found") + "\r\nContent-Type: " + contentType +
                        "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
                    byte[] headBytes = Encoding.ASCII.GetBytes(head);
                    stream.Write(headBytes, 0, headBytes.Length);
                    stream.Write(body, 0, body.Length);
                }
                catch (Exception e)
                {
                    ServerHost.Log("web answer not sent: " + e.Message);
                }
            }
        }

        private static bool _readRequest(NetworkStream stream, out string method, out string target, out byte[] content)
        {
            method = target = null;
            content = new byte[0];
            MemoryStream head = new MemoryStream();
            int last = 0, b;
            // The head ends at the first empty line (CR LF CR LF).
            while (last != 0x0D0A0D0A && (b = stream.ReadByte()) >= 0)
            {
                head.WriteByte((byte)b);
                last = (last << 8) | b;
            }
            string[] lines = Encoding.ASCII.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.None);
            string[] requestLine = lines[0].Split(' ');
            if (requestLine.Length < 2)
                return false;
            method = requestLine[0];
            target = requestLine[1];
            int length = 0;
            foreach (string line in lines)
            {
                if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                    int.TryParse(line.Substring("Content-Length:".Length).Trim(), out length);
            }
            content = new byte[length];
            for (int read = 0; read < length; )
            {
                int n = stream.Read(content, read, length - read);
                if (n <= 0)
                    return false;
                read += n;
            }
            return true;
        }

        private byte[] _route(string method, string target, byte[] content, out int status, out string contentType)
        {
            int query = target.IndexOf('?');
            string path = Uri.UnescapeDataString(query < 0 ? target : target.Substring(0, query));
            Dictionary<string, string> queryString = _parseForm(query < 0 ? string.Empty : target.Substring(query + 1));
            string basePath = new Uri(_prefix).AbsolutePath;
            path = path.StartsWith(basePath) ? path.Substring(basePath.Length) : string.Empty;
            Dictionary<string, string> form = _parseForm(Encoding.UTF8.GetString(content));

            status = 200;
            string note;
            byte[] body;
            contentType = "application/json";
            if (path == "callback.ga.php" && method == "POST")
                body = _json(_signIn(_get(queryString, "action"), form, out note));
            else if (path == "callback.php" && method == "POST")
                body = _json(_market(_get(queryString, "action"), form, out note));
            else if (path.StartsWith("l10n/") && method == "GET")
            {
                contentType = "text/xml; charset=utf-8";
                body = _texts(path.Substring("l10n/".Length), out status, out note);
            }
            else if (path.StartsWith(BundlesPath) && method == "GET")
            {
                contentType = "application/octet-stream";
                body = _bundle(path.Substring(BundlesPath.Length), out status, out note);
            }
            else if (path.StartsWith("events/") && path.EndsWith(".png") && method == "GET")
            {
                contentType = "image/png";
                note = "blank image " + path;
                body = _blankImage(600, 400);
            }
            else
            {
                status = 404;
                note = "not found";
                body = new byte[0];
            }
            ServerHost.Log("web " + method + " " + target + " -> " + status + " " + note);
            return body;
        }

        /// <summary>
        /// callback.ga.php (SocialNetworkGuestApi.CallPHP): "auth" signs the device in as the hero's client;
        /// "statistics" takes a goal event. Other actions answer an error, which the callers take as a failed call.
        /// </summary>
        private JsonObject _signIn(string action, Dictionary<string, string> form, out string note)
        {
            switch (action)
            {
                case "auth":
                    string device;
                    if (!form.TryGetValue("deviceUniqueIdentifier", out device) || device.Length == 0)
                    {
                        note = "auth refused: no device identifier";
                        return _error(-1, "no device identifier");
                    }
                    // The guest's social-network id (SocialNetworkGuestApi.GetOldSNID).
                    _hero.socNetworkId = "ga" + device;
                    note = "auth of device " + device + ": client_id " + _hero.clientId;
                    return new JsonObject { { "client_id", _hero.clientId } };
                case "statistics":
                    note = "statistics " + _get(form, "eventType") + " " + _get(form, "messageType");
                    return new JsonObject { { "status_code", 0 } };
                default:
                    note = "unknown action " + action;
                    return _error(-1, "unknown action " + action);
            }
        }

        /// <summary>
        /// callback.php (Tablet.MarketCallPHP): a store where nothing can be paid, so no request id is handed out
        /// and the client ends the purchase as cancelled.
        /// </summary>
        private JsonObject _market(string action, Dictionary<string, string> form, out string note)
        {
            if (action == "request_item_id")
            {
                marketRequests++;
                note = "item " + _get(form, "item_id") + " for client " + _get(form, "client_id") + ": not sold, payments are off";
                return _error(-1, "payments are not available");
            }
            note = "unknown action " + action;
            return _error(-1, "unknown action " + action);
        }

        /// <summary>
        /// l10n/&lt;language&gt;.xml (TextManager.LoadExternalXml): the file of that language under web/l10n, or 404.
        /// </summary>
        private byte[] _texts(string name, out int status, out string note)
        {
            string file = Path.Combine(Root, "l10n", Path.GetFileName(name));
            if (name.IndexOf('/') >= 0 || !name.EndsWith(".xml") || !File.Exists(file))
            {
                status = 404;
                note = "no texts " + name;
                return new byte[0];
            }
            status = 200;
            note = "texts " + name;
            return File.ReadAllBytes(file);
        }

        /// <summary>
        /// unityapp/assetbundles/&lt;platform dir&gt;/&lt;name&gt;.unity3d (Tablet.GetUrlForTablet): a blank placeholder for
        /// each bundle BundleLoader knows, in the platform folder the client picks (PlatformDependentDirs.BundlesDir).
        /// </summary>
        private byte[] _bundle(string rest, out int status, out string note)
        {
            int slash = rest.IndexOf('/');
            string dir = slash < 0 ? string.Empty : rest.Substring(0, slash);
            string name = slash < 0 ? rest : rest.Substring(slash + 1);
            if (name.EndsWith(BundleExtension))
                name = name.Substring(0, name.Length - BundleExtension.Length);
            if (dir != Common.PlatformDependentDirs.BundlesDir || !_bundles.Contains(name))
            {
                status = 404;
                note = "no bundle " + rest;
                return new byte[0];
            }
            status = 200;
            note = "blank bundle " + name;
            return Encoding.ASCII.GetBytes("blank bundle " + name);
        }

        /// <summary>
        /// The events' plank images (events.xml, TextEventForm): a blank placeholder, a PNG's signature and header with its
        /// size and no pixels, as the engine stand-in's textures read it.
        /// </summary>
        private static byte[] _blankImage(int width, int height)
        {
            byte[] png = { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R',
                0, 0, 0, 0, 0, 0, 0, 0, 8, 6, 0, 0, 0, 0, 0, 0, 0 };
            for (int i = 0; i < 4; i++)
            {
                png[16 + i] = (byte)(width >> (24 - 8 * i));
                png[20 + i] = (byte)(height >> (24 - 8 * i));
            }
            return png;
        }

        private static JsonObject _error(int statusCode, string error)
        {
            return new JsonObject { { "status_code", statusCode }, { "error", error } };
        }

        private static byte[] _json(JsonObject reply)
        {
            return Encoding.UTF8.GetBytes(reply.ToString());
        }

        private static string _get(Dictionary<string, string> form, string key)
        {
            string value;
            return form.TryGetValue(key, out value) ? value : string.Empty;
        }

        // A query string, or the body of a POST as WWWForm sends it (application/x-www-form-urlencoded).
        private static Dictionary<string, string> _parseForm(string text)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (string pair in text.Split('&'))
            {
                if (pair.Length == 0)
                    continue;
                int eq = pair.IndexOf('=');
                string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                form[key] = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            return form;
        }
    }
}
