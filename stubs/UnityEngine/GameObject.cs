// Stand-in for Unity 5's UnityEngine.GameObject: components, activation, lookup and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal string m_Tag = "Untagged";
		internal bool m_DontDestroyOnLoad;

		// Host-facing: components given as types are added at once; typeof(RectTransform) makes a UI object.
		public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0)
		{
			foreach (Type t in components)
				if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
		}

		internal GameObject(string name, bool rect)
		{
			m_Name = name;
			Transform tr = rect ? new RectTransform() : new Transform();
			tr.m_GameObject = this;
			m_Components.Add(tr);
			Host.s_Objects.Add(this);
		}

		public Transform transform { get { return (Transform)m_Components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeInHierarchy {
			get {
				for (Transform t = transform; t != null; t = t.m_Parent)
					if (!t.gameObject.m_ActiveSelf) return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			m_ActiveSelf = value;
			RefreshTree();
		}

		// Host-facing: adds a component (its RequireComponent ones first); Awake and OnEnable run when active.
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (r.m_Type0 != null && GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = this;
			m_Components.Add(c);
			Behaviour b = c as Behaviour;
			if (b != null) b.Refresh();
			return c;
		}

		internal Component GetComponent(Type type)
		{
			foreach (Component c in m_Components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_Components) if (c is T) return (T)(object)c;
			return default(T);
		}

		internal T[] GetComponents<T>()
		{
			var list = new List<T>();
			foreach (Component c in m_Components) if (c is T) list.Add((T)(object)c);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			T[] all = GetComponentsInChildren<T>(false);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			Collect(this, includeInactive, list);
			return list.ToArray();
		}

		static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
		{
			if (!includeInactive && !go.activeInHierarchy) return;
			foreach (Component c in go.m_Components) if (c is T) list.Add((T)(object)c);
			foreach (Transform t in go.transform.m_Children) Collect(t.gameObject, includeInactive, list);
		}

		public static GameObject Find(string name)
		{
			// This stub matches the exact name only; Unity's GameObject.Find also accepts a path
			// with slashes and walks the hierarchy.
			foreach (GameObject go in Host.s_Objects)
				if (!go.m_Destroyed && go.m_Name == name && go.activeInHierarchy) return go;
			return null;
		}

		public void SendMessage(string methodName, object value)
		{
			if (!Send(methodName, value)) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			if (!Broadcast(this, methodName, parameter)) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		static bool Broadcast(GameObject go, string methodName, object parameter)
		{
			if (!go.activeInHierarchy) return false;
			bool any = go.Send(methodName, parameter);
			foreach (Transform t in go.transform.m_Children.ToArray()) any |= Broadcast(t.gameObject, methodName, parameter);
			return any;
		}

		// Like Unity, inactive objects get no messages; disabled behaviours do.
		bool Send(string methodName, object value)
		{
			bool any = false;
			if (!activeInHierarchy) return false;
			foreach (Component c in m_Components.ToArray())
				if (c is MonoBehaviour && !c.m_Destroyed) any |= Messages.Invoke(c, methodName, value, true);
			return any;
		}

		// Runs Awake/OnEnable/OnDisable on every behaviour below whose effective state changed.
		internal void RefreshTree()
		{
			foreach (Component c in m_Components.ToArray()) {
				Behaviour b = c as Behaviour;
				if (b != null) b.Refresh();
			}
			foreach (Transform t in transform.m_Children.ToArray()) t.gameObject.RefreshTree();
		}

		internal void CollectTree(List<GameObject> list)
		{
			list.Add(this);
			foreach (Transform t in transform.m_Children) t.gameObject.CollectTree(list);
		}

		internal void DestroyTree()
		{
			var tree = new List<GameObject>();
			CollectTree(tree);
			foreach (GameObject go in tree)
				foreach (Component c in go.m_Components.ToArray()) {
					Behaviour b = c as Behaviour;
					if (b != null && b.m_EnabledSent) { b.m_EnabledSent = false; b.SendEnabled(false); }
				}
			foreach (GameObject go in tree)
				foreach (Component c in go.m_Components.ToArray()) if (!c.m_Destroyed) c.SendDestroy();
			foreach (GameObject go in tree) {
				foreach (Component c in go.m_Components) c.m_Destroyed = true;
				go.m_Destroyed = true;
			}
			Transform tr = transform;
			if (tr.m_Parent != null) { tr.m_Parent.m_Children.Remove(tr); tr.m_Parent = null; }
		}
	}
}
