// Stand-in for Unity's Camera, Graphics, QualitySettings and RenderSettings: keeps settings and projects
// points with a plain pinhole (or orthographic) camera from the transform; renders nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

	public class Camera : Behaviour
	{
		static readonly List<Camera> s_Cameras = new List<Camera>();

		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public RenderTexture targetTexture;
		public DepthTextureMode depthTextureMode;
		public Rect rect = new Rect(0, 0, 1, 1);
		Shader m_ReplacementShader;
		string m_ReplacementTag;
		Matrix4x4? m_Projection, m_WorldToCamera;

		// The first enabled camera tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (Camera c in s_Cameras)
					if (c && c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
				return null;
			}
		}

		internal override void OnHierarchyActivated() { if (!s_Cameras.Contains(this)) s_Cameras.Add(this); base.OnHierarchyActivated(); }
		internal override void OnHierarchyDeactivated() { s_Cameras.Remove(this); base.OnHierarchyDeactivated(); }
		internal override void Teardown(bool wasActive) { s_Cameras.Remove(this); base.Teardown(wasActive); }

		float TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		float TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
		public Rect pixelRect
		{
			get { return new Rect(rect.x * TargetWidth, rect.y * TargetHeight, rect.width * TargetWidth, rect.height * TargetHeight); }
			set { rect = new Rect(value.x / TargetWidth, value.y / TargetHeight, value.width / TargetWidth, value.height / TargetHeight); }
		}
		public float aspect { get { Rect r = pixelRect; return r.height > 0 ? r.width / r.height : 1f; } }

		public void SetReplacementShader(Shader shader, string replacementTag) { m_ReplacementShader = shader; m_ReplacementTag = replacementTag; }

		public Matrix4x4 worldToCameraMatrix
		{
			get
			{
				if (m_WorldToCamera.HasValue) return m_WorldToCamera.Value;
				// Camera space looks down -z, as in OpenGL.
				Matrix4x4 m = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
				m.m20 = -m.m20; m.m21 = -m.m21; m.m22 = -m.m22; m.m23 = -m.m23;
				return m;
			}
			set { m_WorldToCamera = value; }
		}
		public void ResetWorldToCameraMatrix() { m_WorldToCamera = null; }
		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (m_Projection.HasValue) return m_Projection.Value;
				float n = nearClipPlane, f = farClipPlane;
				var m = new Matrix4x4();
				if (orthographic)
				{
					m.m00 = 1f / (orthographicSize * aspect); m.m11 = 1f / orthographicSize;
					m.m22 = -2f / (f - n); m.m23 = -(f + n) / (f - n); m.m33 = 1f;
				}
				else
				{
					float t = 1f / (float)Math.Tan(fieldOfView * Math.PI / 360.0);
					m.m00 = t / aspect; m.m11 = t;
					m.m22 = -(f + n) / (f - n); m.m23 = -2f * f * n / (f - n); m.m32 = -1f;
				}
				return m;
			}
			set { m_Projection = value; }
		}

		// Half the view's height and width at distance 1 (perspective) or in world units (orthographic).
		Vector2 HalfSize
		{
			get
			{
				float h = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * Math.PI / 360.0);
				return new Vector2(h * aspect, h);
			}
		}

		/// <summary>
		/// Projects from the transform, fieldOfView, orthographicSize and aspect alone, so anything
		/// assigned to projectionMatrix or worldToCameraMatrix changes none of the point
		/// conversions or ScreenPointToRay; in Unity those conversions follow the camera's
		/// matrices, custom ones included.
		/// </summary>
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 half = HalfSize;
			float d = orthographic ? 1f : v.z;
			return new Vector3(v.x / (d * half.x) * 0.5f + 0.5f, v.y / (d * half.y) * 0.5f + 0.5f, v.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Vector2 half = HalfSize;
			float d = orthographic ? 1f : position.z;
			var local = new Vector3((position.x - 0.5f) * 2f * half.x * d, (position.y - 0.5f) * 2f * half.y * d, position.z);
			return transform.position + transform.rotation * local;
		}
		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}
		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.width != 0 ? (position.x - r.x) / r.width : 0f, r.height != 0 ? (position.y - r.y) / r.height : 0f, position.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
		public Ray ScreenPointToRay(Vector3 screen)
		{
			Vector3 position = ScreenToViewportPoint(screen);
			Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 far = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1f));
			return new Ray(near, far - near);
		}
	}

	public static class Graphics
	{
		/// <summary>
		/// Each Blit overload has an empty body, so dest keeps whatever it held; Unity draws source
		/// into dest, through mat when one is given.
		/// </summary>
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
	}

	public static class QualitySettings
	{
		public static int vSyncCount = 1;
		public static float shadowDistance = 150f;
	}

	public static class RenderSettings
	{
		public static Color ambientSkyColor = new Color(0.212f, 0.227f, 0.259f, 1f);
		public static Color ambientGroundColor = new Color(0.047f, 0.043f, 0.035f, 1f);
	}
}
