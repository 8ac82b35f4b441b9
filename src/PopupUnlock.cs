/*
 * Shows the unlock price of the robot whose id arrives through OnSet. With enough points it sends
 * an unlock request; otherwise it offers the shop. OnEnable starts a polling coroutine that keeps
 * the price in the normal or the red text, and it displays the robot until ClickClose hides it.
 */
using static Protocol;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static GameData;
using UnityEngine.UI;

public class PopupUnlockData
{
	public int _robotid;
	public PopupUnlock.OnYesDelegate _onYesDelegate;

	public PopupUnlockData(int robotid, PopupUnlock.OnYesDelegate onYesDelegate)
	{
		_robotid = robotid;
		_onYesDelegate = onYesDelegate;
	}
}

public class PopupUnlock : SPController
{
	public delegate void OnYesDelegate();
	private OnYesDelegate m_OnYesDelegate;

	public Text m_TextCost;
	public Text m_TextRedCost;

	int m_RobotId;

	public override void OnSet(object data)
	{
		if (data == null)
			return;

		var robotData = (PopupUnlockData)data;
		m_OnYesDelegate = robotData._onYesDelegate;
		m_RobotId = robotData._robotid;
	}

	IEnumerator CheckState(int unlockcost)
	{
		yield return new WaitForEndOfFrame();

		// Rechecks every 0.3 s for as long as the coroutine runs, so the text follows point
		// changes: a cost of 500 with 300 points shows the red text.
		while(true)
		{
			if (GameManager.Instance.m_MyAssetData.GetInt(AssetType.point) < unlockcost)
			{
				m_TextCost.gameObject.SetActive(false);
				m_TextRedCost.gameObject.SetActive(true);
				m_TextRedCost.text = StringUtil.ToStringCostType(unlockcost);
			}
			else
			{
				m_TextCost.gameObject.SetActive(true);
				m_TextRedCost.gameObject.SetActive(false);
				m_TextCost.text = StringUtil.ToStringCostType(unlockcost);
			}

			yield return new WaitForSeconds(0.3f);
		}
	}

	public override void OnEnable()
	{
		base.OnEnable();

		// m_RobotId must already be set by OnSet.
		var data = TableManager.Instance.GetRobot(m_RobotId);

		StartCoroutine(CheckState(data.unlockcost));

		GameMain.Instance.DisplayUnlockBot(m_RobotId, true, true);

		SPManager.Instance.AddBackButtonEvent(SceneName, () =>
		{
			ClickClose();
		});
	}

	public void ClickConfirm()
	{
		var data = TableManager.Instance.GetRobot(m_RobotId);

		// A cost above the player's points opens a question whose yes opens the shop; equal points
		// are enough.
		if (data.unlockcost > GameManager.Instance.m_MyAssetData.GetInt(AssetType.point))
		{
			SPManager.Instance.Open("PopupQuestion",
				new PopupQuestionData("popup_gold_charging_msg",
					delegate
					{
						OpneShop();
					},
					null
				)
			, "fadein");
		}
		else
		{
			StartCoroutine(UnlockBot(data.id, data.weapontype));
		}
	}

	private void OpneShop()
	{
		SPManager.Instance.Open("PopupShop",
			new PopupShopData(
				null,
				null
				)
			, "fadein");
	}

	IEnumerator UnlockBot(int botid, int weapontype)
	{
		NetworkWait.Open(true, true, -1);

		// When offline, a failed login closes the wait indicator, shows a connection error and
		// sends nothing.
		if (!GameManager.Instance.IsOnline())
		{
			yield return StartCoroutine(GameManager.Instance.LoginServer());

			if (!GameManager.Instance.IsOnline())
			{
				NetworkWait.Close();

				SPManager.Instance.Open("PopupConfirm",
					new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title", "notice_connect_fail_server", 0, null),
				"fadein");

				yield break;
			}
		}

		// Only the robot id is written to the request.
		var w = GameManager.Instance.CreateStream("robot_unlock_request");
		w.Write("robotid", botid);
		GameManager.Instance.Send(w);
	}

	public void ClickClose()
	{
		GameMain.Instance.DisplayUnlockBot(0, false, true);
		SPManager.Instance.Close(SceneName, "fadeout");
	}

	public override void OnClose()
	{
		base.OnClose();

		// Closing through the base path also hides the displayed robot.
		ClickClose();
	}
}
