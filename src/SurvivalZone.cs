/*
 * Runs a square zone that shrinks and moves in timed phases. UpdateState loads a phase and waits
 * in MOVEWAIT, then MOVE interpolates size and centre over the move time before STOP. Each frame
 * the minimap is redrawn, the danger effect is shown near the zone edge close to the player, and
 * the outline bobs. Containment uses the larger of the x and z offsets against the half-size,
 * matching the square shape.
 */
using UnityEngine;

public class SurvivalZone : MonoBehaviour
{
	public LineRenderer[] m_Line;	// index:0 ~ 2;
	public GameObject[] m_ParentLine;   // index:0 ~ 2;
	
	enum State
	{
		NONE,
		MOVEWAIT,
		MOVE,
		STOP
	}
	
	Vector3 m_PrePos;
	Vector3 m_NextPos;
	float m_Size;
	float m_PreSize;
	float m_NextSize;
	float m_WaitTime;
	float m_MoveTime;
	
	float m_Timer;
	State m_State;
	
	public GameObject m_DangerZone;

	int m_MoveSound;
	float m_MoveSoundTimer;
	
	void Start()
	{
		
	}

	void OnEnable()
	{
		Reset ();
	}

	public void Reset(){
		m_MoveSound = 0;
		m_MoveSoundTimer = 0;
		
		m_DangerZone.SetActive (false);
		
		Vector2 map_size = PlayManager.Instance.MapSize;
		
		// Reset centres the zone on the origin at 98% of the map half-width; STOP is forced right
		// after, so no wait or move follows.
		UpdateState(Vector3.zero, Vector3.zero, map_size.x * 0.98f, map_size.x * 0.98f, 0, 0);
		m_State = State.STOP;
		
		// The danger scale grows with size: size 99 gives 200 / 100 = 2.
		m_DangerZone.transform.localScale = new Vector3((m_Size + 1) * 2 / 100, 1, (m_Size + 1) * 2 / 100);
		
		Vector3 p = Vector3.zero;
		m_ParentLine[0].transform.position = p;
		m_DangerZone.transform.position = p;
	}
	
	public void Stop()
	{
		m_State = State.STOP;
	}

	void Update()
	{
		if(m_State == State.MOVEWAIT)
		{
			m_Timer += Time.deltaTime;
			// Entering MOVE queues three move sounds; the sound timer starts at 1.5, so the first
			// plays this same frame and the rest 1.5 s apart.
			if(m_Timer > m_WaitTime)
			{
				m_Timer = 0.0f;
				m_State = State.MOVE;

				m_MoveSound = 3;
				m_MoveSoundTimer = 1.5f;
			}

			GameMain.Instance.m_Minimap.DrawZone(0, m_PreSize, m_PrePos);
			GameMain.Instance.m_Minimap.DrawZone(1, m_NextSize, m_NextPos);
		}

		if(m_MoveSound > 0){
			m_MoveSoundTimer += Time.deltaTime;
			if(m_MoveSoundTimer > 1.5f){
				m_MoveSound--;
				m_MoveSoundTimer = 0;
				SoundManager.Instance.Play("snd_lastmanstanding_zonemove", 1.0f, false, true, false);
			}
		}
		
		if(m_State == State.MOVE)
		{
			// The timer holds normalized move progress; a move time of 0 makes the step infinite,
			// so the zone snaps to its target on the first frame.
			m_Timer += Time.deltaTime / m_MoveTime;
			
			if(m_Timer >= 1.0f)
			{
				m_Timer = 0.0f;
				m_State = State.STOP;
				
				// On completion, size and centre snap exactly to the target so no interpolation
				// error remains.
				m_Size = m_NextSize;
				DrawSquare(0, m_Size);
				m_DangerZone.transform.localScale = new Vector3((m_Size + 1) * 2 / 100, 1, (m_Size + 1) * 2 / 100);
				m_DangerZone.transform.position = m_ParentLine[0].transform.position = m_NextPos;
				
				GameMain.Instance.m_Minimap.DrawZone(0, m_NextSize, m_NextPos);
				GameMain.Instance.m_Minimap.DrawZone(1, m_NextSize, m_NextPos);
			}
			else
			{
				m_Size = Mathf.Lerp(m_PreSize, m_NextSize, m_Timer);
				DrawSquare(0, m_Size);
				m_DangerZone.transform.localScale = new Vector3((m_Size + 1) * 2 / 100, 1, (m_Size + 1) * 2 / 100);
				m_DangerZone.transform.position = m_ParentLine[0].transform.position = Vector3.Lerp(m_PrePos, m_NextPos, m_Timer);
				
				GameMain.Instance.m_Minimap.DrawZone(0, m_Size, m_ParentLine[0].transform.position);
				GameMain.Instance.m_Minimap.DrawZone(1, m_NextSize, m_NextPos);
			}
		}
		
		Vector3 player_pos = PlayManager.Instance.GetPlayerPosition();
		Vector3 zone_pos = m_ParentLine[0].transform.position;
		Vector3 dist_vec = zone_pos - player_pos;
		// Square zone, so the player's distance from centre is the larger axis offset.
		float distance = Mathf.Max(Mathf.Abs(dist_vec.x), Mathf.Abs(dist_vec.z));
		float marking_offset = 90f;

		// The effect hides while the player is more than 90 units inside the edge: with size 500,
		// distance 400 gives 490 < 500 (hidden), and 420 shows it.
		if(m_State == State.NONE || distance + marking_offset < m_Size)
		{
			m_DangerZone.SetActive(false);
		}
		else
		{
			m_DangerZone.transform.localScale = new Vector3((m_Size + 1) * 2 / 100, 1, (m_Size + 1) * 2 / 100);
			// With size 99 the reach is 800; a centre farther than 600 from the player on an axis
			// is pulled to 600 on that axis, keeping the effect near the player.
			float max_distance = 800 * (m_Size + 1) / 100;

			if(distance > max_distance * 0.75f)
			{
				if(Mathf.Abs(dist_vec.x) > max_distance * 0.75f)
				{
					zone_pos.x = player_pos.x + (dist_vec.x > 0 ? max_distance * 0.75f : -(max_distance * 0.75f));
				}

				if(Mathf.Abs(dist_vec.z) > max_distance * 0.75f)
				{
					zone_pos.z = player_pos.z + (dist_vec.z > 0 ? max_distance * 0.75f : -(max_distance * 0.75f));
				}

				m_DangerZone.transform.position = zone_pos;
			}
			else
			{
				m_DangerZone.transform.position = zone_pos;
			}

			m_DangerZone.SetActive(true);
		}

		// Three cosines with unrelated periods bob the outline between about 0.05 and 2.15; real
		// time keeps the bob moving regardless of time scale.
		Vector3 float_pos = Vector3.up * (1.1f + Mathf.Cos(Time.realtimeSinceStartup * 2.2f) * 0.2f + Mathf.Cos(Time.realtimeSinceStartup * 3.1f + 2) * 0.15f + Mathf.Cos(Time.realtimeSinceStartup * 0.5f + 1.1f) * 0.7f);
		m_Line[0].transform.localPosition = float_pos;
	}

	/// <summary>
	/// Draws a closed loop of five points, the last repeating the first, in the line's local space;
	/// size is the half-width and the outline sits 0.25 above the ground.
	/// </summary>
	void DrawSquare(int index, float size)
	{
		m_Line[index].SetVertexCount(5);
		float squareSize = size;
		float height = size;
		float terrainOffset = 0.25f;
		m_Line[index].SetPosition(0, new Vector3(squareSize, terrainOffset, height));
		m_Line[index].SetPosition(1, new Vector3(squareSize, terrainOffset, -height));
		m_Line[index].SetPosition(2, new Vector3(-squareSize, terrainOffset, -height));
		m_Line[index].SetPosition(3, new Vector3(-squareSize, terrainOffset, height));
		m_Line[index].SetPosition(4, new Vector3(squareSize, terrainOffset, height));
	}

	public void UpdateState(Vector3 pre_pos, Vector3 next_pos, float pre_size, float next_size, float wait_time, float move_time)
	{
		m_PrePos = pre_pos;
		m_NextPos = next_pos;
		m_PreSize = pre_size;
		m_NextSize = next_size;
		m_WaitTime = wait_time;
		m_MoveTime = move_time;
		
		m_Timer = 0.0f;
		m_Size = m_PreSize;
		m_State = State.MOVEWAIT;
		
		DrawSquare(0, pre_size);
		// Line parent 1 marks the next centre, while parent 0 carries the live zone.
		m_ParentLine[1].transform.position = next_pos;
		
		GameMain.Instance.m_Minimap.DrawZone(0, pre_size, pre_pos);
		GameMain.Instance.m_Minimap.DrawZone(1, next_size, next_pos);;
	}

	public bool InZone(Vector3 pos)
	{
		// Before any state is set the zone is NONE and every position counts as inside; the edge
		// itself counts as inside.
		if(m_State == State.NONE) return true;
		
		Vector3 zone_pos = m_ParentLine[0].transform.position;
		float dist_x = Mathf.Abs(pos.x - zone_pos.x);
		float dist_z = Mathf.Abs(pos.z - zone_pos.z);
		float dist = dist_x > dist_z ? dist_x : dist_z;
		if(dist > m_Size)
		{
			return false;
		}
		
		return true;
	}
	
	public bool InLastZone(Vector3 pos)
	{
		if(m_State == State.NONE) return true;
		
		// Tests against the target of the current phase rather than the live animated zone.
		Vector3 zone_pos = m_NextPos;
		
		float dist_x = Mathf.Abs(pos.x - zone_pos.x);
		float dist_z = Mathf.Abs(pos.z - zone_pos.z);
		float dist = dist_x > dist_z ? dist_x : dist_z;
		if(dist > m_NextSize)
		{
			return false;
		}
		
		return true;
		
	}
	
	public Vector3 FindPosition()
	{
		Vector3 pos = m_ParentLine[0].transform.position;

		// Picks a point within the middle half of the current zone (±size/2 on each axis) at
		// height 0.
		float x = pos.x + Random.RandomRange(-m_Size / 2.0f, m_Size / 2.0f);
		float z = pos.z + Random.RandomRange(-m_Size / 2.0f, m_Size / 2.0f);
		
		Vector3 vec = new Vector3(x, 0, z);
		
		return vec;
	}
}
