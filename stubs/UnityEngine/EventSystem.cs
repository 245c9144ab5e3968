// Stand-in for Unity 5's UnityEngine.EventSystems (UIBehaviour, EventSystem): the current selection, no input processing.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void OnEnable() { }
		protected virtual void OnDisable() { }
	}

	public class EventSystem : UIBehaviour
	{
		internal static readonly List<EventSystem> s_Systems = new List<EventSystem>();
		[NonSerialized] GameObject m_Selected;
		bool m_SendNavigationEvents = true;

		// The most recently enabled EventSystem.
		public static EventSystem current { get { return s_Systems.Count > 0 ? s_Systems[s_Systems.Count - 1] : null; } }
		public GameObject currentSelectedGameObject { get { return m_Selected; } }
		[Obsolete("lastSelectedGameObject is no longer supported")]
		public GameObject lastSelectedGameObject { get { return null; } }
		/// <summary>
		/// Unity also sends deselect and select events to the old and new objects; this stub only
		/// stores the object.
		/// </summary>
		public void SetSelectedGameObject(GameObject selected) { m_Selected = selected; }
		public bool sendNavigationEvents { get { return m_SendNavigationEvents; } set { m_SendNavigationEvents = value; } }

		protected override void OnEnable() { base.OnEnable(); s_Systems.Add(this); }
		protected override void OnDisable() { s_Systems.Remove(this); base.OnDisable(); }
	}
}
