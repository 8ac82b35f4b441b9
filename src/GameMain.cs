/*
 * Takes the client from launch to the lobby. Awake registers the singleton and picks a display
 * language. Start adapts the UI to the screen, hooks up the network, messaging and sign-in
 * callbacks, then runs BackgroundLoad (bundle download and scene load) alongside AutoLogin
 * (connect, then create or log in an account). Server replies arrive in OnPacket, which moves the
 * shared m_LoginState forward, stores server lists, environment values and update flags, and
 * starts LoginResult; that coroutine waits for loading and pending purchases, then continues a
 * saved game or runs GoLobby. The coroutines poll shared flags (m_DownLoading,
 * m_SceneLoadComplete, m_LoginState) instead of getting callbacks, so the order in which those
 * flags are set matters.
 */
using UnityEngine;
using JsonFx.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using Firebase.Analytics;
using Firebase.Messaging;
using UnityEngine.AI;

public class GameMain : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so Instance is null before the first Awake runs. A second GameMain
    /// replaces the reference.
    /// </summary>
    private static GameMain s_GameMain = null;
    public static GameMain Instance { get { return s_GameMain; } }

    /// <summary>
    /// Progress of the account flow. OnPacket and the login coroutines move it forward.
    /// LoginAccount polls while it is CreateRequest, LoginResult polls while it is FacebookRequest,
    /// and LoginGuestAccount polls until it reaches CreateComplete.
    /// </summary>
    private enum LoginState
    {
        Idle,
        CreateRequest,
        CreateComplete,
        LoginRequest,
        LoginResult,
        FacebookRequest,
        FacebookLoginSuccess,
        FacebookLoginFail,
    }
    /// <summary>
    /// Values compared with stream.GetID() in OnPacket; they must match the server's packet
    /// numbering. IDs with no case are ignored there.
    /// </summary>
    private enum PACKET
    {
        server_version = 2,
        create_account_result = 92,
        login_account_result = 94,
        purchase_success = 79,
        purchase_fail = 80,
        gameserver_info_result_ip = 100,
        server_redirection = 108,
        gameserver_info_result_domain = 101,
        login_account_fail = 116,
        create_popup = 119,
        reconnect_result = 166,
        social_login_result = 169,
        set_environment_value = 203,
        social_id_updated = 217,
    }

    /// <summary>
    /// Passed to GameManager.Connect as its secure-socket flag.
    /// </summary>
    public bool m_SecureWebsocket = false;
    /// <summary>
    /// When true, ConnectServer always connects to the loopback address and never writes the cached
    /// address prefs.
    /// </summary>
    public bool m_Localhost = false;
    public bool m_UseAssetBundle = false;
    /// <summary>
    /// Default server used when there is no usable cached address (empty, older than 30 minutes, or
    /// m_ResetAddress set).
    /// </summary>
    public string m_Address = "127.0.0.1";
    public UInt16 m_Port = 10202;
    /// <summary>
    /// Every canvas here shares one alpha. Update reads element 0 as the current value, so the
    /// array must not be empty.
    /// </summary>
    public CanvasGroup[] m_LobbyCanvas = null;
    public GameObject[] m_SceneObject = null;
    /// <summary>
    /// Target alpha that Update moves the canvases toward; set through SetLobbyAlpha.
    /// </summary>
    private float m_LobbyCanvasAlpha = 1.0f;

    public Font m_Font = null;          // 다국어 지원 UNITY 폰트
    public Language m_Language = Language.en;
    public Font[] m_IncludeFont = null; // 다국어 지원 UITY 폰트 포함 RESOURCES 폰트 리스트
    public int m_AssetBundleVersion = 1; // 번들버전
    /// <summary>
    /// Sent to the server in platform_information before every login_account.
    /// </summary>
    public int m_BuildCode = 2;   // 게임버전

    public GameObject[] m_RobotSlots = null;
    public GameObject[] m_PopupRobotSlots = null;
    public GameObject m_Debug;
    public GameObject m_Bottom;
    public CanvasScaler m_CanvasScalerInterface;

    /// <summary>
    /// Gets one entry per gameserver_info_result_ip or gameserver_info_result_domain packet,
    /// holding either an IP or a domain in addr.
    /// </summary>
    public List<ServerInfo> m_ServerInfo = new List<ServerInfo>();

    /// <summary>
    /// Update prompt kind from the create_popup packet (values above 2 are dropped). GoLobby
    /// compares it with Protocol.ResultCode.update_normal and update_force, then resets it to 0.
    /// </summary>
    private int m_UpdateType = 0;
    private Gamelib.Facebook m_Facebook;
    private AdsMediation m_AdsMediation;
    private float m_StartTime;
    private string m_Country = string.Empty;
    public string Country { get { return m_Country; } }

    /// <summary>
    /// Suffix for the cached connection prefs keys: with 1, the keys are "ip1", "port1" and
    /// "connect_time1".
    /// </summary>
    public int m_PrefIndex = 1;

    public Font m_ThFont;

    public RectTransform m_LobbyRect;
    public RectTransform[] m_BottomRect;
    public RectTransform[] m_SceneRect;
    public RectTransform[] m_SceneRectAlign;
    public CanvasScaler[] m_CanvasScaler;

    public Transform m_LobbyBot;
    public Button m_WebFacebookLoginBtn;
    private bool m_UpdatePopupRequest = false;
    public DisplayNotice m_DisplayNotice;
    public GameObject m_Loading;
    public Image m_ImageLoadingGauge;
    public FadeOut m_LoadingBI;
    public Text m_TextLoading;
    public Text m_TextLoadingMessage;
    public GameObject m_StartButton;
    public SceneRoulette m_SceneRoulette;
    public SceneRanking m_SceneRank;
    public PopupShop m_PopupShop;
    public SceneMain m_SceneMain;
    public PopupFlag m_PopupFlag;
    private bool m_DownLoading = false;
    private bool m_SceneLoadComplete = false;
    public GameObject m_PopupRobot;
    public Camera m_PopupRobotCamera;
    public Camera m_RobotCamera;
    public InAppPurchaser m_InAppPurchaser;

    public float m_FrontAdsProbability = 25f;
    public int m_FrontAdsCooltime = 600;
    private DateTime m_FrontAdsTime = DateTime.MinValue;

    private void Awake()
    {
        s_GameMain = this;

        // Reads the bundled version text into m_Version before anything else runs.
        LoadVersion();

        m_StartTime = Time.realtimeSinceStartup;

        m_Facebook = GetComponent<Gamelib.Facebook>();

        m_AdsMediation = GetComponent<AdsMediation>();

        m_UpdateType = 0;

        // Keeps these objects alive across the scene load that BackgroundLoad starts through
        // GameManager.LoadScene.
        for (int i = 0; i < m_SceneObject.Length; i++)
        {
            DontDestroyOnLoad(m_SceneObject[i]);
        }

        // 컴퓨터 지역코드에 따른 기본 언어 설정
        string strLanguage = "en";
        // Maps the device language to the code strings used as Language enum names. Any language
        // not listed falls back to "en".
        switch (Application.systemLanguage)
        {
            case SystemLanguage.Korean: strLanguage = "kr"; break;
            case SystemLanguage.Japanese: strLanguage = "jp"; break;
            case SystemLanguage.ChineseSimplified: strLanguage = "zh-CN"; break;
            case SystemLanguage.ChineseTraditional: strLanguage = "zh-TW"; break;
            case SystemLanguage.German: strLanguage = "de"; break;
            case SystemLanguage.Spanish: strLanguage = "es"; break;
            case SystemLanguage.French: strLanguage = "fr"; break;
            case SystemLanguage.Portuguese: strLanguage = "pt"; break;
            case SystemLanguage.Russian: strLanguage = "ru"; break;
            case SystemLanguage.Turkish: strLanguage = "tr"; break;
            case SystemLanguage.Thai: strLanguage = "th"; break;
            case SystemLanguage.Italian: strLanguage = "it"; break;
            case SystemLanguage.Arabic: strLanguage = "ar"; break;
            default: strLanguage = "en"; break;
        }

        // 지원되는 언어인지 확인
        bool support = false;
        // Only Language values 0 through 9 count as supported. A code whose name is not one of
        // those ten falls back to "en", which keeps the Enum.Parse below from throwing.
        for (int i = 0; i <= 9; i++)
        {
            if (strLanguage == ((Language)i).ToString())
            {
                support = true;
                break;
            }
        }
        if (support == false)
        {
            strLanguage = "en";
        }
        m_Language = (Language)Enum.Parse(typeof(Language), strLanguage);
        // Uses the string overload so that SceneMain, which may not be ready during Awake, is not
        // touched.
        ChangeLanguage(m_Language.ToString(), m_Font);
    }

    /// <summary>
    /// Changing the language through the enum also refreshes SceneMain. The vn language gets
    /// m_ThFont; every other language passes a null font to UIDisplayText.
    /// </summary>
    public void ChangeLanguage(Language lan)
    {
        m_Language = lan;
        ChangeLanguage(lan.ToString(), (lan == Language.vn) ? m_ThFont : null);
        m_SceneMain.UpdateLanguage();
    }
    /// <summary>
    /// Sets the static font and language on UIDisplayText, then makes each found instance reload
    /// its font and text. FindObjectsOfType returns only active objects, so inactive ones are not
    /// refreshed here.
    /// </summary>
    public void ChangeLanguage(string lan, Font font)
    {
        UIDisplayText.m_Font = font;
        UIDisplayText.m_Language = lan;
        GameObject[] roots = UnityEngine.Object.FindObjectsOfType(typeof(GameObject)) as GameObject[];
        foreach (GameObject g in roots)
        {
            UIDisplayText ud = g.GetComponent<UIDisplayText>();
            if (ud != null)
            {
                ud.UpdateFont();
                ud.Refresh();
            }
        }
    }
    void Start()
    {
        // 너무 세로로 길 때 폰트가 작아져서 세로가 짧은폰은 세로를 좀 더 길게 잡는다.
        if (Screen.height < Screen.width * 720f / 1280f)
        {
            for (int i = 0; i < m_CanvasScaler.Length; i++)
            {
                Vector2 refres = m_CanvasScaler[i].referenceResolution;
                refres.x = 1560f;
                m_CanvasScaler[i].referenceResolution = refres;
            }
            m_CanvasScalerInterface.matchWidthOrHeight = 1.0f;
            m_LobbyRect.offsetMin = new Vector2(60, 0);
            m_LobbyRect.offsetMax = new Vector2(-60, 32);
            for (int i= 0; i < m_BottomRect.Length; i++)
            {
                m_BottomRect[i].offsetMin = new Vector2(0, 24);
            }

            for (int i= 0; i < m_SceneRect.Length; i++)
            {
                m_SceneRect[i].offsetMin = new Vector2(60, 0);
                m_SceneRect[i].offsetMax = new Vector2(-60, 0);
            }
            for (int i = 0; i < m_SceneRectAlign.Length; i++)
            {
                m_SceneRectAlign[i].offsetMin = new Vector2(30, 0);
                m_SceneRectAlign[i].offsetMax = new Vector2(-30, 0);
            }
        }

        StartCoroutine(m_Facebook.Init(false, null, 1f));

        // Presents every second vertical blank, which gives 30 fps on a 60 Hz display.
        QualitySettings.vSyncCount = 2;

        // Scales and shifts the lobby robot for narrower screens. At 4:3 (1.333) the scale is
        // Lerp(1, 0.75, 0.25) = 0.9375, and the offset factor is (1.333-1.77)/-1.03 ≈ 0.424, which
        // gives a position of about (-0.127, 0.424, 0). At 16:9 or wider the scale is about 1 and
        // the position is zero.
        float Aspect = (float)Screen.width / (float)Screen.height;
        m_LobbyBot.localScale = Vector3.one * Mathf.Lerp(1.0f, Aspect / (16.0f / 9.0f), 0.25f);
        m_LobbyBot.localPosition = new Vector3(-0.3f, 1.0f, 0) * ((Aspect < 1.77f) ? (Aspect - 1.77f) / -1.03f : 0);

        m_DisplayNotice.Init();

        SPManager.Instance.SetExitDelegate(delegate { GameExitQuestion(); });

        GameManager.Instance.Networks.onPacket += OnPacket;
        GameManager.Instance.Networks.onDisconnected += OnDisconnected;

        m_StartButton.SetActive(false);
        // No slot index equals -1, so every lobby robot is hidden until GoLobby picks one.
        SetActiveLobbyRobot(-1);

        // Loading and login run at the same time. LoginResult, ReconnectEnter and PlayOffline wait
        // on the m_DownLoading and m_SceneLoadComplete flags set by BackgroundLoad before they use
        // the scene.
        StartCoroutine(BackgroundLoad());
        StartCoroutine(AutoLogin(0));

        StartCoroutine(m_InAppPurchaser.Init(TableManager.Instance.GetINAPPIDs()));

        FirebaseMessaging.TokenReceived += OnTokenReceived;
        FirebaseMessaging.MessageReceived += OnMessageReceived;

        // Play Games must be initialized and activated before Social.localUser refers to its
        // platform, so Authenticate comes after these calls.
        PlayGamesClientConfiguration config =
           new PlayGamesClientConfiguration.Builder().Build();
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.Activate();

        Social.localUser.Authenticate((bool success) =>
        {
            ProcessAuthentication(success);        
        });

        m_Debug.SetActive(false);
    }
    public void OnTokenReceived(object sender, TokenReceivedEventArgs token)
    {
        Debug.Log("Received Registration Token: " + token.Token);
    }
    public void OnMessageReceived(object sender, MessageReceivedEventArgs e)
    {
        Debug.Log("Received a new message from: " + e.Message.From);
    }
    /// <summary>
    /// Stores the social id and name on success. If sign-in finishes after the lobby is reached and
    /// the account is not linked to Facebook (m_FacebookLogin 0), googleplay_login is sent right
    /// away; otherwise LoginResult sends it later using the stored m_SocialID.
    /// </summary>
    void ProcessAuthentication(bool success)
    {
        if (success)
        {
            m_SocialID = Social.localUser.id;
            m_SocialName = Social.localUser.userName;
            if (GameManager.Instance.IsOnline() == true && GameManager.Instance.IsLobby() == true &&
                GameManager.Instance.m_FacebookLogin == 0)
            {
                GooglePlayLogin();
            }
        }
    }

    /// <summary>
    /// An empty authid or a zero authkey is what LoginAccount reads as "no account on this device".
    /// </summary>
    public void GetAuthID(out string authid, out int authkey)
    {
        authid = LocalPrefs.GetString("authid", string.Empty);
        authkey = LocalPrefs.GetInt("authkey", 0);
    }

    public void SetAuthID(string authid, int authkey)
    {
        LocalPrefs.SetString("authid", authid);
    LocalPrefs.SetInt("authkey", authkey);
    }

    private string m_SocialID;
    private string m_SocialName;
    public bool m_CreateAccount = false;
    private LoginState m_LoginState = LoginState.Idle;
    /// <summary>
    /// Set when an account is created. The next social_id_updated packet uses it once to send the
    /// social user name as the nickname, then clears it.
    /// </summary>
    private bool m_UpdateToSocialNickname = false;

    /// <summary>
    /// Runs on an open connection. Without stored credentials, or when createaccount is set, it
    /// first sends create_account with the device id and polls until OnPacket moves the state off
    /// CreateRequest. It then always sends platform_information followed by login_account; the
    /// answer comes back as login_account_result or login_account_fail in OnPacket.
    /// </summary>
    public IEnumerator LoginAccount(bool createaccount)
    {
        string authid;
        int authkey;
        GetAuthID(out authid, out authkey);
        SetLoginState(LoginState.LoginRequest);
        
        if (authid == string.Empty || authkey == 0 || createaccount)
        {
            string uuid = Gamelib.DeviceID.GetDeviceID();
            int type = 0;
            var stream_create_account = GameManager.Instance.CreateStream("create_account");
            stream_create_account.Write("uuid", uuid);
            stream_create_account.Write("type", type);
            GameManager.Instance.Send(stream_create_account);
            
            SetLoginState(LoginState.CreateRequest);
            
            while (m_LoginState == LoginState.CreateRequest)
            {
                // If the connection drops while waiting, it pauses 5 seconds and gives up without
                // sending the login packets; AutoLogin's loop then sees the offline state.
                if (GameManager.Instance.IsOnline() == false)
                {
                    yield return new WaitForSeconds(5.0f);
                    yield break;
                }
                // A pending redirection ends this attempt; the connection is dropped so a later
                // connect can use the redirected address.
                if (GameManager.Instance.HasRedirectionRequest() == true)
                {
                    GameManager.Instance.Disconnect();
                    yield return new WaitForSeconds(5.0f);
                    yield break;
                }
                yield return null;
            }
            // Reads the credentials again so that login_account carries the authid and authkey
            // stored for the newly created account.
            GetAuthID(out authid, out authkey);
            m_SocialRequest = false;
        }
        else
        {
            m_SocialRequest = false;
            SetLoginState(LoginState.LoginRequest);
        }
        var stream_platform_information = GameManager.Instance.CreateStream("platform_information");
        stream_platform_information.Write("platform", 1);
        stream_platform_information.Write("buildcode", m_BuildCode);
        GameManager.Instance.Send(stream_platform_information);

        var stream_login_account = GameManager.Instance.CreateStream("login_account");
        stream_login_account.Write("authid", authid);
        stream_login_account.Write("authkey", authkey);
        stream_login_account.Write("ver", GameManager.Instance.Networks.Version);
        GameManager.Instance.Send(stream_login_account);
    }

    private void SetLoginState(LoginState state)
    {
        if (state == LoginState.CreateComplete)
        {
            m_UpdateToSocialNickname = true;
        }
        m_LoginState = state;
    }

    /// <summary>
    /// Does nothing when already online. A cached address is reused only when it is non-empty, its
    /// port is non-zero, its connect_time is under 30 minutes old, m_Localhost is off and
    /// m_ResetAddress is not set; otherwise the configured default is used. A successful connection
    /// saves the address with the current time. A failed one clears the cache and retries once
    /// after one second.
    /// </summary>
    public IEnumerator ConnectServer(int connect_try = 0)
    {
        if (GameManager.Instance.IsOnline() == true)
        {
            yield break;
        }

        string addr = string.Empty;
        UInt16 port = 0;
        string connect_time = string.Empty;
        bool timeout = true;

        addr = LocalPrefs.GetString("ip" + m_PrefIndex, string.Empty);
        port = (UInt16)LocalPrefs.GetInt("port" + m_PrefIndex, 0);
        connect_time = LocalPrefs.GetString("connect_time" + m_PrefIndex, string.Empty);

        if (connect_time != string.Empty)
        {
            // Age in seconds of the saved connect time. For example, 10 minutes ago gives 600,
            // which is under 1800, so the cache is reused. A saved time in the future gives a
            // negative value and also falls back to the default.
            int diff = (int)(DateTime.Now - Convert.ToDateTime(connect_time)).TotalSeconds;
            if (diff < 30 * 60 && diff >= 0)
            {
                timeout = false;
            }
        }
        if (addr == string.Empty || port == 0 || m_Localhost == true || timeout == true || m_ResetAddress == true)
        {
            addr = m_Localhost ? "127.0.0.1" : m_Address;
            port = m_Port;
            m_ResetAddress = false;
        }

        yield return new WaitForEndOfFrame();
        yield return StartCoroutine(GameManager.Instance.Connect(addr, port, m_SecureWebsocket));
        if (GameManager.Instance.IsOnline() == true)
        {
            // m_CreateAccount applies to one login only and is cleared once LoginAccount returns.
            yield return StartCoroutine(LoginAccount(m_CreateAccount));
            m_CreateAccount = false;
            if (m_Localhost == false)
            {
                LocalPrefs.SetString("ip" + m_PrefIndex, addr);
                LocalPrefs.SetInt("port" + m_PrefIndex, port);
                LocalPrefs.SetString("connect_time" + m_PrefIndex, DateTime.Now.ToString());
            }
        }
        else if (m_Localhost == false)
        {
            LocalPrefs.SetString("ip" + m_PrefIndex, string.Empty);
            LocalPrefs.SetInt("port" + m_PrefIndex, 0);
            // Only the first call retries; the nested call passes connect_try 1, so a second
            // failure ends here.
            if (connect_try == 0)
            {   // 재접속
                yield return new WaitForSeconds(1.0f);
                yield return StartCoroutine(ConnectServer(connect_try + 1));
            }
        }
    }
    public bool IsFaceBookInitialized()
    {
        return m_Facebook.IsInitialized;
    }

    /// <summary>
    /// Connects and then polls while online until the lobby is reached (closing the wait overlay)
    /// or a redirection is requested (offering a reconnect popup). If the connection drops first,
    /// depth 0 retries once after a second. Depth 1 gives up and shows a reconnect popup if the
    /// game had launched before, or the connect-fail popup otherwise. Reconnect enters at depth 1,
    /// so it gets no automatic retry.
    /// </summary>
    private IEnumerator AutoLogin(int depth)
    {
        yield return new WaitForEndOfFrame();
        NetworkWait.Open(true, true, -1);

        // If already online or in the lobby, nothing else happens here.
        if (GameManager.Instance.IsOnline() == true || GameManager.Instance.IsLobby() == true)
        {
            yield break;
        }

        yield return StartCoroutine(ConnectServer());
        while (GameManager.Instance.IsOnline() == true)     // 게임서버에 들어갈 때 까지 기다린다.
        {
            yield return new WaitForEndOfFrame();
            if (GameManager.Instance.IsLobby() == true)
            {   // 로비에 들어가는 순간 NETWORKWAIT 이벤트는 닫는다
                NetworkWait.Close();
                yield break;
            }

            if (GameManager.Instance.HasRedirectionRequest() == true)
            {
                NetworkWait.Close();
                SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title", "string_reconnect_server", 0, delegate { Reconnect(); }), "fadein");
                yield break;
            }
        }

        if (depth == 0)
        {
            yield return new WaitForSeconds(1.0f);
            yield return StartCoroutine(AutoLogin(depth + 1));
        }
        else
        {
            NetworkWait.Close();

            if (m_Launch == true)
            {
                SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title", "string_reconnect_server", 0, delegate { Reconnect(); }), "fadein");
            }
            else
            {
                SPManager.Instance.Open("PopupConnectFail", null, "fadein");
            }
        }
    }

    bool m_SocialReconnect = false;

    /// <summary>
    /// A social reconnect clears the social-login guard and sets m_SocialReconnect, so the next
    /// login_account_result runs LoginResult again even after launch and then refreshes the
    /// profile.
    /// </summary>
    public void Reconnect(bool socialreconnect = false)
    {
        if (socialreconnect)
        {
            m_SocialRequest = false;
            m_SocialReconnect = socialreconnect;
        }

        GameManager.Instance.Disconnect();
        StartCoroutine(AutoLogin(1));
    }

    /// <summary>
    /// Fading to zero also makes Update close NetworkWait once the lobby is fully hidden.
    /// </summary>
    public void StartGame()
    {
        HideBannerAds();
        SetLobbyAlpha(0.0f);
    }

    /// <summary>
    /// Only sets the target; Update animates the change and raises m_FadeComplete.
    /// </summary>
    public void SetLobbyAlpha(float alpha)
    {
        m_FadeComplete = false;
        m_LobbyCanvasAlpha = alpha;
    }
    private bool m_FadeComplete = false;
    /// <summary>
    /// Only the fading-in branch of Update sets this. A fade to a lower alpha leaves it false.
    /// </summary>
    public bool FadeComplete()
    {
        return m_FadeComplete;
    }

    /// <summary>
    /// Moves the shared canvas alpha toward the target at 4 units per second, so a full fade takes
    /// 0.25 s (about 15 frames at 60 fps), and clamps at the target. During a fade-out, canvases
    /// already inactive are left alone and the rest are deactivated at zero. During a fade-in every
    /// canvas is activated.
    /// </summary>
    void Update()
    {
        float alpha = m_LobbyCanvas[0].alpha;
        if (alpha != m_LobbyCanvasAlpha)
        {
            if (alpha < m_LobbyCanvasAlpha)
            {
                alpha += Time.deltaTime / 0.25f;
                if (alpha > m_LobbyCanvasAlpha)
                {
                    m_FadeComplete = true;
                    alpha = m_LobbyCanvasAlpha;
                }
            }
            else
            {
                alpha -= Time.deltaTime / 0.25f;
                if (alpha <= m_LobbyCanvasAlpha)
                {
                    alpha = m_LobbyCanvasAlpha;
                    if (alpha == 0.0f)
                    {
                        NetworkWait.Close();
                    }
                }
            }
            for (int i = 0; i < m_LobbyCanvas.Length; i++)
            {
                m_LobbyCanvas[i].alpha = alpha;
                if (m_LobbyCanvasAlpha == 0.0f && m_LobbyCanvas[i].gameObject.activeInHierarchy == false)
                {
                    continue;
                }
                m_LobbyCanvas[i].gameObject.SetActive((alpha == 0.0f) ? false : true);
            }
        }
    }

    /// <summary>
    /// Set at the end of the first LoginResult. Afterwards a plain reconnect's login result only
    /// closes the wait overlay, and AutoLogin shows the reconnect popup instead of the connect-fail
    /// popup.
    /// </summary>
    private bool m_Launch = false;
    public bool Launch { get { return m_Launch; } }

    /// <summary>
    /// Empty until set_environment_value arrives, so every value reads as 0 before then.
    /// </summary>
    int[] m_EnvironmentValue = new int[0] { };

    /// <summary>
    /// Expects a non-negative index; indexes past the received array return 0.
    /// </summary>
    public int GetEnvironmentValue(int idx)
    {
        return (idx < m_EnvironmentValue.Length) ? m_EnvironmentValue[idx] : 0;
    }

    public bool PackageSale { get { return (GetEnvironmentValue((int)EnvironmentValue.packagesale) != 0) ? true : false; } }

    /// <summary>
    /// Dispatch for every packet from GameManager's network. Login-related cases advance
    /// m_LoginState, which the login coroutines poll.
    /// </summary>
    public void OnPacket(Protocol.ReadStream stream)
    {
        switch ((PACKET)stream.GetID())
        {
            case PACKET.create_account_result:
                SetLoginState(LoginState.CreateComplete);
                break;
            case PACKET.social_id_updated:
                if (m_UpdateToSocialNickname)
                {
                    m_UpdateToSocialNickname = false;
                    SendSocialName(Social.localUser.userName);
                }
                break;
            case PACKET.login_account_result:
                {
                    // A linked Facebook account puts the state into FacebookRequest, which
                    // LoginResult checks, unless an earlier failed Facebook init stored
                    // facebook_off.
                    int facebooklogin = stream.GetInt("facebooklogin");
                    if (facebooklogin != 0 && LocalPrefs.GetInt("facebook_off", 0) == 0)
                    {
                        SetLoginState(LoginState.FacebookRequest);
                    }
                    string country = stream.GetString("country");
                    string language = stream.GetString("language");
                    m_Country = country;
                    // With no language stored on the server, only country KR forces Korean.
                    // Otherwise the server's language string must be a Language name, or
                    // Enum.Parse throws.
                    if (language == string.Empty)
                    {
                        if (country == "KR" && m_Language != Language.kr)
                        {
                            ChangeLanguage(Language.kr);
                        }
                    }
                    else
                    {
                        Language lan = (Language)Enum.Parse(typeof(Language), language);
                        if (lan != m_Language) ChangeLanguage(lan);
                    }

                    // A normal reconnect after launch only needs the wait overlay closed;
                    // LoginResult runs only for the first login or a social reconnect.
                    if (m_Launch == false || m_SocialReconnect == true)
                    {
                        StartCoroutine(LoginResult());
                    }
                    else
                    {
                        NetworkWait.Close();
                    }
                }
                break;
            case PACKET.gameserver_info_result_ip:
                {
                    string ip = stream.GetString("ip");
                    int port = stream.GetInt("port");
                    ServerInfo info = new ServerInfo();
                    info.addr = ip;
                    info.port = port;
                    m_ServerInfo.Add(info);
                }
                break;
            case PACKET.gameserver_info_result_domain:
                {
                    string domain = stream.GetString("domain");
                    int port = stream.GetInt("port");
                    ServerInfo info = new ServerInfo();
                    info.addr = domain;
                    info.port = port;
                    m_ServerInfo.Add(info);
                }
                break;
            case PACKET.login_account_fail:
                // Stored credentials were rejected, so a new account is created and logged into.
                StartCoroutine(LoginAccount(true));
                break;
            case PACKET.create_popup:
                int updatetype = stream.GetInt("type");
                // Types above 2 are ignored and the previous value is kept.
                if (updatetype > 2) break;
                m_UpdateType = updatetype;
                break;
            case PACKET.set_environment_value:
                int[] evalue = (int[])stream.GetIntArray("value");
                m_EnvironmentValue = evalue;
                break;
            case PACKET.social_login_result:
                int result = stream.GetInt("result");
                int type = stream.GetInt("type");
                // Only a Facebook result that arrives while LoginResult is in FacebookRequest
                // counts; it ends that wait. Duplication is treated as success and also sends the
                // Facebook profile to the server.
                if (type == (int)Protocol.SOCIAL_TYPE.facebook && m_LoginState == LoginState.FacebookRequest)
                {
                    SetLoginState((result == (int)Protocol.SOCIAL_LOGIN.success || result == (int)Protocol.SOCIAL_LOGIN.duplication) ? LoginState.FacebookLoginSuccess : LoginState.FacebookLoginFail);
                    if (result == (int)Protocol.SOCIAL_LOGIN.duplication)
                    {
                        m_Facebook.RequestProfile((string name, string email, string gender, string age)=>
                        {
                            var stream2 = GameManager.Instance.CreateStream("update_facebook_profile");
                            stream2.Write("email", email);
                            stream2.Write("gender", gender);
                            stream2.Write("name", name);
                            stream2.Write("age", age);
                            GameManager.Instance.Send(stream2);
                        });
                    }
                }
                break;
            case PACKET.reconnect_result:
            case PACKET.server_redirection:
                {
                    string ip = stream.GetString("ip");
                    string domain = stream.GetString("domain");
                    int port = stream.GetInt("port");
                    // Caches a host built from the domain field, with the current time, so
                    // ConnectServer reuses it for the next 30 minutes.
                    LocalPrefs.SetString("ip" + m_PrefIndex, domain + ".gameserver.example");
                    LocalPrefs.SetInt("port" + m_PrefIndex, port);
                    LocalPrefs.SetString("connect_time" + m_PrefIndex, DateTime.Now.ToString());
                    // Only reconnect_result reconnects immediately. A server_redirection only
                    // updates the cache for the next connect.
                    if (stream.GetID() == (int)PACKET.reconnect_result)
                    {
                        StartCoroutine(ReconnectEnter());
                    }
                }
                break;
            case PACKET.purchase_fail:
                m_PurchaseRequest = false;
                break;
            case PACKET.purchase_success:
                // has_more_receipt sets the flag that CheckXSollaReceipt consumes when the lobby
                // opens.
                m_HasXsollaReceipt = stream.GetBool("has_more_receipt");
                m_PurchaseRequest = false;
                break;
        }
    }

    /// <summary>
    /// Drops the current connection, waits for the scene, logs into the game server again, and
    /// re-enters using the last recorded robot, weapon, game type and flag. If the login fails, it
    /// shows a popup and stops.
    /// </summary>
    private IEnumerator ReconnectEnter()
    {
        yield return new WaitForEndOfFrame();
        GameManager.Instance.Disconnect();
        while (m_SceneLoadComplete == false)
        {
            yield return new WaitForSeconds(0.1f);
        }
        yield return StartCoroutine(GameManager.Instance.LoginServer());

        if(GameManager.Instance.IsOnline() == false)
        {
            SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title", "notice_connect_fail_server"), "fadein");
            NetworkWait.Close();
            yield break;
        }

        int robotid = GameManager.Instance.m_RecentCharacterID;
        int weapontype = GameManager.Instance.m_RecentWeaponType;
        int gametype = GameManager.Instance.m_RecentGameType;
        string flag = GameManager.Instance.m_RecentFlag;
        GameManager.Instance.EnterRequest(robotid, weapontype, gametype, flag);
    }

    /// <summary>
    /// Stamping the disconnect time keeps the cached address valid for 30 minutes after the drop
    /// rather than after the last connect.
    /// </summary>
    public void OnDisconnected()
    {
        LocalPrefs.SetString("connect_time" + m_PrefIndex, DateTime.Now.ToString());
    }

    /// <summary>
    /// For each table SKU with a receipt, a non-consumable only turns on noads locally. Consumable
    /// receipts go to the server through PurchaseComplete.
    /// </summary>
    public void CheckInAPPPurchase()
    {
        string[] skus = TableManager.Instance.GetINAPPIDs();
        for (int i = 0; i < skus.Length; i++)
        {
            string receipt = m_InAppPurchaser.GetReceipt(skus[i]);
            if (receipt != null)
            {
                var item = TableManager.Instance.GetInapp(skus[i]);
                if (item.nonconsume == 1)
                {
                    GameManager.Instance.m_MyAssetData.SetInt(AssetType.noads, 1);
                }
                else
                {
                    PurchaseComplete(receipt);
                }
            }
        }
    }

    /// <summary>
    /// Waits up to 5 seconds of real time, unaffected by timeScale, for the purchaser to
    /// initialize. On timeout the receipt check is skipped.
    /// </summary>
    private IEnumerator FlushPurchse()
    {
        float start = Time.realtimeSinceStartup;
        float timeout = 5.0f;
        while (m_InAppPurchaser.IsInitialized() == false)
        {
            if (Time.realtimeSinceStartup - start > timeout)
            {
                yield break;
            }
            yield return new WaitForEndOfFrame();
        }
        CheckInAPPPurchase();
    }

    private bool m_HasXsollaReceipt = false;
    /// <summary>
    /// Runs after a login result. It waits for the bundle download, flushes pending purchases,
    /// finishes any Facebook link, then continues a saved game or opens the lobby, sends the social
    /// login and device-id updates, and finally sets m_Launch.
    /// </summary>
    private IEnumerator LoginResult()
    {
        while (m_DownLoading == true)
        {
            yield return null;
        }
        yield return StartCoroutine(FlushPurchse());

        if (m_LoginState == LoginState.FacebookRequest)
        {
            yield return StartCoroutine(m_Facebook.Init(true, null, 1f));
            if (m_Facebook.IsLoggedIn == true)
            {
                yield return StartCoroutine(FacebookLoginImpl());
                while (m_LoginState == LoginState.FacebookRequest)     // 페이스북 로그인이 끝날때 까지 기다린다.
                {
                    yield return new WaitForEndOfFrame();
                }
            }
            else
            {
                // facebook_off stops later login results from entering FacebookRequest (see
                // OnPacket).
                LocalPrefs.SetInt("facebook_off", 1);
            }
        }

        if (m_SocialReconnect == true)
        {
            if (GameManager.Instance.m_FacebookLogin == 1 && m_Facebook.IsLoggedIn == true)
            {
                UpdateProfileImage();
            }
            m_SceneMain.Refresh();
            m_SocialReconnect = false;
        }

        GameManager.Instance.m_SelectMode = 1;
        // A saved game continues only after the scene is loaded. GoLobby is started without being
        // awaited, so the steps below run while the lobby is still opening.
        if (GameManager.Instance.BackupGame == true)
        {
            while (m_SceneLoadComplete == false)
            {
                yield return new WaitForSeconds(0.1f);
            }
            var stream = GameManager.Instance.CreateStream("continue_game");
            GameManager.Instance.Send(stream);
        }
        else
        {
            StartCoroutine(GoLobby(false));
        }

        // Sends the Play Games login only if sign-in has already supplied an id and the account
        // has no Facebook link.
        if (GameManager.Instance.m_FacebookLogin == 0 && m_SocialID != null && m_SocialID.Length > 1)
        {
            GooglePlayLogin();
        }

        int type = -1;
        type = 0;
        if (type != -1)
        {
            // Sends update_device_id when the account changed (with an empty previous id) or when
            // the same account is on a new device id (with the old one). The trace prefs are then
            // updated so each change is reported once.
            string authid_trace = LocalPrefs.GetString("authid_trace", string.Empty);
            string uuid_trace = LocalPrefs.GetString("uuid_trace", string.Empty);
            string authid = LocalPrefs.GetString("authid", string.Empty);
            string uuid = Gamelib.DeviceID.GetDeviceID();
            string pushid = null;
            if (authid_trace != authid)
            {   // 아이디가 바뀔 때
                SendUpdateDeviceId(uuid, string.Empty, type, pushid != null ? pushid : string.Empty);
                LocalPrefs.SetString("authid_trace", authid);
                LocalPrefs.SetString("uuid_trace", uuid);
            }
            else if (authid_trace == authid && uuid_trace != uuid)
            {   // 아이디는 같지만 uuid가 바뀔 때
                SendUpdateDeviceId(uuid, uuid_trace, type, pushid != null ? pushid : string.Empty);
                LocalPrefs.SetString("uuid_trace", uuid);
            }
        }

        m_Launch = true;
    }

    /// <summary>
    /// Starts single play only after the bundle download and scene load have finished.
    /// </summary>
    public IEnumerator PlayOffline()
    {
        while (m_DownLoading == true)
        {
            yield return null;
        }

        while(m_SceneLoadComplete == false)
        {
            yield return new WaitForSeconds(0.1f);
        }

        SinglePlay.Instance.EnterRequest(10, "player");
    }

    /// <summary>
    /// Clearing the credentials makes LoginAccount create a new account. m_SocialReconnect makes
    /// the following login result run LoginResult again. The wait ends only when
    /// create_account_result arrives.
    /// </summary>
    public IEnumerator LoginGuestAccount()
    {
        SetAuthID(string.Empty, 0);
        m_SocialReconnect = true;
        GameManager.Instance.m_FacebookLogin = 0;
        yield return StartCoroutine(ConnectServer());
        while(m_LoginState != LoginState.CreateComplete)
        {
            yield return new WaitForEndOfFrame();
        }
    }

    public void SendUpdateDeviceId(string device_id, string pre_device_id, int device_type, string onesignal_id)
    {
        var stream = GameManager.Instance.CreateStream("update_device_id");
        stream.Write("device_type", device_type);
        stream.Write("device_id", device_id);
        stream.Write("onesignal_id", onesignal_id);
        stream.Write("pre_device_id", pre_device_id);
        GameManager.Instance.Send(stream);
    }

    public void SendGameServerInfoRequest(int type)
    {
        var stream = GameManager.Instance.CreateStream("gameserver_info_request");
        stream.Write("type", type);
        GameManager.Instance.Send(stream);
    }

    #region Lobby/Ads
    /// <summary>
    /// Opens the lobby. Coming from a game, it may first show a rewarded ad, a review prompt or an
    /// interstitial, and it delays showing lobby objects by half a second. Each call then shows the
    /// start button and robot, raises update prompts, flushes a pending receipt and tells the
    /// server ready_to_play.
    /// </summary>
    public IEnumerator GoLobby(bool fromIngame)
    {
        m_DisplayNotice.ClearList();

        FpsQualityEnble(false);
        HiddenAdsState(false);
        m_SceneMain.SetAlbabotCameraEnable(false);

        if (fromIngame == true)
        {
            if (GameManager.Instance.m_MyAssetData.m_BeforeAdsRevive)
            {   // 로비로 돌아오기 전에 보상형 광고
                GameManager.Instance.m_MyAssetData.m_BeforeAdsRevive = false;
                yield return StartCoroutine(ShowRewardedVideoAds(true));
                GameManager.Instance.m_DailyTimes[(int)SchaduleType.AdsRevive] = System.DateTime.Now;
                GameManager.Instance.SaveData();
                LocalPrefs.SetInt("front_ads_playtime", 0);
            }

            // 평판 요청 팝업
            bool reviewPopup = false;
            int review_playtime = LocalPrefs.GetInt("review_playtime", 0);
            string review_cooltime = LocalPrefs.GetString("review_cooltime", string.Empty);
            DateTime review_cooltime_datetime = (review_cooltime == string.Empty) ? DateTime.MinValue : DateTime.Parse(review_cooltime);
            int review_count = LocalPrefs.GetInt("review_count", 0);
            int ReviewPopupPlayTime = (int)TableManager.Instance.GetConst("ReviewPopupPlayTime").value;
            int ReviewPopupCoolTime = (int)TableManager.Instance.GetConst("ReviewPopupCoolTime").value;
            int ReviewPopupLimit = (int)TableManager.Instance.GetConst("ReviewPopupLimit").value;
            // The prompt needs enough play, an expired cooldown and fewer prompts than the limit.
            // For example, with a limit of 3 and a count of 1, the prompt opens, the count becomes
            // 2, and the next one is possible only after ReviewPopupCoolTime seconds.
            if (review_playtime >= ReviewPopupPlayTime)
            {
                TimeSpan ts = review_cooltime_datetime - DateTime.Now;
                if (ts.TotalSeconds < 0 && review_count < ReviewPopupLimit)
                {
                    LocalPrefs.SetString("review_cooltime", DateTime.Now.AddSeconds(ReviewPopupCoolTime).ToString());
                    LocalPrefs.SetInt("review_count", review_count + 1);
                    SPManager.Instance.Open("PopupQuestion", new PopupQuestionData(PopupType.NORMAL, "popup_guest_pay_title", "game_review_popup", null, delegate { ReviewAndroid(); }), "fadein");
                    reviewPopup = true;
                }
            }

            // 전면 광고
            if (reviewPopup == false && GameManager.Instance.FrontAdsPossible() == true && GameManager.Instance.m_MyAssetData.GetInt(AssetType.noads) == 0)
            {
                yield return StartCoroutine(ShowInterstitialAds());
            }
        }

        if (GameManager.Instance.IsGameplay() == false || fromIngame == true)
        {   // 로비팝업을 닫는다
            SPManager.Instance.Open("Main");
        }
        m_BlackPanel.gameObject.SetActive(false);
        SetLobbyAlpha(1.0f);
        // Enables the loading-logo fade once, then drops the reference so later calls skip it.
        if (m_LoadingBI)
        {   // 로딩화면 BI를 페이드 아웃 시킨다
            m_LoadingBI.enabled = true;
            m_LoadingBI = null;
        }

        m_StartButton.SetActive(true);

        if (fromIngame == true)
        {   // 게임에서 나온 직후는 화면 전환 직전에 숨겼던 오브젝트를 표시하기 위해서     
            yield return new WaitForSeconds(0.5f);
        }
        SetActiveLobbyGameObjects(true);
        // Slot index is the selected bot modulo 10; for example, bot 23 shows slot 3.
        SetActiveLobbyRobot(GameManager.Instance.SelectBot % 10);

        if (m_UpdateType == (int)Protocol.ResultCode.update_normal)
        {
            // The optional update prompt appears once per session; the forced one appears on every
            // lobby entry with a pending update.
            if (m_UpdatePopupRequest == false)
            {
                SPManager.Instance.Open("PopupQuestion", new PopupQuestionData(PopupType.NORMAL, "lobby_mode_popup_title", "string_update_question", null, delegate { ClickUpdate(); }), "fadein");
                m_UpdatePopupRequest = true;
            }
        }
        else if (m_UpdateType == (int)Protocol.ResultCode.update_force)
        {
            SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.FORCE, "lobby_mode_popup_title", "string_update_confirm", 0, delegate { ClickUpdate(); }), "fadein");
        }

        CheckXSollaReceipt();

        var stream = GameManager.Instance.CreateStream("ready_to_play");
        GameManager.Instance.Send(stream);
        // The LoginResult state and m_UpdateType 0 mark the login flow as finished, so the next
        // GoLobby shows no update prompt unless a new create_popup arrives.
        SetLoginState(LoginState.LoginResult);
        m_UpdateType = 0;
        NetworkWait.Close();

        yield return new WaitForSeconds(0.1f);
        m_SceneMain.SetAlbabotCameraEnable(true);
    }

    private bool m_Hidden = false;

    private void ReviewAndroid()
    {
        Application.OpenURL("market://details?id=com.fenlanex.warbotio");
        // A count of 100 fails the review_count check in GoLobby for any ReviewPopupLimit up to
        // 100.
        LocalPrefs.SetInt("review_count", 100);
    }

    /// <summary>
    /// Sends purchase_complete_xsolla once per flag and only while online. The flag is cleared
    /// first, so an offline call leaves it set for a later check.
    /// </summary>
    public void CheckXSollaReceipt()
    {
        if (m_HasXsollaReceipt == true && GameManager.Instance.IsOnline() == true)
        {
            m_HasXsollaReceipt = false;
            var stream = GameManager.Instance.CreateStream("purchase_complete_xsolla");
            GameManager.Instance.Send(stream);
        }
    }

    /// <summary>
    /// Evaluated only while the drone is hidden. It appears if the hidden-ads count is below
    /// HiddenPlayMax and either enough play time has built up or points are below 100; showing it
    /// resets the playtime counter.
    /// </summary>
    public void CheckHiddenAds()
    {
        if (m_Hidden == false)
        {
            int playtime = LocalPrefs.GetInt("playtime", 0);
            int point = GameManager.Instance.m_MyAssetData.GetInt(AssetType.point);
            if (GameManager.Instance.m_MyAssetData.m_HiddenAdsCount < (int)TableManager.Instance.GetConst("HiddenPlayMax").value)
            {
                if ((playtime >= (int)TableManager.Instance.GetConst("HiddenPlayCondition").value) || (point < 100))
                {
                    LocalPrefs.SetInt("playtime", 0);
                    HiddenAdsState(true);
                }
                else
                {
                    HiddenAdsState(false);
                }
            }
            else
            {
                HiddenAdsState(false);
            }
        }
    }

    /// <summary>
    /// Repeated calls with the same value do nothing, so the drone routine starts at most once per
    /// hide/show change.
    /// </summary>
    public void HiddenAdsState(bool hidden)
    {
        if (m_Hidden == hidden)
        {
            return;
        }
        m_Hidden = hidden;
        if (hidden == true)
        {
            StartCoroutine(HiddenAdsStateRoutine());
        }
        else
        {
            m_HiddenAdsDrone.SetActive(false);
            m_SceneMain.UpdateHiddenAdsButton(false, Vector3.zero);
        }
    }

    /// <summary>
    /// Waits until the roulette scene closes, shows the drone, then after 1.5 s gives SceneMain its
    /// viewport position so the button sits over it.
    /// </summary>
    public IEnumerator HiddenAdsStateRoutine()
    {
        while(SPManager.Instance.IsActive("SceneRoulette"))
        {
            yield return new WaitForSeconds(0.1f);
        }
        yield return new WaitForSeconds(0.5f);

        m_HiddenAdsDrone.SetActive(true);
        yield return new WaitForSeconds(1.5f);
        Vector3 pos = m_RobotCamera.WorldToViewportPoint(m_HiddenAdsDrone.transform.position);
        m_SceneMain.UpdateHiddenAdsButton(true, pos);
    }

    public void ClickUpdate()
    {
        Application.OpenURL("market://details?id=com.fenlanex.warbotio");
    }
    #endregion

    #region Ads
    public void OpenNotice(string message, int type = 0, bool simple = false, float showtime = 1.0f)
    {
        // The parameter order differs from DisplayNotice.OpenNotice: simple comes before type.
        m_DisplayNotice.OpenNotice(message, simple, type, showtime);
    }
    public void OpenNotice(int skillid, int value, float showtime = 1.0f)
    {
        m_DisplayNotice.OpenNotice(skillid, value, showtime);
    }

    /// <summary>
    /// Debug mode shows only the message text. Otherwise value is a 0 to 100 percentage: 45 gives
    /// fillAmount 0.45 and the text "45%".
    /// </summary>
    private void DisplayLoading(float value, bool debug, string message)
    {
        if (!m_Loading.activeInHierarchy)
            m_Loading.SetActive(true);

        if (debug)
        {
            m_TextLoadingMessage.text = message;
        }
        else
        {
            m_ImageLoadingGauge.fillAmount = value / 100.0f;
            m_TextLoading.text = value + "%";
        }
    }
    /// <summary>
    /// Bundle location used only when m_UseAssetBundle is set.
    /// </summary>
    public string m_AssetPath = "http://203.0.113.7/walkingbot.io/Asset/WebGL/scene.unity3d";
    /// <summary>
    /// direct_start opens the roulette scene fresh in place of Main; otherwise the already open
    /// roulette spins.
    /// </summary>
    public void RouletteResult(int rewardindex, int chargevalue, bool rewardcharge, bool direct_start, bool inapp)
    {
        if (direct_start)
        {
            SPManager.Instance.Close("Main");
            SPManager.Instance.Open("SceneRoulette", new SceneRouletteData(true, rewardindex, chargevalue, rewardcharge, inapp));
        }
        else
        {
            m_SceneRoulette.StartRoulette(rewardindex, chargevalue, rewardcharge, inapp);
        }
    }

    public void ClosePopupShop()
    {
        m_PopupShop.ClickClose();
    }

    #region ADS
    public void ShowBannerAds()
    {
    }
    public void HideBannerAds()
    {
        m_AdsMediation.HideBannerAds();
    }
    public void DestroyBannerAds()
    {
        m_AdsMediation.DestroyBannerAds();
    }

    public IEnumerator ShowInterstitialAds()
    {
        yield return StartCoroutine(ShowInterstitialAdCoroutine());
    }

    public IEnumerator ShowRewardedVideoAds(bool fromgame)
    {
        yield return StartCoroutine(ShowRewardedVideoAdsCoroutine(fromgame));
    }

    public int m_RewardedVideoAdsFinish { get { return m_AdsMediation.RewardedVideoAdsFinish; } }
    private IEnumerator ShowRewardedVideoAdsCoroutine(bool fromgame)
    {
        yield return StartCoroutine(m_AdsMediation.ShowRewardedVideoAdsCoroutine(fromgame));
    }

    private IEnumerator ShowInterstitialAdCoroutine()
    {
        yield return StartCoroutine(m_AdsMediation.ShowInterstitialAdCoroutine());
    }
    #endregion
    #endregion

    public bool IsSceneLoadingComplete { get { return m_SceneLoadComplete; } }

    /// <summary>
    /// Shows a loading gauge while it downloads the optional bundle (up to 80%) and loads the scene
    /// (simulated up to 99%). It then builds the lobby and popup robots, logs load time, and sets
    /// m_DownLoading and later m_SceneLoadComplete, which other coroutines poll.
    /// </summary>
    private IEnumerator BackgroundLoad()
    {
        m_DownLoading = true;
        m_PopupRobotCamera.enabled = false;
        DisplayLoading(0, false, string.Empty);
        float progress = 0;
        if (m_UseAssetBundle == true)
        {
            while (!Caching.ready)
                yield return null;

            using (WWW www = WWW.LoadFromCacheOrDownload(m_AssetPath, m_AssetBundleVersion))
            {
                yield return www;

                if (!string.IsNullOrEmpty(www.error))
                {
                    DisplayLoading(0, true, "Download Error (#3) : " + www.error);
                    yield break;
                }

                AssetBundle bundle = www.assetBundle;
                while (!www.isDone)
                {
                    // The simulated progress/80 is clamped between the real download progress and
                    // 1, then scaled to 0 to 80. It advances by 2 or 3 per tick.
                    DisplayLoading(Mathf.Clamp((progress / 80), www.progress, 1.0f) * 80, false, string.Empty);
                    yield return new WaitForSeconds(0.1f);
                    progress += UnityEngine.Random.RandomRange(2, 4);
                }
                if (progress > 80) progress = 80;
            }
        }
        // Clearing this lets LoginResult and PlayOffline proceed while the scene is still loading.
        m_DownLoading = false;
        StartCoroutine(GameManager.Instance.LoadScene());
        while (GameManager.Instance.m_LoadScene == false)
        {
            DisplayLoading(progress < 99 ? progress : 99, false, string.Empty);
            yield return new WaitForSeconds(0.1f);
            // Integer RandomRange excludes its maximum, so steps are 1 to 9 below 50% and 1 to 2
            // after. For example, 40 can reach 49; the display is capped at 99 until the scene
            // reports it is loaded.
            progress += UnityEngine.Random.RandomRange(1, progress < 50 ? 10 : 3);
        }
        DisplayLoading(100, false, string.Empty);

        CreateRobot(m_RobotSlots, false);
        CreateRobot(m_PopupRobotSlots, true);

        // Scale follows aspect: 16:9 gives 0.338*1.778 ≈ 0.601.
        m_PopupRobot.transform.localScale = Vector3.one * (0.338f * ((float)Screen.width / (float)Screen.height));


        yield return new WaitForEndOfFrame();

        // Analytics 셋팅
        Dictionary<string, object> customMap = new Dictionary<string, object>();
        customMap.Add("LoadingStartTime", m_StartTime);
        customMap.Add("LoadingFinishTime", Time.realtimeSinceStartup);
        Analytics.LogEvent("LoadingTime", customMap);

        yield return new WaitForSeconds(0.3f);
        m_Loading.SetActive(false);

        SetGlobal(true);
        yield return new WaitForSeconds(0.1f);
        // Set last, after the robots and globals exist, because ReconnectEnter, LoginResult and
        // PlayOffline treat it as "scene usable".
        m_SceneLoadComplete = true;
    }

    
    private List<Animator> m_RobotAnimators = new List<Animator>();
    private List<Animator> m_PopupRobotAnimators = new List<Animator>();

    /// <summary>
    /// Puts one display robot into each of six slots, so slotlist and m_NewPlayerPrefab both need
    /// at least six entries. Gameplay parts (Player, DistanceFade, physics, NavMeshAgent) are
    /// turned off so the robot only animates. Animators are stored in slot order for the SetActive
    /// methods.
    /// </summary>
    private void CreateRobot(GameObject[] slotlist, bool popup)
    {
        for (int i = 0; i < 6; i++)
        {
            GameObject prefab = PlayManager.Instance.m_NewPlayerPrefab[i];
            GameObject robot = Instantiate(prefab) as GameObject;
            robot.transform.SetParent(slotlist[i].transform);
            robot.transform.localScale = Vector3.one;
            robot.transform.localPosition = new Vector3(0, 0, 0);
            robot.transform.localEulerAngles = new Vector3(0, 0, 0);
            Player player = robot.GetComponent<Player>();
            player.SetLobbyMaterial();
            player.enabled = false;
            robot.GetComponent<DistanceFade>().enabled = false;
            Rigidbody rigidbody = robot.GetComponent<Rigidbody>();
            rigidbody.isKinematic = true;
            var anim = robot.GetComponent<Animator>();
            if (popup)
            {
                m_PopupRobotAnimators.Add(anim);
            }
            else
            {
                m_RobotAnimators.Add(anim);
            }
            anim.Play("lobby");
            slotlist[i].AddComponent<RobotScale>();
            
            NavMeshAgent agent = robot.GetComponent<NavMeshAgent>();
            agent.enabled = false;
        }
    }

    /// <summary>
    /// Shows only slot id and restarts its lobby animation. The Count guard covers calls made
    /// before BackgroundLoad has created the robots.
    /// </summary>
    public void SetActiveLobbyRobot(int id)
    {
        for (int i = 0; i < m_RobotSlots.Length; i++)
        {
            m_RobotSlots[i].SetActive(i == id ? true : false);
            if (i == id && i < m_RobotAnimators.Count)
            m_RobotAnimators[i].Play("lobby");
        }
    }
    public void SetActivePopupRobot(int robotid)
    {
        for (int i = 0; i < m_PopupRobotSlots.Length; i++)
        {
            // Uses robotid modulo 10 as the slot, matching GoLobby's SelectBot mapping.
            m_PopupRobotSlots[i].SetActive(i == (robotid % 10) ? true : false);
            if (i == (robotid % 10) && i < m_PopupRobotAnimators.Count)
            m_PopupRobotAnimators[i].Play("lobby");
        }
    }

    public void BuyShopItem(int itemid)
    {
        StartCoroutine(BuyInAppItem(itemid));
    }

    /// <summary>
    /// Connects first if needed, flushes older receipts so they are not mixed with this order, then
    /// sends purchase_request. The result comes back as purchase_success or purchase_fail in
    /// OnPacket.
    /// </summary>
    private IEnumerator BuyInAppItem(int itemid)
    {
        NetworkWait.Open(false, true, -1);
        yield return new WaitForEndOfFrame();

        if (GameManager.Instance.IsOnline() == false)
        {
            yield return StartCoroutine(GameManager.Instance.LoginServer());
            if (GameManager.Instance.IsOnline() == false)
            {
                NetworkWait.Close();
                SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title", "notice_connect_fail_server"), "fadein");
                yield break;
            }
        }

        yield return StartCoroutine(FlushPurchse());

        var stream = GameManager.Instance.CreateStream("purchase_request");
        stream.Write("itemid", itemid);
        stream.Write("xsolla", false);
        GameManager.Instance.Send(stream);
    }

    public void UpdateNickname(string nickname)
    {
        StartCoroutine(UpdateNicknameFunc(nickname));
    }

    private IEnumerator UpdateNicknameFunc(string nickname)
    {
        NetworkWait.Open(true, true, -1);

        if (GameManager.Instance.IsOnline() == false)
        {
            yield return StartCoroutine(GameManager.Instance.LoginServer());
            if (GameManager.Instance.IsOnline() == false)
            {
                NetworkWait.Close();
                SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title", "notice_connect_fail_server"), "fadein");
                yield break;
            }
        }

        var stream = GameManager.Instance.CreateStream("update_nickname");
        stream.Write("nickname", nickname);
        GameManager.Instance.Send(stream);
    }


    public void BuyProductId(string productId, string payload, string productName)
    {
        StartCoroutine(BuyProductIdImpl(productId, payload, productName));
    }

    /// <summary>
    /// Runs the store purchase. If a receipt exists afterwards, it keeps trying to log in (waiting
    /// for the user to dismiss each failure popup) and does not give up until the receipt is sent
    /// to the server.
    /// </summary>
    public IEnumerator BuyProductIdImpl(string productId, string payload, string productName)
    {
        NetworkWait.Open(false, true, -1);
        yield return StartCoroutine(m_InAppPurchaser.BuyProductId(productId, payload, productName));
        string receipt = m_InAppPurchaser.GetReceipt(productId);
        if (receipt != null)
        {
            while (GameManager.Instance.IsOnline() == false)
            {
                NetworkWait.Open(true, true, -1);
                yield return StartCoroutine(GameManager.Instance.LoginServer());
                if (GameManager.Instance.IsOnline() == false)
                {
                    NetworkWait.Close();
                    SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title", "notice_connect_fail_server"), "fadein");
                    while (SPManager.Instance.IsActive("PopupConfirm"))
                    {
                        yield return new WaitForSeconds(0.1f);
                    }
                }
            }
            PurchaseComplete(receipt);
        }
        NetworkWait.Close();
    }
    /// <summary>
    /// Hands the receipt to the purchaser, which calls one of the two callbacks with store-specific
    /// data. Each callback sends its own completion packet.
    /// </summary>
    private void PurchaseComplete(string receipt)
    {
        m_InAppPurchaser.PurchaseComplete(receipt, delegate(string json_text, string signature)
                        {
                            var stream = GameManager.Instance.CreateStream("purchase_complete_googleplay");
                            stream.Write("json_text", json_text);
                            stream.Write("signature", signature);
                            GameManager.Instance.Send(stream);
                        },
                        delegate(string Payload)
                        {
                            var stream = GameManager.Instance.CreateStream("purchase_complete_ios");
                            stream.Write("payload", Payload);
                            GameManager.Instance.Send(stream);
                        });
    }

    public void ConfirmPendingPurchase(string productid, string purchasetoken)
    {
        m_InAppPurchaser.ConfirmPendingPurchase(productid);
    }

    /// <summary>
    /// Same scan as CheckInAPPPurchase, but it stops at the first consumable receipt and sends
    /// nothing. Non-consumables seen before that still turn on noads.
    /// </summary>
    public bool HasPendingReceipt()
    {
        string[] skus = TableManager.Instance.GetINAPPIDs();
        for (int i = 0; i < skus.Length; i++)
        {
            string receipt = m_InAppPurchaser.GetReceipt(skus[i]);
            if (receipt != null)
            {
                var item = TableManager.Instance.GetInapp(skus[i]);
                if (item.nonconsume == 1)
                {
                    GameManager.Instance.m_MyAssetData.SetInt(AssetType.noads, 1);
                }
                else
                {
                    return true;
                }
            }
        }
        return false;
    }

    public void BuyInAppProduct(string id)
    {
        NetworkWait.Open(false, true, -1);

        m_InAppPurchaser.BuyProductId(id, string.Empty, string.Empty);
    }

    private string m_Version;

    public void LoadVersion()
    {
        TextAsset ta = Resources.Load("version") as TextAsset;
        m_Version = (ta != null) ? ta.text : string.Empty;
    }

    public void SetActiveLobbyGameObjects(bool value)
    {
        for (int i = 0; i < m_LobbyGameObjects.Length; i++)
        {
            m_LobbyGameObjects[i].SetActive(value);
        }
    }

    public GameObject[] m_LobbyGameObjects;
    public Texture[] m_GlossyEnv;

    public Vector3 m_LobbyLightEular;

    public bool m_PurchaseRequest = false;
    private bool m_SocialRequest = false;
    public bool m_ResetAddress = false;

    public GameObject[] m_HelpObjects;
    public FadeCanvas m_BlackPanel;

    public DisplayReward m_DisplayReward;

    public Shader m_ColorShader;

    public SceneIngame m_SceneIngame;
    public PopupMatchWait m_PopupMatchWait;

    public MouseOverCheck[] m_Buttons;

    public FpsQuality m_FpsQuality;

    public Minimap m_Minimap;

    public Transform m_RadarRoot;

    public GameObject m_HiddenAdsDrone;

    /// <summary>
    /// The lobby uses environment texture 0 with white sky and ground colors; gameplay uses texture
    /// 1 with the scene's ambient colors, so m_GlossyEnv needs two entries.
    /// </summary>
    public void SetGlobal(bool lobby)
    {
        Shader.SetGlobalTexture("_GlossyEnv", m_GlossyEnv[lobby ? 0 : 1]);
        Shader.SetGlobalVector("_SkyColor", lobby ? new Color(1, 1, 1, 1) : RenderSettings.ambientSkyColor);
        Shader.SetGlobalVector("_GroundColor", lobby ? new Color(1, 1, 1, 1) : RenderSettings.ambientGroundColor);
    }

    public void FacebookLogin()
    {
        StartCoroutine(FacebookLoginImpl());
    }

    public void FacebookLogout()
    {
        m_Facebook.LogOut();
    }

    /// <summary>
    /// Starts Facebook, showing any init error in a popup. If logged in, it connects if needed and
    /// sends facebook_login with the Facebook user id; the outcome arrives as social_login_result.
    /// </summary>
    private IEnumerator FacebookLoginImpl()
    {
        NetworkWait.Open(false, false, 10000);

        yield return StartCoroutine(m_Facebook.Init(true, (string errormsg) =>
        {
            SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title", errormsg), "fadein");
        }, 0f));
        if (m_Facebook.IsLoggedIn == true)
        {
            if (GameManager.Instance.IsOnline() == false)
            {
                yield return StartCoroutine(GameManager.Instance.LoginServer());
                if (GameManager.Instance.IsOnline() == false)
                {
                    NetworkWait.Close();
                    SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title", "notice_connect_fail_server"), "fadein");
                    yield break;
                }
            }
            var stream = GameManager.Instance.CreateStream("facebook_login");
            stream.Write("facebookid", m_Facebook.UserId);
            GameManager.Instance.Send(stream);
        }
        NetworkWait.Close();
    }

    public void PurchaseLog(string productid, float priceAmount, string priceCurrency)
    {
        // Reports the same purchase to both Firebase Analytics and the Facebook component.
        Analytics.LogPurchaseEvent(productid, priceAmount, priceCurrency);
        m_Facebook.PurchaseLog(priceAmount, priceCurrency, productid);
    }

    /// <summary>
    /// Once the profile image URL arrives, SceneMain switches to the Facebook face and WWWImage
    /// loads the picture.
    /// </summary>
    public void UpdateProfileImage()
    {
        m_Facebook.RequestProfileImage((string photoURL)=>
        {
            m_SceneMain.SetFacebookFace(true);
            WWWImage request = GetComponent<WWWImage>();
            request.LoadImage(photoURL);
        });
    }

    private void OnHideUnity(bool isGameShown)
    {
    }

    /// <summary>
    /// Only the first NicknameLength characters are checked against the allowed set, and any other
    /// character cancels sending without notice. Longer names are cut. For example, with length 12,
    /// "Player_One_Long" is sent as "Player_One_L".
    /// </summary>
    private void SendSocialName(string name)
    {
        string valid = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ" + " " + "-" + "_" + "$" + "~" + "^" + "@" + "*" + "(" + ")" + "{" + "}" + "[" + "]";
        int NicknameLength = (int)TableManager.Instance.GetConst("NicknameLength").value;
        for (int i = 0; i < name.Length && i < NicknameLength; i++)
        {
            if (valid.IndexOf(name[i]) == -1)
            {
                return;
            }
        }
        var stream = GameManager.Instance.CreateStream("update_nickname");
        stream.Write("nickname", name.Length > NicknameLength ? name.Substring(0, NicknameLength) : name);
        GameManager.Instance.Send(stream);
    }

    /// <summary>
    /// m_SocialRequest lets only one social login go out until LoginAccount or Reconnect(true)
    /// clears it.
    /// </summary>
    public void GooglePlayLogin()
    {
        if (m_SocialRequest == true)
            return;
        m_SocialRequest = true;
        var stream = GameManager.Instance.CreateStream("googleplay_login");
        stream.Write("googleplayid", m_SocialID);
        GameManager.Instance.Send(stream);
    }

    public void GameCenterLogin()
    {
        if (m_SocialRequest == true)
            return;
        m_SocialRequest = true;
    }

    public void HideHelpObject(bool hide)
    {
        for (int i = 0; i < m_HelpObjects.Length; i++)
        {
            m_HelpObjects[i].SetActive(!hide);
        }
    }

    /// <summary>
    /// Sends the completion in the background and closes the wait overlay at once.
    /// </summary>
    public void CloseXSollaPurchase()
    {
        SendPurchseCompleteXsolla();
        NetworkWait.Close();
    }

    public void SendPurchseCompleteXsolla()
    {
        StartCoroutine(SendPurchseCompleteXsollaImpl());
    }

    /// <summary>
    /// Keeps retrying the login, waiting for each failure popup to be dismissed, and sends
    /// purchase_complete_xsolla only once online.
    /// </summary>
    private IEnumerator SendPurchseCompleteXsollaImpl()
    {
        while (GameManager.Instance.IsOnline() == false)
        {
            NetworkWait.Open(true, true, -1);
            yield return StartCoroutine(GameManager.Instance.LoginServer());
            if (GameManager.Instance.IsOnline() == false)
            {
                NetworkWait.Close();
                SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title", "notice_connect_fail_server"), "fadein");
                while (SPManager.Instance.IsActive("PopupConfirm"))
                {
                    yield return new WaitForSeconds(0.1f);
                }
            }
        }

        var stream = GameManager.Instance.CreateStream("purchase_complete_xsolla");
        GameManager.Instance.Send(stream);
    }

    /// <summary>
    /// The popup camera renders only while display is true. shader swaps in m_ColorShader for every
    /// material, and passing null restores the normal rendering.
    /// </summary>
    public void DisplayUnlockBot(int botid, bool display = true, bool shader = false)
    {
        m_PopupRobotCamera.enabled = display;

        if (shader)
        {
            m_PopupRobotCamera.SetReplacementShader(m_ColorShader, string.Empty);
        }
        else
        {
            m_PopupRobotCamera.SetReplacementShader(null, string.Empty);
        }

        if (display)
        {
            Instance.SetActivePopupRobot(botid);
        }
    }

    public void GameExitQuestion()
    {
        // Registered in Start as the platform exit handler; quitting happens only when the
        // question is confirmed.
        SPManager.Instance.Open("PopupQuestion", new PopupQuestionData("message_exit_game", delegate { GameExit(); }, null), "fadein");
    }

    public void GameExit()
    {
        Application.Quit();
    }

    public void AdTest()
    {
    }

    public string Version { get { return Application.version; } }

    public void FpsQualityEnble(bool enable)
    {
        // GoLobby turns this off on every lobby entry.
        m_FpsQuality.enabled = enable;
    }
}
