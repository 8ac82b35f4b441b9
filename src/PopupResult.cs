/*
 * Shows the end-of-match result popup and what follows it: return to the lobby, a revive paid by
 * ad or by gold, and a trip to the shop when gold is short. OnSet must store the PopupResultData
 * before the object is enabled, because OnEnable starts the OpenResult coroutine with its killer
 * name. OpenResult fills the panels for the current game type, waits, and sets the gold targets.
 * It then arms the auto-return countdown that Update ticks down. m_StopCountDown pauses that
 * countdown while a question popup or an ad is up, and ClickClosePopup resumes it.
 */
using Facebook.Unity;
using static Protocol;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopupResult : SPController
{
	public Text[] m_TextPlayTime;
	public Text m_TextShootterNickname;
	public Text m_TextKill;
	public Text m_TextRank;
	public Text m_TextPoint;
	public Text m_TextReviveCost;
	public Text m_TextCountDown;
	public Text m_TextFreeforallKill;
	public Text m_TextFreeforallRank;
	public Text m_TextLastmanStandingKill;
	public Text m_TextLastmanStandingRank;
	public Text m_TextSurvivalKill;
	public Text m_TextSurvivalRank;
	public Text m_TextSurvivalTitle;

	public Text m_TextResultGold;
	public Text m_TextResultGoldBoost;
	public Text m_TextSurvivalTime;
	public Text m_TextSurvivalGold;
	public Text m_TextTotalGold;
	public Text m_TextWait;
	public Text m_TextLastmanStandingReward;
	public GameObject[] m_HideObjects;
	public GameObject[] m_FreeforallMode;
	public GameObject[] m_LastmanStandingMode;
	public GameObject[] m_SurvivalMode;
	public GameObject m_AdsRevive;
	public GameObject m_Revive;
	public GameObject m_Exit;
	public GameObject m_InfoCountDown;
	public GameObject m_GoldBoost;
	public GameObject m_Bonus;
	public GameObject m_CountdownMessage;
	public GameObject m_Focus;
	public GameObject[] m_MedalRoot;
	public GameObject[] m_FreeforallMedal;
	public GameObject[] m_LastmanStandingMedal;
	public GameObject[] m_SurvivalMedal;
	public GameObject[] m_FirstRelease;
	public GameObject m_WebRevive;
	public GameObject m_InfoPoint;
	public GameObject m_SingleRevive;
	public Image m_ImageSurvivalTimeGauge;

	/// <summary>
	/// Set in OpenResult's free-for-all branch and read by ClickRevive, both to compare against the
	/// player's points and to show in the question popup.
	/// </summary>
	private int m_ReviveCost;
	/// <summary>
	/// Seconds left before Update sends the player to the lobby; at zero or below, the countdown
	/// stays idle.
	/// </summary>
	private float m_CountDown = 0f;
	private float m_WaitTimer = 0f;
	/// <summary>
	/// Pauses the countdown without clearing it; set while a revive question or a rewarded ad is
	/// showing.
	/// </summary>
	private bool m_StopCountDown = false;
	/// <summary>
	/// While true, Update cycles the wait dots; OpenResult turns it on at the start and off after
	/// both reveal delays.
	/// </summary>
	private bool m_Wait;
	private PopupResultData m_ResultData;
	/// <summary>
	/// Last gold value Update has seen, so the count-up sound plays only on frames where the shown
	/// gold changes.
	/// </summary>
	private int m_PreGold = 0;
	/// <summary>
	/// Keeps Update from overwriting the survival gauge until OpenResult has set the survival
	/// slide's target.
	/// </summary>
	private bool m_PlayAnim = false;

	public float m_DelayTime = 10f;

	/// <summary>
	/// Update reads each of these slides every frame; OpenResult sets their starting values and
	/// later their targets.
	/// </summary>
	private SlideNumber m_SlideGold = new SlideNumber(0.4f);
	private SlideNumber m_SlideGoldBoost = new SlideNumber(0.4f);
	private SlideNumber m_SlideSurvivalGold = new SlideNumber(0.4f);
	private SlideNumber m_SlideTotalGold = new SlideNumber(0.4f);
	private SlideNumber m_SlideLastmanStandingReward = new SlideNumber(0.4f);

	public override void OnSet(object data)
	{
		base.OnSet(data);
		// Stored for OnEnable, which reads _killedby from it.
		m_ResultData = (PopupResultData)data;
	}

	private void OnEnable()
	{
		// Balanced by the decrement in OnDisable.
		++PlayManager.Instance.PopupCount;

		// The device back button leaves for the lobby, the same as the countdown running out.
		SPManager.Instance.AddBackButtonEvent(SceneName, () =>
		{
			ClickEnterLobby();
		});

		StartCoroutine(OpenResult(m_ResultData._killedby));
	}

	private void OnDisable()
	{
		--PlayManager.Instance.PopupCount;
	}

	void Update()
	{
		// Only a positive, unpaused countdown ticks; OpenResult sets it to 0 in single play, so it
		// never runs there.
		if (m_CountDown > 0f && !m_StopCountDown)
		{
			m_CountDown -= Time.deltaTime;
			// Crossing zero clamps the countdown to 0 and goes to the lobby; on the next frame the
			// > 0 test fails, so this path calls ClickEnterLobby only once.
			if (m_CountDown < 0f)
			{
				m_CountDown = 0f;
				ClickEnterLobby();
			}
			// The cast truncates, so 2.7 seconds left shows "2".
			m_TextCountDown.text = ((int)m_CountDown).ToString();
		}

		if (m_Wait)
		{
			m_WaitTimer += Time.deltaTime;
			string[] ss = new string[]
			{
				".",
				". .",
				". . ."
			};
			// Moves one step every half second: at 1.7 s, 1.7 * 2 = 3.4, truncated to 3, and 3 % 3
			// = 0, so one dot shows.
			m_TextWait.text = ss[((int)(m_WaitTimer * 2) % 3)];
		}

		var gold = m_SlideGold.value;
		if (m_PreGold != gold)
		{
			m_PreGold = gold;
			SoundManager.Instance.Play("snd_gold_count_up");
		}

		// Gold and total texts refresh every frame in all modes; the boost, last-man reward and
		// survival texts refresh only in their own mode.
		m_TextResultGold.text = "+" + StringUtil.ToStringCostType(gold);
		m_TextTotalGold.text = StringUtil.ToStringCostType(m_SlideTotalGold.value);
		if (GameManager.Instance.m_GameType == GameType._FREEFORALL)
			m_TextResultGoldBoost.text = "+" + StringUtil.ToStringCostType(m_SlideGoldBoost.value);

		if (GameManager.Instance.m_GameType == GameType._LASTMANSTANDING)
			m_TextLastmanStandingReward.text = "+" + StringUtil.ToStringCostType(m_SlideLastmanStandingReward.value);

		if (GameManager.Instance.m_GameType == GameType._SURVIVAL)
		{
			if (m_PlayAnim)
			{
				var survivalgold = m_SlideSurvivalGold.value;
				var goal = TableManager.Instance.GetConst("survival_goal_coin").value;
				m_TextSurvivalGold.text = StringUtil.ToStringCostType(survivalgold);
				// The fill is the fraction of the goal reached; for example, 150 gold toward a
				// goal of 300 gives 0.5.
				m_ImageSurvivalTimeGauge.fillAmount = (float)survivalgold / goal;
			}
		}
	}

	IEnumerator OpenResult(string killedby)
	{
		SoundManager.Instance.Play("snd_enable_result", 1f, false, true);

		var gametype = GameManager.Instance.m_GameType;

		// The wait dots run from here until both delays below have passed.
		m_Wait = true;
		m_WaitTimer = 0f;
		m_TextWait.gameObject.SetActive(true);

		m_SingleRevive.SetActive(false);

		// Free-for-all and single play share the same panel groups; each group is shown only for
		// its own mode.
		for (var i = 0; i < m_FreeforallMode.Length; i++)
			m_FreeforallMode[i].SetActive(gametype == GameType._FREEFORALL || gametype == GameType._SINGLE ? true : false);

		for (var i = 0; i < m_LastmanStandingMode.Length; i++)
			m_LastmanStandingMode[i].SetActive(gametype == GameType._LASTMANSTANDING ? true : false);

		for (var i = 0; i < m_SurvivalMode.Length; i++)
			m_SurvivalMode[i].SetActive(gametype == GameType._SURVIVAL ? true : false);

		// The point info is hidden only in single play when GameMain.Instance.Launch is false.
		m_InfoPoint.SetActive(GameManager.Instance.m_GameType == GameType._SINGLE && !GameMain.Instance.Launch ? false : true);

		PlayManager.Instance.HideResult(true);
		PlayManager.Instance.InitControl();
		PlayManager.Instance.m_SurvivalZone.Stop();

		for (var i = 0; i < m_HideObjects.Length; i++)
			m_HideObjects[i].SetActive(false);

		m_TextShootterNickname.text = killedby;

		// The gold boost appears only in multiplayer, and only when the boost flag is set.
		m_GoldBoost.SetActive(!GameManager.Instance.IsSingleplay() && GameManager.Instance.m_MyAssetData.m_UseGoldBoost);

		// Single play takes gold from SinglePlay, adding the run's points to the current gold;
		// other modes read both values from the asset data.
		var curgold = gametype == GameType._SINGLE ? SinglePlay.Instance.CurGold + SinglePlay.Instance.ResultPoint : GameManager.Instance.m_MyAssetData.GetInt(AssetType.point);
		var reward = gametype == GameType._SINGLE ? SinglePlay.Instance.ResultPoint : GameManager.Instance.m_MyAssetData.GetInt(AssetType.resultpoint);
		var reward_boost = GameManager.Instance.m_MyAssetData.GetInt(AssetType.resultpoint_boost);
		var reward_lastmanstanding = GameManager.Instance.m_MyAssetData.GetInt(AssetType.lastmanstanding_reward);
		m_SlideGold.SetValue(0);
		m_SlideGoldBoost.SetValue(0);
		// The total starts at the gold held before this match's rewards, so the later target of
		// curgold counts up by all of them: curgold 1000, reward 100, boost 20 and last-man 0
		// start it at 880.
		m_SlideTotalGold.SetValue(curgold - reward - reward_boost - reward_lastmanstanding);
		m_SlideLastmanStandingReward.SetValue(0);

		// The grade from the kill count picks a medal. Grade 0 hides the medal root, and grade N
		// shows only entry N-1, so grade 2 lights index 1. Each mode uses its own root slot: 0, 1
		// or 2.
		var medal = TableManager.Instance.GetGrade(GameManager.Instance.m_MyAssetData.GetInt(AssetType.kill));
		if (gametype == GameType._FREEFORALL || gametype == GameType._SINGLE)
		{
			m_MedalRoot[0].SetActive(medal > 0 ? true : false);
			for (var i = 0; i < m_FreeforallMedal.Length; i++)
				m_FreeforallMedal[i].SetActive(i == medal - 1 ? true : false);
		}
		else if (gametype == GameType._LASTMANSTANDING)
		{
			m_MedalRoot[1].SetActive(medal > 0 ? true : false);
			for (var i = 0; i < m_LastmanStandingMedal.Length; i++)
				m_LastmanStandingMedal[i].SetActive(i == medal - 1 ? true : false);
		}
		else if (gametype == GameType._SURVIVAL)
		{
			m_MedalRoot[2].SetActive(medal > 0 ? true : false);
			for (var i = 0; i < m_SurvivalMedal.Length; i++)
				m_SurvivalMedal[i].SetActive(i == medal - 1 ? true : false);
		}

		if (gametype == GameType._FREEFORALL || gametype == GameType._LASTMANSTANDING || gametype == GameType._SINGLE)
		{
			// Play time goes to slot 0 for free-for-all and single play and to slot 1 for
			// last-man-standing; survival shows no play time here.
			var index = (gametype == GameType._FREEFORALL || gametype == GameType._SINGLE) ? 0 : 1;
			var time = gametype == GameType._SINGLE ? SinglePlay.Instance.PlayTime : GameManager.Instance.m_MyAssetData.m_PlayTime;
			m_TextPlayTime[index].text = StringUtil.ToStringTimeHourMinSec(time);
		}

		if (gametype == GameType._FREEFORALL || gametype == GameType._SINGLE)
		{
			m_TextFreeforallKill.text = StringUtil.ToStringCostIngameText("play_kill_msg", GameManager.Instance.m_MyAssetData.GetInt(AssetType.kill));
			// Single play always reports rank 1.
			m_TextFreeforallRank.text = StringUtil.ToStringCostIngameText("play_lastone_rank_title", gametype == GameType._SINGLE ? 1 : GameManager.Instance.m_MyAssetData.GetInt(AssetType.ranking));
			m_Focus.SetActive(true);
		}
		else if (gametype == GameType._LASTMANSTANDING)
		{
			m_CountdownMessage.SetActive(false);

			m_TextLastmanStandingKill.text = StringUtil.ToStringCostType(GameManager.Instance.m_MyAssetData.GetInt(AssetType.kill));
			var rank = GameManager.Instance.m_MyAssetData.GetInt(AssetType.survival_user);
			// A value of 1 shows a fixed message in place of a rank number.
			m_TextLastmanStandingRank.text = rank == 1 ? StringUtil.GetIngameText("play_lastone_killby_msg") : StringUtil.ToStringCostIngameText("play_lastone_rank_title", rank);

			// The bonus shows only when the last-man reward is above 0.
			m_Bonus.SetActive(reward_lastmanstanding > 0 ? true : false);

			// Focus shows only when m_MissionSuccess is 0.
			m_Focus.SetActive(GameManager.Instance.m_MyAssetData.m_MissionSuccess != 0 ? false : true);
		}
		else if (gametype == GameType._SURVIVAL)
		{
			m_CountdownMessage.SetActive(false);
			m_TextSurvivalKill.text = StringUtil.ToStringCostIngameText("play_kill_msg", GameManager.Instance.m_MyAssetData.GetInt(AssetType.kill));
			m_TextSurvivalRank.text = StringUtil.ToStringCostType(GameManager.Instance.m_MyAssetData.GetInt(AssetType.ranking));

			var title = string.Empty;
			var ms = GameManager.Instance.m_MyAssetData.m_MissionSuccess;
			// Values other than 0, 1 or 2 leave the title empty.
			if (ms == 0)
			{
				title = StringUtil.GetIngameText("survival_mission_fail_0");
			}
			else if (ms == 1)
			{
				title = StringUtil.GetIngameText("survival_mission_success_0");
			}
			else if (ms == 2)
			{
				title = StringUtil.GetIngameText("play_survival_killby_msg");
			}

			m_TextSurvivalTitle.text = title;

			float goal = TableManager.Instance.GetConst("survival_goal_coin").value;
			m_TextSurvivalGold.text = StringUtil.ToStringCostType(reward);
			m_ImageSurvivalTimeGauge.fillAmount = (float)reward / goal;

			// The gauge is drawn once with the full reward here while Update ignores the slide;
			// the slide starts at 0 and, after the delay, animates back up to reward.
			m_PlayAnim = false;

			m_SlideSurvivalGold.SetValue(0);

			var time = GameManager.Instance.LeftTime(SchaduleType.SurvivalRemainTime);
			// A negative remaining time shows zeros rather than a negative duration.
			if (time.TotalSeconds < 0)
				m_TextSurvivalTime.text = "00:00:00";
			else
				m_TextSurvivalTime.text = StringUtil.ToStringTimeMinSec(time);

			m_Focus.SetActive(GameManager.Instance.m_MyAssetData.m_MissionSuccess != 0 ? false : true);
		}

		// After this half-second pause, the slide targets are set, so Update counts from the
		// starting values set above.
		yield return new WaitForSeconds(0.5f);

		m_SlideGold.value = reward;
		m_SlideTotalGold.value = curgold;

		if (GameManager.Instance.m_GameType == GameType._FREEFORALL)
			m_SlideGoldBoost.value = reward_boost;
		else if (GameManager.Instance.m_GameType == GameType._LASTMANSTANDING)
			m_SlideLastmanStandingReward.value = reward_lastmanstanding;
		else if (GameManager.Instance.m_GameType == GameType._SURVIVAL)
		{
			m_PlayAnim = true;
			m_SlideSurvivalGold.value = reward;
		}

		// Gives 3.5 more seconds to the count-up before any ad or revive option appears.
		yield return new WaitForSeconds(3.5f);

		m_Wait = false;
		m_TextWait.gameObject.SetActive(false);

		// A pending ad revive runs first. The sound is switched with UpdateSound(2, false), the
		// countdown is paused, a waitplay message is sent, and the coroutine waits for the
		// rewarded video before restoring the previous sound setting.
		if (GameManager.Instance.m_MyAssetData.m_BeforeAdsRevive)
		{
			var presound = GameManager.Instance.Sound;
			GameManager.Instance.UpdateSound(2, false);

			m_StopCountDown = true;
			var stream = GameManager.Instance.CreateStream("waitplay");
			GameManager.Instance.Send(stream);
			yield return StartCoroutine(GameMain.Instance.ShowRewardedVideoAds(true));
			GameManager.Instance.m_DailyTimes[12] = DateTime.Now;
			GameManager.Instance.SaveData();

			m_AdsRevive.SetActive(false);

			LocalPrefs.SetInt("front_ads_playtime", 0);

			GameManager.Instance.UpdateSound(presound, false);
		}

		m_InfoCountDown.SetActive(gametype == GameType._SINGLE ? false : true);
		m_StopCountDown = false;
		// Single play gets 0, so Update never counts down there. Other modes add half a second so
		// the first number shown matches the table value: 10 + 0.5 shows "10" until it drops below
		// 10.
		m_CountDown = gametype == GameType._SINGLE ? 0f : TableManager.Instance.GetConst("ResultCountDown").value + 0.5f;
		// Cleared so the ad step does not run again the next time OpenResult runs.
		GameManager.Instance.m_MyAssetData.m_BeforeAdsRevive = false;

		if (gametype == GameType._FREEFORALL || gametype == GameType._SINGLE)
		{
			if (gametype == GameType._SINGLE)
			{
				m_AdsRevive.SetActive(false);
				m_WebRevive.SetActive(false);
				m_Revive.SetActive(false);
				m_CountdownMessage.SetActive(false);
			}
			else if (gametype == GameType._FREEFORALL)
			{
				if (GameManager.Instance.m_MyAssetData.m_AdsRevive)
					m_AdsRevive.SetActive(true);
				else
					m_AdsRevive.SetActive(false);

				m_WebRevive.SetActive(false);

				var atkpartscount = GameManager.Instance.m_MyAssetData.GetInt(AssetType.parts_atk_count);
				var defpartscount = GameManager.Instance.m_MyAssetData.GetInt(AssetType.parts_def_count);
				// Every 5 parts count as one upgrade, by integer division: 12 attack parts and 7
				// defence parts give 2 + 1 = 3, the key passed to GetContinueCost.
				var atkupg = atkpartscount / 5;
				var defupg = defpartscount / 5;
				m_ReviveCost = TableManager.Instance.GetContinueCost(atkupg + defupg);
				m_TextReviveCost.text = StringUtil.ToStringCostType(m_ReviveCost);

				// The paid revive is offered only while one more use keeps both the daily count
				// and the per-game count within their limits: with a limit of 3 and 3 already
				// used, 3 + 1 > 3 hides it.
				var revivefee = true;
				var dailycount = GameManager.Instance.m_MyAssetData.m_DailyReviveCount;
				var dailylimit = (int)TableManager.Instance.GetConst("DailyLimitCount").value;
				if (dailycount + 1 > dailylimit)
					revivefee = false;

				var count = GameManager.Instance.m_MyAssetData.m_ReviveCount;
				var limit = (int)TableManager.Instance.GetConst("GameLimitCount").value;
				if (count + 1 > limit)
					revivefee = false;

				m_Revive.SetActive(revivefee);
				// The countdown message follows the revive button's visibility.
				m_CountdownMessage.SetActive(revivefee);
			}
		}

		// The exit button is enabled last, once all mode setup and any ad step are done.
		m_Exit.SetActive(true);
	}

	public void ClickEnterLobby()
	{
		// Zeroing the countdown stops Update from sending the player to the lobby again while
		// EnterLobby waits.
		m_CountDown = 0f;
		StartCoroutine(EnterLobby());
	}

	IEnumerator EnterLobby()
	{
		yield return new WaitForSeconds(0.5f);

		// The third argument is true only in single play when Launch is false.
		GameManager.Instance.EnterLobby(true, -1, GameManager.Instance.IsSingleplay() && !GameMain.Instance.Launch ? true : false);
	}

	public void ClickRevive(bool ads)
	{
		// The ad path revives at once; the gold path first asks through a question popup.
		if (ads)
		{
			StartCoroutine(Revive(true));
		}
		else
		{
			// With too few points, the popup offers the shop: its yes opens the shop and its no
			// resumes the countdown.
			if (GameManager.Instance.m_MyAssetData.GetInt(AssetType.point) < m_ReviveCost)
			{
				SPManager.Instance.Open("PopupQuestion",
					new PopupQuestionData(PopupType.CHARGE, "lobby_mode_popup_title", "popup_gold_charging_msg", new int[]{m_ReviveCost},
						delegate
						{
							OpenShop();
						},
						delegate
						{
							ClickClosePopup();
						}
					)
				, "fadein");
			}
			else
			{
				SPManager.Instance.Open("PopupQuestion",
					new PopupQuestionData(PopupType.REVIVE, "lobby_mode_popup_title", "play_reesult_continue_msg", new int[]{m_ReviveCost},
						delegate
						{
							ConfirmRevive(false);
						},
						delegate
						{
							ClickClosePopup();
						}
					)
				, "fadein");
			}
		}

		// Every path pauses the countdown; it resumes only through ClickClosePopup, and Revive
		// clears it.
		m_StopCountDown = true;
	}

	public void ClickClosePopup()
	{
		m_StopCountDown = false;
	}

	private IEnumerator Revive(bool ads)
	{
		// The countdown is cleared and the result view hidden before any network step, so the
		// auto-return cannot fire during a revive.
		m_CountDown = 0f;
		m_FadeCanvas.StartFade(false, 0.25f);
		PlayManager.Instance.HideResult(false);

		// Single play skips all network steps and sends the revive at once.
		if (!GameManager.Instance.IsSingleplay())
		{
			if (!GameManager.Instance.IsOnline())
			{
				NetworkWait.Open(true, true, -1);
				yield return StartCoroutine(GameManager.Instance.LoginServer());

				// If reconnecting fails, the lobby transition runs and the revive is not sent.
				if (!GameManager.Instance.IsOnline())
				{
					NetworkWait.Close();

					SPManager.Instance.Open("PopupConfirm",
						new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title", "notice_connect_fail_server", 0, null),
					"fadein");

					yield return StartCoroutine(EnterLobby());
					yield break;
				}

				PlayManager.Instance.ReleaseAll();
			}
			else
				yield return new WaitForSeconds(0.5f);
		}

		GameManager.Instance.SendGameRevive(ads);
	}

	private void ConfirmRevive(bool ads)
	{
		StartCoroutine(Revive(ads));
	}

	private void OpenShop()
	{
		// Only a close callback is given; PopupShop calls it from OnCloseEvent.
		SPManager.Instance.Open("PopupShop",
			new PopupShopData(null,
				delegate
				{
					CloseShop();
				}
			),
		"fadein");
	}

	private void CloseShop()
	{
		// Closing the shop reruns the gold check: after a purchase the revive question appears,
		// and with still too little gold the charge question appears again.
		ClickRevive(false);
	}
}
