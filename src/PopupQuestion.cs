/*
 * Shows a yes/no question popup whose layout depends on a PopupType. Callers build a
 * PopupQuestionData and pass it to SPManager.Open. OnSet stores it, and OnEnable activates the
 * matching PopupTypeData root, fills its texts and keeps both callbacks. Confirm and close both
 * fade the popup out first and run the yes or no callback only once the fade finishes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the UI parts for one layout, matched by _type. Only UNLOCK, REVIVE and CHARGE read _cost,
/// only UNLOCK reads _icon and only INAPPROULETTE reads _button.
/// </summary>
[Serializable]
public class PopupTypeData
{
    public PopupType _type;
    public GameObject _root;
    public Text _title;
    public Text _message;
    public Text _cost;
    public Text[] _button;
    public Image _icon;
}

public class PopupQuestionData
{
    public PopupType _type;
    public string _message;
    public string _title;
    public int[] _value;
    public PopupQuestion.OnYesDelegate _onYesDelegate;
    public PopupQuestion.OnNoDelegate _onNoDelegate;

    /// <summary>
    /// Short form: NORMAL type with the default title key and no values, so it suits only types
    /// that never read _value.
    /// </summary>
    public PopupQuestionData(string message, PopupQuestion.OnYesDelegate onYesDelegate, PopupQuestion.OnNoDelegate onNoDelegate = null)
    {
        _type = PopupType.NORMAL;
        _title = "lobby_mode_popup_title";
        _message = message;
        _onYesDelegate = onYesDelegate;
        _onNoDelegate = onNoDelegate;
    }

    /// <summary>
    /// Full form. UNLOCK reads _value[0] as the cost and _value[1] as the robot id, while REVIVE
    /// and CHARGE read only _value[0].
    /// </summary>
    public PopupQuestionData(PopupType type, string title, string message, int[] value, PopupQuestion.OnYesDelegate onYesDelegate, PopupQuestion.OnNoDelegate onNoDelegate = null)
    {
        _type = type;
        _value = value;
        _title = title;
        _message = message;
        _onYesDelegate = onYesDelegate;
        _onNoDelegate = onNoDelegate;
    }
}

public class PopupQuestion : SPController
{
    public delegate void OnYesDelegate();

    public delegate void OnNoDelegate();

    private PopupQuestion.OnYesDelegate m_OnYesDelegate;

    private PopupQuestion.OnNoDelegate m_OnNoDelegate;

    public PopupTypeData[] m_PopupTypeData;

    public Sprite[] m_SpriteRobot;

    private PopupQuestionData m_PopupData;

    public override void OnSet(object data)
    {
        // A null data keeps the previous m_PopupData, so OnEnable shows the last question again.
        if (data == null)
        {
            return;
        }
        m_PopupData = (PopupQuestionData)data;
    }

    public override void OnEnable()
    {
        base.OnEnable();
        SPManager.Instance.AddBackButtonEvent(SceneName, delegate
        {
            ClickClose();
        });
        PopupQuestionData popupQuestionData = m_PopupData;
        for (int i = 0; i < m_PopupTypeData.Length; i++)
        {
            // Every entry whose _type matches is shown and the rest are hidden. A type with no
            // branch below, such as RESET, gets only its title text.
            if (m_PopupTypeData[i]._type == popupQuestionData._type)
            {
                m_PopupTypeData[i]._root.SetActive(true);
                m_PopupTypeData[i]._title.text = StringUtil.GetIngameText(popupQuestionData._title);
                if (popupQuestionData._type == PopupType.NORMAL || popupQuestionData._type == PopupType.FORCE)
                {
                    m_PopupTypeData[i]._message.text = StringUtil.GetIngameText(popupQuestionData._message);
                }
                else if (popupQuestionData._type == PopupType.ADSROULETTE)
                {
                    m_PopupTypeData[i]._message.text = StringUtil.GetIngameText(popupQuestionData._message);
                }
                else if (popupQuestionData._type == PopupType.UNLOCK)
                {
                    m_PopupTypeData[i]._message.text = StringUtil.GetIngameText(popupQuestionData._message);
                    m_PopupTypeData[i]._cost.text = StringUtil.ToStringCostType(popupQuestionData._value[0]);
                    // Yellow when the cost fits within the player's points, red otherwise; a cost
                    // of 500 against 499 points shows red.
                    m_PopupTypeData[i]._cost.color = ((popupQuestionData._value[0] <= GameManager.Instance.m_MyAssetData.GetInt(AssetType.point)) ? Color.yellow : Color.red);
                    GameData.Robot robot = TableManager.Instance.GetRobot(popupQuestionData._value[1]);
                    // The robot's weapontype indexes m_SpriteRobot directly.
                    m_PopupTypeData[i]._icon.sprite = m_SpriteRobot[robot.weapontype];
                }
                else if (popupQuestionData._type == PopupType.REVIVE)
                {
                    m_PopupTypeData[i]._message.text = StringUtil.GetIngameText(popupQuestionData._message);
                    m_PopupTypeData[i]._cost.text = StringUtil.ToStringCostType(popupQuestionData._value[0]);
                }
                else if (popupQuestionData._type == PopupType.CHARGE)
                {
                    m_PopupTypeData[i]._message.text = StringUtil.GetIngameText(popupQuestionData._message);
                    m_PopupTypeData[i]._cost.text = StringUtil.ToStringCostType(popupQuestionData._value[0]);
                }
                else if (popupQuestionData._type == PopupType.GOLDADS || popupQuestionData._type == PopupType.FLAG || popupQuestionData._type == PopupType.FACEBOOK_SIGNIN)
                {
                    m_PopupTypeData[i]._message.text = StringUtil.GetIngameText(popupQuestionData._message);
                }
                else if (popupQuestionData._type == PopupType.INAPPROULETTE)
                {
                    m_PopupTypeData[i]._message.text = StringUtil.GetIngameText(popupQuestionData._message);
                    GameData.Inapp inapp = TableManager.Instance.GetInapp(5);
                    // The first button shows the USD cost of in-app entry 5 followed by " $".
                    m_PopupTypeData[i]._button[0].text = inapp.costusd + " $";
                }
            }
            else
            {
                m_PopupTypeData[i]._root.SetActive(false);
            }
        }
        // The callbacks are stored after the layout loop and run later from OnCloseEvent.
        m_OnYesDelegate = popupQuestionData._onYesDelegate;
        m_OnNoDelegate = popupQuestionData._onNoDelegate;
    }

    public void ClickConfirm()
    {
        // Close runs OnCloseEvent once the fade-out ends, so the yes action starts after the popup
        // is gone.
        SPManager.Instance.Close(SceneName, "fadeout", delegate
        {
            OnCloseEvent(true);
        });
    }

    public void ClickClose()
    {
        SPManager.Instance.Close(SceneName, "fadeout", delegate
        {
            OnCloseEvent(false);
        });
    }

    public void OnCloseEvent(bool confirm)
    {
        // Either callback may be null; a missing one means that answer only closes the popup.
        if (confirm)
        {
            if (m_OnYesDelegate != null)
            {
                m_OnYesDelegate();
            }
        }
        else if (m_OnNoDelegate != null)
        {
            m_OnNoDelegate();
        }
    }
}
