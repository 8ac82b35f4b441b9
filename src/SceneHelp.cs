/*
 * Help screen that spawns a practice robot and square map when shown, then, on close, fades to
 * black, removes that robot and picks the next step from how it was opened. OnSet must run before
 * OnEnable, because OnEnable reads the stored SceneHelpData. Open copies that data into fields so
 * ClickClose can pass it to CloseHelp later. Closing either requests a match entry, calls the main
 * scene's start button or shows the chosen lobby robot.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

public class SceneHelp : SPController
{
    private bool		m_FromOption;
	private int			m_Mode;
	private int			m_RobotId;
	private int			m_WeaponType;
	private string      m_Flag;
	public  GameObject	m_Mobile;
	public  GameObject	m_Pc;
	public  Text		m_TextClose;
	private SceneHelpData	m_SceneData;
	
    public override void OnSet( object data )
	{
		base.OnSet ( data );
		// The cast throws if data is not a SceneHelpData.
		m_SceneData = (SceneHelpData)data;
	}

	public override void OnEnable()
	{
		base.OnEnable();

		GameMain.Instance.HideBannerAds();

		// The device back button goes through the same close path as the on-screen button.
		SPManager.Instance.AddBackButtonEvent( SceneName, () =>
		{
			ClickClose();
		});

		if(m_SceneData._fromoption)
		{
			SPManager.Instance.Close("PopupOption", "fadeout", null, -1);
		}

		GameMain.Instance.HideHelpObject(true);
		GamePlay.Instance.SetActiveHelpObjects(true);
		GameManager.Instance.m_HelpScene = true;
		PlayManager.Instance.CreateHelpRobot();

		float mapsize = TableManager.Instance.GetConst("mapsize").value;
		// The same constant is used for both dimensions, so the help map is square.
		PlayManager.Instance.UpdateMapSize(mapsize, mapsize);
		PlayManager.Instance.m_SurvivalZone.Reset();
		
		Open(m_SceneData._fromoption, m_SceneData._mode, m_SceneData._robotid, m_SceneData._weapontype, m_SceneData._flag);
	}

	public void Open(bool fromoption, int mode, int characterid, int weapontype, string flag)
	{
		m_FromOption = fromoption;
		m_Mode = mode;
		// The close label reads "text_close" when opened from options, otherwise
		// "operation_help_button".
		m_TextClose.text = StringUtil.GetIngameText(fromoption == true ? "text_close" : "operation_help_button");
		m_RobotId = characterid;
		m_WeaponType = weapontype;
		m_Flag = flag;

		m_Mobile.SetActive(true);
		m_Pc.SetActive(false);
	}

	public void ClickClose()
	{
		StartCoroutine(CloseHelp(m_FromOption, m_Mode, m_RobotId, m_WeaponType, m_Flag));
	}
	
	public IEnumerator CloseHelp(bool fromoption, int mode, int characterid, int weapontype, string flag)
	{
		GameMain.Instance.m_BlackPanel.gameObject.SetActive(true);
		GameMain.Instance.m_BlackPanel.FadeIn();
		// Waiting a quarter second lets the fade cover the screen before the robot is destroyed.
		yield return new WaitForSeconds(0.25f);

		PlayManager.Instance.DestroyActor(1, false, false);
		GameMain.Instance.HideHelpObject(false);
		GamePlay.Instance.SetActiveHelpObjects(false);
		GameManager.Instance.m_HelpScene = false;

		// A match entry is tried only when not opened from options and mode is 0.
		if(fromoption == false && mode == 0)
		{
			while(GameMain.Instance.IsSceneLoadingComplete == false)
				yield return new WaitForSeconds(0.1f);

			if(GameManager.Instance.IsOnline() == false)
			{
				// One login attempt; if still offline, a failure popup opens and the screen
				// closes.
				yield return StartCoroutine(GameManager.Instance.LoginServer());
				
				if(GameManager.Instance.IsOnline() == false)
				{
					NetworkWait.Close();
					SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title","notice_connect_fail_server"), "fadein");
					SPManager.Instance.Close(SceneName, string.Empty, null, -1);
					yield break;
				}
			}

			// A false result falls through to the start-button path below.
			if(GameManager.Instance.EnterRequest(characterid, weapontype, mode, flag) == true)
			{
				SPManager.Instance.Close(SceneName, string.Empty, null, -1);
				yield break;
			}
		}

		GameMain.Instance.m_BlackPanel.gameObject.SetActive(false);	

		if(fromoption == false)
		{
			GameMain.Instance.m_SceneMain.ClickStartButton();
		}
		else
		{
			GameMain.Instance.SetActiveLobbyRobot(characterid);
		}

		SPManager.Instance.Close(SceneName, string.Empty, null, -1);
		
		yield return null;
	}
}
