// Stand-in for Unity 5's UnityEngine.Camera: Camera.main and orthographic screen/world conversion; Render draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		internal static readonly List<Camera> s_Cameras = new List<Camera>();
		float m_OrthographicSize = 5f;
		int m_CullingMask = -1;
		RenderTexture m_TargetTexture;

		internal Camera() { s_Cameras.Add(this); }

		// The enabled camera on an active object tagged "MainCamera", else the first enabled camera.
		public static Camera main {
			get {
				s_Cameras.RemoveAll(c => c.m_Destroyed);
				Camera first = null;
				foreach (Camera c in s_Cameras) {
					if (!c.isActiveAndEnabled) continue;
					if (c.gameObject.m_Tag == "MainCamera") return c;
					if (first == null) first = c;
				}
				return first;
			}
		}

		// Host-facing: the half height of the view in world units (default 5).
		public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
		public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }
		public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
		// Host-readable: how often Render() was called.
		[System.NonSerialized] public int RenderCount;
		public void Render() { RenderCount++; }

		float PixelWidth { get { return m_TargetTexture != null ? m_TargetTexture.width : Screen.width; } }
		float PixelHeight { get { return m_TargetTexture != null ? m_TargetTexture.height : Screen.height; } }

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = Quaternion.Rotate(Quaternion.Inverse(transform.rotation), position - transform.position);
			float h = 2f * m_OrthographicSize, w = h * PixelWidth / PixelHeight;
			return new Vector3((v.x / w + 0.5f) * PixelWidth, (v.y / h + 0.5f) * PixelHeight, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float h = 2f * m_OrthographicSize, w = h * PixelWidth / PixelHeight;
			Vector3 v = new Vector3((position.x / PixelWidth - 0.5f) * w, (position.y / PixelHeight - 0.5f) * h, position.z);
			return Quaternion.Rotate(transform.rotation, v) + transform.position;
		}
	}
}
