/*
 * A pickup item on the ground. Init picks which mesh to show from the spawn item id and moves the
 * object to the given x and z while keeping its own height. Update then counts toward the lifetime
 * and looks for a player within 2.5 units. When a player is found, GetParts notifies GameManager
 * if that player has a ghost and asks PlayManager to destroy the item.
 */
using UnityEngine;

public class Parts : MonoBehaviour {

	int m_Id;
	/// <summary>
	/// A value of -1 means the item never expires and can be picked up right away.
	/// </summary>
	int m_LifeTime = -1; //수명
	bool m_Hide;
	float m_Timer;

	public GameObject[] m_MeshParts;
	public GameObject[] m_MeshHeal;
	public GameObject m_MeshCoin;	

	//=============================================================================
	public int Id { get { return m_Id; } }

	public void Init( int id, int spawnitem_id, Vector3 pos, int lifetime ) {

		HideMesh(spawnitem_id);

		m_Id = id;
		m_Hide = false;
		m_LifeTime = lifetime;
		m_Timer = 0f;

		gameObject.name = "spawnitem (id : " + id + ")";

		Vector3 tempPos = transform.position;
		tempPos.x = pos.x;
		tempPos.z = pos.z;
		transform.position = tempPos;
	}

	void HideMesh(int spawnitem_id) {

		GameData.Parts tableData = null;
		// Ids below 100 read a parts table row, and only the mesh whose index equals that row's
		// ability type is shown; a missing row hides every parts mesh.
		if ( spawnitem_id < 100 ) {
			tableData = TableManager.Instance.GetParts(spawnitem_id);
		}
	
		bool hide;
		for (int i = 0; i < m_MeshParts.Length; i++) {
			hide = true;
			if (spawnitem_id < 100 && tableData != null) {
				if ( i == (int)tableData._ability_type) {
					hide = false;
				}
			}
			m_MeshParts[i].SetActive ( !hide );
		}

		for (int i = 0; i < m_MeshHeal.Length; i++) {
			hide = true;
			// Ids 100 and 101 map to heal mesh index 0 or 1 through the modulo, for example 101 %
			// 100 = 1.
			if (spawnitem_id == 100 || spawnitem_id == 101 ) {
				if ( i == spawnitem_id % 100 ) {
					hide = false;
				}
			}
			m_MeshHeal[i].SetActive ( !hide );
		}

		// Only id 102 shows the coin mesh.
		hide = spawnitem_id == 102 ? false : true;
		m_MeshCoin.SetActive ( !hide );
	}

	void Update () {

		if ( m_Hide == false ) {

			if ( m_LifeTime != -1 ) {

				m_Timer += Time.deltaTime;

				if ( m_Timer >= m_LifeTime ) {

					PlayManager.Instance.DestroySpawnItem( m_Id );

				} else {

					// With a lifetime set, pickup is blocked during the first second after Init.
					if ( m_Timer > 1f ) {

						Player player = PlayManager.Instance.FindNearPlayer( transform.position, 2.5f );
						if ( player != null ) {
							GetParts (player);
						}					
					}
				}

			} else {

				Player player = PlayManager.Instance.FindNearPlayer( transform.position, 2.5f );
				if ( player != null ) {
					GetParts (player);
				}
			}
		}
	}

	void GetParts(Player player) {

		// Setting this first stops Update from triggering a second pickup.
		m_Hide = true;

		if( player.HasGhost() == true ) {		
			GameManager.Instance.SendTouchSpawnitem( player.Id, m_Id, 0, -1, 0 ); //온라인에서도 자체 판정으로 취득함.
		}
		PlayManager.Instance.DestroySpawnItem( m_Id );
	}
}
