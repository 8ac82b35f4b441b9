/*
 * Runs an options popup during play where the player can change graphics quality, sound level and
 * mouse sensitivity, or leave the match. Opening it raises PlayManager's PopupCount and closing it
 * lowers it, so the two must stay paired. Each option button opens one sub-panel through
 * ClickOpenSubPopup. Picking a value stores it, redraws the icons and label, then hides the panels
 * with ClickSubClose. Confirming leave runs LeaveGame, which enters the lobby before the popup
 * closes itself.
 */
using static GameData;
using static Protocol;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopupLeaveGame : SPController
{
    public GameObject[] m_GraphicIcon;
    public GameObject[] m_SoundIcon;
    public Text m_TextGraphic;
    public Text m_TextSound;
    public Text m_TextSensitive;
    public GameObject m_SubGraphic;
    public GameObject m_SubSound;
    public GameObject m_SubSensitive;
    public GameObject[] m_OptionPush;
    public GameObject m_SubCloseButton;
    public Slider m_MouseSlider;

    public override void OnEnable()
    {
        PlayManager.Instance.PopupCount++;
        SPManager.Instance.AddBackButtonEvent(SceneName, delegate
        {
            ClickClose();
        });
        // Maps the stored quality to a panel index: High gives 0, Medium 1 and anything else 2,
        // the reverse of the cast in ClickGraphic.
        UpdateGraphic(GameManager.Instance.m_Quality == Quality.High ? 0 : (GameManager.Instance.m_Quality == Quality.Medium ? 1 : 2));
        UpdateSound(GameManager.Instance.Sound);
        PlayManager.Instance.InitControl();
        // Starts with every sub-panel hidden, whatever was open when the popup last closed.
        ClickSubClose();
        m_TextSensitive.text = PlayManager.Instance.m_PlayerControl.OptionSensitive + "%";
    }

    public override void OnDisable()
    {
        PlayManager.Instance.PopupCount--;
    }

    public void ClickClose()
    {
        SPManager.Instance.Close(SceneName, "fadeout");
    }

    public void ClickConfirm()
    {
        StartCoroutine(LeaveGame());
    }

    private IEnumerator LeaveGame()
    {
        yield return new WaitForSeconds(0.1f);
        if (GameManager.Instance.IsSingleplay())
        {
            SinglePlay.Instance.Leave();
        }
        GameManager.Instance.m_SelfLeaveGame = true;
        GameManager.Instance.EnterLobby(false, -1, GameManager.Instance.IsSingleplay() && !GameMain.Instance.Launch);
        SPManager.Instance.Close(SceneName, "fadeout");
    }

    public void ClickGraphic(int graphic)
    {
        // Panel index 0 casts to Quality value 2, index 1 to 1, and any other index to 0. For
        // example, index 2 gives 0, so vSyncCount below becomes 2, while indices 0 and 1 give 1.
        Quality quality = (Quality)((graphic != 0) ? ((graphic == 1) ? 1 : 0) : 2);
        GameManager.Instance.UpdateQuality(quality);
        UpdateGraphic(graphic);
        GamePlay.Instance.SetQuality(quality);
        QualitySettings.vSyncCount = (((int)quality <= 0) ? 2 : 1);
        ClickSubClose();
    }

    public void ClickSound(int sound)
    {
        GameManager.Instance.UpdateSound(sound, true);
        UpdateSound(GameManager.Instance.Sound);
        ClickSubClose();
    }

    public void ClickOpenSubPopup(int type)
    {
        m_SubGraphic.SetActive(type == 0);
        m_SubSound.SetActive(type == 1);
        m_SubSensitive.SetActive(type == 2);
        // Highlights only the push button whose index matches the opened panel.
        for (int i = 0; i < m_OptionPush.Length; i++)
        {
            m_OptionPush[i].SetActive(i == type);
        }
        m_SubCloseButton.SetActive(true);
        if (type == 2)
        {
            // Seeds the slider from the stored sensitivity so it opens at the current value.
            int optionSensitive = PlayManager.Instance.m_PlayerControl.OptionSensitive;
            m_MouseSlider.value = (float)optionSensitive;
        }
    }

    public void ClickSubClose()
    {
        m_SubGraphic.SetActive(false);
        m_SubSound.SetActive(false);
        m_SubSensitive.SetActive(false);
        for (int i = 0; i < m_OptionPush.Length; i++)
        {
            m_OptionPush[i].SetActive(false);
        }
        m_SubCloseButton.SetActive(false);
    }

    private void UpdateGraphic(int graphic)
    {
        for (int i = 0; i < m_GraphicIcon.Length; i++)
        {
            m_GraphicIcon[i].SetActive(i == graphic);
        }
        m_TextGraphic.text = StringUtil.GetIngameText((graphic != 0) ? ((graphic == 1) ? "option_graphic_middle" : "option_graphic_low") : "option_graphic_height");
    }

    /// <summary>
    /// Follows the same pattern as UpdateGraphic: index 0 uses the loudest key, 1 the low key and
    /// any other value the mute key.
    /// </summary>
    private void UpdateSound(int sound)
    {
        for (int i = 0; i < m_SoundIcon.Length; i++)
        {
            m_SoundIcon[i].SetActive(i == sound);
        }
        m_TextSound.text = StringUtil.GetIngameText((sound != 0) ? ((sound == 1) ? "option_sound_low" : "option_sound_mute") : "option_sound_height");
    }

    public void SliderValueChange()
    {
        // The snapped value is written back so the handle sits on it. The stored and shown
        // sensitivity are its integer part, so a snapped 47.9 would read 47.
        float sensitive = PlayManager.Instance.SlideSnap(m_MouseSlider.value);
        m_MouseSlider.value = sensitive;
        PlayManager.Instance.m_PlayerControl.OptionSensitive = (int)sensitive;
        m_TextSensitive.text = (int)sensitive + "%";
    }
}
