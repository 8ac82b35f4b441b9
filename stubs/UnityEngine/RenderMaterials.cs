// Stand-in for Unity's shaders, materials and meshes: keeps properties by name and the mesh data, draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
		static readonly HashSet<string> s_Keywords = new HashSet<string>();
		static readonly Dictionary<string, object> s_Globals = new Dictionary<string, object>();

		// Shaders are built into the player; any name finds its shader.
		public static Shader Find(string name)
		{
			if (name == null) return null;
			Shader s;
			if (!s_Shaders.TryGetValue(name, out s) || s == null) s_Shaders[name] = s = new Shader { name = name };
			return s;
		}

		public static void EnableKeyword(string keyword) { s_Keywords.Add(keyword); }
		public static void DisableKeyword(string keyword) { s_Keywords.Remove(keyword); }
		public static void SetGlobalFloat(string name, float value) { s_Globals[name] = value; }
		public static void SetGlobalVector(string name, Vector4 value) { s_Globals[name] = value; }
		public static void SetGlobalTexture(string name, Texture value) { s_Globals[name] = value; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
		readonly HashSet<string> m_Keywords = new HashSet<string>();
		public Shader shader;
		int m_RenderQueue = -1;

		public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
		public Material(Material source)
		{
			if (source == null) return;
			shader = source.shader; name = source.name; m_RenderQueue = source.m_RenderQueue;
			foreach (var kv in source.m_Values) m_Values[kv.Key] = kv.Value;
			m_Keywords.UnionWith(source.m_Keywords);
		}

		public int renderQueue { get { return m_RenderQueue < 0 ? 2000 : m_RenderQueue; } set { m_RenderQueue = value; } }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		T Get<T>(string name, T fallback) { object v; return name != null && m_Values.TryGetValue(name, out v) && v is T t ? t : fallback; }
		void Set(string name, object value) { if (name != null) m_Values[name] = value; }

		public void SetFloat(string name, float value) { Set(name, value); }
		public float GetFloat(string name) { return Get(name, 0f); }
		public void SetColor(string name, Color value) { Set(name, value); }
		public Color GetColor(string name) { return Get(name, new Color(1, 1, 1, 1)); }
		public void SetVector(string name, Vector4 value) { Set(name, value); }
		public void SetTexture(string name, Texture value) { Set(name, value); }
		public Texture GetTexture(string name) { return Get<Texture>(name, null); }
		public void SetMatrix(string name, Matrix4x4 value) { Set(name, value); }
		public void EnableKeyword(string keyword) { m_Keywords.Add(keyword); }
		public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }
		public bool IsKeywordEnabled(string keyword) { return m_Keywords.Contains(keyword); }
	}

	public class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		int[] m_Triangles = new int[0];
		readonly Dictionary<int, List<Vector3>> m_UVs = new Dictionary<int, List<Vector3>>();

		public Vector3[] normals = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public Bounds bounds;

		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
		}
		public int[] triangles
		{
			get { return (int[])m_Triangles.Clone(); }
			set { m_Triangles = value != null ? (int[])value.Clone() : new int[0]; }
		}
		public void SetTriangles(int[] triangles, int submesh) { this.triangles = triangles; }
		public void SetUVs(int channel, List<Vector3> uvs) { m_UVs[channel] = new List<Vector3>(uvs); }
		public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); }
		public void SetNormals(List<Vector3> inNormals) { normals = inNormals.ToArray(); }

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
			var b = new Bounds(m_Vertices[0], Vector3.zero);
			for (int i = 1; i < m_Vertices.Length; i++) b.Encapsulate(m_Vertices[i]);
			bounds = b;
		}
		public void Clear()
		{
			m_Vertices = new Vector3[0]; m_Triangles = new int[0]; m_UVs.Clear();
			normals = new Vector3[0]; uv = new Vector2[0];
		}
	}
}
