/*
 * One character slot in a selection list. Load fills its sprites and price, and ClickSelect
 * records the slot as GameManager.Instance.SelectBot. A coroutine started on each enable keeps the
 * normal and pushed button objects matched to that selection.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UICharacterSlot : MonoBehaviour
{
    public Image m_ImageCharacter;
    public Image m_ImageWeapon;
    public Image[] m_ImageGemGauge;
    public Sprite[] m_SpriteCharacters;
    public Sprite m_SpriteBoss;
    public Sprite[] m_SpriteWeapons;
    public Text m_TextPrice;
    public CanvasGroup m_CanvasGroup;
    public GameObject m_ButtonSelectNormal;
    public GameObject m_ButtonSelectPush;
    public GameObject[] m_FullGem;
    public GameObject m_GemMaster;
    private SceneMain m_SceneMain;
    private int m_CharacterId;

    public int CharacterId()
    {
        return m_CharacterId;
    }

    public void Load(SceneMain root, int characterid, WeaponType weapontype, int price)
    {
        m_SceneMain = root;
        m_CharacterId = characterid;
        // Ids of 100 and up use the boss sprite and weapon sprite 0. Others index both arrays by
        // the last digit, so id 23 uses entry 3.
        m_ImageCharacter.sprite = characterid >= 100 ? m_SpriteBoss : m_SpriteCharacters[characterid % 10];
        m_ImageWeapon.sprite = characterid >= 100 ? m_SpriteWeapons[0] : m_SpriteWeapons[characterid % 10];
        m_TextPrice.text = StringUtil.ToStringCostType(price);
        
        if (characterid < 100)
        {   
            UpgradeState(characterid % 10);
        }
    }

    public void UpgradeState(int type)
    {
    }

    void OnEnable()
    {
        StartCoroutine(CheckSelect());
    }

    public void ClickSelect()
    {     
        GameManager.Instance.SelectBot = m_CharacterId;
        // Any id of 100 or more maps to lobby robot 5, and other ids map to their last digit.
        GameMain.Instance.SetActiveLobbyRobot(m_CharacterId >= 100 ? 5 : m_CharacterId % 10);
    }

    IEnumerator CheckSelect()
    {
        while (true)
        {
            // Polls every 0.3 seconds, but changes nothing until Load has set m_SceneMain.
            if (m_SceneMain != null)
            {
                m_ButtonSelectNormal.SetActive(GameManager.Instance.SelectBot == m_CharacterId ? false : true);
                m_ButtonSelectPush.SetActive(GameManager.Instance.SelectBot == m_CharacterId ? true : false);
            }

            yield return new WaitForSeconds(0.3f);
        }
    }
}
