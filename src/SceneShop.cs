/*
 * Two kinds of shop slot. UIShopFreeSlot offers a timed free point charge: RunTimer polls the
 * FreeCharge_Video time in GameManager.m_DailyTimes and enables the button once that time has
 * passed. ClickCharge then sends a free_charge_request, renews the time and disables the button
 * again. UIShopSlot fills a purchasable item from its GameData.Inapp row and, after confirmation
 * in PopupBuyItem, buys it through GameMain by id.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UIShopFreeSlot : MonoBehaviour {
    public Text m_TextName;
    public Text m_TextPoint;
    public Text m_TextTimer;
    public Button m_ButtonCharge;

    SchaduleType m_SchaduleType;
    int m_State = 1; //1:cantcharge 2: can charge
    int m_Index = -1;
    public void Load(int index) {
        m_Index = index;
        m_TextName.text = StringUtil.GetIngameText("text_video_freecharge");
        // Only one amount exists, so index must be 0: it shows "50P", and any other index throws.
        int[] freepoint = new int[]{ 50 };
        m_TextPoint.text = freepoint[index] + "P";
        m_SchaduleType = SchaduleType.FreeCharge_Video;
        // Applies the starting state 1, so the button stays disabled until RunTimer finds the time
        // has passed.
        SetState(m_State);
        StartCoroutine(RunTimer(m_SchaduleType));
    }

    void SetState(int state) {
        if(state == 1) {
            m_TextTimer.gameObject.SetActive(true);
            m_ButtonCharge.interactable = false;            
        }
        else {
            m_TextTimer.gameObject.SetActive(false);
            m_ButtonCharge.interactable = true;
        }
        m_State = state;
    }

    public IEnumerator RunTimer(SchaduleType type) {
        while(true) {
            // Checked every 0.1 s. The slot never goes back to state 1 here, only through
            // WaitCharge.
            if(System.DateTime.Now > GameManager.Instance.m_DailyTimes[(int)type]) {
                SetState(2);
            }
            yield return new WaitForSeconds(0.1f);
        }
    }

    public void ClickCharge() {
        StartCoroutine(WaitCharge(m_Index));
    }
    IEnumerator WaitCharge(int index) {
        NetworkWait.Open(true, true, -1);
        // The wait indicator stays up a full second before the login check.
        yield return new WaitForSeconds(1f);
        
        if(GameManager.Instance.IsOnline() == false) {
            yield return StartCoroutine(GameManager.Instance.LoginServer());
            if(!GameManager.Instance.IsOnline()) {
                NetworkWait.Close();
                SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title", "notice_connect_fail_server", 0), "fadein");
                yield break;
            }
        }

        Protocol.WriteStream stream = GameManager.Instance.CreateStream("free_charge_request");
        // The slot index is sent as the charge type.
        stream.Write("type", (int)index);
        GameManager.Instance.Send(stream);

        // The schedule time is renewed and the button disabled right after sending, without
        // waiting for a reply.
        GameManager.Instance.UpdateDailyTime(m_SchaduleType);
        SetState(1);
    }
}

public class UIShopSlot : MonoBehaviour {
    public Text m_TextName;
    public Text m_TextMainDesc;
    public Text m_TextExtraDesc;
    public Text m_TextPrice;
    public Text m_TextSalePrice;
    public Text m_TextHaveBoost;
    public Image m_ImageIcon;
    public GameObject m_Bonus;
    public GameObject[] m_Sale;
    public GameObject[] m_Normal;
    int m_Index = -1;

    public void Init(GameData.Inapp data) {
        m_Index = data.id;
        for(int i=0; i<m_Sale.Length; ++i) {
            m_Sale[i].SetActive(data.sale == 1 ? true : false);
        }
        for(int i=0; i<m_Normal.Length; ++i) {
            m_Normal[i].SetActive(data.sale == 1 ? false : true);
        }

        m_TextName.text = StringUtil.GetIngameText("item_name_"+data.id);
        // Shop type 3 is the gold boost. Its description uses item01value, and the slot shows how
        // many boosts the player holds.
        if(data.shoptype == 3) {
            m_TextMainDesc.text = StringUtil.ToStringCostIngameText("shop_goldboost_desc", data.item01value);
            m_TextHaveBoost.text = GameManager.Instance.m_MyAssetData.GetInt(AssetType.goldboost).ToString();
        }
        else {
            // An empty maindesc falls back to the item_main_desc_ text for the item id.
            m_TextMainDesc.text = data.maindesc != string.Empty ? data.maindesc : StringUtil.GetIngameText("item_main_desc_"+data.id);
        }
        if(data.extradesc01 != string.Empty) {
            if(m_Bonus != null) {
                m_Bonus.SetActive(true);
            }
            // For example, extradesc01 "20%" and extradesc02 "bonus" give "+20%(bonus)". m_Bonus
            // may be left unassigned, hence the null checks.
            m_TextExtraDesc.text = "+" + data.extradesc01 + "(" + data.extradesc02 + ")";
        }
        else if(m_Bonus != null) {
            m_Bonus.SetActive(false);
        }
        m_ImageIcon.sprite = data.sprite_icon;
        // Prices are set only once the purchaser is initialised. Sale items write to the sale
        // price text, and others to the normal one.
        if (GameMain.Instance.m_InAppPurchaser.IsInitialized()) {
            string p = data.sku; 
            if(data.sale == 1) {
                m_TextSalePrice.text = GameMain.Instance.m_InAppPurchaser.GetLocalizedPriceText(p);
            }
            else {
                m_TextPrice.text = GameMain.Instance.m_InAppPurchaser.GetLocalizedPriceText(p);
            }
        }
    }
    public void ClickCharge() {
        // The purchase runs only if the popup invokes this callback.
        SPManager.Instance.Open("PopupBuyItem", new PopupBuyItemData(m_Index, delegate(){
            Charge();
        }), "fadein");
    }
    void Charge() {
        GameMain.Instance.BuyShopItem(m_Index);
    }
}
