/*
 * Runs a pooled decal that fades in over 0.1 s, stays for a random 2.5 to 3.5 s, fades out over
 * one second and then returns itself to PlayManager. OnEnable resets it for reuse.
 */
using UnityEngine;

public class Decal : MonoBehaviour {
    private float m_Timer = 0.0f;
    private float m_LifeTime = 0.0f;
    public MeshRenderer m_MeshRenderer;

    private Material m_FadeMaterial;
    private Material m_Origin;

    public void Awake() {
        // Shared material, restored on every enable and while the decal is fully visible.
        m_Origin = m_MeshRenderer.sharedMaterial;
    }
	// Use this for initialization
	public void Start () {
    }

	public void Init(Vector3 pos,Vector3 scale) {
        transform.position = pos;
		transform.localScale = scale;
	}

    void OnEnable() {
        m_Timer = 0.0f;
        m_LifeTime = Random.Range(2.5f, 3.5f);
        m_MeshRenderer.material = m_Origin;
    }
	// Update is called once per frame
	void Update () {
        m_Timer += Time.deltaTime;
        if(m_Timer > m_LifeTime + 1.0f) {
            PlayManager.Instance.DestroyDecal(this);
        }else if(m_Timer > m_LifeTime || m_Timer < 0.1f) {
            if (m_FadeMaterial == null) {
                // One copy of the material is made the first time it is needed and reused for
                // every fade.
                m_FadeMaterial = new Material(m_MeshRenderer.sharedMaterial);
            }
            if(m_Timer < 0.1f) {
                m_FadeMaterial.color = new Color(1.0f, 1.0f, 1.0f, m_Timer / 0.1f);
            }else {
                // Fade-out alpha is 1 - t² over the second after the lifetime: 0.5 s in gives
                // 0.75.
                m_FadeMaterial.color = new Color(1.0f, 1.0f, 1.0f, 1 - Mathf.Pow((m_Timer - m_LifeTime) / 1.0f, 2));
            }
            m_MeshRenderer.material = m_FadeMaterial;
        }else {
            m_MeshRenderer.material = m_Origin;
        }
	}
}
