/*
 * Drives each lobby service end to end: a test builds a World, clicks through screens as a player
 * would, runs frames until a condition holds, then checks the messages the server received against
 * the client's asset data and the server's account. All but the last test log in to the lobby
 * against the in-process server, and the last starts a bare World. The "world" collection keeps
 * xUnit from running these tests in parallel, because they share the GameManager and SPManager
 * singletons. Point reads the client's point balance, which the tests compare with StartGold or
 * the account's Gold.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The lobby's services: helper bot, record, shop, roulette, ads, ranking, flag, screenshot.
[Collection("world")]
public class ShopJobTests
{
	static int Point() { return GameManager.Instance.m_MyAssetData.GetInt(AssetType.point); }

	[Fact]
	public void HelperBotHandsOutGoldAndStartsItsTimer()
	{
		using (World w = World.Lobby())
		{
			GameServer.Account account = w.Server.Accounts.Single();
			UIRobotSlot slot = World.Screen<SceneMain>().m_UIRobotSlot[0];
			slot.ClickAlbaBot();
			// Done once the gather reward is credited once on top of the starting gold.
			w.RunUntil(() => Point() == w.Server.StartGold + w.Server.GatherGold);
			// Slot 0's bot asks for robot 10.
			Assert.Equal(10, w.Last("gather_request").Stream.GetInt("robotid"));
			Assert.Equal(account.Gold, Point());
			// Time left on Gather10 shows that the timer started with the reward.
			Assert.True(GameManager.Instance.LeftTime(SchaduleType.Gather10).TotalSeconds > 0);
		}
	}

	[Fact]
	public void RobotRecordShowsTheServersKillCounts()
	{
		using (World w = World.Lobby())
		{
			GameServer.Account account = w.Server.Accounts.Single();
			int mode = GameManager.Instance.m_SelectMode;
			// The record is written on the server for robot 1 in the current mode, then a fresh
			// login makes the client read it back.
			account.Kill[mode, 1] = 7;
			account.Death[mode, 1] = 2;
			account.MaxKill[mode, 1] = 5;
			GameManager.Instance.Disconnect();
			GameManager.Instance.StartCoroutine(GameManager.Instance.LoginServer());
			w.RunUntil(() => GameManager.Instance.m_MyAssetData.GetRecord(mode).killcount[1] == 7);
			SceneMain main = World.Screen<SceneMain>();
			main.ClickRobotRecord(0);
			// ClickRobotRecord opens the record view and selecting slot 1 fills it with robot 1's
			// row.
			main.m_UIRobotSlot[1].ClickSelect();
			Assert.True(main.m_RobotRecordOn.activeSelf);
			Assert.Equal("7", main.m_TextKill.text);
			Assert.Equal("2", main.m_TextDeath.text);
			// Average is kills over deaths: 7 / 2 = 3.5.
			Assert.Equal("3.5", main.m_TextAverageKill.text);
			Assert.Equal("5", main.m_TextBestMedal.text);
		}
	}

	[Fact]
	public void RouletteSpinsToTheServersSlotAndCreditsItsReward()
	{
		using (World w = World.Lobby())
		{
			World.Screen<SceneMain>().ClickRoulette();
			w.RunUntil(() => SPManager.Instance.IsActive("SceneRoulette"));
			World.Screen<SceneRoulette>().ClickStart();
			// Up to 10 s for the spin; any point above the starting gold means a reward landed.
			w.RunUntil(() => Point() > w.Server.StartGold, 10f);
			// One spin sends exactly one request.
			Assert.Equal(1, w.Received("roulette_request"));
			Assert.Equal(w.Server.Accounts.Single().Gold, Point());
		}
	}

	[Fact]
	public void UnpaidShopPurchaseGetsAnOrderButNoGold()
	{
		using (World w = World.Lobby())
		{
			GameServer.Account account = w.Server.Accounts.Single();
			PopupShop shop = World.Screen<PopupShop>();
			// The lists' slot prefabs carry UIShopSlot and the list a scrollbar, as the scene's do.
			shop.m_GoldSlotPrefab = shop.m_BoostSlotPrefab = shop.m_PackageSlotPrefab = shop.m_ShopSlots[0].gameObject;
			shop.m_ScrollRect.verticalScrollbar = new GameObject("Scrollbar").AddComponent<UnityEngine.UI.Scrollbar>();
			World.Screen<SceneMain>().ClickShop();
			w.RunUntil(() => shop.gameObject.activeSelf);
			shop.ClickTap(0);
			// Gives the chosen tab time to build its slots before the first one is clicked.
			w.Run(0.1f);
			shop.m_ListRoot.GetComponentsInChildren<UIShopSlot>()[0].ClickCharge();
			w.RunUntil(() => World.Screen<PopupBuyItem>().gameObject.activeSelf);
			World.Screen<PopupBuyItem>().ClickConfirm();
			w.RunUntil(() => w.Server.Sent.Any(m => m.Id == "purchase_result"));
			// One more second lets the client handle purchase_result.
			w.Run(1f);
			Assert.True(GameMain.Instance.m_InAppPurchaser.IsInitialized());
			GameData.Inapp item = TableManager.Instance.GetInapp(w.Last("purchase_request").Stream.GetInt("itemid"));
			// The server logged an order whose text begins with the requested item's sku.
			Assert.StartsWith(item.sku + ":", account.Orders.Single());
			// No platform completion arrives, so gold stays at the start on both sides.
			Assert.Equal(0, w.Received("purchase_complete_googleplay") + w.Received("purchase_complete_ios"));
			Assert.Equal(w.Server.StartGold, Point());
			Assert.Equal(w.Server.StartGold, account.Gold);
		}
	}

	[Fact]
	public void GoldAdWithNoAdAsksTheServerForNothing()
	{
		using (World w = World.Lobby())
		{
			World.Screen<SceneMain>().ClickGoldAds();
			w.RunUntil(() => World.Screen<PopupQuestion>().gameObject.activeSelf);
			World.Screen<PopupQuestion>().ClickConfirm();
			w.Run(2f);
			// With no ad to show, confirming sends no reward request and the ad count stays 0.
			Assert.Equal(0, w.Received("ads_reward"));
			Assert.Equal(0, GameManager.Instance.m_MyAssetData.GetInt(AssetType.gold_ads_count));
			Assert.Equal(w.Server.StartGold, Point());
		}
	}

	[Fact]
	public void HiddenAdDroneShowsButWithNoAdGivesNoReward()
	{
		using (World w = World.Lobby())
		{
			// Sixty seconds of playtime is the setting under which the drone is expected within 5
			// s.
			LocalPrefs.SetInt("playtime", 60);
			GameMain.Instance.CheckHiddenAds();
			w.RunUntil(() => GameMain.Instance.m_HiddenAdsDrone.activeSelf, 5f);
			World.Screen<SceneMain>().ClickHiddenAds();
			w.RunUntil(() => World.Screen<PopupQuestion>().gameObject.activeSelf);
			World.Screen<PopupQuestion>().ClickConfirm();
			w.Run(2f);
			Assert.Equal(0, w.Received("hidden_count_reward"));
			Assert.Equal(0, GameManager.Instance.m_MyAssetData.m_HiddenAdsCount);
			Assert.Equal(w.Server.StartGold, Point());
		}
	}

	[Fact]
	public void LeaderboardListsTheServersRanking()
	{
		using (World w = World.Lobby())
		{
			World.Screen<SceneMain>().ClickRank();
			// Done when the client holds its own rank for board 0, entry 0.
			w.RunUntil(() => GameManager.Instance.m_MyAssetData.GetMyLobbyRank(0, 0) != null);
			Assert.True(SPManager.Instance.IsActive("SceneRank"));
			Assert.Equal(1, w.Last("lobby_rank_request").Stream.GetInt("page"));
			// The only account ranks first.
			Assert.Equal(1, GameManager.Instance.m_MyAssetData.GetMyLobbyRank(0, 0).rank);
			Assert.NotNull(GameManager.Instance.m_MyAssetData.GetLobbyTotlaRank(0));
		}
	}

	[Fact]
	public void FlagCountsComeFromTheServerAndTheChosenFlagIsKept()
	{
		using (World w = World.Lobby())
		{
			// Server account and client flag slot 0 share the keyword, so its count comes back as
			// 1.
			w.Server.Accounts.Single().Flag = "robots";
			GameManager.Instance.m_Flag[0].keyword = "robots";
			World.Screen<SceneMain>().ClickFlag();
			PopupFlag popup = World.Screen<PopupFlag>();
			w.RunUntil(() => popup.gameObject.activeSelf);
			popup.ClickRecentFlag(1);
			w.RunUntil(() => GameManager.Instance.m_Flag[0].count == 1);
			Assert.Equal("robots", w.Last("flag_count_request").Stream.GetString("keyword1"));
			popup.SetKeyword("robots");
			popup.ClickConfirm();
			// Confirm stores the keyword and turns flag mode on.
			Assert.Equal("robots", GameManager.Instance.m_MyAssetData.GetString(AssetType.flag));
			Assert.True(GameManager.Instance.m_FlagMode);
		}
	}

	[Fact]
	public void ShareWritesAScreenshotFile()
	{
		// A plain World with no server or login, since sharing needs neither.
		using (World w = new World())
		{
			string path = Application.temporaryCachePath + "/screenshot.jpg";
			new GameObject("GamePlay").AddComponent<GamePlay>().PressShare();
			w.Run(0.5f);
			// FileInfo.Length throws if the file is absent, so this also checks that the file
			// exists.
			Assert.True(new FileInfo(path).Length > 0);
		}
	}
}
