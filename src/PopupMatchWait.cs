/*
 * Shows a waiting popup while matchmaking runs for a game mode, with elapsed time, a player count
 * and a spinning bar. OnSet must get a PopupMatchWaitData before OnEnable. OnEnable picks the
 * survival or last-man-standing schedule and sets two deadlines: the end of the mode's active
 * window and a table-driven matching limit. Update checks both every frame and sends one
 * leave_request when either passes, recording which one in MatchingCancelType. The cancel button
 * sends the same request with type 0, and UpdateBar feeds in the player count.
 */
using static GameData;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PopupMatchWaitData
{
    public int gametype;

    public PopupMatchWaitData(int _gametype)
    {
        gametype = _gametype;
    }
}

public class PopupMatchWait : SPController
{
    public Text m_TextMessage;
    public Text m_TextPeople;
    public Text m_TextTime;
    public Transform m_Bar;
    private int m_Gametype;
    private DateTime m_StartTime;
    private DateTime m_Trigger = DateTime.MinValue;
    private DateTime m_MatchingLimitTime = DateTime.MinValue;
    private int m_MinimumPlayer;
    private SlideNumber m_People = new SlideNumber(0.25f);

    public override void OnSet(object data)
    {
        base.OnSet(data);
        // The cast throws for null or any other type, so data must be a PopupMatchWaitData.
        m_Gametype = ((PopupMatchWaitData)data).gametype;
    }

    public override void OnEnable()
    {
        base.OnEnable();
        SPManager.Instance.AddBackButtonEvent(SceneName, delegate
        {
            ClickCancel();
        });
        // enterPossible is computed but never read here.
        bool enterPossible = (m_Gametype != (int)GameConstants.GAMEMODE.LASTMANSTANDING) ? GameManager.Instance.SurvivalEnterPossible() : GameManager.Instance.LastmanStandingEnterPossible();
        // Any mode other than last man standing uses the survival schedule.
        DateTime pivot = (m_Gametype != (int)GameConstants.GAMEMODE.LASTMANSTANDING) ? GameManager.Instance.m_SurvivalPivot : GameManager.Instance.m_LastmanStandingPivot;
        int opencycle = (m_Gametype != (int)GameConstants.GAMEMODE.LASTMANSTANDING) ? GameManager.Instance.m_SurvivalOpencycle : GameManager.Instance.m_LastmanStandingOpencycle;
        int activetime = (m_Gametype != (int)GameConstants.GAMEMODE.LASTMANSTANDING) ? GameManager.Instance.m_SurvivalActivetime : GameManager.Instance.m_LastmanStandingActivetime;
        // Seconds into the current open cycle. E.g. cycle 600 s, 1250 s since the pivot gives 50
        // s. With activetime 120 the trigger is 70 s from now. opencycle must not be 0, or the
        // modulo throws.
        int cycleSeconds = (int)(DateTime.Now - pivot).TotalSeconds % opencycle;
        // If the cycle position is already past activetime, the trigger lies in the past. For
        // example, position 200 s with activetime 120 puts it 80 s ago, and the first Update
        // cancels with type 1.
        m_Trigger = DateTime.Now.AddSeconds(activetime - cycleSeconds);
        m_TextMessage.text = StringUtil.GetIngameText("lobby_matchwait_" + m_Gametype);
        m_StartTime = DateTime.Now;
        // The MatchingTimeLimit constant is taken as seconds and counted from the moment the popup
        // opens.
        m_MatchingLimitTime = DateTime.Now.AddSeconds(TableManager.Instance.GetConst("MatchingTimeLimit").value);
        m_People.SetValue(0);
        m_TextPeople.text = StringUtil.ToStringCostType(m_People.value);
        m_MinimumPlayer = 0;
        StartCoroutine(DisplayTime());
    }

    private void Update()
    {
        bool cancel = false;
        if (m_Trigger != DateTime.MinValue && (m_Trigger - DateTime.Now).TotalSeconds < 0.0)
        {
            GameManager.Instance.MatchingCancelType = 1;
            // Resetting each deadline to MinValue lets it fire only once. If both pass in the same
            // frame, MatchingCancelType ends as 2 and a single request is sent.
            m_Trigger = DateTime.MinValue;
            cancel = true;
        }
        if (m_MatchingLimitTime != DateTime.MinValue && (m_MatchingLimitTime - DateTime.Now).TotalSeconds < 0.0)
        {
            GameManager.Instance.MatchingCancelType = 2;
            m_MatchingLimitTime = DateTime.MinValue;
            cancel = true;
        }
        if (cancel)
        {
            Protocol.WriteStream writeStream = GameManager.Instance.CreateStream("leave_request");
            GameManager.Instance.Send(writeStream);
        }
        m_TextPeople.text = StringUtil.ToStringCostType(m_People.value);
        // The negative z rotation turns the bar 180 degrees per second whatever the frame rate.
        m_Bar.transform.Rotate(0f, 0f, 180f * Time.deltaTime * -1f);
    }

    private IEnumerator DisplayTime()
    {
        // Redraws the time since opening every 0.3 s. The loop has no exit and runs until the
        // coroutine is stopped with the object.
        while (true)
        {
            TimeSpan lefttime = DateTime.Now - m_StartTime;
            m_TextTime.text = StringUtil.ToStringTimeMinSec(lefttime);
            yield return new WaitForSeconds(0.3f);
        }
    }

    public void ClickCancel()
    {
        // Type 0 marks a cancel by the player, unlike types 1 and 2, which Update sets when a
        // deadline passes.
        GameManager.Instance.MatchingCancelType = 0;
        Protocol.WriteStream writeStream = GameManager.Instance.CreateStream("leave_request");
        GameManager.Instance.Send(writeStream);
    }

    public void UpdateBar(int current, int minimumplayer)
    {
        // m_People is updated here; its text is written each frame in Update.
        m_People.value = current;
        m_MinimumPlayer = minimumplayer;
    }
}
