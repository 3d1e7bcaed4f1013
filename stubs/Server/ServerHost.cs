// The game server stand-in's parts joined: the hero's state, the web part and the relay with its LobbySrv node.
// Program runs it as a process; the tests start it in theirs.
using System;
using System.Globalization;

namespace GameServer
{
    public class ServerHost
    {
        private readonly GameConfig _config;
        private readonly object _sync = new object();
        private DateTime _started;
        private double _lastTime;

        public Hero hero { get; private set; }
        public Web web { get; private set; }
        public Lobby lobby { get; private set; }
        public Relay relay { get; private set; }
        public bool running { get; private set; }

        public ServerHost(GameConfig config)
        {
            _config = config;
        }

        public static void Log(string text)
        {
            Console.WriteLine("Server: " + text);
        }

        public void Start()
        {
            hero = Hero.Load(Hero.DefaultPath);
            web = new Web(_config.gameCanvas, hero);
            web.Start();
            lobby = new Lobby(hero);
            relay = new Relay(lobby);
            relay.Start(Port(_config.relay));
            _started = DateTime.UtcNow;
            running = true;
            Log("listening: web " + _config.gameCanvas + ", relay " + _config.relay);
        }

        public void Stop()
        {
            running = false;
            lock (_sync)
            {
                relay.Stop();
                relay.Service();
                lobby.reset();
            }
            web.Stop();
        }

        /// <summary>One tick: the relay's received operations, then the lobby node's calls and waiters.</summary>
        public void Service()
        {
            lock (_sync)
            {
                if (!running)
                    return;
                double now = (DateTime.UtcNow - _started).TotalSeconds;
                relay.Service();
                lobby.service(now - _lastTime, now);
                _lastTime = now;
            }
        }

        /// <summary>The server's kick: each connected client gets the KICK event with the reason and its data.</summary>
        public void Kick(Network.Core.ServerKick reason, string data)
        {
            lock (_sync)
            {
                foreach (Player player in new System.Collections.Generic.List<Player>(lobby.players))
                    player.kick(reason, data);
            }
        }

        public static int Port(string address)
        {
            int colon = address.LastIndexOf(':');
            return int.Parse(address.Substring(colon + 1), CultureInfo.InvariantCulture);
        }
    }
}
