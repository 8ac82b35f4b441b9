// Stand-in for Unity's renderer components, mesh filters, lights and particle systems: keep state, draw nothing.
using System;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine
{
	public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

	public class Renderer : Component
	{
		Material[] m_Materials = new Material[0];
		[NonSerialized] bool m_Instanced;	// a clone shares the materials until it reads its own
		public bool enabled = true;
		public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set { var a = m_Materials.Length == 0 ? new Material[1] : (Material[])m_Materials.Clone(); a[0] = value; m_Materials = a; }
		}
		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; }
		}

		// As in Unity, reading material(s) first gives this renderer its own copies.
		void Instance()
		{
			if (m_Instanced) return;
			var a = new Material[m_Materials.Length];
			for (int i = 0; i < a.Length; i++) a[i] = m_Materials[i] != null ? new Material(m_Materials[i]) : null;
			m_Materials = a;
			m_Instanced = true;
		}
		public Material material
		{
			get { Instance(); return sharedMaterial; }
			set { sharedMaterial = value; m_Instanced = true; }
		}
		public Material[] materials
		{
			get { Instance(); return sharedMaterials; }
			set { sharedMaterials = value; m_Instanced = true; }
		}

		// World bounds of the local mesh bounds, or a point at the object's position.
		public virtual Bounds bounds
		{
			get
			{
				var mf = GetComponent<MeshFilter>();
				Mesh mesh = mf != null ? mf.sharedMesh : null;
				return mesh != null ? Physics.WorldBounds(transform, mesh.bounds.center, mesh.bounds.size) : new Bounds(transform.position, Vector3.zero);
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;

		Bounds? m_LocalBounds;
		public Bounds localBounds
		{
			get { return m_LocalBounds ?? (sharedMesh != null ? sharedMesh.bounds : new Bounds()); }
			set { m_LocalBounds = value; }
		}
		public override Bounds bounds { get { Bounds b = localBounds; return Physics.WorldBounds(transform, b.center, b.size); } }

		// No skinning is run: the baked mesh is the bind pose.
		public void BakeMesh(Mesh mesh)
		{
			if (mesh == null) return;
			mesh.Clear();
			if (sharedMesh == null) return;
			mesh.vertices = sharedMesh.vertices;
			mesh.normals = (Vector3[])sharedMesh.normals.Clone();
			mesh.uv = (Vector2[])sharedMesh.uv.Clone();
			mesh.triangles = sharedMesh.triangles;
			mesh.bounds = sharedMesh.bounds;
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		public Mesh mesh
		{
			// Hands back the shared mesh itself, creating an empty one when none is set, so edits
			// reach every filter that shares it; Unity's mesh getter first swaps in a copy owned
			// by this filter.
			get { if (sharedMesh == null) sharedMesh = new Mesh(); return sharedMesh; }
			set { sharedMesh = value; }
		}
	}

	public class LineRenderer : Renderer
	{
		Vector3[] m_Positions = new Vector3[2];
		public Color startColor = new Color(1, 1, 1, 1), endColor = new Color(1, 1, 1, 1);

		public void SetVertexCount(int count) { Array.Resize(ref m_Positions, Math.Max(0, count)); }
		public void SetPosition(int index, Vector3 position)
		{
			if (index >= 0 && index < m_Positions.Length) m_Positions[index] = position;
		}
		public void SetPositions(Vector3[] positions)
		{
			Array.Copy(positions, m_Positions, Math.Min(positions.Length, m_Positions.Length));
		}
		public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
	}

	public class Light : Behaviour
	{
		public LightShadows shadows;
	}

	// Simulates nothing: keeps whether it plays.
	public class ParticleSystem : Component
	{
		bool m_Playing;
		/// <summary>
		/// Stays true from Play until Stop; in Unity a system that does not loop stops playing by
		/// itself once its particles are gone.
		/// </summary>
		public bool isPlaying { get { return m_Playing; } }

		ParticleSystem[] Systems(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
		}
		public void Play(bool withChildren = true) { foreach (var p in Systems(withChildren)) p.m_Playing = true; }
		public void Stop(bool withChildren = true) { foreach (var p in Systems(withChildren)) p.m_Playing = false; }
		public void Clear(bool withChildren = true) { }
	}
}
