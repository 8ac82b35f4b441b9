// Stand-in for Unity's physics: colliders, rigidbodies and joints keep their settings and simulate nothing;
// Physics.Raycast tests the ray against the world bounds of the active, enabled colliders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		// Unity's built-in layers, then the layers the game's code names.
		static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Level", "Player", "Velocity" };
		int m_Mask;

		public int value { get { return m_Mask; } set { m_Mask = value; } }
		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int mask) { return new LayerMask { m_Mask = mask }; }

		public static int NameToLayer(string layerName)
		{
			return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(s_Names, layerName);
		}
		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
			return mask;
		}
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public Collider collider;
	}

	public struct ContactPoint
	{
		public Vector3 point;
	}

	// Passed to OnCollisionEnter, which nothing calls: no bodies are simulated.
	public class Collision
	{
		public Collider collider;
		public ContactPoint[] contacts = new ContactPoint[0];
		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public class Collider : Component
	{
		public bool enabled = true;
		internal Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

		internal override void OnHierarchyActivated() { Physics.Register(this, true); }
		internal override void OnHierarchyDeactivated() { Physics.Register(this, false); }
		internal override void Teardown(bool wasActive) { Physics.Register(this, false); }

		// The collider's shape in local space, as a box.
		internal virtual Bounds LocalBox { get { return new Bounds(Vector3.zero, Vector3.zero); } }
		public Bounds bounds { get { Bounds b = LocalBox; return Physics.WorldBounds(transform, b.center, b.size); } }

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			return enabled && gameObject.activeInHierarchy && Physics.Hit(this, ray, maxDistance, ref hitInfo);
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
		internal override Bounds LocalBox { get { return new Bounds(center, size); } }
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public bool isKinematic;

		// Sweeps the box around this body's colliders along direction against the other colliders.
		public bool SweepTest(Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity)
		{
			hitInfo = new RaycastHit();
			Collider[] own = GetComponentsInChildren<Collider>();
			bool any = false;
			Bounds b = new Bounds();
			foreach (Collider c in own)
			{
				if (!c.enabled) continue;
				if (any) b.Encapsulate(c.bounds); else b = c.bounds;
				any = true;
			}
			return any && Physics.Cast(new Ray(b.center, direction), out hitInfo, maxDistance, Physics.DefaultRaycastLayers, b.extents, this);
		}
		public void MoveRotation(Quaternion rot) { transform.rotation = rot; }
	}

	public class Joint : Component
	{
		public Rigidbody connectedBody;
		public Vector3 connectedAnchor;
		public Vector3 axis = Vector3.right;
	}

	public class HingeJoint : Joint { }

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		static readonly List<Collider> s_Colliders = new List<Collider>();

		internal static void Register(Collider c, bool add)
		{
			s_Colliders.Remove(c);
			if (add) s_Colliders.Add(c);
		}

		// The axis-aligned box around a local box after the transform's position, rotation and scale.
		internal static Bounds WorldBounds(Transform t, Vector3 center, Vector3 size)
		{
			Vector3 e = size * 0.5f;
			var b = new Bounds(t.TransformPoint(center - e), Vector3.zero);
			for (int i = 1; i < 8; i++)
				b.Encapsulate(t.TransformPoint(center + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
			return b;
		}

		// Slab test of the ray against the collider's world bounds grown by pad (the half size of a swept box);
		// a ray starting inside finds no hit.
		internal static bool Hit(Collider c, Ray ray, float maxDistance, ref RaycastHit hit, Vector3 pad = default(Vector3))
		{
			Bounds b = c.bounds;
			Vector3 o = ray.origin, d = ray.direction, lo = b.min - pad, hi = b.max + pad;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			int axis = -1;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1e-8f)
				{
					if (o[i] < lo[i] || o[i] > hi[i]) return false;
					continue;
				}
				float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
				if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
				if (t1 > tmin) { tmin = t1; axis = i; }
				tmax = Math.Min(tmax, t2);
			}
			if (axis < 0 || tmin > tmax || tmin < 0 || tmin > maxDistance) return false;
			Vector3 n = Vector3.zero;
			n[axis] = d[axis] > 0 ? -1f : 1f;
			Vector3 p = ray.GetPoint(tmin);
			p[axis] -= n[axis] * pad[axis];
			hit = new RaycastHit { point = p, normal = n, distance = tmin, collider = c };
			return true;
		}

		// The nearest hit among the registered colliders, leaving out those under the given rigidbody.
		internal static bool Cast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, Vector3 pad, Rigidbody except)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (Collider c in s_Colliders)
			{
				if (!c || !c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
				if (except != null && c.attachedRigidbody == except) continue;
				RaycastHit h = new RaycastHit();
				if (Hit(c, ray, found ? hitInfo.distance : maxDistance, ref h, pad)) { hitInfo = h; found = true; }
			}
			return found;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			return Cast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, Vector3.zero, null);
		}
		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
		{
			RaycastHit hit;
			return Raycast(origin, direction, out hit, maxDistance, layerMask);
		}
	}
}
