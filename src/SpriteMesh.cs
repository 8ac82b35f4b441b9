/*
 * Builds a mesh at Start from the assigned sprite's geometry, laid flat on the XZ plane with
 * upward normals and the sprite's UVs and triangles. It then gives the renderer a new material
 * from m_Shader with the sprite texture and m_Color, set to render queue 3000, Unity's transparent
 * queue.
 */
using UnityEngine;

public class SpriteMesh : MonoBehaviour {
	public Shader m_Shader;
	public Sprite m_Sprite;
	public Color m_Color;
	
	void Start () {
		//create & setting mesh
		MeshFilter meshfilter = GetComponent<MeshFilter>();
		Mesh mesh = new Mesh();
		Vector3[] vertices = new Vector3[m_Sprite.vertices.Length];
		Vector3[] normal = new Vector3[m_Sprite.vertices.Length];
		for(int i = 0; i < vertices.Length; i++)
		{
			// Sprite y becomes world z, so the shape lies on the ground facing up.
			vertices[i] = new Vector3(m_Sprite.vertices[i].x, 0, m_Sprite.vertices[i].y);
			normal[i] = Vector3.up;
		}
		mesh.vertices = vertices;
		mesh.normals = normal;
		mesh.uv = m_Sprite.uv;
		int[] triangles = new int[m_Sprite.triangles.Length];
		for(int i = 0; i < triangles.Length; i++)
		{
			triangles[i] = m_Sprite.triangles[i];
		}
		mesh.triangles = triangles;
		meshfilter.mesh = mesh;
		
		//create & setting material
		MeshRenderer meshrenderer = GetComponent<MeshRenderer>();
		Material material = new Material(m_Shader);
		material = new Material(m_Shader);
		material.SetTexture("_MainTex", m_Sprite.texture);
		material.SetColor("_Color", m_Color);
		material.renderQueue = 3000;
		meshrenderer.material = material;
	}
}
