/*
 * Tracks the player's in-flight shots, derives attack and defense from weapon stats, parts and
 * buffs, and works out where the player's laser beam ends. Shots are kept in m_BulletInfo by id.
 * RemoveBullet drops that record first, then tells the matching cannon or missile object, stored
 * at slot id-1, to remove its bullet. ShieldDamage uses GetStatDefense without buffs, so shield
 * absorption ignores parts and armor buffs. LaserDest and UpdateLaserBurn both cast from the
 * muzzle along the horizontal aim and pull the end point back inside AttackDistance.
 * UpdateLaserBurn also spawns a burn effect whenever that end point has moved far enough.
 */
using UnityEngine;
using static GameData;

public partial class Player : MonoBehaviour {
  private static float s_DashStopTransitionTime = 0.1f;
  private static float s_ReduceScale = 0.5f;

  private static float s_MegaLaserFxDistance = 5f;// 레이저 발자국 간격
  private static float s_MegaShotOverTime = 2f;

  public static float m_BunkerDistance = 4f;
  public static float m_KnockBackDelay = 0.2f;//밀쳐지는 딜레이

  private static int s_Seq = 1;

  public class HitInfo {
    public Target target;
    public int hitcount;

    public HitInfo(Target _target, int _hitcount) {
      target = _target;
      hitcount = _hitcount;
    }
  }

  /// <summary>
  /// Record of one fired shot, matched by id. GetBulletDistance reads only the missile reference,
  /// so entries without a missile give a distance of 0.
  /// </summary>
  private class BulletInfo {
    public int id;
    public float time;
    public Cannon cannon;
    public Missile missile;

    public BulletInfo(int _id, float _time, Cannon _cannon, Missile _missile) {
      id = _id;
      time = _time;
      cannon = _cannon;
      missile = _missile;
    }
  }

  /// <summary>
  /// Lock-on state for one target. The value starts at 1 when locked is exactly 1 and at 0 for any
  /// other locked value.
  /// </summary>
  private class LockOn {
    public Target target;
    public int locked;
    public float value;
    public GameObject mark;

    public LockOn(Target _target, int _locked) {
      target = _target;
      locked = _locked;
      value = _locked == 1 ? 1f : 0f;
      mark = null;
    }
  }

  public class ExplosionInfo {
    public int itemid;
    public int damage;
    public int targethp;
    public int attackerid;
    public bool myself;
    public Vector3 pos;
    public int targetshield;
  }

  private struct HingeBackup {
    public GameObject body;
    public Rigidbody connectedBody;
    public Vector3 connectedAnchor;
    public Vector3 axis;
  }

  /// <summary>
  /// Returns true without moving when the agent is disabled, so callers see success. Otherwise it
  /// sets a fixed speed of 7, with acceleration and turn rate high enough that the agent reaches
  /// speed and faces its path almost at once, and returns SetDestination's result.
  /// </summary>
  public bool NavAgentMove(Vector3 position) {
    if (!m_NavMeshAgent.enabled) return true;

    m_NavMeshAgent.speed = 7f;
    m_NavMeshAgent.acceleration = 10000f;
    m_NavMeshAgent.angularSpeed = 10000f;
    m_NavMeshAgent.Resume();
    return m_NavMeshAgent.SetDestination(position);
  }

  public void SetLobbyMaterial() {
    if (m_SkinMesh[0] == null || m_LobbyMaterial == null) return;

    // The array is sized to the renderer's current slot count, so every sub-mesh still gets a
    // material, each one a separate copy of the lobby material.
    Material[] materials = new Material[m_SkinMesh[0].materials.Length];
    for (int i = 0; i < m_SkinMesh[0].materials.Length; i++) {
      Material modelMaterial = new Material(m_LobbyMaterial);
      materials[i] = modelMaterial;
    }
    m_SkinMesh[0].materials = materials;
  }

  /// <summary>
  /// An index past the last mesh is ignored. The bounds are a 50-unit cube centred on the mesh
  /// origin.
  /// </summary>
  private void SetMeshLocalBound(int index) {
    if (index > m_SkinMesh.Length - 1) return;

    m_SkinMesh[index].localBounds = new Bounds(Vector3.zero, (Vector3.one * 50f));
  }

  /// <summary>
  /// Hysteresis keeps the scope from flickering. It switches off at 55 or more and on at 50 or
  /// less, and between those it keeps its last state. At 52 it stays in if it was in, and stays out
  /// if it was out.
  /// </summary>
  public bool UpdateScopeVisible(float distance) {
    if (m_ScopeIn && distance >= 55f) {
      m_ScopeIn = false;
    } else if (!m_ScopeIn && distance <= 50f) {
      m_ScopeIn = true;
    }
    return m_ScopeIn;
  }

  /// <summary>
  /// The tracking entry is removed whatever the weapon type. Bullet ids are 1-based slots into the
  /// weapon arrays, so id 3 uses slot 2. Unity's object-to-bool test skips slots that are empty or
  /// destroyed.
  /// </summary>
  public void RemoveBullet(int bulletid, int weapontype, int targetid, int targettype) {
    RemoveBulletId(bulletid);
    if (weapontype == (int)WeaponType.cannon && m_CannonBullet[bulletid - 1]) m_CannonBullet[bulletid - 1].RemoveBullet();
    if (weapontype == (int)WeaponType.missile && m_MissileBullet[bulletid - 1]) m_MissileBullet[bulletid - 1].RemoveBullet(targetid, targettype);
  }

  /// <summary>
  /// Removes only the first entry with that id; an id that is not found is a no-op.
  /// </summary>
  public void RemoveBulletId(int id) {
    for (int i = 0; i < m_BulletInfo.Count; i++) {
      if (m_BulletInfo[i].id == id) {
        m_BulletInfo.RemoveAt(i);
        break;
      }
    }
  }

  public bool ContainBulletId(int id) {
    for (int i = 0; i < m_BulletInfo.Count; i++) {
      if (m_BulletInfo[i].id == id) return true;
    }
    return false;
  }

  public void BotDead() {
    UpdateHp(0, -1, 0, WeaponType.none, 0, false, false, true, _CHARACTERTYPE.None, false);
  }

  /// <summary>
  /// Returns 0 both when the id is not tracked and when its entry has no missile, so 0 does not
  /// mean the missile is at the target.
  /// </summary>
  public float GetBulletDistance(Vector3 targetpos, int bulletid) {
    float distance = 0f;
    for (int i = 0; i < m_BulletInfo.Count; i++) {
      if (m_BulletInfo[i].id == bulletid) {
        if (m_BulletInfo[i].missile != null) distance = (targetpos - m_BulletInfo[i].missile.transform.position).magnitude;
        break;
      }
    }
    return distance;
  }

  /// <summary>
  /// These Single* properties are plain get/set wrappers over their backing fields, with no range
  /// checks; SingleShieldRecoverTimer is read-only.
  /// </summary>
  public float SingleCritical
  {
    set { m_SingleCritical = value; }
    get { return m_SingleCritical; }
  }

  public float SingleBarrierHp
  {
    set { m_SingleBarrierHp = value; }
    get { return m_SingleBarrierHp; }
  }
  public float SingleBuffRangeup
  {
    set { m_SingleBuffRangeup = value; }
    get { return m_SingleBuffRangeup; }
  }

  public float SingleMaxHp
  {
    set { m_SingleMaxHp = value; }
    get { return m_SingleMaxHp; }
  }

  public int SingleBuffSpeed
  {
    set { m_SingleBuffSpeed = value; }
    get { return m_SingleBuffSpeed; }
  }

  public float SingleBuffReloadSpeed
  {
    set { m_SingleBuffReloadSpeed = value; }
    get { return m_SingleBuffReloadSpeed; }
  }

  public int SingleBuffAttackUp
  {
    set { m_SingleBuffAttackUp = value; }
    get { return m_SingleBuffAttackUp; }
  }

  public int SingleBuffArmor
  {
    set { m_SingleBuffArmor = value; }
    get { return m_SingleBuffArmor; }
  }

  public int SingleBarrierState
  {
    set { m_SingleBarrierState = value; }
    get { return m_SingleBarrierState; }
  }

  public float SingleBuffDashUp
  {
    set { m_SingleBuffDashUp = value; }
    get { return m_SingleBuffDashUp; }
  }

  public float SingleBuffShieldSpeedUp
  {
    set { m_SingleBuffShieldSpeedUp = value; }
    get { return m_SingleBuffShieldSpeedUp; }
  }

  public float SingleBuffItemHealUp
  {
    set { m_SingleBuffItemHealUp = value; }
    get { return m_SingleBuffItemHealUp; }
  }
  public float SingleShieldRecoverTimer { get { return m_ShieldRecoverTimer; } }

  public int SinglePartsAtk 
  {
    set { m_SinglePartsAtk = value; }
    get { return m_SinglePartsAtk; }  
  }

  public int SinglePartsDef
  {
    set { m_SinglePartsDef = value; }
    get { return m_SinglePartsDef; }
  }

  public int SingleKill 
  {
    set { m_SingleKill = value; }
    get { return m_SingleKill; }

  }

  public int SingleAttackerId {
    set { m_SingleAttackerId = value; }
    get { return m_SingleAttackerId; }
  }

  public float SingleHitTime {
    set { m_SingleHitTime = value; }
    get { return m_SingleHitTime; }
  }

  public int SingleSkin {
    set { m_SingleSkin = value; }
    get { return m_SingleSkin; }
  }

  public int SinglePoint {
    set { m_SinglePoint = value; }
    get { return m_SinglePoint; }
  }

  

  /// <summary>
  /// Parts count × AtkPartsAbility is capped at max_parts_attack and used as a percentage bonus,
  /// then the flat attack buff is added. If AtkPartsAbility were 5 with 3 parts and weaponattack
  /// 100, the result is 100 × 1.15 + buff.
  /// </summary>
  public float GetStatAttack() {    
    var max_parts_attack = TableManager.Instance.GetConst("max_parts_attack").value;
    var part_atk = m_SinglePartsAtk * TableManager.Instance.GetConst("AtkPartsAbility").value;
    if (part_atk > max_parts_attack) part_atk = max_parts_attack;

    // The zero case gives 1, the same as (100+0)/100. A negative part value is not capped from
    // below and would lower attack.
    var part_atk_per = (part_atk == 0) ? 1 : ((100f + part_atk) / 100f);
    return (m_RobotData.weaponattack * part_atk_per) + m_SingleBuffAttackUp;
  }

  /// <summary>
  /// Passing false skips both the parts and the armor-buff multipliers and returns the base
  /// weapondefense. With buffs, for example, 50 × 1.10 (parts 10) × 1.20 (armor 20) = 66.
  /// </summary>
  public float GetStatDefense(bool buffenable = true) {
    var max_parts_defense = TableManager.Instance.GetConst("max_parts_defense").value;
    var part_def = m_SinglePartsDef * TableManager.Instance.GetConst("DefPartsAbility").value;
    if (part_def > max_parts_defense) part_def = max_parts_defense;

    var part_def_per = (!buffenable || part_def == 0f) ? 1 : ((100f + part_def) / 100f);
    var buffdefense = (!buffenable || m_SingleBuffArmor == 0) ? 1 : ((100f + m_SingleBuffArmor) / 100f);

    return (m_RobotData.weapondefense * part_def_per) * buffdefense;
  }

  /// <summary>
  /// shieldpoint is written only when a shield exists and holds attack ÷ unbuffed defense. A larger
  /// shield absorbs everything; otherwise the uncovered fraction passes. Example: attack 100,
  /// defense 50 gives shieldpoint 2. A shield of 0.5 lets 100 × (1 − 0.25) = 75 through, and a
  /// shield of exactly 2 falls to the else branch and yields 0.
  /// </summary>
  public float ShieldDamage(float attackpoint, ref float shieldpoint) {
    float damage = attackpoint;
    if (m_Shield > 0f) {
      float shieldpoint2 = damage / GetStatDefense(false);
      shieldpoint = shieldpoint2;
      if (m_Shield > shieldpoint2) {
        return 0;
      } else {
        damage *= (1f - m_Shield / shieldpoint2);
        return damage;
      }
    }
    return damage;
  }

  private void UpdateLaserBurn() {
    Vector3 dest = m_Muzzle.position;
    // Only the yaw AttackDirectionX is used, and forward.y is zeroed, so the beam stays horizontal
    // at height 1.
    var r = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, AttackDirectionX, 0), Vector3.one);
    var forward = r.MultiplyVector(Vector3.forward);
    forward.y = 0;

    dest.y = 1;

    var dist = AttackDistance;
    var result2 = Vector3.zero;
    float offset = m_RobotData._weapon_type == WeaponType.megabot ? 1.75f : 0.5f;

    // The ray starts behind the muzzle by the offset (1.75 for megabot, 0.5 otherwise) and is
    // lengthened by the same amount, so walls touching the muzzle are still hit.
    if (ShootRaycast(dest - forward * (offset), forward, dist + offset, ref result2)) {
      // The new range is the hit point projected on the aim line from the player's position,
      // clamped at 0 when the hit lies behind the player.
      dist = Vector3.Dot(forward, result2 - transform.position);
      if (dist < 0) dist = 0;

      result2.y = 0;
    } else {
      result2 = dest + forward * dist;
      RaycastHit result;
      // With no Level ground within 2 units below the far end, the point is dropped to y −20, as
      // over a drop.
      if (!Physics.Raycast(result2, Vector3.down, out result, 2f, 1 << LayerMask.NameToLayer("Level"))) {
        result2.y = -20f;
      }
    }

    var par = result2 - transform.position;
    var magn = par.magnitude;
    var offset2 = 0.25f;
    // Pulls the end point back along the line from the player so it lies at most dist − 0.25 away,
    // measured in 3D.
    if (magn > (dist - offset2)) {
      result2 -= (par.normalized) * ((magn) - (dist - offset2));
    }
    var result3 = result2;

    float det = (result3 - m_LaserBurnPos).magnitude;
    // Stepping by the full distance lands m_LaserBurnPos on the end point, so det becomes about 0.
    // This means at most one burn per call, and only once the end point has moved at least
    // s_MegaLaserFxDistance from the last burn.
    while (det >= s_MegaLaserFxDistance) {
      m_LaserBurnPos += (result3 - m_LaserBurnPos).normalized * det;
      PlayManager.Instance.CreateLaserBurn(result3, m_Id);

      det = (result3 - m_LaserBurnPos).magnitude;
    }
  }

  /// <summary>
  /// True while a megabot dashes, while dead, or while in a bunker.
  /// </summary>
  public bool PowerMode() {
    if (IsMegabot() && m_WalkState == WalkState.Dash) return true;
    if (IsDead()) return true;
    if (InBunker()) return true;
    return false;
  }

  public void SetMegabotTimeout() {
    SetWalkState(WalkState.Dead);
  }

  /// <summary>
  /// Uses the same geometry as UpdateLaserBurn but with a fixed 0.5 back-off and a Level-only
  /// raycast. A hit keeps the full range for the clamp and sets y to 0, while a miss keeps y 1. A
  /// drop is reported through fall instead of lowering y.
  /// </summary>
  public Vector3 LaserDest(ref bool fall) {
    var deg = AttackDirectionX;
    var dist = AttackDistance;
    Vector3 dest = m_Muzzle.position;
    var r = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, deg, 0), Vector3.one);
    var forward = r.MultiplyVector(Vector3.forward);
    forward.y = 0;

    dest.y = 1;

    var fake_dist = dist;
    var falling = false;
    var outdest = Vector3.zero;
    RaycastHit result;

    if (Physics.Raycast(dest - forward * 0.5f, forward, out result, fake_dist + 0.5f, 1 << LayerMask.NameToLayer("Level"))) {
      outdest = result.point;
      outdest.y = 0;
    } else {
      outdest = dest + forward * fake_dist;
      if (!Physics.Raycast(outdest, Vector3.down, out result, 2f, 1 << LayerMask.NameToLayer("Level"))) {
        falling = true;
      }
    }

    var par = outdest - transform.position;
    var magn = par.magnitude;
    var offset = 0.25f;
    if (magn > (fake_dist - offset)) {
      outdest -= (par.normalized) * ((magn) - (fake_dist - offset));
    }

    // fall is always overwritten, so the caller's incoming value is never kept.
    fall = falling;
    return outdest;
  }
}
