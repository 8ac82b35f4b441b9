/*
 * Feeds a per-object velocity pass. Each frame LateUpdate compares the object's camera-relative
 * matrix with last frame's and, when it changed, switches the object to velocity materials and
 * hands them the delta matrix. Mesh objects on layer 0 move to the Velocity layer while moving.
 * Skinned meshes instead get a hidden child ghost mesh holding this frame's baked vertices, with
 * last frame's in UV channel 1. VelocityEnable keeps the static active count in step.
 */
using UnityEngine;
using System.Collections.Generic;

public class StoreTransform : MonoBehaviour
{
	bool m_ChangeLayer;
	MeshRenderer m_MeshRenderer;
	SkinnedMeshRenderer m_SkinnedMeshRenderer;
	MeshFilter m_Ghost;
	Mesh m_MeshBuffer;
	Matrix4x4 m_Matrix4x4;

	public GameObject Ghost
	{
		get { return m_Ghost.gameObject; }
	}

	Material[] m_Materials;
	Material[] m_MaterialsVel;
	bool m_Active = false;

	private static int m_ActiveCount = 0;

	void Awake()
	{
		m_MeshRenderer = GetComponent<MeshRenderer>();
		if (m_MeshRenderer != null)
		{
			m_ChangeLayer = (gameObject.layer == 0) ? true : false;
			if (!m_ChangeLayer)
			{
				// On other layers the renderer's own material copies are edited in place, so both
				// arrays are the same and switching changes nothing.
				m_MaterialsVel = m_Materials = m_MeshRenderer.materials;
			}
			else
			{
				m_Materials = m_MeshRenderer.sharedMaterials;
				m_MaterialsVel = new Material[m_Materials.Length];
				for (int i = 0; i < m_MaterialsVel.Length; i++)
				{
					m_MaterialsVel[i] = new Material(m_Materials[i]);
				}
			}

			for (int i = 0; i < m_MaterialsVel.Length; i++)
			{
				m_MaterialsVel[i].SetFloat("_SkinMesh", 0);
			}
		}

		m_SkinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
		if (m_SkinnedMeshRenderer != null)
		{
			GameObject goGhost = new GameObject(gameObject.name + "(Veolicity)");
			goGhost.transform.SetParent(transform);
			goGhost.layer = LayerMask.NameToLayer("Velocity");
			goGhost.transform.localPosition = Vector3.zero;
			goGhost.transform.localRotation = Quaternion.identity;

			goGhost.SetActive(false);

			m_Ghost = goGhost.AddComponent<MeshFilter>();
			m_MeshBuffer = new Mesh();
			// A copy of the shared skinned mesh is assigned to the ghost and then edited, so the
			// changes stay on the ghost.
			m_Ghost.mesh = Instantiate(m_SkinnedMeshRenderer.sharedMesh);

			//(prev)position is post-skinning position is buffer 1
			//(now)position is pre-skinning position is vertex
			m_Ghost.mesh.SetUVs(1, new List<Vector3>(m_Ghost.mesh.vertices));
			MeshRenderer meshRenderer = goGhost.AddComponent<MeshRenderer>();
			m_Materials = m_SkinnedMeshRenderer.sharedMaterials;
			m_MaterialsVel = new Material[m_Materials.Length];
			for (int i = 0; i < m_MaterialsVel.Length; i++)
			{
				m_MaterialsVel[i] = new Material(m_Materials[i]);
				m_MaterialsVel[i].SetFloat("_SkinMesh", 1);
			}
			meshRenderer.sharedMaterials = m_MaterialsVel;
		}
	}

	void OnEnable()
	{
		// Caching the matrix here makes the first LateUpdate see no motion if nothing moved.
		m_Matrix4x4 = Camera.main.transform.worldToLocalMatrix * transform.localToWorldMatrix;
		VelocityEnable(false);
	}

	void OnDisable()
	{
		VelocityEnable(false);
	}

	bool VelocityEnable(bool enable)
	{
		// Returning false when nothing changes lets callers run one-time work only on a real
		// switch, and keeps m_ActiveCount from drifting.
		if (m_Active == enable)
		{
			return false;
		}
		m_Active = enable;

		m_ActiveCount += (enable) ? 1 : -1;

		if (m_Ghost != null)
		{
			m_SkinnedMeshRenderer.enabled = !enable;
			m_Ghost.gameObject.SetActive(enable);
		}
		else if (m_ChangeLayer)
		{
			gameObject.layer = (enable) ? LayerMask.NameToLayer("Velocity") : 0;
			m_MeshRenderer.materials = (enable) ? m_MaterialsVel : m_Materials;
		}
		return true;
	}

	public void Reset()
	{
		// Re-syncing the matrix makes the next frame treat a jump as no motion.
		m_Matrix4x4 = Camera.main.transform.worldToLocalMatrix * transform.localToWorldMatrix;
	}

	void LateUpdate()
	{

		//when point moved
		Matrix4x4 wtcMatrix = Camera.main.transform.worldToLocalMatrix * transform.localToWorldMatrix;
		if (m_Ghost == null && wtcMatrix == m_Matrix4x4)
		{
			if (VelocityEnable(false))
			{
				for (int i = 0; i < m_MaterialsVel.Length; i++)
				{
					m_MaterialsVel[i].SetMatrix("_MATRIX_DELTA", Matrix4x4.identity);
				}
			}

			return;
		}

		VelocityEnable(true);
		if (m_Ghost != null)
		{
			m_SkinnedMeshRenderer.BakeMesh(m_MeshBuffer);
			// Last frame's vertices are copied into UV1 before being overwritten with the newly
			// baked pose, so the shader gets both positions.
			m_Ghost.mesh.SetUVs(1, new List<Vector3>(m_Ghost.mesh.vertices));
			m_Ghost.mesh.SetNormals(new List<Vector3>(m_MeshBuffer.normals));
			m_Ghost.mesh.SetVertices(new List<Vector3>(m_MeshBuffer.vertices));
		}
		// The delta takes a local point through last frame's camera-relative transform and back
		// through the inverse of this frame's. This gives where the point was last frame, in
		// current local terms.
		Matrix4x4 matrixDelta = wtcMatrix.inverse * m_Matrix4x4;
		for (int i = 0; i < m_MaterialsVel.Length; i++)
		{
			m_MaterialsVel[i].SetMatrix("_MATRIX_DELTA", matrixDelta);
		}
		m_Matrix4x4 = wtcMatrix;
	}
}
