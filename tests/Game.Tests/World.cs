using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

// One game world for a test: a fresh engine, a fresh data folder, and, for the jobs that go through
// the server, the server stand-in in-process on a free port with the game started by host/ and
// logged in to the lobby.
public sealed class World : IDisposable
{
	public GameServer.Server Server;
	// The exceptions the game logged, as Unity's console shows them.
	public readonly List<string> Exceptions = new List<string>();

	public World()
	{
		Application.logMessageReceived += Record;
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
	// button starts a match against the bots.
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

	void Record(string message, string stack, LogType type)
	{
		if (type == LogType.Exception) lock (Exceptions) Exceptions.Add(message + "\n" + stack);
	}

	// A finger's touch as Input.touches reports it, for one frame run in real time.
	public void Touch(int finger, Vector2 at, TouchPhase phase)
	{
		Input.touches = new[] { new Touch { fingerId = finger, position = at, phase = phase } };
		Host.Run(0.001f);
		Input.touches = new Touch[0];
	}

	// The middle of the right half of the screen, where a finger turns the robot or, with a tap, fires.
	public static Vector2 RightHalf { get { return new Vector2(UnityEngine.Screen.width * 3 / 4, UnityEngine.Screen.height / 2); } }

	public void Tap(Vector2 at)
	{
		Touch(1, at, TouchPhase.Began);
		Touch(1, at, TouchPhase.Ended);
	}

	// A finger held on the left half of the screen with the stick pushed toward the point, as the robot's camera sees
	// it, until the robot stands within reach of it.
	public void WalkTo(Player me, Func<Vector3> to, float reach = 1f, float seconds = 10f)
	{
		Vector2 stick = new Vector2(UnityEngine.Screen.width / 4, UnityEngine.Screen.height / 2), at = stick;
		Touch(0, stick, TouchPhase.Began);
		for (float end = Time.time + seconds; Flat(to() - me.transform.position).magnitude > reach && Time.time < end; )
		{
			Vector3 d = Quaternion.Euler(0f, -me.CameraDirection, 0f) * (to() - me.transform.position);
			at = stick + Flat(d).normalized * UnityEngine.Screen.height * 0.16f;
			Touch(0, at, TouchPhase.Moved);
		}
		Touch(0, at, TouchPhase.Ended);
	}

	// Turns the robot's camera toward the point: a finger dragged across the right half of the screen, where a
	// quarter of the screen's height turns PlayerControl.m_Sensitive x 180 degrees. A finger moves in whole pixels
	// and is never dead on: it stops one pixel past the point (within 0.02 degrees of it, Target.Check's Acos is
	// given a dot product just above 1 and finds no target).
	public void AimAt(Player me, Vector3 at)
	{
		Vector2 d = Flat(at - me.transform.position), from = RightHalf;
		float turn = Mathf.DeltaAngle(me.CameraDirection, Mathf.Atan2(d.x, d.y) * Mathf.Rad2Deg);
		Vector2 drag = new Vector2(Mathf.Round(turn / (180f * PlayManager.Instance.m_PlayerControl.m_Sensitive) * UnityEngine.Screen.height * 0.25f) + 1f, 0f);
		Touch(1, from, TouchPhase.Began);
		for (int i = 1; i <= 10; i++) Touch(1, from + drag * i / 10f, TouchPhase.Moved);
		Touch(1, from + drag, TouchPhase.Ended);
	}

	static Vector2 Flat(Vector3 v) { return new Vector2(v.x, v.z); }

	public void Dispose()
	{
		Application.logMessageReceived -= Record;
		Server?.Stop();
		Loop.Reset();
	}
}
