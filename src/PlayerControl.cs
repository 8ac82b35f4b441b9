/*
 * Turns touch input into walking, turning, shooting and in-game button presses for one Player, and
 * places the follow camera each frame. Update runs UpdateInput, which routes every touch by phase
 * to the down, move and up handlers, then UpdateStick, which shows the on-screen pads. A touch
 * becomes the walk finger, the rotate finger or an extra finger. Any that is released quickly
 * without moving is a tap, which presses an in-game button if one is under it and otherwise
 * shoots. LateUpdate builds the camera from the player's BackView with per-mode offsets, blending
 * after CameraChange and toward a result target. Both Update and LateUpdate do nothing until
 * SetPlayer provides a player.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PlayerControl : MonoBehaviour {
  //Left, Right Pad, Left, Right Pad Stick
  public RectTransform[] m_Pad;
  public RectTransform[] m_PadStick;

  public Transform[] m_PadDirection;

  public Camera m_Camera;
  public Vector3 m_CameraOffset = new Vector3(1f, 2f, -3f);
  public Vector3 m_CameraTarget = new Vector3(1f, 1.5f, 0f);
  public float m_CameraFov = 50f;
  public Vector3 m_MegabotCameraOffset = new Vector3(1f, 2f, -3f);
  public Vector3 m_MegabotCameraTarget = new Vector3(1f, 1.5f, 0f);
  public float m_MegabotCameraFov = 50f;
  /// <summary>
  /// Seconds a CameraChange blend lasts: the timer loses deltaTime divided by this value each
  /// frame, so 2 gives a two-second blend.
  /// </summary>
  public float m_CameraTransitioTime = 2f;

  public Vector3 m_ReductionCameraOffset = new Vector3(1f, 2f, -3f);
  public Vector3 m_ReductionCameraTarget = new Vector3(1f, 1.5f, 0f);
  public float m_ReductionCameraFov = 50f;

  public bool m_DashStop = false;

  /// <summary>
  /// Base turning scale, multiplied by OptionSensitive / 100 in TouchRotation.
  /// </summary>
  public float m_Sensitive = 0.125f;
  public float m_GamePadSensitive = 1f;

  public string m_ClickSound = "snd_click";

  public MouseOverCheck[] m_Buttons;

  /// <summary>
  /// Finger ids owning each role, with -1 meaning the role is free.
  /// </summary>
  private int m_RotateButton = -1;
  private int m_WalkButton = -1;
  private int m_ExtraButton = -1;

  private Player m_Player;
  private Quality m_BeforeQuality = Quality.High;
  private ButtonType m_CurTabButtonType = ButtonType.Ranking;

  private bool[] m_ButtonState = new bool[6];

  /// <summary>
  /// Largest distance the finger has reached from its start point, not its current offset, so a
  /// drag that comes back still is not a tap.
  /// </summary>
  private float m_TouchMoveDistance = 0f;
  private float m_TouchRotateDistance = 0f;
  private float m_MovePressTime = 0f;
  private float m_RotatePressTime = 0f;
  private float m_ExtraPressTime = 0f;
  private Vector2 m_TouchMove;
  private Vector2 m_TouchRotate;
  private Vector2 m_TouchRotatePivot;
  private Vector2 m_TouchExtra;
  private Vector3 m_StickMovePos;

  /// <summary>
  /// Cached sensitivity; -1 means read it again from LocalPrefs.
  /// </summary>
  private int m_OptionSensitive = -1;

  private int m_InputState;

  /// <summary>
  /// Set to 1 by CameraChange and counted down to 0 in LateUpdate; above 0 the camera is blending.
  /// </summary>
  private float m_CameraChangeTimer = 0f;
  private Vector3 m_LastPosition;
  private Vector3 m_LastTarget;
  private float m_LastFov;

  private Player m_ResultTargetPlayer;
  /// <summary>
  /// Grows from 0 to 1 over one second after SetResultCamera.
  /// </summary>
  private float m_CameraMoveBlend;

  /// <summary>
  /// Resets finger roles, timers and pads. It leaves the player, result target and stored camera
  /// pose untouched.
  /// </summary>
  public void Init() {
    m_OptionSensitive = -1;
    m_WalkButton = -1;
    m_RotateButton = -1;
    m_ExtraButton = -1;

    m_InputState = 0;
    m_TouchMoveDistance = m_TouchRotateDistance = 0;
    m_MovePressTime = m_RotatePressTime = m_ExtraPressTime = 0f;

    m_CameraChangeTimer = 0f;

    for (int i = 0; i < m_Pad.Length; i++) {
      m_Pad[i].gameObject.SetActive(false);
    }

    DisplayRotationLock(false, false);
  }

  /// <summary>
  /// Releases the walk and rotate fingers through OnTouchUp, so walking stops and the usual tap
  /// rules apply. The extra finger is left alone.
  /// </summary>
  void ClearInput() {
    if (m_WalkButton != -1) {
      OnTouchUp(m_WalkButton);
      m_WalkButton = -1;
    }

    if (m_RotateButton != -1) {
      OnTouchUp(m_RotateButton);
      m_RotateButton = -1;
    }
  }

  private void DisplayRotationLock(bool toggle, bool notice) {
    GameMain.Instance.m_SceneIngame.SetMouseLock(toggle);
    if (notice) GameMain.Instance.OpenNotice(toggle ? StringUtil.GetIngameText("play_cursor_toggle_on") : StringUtil.GetIngameText("play_cursor_toggle_off"), 1, false, 1f);
  }

  /// <summary>
  /// Input is dropped in the lobby outside the help scene, while any popup is open (which also
  /// stops walking), and while the player is dead. Stationary and moved touches both reach
  /// OnTouchMove, so press time grows while a finger is held still.
  /// </summary>
  private void UpdateInput() {
    if (!GameManager.Instance.m_HelpScene && GameManager.Instance.IsLobby()) {
      ClearInput();
      return;
    }

    if (PlayManager.Instance.PopupCount > 0) {
      m_Player.Walk(0f, 0f);
      ClearInput();
      return;
    }

    if (m_Player.IsDead()) {
      ClearInput();

      return;
    }

    Touch[] touches = Input.touches;
    for (int i = 0; i < touches.Length; i++) {
      Touch touch = touches[i];
      switch (touch.phase) {
        case TouchPhase.Began:
          OnTouchDown(touch.fingerId, touch.position);
          break;
        case TouchPhase.Ended:
          OnTouchUp(touch.fingerId);
          break;
        case TouchPhase.Canceled:
          OnTouchUp(touch.fingerId);
          break;
        default:
          OnTouchMove(touch.fingerId, touch.position);
          break;
      }
    }
    // Stops walking every frame no finger owns the walk role.
    if (m_WalkButton == -1) m_Player.Walk(0f, 0f);
  }

  /// <summary>
  /// Touches over UI are ignored. A left-half touch takes walk if it is free. Otherwise a touch
  /// takes rotate if rotate is free and either walk is held or the touch is on the right half.
  /// Failing both, it becomes the extra finger. Example: right, then left, then any touch gives
  /// rotate, walk, extra.
  /// </summary>
  void OnTouchDown(int fingerId, Vector2 position) {
    if (EventSystem.current.IsPointerOverGameObject(fingerId)) return;

    // Screen.width / 2 is integer division, so odd widths round down.
    float halfWidth = Screen.width / 2;
    if (m_WalkButton == -1 && position.x < halfWidth) {
      m_WalkButton = fingerId; m_TouchMove = position; m_TouchMoveDistance = 0f; m_MovePressTime = 0f;
    } else if (m_RotateButton == -1 && (m_WalkButton != -1 || position.x >= halfWidth)) {
      m_RotateButton = fingerId;
      m_TouchRotate = m_TouchRotatePivot = position;
      m_TouchRotateDistance = 0f;
      m_RotatePressTime = 0f;
    } else if (m_ExtraButton == -1) {
      m_ExtraButton = fingerId;
      m_TouchExtra = position;
      m_ExtraPressTime = 0f;
    }
  }

  void OnTouchUp(int fingerId) {
    if (fingerId == m_WalkButton) { // left touch
      m_WalkButton = -1; m_Player.Walk(0f, 0f);

      // A tap moves under 10 pixels per 720 of screen height (15 on a 1080-tall screen) and lasts
      // under a second. OnClick with state 2 also runs the button's action, so a tap on a button
      // presses it instead of shooting.
      if (m_TouchMoveDistance < Screen.height * 10 / 720f && m_MovePressTime < 1f && !OnClick(m_TouchMove, 2) && m_TouchMove.x >= 0 && m_TouchMove.y >= 0) {
        Shoot();
        ShootPad(m_TouchMove);
      }
    } else if (fingerId == m_RotateButton) { // right touch
      m_RotateButton = -1;

      // Uses the pivot, the finger's first position, because m_TouchRotate follows the finger on
      // every move.
      if (m_TouchRotateDistance < Screen.height * 10 / 720f && m_RotatePressTime < 1f && !OnClick(m_TouchRotatePivot, 2)) {
        Shoot();
        ShootPad(m_TouchRotatePivot);
      }
    } else if (fingerId == m_ExtraButton) {
      m_ExtraButton = -1;

      // No distance test is needed here because OnTouchMove frees the extra role once the finger
      // drifts or is held a second.
      if (m_ExtraPressTime < 1f && !OnClick(m_TouchExtra, 2)) {
        Shoot();
        ShootPad(m_TouchExtra);
      }
    }
  }

  /// <summary>
  /// Shoots only with a living player outside power time. ShootPad is still called by OnTouchUp
  /// when this returns false.
  /// </summary>
  bool Shoot() {
    if(m_Player != null && !m_Player.IsDead() && !m_Player.IsPowerTime()) {
      return m_Player.Shoot();
    }
    return false;
  }

  void ShootPad(Vector2 touchpos) {
    PlayManager.Instance.ShootPad(touchpos);
  }

  void OnTouchMove( int fingerId, Vector2 position) {
    if (fingerId == m_WalkButton) { // left touch
      m_StickMovePos = position;
      m_TouchMoveDistance = Mathf.Max(m_TouchMoveDistance, (position - m_TouchMove).magnitude);

      // The stick radius is 16% of screen height, 172.8 pixels on a 1080-tall screen.
      float length = Screen.height * 0.16f *  1f;

      float distance = (position - m_TouchMove).magnitude;
      if (m_WalkButton >= 0 && distance > length) {
        // A floating stick: when the finger goes beyond the radius, the origin is dragged so it
        // stays exactly one radius behind. A finger 300 pixels right of the origin moves the
        // origin to 172.8 pixels left of it, giving direction (1, 0).
        m_TouchMove = position + (m_TouchMove - position) * length / distance;
      }

      Vector2 direction = (position - m_TouchMove) / length;
      // After the drag the vector is at most 1 long, so these per-axis clamps only guard rounding.
      float rx = direction.x < -1f ? -1f : (direction.x > 1f ? 1f : direction.x);
      float rz = direction.y < -1f ? -1f : (direction.y > 1f ? 1f : direction.y);

      m_MovePressTime += Time.deltaTime;
      m_Player.Walk(rx, rz);
    } else if (fingerId == m_RotateButton) { // right touch
      m_TouchRotateDistance = Mathf.Max(m_TouchRotateDistance, (position - m_TouchRotatePivot).magnitude);
      // Turning uses the change since the last event divided by a quarter of screen height, and
      // only x is used. A 27-pixel swipe on a 1080-tall screen gives 0.1.
      Vector3 v = (position - m_TouchRotate) / (Screen.height * 0.25f);
      m_TouchRotate = position;

      m_RotatePressTime += Time.deltaTime;
      TouchRotation(v.x, m_Sensitive);
    } else if (fingerId == m_ExtraButton) { // extra touch
      float distance = (position - m_TouchExtra).magnitude;

      m_ExtraPressTime += Time.deltaTime;
      // Once the extra finger drifts past the tap distance or is held a second, the role is freed,
      // so its release can no longer shoot.
      if (distance >= Screen.height * 10 / 720f || m_ExtraPressTime >= 1f) {
        m_ExtraButton = -1;
      }
    }
  }

  public int OptionSensitive {
    get {
      // The default 100 means 1× sensitivity. The setter saves the value and caches it.
      int sensitive = m_OptionSensitive == -1 ? LocalPrefs.GetInt("sensitive", 100) : m_OptionSensitive;
      return sensitive;
    }
    set {
      LocalPrefs.SetInt("sensitive", value);
      m_OptionSensitive = value;
    }
  }

  void TouchRotation (float dx, float sensitive) {
    // With m_Sensitive 0.125 and option 150 the player turns with a scale of 0.1875.
    m_Player.RotateDirection(dx, sensitive * ((float)OptionSensitive / 100f));
  }

  void Update () {
    if (m_Player != null) {
      UpdateInput();

      UpdateStick();
    }
  }

  void OnDisable() {
  }

  /// <summary>
  /// A result target takes priority over the player; with neither set, zero is returned.
  /// </summary>
  public Vector3 GetPlayerPosition() {
    if (m_Player != null && m_ResultTargetPlayer == null)
      return m_Player.transform.position;
    if (m_ResultTargetPlayer != null)
      return m_ResultTargetPlayer.transform.position;

    return Vector3.zero;
  }

  /// <summary>
  /// This runs after Update, so the camera uses the player's final pose for the frame.
  /// </summary>
  void LateUpdate() {
    if(m_Player == null) return;

    Matrix4x4 r = Matrix4x4.identity;

    if (m_Player != null && m_ResultTargetPlayer == null) {
      r = m_Player.BackView;
    } else if (m_ResultTargetPlayer != null) {
      m_CameraMoveBlend += Time.deltaTime;
      if (m_CameraMoveBlend > 1f) m_CameraMoveBlend = 1f;

      // Moves BackView's translation toward the result target, lowered by 5, over one second. At
      // blend 0.5 the camera is halfway there.
      var tp = m_ResultTargetPlayer.transform.position - m_Player.BackView.MultiplyPoint(Vector3.zero);
      r = m_Player.BackView;
      r.m03 += tp.x * m_CameraMoveBlend;
      r.m13 += (tp.y - 5f) * m_CameraMoveBlend;
      r.m23 += tp.z * m_CameraMoveBlend;
    }

    // Megabot settings win over reduction settings, which win over the defaults.
    Vector3 cameraOffset = !m_Player.IsMegabot() ? (m_Player.Reduction ? m_ReductionCameraOffset : m_CameraOffset) : m_MegabotCameraOffset;
    Vector3 cameraTarget = !m_Player.IsMegabot() ? (m_Player.Reduction ? m_ReductionCameraTarget : m_CameraTarget) : m_MegabotCameraTarget;
    float cameraFov = !m_Player.IsMegabot() ? (m_Player.Reduction ? m_ReductionCameraFov : m_CameraFov) : m_MegabotCameraFov;

    Vector3 position = r.MultiplyPoint(cameraOffset);
    Vector3 target = r.MultiplyPoint(cameraTarget);
    float fov = cameraFov;

    // During a transition the camera lerps from the last settled pose toward the new one by 1 −
    // timer. With a 2-second transition, after 1 s the timer is 0.5 and the camera is halfway.
    // Outside a transition the current pose is stored each frame as the next blend's start.
    if(m_CameraChangeTimer > 0f) {
      m_CameraChangeTimer -= Time.deltaTime / m_CameraTransitioTime;
      if(m_CameraChangeTimer <= 0) m_CameraChangeTimer = 0f;

      position = Vector3.Lerp(m_LastPosition, position, 1f - m_CameraChangeTimer);
      target = Vector3.Lerp(m_LastTarget, target, 1f - m_CameraChangeTimer);
      fov = Mathf.Lerp(m_LastFov, fov, 1f - m_CameraChangeTimer);
    } else {
      m_LastPosition = position;
      m_LastTarget = target;
      m_LastFov = fov;
    }

    m_Camera.transform.position = position;
    m_Camera.transform.LookAt(target);
    m_Camera.fieldOfView = fov;
  }

  /// <summary>
  /// Calling this mid-blend restarts from the pose stored before the blend began, not from the
  /// current blended pose.
  /// </summary>
  public void CameraChange() {
    m_CameraChangeTimer = 1f;
  }

  /// <summary>
  /// Also clears any result target, so the camera returns to following this player.
  /// </summary>
  public void SetPlayer(Player player) {
    m_Player = player;
    m_ResultTargetPlayer = null;
  }

  /// <summary>
  /// Restarts the one-second blend toward the given player.
  /// </summary>
  public void SetResultCamera(Player player) {
    m_CameraMoveBlend = 0f;
    m_ResultTargetPlayer = player;
  }

  /// <summary>
  /// A pad shows only once its finger is no longer a tap candidate, after moving the tap distance
  /// or being held a second. The walk pad sits at the stick origin, which may have been dragged,
  /// while the rotate pad follows the finger.
  /// </summary>
  void UpdateStick() {
    float fingersShiftLength = Screen.height * 10 / 720f;
    if (m_WalkButton >= 0 && (m_TouchMoveDistance >= fingersShiftLength || m_MovePressTime >= 1f)) {
      m_Pad[0].gameObject.SetActive(true);
      m_Pad[0].position = m_TouchMove;
      GameMain.Instance.m_SceneIngame.HideStick(0, true);

    } else {
      m_Pad[0].gameObject.SetActive(false);
      GameMain.Instance.m_SceneIngame.HideStick(0, false);
    }

    if (m_RotateButton >= 0 && (m_TouchRotateDistance >= fingersShiftLength || m_RotatePressTime >= 1f)) {
      m_Pad[1].gameObject.SetActive(true);
      m_Pad[1].position = new Vector3(m_TouchRotate.x, m_TouchRotate.y, 0f);
      GameMain.Instance.m_SceneIngame.HideStick(1, true);

    } else {
      m_Pad[1].gameObject.SetActive(false);
      GameMain.Instance.m_SceneIngame.HideStick(1, false);
    }
  }

  /// <summary>
  /// Degrees measured from +y toward +x: (1, 0) gives 90 and (−1, 0) gives 270. Because x = 0 takes
  /// the second branch, (0, 1) gives 360.
  /// </summary>
  static float Direction2Angle(float x, float y) {
    float length = Mathf.Sqrt(x * x + y * y);
    float arc = Mathf.Acos(y / length) * 180f / Mathf.PI;
    return x > 0 ? arc : 360f - arc;
  }

  /// <summary>
  /// Only the first active button containing the position is used. It returns true for any type,
  /// even when no action runs; actions run only for state 2. Skill passes m_DashStop, and Ranking
  /// or Upgrade also records which tab was chosen.
  /// </summary>
  bool OnClick(Vector2 position, int state) {
    for (int i = 0; i < GameMain.Instance.m_Buttons.Length; i++) {
      if (GameMain.Instance.m_Buttons[i].gameObject.activeInHierarchy &&
        GameMain.Instance.m_Buttons[i].Contains(position)) {
        switch (GameMain.Instance.m_Buttons[i].Type) {
          case ButtonType.Skill:
            if (state == 2) m_Player.Skill(m_DashStop);
            break;
          case ButtonType.Exit:
            if (state == 2) {
              SPManager.Instance.Open("PopupLeaveGame", null, "fadein");

              SoundManager.Instance.Play("snd_stage_exit");
            }
            break;
          case ButtonType.Minimap:
            if (state == 2) {
              GameMain.Instance.m_Minimap.ClickMinimap();

              SoundManager.Instance.Play("snd_stage_map");
            }
            break;
          case ButtonType.Ranking:
          case ButtonType.Upgrade:
            if (state == 2) {
              m_CurTabButtonType = GameMain.Instance.m_Buttons[i].Type;
              GameMain.Instance.m_SceneIngame.ClickInfoToggle(GameMain.Instance.m_Buttons[i].Type, true);
            }
            break;
        }

        return true;
      }
    }

    return false;
  }
}
