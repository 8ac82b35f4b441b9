// Stand-in for the game's server: the console program. Listens on 127.0.0.1, port from the first
// argument or GameMain.m_Port's 10202, until Ctrl+C or the process is ended. The second argument,
// if given, is the number of players a match waits for (Server.MinimumPlayers, default 1).
using System;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = (args.Length > 0) ? int.Parse(args[0]) : Server.DefaultPort;
			Server server = new Server();
			if (args.Length > 1)
				server.MinimumPlayers = int.Parse(args[1]);
			server.Log = Console.WriteLine;
			port = server.Start(port);
			Console.WriteLine("GameServer listening on 127.0.0.1:" + port);

			ManualResetEventSlim quit = new ManualResetEventSlim();
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; quit.Set(); };
			AppDomain.CurrentDomain.ProcessExit += (sender, e) => quit.Set();
			quit.Wait();
			server.Stop();
			return 0;
		}
	}
}
