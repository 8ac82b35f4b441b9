/*
 * FreshWorld gives each test its own World and resets the static language and font of
 * UIDisplayText, which would otherwise carry over from the test before. RulesTests checks the
 * rules the game relies on. These cover table lookups by threshold and sku, text lookup by
 * language, and settings read back from LocalPrefs after Loop.Reset. They also cover per-robot
 * records and rank pages in MyAssetData, SPManager's back-key order, and GameManager holding match
 * packets until FlushScenePacket.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Each test starts from a fresh World (engine, prefs folder) and the default language and font.
public abstract class FreshWorld : IDisposable
{
	/// <summary>
	/// xUnit makes a new instance for each test, so each test gets a new World, disposed in
	/// Dispose.
	/// </summary>
	readonly World m_World = new World();

	protected FreshWorld()
	{
		UIDisplayText.m_Language = "en";
		UIDisplayText.m_Font = null;
	}

	public void Dispose() { m_World.Dispose(); }
}

// The rules the jobs rest on: TableManager, StringUtil, UIDisplayText, LocalPrefs, MyAssetData, SPManager, GameManager.
public class RulesTests : FreshWorld
{
	[Fact]
	public void TableThresholdsPickTheRightRow()
	{
		TableManager t = TableManager.Instance;
		var medals = t.m_Medal.Values.ToList();
		// Below the first medal's needkill the grade is 0. At exactly a medal's needkill it is
		// that medal's index. Any count above the last gives the last index.
		Assert.Equal(0, t.GetGrade(medals[0].needkill - 1));
		foreach (GameData.Medal m in medals)
			Assert.Equal(m.index, t.GetGrade(m.needkill));
		Assert.Equal(medals.Last().index, t.GetGrade(int.MaxValue));

		var top = t.m_Top100.Values.ToList();
		// Rank 0 gives -1. A rank one past the first row's rank maps to the second row's display.
		// The last row's own rank still maps to it, and one past it gives -1.
		Assert.Equal(-1, t.GetTop100(0));
		Assert.Equal(top[1].display, t.GetTop100(top[0].rank + 1));
		Assert.Equal(top.Last().display, t.GetTop100(top.Last().rank));
		Assert.Equal(-1, t.GetTop100(top.Last().rank + 1));

		Assert.Equal(0, t.GetContinueCost(int.MaxValue));
	}

	[Fact]
	public void OnlyActiveProductsAreSoldAndEachIsFoundBySku()
	{
		TableManager t = TableManager.Instance;
		GameData.Inapp off = t.m_Inapp.Values.First();
		// The row is changed in the table itself, and GetINAPPIDs leaves it out, one fewer than
		// the table holds.
		off.active = 0;
		string[] skus = t.GetINAPPIDs();
		Assert.DoesNotContain(off.sku, skus);
		Assert.Equal(t.m_Inapp.Count - 1, skus.Length);
		foreach (string sku in skus)
			Assert.Equal(sku, t.GetInapp(sku).sku);
		Assert.Null(t.GetInapp("no.such.sku"));
	}

	[Fact]
	public void IngameTextFollowsTheLanguageAndFallsBackToTheId()
	{
		// The rows are filled here. Language "kr" reads the ko column. For "ar", the expected text
		// moves the two Arabic characters, reversed, in front of "abc".
		GameData.LanTable row = TableManager.Instance.GetLanTable("game_name");
		row.ko = "워봇";
		row.ar = "abc\u0627\u0628";
		// An id with no row comes back as the id itself.
		Assert.Equal("no_such_text_id", StringUtil.GetIngameText("no_such_text_id"));
		UIDisplayText.m_Language = "kr";
		Assert.Equal("워봇", StringUtil.GetIngameText("game_name"));
		UIDisplayText.m_Language = "ar";
		Assert.Equal("\u0628\u0627abc", StringUtil.GetIngameText("game_name"));
	}

	[Fact]
	public void LabelsFollowTheLanguageAndFont()
	{
		TableManager.Instance.GetLanTable("game_name").ko = "워봇";
		Font own = new Font(), thai = new Font();
		GameObject go = new GameObject();
		// The object stays inactive while components are added, so the label first runs with
		// m_TextID already set.
		go.SetActive(false);
		go.AddComponent<Text>().font = own;
		UIDisplayText label = go.AddComponent<UIDisplayText>();
		label.m_TextID = "game_name";
		go.SetActive(true);
		Text text = go.GetComponent<Text>();
		Assert.Equal("Warbot", text.text);

		GameObject mainObject = new GameObject();
		// ChangeLanguage("kr", thai) switches the label's text and font. ChangeLanguage("en",
		// null) gives back the English text and the label's own font.
		mainObject.SetActive(false);
		GameMain main = mainObject.AddComponent<GameMain>();
		main.ChangeLanguage("kr", thai);
		Assert.Equal("워봇", text.text);
		Assert.Same(thai, text.font);
		main.ChangeLanguage("en", null);
		Assert.Equal("Warbot", text.text);
		Assert.Same(own, text.font);
	}

	// The settings kept in LocalPrefs come back when the game starts again.
	[Fact]
	public void SettingsSurviveARestart()
	{
		Assert.Matches("^pilot[0-9]{4}$", GameManager.Instance.m_MyAssetData.GetString(AssetType.nickname));
		Assert.Equal(Quality.Medium, GameManager.Instance.m_Quality);

		GameManager.Instance.m_MyAssetData.SetString(AssetType.nickname, "robo");
		GameManager.Instance.m_Quality = Quality.High;
		GameManager.Instance.MinimapToggle = 1;
		// The nickname, quality and minimap toggle set before Loop.Reset are read back after it.
		Loop.Reset();

		Assert.Equal("robo", GameManager.Instance.m_MyAssetData.GetString(AssetType.nickname));
		Assert.Equal(Quality.High, GameManager.Instance.m_Quality);
		Assert.Equal(1, GameManager.Instance.MinimapToggle);
	}

	// Unlocks and records are kept per robot, by the last digit of its id.
	[Fact]
	public void RobotRecordsAddUpAndKeepTheBestMatch()
	{
		MyAssetData data = new MyAssetData();
		data.SetRobotUnlock(14, 1);
		Assert.Equal(1, data.GetRobotUnlock(14));
		Assert.Equal(0, data.GetRobotUnlock(13));

		// Robot 13 keeps its record in slot 13 % 10 = 3: kills 5 + 3 = 8, deaths 1 + 2 = 3, best
		// match 5. Record 1 stays apart, and index 3 gives null.
		data.UpdateRecord(0, 13, 5, 1);
		data.UpdateRecord(0, 13, 3, 2);
		Record r = data.GetRecord(0);
		Assert.Equal(8, r.killcount[3]);
		Assert.Equal(3, r.deathcount[3]);
		Assert.Equal(5, r.maxkillcount[3]);
		Assert.Equal(0, data.GetRecord(1).killcount[3]);
		Assert.Null(data.GetRecord(3));
	}

	[Fact]
	public void AssetsOutsideTheirKindAreIgnored()
	{
		MyAssetData data = new MyAssetData();
		int reported = -1;
		// OnAssetChanged is static, so it is cleared in finally for the tests after.
		MyAssetData.OnAssetChanged = (type, value, s, blend) => reported = value;
		try
		{
			// An int set on a string kind, or a string set on an int kind, is dropped unreported,
			// reading 0 or empty. Point set to 100 then added 50 reports and reads 150.
			data.SetInt(AssetType.nickname, 5);
			Assert.Equal(-1, reported);
			Assert.Equal(0, data.GetInt(AssetType.nickname));
			data.SetString(AssetType.point, "x");
			Assert.Equal(string.Empty, data.GetString(AssetType.point));
			data.SetInt(AssetType.point, 100);
			data.AddInt(AssetType.point, 50);
			Assert.Equal(150, reported);
			Assert.Equal(150, data.GetInt(AssetType.point));
			Assert.Equal(0, data.GetInt(AssetType.SavedIntTypeMax));
		}
		finally { MyAssetData.OnAssetChanged = null; }
	}

	// The leaderboard asks page after page of ten, per mode and robot.
	[Fact]
	public void RankPagesCountTenEntriesPerModeAndRobot()
	{
		MyAssetData data = new MyAssetData();
		// Robot 10 gets 25 entries, ranks 1 to 25. Robot 11 has one of its own. "me" is flagged as
		// the player's own.
		for (int i = 1; i <= 25; i++)
			data.AddLobbyRank(0, i, "p" + i, 0, 0f, 0, 0, 10, false, 0, 10, 0);
		data.AddLobbyRank(0, 1, "other", 0, 0f, 0, 0, 11, false, 0, 11, 0);
		data.AddLobbyRank(0, 7, "me", 0, 0f, 0, 0, 10, true, 0, 10, 0);
		Assert.Equal(10, data.RankCount(0, 10, 1));
		Assert.Equal(5, data.RankCount(0, 10, 3));
		Assert.Equal(0, data.RankCount(0, 10, 4));
		Assert.Equal(1, data.RankCount(0, 11, 1));
		Assert.Equal("me", data.GetMyLobbyRank(0, 10).nickname);

		// Before any page is asked, the recent page is -1. Two calls with true give 2, and one
		// with false sets it back to 0.
		Assert.Equal(-1, data.RecentRankPage(0, 10));
		data.UpdateRankPage(0, 10, true);
		data.UpdateRankPage(0, 10, true);
		Assert.Equal(2, data.RecentRankPage(0, 10));
		data.UpdateRankPage(0, 10, false);
		Assert.Equal(0, data.RecentRankPage(0, 10));
	}

	static T Screen<T>(string name) where T : SPController
	{
		// The screen is left inactive with its SceneName set, so that only SPManager opens it.
		GameObject go = new GameObject(name);
		go.SetActive(false);
		T screen = go.AddComponent<T>();
		screen.SceneName = name;
		return screen;
	}

	static void PressBack()
	{
		Input.PressKey(KeyCode.Escape);
		Loop.Frame();
		Loop.Frame();
	}

	[Fact]
	public void BackKeyClosesTheNewestScreenFirstThenAsksToExit()
	{
		// Two screens share the PopupExit type under different names, so SPManager must tell
		// screens apart by SceneName.
		SPManager sp = new GameObject("SPManager").AddComponent<SPManager>();
		PopupBonusBoost bonus = Screen<PopupBonusBoost>("PopupBonusBoost");
		bonus.m_TextBonus = new GameObject().AddComponent<Text>();
		PopupExit exit = Screen<PopupExit>("PopupExit");
		PopupExit other = Screen<PopupExit>("PopupOther");
		sp.Scenes = new SPController[] { bonus, exit, other };
		int exitAsked = 0;
		sp.SetExitDelegate(() => exitAsked++);

		sp.Open("PopupBonusBoost", new PopupBonusBoostData(30));
		sp.Open("PopupExit");
		sp.Open("PopupOther");
		Loop.Frame();
		Assert.True(exit.gameObject.activeSelf && bonus.gameObject.activeSelf && other.gameObject.activeSelf);
		// A screen closed from the middle and opened again is the newest one.
		sp.Close("PopupExit");
		sp.Open("PopupExit");
		Loop.Frame();

		// Back closes PopupExit (reopened last), then PopupOther, then PopupBonusBoost. Only with
		// none open does it call the exit delegate, once.
		PressBack();
		Assert.False(sp.IsActive("PopupExit") || exit.gameObject.activeSelf);
		Assert.True(sp.IsActive("PopupOther") && sp.IsActive("PopupBonusBoost"));
		PressBack();
		Assert.False(sp.IsActive("PopupOther"));
		PressBack();
		Assert.False(sp.IsActive("PopupBonusBoost") || bonus.gameObject.activeSelf);
		Assert.Equal(0, exitAsked);
		PressBack();
		Assert.Equal(1, exitAsked);
	}

	static void Feed(string id, Action<Protocol.WriteStream> write)
	{
		Networks net = GameManager.Instance.Networks;
		// The packet is built with the game's own Networks at its version, and ParsePacket must
		// consume all of it.
		Protocol.WriteStream w = net.CreateStream(id);
		write(w);
		byte[] data = w.MakeStream(net.Version);
		Assert.Equal(data.Length, net.ParsePacket(data, 0, data.Length));
	}

	// Match packets wait for the game scene; matchmaking ones do not; a failed match drops the waiting ones.
	[Fact]
	public void MatchPacketsWaitForTheSceneAndAFailedMatchDropsThem()
	{
		new GameObject("SPManager").AddComponent<SPManager>().Scenes = new SPController[0];
		GameManager gm = GameManager.Instance;
		// After WaitGamePlay both update_gold packets are held and point stays 0.
		// Matching_complete acts at once, moving the countdown into the future. FlushScenePacket
		// then applies the held two in order, so 500 wins.
		gm.WaitGamePlay();
		Feed("update_gold", w => w.Write("point", 300));
		Feed("update_gold", w => w.Write("point", 500));
		Assert.Equal(0, gm.m_MyAssetData.GetInt(AssetType.point));
		Feed("matching_complete", w => { });
		Assert.True(gm.m_MatchingCountdown > DateTime.Now);
		gm.FlushScenePacket();
		Assert.Equal(500, gm.m_MyAssetData.GetInt(AssetType.point));

		gm.WaitGamePlay();
		// After create_popup with type 0, the flush applies nothing: point stays 500 and the held
		// 900 is gone.
		Feed("update_gold", w => w.Write("point", 900));
		Feed("create_popup", w => w.Write("type", 0));
		gm.FlushScenePacket();
		Assert.Equal(500, gm.m_MyAssetData.GetInt(AssetType.point));
	}
}
