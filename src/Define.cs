/// <summary>
/// Shared game vocabulary: enums name saved asset keys, UI buttons, effects, weapons, drones,
/// skills, scenes, popups, schedules and entity states, alongside several parameterless event
/// delegates and an asset callback delegate. Nothing here holds state or runs logic. Enum values
/// are plain integers once stored or used as indexes, so a member's number matters as much as its
/// name. AssetType splits into a low block, 0 and 1 below SavedStringTypeMax (2), and a high block,
/// 100 to 132 below SavedIntTypeMax (133), which is 33 keys. Define adds one array-size constant.
/// </summary>
public enum AssetType
{
    nickname = 0,
    flag = 1,
    SavedStringTypeMax = 2,
    point = 100,
    kill = 101,
    usercount = 102,
    score = 103,
    parts_atk_count = 104,
    parts_def_count = 105,
    resultpoint = 106,
    ranking = 107,
    roulette_remain = 108,
    survival_user = 109,
    lastmanstanding_rank = 110,
    gamecoin = 111,
    revive_count = 112,
    daily_revive_count = 113,
    hidden_ads_count = 114,
    gold_ads_count = 115,
    goldboost = 116,
    free_roulette_ticket = 117,
    noads = 118,
    lastmanstanding_reward = 119,
    resultpoint_boost = 120,
    stat_atk = 121,
    stat_def = 122,
    upgrade_atk = 123,
    upgrade_def = 124,
    ingame_total_gold = 125,
    server_killcount = 126,
    equal_flagcount = 127,
    usercode = 128,
    inapp_roulette_ticket = 129,
    bonus_atk = 130,
    bonus_def = 131,
    combo = 132,
    SavedIntTypeMax = 133,
}

public enum ButtonType
{
    None,
    Skill,
    Sound,
    Quality,
    Exit,
    Jump,
    Minimap,
    Ranking,
    Upgrade,
    Test,
    Emoticon_Open,
    Emoticon_1,
    Emoticon_2,
}

/// <summary>
/// Drone values start at 10000 and do not match WeaponType's drone_vulcan (1000) or drone_grenade
/// (1002), so going between the two enums needs an explicit mapping, not a cast.
/// </summary>
public enum DroneType
{
    VULCAN = 10000,
    LASER = 10001,
    GRENADE = 10002,
    SCOURGE = 10003,
}

/// <summary>
/// Members take implicit values from 0 in declaration order, so inserting or reordering one
/// renumbers every member after it and shifts any value kept as an integer.
/// </summary>
public enum EffectType
{
    muzzle,
    bolt_hit,
    explosion,
    dash,
    levelup,
    cannon_boomb,
    cannon_shootpoint,
    missilebang,
    fx_shootdamage_vulcan,
    fx_shootdamage_missle,
    fx_shootdamage_flame,
    fx_shootdamage_shotgun,
    explosion_medium,
    dash_collision,
    barrier_hit,
    boost_large,
    boost_middle,
    boost_small,
    fx_missdamage_vulcan,
    crashbot,
    fx_shootdamage_drone_vulcan,
    fx_shootdamage_drone_laser,
    fx_shootdamage_drone_grenade,
    fx_shootdamage_drone_scourge,
    fx_shootdamage_cannon,
    fx_teleport_start,
    fx_teleport_idle,
    fx_teleport_end,
    fx_specialitem_loop,
    fx_pointcoin_entrance,
    fx_missilebot_front_boost_large,
    fx_missilebot_front_boost_middle,
    fx_missilebot_back_boost_large,
    fx_missilebot_back_boost_middle,
    fx_flamebot_front_boost_large,
    fx_flamebot_front_boost_middle,
    fx_flamebot_back_boost_large,
    fx_flamebot_back_boost_middle,
    fx_cannonbot_front_boost_large,
    fx_cannonbot_front_boost_middle,
    fx_cannonbot_back_boost_large,
    fx_cannonbot_back_boost_middle,
    fx_shotgunbot_front_boost_large,
    fx_shotgunbot_front_boost_middle,
    fx_shotgunbot_back_boost_large,
    fx_shotgunbot_back_boost_middle,
    fx_vulcanbot_front_boost_large,
    fx_vulcanbot_front_boost_middle,
    fx_vulcanbot_back_boost_large,
    fx_vulcanbot_back_boost_middle,
    fx_albagold_touch,
    fx_albagold_idle,
    fx_albagold_getalbagold,
    fx_megabot_laser_burn,
    fx_megabot_laser_end,
    fx_bombball_attack,
    fx_megabot_jumpdown,
    fx_footguard,
    bullet_megabot_before,
    bullet_megabot_after,
    fx_megabot_explosion,
    fx_shootdamage_megabot01,
    plasma_bomball_splash,
}

public enum EnvironmentType
{
    NONE,
    BUSH,
    BUNKER,
    HOLE,
}

public enum GameType
{
    _FREEFORALL,
    _LASTMANSTANDING,
    _SURVIVAL,
    _SINGLE,
}

public enum ItemType
{
    can,
    battery,
}

/// <summary>
/// Implicit values run from kr = 0 to zhtw = 15, so a table with one slot per language needs 16
/// entries, and inserting a code renumbers those after it.
/// </summary>
public enum Language
{
    kr,
    en,
    de,
    es,
    fr,
    pt,
    ru,
    tr,
    jp,
    it,
    th,
    ar,
    vn,
    ia,
    zhcn,
    zhtw,
}

public delegate void MyAssetDataCallBackDelegate(AssetType type, int value, string strvalue, bool blend);

public delegate void OnBackEventDelegate();

public delegate void OnCloseEventDelegate();

public delegate void OnExitEventDelegate();

public enum PopupType
{
    NORMAL,
    UNLOCK,
    CHARGE,
    UNLOCK_COMPLETE,
    REVIVE,
    ADSROULETTE,
    GOLDADS,
    FLAG,
    FACEBOOK_SIGNIN,
    RESET,
    INAPPROULETTE,
    FORCE,
}

public enum Quality
{
    Low,
    Medium,
    High,
}

public enum SceneState
{
    LOBBY,
    GAMEPLAY,
    ROULETTE,
    LASTMANSTANDING_MATCHWAIT,
    SURVIVAL_MATCHWAIT,
    HELP,
}

/// <summary>
/// SavedTypeMax equals 22, the count of members before it (GamePlay = 0 through RankSeasonUpdate =
/// 21), so it serves as a length for per-type arrays only while new members go above it.
/// </summary>
public enum SchaduleType
{
    GamePlay,
    FreeCharge_Video,
    Roulette,
    FrontAds,
    LastManStandingWaitTime,
    SurvivalRemainTime,
    Gather10,
    Gather11,
    Gather12,
    Gather13,
    Gather14,
    Gather15,
    AdsRevive,
    HiddenAds,
    GoldAds,
    ReviveAdsReset,
    HiddenAdsReset,
    GoldAdsReset,
    SpecailItemRemainTime,
    LastManStandingMoveTime,
    RankUpdate,
    RankSeasonUpdate,
    SavedTypeMax,
}

public enum ShootState
{
    Idle,
    Shoot,
    Reload,
}

public enum TurretState
{
    ENTRANCE,
    IDLE,
    SHOOT,
    DEAD,
    /// <summary>
    /// Other names the turret code uses for ENTRANCE, the only state that shows the turret (a new
    /// turret starts at READY, a carried-on one at INIT).
    /// </summary>
    Null = ENTRANCE,
    /// <summary>
    /// INIT, READY and Null share value 0 with ENTRANCE, so a switch cannot list them as separate
    /// cases, and formatting the value may print any of the four names.
    /// </summary>
    INIT = ENTRANCE,
    READY = ENTRANCE,
}

public enum WalkState
{
    Stand,
    StandTurn,
    Walk,
    Fall,
    Dead,
    Dash,
    KnockBack,
    Hole_Dead,
    Decay,
    DashStop,
}

/// <summary>
/// Values have gaps (none = -1, weapons 0 to 6, then 10, 40, 1000 and 1002), so a weapon cannot
/// index a dense array directly, and casting an unlisted integer still yields a WeaponType with no
/// name.
/// </summary>
public enum WeaponType
{
    none = -1,
    vulcan = 0,
    missile = 1,
    flame = 2,
    cannon = 3,
    shotgun = 4,
    sniper = 5,
    megabot = 6,
    turret_vulcan = 10,
    bombball = 40,
    drone_vulcan = 1000,
    drone_grenade = 1002,
}

public enum _ABILITYTYPE
{
    NONE = -1,
    ATK = 0,
    DEF = 1,
    ITEM = 2,
}

public enum _CHARACTERTYPE
{
    None = -1,
    Robot = 0,
    Jaco = 1,
    ExplosionItem = 2,
    Drone = 3,
}

public enum _PARTTYPE
{
    ATK,
    DEF,
    SPECIAL,
}

/// <summary>
/// Real skills run contiguously from 0 to 25, with NONE = -1 outside that range, so a 26-entry
/// array indexed by skill works once NONE is excluded.
/// </summary>
public enum _SKILLFUNC
{
    NONE = -1,
    HP_MAX = 0,
    ARMOR = 1,
    RANGE = 2,
    DAMAGE = 3,
    SPEED = 4,
    SPREADATTACK = 5,
    DRONE = 6,
    CRITICAL_UP = 7,
    BONUS_EXP = 8,
    HP_UP = 9,
    MAGNETIC = 10,
    SHIELD = 11,
    RELOADTIMESPEEDUP = 12,
    ATTACKUP = 13,
    DRONEATTACK = 14,
    DASH_UP = 15,
    SHIELD_SPEEDUP = 16,
    ITEM_HEALUP = 17,
    INCREASEAMMO = 18,
    BARRIER = 19,
    STEALTH = 20,
    DRONE_TYPE = 21,
    REDUCTION = 22,
    BOMEBALL = 23,
    TURRET = 24,
    TELEPORT = 25,
}

/// <summary>
/// Indexes of the value array of set_environment_value (GameMain.GetEnvironmentValue).
/// </summary>
public enum EnvironmentValue
{
    packagesale,
    UnityAd_Proportion,
}

/// <summary>
/// Indexes PlayManager.m_DecalPrefab: 0 is the scar left where a robot, drone or Jaco is
/// destroyed.
/// </summary>
public enum DecalType
{
    Scar,
}

public static class Define
{
    /// <summary>
    /// Cannon bullet ids run 1 to 15 as in Player.AllocBulletId (0 means none), so an array
    /// indexed by id needs 16 entries.
    /// </summary>
    public const int MAX_CANNON_BULLET_ID = 16;
}
