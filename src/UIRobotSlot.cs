/*
 * Lobby slot for the robot in m_RobotId. It shows locked, normal or pushed art and runs the unlock
 * flow: a popup, a login if offline, then a robot_unlock_request message. It also runs a
 * gold-collecting widget whose objects SetAlbaBot switches between state 0 (shown), 1 (touched,
 * with the "get" animation) and 2 (hidden). CheckState, started on each enable, polls every 0.3
 * seconds to keep the selection art and the widget in step with shared GameManager state.
 * ClickAlbaBot sends a gather_request and then drives the widget to 1 and then 2.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UIRobotSlot : MonoBehaviour {

    public int m_RobotId;
    public GameObject m_Normal;
    public GameObject m_Push;
    public GameObject m_Lock;
    public GameObject m_Disable;

    public GameObject m_AlbaBot;
    public GameObject m_AlbaBotGold;
    public GameObject m_AlbaBotIdle;
    public GameObject m_AlbaBotTouch;
    public GameObject m_AlbaBotTarget;
    public GameObject m_AlbaBotFx;
    public GameObject[] m_AlbaBotGetGold;
    public Animator m_AlbaBotAnimator;

    public Text m_TextUnlockCost;

    private bool m_UnLock;

    private bool m_Init;

    private int m_AlbaBotState;

    void Init()
    {

    }

    void OnEnable()
    {
        StartCoroutine(CheckState());
    }

    public void Disable()
    {
        if (m_Disable != null)
            m_Disable.SetActive(true);

        if (m_Lock != null)
            m_Lock.SetActive(false);

        if (m_Normal != null)
            m_Normal.SetActive(false);
    }

    /// <summary>
    /// Locked slots show m_Lock and the unlock cost from the robot table. Unlocked slots show
    /// m_Normal, which CheckState then swaps with m_Push. Either way the disabled cover is hidden.
    /// </summary>
    public void LockState(bool unlock)
    {
        m_UnLock = unlock;

        if (m_Lock != null)
            m_Lock.SetActive(unlock ? false : true);
        if (m_Normal != null)
            m_Normal.SetActive(unlock ? true : false);
        if (m_Disable != null)
            m_Disable.SetActive(false);

        if (!unlock)
        {
            GameData.Robot robotData = TableManager.Instance.GetRobot(m_RobotId);
            if (m_TextUnlockCost != null)
                m_TextUnlockCost.text = StringUtil.ToStringCostType(robotData.unlockcost);
        }
    }

    public void ClickSelect()
    {
        GameManager.Instance.SelectBot = m_RobotId;
        GameMain.Instance.SetActiveLobbyRobot(m_RobotId >= 100 ? 5 : m_RobotId % 10);
        GameMain.Instance.m_SceneMain.RobotInfo(m_RobotId, GameManager.Instance.m_SelectMode);
        // Push and normal art are set here at once, so the change shows before the next CheckState
        // poll.
        m_Push.SetActive(m_RobotId == GameManager.Instance.SelectBot ? true : false);
        m_Normal.SetActive(m_RobotId == GameManager.Instance.SelectBot ? false : true);
    }

    public void SetAlbaBot(int state, bool force = false)
    {
        // A repeat of the current state does nothing. Because m_AlbaBotState starts at 0, a first
        // call with 0 also returns at once and leaves the objects as they are in the scene.
        if (m_AlbaBotState == state)
            return;

        if(state == 0)
        {
            m_AlbaBot.SetActive(true);
            m_AlbaBotGold.SetActive(true);
            m_AlbaBotIdle.SetActive(true);
            m_AlbaBotTouch.SetActive(false);
            m_AlbaBotTarget.SetActive(false);

            for (int i = 0; i < m_AlbaBotGetGold.Length; i++)
            {
                m_AlbaBotGetGold[i].SetActive(true);
            }
        }

        // State 1 does not touch m_AlbaBotGold or the gold pieces, so they keep their state from
        // before.
        if (state == 1)
        {
            m_AlbaBot.SetActive(false);
            m_AlbaBotIdle.SetActive(false);
            m_AlbaBotTouch.SetActive(true);
            m_AlbaBotAnimator.SetBool("get", true);
        }

        if(state == 2)
        {
            m_AlbaBot.SetActive(false);
            m_AlbaBotGold.SetActive(false);
            m_AlbaBotIdle.SetActive(false);
            m_AlbaBotTouch.SetActive(false);

            for (int i = 0; i < m_AlbaBotGetGold.Length; i++)
            {
                m_AlbaBotGetGold[i].SetActive(false);
            }
        }

        m_AlbaBotState = state;
    }

    public void ClickLock()
    {
        GameData.Robot robotData = TableManager.Instance.GetRobot(m_RobotId);

        PopupUnlock.OnYesDelegate OnYesDelegate = null;

        // When the point balance is below the cost, the popup's yes action opens the shop instead
        // of confirming the unlock.
        if (robotData.unlockcost > GameManager.Instance.m_MyAssetData.GetInt(AssetType.point))
        {
            OnYesDelegate = () =>
            {
                OpenShop();
            };
        }
        else
        {
            OnYesDelegate = () =>
            {
                ClickUnlockConfirm();
            };
        }

        SPManager.Instance.Open("PopupUnlock", new PopupUnlockData(m_RobotId, OnYesDelegate), "fadein");
    }

    public void ClickUnlockConfirm()
    {
        GameData.Robot robotData = TableManager.Instance.GetRobot(m_RobotId);
        StartCoroutine(UnlockBot(robotData.id, robotData.weapontype));
    }

    // 봇 해금
    IEnumerator UnlockBot(int botid, int weapontype)
    {
        // Opens the wait indicator before any login. The failed-login path closes it and shows a
        // connection-failure popup.
        NetworkWait.Open(true, true);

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

        Protocol.WriteStream stream = GameManager.Instance.CreateStream("robot_unlock_request");
        stream.Write("robotid", botid);

        GameManager.Instance.Send(stream);
    }

    void OpenShop()
    {
        SPManager.Instance.Open("PopupShop", new PopupShopData(null, new PopupShop.OnNoDelegate(() =>
        { 
            CloseShop();
        })
        ), "fadein");
    }

    void CloseShop()
    {

    }

    IEnumerator CheckState()
    {
        yield return new WaitForEndOfFrame();

        // The widget is shown only when the robot is unlocked, its gather timer has run out and
        // the game is in the lobby. The timer is picked by offsetting SchaduleType.Gather10 by the
        // id's last digit, so robot 12 uses Gather10 + 2.
        bool show = GameManager.Instance.m_MyAssetData.GetRobotUnlock(m_RobotId) != 0
            && GameManager.Instance.LeftTime((SchaduleType)(SchaduleType.Gather10 + (m_RobotId % 10))).TotalSeconds <= 0
            && GameManager.Instance.IsLobby();
        SetAlbaBot((show ? 0 : 2));

        while (true)
        {
            if (m_UnLock)
            {
                m_Push.SetActive(m_RobotId == GameManager.Instance.SelectBot ? true : false);
                m_Normal.SetActive(m_RobotId == GameManager.Instance.SelectBot ? false : true);
            }

            // In touched state 1 polling leaves the widget alone so Gather can finish. Otherwise
            // the widget flips only when the computed need differs from what is shown.
            if (m_AlbaBotState != 1 && GameManager.Instance.IsLobby())
            {
                bool unlock = GameManager.Instance.m_MyAssetData.GetRobotUnlock(m_RobotId) == 0 ? false : true;
                bool timer = GameManager.Instance.LeftTime((SchaduleType)(SchaduleType.Gather10 + (m_RobotId % 10))).TotalSeconds <= 0 ? true : false;
                bool need = unlock && timer;

                if (show != need)
                {
                    show = !show;
                    SetAlbaBot((show ? 0 : 2));
                }
            }

            yield return new WaitForSeconds(0.3f);
        }
    }

    public void ClickAlbaBot()
    {
        StartCoroutine(AlbaBot());
    }

    IEnumerator AlbaBot()
    {
        if (!GameManager.Instance.IsOnline())
        {
            NetworkWait.Open(true, true);

            yield return StartCoroutine(GameManager.Instance.LoginServer());

            if (!GameManager.Instance.IsOnline())
            {
                NetworkWait.Close();
                SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title", "notice_connect_fail_server"), "fadein");
                yield break;
            }

            // After a successful login the wait indicator closes, and half a second passes before
            // the request is sent.
            NetworkWait.Close();
            yield return new WaitForSeconds(0.5f);
        }

        Protocol.WriteStream stream = GameManager.Instance.CreateStream("gather_request");
        stream.Write("robotid", m_RobotId);

        GameManager.Instance.Send(stream);

        // Gather does not wait for a reply. It plays state 1 and the sound, then hides the widget
        // one second later.
        StartCoroutine(Gather());
    }

    IEnumerator GoldFxAnimation()
    {
        m_AlbaBotFx.SetActive(true);

        Vector3 startPosition = m_AlbaBotFx.transform.parent.position;
        Vector3 targetPosition = m_AlbaBotTarget.transform.position;

        bool soundplay = false;

        float startTime = Time.realtimeSinceStartup;

        while (true)
        {
            // t goes from 0 to 1 over 1.25 seconds of real time, so timeScale does not slow it.
            // The sound plays once at t 0.7, about 0.875 seconds in.
            float t = (Time.realtimeSinceStartup - startTime) / 1.25f;

            if(!soundplay && t >= 0.7f)
            {
                SoundManager.Instance.Play("snd_lobby_take_gold");
                soundplay = true;
            }

            if (t >= 1)
                break;

            // Ease-out curve 1 - (1 - t)^2.5: at t = 0.5 the effect is about 82% of the way to the
            // target.
            m_AlbaBotFx.transform.position = Vector3.Lerp(startPosition, targetPosition, 1 - Mathf.Pow(1 - t, 2.5f));

            yield return new WaitForEndOfFrame();
        }

        m_AlbaBotFx.SetActive(false);
    }

    IEnumerator Gather()
    {
        SetAlbaBot(1);

        SoundManager.Instance.Play("snd_lobby_take_gold");
  
        yield return new WaitForSeconds(1);

        SetAlbaBot(2, true);
    }
}
