/*
 * Drives the in-game HUD: timers and gauges for each game mode, attack and defense parts bars, the
 * ranking list, upgrade slot animations, special item display, combos, kills and the mega mode
 * gauge. Other code pushes state in through the public setters and coroutines. Update and
 * LateUpdate then animate that state every frame: last-man-standing phases, survival gold
 * progress, the bonus text on the upgrade tab, the low-HP pulse and the mega gauge. OnEnable
 * resets the display through Init and re-applies the stored mega state. OnDisable clears the mega
 * state and hides the transient widgets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scene controller for the HUD. Fields with a public m_ prefix are scene references assigned in
/// the inspector. The private fields hold per-frame animation state.
/// </summary>
public class SceneIngame : SPController
{
    public GameObject[] m_GameMode;
    public FadeCanvas m_SurvivalMission;
    public GameObject[] m_StartPopup;
    public GameObject[] m_PartsAtk;
    public GameObject[] m_PartsDef;
    public GameObject m_MaxAtk;
    public GameObject m_MaxDef;
    public GameObject m_SpecialItem;
    public GameObject m_Flag;
    public GameObject m_GetUpgrade;
    public RectTransform m_GetUpgradeOffset;
    public DisplayNotice m_DisplayNotice;
    public GameObject m_Reload;
    public GameObject m_Gold;
    public GameObject m_Ranking;
    public GameObject m_Upgrade;
    public GameObject m_SpecialItemRemainTime;
    public GameObject m_RankingSlotPrefab;
    public GameObject m_MyRankingSlotPrefab;
    public GameObject m_LastmanStandingWarning;
    public CanvasGroup m_LastmanStandingWarningCanvas;
    public GameObject[] m_UpgradeEffect;
    public GameObject m_Help;
    public GameObject m_MouseLock;
    public GameObject m_MouseLockOn;
    public GameObject m_MouseLockOff;
    public GameObject m_SkillButton;
    public GameObject m_HpLow;
    public GameObject[] m_FirstRelease;
    public GameObject m_Network;
    public Camera m_EffectCamera;

    public Text m_TextSpecialItemName;
    public Text m_TextUpgradeName;
    public Text m_TextLastmanStandingReward;
    public Text m_TextPlusAttack;
    public Text m_TextPlusDefense;
    public Text m_TextStatAtk;
    public Text m_TextStatDef;

    public Image m_ImageUpgradeIcon;
    public Image m_ImageWeapon;
    public Image m_SpecialItemGauge;
    public Image m_SpecialItemIcon;
    public Image m_ReloadGauge;
    public Image m_LastmanStandingWaitTimeGauge;
    public Image m_LastmanStandingMoveTimeGauge;
    public Image m_SurvivalRemainTimeGauge;
    public Transform m_RankRoot;
    public RectTransform m_RectRankingButton;

    /// <summary>
    /// Slots built for other players by the latest ranking rebuild. RefreshRankingValue searches it
    /// by id. The player's own slot is never added here.
    /// </summary>
    private List<UIRankingSlot> m_UIRankingSlot = new List<UIRankingSlot>();
    /// <summary>
    /// Ranking entries collected by UpdateRanking in order of rank. A call with rank 1 clears the
    /// list, and ResetRankingItems renders it.
    /// </summary>
    private List<Ranking> m_RankingList = new List<Ranking>();

    private bool m_InRanking;
    /// <summary>
    /// Seconds elapsed in the current last-man-standing phase. When the wait phase ends, the
    /// overshoot carries into the move phase.
    /// </summary>
    private float m_StateTimer;
    private float m_LastmanStandingWaitTime;
    private float m_LastmanStandingMoveTime;
    private float m_SurvivalRemainTime;

    /// <summary>
    /// Which info tab is open: 1 for upgrade, 0 for ranking. Update recomputes the bonus text only
    /// while it is 1.
    /// </summary>
    private int m_CurInfoTap = 0;

    private float m_AtkTimer = 0;
    private float m_DefTimer = 0;

    private int m_CurSurvivalGold = 0;

    /// <summary>
    /// Countdown that, once it drops below zero, switches the info panel back to the ranking tab.
    /// At 0 or below, no return is pending.
    /// </summary>
    private float m_TapTimer = 0;

    private UIMyRankingSlot m_UIMyRankingSlot;

    public Text m_TextLastmanStandingWaitTime;
    public Text m_TextLastmanStandingMoveTime;
    private int m_LastmanStandingWarningAnim = 0;
    private float m_LastmanStandingWarningAlpha = 1.0f;
    public SpriteNumber m_LastmanStandingWaitTimSprite;
    public SpriteNumber m_LastmanStandingMoveTimSprite;
    /// <summary>
    /// Whole seconds left in the wait phase as of the previous frame. Update uses it to spot the
    /// crossing below 5 seconds.
    /// </summary>
    private int m_PreSec = 0;

    private float m_SpecialItemHideTime = 0;
    
    public FadeCanvas m_SpecialItemFade;

    public GameObject[] m_AtkUpgradeSelect;
    public GameObject[] m_DefUpgradeSelect;
    public UIUpgradeSlot[] m_AtkUpgradeList;
    public UIUpgradeSlot[] m_DefUpgradeList;
    public SlotAnim[] m_SlotAnim;

    public CanvasGroup m_HpLowCanvas;
    private float m_HpLowTimer = 0;

    public GameObject[] m_Stick;

    public GameObject[] m_Combo;
    public GameObject m_KillInfo;
    public GameObject m_MedalRoot;
    public GameObject[] m_Medal;
    public Text m_TextKill;

    public RectTransform m_RectMegaGauge;
    public RectTransform m_RectMegaGaugeHandle;
    public RectTransform m_RectMegaGaugeGlow;
    private float m_MegaGaugeGlowTimer = 0;
    /// <summary>
    /// Mega parts count received from SetMegaMode. While no remaining time is active, the gauge
    /// eases toward it.
    /// </summary>
    private int m_MegaParts = 0;
    private float m_MegaRemainTimer = 0;
    private int m_MegaPartsCondition = 0;
    private float m_MegaActiveTime = 0;
    /// <summary>
    /// Parts value shown on screen. It chases m_MegaParts smoothly instead of jumping.
    /// </summary>
    private float m_DisplayMegaParts = 0;
    public GameObject m_MegaMode;
    public GameObject m_PartsMode;

    public Animator m_MegamodeAnimator;
    public Image m_MegaPartsGauge;
    public Image m_MegaRemainGauge;
    public Image m_ImageMegaGuage;
    /// <summary>
    /// Base gauge colour, captured in OnEnable. The active-mode blink lerps between it and white.
    /// </summary>
    private Color m_MegaGaugeColor;
    private float m_MegaGaugeColorBlendTimer = 0;
    private int m_MegaGuageColorBlendState;

    private void OnEnable()
    {
        // Init reads MegaActiveTime and MegaPartsCondition. It must run before any mega update,
        // because both values are divisors in UpdateMegaMode.
        Init();
        SetMegaMode(m_MegaParts, m_MegaRemainTimer);
        m_MegaGaugeColor = m_ImageMegaGuage.color;
        SoundManager.Instance.PlayBgm();
    }

    public override void OnFocus(bool isFocus)
    {
        base.OnFocus(isFocus);

        if (isFocus)
        {
            // Registers the back button under this scene's name so it opens the leave popup. The
            // handler is removed again when focus is lost.
            SPManager.Instance.AddBackButtonEvent(SceneName, () =>
            {
                OpenLeaveGame();
            });
        }
        else
        {
            SPManager.Instance.RemoveBackButtonEvent(SceneName);
        }
    }

    public void OpenLeaveGame()
    {
        SPManager.Instance.Open("PopupLeaveGame", null, "fadein");
    }

    private void OnDisable()
    {
        // Passing zeros puts mega mode in the off state and clears both stored values, so a later
        // OnEnable re-applies nothing.
        SetMegaMode(0, 0);
        m_SpecialItem.SetActive(false);
        m_Flag.SetActive(false);
        m_GetUpgrade.SetActive(false);
        m_Reload.SetActive(false);
        m_Gold.SetActive(false);
        SoundManager.Instance.StopBgm();
    }

    /// <summary>
    /// Moves value toward dest by at most dvalue and never overshoots. Example: value 0.2, step
    /// 0.05, dest 0.3 gives 0.25. Value 0.28 with the same step lands exactly on 0.3.
    /// </summary>
    private static float BlendValue(float value, float dvalue, float dest)
    {
        if (dest > value)
            return (value + dvalue) > dest ? dest : value + dvalue;
        else
            return (value - dvalue) < dest ? dest : value - dvalue;
    }

    /// <summary>
    /// Formats the remaining time of the scheduled entry. If the span's millisecond component is
    /// not positive, it returns the fixed zero string.
    /// </summary>
    private string GetTimer(SchaduleType type)
    {
        System.TimeSpan span = GameManager.Instance.LeftTime(type);

        if(span.Milliseconds > 0)
            return StringUtil.ToStringMinSecMilliSec(span);
        else
            return "00:00:00";
    }

    /// <summary>
    /// Ping-pongs the warning alpha between a1 and a2 at 2 units per second. With a1 0.4 and a2 1,
    /// each half-cycle spans 0.6 and takes 0.3 seconds. On reaching a bound, the value is clamped
    /// and the direction flips.
    /// </summary>
    void WarningAnimation(float a1, float a2)
    {
        if (m_LastmanStandingWarningAnim == 0)
        {
            m_LastmanStandingWarningAlpha -= Time.deltaTime / 0.5f;

            if (m_LastmanStandingWarningAlpha < a1)
            {
                m_LastmanStandingWarningAnim = 1;
                m_LastmanStandingWarningAlpha = a1;
            }
        }
        else
        {
            m_LastmanStandingWarningAlpha += Time.deltaTime / 0.5f;
            if (m_LastmanStandingWarningAlpha > a2)
            {
                m_LastmanStandingWarningAnim = 0;
                m_LastmanStandingWarningAlpha = a2;
            }
        }

        m_LastmanStandingWarningCanvas.alpha = m_LastmanStandingWarningAlpha;
    }

    private void Update()
    {
        if (GameManager.Instance.m_GameType == GameType._LASTMANSTANDING)
        {
            // Last man standing runs two phases in turn: a wait countdown, then a move countdown.
            // Each phase is active while its duration is positive, and the wait phase ends by
            // setting its duration to zero.
            if (m_LastmanStandingWaitTime > 0f)
            {
                m_StateTimer += Time.deltaTime;

                if (m_StateTimer >= m_LastmanStandingWaitTime)
                {
                    // Subtracting instead of zeroing keeps the frame overshoot. The move deadline
                    // below is then shortened by that same amount, so the sprite countdown and
                    // m_StateTimer stay in step.
                    m_StateTimer -= m_LastmanStandingWaitTime;
                    m_LastmanStandingWaitTime = 0;
                    m_LastmanStandingWarningCanvas.alpha = 1f;
                    m_LastmanStandingWarningAlpha = 1f;
                    m_LastmanStandingWarningAnim = 0;

                    m_LastmanStandingWarning.gameObject.SetActive(true);

                    GameManager.Instance.m_DailyTimes[(int)SchaduleType.LastManStandingMoveTime] =
                        System.DateTime.Now.AddSeconds(m_LastmanStandingMoveTime - m_StateTimer);

                    m_LastmanStandingWaitTimeGauge.fillAmount = 0;
                    m_LastmanStandingWaitTimSprite.ToSpriteTimeMinSecMilliSec(new System.TimeSpan());
                }
                else
                {
                    m_LastmanStandingWaitTimeGauge.fillAmount = 1f - m_StateTimer / m_LastmanStandingWaitTime;
                    m_LastmanStandingWaitTimSprite.ToSpriteTimeMinSecMilliSec(
                        GameManager.Instance.LeftTime(SchaduleType.LastManStandingWaitTime));

                    // The notice fires once, on the frame where the remaining whole seconds fall
                    // from 5 or more to under 5. Example: 5 last frame and 4.98 now truncates to
                    // 4.
                    if (m_PreSec >= 5)
                    {
                        if ((int) GameManager.Instance.LeftTime(SchaduleType.LastManStandingWaitTime).TotalSeconds < 5)
                        {
                            GameMain.Instance.OpenNotice(StringUtil.GetIngameText("lastone_warning_msg"), 0, false, 1f);
                        }
                    }

                    m_PreSec = (int)GameManager.Instance.LeftTime(SchaduleType.LastManStandingWaitTime).TotalSeconds;
                }
            }
            else if (m_LastmanStandingMoveTime > 0)
            {
                m_StateTimer += Time.deltaTime;

                if (m_StateTimer >= m_LastmanStandingMoveTime)
                {
                    m_StateTimer = 0;
                    m_LastmanStandingMoveTime = 0;
                    m_LastmanStandingWarning.gameObject.SetActive(false);
                }
                m_LastmanStandingMoveTimeGauge.fillAmount = m_StateTimer / m_LastmanStandingMoveTime;
                m_LastmanStandingMoveTimSprite.ToSpriteTimeMinSecMilliSec(GameManager.Instance.LeftTime(SchaduleType.LastManStandingMoveTime));

                WarningAnimation(0.4f, 1);
            }
        }   

        if (GameManager.Instance.m_GameType == GameType._SURVIVAL)
        {
            if (m_SpecialItemHideTime > 0)
            {
                m_SpecialItemHideTime -= Time.deltaTime;
                if (m_SpecialItemHideTime < 0)
                {
                    m_SpecialItemHideTime = 0;
                    SetActiveSpecialItem(false);
                }
            }

            // When the coin count changes, the frame only records the new value. On the next
            // unchanged frame the gauge starts easing toward coins divided by the survival goal,
            // covering the full 0 to 1 range in 0.25 seconds.
            int goldcoin = GameManager.Instance.m_MyAssetData.GetInt(AssetType.gamecoin);
            if (m_CurSurvivalGold != goldcoin)
            {
                m_CurSurvivalGold = goldcoin;
            }
            else
            {
                GameData.Const goalcoin = TableManager.Instance.GetConst("survival_goal_coin");
                float dest = m_SurvivalRemainTimeGauge.fillAmount;
                m_SurvivalRemainTimeGauge.fillAmount = BlendValue(dest, Time.deltaTime / 0.25f, goldcoin / goalcoin.value);
            }               
        }

        if (m_CurInfoTap == 1)
        {
            int maxatk = (int)TableManager.Instance.GetConst("max_parts_attack").value;
            int maxdef = (int)TableManager.Instance.GetConst("max_parts_defense").value;
            
            float atkability = TableManager.Instance.GetConst("AtkPartsAbility").value;
            float defability = TableManager.Instance.GetConst("DefPartsAbility").value;

            int specialatk = GameManager.Instance.m_MyAssetData.GetInt(AssetType.bonus_atk);
            int specialdef = GameManager.Instance.m_MyAssetData.GetInt(AssetType.bonus_def);

            int atkparts = GameManager.Instance.m_MyAssetData.GetInt(AssetType.parts_atk_count);
            int defparts = GameManager.Instance.m_MyAssetData.GetInt(AssetType.parts_def_count);

            // Parts bonus is capped at the table maximum, then stored in tenths of a percent,
            // rounded. Example: 7 parts at ability 0.3 gives 2.1, so 21. Two special points add
            // 20, for 41, shown as "+4.1%".
            float atkbonuspoint = UnityEngine.Mathf.Min(maxatk, atkparts * atkability);
            int displayAtkBonusPoint = (int)(atkbonuspoint * 10f + 0.5f);

            float defbonuspoint = UnityEngine.Mathf.Min(maxdef, defparts * defability);
            int displayDefBonusPoint = (int)(defbonuspoint * 10f + 0.5f);

            int totalbonusatk = displayAtkBonusPoint + (specialatk * 10);
            int totalbonusdef = displayDefBonusPoint + (specialdef * 10);

            // A whole number of percent drops the decimal: 40 tenths shows "+4%".
            if (totalbonusatk % 10 == 0)
                m_TextPlusAttack.text = string.Format("+{0}%", totalbonusatk / 10);
            else
                m_TextPlusAttack.text = string.Format("+{0}.{1}%", totalbonusatk / 10, totalbonusatk % 10);

            if (totalbonusdef % 10 == 0)
                m_TextPlusDefense.text = string.Format("+{0}%", totalbonusdef / 10);
            else
                m_TextPlusDefense.text = string.Format("+{0}.{1}%", totalbonusdef / 10, totalbonusdef % 10);

            if (m_TapTimer > 0)
            {
                m_TapTimer -= Time.deltaTime;

                // Forcing the ranking tab also clears m_TapTimer, so the return happens only once.
                if (m_TapTimer < 0)
                    ClickInfoToggle(ButtonType.Ranking, true);
            }
        }

        if(m_HpLow.activeInHierarchy)
        {
            m_HpLowTimer += Time.deltaTime;

            // Alpha oscillates between 0.425 and 0.925 with a period of 2π seconds. SetHpLow
            // restarts it from the top.
            float alpha = 0.675f + 0.25f * Mathf.Cos(m_HpLowTimer);

            m_HpLowCanvas.alpha = alpha;
        }

        // The glow started by SetMegaMode lasts one second and is hidden when that time runs out.
        if(m_MegaGaugeGlowTimer > 0)
        {
            m_MegaGaugeGlowTimer -= Time.deltaTime;

            if(m_MegaGaugeGlowTimer <= 0)
            {
                m_MegaGaugeGlowTimer = 0;
                m_RectMegaGaugeGlow.gameObject.SetActive(false);
            }
        }
    }

    void LateUpdate()
    {
        // Mega gauge animation runs after Update, so it reflects any SetMegaMode call made during
        // this frame's Update pass.
        UpdateMegaMode();
    }

    /// <summary>
    /// Snaps one parts bar (type 0 attack, otherwise defense) to a total parts count. Every 5 parts
    /// make one stat level, shown as parts / 5.
    /// </summary>
    public void UpdatePartsGauge(int parts, int type)
    {
        int max = (int)TableManager.Instance.GetConst(type == 0 ? "AtkMaxPartCount" : "DefMaxPartCount").value;
        int count = PartsCount(parts);

        // Levels are compared in whole steps of 5. Example: max 20 and parts 20 gives level 4 ≥ 4,
        // so the max marker shows with a full bar.
        if (parts / 5 >= max / 5)
        {
            if(type == 0)
                m_MaxAtk.SetActive(true);
            else
                m_MaxDef.SetActive(true);
        }
        else
        {
            // Below max, a just-completed set shows as an empty bar instead of a full one.
            // Example: parts 10 with max 20 shows 0 pips and level "2".
            count = count == 5 ? 0 : count;

            if(type == 0)
                m_MaxAtk.SetActive(false);
            else
                m_MaxDef.SetActive(false);
        }

        UpdatePartsBar(type == 0 ? m_PartsAtk : m_PartsDef, count);

        if (type == 0)
            m_TextStatAtk.text = (parts / 5).ToString();
        else
            m_TextStatDef.text = (parts / 5).ToString();
    }

    /// <summary>
    /// Animated form of UpdatePartsGauge. After 0.6 seconds it shows the old partial bar. If the
    /// gain completes a set, it shows the bar full for 0.7 seconds and empty for 0.2 seconds, then
    /// settles on the new count.
    /// </summary>
    public IEnumerator UpdatePartsGauge(int before, int current, int type)
    {
        yield return new WaitForSeconds(0.6f);

        int delta = current - before;

        int before_count = PartsCount(before);
        int current_count = PartsCount(current);

        // PartsCount returns 5 for an exact multiple of five, so the % 5 turns a completed old set
        // into an empty bar.
        if (type == 0)
            UpdatePartsBar(m_PartsAtk, before_count % 5);
        else
            UpdatePartsBar(m_PartsDef, before_count % 5);

        // Example: before 3, current 6. Then 3 + 3 ≥ 5, so the bar fills and clears. It ends at
        // PartsCount(6) = 1.
        if ((before_count % 5) + delta >= 5)
        {
            if (type == 0)
                UpdatePartsBar(m_PartsAtk, 5);
            else
                UpdatePartsBar(m_PartsDef, 5);

            yield return new WaitForSeconds(0.7f);

            if (type == 0)
                UpdatePartsBar(m_PartsAtk, 0);
            else
                UpdatePartsBar(m_PartsDef, 0);

            yield return new WaitForSeconds(0.2f);
        }

        int max = (int)TableManager.Instance.GetConst(type == 0 ? "AtkMaxPartCount" : "DefMaxPartCount").value;

        // A count that sits exactly at the maximum keeps the bar full. Any other multiple of five
        // ends empty.
        if (type == 0)
            UpdatePartsBar(m_PartsAtk, current == max ? 5 : current_count % 5);
        else
            UpdatePartsBar(m_PartsDef, current == max ? 5 : current_count % 5);

        if (current / 5 >= max / 5)
        {
            if(type == 0)
                m_MaxAtk.SetActive(true);
            else
                m_MaxDef.SetActive(true);
        }
        else
        {
            if(type == 0)
                m_MaxAtk.SetActive(false);
            else
                m_MaxDef.SetActive(false);
        }

        if (type == 0)
            m_TextStatAtk.text = (current / 5).ToString();
        else
            m_TextStatDef.text = (current / 5).ToString();
    }

    /// <summary>
    /// Activates the first count pips and hides the rest. A count of 0 hides all of them.
    /// </summary>
    private void UpdatePartsBar(GameObject[] list, int count)
    {
        for (int i = 0; i < list.Length; ++i)
        {
            list[i].SetActive(i < count ? true : false);
        }
    }

    private void Init()
    {
        m_GetUpgrade.SetActive(false);
        m_Gold.SetActive(false);
        m_EffectCamera.gameObject.SetActive(false);
        m_UpgradeEffect[0].SetActive(false);
        m_UpgradeEffect[1].SetActive(false);
        m_Help.SetActive(false);
        m_MouseLock.SetActive(false);
        m_SkillButton.SetActive(true);

        // Enables two stick entries; HideStick toggles them later by index.
        for (int i = 0; i < 2; ++i)
        {
            m_Stick[i].SetActive(true);
        }

        // Starts on the ranking tab and clears any pending tab return.
        ClickInfoToggle(ButtonType.Ranking, true);

        int gametype = (int)GameManager.Instance.m_GameType;

        m_TextLastmanStandingReward.text = StringUtil.ToStringCostType(TableManager.Instance.GetLastmanStandingReward(1).goldreward);

        // The flag shows only for game type 0 with flag mode on.
        m_Flag.SetActive(gametype == 0 && GameManager.Instance.m_FlagMode == true ? true : false);
        m_CurSurvivalGold = 0;
        m_SurvivalRemainTimeGauge.fillAmount = 0;

        UpdatePartsGauge(GameManager.Instance.m_MyAssetData.GetInt(AssetType.parts_atk_count), 0);
        UpdatePartsGauge(GameManager.Instance.m_MyAssetData.GetInt(AssetType.parts_def_count), 1);

        m_SurvivalMission.gameObject.SetActive(false);
        // Game type 3 reuses the banner at index 0.
        StartCoroutine(ShowMission(gametype == 3 ? 0 : gametype));

        SoundManager.Instance.Play("snd_gamestart");

        SetCombo(0);

        m_Network.SetActive(GameManager.Instance.IsSingleplay() ? false : true);

        m_MegaPartsCondition = (int)TableManager.Instance.GetConst("MegaPartsCondition").value;
        m_MegaActiveTime = TableManager.Instance.GetConst("MegaActiveTime").value;
    }

    /// <summary>
    /// After 0.5 seconds, activates only the banner and start popup for gametype; null popup
    /// entries are skipped. In survival, the mission panel fades in 1.75 seconds later and fades
    /// out 2 seconds after that.
    /// </summary>
    IEnumerator ShowMission(int gametype)
    {
        yield return new WaitForSeconds(0.5f);

        for (int i = 0; i < 3; ++i)
        {
            m_GameMode[i].SetActive(i == gametype ? true : false);
        }

        for (int i = 0; i < 3; ++i)
        {
            if (m_StartPopup[i] != null)
            {
                m_StartPopup[i].SetActive(i == gametype ? true : false);
            }
        }

        if (gametype == (int)GameType._SURVIVAL)
        {
            yield return new WaitForSeconds(1.75f);
            m_SurvivalMission.gameObject.SetActive(true);
            m_SurvivalMission.FadeIn();
            yield return new WaitForSeconds(2.0f);
            m_SurvivalMission.FadeOut(false);
        }
    }
    
    /// <summary>
    /// With continueitem set, the final icon and name appear at once. Otherwise the roulette
    /// coroutine runs first and ends on the same result.
    /// </summary>
    public void SetSpecialItem(int itemid, int lifetime, bool continueitem)
    {
        if (continueitem)
        {
            SetActiveSpecialItem(true);

            m_SpecialItemIcon.sprite = TableManager.Instance.GetSkill(itemid).sprite_icon;
            m_SpecialItemIcon.SetNativeSize();

            m_SpecialItemFade.FadeIn();
            m_TextSpecialItemName.text = StringUtil.GetIngameText("string_specialitem_" + itemid);
        }
        else
        {
            StartCoroutine(PlaySpecialItemAnimation(itemid));
        }
    }

    /// <summary>
    /// Shows a one-second roulette over every special-part skill marked active, in table
    /// enumeration order. It then settles on itemid's icon and name.
    /// </summary>
    IEnumerator PlaySpecialItemAnimation(int itemid)
    {
        SetActiveSpecialItem(true);

        List<Sprite> spritelist = new List<Sprite>();
        List<int> idlist = new List<int>();
        foreach (System.Collections.Generic.KeyValuePair<int, GameData.Skill> table in TableManager.Instance.m_Skill)
        {
            if(table.Value._parttype == _PARTTYPE.SPECIAL && table.Value.active == 1)
            {
                spritelist.Add(table.Value.sprite_icon);
                idlist.Add(table.Value.skillid);
            }
        }

        SoundManager.Instance.Play("snd_roulette_rotate_short");

        float timer = 0;
        float change_timer = 0;
        int change_index = 0;

        while (timer < 1f)
        {
            timer += Time.deltaTime;

            change_timer += Time.deltaTime;

            // The inner loop advances one entry per full 0.1 seconds elapsed. A long frame can
            // therefore step several entries, and the index wraps to the start.
            while(change_timer > 0.1f)
            {
                change_timer -= 0.1f;

                m_SpecialItemIcon.sprite = spritelist[change_index];
                m_SpecialItemIcon.SetNativeSize();
                m_TextSpecialItemName.text = StringUtil.GetIngameText("string_specialitem_" + idlist[change_index]);

                change_index++;

                if(change_index >= spritelist.Count)
                {
                    change_index = 0;
                }
            }

            yield return new WaitForEndOfFrame();
        }

        m_SpecialItemIcon.sprite = TableManager.Instance.GetSkill(itemid).sprite_icon;
        m_SpecialItemIcon.SetNativeSize();

        m_SpecialItemFade.FadeIn();
        m_TextSpecialItemName.text = StringUtil.GetIngameText("string_specialitem_" + itemid);
    }

    public void UpdateSpecialItemGauge(float time)
    {
        m_SpecialItemGauge.fillAmount = time;
    }

    public void SetActiveSpecialItem(bool value)
    {
        m_SpecialItem.SetActive(value);
    }

    /// <summary>
    /// Pips to show for a parts total. A positive multiple of five gives 5; anything else gives the
    /// remainder. Examples: 0→0, 5→5, 7→2, 10→5.
    /// </summary>
    private int PartsCount(int parts)
    {
        int displaycount = parts;

        if (displaycount >= 5 && displaycount % 5 == 0)
        {
            displaycount = 5;
        }
        else
        {
            displaycount %= 5;
        }

        return displaycount;
    }

    /// <summary>
    /// Entries must arrive in rank order starting at 1. Index ranking - 2 then addresses the entry
    /// added just before this one.
    /// </summary>
    public void UpdateRanking(int ranking, int id, int killcount, bool endranking, string nickname)
    {
        if(ranking == 1)
        {
            m_RankingList.Clear();
        }

        Ranking data = new Ranking();

        if(m_RankingList.Count > 0)
        {
            // A tie with the previous entry's kills takes that entry's rank. Example: ranks 2 and
            // 3 with equal kills both become 2.
            if (killcount == m_RankingList[ranking - 1 - 1].killcount)
                ranking = m_RankingList[ranking - 1 - 1].ranking;
        }

        data.ranking = ranking;
        data.id = id;
        data.killcount = killcount;
        data.nickname = nickname;

        m_RankingList.Add(data);

        // endranking marks the last entry of a batch; only then is the list redrawn.
        if (endranking)
        {
            ResetRankingItems();
        }
    }

    /// <summary>
    /// Adds or updates a separate slot for the player below the listed rows, but only when the
    /// player is not already in the list.
    /// </summary>
    public void UpdateMyRanking(int ranking)
    {
        if (InRanking(GameManager.Instance.Id))
            return;

        if (m_UIMyRankingSlot == null)
        {
            UIMyRankingSlot slot = GetMyRankingSlot(m_MyRankingSlotPrefab, ranking,
                GameManager.Instance.m_MyAssetData.GetString(AssetType.nickname));
            if (slot != null)
            {
                m_UIMyRankingSlot = slot;
                slot.transform.SetParent(m_RankRoot);
                slot.transform.localScale = new Vector3(1, 1, 1);
                // Rows are 32 units tall. The extra slot sits one row below the list, and the
                // button grows by one row over a 29-unit base. Example: 3 entries give y = -96 and
                // height 29 + 96 + 32 = 157.
                slot.transform.localPosition = new Vector3(0, m_RankingList.Count * -32, 0);

                Vector2 s = m_RectRankingButton.sizeDelta;
                s.y = 29 + (m_RankingList.Count * 32 + 32);
                m_RectRankingButton.sizeDelta = s;
            }
        }
        else
        {
            m_UIMyRankingSlot.UpdateRanking(ranking, GameManager.Instance.m_MyAssetData.GetString(AssetType.nickname));
        }
    }

    /// <summary>
    /// Creates a slot for another player and tracks it in m_UIRankingSlot so RefreshRankingValue
    /// can find it.
    /// </summary>
    private Transform GetRankingSlot(GameObject prefab, Ranking data)
    {
        UIRankingSlot slot = GameObject.Instantiate(prefab).GetComponent<UIRankingSlot>();
        slot.Init(data);

        m_UIRankingSlot.Add(slot);

        return slot.gameObject.transform;
    }

    private UIMyRankingSlot GetMyRankingSlot(GameObject prefab, int ranking, string nickname)
    {
        UIMyRankingSlot slot = GameObject.Instantiate(prefab).GetComponent<UIMyRankingSlot>();
        slot.UpdateRanking(ranking, nickname);

        return slot;
    }

    private bool InRanking(int id)
    {
        for(int i = 0; i < m_RankingList.Count; ++i)
        {
            if (m_RankingList[i].id == id)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Rebuilds the ranking rows from m_RankingList. It destroys everything under the root except
    /// the player's separate slot, which is kept when the player is outside the list.
    /// </summary>
    public void ResetRankingItems()
    {
        Transform[] slots = m_RankRoot.GetComponentsInChildren<Transform>();

        foreach (Transform gameslot in slots)
        {
            // GetComponentsInChildren includes the root itself, and the root must survive.
            if (gameslot == m_RankRoot)
                continue;
            
            if(!InRanking(GameManager.Instance.Id) && m_UIMyRankingSlot != null)
            {
                bool myslot = false;
                Transform[] childs = m_UIMyRankingSlot.transform.GetComponentsInChildren<Transform>();

                foreach (Transform child in childs)
                {
                    if (child == gameslot)
                    {
                        myslot = true;
                        break;
                    }
                }

                if (myslot)
                    continue;
            }

            GameObject.Destroy(gameslot.gameObject);
        }

        m_UIRankingSlot.Clear();

        int y = 0;
        for (int i = 0; i < m_RankingList.Count; ++i)
        {
            Transform obj = null;

            if (m_RankingList[i].id == GameManager.Instance.Id)
            {
                obj = GetMyRankingSlot(m_MyRankingSlotPrefab, m_RankingList[i].ranking, m_RankingList[i].nickname).transform;
                // The player's row in the list replaces the separate slot. Clearing the reference
                // drops the extra row from the height below.
                m_UIMyRankingSlot = null;
            }
            else
            {
                obj = GetRankingSlot(m_RankingSlotPrefab, m_RankingList[i]);
            }

            if (obj != null)
            {
                obj.transform.SetParent(m_RankRoot);
                obj.transform.localScale = new Vector3(1, 1, 1);
                obj.transform.localPosition = new Vector3(0, y * -32, 0);
                y++;
            }
        }

        Vector2 size = m_RectRankingButton.sizeDelta;
        // Example: 4 entries and a separate slot give 29 + 128 + 32 = 189.
        size.y = 29 + (m_RankingList.Count * 32 + (m_UIMyRankingSlot != null ? 32 : 0));
        m_RectRankingButton.sizeDelta = size;     
    }

    /// <summary>
    /// Updates the stored kill count and the first matching UI slot. The player's own slot is not
    /// in m_UIRankingSlot, so only its data changes here.
    /// </summary>
    public void RefreshRankingValue(int id, int killcount)
    {
        for(int i = 0; i < m_RankingList.Count; ++i)
        {
            if (m_RankingList[i].id == id)
            {
                m_RankingList[i].killcount = killcount;
                break;
            }
        }

        for(int i = 0; i < m_UIRankingSlot.Count; ++i)
        {
            if (m_UIRankingSlot[i].Id == id)
            {
                m_UIRankingSlot[i].RefreshValue(killcount);
                break;
            }
        }
    }

    public void DestroyMyRankingSlot()
    {
        if (m_UIMyRankingSlot == null)
            return;
        
        GameObject.Destroy(m_UIMyRankingSlot.gameObject);
    }

    /// <summary>
    /// Only skillid and value are used; they drive the slot animation coroutine.
    /// </summary>
    public void GetUpgrade(int skillid, _SKILLFUNC func, int value)
    {
        StartCoroutine(SlotAnim(skillid, value));
    }

    /// <summary>
    /// Highlights entry index of the attack (type 0) or defense list. An index of -1 clears every
    /// highlight.
    /// </summary>
    private void SetUpgradeSelect(int type, int index)
    {
        if (type == 0)
        {
            for (int i = 0; i < m_AtkUpgradeSelect.Length; ++i)
            {
                m_AtkUpgradeSelect[i].SetActive(i == index ? true : false);
            }
        }
        else
        {
            for (int i = 0; i < m_DefUpgradeSelect.Length; ++i)
            {
                m_DefUpgradeSelect[i].SetActive(i == index ? true : false);
            }
        }
    }

    /// <summary>
    /// Plays the upgrade reveal. The sequence waits 0.8 seconds, opens the upgrade tab, spins the
    /// matching slot reel for 1 second and highlights the hit. It then records the upgrade, shows a
    /// notice, shows the effect for 0.5 seconds, waits 0.5 seconds and resets the reel.
    /// </summary>
    IEnumerator SlotAnim(int skillid, int value)
    {
        GameData.Skill data = TableManager.Instance.GetSkill(skillid);

        yield return new WaitForSeconds(0.8f);


        // The earlier tab is saved so the end of the coroutine can decide whether to return to
        // ranking.
        int preTap = m_CurInfoTap;
        // force false keeps any pending return countdown alive.
        ClickInfoToggle(ButtonType.Upgrade, false);

        SetUpgradeSelect(0, -1);
        SetUpgradeSelect(1, -1);

        int index = 0;
        if (data._parttype == _PARTTYPE.ATK)
        {
            // Finds the skill's slot; the reel is told to stop on this index.
            for (index = 0; index < m_AtkUpgradeList.Length; ++index )
            {
                if (m_AtkUpgradeList[index].m_SkillId == skillid)
                    break;
            }
            
            m_AtkUpgradeList[index].PlayUpgrade(true);
            m_SlotAnim[0].m_Result = index;
            m_SlotAnim[0].m_Time = 1.0f;
            m_SlotAnim[0].enabled = true;

            SoundManager.Instance.Play("snd_roulette_rotate_short");

            yield return new WaitForSeconds(m_SlotAnim[0].m_Time);
            SetUpgradeSelect(0, index);
        }

        if (data._parttype == _PARTTYPE.DEF)
        {
            for (index = 0; index < m_DefUpgradeList.Length; ++index)
            {
                if (m_DefUpgradeList[index].m_SkillId == skillid)
                    break;
            }

            m_DefUpgradeList[index].PlayUpgrade(true);
            m_SlotAnim[1].m_Result = index;
            m_SlotAnim[1].m_Time = 1.0f;
            m_SlotAnim[1].enabled = true;

            SoundManager.Instance.Play("snd_roulette_rotate_short");
            
            yield return new WaitForSeconds(m_SlotAnim[1].m_Time);

            SetUpgradeSelect(1, index);
        }
        
        GameManager.Instance.m_MyAssetData.AddUpgradeInfo(skillid);
        GameMain.Instance.OpenNotice(skillid, value, 1f);


        m_EffectCamera.gameObject.SetActive(true);
        m_UpgradeEffect[data._parttype == _PARTTYPE.ATK ? 0 : 1].SetActive(true);

        yield return new WaitForSeconds(0.5f);

        m_EffectCamera.gameObject.SetActive(false);
        m_UpgradeEffect[data._parttype == _PARTTYPE.ATK ? 0 : 1].SetActive(false);

        yield return new WaitForSeconds(0.5f);

        if (data._parttype == _PARTTYPE.ATK)
        {
            m_AtkUpgradeList[index].PlayUpgrade(false);
            m_SlotAnim[0].HideBack();
            m_SlotAnim[0].enabled = false;
        }
        else
        {
            m_DefUpgradeList[index].PlayUpgrade(false);
            m_SlotAnim[1].HideBack();
            m_SlotAnim[1].enabled = false;
        }

        SetUpgradeSelect(data._parttype == _PARTTYPE.ATK ? 0 : 1, -1);


        // Returns to ranking 5 seconds later if ranking was open, or if the upgrade tab was only
        // showing from an earlier reveal with its return still pending. An upgrade tab the user
        // opened stays open.
        if (preTap == (int)ButtonType.Ranking || (preTap == (int)ButtonType.Upgrade && m_TapTimer > 0))
            m_TapTimer = 5f;   
    }

    /// <summary>
    /// Called with no arguments, it hides the reload widget. Showing it sets the weapon icon and
    /// restarts the gauge at 0.
    /// </summary>
    public void SetReload(Sprite weaponicon = null, bool hide = true)
    {
        m_Reload.SetActive(!hide);

        if (!hide)
        {
            m_ImageWeapon.sprite = weaponicon;
            m_ReloadGauge.fillAmount = 0f;
        }
    }

    public void UpdateReloadGauge(float t)
    {
        m_ReloadGauge.fillAmount = t;
    }

    public void UpdateDisplayGold()
    {
        m_Gold.SetActive(true);
    }

    /// <summary>
    /// timer is time already spent in the wait phase. The wait deadline becomes now plus the rest.
    /// Example: wait 30 and timer 10 give a deadline 20 seconds from now.
    /// </summary>
    public void SetLastmanStandingTime(float waittime, float movetime, float timer = 0)
    {
        m_StateTimer = timer;
        m_LastmanStandingWaitTime = waittime;
        m_LastmanStandingMoveTime = movetime;

        m_LastmanStandingWaitTimeGauge.fillAmount = 1f;
        m_LastmanStandingMoveTimeGauge.fillAmount = 1f;

        m_TextLastmanStandingWaitTime.text = "00:00:00";
        m_TextLastmanStandingMoveTime.text = "00:00:00";

        GameManager.Instance.m_DailyTimes[(int)SchaduleType.LastManStandingWaitTime] = System.DateTime.Now.AddSeconds(waittime - timer);
        m_LastmanStandingWarning.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows only the chosen tab. With force set, any pending automatic return to ranking is
    /// cancelled.
    /// </summary>
    public void ClickInfoToggle(ButtonType type, bool force)
    {
        m_Ranking.SetActive(type == ButtonType.Ranking ? true : false);
        m_Upgrade.SetActive(type == ButtonType.Upgrade ? true : false);

        m_CurInfoTap = type == ButtonType.Upgrade ? 1 : 0;

        if (force) m_TapTimer = 0;
    }

    public void SetMouseLock(bool on)
    {
        m_MouseLockOn.SetActive(on ? true : false);
        m_MouseLockOff.SetActive(on ? false : true);
    }

    /// <summary>
    /// Showing the overlay restarts the pulse at full alpha. Update takes over from the next frame.
    /// </summary>
    public void SetHpLow(bool value)
    {
        m_HpLow.SetActive(value);

        if(value)
        {
            m_HpLowCanvas.alpha = 1;
            m_HpLowTimer = 0;
        }
    }

    public void ToggleHelp()
    {
    }

    /// <summary>
    /// type indexes m_Stick; Init enables entries 0 and 1.
    /// </summary>
    public void HideStick(int type, bool hide)
    {
        m_Stick[type].SetActive(!hide);
    }

    /// <summary>
    /// Combo 2, 3 and 4 or more each show their own banner and play their own sound. Below 2, all
    /// banners are hidden and no sound plays.
    /// </summary>
    public void SetCombo(int combo)
    {
        m_Combo[0].SetActive(combo == 2 ? true : false);
        m_Combo[1].SetActive(combo == 3 ? true : false);
        m_Combo[2].SetActive(combo >= 4 ? true : false);

        string[] sndname = { "snd_combo_double", "snd_combo_triple", "snd_combo_wonder" };

        int index = combo == 2 ? 0 : combo == 3 ? 1 : combo >= 4 ? 2 : -1;

        if (index != -1)
            SoundManager.Instance.Play(sndname[index]);
    }

    /// <summary>
    /// Maps a 0 to 1 fraction onto the 568-unit gauge width. Handle and glow move to the gauge's
    /// end. Example: 0.5 gives 284.
    /// </summary>
    private void SetMegaGuage(float value)
    {
        Vector2 size = m_RectMegaGauge.sizeDelta;
        size.x = value * 568.0f;
        m_RectMegaGauge.sizeDelta = size;

        Vector3 pos = m_RectMegaGaugeHandle.localPosition;
        pos.x = (value * 568.0f);
        m_RectMegaGaugeHandle.localPosition = pos;

        Vector3 posglow = m_RectMegaGaugeGlow.localPosition;
        posglow.x = (value * 568.0f);
        m_RectMegaGaugeGlow.localPosition = posglow;
    }

    /// <summary>
    /// Grade n shows only medal n - 1. Grade 0 or less hides the whole medal root.
    /// </summary>
    public void DisplayKill(int kill, int grade)
    {
        m_KillInfo.SetActive(true);

        m_TextKill.text = StringUtil.ToStringCostType(kill);

        m_MedalRoot.SetActive(grade > 0 ? true : false);

        if(grade > 0)
        {
            for (int i = 0; i < m_Medal.Length; ++i)
            {
                m_Medal[i].SetActive(i == grade - 1 ? true : false);
            }
        }
    }

    /// <summary>
    /// Selects one of three states. Positive remaintime means active mode with a draining gauge.
    /// Positive parts alone means charging toward activation. Otherwise mode is off and both stored
    /// values are cleared.
    /// </summary>
    public void SetMegaMode(int parts, float remaintime)
    {
        if(remaintime > 0)
        {
            // Entering active mode from zero fills the gauge and starts the colour blink at white.
            if(m_MegaRemainTimer == 0)
            {
                SetMegaGuage(1f);

                m_MegaGaugeColorBlendTimer = 1;
                m_MegaGuageColorBlendState = 0;
            }

            float delt = remaintime - m_MegaRemainTimer;

            // An extension of under 10 seconds flashes the glow for one second. Example: 5 to 8
            // seconds is +3. Switching the glow off first restarts it if it was already showing.
            // Larger jumps and decreases hide it.
            if (delt > 0 && delt < 10)
            {
                if(m_MegaGaugeGlowTimer > 0)
                {
                    m_RectMegaGaugeGlow.gameObject.SetActive(false);
                }

                m_RectMegaGaugeGlow.gameObject.SetActive(true);
                m_MegaGaugeGlowTimer = 1.0f;
            }
            else
            {
                m_RectMegaGaugeGlow.gameObject.SetActive(false);
                m_MegaGaugeGlowTimer = 0;
            }

            m_MegamodeAnimator.SetBool("megamode", true);
            m_MegaRemainTimer = remaintime;
        }
        else if(parts > 0)
        {
            // The first parts of a charge start the gauge from empty.
            if (m_MegaParts == 0)
            {
                SetMegaGuage(0);
            }

            m_MegamodeAnimator.SetBool("megamode", true);
            m_MegaParts = parts;
        }
        else
        {   
            m_MegamodeAnimator.SetBool("megamode", false);
            m_MegaRemainTimer = 0;
            m_MegaParts = 0;
        }
    }

    /// <summary>
    /// Runs each LateUpdate. Active mode drains the gauge as remaining time over MegaActiveTime,
    /// for example 7.5 / 15 = 0.5. Charging eases the displayed parts toward the target, at 4 units
    /// per second in BlendValue terms, over MegaPartsCondition.
    /// </summary>
    void UpdateMegaMode()
    {
        if(m_MegaRemainTimer > 0)
        {
            m_MegaRemainTimer -= Time.deltaTime;

            if (m_MegaRemainTimer < 0)
            {
                m_MegaRemainTimer = 0;
            }

            SetMegaGuage(m_MegaRemainTimer / m_MegaActiveTime);
            
            // The blend timer sweeps 1→0→1 at one unit per second. The gauge colour blinks between
            // white and its base colour while its alpha is kept.
            if(m_MegaGuageColorBlendState == 0)
            {
                m_MegaGaugeColorBlendTimer -= Time.deltaTime;

                if(m_MegaGaugeColorBlendTimer < 0)
                {
                    m_MegaGaugeColorBlendTimer = 0;
                    m_MegaGuageColorBlendState = 1;
                }
            }
            else if(m_MegaGuageColorBlendState == 1)
            {
                m_MegaGaugeColorBlendTimer += Time.deltaTime;

                if (m_MegaGaugeColorBlendTimer > 1)
                {
                    m_MegaGaugeColorBlendTimer = 1;
                    m_MegaGuageColorBlendState = 0;
                }
            }

            Color c = Color.Lerp(m_MegaGaugeColor, Color.white, m_MegaGaugeColorBlendTimer);
            c.a = m_ImageMegaGuage.color.a;
            m_ImageMegaGuage.color = c;
        }
        else if(m_MegaParts > 0)
        {
            m_DisplayMegaParts = BlendValue(m_DisplayMegaParts, Time.deltaTime / 0.25f, m_MegaParts);
            // Example: condition 10 with 4 displayed parts fills 0.4 of the gauge.
            SetMegaGuage(m_DisplayMegaParts / m_MegaPartsCondition);
        }
    }
}
