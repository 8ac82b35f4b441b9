using UnityEngine;

public class PushObject : MonoBehaviour {
	public float m_Distance;
	
	// Update is called once per frame
	void Update () {

		// Reports this object's push radius every frame.
		PlayManager.Instance.UpdatePush(transform.position, m_Distance);

	}
}
