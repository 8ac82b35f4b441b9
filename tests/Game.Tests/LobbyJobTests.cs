using System.Linq;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Xunit;

[Collection("world")]
public class LobbyJobTests
{
	// A screen is shown once SPManager has run its opening and enabled it.
	static bool Shown<T>() where T : SPController { return World.Screen<T>().gameObject.activeSelf; }

	[Fact]
	public void GuestAccountIsCreatedAndLogsInToTheLobby()
	{
		using (World w = World.Lobby())
		{
			GameServer.Account account = w.Server.Accounts.Single();
			Assert.Equal(account.AuthId, LocalPrefs.GetString("authid", string.Empty));
			Assert.Equal(1, w.Received("create_account"));
			Assert.Equal(1, w.Received("login_account"));
			Assert.True(SPManager.Instance.IsActive("Main"));
		}
	}

	[Fact]
	public void GooglePlaySignInTiesThePlayerIdToTheAccount()
	{
		LocalUser.SetTestUser("g-player", "Gamer");
		try
		{
			using (World w = World.Lobby())
			{
				GameServer.Account account = w.Server.Accounts.Single();
				w.RunUntil(() => account.GooglePlayId != null);
				Assert.Equal("g-player", w.Last("googleplay_login").Stream.GetString("googleplayid"));
				Assert.Equal("g-player", account.GooglePlayId);
			}
		}
		finally { LocalUser.SetTestUser(null, null); }
	}

	[Fact]
	public void GooglePlayIdOfAnotherAccountLogsBackInToIt()
	{
		LocalUser.SetTestUser("g-player", "Gamer");
		try
		{
			using (World w = World.Lobby())
			{
				string first = LocalPrefs.GetString("authid", string.Empty);
				w.RunUntil(() => w.Server.Accounts.Single().GooglePlayId != null);
				World.Screen<SceneMain>().ClickOption();
				w.RunUntil(Shown<PopupOption>);
				World.Screen<PopupOption>().Reset();
				w.RunUntil(() => w.Received("login_account") == 3 && GameManager.Instance.IsLobby(), 20f);
				Assert.Equal(first, LocalPrefs.GetString("authid", string.Empty));
				Assert.Equal(2, w.Server.Accounts.Count);
			}
		}
		finally { LocalUser.SetTestUser(null, null); }
	}

	[Fact]
	public void FacebookLoginFromTheOptionsTiesTheAccount()
	{
		FB.SetTestUser("fb-player", "token");
		try
		{
			using (World w = World.Lobby())
			{
				GameServer.Account account = w.Server.Accounts.Single();
				World.Screen<PopupOption>().ClickFacebookLogin();
				w.RunUntil(() => GameManager.Instance.m_FacebookLogin == 1);
				Assert.Equal("fb-player", account.FacebookId);
				Assert.Equal(1, w.Received("facebook_login"));
			}
		}
		finally { FB.SetTestUser(null, null); }
	}

	[Fact]
	public void ResetLogsInAsANewGuest()
	{
		using (World w = World.Lobby())
		{
			string first = LocalPrefs.GetString("authid", string.Empty);
			World.Screen<SceneMain>().ClickOption();
			w.RunUntil(Shown<PopupOption>);
			World.Screen<PopupOption>().ClickReset();
			w.RunUntil(Shown<PopupQuestion>);
			World.Screen<PopupQuestion>().ClickConfirm();
			w.RunUntil(() => w.Received("login_account") == 2 && GameManager.Instance.IsLobby(), 20f);
			GameServer.Account account = w.Server.FindAccount(LocalPrefs.GetString("authid", string.Empty));
			Assert.NotEqual(first, account.AuthId);
			Assert.Equal(2, w.Server.Accounts.Count);
			Assert.Equal(2, w.Received("create_account"));
		}
	}

	[Fact]
	public void NicknameChangeIsSavedByTheServer()
	{
		using (World w = World.Lobby())
		{
			World.Screen<SceneMain>().ClickNicknameChange();
			w.RunUntil(Shown<PopupNicknameChange>);
			PopupNicknameChange popup = World.Screen<PopupNicknameChange>();
			popup.m_InputField.text = "Robo_1";
			popup.EndEditNickname();
			w.RunUntil(() => !SPManager.Instance.IsActive("PopupNicknameChange"));
			Assert.Equal("Robo_1", w.Server.Accounts.Single().Nickname);
			Assert.Equal("Robo_1", GameManager.Instance.m_MyAssetData.GetString(AssetType.nickname));
		}
	}

	[Fact]
	public void LanguageChangeIsSentAndShown()
	{
		using (World w = World.Lobby())
		{
			World.Screen<SceneMain>().ClickOption();
			w.RunUntil(Shown<PopupOption>);
			World.Screen<PopupOption>().ClickLanguage(Language.de);
			w.RunUntil(() => w.Received("update_language") > 0);
			Assert.Equal("de", w.Last("update_language").Stream.GetString("language"));
			Assert.Equal(Language.de, GameMain.Instance.m_Language);
			Assert.Equal("de", UIDisplayText.m_Language);
		}
	}

	[Fact]
	public void CountryChangeIsSent()
	{
		using (World w = World.Lobby())
		{
			World.Screen<SceneMain>().ClickOption();
			w.RunUntil(Shown<PopupOption>);
			World.Screen<PopupOption>().ClickCountry(2);
			w.RunUntil(() => w.Server.Accounts.Single().CountryCode == 2);
			Assert.Equal(2, GameManager.Instance.m_CountryCode);
		}
	}

	[Fact]
	public void GraphicsSoundAndSensitivityAreKept()
	{
		using (World w = World.Lobby())
		{
			World.Screen<SceneMain>().ClickOption();
			w.RunUntil(Shown<PopupOption>);
			PopupOption option = World.Screen<PopupOption>();
			option.ClickGraphic(2);
			option.ClickSound(2);
			option.ClickOpenSubPopup(4);
			option.m_MouseSlider.maxValue = 200f;
			option.m_MouseSlider.value = 72f;
			option.SliderValueChange();
			Assert.Equal(Quality.Low, GameManager.Instance.m_Quality);
			Assert.Equal(0, LocalPrefs.GetInt("quality", -1));
			Assert.Equal(2, LocalPrefs.GetInt("sound", -1));
			Assert.Equal(70, LocalPrefs.GetInt("sensitive", -1));
		}
	}

	[Fact]
	public void HelpFromTheOptionsOpensAndCloses()
	{
		using (World w = World.Lobby())
		{
			World.Screen<SceneMain>().ClickOption();
			w.RunUntil(Shown<PopupOption>);
			World.Screen<PopupOption>().ClickHelp();
			w.RunUntil(Shown<SceneHelp>);
			Assert.True(GameManager.Instance.m_HelpScene);
			World.Screen<SceneHelp>().ClickClose();
			w.RunUntil(() => !SPManager.Instance.IsActive("SceneHelp"));
			Assert.False(GameManager.Instance.m_HelpScene);
			Assert.False(SPManager.Instance.IsActive("PopupOption"));
		}
	}

	[Fact]
	public void SupportRestoreAndExit()
	{
		using (World w = World.Lobby())
		{
			World.Screen<SceneMain>().ClickOption();
			w.RunUntil(Shown<PopupOption>);
			PopupOption option = World.Screen<PopupOption>();
			option.ClickSupport();
			Assert.Contains("consultCn=" + GameManager.Instance.UserCode, Application.lastOpenedURL);
			// A purchase the store still holds open is sent again for the server to check.
			UnityEngine.Purchasing.UnityPurchasing.SimulatePurchase("warbot.gold_1", "t1", "{\"Store\":\"AppleAppStore\",\"Payload\":\"p1\"}");
			option.ClickPurchaseRestore();
			w.RunUntil(Shown<PopupQuestion>);
			World.Screen<PopupQuestion>().ClickConfirm();
			w.RunUntil(() => w.Received("purchase_complete_ios") > 0);
			Assert.Equal("p1", w.Last("purchase_complete_ios").Stream.GetString("payload"));
			w.RunUntil(Shown<PopupConfirm>);
			World.Screen<PopupConfirm>().ClickConfirm();
			option.ClickClose();
			w.RunUntil(() => !SPManager.Instance.IsActive("PopupOption"));
			Input.PressKey(KeyCode.Escape);
			w.RunUntil(Shown<PopupQuestion>);
			World.Screen<PopupQuestion>().ClickConfirm();
			w.RunUntil(() => Application.isQuitting);
		}
	}

	[Fact]
	public void SelectingARobotMakesItTheOneToPlay()
	{
		using (World w = World.Lobby())
		{
			World.Screen<SceneMain>().m_UIRobotSlot[4].ClickSelect();
			Assert.Equal(14, GameManager.Instance.SelectBot);
		}
	}

	[Fact]
	public void UnlockingARobotSpendsGold()
	{
		using (World w = World.Lobby())
		{
			World.Screen<SceneMain>().m_UIRobotSlot[4].ClickLock();
			w.RunUntil(Shown<PopupUnlock>);
			World.Screen<PopupUnlock>().ClickConfirm();
			w.RunUntil(Shown<PopupUnlockResult>);
			Assert.Equal(1, GameManager.Instance.m_MyAssetData.GetRobotUnlock(14));
			Assert.Equal(0, GameManager.Instance.m_MyAssetData.GetInt(AssetType.point));
			Assert.Contains(14, w.Server.Accounts.Single().Unlocked);
		}
	}

	[Fact]
	public void UnlockWithTooLittleGoldOpensTheShop()
	{
		using (World w = World.Lobby())
		{
			World.Screen<SceneMain>().m_UIRobotSlot[5].ClickLock();
			w.RunUntil(Shown<PopupUnlock>);
			World.Screen<PopupUnlock>().ClickConfirm();
			w.RunUntil(Shown<PopupQuestion>);
			World.Screen<PopupQuestion>().ClickConfirm();
			w.RunUntil(Shown<PopupShop>);
			Assert.Equal(0, w.Received("robot_unlock_request"));
		}
	}
}
