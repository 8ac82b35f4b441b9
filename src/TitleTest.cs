using UnityEngine;

public class TitleTest : MonoBehaviour {

    public Texture m_GlossyEnv;
	// Use this for initialization
	void Start () {

        // 타이틀 로봇만 처리
        Shader.SetGlobalTexture("_GlossyEnv", m_GlossyEnv);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
