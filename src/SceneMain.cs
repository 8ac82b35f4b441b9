/*
 * Runs the lobby screen: it shows the selected robot's stats, the game-mode buttons with their
 * open and close timers, the roulette and gold-ad reward state, and starts a match or the training
 * help. OnEnable sets up the platform-specific widgets and starts CheckState, a coroutine that
 * refreshes timers, mode buttons, ad counters and records every 0.3 seconds. Button handlers open
 * popups through SPManager and run coroutines that may show a rewarded video, log back in when
 * offline, and then send a request stream to the server. Mode availability comes from both
 * m_ModeEnable and the GameManager open-window checks, and both must agree before a timed mode can
 * be selected.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using CostType = AssetType;

public class SceneMain : SPController {

	public UnityEngine.UI.Text m_TextHiddenAdsReward;

	public UnityEngine.UI.Text[] m_TextModeNormalTime;
	public UnityEngine.UI.Text[] m_TextModeWaitTime;
	public UnityEngine.UI.Text[] m_TextModeActiveTime;

	public UnityEngine.UI.Text m_TextEntranceCost;
	public UnityEngine.UI.Text m_TextEntranceCostRed;
	public UnityEngine.UI.Text m_TextGoldAdsReward;
	public UnityEngine.UI.Text m_TextRobotName;
	public UnityEngine.UI.Text m_TextKill;
	public UnityEngine.UI.Text m_TextDeath;
	public UnityEngine.UI.Text m_TextAverageKill;
	public UnityEngine.UI.Text[] m_RouletteFreeTicket;

	public UnityEngine.UI.Text m_GoldAdsTicket;
	public UnityEngine.UI.Text m_TextGoldAdsDisableTime;
	public UnityEngine.UI.Text m_TextBestMedal;
	
	public GameObject m_Flag;
	public GameObject m_FlagNormal;
	public GameObject m_FlagActive;

	public GameObject m_RecordRoot;

	public GameObject[] m_RouletteFree;
	public GameObject[] m_RouletteWait;
	
	public GameObject m_SurvivalWait;

	public GameObject m_SurvivalActive;
	
	public GameObject m_GoldAdsReward;
	public GameObject m_GoldAdsNormal;
	public GameObject m_GoldAdsDisable;

	public bool m_Survival;

	public GameObject[] m_Web;
	public GameObject[] m_Normal;
	public GameObject[] m_FacebookFace;

	public GameObject m_RobotBottom;
	
	public GameObject m_RobotName;
	
	public GameObject[] m_ModeNormal;
	public GameObject[] m_ModePush;
	public GameObject[] m_ModeDisable;
	public GameObject m_GoldBoost;
	public GameObject m_Guest;
	public GameObject m_FacebookLoginButton;
	public GameObject m_FacebookLogoutButton;
	public GameObject[] m_RouletteTicket;

	public GameObject m_GoldAdsRemain;

	public GameObject[] m_Medal;

	public GameObject[] m_FirstRelease;
	
	public GameObject m_BestBoard;

	public Image m_ImageWeapon;

	public Sprite[] m_SpriteWeapon;
	
	public FadeCanvas m_RobotInfoFadeCanvas;
	public FadeCanvas[] m_LobbyFadeCanvas;

	public GameObject[] m_RankingVersion;
	public GameObject[] m_NormalVersion;

	public GameObject m_EntranceGold;

	/// <summary>
	/// Set by SetScene to 0 for the web layout and 1 otherwise; it picks which entry of the paired
	/// roulette and ranking arrays is updated.
	/// </summary>
	int m_Platform = 0;

	/// <summary>
	/// Holds whatever value FlagStartConfirm last received.
	/// </summary>
	int m_FlagRemove = 0;

	public UIRobotSlot[] m_UIRobotSlot;

	public GameObject m_RobotRecordOn;
	public GameObject m_RobotRecordOff;

	public GameObject m_SurvivalDisable;
	public GameObject[] m_ModeEnableInfo;
	
	public GameObject m_PriceRoot;

	public RectTransform m_ModeList;
	public RectTransform m_ModeGrid;
	/// <summary>
	/// Screen position where the current swipe gesture started, recorded on the press state.
	/// </summary>
	Vector3 m_PivotPos;

	/// <summary>
	/// Current page index for swipes, clamped to 0..2 by Swipe; m_PreValue keeps the value it had
	/// when the press began.
	/// </summary>
	int m_Value = 0;
	int m_PreValue = 0;

	/// <summary>
	/// While m_Swipe is true, Swipe ignores all input; m_Move becomes true once the drag passes
	/// m_Gap pixels horizontally.
	/// </summary>
	bool m_Swipe = false;
	bool m_Move = false;

	float m_Timer = 0f;
	
	public Camera m_Camera;

	/// <summary>
	/// Minimum horizontal drag, in screen pixels, before a press counts as a swipe.
	/// </summary>
	public int m_Gap = 4;

	/// <summary>
	/// Mirrors the screen's focus state from OnFocus; CheckState only raises the closed-mode popup
	/// while this is true.
	/// </summary>
	bool m_Focus = false;
	
	/// <summary>
	/// Per-mode switch indexed by mode number, four entries; ModeEnable and SetModeEnable throw for
	/// any index outside 0..3.
	/// </summary>
	bool[] m_ModeEnable = {true,true,true,true};

	public CanvasGroup[] m_SlotPage;

	public RectTransform m_HiddenAds;
	public RectTransform m_Canvas;

	bool m_FlagCountRequestFinish = false;
	
	/// <summary>
	/// Time.realtimeSinceStartup at the last hidden-ad reward request; 0 means no request yet,
	/// which lets ClickConfirm skip its cooldown check.
	/// </summary>
	private float m_HiddenRewardTime = 0f;
	
	public Camera m_AlbabotCamera;
	
	private void SetScene(bool web)
	{
		// Web maps to 0 and anything else to 1, the same index order the m_RankingVersion and
		// roulette arrays use.
		m_Platform = web ? 0 : 1;
		for(int i = 0; i < m_Web.Length; ++i) {
			m_Web[i].SetActive(web);
		}
		
		for(int i = 0; i < m_Normal.Length; ++i) {
			m_Normal[i].SetActive(!web);
		}
	}

	public override void OnEnable() {
		base.OnEnable();
		
		// Ad banner visibility follows the noads asset: a count of 0 shows the banner, any other
		// value hides it.
		GameMain.Instance.m_Bottom.SetActive(true);
		
		if (GameManager.Instance.m_MyAssetData.GetInt(CostType.noads) == 0)
		{
			GameMain.Instance.ShowBannerAds();
		}
		else
		{
			GameMain.Instance.HideBannerAds();
		}
		
		// The lobby always uses the non-web layout here, so m_Platform becomes 1.
		SetScene(false);
		
		if(m_TextHiddenAdsReward != null)
			m_TextHiddenAdsReward.text = StringUtil.ToStringCostType((int)TableManager.Instance.GetConst("HiddenPlayReward").value);

		// The flag widget belongs only to normal mode and is hidden for every other selected mode.
		m_Flag.SetActive(GameManager.Instance.m_SelectMode == (int)GameConstants.GAMEMODE.NORMAL ? true : false);
		
		m_RankingVersion[0].SetActive(m_Platform == 0 ? true : false);
		m_RankingVersion[1].SetActive(m_Platform == 1 ? true : false);
		
		m_NormalVersion[0].SetActive(false);
		m_NormalVersion[1].SetActive(false);
		
		// Starts the 0.3-second refresh loop; it runs after ResetRobotList and RobotInfo below
		// because its first pass waits for the end of the frame.
		StartCoroutine(CheckState());
		
		ResetRobotList();

		if(m_RobotName != null)
			m_RobotName.SetActive(true);
		
		// Guide mode keeps no record, so the robot info panel is not filled for it.
		if(GameManager.Instance.m_SelectMode != (int)GameConstants.GAMEMODE.GUIDE)
			RobotInfo(GameManager.Instance.SelectBot, GameManager.Instance.m_SelectMode);

		SetFacebookFace(GameManager.Instance.m_FacebookLogin == 1 ? true : false, string.Empty);
		
		m_RobotBottom.SetActive(true);
		
		// Passing 1 shows the "off" record panel and hides the "on" one.
		ClickRobotRecord(1);
	}
	
	public override void OnDisable() {
		base.OnDisable();

		// Null checks guard the case where these objects, or the GameMain singleton, are already
		// destroyed when the screen is disabled.
		if(m_RobotBottom != null)
			m_RobotBottom.SetActive(false);

		if(GameMain.Instance != null)
			GameMain.Instance.m_Bottom.SetActive(false);

	}
	
	/// <summary>
	/// Guide mode starts training directly without an entry cost; every other mode checks the
	/// timed-mode window and then hands off to the ClickStart coroutine with the table's pay cost.
	/// </summary>
	public void ClickStartButton() {
		int gamemode = GameManager.Instance.m_SelectMode;
		if(gamemode == (int)GameConstants.GAMEMODE.GUIDE)
		{
			var robotdata = TableManager.Instance.GetRobot(GameManager.Instance.SelectBot);
			if(robotdata == null) {
				GameMain.Instance.OpenNotice(StringUtil.GetIngameText("notice_select_character"),1,false,1f);
				return;
			}
			// The playhelp preference makes the help scene appear once: the first start stores 1
			// and opens SceneHelp, and later starts skip it.
			var playhelp = LocalPrefs.GetInt("playhelp", 0);
            if (playhelp == 0)
            {
                LocalPrefs.SetInt("playhelp", 1);
                SPManager.Instance.Open("SceneHelp", new SceneHelpData(false, gamemode, robotdata.id, robotdata.weapontype, string.Empty), string.Empty);
            }
            else
            {
                SinglePlay.Instance.EnterRequest(robotdata.id, "player");
            }
		}
		else
		{
		
    		// A timed mode outside its open window gets a confirm popup whose callback switches
    		// the selection to mode 0.
    		if ((gamemode == (int)GameConstants.GAMEMODE.SURVIVAL && GameManager.Instance.SurvivalEnterPossible() == false)
    		|| (gamemode == (int)GameConstants.GAMEMODE.LASTMANSTANDING && GameManager.Instance.LastmanStandingEnterPossible() == false))
    		{
    			SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title", "text_change_freeforall", 0,
    			() =>
    			{
    				ClickSelectMode(0);
    			}), "fadein");
    		}
    		
    		var robotdata = TableManager.Instance.GetRobot(GameManager.Instance.SelectBot);
    		if(robotdata == null) {
    			GameMain.Instance.OpenNotice(StringUtil.GetIngameText("notice_select_character"),1,false,1f);
    			return;
    		}
    		
    		// The same window check is repeated after the robot lookup and returns here, so no
    		// match starts while the selected timed mode is closed.
    		if ((gamemode == (int)GameConstants.GAMEMODE.SURVIVAL && GameManager.Instance.SurvivalEnterPossible() == false)
    		|| (gamemode == (int)GameConstants.GAMEMODE.LASTMANSTANDING && GameManager.Instance.LastmanStandingEnterPossible() == false))
    		{
    			SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title", "text_close_mode"), "fadein");
    			return;
    		}
    		
    		var mode_table = TableManager.Instance.GetMode(gamemode);
    		var paycost = mode_table.paycost;
    		
    		StartCoroutine(ClickStart(robotdata.id, (WeaponType)robotdata.weapontype, paycost, gamemode));
		}

	}

	public void FlagStartConfirm(int value)
	{
		m_FlagRemove = value;
	}

	/// <summary>
	/// Runs the entry sequence in a fixed order: unlock check, gold check, first-time help, waiting
	/// for scene load, reconnecting if offline, and finally the enter request. Each failure ends
	/// the coroutine early with a popup or notice.
	/// </summary>
	public IEnumerator ClickStart(int characterid, WeaponType weapontype, int paycost, int gametype) {
		
		{
			// Only a robot whose unlock value is exactly 1 may enter; any other value ends the
			// coroutine silently.
			var unlock = GameManager.Instance.m_MyAssetData.GetRobotUnlock(characterid);
			if(unlock != 1)
				yield break;
			
			//아이템 구매
			if(GameManager.Instance.m_MyAssetData.GetInt(CostType.point) < paycost) {
				// When gold is short, a question popup is shown instead, and its confirm action
				// opens the shop.
				SPManager.Instance.Open("PopupQuestion", new PopupQuestionData("popup_gold_charging_msg",
				() => 
				{
					OpenShop();
				}), "fadein");
				yield break;
			}
			
			var playhelp = LocalPrefs.GetInt("playhelp", 0);
			if (playhelp == 0)
			{
			    LocalPrefs.SetInt("playhelp", 1);
			    SPManager.Instance.Open("SceneHelp", new SceneHelpData(false, gametype, characterid, (int)weapontype, GameManager.Instance.m_MyAssetData.GetString(CostType.flag)), string.Empty);
			    // The help path closes the wait overlay, because the help scene takes over the
			    // start flow.
			    NetworkWait.Close();
			}
			else
			{
			    NetworkWait.Open(true, true);

			    // The wait overlay stays up for at least one second, and the loop then polls every
			    // 0.1 seconds until GameMain reports the scene load complete.
			    yield return new WaitForSeconds(1.0f);

			    for (; !GameMain.Instance.IsSceneLoadingComplete;)
			    {
			        yield return new WaitForSeconds(0.1f);
			    }


			    // One login attempt is made when offline; if the connection is still down
			    // afterwards, the overlay is closed and a connection-failure popup ends the flow.
			    if (!GameManager.Instance.IsOnline())
			    {
			        yield return StartCoroutine(GameManager.Instance.LoginServer());

			        if (!GameManager.Instance.IsOnline())
			        {
			            NetworkWait.Close();
			            SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title", "notice_connect_fail_server"), "fadein");
			            yield break;
			        }
			    }

			    var flag = string.Empty;

			    // A flag is attached only for normal mode with flag mode on; for every other mode
			    // an empty string is sent.
			    if (gametype == (int)GameConstants.GAMEMODE.NORMAL && GameManager.Instance.m_FlagMode)
			    {
			        flag = GameManager.Instance.m_MyAssetData.GetString(CostType.flag);
			        GameManager.Instance.UpdateFlag(flag, false);
			    }

			    // EnterRequest reports success as a bool; on success WaitGamePlay takes over, and
			    // on failure the overlay closes and an offline notice is shown.
			    if (GameManager.Instance.EnterRequest(characterid, (int)weapontype, gametype, flag))
			    {
			        GameManager.Instance.WaitGamePlay();
			    }
			    else
			    {
			        NetworkWait.Close();
			        GameMain.Instance.OpenNotice(StringUtil.GetIngameText("notice_start_offline"), 1, false, 1f);
			    }
			}
		}
	}
	
	/// <summary>
	/// Waits 2.5 seconds and then launches the game; the parameters are accepted but not read.
	/// </summary>
	private IEnumerator EnterGame(int characterid, int weapontype, int paycost, int gametype)
	{
		yield return new WaitForSeconds(2.5f);
		
		GameManager.Instance.LaunchGame(false);
	}

	public void ClickShop() {
		SPManager.Instance.Open("PopupShop", null, "fadein");
	}

	public void ClickRoulette() {
		// Closes the "Main" screen before opening the roulette scene, so the two are not shown
		// together.
		SPManager.Instance.Close("Main", string.Empty, null, -1);
		SPManager.Instance.Open("SceneRoulette", new SceneRouletteData(false,0,0,false,false), string.Empty);
	}

	public void ClickRank() {
		SPManager.Instance.Close("Main", string.Empty, null, -1);
		SPManager.Instance.Open("SceneRank",null, string.Empty);
	}

	public void ClickAdsBlock()
	{
		// Shows the blocking wait overlay and sends an "ads_reward" request stream with no
		// payload.
		NetworkWait.Open(true, true);
		
        Protocol.WriteStream stream = GameManager.Instance.CreateStream("ads_reward");
        GameManager.Instance.Send(stream);
	}
	
	public void ClickOption()
	{
		SPManager.Instance.Open("PopupOption", null, "fadein");
	}
		
	public void ClickNicknameChange() {
		var nickname = GameManager.Instance.m_MyAssetData.GetString(CostType.nickname);
		
		SPManager.Instance.Open("PopupNicknameChange", null, "fadein");
	}
	
	private void OpenShop() {
		SPManager.Instance.Open("PopupShop", null, "fadein");
	}
	
	/// <summary>
	/// Repeats the robot-related part of OnEnable, without restarting CheckState or touching the ad
	/// banner.
	/// </summary>
	public void Refresh() 
	{
		
		ResetRobotList();
		
		if(m_RobotName != null)
			m_RobotName.SetActive(true);
		
		RobotInfo(GameManager.Instance.SelectBot, GameManager.Instance.m_SelectMode);

		SetFacebookFace(GameManager.Instance.m_FacebookLogin == 1 ? true : false, string.Empty);
	}
	
	/// <summary>
	/// Sets each robot slot from unlock data: a robot with no prerequisite or already unlocked is
	/// shown with LockState(true). A robot whose prerequisite is unlocked and that has a nonzero
	/// unlock cost is shown with LockState(false). Any other robot is disabled.
	/// </summary>
	public void ResetRobotList() 
	{
		for(int i = 0; i < m_UIRobotSlot.Length; ++i) {
			// Slot index 5 is skipped and keeps whatever state it already has.
			if(i == 5)
				continue;
			
			var robotid = m_UIRobotSlot[i].m_RobotId;
			
			var unlock = GameManager.Instance.m_MyAssetData.GetRobotUnlock(robotid);
			var Robot = TableManager.Instance.GetRobot(robotid);
			
			if(Robot.preunlockid == 0 || unlock == 1) 
			{
				m_UIRobotSlot[i].gameObject.SetActive(true);
				m_UIRobotSlot[i].LockState(true);
			} 
			else if (GameManager.Instance.m_MyAssetData.GetRobotUnlock(Robot.preunlockid) == 1 && Robot.unlockcost != 0) 
			{
				m_UIRobotSlot[i].gameObject.SetActive(true);
				m_UIRobotSlot[i].LockState(false);
			}
			else 
			{
				m_UIRobotSlot[i].LockState(false);
				m_UIRobotSlot[i].Disable();
			}
		}
	}
	
	public void GetAlbaBot(int robotid) 
	{
		for(int i = 0; i < m_UIRobotSlot.Length; ++i) 
		{
			// Only the first slot with a matching robot id is updated.
			if(m_UIRobotSlot[i].m_RobotId == robotid) {
				m_UIRobotSlot[i].SetAlbaBot(2,false);	
				break;
			}
		}
	}
	
	public void UpdateLanguage() 
	{
		// The name key uses the last decimal digit of the robot id; robot 23, for example, reads
		// "botname_3".
		m_TextRobotName.text = StringUtil.GetIngameText("botname_" + GameManager.Instance.SelectBot % 10);
	}
	
	public void RobotInfo(int robotid, int selectmode) 
	{
		m_RobotInfoFadeCanvas.FadeIn();
		
		m_TextRobotName.text = StringUtil.GetIngameText("botname_" + robotid % 10);
		
		// m_SpriteWeapon is indexed by robotid % 10, so it needs an entry for every last digit in
		// use.
		m_ImageWeapon.sprite = m_SpriteWeapon[robotid % 10];
		
		
		// Mode 3 shows no record, so UpdateRecord is skipped for it.
		if(selectmode != 3)
		{
			UpdateRecord(robotid, selectmode);
		}
	}

	/// <summary>
	/// Fills the kill, death, average and best-kill texts from the record of the given mode and
	/// shows only the medal whose index equals the table grade for the best kill. Nothing changes
	/// when the mode has no record.
	/// </summary>
	public void UpdateRecord(int robotid, int selectmode)
	{
		Record record = null;

		record = GameManager.Instance.m_MyAssetData.GetRecord(selectmode);

		if (record == null)
			return;

		// Record arrays are indexed by the id's last digit; robot 13 reads slot 3.
		int killcount = record.killcount[robotid % 10];
		int deathcount = record.deathcount[robotid % 10];
		float averagekill = 0f;

		// The average is left at 0 when there are no deaths, which avoids dividing by zero; for
		// example 7 kills over 3 deaths rounds to 2.33.
		if (deathcount != 0)
			averagekill = (float)System.Math.Round((float)killcount / (float)deathcount, 2);

		m_TextKill.text = StringUtil.ToStringCostType(killcount);
		m_TextDeath.text = StringUtil.ToStringCostType(deathcount);
		m_TextAverageKill.text = averagekill.ToString();

		var bestkill = record.maxkillcount[robotid % 10];
		var grade = TableManager.Instance.GetGrade(bestkill);

		m_BestBoard.SetActive(true);
		m_TextBestMedal.gameObject.SetActive(true);

		m_TextBestMedal.text = StringUtil.ToStringCostType(bestkill);

		for (int i = 0; i < m_Medal.Length; ++i) {
			m_Medal[i].SetActive(i == grade ? true : false);
		}

	}

	public void ClickRobotRecord(int toggle)
	{
		// Toggle 0 shows the "on" panel, and any other value shows the "off" panel.
		m_RobotRecordOn.SetActive(toggle == 0 ? true : false);
		m_RobotRecordOff.SetActive(toggle == 0 ? false : true);
	}

	/// <summary>
	/// Sets the mode buttons (entries 0 to 3: normal, last man standing, survival, guide) to normal
	/// or pressed state, sets the closed overlays for the two timed modes, and updates the entry
	/// price text for the selected mode.
	/// </summary>
	void UpdateMode()
	{
		int selectmode = GameManager.Instance.m_SelectMode;
		var ModeEnableResult = GameManager.Instance.LastmanStandingEnterPossible();
		var SurvivalResult = GameManager.Instance.SurvivalEnterPossible();

		// The normal-state button appears for enabled modes that are not selected, and for the
		// timed modes only while their window is open; the pressed-state entries below use the
		// same rules with the selection reversed.
		m_ModeNormal[0].SetActive(selectmode != (int)GameConstants.GAMEMODE.NORMAL && ModeEnable((int)GameConstants.GAMEMODE.NORMAL) ? true : false);
		m_ModeNormal[1].SetActive(selectmode != (int)GameConstants.GAMEMODE.LASTMANSTANDING && ModeEnable((int)GameConstants.GAMEMODE.LASTMANSTANDING) && ModeEnableResult ? true : false);
		m_ModeNormal[2].SetActive(selectmode != (int)GameConstants.GAMEMODE.SURVIVAL && ModeEnable((int)GameConstants.GAMEMODE.SURVIVAL) && SurvivalResult ? true : false);
		m_ModeNormal[3].SetActive(selectmode != (int)GameConstants.GAMEMODE.GUIDE && ModeEnable((int)GameConstants.GAMEMODE.GUIDE) ? true : false);
		
		m_ModePush[0].SetActive(selectmode == (int)GameConstants.GAMEMODE.NORMAL && ModeEnable((int)GameConstants.GAMEMODE.NORMAL) ? true : false);
		m_ModePush[1].SetActive(selectmode == (int)GameConstants.GAMEMODE.LASTMANSTANDING && ModeEnable((int)GameConstants.GAMEMODE.LASTMANSTANDING) && ModeEnableResult ? true : false);
		m_ModePush[2].SetActive(selectmode == (int)GameConstants.GAMEMODE.SURVIVAL && ModeEnable((int)GameConstants.GAMEMODE.SURVIVAL) && SurvivalResult ? true : false);
		m_ModePush[3].SetActive(selectmode == (int)GameConstants.GAMEMODE.GUIDE && ModeEnable((int)GameConstants.GAMEMODE.GUIDE) ? true : false);
		
		// A timed mode switched off in m_ModeEnable always shows its disabled overlay and hides
		// its info panel; an enabled one shows the overlay only while its window is closed.
		if(ModeEnable((int)GameConstants.GAMEMODE.LASTMANSTANDING)) {
			m_ModeDisable[0].SetActive(ModeEnableResult ? false : true);
			m_ModeEnableInfo[0].SetActive(true);
		} else {
			m_ModeDisable[0].SetActive(true);
			m_ModeEnableInfo[0].SetActive(false);
		}
		
		if(ModeEnable((int)GameConstants.GAMEMODE.SURVIVAL)) {
			m_ModeDisable[1].SetActive(SurvivalResult ? false : true);
			m_ModeEnableInfo[1].SetActive(true);
		} else {
			m_ModeDisable[1].SetActive(true);
			m_ModeEnableInfo[1].SetActive(false);
		}
		
		// Indexed by the selected mode number; a true entry uses the no-cost path, where the price
		// area is shown only for guide mode with the training label.
		var modelist = new []{true, true,false, true};

		if(modelist[selectmode])
		{
			m_PriceRoot.SetActive(selectmode == (int)GameConstants.GAMEMODE.GUIDE ? true : false);
			
			if(selectmode == (int)GameConstants.GAMEMODE.GUIDE )
			{
			    m_EntranceGold.SetActive(false);
				m_TextEntranceCost.text = StringUtil.GetIngameText("training_start_button");
			}
		}
		else
		{
			m_PriceRoot.SetActive(true);
			
			var mode = TableManager.Instance.GetMode(selectmode);
			var paycost = mode.paycost;
			
			var point = GameManager.Instance.m_MyAssetData.GetInt(CostType.point);

			// The white or the red cost text is shown depending on whether the table pay cost
			// exceeds current gold; for example, cost 200 with 150 gold shows the red text.
			m_TextEntranceCost.gameObject.SetActive(paycost > point ? false : true);
			m_TextEntranceCostRed.gameObject.SetActive(paycost > point ? true : false);

			m_EntranceGold.SetActive(true);

			if(paycost > point)
			{
				// For normal and last-man-standing modes the displayed figure is the fixed 100,
				// while other modes show the table pay cost.
				m_TextEntranceCostRed.text = StringUtil.ToStringCostType((selectmode == (int)GameConstants.GAMEMODE.NORMAL || selectmode == (int)GameConstants.GAMEMODE.LASTMANSTANDING) ? 100 : paycost);
			}
			else
			{
				m_TextEntranceCost.text = StringUtil.ToStringCostType((selectmode == (int)GameConstants.GAMEMODE.NORMAL || selectmode == (int)GameConstants.GAMEMODE.LASTMANSTANDING) ? 100 : paycost);
			}
		}
	}
	
	/// <summary>
	/// Refresh loop started by OnEnable: it waits one frame and then, every 0.3 seconds, updates
	/// roulette, flag, mode, timer, gold-ad and record widgets, and asks GameMain to check hidden
	/// ads once the lobby has finished loading.
	/// </summary>
	private IEnumerator CheckState() {
		yield return new WaitForEndOfFrame();
		
		for(;;) {

			//룰렛 체크
			var System_time = System.DateTime.Now;
			var roulette = GameManager.Instance.LeftTime(SchaduleType.Roulette);
			// The free roulette ticket is available once local time has passed entry 2 of
			// m_DailyTimes.
			var time_freeticket = System_time > GameManager.Instance.m_DailyTimes[2] ? 1 : 0;

			m_RouletteFree[m_Platform].SetActive(time_freeticket > 0 ? true : false);
			m_RouletteWait[m_Platform].SetActive(time_freeticket > 0 ?  false : true);
			m_RouletteFreeTicket[m_Platform].text = GameManager.Instance.RemainTicket().ToString();
			m_RouletteTicket[m_Platform].SetActive(GameManager.Instance.RemainTicket() > 0 ? true : false);
			
			if(GameManager.Instance.m_SelectMode == (int)GameConstants.GAMEMODE.NORMAL) {
				m_FlagNormal.SetActive(GameManager.Instance.m_FlagMode ? false : true);
				m_FlagActive.SetActive(GameManager.Instance.m_FlagMode ? true : false);
			}
			
			UpdateMode();
			
			if(ModeEnable((int)GameConstants.GAMEMODE.LASTMANSTANDING)) {
				
				if(GameManager.Instance.LastmanStandingEnterPossible()) {
					// While a timed mode is open, its active time is passed as the last argument
					// and the result fills both the active and the normal timer texts; while it is
					// closed, the open cycle is passed instead and only the wait timer text is
					// updated.
					var leftTime = GameManager.Instance.ModeTime(GameManager.Instance.m_LastmanStandingPivot, GameManager.Instance.m_LastmanStandingOpencycle, GameManager.Instance.m_LastmanStandingActivetime);
					m_TextModeActiveTime[0].text = StringUtil.ToStringTimeHourMinSec(leftTime);
					m_TextModeNormalTime[0].text = StringUtil.ToStringTimeHourMinSec(leftTime);
				}
				else {
					var leftTime = GameManager.Instance.ModeTime(GameManager.Instance.m_LastmanStandingPivot, GameManager.Instance.m_LastmanStandingOpencycle, GameManager.Instance.m_LastmanStandingOpencycle);
					
					m_TextModeWaitTime[0].text = StringUtil.ToStringTimeHourMinSec(leftTime);
				}
			}
			
			if(ModeEnable((int)GameConstants.GAMEMODE.SURVIVAL)) {
				if(GameManager.Instance.SurvivalEnterPossible()) {
					var leftTime = GameManager.Instance.ModeTime(GameManager.Instance.m_SurvivalPivot, GameManager.Instance.m_SurvivalOpencycle, GameManager.Instance.m_SurvivalActivetime);
					m_TextModeActiveTime[1].text = StringUtil.ToStringTimeHourMinSec(leftTime);
					m_TextModeNormalTime[1].text = StringUtil.ToStringTimeHourMinSec(leftTime);
				}
				else {
					var leftTime = GameManager.Instance.ModeTime(GameManager.Instance.m_SurvivalPivot, GameManager.Instance.m_SurvivalOpencycle, GameManager.Instance.m_SurvivalOpencycle);
					
					m_TextModeWaitTime[1].text = StringUtil.ToStringTimeHourMinSec(leftTime);
				}
			}
			
			// While the screen has focus and the selected timed mode is enabled but closed, each
			// pass opens the popup that offers switching to mode 0.
			if(m_Focus) {
				if((GameManager.Instance.m_SelectMode == (int)GameConstants.GAMEMODE.LASTMANSTANDING 
				&& GameManager.Instance.LastmanStandingEnterPossible() == false 
				&& ModeEnable((int)GameConstants.GAMEMODE.LASTMANSTANDING))
				|| (GameManager.Instance.m_SelectMode == (int)GameConstants.GAMEMODE.SURVIVAL 
				&& GameManager.Instance.SurvivalEnterPossible() == false 
				&& ModeEnable((int)GameConstants.GAMEMODE.SURVIVAL))) {
					SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title", "text_change_freeforall", 0,
					() =>
					{
						ClickSelectMode(0);
					}), "fadein");
				}
			}
			
			if(GameManager.Instance.m_SelectMode == (int)GameConstants.GAMEMODE.NORMAL && GameManager.Instance.m_MyAssetData.GetInt(CostType.goldboost) > 0) {
				m_GoldBoost.SetActive(true);
			} else {
				m_GoldBoost.SetActive(false);
			}
			
			// The gold-ad panel stays active while the number of ads watched today is below the
			// reward table length, so m_AdRewardCoin[count] is always a valid index here and shows
			// the next reward.
			if(GameManager.Instance.m_MyAssetData.GetInt(CostType.gold_ads_count) < TableManager.Instance.m_AdRewardCoin.Count) 
			{
				var result = GameManager.Instance.GoldAdsRewardPossible();
				m_GoldAdsDisable.SetActive(result ? false : true);
				m_GoldAdsNormal.SetActive(result ? true : false);
				m_GoldAdsReward.SetActive(true);
	
				var count = GameManager.Instance.m_MyAssetData.GetInt(CostType.gold_ads_count);
				m_TextGoldAdsReward.text = "+" + StringUtil.ToStringCostType(TableManager.Instance.m_AdRewardCoin[count].rewardcoin);

				var remain_count = TableManager.Instance.m_AdRewardCoin.Count - GameManager.Instance.m_MyAssetData.GetInt(CostType.gold_ads_count);
				if(remain_count > 0)
				{
					m_GoldAdsRemain.SetActive(true);
					m_GoldAdsTicket.text = remain_count.ToString();
				}
				else {
					m_GoldAdsRemain.SetActive(false);
				}

				if(result == false)
				{
					// The cooldown ends AdGoldCoolTime seconds after the GoldAds entry of
					// m_DailyTimes; for example, a 300-second cooldown from 10:00:00 shows about
					// 2m 0s at 10:03:00, and anything already past shows "0m 0s".
					var cooltime = (int)TableManager.Instance.GetConst("AdGoldCoolTime").value;
					var lefttime = GameManager.Instance.m_DailyTimes[(int)SchaduleType.GoldAds];
					
					var arriavaltime = lefttime.AddSeconds((double)cooltime);
					
					var leftTime = arriavaltime - System.DateTime.Now;
					
					if(leftTime.TotalSeconds > 0)
						m_TextGoldAdsDisableTime.text = StringUtil.ToStringTimeMinSecMS(leftTime);
					else
						m_TextGoldAdsDisableTime.text = "0m 0s";
				}
			}
			else {
				// Once every table reward has been claimed, the panel shows the disabled state and
				// counts down to the GoldAdsReset schedule instead.
				m_GoldAdsReward.SetActive(false);
				m_GoldAdsNormal.SetActive(false);
				m_GoldAdsDisable.SetActive(true);
				
				var leftTime = GameManager.Instance.LeftTime(SchaduleType.GoldAdsReset);
				
				m_TextGoldAdsDisableTime.text = StringUtil.ToStringTimeHourMinHM(leftTime);
			}
			
			if(GameManager.Instance.IsLobby() && GameMain.Instance.IsSceneLoadingComplete) {
                GameMain.Instance.CheckHiddenAds();
            }		

			if(GameManager.Instance.m_SelectMode != (int)GameConstants.GAMEMODE.GUIDE) 
			{
				UpdateRecord(GameManager.Instance.SelectBot, GameManager.Instance.m_SelectMode);
			}
			
			yield return new WaitForSeconds(0.3f);
		}
	}
	
	/// <summary>
	/// Shows or hides every profile face object to match the login flag; the face argument is not
	/// read.
	/// </summary>
	public void SetFacebookFace(bool login, string face = "")
	{
		for(int i = 0; i < m_FacebookFace.Length; ++i) {
			m_FacebookFace[i].SetActive(login);
		}
		
		if(login)
		{
			
		}
	}
	

	
	public void ClickFlagRemove() {
		GameManager.Instance.m_FlagMode = false;
		GameMain.Instance.OpenNotice(StringUtil.GetIngameText("lobby_flag_cancel_msg"),0, true);
	}
	
	/// <summary>
	/// Rejects a closed timed mode with a popup and leaves the selection unchanged; otherwise it
	/// stores the new mode, shows the flag widget only for normal mode, and refreshes the mode
	/// buttons.
	/// </summary>
	public void ClickSelectMode(int selectmode) {
		
		if((selectmode == (int)GameConstants.GAMEMODE.SURVIVAL && GameManager.Instance.SurvivalEnterPossible() == false)
		|| (selectmode == (int)GameConstants.GAMEMODE.LASTMANSTANDING && GameManager.Instance.LastmanStandingEnterPossible() == false))
		{
			SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title", "text_close_mode"), "fadein");
			return;
		}
		
		var prevmode = GameManager.Instance.m_SelectMode;
		
		GameManager.Instance.m_SelectMode = selectmode;
		
		if(selectmode == (int)GameConstants.GAMEMODE.NORMAL) {
			m_Flag.SetActive(true);
		} else {
			m_Flag.SetActive(false);
			
			// Leaving normal mode while flag mode is on shows a notice built from the stored flag
			// text, because the flag cannot be used in the other modes.
			if(prevmode == (int)GameConstants.GAMEMODE.NORMAL) {
				if(selectmode == (int)GameConstants.GAMEMODE.LASTMANSTANDING
				|| selectmode == (int)GameConstants.GAMEMODE.SURVIVAL
				|| selectmode == (int)GameConstants.GAMEMODE.GUIDE) {
					if(GameManager.Instance.m_FlagMode) {
						string str = GameManager.Instance.m_MyAssetData.GetString(CostType.flag);
						GameMain.Instance.OpenNotice(str + StringUtil.GetIngameText("lobby_tag_impossible_msg"),1, false,1f);
					}
				}
			}
		}
		
		
		
		// Guide mode hides the record area because it keeps no stats.
		m_RecordRoot.SetActive(selectmode == (int)GameConstants.GAMEMODE.GUIDE? false : true);
		
		//노멀 버튼
		UpdateMode();
	}
	
	public override void OnFocus(bool isFocus) {
		base.OnFocus(isFocus);
		
		m_Focus = isFocus;
	}
	
	/// <summary>
	/// Handles a touch or click on the mode grid: state 0 records the press, state 1 marks it as
	/// moving once the drag passes m_Gap, and state 2 steps the page and sets m_Swipe. Input
	/// outside the grid rectangle is ignored.
	/// </summary>
	void Swipe(Vector3 pos, int state) {
		Vector2 temp;
		// Converts the screen point into the grid's local space through m_Camera so the Contains
		// test uses the grid's own rectangle.
		RectTransformUtility.ScreenPointToLocalPointInRectangle(m_ModeGrid, pos, m_Camera, out temp);

		//일단 그리드 판정
		if (m_ModeGrid.rect.Contains(temp) == false)
			return;

		if (m_Swipe)
			return;

		if (state == 0)
		{
			m_Move = false;
			m_PreValue = m_Value;
			m_PivotPos = pos;
		}
		else if(state == 1 && m_Move == false)
		{
			float dis = Mathf.Abs(pos.x - m_PivotPos.x);
			
			if(dis >= m_Gap) {
				m_Move = true;
			}
		}
		
		if(state == 2 && m_Move) {
			// A leftward release (negative dis) moves to the next page and a rightward one to the
			// previous, clamped to 0..2; for example, a press at x=100 and a release at x=50 gives
			// dis -50 and takes page 0 to page 1.
			float dis = pos.x - m_PivotPos.x;
			
			m_Timer = 0f;

			int ModeCount = 3;
			if (dis < 0) {
				
				++m_Value;
				if(m_Value >= ModeCount)
					m_Value = ModeCount - 1;
				
			}
			else if (dis > 0) {
				--m_Value;
				if(m_Value <= 0)
					m_Value = 0;
			}
			
			m_Move = false;
			m_Swipe = true;
		}
	}
	
	/// <summary>
	/// Places the hidden-ad button over the drone by treating dronepos.x and dronepos.y as
	/// fractions of the canvas size measured from its centre, then nudging it 5 left and 30 up. For
	/// example, on a 1280x720 canvas, (0.5, 0.5) maps to (0, 0) and then to (-5, 30).
	/// </summary>
	public void UpdateHiddenAdsButton(bool enable, Vector3 dronepos)
	{
		m_HiddenAds.gameObject.SetActive(enable);
		
		if(enable) {
			var pos = new Vector2(dronepos.x * m_Canvas.sizeDelta.x - m_Canvas.sizeDelta.x * 0.5f, 
			dronepos.y * m_Canvas.sizeDelta.y - m_Canvas.sizeDelta.y * 0.5f);
			pos.x -= 5f;
			pos.y += 30f;
		
			m_HiddenAds.anchoredPosition = pos;
		}
	}
	
	public void ClickHiddenAds()
	{
		var reward = (int)TableManager.Instance.GetConst("HiddenPlayReward").value;
		SPManager.Instance.Open("PopupQuestion", new PopupQuestionData(PopupType.REVIVE,"lobby_mode_popup_title", "string_question_ads_hidden", new int[]{reward}, () =>
		{
			ClickConfirm();
		}), "fadein");
	}


	/// <summary>
	/// Write-only: it stores the flag for m_FlagCountRequestFinish, which this class does not read.
	/// </summary>
	public bool FlagCountRequestFinish
	{
		set
		{
			m_FlagCountRequestFinish = value;
		}
	}

	public void ClickFlag() {
		SPManager.Instance.Open("PopupFlag",null, "fadein");
	}
	
	void ClickConfirm()
	{
		var point = GameManager.Instance.m_MyAssetData.GetInt(CostType.point);
		// Within HiddenPlayCondition seconds of the last hidden-ad reward, and with at least 100
		// gold, the hidden ad is switched off instead of being shown again; the first claim, where
		// the stored time is 0, always proceeds.
		if(m_HiddenRewardTime != 0f && Time.realtimeSinceStartup - m_HiddenRewardTime < TableManager.Instance.GetConst("HiddenPlayCondition").value && point >= 100) {
			GameMain.Instance.HiddenAdsState(false);
			return;
		}
		
		
		StartCoroutine(HiddenAds());
	}
	
	/// <summary>
	/// Plays a rewarded video and gives up unless GameMain reports it finished (value 1). It then
	/// keeps retrying login until online, showing a failure popup and waiting for it to close after
	/// each miss, and finally stamps the reward time and sends "hidden_count_reward".
	/// </summary>
	IEnumerator HiddenAds()
	{
		NetworkWait.Open(false,true);
		
		yield return StartCoroutine(GameMain.Instance.ShowRewardedVideoAds(false));
		
		if(GameMain.Instance.m_RewardedVideoAdsFinish != 1) 
		{
			NetworkWait.Close();
			yield break;
		}
		
		while(GameManager.Instance.IsOnline() == false)
		{
			NetworkWait.Open(true, true);
			
			yield return StartCoroutine(GameManager.Instance.LoginServer());
			
			if (GameManager.Instance.IsOnline() == false)
			{
				NetworkWait.Close();
				SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title", "notice_connect_fail_server"), "fadein");
				// Polls every 0.1 seconds so the next login attempt starts only after the player
				// dismisses the failure popup.
				while (SPManager.Instance.IsActive("PopupConfirm") == true)
				{
					yield return new WaitForSeconds(0.1f);
				}
			}
		}
		
		NetworkWait.Open(true, true);
		// The timestamp is taken just before sending, so ClickConfirm's cooldown counts from the
		// actual request.
		m_HiddenRewardTime = Time.realtimeSinceStartup;
		
		Protocol.WriteStream w = GameManager.Instance.CreateStream("hidden_count_reward");
        GameManager.Instance.Send(w);
	}

	/// <summary>
	/// Checks in order: cooldown not over shows the remaining-time popup, all rewards used shows
	/// the end popup, and otherwise a question popup whose confirm runs GoldAds.
	/// </summary>
	public void ClickGoldAds()
	{
		if(GameManager.Instance.GoldAdsRewardPossible() == false)
		{
			SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL,"lobby_mode_popup_title","lobby_goldad_remain_time"), "fadein");
		}
		else {
			var fullcount = TableManager.Instance.m_AdRewardCoin.Count;
			var remaincount = fullcount - GameManager.Instance.m_MyAssetData.GetInt(CostType.gold_ads_count);
			if(remaincount <= 0) {
				SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL,"lobby_mode_popup_title","lobby_goldad_end"), "fadein");
			} else {
				SPManager.Instance.Open("PopupQuestion", new PopupQuestionData(PopupType.GOLDADS, "lobby_mode_popup_title", "lobby_goldad_popup_msg", null, () =>
				{
					GoldAds();
				}), "fadein");
			}
		}
	}

	public void GoldAds()
	{
		StartCoroutine(GoldAdsCoroutine());
	}

	/// <summary>
	/// Rechecks the daily count before playing the video and then follows the same video, reconnect
	/// and send sequence as HiddenAds, ending with an "ads_reward" request.
	/// </summary>
	IEnumerator GoldAdsCoroutine()
	{

		var gold_ads_count = GameManager.Instance.m_MyAssetData.GetInt(CostType.gold_ads_count);
		var ad_count = TableManager.Instance.m_AdRewardCoin.Count;

		if(gold_ads_count >= ad_count)
			yield break;
		
		
		NetworkWait.Open(false,true);
		yield return StartCoroutine(GameMain.Instance.ShowRewardedVideoAds(false));
		
		if(GameMain.Instance.m_RewardedVideoAdsFinish != 1) 
		{
			NetworkWait.Close();
			yield break;
		}

		while(GameManager.Instance.IsOnline() == false)
		{
			// The wait overlay here uses a second argument of false, unlike the final overlay
			// opened before sending.
			NetworkWait.Open(true, false);
			
			yield return StartCoroutine(GameManager.Instance.LoginServer());
			
			if (GameManager.Instance.IsOnline() == false)
			{
				NetworkWait.Close();
				SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title", "notice_connect_fail_server"), "fadein");
				while (SPManager.Instance.IsActive("PopupConfirm") == true)
				{
					yield return new WaitForSeconds(0.1f);
				}
			}
		}
		
		NetworkWait.Open(true, true);
		Protocol.WriteStream stream = GameManager.Instance.CreateStream("ads_reward");
		GameManager.Instance.Send(stream);
	}
	
	public void MouseOverGoogleplay() {
		
	}

	public void ClickGoogleplay() {
		
	}
	
	public void ClickAppStore() {
		
	}
	
	public void ClickFacebookLogin() 
	{
		
	}
	
	public void FacebookLogin() 
	{
		GameMain.Instance.FacebookLogin();
	}
	
	public void ClickFacebookLogout() 
	{
		
	}
	
	/// <summary>
	/// Logs out of the social account and disconnects, switches to robot 10 (shown with name key
	/// "botname_0"), then waits for the guest login before reloading the lobby.
	/// </summary>
	IEnumerator FacebookLogout() 
	{
		NetworkWait.Open(true, false);
		yield return new WaitForSeconds(0.5f);
		
        GameMain.Instance.FacebookLogout();
        GameManager.Instance.Disconnect();
        
        //게스트 로그인 보이게끔
        GameManager.Instance.SelectBot = 10;
        GameMain.Instance.SetActiveLobbyRobot(10);
        GameMain.Instance.m_SceneMain.RobotInfo(10, GameManager.Instance.m_SelectMode);
        
        yield return GameMain.Instance.LoginGuestAccount();
        
        yield return StartCoroutine(GameMain.Instance.GoLobby(false)); 
	}

	/// <summary>
	/// Starts a 0.25-second fade-out on every lobby fade canvas.
	/// </summary>
	public void FadeOut() {

		for(int i = 0; i < m_LobbyFadeCanvas.Length; ++i) {
			m_LobbyFadeCanvas[i].FadeOut(false, .25f);
		}
	}
	
	bool ModeEnable(int mode) {
		return m_ModeEnable[mode];
	}
	
	public void SetModeEnable(int mode, bool enable) {
		m_ModeEnable[mode] = enable;
	}
	
	public void SetAlbabotCameraEnable(bool enable) {
		m_AlbabotCamera.enabled = enable;
	}
}
