// Stand-in for the game's server (not rebuilt: a plain stand-in that lets the game's own code run). It listens on the
// addresses of Resources/config/game.txt (GAME_<KEY> environment variables override them), this machine only:
// the web part on gameCanvas (sign-in callbacks, l10n, blank bundles, market calls answered unpaid) and the relay
// with its one LobbySrv node on relay, which logs the client in and answers the calls the jobs make. One hero's
// state is read from hero.xml at start and kept in memory. It prints a line when it listens and one for each call.
// Runs until standard input ends or a line "quit" is read; a line "kick REASON [DATA]" kicks the connected clients.
using System;
using System.Threading;

namespace GameServer
{
    static class Program
    {
        static int Main(string[] args)
        {
            ServerHost host = new ServerHost(GameConfig.Load());
            host.Start();
            Thread service = new Thread(() =>
            {
                while (host.running)
                {
                    host.Service();
                    Thread.Sleep(10);
                }
            });
            service.Start();

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                // "kick REASON [DATA]": the server kicks its clients (REASON a Network.Core.ServerKick name or number).
                string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                Network.Core.ServerKick reason;
                if (words.Length >= 2 && words[0] == "kick" && Enum.TryParse(words[1], out reason))
                    host.Kick(reason, words.Length > 2 ? words[2] : string.Empty);
                else if (words.Length > 0)
                    ServerHost.Log("unknown command: " + line);
            }
            // Without standard input (started in the background) the server runs until it is killed.
            if (line == null && Console.IsInputRedirected)
                Thread.Sleep(Timeout.Infinite);
            host.Stop();
            service.Join();
            return 0;
        }
    }
}
