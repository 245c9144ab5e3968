// Stand-in for Unity 5's UnityEngine.UI (Graphic, Text, Image, Selectable, Button, Navigation, ScrollRect): state and navigation, no drawing.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		Color m_Color = Color.white;
		public Color color { get { return m_Color; } set { m_Color = value; } }
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Text : MaskableGraphic
	{
		string m_Text = "";
		public string text { get { return m_Text; } set { m_Text = value; } }
	}

	public class Image : MaskableGraphic
	{
		Sprite m_Sprite;
		// Host-readable: how often SetNativeSize was called.
		[NonSerialized] public int NativeSizeCount;
		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		/// <summary>
		/// Only counts the call, unlike Unity, which resizes the RectTransform to the sprite's
		/// native pixel size.
		/// </summary>
		public void SetNativeSize() { NativeSizeCount++; }
	}

	public struct Navigation
	{
		/// <summary>
		/// There is no Explicit mode here, unlike Unity's Navigation, which has it along with
		/// selectOnUp, selectOnDown, selectOnLeft and selectOnRight targets.
		/// </summary>
		public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3 }
		Mode m_Mode;
		// The setter is host-facing.
		public Mode mode { get { return m_Mode; } set { m_Mode = value; } }
	}

	public class Selectable : UIBehaviour
	{
		internal static readonly List<Selectable> s_List = new List<Selectable>();
		bool m_Interactable = true;
		Navigation m_Navigation = new Navigation { mode = Navigation.Mode.Automatic };

		public static List<Selectable> allSelectables { get { return s_List; } }
		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		// The setter is host-facing.
		public Navigation navigation { get { return m_Navigation; } set { m_Navigation = value; } }
		public Image image { get { return GetComponent<Image>(); } }

		public void Select()
		{
			if (EventSystem.current) EventSystem.current.SetSelectedGameObject(gameObject);
		}

		public Selectable FindSelectableOnLeft() { return (m_Navigation.mode & Navigation.Mode.Horizontal) != 0 ? FindSelectable(new Vector3(-1f, 0f, 0f)) : null; }
		public Selectable FindSelectableOnRight() { return (m_Navigation.mode & Navigation.Mode.Horizontal) != 0 ? FindSelectable(new Vector3(1f, 0f, 0f)) : null; }
		public Selectable FindSelectableOnUp() { return (m_Navigation.mode & Navigation.Mode.Vertical) != 0 ? FindSelectable(new Vector3(0f, 1f, 0f)) : null; }
		public Selectable FindSelectableOnDown() { return (m_Navigation.mode & Navigation.Mode.Vertical) != 0 ? FindSelectable(new Vector3(0f, -1f, 0f)) : null; }

		// Unity's rule: of the other interactable selectables lying in that direction, the best dot / squared distance wins.
		Selectable FindSelectable(Vector3 dir)
		{
			// Distances are measured from this object's position, unlike Unity, which measures
			// from the point on this rect's edge in that direction.
			Vector3 pos = transform.position;
			Selectable best = null;
			float bestScore = 0f;
			foreach (Selectable s in s_List) {
				if (s == this || !s.m_Interactable || s.m_Navigation.mode == Navigation.Mode.None) continue;
				Vector3 d = s.transform.position - pos;
				float dot = Vector3.Dot(dir, d);
				if (dot <= 0f) continue;
				float score = dot / d.sqrMagnitude;
				if (score > bestScore) { bestScore = score; best = s; }
			}
			return best;
		}

		protected override void OnEnable() { base.OnEnable(); s_List.Add(this); }
		protected override void OnDisable() { s_List.Remove(this); base.OnDisable(); }
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent
		{
		}

		ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		public ButtonClickedEvent onClick { get { return m_OnClick; } }
	}

	public class ScrollRect : UIBehaviour
	{
		[NonSerialized] Vector2 m_Velocity;
		public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
	}
}
