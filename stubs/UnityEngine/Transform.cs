// Stand-in for Unity 5's UnityEngine.Transform and RectTransform: hierarchy, local/world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Vector3 m_LocalPosition;
		internal Quaternion m_LocalRotation = Quaternion.identity;
		internal Vector3 m_LocalScale = Vector3.one;
		internal Transform m_Parent;
		internal List<Transform> m_Children = new List<Transform>();

		internal Transform() { }

		internal Vector3 TransformPoint(Vector3 p)
		{
			for (Transform t = this; t != null; t = t.m_Parent)
				p = Quaternion.Rotate(t.m_LocalRotation, Vector3.Scale(t.m_LocalScale, p)) + t.m_LocalPosition;
			return p;
		}

		internal Vector3 InverseTransformPoint(Vector3 p)
		{
			if (m_Parent != null) p = m_Parent.InverseTransformPoint(p);
			p = Quaternion.Rotate(Quaternion.Inverse(m_LocalRotation), p - m_LocalPosition);
			return new Vector3(Div(p.x, m_LocalScale.x), Div(p.y, m_LocalScale.y), Div(p.z, m_LocalScale.z));
		}

		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

		/// <summary>
		/// Internal in this stub, unlike Unity, where lossyScale is a public read-only property of
		/// every Transform.
		/// </summary>
		internal Vector3 lossyScale {
			get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
		}

		public Vector3 position {
			get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
			set { m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}
		public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
		public Quaternion rotation {
			get { return m_Parent == null ? m_LocalRotation : Quaternion.Mul(m_Parent.rotation, m_LocalRotation); }
			set { m_LocalRotation = m_Parent == null ? value : Quaternion.Mul(Quaternion.Inverse(m_Parent.rotation), value); }
		}
		public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
		public Vector3 localEulerAngles {
			get { return m_LocalRotation.eulerAngles; }
			set { m_LocalRotation = Quaternion.Euler(value.x, value.y, value.z); }
		}
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
		public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
		public int childCount { get { return m_Children.Count; } }

		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/')) {
				Transform found = null;
				foreach (Transform c in t.m_Children)
					if (c.gameObject.name == part) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}

		[Obsolete("FindChild has been deprecated. Use Find instead")]
		public Transform FindChild(string name) { return Find(name); }

		public void SetParent(Transform parent) { SetParent(parent, true); }

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == m_Parent) return;
			for (Transform p = parent; p != null; p = p.m_Parent)
				if (p == this) { Debug.LogError("Can't set a transform's parent to itself or a child of it."); return; }
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			if (m_Parent != null) m_Parent.m_Children.Remove(this);
			m_Parent = parent;
			if (parent != null) parent.m_Children.Add(this);
			if (worldPositionStays) {
				position = pos;
				rotation = rot;
				Vector3 ps = parent == null ? Vector3.one : parent.lossyScale;
				m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			gameObject.RefreshTree();
		}

		public void SetAsLastSibling()
		{
			if (m_Parent == null) return;
			m_Parent.m_Children.Remove(this);
			m_Parent.m_Children.Add(this);
		}

		// Walks the children by index like Unity's enumerator, so changes during the loop show up.
		public IEnumerator GetEnumerator()
		{
			for (int i = 0; i < m_Children.Count; i++) yield return m_Children[i];
		}
	}

	public sealed class RectTransform : Transform
	{
		Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
		Vector2 m_SizeDelta = new Vector2(100f, 100f);

		/// <summary>
		/// There are no anchors in this stub, so the size is always sizeDelta. In Unity that holds
		/// only when the anchors meet at one point; otherwise size is the anchored area plus
		/// sizeDelta.
		/// </summary>
		public Rect rect { get { return new Rect(-m_Pivot.x * m_SizeDelta.x, -m_Pivot.y * m_SizeDelta.y, m_SizeDelta.x, m_SizeDelta.y); } }
		public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }
		// Host-facing setter (the game only reads sizeDelta).
		public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
	}
}
