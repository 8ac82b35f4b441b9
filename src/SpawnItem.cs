/*
 * Places a dropped pickup and runs it as a small state machine until it asks PlayManager to
 * destroy it. Init takes a drop distance from the tables, chosen by generator id, and casts a ray
 * to find a landing point. It then picks a start state: SPAWN plays an entrance and travels from a
 * pivot above the drop point, while IDLE and COUNTDOWN appear already landed. Update ends timed
 * items with a shrink. It also watches for a player within find range; on pickup, the item either
 * flies along a Catmull-Rom curve to a screen point (MOVE_HIDE) or plays a get clip and waits
 * (HIDE).
 */
using UnityEngine;

public class SpawnItem : MonoBehaviour {
	int m_Id;
	public int Id{
		get{ return m_Id; }
	}

	/// <summary>
	/// -1 means the item never expires; Init turns any negative lifetime into -1.
	/// </summary>
	int m_LifeTime = -1;
	public int LifeTime{
		get{ return m_LifeTime;}
	}

	int m_SpawnItemID;
	public int SpawnItemdId{
		get{ return m_SpawnItemID; }
	}

	int m_Value;
	public int Value{
		get{ return m_Value; }
	}

	/// <summary>
	/// The timer is reused across states: elapsed seconds in SPAWN and COUNTDOWN, normalized 0 to 1
	/// flight progress in MOVE_HIDE, and a one-second countdown in HIDE.
	/// </summary>
	float m_Timer;
	float m_FindRange;

	public GameObject[] m_MeshAtkParts;
	public GameObject[] m_MeshDefParts;
	public GameObject[] m_MeshHeal;
	public GameObject[] m_MeshCoin;
	public GameObject m_MeshSpecialItem;

	/// <summary>
	/// The pivot sits one unit above the init position; entrance movement starts here and raycasts
	/// are cast from here.
	/// </summary>
	Vector3 m_Pivot;
	Vector3 m_Dest;

	Animation m_Animation;

	void Awake(){
		m_Animation = GetComponent<Animation>();
	}

	State m_State;
	enum State{
		IDLE,
		SPAWN,
		COUNTDOWN,
		HIDE,
		MOVE_HIDE
	}

	/// <summary>
	/// True once a player has picked the item up, while it is still playing its exit.
	/// </summary>
	public bool IsHide(){
		return m_State == State.HIDE || m_State == State.MOVE_HIDE ? true : false;
	}

	public int m_SpawnGeneratorId;

	public Vector3 m_InitPosition;

	int m_SpawnIdx;
	public int SpawnIdx{
		get{ return m_SpawnIdx; }
	}

	public void Init(int id, int spawnitem_id, Vector3 pos, int lifetime, int value, int spawngeneratorid, int spawidx){
		m_Id = id;
		m_SpawnItemID = spawnitem_id;
		m_SpawnIdx = spawidx;
		m_InitPosition = pos;
		m_LifeTime = lifetime < 0 ? -1 : lifetime;
		// The timer starts offset from the lifetime: lifetime 29 gives 1, inside the 1.45 s
		// entrance window, so the entrance plays; lifetime 20 gives 10, so the item starts landed;
		// lifetime -1 gives 4.
		m_Timer = lifetime < 0 ? lifetime + 5 : 30 - lifetime;
		m_Pivot = pos + Vector3.up;
		m_FindRange = TableManager.Instance.GetConst("SpawnItemFindRange").value;
		m_Value = value;

		m_SpawnGeneratorId = spawngeneratorid;

		float spawn_distance;
		if(spawngeneratorid == 200){
			// Megadrops spread over half to full drop range by id: id 3 gives (66+50)%100 = 16, so
			// 0.16 of the way from min to max.
			float Normalized = (m_Id * 22 + 50) % 100 / 100f;
			int DropRange = (int)TableManager.Instance.GetConst("MegaRewardDropRange").value;
			int DropRangeMin = (int)(DropRange * 0.5f);
			spawn_distance = Mathf.Lerp(DropRangeMin, DropRange, Normalized);
		}else if(spawngeneratorid != 0){
			// Other generators use generator row 100's range; id 3 gives 53, so 0.53 between min
			// and max.
			float Normalized = (m_Id + 50) % 100 / 100f;
			int Min = TableManager.Instance.GetItemSpawnGenerator(100).spawnrangemin;
			int Max = TableManager.Instance.GetItemSpawnGenerator(100).spawnrangemax;
			spawn_distance = Mathf.Lerp(Min, Max, Normalized);
		}else{
			if(spawnitem_id == 110){
				spawn_distance = TableManager.Instance.GetConst("jaco_item_distance").value;
			}else{
				spawn_distance = TableManager.Instance.GetConst("player_item_distance").value;
			}
		}

		// Each id gets its own direction around the pivot: id 4 gives 140 + 90 = 230 degrees, so
		// drops with nearby ids fan out.
		float angle_y = m_Id * 35.0f + (m_Id % 3) * 90.0f;
		Matrix4x4 mat = Matrix4x4.TRS (m_Pivot, Quaternion.Euler(0, angle_y, 0), Vector3.one);
		RaycastHit hit;
		// The ray reaches one unit past the drop distance against the Level layer; a hit lands the
		// item one unit short of the wall, and a miss clamps the full-distance point to the map.
		if(Physics.Raycast(m_Pivot, mat.MultiplyVector (Vector3.forward), out hit, spawn_distance + 1, LayerMask.GetMask("Level"))){
			m_Dest = hit.point - mat.MultiplyVector (Vector3.forward) * 1;
		}else{
			m_Dest = UpdateDestPosition(mat.MultiplyPoint(Vector3.forward * spawn_distance));
		}

		gameObject.name = "spawnitem (id : " + id.ToString() + ")" + (spawngeneratorid != 0 ? " generator" : string.Empty);

		float spawn_lifetime = 1.45f;

		// Only timed items or generator drops can play an entrance; untimed direct drops start
		// idle and landed.
		if(m_LifeTime != -1 || spawngeneratorid != 0){
			if(m_Timer <= spawn_lifetime){
				m_Timer = 0;

				// Generator 200 falls through to the plain entrance clips, like direct drops.
				if(spawngeneratorid != 0 && spawngeneratorid != 200){
					if(GameManager.Instance.m_GameType == GameType._SURVIVAL){
						string[] anims = {
							"pointcoin_entrance01_survival",
							"pointcoin_entrance02_survival",
							"pointcoin_entrance03_survival"
						};
						PlayAnimation(anims[Random.Range(0, 3)], false);
					}else{
						string[] anims = {
							"pointcoin_entrance01_itemgenerator",
							"pointcoin_entrance02_itemgenerator",
							"pointcoin_entrance03_itemgenerator"
						};
						PlayAnimation(anims[Random.Range(0, 3)], false);
					}
				}else{
					string[] anims = {
						"pointcoin_entrance01",
						"pointcoin_entrance02",
						"pointcoin_entrance03"
					};
					PlayAnimation(anims[Random.Range(0, 3)], false);
				}
				m_State = State.SPAWN;

				if(value >= 10) SoundManager.Instance.Play("snd_survival_gold_drop", 1f, false, true, transform.position);
			}else{
				PlayAnimation("pointcoin_Idle", true);
				// Untimed generator drops idle forever; timed ones count toward expiry.
				m_State = m_LifeTime == -1 ? State.IDLE : State.COUNTDOWN;
			}
		}else{
			PlayAnimation("pointcoin_Idle", true);
			m_State = State.IDLE;
		}

		// SPAWN starts at the pivot and Update moves it to the destination; other states are
		// placed at the destination at once.
		transform.position = m_State == State.SPAWN ? m_Pivot : m_Dest;

		transform.localScale = Vector3.one;
	}

	void PlayAnimation(string anim, bool loop)
	{
		m_Animation.Play(anim);
		m_Animation.wrapMode = loop ? WrapMode.Loop : WrapMode.Once;
	}

	//clamp destination position to the map bounds
	Vector3 UpdateDestPosition(Vector3 dest)
	{
		Vector3 changed_dest = dest;
		// MapSize acts as a half-extent around the origin: x is clamped by its x, z by its y, and
		// height is left untouched.
		Vector2 map_size = PlayManager.Instance.MapSize;
		if(changed_dest.x <= -map_size.x)
		{
			changed_dest.x = -map_size.x;
		}
		else if(changed_dest.x >= map_size.x)
		{
			changed_dest.x = map_size.x;
		}

		if(changed_dest.z <= -map_size.y)
		{
			changed_dest.z = -map_size.y;
		}
		else if(changed_dest.z >= map_size.y)
		{
			changed_dest.z = map_size.y;
		}

		return changed_dest;
	}

	void UpdateMesh(int spawnitem_id, int value){
		for(int i = 0; i < m_MeshAtkParts.Length; i++){
			if(m_MeshAtkParts[i] != null){
				if(spawnitem_id < 11){
					m_MeshAtkParts[i].SetActive(false);
				}else{
					Destroy (m_MeshAtkParts[i]);
				}
			}
		}
		

		for(int i = 0; i < m_MeshDefParts.Length; i++){
			if(m_MeshDefParts[i] != null){
				if(spawnitem_id >= 11 && spawnitem_id < 100){
					m_MeshDefParts[i].SetActive(false);
				}else{
					Destroy (m_MeshDefParts[i]);
				}
			}
		}
		
		for(int i = 0; i < m_MeshHeal.Length; i++){
			if(m_MeshHeal[i] != null){
				if(spawnitem_id == 100 || spawnitem_id == 101){
					m_MeshHeal[i].SetActive(false);
				}else{
					Destroy (m_MeshHeal[i]);
				}
			}
		}

		for(int i = 0; i < m_MeshCoin.Length; i++){
			if(m_MeshCoin[i] != null){
				if(spawnitem_id == 102 || spawnitem_id == 103){
					m_MeshCoin[i].SetActive(false);
				}else{
					Destroy (m_MeshCoin[i]);
				}
			}
		}

		if(m_MeshSpecialItem != null){
			if(spawnitem_id == 110){
				m_MeshSpecialItem.SetActive(false);
			}else{
				Destroy (m_MeshSpecialItem);
			}
		}

		if(spawnitem_id < 100)	{
			GameData.Parts tb_part = TableManager.Instance.GetParts(spawnitem_id);
			if(tb_part != null){
				if(tb_part._ability_type == _ABILITYTYPE.ATK){
					m_MeshAtkParts[tb_part.collectioncount - 1].SetActive(true);
				}else if(tb_part._ability_type == _ABILITYTYPE.DEF){
					m_MeshDefParts[tb_part.collectioncount - 1].SetActive(true);
				}
			}
		}else if(spawnitem_id == 100 || spawnitem_id == 101){
			m_MeshHeal[spawnitem_id % 100].SetActive(true);
		}else if(spawnitem_id == 102){

			m_MeshCoin[value <= 10 ? 0 : 1].SetActive(true);
		}else if(spawnitem_id == 103)
		{
			m_MeshCoin[2].SetActive(true);
		}else if(spawnitem_id == 110)
		{
			m_MeshSpecialItem.SetActive(true);
		}
	}

	void Update(){
		if(m_State == State.SPAWN || m_State == State.COUNTDOWN){
			m_Timer += Time.deltaTime;

			// A timed item is removed one second before its lifetime, and shrinks during the last
			// 0.25 s before that. With 0.125 s left, timing is 0.5, eased to 1 - 0.5^2.5 ≈ 0.82,
			// giving scale (0.82, 1.53, 0.82).
			if(m_LifeTime != -1){
				if(m_Timer >= m_LifeTime - 1){
					PlayManager.Instance.DestroySpawnItem(m_Id);
					return;
				}else if(m_Timer >= m_LifeTime - 1 - 0.25f){
					float timing = (m_LifeTime - 1 - m_Timer) / 0.25f;
					timing = 1 - Mathf.Pow(1 - timing, 2.5f);
					transform.localScale = new Vector3(timing, 1 + (1 - timing) * 3, timing);
				}
			}
		}

		if(m_State == State.SPAWN){
			float spawn_lifetime = 1.45f;

			// Fraction of the 1.45 s entrance; since the timer may start above zero, a start value
			// of 1 means the item begins 69% of the way to the destination.
			float torque = m_Timer / spawn_lifetime;
			transform.position = torque > 1 ? m_Dest : Vector3.Lerp(m_Pivot, m_Dest, torque);

			// Untimed items also enter COUNTDOWN here; the lifetime check above skips them because
			// their lifetime is -1.
			if(torque >= 1){
				PlayAnimation("pointcoin_Idle", true);
				m_State = State.COUNTDOWN;
			}
		}

		// Pickup is tested every frame while the item rests; the first player that FindNearPlayer
		// returns takes it.
		if(m_State == State.COUNTDOWN || m_State == State.IDLE){
			Player player = PlayManager.Instance.FindNearPlayer(transform.position, m_FindRange);
			if(player != null){
				m_GetPlayer = player;
				GetSpawnItem(player);
				transform.localScale = Vector3.one;
				// A non-puppet player taking the special item 110 or an id below 100 sees a
				// fly-off; everyone else sees the get clip, and the item is destroyed after one
				// second in HIDE.
				if(!player.Puppet && (m_SpawnItemID == 110 || m_SpawnItemID < 100)){
					m_State = State.MOVE_HIDE;
					m_GetPosition = transform.position;
					m_Timer = 0;
				}else{
					m_State = State.HIDE;
					PlayAnimation("pointcoin_get", false);
					m_Timer = 1;
				}
			}
		}else if(m_State == State.MOVE_HIDE){
			// The flight takes 0.75 s as the timer goes from 0 to 1.
			m_Timer += Time.deltaTime / 0.75f;
			
			if(m_Timer > 1f)
			{
				PlayManager.Instance.DestroySpawnItem(m_Id);
				return;
			}

			Vector3 start_pos = m_GetPosition;
			if(m_SpawnItemID == 110){
				// The special item eases in (t squared) toward the right middle of the viewport at
				// depth 30; the outer control points below start and below destination only shape
				// the curve's tangents.
				Vector3 dest = Camera.main.ViewportToWorldPoint(new Vector3(0.9f, 0.5f, 30.0f));
				transform.position = GetCatmullRomPosition(Mathf.Pow(m_Timer, 2.0f), 
				                                           start_pos + Vector3.down * 20 + Vector3.forward * 40, 
				                                           start_pos, dest, dest + Vector3.down * 6);
			}else{
				
				// Other items ease out toward the bottom centre, shifted right for ids below 10
				// and left otherwise, with the first control point pushed behind and to the side
				// of the camera.
				Vector3 dest = Camera.main.ViewportToWorldPoint(new Vector3(0.5f + (m_SpawnItemID < 10 ? 0.1f : -0.1f) , 0f, 30.0f));
				transform.position = GetCatmullRomPosition(1.0f - Mathf.Pow(1.0f - m_Timer, 2.0f), 
				                                           start_pos + Vector3.down * 20 + Camera.main.transform.forward * -10 + Camera.main.transform.right * (m_SpawnItemID < 10 ? -20 : 20), start_pos, 
				                                           dest, dest + Camera.main.transform.forward * 6);
			}
			
			
		}else if(m_State == State.HIDE){
			m_Timer -= Time.deltaTime;
			if(m_Timer < 0f)
				PlayManager.Instance.DestroySpawnItem(m_Id);
		}

	}

	/// <summary>
	/// Reports the pickup through GameManager only when the player has a ghost; the sound, chosen
	/// by item id range, plays only for non-puppet players.
	/// </summary>
	void GetSpawnItem(Player player){
		if(player.HasGhost()){
			GameManager.Instance.SendTouchSpawnitem(player.Id, m_Id, m_SpawnItemID, m_SpawnIdx, m_Value);
		}

		if(!player.Puppet){
			string sound = string.Empty;
			if(m_SpawnItemID < 100){
				sound = "snd_stage_take_item";
			}else if(m_SpawnItemID == 100 || m_SpawnItemID == 101){
				sound = "snd_take_heal";
			}else if(m_SpawnItemID == 110){
				sound = "snd_get_specialitem";
			}else{
				sound = "snd_take_gold";
			}
			SoundManager.Instance.Play(sound, 1f, false, true, transform.position);
		}
	}


	/// <summary>
	/// The curve passes through p1 at t = 0 and p2 at t = 1; at t = 1 the coefficients sum to 0.5 ×
	/// 2 × p2. p0 and p3 only bend the path.
	/// </summary>
	Vector3 GetCatmullRomPosition (float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
	{
		//t is between 0-1
		Vector3 a = 2f * p1;
		Vector3 b = p2 - p0;
		Vector3 c = 2f * p0 - 5f * p1 + 4f * p2 - p3;
		Vector3 d = -p0 + 3f * p1 - 3f * p2 + p3;
		
		//The cubic polynomial: a + b * t + c * t^2 + d * t^3
		Vector3 pos = 0.5f * (a + (b * t) + (c * t * t) + (d * t * t * t));
		
		return pos;
	}

	/// <summary>
	/// Where the item was when picked up; it is the fixed start of the MOVE_HIDE curve.
	/// </summary>
	Vector3 m_GetPosition;
	Player m_GetPlayer;
}
