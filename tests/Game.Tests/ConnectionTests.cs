using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The connection rules the jobs rest on: the 20 s silence in a match, and a drop in the lobby.
[Collection("world")]
public class ConnectionTests
{
	static void StartMatch(World w)
	{
		LocalPrefs.SetInt("playhelp", 1);
		GameManager.Instance.SelectBot = Enumerable.Range(10, 6).First(id => GameManager.Instance.m_MyAssetData.GetRobotUnlock(id) == 1);
		World.Screen<SceneMain>().ClickSelectMode((int)GameConstants.GAMEMODE.NORMAL);
		World.Screen<SceneMain>().ClickStartButton();
	}

	// In a match, a server that keeps the socket open but sends nothing is taken for dropped after 20 s,
	// not before: the game ends the match, closes the link and goes back to the lobby.
	[Fact]
	public void TwentySecondsOfSilenceInAMatchEndItAndGoOffline()
	{
		using (World w = World.Lobby())
		{
			w.Server.RankingInterval = 1000f;
			StartMatch(w);
			w.RunUntil(() => GameManager.Instance.IsGameplay() && w.Server.Sent.Last().Id == "robot_info", 20f);
			w.Run(17f);
			Assert.True(GameManager.Instance.IsGameplay() && GameManager.Instance.IsOnline());
			Assert.True(SPManager.Instance.IsActive("SceneIngame"));
			w.RunUntil(() => !GameManager.Instance.IsOnline(), 5f);
			w.RunUntil(() => GameManager.Instance.IsLobby() && SPManager.Instance.IsActive("Main"), 10f);
			Assert.False(SPManager.Instance.IsActive("SceneIngame"));
			Assert.False(GameManager.Instance.IsOnline());
		}
	}

	// A drop in the lobby leaves the game offline in the lobby; the start then logs in again, shows the
	// connect-fail notice while the server is down, and once it is back on the port logs in and enters.
	[Fact]
	public void ADropInTheLobbyLogsInAgainOnTheNextStart()
	{
		using (World w = World.Lobby())
		{
			int logins = w.Received("login_account");
			w.Server.Stop();
			w.RunUntil(() => !GameManager.Instance.IsOnline(), 5f);
			Assert.True(GameManager.Instance.IsLobby());
			StartMatch(w);
			w.RunUntil(() => World.Screen<PopupConfirm>().isActiveAndEnabled, 15f);
			Assert.Equal(0, w.Received("enter_request"));
			World.Screen<PopupConfirm>().ClickConfirm();
			w.RunUntil(() => !SPManager.Instance.IsActive("PopupConfirm"));
			w.Server.Start(w.Server.Port);
			World.Screen<SceneMain>().ClickStartButton();
			w.RunUntil(() => GameManager.Instance.IsGameplay(), 20f);
			Assert.Equal(logins + 1, w.Received("login_account"));
			Assert.Equal(1, w.Received("enter_request"));
		}
	}
}
