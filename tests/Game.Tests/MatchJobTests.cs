using System;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("world")]
public class MatchJobTests
{
	// Without a server the start ends in PopupConnectFail, whose single play starts a match against the bots
	// that come in range. A finger held on the left half walks the robot over the map's floor, one dragged on the right
	// half turns it to face a bot and taps there fire at it; leaving ends the match and, offline, reconnects, failing
	// back to PopupConnectFail.
	[Fact]
	public void ConnectFailSinglePlayStartsAMatchAgainstBots()
	{
		using (World w = World.SinglePlay())
		{
			Assert.True(SPManager.Instance.IsActive("SceneIngame"));
			Player me = PlayManager.Instance.FindPlayer();
			Assert.False(me.Puppet);
			Player bot = SinglePlayTests.Bot(w);
			Vector3 start = me.transform.position, to = start + new Vector3(0f, 0f, 6f);
			w.WalkTo(me, () => to);
			Assert.True((me.transform.position - start).magnitude > 4f);
			Assert.Equal(0f, me.transform.position.y, 2);
			bot.transform.position = me.transform.position + new Vector3(6f, 0f, 0f);
			w.AimAt(me, bot.transform.position);
			int hp = bot.Hp;
			for (int i = 0; i < 30 && bot.SingleAttackerId != me.Id; i++) w.Tap(World.RightHalf);
			Assert.Equal(me.Id, bot.SingleAttackerId);
			Assert.True(bot.Hp < hp);
			World.Screen<SceneIngame>().OpenLeaveGame();
			w.RunUntil(() => World.Screen<PopupLeaveGame>().isActiveAndEnabled);
			World.Screen<PopupLeaveGame>().ClickConfirm();
			w.RunUntil(() => SPManager.Instance.IsActive("PopupConnectFail"), 15f);
			Assert.False(GameManager.Instance.IsSingleplay());
			Assert.False(SPManager.Instance.IsActive("SceneIngame"));
			Assert.Empty(w.Exceptions);
		}
	}

	// The lobby's start button enters a match through the server (matching, room, actors, load) and the
	// game plays it: the left half's stick walks the robot, whose moves go out in updatestate, and a tap on the right
	// half fires a shoottest once its power time is over; a tap on the exit button asks to leave, which sends
	// leave_request and goes back to the lobby.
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
			Player me = PlayManager.Instance.FindPlayer();
			Assert.False(me.Puppet);
			Vector3 to = me.transform.position + new Vector3(6f, 0f, 6f);
			w.WalkTo(me, () => to);
			w.RunUntil(() => (new Vector3(w.Last("updatestate").Stream.GetFloat("posx"), 0f, w.Last("updatestate").Stream.GetFloat("posz")) - to).magnitude < 2f, 5f);
			w.RunUntil(() => !me.IsPowerTime(), 10f);
			w.Tap(World.RightHalf);
			w.RunUntil(() => w.Received("shoottest") == 1, 5f);
			w.Tap(GameMain.Instance.m_Buttons.Single(b => b.Type == ButtonType.Exit).transform.position);
			w.RunUntil(() => World.Screen<PopupLeaveGame>().isActiveAndEnabled);
			World.Screen<PopupLeaveGame>().ClickConfirm();
			w.RunUntil(() => GameManager.Instance.IsLobby() && SPManager.Instance.IsActive("Main"), 15f);
			Assert.Equal(1, w.Received("leave_request"));
			Assert.Empty(w.Exceptions);
		}
	}

	// Between two players: A's wait popup counts B joining the queue; with the server waiting for two, two games that
	// press start meet in one match. A's robot walks to B's and its taps fire until B's falls, B's hp going down in both
	// games; A is told of its kill and B gets its game_result in PopupResult. B's revive brings its robot back in both
	// games, and leaving takes B to the lobby with the gold and the death in its record that the server counted.
	[Fact]
	public void TwoGamesMeetInOneMatch()
	{
		using (World w = World.Lobby())
		using (OtherGame b = new OtherGame(w.Server.Port))
		{
			w.Server.MinimumPlayers = 3;
			Both(w, b, () => b.Game.IsLobby() && w.Received("ready_to_play") == 2);
			LocalPrefs.SetInt("playhelp", 1);
			GameManager.Instance.SelectBot = Enumerable.Range(10, 6).First(id => GameManager.Instance.m_MyAssetData.GetRobotUnlock(id) == 1);
			World.Screen<SceneMain>().ClickSelectMode((int)GameConstants.GAMEMODE.NORMAL);
			World.Screen<SceneMain>().ClickStartButton();
			w.RunUntil(() => World.Screen<PopupMatchWait>().isActiveAndEnabled);
			int robot = Enumerable.Range(10, 6).First(id => b.Game.m_MyAssetData.GetRobotUnlock(id) == 1);
			b.In(() =>
			{
				b.Call("LocalPrefs", "SetInt", "playhelp", 1);
				b.Game.SelectBot = robot;
				b.Screen("SceneMain").ClickSelectMode((int)GameConstants.GAMEMODE.NORMAL);
				b.Screen("SceneMain").ClickStartButton();
			});
			// A's wait popup counts B, who joins the queue while it is open. B leaves and comes back once the server
			// waits for two.
			Both(w, b, () => World.Screen<PopupMatchWait>().m_TextPeople.text == StringUtil.ToStringCostType(2));
			w.Server.MinimumPlayers = 2;
			b.In(() => b.Screen("PopupMatchWait").ClickCancel());
			Both(w, b, () => !b.IsActive("PopupMatchWait"));
			b.In(() => b.Screen("SceneMain").ClickStartButton());
			Both(w, b, () => GameManager.Instance.IsGameplay() && b.Game.IsGameplay());
			Player me = PlayManager.Instance.FindPlayer();
			Player other = UnityEngine.Object.FindObjectsOfType<Player>().Single(p => p.Id > 0 && p != me);
			dynamic mine = b.Call("PlayManager", "Instance").FindPlayer();
			Assert.Equal(other.Id, (int)mine.Id);
			w.RunUntil(() => !me.IsPowerTime() && !other.IsPowerTime(), 5f);
			for (int i = 0; i < 100 && other.Hp == 200; i++) Shoot(w, me, other);
			Both(w, b, () => mine.Hp == other.Hp);
			for (int i = 0; i < 300 && other.Hp > 0; i++) Shoot(w, me, other);
			w.RunUntil(() => GameManager.Instance.m_MyAssetData.GetInt(AssetType.server_killcount) == 1);
			Both(w, b, () => b.IsActive("PopupResult"));
			Assert.True((bool)mine.IsDead());
			b.In(() => b.Screen("PopupResult").ClickRevive(false));
			Both(w, b, () => b.IsActive("PopupQuestion"));
			b.In(() => b.Screen("PopupQuestion").ClickConfirm());
			Both(w, b, () => b.Game.IsGameplay() && b.IsActive("SceneIngame")
				&& UnityEngine.Object.FindObjectsOfType<Player>().Any(p => p.Id > other.Id && !p.IsDead()));
			b.In(() => b.Screen("SceneIngame").OpenLeaveGame());
			Both(w, b, () => b.Screen("PopupLeaveGame").isActiveAndEnabled);
			b.In(() => b.Screen("PopupLeaveGame").ClickConfirm());
			Both(w, b, () => b.Game.IsLobby() && b.IsActive("Main"));
			GameServer.Account account = w.Server.Accounts[1];
			Assert.Equal(account.Gold, (int)b.Game.m_MyAssetData.GetInt(b.Enum("AssetType", (int)AssetType.point)));
			Assert.Equal(1, account.Death[0, robot % 10]);
			Assert.Equal(1, (int)b.Game.m_MyAssetData.GetRecord(0).deathcount[robot % 10]);
			Assert.Empty(w.Exceptions);
			Assert.Empty(b.Exceptions);
		}
	}

	// Runs both games' frames in turn until done() holds.
	static void Both(World w, OtherGame b, Func<bool> done, float seconds = 20f)
	{
		for (DateTime end = DateTime.Now.AddSeconds(seconds); !done(); b.Frame())
		{
			if (DateTime.Now > end) throw new TimeoutException("the games did not get there in " + seconds + " s");
			w.Run(0.001f);
		}
	}

	// A walks within reach of the other robot, turns to face it and taps the right half of the screen.
	static void Shoot(World w, Player me, Player other)
	{
		Vector3 d = other.transform.position - me.transform.position;
		if (d.magnitude > 8f || Mathf.Abs(Mathf.DeltaAngle(me.CameraDirection, Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg)) > 5f)
		{
			w.WalkTo(me, () => other.transform.position, 6f, 30f);
			w.AimAt(me, other.transform.position);
		}
		w.Tap(World.RightHalf);
	}

	// In single play, with the bots stopped, the robot walks to the nearest part that single play laid on the map
	// (streamed in around the robot by PlayManager's range), again and again; SinglePlay.DoParts raises its parts to the
	// upgrade count, and the first attack or armor upgrade (skill 7 or 12) plays on the match's upgrade list and joins
	// the robot's upgrades.
	[Fact]
	public void TouchedPartsUpgradeTheRobotInSinglePlay()
	{
		using (World w = World.SinglePlay())
		{
			Player me = PlayManager.Instance.FindPlayer();
			SinglePlayTests.Bot(w);
			int count = (int)TableManager.Instance.GetConst("AtkUpgradePartCount").value;
			int[] parts = TableManager.Instance.m_Parts.Values.Where(p => p._ability_type != _ABILITYTYPE.ITEM).Select(p => p.id).ToArray();
			Func<bool> belowCount = () => me.SinglePartsAtk < count && me.SinglePartsDef < count;
			for (int walks = 0; walks < 15 && belowCount(); walks++)
			{
				// With none in range, 15 m on toward the map's middle.
				Vector3 spot = UnityEngine.Object.FindObjectsOfType<SpawnItem>().Where(s => s.LifeTime == -1 && parts.Contains(s.SpawnItemdId))
					.OrderBy(s => (s.transform.position - me.transform.position).magnitude).Select(s => (Vector3?)s.transform.position).FirstOrDefault()
					?? me.transform.position * (1f - 15f / me.transform.position.magnitude);
				w.WalkTo(me, () => belowCount() ? spot : me.transform.position, 1f, 20f);
				w.Run(0.5f);
			}
			Assert.False(belowCount());
			bool atk = me.SinglePartsAtk >= count;
			int skill = atk ? 7 : 12;
			SceneIngame ingame = World.Screen<SceneIngame>();
			UIUpgradeSlot slot = (atk ? ingame.m_AtkUpgradeList : ingame.m_DefUpgradeList).Single(s => s.m_SkillId == skill);
			w.RunUntil(() => slot.m_Effect.activeSelf, 3f);
			w.RunUntil(() => GameManager.Instance.m_MyAssetData.GetUpgradeInfo(skill) != null, 3f);
			Assert.Empty(w.Exceptions);
		}
	}
}
