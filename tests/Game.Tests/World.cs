using System;
using System.IO;
using System.Linq;
using UnityEngine;

// One game world for a test: a fresh engine, a fresh data folder, and, for the jobs that go through
// the server, the server stand-in in-process on a free port with the game started by host/ and
// logged in to the lobby.
public sealed class World : IDisposable
{
	public GameServer.Server Server;

	public World()
	{
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
		Loop.Reset();
		PlayerPrefs.DeleteAll();
	}

	// Starts the server and the game, and runs frames until the game is in the lobby.
	public static World Lobby()
	{
		World w = new World();
		w.Server = new GameServer.Server { MatchCountdown = 0.1f };
		int port = w.Server.Start(0);
		Host.Start("127.0.0.1", (ushort)port);
		w.RunUntil(() => GameManager.Instance.IsLobby() && w.Received("ready_to_play") > 0, 20f);
		return w;
	}

	// Starts the game with no server (port 1 answers nothing): the start ends in PopupConnectFail, whose single play
	// button starts a match against the bots, as job 23 does.
	public static World SinglePlay()
	{
		World w = new World();
		Host.Start("127.0.0.1", 1);
		w.RunUntil(() => SPManager.Instance != null && SPManager.Instance.IsActive("PopupConnectFail"), 30f);
		Screen<PopupConnectFail>().ClickSinglePlay();
		w.RunUntil(() => GameManager.Instance.IsSingleplay(), 20f);
		return w;
	}

	// Runs frames in real time until done() holds; fails the test when it doesn't within seconds.
	public void RunUntil(Func<bool> done, float seconds = 10f)
	{
		Host.Run(seconds, done);
		if (!done()) throw new TimeoutException("the game did not get there in " + seconds + " s; open: "
			+ string.Join(", ", SPManager.Instance ? SPManager.Instance.Scenes.Where(s => SPManager.Instance.IsActive(s.SceneName)).Select(s => s.SceneName) : new string[0])
			+ "; lobby: " + GameManager.Instance.IsLobby());
	}

	public void Run(float seconds) { Host.Run(seconds); }

	// How many of the message id the server has received.
	public int Received(string id) { return Server.Received.Count(m => m.Id == id); }

	public GameServer.Message Last(string id) { return Server.Received.Last(m => m.Id == id); }

	// A screen of the lobby, open or not, as SPManager holds it.
	public static T Screen<T>() where T : SPController { return SPManager.Instance.Scenes.OfType<T>().First(); }

	public void Dispose()
	{
		Server?.Stop();
		Loop.Reset();
	}
}
