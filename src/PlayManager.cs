/*
 * Runs the live actors of a match scene from one MonoBehaviour singleton: robots (local, puppet
 * and ghost copies), bosses, Jaco actors, explosive props, drones, spawned pickups, bomb balls,
 * decals, bullets and HUD pieces, most of them built and recycled through their own ObjectPool.
 * Result methods come in keyed by numeric id, find the actor in the matching list and pass hp,
 * state or effect changes on to it. Hits from missile, sniper and cannon shots, and from shooters
 * still holding the bullet, are queued as delay events, and Update applies each one only once its
 * bullet is no longer in flight. Targeting queries scan the shared m_TargetList, which the create
 * and destroy methods keep in step with the actor lists. UpdatePlayerPosition drives distance
 * fading and streams far pickups out of the scene and back in, while UpdateKill and UpdateCombo
 * keep the local kill, grade and combo counters.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake and returned by Instance, so the most recently awakened PlayManager is the
    /// one every caller reaches.
    /// </summary>
    static PlayManager s_PlayManager;
    /// <summary>
    /// Robots currently in play, puppets included; the id lookups scan it in order and return the
    /// first match, and DestroyActor, LeaveActor and ReleaseAll are the places that take entries
    /// out.
    /// </summary>
    List<Player> m_Players = new List<Player>();
    List<Boss> m_Bosses = new List<Boss>();
    public GameObject[] m_NewPlayerPrefab;
    public GameObject m_HUDPrefab, m_DamagePrefab, m_RecoveryPrefab;

    /// <summary>
    /// Keyed by character id, which _CreatePlayer uses to pick the prefab, so robots of different
    /// characters are pooled apart.
    /// </summary>
    ObjectPool<Player, int> m_PlayerPool;
    /// <summary>
    /// Keyed by WeaponType; _CreateBullet maps each type to its prefab.
    /// </summary>
    ObjectPool<GameObject, WeaponType> m_BulletPool;
    ObjectPool<GameObject, int> m_BulletTracerPool;
    ObjectPool<GameObject, int> m_HUDPool;
    ObjectPool<ExplosionItem, int> m_ExplosionItemPool;
    ObjectPool<Jaco, int> m_JacoPool;
    ObjectPool<Drone, int> m_DronePool;
    ObjectPool<Decal, int> m_DecalPool;
    ObjectPool<SpawnItem, int> m_SpawnItemPool;
    ObjectPool<BombBall, int> m_BombBallPool;
    /// <summary>
    /// Built with the same factory as m_PlayerPool but kept separate, so ghost copies are created
    /// and released through their own pool and ReleasePlayerGhostPool.
    /// </summary>
    ObjectPool<Player, int> m_PlayerGhostPool;

    public GameObject[] m_BulletPrefab;
    public GameObject[] m_DroneBulletPrefab;
    public GameObject m_MegabotBulletPrefab;
    public GameObject m_BulletTracerPrefab;
    public GameObject m_BossPrefab;
    public GameObject[] m_HideResult;
    public GameObject m_JacoPrefab;
    public GameObject m_ExplosionItemPrefab;
    public GameObject[] m_PrefabSpawnItem;
    public GameObject m_DronePrefab;
    public GameObject[] m_DecalPrefab;
    public GameObject m_BombBallPrefab;

    public GameObject m_EnemyRadarPrefab;
    public GameObject m_MegabotRadarPrefab;
    public RectTransform[] m_PadShoot;

    /// <summary>
    /// Running counter that ShootPad takes modulo the pad marker count to pick the next marker in
    /// turn.
    /// </summary>
    int m_Index;
    public Canvas m_HUDCanvas;
    /// <summary>
    /// Half-width of the square around the player inside which unlimited-lifetime pickups stay
    /// live; UpdateSpawnItem moves it by one step per call between m_ScopeItemDistanceMin and
    /// m_ScopeItemDistanceMax.
    /// </summary>
    public int m_ScopeItemDistance;
    public int m_ScopeItemDistanceMax;
    public int m_ScopeItemDistanceMin;
    /// <summary>
    /// Live pickup count at which the scope shrinks; at or below 90 percent of it the scope grows.
    /// </summary>
    public int m_ScopeItemMax;
    public SurvivalZone m_SurvivalZone;
    public MeshRenderer[] m_Holes;
    public MeshRenderer[] m_WallList;

    int m_PopupCount = 0;
    int m_CurrentPoint = 0;
    public bool m_AutoShot = false;
    public bool m_AdvanceShot = false;
    /// <summary>
    /// Flips to true on the first robot built, so player.LoadData runs once for the whole life of
    /// this manager and not again per robot.
    /// </summary>
    bool m_LoadData = false;
    public PlayerControl m_PlayerControl;
    public Camera m_HudCamera, m_UICamera, m_TargetCamera;
    public DisplayTarget m_DisplayTarget;
    public TargetMissile m_TargetMissile;
    public GameObject[] m_Platforms;
    public SpawnGenerator[] m_SpawnGenerator;
    

    /// <summary>
    /// Filled from the constant table in Start; CannonExtraSyncWeight and InLaserBurn read them.
    /// </summary>
    static float s_CannonRange, s_MegaBurnRange;

    public FovAnimation m_FovAnimation;

    /// <summary>
    /// Realtime of the last counted kill; 0 means no kill yet, which makes the first kill start a
    /// new combo.
    /// </summary>
    float m_ComboTimer;
    /// <summary>
    /// True while the UpgradeGrade coroutine is showing a grade change; during that time UpdateKill
    /// only adds up kills in m_PendingKillCount.
    /// </summary>
    bool m_PlayKillAnimation;
    /// <summary>
    /// Kill total collected while the grade animation plays; -1 means nothing is pending.
    /// </summary>
    int m_PendingKillCount = -1;

    bool m_SpawnItem = false;

    /// <summary>
    /// Sequence counters for the Gen...ID methods; each is masked to 14 bits when read.
    /// </summary>
    int m_SpawnItemSeq = 0;
    int m_ExplosionItemSeq = 0;
    int m_JacoSeq = 0;

    /// <summary>
    /// Next slot to overwrite in m_DestroyBot; it wraps to 0 after the last slot, so the buffer
    /// keeps the 16 most recent destroyed robots.
    /// </summary>
    int m_DestroyBotIndex;
    DestroyBot[] m_DestroyBot = new DestroyBot[16];
    /// <summary>
    /// Pending robot-fired hits that Update applies once their bullet has landed; the events are
    /// removed as they are applied.
    /// </summary>
    public List<DelayEvent> m_DelayEvents = new List<DelayEvent>();
    /// <summary>
    /// The same kind of queue for drone bullets, held until the drone no longer holds the bullet
    /// id.
    /// </summary>
    public List<DelayEvent> m_DroneDelayEvents = new List<DelayEvent>();

    List<ExplosionItem> m_ExplosionItems = new List<ExplosionItem>();
    List<Jaco> m_JacoList = new List<Jaco>();
    List<Target> m_TargetList = new List<Target>();
    List<Drone> m_Drones = new List<Drone>();
    List<SpawnItem> m_Parts = new List<SpawnItem>();
    List<SpawnItem> m_Items = new List<SpawnItem>();
    List<SpawnItem> m_Coin = new List<SpawnItem>();
    List<SpawnItem> m_SpecialItem = new List<SpawnItem>();
    /// <summary>
    /// Pickups taken out of the scene for being too far from the player; UpdateWaitSpawnItem
    /// rebuilds them when the player comes close again.
    /// </summary>
    List<WaitSpawnItem> m_WaitSpawnItem = new List<WaitSpawnItem>();
    /// <summary>
    /// Starts at 1000 by 1000 and is overwritten by UpdateMapSize.
    /// </summary>
    Vector2 m_MapSize = new Vector2(1000, 1000);

    public int m_DebugBot = 13;

    public static PlayManager Instance
    {
        get { return s_PlayManager; }
    }

    public Vector2 MapSize
    {
        get { return m_MapSize; }
    }

    public int PopupCount
    {
        get { return m_PopupCount; }
        set { m_PopupCount = value; }
    }

    public int CurrentPoint
    {
        get { return m_CurrentPoint; }
        set { m_CurrentPoint = value; }
    }

    /// <summary>
    /// The game time in seconds, which the own robot's hit log prints.
    /// </summary>
    public float ElapsedTime
    {
        get { return Time.time; }
    }

    /// <summary>
    /// Creates every pool before any Start runs, so other components can ask for pooled objects
    /// from their own Start.
    /// </summary>
    void Awake()
    {
        // Passed as the final constructor argument of each pool below.
        int cnt = 4;
        s_PlayManager = this;
        m_PlayerPool = new ObjectPool<Player, int>(_CreatePlayer, _DeactivePlayer, delegate (Player o) { Destroy(o.gameObject); }, cnt);
        m_BulletPool = new ObjectPool<GameObject, WeaponType>(_CreateBullet, _DeactiveBullet, delegate (GameObject o) { Destroy(o); }, cnt);
        m_BulletTracerPool = new ObjectPool<GameObject, int>(_CreateBulletTracer, _DeactiveBulletTracer, delegate (GameObject o) { Destroy(o); }, cnt);
        m_HUDPool = new ObjectPool<GameObject, int>(_CreateHUD, _DeactiveHUD, delegate (GameObject o) { Destroy(o.gameObject); }, cnt);
        m_ExplosionItemPool = new ObjectPool<ExplosionItem, int>(_CreateExplosionItem, _DeactiveExplosionItem, delegate (ExplosionItem o) { Destroy(o.gameObject); }, cnt);
        m_JacoPool = new ObjectPool<Jaco, int>(_CreateJaco, _DeactiveJaco, delegate (Jaco o) { Destroy(o.gameObject); }, cnt);
        m_DronePool = new ObjectPool<Drone, int>(_CreateDrone, _DeactiveDrone, delegate (Drone o) { Destroy(o.gameObject); }, cnt);
        m_DecalPool = new ObjectPool<Decal, int>(_CreateDecal, _DeactiveDecal, delegate (Decal o) { Destroy(o.gameObject); }, cnt);
        m_SpawnItemPool = new ObjectPool<SpawnItem, int>(_CreateSpawnItem, _DeactiveSpawnItem, delegate (SpawnItem o) { Destroy(o.gameObject); }, cnt);
        m_BombBallPool = new ObjectPool<BombBall, int>(_CreateBombBall, _DeactiveBombBall, delegate (BombBall o) { Destroy(o.gameObject); }, cnt);
        // Shares _CreatePlayer and _DeactivePlayer with m_PlayerPool; only the pool instance
        // differs.
        m_PlayerGhostPool = new ObjectPool<Player, int>(_CreatePlayer, _DeactivePlayer, delegate (Player o) { Destroy(o.gameObject); }, cnt);
    }

    /// <summary>
    /// When the game is not online, spawns the local robot at once with fixed stats and the
    /// m_DebugBot character, then caches the cannon and laser burn ranges from the constant table.
    /// </summary>
    void Start()
    {
        if (GameManager.Instance.IsOnline() == false)
        {
            Instance.CreatePlayer(
                1, // id
                m_DebugBot, // character
                true, // playerCheck
                new Vector3(-10, 4, 0), // position
                Quaternion.identity, // rotation
                "無限挑戦", // nickname
                200, // hp
            0, // powertime
            WeaponType.cannon, // weapontype
            70, // speed
            200, // maxhp
            0, //buff_rangeup
            0, //buff_speed
            0, //buff_spread_attack
            0.0f, //buff_magnetic_timer
            30.0f, //shield
            30.0f, //maxshield
            5.0f, //shield_recover_delay
            1, //buff_reload_speed
            0, // buff_dash_up
            0.0f, // buff_shield_speedup
            0, // skin
            0 // grade
                );
        }

        // Cached statically so the range checks do not query the table on every call.
        s_CannonRange = TableManager.Instance.GetConst("cannon_range").value;
        s_MegaBurnRange = TableManager.Instance.GetConst("MegaBurnRange").value;
    }

    public bool SpawnItem
    {
        set { m_SpawnItem = value; }
    }

    /// <summary>
    /// Walks both delay queues every frame and applies the hits whose bullet has landed; applied
    /// events are removed in place, so the index only advances past events that stay queued.
    /// </summary>
    void Update()
    {
        int i = 0;
        while (i < m_DelayEvents.Count)
        {
            // Both lookups may return null; a missing shooter counts as a landed bullet below.
            Player player = FindPlayer(m_DelayEvents[i].shooter);
            Target target = FindTarget((int)m_DelayEvents[i].targettype, m_DelayEvents[i].target);
            bool update = false;

            // A gone shooter, or a shooter that no longer holds this bullet id, means the shot is
            // over. Megabot shots skip the bullet id test and are decided by dash state further
            // down.
            if (player == null || (player.GetWeaponType() != WeaponType.megabot && player.ContainBulletId(m_DelayEvents[i].bulletid) == false))
            {
                update = true;
            }
            else if (player.GetWeaponType() == WeaponType.sniper)
            {
                // Sniper shots also land by distance. While the stored distance is 0 the frame
                // only records the current distance. After that the hit applies when the bullet is
                // within 0.5 of the target or the distance stops shrinking: stored 12 then 8 keeps
                // waiting, then 9 applies. If the target can't be found the recorded distance
                // stays 0, so the event waits for the bullet id to leave the shooter.
                float distance = (target != null) ? player.GetBulletDistance(target.transform.position, m_DelayEvents[i].bulletid) : 0;
                if (m_DelayEvents[i].bulletdistance != 0.0f)
                {
                    if (distance <= 0.5f || (m_DelayEvents[i].bulletdistance > distance) == false)
                    {
                        update = true;
                    }
                }
                m_DelayEvents[i].bulletdistance = distance;
            }
            else if (player.GetWeaponType() == WeaponType.megabot)
            {
                // A megabot hit is held for as long as the shooter is dashing and applies on the
                // first frame it is not.
                update = (player.IsDash() == false) ? true : false;
            }

            if(update == true)
            {
                int targetid = m_DelayEvents[i].target;
                int targethp = m_DelayEvents[i].targethp;
                int damage = m_DelayEvents[i].damage;
                _CHARACTERTYPE targettype = m_DelayEvents[i].targettype;
                float explosion_time = m_DelayEvents[i].explosion_time;
                int targetshield = m_DelayEvents[i].targetshield;

                // Camera shake and kill counting happen only when the shooter is the locally
                // controlled robot; puppets fall through to the hp update alone.
                if (player != null && player.Puppet == false)
                {
                    if (targettype == _CHARACTERTYPE.Robot && targethp <= 0)
                    {
                        HitCameraEffect();
                        // Each landed lethal hit on a robot adds one to the stored kill count.
                        UpdateKill(GameManager.Instance.m_MyAssetData.GetInt(AssetType.kill) + 1);
                    }else if (targettype == _CHARACTERTYPE.Robot)
                    {
                        player.HitCameraEffect();
                    }
                    else if (targettype == _CHARACTERTYPE.ExplosionItem)
                    {
                        ExplosionItem explosion = FindExplosionItem(targetid);
                        if (explosion != null)
                        {
                            // Marks the prop so its own explosion handling can react once the wave
                            // reaches it.
                            explosion.WaveAfterDestroy = true;
                        }
                    }
                }

                // The attacker is always reported as a robot here, and the megabot flag follows
                // the event's weapon type.
                UpdateHp(targetid, targethp, m_DelayEvents[i].shooter, damage, m_DelayEvents[i].weapontype, targettype,
                    explosion_time, targetshield, m_DelayEvents[i].critical, _CHARACTERTYPE.Robot, (m_DelayEvents[i].weapontype == WeaponType.megabot) ? true : false);
                // Removing without advancing makes the next event slide into index i.
                m_DelayEvents.RemoveAt(i);
            }
            else
            {
                i++;
            }
        }

        i = 0;
        // Same pattern for drones, but the test is only whether the drone is gone or no longer
        // holds the bullet.
        while (i < m_DroneDelayEvents.Count)
        {
            Drone drone = FindDrone(m_DroneDelayEvents[i].shooter);
            if (drone == null || (drone != null && drone.ContainBulletId(m_DroneDelayEvents[i].bulletid) == false))
            {
                int targetid = m_DroneDelayEvents[i].target;
                int targethp = m_DroneDelayEvents[i].targethp;
                int damage = m_DroneDelayEvents[i].damage;
                _CHARACTERTYPE targettype = m_DroneDelayEvents[i].targettype;

                // A kill is counted only when the drone's owner is alive and is the local robot.
                if (drone != null)
                {
                    Player player = FindPlayer(drone.OwnerId);
                    if (player != null && player.IsDead() == false && player.Puppet == false)
                    {
                        if (targettype == _CHARACTERTYPE.Robot && targethp <= 0)
                        {
                            UpdateKill(GameManager.Instance.m_MyAssetData.GetInt(AssetType.kill) + 1);
                        }
                    }
                }

                // Drone hits carry no explosion time or shield value and report the attacker type
                // as Drone.
                UpdateHp(targetid, targethp, m_DroneDelayEvents[i].shooter, damage, m_DroneDelayEvents[i].weapontype, targettype
                    , 0.0f, 0, m_DroneDelayEvents[i].critical, _CHARACTERTYPE.Drone, false);
                m_DroneDelayEvents.RemoveAt(i);
            }
            else
            {
                i++;
            }
        }
    }

    /// <summary>
    /// Bosses are instantiated directly from the prefab rather than pooled, named after the
    /// nickname and tracked in m_Bosses for the boss lookups.
    /// </summary>
    public void CreateBoss(int id, int characterId, Vector3 pos, Quaternion rot, string nickname, int hp)
    {
        GameObject obj = Instantiate(m_BossPrefab);
        obj.name = nickname;
        Boss boss = obj.GetComponent<Boss>();
        boss.Init(id, hp, pos, rot);
        m_Bosses.Add(boss);
    }

    /// <summary>
    /// Public entry for spawning a robot: the local robot gets control, the minimap and the
    /// selected bot, and any other robot becomes a puppet.
    /// </summary>
    public void CreatePlayer(int id, int characterId, bool playerCheck, Vector3 pos, Quaternion rot, string nickname
        ,int hp, int powertime, WeaponType weapontype
        ,float speed, float maxhp, float buff_rangeup, int buff_speed, int buff_spread_attack
        ,float buff_magnetic_timer, float shield, float maxshield, float shield_recover_delay, float buff_reload_speed
        ,int buff_dash_up, float buff_shield_speedup, int skin, int grade)
    {
        if (playerCheck == true)
        {
            Player player = CreatePlayer(id, characterId, pos, rot, true, nickname, hp, powertime, weapontype, speed, maxhp, buff_rangeup, buff_speed, buff_spread_attack, buff_magnetic_timer, shield, maxshield, shield_recover_delay, buff_reload_speed, buff_dash_up, buff_shield_speedup, skin, grade);
            // Hands the robot to the input controller, which makes it the one the player steers.
            m_PlayerControl.SetPlayer(player);
            if (GameMain.Instance.m_Minimap != null)
                GameMain.Instance.m_Minimap.SetTarget(player);
            // Only character ids below 16 are written back as the selected bot.
            if (GameManager.Instance.SelectBot != characterId && characterId < 16)
                GameManager.Instance.SelectBot = characterId;
        }
        else
        {
            Player ghostplayer = CreatePlayer(id, characterId, pos, rot, false, nickname, hp, powertime, weapontype, speed, maxhp, buff_rangeup, buff_speed, buff_spread_attack, buff_magnetic_timer, shield, maxshield, shield_recover_delay, buff_reload_speed, buff_dash_up, buff_shield_speedup, skin, grade);
            // Puppet marks a robot driven by remote data; many methods here skip local-only
            // effects for puppets.
            ghostplayer.Puppet = true;
        }
    }

    /// <summary>
    /// Builds a robot from the pool, attaches a pooled HUD, initialises it, optionally gives it a
    /// ghost and registers it in m_Players and m_TargetList. withghost is true only for the local
    /// robot and the help robot.
    /// </summary>
    Player CreatePlayer(int id, int characterId, Vector3 pos, Quaternion rot, bool withghost, string nickname
        , int hp, int powertime, WeaponType weapontype
        , float speed, float maxhp, float buff_rangeup, int buff_speed, int buff_spread_attack
        , float buff_magnetic_timer, float shield, float maxshield, float shield_recover_delay, float buff_reload_speed
        , int buff_dash_up, float buff_shield_speedup, int skin, int grade)
    {
        Player player = m_PlayerPool.Create(characterId);
        player.gameObject.SetActive(true);
        // The local robot is always named "player"; others keep their nickname as the GameObject
        // name.
        player.gameObject.name = (withghost == true) ? "player" : nickname;
        GameObject hudobj = m_HUDPool.Create(0);
        GameData.Robot robotdata = TableManager.Instance.GetRobot(characterId);
        HUD hud = hudobj.GetComponent<HUD>();
        // The final HUD flag is set when the robot table row for this character has id 16.
        hud.Init(nickname, hp, (int)maxhp, withghost, weapontype, m_HudCamera, grade, (robotdata != null && robotdata.id == 16) ? true : false);
        player.SetHUD(hud, m_HudCamera);
        player.Init(id, characterId, (withghost) ? true : false, nickname, pos, rot, hp, powertime, weapontype, speed, maxhp, buff_rangeup, buff_speed, buff_spread_attack, buff_magnetic_timer, shield, maxshield, shield_recover_delay, buff_reload_speed, buff_dash_up, buff_shield_speedup, skin);
        if (m_LoadData == false)
        {
            m_LoadData = true;

            player.LoadData();
        }

        // Ghosts are only made outside single play; HasGhost later decides whether shot results
        // are replayed or handled as pending kills.
        if (withghost == true && GameManager.Instance.IsSingleplay() == false)
        {
            Player ghostplayer = m_PlayerGhostPool.Create(characterId);
            ghostplayer.gameObject.SetActive(true);

            player.SetGhost(ghostplayer);
        }

        // Both lists must get the robot, or it would be found by id lookups but never targeted, or
        // the other way round.
        m_Players.Add(player);
        m_TargetList.Add(player.gameObject.GetComponent<Target>());
        return player;
    }

    /// <summary>
    /// Spawns a vulcan robot with character 10 at the origin and fixed stats, and gives it to the
    /// local controller.
    /// </summary>
    public void CreateHelpRobot()
    {
        Player player = CreatePlayer(1
            , 10 // character
            , new Vector3(0, 0, 0) // position
            , Quaternion.identity // rotation
            , true // withghost
            , "HelpBot" // nickname
            , 200 // hp
            , 0 // powertime
            , WeaponType.vulcan // weapontype
            , 70 // speed
            , 200 // maxhp
            , 0 //buff_rangeup
            , 0 //buff_speed
            , 0 //buff_spread_attack
            , 0.0f // buff_magnetic_timer
            , 0.0f // shield
            , 0.0f // maxshield
            , 0.0f //shield_recover_delay
            , 0.0f // buff_reload_speed
            , 0 // buff_dash_up
            , 0.0f // buff_shield_speedup
            , 0 // skin
            , 0 // grade
        );
        if (player != null)
        {
            // Set to 0 before the controller takes the robot.
            player.DirectionX = 0;
            m_PlayerControl.SetPlayer(player);
        }
    }

    /// <summary>
    /// Looks up a nickname among the 16 most recently destroyed robots; returns an empty string
    /// when the id has been overwritten or never recorded.
    /// </summary>
    public string FindBotNickname(int id)
    {
        for (int i = 0; i < m_DestroyBot.Length; i++)
        {
            if (m_DestroyBot[i] != null && m_DestroyBot[i].id == id)
                return m_DestroyBot[i].nickname;
        }
        return string.Empty;
    }

    public void SetMegabotTimeout(int id)
    {
        Player player = FindPlayer(id);
        if (player != null && player.IsDead() == false)
        {
            player.SetMegabotTimeout();
        }
    }

    /// <summary>
    /// Removes a robot's drones, records its id and nickname in the ring buffer, strips its HUD and
    /// target entry, and then either returns it to the pool or lets it decay in place. When
    /// singlebot_respawn is set, a replacement single-play bot is requested.
    /// </summary>
    public void DestroyActor(int id, bool decay, bool singlebot_respawn)
    {
        // Passing true removes every drone owned by this id rather than a drone with this id.
        DestroyDrone(id, true);
        for (int i = 0; i < m_Players.Count; i++)
        {
            // Robots already decaying are skipped, so a second destroy call for the same id does
            // nothing.
            if (m_Players[i].Id == id && !m_Players[i].IsDecay())
            {
                // Ring write: after slot 15 the index wraps to 0 and the oldest record is
                // overwritten.
                m_DestroyBot[m_DestroyBotIndex] = new DestroyBot(m_Players[i].Id, m_Players[i].Nickname);
                m_DestroyBotIndex++;
                if (m_DestroyBotIndex > m_DestroyBot.Length - 1)
                    m_DestroyBotIndex = 0;
                m_Players[i].ClearBombBall(false);
                m_Players[i].hud.DestroyHUD();
                m_Players[i].SetHUD(null, null);
                // The target entry goes before the list removal so the robot can no longer be
                // picked by any targeting query.
                RemoveTargetList(m_Players[i], null, null);

                Player player_tmp = m_Players[i];
                m_Players.RemoveAt(i);

                // Without decay the robot goes straight back to the pool; with decay it stays
                // active and SetDecay takes over.
                if (!decay)
                {
                    ReleasePlayerPool(player_tmp);
                }
                else
                {
                    player_tmp.SetDecay();
                }
                if (singlebot_respawn)
                    SinglePlay.Instance.CreateSingleBot();

                // Only the first matching robot is handled.
                break;
            }
        }
    }

    /// <summary>
    /// Like DestroyActor but leaves no entry in the destroyed-bot buffer, skips the bomb ball
    /// cleanup and hands the robot to its own Leave rather than to the pool.
    /// </summary>
    public void LeaveActor(int id)
    {
        DestroyDrone(id, true);
        for (int i = 0; i < m_Players.Count; i++)
        {
            if (m_Players[i].Id == id)
            {
                m_Players[i].hud.DestroyHUD();
                m_Players[i].SetHUD(null, null);
                RemoveTargetList(m_Players[i], null, null);
                m_Players[i].Leave();
                m_Players.RemoveAt(i);
                break;
            }
        }
    }
    /// <summary>
    /// Removes the first target entry that Target.Compare matches against the given robot, prop or
    /// Jaco; callers pass null for the two they are not removing.
    /// </summary>
    void RemoveTargetList(Player player, ExplosionItem exitem, Jaco jaco)
    {
        for (int i = 0; i < m_TargetList.Count; i++)
        {
            if (m_TargetList[i].Compare(player, exitem, jaco) == true)
            {
                m_TargetList.RemoveAt(i);
                break;
            }
        }
    }

    public void ReleasePlayerPool(Player player)
    {
        m_PlayerPool.Release(player);
    }

    public void ReleasePlayerGhostPool(Player player)
    {
        m_PlayerGhostPool.Release(player);
    }

    /// <summary>
    /// Forwards a movement sync to every robot with the id; the loop has no break, so duplicates
    /// all receive it.
    /// </summary>
    public void UpdateSync
    (int id
    , int walkstate, float xx, float yy, float dirx, float diry
    , float posx, float posy, float posz)
    {
        for (int i = 0; i < m_Players.Count; i++)
        {
            if (m_Players[i].Id == id)
            {
                m_Players[i].UpdateSync(walkstate, xx, yy, dirx, posx, posy, posz);
            }
        }
    }

    /// <summary>
    /// Same for bosses, forwarding state, facing and both positions.
    /// </summary>
    public void UpdateBossSync(int id, int state, float dirx, Vector3 pos, Vector3 targetpos)
    {
        for (int i = 0; i < m_Bosses.Count; i++)
        {
            if (m_Bosses[i].Id == id)
            {
                m_Bosses[i].UpdateSync(state, dirx, pos, targetpos);
            }
        }
    }
    /// <summary>
    /// Returns the closest robot strictly within dis by straight-line distance, skipping robots in
    /// power mode; null when none qualifies.
    /// </summary>
    public Player FindNearPlayer(Vector3 position, float dis)
    {
        Player oulier = null;
        float outdis = 0.0f;

        for (int i = 0; i < m_Players.Count; i++)
        {
            if (m_Players[i].PowerMode())
                continue;

            float distance = (m_Players[i].transform.position - position).magnitude;
            if (Mathf.Abs(distance) < dis)
            {
                if (oulier == null || distance < outdis)
                {
                    oulier = m_Players[i];
                    outdis = distance;
                }
            }
        }
        return oulier;
    }

    /// <summary>
    /// Returns the closest living prop within dis, but measures with Distance, the larger of the x
    /// and z gaps, so the search area is a square.
    /// </summary>
    public ExplosionItem FindNearExplosionItem(Vector3 position, float dis)
    {
        ExplosionItem oulier = null;
        float outdis = 0.0f;
        for (int i = 0; i < m_ExplosionItems.Count; i++)
        {
            if (m_ExplosionItems[i].IsDead() == false)
            {
                float distance = Distance(m_ExplosionItems[i].transform.position - position);
                if (Mathf.Abs(distance) < dis)
                {
                    if (oulier == null || distance < outdis)
                    {
                        oulier = m_ExplosionItems[i];
                        outdis = distance;
                    }
                }
            }
        }
        return oulier;
    }

    /// <summary>
    /// Nearest robot around a crash point other than the shooter; the comparison is done by
    /// Target.CheckDistance through the ref arguments.
    /// </summary>
    public Target FindCrashBullteTarget(GameObject parent, Vector3 position, float distance)
    {
        Target target = null;
        float minDis = 0.0f;

        for (int i = 0; i < m_TargetList.Count; i++)
        {
            if (m_TargetList[i].gameObject != parent && m_TargetList[i].Type() == _CHARACTERTYPE.Robot)
                m_TargetList[i].CheckDistance(position, distance, ref target, ref minDis);
        }
        return target;
    }

    /// <summary>
    /// Collects every target that Target.Check accepts for the cone given by position, direction,
    /// angle in degrees and range, starting at start_distance.
    /// </summary>
    public Target[] FindAllTarget(GameObject parent, Vector3 pos, Vector3 dir, float angle, float distance, bool inbunker, float start_distance = 0)
    {
        float anglerad = angle * Mathf.Deg2Rad;

        List<Target> targetlist = new List<Target>();
        for (int i = 0; i < m_TargetList.Count; i++)
        {
            if (m_TargetList[i].Check(pos, dir, distance, anglerad, inbunker, start_distance) == true)
            {
                targetlist.Add(m_TargetList[i]);
            }
        }
        return targetlist.ToArray();
    }

    /// <summary>
    /// Collects every target that Target.Check accepts against the given point list and range.
    /// </summary>
    public Target[] FindMissileTarget(GameObject parent, Vector3[] pos, float range)
    {
        List<Target> targetlist = new List<Target>();
        for (int i = 0; i < m_TargetList.Count; i++)
        {
            if (m_TargetList[i].Check(pos, range) == true)
            {
                targetlist.Add(m_TargetList[i]);
            }
        }
        return targetlist.ToArray();
    }

    /// <summary>
    /// Tests targets against a point pushed out along dir. With pos (0,0,0), dir (1,0,0) and
    /// distance 10 the center is (10,0,0), and each target other than parent is checked within
    /// bounddistance of it.
    /// </summary>
    public Target[] FindBoundTarget(GameObject parent, Vector3 pos, Vector3 dir, float distance, float bounddistance)
    {
        Vector3 center = pos + dir * distance;
        List<Target> targetlist = new List<Target>();
        for (int i = 0; i < m_TargetList.Count; i++)
        {
            if (m_TargetList[i].gameObject != parent && m_TargetList[i].CheckDistance(center, bounddistance))
            {
                targetlist.Add(m_TargetList[i]);
            }
        }
        return targetlist.ToArray();
    }

    /// <summary>
    /// Nearest target in a flat cone: dir.y is cleared so the aim ignores height, and Target.Check
    /// keeps the best match through target and minDis.
    /// </summary>
    public Target FindTarget(GameObject parent, Vector3 pos, Vector3 dir, float angle, float distance, bool inbunker)
    {
        Target target = null;
        float anglerad = angle * Mathf.Deg2Rad;
        float minDis = 0.0f;
        dir.y = 0;

        for (int i = 0; i < m_TargetList.Count; i++)
        {
            // Skips only the entry whose robot is the shooter; props and Jaco entries have no
            // Player and are always tested.
            if (m_TargetList[i].Player == null || parent != m_TargetList[i].Player.gameObject)
                m_TargetList[i].Check(pos, dir, distance, ref target, ref minDis, anglerad, inbunker);
        }
        return target;
    }

    /// <summary>
    /// Drone aiming skips explosive props, stealthed robots and every object in passlist, then
    /// keeps the nearest target in the cone.
    /// </summary>
    public Target FindDroneTarget(Vector3 pos, Vector3 dir, float angle, float distance, GameObject[] passlist, bool inbunker)
    {
        Target target = null;
        float anglerad = angle * Mathf.Deg2Rad;
        float minDis = 0.0f;
        for (int i = 0; i < m_TargetList.Count; i++)
        {
            if (m_TargetList[i].m_ExplosionItem != null)
                continue;
            if (m_TargetList[i].Player != null && m_TargetList[i].Player.IsStealth())
                continue;

            bool pass = true;
            for(int j=0; j<passlist.Length; j++)
            {
                if (passlist[j] == m_TargetList[i].gameObject)
                {
                    pass = false;
                    break;
                }
            }
            if(pass == true)
            {
                m_TargetList[i].Check(pos, dir, distance, ref target, ref minDis, anglerad, inbunker);
            }
        }
        return target;
    }

    /// <summary>
    /// Nearest robot by straight-line distance. When the caller is not in a bush, robots with
    /// InBushView set are ignored; the parent, inactive objects, passobject and robots in power
    /// mode are always ignored.
    /// </summary>
    public Player FindTarget(GameObject parent, Vector3 pos, float distance, bool inbush, GameObject passobject = null)
    {
        Player target = null;
        float minDistance = 0.0f;
        for (int i = 0; i < m_Players.Count; i++)
        {
            if (inbush == false && m_Players[i].InBushView() == true)
                continue;

            if (m_Players[i].gameObject != parent && m_Players[i].gameObject.activeInHierarchy == true && m_Players[i].gameObject != passobject
                && m_Players[i].PowerMode() == false)
            {
                float barrel = (m_Players[i].gameObject.transform.position - pos).magnitude;
                if (barrel < distance)
                {
                    if (target == null || barrel < minDistance)
                    {
                        target = m_Players[i];
                        minDistance = barrel;
                    }
                }
            }
        }
        return target;
    }

    /// <summary>
    /// Copies parts, items, coins and special items into one list on each call, then returns the
    /// nearest visible pickup not inside a hole and strictly closer than distance.
    /// </summary>
    public SpawnItem FindItem(Vector3 pos, float distance)
    {
        SpawnItem find = null;
        float minDistance = 0.0f;

        List<SpawnItem> searchlist = new List<SpawnItem>();
        for (int i = 0; i < m_Parts.Count; i++)
        {
            searchlist.Add(m_Parts[i]);
        }
        for (int i = 0; i < m_Items.Count; i++)
        {
            searchlist.Add(m_Items[i]);
        }
        for (int i = 0; i < m_Coin.Count; i++)
        {
            searchlist.Add(m_Coin[i]);
        }
        for (int i = 0; i < m_SpecialItem.Count; i++)
        {
            searchlist.Add(m_SpecialItem[i]);
        }

        for (int i = 0; i < searchlist.Count; i++)
        {
            if (searchlist[i].IsHide() == false && InHole(searchlist[i].transform.position) == false)
            {
                float barrel = (searchlist[i].transform.position - pos).magnitude;
                if (barrel < distance)
                {
                    if (find == null || barrel < minDistance)
                    {
                        find = searchlist[i];
                        minDistance = barrel;
                    }
                }
            }
        }
        return find;
    }

    /// <summary>
    /// Nearest active target around position other than parent, any type, used for knockback.
    /// </summary>
    public Target FindKnockBackTarget(GameObject parent, Vector3 position, float distance)
    {
        Target target = null;
        float minDis = 0.0f;

        for (int i = 0; i < m_TargetList.Count; i++)
        {
            if (m_TargetList[i].gameObject != parent && m_TargetList[i].gameObject.activeInHierarchy == true)
                m_TargetList[i].CheckDistance(position, distance, ref target, ref minDis);
        }
        return target;
    }

    /// <summary>
    /// First robot with the id, or null.
    /// </summary>
    public Player FindPlayer(int id)
    {
        for (int i = 0; i < m_Players.Count; i++)
        {
            if (m_Players[i].Id == id)
            {
                return m_Players[i];
            }
        }
        return null;
    }

    /// <summary>
    /// First robot that is not a puppet, which is how the local robot is found.
    /// </summary>
    public Player FindPlayer()
    {
        for (int i = 0; i < m_Players.Count; i++)
        {
            if (m_Players[i].Puppet == false)
            {
                return m_Players[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Empty string when no robot has the id.
    /// </summary>
    public string FindNickname(int id)
    {
        for (int i = 0; i < m_Players.Count; i++)
        {
            if (m_Players[i].Id == id)
            {
                return m_Players[i].Nickname;
            }
        }
        return string.Empty;
    }

    public Jaco FindJaco(int id)
    {
        for (int i = 0; i < m_JacoList.Count; i++)
        {
            if (m_JacoList[i].Id == id)
            {
                return m_JacoList[i];
            }
        }
        return null;
    }

    public Boss FindBoss(int id)
    {
        for (int i = 0; i < m_Bosses.Count; i++)
        {
            if (m_Bosses[i].Id == id)
            {
                return m_Bosses[i];
            }
        }
        return null;
    }

    public ExplosionItem FindExplosionItem(int id)
    {
        for (int i = 0; i < m_ExplosionItems.Count; i++)
        {
            if (m_ExplosionItems[i].Id == id)
            {
                return m_ExplosionItems[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Queues a hit so Update can apply it when the bullet lands. If the shooter can't be found
    /// there is no bullet to wait for, so the hit is applied at once.
    /// </summary>
    public void AddDelayEvent(int id, int targetid, int targethp, int damage, WeaponType bombtype, _CHARACTERTYPE targettype, float explosion_time, int target_shield, int bulletid, bool critical)
    {
        Player shooter = FindPlayer(id);
        if (shooter == null)
        {
            UpdateHp(targetid, targethp, id, damage, bombtype, targettype, explosion_time, target_shield, critical, _CHARACTERTYPE.Robot, (bombtype == WeaponType.megabot) ? true : false);
            return;
        }
        DelayEvent info = new DelayEvent();
        info.shooter = id;
        info.target = targetid;
        info.targethp = targethp;
        info.damage = damage;
        // The shooter's shot count at queue time is stored with the event.
        info.shootcount = shooter.ShootCount;
        info.weapontype = bombtype;
        info.targettype = targettype;
        info.explosion_time = explosion_time;
        info.targetshield = target_shield;
        info.bulletid = bulletid;
        info.critical = critical;
        m_DelayEvents.Add(info);
    }

    /// <summary>
    /// Queues a drone grenade hit. If the drone can't be found, the hit is not queued and no hp
    /// update is made.
    /// </summary>
    public void AddDroneDelayEvent(int id, int targetid, int targethp, int damage, _CHARACTERTYPE targettype, int bulletid, int targetshield)
    {
        Drone drone = FindDrone(id);
        if (drone == null)
            return;
        DelayEvent info = new DelayEvent();
        info.shooter = id;
        info.target = targetid;
        info.targethp = targethp;
        info.damage = damage;
        info.shootcount = drone.m_ShootCount;
        info.weapontype = WeaponType.drone_grenade;
        info.targettype = targettype;
        info.bulletid = bulletid;
        info.targetshield = targetshield;
        info.critical = false;
        m_DroneDelayEvents.Add(info);
    }

    public void UpdateBombDamage(int id, int targetid, int targethp, int damage, WeaponType bombtype, _CHARACTERTYPE targettype, float explosion_time, int bulletid, int targetshield, bool critical)
    {
        AddDelayEvent(id, targetid, targethp, damage, bombtype, targettype, explosion_time, targetshield, bulletid, critical);
    }

    public void UpdateDroneBombDamage(int id, int ownerid, _CHARACTERTYPE targettype, int targetid, int targethp, int damage, int bulletid, int targetshield)
    {
        AddDroneDelayEvent(id, targetid, targethp, damage, targettype, bulletid, targetshield);
    }

    /// <summary>
    /// Passes an explosive prop's blast to the robot or prop it hit, which waits on the blast
    /// itself; other target types are ignored.
    /// </summary>
    public void UpdateExplosionItemDamage(int id, int targetid, int targethp, int damage, _CHARACTERTYPE targettype, bool direct_explosion, Vector3 pos, int attackerid, bool myself, int targetshield)
    {

        if (targettype == _CHARACTERTYPE.Robot)
        {
            Player player = FindPlayer(targetid);
            if (player != null)
            {
                player.WaitExplosionItem(id, targethp, damage, pos, attackerid, myself, targetshield);
            }
        }
        else if (targettype == _CHARACTERTYPE.ExplosionItem)
        {
            ExplosionItem ex = FindExplosionItem(targetid);
            if (ex != null)
            {
                ex.WaitExplosionItem(id, targethp, damage);
            }
        }
    }

    public void UpdateBossAttack(int id, int targetid, int targethp, int attacktype, int damage)
    {
    }

    /// <summary>
    /// Applies a final hp value to a Jaco, prop or robot by id; ids that no longer exist are
    /// ignored. For props the update is routed to Explosion with the explosion time.
    /// </summary>
    public void UpdateHp(int id, int hp, int attackerid, int damage, WeaponType attackerweapon, _CHARACTERTYPE targettype
        , float explosion_time, int target_shield, bool critical, _CHARACTERTYPE attackertype, bool megabotbomb)
    {
        if (targettype == _CHARACTERTYPE.Jaco)
        {
            Jaco jaco = FindJaco(id);
            if (jaco != null)
            {
                jaco.UpdateHp(hp, attackerid, damage, attackerweapon, critical, attackertype);
            }

        }
        else if (targettype == _CHARACTERTYPE.ExplosionItem)
        {
            ExplosionItem ex = FindExplosionItem(id);
            if (ex != null)
            {
                ex.Explosion(hp, attackerid, damage, attackerweapon, explosion_time);
            }
        }
        else if (targettype == _CHARACTERTYPE.Robot)
        {
            Player player = FindPlayer(id);
            if (player != null)
            {
                player.UpdateHp(hp, attackerid, damage, attackerweapon, target_shield, false, critical, false, attackertype, megabotbomb);
            }
        }
    }

    /// <summary>
    /// hp is the new value and is passed on unchanged.
    /// </summary>
    public void UpdateHpRecovery(int id, int hp)
    {
        Player player = FindPlayer(id);
        if (player != null)
        {
            player.UpdateHpRecovery(hp);
        }
    }

    public void UpgradeSkin(int id, int skin)
    {
        Player player = FindPlayer(id);
        if (player != null)
        {
            player.UpgradeSkin(skin, true);
        }
    }

    public void UpgradeParts(int id, int type)
    {
        Player player = FindPlayer(id);
        if (player != null)
        {
            player.UpgradeParts(type);
        }
    }

    /// <summary>
    /// Strength, duration and speed of the camera wave used when the local robot lands a kill.
    /// </summary>
    public float m_HitSuccessWavePower = 7.0f;
    public float m_HitSuccessWaveTime = 0.75f;
    public float m_HitSuccessWaveSpeed = 7.0f;
    public void HitCameraEffect()
    {
        CameraEffect.Instance.Wave(m_HitSuccessWavePower, m_HitSuccessWaveTime, m_HitSuccessWaveSpeed);
    }

    /// <summary>
    /// Handles a resolved single-target shot. A robot with a ghost gets only camera effects and
    /// kill counting, a robot without one replays the shot on its model, and the hp change is then
    /// queued or applied depending on the weapon. A missing attacker gets the hp change at once and
    /// nothing else.
    /// </summary>
    public void ShootTestResult(int id, Vector3 targetpos, int targetid, int targethp, WeaponType attackerweapon, int damage, _CHARACTERTYPE targettype, float explosion_time, int target_shield, int bulletid, bool critical, int fall)
    {
        Player attacker = FindPlayer(id);
        if (attacker == null)
        {
            UpdateHp(targetid, targethp, id, damage, attackerweapon, targettype, explosion_time, target_shield, critical, _CHARACTERTYPE.Robot, false);
            return;
        }

        // Ghost-owning robots are handled as pending kills here: the shot is not replayed on the
        // model.
        bool pendingkill = attacker.HasGhost();

        if (pendingkill)
        {
            // Missile, cannon and sniper kills are counted later, when Update applies their delay
            // event.
            if (attackerweapon != WeaponType.missile && attackerweapon != WeaponType.cannon && attackerweapon != WeaponType.sniper)
            {
                if (attacker.Puppet == false && targettype == _CHARACTERTYPE.Robot && targethp <= 0)
                {
                    HitCameraEffect();
                    UpdateKill(GameManager.Instance.m_MyAssetData.GetInt(AssetType.kill) + 1);
                }
                else if (attacker.Puppet == false && targettype == _CHARACTERTYPE.Robot)
                {
                    attacker.HitCameraEffect();
                }
            }
        }
        else
        {
            // Without a ghost the shot is replayed: the target's transform is looked up by type so
            // the effect can follow it.
            attacker.SetShootState(ShootState.Shoot);
            Transform target = null;
            if (targetid != 0)
            {
                if (targettype == _CHARACTERTYPE.Jaco)
                {
                    Jaco jaco = FindJaco(targetid);
                    if (jaco != null)
                    {
                        target = jaco.gameObject.transform;
                    }
                }
                else if (targettype == _CHARACTERTYPE.ExplosionItem)
                {
                    ExplosionItem explosion = FindExplosionItem(targetid);
                    if (explosion != null)
                    {
                        target = explosion.gameObject.transform;
                    }
                }
                else if (targettype == _CHARACTERTYPE.Robot)
                {
                    Player player = FindPlayer(targetid);
                    if (player != null)
                    {
                        target = player.gameObject.transform;
                    }
                }
            }

            // A damage of 0 is passed on as true in this argument.
            attacker.ShootTestResult(attackerweapon, targetpos, target, damage == 0 ? true : false, bulletid, fall);
        }

        // Slow weapons wait for the bullet, but only when a target id is given; a miss with id 0
        // queues nothing.
        if (attackerweapon == WeaponType.missile || attackerweapon == WeaponType.sniper || attackerweapon == WeaponType.cannon)
        {
            if (targetid != 0)
            {
                AddDelayEvent(id, targetid, targethp, damage, attackerweapon, targettype, explosion_time, target_shield, bulletid, critical);
            }
        }
        else
        {
            UpdateHp(targetid, targethp, id, damage, attackerweapon, targettype, explosion_time, target_shield, critical, _CHARACTERTYPE.Robot, false);
        }

        // A cannon shot also raises the sync weight of ghost-owning robots near the impact.
        if (attackerweapon == WeaponType.cannon)
            CannonExtraSyncWeight(targetpos);
    }

    /// <summary>
    /// Adds 0.75 sync weight to each living ghost-owning robot within 1.5 times the cannon range,
    /// measured as the larger of the x and z gaps. With cannon_range 10 a robot 14 units away on x
    /// gets it and one 15 away does not.
    /// </summary>
    public void CannonExtraSyncWeight(Vector3 targetpos)
    {
        float cannonrange = s_CannonRange * 1.5f;
        for (int i = 0; i < m_Players.Count; i++)
        {
            if(!m_Players[i].IsDead() && m_Players[i].HasGhost() == true)
            {
                float distance = Distance(m_Players[i].transform.position - targetpos);
                if (distance < cannonrange)
                {
                    m_Players[i].AddExtraSyncWeight(0.75f);
                }
            }
        }
    }

    /// <summary>
    /// Multi-target version of ShootTestResult for one shot; the arrays are read by the same index,
    /// so all must be at least as long as targetid.
    /// </summary>
    public void ShootTestResult(int id, Vector3 targetpos, WeaponType attackerweapon, bool critical, int[] targetid, int[] targethp, int[] targettype, int[] damage, int[] target_shield, int bulletid)
    {
        Player attacker = FindPlayer(id);
        if (attacker == null)
        {
            for (int i = 0; i < targetid.Length; i++)
            {
                UpdateHp(targetid[i], targethp[i], id, damage[i], attackerweapon, (_CHARACTERTYPE)targettype[i], 0.0f, target_shield[i], critical, _CHARACTERTYPE.Robot, false);
            }
            return;
        }
        bool pendingkill = attacker.HasGhost();
        if (pendingkill)
        {
            // Lethal hits on robots are counted first so kill counting runs once per kill and the
            // camera wave once per shot.
            int roboiteminc = 0;
            for (int i = 0; i < targetid.Length; i++)
            {
                if (attacker.Puppet == false && targettype[i] == (int)_CHARACTERTYPE.Robot && targethp[i] <= 0)
                {
                    roboiteminc++;
                }
            }
            for (int i = 0; i < roboiteminc; i++)
            {
                UpdateKill(GameManager.Instance.m_MyAssetData.GetInt(AssetType.kill) + 1);
            }

            // Without a kill, a lighter hit effect plays if any target is a robot, even one that
            // survived.
            if (roboiteminc > 0)
                HitCameraEffect();
            else if (attacker.Puppet == false)
            {
                for (int i = 0; i < targettype.Length; i++)
                {
                    if (targettype[i] == (int)_CHARACTERTYPE.Robot)
                    {
                        attacker.HitCameraEffect();
                        break;
                    }
                }
            }
        }
        else
        {
            attacker.SetShootState(ShootState.Shoot);
            // The multi-target replay passes no target transform and a fall value of 0.
            attacker.ShootTestResult(attackerweapon, targetpos, null, false, bulletid, 0);
        }

        // Only the sniper waits for the bullet here; every other weapon applies the hp changes at
        // once.
        if (attackerweapon == WeaponType.sniper)
        {
            for (int i = 0; i < targetid.Length; i++)
            {
                AddDelayEvent(id, targetid[i], targethp[i], damage[i], attackerweapon, (_CHARACTERTYPE)targettype[i], 0.0f, target_shield[i], bulletid, critical);
            }
        }
        else
        {
            for (int i = 0; i < targetid.Length; i++)
            {
                UpdateHp(targetid[i], targethp[i], id, damage[i], attackerweapon, (_CHARACTERTYPE)targettype[i], 0.0f, target_shield[i], critical, _CHARACTERTYPE.Robot, false);
            }
        }
    }

    /// <summary>
    /// Puts the robot into its shooting state; unknown ids are ignored.
    /// </summary>
    public void ShootReadyResult(int id)
    {
        Player attacker = FindPlayer(id);
        if (attacker == null)
        {
            return;
        }
        attacker.SetShootState(ShootState.Shoot);
    }

    /// <summary>
    /// A drone's shot result: counts a kill when myself is set and the robot dies, plays the shot
    /// on the drone, then applies hp. If the drone is gone only the hp change is applied.
    /// </summary>
    public void ShootDroneResult(int id, _CHARACTERTYPE targettype, int targetid, int targethp, int damage, bool myself, string owner_nickname, int targetshield)
    {
        Drone drone = FindDrone(id);
        if (drone == null)
        {
            UpdateHp(targetid, targethp, id, damage, WeaponType.none, targettype, 0.0f, targetshield, false, _CHARACTERTYPE.Drone, false);
            return;
        }

        if (myself && targettype == _CHARACTERTYPE.Robot && targethp <= 0)
        {
            UpdateKill(GameManager.Instance.m_MyAssetData.GetInt(AssetType.kill) + 1);
        }

        drone.Shoot(targettype, targetid);

        UpdateHp(targetid, targethp, id, damage, WeaponType.none, targettype, 0.0f, targetshield, false, _CHARACTERTYPE.Drone, false);
    }

    /// <summary>
    /// Starts the fall of the first drone with the id; it is not removed from m_Drones here.
    /// </summary>
    public void DropDrone(int id)
    {
        for (int i = 0; i < m_Drones.Count; i++)
        {
            if (m_Drones[i].Id == id)
            {
                m_Drones[i].SetFall();
                break;
            }
        }
    }

    /// <summary>
    /// A cannon bullet that crashed into a robot: effects for the local attacker, the hp change,
    /// then the bullet's removal from the attacker.
    /// </summary>
    public void CannonCrashResult(int attackerid, int targetid
        , int hit_targethp, int hit_damage, int hit_targetshield
        , int bulletid, bool critical, int weapontype, int targettype)
    {
        Player attacker = FindPlayer(attackerid);
        if (attacker == null)
        {
            // The target type is always given as Robot here, whatever targettype holds.
            UpdateHp(targetid, hit_targethp, attackerid, hit_damage, WeaponType.cannon, _CHARACTERTYPE.Robot, 0.0f, hit_targetshield, critical, _CHARACTERTYPE.Robot, false);
            return;
        }

        if (attacker.Puppet == false && hit_targethp <= 0)
        {
            HitCameraEffect();
            UpdateKill(GameManager.Instance.m_MyAssetData.GetInt(AssetType.kill) + 1);
        }
        else if(attacker.Puppet == false)
        {
            attacker.HitCameraEffect();
        }

        UpdateHp(targetid, hit_targethp, attackerid, hit_damage, WeaponType.cannon, _CHARACTERTYPE.Robot, 0.0f, hit_targetshield, critical, _CHARACTERTYPE.Robot, false);
        attacker.RemoveBullet(bulletid, weapontype, targetid, targettype);
    }

    public void PlayContinue(int id, Vector3 pos, int hp)
    {
        Player player = FindPlayer(id);
        if (player != null)
        {
            player.PlayContinue(pos, hp);
        }
    }

    /// <summary>
    /// Only x and y are kept; MapSize exposes the result.
    /// </summary>
    public void UpdateMapSize(float x, float y)
    {
        m_MapSize.x = x;
        m_MapSize.y = y;
    }

    /// <summary>
    /// Pool factory for robots. Character ids of 16 and up use the boss prefab; others use slot
    /// type modulo 10, so character 13 takes slot 3.
    /// </summary>
    public Player _CreatePlayer(int type)
    {
        GameObject roboprefab = null;
        if (type >= 16)
        {
            roboprefab = m_BossPrefab;
        }
        else
        {
            roboprefab = m_NewPlayerPrefab[type % 10];
        }
        GameObject bullet = Instantiate(roboprefab);
        return bullet.GetComponent<Player>();
    }

    public void _DeactivePlayer(Player player)
    {
        player.gameObject.SetActive(false);
    }

    //weapontype에 맞는 총알 생성 및 파괴
    public GameObject _CreateBullet(WeaponType type)
    {
        // Turret vulcan uses bullet slot 7, drone weapons use the drone array (vulcan 0, grenade
        // 1), megabot has its own prefab, and every other type indexes m_BulletPrefab by its enum
        // value.
        GameObject bulletPrefab = null;

        if (type == WeaponType.turret_vulcan)
        {
            bulletPrefab = m_BulletPrefab[7];
        }
        else if (type == WeaponType.drone_vulcan || type == WeaponType.drone_grenade)
        {
            int prefab_type = (type == WeaponType.drone_vulcan) ? 0 : 1;
            bulletPrefab = m_DroneBulletPrefab[prefab_type];
        }
        else if (type == WeaponType.megabot)
        {
            bulletPrefab = m_MegabotBulletPrefab;
        }
        else
            bulletPrefab = m_BulletPrefab[(int)type];

        GameObject bullet = Instantiate(bulletPrefab);
        return bullet;
    }

    public void _DeactiveBullet(GameObject obj)
    {
        obj.SetActive(false);
    }

    /// <summary>
    /// Pooled bullet for the weapon type; the pool may hand back an earlier released one.
    /// </summary>
    public GameObject CreateBullet(WeaponType type)
    {
        return m_BulletPool.Create(type);
    }

    /// <summary>
    /// Returns the bullet to its pool, where _DeactiveBullet disables it.
    /// </summary>
    public void DeactiveBullet(GameObject obj)
    {
        m_BulletPool.Release(obj);
    }

    /// <summary>
    /// Turns the blob shadows of robots, bosses, Jaco actors, props, drones and spawn generators on
    /// or off together.
    /// </summary>
    public void SetActiveShadowblob(bool value)
    {
        for(int i=0; i<m_Players.Count; i++)
        {
            m_Players[i].SetActiveShadowblob(value);
        }
        for (int i = 0; i < m_Bosses.Count; i++)
        {
            m_Bosses[i].SetActiveShadowblob(value);
        }
        for (int i = 0; i < m_JacoList.Count; i++)
        {
            m_JacoList[i].SetActiveShadowblob(value);
        }
        for (int i = 0; i < m_ExplosionItems.Count; i++)
        {
            m_ExplosionItems[i].SetActiveShadowblob(value);
        }
        for (int i = 0; i < m_Drones.Count; i++)
        {
            m_Drones[i].SetActiveShadowblob(value);
        }
        for (int i = 0; i < m_SpawnGenerator.Length; i++)
        {
            m_SpawnGenerator[i].SetActiveShadowblob(value);
        }
    }

    /// <summary>
    /// The type argument is ignored; all tracers share one prefab.
    /// </summary>
    public GameObject _CreateBulletTracer(int type)
    {
        GameObject bullet = Instantiate(m_BulletTracerPrefab);
        return bullet;
    }

    public void _DeactiveBulletTracer(GameObject obj)
    {
        obj.SetActive(false);
    }

    public GameObject CreateBulletTracer(int type)
    {
        return m_BulletTracerPool.Create(type);
    }

    public void DeactiveBulletTracer(GameObject obj)
    {
        m_BulletTracerPool.Release(obj);
    }

    /// <summary>
    /// HUD factory: 0 is the robot HUD, 1 the damage number, 2 the recovery number. The new object
    /// is parented to the HUD canvas and its scale is reset to 1, since the parent's scale would
    /// otherwise carry over.
    /// </summary>
    public GameObject _CreateHUD(int type)
    {
        GameObject hudprefab = null;
        if (type == 0)
        {
            hudprefab = m_HUDPrefab;
        }
        else if (type == 1)
        {
            hudprefab = m_DamagePrefab;
        }
        else if (type == 2)
        {
            hudprefab = m_RecoveryPrefab;
        }

        GameObject hud = Instantiate(hudprefab);
        hud.transform.SetParent(m_HUDCanvas.transform);
        hud.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

        return hud;
    }

    public void _DeactiveHUD(GameObject obj)
    {
        obj.SetActive(false);
    }

    /// <summary>
    /// Returns a HUD object of any type to the shared HUD pool.
    /// </summary>
    public void DestroyHUD(GameObject obj)
    {
        m_HUDPool.Release(obj);
    }


    /// <summary>
    /// Tears the scene down: every pool and the effect manager release their objects, the actor
    /// lists are emptied, control drops its robot, bosses destroy themselves and megabot minimap
    /// marks are removed.
    /// </summary>
    public void ReleaseAll()
    {
        m_PlayerPool.ReleaseAll();
        m_BulletPool.ReleaseAll();
        m_BulletTracerPool.ReleaseAll();
        m_HUDPool.ReleaseAll();
        EffectManager.Instance.ReleaseAll();
        m_ExplosionItemPool.ReleaseAll();
        m_JacoPool.ReleaseAll();
        m_DronePool.ReleaseAll();
        m_DecalPool.ReleaseAll();
        m_SpawnItemPool.ReleaseAll();
        m_BombBallPool.ReleaseAll();
        m_PlayerGhostPool.ReleaseAll();

        m_Players.Clear();
        m_ExplosionItems.Clear();
        m_TargetList.Clear();
        m_JacoList.Clear();
        m_Drones.Clear();

        m_Parts.Clear();
        m_Items.Clear();
        m_Coin.Clear();
        m_SpecialItem.Clear();
        // Burn areas are created by EffectManager, so only the list is cleared here.
        m_BurnList.Clear();

        m_PlayerControl.SetPlayer(null);

        // Bosses are not pooled, so each is destroyed before the list is cleared.
        for (int i = 0; i < m_Bosses.Count; i++)
        {
            m_Bosses[i].DestroyBoss();
        }
        m_Bosses.Clear();

        GameManager.Instance.RemoveAllMegabotMinimap();
    }

    /// <summary>
    /// Distance on the ground plane as the larger of the x and z gaps, ignoring y: (3, 10, -4)
    /// gives 4. Checks built on it cover squares rather than circles.
    /// </summary>
    public float Distance(Vector3 v)
    {
        return Mathf.Max(Mathf.Abs(v.x), Mathf.Abs(v.z));
    }
    
    /// <summary>
    /// Fades each non-ghost robot toward a target alpha based on distance and on bush, bunker and
    /// stealth state, and shows or hides its HUD. UpdateFade receives Time.deltaTime divided by
    /// 0.25 as its step.
    /// </summary>
    public void UpdateDistanceFade(Vector3 position,bool inbush, bool inbunker)
    {
        for (int i = 0; i < m_Players.Count; i++)
        {
            if (m_Players[i].IsGhost)
                continue;
            float dis = Vector3.Magnitude(m_Players[i].transform.position - position);
            // Full alpha up to 68 units, zero from 73, linear between: at 70, 1 - (70 - 68) / 5 =
            // 0.6.
            float percentdis = 1 - Mathf.Clamp((dis - 68.0f) / 5.0f, 0.0f, 1.0f);
            // When the local player is in a bush: robots in view of the bush stay at 1, other
            // robots in a bush go to 0.5, and the rest to 1, each times the distance factor; HUDs
            // stay on.
            if(inbush)
            {
                m_Players[i].UpdateFade(Time.deltaTime / 0.25f, ( (m_Players[i].InBushView() == true) ? 1 : m_Players[i].InBush() == true ? 0.5f : 1.0f) * percentdis);
                m_Players[i].SetHUD(true);
            }else if (inbunker)
            {
                // When the local player is in a bunker, only robots also in a bunker stay visible,
                // and only they keep a HUD.
                percentdis = m_Players[i].UpdateFade(Time.deltaTime / 0.25f, m_Players[i].InBunker() == true ? 1.0f * percentdis : 0.0f);
                m_Players[i].SetHUD(m_Players[i].InBunker() == true ? true:false);
            }
            else if (m_Players[i].IsStealth())
            {
                // Stealthed robots are half visible to their own client and invisible elsewhere.
                percentdis = m_Players[i].UpdateFade(Time.deltaTime / 0.25f, (m_Players[i].Puppet == false) ? 0.5f * percentdis : 0.0f);
                m_Players[i].SetHUD((m_Players[i].Puppet == false) ? true : false);
            }
            else if (m_Players[i].InBush())
            {
                // Robots hidden in a bush fade out; only a non-puppet keeps its HUD.
                percentdis = m_Players[i].UpdateFade(Time.deltaTime / 0.25f, 0);
                m_Players[i].SetHUD((m_Players[i].Puppet == false) ? true : false);
            }
            else if (m_Players[i].InBushView())
            {
                percentdis = m_Players[i].UpdateFade(Time.deltaTime / 0.25f, 1.0f * percentdis);
                m_Players[i].SetHUD(true);
            }
            else if (m_Players[i].InBunker())
            {
                percentdis = m_Players[i].UpdateFade(Time.deltaTime / 0.25f, 1.0f * percentdis);
                // A robot in a bunker, seen from outside, stays visible, but its HUD shows only
                // for puppets.
                m_Players[i].SetHUD((m_Players[i].Puppet == true) ? true : false);
            }
            else
            {
                percentdis = m_Players[i].UpdateFade(Time.deltaTime / 0.25f, 1.0f * percentdis);
                m_Players[i].SetHUD(true);
            }
        }
    }

    /// <summary>
    /// Drone version: picks a target alpha from bush and owner stealth state, then adds a distance
    /// fade from 55 units, using the larger of the x and z gaps.
    /// </summary>
    public void UpdateDistanceFadeDrone(Vector3 position, bool inbush)
    {
        for (int i = 0; i < m_Drones.Count; i++)
        {
            float alpha = 1.0f;
            if (inbush == true)
            {
                // While the player is in a bush the step is plain deltaTime, not divided by 0.25.
                alpha = m_Drones[i].UpdateFade(Time.deltaTime, (m_Drones[i].InBushView() == true) ? 1 : m_Drones[i].InBush() == true ? 0.5f : 1.0f);
            }
            else
            {
                Player player = FindPlayer(m_Drones[i].OwnerId);
                if(player != null && player.IsStealth())
                {
                    // A drone of a stealthed owner follows the owner's rule: half visible locally,
                    // hidden on other clients.
                    alpha = m_Drones[i].UpdateFade(Time.deltaTime / 0.25f, (player.Puppet == false) ? 0.5f : 0.0f);
                }else if (m_Drones[i].InBush())
                {
                    if (m_Drones[i].InBushView() == true)
                    {
                        alpha = m_Drones[i].UpdateFade(Time.deltaTime, 1);
                    }
                    else
                    {
                        alpha = m_Drones[i].UpdateFade(Time.deltaTime, 0.0f);
                    }
                }
                else
                {
                    alpha = m_Drones[i].UpdateFade(Time.deltaTime, 1);
                }
            }

            float dis = Distance(m_Drones[i].transform.position - position);
            if (dis >= 55)
            {
                // From 55 to 60 units the fade falls linearly, 57 giving 0.6, but only when the
                // drone is fully shown: any alpha below 1 zeroes the factor and the fade stays at
                // 1.
                m_Drones[i].DistanceFade.SetFadeAlpha(1 - ((dis - 55) / 5) * ((alpha < 1.0f) ? 0.0f : 1.0f));
            }
        }
    }

    /// <summary>
    /// Jaco actors vanish while the player is in a bunker; otherwise only distance matters.
    /// </summary>
    public void UpdateDistanceFadeJaco(Vector3 position, bool inbunker)
    {
        for (int i = 0; i < m_JacoList.Count; i++)
        {
            float alpha = 1.0f;
            if (inbunker == true)
            {
                alpha = m_JacoList[i].UpdateFade(Time.deltaTime / 0.25f, 0.0f);
            }
            else
            {
                float dis = Distance(m_JacoList[i].transform.position - position);
                if (dis >= 55)
                {
                    // alpha is still 1 in this branch, so the factor is always 1: at 58 units the
                    // fade is 1 - 3 / 5 = 0.4.
                    m_JacoList[i].SetFadeAlpha(1 - ((dis - 55) / 5) * ((alpha < 1.0f) ? 0.0f : 1.0f));
                }
                else
                {
                    m_JacoList[i].SetFadeAlpha(1.0f);
                }
            }
        }
    }
    /// <summary>
    /// Same 55-to-60 distance fade for explosive props, with no state conditions.
    /// </summary>
    public void UpdateDistanceFadeExplosionItem(Vector3 position)
    {
        for (int i = 0; i < m_ExplosionItems.Count; i++)
        {
            float dis = Distance(m_ExplosionItems[i].transform.position - position);
            if (dis >= 55)
            {
                m_ExplosionItems[i].SetFadeAlpha(1 - ((dis - 55) / 5));
            }
            else
            {
                m_ExplosionItems[i].SetFadeAlpha(1.0f);
            }
        }
    }

    /// <summary>
    /// Distance-fades every bomb ball held by any robot; empty slots are skipped.
    /// </summary>
    public void UpdateDistanceFadeBombBall(Vector3 position)
    {
        for(int i=0; i<m_Players.Count; i++)
        {
            for (int j = 0; j < m_Players[i].BombBall.Length; j++)
            {
                if (m_Players[i].BombBall[j] != null)
                {
                    float dis = Distance(m_Players[i].BombBall[j].transform.position - position);
                    if (dis >= 55)
                    {
                        m_Players[i].BombBall[j].SetFadeAlpha(1 - ((dis - 55) / 5));
                    }
                    else
                    {
                        m_Players[i].BombBall[j].SetFadeAlpha(1.0f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pushes every robot strictly inside dis of position outward by the overlap. With dis 5 and a
    /// robot 3 away, gap is 2 and the push is 2 units along the line from position to the robot.
    /// </summary>
    public void UpdatePush(Vector3 position, float dis)
    {
        for (int i = 0; i < m_Players.Count; i++)
        {
            float distance = Distance(m_Players[i].transform.position - position);
            if (distance < dis)
            {
                float gap = dis - distance;
                Vector3 dir = (position - m_Players[i].transform.position).normalized;
                m_Players[i].UpdatePush(dir * gap * -1);
            }
        }
    }

    /// <summary>
    /// Pushes one robot out of other living robots and living props. gap is negative, so dir * gap
    /// * -1 points away from the other object: dis 4 and distance 2 give 1.5 units of push. Props
    /// are skipped while the robot is in knockback.
    /// </summary>
    public void UpdatePush(Player player, float dis)
    {
        for (int i = 0; i < m_Players.Count; i++)
        {
            if (m_Players[i] == player || m_Players[i].IsDead())
                continue;
            float distance = Distance(m_Players[i].transform.position - player.transform.position);
            if (distance < dis)
            {
                float gap = (distance - dis) * 0.75f;
                Vector3 dir = (player.transform.position - m_Players[i].transform.position).normalized;
                player.UpdatePush(dir * gap * -1);
            }
        }
        for (int i = 0; i < m_ExplosionItems.Count; i++)
        {
            if (m_ExplosionItems[i].IsDead() || player.IsKnockBack())
                continue;
            float distance = Distance(m_ExplosionItems[i].transform.position - player.transform.position);
            if (distance < dis)
            {
                float gap = (distance - dis) * 0.75f;
                Vector3 dir = (player.transform.position - m_ExplosionItems[i].transform.position).normalized;
                player.UpdatePush(dir * gap * -1);
            }
        }
    }

    /// <summary>
    /// Running counter that CreateDisplayNumber uses to spread numbers sideways.
    /// </summary>
    static int _rand = 1;
    /// <summary>
    /// Shows or hides the result objects and closes the leave-game popup either way.
    /// </summary>
    public void HideResult(bool hide)
    {
        for (int i = 0; i < m_HideResult.Length; i++)
        {
            m_HideResult[i].SetActive(!hide);
        }
        SPManager.Instance.Close("PopupLeaveGame", string.Empty, null);
    }

    /// <summary>
    /// Per-position refresh from the local robot: fades of robots, Jaco actors, props, drones and
    /// bomb balls, then pickup streaming.
    /// </summary>
    public void UpdatePlayerPosition(Vector3 pos, bool inbush, bool inbunker)
    {
        UpdateDistanceFade(pos, inbush, inbunker);
        UpdateDistanceFadeJaco(pos, inbunker);
        UpdateDistanceFadeExplosionItem(pos);
        UpdateDistanceFadeDrone(pos, inbush);
        UpdateDistanceFadeBombBall(pos);
        UpdateSpawnItem(pos);
    }

    /// <summary>
    /// Footstep volume falls with distance: 0.75 at the boss, 0.425 at 35 units, 0.1 at 70.
    /// </summary>
    void UpdateBossFootStepVolume(Vector3 pos)
    {
        for (int i = 0; i < m_Bosses.Count; i++)
        {
            float dis = Distance(m_Bosses[i].transform.position - pos);
            float val = 0.75f + (-0.65f * dis / 70);
            m_Bosses[i].FootstepVolume = val;
        }
    }

    /// <summary>
    /// Disabling drops the ghost and turns AI off; enabling gives the robot a fresh ghost outside
    /// single play and turns AI on.
    /// </summary>
    public void SetBotEnable(int id, bool enable)
    {
        Player player = FindPlayer(id);
        if (player != null)
        {
            if (enable == false)
            {
                player.ReleaseGhost();
                player.AIEnable(false);
            }
            else
            {
                if (GameManager.Instance.IsSingleplay() == false)
                {
                    Player ghostplayer = m_PlayerGhostPool.Create(player.CharacterId);
                    ghostplayer.gameObject.SetActive(true);

                    player.SetGhost(ghostplayer);
                }
                player.AIEnable(true);
            }
        }

    }

    /// <summary>
    /// Pool factories for props, pickups, Jaco actors and drones; props, Jaco actors and drones use
    /// one prefab each and ignore the type.
    /// </summary>
    public ExplosionItem _CreateExplosionItem(int type)
    {
        GameObject prefab = m_ExplosionItemPrefab;
        GameObject bullet = Instantiate(prefab);
        return bullet.GetComponent<ExplosionItem>();
    }

    public void _DeactiveExplosionItem(ExplosionItem item)
    {
        item.gameObject.SetActive(false);
    }

    /// <summary>
    /// Pickups use the type as an index into m_PrefabSpawnItem; CreateSpawnItem works out that
    /// type.
    /// </summary>
    public SpawnItem _CreateSpawnItem(int type)
    {
        GameObject prefab = m_PrefabSpawnItem[type];
        GameObject bullet = Instantiate(prefab);
        return bullet.GetComponent<SpawnItem>();
    }

    public void _DeactiveSpawnItem(SpawnItem spawnitem)
    {
        spawnitem.gameObject.SetActive(false);
    }

    public Jaco _CreateJaco(int type)
    {
        GameObject prefab = m_JacoPrefab;
        GameObject bullet = Instantiate(prefab);
        return bullet.GetComponent<Jaco>();
    }

    public void _DeactiveJaco(Jaco jaco)
    {
        jaco.gameObject.SetActive(false);
    }

    public Drone _CreateDrone(int type)
    {
        GameObject prefab = m_DronePrefab;
        GameObject bullet = Instantiate(prefab);
        return bullet.GetComponent<Drone>();
    }

    public void _DeactiveDrone(Drone drone)
    {
        drone.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows a floating number from the shared HUD pool. Types 0 and 1 sit 2 units above the target
    /// with a stepped sideways offset, type 2 jumps to a random side, and all three go from the
    /// main camera's viewport into the HUD camera's space.
    /// </summary>
    public void CreateDisplayNumber(Vector3 targetpos, int value, int type, bool critical, bool megabot)
    {
        GameObject hud = m_HUDPool.Create(1);
        hud.SetActive(true);
        if(type == 0 || type == 1)
        {
            Vector3 obj_pos = new Vector3(targetpos.x, targetpos.y + 2.0f, targetpos.z);
            Vector3 screenPoint = Camera.main.WorldToViewportPoint(obj_pos);
            Vector3 targetScreenspace = m_HudCamera.ViewportToScreenPoint(screenPoint);
            // (_rand++ * 25) % 80 steps through offsets: _rand 1 gives -15, 2 gives 10, 3 gives
            // 35, 4 gives -20, plus up to 5 units of random jitter.
            targetScreenspace.x += -40 + (_rand++ * 25 % 80) + UnityEngine.Random.Range(-5f, 5f);
            targetScreenspace.y += UnityEngine.Random.Range(-5f, 5f);
            hud.transform.position = m_HudCamera.ScreenToWorldPoint(targetScreenspace);
        }
        if(type == 2)
        {
            Vector3 screenPoint = Camera.main.WorldToViewportPoint(targetpos);
            Vector3 targetScreenspace = m_HudCamera.ViewportToScreenPoint(screenPoint);
            // Random side: 50 to 100 units right or left, with a vertical offset drawn between the
            // two given bounds.
            int dir = UnityEngine.Random.RandomRange(0, 2);
            float valuex = (dir == 0) ? UnityEngine.Random.RandomRange(50f, 100f) : UnityEngine.Random.RandomRange(-50f, -100f);
            float valuey = (UnityEngine.Random.RandomRange(50f, -100f));

            targetScreenspace.x += valuex;
            targetScreenspace.y += valuey;
            hud.transform.position = m_HudCamera.ScreenToWorldPoint(targetScreenspace);
        }
        
        DisplayDamage damage = hud.GetComponent<DisplayDamage>();
        damage.Init(value, m_HudCamera, type, critical, megabot);
    }

    /// <summary>
    /// Shows gold over the first living local robot, or at the world origin when none is found.
    /// </summary>
    public void DisplayGold(int value)
    {
        Vector3 pos = Vector3.zero;
        for (int i = 0; i < m_Players.Count; i++)
        {
            if (m_Players[i].Puppet == false && !m_Players[i].IsDead())
            {
                pos = m_Players[i].transform.position;
                break;
            }
        }

        CreateDisplayNumber(pos, value, 2, false, false);
    }

    /// <summary>
    /// Pooled Jaco: activated, initialised, then added to m_JacoList and to the target list so it
    /// can be hit.
    /// </summary>
    public void CreateJaco(int id, long seed, int state, float state_timer, Vector3 pivot_pos, Vector3 start_pos, float hp, float speed, bool creation, int spawnidx)
    {
        Jaco jaco = m_JacoPool.Create(0);
        jaco.gameObject.SetActive(true);
        jaco.Init(id, seed, state, state_timer, pivot_pos, start_pos, hp, speed, creation, spawnidx);
        m_JacoList.Add(jaco);
        m_TargetList.Add(jaco.gameObject.GetComponent<Target>());
    }

    /// <summary>
    /// Takes the Jaco out of targeting first, then releases it or lets it decay, and removes it
    /// from the list either way.
    /// </summary>
    public void DestroyJaco(int id, bool decay)
    {
        for (int i = 0; i < m_JacoList.Count; i++)
        {
            if (m_JacoList[i].Id == id)
            {
                RemoveTargetList(null, null, m_JacoList[i]);
                if (!decay)
                {
                    ReleaseJacoPool(m_JacoList[i]);
                }
                else
                {
                    m_JacoList[i].SetDecay();
                }
                m_JacoList.RemoveAt(i);
                break;
            }
        }
    }

    public void ReleaseJacoPool(Jaco jaco)
    {
        m_JacoPool.Release(jaco);
    }

    /// <summary>
    /// Bomb balls are pooled but not tracked here; each robot holds its own array.
    /// </summary>
    public BombBall CreateBombBall(int index, Player parent, GameObject follow, bool creation)
    {
        BombBall ball = m_BombBallPool.Create(0);
        ball.gameObject.SetActive(true);
        ball.Init(index, parent, follow, creation);
        return ball;
    }

    public void ReleaseBombBall(BombBall ball)
    {
        m_BombBallPool.Release(ball);
    }

    /// <summary>
    /// Coroutine: a special drone of the local robot appears after 0.8 seconds, and a normal one
    /// plays the skill sound, before the drone is taken from the pool and registered.
    /// </summary>
    public IEnumerator CreateDrone(int id, int state, int createtime, int owner, int lifetime, int type, bool special)
    {
        Player player = FindPlayer(owner);

        if (player != null && player.Puppet == false && special == true)
        {
            yield return new WaitForSeconds(0.8f);
        }
        if (player != null && player.Puppet == false && special == false)
        {
            SoundManager.Instance.Play("snd_skill_drone", 1.0f);
        }

        Drone drone = m_DronePool.Create(0);
        drone.gameObject.SetActive(true);
        drone.Init(id, state, createtime, owner, lifetime, type, special);
        m_Drones.Add(drone);
    }

    /// <summary>
    /// With owner set, id is an owner id and every drone of that owner is released; otherwise only
    /// the first drone with that id is.
    /// </summary>
    public void DestroyDrone(int id, bool owner)
    {
        if (owner)
        {
            int i = 0;
            // Index advances only when nothing was removed, so neighbours of a removed drone are
            // still checked.
            while (i < m_Drones.Count)
            {
                if (m_Drones[i].OwnerId == id)
                {
                    m_DronePool.Release(m_Drones[i]);
                    m_Drones.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
            return;
        }

        for (int i = 0; i < m_Drones.Count; i++)
        {
            if (m_Drones[i].Id == id)
            {
                m_DronePool.Release(m_Drones[i]);
                m_Drones.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Drops every special drone of the owner; the drones stay listed while they fall.
    /// </summary>
    public void DestroySpecialItemDrone(int owner)
    {
        for (int i = 0; i < m_Drones.Count; i++)
        {
            if (m_Drones[i].OwnerId == owner && m_Drones[i].Special)
            {
                m_Drones[i].SetFall();
            }
        }
    }

    /// <summary>
    /// Counts the owner's special drones of one type.
    /// </summary>
    public int SpecialItemDroneCount(int owner, DroneType type)
    {
        int count = 0;
        for (int i = 0; i < m_Drones.Count; i++)
        {
            if (m_Drones[i].OwnerId == owner && m_Drones[i].Special && m_Drones[i].Type == type)
            {
                count++;
            }
        }
        return count;
    }

    public int DroneCount(int owner)
    {
        int count = 0;
        for (int i = 0; i < m_Drones.Count; i++)
        {
            if (m_Drones[i].OwnerId == owner)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Pooled prop, registered both as a prop and as a target.
    /// </summary>
    public void CreateExplosionItem(int id, int state, Vector3 pos, float hp, bool creation, int spawnidx)
    {
        ExplosionItem ex = m_ExplosionItemPool.Create(0);
        ex.gameObject.SetActive(true);
        ex.Init(id, state, pos, hp, creation, spawnidx);
        m_ExplosionItems.Add(ex);
        m_TargetList.Add(ex.gameObject.GetComponent<Target>());
    }

    /// <summary>
    /// remove releases the prop and drops it from both lists; otherwise it only triggers Explosion
    /// and stays listed.
    /// </summary>
    public void DestroyExplosionItem(int id, bool remove)
    {
        for (int i = 0; i < m_ExplosionItems.Count; i++)
        {
            if (m_ExplosionItems[i].Id == id)
            {
                if (remove)
                {
                    m_ExplosionItemPool.Release(m_ExplosionItems[i]);
                    RemoveTargetList(null, m_ExplosionItems[i], null);
                    m_ExplosionItems.RemoveAt(i);
                }
                else
                {
                    m_ExplosionItems[i].Explosion();
                }
                break;
            }
        }
    }


    /// <summary>
    /// Plays an animation on the first generator with the id, starting at a normalised time.
    /// </summary>
    public void PlaySpawnGenerator(int id, int type, float normalized_timer = 0.0f)
    {
        for (int i = 0; i < m_SpawnGenerator.Length; i++)
        {
            if (m_SpawnGenerator[i].m_Id == id)
            {
                m_SpawnGenerator[i].PlayAnimation(type, normalized_timer);
                break;
            }
        }
    }

    /// <summary>
    /// Maps a pickup id to a pool prefab slot and files the pickup by kind: parts below 100, items
    /// at 100 and 101, coins at 102 and 103, special items at 110.
    /// </summary>
    public void CreateSpawnItem(int id, int spawnitem_id, Vector3 pos, int lifetime, int value, int spawngenerator_id, int spawnidx)
    {
        int type = -1;
        if (spawnitem_id < 11)
        {
            // Ids 1 to 10 take slots 0 to 9.
            type = spawnitem_id - 1;
        }
        else if (spawnitem_id < 100)
        {
            // Ids 11 to 99 use their last digit: 12 gives slot 4, 21 gives slot 3.
            type = (spawnitem_id % 10 - 1) + 3;
        }else if (spawnitem_id == 100 || spawnitem_id == 101)
        {
            // 100 gives slot 6 and 101 slot 7.
            type = (spawnitem_id % 100) + 6;
        }
        else if (spawnitem_id == 102)
        {
            // Coin 102 picks slot 8 for values up to 10 and slot 9 above.
            type = (value <= 10) ? 8 : 9;
        }
        else if (spawnitem_id == 103)
        {
            type = 10;
        }
        else if (spawnitem_id == 110)
        {
            type = 11;
        }

        SpawnItem spawn = m_SpawnItemPool.Create(type);
        spawn.gameObject.SetActive(true);
        spawn.Init(id, spawnitem_id, pos, lifetime, value, spawngenerator_id, spawnidx);
        if (spawnitem_id < 100)
        {
            m_Parts.Add(spawn);
        }
        else if (spawnitem_id == 100 || spawnitem_id == 101)
        {
            m_Items.Add(spawn);
        }
        else if (spawnitem_id == 102 || spawnitem_id == 103)
        {
            m_Coin.Add(spawn);
        }
        else if (spawnitem_id == 110)
        {
            m_SpecialItem.Add(spawn);
        }
    }
    /// <summary>
    /// Drops a queued far pickup so it is not rebuilt when the player returns.
    /// </summary>
    public void RemoveWaitSpawnItem(int id)
    {
        for (int i = 0; i < m_WaitSpawnItem.Count; i++)
        {
            if (m_WaitSpawnItem[i].id == id)
            {
                m_WaitSpawnItem.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Searches parts, items, coins and special items in that order and releases the first pickup
    /// with the id.
    /// </summary>
    public void DestroySpawnItem(int id)
    {
        for (int i = 0; i < m_Parts.Count; i++)
        {
            if (m_Parts[i].Id == id)
            {
                m_SpawnItemPool.Release(m_Parts[i]);
                m_Parts.RemoveAt(i);
                return;
            }
        }
        for (int i = 0; i < m_Items.Count; i++)
        {
            if (m_Items[i].Id == id)
            {
                m_SpawnItemPool.Release(m_Items[i]);
                m_Items.RemoveAt(i);
                return;
            }
        }
        for (int i = 0; i < m_Coin.Count; i++)
        {
            if (m_Coin[i].Id == id)
            {
                m_SpawnItemPool.Release(m_Coin[i]);
                m_Coin.RemoveAt(i);
                return;
            }
        }
        for (int i = 0; i < m_SpecialItem.Count; i++)
        {
            if (m_SpecialItem[i].Id == id)
            {
                m_SpawnItemPool.Release(m_SpecialItem[i]);
                m_SpecialItem.RemoveAt(i);
                return;
            }
        }
    }

    public void GetSkillResult(int id, int skillid, int type, float value, float time = 0)
    {
        Player player = FindPlayer(id);
        if (player == null)
        {
            return;
        }
        player.GetSkillResult(skillid, type, value, time);
    }

    /// <summary>
    /// Starts the robot's special item coroutine on the robot itself, so it stops with that robot
    /// rather than with this manager.
    /// </summary>
    public void GetSpecialItemResult(int id, int skill_id, int func_id, float func_value, int lifetime, int barrier_state, bool continueitem, int bombball_count)
    {
        Player player = FindPlayer(id);
        if (player == null)
        {
            return;
        }
        player.StartCoroutine(player.GetSpecialItem(skill_id, func_id, func_value, lifetime, barrier_state, continueitem, bombball_count));
    }

    public void UpdateBarrierState(int id, int state)
    {
        Player player = FindPlayer(id);
        if (player == null)
        {
            return;
        }
        player.UpdateBarrierState(state);
    }

    public void ClearSpecialItem(int id)
    {
        Player player = FindPlayer(id);
        if (player == null)
        {
            return;
        }
        player.ClearSpecialItem();
    }

    public void StartTeleport(int id, float pos_x, float pos_y)
    {
        Player player = FindPlayer(id);
        if (player == null)
        {
            return;
        }
        player.StartTeleport(pos_x, pos_y);
    }

    /// <summary>
    /// Needs both the owner and the target robot; if either is missing the call is ignored.
    /// </summary>
    public void BombBallTarget(int id, int ball_index, float pos_x, float pos_z, int target_id, int bulletid)
    {
        Player player = FindPlayer(id);
        if (player == null)
        {
            return;
        }
        Player player_target = FindPlayer(target_id);
        if (player_target == null)
        {
            return;
        }

        player.SetBombBallTarget(ball_index, pos_x, pos_z, player_target, bulletid);
    }

    /// <summary>
    /// Detonates the ball; a hit id of 0 means nothing was hit and no hp is applied. With no owner
    /// found, only the hp change is applied.
    /// </summary>
    public void BombBallBombResult(int id, int ball_index, int hit_target, int hit_targethp, int hit_damage, int hit_targetshield)
    {
        Player player = FindPlayer(id);
        if (player == null)
        {
            UpdateHp(hit_target, hit_targethp, id, hit_damage, WeaponType.none, _CHARACTERTYPE.Robot, 0.0f, hit_targetshield, false, _CHARACTERTYPE.Robot, false);
            return;
        }
        player.BombBallBomb(ball_index);
        if (hit_target != 0)
        {
            UpdateHp(hit_target, hit_targethp, id, hit_damage, WeaponType.none, _CHARACTERTYPE.Robot, 0.0f, hit_targetshield, false, _CHARACTERTYPE.Robot, false);
        }
    }
    public void SetReduction(int id, int time, bool ani)
    {
        Player player = FindPlayer(id);
        if (player == null)
        {
            return;
        }
        player.SetReduction(time, ani);
    }

    /// <summary>
    /// First target with the type and id; type is the integer form of _CHARACTERTYPE.
    /// </summary>
    public Target FindTarget(int type, int id)
    {
        for (int i = 0; i < m_TargetList.Count; i++)
        {
            if (m_TargetList[i].Type() == (_CHARACTERTYPE)type && m_TargetList[i].Id() == id)
            {
                return m_TargetList[i];
            }
        }
        return null;
    }

    public void SetDroneFall(int owner)
    {
        for (int i = 0; i < m_Drones.Count; i++)
        {
            if (m_Drones[i].OwnerId == owner)
            {
                m_Drones[i].SetFall();
            }
        }
    }

    /// <summary>
    /// The drone's new target is resolved from type and id and may be null.
    /// </summary>
    public void UpdateDroneState(int id, int state, int target_type, int target_id)
    {
        for (int i = 0; i < m_Drones.Count; i++)
        {
            if (m_Drones[i].Id == id)
            {
                m_Drones[i].UpdateState(state, FindTarget(target_type, target_id));
                break;
            }
        }
    }

    public Drone FindDrone(int id)
    {
        for (int i = 0; i < m_Drones.Count; i++)
        {
            if (m_Drones[i].Id == id)
            {
                return m_Drones[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Copies the owner's drones into a new array; empty when the owner has none.
    /// </summary>
    public Drone[] FindDroneList(int owner)
    {
        List<Drone> finds = new List<Drone>();
        for (int i = 0; i < m_Drones.Count; i++)
        {
            if (m_Drones[i].OwnerId == owner)
            {
                finds.Add(m_Drones[i]);
            }
        }
        return finds.ToArray();
    }

    public void HideDroneEffect(int owner, bool hide)
    {
        for (int i = 0; i < m_Drones.Count; i++)
        {
            if (m_Drones[i].OwnerId == owner)
            {
            }
        }
    }

    /// <summary>
    /// Places the effect at the target's x and z but at the muzzle's height.
    /// </summary>
    public void EffectAttackDamage(EffectType type, Vector3 attackermuzzle, Transform target, bool look, bool attach)
    {
        Vector3 targetpos = target.position;
        targetpos.y = attackermuzzle.y;

        EffectManager.Instance.Create(type, targetpos, Quaternion.identity, null, target, look, attach);
    }

    /// <summary>
    /// Lifted 0.09 units above the given point.
    /// </summary>
    public void CreateDecal(int type, Vector3 pos, Vector3 scale)
    {
        Decal decal = m_DecalPool.Create(type);
        decal.gameObject.SetActive(true);
        float value = 0.09f;
        decal.Init(pos + Vector3.up * value, scale);
    }

    public void DestroyDecal(Decal decal)
    {
        m_DecalPool.Release(decal);
    }

    /// <summary>
    /// Decal type indexes m_DecalPrefab.
    /// </summary>
    public Decal _CreateDecal(int type)
    {
        GameObject prefab = m_DecalPrefab[type];
        GameObject decal = Instantiate(prefab);
        return decal.GetComponent<Decal>();
    }

    public void _DeactiveDecal(Decal decal)
    {
        decal.gameObject.SetActive(false);
    }

    public BombBall _CreateBombBall(int type)
    {
        GameObject bullet = Instantiate(m_BombBallPrefab);
        return bullet.GetComponent<BombBall>();
    }

    public void _DeactiveBombBall(BombBall ball)
    {
        ball.gameObject.SetActive(false);
    }

    /// <summary>
    /// Resets the controller and hides every shoot pad marker.
    /// </summary>
    public void InitControl()
    {
        m_PlayerControl.Init();

        for (int i = 0; i < m_PadShoot.Length; i++)
        {
            m_PadShoot[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Resolves a charge collision between two robots. If one side can't be found, only the side
    /// still present gets its hp change, and then only if it is not a megabot. With both present,
    /// kills by or on the local robot are counted, the charger is knocked back and damaged, and a
    /// non-megabot target gets the same.
    /// </summary>
    public void ChargingRobotResult(int id, bool fullcharge, int damage, int hp, int shield, int target_id, bool target_dash, bool target_fullcharge, int target_hp, int target_damage, int target_shield, bool critical, bool powertime)
    {
        Player player = FindPlayer(id);
        Player target = FindPlayer(target_id);
        if (player == null && target != null && !target.IsMegabot())
        {
            target.UpdateHp(target_hp, id, target_damage, WeaponType.none, target_shield, true, critical, false, _CHARACTERTYPE.Robot, false);
            return;
        }
        if (player != null && target == null)
        {
            player.UpdateHp(hp, target_id, damage, WeaponType.none, shield, true, critical, false, _CHARACTERTYPE.Robot, false);
            return;
        }

        if (player == null || target == null)
            return;

        if(!target.IsMegabot())
        {
            // Either side counts: the local robot killing the target, or the local robot being the
            // target when the charger dies.
            if ((player.Puppet == false && target_hp <= 0)
                || (target.Puppet == false && hp <= 0))
            {
                HitCameraEffect();
                UpdateKill(GameManager.Instance.m_MyAssetData.GetInt(AssetType.kill) + 1);
            }
        }

        player.KnockBackState(0, target_dash, target_fullcharge, target, powertime, false);
        player.UpdateHp(hp, target_id, damage, WeaponType.none, shield, true, critical, false, _CHARACTERTYPE.Robot, false);
        if(!target.IsMegabot())
        {
            target.KnockBackState(0, true, fullcharge, player, powertime, false);
            target.UpdateHp(target_hp, id, target_damage, WeaponType.none, target_shield, true, critical, false, _CHARACTERTYPE.Robot, false);
        }
    }

    /// <summary>
    /// A charge into an object: only the knockback, with no other robot involved.
    /// </summary>
    public void ChargingObjectResult(int id, float pos_x, float pos_z)
    {
        Player player = FindPlayer(id);
        if (player == null)
        {
            return;
        }
        player.KnockBackState(0, false, false, null, false, false);
    }

    public void SetHoleDead(int id)
    {
        Player player = FindPlayer(id);
        if (player == null)
        {
            return;
        }
        player.HoleDead();
    }

    /// <summary>
    /// Shows the next pad marker in turn at the touch point; turning it off and on again restarts
    /// it even when it was still showing.
    /// </summary>
    public void ShootPad(Vector2 touchpos)
    {
        int index = m_Index++ % m_PadShoot.Length;
        m_PadShoot[index].gameObject.SetActive(false);
        m_PadShoot[index].gameObject.SetActive(true);
        m_PadShoot[index].transform.position = touchpos;
    }

    /// <summary>
    /// Streams unlimited-lifetime pickups by distance, rebuilds queued ones that are near again,
    /// then resizes the scope: with m_ScopeItemMax 50, 45 or fewer live pickups widen it by 1, 50
    /// or more narrow it by 1, and 46 to 49 leave it.
    /// </summary>
    public void UpdateSpawnItem(Vector3 pos)
    {
        for (int i = 0; i < m_Parts.Count; i++)
        {
            CheckSpawnItemDistance(m_Parts[i], pos);
        }
        for (int i = 0; i < m_Items.Count; i++)
        {
            CheckSpawnItemDistance(m_Items[i], pos);
        }
        for (int i = 0; i < m_Coin.Count; i++)
        {
            CheckSpawnItemDistance(m_Coin[i], pos);
        }
        UpdateWaitSpawnItem(pos);

        // Special items are not part of this count.
        int spawnitemcount = m_Parts.Count + m_Items.Count + m_Coin.Count;
        if (spawnitemcount <= (int)(m_ScopeItemMax * 90f / 100f))
        {
            m_ScopeItemDistance += 1;
            if (m_ScopeItemDistance >= m_ScopeItemDistanceMax)
            {
                m_ScopeItemDistance = m_ScopeItemDistanceMax;
            }
        }
        if (spawnitemcount >= m_ScopeItemMax)
        {
            m_ScopeItemDistance -= 1;
            if (m_ScopeItemDistance <= m_ScopeItemDistanceMin)
            {
                m_ScopeItemDistance = m_ScopeItemDistanceMin;
            }
        }
    }

    /// <summary>
    /// Moves a pickup with lifetime -1 into the wait list once it leaves the square of half-width
    /// scope + 5 around the player. With scope 30 it leaves at 35 and comes back under 30, so items
    /// near the edge do not flicker.
    /// </summary>
    void CheckSpawnItemDistance(SpawnItem spawnitem, Vector3 playerpos)
    {
        int distance = m_ScopeItemDistance + 5;

        // Pickups with a limited lifetime are never streamed out.
        if (spawnitem.LifeTime != -1)
        {
            return;
        }

        float x = Mathf.Abs(playerpos.x - spawnitem.transform.position.x);
        float z = Mathf.Abs(playerpos.z - spawnitem.transform.position.z);

        if (x >= distance || z >= distance)
        {
            WaitSpawnItem waititem = new WaitSpawnItem();
            waititem.id = spawnitem.Id;
            waititem.spwanitem_id = spawnitem.SpawnItemdId;
            waititem.position = spawnitem.m_InitPosition;
            waititem.value = spawnitem.Value;
            waititem.spawngenerator_id = spawnitem.m_SpawnGeneratorId;
            waititem.spawnidx = spawnitem.SpawnIdx;
            m_WaitSpawnItem.Add(waititem);
            DestroySpawnItem(spawnitem.Id);
        }
    }

    /// <summary>
    /// Rebuilds queued pickups inside the square of half-width scope around the player, at ground
    /// height and with lifetime -1.
    /// </summary>
    public void UpdateWaitSpawnItem(Vector3 pos)
    {
        int distance = m_ScopeItemDistance;

        int i = 0;
        while (i < m_WaitSpawnItem.Count)
        {
            float x2 = Mathf.Abs(pos.x - m_WaitSpawnItem[i].position.x);
            float z2 = Mathf.Abs(pos.z - m_WaitSpawnItem[i].position.z);

            if (x2 < distance && z2 < distance)
            {
                Vector3 position = new Vector3(m_WaitSpawnItem[i].position.x, 0, m_WaitSpawnItem[i].position.z);
                CreateSpawnItem(m_WaitSpawnItem[i].id, m_WaitSpawnItem[i].spwanitem_id, position, -1, m_WaitSpawnItem[i].value, m_WaitSpawnItem[i].spawngenerator_id, m_WaitSpawnItem[i].spawnidx);
                m_WaitSpawnItem.RemoveAt(i);
            }
            else
            {
                i++;
            }
        }
    }

    /// <summary>
    /// Resets the local counters for a continued game, keeping part counts only on revive, stamps
    /// the first daily time, removes the ranking slot, releases the robot without decay and forgets
    /// queued pickups.
    /// </summary>
    public void GameContiue(int id, bool revive)
    {
        GameManager.Instance.m_MyAssetData.SetInt(AssetType.kill, 0);
        GameManager.Instance.m_MyAssetData.SetInt(AssetType.ranking, 0);
        GameManager.Instance.m_MyAssetData.SetInt(AssetType.resultpoint, 0);
        GameManager.Instance.m_MyAssetData.SetInt(AssetType.score, 0);
        GameManager.Instance.m_MyAssetData.SetInt(AssetType.combo, 0);
        GameManager.Instance.m_MyAssetData.m_PlayTime = 0;
        GameManager.Instance.SelfDead = false;

        if (!revive)
        {
            GameManager.Instance.m_MyAssetData.SetInt(AssetType.parts_atk_count, 0);
            GameManager.Instance.m_MyAssetData.SetInt(AssetType.parts_def_count, 0);
        }

        GameManager.Instance.m_DailyTimes[0] = System.DateTime.Now;

        GameMain.Instance.m_SceneIngame.DestroyMyRankingSlot();

        DestroyActor(id, false, false);
        ResetWaitSpawnItem();
    }

    public void ResetWaitSpawnItem()
    {
        m_WaitSpawnItem.Clear();
    }

    public void DurationDamage(int id, int state, int hp, int damage)
    {
        Player player = FindPlayer(id);
        if (player == null)
        {
            return;
        }
        player.DurationDamage(state, hp, damage);
    }

    public void SelfDead(int id)
    {
        Player player = FindPlayer(id);
        if (player == null)
        {
            return;
        }
        player.SelfDead();
    }

    /// <summary>
    /// With owner set, changes every drone of that owner; otherwise every drone with the id.
    /// </summary>
    public void DroneChangeType(int id, int type, bool owner)
    {
        if (owner)
        {
            for (int i = 0; i < m_Drones.Count; i++)
            {
                if (m_Drones[i].OwnerId == id)
                {
                    m_Drones[i].ChangeType(type);
                }
            }
            return;
        }

        for (int i = 0; i < m_Drones.Count; i++)
        {
            if (m_Drones[i].Id == id)
            {
                m_Drones[i].ChangeType(type);
            }
        }
    }

    /// <summary>
    /// Tests only x and z: y is moved to each hole's center height before the bounds check.
    /// </summary>
    public bool InHole(Vector3 position)
    {
        for (int i = 0; i < m_Holes.Length; i++)
        {
            position.y = m_Holes[i].bounds.center.y;
            if (m_Holes[i].bounds.Contains(position))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Uses a far pivot at 10000 on every axis, so for holes and walls below that, the max edges
    /// are the nearer ones.
    /// </summary>
    public Vector3 GetSafePosition(Vector3 position)
    {
        return GetSafePosition(position, Vector3.one * 10000, 0);
    }

    /// <summary>
    /// Moves a point out of holes, then walls, to 1 unit past the bounds edges nearer the pivot on
    /// x and on z, and checks again. Levels 0 to 4 are tried; at level 5 the point is returned as
    /// it is.
    /// </summary>
    public Vector3 GetSafePosition(Vector3 position, Vector3 pivot, int level = 0)
    {
        if (level > 4)
        {
            return position;
        }

        Vector3 check_position = position;

        for (int i = 0; i < m_Holes.Length; i++)
        {
            check_position.y = m_Holes[i].bounds.center.y;
            if (m_Holes[i].bounds.Contains(check_position))
            {
                var x1 = Mathf.Abs(m_Holes[i].bounds.min.x - pivot.x);
                var x2 = Mathf.Abs(m_Holes[i].bounds.max.x - pivot.x);
                var z1 = Mathf.Abs(m_Holes[i].bounds.min.z - pivot.z);
                var z2 = Mathf.Abs(m_Holes[i].bounds.max.z - pivot.z);

                // Bounds x 10 to 20, z 0 to 8 and pivot (12, y, 100): x1 is 2 and x2 is 8, so x
                // becomes 9; z1 is 100 and z2 is 92, so z becomes 9.
                position.x = x1 < x2 ? m_Holes[i].bounds.min.x - 1 : m_Holes[i].bounds.max.x + 1;
                position.z = z1 < z2 ? m_Holes[i].bounds.min.z - 1 : m_Holes[i].bounds.max.z + 1;

                return GetSafePosition(position, pivot, level + 1);
            }
        }

        for (int i = 0; i < m_WallList.Length; i++)
        {
            check_position.y = m_WallList[i].bounds.center.y;
            if (m_WallList[i].bounds.Contains(check_position))
            {
                var x1 = Mathf.Abs(m_WallList[i].bounds.min.x - pivot.x);
                var x2 = Mathf.Abs(m_WallList[i].bounds.max.x - pivot.x);
                var z1 = Mathf.Abs(m_WallList[i].bounds.min.z - pivot.z);
                var z2 = Mathf.Abs(m_WallList[i].bounds.max.z - pivot.z);

                position.x = x1 < x2 ? m_WallList[i].bounds.min.x - 1 : m_WallList[i].bounds.max.x + 1;
                position.z = z1 < z2 ? m_WallList[i].bounds.min.z - 1 : m_WallList[i].bounds.max.z + 1;

                return GetSafePosition(position, pivot, level + 1);
            }
        }

        return position;
    }

    public Vector3 GetPlayerPosition()
    {
        return m_PlayerControl.GetPlayerPosition();
    }

    /// <summary>
    /// Waits up to 5 real seconds for the local robot to die or vanish. If it is still alive after
    /// that, it is killed and the result popup opens.
    /// </summary>
    public IEnumerator GameResultDead()
    {
        Player player = null;
        for (int i = 0; i < m_Players.Count; i++)
        {
            if (m_Players[i].Puppet == false)
            {
                player = m_Players[i];
                break;
            }
        }
        float finishtime = Time.realtimeSinceStartup + 5.0f;
        while (Time.realtimeSinceStartup < finishtime)
        {
            if (player == null || player.IsDead())
            {
                yield break;
            }
            yield return new WaitForEndOfFrame();
        }

        if(player != null && player.IsDead() == false)
        {
            player.SelfDead();
            GameManager.Instance.PopupGameResult(StringUtil.GetIngameText("play_selfdead"), GameManager.Instance.SelectBot);
        }
    }

    /// <summary>
    /// True when any non-puppet robot is dead.
    /// </summary>
    public bool PlayerIsDead()
    {
        for (int i = 0; i < m_Players.Count; i++)
        {
            if (m_Players[i].Puppet == false && m_Players[i].IsDead() == true)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Kills a living robot with hp 0, attacker -1 and no attacker type.
    /// </summary>
    public void BotDead(int id)
    {
        Player player = FindPlayer(id);
        if (player != null && player.IsDead() == false)
        {
            player.UpdateHp(0, -1, 0, WeaponType.none, 0, false, false, true, _CHARACTERTYPE.None, false);
        }
    }

    /// <summary>
    /// A burn kill counts for the local robot only when the target is a robot.
    /// </summary>
    public void LaserBurnDamage(int id, int hp, int damage, int shield, int attackerid, _CHARACTERTYPE type)
    {
        Player attacker = FindPlayer(attackerid);
        if(attacker != null && attacker.Puppet == false && hp <= 0 && type == _CHARACTERTYPE.Robot)
        {
            UpdateKill(GameManager.Instance.m_MyAssetData.GetInt(AssetType.kill) + 1);
        }
        UpdateHp(id, hp, attackerid, damage, WeaponType.none, type, 0.0f, shield, false, _CHARACTERTYPE.Robot, false);
    }

    /// <summary>
    /// Stores a new kill total. If the grade changes, the medal coroutine starts; otherwise the
    /// kill display updates. While the medal animation runs, kills are only added up in
    /// m_PendingKillCount. Every path updates the combo.
    /// </summary>
    public void UpdateKill(int count)
    {
        if (m_PlayKillAnimation == true)
        {
            int stored = GameManager.Instance.m_MyAssetData.GetInt(AssetType.kill);
            // Callers pass stored + 1. With stored 10 and nothing pending, count 11 gives 11; the
            // next call passes 11 again, since stored is unchanged, and gives 12.
            m_PendingKillCount = ((m_PendingKillCount != -1) ? m_PendingKillCount : stored) + (count - stored);
            UpdateCombo();
            return;
        }
        // Grades come from the table for the old and new totals; StartCoroutine runs UpgradeGrade
        // up to its first wait at once, so m_PlayKillAnimation is already true on return.
        int grade_prev = TableManager.Instance.GetGrade(GameManager.Instance.m_MyAssetData.GetInt(AssetType.kill));
        int grade_cur = TableManager.Instance.GetGrade(count);
        if (grade_prev != grade_cur)
        {
            m_PendingKillCount = -1;
            StartCoroutine(UpgradeGrade(count, grade_cur));
        }
        else
        {
            m_PlayKillAnimation = false;
            GameMain.Instance.m_SceneIngame.DisplayKill(count, -1);
        }

        GameManager.Instance.m_MyAssetData.SetInt(AssetType.kill, count);

        UpdateCombo();
    }

    /// <summary>
    /// A kill within the ComboTime constant of the previous one, in real seconds, adds one to the
    /// combo; otherwise the combo restarts at 1.
    /// </summary>
    private void UpdateCombo()
    {
        if (m_ComboTimer != 0.0f && Time.realtimeSinceStartup - m_ComboTimer < TableManager.Instance.GetConst("ComboTime").value)
        {
            GameManager.Instance.m_MyAssetData.AddInt(AssetType.combo, 1);
        }
        else
        {
            GameManager.Instance.m_MyAssetData.SetInt(AssetType.combo, 1);
        }
        // Set to 0 first, then to the real value.
        GameMain.Instance.m_SceneIngame.SetCombo(0);
        GameMain.Instance.m_SceneIngame.SetCombo(GameManager.Instance.m_MyAssetData.GetInt(AssetType.combo));
        m_ComboTimer = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Shows the grade change, waits 1.6 seconds, sets the local robot's medal, then writes and
    /// shows any kills collected during the wait.
    /// </summary>
    IEnumerator UpgradeGrade(int kill, int grade)
    {
        m_PlayKillAnimation = true;
        GameMain.Instance.m_SceneIngame.DisplayKill(kill, grade);
        SoundManager.Instance.Play("snd_get_medal");
        yield return new WaitForSeconds(1.6f);
        Player player = FindPlayer();
        if (player != null)
        {
            player.hud.SetMedal(grade);
        }
        if(m_PendingKillCount != -1)
        {
            m_PlayKillAnimation = false;
            GameManager.Instance.m_MyAssetData.SetInt(AssetType.kill, m_PendingKillCount);
            GameMain.Instance.m_SceneIngame.DisplayKill(m_PendingKillCount, grade);
        }
        else
        {
            m_PlayKillAnimation = false;
        }
    }

    public void SetMedal(int id, int grade)
    {
        for (int i = 0; i < m_Players.Count; i++)
        {
            if (m_Players[i].Id == id)
            {
                m_Players[i].hud.SetMedal(grade);
                break;
            }
        }
    }

    public void Emoticon(int id, int type)
    {
        Player player = FindPlayer(id);
        if(player != null && player.hud != null)
        {
            player.hud.SetEmoticon(type);
        }
    }

    /// <summary>
    /// Rolls 0 or 1 for bot AI from table weights. A kill record below the beginner condition adds
    /// weight to 0, no review playtime adds weight to 1. With 50 and 50 plus a kill weight of 30,
    /// the roll is 0 to 129 and values below 80 give 0.
    /// </summary>
    public int GetBotAIType()
    {
        int review_playtime = LocalPrefs.GetInt("review_playtime", 0);
        int record_kill = LocalPrefs.GetInt("record_kill", 0);

        int probability_beginner = (int)TableManager.Instance.GetConst("AI_Probability_Beginner").value;
        int probability_expert = (int)TableManager.Instance.GetConst("AI_Probability_Expert").value;

        int probability_beginner_max = probability_beginner;
        int probability_expert_max = probability_expert;

        if (record_kill < (int)TableManager.Instance.GetConst("Beginner_Kill_Condition").value)
        {
            probability_beginner_max += (int)TableManager.Instance.GetConst("Kill_Beginner_Weight").value;
        }

        if (review_playtime <= 0)
        {
            probability_expert_max += (int)TableManager.Instance.GetConst("New_Expert_Weight").value;
        }

        int value = 0;
        if (UnityEngine.Random.Range(0, probability_beginner_max + probability_expert_max) < probability_beginner_max)
        {
            value = 0;
        }
        else
        {
            value = 1;
        }
        return value;
    }

    /// <summary>
    /// Single-play splash: hands every living target within the splash range to SinglePlay, then
    /// lowers that spawn slot's count.
    /// </summary>
    public void HitExplosion(int id, Vector3 pos, int spawnidx)
    {
        float exrange = TableManager.Instance.GetConst("splash_range").value;
        for (int i = 0; i < m_TargetList.Count; i++)
        {
            if (m_TargetList[i].IsDead())
                continue;
            float distance = (pos - m_TargetList[i].transform.position).magnitude;
            if (distance <= exrange)
            {
                SinglePlay.Instance.HitExplosion(id, pos, m_TargetList[i], distance, spawnidx);
            }
        }
        SinglePlay.Instance.DecSpawnCount(spawnidx);
    }

    public void HitBomb(int id, Vector3 bombpos, int bulletid, float range, float falloffstart, float falloffmax, float falloffmin)
    {
        Player player = Instance.FindPlayer(id);
        if (player == null || player.IsDead())
            return;
        // One critical roll is used for every target of the blast.
        bool critical = SinglePlay.Instance.CriticalRate(player.SingleCritical);
        for (int i = 0; i < m_TargetList.Count; i++)
        {
            if (m_TargetList[i].IsDead())
                continue;
            float distance = (bombpos - m_TargetList[i].transform.position).magnitude;
            if (distance <= range)
            {
                SinglePlay.Instance.HitBomb(id, bombpos, bulletid, m_TargetList[i], distance, range, falloffstart, falloffmax, falloffmin, critical);
            }
        }
    }

    /// <summary>
    /// Like HitBomb with no owner or critical checks.
    /// </summary>
    public void HitDroneBomb(int id, Vector3 bombpos, int bulletid, float range, float falloffstart, float falloffmax, float falloffmin)
    {
        for (int i = 0; i < m_TargetList.Count; i++)
        {
            if (m_TargetList[i].IsDead())
                continue;
            float distance = (bombpos - m_TargetList[i].transform.position).magnitude;
            if (distance <= range)
            {
                SinglePlay.Instance.HitDroneBomb(id, bombpos, bulletid, m_TargetList[i], distance, range, falloffstart, falloffmax, falloffmin);
            }
        }
    }

    /// <summary>
    /// Ids use 14 bits, 1 to 16383. A wrapped 0 is skipped, and an id already held by a special
    /// item makes the method try the next one.
    /// </summary>
    public int GenSpawnItemID()
    {
        int id = (m_SpawnItemSeq++) & 0x3FFF;
        if(id == 0)
        {
            return GenSpawnItemID();
        }

        for (int i = 0; i < m_SpecialItem.Count; i++)
        {
            if (m_SpecialItem[i].Id == id)
            {
                return GenSpawnItemID();
            }
        }
        return id;
    }
    
    public int GenExplosionID()
    {
        int id = (m_ExplosionItemSeq++) & 0x3FFF;
        if (id == 0)
        {
            return GenExplosionID();
        }

        for (int i = 0; i < m_ExplosionItems.Count; i++)
        {
            if (m_ExplosionItems[i].Id == id)
            {
                return GenExplosionID();
            }
        }
        return id;
    }

    private int GenJacoID()
    {
        int id = (m_JacoSeq++) & 0x3FFF;
        if (id == 0)
        {
            return GenJacoID();
        }
        for (int i = 0; i < m_JacoList.Count; i++)
        {
            if (m_JacoList[i].Id == id)
            {
                return GenJacoID();
            }
        }
        return id;
    }

    /// <summary>
    /// Counts special items of one item id from one generator.
    /// </summary>
    public int SpawnGeneratorItemCount(int generatorid, int itemid)
    {
        int count = 0;
        for (int i = 0; i < m_SpecialItem.Count; i++)
        {
            if (m_SpecialItem[i].m_SpawnGeneratorId == generatorid && m_SpecialItem[i].SpawnItemdId == itemid)
            {
                count++;
            }
        }
        return count;
    }
    
    /// <summary>
    /// Ends the owner's special drones: those with a limited lifetime fall, the others get
    /// ChangeType(10000).
    /// </summary>
    public void SingleSpecialDroneEnd(int owner)
    {
        for (int i = 0; i < m_Drones.Count; i++)
        {
            if (m_Drones[i].OwnerId == owner && m_Drones[i].Special)
            {
                if (m_Drones[i].LifeTime != -1)
                {
                    m_Drones[i].SetFall();
                }
                else
                {
                    m_Drones[i].ChangeType(10000);
                }
            }
        }
    }

    /// <summary>
    /// Hands every robot farther than 80 units, by the larger of the x and z gaps, to SinglePlay
    /// and destroys it. The index is not advanced after a removal, because the next robot moves
    /// into slot i.
    /// </summary>
    public void UpdateSingleBotScopeOut(Vector3 pos)
    {
        int range = 80;
        int i = 0;
        while(i< m_Players.Count)
        {
            float distance = Distance(pos - m_Players[i].transform.position);
            if (distance > range)
            {
                SinglePlay.Instance.AddSingleBot(m_Players[i]);
                DestroyActor(m_Players[i].Id, false, false);
            }
            else
            {
                i++;
            }
        }
    }

    /// <summary>
    /// Burn areas created by CreateLaserBurn; InLaserBurn scans them in order.
    /// </summary>
    List<LaserBurn> m_BurnList = new List<LaserBurn>();

    public void CreateLaserBurn(Vector3 pos, int attackerid)
    {
        Quaternion rot = Quaternion.identity;
        LaserBurn burn = EffectManager.Instance.Create(EffectType.fx_megabot_laser_burn, pos, rot).GetComponent<LaserBurn>();
        burn.Init(attackerid);
        m_BurnList.Add(burn);
    }

    /// <summary>
    /// Reports burn state to GameManager: props each time they are in a burn and BurnDamage returns
    /// true, Jaco actors only when their burn attacker id changes, including back to -1.
    /// </summary>
    public void UpdateBurnState()
    {
        for (int i = 0; i < m_ExplosionItems.Count; i++)
        {
            int attackerid = InLaserBurn(m_ExplosionItems[i].transform.position);
            if (attackerid != -1 && m_ExplosionItems[i].BurnDamage())
            {
                GameManager.Instance.SendLaserBurnState(m_ExplosionItems[i].Id, true, attackerid, _CHARACTERTYPE.ExplosionItem);
            }
        }
        for (int i = 0; i < m_JacoList.Count; i++)
        {
            int attackerid = InLaserBurn(m_JacoList[i].transform.position);
            if (attackerid != m_JacoList[i].BurnId)
            {
                GameManager.Instance.SendLaserBurnState(m_JacoList[i].Id, (attackerid == -1) ? false : true, attackerid, _CHARACTERTYPE.Jaco);
                m_JacoList[i].BurnId = attackerid;
            }
        }
    }

    /// <summary>
    /// Attacker id of the first burn area whose center is within s_MegaBurnRange of the point, by
    /// the larger of the x and z gaps; -1 when there is none.
    /// </summary>
    public int InLaserBurn(Vector3 pos)
    {
        for (int i = 0; i < m_BurnList.Count; i++)
        {
            Vector3 burnteampos = m_BurnList[i].transform.position;
            float x2 = Mathf.Abs(pos.x - burnteampos.x);
            float z2 = Mathf.Abs(pos.z - burnteampos.z);
            float distance = (x2 > z2) ? x2 : z2;
            if (distance <= s_MegaBurnRange)
            {
                return m_BurnList[i].AttackerId;
            }
        }
        return -1;
    }

    /// <summary>
    /// True when the burn was found and removed.
    /// </summary>
    public bool RemoveLaserBurn(LaserBurn burn)
    {
        for(int i=0; i<m_BurnList.Count; i++)
        {
            if(m_BurnList[i] == burn)
            {
                m_BurnList.RemoveAt(i);
                return true;
            }
        }
        return false;
    }



    /// <summary>
    /// Rounds down to a multiple of 10 through int truncation: for 23.4 the int is 23, 23 - 23.4 is
    /// below 5, so the result is 23 - 3 = 20.
    /// </summary>
    public float SlideSnap(float value)
    {
        int abs = (int)value;
        return (abs - value) < 5.0f ? abs - (abs % 10) : abs / 10 + 10;
    }
}
