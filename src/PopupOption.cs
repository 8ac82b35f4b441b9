/*
 * Runs an options popup covering graphics, sound, language, country and mouse sensitivity, plus
 * reset, purchase restore, help, support and Facebook login. OnEnable hides all sub-popups and
 * starts CheckState, which re-reads language, quality, sound and login state every 0.3 s so the
 * labels follow changes made elsewhere. Language and country changes run as coroutines that make
 * sure the client is online, send the new value to the server and then apply it locally. Enabling
 * raises PlayManager's PopupCount and disabling lowers it.
 */
using static GameData;
using static Protocol;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PopupOption : SPController
{
    public Text m_TextCurLan;
    public Text m_TextCountry;
    public GameObject[] m_SubPopup;
    public Sprite[] m_CountryIcon;
    public Image m_ImageCountry;
    public GameObject m_ResetButton;
    public GameObject m_AdTestButton;
    public GameObject m_RestorePurchaseButton;
    public GameObject m_FacebookLoginButton;
    public GameObject[] m_FirstRelease;
    public Text m_TextGraphic;
    public Text m_TextSound;
    public GameObject[] m_GraphicIcon;
    public GameObject[] m_SoundIcon;
    public Transform m_ListRoot;
    public GameObject m_PrefabLanguageSlot;
    public Transform m_CountryListRoot;
    public GameObject m_PrefabCountrySlot;
    public Slider m_MouseSlider;
    public Text m_TextSensitive;

    public override void OnEnable()
    {
        base.OnEnable();
        PlayManager.Instance.PopupCount++;
        for (int i = 0; i < m_SubPopup.Length; i++)
        {
            m_SubPopup[i].SetActive(false);
        }
        SPManager.Instance.AddBackButtonEvent(SceneName, delegate
        {
            ClickClose(false);
        });
        // Reset and restore buttons start hidden. The ad test button shows only when the player's
        // nickname equals one fixed string.
        m_ResetButton.SetActive(false);
        m_RestorePurchaseButton.SetActive(false);
        m_AdTestButton.SetActive((!(GameManager.Instance.m_MyAssetData.GetString(AssetType.nickname) == "0123455555")) ? false : true);
        m_TextCountry.text = StringUtil.GetIngameText(TableManager.Instance.GetCountry(GameManager.Instance.m_CountryCode).lan);
        m_TextSensitive.text = PlayManager.Instance.m_PlayerControl.OptionSensitive + "%";
        StartCoroutine(CheckState());
    }

    public override void OnDisable()
    {
        base.OnDisable();
        PlayManager.Instance.PopupCount--;
    }

    public void ClickClose(bool goshop = false)
    {
        SPManager.Instance.Close(SceneName, "fadeout");
    }

    /// <summary>
    /// Hides one sub-popup. Callers pass 0 after a graphics choice, 1 after sound, 2 after language
    /// and 3 after country.
    /// </summary>
    public void ClickCloseSubPopup(int type)
    {
        m_SubPopup[type].SetActive(false);
    }

    public void ClickOpenSubPopup(int type)
    {
        // The loop is fixed at indices 0 to 4, so m_SubPopup needs at least five entries. Lists 2
        // and 3 are rebuilt each time they open, and panel 4 seeds the sensitivity slider.
        for (int i = 0; i <= 4; i++)
        {
            m_SubPopup[i].SetActive(i == type);
        }
        if (type == 2)
        {
            UpdateLanguageList();
        }
        if (type == 3)
        {
            UpdateCountryList();
        }
        if (type == 4)
        {
            int optionSensitive = PlayManager.Instance.m_PlayerControl.OptionSensitive;
            m_MouseSlider.value = (float)optionSensitive;
        }
    }

    public void ClickGraphic(int graphic)
    {
        // Uses the same cast as the in-game popup: 0 gives Quality value 2, 1 gives 1 and other
        // indices give 0. Here the play scene and vSync are left untouched.
        Quality quality = (Quality)((graphic != 0) ? ((graphic == 1) ? 1 : 0) : 2);
        GameManager.Instance.UpdateQuality(quality);
        UpdateGraphic(graphic);
        ClickCloseSubPopup(0);
    }

    public void ClickSound(int sound)
    {
        GameManager.Instance.UpdateSound(sound, true);
        // Redraws from GameManager.Sound after the update, so the icon shows the value actually
        // stored.
        UpdateSound(GameManager.Instance.Sound);
        ClickCloseSubPopup(1);
    }

    private void UpdateGraphic(int graphic)
    {
        for (int i = 0; i < m_GraphicIcon.Length; i++)
        {
            m_GraphicIcon[i].SetActive(i == graphic);
        }
        m_TextGraphic.text = StringUtil.GetIngameText((graphic != 0) ? ((graphic == 1) ? "option_graphic_middle" : "option_graphic_low") : "option_graphic_height");
    }

    private void UpdateSound(int sound)
    {
        for (int i = 0; i < m_SoundIcon.Length; i++)
        {
            m_SoundIcon[i].SetActive(i == sound);
        }
        m_TextSound.text = StringUtil.GetIngameText((sound != 0) ? ((sound == 1) ? "option_sound_low" : "option_sound_mute") : "option_sound_height");
    }

    public void ClickLanguage()
    {
        SPManager.Instance.Open("PopupLanguage", null, "fadein");
    }

    private IEnumerator CheckState()
    {
        // The first refresh waits for the end of the first frame. After that the loop polls every
        // 0.3 s until the coroutine is stopped.
        yield return new WaitForEndOfFrame();
        while (true)
        {
            m_TextCurLan.text = StringUtil.GetIngameText("option_language_" + GameMain.Instance.m_Language);
            // The bound check keeps the index in range. With 16 icons, language value 15 passes
            // (16 <= 16), while value 16 leaves the image without a sprite.
            Sprite icon = (((int)(GameMain.Instance.m_Language + 1) <= m_CountryIcon.Length) ? m_CountryIcon[(int)GameMain.Instance.m_Language] : null);
            m_ImageCountry.sprite = icon;
            UpdateGraphic(GameManager.Instance.m_Quality == Quality.High ? 0 : (GameManager.Instance.m_Quality == Quality.Medium ? 1 : 2));
            UpdateSound(GameManager.Instance.Sound);
            m_FacebookLoginButton.SetActive((GameManager.Instance.m_FacebookLogin == 0));
            yield return new WaitForSeconds(0.3f);
        }
    }

    public void ClickFacebookLogin()
    {
        GameMain.Instance.FacebookLogin();
    }

    public void ClickHelp()
    {
        SPManager.Instance.Open("SceneHelp", new SceneHelpData(true, -1, 0, 0, string.Empty), string.Empty);
    }

    private void UpdateLanguageList()
    {
        // GetComponentsInChildren includes the root itself, hence the skip. Destroy takes effect
        // at the end of the current frame.
        foreach (Transform child in m_ListRoot.GetComponentsInChildren<Transform>())
        {
            if (child != m_ListRoot)
            {
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }
        Language[] languages = new Language[]
        {
            Language.kr,
            Language.en,
            Language.de,
            Language.es,
            Language.fr,
            Language.pt,
            Language.ru,
            Language.tr,
            Language.jp,
            Language.it,
            Language.zhcn,
            Language.zhtw,
            Language.th,
            Language.ar,
            Language.vn,
            Language.ia
        };
        for (int j = 0; j < languages.Length; j++)
        {
            GameObject slotObject = UnityEngine.Object.Instantiate<GameObject>(m_PrefabLanguageSlot);
            UIOptionLanguageSlot component = slotObject.GetComponent<UIOptionLanguageSlot>();
            if (component != null)
            {
                component.transform.SetParent(m_ListRoot);
                // Scale is reset because SetParent keeps the world transform by default, which can
                // leave the slot scaled by its parent.
                component.transform.localScale = new Vector3(1f, 1f, 1f);
                component.Init(languages[j]);
                if (languages[j] == Language.vn)
                {
                    // The vn slot's label switches to m_ThFont; every other slot keeps the
                    // prefab's font.
                    component.m_TextCountry.font = GameMain.Instance.m_ThFont;
                }
                // Copied into a local so each listener captures its own language. Capturing j
                // would make every button read j after the loop ends, one past the last index.
                Language para = languages[j];
                component.m_Button.onClick.AddListener(delegate
                {
                    ClickLanguage(para);
                });
            }
        }
    }

    private void UpdateCountryList()
    {
        foreach (Transform child in m_CountryListRoot.GetComponentsInChildren<Transform>())
        {
            if (child != m_CountryListRoot)
            {
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }
        // Collects the localized names of every country except the UNIVERSE entry, sorted in the
        // current culture's order.
        List<string> names = new List<string>();
        foreach (KeyValuePair<int, Country> entry in TableManager.Instance.m_Country)
        {
            if (entry.Value.code != "UNIVERSE")
            {
                names.Add(StringUtil.GetIngameText(entry.Value.lan));
            }
        }
        names.Sort();
        // Country id 1 goes at the top, ahead of the sorted names.
        CreateCountrySlot(StringUtil.GetIngameText(TableManager.Instance.GetCountry(1).lan));
        for (int j = 0; j < names.Count; j++)
        {
            CreateCountrySlot(names[j]);
        }
    }

    private void CreateCountrySlot(string lan)
    {
        // The country is looked up again by its localized name, so the slot is built from whatever
        // entry GetCountryLan returns for that text.
        Country countryLan = TableManager.Instance.GetCountryLan(lan);
        GameObject slotObject = UnityEngine.Object.Instantiate<GameObject>(m_PrefabCountrySlot);
        UIOptionCountrySlot component = slotObject.GetComponent<UIOptionCountrySlot>();
        if (component != null)
        {
            component.transform.SetParent(m_CountryListRoot);
            component.transform.localScale = new Vector3(1f, 1f, 1f);
            component.Load(countryLan.id, countryLan.code, countryLan.lan);
            // Local copy so the listener keeps this slot's id.
            int param = countryLan.id;
            component.m_Button.onClick.AddListener(delegate
            {
                ClickCountry(param);
            });
        }
    }

    public void ClickCountry(int code)
    {
        StartCoroutine(UpdateCountry(code));
    }

    private IEnumerator UpdateCountry(int code)
    {
        // Nothing is sent when the chosen code is already current, but the sub-popup still closes.
        if (GameManager.Instance.m_CountryCode != code)
        {
            NetworkWait.Open(true, true, -1);
            // When offline, a login is tried first. If that fails, an error popup appears and the
            // coroutine stops with sub-popup 3 left open.
            if (!GameManager.Instance.IsOnline())
            {
                yield return StartCoroutine(GameManager.Instance.LoginServer());
                if (!GameManager.Instance.IsOnline())
                {
                    NetworkWait.Close();
                    SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title", "notice_connect_fail_server", 0, null), "fadein");
                    yield break;
                }
            }
            else
            {
                NetworkWait.Close();
            }
            // The label and stored code change right after the send, without waiting for a server
            // reply.
            Protocol.WriteStream stream = GameManager.Instance.CreateStream("update_country");
            stream.Write("countrycode", code);
            GameManager.Instance.Send(stream);
            m_TextCountry.text = StringUtil.GetIngameText(TableManager.Instance.GetCountry(code).lan);
            GameManager.Instance.m_CountryCode = code;
        }
        ClickCloseSubPopup(3);
    }

    public void ClickLanguage(Language lan)
    {
        StartCoroutine(UpdateLanguage(lan));
    }

    /// <summary>
    /// Mirrors UpdateCountry, sending the language as its enum name and then applying it through
    /// ChangeLanguage. CheckState picks up the new label within 0.3 s.
    /// </summary>
    private IEnumerator UpdateLanguage(Language lan)
    {
        if (GameMain.Instance.m_Language != lan)
        {
            NetworkWait.Open(true, true, -1);
            if (!GameManager.Instance.IsOnline())
            {
                yield return StartCoroutine(GameManager.Instance.LoginServer());
                if (!GameManager.Instance.IsOnline())
                {
                    NetworkWait.Close();
                    SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title", "notice_connect_fail_server", 0, null), "fadein");
                    yield break;
                }
            }
            else
            {
                NetworkWait.Close();
            }
            Protocol.WriteStream stream = GameManager.Instance.CreateStream("update_language");
            stream.Write("language", lan.ToString());
            GameManager.Instance.Send(stream);
            GameMain.Instance.ChangeLanguage(lan);
        }
        ClickCloseSubPopup(2);
    }

    public void ClickReset()
    {
        // Asks with a RESET-type question; only a confirm runs Reset.
        SPManager.Instance.Open("PopupQuestion", new PopupQuestionData(PopupType.RESET, "lobby_mode_popup_title", string.Empty, null, delegate
        {
            Reset();
        }
        , null), "fadein");
    }

    public void Reset()
    {
        StartCoroutine(ResetCoroutine());
    }

    private IEnumerator ResetCoroutine()
    {
        // After the overlay and a half-second wait, this logs out of Facebook if linked and
        // disconnects. It then sets robot 10 in GameManager and the lobby display, signs in a
        // guest account and returns to the lobby.
        NetworkWait.Open(true, false, -1);
        yield return new WaitForSeconds(0.5f);
        if (GameManager.Instance.m_FacebookLogin == 1)
        {
            GameMain.Instance.FacebookLogout();
        }
        GameManager.Instance.Disconnect();
        GameManager.Instance.SelectBot = 10;
        GameMain.Instance.SetActiveLobbyRobot(10);
        GameMain.Instance.m_SceneMain.RobotInfo(10, GameManager.Instance.m_SelectMode);
        yield return GameMain.Instance.LoginGuestAccount();
        yield return StartCoroutine(GameMain.Instance.GoLobby(false));
    }

    public void ClickAdTest()
    {
        GameMain.Instance.AdTest();
    }

    public void ClickPurchaseRestore()
    {
        SPManager.Instance.Open("PopupQuestion", new PopupQuestionData("text_restore_purchase_question", delegate
        {
            PurchaseRestore();
        }
        , null), "fadein");
    }

    public void PurchaseRestore()
    {
        NetworkWait.Open(false, true, -1);
        // The callback ignores success and re-checks purchases either way. The banner shows only
        // while the noads asset is 0, and the overlay closes at the end.
        GameMain.Instance.m_InAppPurchaser.RestorePurchase(delegate (bool success)
        {
            GameMain.Instance.CheckInAPPPurchase();
            if (GameManager.Instance.m_MyAssetData.GetInt(AssetType.noads) == 0)
            {
                GameMain.Instance.ShowBannerAds();
            }
            else
            {
                GameMain.Instance.HideBannerAds();
            }
            NetworkWait.Close();
        });
    }

    public void ClickSupport()
    {
        OpenSupport();
    }

    public void PressSupport()
    {
    }

    /// <summary>
    /// Opens the support page in the external browser. User code, nickname, device identifier, OS
    /// name, a fixed OS-type value and game version go in as URL-escaped query parameters.
    /// </summary>
    private void OpenSupport()
    {
        string osType = "aos";
        string deviceUniqueIdentifier = SystemInfo.deviceUniqueIdentifier;
        string userCode = GameManager.Instance.UserCode;
        string operatingSystem = SystemInfo.operatingSystem;
        string version = GameMain.Instance.Version;
        string nickname = GameManager.Instance.m_MyAssetData.GetString(AssetType.nickname);
        string url = "http://support.example/help/consult?gameCode=warbotio&consultCn=" + WWW.EscapeURL(userCode) + "&consultUserPinId=" + WWW.EscapeURL(nickname) + "&device=" + WWW.EscapeURL(deviceUniqueIdentifier) + "&osType=" + WWW.EscapeURL(osType) + "&osVersion=" + WWW.EscapeURL(operatingSystem) + "&gameVersion=" + WWW.EscapeURL(version);
        Application.OpenURL(url);
    }

    public void SliderValueChange()
    {
        float sensitive = PlayManager.Instance.SlideSnap(m_MouseSlider.value);
        m_MouseSlider.value = sensitive;
        PlayManager.Instance.m_PlayerControl.OptionSensitive = (int)sensitive;
        m_TextSensitive.text = (int)sensitive + "%";
    }
}
