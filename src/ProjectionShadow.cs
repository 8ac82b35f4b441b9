/*
 * Draws a ground shadow for m_Target through a projection. This object's orthographic camera
 * follows the global light, and the scene is rendered through the cast replacement shader.
 * OnRenderImage copies the camera image into a small RenderTexture. That texture is the main
 * texture of a quad, and the quad's corners are projected along the light onto the plane y =
 * m_BaseHeight. OnEnable builds the texture, mesh and material, and moves m_Renderer objects to
 * the "Player" layer. OnDisable moves them back and frees the texture. LateUpdate runs
 * UpdateTransform before UpdateMesh, because the mesh uses the transform from this frame.
 */
using UnityEngine;

public class ProjectionShadow : MonoBehaviour {
	public Transform m_Target;

	public float m_TargetSize;

	public GameObject[] m_Renderer;

	public Shader m_CastShader;
	public Shader m_ShadowShader;

	private Camera m_Camera;
	private RenderTexture m_Texture;
	private MeshRenderer m_MeshRenderer;
	private Material m_Material;
	private MeshFilter m_MeshFilter;
	private Mesh m_Mesh;

	public int m_TextureSize = 128;

	private float m_BaseHeight = 0.02f;

	void Awake() {
		m_Camera = GetComponent<Camera>();
		m_Camera.orthographic = true;
		m_Camera.nearClipPlane = 3;
		// The depth range spans twice m_TargetSize past the near plane. With size 1 the range is 3
		// to 5, and UpdateTransform puts the target 4 units away, at its middle.
		m_Camera.farClipPlane = m_Camera.nearClipPlane + m_TargetSize * 2;
		m_Camera.orthographicSize = m_TargetSize;
		
		m_Camera.targetTexture = null; //RT 을 가지면 안됨.
		// The viewport is twice the texture size, for example 256x256 for 128. Graphics.Blit
		// scales it down when copying into m_Texture.
		m_Camera.pixelRect = new Rect(0, 0, m_TextureSize * 2, m_TextureSize * 2);
		m_Camera.depthTextureMode = DepthTextureMode.None;
		m_Camera.SetReplacementShader(m_CastShader, string.Empty);

		m_MeshRenderer = GetComponent<MeshRenderer>();
		m_MeshFilter = GetComponent<MeshFilter>();
		
	}


	void OnEnable() {
		// Formats are tried from RGB565 to ARGB1555 to ARGB32. If none is supported, the component
		// disables itself before any mesh or material setup.
		if( SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.RGB565) ) {
			m_Texture = new RenderTexture(m_TextureSize, m_TextureSize, 0, RenderTextureFormat.RGB565);
		}
		else if( SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGB1555) ) {
			m_Texture = new RenderTexture(m_TextureSize, m_TextureSize, 0, RenderTextureFormat.ARGB1555);
		}
		else if( SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGB32) ) {
			m_Texture = new RenderTexture(m_TextureSize, m_TextureSize, 0, RenderTextureFormat.ARGB32);
		}
		else {
			enabled = false;
			return;
		}

		if( m_Mesh == null ) {
			m_Mesh = new Mesh();
			// The vertices are placeholders that UpdateMesh overwrites every frame. The UV of each
			// index matches its corner bits: bit 0 picks x and bit 1 picks y.
			m_Mesh.vertices = new Vector3[] {Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero};
			m_Mesh.uv = new Vector2[] {new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1)};
			m_Mesh.SetTriangles(new int[] {0,1,2,1,3,2}, 0);
			m_MeshFilter.mesh = m_Mesh;
		}

		if( m_Material == null ) {
			m_Material = new Material(m_ShadowShader);
			m_Material.SetFloat("_Blend", 0.75f);
			m_Material.renderQueue = 3000;
		}

		m_Material.mainTexture = m_Texture;
		m_MeshRenderer.material = m_Material;

		int layer = LayerMask.NameToLayer("Player");
		for( int i = 0; i < m_Renderer.Length; ++i ) {
			m_Renderer[i].layer = layer;
		}

	}
	
	void OnDisable() {
		int layer = LayerMask.NameToLayer("Default");
		for( int i = 0; i < m_Renderer.Length; ++i ) {
			m_Renderer[i].layer = layer;
		}
		Destroy(m_Texture);
		m_Texture = null;
	}

	void LateUpdate() {
		UpdateTransform(GamePlay.Instance.m_GlobalLight.transform.forward);
		UpdateMesh();
	}

	void UpdateTransform(Vector3 lightdir) {
		transform.rotation = Quaternion.LookRotation(lightdir);
		transform.position = m_Target.position - lightdir * (m_TargetSize + m_Camera.nearClipPlane);
	}

	void UpdateMesh() {
		Vector3 dir = transform.forward; //정면으로 노마로이
		Vector3[] vertices = new Vector3[4];
		Vector3 scale = transform.lossyScale;
		for( int i = 0; i < 4; ++i ) {
			// Corner i uses bit 0 for the x sign and bit 1 for the y sign, so i=3 gives
			// (+size,+size), with both axes divided by scale.x.
			Vector3 pos = new Vector3((i & 1) == 0 ? -m_TargetSize / scale.x : m_TargetSize / scale.x,
			                          (i & 2) == 0 ? -m_TargetSize / scale.x : m_TargetSize / scale.x,
			                          0);
			Vector3 worldPos = transform.localToWorldMatrix.MultiplyPoint3x4(pos);
			Vector3 temp;
			// This slides the corner along dir until y equals m_BaseHeight. With dir.y = -0.5 and
			// y = 4.02, the factor is -8, so y becomes 0.02. A light with dir.y of zero gives no
			// plane hit.
			worldPos = temp = worldPos - dir * ((worldPos.y - m_BaseHeight) / dir.y);
			// Mesh vertices are in this object's local space, so the ground point is converted
			// back.
			vertices[i] = transform.worldToLocalMatrix.MultiplyPoint3x4(temp);
		}
		m_Mesh.vertices = vertices;
		m_Mesh.RecalculateBounds();
	}

	void OnRenderImage(RenderTexture source, RenderTexture destination) {
		// The camera image is copied only into m_Texture, and destination is left unwritten.
		Graphics.Blit(source, m_Texture);
	}

	// Update is called once per frame
	void Update () {
	}
}
