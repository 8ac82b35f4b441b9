using System;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("world")]
public class MatchJobTests
{
	// Job 23: without a server the start ends in PopupConnectFail, whose single play starts a match against the bots
	// that come in range; leaving it ends the match and, offline, reconnects, failing back to PopupConnectFail.
	[Fact]
	public void ConnectFailSinglePlayStartsAMatchAgainstBots()
	{
		using (World w = World.SinglePlay())
		{
			Assert.True(SPManager.Instance.IsActive("SceneIngame"));
			Assert.False(PlayManager.Instance.FindPlayer().Puppet);
			w.RunUntil(() => UnityEngine.Object.FindObjectsOfType<Player>().Count(p => p.Puppet && p.Id != 1) > 0, 5f);
			World.Screen<SceneIngame>().OpenLeaveGame();
			w.RunUntil(() => World.Screen<PopupLeaveGame>().isActiveAndEnabled);
			World.Screen<PopupLeaveGame>().ClickConfirm();
			w.RunUntil(() => SPManager.Instance.IsActive("PopupConnectFail"), 15f);
			Assert.False(GameManager.Instance.IsSingleplay());
			Assert.False(SPManager.Instance.IsActive("SceneIngame"));
		}
	}

	// Job 22: the lobby's start button enters a match through the server (matching, room, actors, load) and the
	// game plays it; leaving sends leave_request and goes back to the lobby.
	[Fact]
	public void StartButtonEntersAMultiplayerMatchAndLeavesToTheLobby()
	{
		using (World w = World.Lobby())
		{
			LocalPrefs.SetInt("playhelp", 1);
			GameManager.Instance.SelectBot = Enumerable.Range(10, 6).First(id => GameManager.Instance.m_MyAssetData.GetRobotUnlock(id) == 1);
			SceneMain lobby = World.Screen<SceneMain>();
			lobby.ClickSelectMode((int)GameConstants.GAMEMODE.NORMAL);
			lobby.ClickStartButton();
			w.RunUntil(() => GameManager.Instance.IsGameplay(), 20f);
			Assert.Equal(1, w.Received("enter_request"));
			Assert.Contains(w.Server.Sent, m => m.Id == "load_complete");
			Assert.False(GameManager.Instance.IsSingleplay());
			Assert.True(SPManager.Instance.IsActive("SceneIngame"));
			Assert.False(PlayManager.Instance.FindPlayer().Puppet);
			World.Screen<SceneIngame>().OpenLeaveGame();
			w.RunUntil(() => World.Screen<PopupLeaveGame>().isActiveAndEnabled);
			World.Screen<PopupLeaveGame>().ClickConfirm();
			w.RunUntil(() => GameManager.Instance.IsLobby() && SPManager.Instance.IsActive("Main"), 15f);
			Assert.Equal(1, w.Received("leave_request"));
		}
	}

	// Job 13: in single play a touched part (id 3: three attack parts) goes to SinglePlay.DoParts and raises the robot's parts.
	[Fact]
	public void TouchedPartsUpgradeTheRobotInSinglePlay()
	{
		using (World w = World.SinglePlay())
		{
			Player me = PlayManager.Instance.FindPlayer();
			GameManager.Instance.SendTouchSpawnitem(me.Id, 0, 3, -1, 0);
			Assert.Equal(3, me.SinglePartsAtk);
			Assert.Equal(0, me.SinglePartsDef);
		}
	}
}
