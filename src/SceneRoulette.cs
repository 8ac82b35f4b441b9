/*
 * Runs a reward wheel with a free variant and an in-app variant, each with its own reward texts
 * and best-reward marker. A spin starts only when StartRoulette is called, either from the
 * SceneRouletteData handed to OnSet or through that public method. The buttons here only send a
 * roulette_request. m_State gates input: START and REWARD_WAIT block the start, charge and close
 * buttons until the final Refresh in TakeReward sets a POSIBLE_ state again. The CheckState
 * coroutine keeps the ticket counts current and switches back to the free wheel when a free ticket
 * appears.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// Carries a spin to start on opening: the reward slot, the points to add, whether closing should
/// offer an ad spin, and which wheel to use.
/// </summary>
public class SceneRouletteData {
    public bool _start;
    public int _rewardindex;
    public int _chargevalue;
    public bool _rewardcharge;
    public bool _inapp;

    public SceneRouletteData(bool start, int rewardindex, int chargevalue, bool rewardcharge, bool inapp) {
        this._start = start;
        this._rewardindex = rewardindex;
        this._chargevalue = chargevalue;
        this._rewardcharge = rewardcharge;
        this._inapp = inapp;
    }
}

public class SceneRoulette : SPController {
    enum State {
        WAIT,
        POSIBLE_FREE,
        POSIBLE_INAPP,
        START,
        REWARD_WAIT
    }
    public GameObject m_Ready;

    public GameObject m_InappReady;
    
    public GameObject m_InappRoulette;
    public GameObject m_NormalRoulette;

    public GameObject m_InappMark;
    public GameObject m_InappTicketSpinText;

    public GameObject[] m_Select;
    public GameObject[] m_InappSelect;
    public GameObject[] m_NormalBest;
    public GameObject[] m_InappBest;

    public GameObject[] m_Ticket; //free, inapp

    public Transform m_Pan;
    public Text[] m_TextReward;
    public Text[] m_TextInappReward;

    public Text m_TextInappPrice;

    public Text m_TextTicket;
    public Text m_TextInappTicket;
    float m_Timer = 0f;
    State m_State = State.WAIT;

    int m_RandomAngle = 0;
    int m_RewardIndex = 0;
    int m_ChargeValue = 0;
    bool m_RewardCharge = false;

    SceneRouletteData m_SceneData = null;

    public RoulettePoint[] m_RoulettePoint;
    public Transform m_BasePoint;
    public Transform m_EndPoint;

    bool m_Inapp = false;


    public override void OnSet(object data) {
        m_SceneData = (SceneRouletteData)data;
    }

	public override void OnEnable() {
		base.OnEnable();
		GameMain.Instance.HideBannerAds();
		
		SPManager.Instance.AddBackButtonEvent(this.SceneName, delegate() {
			ClickClose();
		});
		
        // With start data the wheel spins at once. Otherwise the free wheel shows while free
        // tickets remain, and the in-app wheel shows when none do.
        if (m_SceneData != null && m_SceneData._start == true) {
            Refresh(m_SceneData._inapp);
            StartRoulette(m_SceneData._rewardindex, m_SceneData._chargevalue, m_SceneData._rewardcharge, m_SceneData._inapp);
        }
        else {
            Refresh(GameManager.Instance.RemainTicket() > 0 ? false : true);
        }
        // Screens at least twice as wide as tall, such as 2160x1080, get the wheel at 80% scale.
        m_Pan.localScale = (float)Screen.width / (float)Screen.height >= 2f ? new Vector3(0.8f, 0.8f, 0.8f) : new Vector3(1f, 1f, 1f);
        // Set here and cleared in OnDisable, so the flag is true only while this scene is enabled.
        GameManager.Instance.m_RouletteScene = true;
        StartCoroutine(CheckState());
    }

    public override void OnDisable() {
        base.OnDisable();
        GameManager.Instance.m_RouletteScene = false;
    }
    /// <summary>
    /// Returns the table key with the largest reward. Type 0 considers entries whose arrayindex is
    /// below 100, and type 1 considers those at 100 or above. The first matching entry always seeds
    /// the pick, ties keep the earlier entry, and 0 is returned when nothing matches.
    /// </summary>
    int BestIndex(int type) { //0 normal, 1 inapp
        int besttemp = 0;
        int bestindex = 0;
        foreach(var item in TableManager.Instance.m_Roulette) {
            if(type == 0 && item.Value.arrayindex >= 100) continue;
            if(type == 1 && item.Value.arrayindex < 100) continue;
            if(besttemp == 0 || besttemp < item.Value.reward) {
                bestindex = item.Key;
                besttemp = item.Value.reward;
            }
        }
        return bestindex;
    }

    void Refresh(bool inapp) {
        int bestindex = BestIndex(inapp ? 1 : 0);

        // Entering a POSIBLE_ state is what re-enables the buttons after a spin.
        m_State = inapp ? State.POSIBLE_INAPP : State.POSIBLE_FREE;
        if(inapp) {
            m_NormalRoulette.SetActive(false);
            m_InappRoulette.SetActive(true);
            for(int i=0; i<m_TextInappReward.Length; ++i) {
                // In-app reward rows use table ids 100 and up, so text slot i reads id i + 100.
                GameData.Roulette data = TableManager.Instance.GetRoulette(i + 100);
                if(data != null) {
                    m_TextInappReward[i].text = data.reward.ToString();
                }
            }
            for(int i=0; i<m_InappBest.Length; ++i) {
                // The best key is offset by 100 to line up with the in-app slot index.
                m_InappBest[i].SetActive(bestindex - 100 == i ? true : false); 
            }

            int ticket = GameManager.Instance.m_MyAssetData.GetInt(AssetType.inapp_roulette_ticket);
            // A held in-app ticket shows the spin text in place of the price.
            m_InappTicketSpinText.SetActive(ticket > 0 ? true : false);
            m_TextInappPrice.gameObject.SetActive(ticket > 0 ? false : true);
            // In-app item 5 is also what InappRoulette buys when no in-app ticket is held.
            GameData.Inapp data0 = TableManager.Instance.GetInapp(5);
                     
            
            // Without an initialised purchaser, the price falls back to the table's USD cost: a
            // costusd of 2 shows "2 $".
            if (GameMain.Instance.m_InAppPurchaser.IsInitialized()) {
                string p = data0.sku; 
                m_TextInappPrice.text = GameMain.Instance.m_InAppPurchaser.GetLocalizedPriceText(p);
            }
            else {
                m_TextInappPrice.text = data0.costusd + " $";
            }
        }
        else {
            m_InappRoulette.SetActive(false);
            m_NormalRoulette.SetActive(true);
            for(int i=0; i<m_TextReward.Length; ++i) {
                GameData.Roulette data = TableManager.Instance.GetRoulette(i);
                if(data != null) {
                    m_TextReward[i].text = data.reward.ToString();
                }
            }
            for(int i=0; i<m_NormalBest.Length; ++i) {
                m_NormalBest[i].SetActive(bestindex == i ? true : false); 
            }
        }
        // Both highlight sets are cleared whichever wheel is shown, so no earlier result stays
        // marked.
        for(int i=0; i<m_Select.Length; ++i) {
            m_Select[i].SetActive(false);
        }
        for(int i=0; i<m_InappSelect.Length; ++i) {
            m_InappSelect[i].SetActive(false);
        }
    }
    /// <summary>
    /// Activates the first count reward markers and hides the rest. Each active marker starts up to
    /// 0.5 units off m_BasePoint on x and y and is initialised toward m_EndPoint.
    /// </summary>
    void CreateRoulettePoint(int count) {
        for(int i=0; i<m_RoulettePoint.Length; ++i) {
            m_RoulettePoint[i].gameObject.SetActive(i < count ? true : false);
            if(i < count) {
                Vector3 randompos = m_BasePoint.position;
                randompos.x += Random.Range(-0.5f,0.5f);
                randompos.y += Random.Range(-0.5f,0.5f);
                m_RoulettePoint[i].Init(randompos, m_EndPoint.position);
            }
        }
    }

    public void ClickClose() {
        // Closing is ignored while the wheel turns or the reward is being shown.
        if(m_State == State.START || m_State == State.REWARD_WAIT) return;
        if(m_RewardCharge) {
            // Cleared before the popup, so the offer appears once until a later spin sets it
            // again.
            m_RewardCharge = false;
            SPManager.Instance.Open("PopupQuestion", new PopupQuestionData(PopupType.ADSROULETTE, "lobby_mode_popup_title", "popup_roulette_ad_msg", null, delegate() {
                RewardCharge();
            },
            delegate() {
                RewardChargeClose();
            }), "fadein");
        }
        else {
            Close();
        }
    }
    void RewardCharge() {
        // Accepting the ad offer switches to the free wheel and requests an ad spin after the
        // video.
        Refresh(false);
        StartConfirm(true, false);
    }
    void RewardChargeClose() {
        Close();
    }
    void Close() {
        SPManager.Instance.Close(this.SceneName);
        SPManager.Instance.Open("Main", null, string.Empty);
    }

    public void ClickChargeStart() {
        if(m_State == State.START || m_State == State.REWARD_WAIT) return;
		InappRoulette();
    }
    public void InappRoulette() {
        // With an in-app ticket the request goes out at once. Without one, in-app item 5 is bought
        // instead.
        if(GameManager.Instance.m_MyAssetData.GetInt(AssetType.inapp_roulette_ticket) > 0) {
            StartConfirm(false, true);
        }
        else {
            GameMain.Instance.BuyShopItem(5);
        }
    }

    public void ClickFacebookLogin() {
        GameMain.Instance.FacebookLogin();
    }
    public void ClickStart() {
        if(m_State == State.START || m_State == State.REWARD_WAIT) return;

        StartConfirm(false, false);
    }

    void StartConfirm(bool ads, bool inapp) {
        NetworkWait.Open(false, true, -1);
        // Both paths open the wait indicator, and the ad path opens it again inside
        // ShowRewaredVideoAds.
        if(!ads) {
            StartCoroutine(SendRouletteRequest(false, inapp));
        }
        else {
            StartCoroutine(ShowRewaredVideoAds());
        }
    }

    IEnumerator ShowRewaredVideoAds() {
        NetworkWait.Open(false, true, -1);
        yield return StartCoroutine(GameMain.Instance.ShowRewardedVideoAds(true));
        // The request is sent 0.1 s after the video coroutine finishes.
        yield return new WaitForSeconds(0.1f);
        yield return StartCoroutine(SendRouletteRequest(true, false));
    }

    IEnumerator SendRouletteRequest(bool ads, bool inapp) {
        // When offline, one login is tried. If it fails, the wait indicator closes and a
        // connection-failure popup shows.
        if(GameManager.Instance.IsOnline() == false) {
            yield return StartCoroutine(GameManager.Instance.LoginServer());
            if(!GameManager.Instance.IsOnline()) {
                NetworkWait.Close();
                SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title", "notice_connect_fail_server", 0), "fadein");
                yield break;
            }
        }

        Protocol.WriteStream stream = GameManager.Instance.CreateStream("roulette_request");
        stream.Write("ads_roulette", ads);//ads 룰렛
        stream.Write("inapp", inapp); //인앱
        GameManager.Instance.Send(stream);
        yield break;
    }

    int RandomAngle(int rewardindex) {
        // Eight slots sit 45 degrees apart, and the angle is picked within 22 degrees either side
        // of the slot's centre. The +1 makes the upper bound reachable, because integer
        // Random.Range excludes its max. For example, slot 2 gives 68 to 112 degrees. rewardindex
        // must be 0 to 7, or the array lookup throws.
        int[] index = new int[]{ 0, 45, 90, 135, 180, 225, 270, 315 };
        int randomangle = Random.Range(index[rewardindex]-22, index[rewardindex]+22+1);
        return randomangle;
    }

    public void StartRoulette(int rewardindex, int chargevalue, bool rewardcharge, bool inapp) {
        m_Inapp = inapp;
        m_Timer = 0f;
        m_State = State.START;
        // Highlights from a previous result are hidden before the new spin.
        for(int i=0; i<m_Select.Length; ++i) {
            m_Select[i].SetActive(false);
        }
        for(int i=0; i<m_InappSelect.Length; ++i) {
            m_InappSelect[i].SetActive(false);
        }
        m_RewardIndex = rewardindex;
        m_RandomAngle = RandomAngle(rewardindex);
        m_ChargeValue = chargevalue;
        m_RewardCharge = rewardcharge;

        // Hides the ticket marker of the wheel in use, and TakeReward shows it again.
        if(inapp) {
            m_InappMark.SetActive(false);
            m_Ticket[1].SetActive(false);
        }
        else {
            m_Ticket[0].SetActive(false);
        }

        SoundManager.Instance.Play("snd_roulette_rotate", 1f, false, true); 
    }
    void Update() {
        if(m_State == State.START) {
            m_Timer += Time.deltaTime;
            // After 5 seconds the timer is clamped, so this same frame still draws the exact final
            // angle before the reward starts.
            if(m_Timer > 5) {
                m_Timer = 5;
                m_State = State.REWARD_WAIT;
                if(!m_Inapp) {
                    m_Select[m_RewardIndex].SetActive(true);
                }
                else {
                    m_InappSelect[m_RewardIndex].SetActive(true);
                }
                StartCoroutine(TakeReward());
            }
            float w = 700f;
            float t = m_Timer;
            float d = 5f;

            // The wheel slows linearly from w = 700 degrees per second to 0 over d = 5 seconds. t1
            // = 3500 - 1750 = 1750 is the total turn, subtracted so value runs from -1750 at t = 0
            // to exactly 0 at t = 5. This leaves the wheel resting at m_RandomAngle, inside the
            // reward's slot.
            float t1 = (w*5f) - (w/5f)*(5*5)*0.5f;
            float value = (w*t) - (w/d)*t*t*0.5f - t1;

            if(!m_Inapp) {
                m_Ready.transform.localRotation = Quaternion.Euler(0f, 0f, value + m_RandomAngle);
            }
            else {
                m_InappReady.transform.localRotation = Quaternion.Euler(0f, 0f, value + m_RandomAngle);
            }
        }
    }

    IEnumerator TakeReward() {
        // The won points are added to the local point balance straight away, before the effects
        // play.
        GameManager.Instance.m_MyAssetData.AddInt(AssetType.point, m_ChargeValue);
        string msg = StringUtil.ToStringValueIngameText("notice_get_reward", m_ChargeValue);
        GameMain.Instance.OpenNotice(msg, 0, false, 1f);
        // Five markers fly out, the coin sound plays 0.5 s later, and after 1.25 s more the ticket
        // display is restored.
        CreateRoulettePoint(5);
        yield return new WaitForSeconds(0.5f);
        SoundManager.Instance.Play("snd_lobby_take_gold", 1f, false, true); 
        yield return new WaitForSeconds(1.25f);
        int inapp_ticket = GameManager.Instance.m_MyAssetData.GetInt(AssetType.inapp_roulette_ticket);
         
        m_InappTicketSpinText.SetActive(inapp_ticket > 0 ? true : false);
        m_TextInappPrice.gameObject.SetActive(inapp_ticket > 0 ? false : true);
        if(m_Inapp) {
            m_InappMark.SetActive(true);
            m_Ticket[1].SetActive(true);
        }
        else {
            m_Ticket[0].SetActive(true);
        }
        int free_ticket = GameManager.Instance.RemainTicket();
        // This Refresh ends REWARD_WAIT, so the buttons respond again about 1.75 s after the wheel
        // stops.
        Refresh(free_ticket > 0 ? false : true);
    }

	public IEnumerator CheckState() {
        yield return new WaitForEndOfFrame();
        while(true) {
            int free_ticket = GameManager.Instance.RemainTicket();
            m_TextTicket.text = free_ticket.ToString();
            m_TextInappTicket.text = GameManager.Instance.m_MyAssetData.GetInt(AssetType.inapp_roulette_ticket).ToString();
            // Only the in-app state switches to the free wheel, so a spin or a reward in progress
            // is left alone.
            if(m_State == State.POSIBLE_INAPP && free_ticket > 0) {
                Refresh(false);
            }
			// Counts and the wheel choice are rechecked every 0.3 s.
			yield return new WaitForSeconds(0.3f);
		}
	}

    public void ClickShop() {
        SPManager.Instance.Open("PopupShop", null, "fadein");
    }
}
