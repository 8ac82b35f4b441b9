using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The rules single play rests on: SinglePlay's damage, drops, parts and result hash; AIControl's choices.
[Collection("world")]
public class SinglePlayTests
{
	// A bot that came in range, out of its power time, with every bot's AI stopped and standing so nothing else hits.
	internal static Player Bot(World w)
	{
		w.RunUntil(() => Bots().Any(InPlay), 10f);
		foreach (Player p in Bots()) PlayManager.Instance.SetBotEnable(p.Id, false);
		// A bot stands once its stick has been let go for more than 0.125 s.
		for (int i = 0; i < 5; i++)
		{
			foreach (Player p in Bots()) p.Walk(0f, 0f);
			Loop.Frame();
		}
		Player bot = Bots().First(InPlay);
		bot.UpdateHpRecovery(200);
		return bot;
	}

	internal static Player[] Bots() { return UnityEngine.Object.FindObjectsOfType<Player>().Where(p => p.Puppet).ToArray(); }

	// A robot that shots hurt: alive and out of its power time.
	static bool InPlay(Player p) { return !p.IsPowerTime() && !p.IsDead(); }

	static int Items(params int[] ids) { return UnityEngine.Object.FindObjectsOfType<SpawnItem>().Count(s => s.gameObject.activeInHierarchy && ids.Contains(s.SpawnItemdId)); }

	static void Shoot(Player me, Player target)
	{
		GameManager.Instance.SendShootTest(me.Id, target.transform.position, target.Id, 1, (int)_CHARACTERTYPE.Robot, (int)WeaponType.vulcan, 0, 0);
	}

	// Robot 10's vulcan hits for weaponhitpoint 10 x attack (parts raise it by 1% each) / the target's defence
	// (parts too); a shield takes its share first; a critical adds critical_damage (50%).
	[Fact]
	public void ShotDamageFollowsAttackPartsDefencePartsShieldAndCritical()
	{
		using (World w = World.SinglePlay())
		{
			Player me = PlayManager.Instance.FindPlayer();
			Player bot = Bot(w);
			me.SingleCritical = 0;
			// Parts that single play lays around the robot may have been picked up while the bots came in range.
			me.SinglePartsAtk = 0;
			bot.SinglePartsDef = 0;
			Shoot(me, bot);
			Assert.Equal(190, bot.Hp);
			me.SinglePartsAtk = 20;
			bot.SinglePartsDef = 25;
			Shoot(me, bot);
			Assert.Equal(181, bot.Hp);	// 12 / 1.25 = 9.6
			PlayManager.Instance.GetSkillResult(bot.Id, 15, (int)_SKILLFUNC.SHIELD, 6);
			Shoot(me, bot);
			Assert.Equal(177, bot.Hp);	// half of 12 goes through the shield of 6: 6 / 1.25 = 4.8
			me.SingleCritical = 100;
			Shoot(me, bot);
			Assert.Equal(163, bot.Hp);	// 18 / 1.25 = 14.4
		}
	}

	// A kill counts for the killer and drops parts (1 or 11) and coins as the partsdrop row of the dead robot's
	// upgrades says (25 + 25 parts: upgrade 10, 3 to 5 of each).
	[Fact]
	public void AKillCountsAndDropsPartsAndCoinsByTheDeadRobotsUpgrades()
	{
		using (World w = World.SinglePlay())
		{
			Player me = PlayManager.Instance.FindPlayer();
			Player bot = Bot(w);
			me.SingleCritical = 0;
			bot.SinglePartsAtk = 25;
			bot.SinglePartsDef = 25;
			bot.UpdateHpRecovery(5);
			int parts = Items(1, 11), coins = Items(102);
			Shoot(me, bot);
			Assert.Equal(1, me.SingleKill);
			Assert.Equal(1, GameManager.Instance.m_MyAssetData.GetInt(AssetType.server_killcount));
			Assert.InRange(Items(1, 11) - parts, 3, 5);
			Assert.InRange(Items(102) - coins, 3, 5);

			// Kills that land while the medal of a new grade plays (1.6 s) all count: 4 + 3 crosses the first grade (5).
			GameManager.Instance.m_MyAssetData.SetInt(AssetType.kill, 4);
			w.RunUntil(() => Bots().Count(InPlay) >= 3, 10f);
			foreach (Player other in Bots().Where(InPlay).Take(3))
			{
				other.UpdateHpRecovery(5);
				Shoot(me, other);
			}
			w.Run(2f);
			Assert.Equal(7, GameManager.Instance.m_MyAssetData.GetInt(AssetType.kill));
		}
	}

	// Parts raise the count up to AtkMaxPartCount / DefMaxPartCount (75); every 5 is an upgrade whose first reward is
	// fixed (7: critical +10; 12: armor +10, which raises defence) and the rest drawn within each skill's limitcount.
	[Fact]
	public void PartsStopAtTheirMaximumAndUpgradesGiveSkillsWithinTheirLimits()
	{
		using (World w = World.SinglePlay())
		{
			Player me = PlayManager.Instance.FindPlayer();
			float critical = me.SingleCritical;
			GameManager.Instance.SendTouchSpawnitem(me.Id, 0, 3, -1, 0);
			GameManager.Instance.SendTouchSpawnitem(me.Id, 0, 2, -1, 0);
			Assert.Equal(5, me.SinglePartsAtk);
			Assert.Equal(new[] { 7 }, me.SingleSkill);
			Assert.Equal(critical + 10, me.SingleCritical);
			GameManager.Instance.SendTouchSpawnitem(me.Id, 0, 13, -1, 0);
			GameManager.Instance.SendTouchSpawnitem(me.Id, 0, 12, -1, 0);
			Assert.Equal(new[] { 7, 12 }, me.SingleSkill);
			Assert.Equal(1.05f * 1.1f, me.GetStatDefense(), 4);
			for (int i = 0; i < 30; i++) GameManager.Instance.SendTouchSpawnitem(me.Id, 0, 3, -1, 0);
			Assert.Equal(75, me.SinglePartsAtk);
			Assert.Equal(75, GameManager.Instance.m_MyAssetData.GetInt(AssetType.parts_atk_count));
			Assert.InRange(me.SingleSkill.Count, 2, 16);	// at most one reward for each of the 15 attack upgrades and 1 defence upgrade
			foreach (int id in me.SingleSkill.Distinct())
				Assert.True(me.SingleSkill.Count(s => s == id) <= TableManager.Instance.GetSkill(id).limitcount, "skill " + id);
		}
	}

	// Started from the lobby (training), leaving sends update_singleplay_result with the kills and the coins picked up;
	// the server accepts its hash and adds the points as gold. Points the client's coins don't back are sent as 0.
	[Fact]
	public void TheResultCarriesKillsAndCoinsAndTheServerAcceptsItsHash()
	{
		using (World w = World.Lobby())
		{
			LocalPrefs.SetInt("playhelp", 1);
			World.Screen<SceneMain>().ClickSelectMode((int)GameConstants.GAMEMODE.GUIDE);
			World.Screen<SceneMain>().ClickStartButton();
			w.RunUntil(() => GameManager.Instance.IsSingleplay(), 20f);
			Player me = PlayManager.Instance.FindPlayer();
			Player bot = Bot(w);
			bot.UpdateHpRecovery(1);
			Shoot(me, bot);
			GameManager.Instance.SendTouchSpawnitem(me.Id, 0, 102, -1, 7);
			int gold = w.Server.Accounts.Single().Gold, kills = me.SingleKill, points = me.SinglePoint;
			Assert.True(kills >= 1 && points >= 7);	// the bots' coins may come to the robot too
			SinglePlay.Instance.Leave();
			w.RunUntil(() => w.Server.Sent.Any(m => m.Id == "update_gold"), 10f);
			GameServer.Message result = w.Last("update_singleplay_result");
			Assert.Equal(kills, result.Stream.GetInt("kill"));
			Assert.Equal(points, result.Stream.GetInt("point"));
			Assert.Equal(gold + points, w.Server.Accounts.Single().Gold);
			me.SinglePoint = 1000;
			SinglePlay.Instance.Leave();
			w.RunUntil(() => w.Received("update_singleplay_result") == 2, 10f);
			Assert.Equal(0, w.Last("update_singleplay_result").Stream.GetInt("point"));
		}
	}

	// A bot told to chase a target inside ai_bot_attack_distance picks an attack (charging, shoot, miss shot or avoid)
	// on its next frame; a target that goes stealth is dropped and the bot turns idle.
	[Fact]
	public void ABotAttacksATargetInRangeAndDropsOneInStealth()
	{
		using (World w = World.SinglePlay())
		{
			Player me = PlayManager.Instance.FindPlayer();
			Player bot = Bot(w);
			AIControl ai = bot.GetComponent<AIControl>();
			PlayManager.Instance.SetBotEnable(bot.Id, true);
			bot.transform.position = me.transform.position + new Vector3(5, 0, 0);
			ai.TargetChange(me);
			Loop.Frame();
			Assert.Contains(ai.m_State, new[] { AIControl.AIState.charging, AIControl.AIState.shoot, AIControl.AIState.miss_shoot, AIControl.AIState.avoid });
			PlayManager.Instance.GetSpecialItemResult(me.Id, 22, (int)_SKILLFUNC.STEALTH, 0, 15, 0, false, 0);
			w.RunUntil(() => me.IsStealth(), 5f);
			ai.TargetChange(me);
			Loop.Frame();
			Assert.Equal(AIControl.AIState.idle, ai.m_State);
			Assert.Null(ai.m_Target);
		}
	}

	// An attack upgrade's drone (skill 4) joins the robot and shoots a bot that the robot faces within its range (DroneAttackRange, 10 m).
	[Fact]
	public void AnUpgradesDroneShootsABotThatTheRobotFaces()
	{
		using (World w = World.SinglePlay())
		{
			Player me = PlayManager.Instance.FindPlayer();
			Player bot = Bot(w);
			SinglePlay.Instance.DoSkill(me, 4);
			w.WalkTo(me, () => bot.transform.position, 6f, 30f);
			w.AimAt(me, bot.transform.position);
			Assert.Single(UnityEngine.Object.FindObjectsOfType<Drone>());
			// The drone takes the nearest in its view, which may be another bot beside this one.
			var hp = Bots().ToDictionary(b => b, b => b.Hp);
			w.RunUntil(() => hp.Any(b => b.Key.Hp < b.Value), 10f);
			Assert.Empty(w.Exceptions);
		}
	}
}
